/*
 * System helpers: a read-only query over entities linked to behaviours, and a call that completes
 * a job handle at once.
 */
using Dorredor.DOTS.Data;
using Unity.Entities;
using Unity.Jobs;

namespace Dorredor.DOTS.Systems
{
    public static class ManagedMonoBehaviourUpdateExtensions
    {
        public static EntityQuery GetManagedMonoBehaviourUpdateQuery(this ref SystemState state) =>
            state.GetEntityQuery(ComponentType.ReadOnly<InteractiveEntityData>());

        public static void CompleteBeforeManagedMonoBehaviourUpdates(this JobHandle handle, EntityQuery query) => handle.Complete();
    }
}
