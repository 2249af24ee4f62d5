/*
 * Gathers, from every entity not marked as under construction, each output receptacle in its
 * resource buffer that holds a positive amount, and appends one record per receptacle to a shared
 * list. Each record keeps the entity, the element's position in its buffer, the resource as a
 * number and the drain order. OrderModulesWithResourceOutputJob sorts records of this type, and
 * PipeResourcesJob drains them.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [WithNone(typeof(StationModuleConstructionData))]
    [BurstCompile]
    public partial struct GetModulesWithResourceOutputJob : IJobEntity
    {
        public NativeList<OutgoingResourceReceptacleWithEntity> OutgoingReceptaclesWithContents;

        private void Execute(Entity e, in DynamicBuffer<ResourceReceptacleElement> resourcesBuffer)
        {
            // NativeList is a handle struct, so items added through this local copy land in the
            // same list as the field.
            NativeList<OutgoingResourceReceptacleWithEntity> outgoingReceptaclesWithContents = OutgoingReceptaclesWithContents;

            for (var i = 0; i < resourcesBuffer.Length; i++)
            {
                ResourceReceptacleElement resourceReceptacleElement = resourcesBuffer[i];

                // Inputs are skipped, and so are outputs at zero or below, so only receptacles
                // with something to give are listed.
                if (!resourceReceptacleElement.IsOutput || resourceReceptacleElement.Amount <= 0.0f)
                {
                    continue;
                }
                var outgoingReceptacle = new OutgoingResourceReceptacleWithEntity
                {
                    Entity = e,
                    Index = i,
                    Resource = resourceReceptacleElement.Resource.ToNumber(),
                    DrainOrder = resourceReceptacleElement.Order,
                };

                outgoingReceptaclesWithContents.Add(outgoingReceptacle);
            }
        }
    }
}
