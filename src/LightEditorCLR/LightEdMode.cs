/*
 * Lists the editor modes; SetIsLightMode casts its int argument straight to one of them.
 */
namespace LightEditorCLR 
{
    public enum LightEdMode
    {
        Scene,
        SpotLight,
        PointLight,
        Decal,
        Entity,
        Portal,
        Room,
    }
}
