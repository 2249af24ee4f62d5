/*
 * Base component for a GameObject paired with an entity: WorldBehaviour instantiates it with
 * AwaitingEntity set, later assigns Entity, clears the flag and calls OnPostInstantiate; until
 * then OnUpdate is skipped each frame.
 */
using Dorredor.Components;
using Dorredor.DOTS.Utils;
using Unity.Entities;

namespace Dorredor.DOTS.Presentation
{
    public abstract class InteractiveEntityBehaviour : MouseOverBehaviour
    {
        private WorldBehaviour _worldBehaviour;

        public Entity Entity { get; internal set; }

        internal bool AwaitingEntity { get; set; }

        public WorldBehaviour WorldBehaviour
        {
            // Falls back to searching the scene for any WorldBehaviour when none was assigned,
            // then caches that result.
            get => _worldBehaviour ? _worldBehaviour : _worldBehaviour = FindAnyObjectByType<WorldBehaviour>();
            internal set => _worldBehaviour = value;
        }

        public EntityManager EntityManager => WorldBehaviour.EntityManager;

        protected virtual void Awake()
        {
        }

        public virtual void OnPostInstantiate()
        {
        }

        private void Update()
        {
            if (!AwaitingEntity)
            {
                OnUpdate();
            }
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
