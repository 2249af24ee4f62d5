// Stand-in for Unity.Burst's BurstCompileAttribute (does nothing) and Unity.Burst.Intrinsics.v128.
using System;

namespace Unity.Burst
{
    /// <summary>
    /// Unlike Unity's, takes no options and compiles nothing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute
    {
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
