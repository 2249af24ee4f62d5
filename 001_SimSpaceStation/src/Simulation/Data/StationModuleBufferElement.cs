using System;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct StationModuleBufferElement : IBufferElementData, IEquatable<StationModuleBufferElement>
    {
        public Entity Value;

        public static implicit operator Entity(StationModuleBufferElement element) => element.Value;

        public static implicit operator StationModuleBufferElement(Entity entity) => new StationModuleBufferElement { Value = entity };

        public bool Equals(StationModuleBufferElement other) => Value == other.Value;

        public override bool Equals(object obj) => obj is StationModuleBufferElement other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();
    }
}
