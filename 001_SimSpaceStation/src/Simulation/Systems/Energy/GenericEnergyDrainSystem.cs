/*
 * Defines a drain system and an asset-menu reference class that exposes its type. Each update, the
 * system schedules GenericEnergyDrainJob in parallel after any earlier dependencies.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Systems;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    [CreateAssetMenu(menuName = "Systems/Energy/GenericEnergyDrainSystem",
        fileName = "GenericEnergyDrainSystem")]
    public sealed class GenericEnergyDrainSystemReference : ISystemTypeReference<GenericEnergyDrainSystem>
    {
    }

    [BurstCompile]
    public partial struct GenericEnergyDrainSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // The job gets the fixed simulation step and a read-only params lookup, and its handle
            // replaces state.Dependency so later systems wait for it.
            state.Dependency = new GenericEnergyDrainJob
            {
                Dt = TimeUtil.FixedDeltaTime,
                RecipeParamsLookup = SystemAPI.GetComponentLookup<GenericEnergyDrainRecipeParams>(true),
            }.ScheduleParallel(state.Dependency);
        }
    }
}
