/*
 * Each update, schedules a job that fills a persistent list of energy overview entries, and
 * exposes the system through static members so code outside the ECS world can read that list.
 * Instance returns default until OnCreate has run. OnDestroy disposes the list and resets the
 * statics.
 */
using Unity.Entities;
using Unity.Collections;
using Dorredor.DOTS.Systems;
using Dorredor.DOTS.Utils;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Energy
{
    public partial struct EnergyOverviewPresentationSystem : ISystem
    {
        /// <summary>
        /// Set in OnCreate and cleared in OnDestroy. While false, Instance yields a default struct.
        /// </summary>
        private static bool _isCreated;
        /// <summary>
        /// ISystem is a struct, so this field holds a copy of the system. The NativeList inside the
        /// copy still points at the same list storage.
        /// </summary>
        private static EnergyOverviewPresentationSystem _instance;

        public static EnergyOverviewPresentationSystem Instance => _isCreated ? _instance : default;
        public static bool IsCreated => _isCreated;
        
        private NativeList<EnergyOverviewEntry> _energyOverviewEntries;
        /// <summary>
        /// Read-only interface view that external readers use to get at this frame's entries.
        /// </summary>
        public INativeList<EnergyOverviewEntry> EnergyOverviewEntries => _energyOverviewEntries;
        
        private EntityQuery _managedMonoBehaviourUpdateQuery;

        public void OnCreate(ref SystemState state)
        {
            // Persistent allocation outlives any single frame, so OnDestroy must dispose it.
            _energyOverviewEntries = new NativeList<EnergyOverviewEntry>(Allocator.Persistent);
            _managedMonoBehaviourUpdateQuery = state.GetManagedMonoBehaviourUpdateQuery();
            
            _instance = this;
            _isCreated = true;
        }
        
        public void OnUpdate(ref SystemState state)
        {
            // Refreshes the static copy so it matches the system's current field values.
            _instance = this;
            // Cleared before the job runs, so the list holds only entries written during this
            // update.
            _energyOverviewEntries.Clear();
            
            state.Dependency = new EnergyOverviewPresentationJob
            {
                EnergyOverviewEntries = _energyOverviewEntries,
                FixedDeltaTime = TimeUtil.FixedDeltaTime
            }.Schedule(state.Dependency);
            
            // The job handle and the query from OnCreate are passed together to this helper.
            state.Dependency.CompleteBeforeManagedMonoBehaviourUpdates(_managedMonoBehaviourUpdateQuery);
        }
        
        public void OnDestroy(ref SystemState state)
        {
            _energyOverviewEntries.Dispose();
            _instance = default;
            _isCreated = false;
        }
    }
}
