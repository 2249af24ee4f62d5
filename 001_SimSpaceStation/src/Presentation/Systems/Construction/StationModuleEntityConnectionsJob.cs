/*
 * Writes two-way links between modules. For each connector that names another entity, slot i of
 * this module's neighbour buffer gets that entity, and slot OtherIndex of the other module's
 * buffer gets this module. The connector buffer is then removed through the command buffer.
 */
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Burst;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Construction
{
    [BurstCompile]
    public partial struct StationModuleEntityConnectionsJob : IJobEntity
    {
        public BufferLookup<StationModuleBufferElement> NeighborsForEachEntity;
        public EntityCommandBuffer Ecb;

        private void Execute(Entity entity, in DynamicBuffer<StationModuleConnectingBufferElement> connectors)
        {
            var neighbors = NeighborsForEachEntity[entity];
            for (var i = 0; i < connectors.Length; i++)
            {
                var connector = connectors[i].Value;
                if (connector.Other == Entity.Null)
                {
                    continue;
                }

                // Both neighbour buffers must already be long enough: at least connectors.Length
                // on this module and at least OtherIndex + 1 on the other.
                neighbors[i] = connector.Other;
                var otherNeighbors = NeighborsForEachEntity[connector.Other];
                otherNeighbors[connector.OtherIndex] = entity;
            }

            Ecb.RemoveComponent<StationModuleConnectingBufferElement>(entity);
        }
    }
}
