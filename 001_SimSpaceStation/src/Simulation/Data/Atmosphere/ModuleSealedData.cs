/*
 * Boolean component that converts implicitly to bool, so a value that has been read can be used
 * directly in a condition.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Atmosphere
{
    public struct ModuleSealedData : IComponentData
    {
        public bool Value;

        public ModuleSealedData(bool value)
        {
            Value = value;
        }

        public static implicit operator bool(ModuleSealedData data)
        {
            return data.Value;
        }
    }
}
