/*
 * Sums each module entity's buffered heat changes and adds the total to its stored heat, clamped
 * between zero and a margin above its capacity. The job runs in parallel on every update, only for
 * entities with StationModuleData and without StationModuleConstructionData.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{

[BurstCompile]
public partial struct ApplyHeatDiffSystem : ISystem
{
    public void OnUpdate(ref SystemState state)
    {
        // Chaining onto state.Dependency makes the job wait for earlier scheduled work on these
        // components and lets later systems wait on it.
        state.Dependency = new ApplyHeatDiffJob().ScheduleParallel(state.Dependency);
    }
}

[BurstCompile][WithAll(typeof(StationModuleData))][WithNone(typeof(StationModuleConstructionData))]
public partial struct ApplyHeatDiffJob : IJobEntity
{
    void Execute(ref ContainedHeatData containedHeatData,
                 in HeatCapacityData heatCapacityData,
                 in DynamicBuffer<HeatDiffElement> heatDiffData)
    {
        // Example: capacity 100 and stored heat 90 with diffs +50 and -10 gives 130, clamped to
        // 120; a net result below zero stops at 0, and an empty buffer only clamps.
        var totalHeatDiff = 0f;
        for (int i = 0; i < heatDiffData.Length; i++)
        {
            totalHeatDiff += heatDiffData[i].Amount;
        }
        
        // Allow entities to potentially go 20% over their heat capacity before "melting down"
        containedHeatData.Value = math.clamp(containedHeatData.Value+totalHeatDiff, 0f, heatCapacityData.Value * 1.2f);
    }
}
    
} // Dorredor.SimSpaceStation.Simulation.Systems.Heat
