/*
 * Empty tag component marking an entity for the debug recipe.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct DebugRecipeData : IComponentData
    {
    }
}
