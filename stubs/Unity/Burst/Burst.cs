// Stand-in for Unity.Burst's BurstCompileAttribute (does nothing) and Unity.Burst.Intrinsics.v128.
using System;

namespace Unity.Burst
{
    public enum OptimizeFor
    {
        Default = 0,
        Performance = 1,
        Size = 2,
        FastCompilation = 3,
        Balanced = 4,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute
    {
        public OptimizeFor OptimizeFor { get; set; }
    }
}

namespace Unity.Burst.Intrinsics
{
    public struct v128
    {
        public ulong ULong0;
        public ulong ULong1;
    }
}
