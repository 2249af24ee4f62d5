/*
 * Defines the solar generation recipe asset. A single energy output per second is copied into a
 * SolarEnergyGenerationRecipeParams component on the recipe entity and reported to the UI
 * inspector as an outflow.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Recipes/Solar Energy Generation", fileName = "SolarEnergyGenerationRecipe")]
    public sealed class SolarEnergyGenerationRecipeDefinition : RecipeDefinition
    {
        public override IEnumerable<ComponentType> ModuleComponentTypes => new ComponentType[] { typeof(SolarEnergyGenerationRecipeData) };

        [SerializeField, Min(0)] private float _energyGeneratedPerSecond;

        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity) =>
            entityManager.AddComponentData(recipeEntity, new SolarEnergyGenerationRecipeParams
            {
                EnergyGeneratedPerSecond = _energyGeneratedPerSecond,
            });

        public override IEnumerable<RecipeAdvertisedRateElement> GetAdvertisedRates()
        {
            // Unlike the other energy entries, which are inflows, solar lists energy with
            // direction Out.
            yield return new RecipeAdvertisedRateElement { Resource = Resource.Energy, Direction = ResourceDirection.Out, RatePerSecond = _energyGeneratedPerSecond };
        }
    }
}
