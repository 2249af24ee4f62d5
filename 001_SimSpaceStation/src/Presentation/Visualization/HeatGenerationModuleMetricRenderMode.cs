/*
 * Colours module exteriors by generated heat on a fixed -10 to 10 scale. It uses the error
 * material for non-finite values and no-data for inactive modules or zero heat, and it hides
 * interiors.
 */
using Dorredor.SimSpaceStation.Common;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	public class HeatGenerationModuleMetricRenderMode : AbstractModuleMetricRenderMode
	{
		private readonly ModuleMetricVisualizationMaterialManager _materials = ModuleMetricVisualizationMaterialManager.GetMaterialManager(ModuleMetricVisualizations.HeatGeneration);
		
		public HeatGenerationModuleMetricRenderMode(StationController stationController) : base(stationController) { }

		public override void ApplyToModule(StationModulePresentation module)
		{
			Material material;
			var heat = module.GeneratedHeat;

			if (float.IsInfinity(heat) || float.IsNaN(heat))
			{
				material = _materials.ErrorMaterial;
			}
			else if (module.Status != StationModuleStatus.Operational || heat == 0)
			{
				material = _materials.NoDataMaterial;
			}
			else
			{
				// Heat -4 normalises to 0.3 and heat 4 to 0.7, which give indices 0 and 2 of four
				// materials.
				material = _materials.GetMaterial(heat, -10, 10);
			}

			module.SetExteriorMaterial(material, ShadowCastingMode.On);
			module.ShowInterior = false;
		}
	}
}
