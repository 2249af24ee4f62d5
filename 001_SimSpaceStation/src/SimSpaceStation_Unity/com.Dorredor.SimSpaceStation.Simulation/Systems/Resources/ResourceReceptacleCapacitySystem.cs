using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Details;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Internal;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public partial struct ResourceReceptacleCapacitySystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            state.Dependency = __ScheduleViaJobChunkExtension_0(new ResourceReceptacleCapacityJob
            {
                TemplateLookup = InternalCompilerInterface.GetBufferLookup(ref __TypeHandle.__Dorredor_SimSpaceStation_Simulation_Data_Modules_ArchetypeReceptacleElement_RO_BufferLookup, ref state)
            }, __TypeHandle.__Dorredor_SimSpaceStation_Simulation_Systems_Resources_ResourceReceptacleCapacityJob_WithDefaultQuery_JobEntityTypeHandle.DefaultQuery, state.Dependency, ref state, false);
        }
    }
}
