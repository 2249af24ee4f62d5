/*
 * Equalizes atmosphere between modules once per update, in two chained parallel jobs. The first
 * writes one set of per-entity differences into a shared hash map. The second reads that map and
 * applies the differences. The map lives across updates: it is cleared and resized before each use
 * and released in OnDestroy.
 */
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
	[BurstCompile]
	public partial struct AtmosphereEqualizeSystem : ISystem
	{
		/// <summary>
		/// Lives across updates and is reused, so it is allocated persistently.
		/// </summary>
		private NativeParallelHashMap<Entity, AtmosphereData> _equalizationDiffs;
		private EntityQuery _entityCountQuery;

		public void OnCreate(ref SystemState state)
		{
			// Starts at capacity 1 and grows in OnUpdate.
			_equalizationDiffs = new NativeParallelHashMap<Entity, AtmosphereData>(1, Allocator.Persistent);
			_entityCountQuery = new EntityQueryBuilder(Allocator.Temp) // Not ideal but for now this should catch any use cases
				.WithAll<AtmosphereCapacityData, ContainedAtmosphereData>()
				.WithNone<StationModuleConstructionData>()
				.Build(ref state);
		}
		
		public void OnUpdate(ref SystemState state)
		{
			// Drops last update's differences so none are applied twice.
			_equalizationDiffs.Clear();

			var entityCount = _entityCountQuery.CalculateEntityCount();
			// A parallel writer cannot grow the map, so capacity must cover the entity count
			// before the job is scheduled. Capacity only grows here and never shrinks.
			if (entityCount > _equalizationDiffs.Capacity)
			{
				_equalizationDiffs.Capacity = entityCount;
			}

			// Uses the fixed time step so the amount moved per update does not depend on frame
			// rate.
			state.Dependency = new CreateEqualizeAtmosphereDiffsJob
			{
				Dt = TimeUtil.FixedDeltaTime,
				EqualizationDiffsWriter = _equalizationDiffs.AsParallelWriter(),
				AtmosphereCapacityLookup = SystemAPI.GetComponentLookup<AtmosphereCapacityData>(true),
				AtmosphereContentsLookup = SystemAPI.GetComponentLookup<ContainedAtmosphereData>(true),
				ConstructionLookup = SystemAPI.GetComponentLookup<StationModuleConstructionData>(true),
				SealedLookup = SystemAPI.GetComponentLookup<ModuleSealedData>(true)
			}.ScheduleParallel(state.Dependency);

			// Chained on the previous dependency, so it only reads the map after every difference
			// has been written.
			state.Dependency = new ApplyEqualizeAtmosphereDiffsJob
			{
				EqualizationDiffs = _equalizationDiffs
			}.ScheduleParallel(state.Dependency);
		}
		
		public void OnDestroy(ref SystemState state)
		{
			_equalizationDiffs.Dispose();
		}
	}
}
