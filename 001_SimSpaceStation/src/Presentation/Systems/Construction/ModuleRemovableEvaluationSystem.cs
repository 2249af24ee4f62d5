/*
 * Schedules a removal-state evaluation job over station modules, but only in Build mode and only
 * when a static flag is set. The flag is set when the type loads, when the system is created and
 * by ScheduleRemovalStateEvaluation. OnUpdate clears the flag before scheduling, so later frames
 * skip the work until the next request.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.DOTS.MonoBehaviours;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Construction
{
    [CreateAssetMenu(menuName = "Systems/Construction/ModuleRemovableEvaluationSystem", fileName = "ModuleRemovableEvaluationSystem")]
    public sealed class ModuleRemovableEvaluationSystemReference : ISystemTypeReference<ModuleRemovableEvaluationSystem>{}
    
    public partial struct ModuleRemovableEvaluationSystem : ISystem
    {
        #region Static logic
        /// <summary>
        /// Static, so every world running this system shares it; any caller may set it, and only
        /// OnUpdate clears it.
        /// </summary>
        private static bool _shouldEvaluateRemovalState;

        [Preserve]
        static ModuleRemovableEvaluationSystem()
        {
            _shouldEvaluateRemovalState = true;
        }

        /// <summary>
        /// Update removal states on the next frame
        /// </summary>
        public static void ScheduleRemovalStateEvaluation()
        {
            _shouldEvaluateRemovalState = true;
        }
        #endregion
        
        #region System Lifecycle Logic
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<SimulationModeSingleton>();
            _shouldEvaluateRemovalState = true;
        }
        
        public void OnUpdate(ref SystemState state)
        {
            var stationMode = SystemAPI.GetSingleton<SimulationModeSingleton>().Mode;
            // Outside Build mode the flag is left set, so a pending request runs once Build mode
            // is entered.
            if (stationMode != StationMode.Build)
            {
                return;
            }
            
            if (!_shouldEvaluateRemovalState)
            {
                return;
            }
            // Cleared before scheduling, so several requests in one frame lead to a single
            // evaluation.
            _shouldEvaluateRemovalState = false;
            
            Debug.Log("Removal state will be evaluated this frame.");

            var evaluationJob = new ModuleRemovableEvaluationJob
            {
                NeighborsForEachEntity = SystemAPI.GetBufferLookup<StationModuleBufferElement>(true),
                ConstructionDataForEachEntity = SystemAPI.GetComponentLookup<StationModuleConstructionData>(true)
            };
                
            // Both lookups are requested read-only, which lets the job be scheduled in parallel.
            state.Dependency = evaluationJob.ScheduleParallel(state.Dependency);
        }
        #endregion 
    }
}
