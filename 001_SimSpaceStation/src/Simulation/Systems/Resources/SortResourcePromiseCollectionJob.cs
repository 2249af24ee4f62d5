/*
 * Sorts the promise collection buffer on the Singleton entity with
 * ResourcePromiseCollectionSingletonElementComparer, as one job on a single worker.
 */
using System;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public struct SortResourcePromiseCollectionJob : IJob
    {
        public Entity Singleton;
        public BufferLookup<ResourcePromiseCollectionSingletonElement> CollectionLookup;

        public void Execute()
        {
            // AsNativeArray gives a view of the buffer's own memory rather than a copy, so sorting
            // it reorders the singleton buffer in place.
            var array = CollectionLookup[Singleton].AsNativeArray();
            try
            {
                array.Sort(new ResourcePromiseCollectionSingletonElementComparer());
            }
            finally
            {
                array.Dispose();
            }
        }
    }
}
