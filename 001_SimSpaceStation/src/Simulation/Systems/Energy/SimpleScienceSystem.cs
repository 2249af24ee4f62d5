/*
 * Pairs a menu-creatable asset type with a science system that, on each update, schedules a
 * single-threaded job. The job receives the cached funds singleton entity, a writable funds
 * lookup, the fixed time step and a read-only lookup of recipe parameters.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    [CreateAssetMenu(menuName = "Systems/SimpleScienceSystem", fileName = "SimpleScienceSystem")]
    public sealed class SimpleScienceSystemReference : ISystemTypeReference<SimpleScienceSystem>
    {
    }

    [BurstCompile]
    public partial struct SimpleScienceSystem : ISystem
    {
        /// <summary>
        /// Resolved once in OnCreate and reused on every update, so this assumes the funds entity
        /// is never replaced.
        /// </summary>
        private Entity _fundsSingletonEntity;

        public void OnCreate(ref SystemState state)
        {
            // GetSingletonEntity throws unless exactly one entity matches. IncludeSystems lets the
            // query also match entities that belong to systems.
            _fundsSingletonEntity = SystemAPI.QueryBuilder()
                .WithAll<FundsSingleton>().WithOptions(EntityQueryOptions.IncludeSystems)
                .Build()
                .GetSingletonEntity();
        }

        public void OnUpdate(ref SystemState state)
        {
            // Schedule, not ScheduleParallel, so a single thread writes the one funds entity
            // through the lookup. The job is chained on the existing dependency.
            state.Dependency = new SimpleScienceJob
            {
                FundsSingletonEntity = _fundsSingletonEntity,
                FundsLookup = SystemAPI.GetComponentLookup<FundsSingleton>(),
                Dt = TimeUtil.FixedDeltaTime,
                RecipeParamsLookup = SystemAPI.GetComponentLookup<SimpleScienceRecipeParams>(true),
            }.Schedule(state.Dependency);
        }
    }
}
