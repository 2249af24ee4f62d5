/*
 * Holds the id linking an entity to its pending behaviour in WorldBehaviour.
 */
using Unity.Entities;

namespace Dorredor.DOTS.Data
{
    internal struct InteractiveEntityData : IComponentData
    {
        public int BehaviourId;
    }
}
