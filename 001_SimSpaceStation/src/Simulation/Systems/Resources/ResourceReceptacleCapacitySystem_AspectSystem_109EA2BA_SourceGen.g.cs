using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Internal;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{

    partial struct ResourceReceptacleCapacitySystem : ISystemCompilerGenerated
    {
        private TypeHandle __TypeHandle;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private JobHandle __ScheduleViaJobChunkExtension_0(ResourceReceptacleCapacityJob job, EntityQuery query, JobHandle dependency, ref SystemState state, bool hasUserDefinedQuery)
        {
            dependency = __TypeHandle.__Dorredor_SimSpaceStation_Simulation_Systems_Resources_ResourceReceptacleCapacityJob_WithDefaultQuery_JobEntityTypeHandle.UpdateBaseEntityIndexArray(ref job, query, dependency, ref state);
            __TypeHandle.__Dorredor_SimSpaceStation_Simulation_Systems_Resources_ResourceReceptacleCapacityJob_WithDefaultQuery_JobEntityTypeHandle.AssignEntityManager(ref job, state.EntityManager);
            __TypeHandle.__Dorredor_SimSpaceStation_Simulation_Systems_Resources_ResourceReceptacleCapacityJob_WithDefaultQuery_JobEntityTypeHandle.__TypeHandle.Update(ref state);
            return __TypeHandle.__Dorredor_SimSpaceStation_Simulation_Systems_Resources_ResourceReceptacleCapacityJob_WithDefaultQuery_JobEntityTypeHandle.ScheduleParallel(ref job, query, dependency);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void __AssignQueries(ref SystemState state)
        {
            var entityQueryBuilder0 = new EntityQueryBuilder(Allocator.Temp);
            entityQueryBuilder0.Dispose();
        }

        public void OnCreateForCompiler(ref SystemState state)
        {
            __AssignQueries(ref state);
            __TypeHandle.__AssignHandles(ref state);
        }

        private struct TypeHandle
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void __AssignHandles(ref SystemState state)
            {
                __Dorredor_SimSpaceStation_Simulation_Data_Modules_ArchetypeReceptacleElement_RO_BufferLookup = state.GetBufferLookup<global::Dorredor.SimSpaceStation.Simulation.Data.Modules.ArchetypeReceptacleElement>(true);
                __Dorredor_SimSpaceStation_Simulation_Systems_Resources_ResourceReceptacleCapacityJob_WithDefaultQuery_JobEntityTypeHandle.Init(ref state, true);
            }

            [ReadOnly]
            public BufferLookup<global::Dorredor.SimSpaceStation.Simulation.Data.Modules.ArchetypeReceptacleElement> __Dorredor_SimSpaceStation_Simulation_Data_Modules_ArchetypeReceptacleElement_RO_BufferLookup;
            public ResourceReceptacleCapacityJob.InternalCompilerQueryAndHandleData __Dorredor_SimSpaceStation_Simulation_Systems_Resources_ResourceReceptacleCapacityJob_WithDefaultQuery_JobEntityTypeHandle;
        }

    }
}
