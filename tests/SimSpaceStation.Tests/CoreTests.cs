using System.Linq;
using Dorredor.SimSpaceStation.Common;
using Dorredor.Utils;
using Unity.Collections;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SimSpaceStation.Tests
{
    public class CoreTests
    {
        [Fact]
        public void FrameCacheRecomputesOncePerFrame()
        {
            var calls = 0;
            // The factory counts its own calls, so calls shows how often the cache recomputed:
            // once for two reads in the first frame, and once more after the frame advances.
            var cache = new FrameCache<int>(() => ++calls);

            Assert.Equal(1, cache.GetValue());
            Assert.Equal(1, cache.GetValue());

            Engine.Frame();

            Assert.Equal(2, cache.GetValue());
            Assert.Equal(2, calls);
        }

        [Fact]
        public void NativeHashQueueKeepsEachValueOnce()
        {
            var list = new NativeList<int>(Allocator.Temp);
            var set = new NativeParallelHashMap<int, byte>(4, Allocator.Temp);
            foreach (var v in new[] { 3, 5, 3, 7 })
            {
                // The loop variable is copied because Enqueue takes the value by ref, which a
                // foreach variable cannot be passed as.
                var value = v;
                NativeHashQueue.Enqueue(ref value, ref list, ref set);
            }

            // Of 3, 5, 3, 7, the second 3 is dropped because the map already holds it, which
            // leaves three entries.
            Assert.Equal(3, list.Length);
            // Dequeue takes from the front and removes the value from the map as well, so 3 can be
            // queued again and lands behind 5 and 7.
            Assert.Equal(3, NativeHashQueue.Dequeue(ref list, ref set));
            Assert.False(set.ContainsKey(3));

            var again = 3;
            NativeHashQueue.Enqueue(ref again, ref list, ref set);
            Assert.Equal(new[] { 5, 7, 3 }, Enumerable.Range(0, list.Length).Select(i => list[i]));
            // Pop takes from the end, and the peeks read either end without removing anything.
            // Once the list is cleared, Dequeue throws InvalidOperationException.
            Assert.Equal(3, list.Pop());
            Assert.Equal(5, list.PeekStart());
            Assert.Equal(7, list.PeekEnd());
            list.Clear();
            Assert.Throws<System.InvalidOperationException>(() => list.Dequeue());
        }

        [Fact]
        public void PartialShuffleOnlyMovesElementsInRange()
        {
            var list = new NativeList<int>(Allocator.Temp);
            for (var i = 0; i < 20; i++)
            {
                list.Add(i);
            }

            var random = new Unity.Mathematics.Random(12345u);
            var changed = false;
            for (var round = 0; round < 10; round++)
            {
                // Both bounds are inclusive: indices 5 to 14, ten values, may move, while 0 to 4
                // and 15 to 19 must stay put. The fixed seed keeps the run repeatable, and the
                // changed flag ensures at least one of the ten rounds actually reordered the
                // range.
                list.PartialShuffle(ref random, 5, 14);
                var values = Enumerable.Range(0, list.Length).Select(i => list[i]).ToArray();
                Assert.Equal(Enumerable.Range(0, 5), values.Take(5));
                Assert.Equal(Enumerable.Range(15, 5), values.Skip(15));
                Assert.Equal(Enumerable.Range(5, 10), values.Skip(5).Take(10).OrderBy(v => v));
                changed |= !values.Skip(5).Take(10).SequenceEqual(Enumerable.Range(5, 10));
            }

            Assert.True(changed);
        }

        [Fact]
        public void HueGradientInterpolatesAlongItsDirection()
        {
            var gradient = new HueGradient
            {
                Saturation = 1,
                Value = 1,
                HueKeys = new[]
                {
                    new HueGradientKey { Hue = 0.9f, Fraction = 0, Direction = HueGradientKey.HueDirection.Plus },
                    new HueGradientKey { Hue = 0.1f, Fraction = 1 },
                },
            };

            // Outside 0 to 1 the gradient is expected to hold its end hues, so -1 gives the first
            // key's 0.9 and 2 gives the last key's 0.1.
            AssertColor(Color.HSVToRGB(0.9f, 1, 1), gradient.Evaluate(-1));
            AssertColor(Color.HSVToRGB(0.1f, 1, 1), gradient.Evaluate(2));
            // Going up from 0.9 to 0.1 covers 0.2 of hue, so the middle is 0.9 + 0.1 = 1.0, which
            // wraps to 0, red.
            AssertColor(Color.red, gradient.Evaluate(0.5f)); // wraps upward through hue 0

            gradient.HueKeys[0].Direction = HueGradientKey.HueDirection.Minus;
            // Going down the direct way covers 0.8 of hue, so the middle is 0.9 - 0.4 = 0.5.
            AssertColor(Color.HSVToRGB(0.5f, 1, 1), gradient.Evaluate(0.5f)); // goes down through cyan

            Assert.Equal(Color.black, new HueGradient { HueKeys = new HueGradientKey[0] }.Evaluate(0.5f));
        }

        /// <summary>
        /// Only r, g and b are compared, each to three decimals; alpha is not checked.
        /// </summary>
        private static void AssertColor(Color expected, Color actual)
        {
            Assert.Equal(expected.r, actual.r, 3);
            Assert.Equal(expected.g, actual.g, 3);
            Assert.Equal(expected.b, actual.b, 3);
        }
    }
}
