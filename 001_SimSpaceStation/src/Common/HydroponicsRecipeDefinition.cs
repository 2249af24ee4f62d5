/*
 * Defines the hydroponics recipe asset. An energy use, a maximum CO2-to-O2 conversion rate and a
 * maximum water use, all per second and non-negative, are copied into a HydroponicsRecipeParams
 * component on the recipe entity. Energy and water are also reported to the UI inspector as
 * inflows.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Recipes/Hydroponics", fileName = "HydroponicsRecipe")]
    public sealed class HydroponicsRecipeDefinition : RecipeDefinition
    {
        public override IEnumerable<ComponentType> ModuleComponentTypes => new ComponentType[] { typeof(HydroponicsRecipeData) };

        [SerializeField, Min(0)] private float _energyUsedPerSecond;
        [SerializeField, Min(0)] private float _maxCo2ToO2ConversionPerSecond;
        [SerializeField, Min(0)] private float _maxWaterUsedPerSecond;

        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity) =>
            entityManager.AddComponentData(recipeEntity, new HydroponicsRecipeParams
            {
                EnergyUsedPerSecond = _energyUsedPerSecond,
                MaxCo2ToO2ConversionPerSecond = _maxCo2ToO2ConversionPerSecond,
                MaxWaterUsedPerSecond = _maxWaterUsedPerSecond,
            });

        /// <summary>
        /// Yields two entries, energy in and liquid water in. The CO2-to-O2 conversion rate is
        /// baked but is not part of this list.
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
