/*
 * A start index and an element count that together mark one contiguous range.
 */
namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    public struct IndexLength
    {
        public int Index;
        public int Length;
    }
}
