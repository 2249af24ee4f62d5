/*
 * One curve sample, storing its rate as a 16-bit half-precision float.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct AutoDischargeCurveSampleElement : IBufferElementData
    {
        public half Rate;
    }
}
