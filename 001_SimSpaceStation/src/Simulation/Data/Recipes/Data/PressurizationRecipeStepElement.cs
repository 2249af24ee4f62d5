/*
 * Buffer element for a pressurization step: gas type and amount, plus InputStartIndex and
 * InputCount integers.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct PressurizationRecipeStepElement : IBufferElementData
    {
        public Resource GasType;
        public float GasAmount;
        public int InputStartIndex;
        public int InputCount;
    }
}
