using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using UnityEngine;
using _ = Dorredor.DOTS.MonoBehaviours.ISystemTypeReference<Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere.HydroponicsSystem>;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    [CreateAssetMenu(menuName = "Systems/Atmosphere/HydroponicsSystem", fileName = nameof(HydroponicsSystem))]
    public sealed class HydroponicsSystemReference : _
    {
    }

    [BurstCompile]
    public partial struct HydroponicsSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            state.Dependency = new HydroponicsJob
            {
                Dt = TimeUtil.FixedDeltaTime,
                RecipeParamsLookup = SystemAPI.GetComponentLookup<HydroponicsRecipeParams>(true)
            }.ScheduleParallel(state.Dependency);
        }
    }
}
