/*
 * The normal view. Operational modules get a null exterior material with shadows on, modules under
 * construction get the controller's construction material with shadows off, and interiors follow
 * the controller's ShowInteriors setting. This mode does no per-frame work.
 */
using Dorredor.SimSpaceStation.Common;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	public class DefaultRenderMode : AbstractModuleRenderMode
	{
		public DefaultRenderMode(StationController stationController) : base(stationController)
		{ }

		public override void OnUpdate()
		{ }

		public override void ApplyToModule(StationModulePresentation module)
		{
			// The assumption is that we don't have unknown modules, so there are only two options here.
			if (module.Status == StationModuleStatus.Operational)
			{
				module.SetExteriorMaterial(null, ShadowCastingMode.On);
			}
			else if (module.Status == StationModuleStatus.UnderConstruction)
			{
				module.SetExteriorMaterial(StationController.UnderConstructionMaterial, ShadowCastingMode.Off);
			}
			else
			{
				// For any other status this only logs. The exterior is left as it was, but
				// ShowInterior is still set below.
				Debug.LogError($"Not supposed to be allowed to get here. ({module.name})", module);
			}
			module.ShowInterior = StationController.ShowInteriors;
		}
	}
}
