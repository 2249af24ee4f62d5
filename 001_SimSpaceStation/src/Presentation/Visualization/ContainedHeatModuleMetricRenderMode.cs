/*
 * Colours module exteriors by contained heat as a share of heat capacity, uses the error and
 * no-data materials for bad values or inactive modules, and hides interiors.
 */
using System;
using Dorredor.SimSpaceStation.Common;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	public class ContainedHeatModuleMetricRenderMode : AbstractModuleMetricRenderMode
	{
		private readonly ModuleMetricVisualizationMaterialManager _materials = ModuleMetricVisualizationMaterialManager.GetMaterialManager(ModuleMetricVisualizations.ContainedHeat);

		public ContainedHeatModuleMetricRenderMode(StationController stationController) : base(stationController) { }

		public override void ApplyToModule(StationModulePresentation module)
		{
			Material material;
			var heat = module.ContainedHeat;
			var heatCapacity = module.HeatCapacity;

			// Non-finite heat is tested before status, so it shows as an error even on a module
			// that is not operational.
			if (float.IsInfinity(heat) || float.IsNaN(heat))
			{
				material = _materials.ErrorMaterial;
			}
			else if (module.Status != StationModuleStatus.Operational || Math.Abs(heatCapacity) <= 0)
			{
				material = _materials.NoDataMaterial;
			}
			else
			{
				// Heat 50 with capacity 200 normalises to 0.25, which is index 0 of four
				// materials. Heat outside 0..capacity is clamped to the end materials.
				material = _materials.GetMaterial(heat, 0, heatCapacity);
			}

			module.SetExteriorMaterial(material, ShadowCastingMode.On);
			module.ShowInterior = false;
		}
	}
}
