using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    /// <summary>
    /// The job to update the level of contained heat within a passive heat radiation module.
    /// </summary>
    [BurstCompile]
    [WithAll(typeof(PassiveHeatRadiatorRecipeData), typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct PassiveHeatRadiatorJob : IJobEntity
    {
        /// <summary>
        /// Step length in seconds; heat wanted this step is Dt times the recipe rate, e.g. 0.02 s
        /// at 50 per second wants 1 heat.
        /// </summary>
        public float Dt;

        /// <summary>
        /// A CLU to get burst-compatible data from recipe entities.
        /// </summary>
        [ReadOnly]
        public ComponentLookup<PassiveHeatRadiatorRecipeParams> RecipeParamsLookup;

        /// <summary>
        /// Implementation of the job chunk entity iteration pattern.
        /// </summary>
        private void Execute(
            ref RecipeReportData recipeReportData,
            ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
            ref DynamicBuffer<AdvertisedRateElement> advertisedRates,
            ref DynamicBuffer<HeatDiffElement> heatDiffData,
            in EnabledData enabledData,
            in StationModuleData stationModuleData,
            in ContainedHeatData containedHeatData)
        {
            // If the module is not enabled, do nothing.
            if (!enabledData)
            {
                // Reset the fraction so a disabled module never reports a leftover value from an
                // earlier step; it also advertises no rate and adds no diffs.
                recipeReportData.OperatingFraction = 0f;
                return;
            }
            
            // Retrieve the parameters of the recipe.
            PassiveHeatRadiatorRecipeParams recipeParams = RecipeParamsLookup[stationModuleData.RecipeEntity];
            
            // The heat radiation rate parameter should never be zero or negative.
            if (recipeParams.HeatRadiatedPerSecond <= 0f)
            {
                // Without this guard a zero rate would divide by zero in the operating fraction,
                // and a negative rate would add heat instead of removing it.
                recipeReportData.OperatingFraction = 0f;
                Debug.LogError("A passive heat radiator recipe has a " +
                    "zero or negative heat radiation value.");
                return;
            }
            
            // Advertise the desired rate of heat radiation.
            advertisedRates.Add(new AdvertisedRateElement
            {
                Resource = Resource.Heat,
                RatePerSecond = -recipeParams.HeatRadiatedPerSecond,
                Reason = ResourceChangeCause.Radiated,
            });
            
            // Compute the amount of heat this module *wants* to radiate.
            var heatWanted = Dt * recipeParams.HeatRadiatedPerSecond;
            
            // Determine how much heat can actually be radiated.
            var actualRadiation = math.min(containedHeatData.Value, heatWanted);
            
            // Commit the effects of the heat radiation.
            resourceDiffs.Add(new ResourceDiffElement
            {
                Contents = new ResourceDiff
                {
                    Amount = -actualRadiation,
                    Resource = Resource.Heat,
                    Reason = ResourceChangeCause.Radiated,
                },
            });
            // Radiation is capped at the contained heat, e.g. 0.4 held against 1 wanted removes
            // 0.4 and reports a 0.4 operating fraction.
            heatDiffData.Add(new HeatDiffElement(-actualRadiation));
            
            // Determine the operating percentage of the heat radiation.
            recipeReportData.OperatingFraction = actualRadiation / heatWanted;
        }
    }
}
