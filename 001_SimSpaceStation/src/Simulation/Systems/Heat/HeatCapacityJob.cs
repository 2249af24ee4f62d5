/*
 * Sets each built station module's heat capacity to the value stored on its archetype entity;
 * modules still under construction are skipped and keep their current value.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    #region Jobs

    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    [BurstCompile]
    public partial struct HeatCapacityJob : IJobEntity
    {
        #region Fields

        [ReadOnly]
        public ComponentLookup<ModuleArchetypeData> ArchetypeLookup;

        #endregion

        #region Methods

        private void Execute(ref HeatCapacityData heatCapacity, in StationModuleData stationModuleData)
        {
            // The value is overwritten on every run rather than accumulated, so a change to the
            // archetype's heat capacity reaches every built module that refers to it.
            heatCapacity.Value = ArchetypeLookup[stationModuleData.ArchetypeEntity].HeatCapacity;
        }

        #endregion
    }

    #endregion
}
