/*
 * Each update schedules RecipeProblemResetJob in parallel over the station modules that match the
 * job's query.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Recipes 
{
    [BurstCompile]
    public partial struct RecipeProblemResetSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Assigning the returned handle back to state.Dependency makes later work wait until
            // the clear finishes.
            state.Dependency = new RecipeProblemResetJob().ScheduleParallel(state.Dependency);
        }
    }
}
