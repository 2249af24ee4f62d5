/*
 * Once per update, schedules a job that gets the delivery configuration singleton's entity and a
 * component lookup for it, chained after the system's existing dependency.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Resources {
    /// <summary>
    /// Fills the next resource delivery when needed.
    /// </summary>
    public partial struct FillNextResourceDeliveryAfterUiCallbacksButBeforeUiChangesSystem : ISystem {
        private Entity _deliveryConfigurationSingleton;

        /// <inheritdoc />
        public void OnCreate(ref SystemState state) {
            // The entity is looked up once at creation, so exactly one delivery configuration
            // singleton must already exist or GetSingletonEntity throws.
            _deliveryConfigurationSingleton = state.GetEntityQuery(ComponentType.ReadOnly<ResourceDeliveryConfigurationSingleton>()).GetSingletonEntity();
        }

        /// <inheritdoc />
        public void OnUpdate(ref SystemState state) {
            state.Dependency = new FillNextDeliveryIfNeededJob {
                DeliveryConfigurationSingleton = _deliveryConfigurationSingleton,
                DeliveryConfigLookup = SystemAPI.GetComponentLookup<ResourceDeliveryConfigurationSingleton>(),
            }.Schedule(state.Dependency);
        }
    }
}
