/*
 * Dynamic-buffer element naming a resource a recipe requires and the direction it flows.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes
{
    public struct RecipeRequiredResourceElement : IBufferElementData
    {
        public Resource Resource;
        public ResourceDirection Direction;
    }
}
