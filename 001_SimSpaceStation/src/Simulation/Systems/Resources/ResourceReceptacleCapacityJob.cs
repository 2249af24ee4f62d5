/*
 * For each station module not under construction, copies capacity, order and maximum rate from its
 * archetype's template receptacles into the module's receptacles, matching entries on resource and
 * direction.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct ResourceReceptacleCapacityJob : IJobEntity
    {
        /// <summary>
        /// Template receptacles, looked up by the archetype entity stored in StationModuleData.
        /// </summary>
        [ReadOnly] public BufferLookup<ArchetypeReceptacleElement> TemplateLookup;

        private void Execute(ref DynamicBuffer<ResourceReceptacleElement> receptacles, in StationModuleData stationModuleData)
        {
            // The archetype entity must carry an ArchetypeReceptacleElement buffer for this
            // lookup.
            var template = TemplateLookup[stationModuleData.ArchetypeEntity];
            for (var i = 0; i < receptacles.Length; i++)
            {
                var receptacle = receptacles[i];
                for (var j = 0; j < template.Length; j++)
                {
                    var templateReceptacle = template[j];
                    // A receptacle with no template entry of the same resource and direction keeps
                    // its current values.
                    if (templateReceptacle.Resource != receptacle.Resource ||
                        templateReceptacle.Direction != receptacle.Direction)
                        continue;
                    receptacle.Capacity = templateReceptacle.Capacity;
                    receptacle.Order = templateReceptacle.Order;
                    receptacle.MaxRatePerSecond = templateReceptacle.MaxRatePerSecond;
                    // The element is a copy, so it has to be written back to the buffer.
                    receptacles[i] = receptacle;
                    // Only the first matching template entry is applied.
                    break;
                }
            }
        }
    }
}
