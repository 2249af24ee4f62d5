/*
 * Science recipe settings per second: energy used, heat generated, and currency gained as an
 * unsigned integer.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct SimpleScienceRecipeParams : IComponentData
    {
        public float EnergyUsedPerSecond;
        public float HeatGeneratedPerSecond;
        public uint CurrencyGainedPerSecond;
    }
}
