using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Internal;
using Unity.Jobs;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{

    partial struct PopulateResourcePromiseCollectionJob : IJobChunk
    {
        private InternalCompilerQueryAndHandleData.TypeHandle __TypeHandle;

        public void Execute(in ArchetypeChunk chunk, int chunkIndexInQuery, bool useEnabledMask, in v128 chunkEnabledMask)
        {
            var promisesAccessor = chunk.GetBufferAccessor(ref __TypeHandle.__Dorredor_SimSpaceStation_Simulation_Data_Resources_ResourceDeliveryPromiseElement_RO_BufferTypeHandle);
            var entityCount = chunk.Count;

            if (!useEnabledMask)
            {
                for (var entityIndex = 0; entityIndex < entityCount; entityIndex++)
                {
                    var promises = promisesAccessor[entityIndex];
                    Execute(in promises);
                }
                return;
            }

            var edgeCount = math.countbits(chunkEnabledMask.ULong0 ^ (chunkEnabledMask.ULong0 << 1))
                          + math.countbits(chunkEnabledMask.ULong1 ^ (chunkEnabledMask.ULong1 << 1)) - 1;
            if (edgeCount <= 4)
            {
                var rangeEnd = 0;
                while (InternalCompilerInterface.UnsafeTryGetNextEnabledBitRange(chunkEnabledMask, rangeEnd, out var rangeStart, out rangeEnd))
                {
                    for (var entityIndex = rangeStart; entityIndex < rangeEnd; entityIndex++)
                    {
                        var promises = promisesAccessor[entityIndex];
                        Execute(in promises);
                    }
                }
                return;
            }

            var enabledBits = chunkEnabledMask.ULong0;
            var lowerCount = math.min(64, entityCount);
            for (var entityIndex = 0; entityIndex < lowerCount; entityIndex++)
            {
                if ((enabledBits & 1ul) != 0ul)
                {
                    var promises = promisesAccessor[entityIndex];
                    Execute(in promises);
                }
                enabledBits >>= 1;
            }

            enabledBits = chunkEnabledMask.ULong1;
            for (var entityIndex = 64; entityIndex < entityCount; entityIndex++)
            {
                if ((enabledBits & 1ul) != 0ul)
                {
                    var promises = promisesAccessor[entityIndex];
                    Execute(in promises);
                }
                enabledBits >>= 1;
            }
        }

        void IJobChunk.Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
        {
            Execute(in chunk, unfilteredChunkIndex, useEnabledMask, in chunkEnabledMask);
        }

        public struct InternalCompilerQueryAndHandleData
        {
            public TypeHandle __TypeHandle;
            public EntityQuery DefaultQuery;

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            private void __AssignQueries(ref SystemState state)
            {
                var entityQueryBuilder0 = new EntityQueryBuilder(Allocator.Temp);
                ref var instance = ref this;
                instance.DefaultQuery = entityQueryBuilder0
                .WithAll<global::Dorredor.SimSpaceStation.Simulation.Data.Resources.ResourceDeliveryPromiseElement>()
                    .WithAll<global::Dorredor.SimSpaceStation.Simulation.Data.StationModuleData>()
                        .WithNone<global::Dorredor.SimSpaceStation.Simulation.Data.StationModuleConstructionData>()
                .Build(ref state)
                ;
                entityQueryBuilder0.Reset();
                entityQueryBuilder0.Dispose();
            }

            public void Init(ref SystemState state, bool assignDefaultQuery)
            {
                if (assignDefaultQuery)
                {
                    __AssignQueries(ref state);
                }
                __TypeHandle.__AssignHandles(ref state);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void Run(ref PopulateResourcePromiseCollectionJob job, EntityQuery query)
            {
                job.__TypeHandle = this.__TypeHandle;
                JobChunkExtensions.RunByRef(ref job, query);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public JobHandle Schedule(ref PopulateResourcePromiseCollectionJob job, EntityQuery query, JobHandle dependency)
            {
                job.__TypeHandle = this.__TypeHandle;
                return JobChunkExtensions.ScheduleByRef(ref job, query, dependency);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public JobHandle ScheduleParallel(ref PopulateResourcePromiseCollectionJob job, EntityQuery query, JobHandle dependency)
            {
                job.__TypeHandle = this.__TypeHandle;
                return JobChunkExtensions.ScheduleParallelByRef(ref job, query, dependency);
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void UpdateBaseEntityIndexArray(ref PopulateResourcePromiseCollectionJob job, EntityQuery query, ref SystemState state)
            {
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public JobHandle UpdateBaseEntityIndexArray(ref PopulateResourcePromiseCollectionJob job, EntityQuery query, JobHandle dependency, ref SystemState state)
            {
                return dependency;
            }

            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void AssignEntityManager(ref PopulateResourcePromiseCollectionJob job, EntityManager entityManager)
            {
            }

            public struct TypeHandle
            {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                public void __AssignHandles(ref SystemState state)
                {
                    __Dorredor_SimSpaceStation_Simulation_Data_Resources_ResourceDeliveryPromiseElement_RO_BufferTypeHandle = state.GetBufferTypeHandle<global::Dorredor.SimSpaceStation.Simulation.Data.Resources.ResourceDeliveryPromiseElement>(true);
                }

                [ReadOnly]
                public BufferTypeHandle<global::Dorredor.SimSpaceStation.Simulation.Data.Resources.ResourceDeliveryPromiseElement> __Dorredor_SimSpaceStation_Simulation_Data_Resources_ResourceDeliveryPromiseElement_RO_BufferTypeHandle;
                public void Update(ref SystemState state)
                {
                    __Dorredor_SimSpaceStation_Simulation_Data_Resources_ResourceDeliveryPromiseElement_RO_BufferTypeHandle.Update(ref state);
                }

            }

        }

        public struct InternalCompiler
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            [global::System.Diagnostics.Conditional("ENABLE_UNITY_COLLECTIONS_CHECKS")]
            public static void CheckForErrors(int scheduleType)
            {
            }
        }
    }
}
