/*
 * Finds or creates the counter entity for one id type, with the shared IdType component acting as
 * the key. The first overload scans the entities that have the shared component and returns the
 * first whose IdType matches. If none matches, it creates an entity with a zeroed
 * DeliveryIdCounter and that key. The second overload sets the found counter's NextId, so
 * restoring 42 makes the next GetNextId for that type return 42.
 */
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public struct DeliveryIdSingleton : ISharedComponentData
    {
        public ResourceDeliveryPromiseIdType IdType;

        public static Entity LoadNextId(EntityManager entityManager, ResourceDeliveryPromiseIdType idType)
        {
            NativeArray<Entity> counters = entityManager.CreateEntityQuery(ComponentType.ReadOnly<DeliveryIdSingleton>()).ToEntityArray(Allocator.Temp);
            foreach (Entity counter in counters)
            {
                if (entityManager.GetSharedComponent<DeliveryIdSingleton>(counter).IdType == idType)
                {
                    return counter;
                }
            }

            Entity created = entityManager.CreateEntity();
            entityManager.AddComponentData(created, new DeliveryIdCounter());
            entityManager.AddSharedComponent(created, new DeliveryIdSingleton { IdType = idType });
            return created;
        }

        public static void LoadNextId(EntityManager entityManager, ResourceDeliveryPromiseIdType idType, uint nextId)
        {
            entityManager.SetComponentData(LoadNextId(entityManager, idType), new DeliveryIdCounter { NextId = nextId });
        }
    }
}
