/*
 * For each station module not under construction, sets temperature to contained heat divided by
 * heat capacity, then adds a too-hot problem entry to the module's buffer when that temperature
 * exceeds 0.75.
 */
using Dorredor.SimSpaceStation.Common;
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
		private void Execute(ref TemperatureData temperatureData, ref DynamicBuffer<SimProblemElement> problemElements, in HeatCapacityData heatCapacityData, in ContainedHeatData containedHeatData)
		{
			var newTemperatureValue = containedHeatData.Value / heatCapacityData.Value;
			temperatureData.Value = newTemperatureValue;

			// The higher threshold is tested first, so 1.2 adds only a Danger entry, 0.8 adds a
			// Warning, and 0.75 or below adds nothing.
			if (newTemperatureValue > 1)
			{
				problemElements.Add(new SimProblemElement(ProblemTypes.ModuleTooHot, ProblemSeverities.Danger));
			}
			else if (newTemperatureValue > 0.75f)
			{
				problemElements.Add(new SimProblemElement(ProblemTypes.ModuleTooHot, ProblemSeverities.Warning));
			}
		}
	}
}
