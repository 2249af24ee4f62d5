// Runs AtmosphereCapacityJob, which nothing else schedules: a module's atmosphere capacity follows its module type.
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    [CreateAssetMenu(menuName = "Systems/Atmosphere/AtmosphereCapacitySystem", fileName = nameof(AtmosphereCapacitySystem))]
    public sealed class AtmosphereCapacitySystemReference : ISystemTypeReference<AtmosphereCapacitySystem>
    {
    }

    [BurstCompile]
    public partial struct AtmosphereCapacitySystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            state.Dependency = new AtmosphereCapacityJob
            {
                ArchetypeLookup = SystemAPI.GetComponentLookup<ModuleArchetypeData>(true)
            }.ScheduleParallel(state.Dependency);
        }
    }
}
