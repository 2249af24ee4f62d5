// Stand-in for Unity.Mathematics.Random: a 32-bit xorshift generator.
using System;

namespace Unity.Mathematics
{
    public struct Random
    {
        public uint state;

        public Random(uint seed)
        {
            // Zero always throws here; Unity checks only with its math checks on.
            if (seed == 0)
            {
                throw new ArgumentException("Seed must be non-zero");
            }
            state = seed;
            NextState();
        }

        private uint NextState()
        {
            var t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public int NextInt(int min, int max)
        {
            var range = (uint)(max - min);
            return (int)((ulong)range * NextState() >> 32) + min;
        }
    }
}
