/*
 * Buffer element for one delivery promise; Cost is a ulong, matching FundsSingleton.
 * NullPromiseElement has every field at its default and its Entity set to Entity.Null, so it can
 * serve as a sentinel.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct ResourceDeliveryPromiseElement : IBufferElementData
    {
        public static readonly ResourceDeliveryPromiseElement NullPromiseElement = new ResourceDeliveryPromiseElement { Entity = Entity.Null };

        public ResourceDeliveryPromiseId Id;
        public Resource Resource;
        public float Amount;
        public ulong Cost;
        public float OrderTime;
        public Entity Entity;
    }
}
