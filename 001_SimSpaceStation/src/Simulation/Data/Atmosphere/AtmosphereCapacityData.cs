/*
 * ECS component holding one float atmosphere capacity value.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Atmosphere
{
    public struct AtmosphereCapacityData : IComponentData
    {
        public float Value;
    }
}
