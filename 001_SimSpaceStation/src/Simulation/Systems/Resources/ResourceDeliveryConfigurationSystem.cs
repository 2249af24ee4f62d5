/*
 * Creates one named entity when the system starts, gives it a delivery configuration component
 * with starting values, and destroys it when the system is torn down. Its update step does
 * nothing, so the system's only job is to own the lifetime of that entity and its component.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources {
    [CreateAssetMenu(
        menuName = "Systems/" + nameof(Resources) + "/" + nameof(ResourceDeliveryConfigurationSystem),
        fileName = nameof(ResourceDeliveryConfigurationSystem)
    )]
    public sealed class ResourceDeliveryConfigurationSystemReference
        : ISystemTypeReference<ResourceDeliveryConfigurationSystem> {
    }

    [BurstCompile]
    public partial struct ResourceDeliveryConfigurationSystem : ISystem {
        // This entity persists for the lifetime of the system.
        private Entity _deliveryConfigurationSingleton;

        [BurstCompile]
        public void OnCreate(ref SystemState state) {
            _deliveryConfigurationSingleton = state.EntityManager.CreateEntity();
            state.EntityManager.SetName(
                _deliveryConfigurationSingleton,
                "DeliveryConfigurationSingleton"
            );
            // Starting values: launches are not forced or filled automatically, the next launch is
            // set at 120 with the same interval, capacity is 1000, and a forced launch costs 1000
            // and is allowed.
            state.EntityManager.AddComponentData(
                _deliveryConfigurationSingleton,
                new ResourceDeliveryConfigurationSingleton {
                    AutoFillNextDeliveryEnabled = false,
                    FillNextDeliveryNow = false,
                    ForceLaunchCost = 1000UL,
                    LaunchNow = false,
                    NextLaunchCapacity = 1000f,
                    NextLaunchTime = 120f,
                    UserCanForceLaunchNow = true,
                    LaunchInterval = 120f,
                }
            );
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state) {
            // The null check skips destruction if the entity was never created.
            if (_deliveryConfigurationSingleton != Entity.Null) {
                state.EntityManager.DestroyEntity(_deliveryConfigurationSingleton);
            }
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state) {
        }
    }
}
