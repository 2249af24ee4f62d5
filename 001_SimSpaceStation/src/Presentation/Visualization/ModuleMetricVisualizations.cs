/*
 * Metrics that can be visualized; Unknown is the default zero value.
 */
namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	public enum ModuleMetricVisualizations
	{
		Unknown,
		AtmospherePressure,
		ContainedHeat,
		EnergyGeneration,
		HeatGeneration,
		Powered,
	}
}
