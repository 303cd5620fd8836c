using Xunit;

namespace LightEditorCLR.Tests
{
    /// <summary>
    /// The growing lists with a 12-byte header that the scene keeps its items in.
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
            for (int i = 0; i < 17; i++)
            {
                AddPointLight(list, i);
            }

            Assert.Equal(24, *(ushort*)((byte*)list + 4));
            Assert.Equal(17, Module1.GetPointLightCount(list));
            for (int i = 0; i < 17; i++)
            {
                int index = i;
                Assert.Equal(i, Falloff(list, i));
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

            Module1.RemovePointLightAt(list, 0);

            Assert.Equal(2, Module1.GetPointLightCount(list));
            Assert.Equal(2, Falloff(list, 0));
            Assert.Equal(1, Falloff(list, 1));
        }
    }
}
