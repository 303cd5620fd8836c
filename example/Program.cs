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

Console.WriteLine($"bake progress: {editor.GetBakeProgress()}");
LightEditorWrapper.ShutDown();
