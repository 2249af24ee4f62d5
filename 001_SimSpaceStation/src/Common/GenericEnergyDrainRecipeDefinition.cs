/*
 * Defines a generic energy-drain recipe asset. An energy draw and a heat output per second are
 * copied into a GenericEnergyDrainRecipeParams component on the recipe entity, and the same two
 * values are reported to the UI inspector.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Recipes/Generic Energy Drain", fileName = "GenericEnergyDrainRecipe")]
    public sealed class GenericEnergyDrainRecipeDefinition : RecipeDefinition
    {
        public override IEnumerable<ComponentType> ModuleComponentTypes => new ComponentType[] { typeof(GenericEnergyDrainRecipeData) };

        [SerializeField, Min(0)] private float _energyUsedPerSecond;
        [SerializeField, Min(0)] private float _heatGeneratedPerSecond;

        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity) =>
            entityManager.AddComponentData(recipeEntity, new GenericEnergyDrainRecipeParams
            {
                EnergyUsedPerSecond = _energyUsedPerSecond,
                HeatGeneratedPerSecond = _heatGeneratedPerSecond,
            });

        /// <summary>
        /// Yields energy as an inflow and heat as an outflow, taken from the same fields that
        /// BakeRecipeParams copies, so the inspector figures match the baked values.
        /// </summary>
        public override IEnumerable<RecipeAdvertisedRateElement> GetAdvertisedRates()
        {
            yield return new RecipeAdvertisedRateElement
            {
                Resource = Resource.Energy, Direction = ResourceDirection.In, RatePerSecond = _energyUsedPerSecond,
            };

            // Heat is an outflow here, unlike the passive radiator, which lists heat as an inflow.
            yield return new RecipeAdvertisedRateElement { Resource = Resource.Heat, Direction = ResourceDirection.Out, RatePerSecond = _heatGeneratedPerSecond };
        }
    }
}
