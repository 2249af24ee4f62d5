/*
 * Flags atmosphere problems on each station module that is not under construction by appending
 * entries to its problem buffer. Module pressure comes from the contained gas and the capacity.
 * Each gas's partial pressure is its share of the total gas scaled by that pressure, and each
 * value is checked against fixed warning and danger thresholds.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct AtmosphereProblemJob : IJobEntity
    {
        /// <summary>
        /// Entries are only appended here and never cleared, so one module can get several problems
        /// in one run, such as a low-pressure warning plus high carbon dioxide.
        /// </summary>
        private void Execute(
            ref DynamicBuffer<SimProblemElement> problemElements,
            in AtmosphereCapacityData atmosphereCapacityData,
            in ContainedAtmosphereData containedAtmosphereData,
            in ModuleSealedData sealedData
        )
        {
            // Issue if module sealed
            if (sealedData)
                problemElements.Add(new SimProblemElement(ProblemTypes.Sealed, ProblemSeverities.Info));

            // A module with zero or negative capacity still gets the sealed entry but skips every
            // pressure and gas check.
            var volume = atmosphereCapacityData.Value;
            if (volume <= 0)
                return;

            var atmosphereData = containedAtmosphereData.Value;
            var pressure = containedAtmosphereData.Value.CalculatePressure(atmosphereCapacityData.Value);
            // The most extreme threshold is tested first, so a module gets at most one pressure
            // entry. Pressure from 0.79 to 5 inclusive adds none.
            if (pressure < 0.1194177f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmospherePressureLow, ProblemSeverities.Danger)
                );
                // Returning here skips the gas checks when pressure is dangerously low.
                return;
            }
            else if (pressure < 0.79f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmospherePressureLow, ProblemSeverities.Warning)
                );
            }
            else if (pressure > 100f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmospherePressureHigh, ProblemSeverities.Danger)
                );
            }
            else if (pressure > 5f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmospherePressureHigh, ProblemSeverities.Warning)
                );
            }

            var total = atmosphereData.Total;
            // With O2 at 21 of a total of 100 and a pressure of 1, the partial pressure is 0.21.
            // That lies between the two limits, so no oxygen entry is added.
            var partialPressureO2 = atmosphereData.O2 / total * pressure;
            if (partialPressureO2 < 0.1194177f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmosphereOxygenLow, ProblemSeverities.Danger)
                );
            }
            else if (partialPressureO2 > 1.2f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmosphereOxygenHigh, ProblemSeverities.Danger)
                );
            }

            var partialPressureN2 = atmosphereData.N2 / total * pressure;
            if (partialPressureN2 > 5.46f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmosphereNitrogenHigh, ProblemSeverities.Danger)
                );
            }

            var partialPressureCO2 = atmosphereData.CO2 / total * pressure;
            // Danger is tested before warning, so a value of 0.08 adds only the danger entry.
            if (partialPressureCO2 > 0.07f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmosphereCarbonDioxideHigh, ProblemSeverities.Danger)
                );
            }
            else if (partialPressureCO2 > 0.01f)
            {
                problemElements.Add(
                    new SimProblemElement(ProblemTypes.AtmosphereCarbonDioxideHigh, ProblemSeverities.Warning)
                );
            }
        }
    }
}
