/*
 * Singleton holding one unsigned count of enabled docking ports.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct StationSurveySingleton : IComponentData
    {
        public uint EnabledDockingPortCount;
    }
}
