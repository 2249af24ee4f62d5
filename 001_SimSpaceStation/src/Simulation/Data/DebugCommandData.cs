/*
 * Component holding one text command in a fixed 128-byte string.
 */
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct DebugCommandData : IComponentData
    {
        public FixedString128Bytes Value;
    }
}
