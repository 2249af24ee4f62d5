/*
 * Colours each module's exterior by the band its atmosphere pressure falls in, picking one of five
 * evenly spaced fractions of the material row, and hides interiors.
 */
using Dorredor.SimSpaceStation.Common;
using UnityEngine.Rendering;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	public class AtmospherePressureVisualizationRenderMode : AbstractModuleMetricRenderMode
	{
		private readonly ModuleMetricVisualizationMaterialManager _materials = ModuleMetricVisualizationMaterialManager.GetMaterialManager(ModuleMetricVisualizations.AtmospherePressure);

		public AtmospherePressureVisualizationRenderMode(StationController stationController) : base(stationController) { }

		public override void ApplyToModule(StationModulePresentation module)
		{
			// The arms are tested in order, so non-operational modules and modules with no
			// atmosphere capacity get no-data before any pressure test. For example, pressure 3
			// falls in the "<= 5" band at fraction 0.5, which with four materials is 0.5 * 3 =
			// 1.5, giving index 1.
			var material = module switch
			{
				_ when module.Status != StationModuleStatus.Operational || module.AtmosphereCapacity <= 0 => _materials.NoDataMaterial,
				_ when module.AtmospherePressure < 0.1194177f => _materials.GetMaterial(0, 0, 1), // no pressure
				_ when module.AtmospherePressure < 0.79f => _materials.GetMaterial(0.25f, 0, 1), // transitional hypobaric
				_ when module.AtmospherePressure <= 5 => _materials.GetMaterial(0.5f, 0, 1), // habitable hypobaric
				_ when module.AtmospherePressure <= 100 => _materials.GetMaterial(0.75f, 0, 1), // habitable
				_ => _materials.GetMaterial(1, 0, 1) // habitable hyperbaric
			};

			module.SetExteriorMaterial(material, ShadowCastingMode.On);
			module.ShowInterior = false;
		}
	}
}
