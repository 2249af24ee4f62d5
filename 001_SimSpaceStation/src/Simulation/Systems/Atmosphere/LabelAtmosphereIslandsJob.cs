/*
 * Groups station modules into atmosphere islands and writes each island's id onto its members.
 * Every entity still holding the reset id starts a new island. A sealed one takes only its direct
 * pressurised neighbors, while an unsealed one flood-fills through ExploreIslandAndSetId. Members
 * are appended to IslandEntities grouped by island, and IslandEntityIndices and IslandEntityCounts
 * give each group's offset and length. Ids must be reset to -1 beforehand, or no island is
 * created.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
	[BurstCompile]
	public struct LabelAtmosphereIslandsJob : IJob
	{
		/// <summary>
		/// Marks an entity with no island yet; it must match the value the reset job writes.
		/// </summary>
		private const int ResetValue = -1;
		
		[ReadOnly] public NativeArray<Entity> EntitiesToLabel;
		/// <summary>
		/// Last id handed out; each new island pre-increments it, so the final value is left here
		/// for the caller.
		/// </summary>
		public NativeReference<int> CurrentIslandId;
		
		public NativeList<Entity> IslandEntities;
		/// <summary>
		/// Start offset of each island in IslandEntities; for example, islands of 3 and 2 entities
		/// get offsets 0 and 3, and counts 3 and 2.
		/// </summary>
		public NativeList<int> IslandEntityIndices;
		public NativeList<int> IslandEntityCounts;

		[ReadOnly] public BufferLookup<StationModuleBufferElement> NeighborsLookup;
		[ReadOnly] public ComponentLookup<StationModuleConstructionData> ConstructionLookup;
		[ReadOnly] public ComponentLookup<ModuleSealedData> SealedLookup;
		[ReadOnly] public ComponentLookup<AtmosphereDesiredPressureData> DesiredPressureLookup;
		public ComponentLookup<AtmosphereIslandData> IslandLookup;


		public void Execute()
		{
			var index = 0;
			// The local copies share the same native storage, so writes through them reach the
			// job's containers and lookups.
			var currentIslandId = CurrentIslandId;
			var islandEntities = IslandEntities;
			var islandEntityIndices = IslandEntityIndices;
			var islandEntityCounts = IslandEntityCounts;
			var neighborsLookup = NeighborsLookup;
			var constructionLookup = ConstructionLookup;
			var sealedLookup = SealedLookup;
			var desiredPressureLookup = DesiredPressureLookup;
			var islandLookup = IslandLookup;
			
			for (var entitiesIndex = 0; entitiesIndex < EntitiesToLabel.Length; entitiesIndex++)
			{
				var entity = EntitiesToLabel[entitiesIndex];
				var islandData = islandLookup[entity];
				if (islandData.Id == ResetValue)
				{
					// we've found an unlabeled unvisited entity, we'll create a new island for it.
					var idForThisIsland = ++currentIslandId.Value;
					// The offset is recorded before any member is added, so it points at this
					// island's first entry.
					islandEntityIndices.Add(index);
					
					if (sealedLookup[entity].Value)
					{
						// It's sealed, so we flood fill with unsealed, but don't traverse past them.
						islandData.Id = idForThisIsland;
						islandLookup[entity] = islandData;
						islandEntities.Add(entity);
						var islandEntityCount = 1;
						var neighbors = neighborsLookup[entity];
						foreach (var neighbor in neighbors)
						{
							// Empty neighbor slots and modules under construction never join an
							// island.
							if(neighbor == Entity.Null) continue;
							if(constructionLookup.HasComponent(neighbor)) continue;
							if (desiredPressureLookup.HasComponent(neighbor))
							{
								// It's unsealed
								islandEntities.Add(neighbor);
								islandEntityCount++;
								var neighborIslandData = islandLookup[neighbor];
								neighborIslandData.Id = idForThisIsland;
								islandLookup[neighbor] = neighborIslandData;
							}
						}
						islandEntityCounts.Add(islandEntityCount);
						index += islandEntityCount;
						continue;
					}
					// It's unsealed, so we flood fill with unsealed, but don't traverse past them.
					var entityCount = ExploreIslandAndSetId(idForThisIsland, entity, neighborsLookup, islandLookup, sealedLookup, desiredPressureLookup, constructionLookup, ref islandEntities);
					islandEntityCounts.Add(entityCount);
					index += entityCount;
				}
			}
		}

		/// <summary>
		/// Depth-first fill from initialEntity using a temporary stack. Each entity is labeled and
		/// appended once, and unlabeled neighbors that have a desired pressure or are unsealed
		/// modules are pushed. Returns the number of entities labeled.
		/// </summary>
		private static int ExploreIslandAndSetId(
			int islandId,
			Entity initialEntity, 
			BufferLookup<StationModuleBufferElement> neighborsForEachEntity, 
			ComponentLookup<AtmosphereIslandData> atmosphereIslandDataForEachEntity, 
			ComponentLookup<ModuleSealedData> moduleSealedDataForEachEntity, 
			ComponentLookup<AtmosphereDesiredPressureData> atmosphereDesiredPressureDataForEachEntity,
			ComponentLookup<StationModuleConstructionData> stationModuleConstructionDataForEachEntity,
			ref NativeList<Entity> entitiesList)
		{
			// Walk the entity's graph for neighbors we haven't visited, setting their island data
			var unvisited = new NativeList<Entity>(Allocator.Temp);
			unvisited.Add(initialEntity);
			var i = 0;
			while (unvisited.Length > 0)
			{
				var next = unvisited.Pop();
				// An entity can be pushed several times before it is popped; copies that are
				// already labeled are skipped, so it is counted once.
				if (atmosphereIslandDataForEachEntity[next].Id == islandId) continue;
				++i;
				entitiesList.Add(next);
				var islandData = atmosphereIslandDataForEachEntity[next];
				islandData.Id = islandId;
				atmosphereIslandDataForEachEntity[next] = islandData;
				var neighbors = neighborsForEachEntity[next];
				
				// For each neighbor
				foreach (var neighbor in neighbors)
				{
					if(neighbor == Entity.Null) continue;
					if(stationModuleConstructionDataForEachEntity.HasComponent(neighbor)) continue;
					if (atmosphereDesiredPressureDataForEachEntity.HasComponent(neighbor))
					{
						// It's unsealed, append if it doesn't have an island id.
						if(atmosphereIslandDataForEachEntity[neighbor].Id < 0) unvisited.Push(neighbor);
						continue;
					}

					// Neighbors that lack sealed or island data, or that are sealed, stop the fill
					// and are left unlabeled here.
					if (!moduleSealedDataForEachEntity.HasComponent(neighbor) ||
					    !atmosphereIslandDataForEachEntity.HasComponent(neighbor) ||
					    moduleSealedDataForEachEntity[neighbor])
					{
						continue;
					}

					// It's a module that isn't sealed, append if it doesn't have an island id.
					if(atmosphereIslandDataForEachEntity[neighbor].Id < 0) unvisited.Push(neighbor);
				}
			}

			unvisited.Dispose();
			return i;
		}
	}
}
