/*
 * Points at one receptacle element in an entity's buffer and sorts by resource, then by fill
 * order, so receptacles wanting the same resource form one contiguous run.
 */
using System;
using Unity.Burst;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public struct IncomingResourceReceptacleWithEntity : IComparable<IncomingResourceReceptacleWithEntity>
    {
        public Entity Entity;
        public int Index;
        public byte Resource;
        public sbyte FillOrder;

        /// <summary>
        /// Ascending on both keys, so within a resource a lower (even negative) fill order sorts
        /// first.
        /// </summary>
        public int CompareTo(IncomingResourceReceptacleWithEntity other)
        {
            int resourceComparison = Resource.CompareTo(other.Resource);

            return resourceComparison != 0 ? resourceComparison : FillOrder.CompareTo(other.FillOrder);
        }
    }
}
