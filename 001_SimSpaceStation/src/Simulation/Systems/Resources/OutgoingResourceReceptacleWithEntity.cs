/*
 * Points at one output receptacle element in an entity's buffer, ordered by resource and then by
 * drain order so that the ordering job can cut per-resource ranges.
 */
using System;
using Unity.Burst;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public struct OutgoingResourceReceptacleWithEntity : IComparable<OutgoingResourceReceptacleWithEntity>
    {
        public Entity Entity;
        public int Index;
        public byte Resource;
        public sbyte DrainOrder;

        /// <summary>
        /// Both comparisons are ascending, so negative drain orders come before zero and positive
        /// ones.
        /// </summary>
        public int CompareTo(OutgoingResourceReceptacleWithEntity other)
        {
            int resourceComparison = Resource.CompareTo(other.Resource);

            return resourceComparison != 0 ? resourceComparison : DrainOrder.CompareTo(other.DrainOrder);
        }
    }
}
