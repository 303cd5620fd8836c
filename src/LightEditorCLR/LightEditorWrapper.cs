/*
 * Keeps one editor instance that drives the native engine: Create builds the engine, camera and
 * five native lists, Update renders frames, and the edit methods change lights, decals, AI nodes,
 * camera and post-processing between frames. Every edit and Update share myPausedFlag as a busy
 * flag, taken with Interlocked.Exchange and released by writing false; edits sleep 1 ms and retry
 * until they get it, while Update skips the frame instead of waiting. Add methods pack managed
 * records into native structs by fixed byte offsets and select the new item by its list index, -1
 * meaning nothing selected. Create must run before any other call, and ShutDown releases what
 * CreateScene made.
 */
using System.Threading;

namespace LightEditorCLR
{
    public unsafe partial class LightEditorWrapper
    {
        /// <summary>
        /// Set by Create; a second Create replaces it with a new instance and a new engine.
        /// </summary>
        private static LightEditorWrapper ourInstance;

        /// <summary>
        /// Source of AI node ids; only AddNode touches it, using the value and then incrementing,
        /// so ids start at 0 and never repeat.
        /// </summary>
        private int myNodeIDCounter;

        /// <summary>
        /// Each of these four fields holds the index of the selected item in its own list, or -1
        /// when none; each Add method sets only its own field.
        /// </summary>
        private int myCurrentSelectedPoint;
        private int myCurrentSelectedSpot;
        private int myCurrentSelectedNode;
        private int myCurrentSelectedDecal;

        /// <summary>
        /// myPausedFlag works as a busy flag. Each edit waits until it turns it from false to true
        /// in one step, holds it while touching native state, then clears it.
        /// </summary>
        private bool myRenderIsDoneFlag;
        private volatile bool myPausedFlag;
        /// <summary>
        /// True only while Update holds the busy flag and renders, so UpdateSSAO and
        /// UpdateHDRandBloom can wait for the frame to end.
        /// </summary>
        private bool myUpdateActive;

        private bool myLightModeFlag;
        private bool myRenderRoomsFlag;
        private bool myRenderMeshesFlag;
        /// <summary>
        /// Seconds added up by Update calls since the last rendered frame.
        /// </summary>
        private float myElapsedTime;
        private float myNodeHalfDimensions;

        private LightEdMode myMode;

        private N3.Camera* myCamera;
        private N3.CameraInstance* myCameraInstance;

        private N3.Text* myInfoText;

        private ObjectList* myEntities;
        private ObjectList* myLightGizmos;
        private PointLightList* myEnvironmentPointLights;
        private SpotLightList* myEnvironmentSpotLights;
        private RoomList* myRooms;
        private NodeList* myNodes;
        private EdgeList* myEdges;
        private std.EntityStatesArray* myEntityBank;
        private std.ShadowCasterStatesArray* myEntityShadowCasterBank;
        private std.DecalTypeArray* myDecalTypes;
        private DecalList* myDecals;
        private N3.Texture* myTexture;
        private N3.Texture* myNormTexture;
        private N3.Instance* myDecalBox;
        private N3.Instance* myMarkedGizmo;

        private LightEditorWrapper() { }

        /// <summary>
        /// Makes the one instance and its scene on the engine; GetInstance returns it afterwards.
        /// </summary>
        public static void Create()
        {
            ourInstance = new LightEditorWrapper();
            ourInstance.CreateScene();
        }

        /// <summary>
        /// ourInstance is used without a null check, so Create must have run; the scene is
        /// destroyed before the fonts are released.
        /// </summary>
        public static void ShutDown()
        {
            ourInstance.DestroyScene();

            Module1.IsFontSystemReady();
            Module1.ReleaseAllFonts();
        }

        /// <summary>
        /// Returns null until Create has run.
        /// </summary>
        public static LightEditorWrapper GetInstance()
        {
            return ourInstance;
        }

