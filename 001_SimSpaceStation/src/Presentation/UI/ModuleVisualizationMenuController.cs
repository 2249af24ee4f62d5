/*
 * Maps each visualization menu toggle to a StationController render mode. When a toggle reports
 * active, the matching mode object is created and assigned, unless the current mode already has
 * that type.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Visualization;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class ModuleVisualizationMenuController : MonoBehaviour
	{
		[SerializeField] private StationController _stationController = null!;

		public void OnNoMetricClicked(bool active)
		{
			// Calls with active false are ignored, so switching a toggle off never changes the
			// mode. The type test keeps a repeated click from replacing the current mode with a
			// fresh instance built from the controller.
			if (active && _stationController.RenderMode is not DefaultRenderMode)
			{
				_stationController.RenderMode = new DefaultRenderMode(_stationController);
			}
		}

		public void OnContainedHeatMetricClicked(bool active)
		{
			if (active && _stationController.RenderMode is not ContainedHeatModuleMetricRenderMode)
			{
				_stationController.RenderMode = new ContainedHeatModuleMetricRenderMode(_stationController);
			}
		}

		public void OnHeatGenerationMetricClicked(bool active)
		{
			if (active && _stationController.RenderMode is not HeatGenerationModuleMetricRenderMode)
			{
				_stationController.RenderMode = new HeatGenerationModuleMetricRenderMode(_stationController);
			}
		}

		public void OnEnergyGenerationMetricClicked(bool active)
		{
			if (active && _stationController.RenderMode is not EnergyGenerationModuleMetricRenderMode)
			{
				_stationController.RenderMode = new EnergyGenerationModuleMetricRenderMode(_stationController);
			}
		}

		public void OnPoweredVisualizationClicked(bool active)
		{
			if (active && _stationController.RenderMode is not PoweredVisualizationRenderMode)
			{
				_stationController.RenderMode = new PoweredVisualizationRenderMode(_stationController);
			}
		}
		
		public void OnAtmospherePressureVisualizationClicked(bool active)
		{
			if (active && _stationController.RenderMode is not AtmospherePressureVisualizationRenderMode)
			{
				_stationController.RenderMode = new AtmospherePressureVisualizationRenderMode(_stationController);
			}
		}
	}
}
