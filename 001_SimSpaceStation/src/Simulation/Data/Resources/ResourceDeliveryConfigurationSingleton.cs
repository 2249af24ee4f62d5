/*
 * Singleton holding delivery settings. ForceLaunchCost is a ulong like FundsSingleton.Value, so it
 * can be charged through TrySpendFunds without conversion.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct ResourceDeliveryConfigurationSingleton : IComponentData
    {
        public bool AutoFillNextDeliveryEnabled;
        public bool FillNextDeliveryNow;
        public ulong ForceLaunchCost;
        public bool LaunchNow;
        public float NextLaunchCapacity;
        public float NextLaunchTime;
        public bool UserCanForceLaunchNow;
        public float LaunchInterval;
    }
}
