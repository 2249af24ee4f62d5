using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    /// <summary>
    /// This iterates through the 'singleton' entity that holds the next launch order IDs.  It sees if the next launch
    /// is set for immediate launch, or not.  If not, then it compares the current time to the configured next launch time.
    /// When it's time to launch, we remove the promises of the next launch orders and deliver their resources.
    /// </summary>
    [BurstCompile]
    public partial struct LaunchNextDeliveryJob : IJobEntity
    {
        public Entity DeliveryConfigurationSingletonEntity;
        
        public ComponentLookup<ResourceDeliveryConfigurationSingleton> DeliveryConfigLookup;
        
        public Entity FundsSingletonEntity;
        
        public ComponentLookup<FundsSingleton> FundsLookup;

        public float Now;
        
        [ReadOnly] public NativeHashMap<byte, ResourceDescription> ResourceDescriptions;
        
        public BufferLookup<ResourceDeliveryPromiseElement> PromiseBufferLookup;

        public BufferLookup<ResourceReceptacleElement> ResourceReceptacleBufferLookup;

        public bool StationHasEnabledDockingPorts;
        
        /// <summary>
        /// Runs on the delivery singleton. nextDeliveryIdsBuffer lists the promise ids in the next
        /// launch, and allPromisesBuffer holds every outstanding promise.
        /// </summary>
        private void Execute(ref DynamicBuffer<NextLaunchOrderIdCollectionSingletonElement> nextDeliveryIdsBuffer,
                             in DynamicBuffer<ResourcePromiseCollectionSingletonElement> allPromisesBuffer)
        {
            // Next delivery time?
            var deliveryConfigEntity = DeliveryConfigurationSingletonEntity;
            var deliveryConfigLookup = DeliveryConfigLookup;
            var fundsEntity = FundsSingletonEntity;
            var fundsLookup = FundsLookup;
            var now = Now;
            var resourceDescriptions = ResourceDescriptions;
            var promiseBufferLookup = PromiseBufferLookup;
            var resourceReceptacleBufferLookup = ResourceReceptacleBufferLookup;
            var stationHasEnabledDockingPorts = StationHasEnabledDockingPorts;

            var config = deliveryConfigLookup[deliveryConfigEntity];

            // A scheduled launch waits for NextLaunchTime; a forced launch goes at once.
            if (!config.LaunchNow && config.NextLaunchTime > now)
            {
                // Nothing to do here
                return;
            }

            // With no enabled docking port, nothing launches and LaunchNow stays set, so a forced
            // launch is retried on later ticks.
            if (!stationHasEnabledDockingPorts)
            {
                return;
            }
            
            // Pay for the force launch
            var fundsSingleton = fundsLookup[fundsEntity];
            if (config.LaunchNow)
            {
                // Too few funds cancels the forced launch instead of keeping it pending.
                if (fundsSingleton.Value < config.ForceLaunchCost)
                {
                    config.LaunchNow = false;
                    deliveryConfigLookup[deliveryConfigEntity] = config;
                    return;
                }

                // Only forced launches are paid for here.
                fundsSingleton.Value -= config.ForceLaunchCost;
                fundsLookup[fundsEntity] = fundsSingleton;
            }

            // Schedule the next launch
            config.NextLaunchTime += config.LaunchInterval;
            
            // We're doing a launch now.
            config.LaunchNow = false;

            // Store the updated data back into the singleton component.
            deliveryConfigLookup[deliveryConfigEntity] = config;
            
            // The promises can point to arbitrary locations.  Build a hash map
            // of all promise IDs -> Promises to make lookups easier.
            var promisesById = new NativeHashMap<ResourceDeliveryPromiseId, ResourceDeliveryPromiseElement>(allPromisesBuffer.Length, Allocator.Temp);
            // A later entry with the same id overwrites an earlier one.
            for (int i = 0; i < allPromisesBuffer.Length; i++)
            {
                var promise = allPromisesBuffer[i].Value;
                promisesById[promise.Id] = promise;
            }
            
            // Remove all of the promises and do the actual deliveries
            for (int x = 0; x < nextDeliveryIdsBuffer.Length; x++)
            {
                var deliveryId = nextDeliveryIdsBuffer[x].Id;
                // The indexer throws if an id in the launch list has no promise.
                var promise = promisesById[deliveryId];

                // Remove the promise
                var promiseBuffer = promiseBufferLookup[promise.Entity];
                for (int i = 0; i < promiseBuffer.Length; i++)
                {
                    if (promiseBuffer[i].Id == deliveryId)
                    {
                        // Only the first promise with this id is removed from the target entity.
                        promiseBuffer.RemoveAt(i);
                        break;
                    }
                }

                // We've removed the promise, but the supplying object must still send the
                // resources if it's still there.
                var remainingAmount = promise.Amount;
                var receptacleBuffer = resourceReceptacleBufferLookup[promise.Entity];
                // The first pass fills the first input receptacle for this resource up to its free
                // space. Example: a promise of 30 with 20 free in the input and 5 free in an
                // output-only receptacle delivers 20 and 5. The last 5 are dropped with a warning.
                for (int i = 0; i < receptacleBuffer.Length; i++)
                {
                    var receptacle = receptacleBuffer[i];
                    // We're sending resources here.  An object is hooked into this process because
                    // it has a receptacle marked as IsInput = true
                    if (!receptacle.IsInput || receptacle.Resource != promise.Resource) continue;

                    var freeSpace = receptacle.Capacity - receptacle.Amount;
                    // This is how much we have to move or leave behind
                    var amt = math.min(remainingAmount, freeSpace);
                    // Pay for the move from the outgoing object
                    remainingAmount -= amt;
                    // Store it in the incoming receptacle
                    receptacle.Amount += amt;
                    receptacleBuffer[i] = receptacle;

                    break; // Because there's no point in trying more receptables
                }

                // Now look for places to store freight. (like the freighter's holder)
                for (int i = 0; i < receptacleBuffer.Length; i++)
                {
                    // The second pass puts the rest into the first output-only receptacle of that
                    // resource.
                    var receptacle = receptacleBuffer[i];
                    if (!receptacle.IsOutput || receptacle.IsInput || receptacle.Resource != promise.Resource) continue;
                    
                    var freeSpace = receptacle.Capacity - receptacle.Amount;
                    // This is how much we have to move or leave behind
                    var amt = math.min(remainingAmount, freeSpace);
                    // Pay for the move from the outgoing object
                    remainingAmount -= amt;
                    // Store it in the incoming receptacle
                    receptacle.Amount += amt;
                    receptacleBuffer[i] = receptacle;
                    break; // Because there's no point in trying more receptables
                }


                // If there's any overflow, just throw it overboard with a warning (It should have never started moving in the first place.)
                if (remainingAmount > float.Epsilon)
                {
                    // Any leftover above float.Epsilon is lost; only the log records it.
                    var resourceName = GetResourceName(promise.Resource, resourceDescriptions);
                    UnityEngine.Debug.LogWarning($"Threw overboard excess resources from resource delivery: {remainingAmount}x{resourceName}");
                }
            }
            
            promisesById.Dispose();
            
            // Clearing the list means each id is delivered once; its promise is already gone from
            // the entity buffer.
            nextDeliveryIdsBuffer.Clear();
        }

        /// <summary>
        /// The indexer throws if the resource has no description.
        /// </summary>
        private static FixedString32Bytes GetResourceName(Resource resource, NativeHashMap<byte, ResourceDescription> descriptions)
        {
            return descriptions[ResourceTypes.ToNumber(resource)].DisplayName;
        }
    }
}
