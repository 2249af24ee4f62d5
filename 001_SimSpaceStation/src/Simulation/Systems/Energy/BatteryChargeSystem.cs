/*
 * Each update, this system schedules a parallel battery job on top of the system's existing
 * dependency, passing it the fixed time step and read-only lookups for battery recipe parameters
 * and auto-discharge curve samples, so other systems chain after it through state.Dependency.
 */
using System.Diagnostics.CodeAnalysis;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Entities.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Profiling;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    /// <summary>
    /// The CreateAssetMenu attribute lets an asset of this reference type be created from the Unity
    /// editor's Create menu under the given path and default file name.
    /// </summary>
    [CreateAssetMenu(menuName = "Systems/Energy/BatteryChargeSystem", fileName = "BatteryChargeSystem")]
    public sealed class BatteryChargeSystemReference : ISystemTypeReference<BatteryChargeSystem>
    {
    }

    [BurstCompile]
    public partial struct BatteryChargeSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Both lookups are requested read-only (true), so the job may only read them, and the
            // returned handle replaces state.Dependency so later work waits for it.
            state.Dependency = new BatteryChargeJob
            {
                Dt = TimeUtil.FixedDeltaTime,
                RecipeParamsLookup = SystemAPI.GetComponentLookup<BatteryRecipeParams>(true),
                AutoDischargeCurveSamplesLookup = SystemAPI.GetBufferLookup<AutoDischargeCurveSampleElement>(true)
            }.ScheduleParallel(state.Dependency);
        }
    }
}
