// Stand-in for Unity.Entities.DynamicBuffer<T>: a view of an entity's buffer; copies share its storage.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace Unity.Entities
{
    public struct DynamicBuffer<T> : IQueryTypeParameter, IEnumerable<T>, INativeDisposable where T : unmanaged
    {
        private readonly NativeStore<T> _store;

        /// <summary>
        /// The view holds its storage directly, so it never becomes invalid here. In Unity, a
        /// structural change to the entity invalidates the buffer, and with safety checks on, later
        /// use throws.
        /// </summary>
        internal DynamicBuffer(NativeStore<T> store) => _store = store;

        public bool IsCreated => _store != null;
        public int Length => _store.Count;

        public T this[int index]
        {
            get => _store.At(index);
            set => _store.At(index) = value;
        }

        public int Add(T elem)
        {
            _store.Add(elem);
            return _store.Count - 1;
        }

        public void AddRange(NativeArray<T> newElems)
        {
            foreach (var item in newElems)
            {
                _store.Add(item);
            }
        }

        public void RemoveAt(int index) => _store.RemoveAt(index);
        public void Clear() => _store.Clear();
        public NativeArray<T> AsNativeArray() => new NativeArray<T>(_store, _store.Count);
        public NativeArray<T> ToNativeArray(AllocatorManager.AllocatorHandle allocator) => new NativeArray<T>(_store.ToArray(), Allocator.Temp);
        public T[] ToArray() => _store.ToArray();

        public void Dispose()
        {
        }

        public JobHandle Dispose(JobHandle inputDeps) => inputDeps;

        public NativeArray<T>.Enumerator GetEnumerator() => AsNativeArray().GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
