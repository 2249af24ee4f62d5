/*
 * Declares an asset-menu reference type for ResourceStorageSystem and a Burst-compiled ECS system
 * whose update checks for entities carrying SystemEnabledComponent or
 * MaintenanceInProgressComponent.
 */
namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    using Dorredor.DOTS.MonoBehaviours;
    using Dorredor.SimSpaceStation.Simulation.Components.Maintenance;
    using Dorredor.SimSpaceStation.Simulation.Components.Systems;
    using Unity.Entities;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Systems/Resources/ResourceStorageSystem", fileName = "ResourceStorageSystem")]
    public sealed class ResourceStorageSystemReference : ISystemTypeReference<ResourceStorageSystem> { }

    [global::Unity.Burst.BurstCompile]
    public partial struct ResourceStorageSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // WithAny matches an entity holding at least one of the two components, so an entity
            // under maintenance counts even without SystemEnabledComponent.
            var anyComponent = SystemAPI.QueryBuilder().WithAny<SystemEnabledComponent, MaintenanceInProgressComponent>().Build();

            // The update ends here when no entity matches either component.
            if (anyComponent.IsEmpty)
                return;
        }
    }
}
