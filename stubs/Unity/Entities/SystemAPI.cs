// Stand-in for Unity.Entities.SystemAPI: static access bound to the system whose callback is running, and its foreach queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    public static class SystemAPI
    {
        private static ref SystemState State => ref SystemRecord.Ambient.State;

        private static EntityQuery Singleton<T>() =>
            new EntityQueryBuilder(Allocator.Temp).WithAll<T>().WithOptions(EntityQueryOptions.IncludeSystems).Build(State.EntityManager);

        public static ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : unmanaged, IComponentData => State.GetComponentLookup<T>(isReadOnly);
        public static BufferLookup<T> GetBufferLookup<T>(bool isReadOnly = false) where T : unmanaged, IBufferElementData => State.GetBufferLookup<T>(isReadOnly);
        public static ComponentTypeHandle<T> GetComponentTypeHandle<T>(bool isReadOnly = false) where T : unmanaged, IComponentData => default;
        public static BufferTypeHandle<T> GetBufferTypeHandle<T>(bool isReadOnly = false) where T : unmanaged, IBufferElementData => default;
        public static EntityTypeHandle GetEntityTypeHandle() => default;

        public static T GetSingleton<T>() where T : unmanaged, IComponentData => Singleton<T>().GetSingleton<T>();
        public static RefRW<T> GetSingletonRW<T>() where T : unmanaged, IComponentData => Singleton<T>().GetSingletonRW<T>();
        public static void SetSingleton<T>(T value) where T : unmanaged, IComponentData => Singleton<T>().SetSingleton(value);
        public static bool TryGetSingleton<T>(out T value) where T : unmanaged, IComponentData => Singleton<T>().TryGetSingleton(out value);
        public static Entity GetSingletonEntity<T>() => Singleton<T>().GetSingletonEntity();
        public static bool TryGetSingletonEntity<T>(out Entity value) => Singleton<T>().TryGetSingletonEntity<T>(out value);
        public static bool HasSingleton<T>() => Singleton<T>().CalculateEntityCount() == 1;
        public static DynamicBuffer<T> GetSingletonBuffer<T>(bool isReadOnly = false) where T : unmanaged, IBufferElementData => Singleton<T>().GetSingletonBuffer<T>();

        public static T GetComponent<T>(Entity entity) where T : unmanaged, IComponentData => State.EntityManager.GetComponentData<T>(entity);
        public static void SetComponent<T>(Entity entity, T component) where T : unmanaged, IComponentData => State.EntityManager.SetComponentData(entity, component);
        public static bool HasComponent<T>(Entity entity) where T : unmanaged, IComponentData => State.GetComponentLookup<T>().HasComponent(entity);
        public static RefRW<T> GetComponentRW<T>(Entity entity) where T : unmanaged, IComponentData => State.GetComponentLookup<T>().GetRefRW(entity);
        public static DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData => State.EntityManager.GetBuffer<T>(entity);
        public static bool HasBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData => State.GetBufferLookup<T>().HasBuffer(entity);

        public static SystemAPIQueryBuilder QueryBuilder() => new SystemAPIQueryBuilder(new EntityQueryBuilder(Allocator.Temp));

        public static QueryEnumerable<T1> Query<T1>() where T1 : IQueryTypeParameter => new QueryEnumerable<T1>(new QueryItems(State.EntityManager.Store, typeof(T1)));

        public static QueryEnumerable<T1, T2> Query<T1, T2>() where T1 : IQueryTypeParameter where T2 : IQueryTypeParameter =>
            new QueryEnumerable<T1, T2>(new QueryItems(State.EntityManager.Store, typeof(T1), typeof(T2)));
    }

    public struct SystemAPIQueryBuilder
    {
        private readonly EntityQueryBuilder _builder;

        internal SystemAPIQueryBuilder(EntityQueryBuilder builder) => _builder = builder;

        public SystemAPIQueryBuilder WithAll<T1>() => new SystemAPIQueryBuilder(_builder.WithAll<T1>());
        public SystemAPIQueryBuilder WithAll<T1, T2>() => new SystemAPIQueryBuilder(_builder.WithAll<T1, T2>());
        public SystemAPIQueryBuilder WithAll<T1, T2, T3>() => new SystemAPIQueryBuilder(_builder.WithAll<T1, T2, T3>());
        public SystemAPIQueryBuilder WithAny<T1>() => new SystemAPIQueryBuilder(_builder.WithAny<T1>());
        public SystemAPIQueryBuilder WithAny<T1, T2>() => new SystemAPIQueryBuilder(_builder.WithAny<T1, T2>());
        public SystemAPIQueryBuilder WithAny<T1, T2, T3>() => new SystemAPIQueryBuilder(_builder.WithAny<T1, T2, T3>());
        public SystemAPIQueryBuilder WithNone<T1>() => new SystemAPIQueryBuilder(_builder.WithNone<T1>());
        public SystemAPIQueryBuilder WithNone<T1, T2>() => new SystemAPIQueryBuilder(_builder.WithNone<T1, T2>());
        public SystemAPIQueryBuilder WithNone<T1, T2, T3>() => new SystemAPIQueryBuilder(_builder.WithNone<T1, T2, T3>());
        public SystemAPIQueryBuilder WithOptions(EntityQueryOptions options) => new SystemAPIQueryBuilder(_builder.WithOptions(options));
        public EntityQuery Build() => _builder.Build(SystemRecord.Ambient.State.EntityManager);
    }

    // The entities of a SystemAPI.Query and how each query type parameter (RefRO/RefRW/DynamicBuffer/component value) is made from an entity.
    internal sealed class QueryItems
    {
        private readonly EntityStore _store;
        private readonly Type[] _items;
        public readonly List<Type> All = new List<Type>();
        public readonly List<Type> None = new List<Type>();
        public readonly List<Type> Any = new List<Type>();
        public EntityQueryOptions Options;

        public QueryItems(EntityStore store, params Type[] items)
        {
            _store = store;
            _items = items;
            All.AddRange(items.Select(ComponentOf));
        }

        private static Type ComponentOf(Type item) => item.IsGenericType ? item.GetGenericArguments()[0] : item;

        public IEnumerable<(object[] Items, Entity Entity)> Rows()
        {
            var desc = new QueryDesc { All = All.Distinct().ToArray(), Any = Any.ToArray(), None = None.ToArray(), Options = Options };
            foreach (var record in _store.Query(desc))
            {
                yield return (_items.Select(t => Make(t, record)).ToArray(), record.Entity);
            }
        }

        private static object Make(Type item, EntityRecord record)
        {
            var box = record.Data[ComponentOf(item)];
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            return item.IsGenericType ? Activator.CreateInstance(item, flags, null, new[] { box }, null) : box;
        }
    }

    public struct QueryEnumerable<T1> : IEnumerable<T1>
    {
        private readonly QueryItems _query;

        internal QueryEnumerable(QueryItems query) => _query = query;

        public QueryEnumerable<T1> WithAll<TA>() => With(_query.All, typeof(TA));
        public QueryEnumerable<T1> WithAll<TA, TB>() => With(_query.All, typeof(TA), typeof(TB));
        public QueryEnumerable<T1> WithAny<TA, TB>() => With(_query.Any, typeof(TA), typeof(TB));
        public QueryEnumerable<T1> WithNone<TA>() => With(_query.None, typeof(TA));
        public QueryEnumerable<T1> WithNone<TA, TB>() => With(_query.None, typeof(TA), typeof(TB));

        public QueryEnumerable<T1> WithOptions(EntityQueryOptions options)
        {
            _query.Options = options;
            return this;
        }

        private QueryEnumerable<T1> With(List<Type> list, params Type[] types)
        {
            list.AddRange(types);
            return this;
        }

        public QueryEnumerableWithEntity<T1> WithEntityAccess() => new QueryEnumerableWithEntity<T1>(_query);

        public IEnumerator<T1> GetEnumerator() => _query.Rows().Select(r => (T1)r.Items[0]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct QueryEnumerableWithEntity<T1> : IEnumerable<(T1, Entity)>
    {
        private readonly QueryItems _query;

        internal QueryEnumerableWithEntity(QueryItems query) => _query = query;

        public IEnumerator<(T1, Entity)> GetEnumerator() => _query.Rows().Select(r => ((T1)r.Items[0], r.Entity)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct QueryEnumerable<T1, T2> : IEnumerable<(T1, T2)>
    {
        private readonly QueryItems _query;

        internal QueryEnumerable(QueryItems query) => _query = query;

        public QueryEnumerable<T1, T2> WithAll<TA>() => With(_query.All, typeof(TA));
        public QueryEnumerable<T1, T2> WithAll<TA, TB>() => With(_query.All, typeof(TA), typeof(TB));
        public QueryEnumerable<T1, T2> WithAny<TA, TB>() => With(_query.Any, typeof(TA), typeof(TB));
        public QueryEnumerable<T1, T2> WithNone<TA>() => With(_query.None, typeof(TA));
        public QueryEnumerable<T1, T2> WithNone<TA, TB>() => With(_query.None, typeof(TA), typeof(TB));

        public QueryEnumerable<T1, T2> WithOptions(EntityQueryOptions options)
        {
            _query.Options = options;
            return this;
        }

        private QueryEnumerable<T1, T2> With(List<Type> list, params Type[] types)
        {
            list.AddRange(types);
            return this;
        }

        public QueryEnumerableWithEntity<T1, T2> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2>(_query);

        public IEnumerator<(T1, T2)> GetEnumerator() => _query.Rows().Select(r => ((T1)r.Items[0], (T2)r.Items[1])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct QueryEnumerableWithEntity<T1, T2> : IEnumerable<(T1, T2, Entity)>
    {
        private readonly QueryItems _query;

        internal QueryEnumerableWithEntity(QueryItems query) => _query = query;

        public IEnumerator<(T1, T2, Entity)> GetEnumerator() => _query.Rows().Select(r => ((T1)r.Items[0], (T2)r.Items[1], r.Entity)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
