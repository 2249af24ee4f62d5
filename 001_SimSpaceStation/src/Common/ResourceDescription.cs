/*
 * Holds a static table of display names and integer-transfer flags keyed by resource.
 * GetNativeResourceDescriptionsCopy turns that table into a NativeHashMap keyed by each resource's
 * byte value, so native-container code can look entries up. GetNameForResource gives managed code
 * the name as a string.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Common
{
    public struct ResourceDescription
    {
        public ResourceDescription(string displayName, bool transferIntegerAmounts)
        {
            // FixedString32Bytes holds up to 29 UTF-8 bytes. The longest current name, "Liquid
            // Water", is 12.
            DisplayName = new FixedString32Bytes(displayName);
            TransferIntegerAmounts = transferIntegerAmounts;
        }

        /// <summary>
        /// A resource needs an entry here to be found by GetNameForResource or to appear in the
        /// native copy. Every TransferIntegerAmounts flag in the table is false.
        /// </summary>
        public static readonly IReadOnlyDictionary<Resource, ResourceDescription> Descriptions = new Dictionary<Resource, ResourceDescription>
        {
            { Resource.Heat, new ResourceDescription("Heat", false) },
            { Resource.Energy, new ResourceDescription("Energy", false) },

            { Resource.O2, new ResourceDescription("O2", false) },
            { Resource.N2, new ResourceDescription("N2", false) },
            { Resource.CO2, new ResourceDescription("CO2", false) },
            { Resource.WaterVapor, new ResourceDescription("Water Vapor", false) },

            { Resource.O2Liquid, new ResourceDescription("Liquid O2", false) },
            { Resource.NitrogenLiquid, new ResourceDescription("Liquid N2", false) },
            { Resource.LiquidWater, new ResourceDescription("Liquid Water", false) },

            { Resource.WaterIce, new ResourceDescription("Water Ice", false) },
        };

        public readonly FixedString32Bytes DisplayName;

        public readonly bool TransferIntegerAmounts;

        /// <summary>
        /// The caller owns the returned map and must dispose it through the allocator passed in.
        /// Capacity is preset to the entry count.
        /// </summary>
        public static NativeHashMap<byte, ResourceDescription> GetNativeResourceDescriptionsCopy(AllocatorManager.AllocatorHandle allocator)
        {
            NativeHashMap<byte, ResourceDescription> result = new(Descriptions.Count, allocator);

            foreach ((Resource resource, ResourceDescription resourceDescription) in Descriptions)
            {
                // Keys are the enum's values narrowed to byte by ToNumber, matching the keys
                // native code would build with the same cast.
                result.Add(resource.ToNumber(), resourceDescription);
            }

            return result;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a resource with no entry in
        /// Descriptions.
        /// </summary>
        public static string GetNameForResource(Resource resource) => Descriptions[resource].DisplayName.ToString();
    }
}
