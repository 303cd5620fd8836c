/*
 * Binds the editor to NativeRuntime.dll through cdecl P/Invoke calls for engine, renderer, camera,
 * font and AI-graph functions, and supplies managed versions of the C routines the rest of the
 * code calls (sqrt, fabs, sin, cos, memcpy). Engine parts are reached by adding fixed byte offsets
 * to the engine pointer that EngineInstance holds. The vector helpers change memory in place
 * through raw float pointers and return their first argument. Strings live in a native block laid
 * out as size, capacity, then characters, allocated through AllocateHeapBlock. Many helpers read
 * or copy only the first pointer-sized slot of an opaque std or TiXml struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Frees a block from the native heap; CreateScene's blocks and the camera go back through this
    /// function.
    /// </summary>
    [DllImport("NativeRuntime.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* pointer);

    /// <summary>
    /// Native allocation: a zeroed block below 2 GB, so its address fits the 4-byte int fields
    /// that hold pointers.
    /// </summary>
    [DllImport("NativeRuntime.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* AllocateHeapBlock(uint size);

    /// <summary>
    /// Binds the same "delete" export under another name; AnsiStringMarshaler frees its copies with
    /// it.
    /// </summary>
    [DllImport("NativeRuntime.dll", EntryPoint = "delete", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeallocateRaw(void* pointer);

    /// <summary>
    /// The engine that CreateScene makes; GetEngine returns it.
    /// </summary>
    internal static unsafe N3.Engine* EngineInstance;

    // The engine N3: scene, renderer, camera, fonts and AI graph.
    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe N3.Engine* CreateEngine();

    /// <summary>
    /// The returned camera is freed with delete in DestroyScene.
    /// </summary>
    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe N3.CameraInstance* CreateCameraInstance();

    /// <summary>
    /// Renders one frame of the scene that the lists hold.
    /// </summary>
    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void RenderFrame(N3.Renderer* renderer, float elapsedSeconds, PointLightList* pointLights, SpotLightList* spotLights, DecalList* decals, NodeList* nodes, EdgeList* edges, [MarshalAs(UnmanagedType.U1)] bool renderRooms);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetRendererElapsedTime(N3.Renderer* renderer, float elapsedTime);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetRendererCamera(N3.Renderer* renderer, N3.CameraInstance* camera);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe N3.RenderTargets* GetRenderTargets(N3.Renderer* renderer);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetCollectorCamera(N3.RenderTargets* targets, N3.CameraInstance* camera);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int GetFrameCount(N3.Renderer* renderer);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetCameraPitch(N3.CameraInstance* camera, float pitch);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetCameraYaw(N3.CameraInstance* camera, float yaw);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetCameraZoom(N3.CameraInstance* camera, float zoom);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetCameraStrafe(N3.CameraInstance* camera, float strafe);

    /// <summary>
    /// MarshalAs U1 sends the bool as one byte, 0 or 1, instead of the default 4-byte BOOL, so the
    /// native side receives the width it expects.
    /// </summary>
    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void EnableLightMesh(N3.LightMeshRenderTargetHelper* helper, [MarshalAs(UnmanagedType.U1)] bool enable);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetSSAO(N3.Renderer* renderer, float scale, float sampleRadius, float bias, float intensity);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void SetHDRandBloom(N3.Renderer* renderer, float autoExposure, float lumMin, float lumMax, float bloomThreshold, float bloomFactor, float emissiveMultiplier);

    /// <summary>
    /// ResetNodeLinks, ConnectNodeEdge and ClearEdgeLinks are the graph calls RemoveSelectedNode
    /// makes when it drops the last node and edge.
    /// </summary>
    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void ResetNodeLinks(AI.NGNode* node);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void ConnectNodeEdge(AI.NGNode* node, AI.NGEdge* edge);

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void ClearEdgeLinks(AI.NGEdge* edge);

    /// <summary>
    /// The return value is read as one byte; ShutDown calls this and discards the result.
    /// </summary>
    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsFontSystemReady();

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ReleaseAllFonts();

    [DllImport("NativeRuntime.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void ResetRoom(N3.Room* room);

    public static double sqrt(double value)
    {
        return Math.Sqrt(value);
    }

    /// <summary>
    /// Buffer.MemoryCopy takes the source first, so the arguments are swapped to keep C's
    /// destination-first order; the destination size is given as count, so exactly count bytes are
    /// copied.
    /// </summary>
    public static unsafe void* memcpy(void* destination, void* source, uint count)
    {
        Buffer.MemoryCopy(source, destination, count, count);
        return destination;
    }

    public static double fabs(double value)
    {
        return Math.Abs(value);
    }

    public static double sin(double value)
    {
        return Math.Sin(value);
    }

    public static double cos(double value)
    {
        return Math.Cos(value);
    }

    /// <summary>
    /// Every spin-wait in the wrapper sleeps through here for 1 ms at a time.
    /// </summary>
    public static void Sleep(int milliseconds)
    {
        System.Threading.Thread.Sleep(milliseconds);
    }

    /// <summary>
    /// Stores the container pointer in the first slot of the auxiliary object; ReadContainerPointer
    /// reads it back from that slot.
    /// </summary>
    internal static unsafe std._Aux_cont* StoreContainerPointer(std._Aux_cont* auxContainer, std._Container_base_aux* container)
    {
        *(std._Container_base_aux**)auxContainer = container;
        return auxContainer;
    }

    internal static unsafe std._Container_base_aux* AsContainerBase(std._Container_base_aux* container)
    {
        return container;
    }

    /// <summary>
    /// A null first slot marks an iterator as unset; IteratorIsValid tests that slot and
    /// IteratorsEqual compares the two slots.
    /// </summary>
    internal static unsafe std._Iterator_base_aux* ClearIterator(std._Iterator_base_aux* iterator)
    {
        *(void**)iterator = null;
        return iterator;
    }

    internal static unsafe std._Container_base_aux* ReadContainerPointer(std._Aux_cont* auxContainer)
    {
        return *(std._Container_base_aux**)auxContainer;
    }

    /// <summary>
    /// Copies the container's first slot into the iterator, which puts the iterator on what that
    /// slot points to.
    /// </summary>
    internal static unsafe void AssignIteratorFromContainer(std._Iterator_base_aux* iterator, std._Container_base_aux* container)
    {
        *(void**)iterator = *(void**)container;
    }

    /// <summary>
    /// Pairs with AllocateAt, which returns where without allocating, so this delete has nothing to
    /// free.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    internal static unsafe void* AllocateAt(uint size, void* where)
    {
        return where;
    }

    internal static unsafe bool IteratorsEqual(std._Iterator_base_aux* iterator, std._Iterator_base_aux* other)
    {
        return *(void**)iterator == *(void**)other;
    }

    internal static unsafe bool IteratorIsValid(std._Iterator_base_aux* iterator)
    {
        return *(void**)iterator != null;
    }

    /// <summary>
    /// The allocator and count are ignored; the whole buffer is freed through the one-argument
    /// delete.
    /// </summary>
    internal static unsafe void FreeContainerBuffer(std.Allocator* allocator, std._Aux_cont* pointer, uint count)
    {
        delete(pointer);
    }

    internal static unsafe void ReleaseContainerBase(std._Container_base_aux* container)
    {
    }

    /// <summary>
    /// The sentry's ok state is the byte at offset 4; any non-zero value counts as true.
    /// </summary>
    internal static unsafe bool SentryIsOk(std.OutputStream.sentry* sentry)
    {
        return *((byte*)sentry + 4) != 0;
    }

    /// <summary>
    /// Copies both floats of the vector.
    /// </summary>
    internal static unsafe Vector2* CopyVector2(Vector2* target, Vector2* source)
    {
        float* to = (float*)target;
        float* from = (float*)source;
        to[0] = from[0];
        to[1] = from[1];
        return target;
    }

    internal static unsafe Vector2* AssignVector2(Vector2* target, Vector2* source)
    {
        CopyVector2(target, source);
        return target;
    }

    /// <summary>
    /// Offsets add up: the renderer sits 388 bytes into the engine, so this helper sits at engine +
    /// 1260. Every such offset must match the native layout, since nothing checks it.
    /// </summary>
    internal static unsafe N3.LightMeshRenderTargetHelper* GetLightMeshRenderTargetHelper(N3.Renderer* renderer)
    {
        return (N3.LightMeshRenderTargetHelper*)((byte*)renderer + 872);
    }

    /// <summary>
    /// Works in place: AddNode copies the new position and subtracts the previous one to get the
    /// edge vector.
    /// </summary>
    internal static unsafe Vector3* SubtractVector3(Vector3* target, Vector3* other)
    {
        float* to = (float*)target;
        float* from = (float*)other;
        to[0] -= from[0];
        to[1] -= from[1];
        to[2] -= from[2];
        return target;
    }

    /// <summary>
    /// The products and the sum are formed in double and rounded to float once.
    /// </summary>
    internal static unsafe float SquaredLengthVector3(Vector3* vector)
    {
        float* v = (float*)vector;
        return (float)((double)v[0] * v[0] + (double)v[1] * v[1] + (double)v[2] * v[2]);
    }

    /// <summary>
    /// The box's minimum corner is read at offset 28 and its maximum at 40, three floats each. The
    /// tests are strict, so with min (0,0,0) and max (1,1,1) the point (1,0.5,0.5) on a face counts
    /// as outside.
    /// </summary>
    internal static unsafe bool IsPointInsideBox(Intersection.BoundingBox* box, Vector3* point)
    {
        float* min = (float*)((byte*)box + 28);
        float* max = (float*)((byte*)box + 40);
        float* p = (float*)point;

        return p[0] > min[0] && p[0] < max[0]
            && p[1] > min[1] && p[1] < max[1]
            && p[2] > min[2] && p[2] < max[2];
    }

    internal static unsafe bool TestCollisionObject(Intersection.BoundingBox* box, Intersection.CollisionObject* collisionObject)
    {
        return false;
    }

    internal static unsafe bool TestSphere(Intersection.BoundingBox* box, Intersection.Sphere* sphere)
    {
        return false;
    }

    internal static unsafe N3.SetupInfo* GetSetupInfo(N3.Engine* engine)
    {
        return (N3.SetupInfo*)((byte*)engine + 2380);
    }

    /// <summary>
    /// scale is read through its pointer for each component, so all three are multiplied by the
    /// same value.
    /// </summary>
    internal static unsafe Vector3* ScaleVector3(Vector3* vector, float* scale)
    {
        float* v = (float*)vector;
        v[0] *= *scale;
        v[1] *= *scale;
        v[2] *= *scale;
        return vector;
    }

    internal static unsafe Vector3* AddVector3(Vector3* target, Vector3* other)
    {
        float* to = (float*)target;
        float* from = (float*)other;
        to[0] += from[0];
        to[1] += from[1];
        to[2] += from[2];
        return target;
    }

    internal static unsafe Vector2* ReturnVector2(Vector2* vector)
    {
        return vector;
    }

    internal static float fabsf(float value)
    {
        return (float)fabs(value);
    }

    internal static float Abs(float value)
    {
        return fabsf(value);
    }

    internal static float FloatSqrt(float value)
    {
        return (float)sqrt(value);
    }

    internal static float Sqrt(float value)
    {
        return FloatSqrt(value);
    }

    /// <summary>
    /// Gives AddNode's edge cost: (3,4,0) gives sqrt(25) = 5.
    /// </summary>
    internal static unsafe float VectorLength(Vector3* vector)
    {
        float* v = (float*)vector;
        return Sqrt((float)((double)v[0] * v[0] + (double)v[1] * v[1] + (double)v[2] * v[2]));
    }

    /// <summary>
    /// A zero-length vector is left as it is, which avoids dividing by zero; (0,3,4) has length 5
    /// and becomes (0,0.6,0.8).
    /// </summary>
    internal static unsafe Vector3* NormalizeVector3(Vector3* vector)
    {
        float length = VectorLength(vector);
        if (length > 0)
        {
            float* v = (float*)vector;
            v[0] /= length;
            v[1] /= length;
            v[2] /= length;
        }
        return vector;
    }

    internal static unsafe Float4* CopyVector4(Float4* target, Float4* source)
    {
        float* to = (float*)target;
        float* from = (float*)source;
        to[0] = from[0];
        to[1] = from[1];
        to[2] = from[2];
        to[3] = from[3];
        return target;
    }

    internal static unsafe Float4* ReturnVector4(Float4* vector)
    {
        return vector;
    }

    internal static unsafe Vector3* CopyVector3(Vector3* target, Vector3* source)
    {
        float* to = (float*)target;
        float* from = (float*)source;
        to[0] = from[0];
        to[1] = from[1];
        to[2] = from[2];
        return target;
    }

    internal static unsafe Vector3* ReturnVector3(Vector3* vector)
    {
        return vector;
    }

    internal static unsafe void NotifyCollisionStart(Intersection.CollisionObject* collisionObject, Vector3* position)
    {
    }

    internal static unsafe void NotifyCollisionEnd(Intersection.CollisionObject* collisionObject, Vector3* position)
    {
    }

    internal static unsafe N3.CubemapContainer* GetCubemapContainer(N3.Engine* engine)
    {
        return (N3.CubemapContainer*)((byte*)engine + 352);
    }

    internal static unsafe N3.TextureContainer* GetTextureContainer(N3.Engine* engine)
    {
        return (N3.TextureContainer*)((byte*)engine + 56);
    }

    /// <summary>
    /// Every renderer call in the wrapper starts here, 388 bytes past the engine pointer.
    /// </summary>
    internal static unsafe N3.Renderer* GetRenderer(N3.Engine* engine)
    {
        return (N3.Renderer*)((byte*)engine + 388);
    }

    internal static unsafe void ReleaseVector3(Vector3* vector)
    {
    }

    internal static unsafe Vector3* SetVector3(Vector3* vector, float x, float y, float z)
    {
        float* v = (float*)vector;
        v[0] = x;
        v[1] = y;
        v[2] = z;
        return vector;
    }

    internal static unsafe void ReleaseVector4(Float4* vector)
    {
    }

    internal static unsafe N3.ModelFactory* GetModelFactory(N3.Engine* engine)
    {
        return (N3.ModelFactory*)((byte*)engine + 264);
    }

    internal static unsafe void ReleaseVector2(Vector2* vector)
    {
    }

    /// <summary>
    /// AddSpotLight writes its two cone angles through this.
    /// </summary>
    internal static unsafe Vector2* SetVector2(Vector2* vector, float x, float y)
    {
        float* v = (float*)vector;
        v[0] = x;
        v[1] = y;
        return vector;
    }

    /// <summary>
    /// Returns null until CreateScene has set EngineInstance, so the offset helpers above need the
    /// engine created first.
    /// </summary>
    internal static unsafe N3.Engine* GetEngine()
    {
        return EngineInstance;
    }

    internal static unsafe N3.FontContainer* GetFontContainer(N3.Engine* engine)
    {
        return (N3.FontContainer*)((byte*)engine + 188);
    }

    /// <summary>
    /// 64 bytes is a 4x4 matrix of floats.
    /// </summary>
    internal static unsafe Matrix* CopyMatrix(Matrix* target, Matrix* source)
    {
        memcpy(target, source, 64u);
        return target;
    }

    /// <summary>
    /// The target's pointer is nulled first so ReserveString writes a new block without reading the
    /// old one. Copying "abc" reserves 8 + 3 + 1 = 12 bytes, stores size 3 and capacity 3, and
    /// copies 3 bytes to offsets 8 to 10, leaving byte 11 as the zero terminator from the zeroed
    /// block. A source with a null block has length 0, so nothing is copied.
    /// </summary>
    internal static unsafe TiXmlString* CopyTiXmlString(TiXmlString* target, TiXmlString* source)
    {
        *(void**)target = null;
        ReserveString(target, GetStringLength(source));
        memcpy(GetStringStart(target), GetStringData(source), GetStringLength(target));
        return target;
    }

    /// <summary>
    /// The characters start 8 bytes into the block, after the size and capacity words;
    /// GetStringStart computes the same address.
    /// </summary>
    internal static unsafe sbyte* GetStringData(TiXmlString* text)
    {
        return (sbyte*)(*(byte**)text + 8);
    }

    internal static unsafe void ReserveString(TiXmlString* text, uint size)
    {
        ReserveString(text, size, size);
    }

    /// <summary>
    /// A string block holds the size at 0 and the capacity at 4, then the characters at 8.
    /// </summary>
    internal static unsafe void ReserveString(TiXmlString* text, uint size, uint capacity)
    {
        // 8 header bytes, capacity characters and one terminator byte. The block address is stored
        // as a 4-byte int, which relies on the below-2 GB rule of AllocateHeapBlock.
        uint* block = (uint*)AllocateHeapBlock(8u + capacity + 1u);
        block[0] = size;
        block[1] = capacity;
        *(int*)text = (int)block;
    }

    /// <summary>
    /// A null block reads as length 0; otherwise the size word at offset 0 is returned.
    /// </summary>
    internal static unsafe uint GetStringLength(TiXmlString* text)
    {
        return *(int*)text == 0 ? 0u : *(uint*)*(int*)text;
    }

    internal static unsafe sbyte* GetStringStart(TiXmlString* text)
    {
        return (sbyte*)(*(byte**)text + 8);
    }

    /// <summary>
    /// These casts return null for every node, so a caller's type test never matches.
    /// </summary>
    internal static unsafe TiXmlDocument* ToDocument(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlElement* ToElement(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlComment* ToComment(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlUnknown* ToUnknown(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlText* ToText(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlDeclaration* ToDeclaration(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlDocument* AsDocument(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlElement* AsElement(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlComment* AsComment(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlUnknown* AsUnknown(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlText* AsText(TiXmlNode* node)
    {
        return null;
    }

    internal static unsafe TiXmlDeclaration* AsDeclaration(TiXmlNode* node)
    {
        return null;
    }

    /// <summary>
    /// These accessors return their argument unchanged.
    /// </summary>
    internal static unsafe TiXmlText* TextSelf(TiXmlText* text)
    {
        return text;
    }

    internal static unsafe TiXmlText* TextSelfConst(TiXmlText* text)
    {
        return text;
    }

    internal static unsafe TiXmlUnknown* UnknownSelf(TiXmlUnknown* unknown)
    {
        return unknown;
    }

    internal static unsafe TiXmlUnknown* UnknownSelfConst(TiXmlUnknown* unknown)
    {
        return unknown;
    }

    /// <summary>
    /// Only the first pointer slot is copied, so both handles then refer to the same node.
    /// </summary>
    internal static unsafe TiXmlHandle* AssignHandle(TiXmlHandle* target, TiXmlHandle* source)
    {
        *(void**)target = *(void**)source;
        return target;
    }

    // The std value types copy their first pointer slot, as AssignHandle does.
    internal static unsafe void AssignHolderValue(std.ValueHolder* target, std.ValueHolder* source)
    {
        *(void**)target = *(void**)source;
    }

    internal static unsafe void AssignBoxedValue(std.BoxedValue* target, std.BoxedValue* source)
    {
        *(void**)target = *(void**)source;
    }

    internal static unsafe void AssignRefValue(std.ValueRef* target, std.ValueRef* source)
    {
        *(void**)target = *(void**)source;
    }

    internal static unsafe void AssignSlotValue(std.ValueSlot* target, std.ValueSlot* source)
    {
        *(void**)target = *(void**)source;
    }

    internal static unsafe void AssignHandleValue(std.HandleBase* target, std.HandleBase* source)
    {
        *(void**)target = *(void**)source;
    }
}
