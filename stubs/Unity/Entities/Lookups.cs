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
            set => _store.SetValue(entity, value);
        }

        public bool HasComponent(Entity entity) => _store.TryGet(entity)?.Data.ContainsKey(typeof(T)) == true;
        public bool EntityExists(Entity entity) => _store.Exists(entity);

        public bool TryGetComponent(Entity entity, out T componentData)
        {
            var found = HasComponent(entity);
            componentData = found ? this[entity] : default;
            return found;
        }

        public RefRW<T> GetRefRW(Entity entity) => new RefRW<T>(EntityStore.Box<T>(_store.Get(entity)));
        public RefRO<T> GetRefRO(Entity entity) => new RefRO<T>(EntityStore.Box<T>(_store.Get(entity)));

        public void Update(ref SystemState state)
        {
        }

        public void Update(SystemBase system)
        {
        }
    }

    public struct BufferLookup<T> where T : unmanaged, IBufferElementData
    {
        private readonly EntityStore _store;

        internal BufferLookup(EntityStore store) => _store = store;

        public DynamicBuffer<T> this[Entity entity] => new DynamicBuffer<T>(_store.GetBuffer<T>(entity));

        public bool HasBuffer(Entity entity) => _store.TryGet(entity)?.Data.ContainsKey(typeof(T)) == true;
        public bool EntityExists(Entity entity) => _store.Exists(entity);

        public bool TryGetBuffer(Entity entity, out DynamicBuffer<T> bufferData)
        {
            var found = HasBuffer(entity);
            bufferData = found ? this[entity] : default;
            return found;
        }

        public void Update(ref SystemState state)
        {
        }

        public void Update(SystemBase system)
        {
        }
    }

    public readonly struct RefRO<T> : IQueryTypeParameter where T : unmanaged, IComponentData
    {
        private readonly object _box;

        internal RefRO(object box) => _box = box;

        public bool IsValid => _box != null;
        public ref readonly T ValueRO => ref Unsafe.Unbox<T>(_box);
    }

    public readonly struct RefRW<T> : IQueryTypeParameter where T : unmanaged, IComponentData
    {
        private readonly object _box;

        internal RefRW(object box) => _box = box;

        public bool IsValid => _box != null;
        public ref readonly T ValueRO => ref Unsafe.Unbox<T>(_box);
        public ref T ValueRW => ref Unsafe.Unbox<T>(_box);
    }
}
