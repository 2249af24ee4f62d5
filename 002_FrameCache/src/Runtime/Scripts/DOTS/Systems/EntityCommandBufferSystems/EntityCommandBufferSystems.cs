/*
 * Two command buffer systems register at creation in a static table keyed by id, and each creates
 * an entity carrying a singleton component with that id, so code reading the component can get a
 * buffer from the matching system. Destroying a system removes its table entry.
 */
using System.Collections.Generic;
using Unity.Entities;

namespace Dorredor.DOTS.Systems.EntityCommandBufferSystems
{
    public sealed class PostPresentationEntityCommandBufferSystem : SingletonEntityCommandBufferSystem<PostPresentationEntityCommandBufferSystem>
    {
    }

    public sealed class PostManagedMonoBehaviourUpdateEntityCommandBufferSystem : SingletonEntityCommandBufferSystem<PostManagedMonoBehaviourUpdateEntityCommandBufferSystem>
    {
    }

    public abstract class SingletonEntityCommandBufferSystem<TSelf> : EntityCommandBufferSystem where TSelf : SingletonEntityCommandBufferSystem<TSelf>
    {
        private int _singletonId;

        protected override void OnCreate()
        {
            base.OnCreate();
            _singletonId = EntityCommandBufferSystemSingleton<TSelf>.Register((TSelf)this);
        }

        protected override void OnDestroy()
        {
            EntityCommandBufferSystemSingleton<TSelf>.Unregister(_singletonId);
            base.OnDestroy();
        }
    }

    public struct EntityCommandBufferSystemSingleton<TSystem> : IComponentData where TSystem : EntityCommandBufferSystem
    {
        private static readonly Dictionary<int, TSystem> Systems = new Dictionary<int, TSystem>();
        private static int _lastId;

        private int _id;

        /// <summary>
        /// The stored id alone picks the system; after Unregister, the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => Systems[_id].CreateCommandBuffer();

        internal static int Register(TSystem system)
        {
            // Ids start at 1 and rise with each registration; the table is static, so it is shared
            // by every world.
            Systems[++_lastId] = system;
            var entity = system.EntityManager.CreateEntity();
            system.EntityManager.AddComponentData(entity, new EntityCommandBufferSystemSingleton<TSystem> { _id = _lastId });
            return _lastId;
        }

        internal static void Unregister(int id) => Systems.Remove(id);
    }
}
