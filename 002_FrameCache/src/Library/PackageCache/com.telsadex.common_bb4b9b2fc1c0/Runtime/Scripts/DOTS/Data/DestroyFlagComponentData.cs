// Tags an entity that WorldBehaviour.Destroy has scheduled for destruction.
using Unity.Entities;

namespace Dorredor.DOTS.Data
{
    public struct DestroyFlagComponentData : IComponentData
    {
    }
}
