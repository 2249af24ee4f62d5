/*
 * Each update, finds refill needs for built station modules and passes them on for execution. The
 * first job adds up promised deliveries per resource type and compares each input receptacle's
 * stock plus those deliveries against its refill threshold. The second job gets the request list,
 * the buy prices, the funds singleton and the delivery-promise, counter and recipe-problem
 * lookups. Both jobs are chained on state.Dependency, so the second runs only after the first has
 * filled the shared list.
 */
using Dorredor.DOTS;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
	[BurstCompile]
	public partial struct ResourceAutoRefillSystem : ISystem
	{
		/// <summary>
		/// One pending refill: the module entity, the resource, and how much would bring the
		/// receptacle up to its auto-refill maximum.
		/// </summary>
		public struct AutoRefillRequest
		{
			public Entity                Entity;
			public Resource              Resource;
			public float                 Amount;
		}

		/// <summary>
		/// Entity returned by DeliveryIdSingleton.LoadNextId for the AutoRefill id type. It goes to
		/// the execute job together with the DeliveryIdCounter lookup.
		/// </summary>
		private Entity _promiseIdCounter;
		
		private Entity                                   _fundsSingletonEntity;
		private NativeHashMap<byte, float>               _resourcePrices;

		public void OnCreate(ref SystemState state)
		{
			_promiseIdCounter = DeliveryIdSingleton.LoadNextId( state.EntityManager, ResourceDeliveryPromiseIdType.AutoRefill );
			_fundsSingletonEntity = SystemAPI.GetSingletonEntity<FundsSingleton>();
			
			// Keys are resource numbers from ResourceTypes.ToNumber. If two resources give the
			// same number, the later entry overwrites the earlier one.
			_resourcePrices        = new NativeHashMap<byte, float>( ResourcePrices.Buy.Count, Allocator.Persistent );
			foreach( var (resource, price) in ResourcePrices.Buy )
			{
				_resourcePrices[ ResourceTypes.ToNumber(
					resource ) ] = price;
			}
		}

		public void OnDestroy(ref SystemState state)
		{
			// The price map is persistent, so it must be freed here.
			_resourcePrices.Dispose();
		}

		public void OnUpdate(ref SystemState state)
		{
			var autoRefillRequests = new NativeList<AutoRefillRequest>( Allocator.TempJob );
			
			state.Dependency = new CreateAutoRefillRequestsJob()
			{
				AutoRefillRequests = autoRefillRequests,
			}.Schedule( state.Dependency );
			
			state.Dependency = new ExecuteAutoRefillRequestsJob()
			{
				AutoRefillRequests = autoRefillRequests,
				ResourcePrices				  = _resourcePrices,
				Now							  = TimeUtil.NextFixedTime,
				PromiseIdCounter = _promiseIdCounter,
				
				FundsSingletonEntity = _fundsSingletonEntity,
				ResourceDeliveryPromisesLookup = SystemAPI.GetBufferLookup<ResourceDeliveryPromiseElement>(),
				DeliveryIdCounterLookup = SystemAPI.GetComponentLookup<DeliveryIdCounter>(),
				FundsSingletonLookup = SystemAPI.GetComponentLookup<FundsSingleton>(),
				RecipeProblemBufferLookup = SystemAPI.GetBufferLookup<RecipeProblemElement>(),
			}.Schedule( state.Dependency );

			// Freeing is scheduled behind both jobs, so the list lives until the execute job has
			// read it.
			autoRefillRequests.Dispose( state.Dependency );
		}
	}

	[BurstCompile]
	[WithAll(typeof(StationModuleData))]
	[WithNone(typeof(StationModuleConstructionData))]
	public partial struct CreateAutoRefillRequestsJob : IJobEntity
	{
		public NativeList<ResourceAutoRefillSystem.AutoRefillRequest> AutoRefillRequests;

		private void Execute(Entity e, in DynamicBuffer<ResourceReceptacleElement> incomingReceptacles, in DynamicBuffer<ResourceDeliveryPromiseElement> promises)
		{
			// Copying the NativeList struct keeps its underlying storage, so Add still fills the
			// system's list.
			var autoRefillRequests = AutoRefillRequests;

			// Get all resources incoming to this recipe maker
			var resources = new NativeHashMap<byte, float>( incomingReceptacles.Length, Allocator.Temp );
			// Promised amounts are added up per resource. Promises of 10 and 5 for one resource
			// give 15.
			for( var i = 0; i < promises.Length; i++ )
			{
				var promise = promises[ i ];

				var resourceType = ResourceTypes.ToNumber( promise.Resource );
				if ( resources.TryGetValue( resourceType, out var amount ) )
				{
					resources[ resourceType ] = amount + promise.Amount;
				}
				else
				{
					resources[ resourceType ] = promise.Amount;
				}
			}
			
			for( var i = 0; i < incomingReceptacles.Length; i++ )
			{
				var receptacle = incomingReceptacles[ i ];
				
				if ( !receptacle.IsInput )
					continue;

				var amount = resources.TryGetValue( ResourceTypes.ToNumber( receptacle.Resource ), out var incomingAmount )
					? receptacle.Amount + incomingAmount
					: receptacle.Amount;
				
				// The comparison is strict, so an amount equal to the threshold asks for nothing.
				// Stock 20 with 15 incoming is 35; with a threshold of 40 and a maximum of 100,
				// the request is 100 - 35 = 65.
				if ( amount < receptacle.AutoRefillThresholdAmount )
				{
					autoRefillRequests.Add( new ResourceAutoRefillSystem.AutoRefillRequest
					{
						Entity = e,
						Resource = receptacle.Resource,
						Amount = receptacle.AutoRefillMaxAmount - amount,
					} );
				}
			}
			
			// The temporary map is freed before the next entity is processed.
			resources.Dispose();

		}
	}
}
