/*
 * Immutable id made of a type and a number; two ids are equal only when both match. The hash
 * places the type byte in the top eight bits over the value, so ManualRefill 5 hashes to (1 << 24)
 * ^ 5. ToString gives forms such as AutoRefill-3, and the == and != operators use the same Equals.
 */
using System;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public readonly struct ResourceDeliveryPromiseId : IEquatable<ResourceDeliveryPromiseId>
    {
        public readonly ResourceDeliveryPromiseIdType IdType;
        public readonly uint Value;

        public ResourceDeliveryPromiseId(ResourceDeliveryPromiseIdType idType, uint value)
        {
            IdType = idType;
            Value = value;
        }

        public bool Equals(ResourceDeliveryPromiseId other) => IdType == other.IdType && Value == other.Value;

        public override bool Equals(object obj) => obj is ResourceDeliveryPromiseId other && Equals(other);

        public override int GetHashCode() => (int)Value ^ ((int)IdType << 24);

        public override string ToString() => $"{IdType}-{Value}";

        public static bool operator ==(ResourceDeliveryPromiseId a, ResourceDeliveryPromiseId b) => a.Equals(b);

        public static bool operator !=(ResourceDeliveryPromiseId a, ResourceDeliveryPromiseId b) => !a.Equals(b);
    }
}
