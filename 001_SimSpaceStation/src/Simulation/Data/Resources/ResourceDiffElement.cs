/*
 * Dynamic-buffer element wrapping one ResourceDiff.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct ResourceDiffElement : IBufferElementData
    {
        public ResourceDiff Contents;
    }
}
