/*
 * Mirrors the incoming ordering job for outputs. It sorts the outgoing list by resource and drain
 * order, writes each resource's contiguous range into the index array at that resource's position
 * in AllResourceTypes, and shuffles each run of equal drain order. PipeResourcesJob then takes
 * sources in this order, so the shuffle spreads draining evenly among equal-priority outputs. The
 * same forward-only scan requires AllResourceTypes to be ascending and complete.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public struct OrderModulesWithResourceOutputJob : IJob
    {
        public NativeList<OutgoingResourceReceptacleWithEntity> OutgoingReceptaclesWithContents;
        /// <summary>
        /// Must be at least as long as AllResourceTypes. Each slot gets an index and length into
        /// the sorted list.
        /// </summary>
        public NativeArray<IndexLength> OutgoingReceptaclesWithContentsIndices;
        /// <summary>
        /// Persists between runs because the updated state is stored back after each resource's
        /// shuffles.
        /// </summary>
        public NativeReference<Random> OutgoingShufflingRandom;
        [ReadOnly]
        public NativeArray<byte> AllResourceTypes;

        public void Execute()
        {
            NativeList<OutgoingResourceReceptacleWithEntity> orderedOutgoingReceptaclesWithContents = OutgoingReceptaclesWithContents;
            NativeArray<IndexLength> orderedOutgoingReceptaclesWithContentsIndices = OutgoingReceptaclesWithContentsIndices;
            NativeReference<Random> random = OutgoingShufflingRandom;
            NativeArray<byte> allResourceTypes = AllResourceTypes;

            // Sorting first makes all records of one resource adjacent, and orders them by drain
            // order within that resource.
            orderedOutgoingReceptaclesWithContents.Sort();

            var outgoingReceptacleIndex = 0;

            for (int resourceIndex = 0; resourceIndex < allResourceTypes.Length; resourceIndex++)
            {
                byte resourceType = allResourceTypes[resourceIndex];
                var outgoingIndexLength = new IndexLength
                {
                    Index = outgoingReceptacleIndex,
                    Length = 0,
                };

                // The index keeps its value across resources, so each range starts where the
                // previous one ended. A resource with no records gets length zero at that point.
                for (; outgoingReceptacleIndex < orderedOutgoingReceptaclesWithContents.Length; outgoingReceptacleIndex++)
                {
                    if (resourceType != orderedOutgoingReceptaclesWithContents[outgoingReceptacleIndex].Resource)
                    {
                        break;
                    }
                }

                outgoingIndexLength.Length = outgoingReceptacleIndex - outgoingIndexLength.Index;
                orderedOutgoingReceptaclesWithContentsIndices[resourceIndex] = outgoingIndexLength;

                // With fewer than two entries there is no order to randomise.
                if (outgoingIndexLength.Length <= 1)
                {
                    continue;
                }

                Random shuffleRandom = random.Value;
                int rangeStartIndex = outgoingIndexLength.Index;
                sbyte currentDrainOrder = orderedOutgoingReceptaclesWithContents[rangeStartIndex].DrainOrder;

                for (int i = outgoingIndexLength.Index + 1; i < outgoingIndexLength.Index + outgoingIndexLength.Length; i++)
                {
                    sbyte newOrder = orderedOutgoingReceptaclesWithContents[i].DrainOrder;

                    // Each time the drain order changes, the run just ended (rangeStartIndex to
                    // i-1) is shuffled and a new run starts at i.
                    if (newOrder != currentDrainOrder)
                    {
                        orderedOutgoingReceptaclesWithContents.PartialShuffle(ref shuffleRandom, rangeStartIndex, i - 1);

                        rangeStartIndex = i;
                        currentDrainOrder = newOrder;
                    }
                }

                int lastIndex = outgoingIndexLength.Index + outgoingIndexLength.Length - 1;

                // The final run is shuffled here because no order change follows it. Runs of a
                // single entry are skipped.
                if ((lastIndex - rangeStartIndex) > 0)
                {
                    orderedOutgoingReceptaclesWithContents.PartialShuffle(ref shuffleRandom, rangeStartIndex, lastIndex);
                }

                random.Value = shuffleRandom;
            }
        }
    }
}
