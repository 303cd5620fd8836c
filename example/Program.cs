// The light editor's part: it starts the wrapper, steps frames and makes the calls that its window
// would make between them. Each frame line comes from the stand-in renderer in stubs/.
using System;
using LightEditorCLR;

LightEditorWrapper.Create();
LightEditorWrapper editor = LightEditorWrapper.GetInstance();

editor.Update(16);

editor.PitchCamera(1.2f);
editor.YawCamera(1.78f);
editor.Zoom(500);
editor.Strafe(0.1f);
editor.Update(16);

editor.RenderMeshes(true);
editor.RenderRooms(true);
editor.UpdateSSAO(1, 0.5f, 0.1f, 2);
editor.UpdateHDRandBloom(0.5f, 0.1f, 4, 0.8f, 1.2f, 2);
editor.Update(16);

editor.SetIsLightMode((int)LightEdMode.PointLight);
editor.DeleteSelected();
editor.RenderRooms(false);
editor.Update(16);

// A placement selects what it placed; changing the mode clears that selection, so nothing goes.
PointLightStruct point = new PointLightStruct { falloff = 5 };
editor.AddPointLight(point);
editor.SetIsLightMode((int)LightEdMode.Scene);
editor.DeleteSelected();
editor.Update(16);

point.pos[0] = 4;
editor.AddPointLight(point);
SpotLightStruct spot = new SpotLightStruct { falloff = 8 };
spot.angles[0] = 0.3f;
spot.angles[1] = 0.6f;
spot.direction[1] = -1;
editor.AddSpotLight(spot);
editor.AddDecal(new DecalStruct { size = 1, decalID = "scorch", depth = 0.5f });
editor.AddDecal(new DecalStruct { size = 2 });
editor.AddNode(0, 0, 0);
editor.AddNode(3, 4, 0);
editor.Update(16);

// One item goes per call, in the order point, spot, node, decal; then nothing is selected.
for (int i = 0; i < 5; i++)
{
    editor.DeleteSelected();
    editor.Update(16);
}

Console.WriteLine($"bake progress: {editor.GetBakeProgress()}");
LightEditorWrapper.ShutDown();
