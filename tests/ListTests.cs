/*
 * Builds point light and decal lists directly through Module1 and checks how they grow, how
 * removal fills the gap and how decal id strings are copied. It also checks that disposing the
 * string marshalers twice leaves the heap handing out distinct blocks. Each list is a 12-byte
 * header from AllocateHeapBlock, initialised with a capacity of 16 and a growth step of 8, and its
 * elements are written by byte offset to match the native layouts.
 */
using Xunit;

namespace LightEditorCLR.Tests
{
    /// <summary>
    /// The growing lists with a 12-byte header that the scene keeps its items in, and the strings
    /// marshaled into them.
    /// </summary>
    public unsafe class ListTests
    {
        private static PointLightList* NewPointLights()
        {
            return Module1.InitPointLightList((PointLightList*)Module1.AllocateHeapBlock(12), 16, 8, false);
        }

        private static void AddPointLight(PointLightList* list, float falloff)
        {
            N3.PointLightData light;
            *(float*)&light = falloff;
            // The position gets falloff, falloff+1 and falloff+2, so element i holds i at byte 0
            // and i+2 at byte 12.
            Module1.SetFloat3((Vector3*)((byte*)&light + 4), falloff, falloff + 1, falloff + 2);
            Module1.AddPointLight(list, &light);
        }

        private static float Falloff(PointLightList* list, int index)
        {
            return *(float*)Module1.GetPointLight(list, &index);
        }

        [Fact]
        public void GrowingFrom16To24KeepsEveryElement()
        {
            PointLightList* list = NewPointLights();
            // Seventeen adds overflow the initial 16 slots by one, which forces one growth step of
            // 8.
            for (int i = 0; i < 17; i++)
            {
                AddPointLight(list, i);
            }

            // Capacity is the ushort at offset 4 of the header: 16 + 8 = 24.
            Assert.Equal(24, *(ushort*)((byte*)list + 4));
            Assert.Equal(17, Module1.GetPointLightCount(list));
            for (int i = 0; i < 17; i++)
            {
                int index = i;
                Assert.Equal(i, Falloff(list, i));
                // Float index 3 is the position's third component, which checks that growth copied
                // whole elements and not just their first field.
                Assert.Equal(i + 2, ((float*)Module1.GetPointLight(list, &index))[3]);
            }
        }

        [Fact]
        public void RemovalMovesTheLastElementIntoTheFreedSlot()
        {
            PointLightList* list = NewPointLights();
            for (int i = 0; i < 3; i++)
            {
                AddPointLight(list, i);
            }

            // With falloffs 0, 1 and 2, removing index 0 moves the last element (2) into slot 0,
            // leaving 2, 1.
            Module1.RemovePointLightAt(list, 0);

            Assert.Equal(2, Module1.GetPointLightCount(list));
            Assert.Equal(2, Falloff(list, 0));
            Assert.Equal(1, Falloff(list, 1));
        }

        [Fact]
        public void RemovedDecalsSlotHoldsItsOwnCopyOfTheMovedId()
        {
            DecalList* list = Module1.InitDecalList((DecalList*)Module1.AllocateHeapBlock(12), 16, 8, false);
            foreach (string id in new[] { "first", "moved" })
            {
                N3.DecalData decal = default;
                // Each id gets its own 8-byte heap buffer, and the decal stores that pointer at 52
                // and the length at 56.
                sbyte* text = (sbyte*)Module1.AllocateHeapBlock(8);
                System.Text.Encoding.ASCII.GetBytes(id, new System.Span<byte>(text, 8));
                *(int*)((byte*)&decal + 52) = (int)text;
                *(int*)((byte*)&decal + 56) = id.Length;
                Module1.AddDecal(list, &decal);
            }

            Module1.RemoveDecalAt(list, 0);

            int first = 0, second = 1;
            std.ValueBuffer* slot = (std.ValueBuffer*)((byte*)Module1.GetDecal(list, &first) + 52);
            // Index 1 is past the count after the removal, but its bytes still hold the moved
            // decal's original string pointer.
            std.ValueBuffer* old = (std.ValueBuffer*)((byte*)Module1.GetDecal(list, &second) + 52);
            // The remaining slot must point at a different buffer, and it must still read "moved"
            // once the original is destroyed.
            Assert.NotEqual(*(int*)old, *(int*)slot);
            Module1.DestroyString(old);
            Assert.Equal("moved", new string((sbyte*)*(int*)slot));
        }

        [Fact]
        public void DisposingAMarshalerTwiceFreesItsStringOnce()
        {
            sbyte* ansi;
            char* wide;
            msclr.interop.AnsiStringMarshaler ansiMarshaler = new msclr.interop.AnsiStringMarshaler(&ansi, "scorch");
            msclr.interop.UnicodeStringMarshaler wideMarshaler = new msclr.interop.UnicodeStringMarshaler(&wide, "scorch");
            // The 7-byte requests below match "scorch" in ANSI with its terminator, so a block of
            // that size freed twice could come back for both.
            ansiMarshaler.Dispose();
            ansiMarshaler.Dispose();
            wideMarshaler.Dispose();
            wideMarshaler.Dispose();

            // A block freed twice would be handed out twice.
            Assert.NotEqual((System.IntPtr)Module1.AllocateHeapBlock(7), (System.IntPtr)Module1.AllocateHeapBlock(7));
        }
    }
}
