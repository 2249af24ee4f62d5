/*
 * For each station module that is neither under construction nor flagged for destruction, appends
 * heat entries to a shared list. Each heat change in the module's resource diff buffer gets an
 * entry, except spread and radiated heat. Each advertised heat rate also gets an entry. Diff
 * amounts are divided by the fixed time step, so both kinds of entry are per-second rates.
 */
using Dorredor.DOTS.Data;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using Unity.Collections;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Heat 
{
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    [WithNone(typeof(DestroyFlagComponentData))]
    public partial struct HeatOverviewPresentationJob : IJobEntity
    {
        /// <summary>
        /// Filled with plain Add calls, which are not parallel-safe, so the job must not be
        /// scheduled in parallel.
        /// </summary>
        public NativeList<HeatOverviewEntry> HeatOverviewEntries;
        /// <summary>
        /// Diff amounts are divided by this value, so it must be nonzero.
        /// </summary>
        public float FixedDeltaTime;
        
        private void Execute(Entity entity,
            in DynamicBuffer<ResourceDiffElement> resourceDiffData,
            in DynamicBuffer<AdvertisedRateElement> advertisedRateData)
        {
            for (var index = 0; index < resourceDiffData.Length; index++)
            {
                var curResourceDiff = resourceDiffData[index].Contents;
                // Only heat diffs whose cause is neither Spread nor Radiated pass this check.
                if (curResourceDiff.Resource != Resource.Heat                                               ||
                    curResourceDiff.Reason == ResourceChangeCause.Spread                                    ||
                    curResourceDiff.Reason == ResourceChangeCause.Radiated)
                {
                    continue;
                }
                    
                // A diff of 0.5 recorded over a 0.02 s fixed step becomes an entry of 25 per
                // second.
                HeatOverviewEntries.Add(new HeatOverviewEntry
                {
                    ModuleEntity = entity,
                    Amount = curResourceDiff.Amount / FixedDeltaTime,
                    Reason = curResourceDiff.Reason
                });
            }
            // Advertised rates are already per second and are added unscaled. One module can
            // produce several entries from both loops.
            for (var index = 0; index < advertisedRateData.Length; index++)
            {
                var curAdvertisedRate = advertisedRateData[index];
                if (curAdvertisedRate.Resource != Resource.Heat)
                {
                    continue;
                }
                    
                HeatOverviewEntries.Add(new HeatOverviewEntry
                {
                    ModuleEntity = entity,
                    Amount = curAdvertisedRate.RatePerSecond,
                    Reason = curAdvertisedRate.Reason
                });
            }
        }
    }
}
