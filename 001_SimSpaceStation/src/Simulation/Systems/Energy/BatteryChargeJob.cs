/*
 * Burst-compiled per-module job that models battery losses each step. It takes an inefficiency
 * cost from any energy gained since the last step, then drains an amount that depends on charge
 * level, read from a sampled curve. It writes the adjusted battery back and remembers the new
 * level for the next step. It publishes the lost energy and the generated heat as diffs.
 */
using Dorredor.DOTS.Systems;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct BatteryChargeJob : IJobEntity
    {
        public float Dt;
        [ReadOnly] public ComponentLookup<BatteryRecipeParams> RecipeParamsLookup;
        [ReadOnly] public BufferLookup<AutoDischargeCurveSampleElement> AutoDischargeCurveSamplesLookup;

        private void Execute(
            ref DynamicBuffer<ResourceReceptacleElement> receptacles,
            ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
            ref DynamicBuffer<HeatDiffElement> heatDiffData,
            ref BatteryRecipeData batteryRecipeData,
            in StationModuleData stationModuleData)
        {
            var (battery, outputIndex) = receptacles.GetOutput(Resource.Energy);
            // Modules with no energy output receptacle have nothing to charge or drain, so they
            // are left untouched, including their stored previous level.
            if (outputIndex < 0)
            {
                return;
            }

            var recipeParams = RecipeParamsLookup[stationModuleData.RecipeEntity];

            var totalHeat = 0f;
            float chargeConsumed = 0f;

            // Handle changes in energy level

            var chargeDelta = battery.Amount - batteryRecipeData.PreviousChargeAmount;
            // Only the increases in energy level from charging are inefficient
            if (chargeDelta > 0)
            {
                // Example: previous level 10, current 20 and efficiency 0.8 give a delta of 10, so
                // 2 units are lost and 18 are kept.
                chargeConsumed = chargeDelta * (1 - recipeParams.ChargeEfficiency);
                battery.Amount -= chargeConsumed;
                totalHeat += recipeParams.ChargeInefficiencyHeatCoefficient * chargeConsumed;
            }

            // Auto-discharge (at optimal efficiency)
            var chargeFraction = battery.Capacity > 0f ? math.saturate(battery.Amount / battery.Capacity) : 0f;
            var rate = SampleAutoDischargeCurve(AutoDischargeCurveSamplesLookup[stationModuleData.RecipeEntity], chargeFraction);
            // Capping at the stored amount keeps the battery from going negative when the step's
            // rate would drain more than is left.
            var chargeDepleted = math.min(battery.Amount, Dt * rate);
            battery.Amount -= chargeDepleted;
            // Each unit drained by auto-discharge becomes one unit of heat, with no coefficient.
            totalHeat += chargeDepleted;

            // Post-cleanup
            receptacles[outputIndex] = battery;
            // The level is stored after losses are taken, so the next step's delta counts only
            // energy added from now on and losses are not charged twice.
            batteryRecipeData.PreviousChargeAmount = battery.Amount;
            // With no heat nothing is published, but the battery and the previous level are
            // already saved above.
            if (totalHeat <= 0f)
            {
                return;
            }

            // Publish results
            heatDiffData.Add(new HeatDiffElement(totalHeat));
            // Energy removed is reported as one negative amount that combines the charging loss
            // and the auto-discharge.
            resourceDiffs.Add(new ResourceDiffElement
            {
                Contents = new ResourceDiff
                {
                    Amount = -1f * (chargeConsumed + chargeDepleted),
                    Resource = Resource.Energy,
                    Reason = ResourceChangeCause.Waste,
                },
            });
            resourceDiffs.Add(new ResourceDiffElement
            {
                Contents = new ResourceDiff
                {
                    Amount = totalHeat,
                    Resource = Resource.Heat,
                    Reason = ResourceChangeCause.WasteEnergy,
                },
            });
        }

        private static float SampleAutoDischargeCurve(
            DynamicBuffer<AutoDischargeCurveSampleElement> samples,
            float chargeFraction)
        {
            // Maps the fraction in [0,1] onto sample positions, for example 5 samples and fraction
            // 0.6 give 2.4, so the low index is 2, the high index is 3 and the blend is 0.4.
            var chargeSampleIndexFractional = chargeFraction * (samples.Length - 1);
            var chargeSampleIndexLow = (int)math.floor(chargeSampleIndexFractional);
            // Clamping the upper index handles a full battery: fraction 1 with 5 samples gives
            // index 4 for both ends and a blend of 0.
            var chargeSampleIndexHigh = math.min(chargeSampleIndexLow + 1, samples.Length - 1);
            var rateLerp = chargeSampleIndexFractional - chargeSampleIndexLow;
            return math.lerp(samples[chargeSampleIndexLow].Rate, samples[chargeSampleIndexHigh].Rate, rateLerp);
        }
    }
}
