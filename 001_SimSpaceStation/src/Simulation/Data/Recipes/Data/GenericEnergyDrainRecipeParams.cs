/*
 * Energy-drain recipe settings, energy used and heat generated per second, plus an empty tag
 * component.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct GenericEnergyDrainRecipeParams : IComponentData
    {
        public float EnergyUsedPerSecond;
        public float HeatGeneratedPerSecond;
    }

    public struct GenericEnergyDrainRecipeData : IComponentData
    {
    }
}