        /// <summary>
        /// The time is added before the flag checks, so it keeps building while frames are skipped:
        /// three calls of 16 with the first two skipped pass 0.048 to RenderFrame, while
        /// SetRendererElapsedTime still gets only the last call's raw 16.
        /// </summary>
        public void Update(float someElapsedTime)
        {
            myElapsedTime += someElapsedTime/1000.0f;

            if(myRenderIsDoneFlag == true)
            {
                if(Interlocked.Exchange(ref myPausedFlag, true) == false)
                {
                    myUpdateActive = true;
                    // myUpdateActive stays true through the whole frame so the post-processing
                    // setters wait until the frame ends.
                    UpdateScene(someElapsedTime);

                    Module1.SetRendererElapsedTime(Module1.GetRenderer(Module1.GetEngine()), someElapsedTime);
                    Module1.SetRendererCamera(Module1.GetRenderer(Module1.GetEngine()), myCameraInstance);

                    Module1.SetCollectorCamera(Module1.GetRenderTargets(Module1.GetRenderer(Module1.GetEngine())), myCameraInstance);

                    // Cleared only after a rendered frame, so skipped calls keep their time.
                    myElapsedTime = 0;
                    myUpdateActive = false;
                    myPausedFlag = false;
                }
            }
        }

        /// <summary>
        /// Reports the renderer's frame count as the progress value.
        /// </summary>
        public int GetBakeProgress()
        {
            return Module1.GetFrameCount(Module1.GetRenderer(Module1.GetEngine()));
        }

        /// <summary>
        /// Waits for the busy flag, then passes aPitch to the camera.
        /// </summary>
        public void PitchCamera(float aPitch)
        {
            // Exchange stores true and returns the old value: false means this call now holds the
            // flag, true means another holder has it, so the call sleeps 1 ms and tries again.
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            Module1.SetCameraPitch(myCameraInstance, aPitch);
            myPausedFlag = false;
        }

        /// <summary>
        /// Passes aYaw to the camera.
        /// </summary>
        public void YawCamera(float aYaw)
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            Module1.SetCameraYaw(myCameraInstance, aYaw);
            myPausedFlag = false;
        }

