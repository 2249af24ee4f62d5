/*
 * Adds each entity's precomputed equalization difference to its contained atmosphere, skipping
 * entities that carry construction data.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    [BurstCompile]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct ApplyEqualizeAtmosphereDiffsJob : IJobEntity
    {
        [ReadOnly] public NativeParallelHashMap<Entity, Common.AtmosphereData> EqualizationDiffs;

        private void Execute(
            Entity e,
            ref ContainedAtmosphereData atmosphereData)
        {
            // Entities with no entry in the map keep their atmosphere unchanged, and the guard
            // avoids indexing a missing key.
            if (!EqualizationDiffs.ContainsKey(e))
            {
                return;
            }

            atmosphereData.Value += EqualizationDiffs[e];
        }
    }
}
