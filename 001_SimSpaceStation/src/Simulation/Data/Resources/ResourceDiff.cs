/*
 * One resource change: its amount, which resource, and the cause.
 */
using Dorredor.SimSpaceStation.Common;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct ResourceDiff
    {
        public float Amount;
        public Resource Resource;
        public ResourceChangeCause Reason;
    }
}