        /// <summary>
        /// Passes aZoom to the camera.
        /// </summary>
        public void Zoom(float aZoom)
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            Module1.SetCameraZoom(myCameraInstance, aZoom);
            myPausedFlag = false;
        }

        /// <summary>
        /// Passes aStrafe to the camera.
        /// </summary>
        public void Strafe(float aStrafe)
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            Module1.SetCameraStrafe(myCameraInstance, aStrafe);
            myPausedFlag = false;
        }

        /// <summary>
        /// Places a point light and selects it. The layout is the one CopyPointLight copies.
        /// </summary>
        public void AddPointLight(PointLightStruct aLight)
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            // Offsets: falloff at 0, position at 4 (three floats, 12 bytes), colour at 16; default
            // zeroes everything else.
            N3.PointLightData light = default;
            *(float*)&light = aLight.falloff;
            Module1.SetFloat3((Vector3*)((byte*)&light + 4), aLight.pos[0], aLight.pos[1], aLight.pos[2]);
            Module1.SetFloat4((Float4*)((byte*)&light + 16), aLight.col[0], aLight.col[1], aLight.col[2], aLight.col[3]);
            Module1.AddPointLight(myEnvironmentPointLights, &light);
            // The list appends, so the new light has the last index: with two lights already there
            // the count becomes 3 and the selection 2.
            myCurrentSelectedPoint = Module1.GetPointLightCount(myEnvironmentPointLights) - 1;
            myPausedFlag = false;
        }

        /// <summary>
        /// Places a spot light and selects it. Its matrix at 28 is row-major: the identity with the
        /// direction in the third row and the position in the fourth.
        /// </summary>
        public void AddSpotLight(SpotLightStruct aLight)
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            N3.SpotLightData light = default;
            // Offsets: falloff at 0, the two angles at 4, colour at 12, then the 64-byte matrix
            // from 28 to 91.
            byte* data = (byte*)&light;
            *(float*)data = aLight.falloff;
            Module1.SetVector2((Vector2*)(data + 4), aLight.angles[0], aLight.angles[1]);
            Module1.SetFloat4((Float4*)(data + 12), aLight.col[0], aLight.col[1], aLight.col[2], aLight.col[3]);
            Module1.SetFloat4((Float4*)(data + 28), 1, 0, 0, 0);
            Module1.SetFloat4((Float4*)(data + 44), 0, 1, 0, 0);
            Module1.SetFloat4((Float4*)(data + 60), aLight.direction[0], aLight.direction[1], aLight.direction[2], 0);
            Module1.SetFloat4((Float4*)(data + 76), aLight.pos[0], aLight.pos[1], aLight.pos[2], 1);
            Module1.AddSpotLight(myEnvironmentSpotLights, &light);
            // The new spot light is the last item, so it becomes the selection.
            myCurrentSelectedSpot = Module1.GetSpotLightCount(myEnvironmentSpotLights) - 1;
            myPausedFlag = false;
        }

        /// <summary>
        /// Places a decal and selects it. A null decalID gives the empty string.
        /// </summary>
        public void AddDecal(DecalStruct aDecal)
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            // Offsets: size at 0, position at 4, colour at 16, direction at 40, ID pointer at 52
            // with its length at 56, depth at 80; a null ID leaves 52 and 56 at the zero from
            // default.
            N3.DecalData decal = default;
            byte* data = (byte*)&decal;
            *(float*)data = aDecal.size;
            Module1.SetFloat3((Vector3*)(data + 4), aDecal.pos[0], aDecal.pos[1], aDecal.pos[2]);
            Module1.SetFloat4((Float4*)(data + 16), aDecal.col[0], aDecal.col[1], aDecal.col[2], aDecal.col[3]);
            Module1.SetFloat3((Vector3*)(data + 40), aDecal.direction[0], aDecal.direction[1], aDecal.direction[2]);
            *(float*)(data + 80) = aDecal.depth;

            // The string at 52 only borrows the marshaled ID: the list keeps its own copy
            // (CopyDecal), and the context frees the marshaled one.
            using(msclr.interop.marshal_context context = new msclr.interop.marshal_context())
            {
                // The null test is needed because AnsiStringMarshaler encodes the string and would
                // throw on null.
                if(aDecal.decalID != null)
                {
                    sbyte* id;
                    // The marshaler writes its native copy's address into id; storing that address
                    // as a 4-byte int relies on AllocateHeapBlock returning addresses below 2 GB.
                    // The length stored next counts bytes up to the first NUL, so "blood" gives 5,
                    // a multi-byte character counts more than once and an embedded NUL cuts the
                    // length short.
                    context._clean_up_list.AddLast(new msclr.interop.AnsiStringMarshaler(&id, aDecal.decalID));
                    *(int*)(data + 52) = (int)id;
                    *(int*)(data + 56) = System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)id).Length;
                }

                // This call must stay inside the using block, because disposing the context frees
                // the marshaled ID right after it.
                Module1.AddDecal(myDecals, &decal);
            }

            myCurrentSelectedDecal = Module1.GetDecalCount(myDecals) - 1;
            myPausedFlag = false;
        }

        /// <summary>
        /// Places an AI node with the next id and selects it. When a node was placed before it, an
        /// edge joins the two, its cost the distance between them.
        /// </summary>
        public void AddNode(float anX, float aY, float aZ)
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            // Node layout: id at 0, position at 28. Since the counter only grows, adding two
            // nodes, removing the last and adding again gives ids 0, 1 and then 2.
            AI.NGNode node = default;
            *(int*)&node = myNodeIDCounter++;
            Module1.SetFloat3((Vector3*)((byte*)&node + 28), anX, aY, aZ);

            // The edge is built before the node joins the list, while GetLastNode still returns
            // the previous node; if the order were swapped, the node would be joined to itself at
            // cost 0.
            if(Module1.GetNodeCount(myNodes) > 0)
            {
                AI.NGNode* previous = Module1.GetLastNode(myNodes);
                Vector3 distance;
                Module1.CopyVector3(&distance, (Vector3*)((byte*)&node + 28));
                Module1.SubtractVector3(&distance, (Vector3*)((byte*)previous + 28));

                // Edge layout: cost at 0, source id at 4, target id at 8. A previous node at
                // (0,0,0) and a new one at (3,4,0) give a difference of (3,4,0) and a cost of 5.
                AI.NGEdge edge = default;
                *(float*)&edge = Module1.VectorLength(&distance);
                *(int*)((byte*)&edge + 4) = *(int*)previous;
                *(int*)((byte*)&edge + 8) = *(int*)&node;
                Module1.AddEdge(myEdges, &edge);
            }

            Module1.AddNode(myNodes, &node);
            myCurrentSelectedNode = Module1.GetNodeCount(myNodes) - 1;
            myPausedFlag = false;
        }

        /// <summary>
        /// Checks the selections in the order point light, spot light, node, decal and removes only
        /// the first one set. After adding a point light and then a spot light both are set, so the
        /// first call removes the point light and the next call the spot light. This wait only
        /// reads the flag, because the Remove method it calls takes the flag itself.
        /// </summary>
        public void DeleteSelected()
        {
            while(myPausedFlag == true)
            {
                Module1.Sleep(1);
            }

            if(myCurrentSelectedPoint != -1)
            {
                RemoveSelectedPointLight();
            }
            else if(myCurrentSelectedSpot != -1)
            {
                RemoveSelectedSpotLight();
            }
            else if(myCurrentSelectedNode != -1)
            {
                RemoveSelectedNode();
            }
            else if(myCurrentSelectedDecal != -1)
            {
                RemoveSelectedDecal();
            }
        }

        public void RemoveSelectedPointLight()
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            if(myCurrentSelectedPoint != -1)
            {
                Module1.RemovePointLightAt(myEnvironmentPointLights, myCurrentSelectedPoint);
                myCurrentSelectedPoint = -1;
            }

            myPausedFlag = false;
        }

        public void RemoveSelectedSpotLight()
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            if(myCurrentSelectedSpot != -1)
            {
                Module1.RemoveSpotLightAt(myEnvironmentSpotLights, myCurrentSelectedSpot);
                myCurrentSelectedSpot = -1;
            }

            myPausedFlag = false;
        }

        public void RemoveSelectedDecal()
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            if(myCurrentSelectedDecal != -1)
            {
                Module1.RemoveDecalAt(myDecals, myCurrentSelectedDecal);
                myCurrentSelectedDecal = -1;
            }

            myPausedFlag = false;
        }

        /// <summary>
        /// Removes the selected node only when it is the last node in the list; any other selection
        /// is kept and nothing changes.
        /// </summary>
        public void RemoveSelectedNode()
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            if(myCurrentSelectedNode != -1)
            {
                //RemoveNode
                
                if(myCurrentSelectedNode == Module1.GetNodeCount(myNodes) - 1)
                {
                    Module1.ResetNodeLinks(Module1.GetLastNode(myNodes));
                    Module1.RemoveLastNode(myNodes);

                    // AddNode gives every node after the first one edge, and this method removes
                    // one edge per removed node, so an edge is left only while a node remains for
                    // GetLastNode to return.
                    if(Module1.GetEdgeCount(myEdges) > 0)
                    {


                        // Edges are appended in node order, so the last edge is the one that
                        // joined the new last node to the removed node; it is passed along with
                        // that node, then cleared and dropped.
                        Module1.ConnectNodeEdge(Module1.GetLastNode(myNodes), Module1.GetLastEdge(myEdges));
                        Module1.ClearEdgeLinks(Module1.GetLastEdge(myEdges));
                        Module1.RemoveLastEdge(myEdges);
                    }

                    myCurrentSelectedNode = -1;
                }

            }

            myPausedFlag = false;
        }

        /// <summary>
        /// This call does not take the busy flag and reaches the renderer at once;
        /// myRenderMeshesFlag only records the choice.
        /// </summary>
        public void RenderMeshes(bool aRenderFlag)
        {
            myRenderMeshesFlag = aRenderFlag;
            Module1.EnableLightMesh(Module1.GetLightMeshRenderTargetHelper(Module1.GetRenderer(Module1.GetEngine())), aRenderFlag);
        }

        /// <summary>
        /// UpdateScene reads this flag, so the change shows from the next rendered frame.
        /// </summary>
        public void RenderRooms(bool aRenderFlag)
        {
            myRenderRoomsFlag = aRenderFlag;
        }

        /// <summary>
        /// Any int is cast without a range check: 0 gives Scene and 6 gives Room, while 7 gives a
        /// value with no name. All selections are cleared first, so DeleteSelected removes nothing
        /// until something new is added.
        /// </summary>
        public void SetIsLightMode(int aMode)
        {
            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            ResetIndices();
            myMode = (LightEdMode)aMode;
            myPausedFlag = false;
        }

        /// <summary>
        /// Waits for render completion and then for the scene update to finish, then takes the busy
        /// flag like the other edits. The four values are passed through SetSSAO.
        /// </summary>
        public void UpdateSSAO(float aScale, float aSampleRadius, float aBias, float anIntensity)
        {
            // CreateScene sets myRenderIsDoneFlag to true, so after Create this loop passes at
            // once.
            while(myRenderIsDoneFlag == false)
            {
                Module1.Sleep(1);
            }

            //just make sure that its done updating..
            while(myUpdateActive == true)
            {
                Module1.Sleep(1);
            }

            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            Module1.SetSSAO(Module1.GetRenderer(Module1.GetEngine()), aScale, aSampleRadius, aBias, anIntensity);
            myPausedFlag = false;
        }

        /// <summary>
        /// Same waiting order as UpdateSSAO. The six values go through SetHDRandBloom.
        /// </summary>
        public void UpdateHDRandBloom(float anAutoExposure, float aLumMin, float aLumMax, float aBloomThresh, float aBloomFactor, float anEmissiveMultiplier)
        {
            while(myRenderIsDoneFlag == false)
            {
                Module1.Sleep(1);
            }

            //just make sure that its done updating..
            while(myUpdateActive == true)
            {
                Module1.Sleep(1);
            }

            while(Interlocked.Exchange(ref myPausedFlag, true) == true)
            {
                Module1.Sleep(1);
            }

            Module1.SetHDRandBloom(Module1.GetRenderer(Module1.GetEngine()), anAutoExposure, aLumMin, aLumMax, aBloomThresh, aBloomFactor, anEmissiveMultiplier);
            myPausedFlag = false;

        }

        /// <summary>
        /// -1 marks "no selection" in every list; CreateScene and SetIsLightMode call this.
        /// </summary>
        private void ResetIndices()
        {
            myCurrentSelectedPoint = -1;
            myCurrentSelectedSpot = -1;
            myCurrentSelectedNode = -1;
            myCurrentSelectedDecal = -1;
        }

        /// <summary>
        /// The counterpart of DestroyScene: the engine, the camera and the scene's lists, each
        /// starting at 16 items and growing by 8.
        /// </summary>
        private void CreateScene()
        {
            // GetEngine returns this value, so every GetRenderer(GetEngine()) call in the wrapper
            // depends on this line having run.
            Module1.EngineInstance = Module1.CreateEngine();
            myCameraInstance = Module1.CreateCameraInstance();

            // Each list header is a 12-byte native block passed to its Init function with a start
            // size of 16 and a growth step of 8; the returned pointer is kept, and DestroyScene
            // releases it and then deletes the block.
            myEnvironmentPointLights = Module1.InitPointLightList((PointLightList*)Module1.AllocateHeapBlock(12), 16, 8, false);
            myEnvironmentSpotLights = Module1.InitSpotLightList((SpotLightList*)Module1.AllocateHeapBlock(12), 16, 8, false);
            myDecals = Module1.InitDecalList((DecalList*)Module1.AllocateHeapBlock(12), 16, 8, false);
            myNodes = Module1.InitNodeList((NodeList*)Module1.AllocateHeapBlock(12), 16, 8, false);
            myEdges = Module1.InitEdgeList((EdgeList*)Module1.AllocateHeapBlock(12), 16, 8, false);

            ResetIndices();

            // No frame is in flight yet, so the first Update may render.
            myRenderIsDoneFlag = true;
        }

        /// <summary>
        /// The scene step of Update: the renderer renders one frame of the lists with the time
        /// accumulated since the last frame.
        /// </summary>
        private void UpdateScene(float someElapsedTime)
        {
            Module1.RenderFrame(Module1.GetRenderer(Module1.GetEngine()), myElapsedTime, myEnvironmentPointLights, myEnvironmentSpotLights, myDecals, myNodes, myEdges, myRenderRoomsFlag);
        }

        private void DestroyScene()
        {
            // The lists are released while their header blocks still exist; deleting the blocks
            // first would pass freed memory to the Release calls.
            Module1.ReleasePointLightList(myEnvironmentPointLights);
            Module1.ReleaseSpotLightList(myEnvironmentSpotLights);
            Module1.ReleaseDecalList(myDecals);
            Module1.ReleaseNodeList(myNodes);
            Module1.ReleaseEdgeList(myEdges);

            Module1.delete(myEnvironmentPointLights);
            Module1.delete(myEnvironmentSpotLights);
            Module1.delete(myDecals);
            Module1.delete(myNodes);
            Module1.delete(myEdges);
            Module1.delete(myCameraInstance);
        }
    }
}
