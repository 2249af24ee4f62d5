// Stand-in for Unity.Entities.Entity and the component marker interfaces.
using System;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>, IComparable<Entity>
    {
        public int Index;
        public int Version;

        public static Entity Null => default;

        public static bool operator ==(Entity lhs, Entity rhs) => lhs.Index == rhs.Index && lhs.Version == rhs.Version;
        public static bool operator !=(Entity lhs, Entity rhs) => !(lhs == rhs);

        public bool Equals(Entity entity) => this == entity;
        public override bool Equals(object obj) => obj is Entity other && this == other;
        public override int GetHashCode() => Index;
        public int CompareTo(Entity other) => Index != other.Index ? Index.CompareTo(other.Index) : Version.CompareTo(other.Version);
        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IQueryTypeParameter
    {
    }

    public interface IComponentData : IQueryTypeParameter
    {
    }

    public interface IBufferElementData
    {
    }

    public interface ISharedComponentData
    {
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class InternalBufferCapacityAttribute : Attribute
    {
        public readonly int Capacity;

        public InternalBufferCapacityAttribute(int capacity) => Capacity = capacity;
    }
}

namespace Unity.Entities.LowLevel.Unsafe
{
    // Stand-in for Unity's UnsafeUntypedBufferAccessor (the namespace is imported, nothing in it used).
    public struct UnsafeUntypedBufferAccessor
    {
        /// <summary>
        /// This is always 0 here; Unity's accessor gives the number of buffers it covers in the
        /// chunk.
        /// </summary>
        public int Length => 0;
    }
}
