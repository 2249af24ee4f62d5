/*
 * Passive radiator setting, heat radiated per second, plus an empty tag component.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct PassiveHeatRadiatorRecipeParams : IComponentData
    {
        public float HeatRadiatedPerSecond;
    }

    public struct PassiveHeatRadiatorRecipeData : IComponentData
    {
    }
}
