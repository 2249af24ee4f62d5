/*
 * Empties the heat diff buffer of every built station module on each update, using a parallel job.
 */
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Unity.Burst;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    #region Systems

    [BurstCompile]
    public partial struct HeatDiffResetSystem : ISystem
    {
        #region Methods

        /// <summary>
        /// Chaining on state.Dependency makes the clear run after earlier jobs that touch these
        /// buffers.
        /// </summary>
        public void OnUpdate(ref SystemState state) => state.Dependency = new HeatDiffResetJob().ScheduleParallel(state.Dependency);

        #endregion
    }

    #endregion
}
