/*
 * Schedules ModuleConstructionTimeEvaluationJob only while the station is in build mode. The job
 * gets read-only neighbor buffers, writable construction data, a command buffer and the
 * presentation clock.
 */
using Dorredor.DOTS.Data;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Systems.EntityCommandBufferSystems;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Construction
{
    /// <summary>
    /// This empty asset type adds a Create menu entry, and its generic argument names the system it
    /// refers to.
    /// </summary>
    [CreateAssetMenu(menuName = "Systems/Construction/ModuleConstructionTimeEvaluationSystem", fileName = "ModuleConstructionTimeEvaluationSystem")]
    public sealed class ModuleConstructionTimeEvaluationSystemReference : ISystemTypeReference<ModuleConstructionTimeEvaluationSystem>
    {
        
    }

    public partial struct ModuleConstructionTimeEvaluationSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // The system does not update until the singleton exists, so GetSingleton in OnUpdate
            // cannot fail because it is missing.
            state.RequireForUpdate<SimulationModeSingleton>();
        }
        
        public void OnUpdate(ref SystemState state)
        {
            if (SystemAPI.GetSingleton<SimulationModeSingleton>().Mode != StationMode.Build)
            {
               return;
            }
            // The job records structural changes here, and they are applied only when the
            // post-presentation command buffer system plays back, not during this update.
            var ecb = SystemAPI.GetSingleton<EntityCommandBufferSystemSingleton<PostPresentationEntityCommandBufferSystem>>().CreateCommandBuffer(state.WorldUnmanaged);
            new ModuleConstructionTimeEvaluationJob
            {
                NeighborsForEachEntity = SystemAPI.GetBufferLookup<StationModuleBufferElement>(isReadOnly: true),
                ConstructionDataForEachEntity = SystemAPI.GetComponentLookup<StationModuleConstructionData>(),
                Ecb = ecb,
                Now = TimeUtil.PresentationTime
            }.Schedule();
        }
    }
}
