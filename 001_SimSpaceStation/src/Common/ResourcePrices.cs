/*
 * Holds a static buy price for each of three liquid resources and an empty sell table. A resource
 * missing from a table has no price in it.
 */
using System.Collections.Generic;

namespace Dorredor.SimSpaceStation.Common
{
    public static class ResourcePrices
    {
        // One entry per tradable resource.
        public static readonly IReadOnlyDictionary<Resource, float> Buy = new Dictionary<Resource, float>
        {
            { Resource.O2Liquid, 10f },
            { Resource.NitrogenLiquid, 8f },
            { Resource.LiquidWater, 2f },
        };

        public static readonly IReadOnlyDictionary<Resource, float> Sell = new Dictionary<Resource, float>();
    }
}
