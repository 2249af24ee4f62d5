/*
 * Buffer element advertising a per-second rate for one resource together with its change cause.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct AdvertisedRateElement : IBufferElementData
    {
        public Resource Resource;
        public float RatePerSecond;
        public ResourceChangeCause Reason;
    }
}
