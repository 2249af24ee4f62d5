/*
 * ECS component wrapping one bool; the implicit conversion lets code use the component directly as
 * a bool.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Data
{
    public struct ModuleCanBeRemovedData : IComponentData
    {
        public bool Value;

        public static implicit operator bool(ModuleCanBeRemovedData data)
        {
            return data.Value;
        }
    }
}
