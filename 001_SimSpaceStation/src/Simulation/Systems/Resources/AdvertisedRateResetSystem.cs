/*
 * Each update, a parallel job empties the AdvertisedRateElement buffer on every entity that also
 * has StationModuleData. The buffers themselves are kept, so other code can refill them
 * afterwards. The reference class exposes the system type as an asset through the Unity create
 * menu.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [CreateAssetMenu(
        menuName = "Systems/Resources/AdvertisedRateResetSystem",
        fileName = "AdvertisedRateResetSystem")]
    public sealed class AdvertisedRateResetSystemReference : ISystemTypeReference<AdvertisedRateResetSystem>
    {
    }

    [BurstCompile]
    public partial struct AdvertisedRateResetSystem : ISystem
    {
        public void OnUpdate(
            ref SystemState state)
        {
            // Chaining onto state.Dependency makes the clear wait for earlier jobs that use these
            // buffers, and makes later systems wait for the clear.
            state.Dependency = new AdvertisedRateResetJob()
                .ScheduleParallel(state.Dependency);
        }
    }

    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    public partial struct AdvertisedRateResetJob : IJobEntity
    {
        private void Execute(
            ref DynamicBuffer<AdvertisedRateElement> advertisedRates)
        {
            advertisedRates.Clear();
        }
    }
}
