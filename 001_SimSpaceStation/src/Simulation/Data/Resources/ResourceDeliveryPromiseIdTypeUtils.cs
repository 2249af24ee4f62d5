/*
 * Extension casts between the id type enum and its byte number. Casting back accepts any byte,
 * even one that no member names.
 */
namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public static class ResourceDeliveryPromiseIdTypeUtils
    {
        public static byte ToNumber(this ResourceDeliveryPromiseIdType idType) => (byte)idType;

        public static ResourceDeliveryPromiseIdType ToResourceDeliveryPromiseIdType(this byte b) => (ResourceDeliveryPromiseIdType)b;
    }
}
