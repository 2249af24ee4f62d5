/*
 * Sorts the incoming receptacle list, then records in the index array, at the same position as
 * each entry of AllResourceTypes, the contiguous range of list entries for that resource. Within
 * each range, runs that share a fill order are shuffled so that receptacles of equal priority take
 * turns being served first. The scan only moves forward, so AllResourceTypes must be in the same
 * ascending order as the sort and must contain every resource in the list. Otherwise later ranges
 * come out empty.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public struct OrderModulesWithResourceNeedsJob : IJob
    {
        public NativeList<IncomingResourceReceptacleWithEntity> IncomingReceptaclesWithCapacity;
        /// <summary>
        /// Needs at least as many entries as AllResourceTypes. Slot k holds the range for
        /// AllResourceTypes[k].
        /// </summary>
        public NativeArray<IndexLength> IncomingReceptaclesWithCapacityIndices;
        /// <summary>
        /// Read before shuffling and written back afterwards, so the random state carries on from
        /// one shuffle to the next and between runs of the job.
        /// </summary>
        public NativeReference<Random> IncomingShufflingRandom;
        [ReadOnly]
        public NativeArray<byte> AllResourceTypes;

        public void Execute()
        {
            NativeList<IncomingResourceReceptacleWithEntity> orderedIncomingReceptaclesWithCapacity = IncomingReceptaclesWithCapacity;
            NativeArray<IndexLength> orderedIncomingReceptaclesWithCapacityIndices = IncomingReceptaclesWithCapacityIndices;
            NativeReference<Random> random = IncomingShufflingRandom;
            NativeArray<byte> allResourceTypes = AllResourceTypes;

            // Must come before the scan, which relies on equal resources being adjacent.
            orderedIncomingReceptaclesWithCapacity.Sort();

            var incomingReceptacleIndex = 0;

            for (var resourceIndex = 0; resourceIndex < allResourceTypes.Length; resourceIndex++)
            {
                byte resourceType = allResourceTypes[resourceIndex];
                var incomingIndexLength = new IndexLength
                {
                    Index = incomingReceptacleIndex,
                    Length = 0
                };

                // Stops at the first entry of another resource. Sorted resources [1,1,3] with
                // AllResourceTypes [1,2,3] give ranges (0,2), (2,0) and (2,1).
                for (; incomingReceptacleIndex < orderedIncomingReceptaclesWithCapacity.Length; incomingReceptacleIndex++)
                {
                    if (resourceType != orderedIncomingReceptaclesWithCapacity[incomingReceptacleIndex].Resource)
                    {
                        break;
                    }
                }

                incomingIndexLength.Length = incomingReceptacleIndex - incomingIndexLength.Index;
                orderedIncomingReceptaclesWithCapacityIndices[resourceIndex] = incomingIndexLength;

                // A range of zero or one entries has nothing to shuffle, and the random state is
                // left untouched.
                if (incomingIndexLength.Length <= 1)
                {
                    continue;
                }

                Random shuffleRandom = random.Value;
                int rangeStartIndex = incomingIndexLength.Index;
                sbyte currentFillOrder = orderedIncomingReceptaclesWithCapacity[rangeStartIndex].FillOrder;

                for (int i = incomingIndexLength.Index + 1; i < incomingIndexLength.Index + incomingIndexLength.Length; i++)
                {
                    sbyte newFillOrder = orderedIncomingReceptaclesWithCapacity[i].FillOrder;

                    // A change of fill order closes the previous run, which is shuffled from its
                    // first index to i-1.
                    if (newFillOrder != currentFillOrder)
                    {
                        orderedIncomingReceptaclesWithCapacity.PartialShuffle(ref shuffleRandom, rangeStartIndex, i - 1);

                        rangeStartIndex = i;
                        currentFillOrder = newFillOrder;
                    }
                }

                // The last run is never closed inside the loop. It is shuffled here only if it has
                // two or more entries. Fill orders [0,0,1] at 4..6 shuffle 4..5 in the loop and
                // skip the lone 6.
                int lastIndex = incomingIndexLength.Index + incomingIndexLength.Length - 1;

                if ((lastIndex - rangeStartIndex) > 0)
                {
                    orderedIncomingReceptaclesWithCapacity.PartialShuffle(ref shuffleRandom, rangeStartIndex, lastIndex);
                }

                random.Value = shuffleRandom;
            }
        }
    }
}
