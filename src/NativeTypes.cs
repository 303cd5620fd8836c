using System.Runtime.InteropServices;

// Native layouts of the engine N3, its AI graph, its intersection tests and the TinyXML DOM that
// Module1 reads at fixed byte offsets. A struct with a Size is one whose bytes the managed code
// makes itself; the others are only ever reached through pointers.
namespace N3
{
    /// <summary>
    /// Falloff at 0, position at 4 and colour at 16, as CopyPointLight copies them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct PointLightData { }

    /// <summary>
    /// Falloff at 0, two angles at 4, colour at 12 and a 4x4 matrix at 28, as CopySpotLight copies
    /// them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 92)]
    internal struct SpotLightData { }

    /// <summary>
    /// Size at 0, position at 4, colour at 16, direction at 40, the ID string at 52 and depth at
    /// 80, as CopyDecal copies them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 88)]
    internal struct DecalData { }

    internal struct Engine { }
    internal struct Renderer { }
    internal struct RenderTargets { }
    internal struct Camera { }
    internal struct CameraInstance { }
    internal struct Instance { }
    internal struct Room { }
    internal struct Text { }
    internal struct Texture { }
    internal struct TextureContainer { }
    internal struct CubemapContainer { }
    internal struct FontContainer { }
    internal struct ModelFactory { }
    internal struct SetupInfo { }
    internal struct LightMeshRenderTargetHelper { }
}

namespace AI
{
    /// <summary>
    /// The id at 0, the links at 12 and the position at 28, as CopyNode copies them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 44)]
    internal struct NGNode { }

    /// <summary>
    /// The cost at 0 and the two node ids at 4, as CopyEdge copies them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NGEdge { }
}

namespace Intersection
{
    internal struct CollisionObject { }
    internal struct Sphere { }
    internal struct BoundingBox { }
    internal struct Ray { }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct Float4 { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Vector2 { }

[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct Matrix { }

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct Matrix3 { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IndexPair { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ValuePair { }

/// <summary>
/// The list header described in Module1.AddPointLight: element pointer at 0, capacity at 4, count
/// at 6, growth step at 8 and a flag byte at 10.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct ObjectList { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct PointLightList { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct SpotLightList { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct EdgeList { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct NodeList { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct DecalList { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct SphereList { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct RoomList { }

internal struct TiXmlString { }
internal struct TiXmlNode { }
internal struct TiXmlDocument { }
internal struct TiXmlElement { }
internal struct TiXmlComment { }
internal struct TiXmlUnknown { }
internal struct TiXmlText { }
internal struct TiXmlDeclaration { }
internal struct TiXmlAttribute { }
internal struct TiXmlAttributeSet { }
internal struct TiXmlHandle { }
