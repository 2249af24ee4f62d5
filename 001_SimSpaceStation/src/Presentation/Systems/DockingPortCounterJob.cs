/*
 * Counts enabled docking-port modules, skipping ones flagged for destruction or still under
 * construction, by looking up each module's archetype and adding to a counter held in the first
 * element of a shared survey result array.
 */
using Dorredor.DOTS.Data;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Presentation.Systems
{
	/// <summary>
	/// add up the enabled docking ports
	/// </summary>
	[BurstCompile]
	[WithNone(typeof(DestroyFlagComponentData), typeof(StationModuleConstructionData))]
	public partial struct DockingPortCounterJob : IJobEntity
	{
		[ReadOnly] public ComponentLookup<ModuleArchetypeData> ArchetypeLookup;
		/// <summary>
		/// Only index 0 is read and written, so the array needs at least one element.
		/// </summary>
		public NativeArray<StationInfoSystem.SurveyResultData> SurveyResults;
		private void Execute(in StationModuleData moduleData, in EnabledData enabled)
		{
			if (!enabled) { return; }

			if (ArchetypeLookup[moduleData.ArchetypeEntity].IsDockingPort)
			{
				// The indexer returns a copy of the struct, so it is changed locally and then
				// written back to keep the increment.
				var surveyResult = SurveyResults[0];
				surveyResult.EnabledDockingPortCount++;
				SurveyResults[0] = surveyResult;
			}
		}
	}
}
