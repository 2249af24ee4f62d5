/*
 * Each tick, for enabled station modules that are not under construction and carry a generic
 * energy-drain recipe, draws energy from the module's incoming energy receptacle and reports the
 * result. If the receptacle holds the full per-tick drain, it takes that amount and the module
 * runs at full capacity. Otherwise it empties the receptacle, runs at the fraction it could pay
 * for, scales heat by that same fraction and logs an input-shortage problem. It then appends the
 * nominal advertised rate, the energy and heat diffs and, only when heat was produced, a heat
 * diff.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using ProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    [WithAll(typeof(GenericEnergyDrainRecipeData), typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    [BurstCompile]
    public partial struct GenericEnergyDrainJob : IJobEntity
    {
        /// <summary>
        /// Seconds elapsed this tick; each per-second rate is multiplied by it.
        /// </summary>
        public float Dt;
        [ReadOnly]
        public ComponentLookup<GenericEnergyDrainRecipeParams> RecipeParamsLookup;

        private void Execute(
            ref DynamicBuffer<ResourceReceptacleElement> incomingResourcesBuffer,
            ref RecipeReportData recipeReportData,
            ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
            ref DynamicBuffer<AdvertisedRateElement> advertisedRates,
            ref DynamicBuffer<RecipeProblemElement> recipeProblemBuffer,
            ref DynamicBuffer<HeatDiffElement> heatDiffData,
            in EnabledData enabledData,
            in StationModuleData stationModuleData)
        {
            // Disabled modules add no diffs, problems or advertised rates this tick.
            if (!enabledData)
            {
                recipeReportData.OperatingFraction = 0;
                return;
            }

            var recipeParams = RecipeParamsLookup[stationModuleData.RecipeEntity];
            // Example: 10 energy per second with Dt 0.5 gives a drain of 5.
            var energyDrainThisTick = Dt * recipeParams.EnergyUsedPerSecond;
            (var bufferEntry, var bufferIndex) = incomingResourcesBuffer.GetInput(Resource.Energy);
            var heatGeneratedThisTick = Dt * recipeParams.HeatGeneratedPerSecond;
            // A zero drain with a non-negative amount takes this branch, so the division below
            // never divides by zero.
            if (bufferEntry.Amount >= energyDrainThisTick)
            {
                bufferEntry.Amount -= energyDrainThisTick;
                recipeReportData.OperatingFraction = 1;
            }
            else
            {
                // Example: 2 available against a drain of 5 gives 0.4, so heat and the reported
                // energy diff shrink to 40%.
                var scale = bufferEntry.Amount / energyDrainThisTick;
                recipeReportData.OperatingFraction = scale;
                bufferEntry.Amount = 0;
                heatGeneratedThisTick *= scale;
                recipeProblemBuffer.Add(new RecipeProblemElement
                {
                    Contents = new RecipeProblemElement.RecipeProblem
                    {
                        Resource = Resource.Energy,
                        Reason = ProblemTypes.NotEnoughResourcesInInputBuffer,
                    },
                });
            }

            // The tuple holds a copy of the element, so the reduced amount must be written back by
            // index.
            incomingResourcesBuffer[bufferIndex] = bufferEntry;
            // This is the full nominal rate, not scaled by the operating fraction.
            advertisedRates.Add(new AdvertisedRateElement
            {
                Resource = Resource.Energy,
                RatePerSecond = -recipeParams.EnergyUsedPerSecond,
                Reason = ResourceChangeCause.Operating,
            });
            
            // Equals the energy actually removed from the receptacle above.
            resourceDiffs.Add(new ResourceDiffElement
            {
                Contents = new ResourceDiff
                {
                    Amount = -energyDrainThisTick * recipeReportData.OperatingFraction,
                    Resource = Resource.Energy,
                    Reason = ResourceChangeCause.Operating,
                },
            });
            
            resourceDiffs.Add(new ResourceDiffElement
            {
                Contents = new ResourceDiff
                {
                    Amount = heatGeneratedThisTick,
                    Resource = Resource.Heat,
                    Reason = ResourceChangeCause.Operating,
                },
            });

            if (heatGeneratedThisTick > 0)
            {
                heatDiffData.Add(new HeatDiffElement(heatGeneratedThisTick));
            }
        }
    }
}
