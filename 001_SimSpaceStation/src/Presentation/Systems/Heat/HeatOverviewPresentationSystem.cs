/*
 * Burst-compiled ECS system that, on each update, clears a persistent native list and schedules
 * HeatOverviewPresentationJob to fill it using the fixed delta time. It then completes that job
 * before managed MonoBehaviour updates run. A static copy of the struct is published through
 * Instance once OnCreate has run. OnDestroy disposes the list and resets the static state, so
 * Instance throws again afterwards.
 */
using System;
using Dorredor.DOTS.Systems;
using Dorredor.DOTS.Utils;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Heat
{
    [BurstCompile]
    public partial struct HeatOverviewPresentationSystem : ISystem
    {
        /// <summary>
        /// Static state lets managed code reach this unmanaged system; because the system is a
        /// struct, _instance is a copy that shares the same native list handle.
        /// </summary>
        private static bool                             _isCreated;
        private static HeatOverviewPresentationSystem   _instance;

        public  static bool                          IsCreated => _isCreated;
        /// <summary>
        /// Throws both before OnCreate and after OnDestroy, since _isCreated is false in both
        /// cases.
        /// </summary>
        public  static HeatOverviewPresentationSystem Instance => !_isCreated 
            ? throw new Exception ("Heat overview presentation system is not created.") 
            : _instance;

        private NativeList <HeatOverviewEntry> _heatOverviewEntries;
        private EntityQuery                    _managedMonoBehaviourUpdateQuery;

        public INativeList<HeatOverviewEntry>  HeatOverviewEntries => _heatOverviewEntries;

        [BurstCompile]
        public void OnCreate (ref SystemState state)
        {
            _heatOverviewEntries = new NativeList <HeatOverviewEntry> (Allocator.Persistent);
            _managedMonoBehaviourUpdateQuery = state.GetManagedMonoBehaviourUpdateQuery ();

            _instance   = this;
            _isCreated  = true;
        }

        [BurstCompile]
        public void OnUpdate (ref SystemState state)
        {
            // Re-storing the copy on every update keeps the static snapshot in step with this
            // struct's current field values.
            _instance = this;

            // Clearing before scheduling makes the job start from an empty list each update;
            // without it, entries from earlier updates would pile up.
            _heatOverviewEntries.Clear ();

            state.Dependency = new HeatOverviewPresentationJob ()
                {
                    HeatOverviewEntries = _heatOverviewEntries,
                    FixedDeltaTime      = TimeUtil.FixedDeltaTime
                }
                .ScheduleByRef (state.Dependency);

            // Ensure jobs are completed before calling any managed updates
            // ReSharper disable once Unity.Entities.HasIncompleteDependenclyBeforeManagedAccess
            state.Dependency.CompleteBeforeManagedMonoBehaviourUpdates (_managedMonoBehaviourUpdateQuery);
        }

        [BurstCompile]
        public void OnDestroy (ref SystemState state)
        {
            // The list uses Allocator.Persistent, so it must be freed here, and Instance must no
            // longer hand out the disposed handle.
            _heatOverviewEntries.Dispose ();

            _instance   = default;
            _isCreated  = false;
        }
    }
}
