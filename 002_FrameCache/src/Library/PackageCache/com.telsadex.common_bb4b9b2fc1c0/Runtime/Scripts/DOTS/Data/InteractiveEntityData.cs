// Links an entity created by WorldBehaviour.Create to the behaviour instantiated for it.
using Unity.Entities;

namespace Dorredor.DOTS.Data
{
    internal struct InteractiveEntityData : IComponentData
    {
        public int BehaviourId;
    }
}
