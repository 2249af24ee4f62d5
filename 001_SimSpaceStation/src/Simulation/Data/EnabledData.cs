/*
 * Boolean flag component. The implicit conversion to bool lets code test the component itself, as
 * in if (data).
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct EnabledData : IComponentData
    {
        public bool Value;

        public EnabledData(bool value)
        {
            Value = value;
        }

        public static implicit operator bool(EnabledData data)
        {
            return data.Value;
        }
    }
}
