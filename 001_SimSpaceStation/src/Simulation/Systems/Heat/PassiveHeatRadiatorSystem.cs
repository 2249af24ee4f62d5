/*
 * Schedules a job each fixed step that radiates module heat into heat diff buffers rather than
 * changing heat directly. The reference class lets the system be added as an asset from the editor
 * menu. The system gives PassiveHeatRadiatorJob the fixed delta time and a read-only
 * PassiveHeatRadiatorRecipeParams lookup, and chains it after earlier work through
 * state.Dependency.
 */
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    [CreateAssetMenu(menuName = "Systems/Heat/PassiveHeatRadiatorSystem", fileName = "PassiveHeatRadiatorSystem")]
    public sealed class PassiveHeatRadiatorSystemReference : ISystemTypeReference<PassiveHeatRadiatorSystem>
    {
    }

    [BurstCompile]
    public partial struct PassiveHeatRadiatorSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Radiate energy. This is stored into a HeatDiff buffer for later modification of the actual heat amount.
            state.Dependency = new PassiveHeatRadiatorJob
            {
                Dt = TimeUtil.FixedDeltaTime,
                RecipeParamsLookup = SystemAPI.GetComponentLookup<PassiveHeatRadiatorRecipeParams>(true)
            }.ScheduleParallel(state.Dependency);
        }
    }
}
