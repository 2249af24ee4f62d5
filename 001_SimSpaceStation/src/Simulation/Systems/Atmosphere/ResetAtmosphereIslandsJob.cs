/*
 * Sets the atmosphere island id of every station module not under construction back to -1, the
 * unlabeled marker that LabelAtmosphereIslandsJob looks for.
 */
using System.Runtime.CompilerServices;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
	[BurstCompile]
	[WithAll(typeof(StationModuleData))]
	[WithNone(typeof(StationModuleConstructionData))]
	public partial struct ResetAtmosphereIslandsJob : IJobEntity
	{
		public const int ResetValue = -1;

		private void Execute(ref AtmosphereIslandData atmosphereIslandData)
		{
			atmosphereIslandData.Id = ResetValue;
		}
	}
}
