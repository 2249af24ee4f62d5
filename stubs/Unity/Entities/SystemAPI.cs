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

        public static T GetSingleton<T>() where T : unmanaged, IComponentData => Singleton<T>().GetSingleton<T>();
        public static RefRW<T> GetSingletonRW<T>() where T : unmanaged, IComponentData => Singleton<T>().GetSingletonRW<T>();
        public static void SetSingleton<T>(T value) where T : unmanaged, IComponentData => Singleton<T>().SetSingleton(value);
        public static bool TryGetSingleton<T>(out T value) where T : unmanaged, IComponentData => Singleton<T>().TryGetSingleton(out value);
        public static Entity GetSingletonEntity<T>() => Singleton<T>().GetSingletonEntity();

        public static SystemAPIQueryBuilder QueryBuilder() => new SystemAPIQueryBuilder(new EntityQueryBuilder(Allocator.Temp));

        /// <summary>
        /// Only one type parameter is offered, where Unity's SystemAPI.Query takes several
        /// component types at once.
        /// </summary>
        public static QueryEnumerable<T1> Query<T1>() where T1 : IQueryTypeParameter => new QueryEnumerable<T1>(new QueryItems(State.EntityManager.Store, typeof(T1)));
    }

    public struct SystemAPIQueryBuilder
    {
        private readonly EntityQueryBuilder _builder;

        internal SystemAPIQueryBuilder(EntityQueryBuilder builder) => _builder = builder;

        public SystemAPIQueryBuilder WithAll<T1>() => new SystemAPIQueryBuilder(_builder.WithAll<T1>());
        public SystemAPIQueryBuilder WithAny<T1, T2>() => new SystemAPIQueryBuilder(_builder.WithAny<T1, T2>());
        public SystemAPIQueryBuilder WithOptions(EntityQueryOptions options) => new SystemAPIQueryBuilder(_builder.WithOptions(options));
        public EntityQuery Build() => _builder.Build(SystemRecord.Ambient.State.EntityManager);
    }

    // The entities of a SystemAPI.Query and how each query type parameter (RefRO/RefRW/DynamicBuffer/component value) is made from an entity.
    internal sealed class QueryItems
    {
        private readonly EntityStore _store;
        private readonly Type[] _items;
        public readonly List<Type> All = new List<Type>();

        public QueryItems(EntityStore store, params Type[] items)
        {
            _store = store;
            _items = items;
            All.AddRange(items.Select(ComponentOf));
        }

        private static Type ComponentOf(Type item) => item.IsGenericType ? item.GetGenericArguments()[0] : item;

        public IEnumerable<(object[] Items, Entity Entity)> Rows()
        {
            var desc = new QueryDesc { All = All.Distinct().ToArray() };
            // Store.Query returns a finished list, so creating or destroying entities inside the
            // foreach does not throw here, unlike Unity, which rejects structural changes during a
            // SystemAPI.Query loop.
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
}
