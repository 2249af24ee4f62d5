/*
 * Runs once per tick for each enabled hydroponics station module that is not under construction.
 * Each module draws energy and liquid water from its input receptacles and converts CO2 into O2 in
 * its own contained atmosphere. Energy, water and available CO2 each give a supply fraction, and
 * the smallest of the three, scaled by temperature efficiency, sets how hard the module runs. The
 * module reports that operating fraction and logs problems when energy or water is empty. It also
 * appends nominal rates and actual per-tick diffs for energy and water. The scheduling system must
 * set Dt and the recipe lookup before running the job.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using ProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    [BurstCompile]
    [WithAll(typeof(HydroponicsRecipeData), typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct HydroponicsJob : IJobEntity
    {
        /// <summary>
        /// Tick length in seconds; every per-second recipe rate is multiplied by it to get this
        /// tick's amounts.
        /// </summary>
        public float Dt;
        
        /// <summary>
        /// Recipe parameters are read from the recipe entity the module points to, not from the
        /// module entity itself.
        /// </summary>
        [ReadOnly]
        public ComponentLookup<HydroponicsRecipeParams> RecipeParamsLookup;
        
        private void Execute(
            ref DynamicBuffer<ResourceReceptacleElement> incomingResourcesBuffer,
            ref RecipeReportData recipeReportData,
            ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
            ref DynamicBuffer<AdvertisedRateElement> advertisedRates,
            ref DynamicBuffer<RecipeProblemElement> recipeProblemBuffer,
            ref ContainedAtmosphereData atmosphereData,
            in EnabledData enabledData,
            in StationModuleData stationModuleData,
            in TemperatureData temperatureData)
        {
            // A disabled module reports zero operation and exits early, so it adds no problems,
            // rates or diffs this tick.
            if (!enabledData)
            {
                recipeReportData.OperatingFraction = 0;
                return;
            }

            var recipeParams = RecipeParamsLookup[stationModuleData.RecipeEntity];

            var desiredEnergyToUse = Dt * recipeParams.EnergyUsedPerSecond;
            var (energyInputResource, energyInputIndex) =
                incomingResourcesBuffer.GetInput(Resource.Energy);
            var energyInputAmountAvailable = energyInputResource.Amount;
            var actualEnergyUsed = math.min(energyInputAmountAvailable, desiredEnergyToUse);
            // Example: Dt 0.5 and EnergyUsedPerSecond 10 give a desired 5; with only 2 available,
            // 2 is used and the fraction is 0.4.
            var energyResourceRateFraction = actualEnergyUsed / desiredEnergyToUse;

            var desiredWaterToUse = Dt * recipeParams.MaxWaterUsedPerSecond;
            var (waterInputResource, waterInputIndex) =
                incomingResourcesBuffer.GetInput(Resource.LiquidWater);
            var waterInputAmountAvailable = waterInputResource.Amount;
            var actualWaterUsed = math.min(waterInputAmountAvailable, desiredWaterToUse);
            var waterResourceRateFraction = actualWaterUsed / desiredWaterToUse;

            var desiredCO2ToO2 = Dt * recipeParams.MaxCo2ToO2ConversionPerSecond;
            
            // The CO2 already in the module's atmosphere is the third limiter, so a CO2-poor
            // atmosphere slows water and energy use too.
            var actualCO2ToO2 = math.min(atmosphereData.Value.CO2, desiredCO2ToO2);
            
            float co2ToO2ExchangeRate = actualCO2ToO2 / desiredCO2ToO2;
            
            // Example: efficiency 0.8 with fractions 0.4, 1 and 1 gives 0.8 × 0.4 = 0.32.
            var operatingFraction = temperatureData.Efficiency
                * math.min(
                energyResourceRateFraction, 
                math.min(waterResourceRateFraction, co2ToO2ExchangeRate));
            recipeReportData.OperatingFraction = operatingFraction;

            // Only energy and water shortages are reported. A lack of CO2 or zero temperature
            // efficiency can stop the module without adding any problem entry.
            if (operatingFraction <= 0)
            {
                if (energyResourceRateFraction <= 0)
                {
                    recipeProblemBuffer.Add(
                        new RecipeProblemElement(
                            Resource.Energy,
                            ProblemTypes.NotEnoughResourcesInInputBuffer));
                }

                if (waterResourceRateFraction <= 0)
                {
                    recipeProblemBuffer.Add(
                        new RecipeProblemElement(
                            Resource.LiquidWater,
                            ProblemTypes.NotEnoughResourcesInInputBuffer));
                }
            }
            else
            {
                // Usage is recomputed from the shared fraction so all three quantities scale
                // together. A resource that was in plenty is then consumed below what was
                // available.
                actualEnergyUsed = operatingFraction * desiredEnergyToUse;
                actualWaterUsed = operatingFraction * desiredWaterToUse;
                actualCO2ToO2 = operatingFraction * desiredCO2ToO2;
                
                incomingResourcesBuffer[energyInputIndex] =
                    energyInputResource.WithAmount(energyInputResource.Amount - actualEnergyUsed);
                incomingResourcesBuffer[waterInputIndex] =
                    waterInputResource.WithAmount(waterInputResource.Amount - actualWaterUsed);

                // CO2 is turned into O2 one for one in the same units. The modified value is then
                // written back into the component.
                var currentAtmosphereValue = atmosphereData.Value;
                currentAtmosphereValue.CO2 -= actualCO2ToO2;
                currentAtmosphereValue.O2 += actualCO2ToO2;

                atmosphereData = new ContainedAtmosphereData
                {
                    Value = currentAtmosphereValue
                };
            }
            
            // The advertised rate is the full nominal rate, whatever the operating fraction.
            advertisedRates.Add(new AdvertisedRateElement
            {
                Resource = Resource.Energy, RatePerSecond = -recipeParams.EnergyUsedPerSecond, Reason = ResourceChangeCause.Operating
            });
            
            // The diff records what was actually consumed this tick, which is zero when the
            // operating fraction is not positive.
            resourceDiffs.Add(new ResourceDiffElement
            {
                Contents = new ResourceDiff
                {
                    Amount = - desiredEnergyToUse * recipeReportData.OperatingFraction,
                    Resource = Resource.Energy,
                    Reason = ResourceChangeCause.Operating
                }
            });
            
            // Water is advertised at its maximum rate even when the module ran at only a fraction
            // of it.
            advertisedRates.Add(new AdvertisedRateElement
            {
                Resource = Resource.LiquidWater, RatePerSecond = -recipeParams.MaxWaterUsedPerSecond, Reason = ResourceChangeCause.Operating
            });
            
            resourceDiffs.Add(new ResourceDiffElement
            {
                Contents = new ResourceDiff
                {
                    Amount = - desiredWaterToUse * recipeReportData.OperatingFraction,
                    Resource = Resource.LiquidWater,
                    Reason = ResourceChangeCause.Operating
                }
            });
        }
    }
}
