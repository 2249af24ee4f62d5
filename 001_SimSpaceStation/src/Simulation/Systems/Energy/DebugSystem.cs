/*
 * Builds one job with fixed string fields when the system is created, then schedules it in
 * parallel on every update.
 */
using Dorredor.DOTS.MonoBehaviours;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
	[CreateAssetMenu(menuName = "Systems/DebugSystem", fileName = "DebugSystem")]
	public sealed class DebugSystemReference : ISystemTypeReference<DebugSystem>
	{
	}

	[BurstCompile]
	public partial struct DebugSystem : ISystem
	{
		private DebugSystemJob _job;

		public void OnCreate(ref SystemState state)
		{
			_job = new DebugSystemJob
			{
				StringAtmo = "atmo",
				StringAdd = "add",
				
				StringCO2 = "co2",
				StringO2 = "o2",
				StringN2 = "n2"
			};
		}

		public void OnUpdate(ref SystemState state)
		{
			// Storing the returned handle in state.Dependency lets later systems wait for this job
			// instead of running alongside it.
			state.Dependency = _job.ScheduleParallel(state.Dependency);
		}
	}
}
