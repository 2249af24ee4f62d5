/*
 * Runs a shared static routine inside a Burst-compiled entity job. For each entity carrying both
 * buffers, it passes them to FillNextResourceDeliverySystem.DoJob along with the delivery
 * configuration entity and its lookup.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
	[BurstCompile]
	public partial struct FillNextDeliveryJob : IJobEntity
	{
		/// <summary>
		/// The scheduler must set this; DoJob reads the configuration through DeliveryConfigLookup
		/// at this entity.
		/// </summary>
		public Entity DeliveryConfigurationSingleton;

		public ComponentLookup<ResourceDeliveryConfigurationSingleton> DeliveryConfigLookup;

		private void Execute(ref DynamicBuffer<NextLaunchOrderIdCollectionSingletonElement> nextDeliveryIdsBuffer,
			in DynamicBuffer<ResourcePromiseCollectionSingletonElement> allPromisesBuffer)
		{
			FillNextResourceDeliverySystem.DoJob(ref nextDeliveryIdsBuffer, in allPromisesBuffer, DeliveryConfigurationSingleton, DeliveryConfigLookup);
		}
	}
}
