/*
 * Schedules HydroponicsJob in parallel on each update, passing it the fixed time step and
 * read-only recipe parameters, and exposes the system through an asset-menu type reference.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    [CreateAssetMenu(menuName = "Systems/Atmosphere/HydroponicsSystem", fileName = nameof(HydroponicsSystem))]
    public sealed class HydroponicsSystemReference : ISystemTypeReference<HydroponicsSystem>
    {
    }

    [BurstCompile]
    public partial struct HydroponicsSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Assigning the result back to state.Dependency puts the job after earlier work and
            // makes later systems wait for it.
            state.Dependency = new HydroponicsJob
            {
                Dt = TimeUtil.FixedDeltaTime,
                RecipeParamsLookup = SystemAPI.GetComponentLookup<HydroponicsRecipeParams>(true)
            }.ScheduleParallel(state.Dependency);
        }
    }
}
