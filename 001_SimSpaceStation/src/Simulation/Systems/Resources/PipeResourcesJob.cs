/*
 * Moves resource, for one piped resource per index, from outgoing receptacles into incoming ones,
 * walking both ranges cut by the ordering jobs in their sorted and shuffled order. A source gives
 * at most min(amount, Dt × rate), and a receiver takes at most min(capacity − amount, Dt × rate).
 * Each receiver is filled from successive sources until its budget runs out, and any leftover
 * source budget carries over to the next receiver. Parallel writes through the lookup rely on
 * different indices touching different buffer elements, which needs PipedResources to hold no
 * repeated type.
 */
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public struct PipeResourcesJob : IJobFor
    {
        [NativeDisableParallelForRestriction]
        public BufferLookup<ResourceReceptacleElement> ResourceBuffersForEachEntity;
        [ReadOnly]
        public NativeList<IncomingResourceReceptacleWithEntity> IncomingReceptaclesWithCapacity;
        [ReadOnly]
        public NativeArray<IndexLength> IncomingReceptaclesWithCapacityIndices;
        [ReadOnly]
        public NativeList<OutgoingResourceReceptacleWithEntity> OutgoingReceptaclesWithContents;
        [ReadOnly]
        public NativeArray<IndexLength> OutgoingReceptaclesWithContentsIndices;
        [ReadOnly]
        public NativeArray<byte> PipedResources;
        [ReadOnly]
        public NativeParallelHashMap<byte, int> PipedResourceTypeIndices;
        /// <summary>
        /// Elapsed seconds. It scales each MaxRatePerSecond into a per-step limit.
        /// </summary>
        public float Dt;

        public void Execute(int index)
        {
            byte pipedResourceType = PipedResources[index];
            // Gives the slot at which both range arrays hold this resource's ranges.
            int indexForResource = PipedResourceTypeIndices[pipedResourceType];

            IndexLength indexLengthForIncomingReceptacles = IncomingReceptaclesWithCapacityIndices[indexForResource];
            IndexLength indexLengthForOutgoingReceptacles = OutgoingReceptaclesWithContentsIndices[indexForResource];

            // Nothing moves unless both a source and a receiver exist.
            if (indexLengthForOutgoingReceptacles.Length <= 0 || indexLengthForIncomingReceptacles.Length <= 0)
            {
                return;
            }

            int currentOutgoingReceptacleIndex = indexLengthForOutgoingReceptacles.Index;
            int outgoingReceptacleEndIndex = indexLengthForOutgoingReceptacles.Index + indexLengthForOutgoingReceptacles.Length;
            int currentIncomingReceptacleIndex = indexLengthForIncomingReceptacles.Index;
            int incomingReceptacleEndIndex = indexLengthForIncomingReceptacles.Index + indexLengthForIncomingReceptacles.Length;

            OutgoingResourceReceptacleWithEntity currentOutgoingReceptacleWithEntity = OutgoingReceptaclesWithContents[currentOutgoingReceptacleIndex];
            DynamicBuffer<ResourceReceptacleElement> outgoingResourceReceptacles = ResourceBuffersForEachEntity[currentOutgoingReceptacleWithEntity.Entity];
            ResourceReceptacleElement currentOutgoingReceptacle = outgoingResourceReceptacles[currentOutgoingReceptacleWithEntity.Index];
            // Amount 5, rate 20 and Dt 0.1 give a budget of min(5, 2) = 2.
            float outgoingBudget = math.min(currentOutgoingReceptacle.Amount, Dt * currentOutgoingReceptacle.MaxRatePerSecond);

            while (currentIncomingReceptacleIndex < incomingReceptacleEndIndex)
            {
                IncomingResourceReceptacleWithEntity currentIncomingReceptacleWithEntity = IncomingReceptaclesWithCapacity[currentIncomingReceptacleIndex];

                // A receiver that is the current source itself is skipped rather than fed from
                // itself.
                if (currentIncomingReceptacleWithEntity.Entity == currentOutgoingReceptacleWithEntity.Entity
                    && currentIncomingReceptacleWithEntity.Index == currentOutgoingReceptacleWithEntity.Index)
                {
                    currentIncomingReceptacleIndex++;
                    continue;
                }

                DynamicBuffer<ResourceReceptacleElement> incomingResourceReceptacles = ResourceBuffersForEachEntity[currentIncomingReceptacleWithEntity.Entity];
                ResourceReceptacleElement currentIncomingReceptacle = incomingResourceReceptacles[currentIncomingReceptacleWithEntity.Index];
                // Capacity 10, amount 7, rate 50 and Dt 0.1 give min(3, 5) = 3.
                float incomingBudget = math.min(currentIncomingReceptacle.ConfiguredCapacity - currentIncomingReceptacle.Amount, Dt * currentIncomingReceptacle.MaxRatePerSecond);

                while (currentOutgoingReceptacleIndex < outgoingReceptacleEndIndex)
                {
                    // If the next source is this receiver's own element, the pass stops here.
                    // Copying the receiver's local copy into the source keeps the amounts it has
                    // already gained, so a later write-back of the source does not overwrite them.
                    if (currentIncomingReceptacleWithEntity.Entity == currentOutgoingReceptacleWithEntity.Entity
                        && currentIncomingReceptacleWithEntity.Index == currentOutgoingReceptacleWithEntity.Index)
                    {
                        currentOutgoingReceptacle = currentIncomingReceptacle;
                        break;
                    }

                    // The source's whole budget fits. Source budget 2 into receiver budget 3 moves
                    // 2, leaves the receiver 1, and advances to the next source.
                    if (outgoingBudget <= incomingBudget)
                    {
                        currentIncomingReceptacle.Amount += outgoingBudget;
                        currentOutgoingReceptacle.Amount -= outgoingBudget;
                        incomingBudget -= outgoingBudget;

                        outgoingBudget = 0;

                        // Elements are value copies, so each change is stored back before moving
                        // to the next source.
                        outgoingResourceReceptacles[currentOutgoingReceptacleWithEntity.Index] = currentOutgoingReceptacle;

                        currentOutgoingReceptacleIndex++;

                        // Every source has been used, so the inner loop ends and the outer loop
                        // also stops below.
                        if (currentOutgoingReceptacleIndex >= outgoingReceptacleEndIndex)
                        {
                            break;
                        }

                        currentOutgoingReceptacleWithEntity = OutgoingReceptaclesWithContents[currentOutgoingReceptacleIndex];
                        outgoingResourceReceptacles = ResourceBuffersForEachEntity[currentOutgoingReceptacleWithEntity.Entity];
                        currentOutgoingReceptacle = outgoingResourceReceptacles[currentOutgoingReceptacleWithEntity.Index];
                        outgoingBudget = math.min(currentOutgoingReceptacle.Amount, Dt * currentOutgoingReceptacle.MaxRatePerSecond);

                        continue;
                    }

                    // The receiver fills first. Source budget 2 into receiver budget 0.5 moves
                    // 0.5, and the remaining 1.5 stays with this source for the next receiver.
                    currentIncomingReceptacle.Amount += incomingBudget;
                    currentOutgoingReceptacle.Amount -= incomingBudget;
                    outgoingBudget -= incomingBudget;
                    outgoingResourceReceptacles[currentOutgoingReceptacleWithEntity.Index] = currentOutgoingReceptacle;

                    break;
                }

                // Stored once per receiver, after all of the transfers into it.
                incomingResourceReceptacles[currentIncomingReceptacleWithEntity.Index] = currentIncomingReceptacle;

                if (currentOutgoingReceptacleIndex >= outgoingReceptacleEndIndex)
                {
                    break;
                }

                // The next receiver continues with the same source and its remaining budget.
                currentIncomingReceptacleIndex++;
            }
        }
    }
}
