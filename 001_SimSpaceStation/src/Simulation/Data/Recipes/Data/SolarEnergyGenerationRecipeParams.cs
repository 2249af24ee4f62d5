/*
 * Solar generation setting, energy generated per second, plus an empty tag component.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct SolarEnergyGenerationRecipeParams : IComponentData
    {
        public float EnergyGeneratedPerSecond;
    }

    public struct SolarEnergyGenerationRecipeData : IComponentData
    {
    }
}
