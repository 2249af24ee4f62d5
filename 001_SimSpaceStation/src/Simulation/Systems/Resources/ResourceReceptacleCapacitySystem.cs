/*
 * Each update, schedules ResourceReceptacleCapacityJob in parallel over its default query, giving
 * it read-only access to the archetype receptacle template buffers.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public partial struct ResourceReceptacleCapacitySystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // The read-only lookup lets chunks run in parallel. Assigning the returned handle
            // makes later jobs wait for this one.
            state.Dependency = new ResourceReceptacleCapacityJob
            {
                TemplateLookup = SystemAPI.GetBufferLookup<ArchetypeReceptacleElement>(true)
            }.ScheduleParallel(state.Dependency);
        }
    }
}
