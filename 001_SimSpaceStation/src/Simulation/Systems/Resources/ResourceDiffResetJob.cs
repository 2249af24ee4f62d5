/*
 * Empties the resource diff buffer of every entity that also has StationModuleData, running once
 * per matching entity.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

using Unity.Burst;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources {
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    public partial struct ResourceDiffResetJob : IJobEntity {
        private void Execute(ref DynamicBuffer<ResourceDiffElement> resourceDiffs) {
            resourceDiffs.Clear();
        }
    }
}
