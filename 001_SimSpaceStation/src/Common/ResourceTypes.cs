/*
 * Groups resources into fixed static sets (atmosphere, liquid, solid, storable, replenishable,
 * piped) and adds extension methods for a membership check and for converting between a resource
 * and its byte value. AllResources and ResourceCount are read from the enum itself, so new enum
 * members are included automatically, while the named groups change only when edited here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

namespace Dorredor.SimSpaceStation.Common
{
    public static class ResourceTypes
    {
        public static readonly IReadOnlyCollection<Resource> AllResources = new HashSet<Resource>(
            System.Enum.GetValues(typeof(Resource)).Cast<Resource>());

        /// <summary>
        /// Counts distinct enum values, since AllResources is a HashSet. Members that share a
        /// numeric value count once.
        /// </summary>
        public static readonly int ResourceCount = AllResources.Count;

        public static readonly IReadOnlyCollection<Resource> AtmosphereResources = new HashSet<Resource>
        {
            Resource.O2,
            Resource.N2,
            Resource.CO2,
            Resource.WaterVapor,
        };

        public static readonly IReadOnlyCollection<Resource> LiquidResources = new HashSet<Resource>
        {
            Resource.O2Liquid,
            Resource.NitrogenLiquid,
            Resource.LiquidWater,
        };

        public static readonly IReadOnlyCollection<Resource> SolidResources = new HashSet<Resource> { Resource.WaterIce, };

        /// <summary>
        /// Energy is storable but is neither atmosphere, liquid nor solid; it and liquid water are
        /// also the two piped resources.
        /// </summary>
        public static readonly IReadOnlyCollection<Resource> StorableResources = new HashSet<Resource>
        {
            Resource.Energy,
            Resource.O2Liquid,
            Resource.NitrogenLiquid,
            Resource.LiquidWater,
            Resource.WaterIce,
        };

        public static readonly IEnumerable<Resource> ReplenishableResourcesOrder =
            new HashSet<Resource>
            {
                Resource.O2Liquid,
                Resource.NitrogenLiquid,
                Resource.LiquidWater,
            };

        /// <summary>
        /// Maps each replenishable resource to itself, so a lookup either returns the same resource
        /// or fails when the resource is not replenishable.
        /// </summary>
        public static readonly IReadOnlyDictionary<Resource, Resource> ReplenishableResources =
            ReplenishableResourcesOrder.ToDictionary(it => it, it => it);

        public static readonly IReadOnlyCollection<Resource> PipedResources = new HashSet<Resource>
        {
            Resource.Energy,
            Resource.LiquidWater,
        };

        /// <summary>
        /// Checks membership in AtmosphereResources: only O2, N2, CO2 and WaterVapor return true.
        /// </summary>
        public static bool IsAtmosphere(this Resource resource) => AtmosphereResources.Contains(resource);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte ToNumber(this Resource resource) => (byte)resource;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Resource ToResource(this byte b) => (Resource)b;
    }
}
