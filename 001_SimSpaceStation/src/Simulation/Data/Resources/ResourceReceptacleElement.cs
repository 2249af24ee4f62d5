/*
 * Runtime state of one resource slot: the archetype slot fields plus the current amount and three
 * fractions of Capacity. Each derived amount is Capacity times its fraction; for example, a
 * capacity of 200 with a configured fraction of 0.5 gives 100. IsInput and IsOutput are both true
 * for Bidirectional. WithAmount returns a changed copy, so the caller must store it back into the
 * buffer.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct ResourceReceptacleElement : IBufferElementData
    {
        public Resource Resource;
        public ResourceDirection Direction;
        public float Capacity;
        public sbyte Order;
        public float MaxRatePerSecond;
        public float Amount;
        public float ConfiguredCapacityFraction;
        public float AutoRefillThresholdFraction;
        public float AutoRefillMaxFraction;

        public bool IsInput => Direction == ResourceDirection.In || Direction == ResourceDirection.Bidirectional;

        public bool IsOutput => Direction == ResourceDirection.Out || Direction == ResourceDirection.Bidirectional;

        public float ConfiguredCapacity => Capacity * ConfiguredCapacityFraction;

        public float AutoRefillThresholdAmount => Capacity * AutoRefillThresholdFraction;

        public float AutoRefillMaxAmount => Capacity * AutoRefillMaxFraction;

        public ResourceReceptacleElement WithAmount(float amount)
        {
            ResourceReceptacleElement copy = this;
            copy.Amount = amount;
            return copy;
        }
    }
}
