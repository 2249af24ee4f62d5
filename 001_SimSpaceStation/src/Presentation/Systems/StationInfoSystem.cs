/*
 * Keeps a singleton entity holding the station's enabled docking port count. The singleton and a
 * one-element persistent results array are created once. Each update zeroes the result and runs
 * DockingPortCounterJob with read-only module archetype lookups and the array. It then waits for
 * the job and copies the count into the singleton. OnDestroy frees the array and the singleton
 * entity.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems
{
    /// <summary>
    /// Lets this system be referenced from a ScriptableObject asset created through the editor's
    /// create menu.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(StationInfoSystem), menuName = "Systems/StationInfoSystem")]
    public sealed class StationInfoSystemReference : ISystemTypeReference<StationInfoSystem>
    {
    }

    public partial struct StationInfoSystem : ISystem
    {
        public struct SurveyResultData
        {
            public uint EnabledDockingPortCount;
        }

        /// <summary>
        /// A NativeArray lets the scheduled job write its totals where the system can read them
        /// after the job completes.
        /// </summary>
        NativeArray<SurveyResultData> _surveyResults;
        Entity _stationSurveySingletonEntity;

        public void OnCreate(ref SystemState state)
        {
            _surveyResults = new NativeArray<SurveyResultData>(1, Allocator.Persistent);
            _stationSurveySingletonEntity = state.EntityManager.CreateSingleton<StationSurveySingleton>("StationSurveySingleton");
        }

        public void OnUpdate(ref SystemState state)
        {
            // When changing this function update the surveyResult fields that need updating

            // Zero all the surveyResult fields that need updating
            SurveyResultData surveyResult = new SurveyResultData();
            // The reset must happen before scheduling, or the count from the previous update would
            // carry over.
            _surveyResults[0] = surveyResult;

            // survey all the stations port counters
            state.Dependency = new DockingPortCounterJob()
            {
                ArchetypeLookup = state.GetComponentLookup<ModuleArchetypeData>(true),
                SurveyResults = _surveyResults
            }.Schedule(state.Dependency);

            // And update the singleton with the final count totals
            state.Dependency.Complete();

            // This read is only valid because of the Complete call above, which forces the job to
            // finish on the main thread during this update.
            SystemAPI.SetSingleton(new StationSurveySingleton()
            {
                EnabledDockingPortCount = _surveyResults[0].EnabledDockingPortCount
            });
        }

        public void OnDestroy(ref SystemState state)
        {
            _surveyResults.Dispose();
            // The handle is reset to Entity.Null after destruction, so a second pass through here
            // does not destroy it again.
            if (_stationSurveySingletonEntity != Entity.Null)
            {
                state.EntityManager.DestroyEntity(_stationSurveySingletonEntity);
                _stationSurveySingletonEntity = Entity.Null;
            }
        }
    }
}
