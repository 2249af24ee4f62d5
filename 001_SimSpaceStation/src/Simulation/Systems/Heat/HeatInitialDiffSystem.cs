/*
 * Adds ambient heat to each finished station module once per fixed step as a pending diff. The
 * system schedules a parallel job over entities that have StationModuleData but no
 * StationModuleConstructionData. The job reads the module's archetype rate and scales it by the
 * fixed delta time. It then appends the amount to the module's HeatDiffElement buffer and also
 * records it in its ResourceDiffElement buffer as a heat change.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.DOTS.Utils;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct HeatInitialDiffJob : IJobEntity
    {
        /// <summary>
        /// Seconds per step, set by the system from the fixed delta time, so the per-second rate
        /// becomes a per-step amount.
        /// </summary>
        public float Dt;
        /// <summary>
        /// Read-only so parallel workers can share it; each module's archetype entity must carry
        /// ModuleArchetypeData.
        /// </summary>
        [ReadOnly] public ComponentLookup<ModuleArchetypeData> ArchetypeLookup;

        private void Execute(ref DynamicBuffer<HeatDiffElement> heatDiffData,
                             ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
                             in StationModuleData stationModuleData)
        {
            var ambientHeatPerSecond = ArchetypeLookup[stationModuleData.ArchetypeEntity].AmbientHeatPerSecond;
            // Modules with no ambient rate add no entry to either buffer.
            if (ambientHeatPerSecond == 0)
            {
                return;
            }

            // A negative rate is rejected, because cooling is expected to come from a radiator
            // recipe; the module logs an error and adds nothing.
            if (ambientHeatPerSecond < 0)
            {
                Debug.LogError("A module archetype has a negative heat absorption value. If this is a radiator it should have a recipe to do the radiating.");
                return;
            }

            // For example, a Dt of 0.02 s and a rate of 5 per second give 0.1 heat for this step.
            var heatAmountDiff = Dt * ambientHeatPerSecond;

            // Record our diffs. Mostly the heat diff for the simulation and the resource change for good record keeping and UI.
            heatDiffData.Add(new HeatDiffElement(heatAmountDiff));
            resourceDiffs.Add(new ResourceDiffElement
            {
                Contents = new ResourceDiff
                {
                    Amount = heatAmountDiff,
                    Resource = Common.Resource.Heat,
                    Reason = heatAmountDiff < 0
                        ? ResourceChangeCause.Radiated
                        : ResourceChangeCause.Absorbed
                }
            });
        }
    }

    [BurstCompile]
    public partial struct HeatInitialDiffSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Absorb ambient heat. This is stored into a HeatDiff buffer for later modification of the actual heat amount.
            state.Dependency = new HeatInitialDiffJob
            {
                Dt = TimeUtil.FixedDeltaTime,
                ArchetypeLookup = SystemAPI.GetComponentLookup<ModuleArchetypeData>(true)
            }.ScheduleParallel(state.Dependency);
        }
    }
}
