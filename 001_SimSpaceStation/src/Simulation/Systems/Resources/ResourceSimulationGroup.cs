using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    public partial class ResourceSimulationGroup : ComponentSystemGroup
    {
    }
}
