/*
 * Hands out sequential delivery promise ids from a counter component. Both overloads read the
 * counter, build the id from the current NextId, increment it, and write the counter back; the
 * write-back is required because the data is a copy. One overload goes through EntityManager and
 * the other through a ComponentLookup. A counter at 7 returns id 7 and stores 8.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct DeliveryIdCounter : IComponentData
    {
        public uint NextId;

        public static ResourceDeliveryPromiseId GetNextId(Entity counter, EntityManager entityManager, ResourceDeliveryPromiseIdType idType)
        {
            DeliveryIdCounter data = entityManager.GetComponentData<DeliveryIdCounter>(counter);
            var id = new ResourceDeliveryPromiseId(idType, data.NextId++);
            entityManager.SetComponentData(counter, data);
            return id;
        }

        public static ResourceDeliveryPromiseId GetNextId(Entity counter, ComponentLookup<DeliveryIdCounter> lookup, ResourceDeliveryPromiseIdType idType)
        {
            DeliveryIdCounter data = lookup[counter];
            var id = new ResourceDeliveryPromiseId(idType, data.NextId++);
            lookup[counter] = data;
            return id;
        }
    }
}
