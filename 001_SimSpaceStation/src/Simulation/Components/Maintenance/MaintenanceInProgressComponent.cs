/*
 * Empty tag component: only its presence on an entity carries meaning.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Components.Maintenance
{
    public struct MaintenanceInProgressComponent : IComponentData
    {
    }
}
