/*
 * Owns one entity holding the resource promise collection buffer and a launch order id buffer,
 * created on system start and destroyed on teardown. Each update rebuilds the promise collection
 * by scheduling three jobs in order: clear, populate, then sort, all sharing one buffer lookup and
 * chained through the system dependency.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;

using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources {
    [CreateAssetMenu(
        menuName = "Systems/" + nameof(Resources) + "/" + nameof(ResourcePromiseCollectorSystem),
        fileName = nameof(ResourcePromiseCollectorSystem)
    )]
    public sealed class ResourcePromiseCollectorSystemReference : ISystemTypeReference<ResourcePromiseCollectorSystem> {
    }

    [UpdateInGroup(typeof(ResourceSimulationGroup))]
    [BurstCompile]
    public partial struct ResourcePromiseCollectorSystem : ISystem {
        /// <summary>
        /// Set in OnCreate and read by every job scheduled in OnUpdate to reach the collection
        /// buffer.
        /// </summary>
        private Entity _resourcePromiseCollectionSingleton;

        [BurstCompile]
        public void OnCreate(ref SystemState state) {
            // This entity persists for the lifetime of the system.
            _resourcePromiseCollectionSingleton = state.EntityManager.CreateEntity();
            state.EntityManager.SetName(
                _resourcePromiseCollectionSingleton,
                "ResourcePromiseCollectionSingleton"
            );
            state.EntityManager.AddBuffer<ResourcePromiseCollectionSingletonElement>(
                _resourcePromiseCollectionSingleton
            );
            state.EntityManager.AddBuffer<NextLaunchOrderIdCollectionSingletonElement>(
                _resourcePromiseCollectionSingleton
            );
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state) {
            state.EntityManager.DestroyEntity(_resourcePromiseCollectionSingleton);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state) {
            // One lookup is fetched per update and handed to all three jobs; sharing it works
            // because each job runs only after the previous one finishes.
            BufferLookup<ResourcePromiseCollectionSingletonElement> resourcePromiseCollectionBufferLookup =
                SystemAPI.GetBufferLookup<ResourcePromiseCollectionSingletonElement>();

            state.Dependency = new ClearResourcePromiseCollectionJob {
                Singleton = _resourcePromiseCollectionSingleton,
                CollectionLookup = resourcePromiseCollectionBufferLookup,
            }.Schedule(state.Dependency);

            // Scheduled on the clear job's handle, so it always starts from an empty buffer rather
            // than adding to last update's entries.
            state.Dependency = new PopulateResourcePromiseCollectionJob {
                Singleton = _resourcePromiseCollectionSingleton,
                CollectionLookup = resourcePromiseCollectionBufferLookup,
            }.Schedule(state.Dependency);

            // Runs after populating so the sort sees the full set; the final handle goes back into
            // state.Dependency for later systems.
            state.Dependency = new SortResourcePromiseCollectionJob {
                Singleton = _resourcePromiseCollectionSingleton,
                CollectionLookup = resourcePromiseCollectionBufferLookup,
            }.Schedule(state.Dependency);
        }
    }
}
