/*
 * Empties the dynamic buffer on one given entity, found through a buffer lookup, as a single
 * Burst-compiled job.
 */
using System.Runtime.CompilerServices;

using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;

using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources {
    [BurstCompile]
    public struct ClearResourcePromiseCollectionJob : IJob {
        public Entity Singleton;
        public BufferLookup<ResourcePromiseCollectionSingletonElement> CollectionLookup;

        public void Execute() {
            // Only the length drops to zero; capacity stays, so later adds can reuse it.
            CollectionLookup[Singleton].Clear();
        }
    }
}
