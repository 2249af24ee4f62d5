/*
 * Problem severity levels, in order from Hidden through Info and Warning to Danger.
 */
namespace Dorredor.SimSpaceStation.Common
{
    public enum ProblemSeverities
    {
        Hidden,
        Info,
        Warning,
        Danger,
    }
}
