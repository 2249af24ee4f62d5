/*
 * Problem kinds backed by a byte and numbered 0 to 4 in declaration order.
 */
namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes
{
    public enum ProblemTypes : byte
    {
        NotEnoughResourcesInInputBuffer,
        NotEnoughSpaceInOutputBuffer,
        LowResourcesInInputBuffer,
        LowSpaceInOutputBuffer,
        NotEnoughFundsToAutoRefillBuffer,
    }
}
