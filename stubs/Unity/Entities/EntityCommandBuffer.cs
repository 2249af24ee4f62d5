// Stand-in for Unity.Entities.EntityCommandBuffer (recorded changes, played back in order) and EntityCommandBufferSystem.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public struct EntityCommandBuffer : IDisposable
    {
        private sealed class Data
        {
            public readonly List<Action<EntityStore, Func<Entity, Entity>>> Commands = new List<Action<EntityStore, Func<Entity, Entity>>>();
            public readonly List<Entity> Created = new List<Entity>();
            public int Deferred;
            public bool PlayedBack;
        }

        private readonly Data _data;

        /// <summary>
        /// The allocator argument is ignored and the recorded commands live in an ordinary managed
        /// list, while Unity allocates the buffer's storage from that allocator.
        /// </summary>
        public EntityCommandBuffer(AllocatorManager.AllocatorHandle allocator) => _data = new Data();

        private void Record(Action<EntityStore, Func<Entity, Entity>> command) => _data.Commands.Add(command);

        private Entity Deferred(ComponentType[] types)
        {
            var data = _data;
            Record((store, map) => data.Created.Add(store.Create(types).Entity));
            return new Entity { Index = -++_data.Deferred, Version = 0 };
        }

        public Entity CreateEntity(EntityArchetype archetype) => Deferred(archetype.Types);

        public void DestroyEntity(Entity e) => Record((store, map) => store.Destroy(map(e)));

        public void AddComponent<T>(Entity e) => Record((store, map) => EntityStore.AddDefault(store.Get(map(e)), typeof(T)));

        public void AddComponent<T>(Entity e, T component) where T : unmanaged, IComponentData =>
            Record((store, map) => EntityStore.AddValue(store.Get(map(e)), EntityPatcher.Patch(component, map)));

        public void SetComponent<T>(Entity e, T component) where T : unmanaged, IComponentData =>
            Record((store, map) => EntityStore.SetValue(store.Get(map(e)), EntityPatcher.Patch(component, map)));

        public void RemoveComponent<T>(Entity e) => Record((store, map) => store.Get(map(e)).Data.Remove(typeof(T)));

        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : unmanaged, IBufferElementData => SetBuffer<T>(e);

        public DynamicBuffer<T> SetBuffer<T>(Entity e) where T : unmanaged, IBufferElementData
        {
            var recorded = new NativeStore<T>(8);
            Record((store, map) =>
            {
                var copy = new NativeStore<T>(recorded.Count);
                foreach (var item in recorded.ToArray())
                {
                    copy.Add(EntityPatcher.Patch(item, map));
                }
                store.Get(map(e)).Data[typeof(T)] = copy;
            });
            return new DynamicBuffer<T>(recorded);
        }

        public void AppendToBuffer<T>(Entity e, T element) where T : unmanaged, IBufferElementData =>
            Record((store, map) => store.GetBuffer<T>(map(e)).Add(EntityPatcher.Patch(element, map)));

        public void Playback(EntityManager entityManager)
        {
            if (_data.PlayedBack)
            {
                throw new InvalidOperationException("This EntityCommandBuffer has already been played back.");
            }
            _data.PlayedBack = true;
            var created = _data.Created;
            Entity Map(Entity entity) => entity.Index < 0 && -entity.Index <= created.Count ? created[-entity.Index - 1] : entity;
            foreach (var command in _data.Commands)
            {
                command(entityManager.Store, Map);
            }
        }

        /// <summary>
        /// Dispose frees nothing here, and the buffer stays usable afterwards; in Unity, Dispose
        /// releases the buffer's memory and further use of it is an error.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class EntityCommandBufferSystem : SystemBase
    {
        private readonly List<EntityCommandBuffer> _pending = new List<EntityCommandBuffer>();

        public EntityCommandBuffer CreateCommandBuffer()
        {
            var buffer = new EntityCommandBuffer(Allocator.TempJob);
            _pending.Add(buffer);
            return buffer;
        }

        protected override void OnUpdate()
        {
            var buffers = _pending.ToArray();
            _pending.Clear();
            foreach (var buffer in buffers)
            {
                buffer.Playback(EntityManager);
            }
        }
    }
}
