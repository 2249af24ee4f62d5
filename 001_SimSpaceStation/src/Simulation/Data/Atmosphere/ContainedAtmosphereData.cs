/*
 * ECS component holding the gas amounts an entity contains as one AtmosphereData value.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Atmosphere
{
    public struct ContainedAtmosphereData : IComponentData
    {
        public AtmosphereData Value;

        public ContainedAtmosphereData(AtmosphereData value)
        {
            Value = value;
        }
    }
}
