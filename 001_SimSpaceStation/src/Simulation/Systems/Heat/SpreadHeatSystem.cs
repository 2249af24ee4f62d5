/*
 * Works out, for each completed station module, the heat it should gain or lose from its neighbors
 * and appends that amount to its own HeatDiffElement buffer. SpreadHeatSystem reads the scale from
 * the system's own entity and schedules SpreadHeatJob in parallel after earlier work. Temperatures
 * are computed here from contained heat and capacity rather than read from HeatData.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    public partial struct SpreadHeatSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // GetComponentData throws if the system entity has no SpreadHeatConfig, so one must be
            // added before the first update.
            var data = state.EntityManager.GetComponentData<SpreadHeatConfig>(state.SystemHandle);

            state.Dependency = new SpreadHeatJob
                {
                    SpreadScale      = data.SpreadScale,
                    ConstructionLookup = SystemAPI.GetComponentLookup<StationModuleConstructionData>(true),
                    ContainedHeatLookup = SystemAPI.GetComponentLookup<ContainedHeatData>(true),
                    HeatCapacityLookup = SystemAPI.GetComponentLookup<HeatCapacityData>(true)
                }
                .ScheduleParallel(state.Dependency);
        }
    }

    [WithAll(typeof(StationModuleData))]
    [BurstCompile]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct SpreadHeatJob : IJobEntity
    {
        public float SpreadScale;
        
        /// <summary>
        /// Neighbors are only read through these lookups, so modules can inspect each other in
        /// parallel while each writes only its own buffer.
        /// </summary>
        [ReadOnly]
        public ComponentLookup<StationModuleConstructionData> ConstructionLookup;
        [ReadOnly]
        public ComponentLookup<ContainedHeatData> ContainedHeatLookup;
        [ReadOnly]
        public ComponentLookup<HeatCapacityData> HeatCapacityLookup;

        private void Execute(ref DynamicBuffer<HeatDiffElement> heatDiffData,
                             in    ContainedHeatData            containedHeatData,
                             in    HeatCapacityData             heatCapacityData,
                             in    DynamicBuffer<StationModuleBufferElement> neighbors)
        {
            var myTemp = containedHeatData.Value / heatCapacityData.Value;
            
            var totalHeatDiff = 0f;
            // Null slots, neighbors under construction and neighbors lacking heat or capacity data
            // are skipped and add nothing.
            for (var i = 0; i < neighbors.Length; i++)
            {
                var neighbor = neighbors[i].Value;
                if (neighbor == Entity.Null)
                    continue;
                if (ConstructionLookup.HasComponent(neighbor))
                    continue;
                if (!ContainedHeatLookup.HasComponent(neighbor))
                    continue;
                if (!HeatCapacityLookup.HasComponent(neighbor))
                    continue;
                
                var containedHeat = ContainedHeatLookup[neighbor];
                var heatCapacity  = HeatCapacityLookup[neighbor];

                var neighborTemp = containedHeat.Value / heatCapacity.Value;
                var heatDiff     = neighborTemp - myTemp;
                
                // Example: own 100/10 = 10, neighbor 300/10 = 30, difference 20, scale 0.1 adds 2;
                // a colder neighbor adds a negative amount.
                totalHeatDiff += SpreadScale * heatDiff;
            }
            // No element is added when no neighbor counts or the differences cancel out.
            if (totalHeatDiff != 0)
                heatDiffData.Add(new HeatDiffElement(totalHeatDiff));
        }
    }
}
