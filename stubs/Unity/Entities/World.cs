// Stand-in for Unity.Entities.World and WorldUnmanaged: an entity store plus the systems created in it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Entities
{
    public class World : IDisposable
    {
        private readonly EntityStore _store;
        private readonly List<SystemRecord> _systems = new List<SystemRecord>();

        public World(string name)
        {
            Name = name;
            _store = new EntityStore(this);
            IsCreated = true;
        }

        public static World DefaultGameObjectInjectionWorld { get; set; }

        public string Name { get; }
        public bool IsCreated { get; private set; }
        public EntityManager EntityManager => new EntityManager(_store);
        public WorldUnmanaged Unmanaged => new WorldUnmanaged(this);

        internal SystemRecord Find(SystemHandle handle) =>
            _systems.FirstOrDefault(r => r.Handle == handle) ?? throw new ArgumentException($"{handle} is not a system of world '{Name}'.");

        private SystemRecord Find(Type type) => _systems.FirstOrDefault(r => r.Type == type);

        private SystemRecord Register(Type type, object unmanaged, ComponentSystemBase managed)
        {
            var entity = _store.Create();
            entity.IsSystem = true;
            entity.Name = type.Name;
            var record = new SystemRecord
            {
                World = this,
                Type = type,
                Handle = new SystemHandle(entity.Entity, _store.WorldId),
                Unmanaged = unmanaged,
                Managed = managed,
            };
            record.State = new SystemState(record);
            managed?.Init(record);
            _systems.Add(record);
            record.Create();
            return record;
        }

        public SystemHandle CreateSystem(Type type) =>
            typeof(ISystem).IsAssignableFrom(type) ? Register(type, Activator.CreateInstance(type), null).Handle : CreateSystemManaged(type).SystemHandle;

        public T CreateSystemManaged<T>() where T : ComponentSystemBase, new() => (T)CreateSystemManaged(typeof(T));

        public ComponentSystemBase CreateSystemManaged(Type type)
        {
            var system = (ComponentSystemBase)Activator.CreateInstance(type, true);
            Register(type, null, system);
            return system;
        }

        public T GetExistingSystemManaged<T>() where T : ComponentSystemBase => (T)GetExistingSystemManaged(typeof(T));
        public ComponentSystemBase GetExistingSystemManaged(Type type) => Find(type)?.Managed;

        /// <summary>
        /// Only the systems are destroyed here, newest first, and the entity store is left as it
        /// is, whereas Unity's Dispose also frees the world's entities.
        /// </summary>
        public void Dispose()
        {
            if (!IsCreated)
            {
                return;
            }
            for (var i = _systems.Count - 1; i >= 0; i--)
            {
                _systems[i].Destroy();
            }
            _systems.Clear();
            IsCreated = false;
            if (DefaultGameObjectInjectionWorld == this)
            {
                DefaultGameObjectInjectionWorld = null;
            }
        }

        public override string ToString() => Name;
    }

    public struct WorldUnmanaged
    {
        internal readonly World World;

        internal WorldUnmanaged(World world) => World = world;
    }
}
