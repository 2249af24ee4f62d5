// Stand-in for Unity.Collections.NativeList<T>: a growable list whose copies share storage.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public struct NativeList<T> : INativeDisposable, INativeList<T>, IEnumerable<T> where T : unmanaged
    {
        private readonly NativeStore<T> _store;

        public NativeList(AllocatorManager.AllocatorHandle allocator) : this(1, allocator)
        {
        }

        public NativeList(int initialCapacity, AllocatorManager.AllocatorHandle allocator)
        {
            _store = new NativeStore<T>(initialCapacity);
        }

        public int Length => _store.Count;

        public T this[int index]
        {
            get => _store.At(index);
            set => _store.At(index) = value;
        }

        public void Add(T value) => _store.Add(value);
        public void Add(ref T value) => _store.Add(value);

        public void AddRange(NativeArray<T> array)
        {
            foreach (var item in array)
            {
                _store.Add(item);
            }
        }

        public void RemoveAt(int index) => _store.RemoveAt(index);
        public void Clear() => _store.Clear();
        public NativeArray<T> AsArray() => new NativeArray<T>(_store, _store.Count);

        /// <summary>
        /// Nothing is freed here, so the list stays usable after Dispose. Unity releases the
        /// memory, and with safety checks on, later access throws.
        /// </summary>
        public void Dispose()
        {
        }

        public JobHandle Dispose(JobHandle inputDeps) => inputDeps;

        public NativeArray<T>.Enumerator GetEnumerator() => AsArray().GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
