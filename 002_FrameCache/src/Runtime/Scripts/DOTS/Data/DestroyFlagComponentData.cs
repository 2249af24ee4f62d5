/*
 * Empty tag component that WorldBehaviour.Destroy adds before the entity's destruction is queued.
 */
using Unity.Entities;

namespace Dorredor.DOTS.Data
{
    public struct DestroyFlagComponentData : IComponentData
    {
    }
}
