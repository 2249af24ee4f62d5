/*
 * ECS component holding the heat amount an entity contains.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Heat
{
    public struct ContainedHeatData : IComponentData
    {
        public float Value;

        public ContainedHeatData(float value)
        {
            Value = value;
        }
    }
}
