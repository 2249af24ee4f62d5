/*
 * Converts energy held above capacity in a module's outgoing energy receptacle into heat. Each
 * update, the system reads its multiplier from a config component on its own system entity. It
 * then schedules the job in parallel over modules that have StationModuleData and no construction
 * data. For each excess, the job appends a heat diff, a positive Heat resource diff and a negative
 * Energy resource diff. It then clamps the receptacle back to its configured capacity. The diffs
 * are only appended here.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    public partial struct WasteEnergyToHeatSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // GetComponentData throws if WasteEnergyToHeatConfig was never added to this system's
            // entity.
            var config = state.EntityManager.GetComponentData<WasteEnergyToHeatConfig>(state.SystemHandle);

            state.Dependency = new WasteEnergyToHeatJob()
            {
                HeatGeneratedPerWasteEnergy = config.HeatGeneratedPerWasteEnergy
            }.ScheduleParallel(state.Dependency);
        }
    }

    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct WasteEnergyToHeatJob : IJobEntity
    {
        /// <summary>
        /// Heat produced per unit of energy above capacity.
        /// </summary>
        public float HeatGeneratedPerWasteEnergy;

        // ReSharper disable once MemberCanBePrivate.Global - Referenced / legible from outside
        private void Execute(
            ref DynamicBuffer<HeatDiffElement> heatDiffData,
            ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
            ref DynamicBuffer<ResourceReceptacleElement> outgoingResourcesBuffer)
        {
            (var outgoingEnergyReceptacle, int outEnergyIndex) =
                outgoingResourcesBuffer.GetOutput(Resource.Energy);

            // A negative index means the module has no energy output. Example: Amount 120 with
            // ConfiguredCapacity 100 gives an excess of 20.
            if (outEnergyIndex >= 0 && outgoingEnergyReceptacle.Amount > outgoingEnergyReceptacle.ConfiguredCapacity)
            {
                float wasteEnergyAmount = outgoingEnergyReceptacle.Amount - outgoingEnergyReceptacle.ConfiguredCapacity;
                // Continuing the example with a multiplier of 0.5, the waste heat is 0.5 × 20 =
                // 10.
                float wasteHeat = HeatGeneratedPerWasteEnergy * wasteEnergyAmount;

                // The same heat value is also recorded as a Heat resource diff below.
                heatDiffData.Add(new HeatDiffElement(wasteHeat));

                resourceDiffs.Add(new ResourceDiffElement()
                {
                    Contents = new ResourceDiff()
                    {
                        Amount = wasteHeat,
                        Resource = Resource.Heat,
                        Reason = ResourceChangeCause.WasteEnergy
                    }
                });

                // The energy diff is negated, so an excess of 20 becomes −20.
                resourceDiffs.Add(new ResourceDiffElement()
                {
                    Contents = new ResourceDiff()
                    {
                        // Make it negative so that we use this to lose energy
                        Amount = -1 * wasteEnergyAmount,
                        Resource = Resource.Energy,
                        Reason = ResourceChangeCause.Waste,
                    }
                });

                // Whenever we go over, set to the max so that we don't lose more energy next frame.
                outgoingEnergyReceptacle.Amount = outgoingEnergyReceptacle.ConfiguredCapacity;
                // Buffer elements are structs, so the local is a copy. Without this write-back the
                // clamp would be lost, and the same excess would be counted again next frame.
                outgoingResourcesBuffer[outEnergyIndex] = outgoingEnergyReceptacle;
            }
        }
    }
}
