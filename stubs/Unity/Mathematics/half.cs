// Stand-in for Unity.Mathematics.half: a 16-bit float.
using System;

namespace Unity.Mathematics
{
    public struct half : IEquatable<half>
    {
        public ushort value;

        public half(float v) => value = BitConverter.HalfToUInt16Bits((Half)v);

        public static explicit operator half(float v) => new half(v);
        public static implicit operator float(half d) => (float)BitConverter.UInt16BitsToHalf(d.value);

        public bool Equals(half other) => value == other.value;
        public override bool Equals(object obj) => obj is half other && Equals(other);
        public override int GetHashCode() => value;
        public override string ToString() => ((float)this).ToString();
    }
}
