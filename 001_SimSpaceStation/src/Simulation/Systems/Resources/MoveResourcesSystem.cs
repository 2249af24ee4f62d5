/*
 * Gathers module resource receptacles and moves resources between them once per fixed step. Each
 * update clears two persistent lists, and one job fills each list: input receptacles that still
 * have room, and output receptacles that hold contents. Each list then goes to an ordering job,
 * which gets a persistent random state and a per-resource IndexLength array sized to
 * ResourceTypes.ResourceCount. A parallel piping job waits for both ordering chains and runs one
 * iteration per piped resource type. It reads both lists and index arrays, plus a buffer lookup
 * for writing amounts.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Random = Unity.Mathematics.Random;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [BurstCompile]
    public partial struct MoveResourcesSystem : ISystem
    {
        /// <summary>
        /// Held in a NativeReference so that random state advanced inside a job carries over to the
        /// next update instead of restarting from the seed.
        /// </summary>
        private NativeReference<Random> _incomingShufflingRandom;
        private NativeList<IncomingResourceReceptacleWithEntity> _incomingReceptaclesWithCapacity;
        /// <summary>
        /// One IndexLength entry per resource type, filled by the ordering job for the incoming
        /// list.
        /// </summary>
        private NativeArray<IndexLength> _incomingReceptaclesWithCapacityIndices;
        
        private NativeReference<Random> _outgoingShufflingRandom;
        private NativeList<OutgoingResourceReceptacleWithEntity> _outgoingReceptaclesWithContents;
        private NativeArray<IndexLength> _outgoingReceptaclesWithContentsIndices;
        
        private NativeArray<byte> _allResourceTypes;
        private NativeArray<byte> _pipedResourceTypes;
        /// <summary>
        /// Maps each piped resource number to its position in _allResourceTypes. For example, if
        /// the all-resources numbers are [4, 7, 9] and 9 is piped, the map holds 9 -&gt; 2.
        /// </summary>
        private NativeParallelHashMap<byte, int> _pipedResourceTypeIndices;
        
        public void OnCreate(ref SystemState state)
        {
            // A single managed generator gives separate seeds to the incoming and outgoing
            // shufflers, so the two sequences differ from each other and from run to run.
            var rnd = new System.Random();
            
            _incomingShufflingRandom = new NativeReference<Random>(new Random(Convert.ToUInt32(rnd.Next())), Allocator.Persistent);
            _incomingReceptaclesWithCapacity = new NativeList<IncomingResourceReceptacleWithEntity>(Allocator.Persistent);
            _incomingReceptaclesWithCapacityIndices = new NativeArray<IndexLength>(ResourceTypes.ResourceCount, Allocator.Persistent);
            
            _outgoingShufflingRandom = new NativeReference<Random>(new Random(Convert.ToUInt32(rnd.Next())), Allocator.Persistent);
            _outgoingReceptaclesWithContents = new NativeList<OutgoingResourceReceptacleWithEntity>(Allocator.Persistent);
            _outgoingReceptaclesWithContentsIndices = new NativeArray<IndexLength>(ResourceTypes.ResourceCount, Allocator.Persistent);

            var managedAllMaterialTypes = ResourceTypes.AllResources.Select(it => ResourceTypes.ToNumber(it)).ToArray();
            var managedPipedMaterialTypes = ResourceTypes.PipedResources.Select(it => ResourceTypes.ToNumber(it)).ToArray();

            _allResourceTypes = new NativeArray<byte>(managedAllMaterialTypes, Allocator.Persistent);
            _pipedResourceTypes = new NativeArray<byte>(managedPipedMaterialTypes, Allocator.Persistent);
            _pipedResourceTypeIndices = new NativeParallelHashMap<byte, int>(managedPipedMaterialTypes.Length, Allocator.Persistent);

            foreach (var it in managedPipedMaterialTypes)
            {
                // Array.IndexOf searches the managed all-resources array, so the stored value is
                // the piped type's position in that full ordering.
                _pipedResourceTypeIndices.Add(it, Array.IndexOf(managedAllMaterialTypes, it));
            }
        }
        
        public void OnUpdate(ref SystemState state)
        {
            // The previous frame's jobs must be finished before the shared lists are cleared on
            // the main thread below.
            state.Dependency.Complete();
            var dependOn = state.Dependency;

            // Both lists are rebuilt from scratch each update, so nothing from an earlier frame's
            // gathering survives.
            _incomingReceptaclesWithCapacity.Clear();
            _outgoingReceptaclesWithContents.Clear();

            // Both gathering jobs depend only on the completed handle, so they can run side by
            // side; each writes a different list.
            var getModulesWithResourceNeedsJobHandle = new GetModulesWithResourceNeedsJob { IncomingReceptaclesWithCapacity = _incomingReceptaclesWithCapacity }.Schedule(dependOn);
            var getModulesWithResourceOutputJobHandle = new GetModulesWithResourceOutputJob { OutgoingReceptaclesWithContents = _outgoingReceptaclesWithContents }.Schedule(dependOn);
            
            var orderModulesWithResourceNeedsJobHandle = new OrderModulesWithResourceNeedsJob
            {
                IncomingReceptaclesWithCapacity = _incomingReceptaclesWithCapacity,
                IncomingReceptaclesWithCapacityIndices = _incomingReceptaclesWithCapacityIndices,
                IncomingShufflingRandom = _incomingShufflingRandom,
                AllResourceTypes = _allResourceTypes
            }.Schedule(getModulesWithResourceNeedsJobHandle);
            
            var orderModulesWithResourceOutputJobHandle = new OrderModulesWithResourceOutputJob
            {
                OutgoingReceptaclesWithContents = _outgoingReceptaclesWithContents,
                OutgoingReceptaclesWithContentsIndices = _outgoingReceptaclesWithContentsIndices,
                OutgoingShufflingRandom = _outgoingShufflingRandom,
                AllResourceTypes = _allResourceTypes
            }.Schedule(getModulesWithResourceOutputJobHandle);

            // Piping needs both lists in their ordered form, so it waits for both ordering chains.
            var getAndOrderJobsHandle = JobHandle.CombineDependencies(orderModulesWithResourceNeedsJobHandle, orderModulesWithResourceOutputJobHandle);
            
            var pipeResourcesJob = new PipeResourcesJob
            {
                PipedResources = _pipedResourceTypes,
                PipedResourceTypeIndices = _pipedResourceTypeIndices,
                
                ResourceBuffersForEachEntity = SystemAPI.GetBufferLookup<ResourceReceptacleElement>(),
                
                IncomingReceptaclesWithCapacity = _incomingReceptaclesWithCapacity,
                IncomingReceptaclesWithCapacityIndices = _incomingReceptaclesWithCapacityIndices,
                
                OutgoingReceptaclesWithContents = _outgoingReceptaclesWithContents,
                OutgoingReceptaclesWithContentsIndices = _outgoingReceptaclesWithContentsIndices,
                
                Dt = TimeUtil.FixedDeltaTime
            };
            
            // One iteration per piped resource type with batch size 1, so different resource types
            // can be processed on different worker threads.
            state.Dependency = pipeResourcesJob.ScheduleParallel(_pipedResourceTypes.Length, 1, getAndOrderJobsHandle);
        }

        /// <summary>
        /// Releases every Persistent allocation made in OnCreate.
        /// </summary>
        public void OnDestroy(ref SystemState state)
        {
            _incomingShufflingRandom.Dispose();
            _incomingReceptaclesWithCapacity.Dispose();
            _incomingReceptaclesWithCapacityIndices.Dispose();
            
            _outgoingShufflingRandom.Dispose();
            _outgoingReceptaclesWithContents.Dispose();
            _outgoingReceptaclesWithContentsIndices.Dispose();
            
            _allResourceTypes.Dispose();
            _pipedResourceTypes.Dispose();
            _pipedResourceTypeIndices.Dispose();
        }
    }
    
    [BurstCompile]
    [WithNone(typeof(StationModuleConstructionData))]
    [WithAll(typeof(StationModuleData))]
    public partial struct GetModulesWithResourceNeedsJob : IJobEntity
    {
        /// <summary>
        /// Written with plain Add because this job is started with Schedule, which runs it on a
        /// single thread.
        /// </summary>
        public NativeList<IncomingResourceReceptacleWithEntity> IncomingReceptaclesWithCapacity;
        
        void Execute(Entity e, in DynamicBuffer<ResourceReceptacleElement> resourcesBuffer)
        {
            // A NativeList copy shares the same underlying storage, so adds through this local
            // land in the field's list.
            var incomingNeeds = IncomingReceptaclesWithCapacity;
            
            for (var i = 0; i < resourcesBuffer.Length; i++)
            {
                var receptacle = resourcesBuffer[i];
                
                // Only input receptacles can receive resources; outputs are gathered by the other
                // job.
                if (!receptacle.IsInput) continue;
                // A receptacle whose Amount has reached or passed ConfiguredCapacity is skipped,
                // so only receptacles with room are listed.
                if (receptacle.Amount >= receptacle.ConfiguredCapacity) continue;

                // Entity and buffer Index together identify the exact element, so a later job can
                // write the new amount back into that buffer slot.
                var incoming = new IncomingResourceReceptacleWithEntity
                {
                    Entity = e,
                    Index = i,
                    Resource = ResourceTypes.ToNumber(receptacle.Resource),
                    FillOrder = receptacle.Order
                };
                
                incomingNeeds.Add(ref incoming);
            }
        }
    }
    
}
