/*
 * Schedules the diff reset job across all station modules on each update within the resource
 * simulation group.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources {
    [CreateAssetMenu(
        menuName = "Systems/" + nameof(Resources) + "/" + nameof(ResourceDiffResetSystem),
        fileName = nameof(ResourceDiffResetSystem)
    )]
    public sealed class ResourceDiffResetSystemReference : ISystemTypeReference<ResourceDiffResetSystem> {
    }

    [UpdateInGroup(typeof(ResourceSimulationGroup))]
    [BurstCompile]
    public partial struct ResourceDiffResetSystem : ISystem {
        [BurstCompile]
        public void OnUpdate(ref SystemState state) {
            // Chaining on state.Dependency makes the reset wait for earlier jobs touching these
            // buffers, and later systems wait for it in turn.
            state.Dependency = new ResourceDiffResetJob().ScheduleParallel(state.Dependency);
        }
    }
}
