/*
 * Keeps fixed-layout structures in raw memory through byte offsets on a 32-bit layout: small float
 * vectors and 3x3 matrices, growable arrays of lights, graph edges and nodes, decals and spheres,
 * a ray-versus-box test, and read access to TinyXML nodes and attributes. Each list shares one
 * header: the element block pointer at 0, capacity at 4, count at 6, growth step at 8 and a flag
 * byte at 10, all written by the Init*Storage methods. Add grows a full block by the step through
 * Resize*, which copies elements with the type's Copy* method and frees the old block with the
 * type's Delete* method. Decals own a string each, so their block carries a count prefix, and
 * their copy and delete go through AssignString and DestroyString. A list must be initialized
 * before use and released with its Release* method so that its block is freed once.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// Copies x, y and z and sets w to 1, the homogeneous form of a position, then returns s so
    /// calls can be chained.
    /// </summary>
    internal static Float4* 
      CopyFloat3ToFloat4(Float4* s, Vector3* aVector3)
    {
        float* target = (float*)s;
        float* source = (float*)aVector3;

        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        target[3] = 1;

        return s;
    }

    /// <summary>
    /// Writes the four components in the order x, y, z, w and returns s; WriteFloat4Components does
    /// the same without a result.
    /// </summary>
    internal static Float4*
      SetFloat4(Float4* s,
      float aX, float anY, float aZ, float aW)
    {
        float* target = (float*)s;

        target[0] = aX;
        target[1] = anY;
        target[2] = aZ;
        target[3] = aW;

        return s;
    }

    /// <summary>
    /// Same writes as SetFloat4, for callers that need no return value.
    /// </summary>
    internal static void WriteFloat4Components(Float4* s,
      float anX, float aY, float aZ, float aW)
    {
        float* target = (float*)s;

        target[0] = anX;
        target[1] = aY;
        target[2] = aZ;
        target[3] = aW;
    }

    /// <summary>
    /// Keeps x, y and z and drops w without dividing by it, so (2, 4, 6, 2) becomes (2, 4, 6), not
    /// (1, 2, 3).
    /// </summary>
    internal static Vector3* CopyFloat4ToFloat3(Vector3* s, Float4* aVector4)
    {
        float* target = (float*)s;
        float* source = (float*)aVector4;

        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
    
        return s;
    }

    internal static void SetFloat3(Vector3* s, float anX, float aY, float aZ)
    {
        float* target = (float*)s;

        target[0] = anX;
        target[1] = aY;
        target[2] = aZ;
    }

    /// <summary>
    /// Clears the block pointer, then InitObjectListStorage fills the whole header and replaces
    /// that pointer with a block of aNrOfRecommendedItems four-byte slots.
    /// </summary>
    internal static ObjectList* InitObjectList(
      ObjectList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(int*)s = 0;
        InitObjectListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
        return s;
    }

    /// <summary>
    /// Frees the slot block directly and zeroes every header field, so the list reads as empty with
    /// no storage; the instances the slots point to are not freed here.
    /// </summary>
    internal static void ReleaseObjectList(ObjectList* s)
    {
        DeallocateRaw((void*)*(int*)s);
        *(int*)s = 0;
        *(short*)((byte*)s + 4) = 0;
        *(short*)((byte*)s + 6) = 0;
        *(short*)((byte*)s + 8) = 0;
        *(sbyte*)((byte*)s + 10) = 0;
    }

    /// <summary>
    /// Returns the address of slot *anIndex at four bytes per pointer; the index is cut to 16 bits,
    /// so 65537 addresses slot 1, and it is not checked against the count.
    /// </summary>
    internal static N3.Instance** GetObjectSlot(
      ObjectList* s,
      int* anIndex)
    {
        return (N3.Instance**)(*(int*)s + (ushort)*anIndex * 4);
    }

    /// <summary>
    /// Reads the count at offset 6 as unsigned, so the result lies between 0 and 65535.
    /// </summary>
    internal static int GetObjectListCount(
      ObjectList* s)
    {
        return *(ushort*)((byte*)s + 6);
    }

    /// <summary>
    /// Same two steps as InitObjectList, with 32-byte elements.
    /// </summary>
    internal static PointLightList* InitPointLightList(
      PointLightList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(int*)s = 0;
        InitPointLightListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
        return s;
    }

    /// <summary>
    /// Deletes the block with flags 3, whose low bit frees it, only when one is set, then zeroes
    /// the header so that a second release finds a null block.
    /// </summary>
    internal static void ReleasePointLightList(PointLightList* s)
    {
        N3.PointLightData* value = (N3.PointLightData*)*(int*)s;
        if (value != null)
        {
            DeletePointLightArray(value, 3u);
        }
        *(int*)s = 0;
        *(short*)((byte*)s + 4) = 0;
        *(short*)((byte*)s + 6) = 0;
        *(short*)((byte*)s + 8) = 0;
        *(sbyte*)((byte*)s + 10) = 0;
    }

    /// <summary>
    /// Element *anIndex at 32 bytes each, with the index cut to 16 bits; index 3 lies at block +
    /// 96.
    /// </summary>
    internal static N3.PointLightData* GetPointLight(
      PointLightList* s,
      int* anIndex)
    {
        return (N3.PointLightData*)(*(int*)s + (ushort)*anIndex * 32);
    }

    /// <summary>
    /// When count equals capacity the block grows by the step first: capacity 4 with step 4 becomes
    /// 8 before the fifth light is copied into slot 4 and the count goes to 5.
    /// </summary>
    internal static void AddPointLight(
      PointLightList* s,
      N3.PointLightData* anObject)
    {
        if (*(ushort*)((byte*)s + 6) == *(ushort*)((byte*)s + 4))
        {
            ResizePointLightList(s, *(ushort*)((byte*)s + 4) + *(ushort*)((byte*)s + 8));
        }

        CopyPointLight(
          (N3.PointLightData*)(*(int*)s + *(ushort*)((byte*)s + 6) * 32),
          anObject);
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    /// <summary>
    /// Overwrites slot anItemNumber with the last light and drops the count, so removal takes
    /// constant time but the order changes: removing index 1 from [A, B, C] leaves [A, C].
    /// </summary>
    internal static void RemovePointLightAt(
      PointLightList* s,
      int anItemNumber)
    {
        CopyPointLight(
          (N3.PointLightData*)(*(int*)s + (ushort)anItemNumber * 32),
          (N3.PointLightData*)(*(int*)s + (*(ushort*)((byte*)s + 6) - 1) * 32));
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) - 1);
    }

    /// <summary>
    /// Only the count is reset; the block and its capacity stay for reuse.
    /// </summary>
    internal static void ClearPointLights(
      PointLightList* s)
    {
        *(short*)((byte*)s + 6) = 0;
    }

    internal static int GetPointLightCount(
      PointLightList* s)
    {
        return *(ushort*)((byte*)s + 6);
    }

    /// <summary>
    /// As InitPointLightList, with 92-byte elements.
    /// </summary>
    internal static SpotLightList* InitSpotLightList(
      SpotLightList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(int*)s = 0;
        InitSpotLightListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
        return s;
    }

    /// <summary>
    /// As ReleasePointLightList, for the spot light block.
    /// </summary>
    internal static void ReleaseSpotLightList(SpotLightList* s)
    {
        N3.SpotLightData* value = (N3.SpotLightData*)*(int*)s;
        if (value != null)
        {
            DeleteSpotLightArray(value, 3u);
        }
        *(int*)s = 0;
        *(short*)((byte*)s + 4) = 0;
        *(short*)((byte*)s + 6) = 0;
        *(short*)((byte*)s + 8) = 0;
        *(sbyte*)((byte*)s + 10) = 0;
    }

    internal static N3.SpotLightData* GetSpotLight(
      SpotLightList* s,
      int* anIndex)
    {
        // Elements are 92 bytes each, so index 2 sits at block + 184.
        return (N3.SpotLightData*)(*(int*)s + (ushort)*anIndex * 92);
    }

    /// <summary>
    /// Grows to capacity plus step when full, like AddPointLight, then copies the light with
    /// CopySpotLight, including its 16-float matrix.
    /// </summary>
    internal static void AddSpotLight(
      SpotLightList* s,
      N3.SpotLightData* anObject)
    {
        if (*(ushort*)((byte*)s + 6) == *(ushort*)((byte*)s + 4))
        {
            ResizeSpotLightList(s, *(ushort*)((byte*)s + 4) + *(ushort*)((byte*)s + 8));
        }

        CopySpotLight(
          (N3.SpotLightData*)(*(int*)s + *(ushort*)((byte*)s + 6) * 92),
          anObject);
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    /// <summary>
    /// Moves the last spot light into the freed slot, so the list loses its order.
    /// </summary>
    internal static void RemoveSpotLightAt(
      SpotLightList* s,
      int anItemNumber)
    {
        CopySpotLight(
          (N3.SpotLightData*)(*(int*)s + (ushort)anItemNumber * 92),
          (N3.SpotLightData*)(*(int*)s + (*(ushort*)((byte*)s + 6) - 1) * 92));
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) - 1);
    }

    internal static void ClearSpotLights(
      SpotLightList* s)
    {
        *(short*)((byte*)s + 6) = 0;
    }

    internal static int GetSpotLightCount(
      SpotLightList* s)
    {
        return *(ushort*)((byte*)s + 6);
    }

    /// <summary>
    /// As InitPointLightList, with 16-byte edges.
    /// </summary>
    internal static EdgeList* InitEdgeList(
      EdgeList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(int*)s = 0;
        InitEdgeListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
        return s;
    }

    /// <summary>
    /// Frees the edge block when one is set and clears the header.
    /// </summary>
    internal static void ReleaseEdgeList(EdgeList* s)
    {
        AI.NGEdge* value = (AI.NGEdge*)*(int*)s;
        if (value != null)
        {
            DeleteEdgeArray(value, 3u);
        }
        *(int*)s = 0;
        *(short*)((byte*)s + 4) = 0;
        *(short*)((byte*)s + 6) = 0;
        *(short*)((byte*)s + 8) = 0;
        *(sbyte*)((byte*)s + 10) = 0;
    }

    /// <summary>
    /// Frees the current block and builds a new one with the given sizes, so the count is back to 0
    /// and every stored edge is gone; unlike ReleaseEdgeList, it leaves the list usable.
    /// </summary>
    internal static void ResetEdgeList(EdgeList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        AI.NGEdge* value = (AI.NGEdge*)*(int*)s;
        if (value != null)
        {
            DeleteEdgeArray(value, 3u);
        }
        *(int*)s = 0;
        InitEdgeListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
    }

    internal static AI.NGEdge* GetEdge(
      EdgeList* s,
      int* anIndex)
    {
        // Edge *anIndex at 16 bytes each, with the index cut to 16 bits.
        return (AI.NGEdge*)(*(int*)s + (ushort)*anIndex * 16);
    }

    /// <summary>
    /// Reads slot count - 1, the most recently added edge; with count 3 that is block + 32.
    /// </summary>
    internal static AI.NGEdge* GetLastEdge(
      EdgeList* s)
    {
        return (AI.NGEdge*)(*(int*)s + (*(ushort*)((byte*)s + 6) - 1) * 16);
    }

    /// <summary>
    /// Appends after growing the block by the step when count equals capacity.
    /// </summary>
    internal static void AddEdge(
      EdgeList* s,
      AI.NGEdge* anObject)
    {
        if (*(ushort*)((byte*)s + 6) == *(ushort*)((byte*)s + 4))
        {
            ResizeEdgeList(s, *(ushort*)((byte*)s + 4) + *(ushort*)((byte*)s + 8));
        }

        CopyEdge(
          (AI.NGEdge*)(*(int*)s + *(ushort*)((byte*)s + 6) * 16),
          anObject);
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    /// <summary>
    /// Pops by dropping the count; the edge bytes stay in the block until the next AddEdge
    /// overwrites them.
    /// </summary>
    internal static void RemoveLastEdge(
      EdgeList* s)
    {
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) - 1);
    }

    internal static void ClearEdges(
      EdgeList* s)
    {
        *(short*)((byte*)s + 6) = 0;
    }

    internal static int GetEdgeCount(
      EdgeList* s)
    {
        return *(ushort*)((byte*)s + 6);
    }

    /// <summary>
    /// As InitPointLightList, with 44-byte nodes.
    /// </summary>
    internal static NodeList* InitNodeList(
      NodeList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(int*)s = 0;
        InitNodeListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
        return s;
    }

    internal static void ReleaseNodeList(NodeList* s)
    {
        AI.NGNode* value = (AI.NGNode*)*(int*)s;
        if (value != null)
        {
            DeleteNodeArray(value, 3u);
        }
        *(int*)s = 0;
        *(short*)((byte*)s + 4) = 0;
        *(short*)((byte*)s + 6) = 0;
        *(short*)((byte*)s + 8) = 0;
        *(sbyte*)((byte*)s + 10) = 0;
    }

    /// <summary>
    /// Like ResetEdgeList, the old node block is freed before the new one is made, so any node
    /// pointer taken earlier no longer points into the list.
    /// </summary>
    internal static void ResetNodeList(NodeList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        AI.NGNode* value = (AI.NGNode*)*(int*)s;
        if (value != null)
        {
            DeleteNodeArray(value, 3u);
        }
        *(int*)s = 0;
        InitNodeListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
    }

    internal static AI.NGNode* GetNode(
      NodeList* s,
      int* anIndex)
    {
        // Node *anIndex at 44 bytes each; index 2 is at block + 88.
        return (AI.NGNode*)(*(int*)s + (ushort)*anIndex * 44);
    }

    internal static AI.NGNode* GetLastNode(
      NodeList* s)
    {
        // The last node is at (count - 1) * 44; with count 5 that is block + 176.
        return (AI.NGNode*)(*(int*)s + (*(ushort*)((byte*)s + 6) - 1) * 44);
    }

    /// <summary>
    /// Same growth rule as AddEdge, copying with CopyNode.
    /// </summary>
    internal static void AddNode(
      NodeList* s,
      AI.NGNode* anObject)
    {
        if (*(ushort*)((byte*)s + 6) == *(ushort*)((byte*)s + 4))
        {
            ResizeNodeList(s, *(ushort*)((byte*)s + 4) + *(ushort*)((byte*)s + 8));
        }

        CopyNode(
          (AI.NGNode*)(*(int*)s + *(ushort*)((byte*)s + 6) * 44),
          anObject);
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    /// <summary>
    /// Pops the last node by dropping the count only.
    /// </summary>
    internal static void RemoveLastNode(
      NodeList* s)
    {
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) - 1);
    }

    internal static void ClearNodes(
      NodeList* s)
    {
        *(short*)((byte*)s + 6) = 0;
    }

    internal static int GetNodeCount(
      NodeList* s)
    {
        return *(ushort*)((byte*)s + 6);
    }

    /// <summary>
    /// As InitPointLightList, but the storage comes from NewDecalArray, which prefixes the block
    /// with its element count.
    /// </summary>
    internal static DecalList* InitDecalList(
      DecalList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(int*)s = 0;
        InitDecalListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
        return s;
    }

    /// <summary>
    /// Through DeleteDecalArray, each decal's string is released before the block.
    /// </summary>
    internal static void ReleaseDecalList(DecalList* s)
    {
        N3.DecalData* value = (N3.DecalData*)*(int*)s;
        if (value != null)
        {
            DeleteDecalArray(value, 3u);
        }
        *(int*)s = 0;
        *(short*)((byte*)s + 4) = 0;
        *(short*)((byte*)s + 6) = 0;
        *(short*)((byte*)s + 8) = 0;
        *(sbyte*)((byte*)s + 10) = 0;
    }

    internal static N3.DecalData* GetDecal(
      DecalList* s,
      int* anIndex)
    {
        // 88 bytes per element; the stored pointer already points past the count prefix, so index
        // 0 is the pointer itself.
        return (N3.DecalData*)(*(int*)s + (ushort)*anIndex * 88);
    }

    /// <summary>
    /// Copying with CopyDecal gives the new element its own string copy, so anObject keeps its
    /// buffer.
    /// </summary>
    internal static void AddDecal(
      DecalList* s,
      N3.DecalData* anObject)
    {
        if (*(ushort*)((byte*)s + 6) == *(ushort*)((byte*)s + 4))
        {
            ResizeDecalList(s, *(ushort*)((byte*)s + 4) + *(ushort*)((byte*)s + 8));
        }

        CopyDecal(
          (N3.DecalData*)(*(int*)s + *(ushort*)((byte*)s + 6) * 88),
          anObject);
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    /// <summary>
    /// Swap-removes like RemovePointLightAt; the last decal's string is copied into the slot
    /// through AssignString, and the vacated last slot keeps its own copy until it is overwritten
    /// or released.
    /// </summary>
    internal static void RemoveDecalAt(
      DecalList* s,
      int anItemNumber)
    {
        CopyDecal(
          (N3.DecalData*)(*(int*)s + (ushort)anItemNumber * 88),
          (N3.DecalData*)(*(int*)s + (*(ushort*)((byte*)s + 6) - 1) * 88));
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) - 1);
    }

    internal static void ClearDecals(
      DecalList* s)
    {
        *(short*)((byte*)s + 6) = 0;
    }

    internal static int GetDecalCount(
      DecalList* s)
    {
        return *(ushort*)((byte*)s + 6);
    }

    /// <summary>
    /// As InitPointLightList, with 36-byte spheres.
    /// </summary>
    internal static SphereList* InitSphereList(
      SphereList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(int*)s = 0;
        InitSphereListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag);
        return s;
    }

    internal static Intersection.Sphere* GetSphere(
      SphereList* s,
      int* anIndex)
    {
        // Sphere *anIndex at 36 bytes each.
        return (Intersection.Sphere*)(*(int*)s + (ushort)*anIndex * 36);
    }

    internal static Intersection.Sphere* GetLastSphere(
      SphereList* s)
    {
        // The last sphere is at (count - 1) * 36; with count 2 that is block + 36.
        return (Intersection.Sphere*)(*(int*)s + (*(ushort*)((byte*)s + 6) - 1) * 36);
    }

    /// <summary>
    /// Appends after growing when full; ResizeSphereList frees the old block through the generic
    /// DeleteArray.
    /// </summary>
    internal static void AddSphere(
      SphereList* s,
      Intersection.Sphere* anObject)
    {
        if (*(ushort*)((byte*)s + 6) == *(ushort*)((byte*)s + 4))
        {
            ResizeSphereList(s, *(ushort*)((byte*)s + 4) + *(ushort*)((byte*)s + 8));
        }

        CopySphere(
          (Intersection.Sphere*)(*(int*)s + *(ushort*)((byte*)s + 6) * 36),
          anObject);
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    /// <summary>
    /// Takes the upper-left 3x3 of aMatrix through CopyTransformToMatrix3.
    /// </summary>
    internal static Matrix3* InitMatrix3FromTransform(
      Matrix3* s,
      Matrix* aMatrix)
    {
        CopyTransformToMatrix3(s, aMatrix);
        return s;
    }

    /// <summary>
    /// Leaves all nine elements as they are.
    /// </summary>
    internal static void ResetMatrix3(Matrix3* s)
    {
    }

    /// <summary>
    /// Slab test: for each axis, the distances t at which the ray crosses the box's two planes
    /// narrow one shared interval, and the ray hits when that interval stays open. ray holds the
    /// origin at 0..2 and the direction at 3..5; box holds the minimum corner at 7..9 and the
    /// maximum corner at 10..12.
    /// </summary>
    internal static Boolean RayIntersectsBox(
          Intersection.Ray* aRay,
          Intersection.BoundingBox* anAABB)
    {
        float* ray = (float*)aRay;
        float* box = (float*)anAABB;
        float min;
        float max;
        float minY;
        float maxY;
        float minZ;
        float maxZ;

        // A negative direction swaps which plane is met first, so min keeps the smaller t.
        // Example: origin x 0, direction x -1 and box x from 1 to 2 give min = -2 and max = -1.
        if (ray[3] >= 0)
        {
            // The division runs in double; a zero direction gives infinities, or NaN when the
            // origin lies on the plane.
            min = (float)(((double)box[7] - ray[0]) / ray[3]);
            max = (float)(((double)box[10] - ray[0]) / ray[3]);
        }
        else
        {
            min = (float)(((double)box[10] - ray[0]) / ray[3]);
            max = (float)(((double)box[7] - ray[0]) / ray[3]);
        }

        if (ray[4] >= 0)
        {
            minY = (float)(((double)box[8] - ray[1]) / ray[4]);
            maxY = (float)(((double)box[11] - ray[1]) / ray[4]);
        }
        else
        {
            minY = (float)(((double)box[11] - ray[1]) / ray[4]);
            maxY = (float)(((double)box[8] - ray[1]) / ray[4]);
        }

        // Disjoint x and y intervals mean the ray passes the box; x in [1, 2] with y in [3, 4]
        // returns false here.
        if (min > maxY || minY > max)
        {
            return false;
        }

        // Narrows to the overlap of x and y before z is tested.
        if (minY > min)
        {
            min = minY;
        }

        if (maxY < max)
        {
            max = maxY;
        }

        if (ray[5] >= 0)
        {
            minZ = (float)(((double)box[9] - ray[2]) / ray[5]);
            maxZ = (float)(((double)box[12] - ray[2]) / ray[5]);
        }
        else
        {
            minZ = (float)(((double)box[12] - ray[2]) / ray[5]);
            maxZ = (float)(((double)box[9] - ray[2]) / ray[5]);
        }

        // Same rejection against the z interval.
        if (min > maxZ || minZ > max)
        {
            return false;
        }

        if (minZ > min)
        {
            min = minZ;
        }

        if (maxZ < max)
        {
            max = maxZ;
        }

        // A hit needs the final interval to have positive length. With origin 0, direction (1, 1,
        // 1) and a box from (1, 1, 1) to (2, 2, 2), every axis gives [1, 2], and 1 < 2 returns
        // true. The sign of t is not tested, so an interval wholly behind the origin also counts.
        if (min < max)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Releasing a node handle takes no work, so this method and the Ey and Fv forms are empty.
    /// </summary>
    internal static void ReleaseExNodeHandle(std.ExList._Node** _Ptr)
    {
    }

    internal static void ReleaseEyNodeHandle(std.EyList._Node** _Ptr)
    {
    }

    /// <summary>
    /// Flags 0 destroy the node value but keep the node memory.
    /// </summary>
    internal static void DestroyFvNodeValue(std.FvList._Node* _Ptr)
    {
        DestroyFvNodeStorage(_Ptr, 0u);
    }

    /// <summary>
    /// Identical pointers return at once and leave the byte as it is.
    /// </summary>
    internal static void SwapBytes(sbyte* _Left, sbyte* _Right)
    {
        if (_Left != _Right)
        {
            sbyte _Tmp = *_Left;
            *_Left = *_Right;
            *_Right = _Tmp;
        }
    }

    /// <summary>
    /// Returns s with no field written, as do the other Copy*From* inserter, iterator and allocator
    /// forms here; __value is not read.
    /// </summary>
    internal static std.BoxedInserter* CopyInserterFromBoxed(std.BoxedInserter* s, std.BoxedValue* __value)
    {
        return s;
    }

    internal static std.RefInserter* CopyInserterFromRef(std.RefInserter* s, std.ValueRef* __value)
    {
        return s;
    }

    internal static std.SlotInserter* CopyInserterFromSlot(std.SlotInserter* s, std.ValueSlot* __value)
    {
        return s;
    }

    internal static void ReleaseFvNodeHandle(std.FvList._Node** _Ptr)
    {
    }

    internal static std.BoxedIterator* CopyIteratorFromBoxed(std.BoxedIterator* s, std.BoxedValue* __value)
    {
        return s;
    }

    /// <summary>
    /// Destroys the value with flags 0, so the node memory itself is kept.
    /// </summary>
    internal static void DestroyExNode(std.ExList._Node* _Ptr)
    {
        DestroyExNodeStorage(_Ptr, 0u);
    }

    /// <summary>
    /// Stores the node pointer held at _Val into the four bytes that AllocateAt returns for _Ptr;
    /// nothing is written when that result is null.
    /// </summary>
    internal static void AllocateExNodeHandle(std.ExList._Node** _Ptr, std.ExList._Node** _Val)
    {
        std.ExList._Node** handle = (std.ExList._Node**)AllocateAt(4u, _Ptr);
        if (handle != null)
        {
            *(int*)handle = *(int*)_Val;
        }
    }

    internal static std.RefIterator* CopyIteratorFromRef(std.RefIterator* s, std.ValueRef* __value)
    {
        return s;
    }

    internal static void DestroyEyNode(std.EyList._Node* _Ptr)
    {
        DestroyEyNodeStorage(_Ptr, 0u);
    }

    internal static void AllocateEyNodeHandle(std.EyList._Node** _Ptr, std.EyList._Node** _Val)
    {
        std.EyList._Node** handle = (std.EyList._Node**)AllocateAt(4u, _Ptr);
        if (handle != null)
        {
            *(int*)handle = *(int*)_Val;
        }
    }

    internal static std.SlotIterator* CopyIteratorFromSlot(std.SlotIterator* s, std.ValueSlot* __value)
    {
        return s;
    }

    internal static void AllocateFvNodeHandle(std.FvList._Node** _Ptr, std.FvList._Node** _Val)
    {
        std.FvList._Node** handle = (std.FvList._Node**)AllocateAt(4u, _Ptr);
        if (handle != null)
        {
            *(int*)handle = *(int*)_Val;
        }
    }

    /// <summary>
    /// The allocator copies carry no state, so s comes back as it is.
    /// </summary>
    internal static std.Allocator* CopyAllocatorFromBoxed(std.Allocator* s, std.BoxedValue* __value)
    {
        return s;
    }

    internal static std.Allocator* CopyAllocatorFromRef(std.Allocator* s, std.ValueRef* __value)
    {
        return s;
    }

    internal static std.Allocator* CopyAllocatorFromSlot(std.Allocator* s, std.ValueSlot* __value)
    {
        return s;
    }

    /// <summary>
    /// Resets the room, then frees it only when the low flag bit is set; s is returned either way,
    /// so after a freeing call the result must not be dereferenced.
    /// </summary>
    internal static void* DestroyRoom(N3.Room* s, uint __flags)
    {
        ResetRoom(s);
        if ((__flags & 1) != 0)
        {
            delete(s);
        }

        return s;
    }

    /// <summary>
    /// The vector deleting destructor of an array whose elements release nothing: as in
    /// DestroyRoom, bit 1 of the flags frees the block.
    /// </summary>
    internal static void* DeleteArray<T>(T* s, uint __flags) where T : unmanaged
    {
        if ((__flags & 1) != 0)
        {
            delete(s);
        }

        return s;
    }

    /// <summary>
    /// Light elements release nothing, so the generic DeleteArray serves; the same holds for the
    /// spot light, edge and node forms below.
    /// </summary>
    internal static void* DeletePointLightArray(N3.PointLightData* s, uint __flags)
    {
        return DeleteArray(s, __flags);
    }

    internal static void* DeleteSpotLightArray(N3.SpotLightData* s, uint __flags)
    {
        return DeleteArray(s, __flags);
    }

    internal static void* DeleteEdgeArray(AI.NGEdge* s, uint __flags)
    {
        return DeleteArray(s, __flags);
    }

    internal static void* DeleteNodeArray(AI.NGNode* s, uint __flags)
    {
        return DeleteArray(s, __flags);
    }

    internal static void* DeleteDecalArray(N3.DecalData* s, uint __flags)
    {
        // Each decal's string at 52 is released before the block, whose count sits just before
        // the elements (NewDecalArray).
        int* block = (int*)s - 1;
        // The count read here is the one NewDecalArray stored, the capacity, so the string of
        // every allocated slot is released, not only those in use.
        for (int i = 0; i < *block; i++)
        {
            DestroyString((std.ValueBuffer*)((byte*)s + i * 88 + 52));
        }

        // The block starts at the prefix, so that address, not s, is the one freed.
        DeleteArray(block, __flags);
        return s;
    }

    /// <summary>
    /// A ValueBuffer holds at 0 a pointer to its own NUL-terminated copy and at 4 the length; all
    /// zero is the empty string. The new copy is made before the old one is freed, so assigning a
    /// string to itself keeps it.
    /// </summary>
    internal static void AssignString(std.ValueBuffer* target, std.ValueBuffer* source)
    {
        // The length comes from the source; when the source pointer is 0, no copy is made and the
        // target gets a null pointer.
        int length = *(int*)((byte*)source + 4);
        sbyte* text = null;

        if (*(int*)source != 0)
        {
            // One byte beyond the length is reserved, but memcpy copies only the length bytes.
            text = (sbyte*)AllocateHeapBlock((uint)length + 1);
            memcpy(text, (void*)*(int*)source, (uint)length);
        }

        DeallocateRaw((void*)*(int*)target);
        *(int*)target = (int)text;
        *(int*)((byte*)target + 4) = length;
    }

    /// <summary>
    /// Frees the copy and zeroes pointer and length, so the buffer holds no block that could be
    /// freed a second time.
    /// </summary>
    internal static void DestroyString(std.ValueBuffer* s)
    {
        DeallocateRaw((void*)*(int*)s);
        *(int*)s = 0;
        *(int*)((byte*)s + 4) = 0;
    }

    /// <summary>
    /// Element layout, 32 bytes: a float at 0, a Vector3 from 4 to 16 and a Float4 from 16 to 32.
    /// </summary>
    internal static N3.PointLightData* CopyPointLight(N3.PointLightData* s, N3.PointLightData* aLight)
    {
        *(float*)s = *(float*)aLight;
        CopyVector3((Vector3*)((byte*)s + 4), (Vector3*)((byte*)aLight + 4));
        CopyVector4((Float4*)((byte*)s + 16), (Float4*)((byte*)aLight + 16));
        return s;
    }

    /// <summary>
    /// Element layout, 92 bytes: a float at 0, a Vector2 from 4 to 12, a Float4 from 12 to 28 and a
    /// 64-byte Matrix from 28 to 92.
    /// </summary>
    internal static N3.SpotLightData* CopySpotLight(N3.SpotLightData* s, N3.SpotLightData* aLight)
    {
        *(float*)s = *(float*)aLight;
        CopyVector2((Vector2*)((byte*)s + 4), (Vector2*)((byte*)aLight + 4));
        CopyVector4((Float4*)((byte*)s + 12), (Float4*)((byte*)aLight + 12));
        CopyMatrix((Matrix*)((byte*)s + 28), (Matrix*)((byte*)aLight + 28));
        return s;
    }

    /// <summary>
    /// Element layout, 16 bytes: a float at 0, an IndexPair of two ints from 4 to 12 and an int at
    /// 12.
    /// </summary>
    internal static AI.NGEdge* CopyEdge(AI.NGEdge* s, AI.NGEdge* anEdge)
    {
        *(float*)s = *(float*)anEdge;
        CopyIndexPair((IndexPair*)((byte*)s + 4), (IndexPair*)((byte*)anEdge + 4));
        *(int*)((byte*)s + 12) = *(int*)((byte*)anEdge + 12);
        return s;
    }

    /// <summary>
    /// Element layout, 44 bytes: ints at 0, 4 and 8, a two-int ValuePair at 12, floats at 20 and
    /// 24, a Vector3 from 28 to 40 and an int at 40.
    /// </summary>
    internal static AI.NGNode* CopyNode(AI.NGNode* s, AI.NGNode* aNode)
    {
        *(int*)s = *(int*)aNode;
        *(int*)((byte*)s + 4) = *(int*)((byte*)aNode + 4);
        *(int*)((byte*)s + 8) = *(int*)((byte*)aNode + 8);
        CopyValuePair((ValuePair*)((byte*)s + 12), (ValuePair*)((byte*)aNode + 12));
        *(float*)((byte*)s + 20) = *(float*)((byte*)aNode + 20);
        *(float*)((byte*)s + 24) = *(float*)((byte*)aNode + 24);
        CopyVector3((Vector3*)((byte*)s + 28), (Vector3*)((byte*)aNode + 28));
        *(int*)((byte*)s + 40) = *(int*)((byte*)aNode + 40);
        return s;
    }

    /// <summary>
    /// Element layout, 88 bytes: a float, a Vector3 at 4, a Float4 at 16, ints at 32 and 36, a
    /// Vector3 at 40, the string at 52 and floats at 80 and 84.
    /// </summary>
    internal static N3.DecalData* CopyDecal(N3.DecalData* s, N3.DecalData* aDecal)
    {
        *(float*)s = *(float*)aDecal;
        CopyVector3((Vector3*)((byte*)s + 4), (Vector3*)((byte*)aDecal + 4));
        CopyVector4((Float4*)((byte*)s + 16), (Float4*)((byte*)aDecal + 16));
        *(int*)((byte*)s + 32) = *(int*)((byte*)aDecal + 32);
        *(int*)((byte*)s + 36) = *(int*)((byte*)aDecal + 36);
        CopyVector3((Vector3*)((byte*)s + 40), (Vector3*)((byte*)aDecal + 40));
        // The string at 52 is copied through AssignString rather than byte by byte, so each decal
        // keeps its own buffer.
        AssignString((std.ValueBuffer*)((byte*)s + 52), (std.ValueBuffer*)((byte*)aDecal + 52));
        *(float*)((byte*)s + 80) = *(float*)((byte*)aDecal + 80);
        *(float*)((byte*)s + 84) = *(float*)((byte*)aDecal + 84);
        return s;
    }

    /// <summary>
    /// Element layout, 36 bytes: the first 4 bytes go through CopyCollisionObject, which writes
    /// nothing, then come Vector3s at 4 and 16 and floats at 28 and 32.
    /// </summary>
    internal static Intersection.Sphere* CopySphere(Intersection.Sphere* s, Intersection.Sphere* aSphere)
    {
        CopyCollisionObject((Intersection.CollisionObject*)s, (Intersection.CollisionObject*)aSphere);
        CopyVector3((Vector3*)((byte*)s + 4), (Vector3*)((byte*)aSphere + 4));
        CopyVector3((Vector3*)((byte*)s + 16), (Vector3*)((byte*)aSphere + 16));
        *(float*)((byte*)s + 28) = *(float*)((byte*)aSphere + 28);
        *(float*)((byte*)s + 32) = *(float*)((byte*)aSphere + 32);
        return s;
    }

    /// <summary>
    /// Releases the value at offset 12, frees the node when the low flag bit is set, and returns s
    /// either way.
    /// </summary>
    internal static void* DestroyFvNodeStorage(std.FvList._Node* s, uint __flags)
    {
        ReleaseFvNodeValue(s);
        if ((__flags & 1) != 0)
        {
            delete(s);
        }

        return s;
    }

    internal static void* DestroyExNodeStorage(std.ExList._Node* s, uint __flags)
    {
        ReleaseExNodeValue(s);
        if ((__flags & 1) != 0)
        {
            delete(s);
        }

        return s;
    }

    internal static void* DestroyEyNodeStorage(std.EyList._Node* _Ptr, uint __flags)
    {
        ReleaseEyNodeValue(_Ptr);
        if ((__flags & 1) != 0)
        {
            delete(_Ptr);
        }

        return _Ptr;
    }

    /// <summary>
    /// Writes nothing and returns s, so the collision part of a copied sphere keeps the target's
    /// earlier bytes.
    /// </summary>
    internal static Intersection.CollisionObject* CopyCollisionObject(Intersection.CollisionObject* s, Intersection.CollisionObject* anObject)
    {
        return s;
    }

    /// <summary>
    /// The node value starts at offset 12.
    /// </summary>
    internal static void ReleaseFvNodeValue(std.FvList._Node* s)
    {
        DestroyFvValue((std.FvValue*)((byte*)s + 12));
    }

    internal static void ReleaseExNodeValue(std.ExList._Node* s)
    {
        DestroyExValue((std.ExValue*)((byte*)s + 12));
    }

    internal static void ReleaseEyNodeValue(std.EyList._Node* s)
    {
        DestroyEyValue((std.EyValue*)((byte*)s + 12));
    }

    // The node values hold nothing to release, as ReleaseVector3.
    internal static void DestroyFvValue(std.FvValue* s)
    {
    }

    internal static void DestroyExValue(std.ExValue* s)
    {
    }

    internal static void DestroyEyValue(std.EyValue* s)
    {
    }

    /// <summary>
    /// Copies the nine floats through CopyMatrix3Elements.
    /// </summary>
    internal static Matrix3* CopyMatrix3(Matrix3* s, Matrix3* aMatrix)
    {
        CopyMatrix3Elements(s, aMatrix);
        return s;
    }

    /// <summary>
    /// Row-major 3x3 with ones at 0, 4 and 8, the diagonal.
    /// </summary>
    internal static Matrix3* SetIdentityMatrix3(Matrix3* s)
    {
        float* target = (float*)s;

        target[0] = 1;
        target[1] = 0;
        target[2] = 0;
        target[3] = 0;
        target[4] = 1;
        target[5] = 0;
        target[6] = 0;
        target[7] = 0;
        target[8] = 1;

        return s;
    }

    /// <summary>
    /// Reads a 4x4 of four floats per row and keeps the first three of rows 0 to 2, indices 0-2,
    /// 4-6 and 8-10; indices 3, 7 and 11 and row 3 (12-15) are dropped.
    /// </summary>
    internal static Matrix3* CopyTransformToMatrix3(Matrix3* s, Matrix* aMatrix)
    {
        float* target = (float*)s;
        float* source = (float*)aMatrix;

        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        target[3] = source[4];
        target[4] = source[5];
        target[5] = source[6];
        target[6] = source[8];
        target[7] = source[9];
        target[8] = source[10];

        return s;
    }

    /// <summary>
    /// Header fields are stored as 16 bits and the block size is read back from them, so 70000
    /// recommended rooms become 4464 slots of 4 bytes.
    /// </summary>
    internal static void InitRoomList(RoomList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(short*)((byte*)s + 4) = (short)aNrOfRecommendedItems;
        *(short*)((byte*)s + 8) = (short)anItemIncreaseSize;
        *(short*)((byte*)s + 6) = 0;
        *(bool*)((byte*)s + 10) = aUseSafeModeFlag;

        // Room pointers take 4 bytes each, the 32-bit layout that also keeps the block address as
        // an int at offset 0.
        N3.Room** rooms = (N3.Room**)AllocateHeapBlock(*(ushort*)((byte*)s + 4) * 4u);
        *(int*)s = (int)rooms;
    }

    /// <summary>
    /// Same header as InitRoomList; the block holds capacity pointers of 4 bytes each.
    /// </summary>
    internal static void InitObjectListStorage(ObjectList* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag)
    {
        *(short*)((byte*)s + 4) = (short)aNrOfRecommendedItems;
        *(short*)((byte*)s + 8) = (short)anItemIncreaseSize;
        *(short*)((byte*)s + 6) = 0;
        *(bool*)((byte*)s + 10) = aUseSafeModeFlag;

        N3.Instance** instances = (N3.Instance**)AllocateHeapBlock(*(ushort*)((byte*)s + 4) * 4u);
        *(int*)s = (int)instances;
    }

    /// <summary>
    /// Fills the header as InitObjectListStorage does and hands the list aBlock, which the caller
    /// sized for aNrOfRecommendedItems elements.
    /// </summary>
    private static void InitListStorage(void* s,
      int aNrOfRecommendedItems,
      int anItemIncreaseSize,
      Boolean aUseSafeModeFlag,
      void* aBlock)
    {
        *(short*)((byte*)s + 4) = (short)aNrOfRecommendedItems;
        *(short*)((byte*)s + 8) = (short)anItemIncreaseSize;
        *(short*)((byte*)s + 6) = 0;
        *(bool*)((byte*)s + 10) = aUseSafeModeFlag;
        *(int*)s = (int)aBlock;
    }

    internal static void InitPointLightListStorage(PointLightList* s, int aNrOfRecommendedItems, int anItemIncreaseSize, Boolean aUseSafeModeFlag)
    {
        // The capacity is cut to 16 bits before sizing at 32 bytes each, so 10 lights take 320
        // bytes.
        InitListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag, AllocateHeapBlock((ushort)aNrOfRecommendedItems * 32u));
    }

    internal static void InitSpotLightListStorage(SpotLightList* s, int aNrOfRecommendedItems, int anItemIncreaseSize, Boolean aUseSafeModeFlag)
    {
        // 92 bytes each, so 10 spot lights take 920 bytes.
        InitListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag, AllocateHeapBlock((ushort)aNrOfRecommendedItems * 92u));
    }

    internal static void InitEdgeListStorage(EdgeList* s, int aNrOfRecommendedItems, int anItemIncreaseSize, Boolean aUseSafeModeFlag)
    {
        InitListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag, AllocateHeapBlock((ushort)aNrOfRecommendedItems * 16u));
    }

    internal static void InitNodeListStorage(NodeList* s, int aNrOfRecommendedItems, int anItemIncreaseSize, Boolean aUseSafeModeFlag)
    {
        InitListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag, AllocateHeapBlock((ushort)aNrOfRecommendedItems * 44u));
    }

    internal static void InitDecalListStorage(DecalList* s, int aNrOfRecommendedItems, int anItemIncreaseSize, Boolean aUseSafeModeFlag)
    {
        // Decals get a counted block so their strings can be released on delete.
        InitListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag, NewDecalArray((ushort)aNrOfRecommendedItems));
    }

    internal static void InitSphereListStorage(SphereList* s, int aNrOfRecommendedItems, int anItemIncreaseSize, Boolean aUseSafeModeFlag)
    {
        InitListStorage(s, aNrOfRecommendedItems, anItemIncreaseSize, aUseSafeModeFlag, AllocateHeapBlock((ushort)aNrOfRecommendedItems * 36u));
    }

    /// <summary>
    /// Decals release a string, so their storage keeps the element count in the 4 bytes before
    /// the elements, as new[] does; DeleteDecalArray reads it back.
    /// </summary>
    private static N3.DecalData* NewDecalArray(int aCount)
    {
        // 4 bytes of count plus 88 per decal: 10 decals take 884 bytes, and the returned pointer
        // is 4 bytes past the block start.
        int* block = (int*)AllocateHeapBlock(4u + (uint)aCount * 88u);
        *block = aCount;
        return (N3.DecalData*)(block + 1);
    }

    /// <summary>
    /// Moves a list into aBlock, which holds aNewCapacity elements: the count elements are copied
    /// with the list's own copy, then the old block goes through its own delete.
    /// </summary>
    private static void ResizeList<T>(void* s,
      int aNewCapacity,
      T* aBlock,
      uint anElementSize,
      delegate*<T*, T*, T*> aCopy,
      delegate*<T*, uint, void*> aDelete) where T : unmanaged
    {
        // Only the count elements in use are copied; the remaining slots of the new block stay as
        // they were allocated.
        for (int i = 0; i < *(ushort*)((byte*)s + 6); i++)
        {
            // Copying comes before the delete because the source is the old block; the copy
            // function lets decals duplicate their strings into the new block before the old ones
            // are released.
            aCopy((T*)((byte*)aBlock + i * anElementSize), (T*)(*(int*)s + i * anElementSize));
        }

        // Flags 3 free the old block; for decals, DeleteDecalArray first releases the string of
        // every old slot.
        aDelete((T*)*(int*)s, 3u);
        *(int*)s = (int)aBlock;
        *(short*)((byte*)s + 4) = (short)aNewCapacity;
    }

    internal static void ResizePointLightList(PointLightList* s, int aNewCapacity)
    {
        // AddPointLight passes capacity plus step, so the new block holds that many 32-byte
        // elements.
        ResizeList(s, aNewCapacity, (N3.PointLightData*)AllocateHeapBlock((uint)aNewCapacity * 32u), 32u, &CopyPointLight, &DeletePointLightArray);
    }

    internal static void ResizeSpotLightList(SpotLightList* s, int aNewCapacity)
    {
        ResizeList(s, aNewCapacity, (N3.SpotLightData*)AllocateHeapBlock((uint)aNewCapacity * 92u), 92u, &CopySpotLight, &DeleteSpotLightArray);
    }

    internal static void ResizeEdgeList(EdgeList* s, int aNewCapacity)
    {
        ResizeList(s, aNewCapacity, (AI.NGEdge*)AllocateHeapBlock((uint)aNewCapacity * 16u), 16u, &CopyEdge, &DeleteEdgeArray);
    }

    internal static void ResizeNodeList(NodeList* s, int aNewCapacity)
    {
        ResizeList(s, aNewCapacity, (AI.NGNode*)AllocateHeapBlock((uint)aNewCapacity * 44u), 44u, &CopyNode, &DeleteNodeArray);
    }

    internal static void ResizeDecalList(DecalList* s, int aNewCapacity)
    {
        // Uses NewDecalArray so the new block also carries the count prefix that DeleteDecalArray
        // reads later.
        ResizeList(s, aNewCapacity, NewDecalArray(aNewCapacity), 88u, &CopyDecal, &DeleteDecalArray);
    }

    internal static void ResizeSphereList(SphereList* s, int aNewCapacity)
    {
        // Spheres use the generic DeleteArray, which frees the block without any per-element
        // release.
        ResizeList(s, aNewCapacity, (Intersection.Sphere*)AllocateHeapBlock((uint)aNewCapacity * 36u), 36u, &CopySphere, &DeleteArray<Intersection.Sphere>);
    }

    /// <summary>
    /// Two ints, 8 bytes, as stored at offset 4 of an edge.
    /// </summary>
    internal static IndexPair* CopyIndexPair(IndexPair* s, IndexPair* aStaticArray)
    {
        for (int i = 0; i < 2; i++)
        {
            ((int*)s)[i] = ((int*)aStaticArray)[i];
        }

        return s;
    }

    /// <summary>
    /// Two ints, as stored at offset 12 of a node.
    /// </summary>
    internal static ValuePair* CopyValuePair(ValuePair* s, ValuePair* aStaticArray)
    {
        for (int i = 0; i < 2; i++)
        {
            ((int*)s)[i] = ((int*)aStaticArray)[i];
        }

        return s;
    }

    internal static Matrix3* CopyMatrix3Elements(Matrix3* s, Matrix3* aMatrix)
    {
        float* target = (float*)s;
        float* source = (float*)aMatrix;

        for (int i = 0; i < 9; i++)
        {
            target[i] = source[i];
        }

        return s;
    }

    /// <summary>
    /// Forwards to InsertChildText and returns the new child.
    /// </summary>
    internal static TiXmlNode* AppendTextChild(TiXmlNode* s, sbyte* _value)
    {
        return InsertChildText(s, _value);
    }

    /// <summary>
    /// Links a new text node as the last child of s. Nodes have TinyXML's 32-bit layout: parent at
    /// 16, type at 20 (4 is text), first and last child at 24 and 28, the value string at 32, the
    /// previous and next sibling at 36 and 40.
    /// </summary>
    internal static TiXmlNode* InsertChildText(TiXmlNode* s, sbyte* _value)
    {
        // 48 bytes for the node; only its parent, type, value and previous sibling are written
        // below, besides the links of s.
        byte* node = (byte*)AllocateHeapBlock(48u);
        // The length counts bytes up to the first NUL, and the NUL itself is not copied.
        uint length = (uint)MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)_value).Length;

        // Reserves room in the node's value string at 32 before the bytes are copied into its
        // buffer.
        ReserveString((TiXmlString*)(node + 32), length);
        memcpy(GetStringBuffer((TiXmlString*)(node + 32)), _value, length);
        *(int*)(node + 16) = (int)s;
        *(int*)(node + 20) = 4;
        *(int*)(node + 36) = *(int*)((byte*)s + 28);

        // With an existing last child, the new node becomes that child's next sibling; with none,
        // it is also the first child. Either way it then becomes the last child.
        if (*(int*)((byte*)s + 28) != 0)
        {
            *(int*)(*(int*)((byte*)s + 28) + 40) = (int)node;
        }
        else
        {
            *(int*)((byte*)s + 24) = (int)node;
        }

        *(int*)((byte*)s + 28) = (int)node;
        return (TiXmlNode*)node;
    }

    /// <summary>
    /// Widens to double, calls the double overload and narrows the result; sin(float) only forwards
    /// here.
    /// </summary>
    internal static float sinf(float _X)
    {
        return (float)sin((double)_X);
    }

    internal static float sin(float _X)
    {
        return sinf(_X);
    }

    /// <summary>
    /// As sinf, for cosine.
    /// </summary>
    internal static float cosf(float _X)
    {
        return (float)cos((double)_X);
    }

    internal static float cos(float _X)
    {
        return cosf(_X);
    }

    /// <summary>
    /// The name string sits at offset 24 of the attribute.
    /// </summary>
    internal static sbyte* GetAttributeName(TiXmlAttribute* s)
    {
        return GetStringBuffer((TiXmlString*)((byte*)s + 24));
    }

    /// <summary>
    /// Forwards to GetNextAttributeConst.
    /// </summary>
    internal static TiXmlAttribute* GetNextAttribute(TiXmlAttribute* s)
    {
        return GetNextAttributeConst(s);
    }

    internal static TiXmlAttribute* GetNextAttributeConst(TiXmlAttribute* s)
    {
        // The next link is at offset 32.
        TiXmlAttribute* next = (TiXmlAttribute*)*(int*)((byte*)s + 32);

        // The set's sentinel closes the circular list; as in TinyXML, it is the attribute whose
        // name and value are both empty.
        if (GetStringLength((TiXmlString*)((byte*)next + 24)) == 0 && GetStringLength((TiXmlString*)((byte*)next + 20)) == 0)
        {
            return null;
        }

        return next;
    }

    /// <summary>
    /// The value string sits at offset 20 of the attribute.
    /// </summary>
    internal static sbyte* GetAttributeValue(TiXmlAttribute* s)
    {
        return GetStringBuffer((TiXmlString*)((byte*)s + 20));
    }

    /// <summary>
    /// A TinyXML string points at a rep that holds size and capacity, 4 bytes each on this layout,
    /// ahead of the characters, hence the 8.
    /// </summary>
    internal static sbyte* GetStringBuffer(TiXmlString* s)
    {
        return (sbyte*)(*(int*)s + 8);
    }

    /// <summary>
    /// The value string sits at offset 32 of the node.
    /// </summary>
    internal static sbyte* GetNodeValue(TiXmlNode* s)
    {
        return GetStringBuffer((TiXmlString*)((byte*)s + 32));
    }

    /// <summary>
    /// The set begins with its sentinel attribute, whose next link at 32 is the first real
    /// attribute; when that link points back at the set, the set is empty and null is returned.
    /// </summary>
    internal static TiXmlAttribute* GetFirstAttribute(TiXmlAttributeSet* s)
    {
        TiXmlAttribute* first = (TiXmlAttribute*)*(int*)((byte*)s + 32);

        if (first == (TiXmlAttribute*)s)
        {
            return null;
        }

        return first;
    }

    internal static TiXmlAttribute* GetElementFirstAttribute(TiXmlElement* s)
    {
        // An element's attribute set sits at offset 44.
        return GetFirstAttribute((TiXmlAttributeSet*)((byte*)s + 44));
    }
}
