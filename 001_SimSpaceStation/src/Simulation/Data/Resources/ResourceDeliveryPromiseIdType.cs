/*
 * Kinds of delivery id, backed by a byte; None is 0, the default.
 */
namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public enum ResourceDeliveryPromiseIdType : byte
    {
        None,
        ManualRefill,
        AutoRefill,
    }
}
