/*
 * Each fixed step, adds solar energy to every enabled, fully built station module that has the
 * solar recipe, scaled by the module's temperature efficiency. The system schedules a parallel job
 * that looks up the per-second rate on the module's recipe entity. The job logs the amount as a
 * resource diff, credits the energy output receptacle and sets the operating fraction. Disabled
 * modules generate nothing and report zero.
 */
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    [BurstCompile]
    public partial struct SolarEnergyGenerationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Chaining onto state.Dependency and storing the result back orders this job after
            // earlier writers and before later readers.
            state.Dependency = new SolarEnergyGenerationJob()
            {
                Dt = TimeUtil.FixedDeltaTime,
                RecipeParamsLookup = SystemAPI.GetComponentLookup<SolarEnergyGenerationRecipeParams>(true)
            }.ScheduleParallel(state.Dependency);
        }
    }

    
    [BurstCompile]
    [WithAll(typeof(SolarEnergyGenerationRecipeData), typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct SolarEnergyGenerationJob : IJobEntity
    {
        public float Dt;
        /// <summary>
        /// Read-only access lets parallel workers share the lookup.
        /// </summary>
        [ReadOnly] public ComponentLookup<SolarEnergyGenerationRecipeParams> RecipeParamsLookup;
        
        private void Execute(
            ref DynamicBuffer<ResourceReceptacleElement> resourcesBuffer,
            ref RecipeReportData recipeReportData,
            ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
            in EnabledData enabledData,
            in StationModuleData stationModuleData,
            in TemperatureData temperatureData)
        {
            if (!enabledData)
            {
                // Reset explicitly so a disabled module does not keep reporting the previous
                // step's fraction.
                recipeReportData.OperatingFraction = 0f;
                return;
            }
            
            // Generation rates live on the shared recipe entity, not on each module.
            var recipeParams = RecipeParamsLookup[stationModuleData.RecipeEntity];
            var energyGenerated = Dt * recipeParams.EnergyGeneratedPerSecond;
            // With Dt 0.02, 5 per second and efficiency 0.8, this gives 0.1 × 0.8 = 0.08 energy.
            energyGenerated *= temperatureData.Efficiency;
            // The diff only records the change and its cause; the receptacle update below applies
            // it.
            resourceDiffs.Add(new ResourceDiffElement()
            {
                Contents = new ResourceDiff()
                {
                    Amount = energyGenerated,
                    Resource = Resource.Energy,
                    Reason = ResourceChangeCause.GeneratedSolar
                }
            });
            
            var (energyReceptacle, energyIndex) = resourcesBuffer.GetOutput(Resource.Energy);
            energyReceptacle.Amount += energyGenerated;
            // The element is a copy, so it must be written back at its index or the added energy
            // is lost.
            resourcesBuffer[energyIndex] = energyReceptacle;
            
            // Reports full operation whenever enabled, even when efficiency lowers the output.
            recipeReportData.OperatingFraction = 1f;
        }
    }
}
