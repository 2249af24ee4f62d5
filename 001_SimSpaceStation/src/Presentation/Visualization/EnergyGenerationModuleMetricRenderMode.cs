/*
 * Colours module exteriors by generated energy on a fixed -10 to 10 scale. It uses the error
 * material for non-finite values and no-data for inactive modules or zero output, and it hides
 * interiors.
 */
using Dorredor.SimSpaceStation.Common;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	public class EnergyGenerationModuleMetricRenderMode : AbstractModuleMetricRenderMode
	{
		private readonly ModuleMetricVisualizationMaterialManager _materials = ModuleMetricVisualizationMaterialManager.GetMaterialManager(ModuleMetricVisualizations.EnergyGeneration);
		
		public EnergyGenerationModuleMetricRenderMode(StationController stationController) : base(stationController) { }

		public override void ApplyToModule(StationModulePresentation module)
		{
			Material material;
			var energy = module.GeneratedEnergy;

			if (float.IsInfinity(energy) || float.IsNaN(energy))
			{
				material = _materials.ErrorMaterial;
			}
			else if (module.Status != StationModuleStatus.Operational || energy == 0)
			{
				material = _materials.NoDataMaterial;
			}
			else
			{
				// Energy 5 normalises to 0.75, which is index 2 of four materials. Values beyond
				// ±10 are clamped to the end materials.
				material = _materials.GetMaterial(energy, -10, 10);
			}

			module.SetExteriorMaterial(material, ShadowCastingMode.On);
			module.ShowInterior = false;
		}
	}
}
