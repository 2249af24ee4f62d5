// The stand-in's central entity storage behind Unity.Entities' EntityManager, queries, lookups and chunks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;

namespace Unity.Entities
{
    // One entity: its component values (boxed), buffers (NativeStore<T> keyed by element type) and shared components, by type.
    internal sealed class EntityRecord
    {
        public Entity Entity;
        public string Name = "";
        public bool IsSystem;
        public readonly Dictionary<Type, object> Data = new Dictionary<Type, object>();

        public string Signature => string.Join(",", Data.Keys.Select(t => t.FullName).OrderBy(n => n, StringComparer.Ordinal));
    }

    internal sealed class QueryDesc
    {
        public Type[] All = Array.Empty<Type>();
        public Type[] Any = Array.Empty<Type>();
        public Type[] None = Array.Empty<Type>();
        public EntityQueryOptions Options;

        public static QueryDesc From(IEnumerable<ComponentType> all, IEnumerable<ComponentType> any, IEnumerable<ComponentType> none, EntityQueryOptions options)
        {
            var allList = (all ?? Array.Empty<ComponentType>()).ToList();
            return new QueryDesc
            {
                All = allList.Where(c => c.AccessModeType != ComponentType.AccessMode.Exclude).Select(c => c.Type).Distinct().ToArray(),
                Any = (any ?? Array.Empty<ComponentType>()).Select(c => c.Type).Distinct().ToArray(),
                None = allList.Where(c => c.AccessModeType == ComponentType.AccessMode.Exclude).Concat(none ?? Array.Empty<ComponentType>())
                    .Select(c => c.Type).Distinct().ToArray(),
                Options = options,
            };
        }

        public bool Matches(EntityRecord r)
        {
            if (r.IsSystem && (Options & EntityQueryOptions.IncludeSystems) == 0)
            {
                return false;
            }
            if (Hidden(r, typeof(Prefab), EntityQueryOptions.IncludePrefab) || Hidden(r, typeof(Disabled), EntityQueryOptions.IncludeDisabledEntities))
            {
                return false;
            }
            return All.All(r.Data.ContainsKey) && (Any.Length == 0 || Any.Any(r.Data.ContainsKey)) && !None.Any(r.Data.ContainsKey);
        }

        private bool Hidden(EntityRecord r, Type tag, EntityQueryOptions option) =>
            (Options & option) == 0 && r.Data.ContainsKey(tag) && !All.Contains(tag) && !Any.Contains(tag);
    }

    internal sealed class EntityStore
    {
        private static readonly List<World> s_worlds = new List<World>();

        private readonly Dictionary<int, EntityRecord> _byIndex = new Dictionary<int, EntityRecord>();
        private readonly List<EntityRecord> _ordered = new List<EntityRecord>();
        private int _nextIndex;

        public readonly World World;
        public readonly int WorldId;

        public EntityStore(World world)
        {
            World = world;
            lock (s_worlds)
            {
                WorldId = s_worlds.Count;
                s_worlds.Add(world);
            }
        }

        public EntityRecord Create(IEnumerable<ComponentType> types = null)
        {
            // Indices only ever count up and every entity gets Version 1, so a destroyed entity's
            // index is never reused; Unity recycles indices and raises the Version when it does.
            var record = new EntityRecord { Entity = new Entity { Index = _nextIndex++, Version = 1 } };
            _byIndex[record.Entity.Index] = record;
            _ordered.Add(record);
            foreach (var type in types ?? Array.Empty<ComponentType>())
            {
                AddDefault(record, type.Type);
            }
            return record;
        }

        public void Destroy(Entity entity)
        {
            var record = Get(entity);
            _byIndex.Remove(entity.Index);
            _ordered.Remove(record);
        }

        public EntityRecord TryGet(Entity entity) =>
            _byIndex.TryGetValue(entity.Index, out var r) && r.Entity.Version == entity.Version ? r : null;

        public EntityRecord Get(Entity entity) =>
            TryGet(entity) ?? throw new ArgumentException($"{entity} does not exist in world '{World.Name}'.");

        public IEnumerable<EntityRecord> All => _ordered;

        /// <summary>
        /// Results come in creation order across all component sets, where Unity walks matching
        /// entities chunk by chunk.
        /// </summary>
        public List<EntityRecord> Query(QueryDesc desc) => _ordered.Where(desc.Matches).ToList();

        public static bool AddDefault(EntityRecord record, Type type)
        {
            if (record.Data.ContainsKey(type))
            {
                return false;
            }
            record.Data[type] = typeof(IBufferElementData).IsAssignableFrom(type)
                ? Activator.CreateInstance(typeof(NativeStore<>).MakeGenericType(type), 8)
                : Activator.CreateInstance(type);
            return true;
        }

        public T GetValue<T>(Entity entity) where T : struct => (T)Box<T>(Get(entity));

        public static object Box<T>(EntityRecord record) =>
            record.Data.TryGetValue(typeof(T), out var box)
                ? box
                : throw new ArgumentException($"{record.Entity} does not have a {typeof(T).Name}.");

        public void SetValue<T>(Entity entity, T value) where T : struct => SetValue(Get(entity), value);

        public static void SetValue<T>(EntityRecord record, T value) where T : struct =>
            System.Runtime.CompilerServices.Unsafe.Unbox<T>(Box<T>(record)) = value;

        public static void AddValue<T>(EntityRecord record, T value) where T : struct
        {
            AddDefault(record, typeof(T));
            SetValue(record, value);
        }

        public NativeStore<T> GetBuffer<T>(Entity entity) => (NativeStore<T>)Box<T>(Get(entity));
    }

    // Rewrites Entity fields (also inside nested structs) of boxed components, for entities created by a command buffer.
    internal static class EntityPatcher
    {
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static FieldInfo[] EntityFields(Type type) => s_fields.GetOrAdd(type, t =>
            t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(Entity)
                    || (f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != t && EntityFields(f.FieldType).Length > 0))
                .ToArray());

        public static object Patch(object box, Func<Entity, Entity> map)
        {
            foreach (var field in EntityFields(box.GetType()))
            {
                field.SetValue(box, field.FieldType == typeof(Entity) ? map((Entity)field.GetValue(box)) : Patch(field.GetValue(box), map));
            }
            return box;
        }

        public static T Patch<T>(T value, Func<Entity, Entity> map) => EntityFields(typeof(T)).Length == 0 ? value : (T)Patch((object)value, map);
    }
}
