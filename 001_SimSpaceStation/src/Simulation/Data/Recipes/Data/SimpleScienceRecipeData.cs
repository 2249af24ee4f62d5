/*
 * State for a science recipe, accumulating science time as a float.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct SimpleScienceRecipeData : IComponentData
    {
        public float AccumulatedScienceTime;
    }
}
