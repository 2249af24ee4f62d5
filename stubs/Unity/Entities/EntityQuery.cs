// Stand-in for Unity.Entities' EntityQuery, its descriptions and builder, and chunk access (ArchetypeChunk, type handles).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    [Flags]
    public enum EntityQueryOptions
    {
        Default = 0,
        IncludePrefab = 1,
        IncludeDisabledEntities = 2,
        IncludeSystems = 16,
    }

    public class EntityQueryDesc
    {
        public ComponentType[] All = Array.Empty<ComponentType>();
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
        public EntityQueryOptions Options = EntityQueryOptions.Default;
    }

    public struct EntityQuery : IDisposable, IEquatable<EntityQuery>
    {
        private readonly EntityStore _store;
        private readonly QueryDesc _desc;

        internal EntityQuery(EntityStore store, QueryDesc desc)
        {
            _store = store;
            _desc = desc;
        }

        internal List<EntityRecord> Records => _store.Query(_desc);

        public bool IsEmpty => !_store.All.Any(_desc.Matches);
        public int CalculateEntityCount() => _store.All.Count(_desc.Matches);

        /// <summary>
        /// The allocator argument is ignored and Allocator.Temp is always used, where Unity
        /// allocates the array with the allocator the caller passes.
        /// </summary>
        public NativeArray<Entity> ToEntityArray(AllocatorManager.AllocatorHandle allocator) =>
            new NativeArray<Entity>(Records.Select(r => r.Entity).ToArray(), Allocator.Temp);

        /// <summary>
        /// Each distinct set of component types becomes one chunk, however many entities it holds,
        /// and shared component values do not split it; Unity caps chunk capacity, so a large
        /// archetype spans several chunks.
        /// </summary>
        public NativeArray<ArchetypeChunk> ToArchetypeChunkArray(AllocatorManager.AllocatorHandle allocator) =>
            new NativeArray<ArchetypeChunk>(Records.GroupBy(r => r.Signature).Select(g => new ArchetypeChunk(g.ToArray())).ToArray(), Allocator.Temp);

        private EntityRecord Single()
        {
            var records = Records;
            if (records.Count != 1)
            {
                throw new InvalidOperationException($"GetSingleton() requires that exactly one entity exists that matches this query, but there are {records.Count}.");
            }
            return records[0];
        }

        public Entity GetSingletonEntity() => Single().Entity;
        public T GetSingleton<T>() where T : unmanaged, IComponentData => (T)EntityStore.Box<T>(Single());
        public RefRW<T> GetSingletonRW<T>() where T : unmanaged, IComponentData => new RefRW<T>(EntityStore.Box<T>(Single()));
        public void SetSingleton<T>(T value) where T : unmanaged, IComponentData => EntityStore.SetValue(Single(), value);
        public DynamicBuffer<T> GetSingletonBuffer<T>(bool isReadOnly = false) where T : unmanaged, IBufferElementData =>
            new DynamicBuffer<T>((NativeStore<T>)EntityStore.Box<T>(Single()));

        public bool TryGetSingleton<T>(out T value) where T : unmanaged, IComponentData
        {
            var records = Records;
            value = records.Count == 1 ? (T)EntityStore.Box<T>(records[0]) : default;
            return records.Count == 1;
        }

        public void Dispose()
        {
        }

        public bool Equals(EntityQuery other) => _desc == other._desc;
        public override bool Equals(object obj) => obj is EntityQuery other && Equals(other);
        public override int GetHashCode() => _desc == null ? 0 : _desc.GetHashCode();
    }

    public struct EntityQueryBuilder : IDisposable
    {
        private sealed class Data
        {
            public readonly List<ComponentType> All = new List<ComponentType>();
            public readonly List<ComponentType> Any = new List<ComponentType>();
            public readonly List<ComponentType> None = new List<ComponentType>();
            public EntityQueryOptions Options;
        }

        private readonly Data _data;

        public EntityQueryBuilder(AllocatorManager.AllocatorHandle allocator) => _data = new Data();

        private EntityQueryBuilder Add(List<ComponentType> list, params Type[] types)
        {
            list.AddRange(types.Select(t => new ComponentType(t)));
            return this;
        }

        public EntityQueryBuilder WithAll<T1>() => Add(_data.All, typeof(T1));
        public EntityQueryBuilder WithAll<T1, T2>() => Add(_data.All, typeof(T1), typeof(T2));
        public EntityQueryBuilder WithAll<T1, T2, T3>() => Add(_data.All, typeof(T1), typeof(T2), typeof(T3));
        public EntityQueryBuilder WithAny<T1, T2>() => Add(_data.Any, typeof(T1), typeof(T2));
        public EntityQueryBuilder WithNone<T1>() => Add(_data.None, typeof(T1));

        public EntityQueryBuilder WithOptions(EntityQueryOptions options)
        {
            _data.Options = options;
            return this;
        }

        public EntityQuery Build(ref SystemState systemState) => Build(systemState.EntityManager);

        public EntityQuery Build(EntityManager entityManager) =>
            new EntityQuery(entityManager.Store, QueryDesc.From(_data.All, _data.Any, _data.None, _data.Options));

        public void Dispose()
        {
        }
    }

    public struct ArchetypeChunk : IEquatable<ArchetypeChunk>
    {
        private readonly EntityRecord[] _records;

        internal ArchetypeChunk(EntityRecord[] records) => _records = records;

        public int Count => _records.Length;

        public bool Has<T>() => _records.Length > 0 && _records[0].Data.ContainsKey(typeof(T));

        public NativeArray<Entity> GetNativeArray(EntityTypeHandle entityTypeHandle) =>
            new NativeArray<Entity>(_records.Select(r => r.Entity).ToArray(), Allocator.Temp);

        /// <summary>
        /// The array holds copies of the component values, so writing to it leaves the entities
        /// unchanged, unlike Unity, where the array views chunk memory and writes land on the
        /// components.
        /// </summary>
        public NativeArray<T> GetNativeArray<T>(ref ComponentTypeHandle<T> typeHandle) where T : unmanaged, IComponentData =>
            Has<T>() ? new NativeArray<T>(_records.Select(r => (T)EntityStore.Box<T>(r)).ToArray(), Allocator.Temp) : default;

        public BufferAccessor<T> GetBufferAccessor<T>(ref BufferTypeHandle<T> bufferTypeHandle) where T : unmanaged, IBufferElementData =>
            new BufferAccessor<T>(Has<T>() ? _records.Select(r => (NativeStore<T>)EntityStore.Box<T>(r)).ToArray() : Array.Empty<NativeStore<T>>());

        public bool Equals(ArchetypeChunk other) => _records == other._records;
        public override bool Equals(object obj) => obj is ArchetypeChunk other && Equals(other);
        public override int GetHashCode() => _records == null ? 0 : _records.GetHashCode();
    }

    public struct BufferAccessor<T> where T : unmanaged, IBufferElementData
    {
        private readonly NativeStore<T>[] _buffers;

        internal BufferAccessor(NativeStore<T>[] buffers) => _buffers = buffers;

        public int Length => _buffers?.Length ?? 0;
        public DynamicBuffer<T> this[int index] => new DynamicBuffer<T>(_buffers[index]);
    }

    public struct EntityTypeHandle
    {
    }

    public struct ComponentTypeHandle<T> where T : unmanaged, IComponentData
    {
    }

    public struct BufferTypeHandle<T> where T : unmanaged, IBufferElementData
    {
    }
}
