/*
 * Base for per-module render modes. It keeps the station controller for subclasses, and it
 * declares OnUpdate for per-frame work and ApplyToModule to style one module.
 */
using Dorredor.SimSpaceStation.Common;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	public abstract class AbstractModuleRenderMode
	{
		protected readonly StationController StationController;

		public AbstractModuleRenderMode(StationController stationController)
		{
			StationController = stationController;
		}

		public abstract void OnUpdate();

		public abstract void ApplyToModule(StationModulePresentation module);
	}
}
