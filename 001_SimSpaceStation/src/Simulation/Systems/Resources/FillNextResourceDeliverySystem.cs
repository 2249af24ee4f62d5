/*
 * When a one-shot request flag or auto-fill is set in the delivery configuration singleton, adds
 * resource promises to the next launch's order list until launch capacity runs out. Promises
 * already on the list are counted against capacity first. Unlisted promises are then added in
 * buffer order if they fit. The singleton entity is found once at creation, and DoJob holds the
 * filling logic, working on the buffers and lookup passed to it.
 */
using System;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [CreateAssetMenu(
        menuName = "Systems/Resources/FillNextResourceDeliverySystem",
        fileName = "FillNextResourceDeliverySystem")]
    public sealed class FillNextResourceDeliverySystemReference : ISystemTypeReference<FillNextResourceDeliverySystem>
    {
    }


    [BurstCompile]
    public partial struct FillNextResourceDeliverySystem : ISystem
    {
        private Entity _deliveryConfigurationSingleton;
        
        public void OnCreate(
            ref SystemState state)
        {
            _deliveryConfigurationSingleton = state
                .GetEntityQuery(ComponentType.ReadOnly<ResourceDeliveryConfigurationSingleton>())
                .GetSingletonEntity();
        }

        public void OnUpdate(
            ref SystemState state)
        {
            state.Dependency = new FillNextDeliveryJob
                {
                    DeliveryConfigurationSingleton = _deliveryConfigurationSingleton,
                    DeliveryConfigLookup = SystemAPI.GetComponentLookup<ResourceDeliveryConfigurationSingleton>(),
                }
                .Schedule(state.Dependency);
        }

        public static void DoJob(
            ref DynamicBuffer<NextLaunchOrderIdCollectionSingletonElement> nextDeliveryIdsBuffer,
            in DynamicBuffer<ResourcePromiseCollectionSingletonElement> allPromisesBuffer,
            Entity deliveryConfigurationSingleton,
            ComponentLookup<ResourceDeliveryConfigurationSingleton> deliveryConfigLookup)
        {
            var deliveryConfig = deliveryConfigLookup[deliveryConfigurationSingleton];
            // When neither a fill request nor auto-fill is set, the buffers and flags are left
            // untouched.
            if (!deliveryConfig.FillNextDeliveryNow && 
                !deliveryConfig.AutoFillNextDeliveryEnabled)
            {
                return;
            }

            // The one-shot request is cleared and written back before filling, so it triggers a
            // single fill.
            deliveryConfig.FillNextDeliveryNow = false;
            deliveryConfigLookup[deliveryConfigurationSingleton] = deliveryConfig;

            // The set of already-ordered ids gives quick membership checks and keeps listed
            // promises from being added twice.
            var idSet = new NativeHashSet<ResourceDeliveryPromiseId>(nextDeliveryIdsBuffer.Length, Allocator.Temp);
            for (int i = 0; i < nextDeliveryIdsBuffer.Length; i++)
            {
                idSet.Add(nextDeliveryIdsBuffer[i].Id);
            }

            // For example, a capacity of 100 with listed promises of 30 and 20 leaves 50. Listed
            // ids that match no promise reduce nothing.
            float remainingCapacity = deliveryConfig.NextLaunchCapacity;
            for (int i = 0; i < allPromisesBuffer.Length; i++)
            {
                var promise = allPromisesBuffer[i].Value;
                if (idSet.Contains(promise.Id))
                {
                    remainingCapacity -= promise.Amount;
                }
            }

            // This is first-fit in buffer order: a promise that is too large is skipped, but later
            // smaller ones may still fit. For example, with 50 left and amounts 60, 40 and 15,
            // only the 40 is added, leaving 10, so the 15 is skipped.
            for (int i = 0; i < allPromisesBuffer.Length; i++)
            {
                // This also stops at once if the promises already listed have overdrawn the
                // capacity.
                if (remainingCapacity <= 0)
                {
                    break;
                }

                var promise = allPromisesBuffer[i].Value;
                if (!idSet.Contains(promise.Id) && promise.Amount <= remainingCapacity)
                {
                    nextDeliveryIdsBuffer.Add(new NextLaunchOrderIdCollectionSingletonElement
                    {
                        Id = promise.Id,
                    });
                    remainingCapacity -= promise.Amount;
                }
            }
            
            idSet.Dispose();
        }
    }
}
