/*
 * One energy entry: the module entity, the amount and the change cause.
 */
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Energy
{
    public struct EnergyOverviewEntry
    {
        public Entity ModuleEntity;
        public float Amount;
        public ResourceChangeCause Reason;
    }
}
