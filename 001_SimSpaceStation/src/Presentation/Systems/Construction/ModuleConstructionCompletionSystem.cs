/*
 * Lets each station module finish construction once its end time has come, by removing its
 * StationModuleConstructionData component. Each update, the system gives the job a new command
 * buffer from the post-presentation buffer system and the current presentation time. The job runs
 * only on entities that have both StationModuleData and the construction component.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Systems.EntityCommandBufferSystems;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Construction
{
    [CreateAssetMenu(menuName = "Systems/Construction/ModuleConstructionCompletionSystem",
        fileName = nameof(ModuleConstructionCompletionSystem))]
    public sealed class ModuleConstructionCompletionSystemReference : ISystemTypeReference<ModuleConstructionCompletionSystem>
    {
    }

    /// <summary>
    /// Ends the construction of each module whose construction end time has passed, making it operational.
    /// </summary>
    public partial struct ModuleConstructionCompletionSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Chaining onto state.Dependency makes this job run after the jobs already scheduled
            // on this state. The removals are only recorded here; they take effect when the
            // post-presentation buffer system plays the buffer back.
            state.Dependency = new ModuleConstructionCompletionJob
            {
                Ecb = SystemAPI.GetSingleton<EntityCommandBufferSystemSingleton<PostPresentationEntityCommandBufferSystem>>()
                    .CreateCommandBuffer(state.WorldUnmanaged),
                Now = TimeUtil.PresentationTime
            }.Schedule(state.Dependency);
        }
    }

    [WithAll(typeof(StationModuleData))]
    public partial struct ModuleConstructionCompletionJob : IJobEntity
    {
        public EntityCommandBuffer Ecb;
        public float Now;

        private void Execute(Entity entity, in StationModuleConstructionData constructionData)
        {
            // The test uses <=, so an end time equal to Now counts as finished. For example, start
            // 10 and duration 5 give an end time of 15, and the module finishes once Now reaches
            // 15.
            if (constructionData.ConstructionEndTime <= Now)
            {
                Ecb.RemoveComponent<StationModuleConstructionData>(entity);
            }
        }
    }
}
