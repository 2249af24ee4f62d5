/*
 * Applies a leak to the contained atmosphere of each station module that is not under
 * construction. The stored mixture multiplied by LeakRate gives a change, which is logged per
 * resource as a NominalLeak entry and then added to the mixture.
 */
namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    using Common;
    using Data;
    using Data.Atmosphere;
    using Data.Resources;
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Entities;

    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct AtmosphereLeakJob: IJobEntity
    {
        /// <summary>
        /// Factor applied to the whole stored atmosphere to get the change that is added in one
        /// run.
        /// </summary>
        public float LeakRate;

        [ReadOnly]
        public NativeArray<Resource> AtmosphericResources;

        private void Execute(
            ref DynamicBuffer<ResourceDiffElement> resourceDiffData,
            ref ContainedAtmosphereData atmosphereData)
        {
            var diff = LeakRate * atmosphereData.Value;

            for (var i = 0; i < AtmosphericResources.Length; i++)
            {
                var resource = AtmosphericResources[i];
                var diffAmount = diff[resource];

                // Zero changes are skipped, so the buffer holds only changes that happened.
                if (diffAmount == 0)
                    continue;

                resourceDiffData.Add(
                    new ResourceDiffElement
                    {
                        Contents = new ResourceDiff
                        {
                            Amount = diffAmount,
                            Reason = ResourceChangeCause.NominalLeak,
                            Resource = resource
                        }
                    });
            }

            // This runs after logging, so the buffer entries describe the same change the stored
            // value takes.
            atmosphereData.Value += diff;
        }
    }
}
