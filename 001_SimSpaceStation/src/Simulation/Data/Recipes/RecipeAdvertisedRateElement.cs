/*
 * Buffer element advertising a recipe's per-second rate for one resource in one flow direction.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes
{
    public struct RecipeAdvertisedRateElement : IBufferElementData
    {
        public Resource Resource;
        public ResourceDirection Direction;
        public float RatePerSecond;
    }
}
