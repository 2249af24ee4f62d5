/*
 * Empty tag component with no fields; only its presence matters.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Components.Systems
{
    public struct SystemEnabledComponent : IComponentData
    {
    }
}
