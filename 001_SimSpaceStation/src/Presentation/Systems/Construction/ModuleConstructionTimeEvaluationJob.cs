using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Construction
{
	[WithAll(typeof(StationModuleConstructionData), typeof(ModuleConstructionTimeShouldBeEvaluatedData), typeof(StationModuleData))]
	[BurstCompile]
	public partial struct ModuleConstructionTimeEvaluationJob : IJobEntity
	{
		/// <summary>
		/// Keeps a clamped start strictly after Now, so the same pass never counts the module as
		/// already under construction.
		/// </summary>
		private const float ConstructionStartTimeOffset = 0.001f;
		/// <summary>
		/// Gap between a module's end and the end of the earliest finishing neighbour it waits on.
		/// </summary>
		private const float MinTimeBetweenNeighborModuleConstruction = 0.5f;

		/// <summary>
		/// Gives us the neighbors for any given entity
		/// </summary>
		[ReadOnly] public BufferLookup<StationModuleBufferElement> NeighborsForEachEntity;
		/// <summary>
		/// This is a lookup of the station module construction data component data for any entity
		/// 
		/// This transform will always operate on one entity directly and search for its downstream
		/// neighbors.
		/// </summary>
		public ComponentLookup<StationModuleConstructionData> ConstructionDataForEachEntity;
		/// <summary>
		/// The ECB to make structural changes to the entity
		/// </summary>
		public EntityCommandBuffer Ecb;

		/// <summary>
		/// The current simulation time
		/// </summary>
		public float Now;

		private void Execute(Entity entity)
		{
			Evaluate(entity, NeighborsForEachEntity, ConstructionDataForEachEntity, Now);
			// The tag is removed even when Evaluate returns early, so each tagging gives one
			// evaluation; removal is deferred through the ECB.
			Ecb.RemoveComponent<ModuleConstructionTimeShouldBeEvaluatedData>(entity);
		}

		private static void Evaluate(Entity originalEntity,
			BufferLookup<StationModuleBufferElement> neighborsForEachEntity,
			ComponentLookup<StationModuleConstructionData> constructionDataForEachEntity,
			float now)
		{
			//First we want to check if the entity has the component
			if (!constructionDataForEachEntity.HasComponent(originalEntity))
			{
				return;
			}
			
			//First, we use BFS to visit all downstream entities (including our original entity)
			//If one of these entities does not have the construction data component, we will need to
			//track this entity
			NativeList<Entity> bfsQueue = new NativeList<Entity>(Allocator.Temp);
			NativeParallelHashMap<Entity, byte> visited = new NativeParallelHashMap<Entity, byte>(16, Allocator.Temp);
			NativeParallelHashMap<Entity, byte> tracked = new NativeParallelHashMap<Entity, byte>(6, Allocator.Temp);

			bfsQueue.Add(originalEntity);
			while (bfsQueue.Length > 0)
			{
				// Takes from the end, so the walk is depth-first; only the resulting visited set
				// is used.
				var currentEntity = bfsQueue[bfsQueue.Length - 1];
				bfsQueue.RemoveAt(bfsQueue.Length - 1);
				// Marked when popped, not pushed, so an entity can be pushed twice; the second
				// visit only rewrites the same keys.
				visited[currentEntity] = 0;
				
				// Every reached entity must have a neighbour buffer; only the original is
				// guaranteed one by the query.
				var currentNeighbors = neighborsForEachEntity[currentEntity];
				for (int i = 0; i < currentNeighbors.Length; i++)
				{	//Neighbors of the current entity
					var neighbor = (Entity)currentNeighbors[i];
					if (neighbor == Entity.Null || visited.ContainsKey(neighbor))
					{	//The neighbor has already been visited, skip it
						continue;
					}

					// Neighbours without construction data are not walked; the current entity is
					// recorded as bordering them.
					if (!constructionDataForEachEntity.HasComponent(neighbor))
					{
						tracked[currentEntity] = 0;
						continue;
					}
					
					bfsQueue.Add(neighbor);
				}
			}
			
			bfsQueue.Dispose();
			
			//Get all the nodes we are going to check, set all of their construction times to the 
			//time offset
			var keyArray = tracked.GetKeyArray(Allocator.Temp);
			foreach (var tracking in keyArray)
			{
				var constructionData = constructionDataForEachEntity[tracking];
				// Only pulls a start earlier, never later. Example: Now 10, start 14 becomes
				// 10.001.
				if (constructionData.ConstructionStartTime > now + ConstructionStartTimeOffset)
				{
					constructionData.ConstructionStartTime = now + ConstructionStartTimeOffset;
				}

				constructionDataForEachEntity[tracking] = constructionData;
			}

			// Tracked entities are a subset of visited ones, so equal counts mean nothing remains
			// to schedule.
			if (visited.Count() == keyArray.Length)
			{	//No solid module is part of this structure, and we've already adjusted the 
				//construction time of everything that can be constructed, return
				keyArray.Dispose();
				tracked.Dispose();
				visited.Dispose();
				return;
			}

			var allKeysArray = visited.GetKeyArray(Allocator.Temp);
			visited.Dispose();
			
			//Remove entities we are tracking from this list, so we don't waste resources and time
			//visiting them on accident
			var nodesToVisit = new NativeParallelHashMap<Entity, byte>(allKeysArray.Length - keyArray.Length, Allocator.Temp);
			keyArray.Dispose();
			for (int i = 0; i < allKeysArray.Length; i++)
			{
				var key = allKeysArray[i];
				if (!tracked.ContainsKey(key))
				{
					nodesToVisit[key] = 0;
				}
			}
			tracked.Dispose();
			allKeysArray.Dispose();
			
			//Visit all of the valid nodes in this set to ensure that they do not overlap
			var nodesToVisitKeysArray = nodesToVisit.GetKeyArray(Allocator.Temp);
			NativeList<Entity> bfsQueue2 = new NativeList<Entity>(nodesToVisitKeysArray.Length, Allocator.Temp);
			NativeParallelHashMap<Entity, byte> visited2 = new NativeParallelHashMap<Entity, byte>(nodesToVisitKeysArray.Length, Allocator.Temp);
			
			for (int i = 0; i < nodesToVisitKeysArray.Length; i++)
			{
				var nodeToVisit = nodesToVisitKeysArray[i];
				bfsQueue2.Add(nodeToVisit);
				visited2[nodeToVisit] = 0;
			}
			nodesToVisitKeysArray.Dispose();

			while (bfsQueue2.Length > 0)
			{
				var currentEntity = NativeHashQueue.Dequeue(ref bfsQueue2, ref visited2);
				var constructionData = constructionDataForEachEntity[currentEntity];
				var neighbors = neighborsForEachEntity[currentEntity];

				float earliestDependentConstructionTime = float.PositiveInfinity;
				for (int i = 0; i < neighbors.Length; i++)
				{
					var neighborEntity = (Entity)neighbors[i];
					if (neighborEntity == Entity.Null)
					{
						continue;
					}

					// Includes tracked neighbours, whose start times were just clamped.
					if (constructionDataForEachEntity.HasComponent(neighborEntity))
					{
						var neighborConstructionData = constructionDataForEachEntity[neighborEntity];
						if (neighborConstructionData.ConstructionEndTime < earliestDependentConstructionTime)
						{
							earliestDependentConstructionTime = neighborConstructionData.ConstructionEndTime;
						}
					}
				}

				
				//Cases
				var isUnderConstruction = constructionData.ConstructionStartTime < now;
				// Requires a finite time; infinity means no neighbour has construction data.
				var completesBeforeDependents = constructionData.ConstructionEndTime < earliestDependentConstructionTime && earliestDependentConstructionTime < float.PositiveInfinity;
				// A start exactly equal to Now falls into neither case.
				var shouldConstructionEarly = constructionData.ConstructionStartTime > now;

				if (isUnderConstruction && completesBeforeDependents)
				{//Update the entity construction data and enqueue all the dependent neighbors
					//Added as a buffer to ensure that future entities do not enter this start early case
					constructionData.ConstructionDuration = earliestDependentConstructionTime + MinTimeBetweenNeighborModuleConstruction - constructionData.ConstructionStartTime;
					constructionDataForEachEntity[currentEntity] = constructionData;

					for (int i = 0; i < neighbors.Length; i++)
					{
						var neighborEntity = (Entity)neighbors[i];
						// Only untracked entities from the first walk are re-queued.
						if (nodesToVisit.ContainsKey(neighborEntity))
						{
							NativeHashQueue.Enqueue(ref neighborEntity, ref bfsQueue2, ref visited2);
						}
					}
				}
				else if (shouldConstructionEarly)
				{//Start construction as early as possible, but not early enough or long enough to 
					//overlap with dependent construction nodes.
					float validConstructionStartTime;
					
					if (earliestDependentConstructionTime < float.PositiveInfinity && now + constructionData.ConstructionDuration < earliestDependentConstructionTime + MinTimeBetweenNeighborModuleConstruction)
					{	//Construction time needs to be shifted to back to avoid overlap
						// Example: Now 10, duration 1, neighbour end 12 gives start 11.501, ending
						// 0.501 after the neighbour.
						validConstructionStartTime = earliestDependentConstructionTime + MinTimeBetweenNeighborModuleConstruction + ConstructionStartTimeOffset - constructionData.ConstructionDuration;
					}
					else
					{	//We can start construction earlier
						validConstructionStartTime = now + ConstructionStartTimeOffset;
					}

					
					// The tolerance is below the 0.001 offset, so recomputing an unchanged start
					// does not re-queue neighbours, and the loop ends.
					if (math.abs(validConstructionStartTime - constructionData.ConstructionStartTime) > 0.0001f)
					{
						constructionData.ConstructionStartTime = validConstructionStartTime;
						constructionDataForEachEntity[currentEntity] = constructionData;
						
						for (int i = 0; i < neighbors.Length; i++)
						{
							var neighborEntity = (Entity)neighbors[i];
							if (nodesToVisit.ContainsKey(neighborEntity))
							{
								NativeHashQueue.Enqueue(ref neighborEntity, ref bfsQueue2, ref visited2);
							}
						}
					}
				}
			}
			
			nodesToVisit.Dispose();
			bfsQueue2.Dispose();
			visited2.Dispose();
		}
	}
}
