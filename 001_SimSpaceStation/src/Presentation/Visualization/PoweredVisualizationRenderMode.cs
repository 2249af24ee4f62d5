/*
 * Colours operational modules by whether they are powered, using the two ends of the material row,
 * shows no-data for other statuses, and hides interiors.
 */
using Dorredor.SimSpaceStation.Common;
using UnityEngine.Rendering;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	public class PoweredVisualizationRenderMode : AbstractModuleMetricRenderMode
	{
		private readonly ModuleMetricVisualizationMaterialManager _materials = ModuleMetricVisualizationMaterialManager.GetMaterialManager(ModuleMetricVisualizations.Powered);

		public PoweredVisualizationRenderMode(StationController stationController) : base(stationController) { }

		public override void ApplyToModule(StationModulePresentation module)
		{
			// Powered gives 1 and unpowered gives -1 in the range -1..1, which normalise to 1 and
			// 0, so they select the last and the first material.
			var material = module switch
			{
				_ when module.Status != StationModuleStatus.Operational => _materials.NoDataMaterial,
				_ => _materials.GetMaterial(module.Powered ? 1 : -1, -1, 1)
			};

			module.SetExteriorMaterial(material, ShadowCastingMode.On);
			module.ShowInterior = false;
		}
	}
}
