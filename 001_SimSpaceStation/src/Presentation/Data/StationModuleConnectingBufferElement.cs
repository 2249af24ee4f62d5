/*
 * Dynamic-buffer element wrapping one StationModuleConnectingData, so an entity can hold a list of
 * them.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Data
{
    public struct StationModuleConnectingBufferElement : IBufferElementData
    {
        public StationModuleConnectingData Value;
    }
}
