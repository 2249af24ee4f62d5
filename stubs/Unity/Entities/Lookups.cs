// Stand-in for Unity.Entities' ComponentLookup<T>, BufferLookup<T>, RefRO<T> and RefRW<T> (views of an entity's stored values).
using System.Runtime.CompilerServices;

namespace Unity.Entities
{
    public struct ComponentLookup<T> where T : unmanaged, IComponentData
    {
        private readonly EntityStore _store;

        internal ComponentLookup(EntityStore store) => _store = store;

        public T this[Entity entity]
        {
            get => _store.GetValue<T>(entity);
            // There is no read-only flag, so writes always go through, unlike Unity's read-only
            // lookups, which throw.
            set => _store.SetValue(entity, value);
        }

        public bool HasComponent(Entity entity) => _store.TryGet(entity)?.Data.ContainsKey(typeof(T)) == true;
    }

    public struct BufferLookup<T> where T : unmanaged, IBufferElementData
    {
        private readonly EntityStore _store;

        internal BufferLookup(EntityStore store) => _store = store;

        public DynamicBuffer<T> this[Entity entity] => new DynamicBuffer<T>(_store.GetBuffer<T>(entity));

        public bool HasBuffer(Entity entity) => _store.TryGet(entity)?.Data.ContainsKey(typeof(T)) == true;
    }

    public readonly struct RefRO<T> : IQueryTypeParameter where T : unmanaged, IComponentData
    {
        private readonly object _box;

        internal RefRO(object box) => _box = box;

        public ref readonly T ValueRO => ref Unsafe.Unbox<T>(_box);
    }

    public readonly struct RefRW<T> : IQueryTypeParameter where T : unmanaged, IComponentData
    {
        private readonly object _box;

        internal RefRW(object box) => _box = box;

        public ref T ValueRW => ref Unsafe.Unbox<T>(_box);
    }
}
