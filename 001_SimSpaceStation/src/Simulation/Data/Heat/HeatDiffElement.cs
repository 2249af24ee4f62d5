/*
 * Dynamic-buffer element holding one heat amount, so changes can be listed per entity.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Heat
{
    public struct HeatDiffElement : IBufferElementData
    {
        public float Amount;

        public HeatDiffElement(float amount)
        {
            Amount = amount;
        }
    }
}
