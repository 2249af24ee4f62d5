/*
 * Declares a debug module recipe that asks its host prefab for two segment components,
 * DebugRecipeData and DebugCommandData, and bakes nothing onto the recipe entity. Advertised rates
 * stay at the base class's empty default.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Recipes/Debug", fileName = "DebugRecipe")]
    public sealed class DebugRecipeDefinition : RecipeDefinition
    {
        public override IEnumerable<ComponentType> ModuleComponentTypes =>
            new ComponentType[] { typeof(DebugRecipeData), typeof(DebugCommandData) };

        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity)
        {
            // Marker-only module; no recipe parameters to bake.
        }
    }
}
