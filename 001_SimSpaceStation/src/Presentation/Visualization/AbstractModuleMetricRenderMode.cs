using System.Collections.Generic;
using System.Diagnostics;
using Dorredor.SimSpaceStation.Common;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	/// <summary>
	/// This applies a metric to every module, spreading the work across frames by a tick budget.
	/// </summary>
	public abstract class AbstractModuleMetricRenderMode : AbstractModuleRenderMode
	{
		// This should be any integer greater than 0. We keep this number
		// small to amortize the impact of updates, but this can be increased
		// to processes updates faster (or even decreased to 1 if you have
		// a very fast computer).
		private const long MaxTicksPerUpdateLoop = 83333;

		// Checking the time too often can hurt performance, so we configure
		// a stride that will do that
		private const int CheckTimeStride = 10;

		/// <summary>
		/// -1 means the next call refreshes the list. Any other value is the index of the next
		/// module to apply.
		/// </summary>
		private int _nextIndex = -1;
		private readonly List<StationModulePresentation> _modules = new();
		private readonly Stopwatch _stopwatch = new();

		public AbstractModuleMetricRenderMode(StationController stationController) : base(stationController) { }

		public override void OnUpdate()
		{
			// if we're done, refresh the modules and start again
			if (_nextIndex < 0)
			{
				_modules.Clear();
				// Indices point into this snapshot, not the live list. A refresh frame applies
				// nothing.
				_modules.AddRange(StationController.Modules);
				_nextIndex = 0;
				return;
			}


			// restart the stopwatch for this update
			_stopwatch.Restart();

			// loop with exit conditions that involve timing to keep frame times
			int timeCheckStride = 0;
			for (int i = _nextIndex; i < _modules.Count; i++)
			{
				// update the module
				ApplyToModule(_modules[i]);

				// if the stride is up, we'll check how much time we've spent here
				if (++timeCheckStride >= CheckTimeStride)
				{
					timeCheckStride = 0;
					// ElapsedTicks depend on Stopwatch.Frequency. At 10 MHz, 83333 ticks is about
					// 8.3 ms.
					if (_stopwatch.ElapsedTicks >= MaxTicksPerUpdateLoop)
					{
						_nextIndex = i + 1;
						// If the budget runs out on the last module, the pass ends instead of
						// resuming with nothing left.
						if (_nextIndex >= _modules.Count)
						{
							break;
						}
						
						_stopwatch.Stop();
						return;
					}
				}
			}

			// we don't need to spend anymore time here, so we'll call it a done
			_nextIndex = -1;
			_stopwatch.Stop();
		}
	}
}
