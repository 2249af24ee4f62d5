/*
 * Creates one FundsSingleton entity when the system is created and destroys it when the system is
 * destroyed, and does no work per update. The ScriptableObject reference class lets this system
 * type be selected as an asset through the Unity create menu.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems
{
    [CreateAssetMenu(
        menuName = "Systems/FundsSingletonSystem",
        fileName = "FundsSingletonSystem")]
    public class FundsSingletonSystemReference : ISystemTypeReference<FundsSingletonSystem>
    {
    }

    [BurstCompile]
    public partial struct FundsSingletonSystem : ISystem
    {
        private Entity _fundsSingletonEntity;

        public void OnCreate(
            ref SystemState state)
        {
            _fundsSingletonEntity = state.EntityManager.CreateSingleton<FundsSingleton>(
                nameof(FundsSingleton));
        }

        public void OnDestroy(
            ref SystemState state)
        {
            // Destruction is skipped if the stored entity is still Entity.Null, the field's
            // default value.
            if (_fundsSingletonEntity != Entity.Null)
            {
                state.EntityManager.DestroyEntity(_fundsSingletonEntity);
            }
        }

        public void OnUpdate(
            ref SystemState state)
        {
        }
    }
}
