/*
 * Pairs one problem type, stored as a byte, with its minimum time.
 */
namespace Dorredor.SimSpaceStation.Presentation.Systems
{
    public struct ProblemPresentationTimeEntry
    {
        public byte ProblemType;
        public float MinimumTime;
    }
}
