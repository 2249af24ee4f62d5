// Stand-in for Unity.Collections.NativeArray<T>: a fixed-length view over shared storage.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        private readonly NativeStore<T> _store;
        private readonly int _length;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            _store = new NativeStore<T>(length) { Count = length };
            _length = length;
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array, _store.Items, array.Length);
        }

        internal NativeArray(NativeStore<T> store, int length)
        {
            _store = store;
            _length = length;
        }

        public int Length => _length;

        public T this[int index]
        {
            get => Check(index).Items[index];
            set => Check(index).Items[index] = value;
        }

        internal Span<T> AsSpan() => _store == null ? Span<T>.Empty : _store.Items.AsSpan(0, _length);

        private NativeStore<T> Check(int index)
        {
            if ((uint)index >= (uint)_length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{_length}' Length.");
            }
            return _store;
        }

        public T[] ToArray() => AsSpan().ToArray();

        /// <summary>
        /// Nothing is freed here, so the array stays readable after Dispose. Unity releases the
        /// memory, and with safety checks on, later access throws.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Here Dispose(JobHandle) schedules nothing and hands back the same handle; Unity
        /// schedules a dispose job and returns that job's handle.
        /// </summary>
        public JobHandle Dispose(JobHandle inputDeps) => inputDeps;

        public Enumerator GetEnumerator() => new Enumerator(this);
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(NativeArray<T> other) => _store == other._store && _length == other._length;
        public override bool Equals(object obj) => obj is NativeArray<T> other && Equals(other);
        public override int GetHashCode() => _store == null ? 0 : _store.GetHashCode();

        public struct Enumerator : IEnumerator<T>
        {
            private readonly NativeArray<T> _array;
            private int _index;

            public Enumerator(NativeArray<T> array)
            {
                _array = array;
                _index = -1;
            }

            public T Current => _array[_index];
            object IEnumerator.Current => Current;
            public bool MoveNext() => ++_index < _array.Length;
            public void Reset() => _index = -1;
            public void Dispose()
            {
            }
        }
    }
}
