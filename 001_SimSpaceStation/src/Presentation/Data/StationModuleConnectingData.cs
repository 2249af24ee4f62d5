/*
 * Refers to another entity, with an integer OtherIndex stored alongside.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Data
{
    public struct StationModuleConnectingData
    {
        public Entity Other;
        public int OtherIndex;
    }
}
