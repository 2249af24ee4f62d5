/*
 * ECS component holding a desired gas mix as an AtmosphereData, set through the constructor or the
 * field.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Atmosphere
{
    public struct AtmosphereDesiredGasMixData : IComponentData
    {
        public AtmosphereData Value;

        public AtmosphereDesiredGasMixData(AtmosphereData value)
        {
            Value = value;
        }
    }
}
