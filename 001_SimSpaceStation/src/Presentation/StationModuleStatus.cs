/*
 * Distinct bit flags, so statuses combine: Pending | Operational equals 5.
 */
using System;

namespace Dorredor.SimSpaceStation.Presentation
{
    [Flags]
    public enum StationModuleStatus
    {
        Pending = 1,
        UnderConstruction = 2,
        Operational = 4,
    }
}
