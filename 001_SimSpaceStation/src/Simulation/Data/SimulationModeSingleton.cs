/*
 * Singleton holding whether the station is in Build or Play mode.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct SimulationModeSingleton : IComponentData
    {
        public StationMode Mode;
    }
}
