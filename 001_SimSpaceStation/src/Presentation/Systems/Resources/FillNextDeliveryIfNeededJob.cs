/*
 * Job that visits each entity carrying a promise buffer, including prefab and disabled entities.
 * For each one it hands that entity's next-launch-id buffer and promise buffer to
 * FillNextResourceDeliverySystem.DoJob, together with the delivery configuration entity and
 * lookup.
 */
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.SimSpaceStation.Simulation.Systems.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Resources
{
    [BurstCompile]
    [WithAll (typeof (ResourcePromiseCollectionSingletonElement))]
    [WithOptions (EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities)]
    public partial struct FillNextDeliveryIfNeededJob : IJobEntity
    {
        // Configuration
        public Entity DeliveryConfigurationSingleton;
        /// <summary>
        /// Both configuration fields must be set by the scheduling code; they are forwarded
        /// unchanged to DoJob.
        /// </summary>
        public ComponentLookup <ResourceDeliveryConfigurationSingleton> DeliveryConfigLookup;
        
        private void Execute
        (
            ref DynamicBuffer <NextLaunchOrderIdCollectionSingletonElement> nextDeliveryIdsBuffer,
            in  DynamicBuffer <ResourcePromiseCollectionSingletonElement>   allPromisesBuffer
        )
        {
            // All logic lives in the shared static DoJob; this job only supplies the per-entity
            // buffers, passing the id buffer by reference so DoJob can modify it.
            FillNextResourceDeliverySystem.DoJob
            ( 
                ref nextDeliveryIdsBuffer,
                in  allPromisesBuffer,        
                DeliveryConfigurationSingleton,
                DeliveryConfigLookup
            );
        }
    }
}
