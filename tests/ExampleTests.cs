/*
 * Runs the example program once as a child process and checks the frame lines it prints against
 * the calls it makes between them. RunExample starts example.dll through dotnet, reads all of its
 * output and asserts a zero exit code. ourOutput caches that result, so every test shares the one
 * run. Frames keeps only the lines that start with "frame ", in print order, and Scene cuts the
 * scene summary out of one of them by its 1-based number.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace LightEditorCLR.Tests
{
    /// <summary>
    /// Each call as the editor makes it: the example runs once as a process, and its frame lines
    /// are what the user sees.
    /// </summary>
    public class ExampleTests
    {
        /// <summary>
        /// Lazy runs RunExample at most once. With the default thread-safety mode, an exception
        /// from it, including a failed exit-code assertion, is cached and rethrown to every test
        /// that reads the value.
        /// </summary>
        private static readonly Lazy<string[]> ourOutput = new Lazy<string[]>(RunExample);

        private static string[] RunExample()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"))
            {
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            using Process example = Process.Start(start);
            // Reading to the end before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();
            Assert.Equal(0, example.ExitCode);
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        private static string[] Frames => ourOutput.Value.Where(line => line.StartsWith("frame ")).ToArray();

        [Fact]
        public void EachUpdateRendersAFrameAndBakeProgressCountsThem()
        {
            Assert.StartsWith("frame 1 (0.016 s): ", Frames[0]);
            Assert.Contains("elapsed 16.00 ms", Frames[1]);
            // The example calls Update eleven times, so the printed progress must read 11.
            Assert.Contains($"bake progress: {Frames.Length}", ourOutput.Value);
        }

        [Fact]
        public void CameraCallsReachTheRenderersCamera()
        {
            Assert.Contains("no camera", Frames[0]);
            Assert.Contains("camera pitch 1.20 yaw 1.78 zoom 500.00 strafe 0.10", Frames[1]);
        }

        [Fact]
        public void RenderTogglesSwitchRoomsAndLightMeshes()
        {
            // Frame 2 comes before RenderMeshes and RenderRooms are called, and frame 3 comes
            // after them.
            Assert.Contains("rooms off, light meshes off", Frames[1]);
            Assert.Contains("rooms on, light meshes on", Frames[2]);
        }

        [Fact]
        public void SsaoAndHdrValuesReachTheRenderer()
        {
            Assert.Contains("ssao 0.00 0.00 0.00 0.00, hdr 0.00 0.00 0.00 0.00 0.00 0.00", Frames[1]);
            Assert.Contains("ssao 1.00 0.50 0.10 2.00, hdr 0.50 0.10 4.00 0.80 1.20 2.00", Frames[2]);
        }

        private static string Scene(int aFrame)
        {
            string frame = Frames[aFrame - 1];
            // Takes the text between the first ": " and ", rooms". For "frame 6 (0.016 s): 2 point
            // lights, ..., 1 edges, rooms ..." that is the counts and the decal ids.
            return frame.Substring(frame.IndexOf(": ") + 2, frame.IndexOf(", rooms") - frame.IndexOf(": ") - 2);
        }

        [Fact]
        public void PlacingShowsInTheCountsAndDecalIds()
        {
            // Frame 6 follows all the placements. The second decal has no id, hence the empty
            // entry after scorch, and the two nodes come with one edge.
            Assert.Equal("2 point lights, 1 spot lights, 2 decals [scorch, ], 2 nodes, 1 edges", Scene(6));
        }

        [Fact]
        public void DeleteSelectedRemovesPointThenSpotThenNodeWithItsEdgeThenDecal()
        {
            Assert.Equal("1 point lights, 1 spot lights, 2 decals [scorch, ], 2 nodes, 1 edges", Scene(7));
            Assert.Equal("1 point lights, 0 spot lights, 2 decals [scorch, ], 2 nodes, 1 edges", Scene(8));
            Assert.Equal("1 point lights, 0 spot lights, 2 decals [scorch, ], 1 nodes, 0 edges", Scene(9));
            Assert.Equal("1 point lights, 0 spot lights, 1 decals [scorch], 1 nodes, 0 edges", Scene(10));
        }

        [Fact]
        public void DeleteSelectedChangesNothingOnceNothingIsSelected()
        {
            Assert.Equal(Scene(10), Scene(11));
        }

        [Fact]
        public void ChangingTheModeClearsThePlacementsSelection()
        {
            // In frame 5 the point light placed before the mode change survives the delete that
            // follows it.
            Assert.Equal("1 point lights, 0 spot lights, 0 decals [], 0 nodes, 0 edges", Scene(5));
        }

        [Fact]
        public void ShutDownReleasesTheFontsLast()
        {
            Assert.Equal("fonts released", ourOutput.Value.Last());
        }
    }
}
