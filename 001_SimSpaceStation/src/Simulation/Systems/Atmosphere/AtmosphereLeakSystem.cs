/*
 * Each update scales a per-second leak constant by the fixed time step and schedules a parallel
 * leak job over entities. The job also gets the atmosphere resource types, which are copied once
 * into a persistent native array at creation and freed on destruction.
 */
using System.Linq;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    [CreateAssetMenu(menuName = "Systems/Atmosphere/AtmosphereLeakSystem", fileName = "AtmosphereLeakSystem")]
    public sealed class AtmosphereLeakSystemReference : ISystemTypeReference<AtmosphereLeakSystem>
    {
    }

    [BurstCompile]
    public partial struct AtmosphereLeakSystem : ISystem
    {
        private const float LeakRatePerSecond = -0.0005f;

        private NativeArray<Common.Resource> _atmosphericResources;

        public void OnCreate(ref SystemState state)
        {
            _atmosphericResources = new(Common.ResourceTypes.AtmosphereResources.ToArray(), Allocator.Persistent);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var dt = TimeUtil.FixedDeltaTime;

            // For example, a fixed step of 0.02 s gives a per-step rate of -0.00001. Chaining onto
            // state.Dependency orders the job after earlier scheduled work.
            state.Dependency = new AtmosphereLeakJob
            {
                LeakRate = dt * LeakRatePerSecond,
                AtmosphericResources = _atmosphericResources,
            }.ScheduleParallel(state.Dependency);
        }

        public void OnDestroy(ref SystemState state)
        {
            _atmosphericResources.Dispose();
        }
    }
}
