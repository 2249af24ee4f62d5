/*
 * Template for one resource slot of a module type. Its five fields match the first five of
 * ResourceReceptacleElement, which adds the runtime amount and the configured fractions.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Modules
{
    public struct ArchetypeReceptacleElement : IBufferElementData
    {
        public Resource Resource;
        public ResourceDirection Direction;
        public float Capacity;
        public sbyte Order;
        public float MaxRatePerSecond;
    }
}
