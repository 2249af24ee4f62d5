/*
 * Packages the whole station into a nested JsonDictionary when a caller has queued a callback
 * through SchedulePackaging, then hands the result back on the same update. The static callback
 * slot is the only link between a caller and the system: OnUpdate does nothing while it is null
 * and clears it as soon as work starts. The snapshot takes in the delivery id counters, the
 * delivery configuration, values from the station controller, the orbit camera state, and one
 * entry per module. Modules come from the query built in OnCreate and are read chunk by chunk,
 * with optional components written only where a chunk has them.
 */
#nullable enable
using System;
using System.Diagnostics;
using Dorredor.DOTS.Data;
using Dorredor.DOTS.Utils;
using Dorredor.Serialization.Json;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Cameras;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Serialization
{
	/// <summary>
	/// The system responsible for creating serializable data from the station.
	/// </summary>
	public partial class StationPackagingSystem : StationControllerAwareSystemBase<StationPackagingSystemReference>
	{
		#region Member Data

		/// <summary>
		/// A pending request; a non-null value makes the next OnUpdate package the station. A
		/// second SchedulePackaging call before that update replaces the first callback, so only
		/// the latest one is invoked.
		/// </summary>
		private static Action<JsonDictionary>? _packageCallback;

		private EntityQuery _stationModulesQuery;

		#endregion

		#region Methods

		/// <summary>
		/// Only records the callback; the packaging itself waits for the system's next update.
		/// </summary>
		public static void SchedulePackaging(Action<JsonDictionary> callback)
		{
			_packageCallback = callback;
		}

		protected override void OnCreate()
		{
			base.OnCreate();

			// Excluding DestroyFlagComponentData keeps modules already marked for removal out of
			// the snapshot.
			_stationModulesQuery = GetEntityQuery(new EntityQueryDesc
			{
				All = new ComponentType[]
				{
					typeof(StationModuleData)
				},
				None = new ComponentType[]
				{
					typeof(DestroyFlagComponentData)
				}
			});
		}

		protected override void OnUpdate()
		{
			if (_packageCallback == null)
			{
				return;
			}
			// Completes outstanding jobs so the component data read below is not still being
			// written.
			Dependency.Complete();

			var stopwatch = new Stopwatch();
			stopwatch.Start();

			var callback = _packageCallback;
			// The slot is cleared before any building starts, so a request is consumed once; if
			// packaging throws, its callback is never invoked.
			_packageCallback = null;

			var stationController = StationController;
			var orbitCamera = OrbitCamera.Instance;

			var nextResourceDeliveryPromiseIdCounters = new JsonDictionary();
			foreach (var (idCounter, entity) in
					 SystemAPI.Query<RefRO<DeliveryIdCounter>>().WithAll<DeliveryIdSingleton>().WithEntityAccess())
			{
				// The id type lives in the shared component, and counters of type None are
				// skipped. Keys are the type's byte value as text and values are NextId as text,
				// so a type with byte value 2 and NextId 15 is written as "2": "15".
				var shared = EntityManager.GetSharedComponent<DeliveryIdSingleton>(entity);
				if (shared.IdType != ResourceDeliveryPromiseIdType.None)
				{
					nextResourceDeliveryPromiseIdCounters[((byte) shared.IdType).ToString()] =
						idCounter.ValueRO.NextId.ToString();
				}
			}

			var resourceDeliveryConfiguration = new JsonDictionary();
			// Without the singleton, deliveryConfiguration is still written, as an empty
			// dictionary.
			if (SystemAPI.TryGetSingleton<ResourceDeliveryConfigurationSingleton>(
					out var resourceDeliveryConfigurationSingleton))
			{
				resourceDeliveryConfiguration["autoFillNextDeliveryEnabled"] =
					resourceDeliveryConfigurationSingleton.AutoFillNextDeliveryEnabled;
				resourceDeliveryConfiguration["nextLaunchTime"] = resourceDeliveryConfigurationSingleton.NextLaunchTime;
				resourceDeliveryConfiguration["launchNow"] = resourceDeliveryConfigurationSingleton.LaunchNow;
			}

			// Inserted into packagedData before it is filled; the chunk loop adds entries to this
			// same dictionary object.
			var modules = new JsonDictionary();
			var packagedData = new JsonDictionary
			{
				["time"] = TimeUtil.NextFixedTime,
				["name"] = stationController.StationName,
				["showInterior"] = stationController.ShowInteriors,
				["funds"] = stationController.Funds,
				["nextResourceDeliveryPromiseIds"] = nextResourceDeliveryPromiseIdCounters,
				["deliveryConfiguration"] = resourceDeliveryConfiguration,
				["camera"] = new JsonDictionary
				{
					["focusPoint"] = orbitCamera.FocusPoint.PackageForJson(),
					["angles"] = orbitCamera.Angles.PackageForJson(),
					["distance"] = orbitCamera.Distance
				},
				["modules"] = modules
			};

			// Allocated with TempJob and disposed after the loop.
			var chunks = _stationModulesQuery.ToArchetypeChunkArray(Allocator.TempJob);
			var idData = GetComponentLookup<ModuleArchetypeData>(isReadOnly: true);

			for (var chunkIndex = 0; chunkIndex < chunks.Length; ++chunkIndex)
			{
				var chunk = chunks[chunkIndex];
				var entityTypeHandle = GetEntityTypeHandle();
				var entityData = chunk.GetNativeArray(entityTypeHandle);
				var transformTypeHandle = GetComponentTypeHandle<TransformData>(isReadOnly: true);
				var transformData = chunk.GetNativeArray(ref transformTypeHandle);
				var moduleTypeHandle = GetComponentTypeHandle<StationModuleData>(isReadOnly: true);
				var moduleData = chunk.GetNativeArray(ref moduleTypeHandle);
				var enabledTypeHandle = GetComponentTypeHandle<EnabledData>(isReadOnly: true);
				var enabledData = chunk.GetNativeArray(ref enabledTypeHandle);
				var sealedTypeHandle = GetComponentTypeHandle<ModuleSealedData>(isReadOnly: true);
				var sealedData = chunk.GetNativeArray(ref sealedTypeHandle);
				var constructionTypeHandle = GetComponentTypeHandle<StationModuleConstructionData>(isReadOnly: true);
				var constructionData = chunk.GetNativeArray(ref constructionTypeHandle);
				var connectionTypeHandle = GetBufferTypeHandle<StationModuleBufferElement>(isReadOnly: true);
				var connectionData = chunk.GetBufferAccessor(ref connectionTypeHandle);
				// A component missing from a chunk yields an empty array, which is why optional
				// data is tested with Length > 0. Transform, enabled, heat and connection data are
				// indexed without that test, so every queried module must have them.
				var heatTypeHandle = GetComponentTypeHandle<ContainedHeatData>(isReadOnly: true);
				var heatData = chunk.GetNativeArray(ref heatTypeHandle);
				var atmosphereTypeHandle = GetComponentTypeHandle<ContainedAtmosphereData>(isReadOnly: true);
				var atmosphereData = chunk.GetNativeArray(ref atmosphereTypeHandle);
				var desiredPressureTypeHandle =
					GetComponentTypeHandle<AtmosphereDesiredPressureData>(isReadOnly: true);
				var desiredPressureData = chunk.GetNativeArray(ref desiredPressureTypeHandle);
				var desiredGasMixTypeHandle =
					GetComponentTypeHandle<AtmosphereDesiredGasMixData>(isReadOnly: true);
				var desiredGasMixData = chunk.GetNativeArray(ref desiredGasMixTypeHandle);
				var incompleteResourcesTypeHandle =
					GetBufferTypeHandle<ResourceReceptacleElement>(isReadOnly: true);
				var incompleteResourcesData = chunk.GetBufferAccessor(ref incompleteResourcesTypeHandle);
				var resourceDeliveryPromiseTypeHandle =
					GetBufferTypeHandle<ResourceDeliveryPromiseElement>(isReadOnly: true);
				var resourceDeliveryPromisesData = chunk.GetBufferAccessor(ref resourceDeliveryPromiseTypeHandle);
				var scienceRecipeTypeHandle = GetComponentTypeHandle<SimpleScienceRecipeData>(isReadOnly: true);
				var scienceRecipeData = chunk.GetNativeArray(ref scienceRecipeTypeHandle);

				for (var entityIndex = 0; entityIndex < chunk.Count; ++entityIndex)
				{
					var moduleObj = new JsonDictionary();
					var entity = entityData[entityIndex];
					// Modules are keyed by entity Index alone, the same value the connections list
					// uses, so references between saved modules resolve by this key.
					modules[entity.Index.ToString()] = moduleObj;

					var position = (Vector3) transformData[entityIndex].Position;
					moduleObj["position"] = position.PackageForJson();

					var rotation = (Quaternion) transformData[entityIndex].Rotation;
					// Rotation is stored as Unity Euler angles in degrees, not as a quaternion.
					moduleObj["rotation"] = rotation.eulerAngles.PackageForJson();

					var module = moduleData[entityIndex];

					// The type id comes from the module's archetype entity, not from the module
					// entity itself.
					var typeId = idData[module.ArchetypeEntity].Id;
					moduleObj["typeId"] = typeId.ToString();

					var name = module.Name.ToString();
					moduleObj["name"] = name;

					var enabled = enabledData[entityIndex];
					moduleObj["enabled"] = enabled.Value;

					if (sealedData.Length > 0)
					{
						moduleObj["sealed"] = sealedData[entityIndex].Value;
					}

					if (constructionData.Length > 0)
					{
						var construction = constructionData[entityIndex];
						var jsonConstruction = new JsonDictionary
						{
							["startTime"] = construction.ConstructionStartTime,
							["duration"] = construction.ConstructionDuration
						};
						moduleObj["construction"] = jsonConstruction;
					}

					var modConnections = connectionData[entityIndex];
					var connections = new string[modConnections.Length];
					moduleObj["connections"] = connections;
					for (var i = 0; i < modConnections.Length; ++i)
					{
						var connection = (Entity) modConnections[i];
						// A null connection is kept as "-1" so each slot keeps its position and
						// the array keeps its length.
						if (connection == Entity.Null)
						{
							connections[i] = "-1";
						}
						else
						{
							connections[i] = connection.Index.ToString();
						}
					}

					var heat = heatData[entityIndex];
					moduleObj["heat"] = heat.Value;

					if (atmosphereData.Length > 0)
					{
						var atmoData = new JsonDictionary();
						moduleObj["atmosphere"] = atmoData;

						var atmosphere = atmosphereData[entityIndex].Value;
						// Only atmosphere resources are written, each keyed by its enum name; the
						// desired gas mix below uses the same keys.
						foreach (var resource in ResourceTypes.AtmosphereResources)
						{
							atmoData[resource.ToString()] = atmosphere[resource];
						}
					}

					if (desiredPressureData.Length > 0)
					{
						moduleObj["desiredPressure"] = desiredPressureData[entityIndex].Value;
					}

					if (desiredGasMixData.Length > 0)
					{
						var mixData = new JsonDictionary();
						moduleObj["desiredGasMix"] = mixData;

						var mix = desiredGasMixData[entityIndex].Value;
						foreach (var resource in ResourceTypes.AtmosphereResources)
						{
							mixData[resource.ToString()] = mix[resource];
						}
					}

					if (incompleteResourcesData.Length > 0)
					{
						var incomingResourcesData = new JsonDictionary();
						var outgoingResourcesData = new JsonDictionary();

						var incompleteResources = incompleteResourcesData[entityIndex];
						// Receptacles split by IsInput: inputs store Order as fillOrder plus the
						// auto-refill fractions, outputs store it as drainOrder. A resource
						// repeated in one direction keeps only the last entry.
						foreach (var resourceConstraint in incompleteResources)
						{
							if (resourceConstraint.IsInput)
							{
								incomingResourcesData[resourceConstraint.Resource.ToString()] =
									new JsonDictionary
									{
										["amount"] = resourceConstraint.Amount,
										["fillOrder"] = resourceConstraint.Order,
										["autoRefillThreshold"] =
											resourceConstraint.AutoRefillThresholdFraction,
										["autoRefillMaxAmount"] =
											resourceConstraint.AutoRefillMaxFraction,
										["configuredCapacityFraction"] =
											resourceConstraint.ConfiguredCapacityFraction
									};
							}
							else
							{
								outgoingResourcesData[resourceConstraint.Resource.ToString()] =
									new JsonDictionary
									{
										["amount"] = resourceConstraint.Amount,
										["drainOrder"] = resourceConstraint.Order,
										["configuredCapacityFraction"] = resourceConstraint.ConfiguredCapacityFraction
									};
							}
						}

						// A direction with no entries is left out of the module rather than
						// written empty.
						if (incomingResourcesData.Count > 0)
						{
							moduleObj["incomingResources"] = incomingResourcesData;
						}

						if (outgoingResourcesData.Count > 0)
						{
							moduleObj["outgoingResources"] = outgoingResourcesData;
						}
					}

					if (resourceDeliveryPromisesData.Length > 0)
					{
						// A list keeps the promises in buffer order.
						var resourceDeliveryPromises = new JsonList();
						moduleObj["deliveryPromises"] = resourceDeliveryPromises;

						foreach (var promise in resourceDeliveryPromisesData[entityIndex])
						{
							// Id parts and cost are written as strings, and the id type and
							// resource are written as their numbers.
							var promiseData = new JsonDictionary
							{
								["id"] = new JsonDictionary
								{
									["type"] = promise.Id.IdType.ToNumber().ToString(),
									["value"] = promise.Id.Value.ToString()
								},
								["resource"] = promise.Resource.ToNumber().ToString(),
								["amount"] = promise.Amount,
								["cost"] = promise.Cost.ToString(),
								["orderTime"] = promise.OrderTime
							};
							resourceDeliveryPromises.Add(promiseData);
						}
					}

					if (scienceRecipeData.Length > 0)
					{
						moduleObj["accumulatedScienceTime"] = scienceRecipeData[entityIndex].AccumulatedScienceTime;
					}
				}
			}

			chunks.Dispose();

			// A full collection is forced before the stopwatch stops, so its cost is included in
			// the logged time.
			System.GC.Collect();

			stopwatch.Stop();
			UnityEngine.Debug.Log($"Packaging took {stopwatch.ElapsedMilliseconds}ms.");

			// The callback runs synchronously on the main thread after the chunk array is
			// disposed.
			callback(packagedData);
		}

		#endregion
	}
}
