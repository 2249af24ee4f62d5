/*
 * Schedules two parallel jobs on each update that read module archetype data through one shared
 * read-only lookup, the heat capacity job first and the atmosphere capacity job chained after it.
 * The empty class adds a Systems/Heat asset menu entry tied to the system by its type parameter.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
[CreateAssetMenu(menuName = "Systems/Heat/HeatCapacitySystem", fileName = "HeatCapacitySystem")]
public sealed class HeatCapacitySystemReference : ISystemTypeReference<HeatCapacitySystem>
{
}

[BurstCompile]
public partial struct HeatCapacitySystem : ISystem
{
    public void OnUpdate(ref SystemState state)
    {
        // Passing true requests read-only access, so both jobs can use the same lookup in
        // parallel.
        var archetypeLookup = state.GetComponentLookup<ModuleArchetypeData>(true);
        state.Dependency = new HeatCapacityJob()
        {
            ArchetypeLookup = archetypeLookup,
        }.ScheduleParallel(state.Dependency);
        // Scheduled on the heat job's handle, so it starts only after that job completes.
        state.Dependency = new Atmosphere.AtmosphereCapacityJob()
        {
            ArchetypeLookup = archetypeLookup,
        }.ScheduleParallel(state.Dependency);
    }
}

    
} // Dorredor.SimSpaceStation.Simulation.Systems.Heat
