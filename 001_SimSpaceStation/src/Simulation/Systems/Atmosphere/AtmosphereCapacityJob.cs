/*
 * Copies each finished station module's atmosphere capacity from its archetype entity into the
 * module's own AtmosphereCapacityData, skipping modules that still carry construction data.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere {
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct AtmosphereCapacityJob : IJobEntity {
        /// <summary>
        /// Read-only lookup, so parallel runs of this job can share it without write conflicts.
        /// </summary>
        [ReadOnly] public ComponentLookup<ModuleArchetypeData> ArchetypeLookup;
        
        private void Execute(ref AtmosphereCapacityData atmosphereCapacity, in StationModuleData stationModuleData)
        {
            // Overwrites the value on every run, so a changed archetype capacity reaches each
            // module on its next schedule.
            atmosphereCapacity.Value = ArchetypeLookup[stationModuleData.ArchetypeEntity].AtmosphereCapacity;
        }
    }
}
