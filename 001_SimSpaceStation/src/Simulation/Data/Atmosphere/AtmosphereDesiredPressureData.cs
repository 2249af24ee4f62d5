/*
 * ECS component holding one float desired pressure, set through the constructor or the field.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Atmosphere
{
    public struct AtmosphereDesiredPressureData : IComponentData
    {
        public float Value;

        public AtmosphereDesiredPressureData(float value)
        {
            Value = value;
        }
    }
}
