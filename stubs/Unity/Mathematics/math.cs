// Stand-in for Unity.Mathematics.math (the scalar functions the game calls).
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static float abs(float x) => Math.Abs(x);
        public static float ceil(float x) => MathF.Ceiling(x);
        public static float floor(float x) => MathF.Floor(x);
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static float max(float x, float y) => x > y ? x : y;
        public static float min(float x, float y) => x < y ? x : y;
        public static int min(int x, int y) => x < y ? x : y;
        public static float saturate(float x) => clamp(x, 0f, 1f);
    }
}
