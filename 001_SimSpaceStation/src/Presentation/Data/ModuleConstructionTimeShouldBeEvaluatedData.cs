/*
 * Empty ECS tag component: only its presence on an entity carries meaning.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Data
{
    public struct ModuleConstructionTimeShouldBeEvaluatedData : IComponentData
    {
    }
}
