// Stand-in for Unity.Collections' FixedString32Bytes/64Bytes/128Bytes: UTF-8 text stored inside the value.
using System;
using System.Text;

namespace Unity.Collections
{
    internal static unsafe class FixedText
    {
        public static ushort Set(byte* p, int capacity, string source)
        {
            var bytes = Encoding.UTF8.GetBytes(source ?? "");
            var n = Math.Min(bytes.Length, capacity);
            // A source longer than the capacity is silently cut here, back to the last whole UTF-8
            // character. Unity's string constructors instead throw an ArgumentException when the
            // copy reports truncation, while collection safety checks are enabled.
            while (n > 0 && n < bytes.Length && (bytes[n] & 0xC0) == 0x80)
            {
                n--;
            }
            for (var i = 0; i < n; i++)
            {
                p[i] = bytes[i];
            }
            return (ushort)n;
        }

        public static string Get(byte* p, int length) => Encoding.UTF8.GetString(p, length);

        public static bool Same(byte* a, byte* b, int length) => new ReadOnlySpan<byte>(a, length).SequenceEqual(new ReadOnlySpan<byte>(b, length));
    }

    public unsafe struct FixedString32Bytes : IEquatable<FixedString32Bytes>
    {
        private ushort _length;
        private fixed byte _bytes[29 + 1];

        public FixedString32Bytes(string source)
        {
            this = default;
            fixed (byte* p = _bytes)
            {
                _length = FixedText.Set(p, 29, source);
            }
        }

        public static implicit operator FixedString32Bytes(string s) => new FixedString32Bytes(s);

        public override string ToString()
        {
            fixed (byte* p = _bytes)
            {
                return FixedText.Get(p, _length);
            }
        }

        public bool Equals(FixedString32Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString32Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public unsafe struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        private ushort _length;
        private fixed byte _bytes[61 + 1];

        public FixedString64Bytes(string source)
        {
            this = default;
            fixed (byte* p = _bytes)
            {
                _length = FixedText.Set(p, 61, source);
            }
        }

        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes(s);

        public int Length => _length;

        public override string ToString()
        {
            fixed (byte* p = _bytes)
            {
                return FixedText.Get(p, _length);
            }
        }

        public bool Equals(FixedString64Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString64Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public unsafe struct FixedString128Bytes : INativeList<byte>, IEquatable<FixedString128Bytes>
    {
        private ushort _length;
        private fixed byte _bytes[125 + 1];

        public FixedString128Bytes(string source)
        {
            this = default;
            fixed (byte* p = _bytes)
            {
                _length = FixedText.Set(p, 125, source);
            }
        }

        public static implicit operator FixedString128Bytes(string s) => new FixedString128Bytes(s);

        public int Length => _length;

        public byte this[int index]
        {
            get
            {
                Check(index);
                return _bytes[index];
            }
            set
            {
                Check(index);
                _bytes[index] = value;
            }
        }

        public void Add(in byte value)
        {
            if (_length >= 125)
            {
                throw new IndexOutOfRangeException("FixedString128Bytes is full.");
            }
            _bytes[_length++] = value;
        }

        public void Clear()
        {
            this = default;
        }

        private void Check(int index)
        {
            if ((uint)index >= _length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{_length}' Length.");
            }
        }

        public override string ToString()
        {
            fixed (byte* p = _bytes)
            {
                return FixedText.Get(p, _length);
            }
        }

        public bool Equals(FixedString128Bytes other)
        {
            fixed (byte* a = _bytes)
            {
                return _length == other._length && FixedText.Same(a, other._bytes, _length);
            }
        }

        public override bool Equals(object obj) => obj is FixedString128Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
    }
}
