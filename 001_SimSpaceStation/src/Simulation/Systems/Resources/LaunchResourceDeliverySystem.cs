/*
 * Schedules LaunchNextDeliveryJob once per update. OnCreate caches the delivery-configuration and
 * funds singleton entities and makes a persistent copy of the resource descriptions. OnUpdate
 * reads the station survey to learn whether any docking port is enabled, then hands the job fresh
 * lookups and the fixed-step time. OnDestroy releases the copy.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
	/// <summary>
	/// The attribute adds an entry to Unity's Create menu for an asset that refers to
	/// LaunchResourceDeliverySystem.
	/// </summary>
	[CreateAssetMenu(menuName = "Systems/Resources/LaunchResourceDeliverySystem", fileName = "LaunchResourceDeliverySystem")]
	public sealed class LaunchResourceDeliverySystemReference : ISystemTypeReference<LaunchResourceDeliverySystem> { }

	public partial struct LaunchResourceDeliverySystem : ISystem
	{
		private Entity _deliveryConfigurationSingletonEntity;
		private Entity _fundsSingletonEntity;
		/// <summary>
		/// The system owns this map from OnCreate until OnDestroy.
		/// </summary>
		private NativeHashMap<byte, ResourceDescription> _resourceDescriptions;

		public void OnCreate(ref SystemState state)
		{
			_resourceDescriptions = ResourceDescription.GetNativeResourceDescriptionsCopy(Allocator.Persistent);
			// GetSingletonEntity throws unless exactly one entity matches, so both singletons must
			// exist when the system is created.
			_deliveryConfigurationSingletonEntity = state.GetEntityQuery(
				ComponentType.ReadOnly<ResourceDeliveryConfigurationSingleton>()).GetSingletonEntity();
			_fundsSingletonEntity = SystemAPI.QueryBuilder()
				.WithAll<FundsSingleton>().WithOptions(EntityQueryOptions.IncludeSystems).Build()
				.GetSingletonEntity();

			// Update is skipped until the survey singleton exists, so the GetSingleton call in
			// OnUpdate always finds it.
			state.RequireForUpdate<StationSurveySingleton>();
		}

		public void OnUpdate(ref SystemState state)
		{
			var enabledDockingPortCount = SystemAPI.QueryBuilder().WithAll<StationSurveySingleton>()
				.WithOptions(EntityQueryOptions.IncludeSystems).Build()
				.GetSingleton<StationSurveySingleton>().EnabledDockingPortCount;
			// A count of 0 gives false, and any count of 1 or more gives true.
			var stationHasEnabledDockingPorts = enabledDockingPortCount >= 1;

			// The job chains after earlier work, and its handle becomes the new dependency so
			// later systems wait for it.
			state.Dependency = new LaunchNextDeliveryJob()
			{
				DeliveryConfigurationSingletonEntity = _deliveryConfigurationSingletonEntity,
				DeliveryConfigLookup = state.GetComponentLookup<ResourceDeliveryConfigurationSingleton>(),
				FundsSingletonEntity = _fundsSingletonEntity,
				FundsLookup = state.GetComponentLookup<FundsSingleton>(),
				Now = TimeUtil.PreviousFixedTime,
				ResourceDescriptions = _resourceDescriptions,
				PromiseBufferLookup = state.GetBufferLookup<ResourceDeliveryPromiseElement>(),
				ResourceReceptacleBufferLookup = state.GetBufferLookup<ResourceReceptacleElement>(),
				StationHasEnabledDockingPorts = stationHasEnabledDockingPorts
			}.Schedule(state.Dependency);
		}

		public void OnDestroy(ref SystemState state)
		{
			// The map uses persistent allocation, so it must be disposed explicitly here.
			_resourceDescriptions.Dispose();
		}
	}
}
