/*
 * Config component holding one factor that converts waste energy to heat.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    public struct WasteEnergyToHeatConfig : IComponentData
    {
        public float HeatGeneratedPerWasteEnergy;
    }
}
