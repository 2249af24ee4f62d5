/*
 * Dynamic-buffer element wrapping one ResourceDeliveryPromiseElement value.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct ResourcePromiseCollectionSingletonElement : IBufferElementData
    {
        public ResourceDeliveryPromiseElement Value;
    }
}
