/*
 * Config component holding a single heat spread scale.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    public struct SpreadHeatConfig : IComponentData
    {
        public float SpreadScale;
    }
}
