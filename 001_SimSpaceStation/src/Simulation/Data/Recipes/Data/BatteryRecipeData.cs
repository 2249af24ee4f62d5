/*
 * State for a battery recipe, keeping the previous charge amount as a float.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct BatteryRecipeData : IComponentData
    {
        public float PreviousChargeAmount;
    }
}
