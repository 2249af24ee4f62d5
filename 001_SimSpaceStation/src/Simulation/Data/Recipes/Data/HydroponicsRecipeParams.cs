/*
 * Hydroponics rates per second (energy used, maximum CO2-to-O2 conversion, maximum water used),
 * plus an empty tag component.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct HydroponicsRecipeParams : IComponentData
    {
        public float EnergyUsedPerSecond;
        public float MaxCo2ToO2ConversionPerSecond;
        public float MaxWaterUsedPerSecond;
    }

    public struct HydroponicsRecipeData : IComponentData
    {
    }
}
