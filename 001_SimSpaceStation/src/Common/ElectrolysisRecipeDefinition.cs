/*
 * Defines the electrolysis recipe asset. Its three non-negative per-second rates, set in the
 * inspector, are copied unchanged into an ElectrolysisRecipeParams component on the recipe entity.
 * Two of them are also reported to the UI inspector as inflows.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Recipes/Electrolysis", fileName = "ElectrolysisRecipe")]
    public sealed class ElectrolysisRecipeDefinition : RecipeDefinition
    {
        public override IEnumerable<ComponentType> ModuleComponentTypes => new ComponentType[] { typeof(ElectrolysisRecipeData) };

        /// <summary>
        /// Min(0) clamps only values entered through the inspector.
        /// </summary>
        [SerializeField, Min(0)] private float _energyUsedPerSecond;
        [SerializeField, Min(0)] private float _maxWaterUsedPerSecond;
        [SerializeField, Min(0)] private float _maxO2ProducedPerSecond;

        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity) =>
            entityManager.AddComponentData(recipeEntity, new ElectrolysisRecipeParams
            {
                EnergyUsedPerSecond = _energyUsedPerSecond,
                MaxWaterUsedPerSecond = _maxWaterUsedPerSecond,
                MaxO2ProducedPerSecond = _maxO2ProducedPerSecond,
            });

        /// <summary>
        /// Yields two entries, energy in and liquid water in. The O2 rate is baked into the params
        /// but is not part of this list.
        /// </summary>
        public override IEnumerable<RecipeAdvertisedRateElement> GetAdvertisedRates()
        {
            yield return new RecipeAdvertisedRateElement
            {
                Resource = Resource.Energy, Direction = ResourceDirection.In, RatePerSecond = _energyUsedPerSecond,
            };

            yield return new RecipeAdvertisedRateElement
            {
                Resource = Resource.LiquidWater, Direction = ResourceDirection.In, RatePerSecond = _maxWaterUsedPerSecond,
            };
        }
    }
}
