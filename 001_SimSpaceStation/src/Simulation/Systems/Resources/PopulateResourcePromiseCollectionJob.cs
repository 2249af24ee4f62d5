/*
 * For each station module entity that is not under construction, scans its delivery promise buffer
 * and appends each promise with an AutoRefill or ManualRefill id type to the buffer on the
 * Singleton entity. This is the same buffer that SortResourcePromiseCollectionJob sorts.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct PopulateResourcePromiseCollectionJob : IJobEntity
    {
        public Entity Singleton;
        public BufferLookup<ResourcePromiseCollectionSingletonElement> CollectionLookup;


        private void Execute(in DynamicBuffer<ResourceDeliveryPromiseElement> promises)
        {
            for (var i = 0; i < promises.Length; i++)
            {
                var promise = promises[i];
                if (promise.Id.IdType != ResourceDeliveryPromiseIdType.AutoRefill && promise.Id.IdType != ResourceDeliveryPromiseIdType.ManualRefill) continue;
                // All module entities append to this one buffer, so entries come in entity
                // iteration order. Nothing clears the buffer here.
                var collection = CollectionLookup[Singleton];
                collection.Add(new ResourcePromiseCollectionSingletonElement
                {
                    Value = promise
                });
            }
        }
    }
}
