/*
 * Dynamic-buffer element wrapping one ResourceDeliveryPromiseId value.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct NextLaunchOrderIdCollectionSingletonElement : IBufferElementData
    {
        public ResourceDeliveryPromiseId Id;
    }
}
