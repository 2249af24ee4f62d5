/*
 * While the station is in build mode, schedules a job that gets read-write access to the module
 * neighbor buffers. It also gets a command buffer whose commands are played back by the
 * post-presentation entity command buffer system. The asset menu entry creates a reference to the
 * system type.
 */
using Dorredor.DOTS.Data;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Systems.EntityCommandBufferSystems;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Construction
{
    [CreateAssetMenu(menuName = "Systems/Construction/StationModuleEntityConnectionsSystem", 
                              fileName = nameof(StationModuleEntityConnectionsSystem))]
    public sealed class StationModuleEntityConnectionsSystemReference : ISystemTypeReference<StationModuleEntityConnectionsSystem>
    {
    }

    public partial struct StationModuleEntityConnectionsSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // OnUpdate is skipped until the singleton exists, so GetSingleton below does not fail.
            state.RequireForUpdate<SimulationModeSingleton>();
        }

        public void OnUpdate(ref SystemState state)
        {
            // In any other mode, no job is scheduled this frame.
            if (SystemAPI.GetSingleton<SimulationModeSingleton>().Mode != StationMode.Build)
            {
                return;
            }
            
            EntityCommandBufferSystemSingleton<PostPresentationEntityCommandBufferSystem> ecb = 
                SystemAPI.GetSingleton<EntityCommandBufferSystemSingleton<PostPresentationEntityCommandBufferSystem>>();
            
            // Passing false requests a writable lookup. Chaining on state.Dependency orders the
            // job after earlier jobs that touch the same data.
            state.Dependency = new StationModuleEntityConnectionsJob
                {
                    NeighborsForEachEntity = SystemAPI.GetBufferLookup<StationModuleBufferElement>(false),
                    Ecb = ecb.CreateCommandBuffer(state.WorldUnmanaged)
                }
                .Schedule(state.Dependency);
        }
    }
}
