/*
 * Buffer element holding one neighbouring module entity, as written by
 * StationModuleEntityConnectionsJob. Implicit conversions let slots be read and written as
 * entities, and a default slot holds Entity.Null. Equals compares only the entity.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct StationModuleBufferElement : IBufferElementData
    {
        public Entity Value;

        public static implicit operator Entity(StationModuleBufferElement element) => element.Value;

        public static implicit operator StationModuleBufferElement(Entity entity) => new StationModuleBufferElement { Value = entity };

        public override bool Equals(object obj) => obj is StationModuleBufferElement other && Value == other.Value;

        public override int GetHashCode() => Value.GetHashCode();
    }
}
