// Stand-in for Unity.Entities' EntityManager, ComponentType, EntityArchetype and the Prefab/Disabled tags.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    public struct Prefab : IComponentData
    {
    }

    public struct Disabled : IComponentData
    {
    }

    public struct ComponentType : IEquatable<ComponentType>
    {
        public enum AccessMode
        {
            ReadWrite,
            ReadOnly,
            Exclude,
        }

        internal Type Type;
        public AccessMode AccessModeType;

        public ComponentType(Type type, AccessMode accessModeType = AccessMode.ReadWrite)
        {
            Type = type;
            AccessModeType = accessModeType;
        }

        public static ComponentType ReadWrite<T>() => new ComponentType(typeof(T));
        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);

        public static implicit operator ComponentType(Type type) => new ComponentType(type);

        public bool Equals(ComponentType other) => Type == other.Type && AccessModeType == other.AccessModeType;
        public override bool Equals(object obj) => obj is ComponentType other && Equals(other);
        public override int GetHashCode() => (Type?.GetHashCode() ?? 0) * 3 + (int)AccessModeType;
        public override string ToString() => Type == null ? "None" : AccessModeType == AccessMode.ReadWrite ? Type.Name : $"{Type.Name} [{AccessModeType}]";
    }

    public struct EntityArchetype : IEquatable<EntityArchetype>
    {
        internal ComponentType[] Types;

        public bool Equals(EntityArchetype other) => (Types ?? Array.Empty<ComponentType>()).SequenceEqual(other.Types ?? Array.Empty<ComponentType>());
        public override bool Equals(object obj) => obj is EntityArchetype other && Equals(other);
        public override int GetHashCode() => Types == null ? 0 : Types.Length;
    }

    public struct EntityManager : IEquatable<EntityManager>
    {
        private readonly EntityStore _store;

        internal EntityManager(EntityStore store) => _store = store;

        internal EntityStore Store => _store;

        public EntityArchetype CreateArchetype(params ComponentType[] types) =>
            new EntityArchetype { Types = types.Select(t => new ComponentType(t.Type)).Distinct().ToArray() };

        public Entity CreateEntity() => _store.Create().Entity;
        public Entity CreateEntity(EntityArchetype archetype) => _store.Create(archetype.Types).Entity;

        public Entity CreateSingleton<T>(FixedString64Bytes name = default) where T : unmanaged, IComponentData =>
            CreateSingleton(default(T), name);

        public Entity CreateSingleton<T>(T componentData, FixedString64Bytes name = default) where T : unmanaged, IComponentData
        {
            var record = _store.Create();
            EntityStore.AddValue(record, componentData);
            record.Name = name.Length > 0 ? name.ToString() : typeof(T).Name;
            return record.Entity;
        }

        public void DestroyEntity(Entity entity) => _store.Destroy(entity);

        public bool AddComponent<T>(Entity entity) => EntityStore.AddDefault(_store.Get(entity), typeof(T));
        public bool HasComponent<T>(Entity entity) => _store.Get(entity).Data.ContainsKey(typeof(T));
        public bool HasBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData => HasComponent<T>(entity);

        public bool AddComponentData<T>(Entity entity, T componentData) where T : unmanaged, IComponentData
        {
            var record = _store.Get(entity);
            var added = EntityStore.AddDefault(record, typeof(T));
            EntityStore.SetValue(record, componentData);
            return added;
        }

        public T GetComponentData<T>(Entity entity) where T : unmanaged, IComponentData => _store.GetValue<T>(entity);
        public void SetComponentData<T>(Entity entity, T componentData) where T : unmanaged, IComponentData => _store.SetValue(entity, componentData);

        public bool AddComponentData<T>(SystemHandle system, T componentData) where T : unmanaged, IComponentData => AddComponentData(system.Entity, componentData);
        public T GetComponentData<T>(SystemHandle system) where T : unmanaged, IComponentData => GetComponentData<T>(system.Entity);

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData
        {
            EntityStore.AddDefault(_store.Get(entity), typeof(T));
            return GetBuffer<T>(entity);
        }

        /// <summary>
        /// isReadOnly is ignored, so the returned buffer can always be written, whereas Unity's
        /// safety checks reject writes through a buffer fetched as read-only.
        /// </summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : unmanaged, IBufferElementData =>
            new DynamicBuffer<T>(_store.GetBuffer<T>(entity));

        public void AddSharedComponent<T>(Entity entity, T componentData) where T : struct, ISharedComponentData =>
            EntityStore.AddValue(_store.Get(entity), componentData);

        public T GetSharedComponent<T>(Entity entity) where T : struct, ISharedComponentData => _store.GetValue<T>(entity);

        public void SetName(Entity entity, FixedString64Bytes name) => _store.Get(entity).Name = name.ToString();

        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents) =>
            new EntityQuery(_store, QueryDesc.From(requiredComponents, null, null, default));

        /// <summary>
        /// Only the first description is used and any further ones are dropped; Unity matches the
        /// union of all the descriptions passed.
        /// </summary>
        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queriesDesc) =>
            new EntityQuery(_store, QueryDesc.From(queriesDesc[0].All, queriesDesc[0].Any, queriesDesc[0].None, queriesDesc[0].Options));

        public bool Equals(EntityManager other) => _store == other._store;
        public override bool Equals(object obj) => obj is EntityManager other && Equals(other);
        public override int GetHashCode() => _store == null ? 0 : _store.WorldId;
    }
}
