/*
 * Dynamic-buffer element naming one input resource and its amount.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct PressurizationRecipeInputElement : IBufferElementData
    {
        public Resource InputResource;
        public float InputAmount;
    }
}
