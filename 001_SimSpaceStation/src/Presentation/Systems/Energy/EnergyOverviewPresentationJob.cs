/*
 * Fills a caller-owned list with per-module energy entries for an overview display, skipping
 * modules under construction or flagged for destruction. Each module adds one entry per qualifying
 * energy diff and one entry per advertised energy rate.
 */
using Dorredor.DOTS.Data;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using Resource = Dorredor.SimSpaceStation.Common.Resource;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Energy
{
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData), typeof(DestroyFlagComponentData))]
    public partial struct EnergyOverviewPresentationJob : IJobEntity
    {
        /// <summary>
        /// Several modules append to this list, so the job must not run in parallel.
        /// </summary>
        public NativeList<EnergyOverviewEntry> EnergyOverviewEntries;
        /// <summary>
        /// This must be nonzero because diffs are divided by it. For example, a diff of 0.5 with
        /// 0.02 gives 25 per second.
        /// </summary>
        public float FixedDeltaTime;
        
        void Execute(Entity entity, in DynamicBuffer<ResourceDiffElement> energyDiffData, in DynamicBuffer<AdvertisedRateElement> advertisedRateData) {
            for (int i = 0; i < energyDiffData.Length; i++)
            {
                var diff = energyDiffData[i].Contents;
                // Diffs with an unknown, pressurization or operating cause are left out of the
                // overview.
                if (diff.Resource == Resource.Energy && diff.Reason != ResourceChangeCause.Unknown && diff.Reason != ResourceChangeCause.Pressurization && diff.Reason != ResourceChangeCause.Operating)
                {
                    EnergyOverviewEntries.Add(new EnergyOverviewEntry
                    {
                        ModuleEntity = entity,
                        Amount = diff.Amount / FixedDeltaTime,
                        Reason = diff.Reason
                    });
                }
            }

            // Advertised rates are already per second, so they are copied without dividing.
            for (int i=0;i<advertisedRateData.Length;i++)
            {
                var rate = advertisedRateData[i];
                if (rate.Resource == Resource.Energy)
                {
                    EnergyOverviewEntries.Add(new EnergyOverviewEntry
                    {
                        ModuleEntity = entity,
                        Amount = rate.RatePerSecond,
                        Reason = rate.Reason
                    });
                }
            }
        }
    }
}
