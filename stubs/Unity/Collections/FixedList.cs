// Stand-in for Unity.Collections.FixedList128Bytes<T>: a value-type list of at most 126 bytes of elements.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public unsafe struct FixedList128Bytes<T> : INativeList<T>, IEnumerable<T> where T : unmanaged
    {
        private ushort _length;
        private fixed byte _bytes[126];

        public int Capacity => 126 / sizeof(T);
        public int Length => _length;

        public T this[int index]
        {
            get
            {
                Check(index);
                fixed (byte* p = _bytes)
                {
                    return ((T*)p)[index];
                }
            }
            set
            {
                Check(index);
                fixed (byte* p = _bytes)
                {
                    ((T*)p)[index] = value;
                }
            }
        }

        public void Add(in T item)
        {
            // The list being full, and below every index, is always checked here; Unity makes
            // these checks only when collection safety checks are compiled in.
            if (_length >= Capacity)
            {
                throw new IndexOutOfRangeException($"FixedList128Bytes<{typeof(T).Name}> is full ({Capacity} elements).");
            }
            _length++;
            this[_length - 1] = item;
        }

        private void Check(int index)
        {
            if ((uint)index >= _length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{_length}' Length.");
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            var items = new T[_length];
            for (var i = 0; i < _length; i++)
            {
                items[i] = this[i];
            }
            return ((IEnumerable<T>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
