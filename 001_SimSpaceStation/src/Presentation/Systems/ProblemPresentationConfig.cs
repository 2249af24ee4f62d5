/*
 * Component holding a fixed 128-byte list of pairs, each a problem type with its minimum time.
 */
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Systems
{
    public struct ProblemPresentationConfig : IComponentData
    {
        public FixedList128Bytes<ProblemPresentationTimeEntry> MinimumTimes;
    }
}
