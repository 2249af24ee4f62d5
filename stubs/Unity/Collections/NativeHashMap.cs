// Stand-in for Unity.Collections' NativeHashMap, NativeParallelHashMap and NativeHashSet (class-backed, insertion order).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Jobs;

namespace Unity.Collections
{
    public struct KVPair<TKey, TValue>
    {
        public TKey Key { get; internal set; }
        public TValue Value { get; internal set; }
    }

    public struct KeyValue<TKey, TValue>
    {
        public TKey Key { get; internal set; }
        public TValue Value { get; internal set; }
    }

    internal sealed class MapStore<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public int Capacity;

        public MapStore(int capacity) : base(capacity) => Capacity = capacity;

        public NativeArray<T> ToNative<T>(IEnumerable<T> items) where T : struct => new NativeArray<T>(items.ToArray(), Allocator.Temp);
    }

    public struct NativeHashMap<TKey, TValue> : INativeDisposable, IEnumerable<KVPair<TKey, TValue>>
        where TKey : unmanaged, IEquatable<TKey> where TValue : unmanaged
    {
        private readonly MapStore<TKey, TValue> _map;

        public NativeHashMap(int initialCapacity, AllocatorManager.AllocatorHandle allocator) => _map = new MapStore<TKey, TValue>(initialCapacity);

        public TValue this[TKey key]
        {
            // A missing key throws the dictionary's KeyNotFoundException here; Unity's hash map
            // indexer throws an ArgumentException saying that the key is not present.
            get => _map[key];
            readonly set => _map[key] = value;
        }

        public void Add(TKey key, TValue item) => _map.Add(key, item);
        public bool TryGetValue(TKey key, out TValue item) => _map.TryGetValue(key, out item);

        public void Dispose()
        {
        }

        public JobHandle Dispose(JobHandle inputDeps) => inputDeps;

        public IEnumerator<KVPair<TKey, TValue>> GetEnumerator() =>
            _map.Select(p => new KVPair<TKey, TValue> { Key = p.Key, Value = p.Value }).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeParallelHashMap<TKey, TValue> : INativeDisposable, IEnumerable<KeyValue<TKey, TValue>>
        where TKey : unmanaged, IEquatable<TKey> where TValue : unmanaged
    {
        private readonly MapStore<TKey, TValue> _map;

        public NativeParallelHashMap(int capacity, AllocatorManager.AllocatorHandle allocator) => _map = new MapStore<TKey, TValue>(capacity);

        public int Capacity
        {
            // Capacity is only a stored number that reserves nothing and never grows by itself.
            // The getter reports at least Count, so adding past it still works.
            get => Math.Max(_map.Capacity, _map.Count);
            set => _map.Capacity = value;
        }

        public TValue this[TKey key]
        {
            get => _map[key];
            set => _map[key] = value;
        }

        public int Count() => _map.Count;
        public void Add(TKey key, TValue item) => _map.Add(key, item);
        public bool Remove(TKey key) => _map.Remove(key);
        public bool ContainsKey(TKey key) => _map.ContainsKey(key);
        public void Clear() => _map.Clear();
        public NativeArray<TKey> GetKeyArray(AllocatorManager.AllocatorHandle allocator) => _map.ToNative(_map.Keys);
        public NativeArray<TValue> GetValueArray(AllocatorManager.AllocatorHandle allocator) => _map.ToNative(_map.Values);
        public ParallelWriter AsParallelWriter() => new ParallelWriter(_map);

        public void Dispose()
        {
        }

        public JobHandle Dispose(JobHandle inputDeps) => inputDeps;

        /// <summary>
        /// The pairs are copied to a list first, so later changes to the map are not seen during
        /// iteration. The order is the dictionary's, whereas Unity's order is unspecified.
        /// </summary>
        public IEnumerator<KeyValue<TKey, TValue>> GetEnumerator() =>
            _map.Select(p => new KeyValue<TKey, TValue> { Key = p.Key, Value = p.Value }).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct ParallelWriter
        {
            private readonly MapStore<TKey, TValue> _map;

            internal ParallelWriter(MapStore<TKey, TValue> map) => _map = map;

            /// <summary>
            /// The writer adds to a plain, growable, non-thread-safe dictionary. Unity's
            /// ParallelWriter supports concurrent writers and throws once the preset capacity is
            /// full, instead of growing.
            /// </summary>
            public bool TryAdd(TKey key, TValue item) => _map.TryAdd(key, item);
        }
    }

    public struct NativeHashSet<T> : INativeDisposable, IEnumerable<T> where T : unmanaged, IEquatable<T>
    {
        private readonly HashSet<T> _set;

        public NativeHashSet(int initialCapacity, AllocatorManager.AllocatorHandle allocator) => _set = new HashSet<T>(initialCapacity);

        public int Count => _set.Count;
        public bool Add(T item) => _set.Add(item);
        public bool Contains(T item) => _set.Contains(item);

        public void Dispose()
        {
        }

        public JobHandle Dispose(JobHandle inputDeps) => inputDeps;

        public IEnumerator<T> GetEnumerator() => _set.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
