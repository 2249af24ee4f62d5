/*
 * Defines the passive heat radiator recipe asset. A single heat rate per second is copied into a
 * PassiveHeatRadiatorRecipeParams component on the recipe entity and reported to the UI inspector.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Recipes/Passive Heat Radiator", fileName = "PassiveHeatRadiatorRecipe")]
    public sealed class PassiveHeatRadiatorRecipeDefinition : RecipeDefinition
    {
        public override IEnumerable<ComponentType> ModuleComponentTypes => new ComponentType[] { typeof(PassiveHeatRadiatorRecipeData) };

        [SerializeField, Min(0)] private float _heatRadiatedPerSecond;

        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity) =>
            entityManager.AddComponentData(recipeEntity, new PassiveHeatRadiatorRecipeParams
            {
                HeatRadiatedPerSecond = _heatRadiatedPerSecond,
            });


        public override IEnumerable<RecipeAdvertisedRateElement> GetAdvertisedRates()
        {
            // Heat is listed with direction In, so the inspector shows the radiator as taking heat
            // at the authored rate, the opposite direction to heat-producing recipes.
            yield return new RecipeAdvertisedRateElement { Resource = Resource.Heat, Direction = ResourceDirection.In, RatePerSecond = _heatRadiatedPerSecond };
        }
    }
}
