/*
 * Byte-sized resource flow direction: In, Out or Bidirectional.
 */
namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public enum ResourceDirection : byte
    {
        In,
        Out,
        Bidirectional,
    }
}
