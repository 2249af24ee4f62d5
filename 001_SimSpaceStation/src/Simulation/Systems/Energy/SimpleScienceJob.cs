/*
 * Runs one tick of the science recipe for each built station module. It draws energy from the
 * module's energy input, scales its work by how much of the needed energy was there, and pays
 * currency into a shared funds singleton for each full second of powered operation. Results go out
 * as a report fraction, resource and heat diffs, an advertised rate and, on a shortfall, a problem
 * entry. Dt and the lookups must be set before the job is scheduled.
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
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))] // Constructing modules run no recipes.
    public partial struct SimpleScienceJob : IJobEntity
    {
        /// <summary>
        /// Entity holding the FundsSingleton that every processed module credits.
        /// </summary>
        public Entity FundsSingletonEntity;
        public ComponentLookup<FundsSingleton> FundsLookup;
        public float Dt;
        [ReadOnly]
        public ComponentLookup<SimpleScienceRecipeParams> RecipeParamsLookup;
        
        private void Execute(ref DynamicBuffer<ResourceReceptacleElement> incomingResourcesBuffer,
            ref RecipeReportData recipeReportData,
            ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
            ref DynamicBuffer<AdvertisedRateElement> advertisedRates,
            ref DynamicBuffer<RecipeProblemElement> recipeProblemBuffer,
            ref DynamicBuffer<HeatDiffElement> heatDiffData,
            ref SimpleScienceRecipeData scienceData,
            in EnabledData enabledData,
            in StationModuleData stationModuleData)
        {
            // A disabled module reports zero operation and leaves every buffer and its science
            // time untouched.
            if (!enabledData)
            {
                recipeReportData.OperatingFraction = 0;
                return;
            }

            var recipeParams = RecipeParamsLookup[stationModuleData.RecipeEntity];
            
            var energyIn = Dt * recipeParams.EnergyUsedPerSecond;
            var heatOut = Dt * recipeParams.HeatGeneratedPerSecond;
            var (incomingResource, incomingResourceIndex) = incomingResourcesBuffer.GetInput(Resource.Energy);

            // Fraction of this tick's work that gets done, from 0 to 1.
            float operationRatio; // is 0 only if module is unpowered.
            if (incomingResource.Amount >= energyIn)
            {
                operationRatio = 1;
                incomingResource.Amount -= energyIn;
                recipeReportData.OperatingFraction = 1; // Completely done with our iteration.
            }
            else
            {
                // Partial power: with Dt 0.5 and 10 energy per second, energyIn is 5, so an input
                // of 2 gives a ratio of 0.4. The input is drained to 0 and heat is scaled by 0.4.
                operationRatio = incomingResource.Amount / energyIn;
                recipeReportData.OperatingFraction = operationRatio;
                incomingResource.Amount = 0;
                heatOut *= operationRatio;
                
                recipeProblemBuffer.Add(new RecipeProblemElement
                {
                    Contents = new RecipeProblemElement.RecipeProblem()
                    {
                        Resource = Resource.Energy,
                        Reason = ProblemTypes.NotEnoughResourcesInInputBuffer,
                    }
                });
            }

            // Science time grows only with powered time, so the 0.4 case above adds 0.2.
            scienceData.AccumulatedScienceTime += Dt * operationRatio;
            // At most one payout happens per tick, and any excess above 1 carries over to later
            // ticks.
            if (scienceData.AccumulatedScienceTime > 1)
            {
                scienceData.AccumulatedScienceTime -= 1;
                var fundsSing = FundsLookup[FundsSingletonEntity];
                fundsSing.Value += recipeParams.CurrencyGainedPerSecond;
                FundsLookup[FundsSingletonEntity] = fundsSing;
            }

            // Stores the reduced energy amount back into the input buffer at the index GetInput
            // found.
            incomingResourcesBuffer[incomingResourceIndex] = incomingResource;
            // Advertises the full nominal draw even when this tick ran underpowered.
            advertisedRates.Add(new AdvertisedRateElement
            {
                Resource = Resource.Energy,
                RatePerSecond = -recipeParams.EnergyUsedPerSecond,
                Reason = ResourceChangeCause.Operating,
            });
            
            // Energy recorded as consumed is scaled by the operating fraction, so it matches what
            // was taken from the input in both branches.
            resourceDiffs.Add(new ResourceDiffElement()
            {
                Contents = new ResourceDiff
                {
                    Amount = -energyIn * recipeReportData.OperatingFraction,
                    Resource = Resource.Energy,
                    Reason = ResourceChangeCause.Operating,
                }
            });
            
            resourceDiffs.Add(new ResourceDiffElement()
            {
                Contents = new ResourceDiff
                {
                    Amount = heatOut,
                    Resource = Resource.Heat,
                    Reason = ResourceChangeCause.Operating,
                }
            });

            // A heat diff entry is added only for positive heat, so an unpowered tick adds none.
            if (heatOut > 0)
            {
                heatDiffData.Add(new HeatDiffElement(heatOut));
            }
        }
    }
}
