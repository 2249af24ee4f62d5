/*
 * Turns each completed station module's stored heat into a temperature by dividing contained heat
 * by heat capacity and writing it to HeatData; modules that still have construction data are
 * skipped.
 */
using Dorredor.DOTS.Data;
using Dorredor.DOTS.Extensions;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Unity.Burst;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct TemperatureJob : IJobEntity
    {
        private void Execute(in    ContainedHeatData containedHeat,
                             in    HeatCapacityData heatCapacity,
                             ref   HeatData         heat,
                             in    ConductivityData conductivity)
        {
            // Float division does not throw, so a zero capacity yields infinity or NaN.
            heat.Value = containedHeat.Value / heatCapacity.Value;
        }
    }
}
