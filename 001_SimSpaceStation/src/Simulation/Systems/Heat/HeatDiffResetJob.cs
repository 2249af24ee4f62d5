using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    #region Jobs

    // Diff calculation only explicitly visits each station module once, if we don't clear this each frame then our passive ticks will keep track of a pool of energy that no longer exists from dev tools operations

    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct HeatDiffResetJob : IJobEntity
    {
        #region Methods

        /// <summary>
        /// Empties the diff buffer each frame without touching other components; modules still
        /// under construction are excluded by the query, so their buffers keep any entries.
        /// </summary>
        private void Execute(ref DynamicBuffer<HeatDiffElement> heatDiffData) => heatDiffData.Clear();

        #endregion
    }

    #endregion
}
