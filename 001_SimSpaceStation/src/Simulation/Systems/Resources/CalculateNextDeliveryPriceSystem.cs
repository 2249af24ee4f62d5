/*
 * Recomputes the ForceLaunchCost of the resource delivery configuration singleton each update from
 * the time left until its NextLaunchTime. The singleton entity is found once at creation. Each
 * update, that entity, a writable component lookup and the current time are passed into a
 * single-threaded job. The job reads the component, sets the cost and writes the component back.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [CreateAssetMenu(
        menuName = "Systems/Resources/CalculateNextDeliveryPriceSystem",
        fileName = "CalculateNextDeliveryPriceSystem")]
    public sealed class CalculateNextDeliveryPriceSystemReference : ISystemTypeReference<CalculateNextDeliveryPriceSystem>
    {
    }

    [BurstCompile]
    public partial struct CalculateNextDeliveryPriceSystem : ISystem
    {
        private Entity _deliveryConfigurationSingleton;
        
        public void OnCreate(
            ref SystemState state)
        {
            // GetSingletonEntity throws unless exactly one entity matches, so the configuration
            // singleton must already exist when this system is created.
            _deliveryConfigurationSingleton = state
                .GetEntityQuery(ComponentType.ReadOnly<ResourceDeliveryConfigurationSingleton>())
                .GetSingletonEntity();
        }

        public void OnUpdate(
            ref SystemState state)
        {
            state.Dependency= new CalculateNextLaunchCostJob
                {
                    DeliveryConfigurationSingleton = _deliveryConfigurationSingleton,
                    DeliveryConfigLookup = SystemAPI.GetComponentLookup<ResourceDeliveryConfigurationSingleton>(),
                    Now = TimeUtil.PreviousFixedTime,
                }
                .Schedule(state.Dependency);
        }
    }
    
    [BurstCompile]
    public partial struct CalculateNextLaunchCostJob : IJob
    {
        public Entity DeliveryConfigurationSingleton;
        public ComponentLookup<ResourceDeliveryConfigurationSingleton> DeliveryConfigLookup;
        public float Now;

        public void Execute()
        {
            var deliveryConfiguration = DeliveryConfigLookup[DeliveryConfigurationSingleton];
            // The cost is ten per second remaining, rounded up, and clamped to zero once the
            // launch time has passed. For example, with NextLaunchTime 12.5 and Now 10.25 the job
            // gives ceil(22.5) = 23; with Now 13 it gives 0.
            deliveryConfiguration.ForceLaunchCost = (ulong)math.ceil(10f *
                                                                math.max(0f, deliveryConfiguration.NextLaunchTime - Now));
            // The lookup returned a struct copy, so the change persists only when it is written
            // back.
            DeliveryConfigLookup[DeliveryConfigurationSingleton] = deliveryConfiguration;
        }
    }
}
