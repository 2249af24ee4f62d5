/*
 * ECS component holding one float heat capacity value.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Heat
{
    public struct HeatCapacityData : IComponentData
    {
        public float Value;
    }
}
