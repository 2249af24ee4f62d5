/*
 * One heat entry: the module entity, the amount and the change cause.
 */
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Heat
{
    public struct HeatOverviewEntry
    {
        public Entity ModuleEntity;
        public float Amount;
        public ResourceChangeCause Reason;
    }
}
