/*
 * ECS component holding an integer Id for an atmosphere island.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Atmosphere
{
    public struct AtmosphereIslandData : IComponentData
    {
        public int Id;
    }
}
