/*
 * Empty tag component marking an entity as a recipe.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes
{
    public struct RecipeTag : IComponentData
    {
    }
}
