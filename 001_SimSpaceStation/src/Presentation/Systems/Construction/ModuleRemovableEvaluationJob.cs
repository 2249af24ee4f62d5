/*
 * Decides, for each station module entity, whether it can be removed, and stores the answer in its
 * ModuleCanBeRemovedData. Execute passes the two lookups to Evaluate, which reads the module's
 * neighbor buffer. A module with no neighbors is never removable. With one neighbor the answer
 * depends only on StationModuleConstructionData on the two entities. With several, a depth-first
 * search starts at the first neighbor, walks the neighbor graph without passing through the
 * module, and the module is removable only if every other neighbor is reached.
 */
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Construction
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    public partial struct ModuleRemovableEvaluationJob : IJobEntity
    {
        [ReadOnly]
        public BufferLookup<StationModuleBufferElement> NeighborsForEachEntity;

        [ReadOnly]
        public ComponentLookup<StationModuleConstructionData> ConstructionDataForEachEntity;

        void Execute(Entity entity, ref ModuleCanBeRemovedData canBeRemovedData)
        {
            // The flag is recomputed on every run, so it follows any change to the neighbor
            // buffers.
            canBeRemovedData.Value = Evaluate(entity, NeighborsForEachEntity, ConstructionDataForEachEntity);
        }

        private static bool Evaluate(Entity originalEntity,
                                     BufferLookup<StationModuleBufferElement> neighborsForEachEntity,
                                     ComponentLookup<StationModuleConstructionData> constructionDataForEachEntity)
        {
            // An entity without a neighbor buffer is treated as not removable.
            if (!neighborsForEachEntity.HasBuffer(originalEntity))
            {
                return false;
            }

            DynamicBuffer<StationModuleBufferElement> originalEntityNeighbors = neighborsForEachEntity[originalEntity];

            // Null slots are empty connection points. Only filled slots are counted, and the last
            // one seen is kept, which for a count of one is the sole neighbor.
            int neighborCount = 0;
            Entity neighborEntity = Entity.Null;

            for (int i = 0; i < originalEntityNeighbors.Length; i++)
            {
                Entity entity = originalEntityNeighbors[i];
                if (entity != Entity.Null)
                {
                    neighborCount++;
                    neighborEntity = entity;
                }
            }

            // This decides which entities the search may pass through. When the module itself has
            // StationModuleConstructionData, every entity is allowed. Otherwise entities carrying
            // that component are skipped.
            bool originalEntityIsUnderConstruction = constructionDataForEachEntity.HasComponent(originalEntity);

            switch (neighborCount)
            {
                case 0: 
                    return false;
                case 1:
                    // For example, a module without construction data whose single neighbor has it
                    // gives false. If the module itself has the data, the result is true whatever
                    // the neighbor has.
                    return originalEntityIsUnderConstruction || !constructionDataForEachEntity.HasComponent(neighborEntity);
                default: // Ensure that this entity can be removed and still leave all of its structure connected.
                    // Maps each distinct neighbor to whether it has been reached. A neighbor
                    // listed twice becomes one key.
                    var neighborEntities = new NativeParallelHashMap<Entity, bool>(neighborCount * 2, Allocator.TempJob);
                    
                    for (int i = 0; i < originalEntityNeighbors.Length; i++)
                    {
                        Entity child = originalEntityNeighbors[i];
                        if (child != Entity.Null)
                        {
                            neighborEntities[child] = false;
                        }
                    }

                    var remainingUnvisitedEntities = new NativeList<Entity>(Allocator.TempJob);
                    // These are the entities already expanded or queued as starting points. The
                    // removed module is never added here, so it is excluded by the explicit checks
                    // instead.
                    var visitedEntities = new NativeParallelHashMap<Entity, byte>(neighborEntities.Count() * 8, Allocator.TempJob);

                    for (int i = 0; i < originalEntityNeighbors.Length; i++)
                    {
                        Entity neighbor = originalEntityNeighbors[i];
                        // Already-reached neighbors are skipped as starting points. In practice
                        // only the first non-null neighbor starts a search, because the loop
                        // breaks after one pass.
                        if (neighbor == Entity.Null || neighborEntities[neighbor])
                        {
                            continue;
                        }

                        // Marking the start as visited stops the search from expanding it again.
                        visitedEntities[neighbor] = 0;

                        // The indexer requires every neighbor to have a buffer.
                        DynamicBuffer<StationModuleBufferElement> neighborNeighbors = neighborsForEachEntity[neighbor];
                        
                        for (int j = 0; j < neighborNeighbors.Length; j++)
                        {
                            Entity n = neighborNeighbors[j];
                            if (n == Entity.Null || n == originalEntity)
                            {
                                continue;
                            }

                            if (originalEntityIsUnderConstruction || !constructionDataForEachEntity.HasComponent(n))
                            {
                                remainingUnvisitedEntities.Add(n);
                            }
                        }
                        
                        while (remainingUnvisitedEntities.Length > 0)
                        {
                            // Popping from the end makes the list a stack, so the search is
                            // depth-first.
                            Entity current = remainingUnvisitedEntities[^1];
                            remainingUnvisitedEntities.RemoveAt(remainingUnvisitedEntities.Length - 1);

                            visitedEntities[current] = 0;

                            if (neighborEntities.ContainsKey(current))
                            {
                                // We found a neighbor from an alternate path! Keep searching from it;
                                // every neighbor must be reached from the first one.
                                neighborEntities[neighbor] = true;
                                neighborEntities[current] = true;
                            }
                            
                            DynamicBuffer<StationModuleBufferElement> currentNeighbors = neighborsForEachEntity[current];
                            
                            for (int j = 0; j < currentNeighbors.Length; j++)
                            {
                                Entity n = currentNeighbors[j];
                                
                                // The original module is excluded, so only paths that avoid it
                                // count.
                                if (n == Entity.Null || n == originalEntity || visitedEntities.ContainsKey(n))
                                {
                                    continue;
                                }

                                if (originalEntityIsUnderConstruction || !constructionDataForEachEntity.HasComponent(n))
                                {
                                    remainingUnvisitedEntities.Add(n);
                                }
                            }
                        }
                        
                        remainingUnvisitedEntities.Clear();
                        visitedEntities.Clear();
                        // One search is enough. For neighbors A, B and C, if the search from A
                        // reaches B and C, all three are true. If C connects only through this
                        // module, C stays false and the result is false.
                        break;
                    }

                    remainingUnvisitedEntities.Dispose();
                    visitedEntities.Dispose();

                    // A true value for every neighbor means the remaining structure stays
                    // connected.
                    NativeArray<bool> values = neighborEntities.GetValueArray(Allocator.TempJob);
                    var allTrueFlag = true;
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (!values[i])
                        {
                            allTrueFlag = false;
                            break;
                        }
                    }
                    
                    values.Dispose();
                    neighborEntities.Dispose();

                    return allTrueFlag;
            }
        }
    }
}
