/*
 * Electrolysis rates per second (energy used, maximum water used, maximum O2 produced), plus an
 * empty tag component.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct ElectrolysisRecipeParams : IComponentData
    {
        public float EnergyUsedPerSecond;
        public float MaxWaterUsedPerSecond;
        public float MaxO2ProducedPerSecond;
    }

    public struct ElectrolysisRecipeData : IComponentData
    {
    }
}
