/*
 * Schedules the electrolysis job in parallel on every simulation update, passing it the fixed time
 * step and a read-only lookup of electrolysis recipe parameters.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    /// <summary>
    /// Asset that refers to ElectrolysisSystem by type and can be created from the editor's create
    /// menu.
    /// </summary>
    [CreateAssetMenu(menuName = "Systems/Atmosphere/ElectrolysisSystem", fileName = "ElectrolysisSystem")]
    public sealed class ElectrolysisSystemReference : ISystemTypeReference<ElectrolysisSystem>
    {
    }

    [BurstCompile]
    public partial struct ElectrolysisSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Chaining on state.Dependency and storing the result back makes the job wait for
            // earlier scheduled work and lets later systems wait for this job.
            state.Dependency = new ElectrolysisJob
            {
                Dt = TimeUtil.FixedDeltaTime,
                RecipeParamsLookup = SystemAPI.GetComponentLookup<ElectrolysisRecipeParams>(true),
            }.ScheduleParallel(state.Dependency);
        }
    }
}
