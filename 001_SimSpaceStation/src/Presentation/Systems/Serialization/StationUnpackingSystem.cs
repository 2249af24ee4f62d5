/*
 * Restores a saved game from a JSON payload handed in through a static field and consumed on the
 * next update. The update waits for pending jobs, takes the payload and clears the field, then
 * restores the camera, the station-wide settings and the modules, in that order. Modules are
 * created through command buffers in a first pass, and a second pass links their connections using
 * a map from saved module ids to the new entities. Any required key that is missing makes GetValue
 * throw, which stops the load partway.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Cameras;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Scripting;
using Dorredor.DOTS.Utils;
using Dorredor.Serialization.Json;
using Debug = UnityEngine.Debug;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Serialization {
    /// <summary>
    /// System for loading a saved game.
    /// </summary>
    public partial class StationUnpackingSystem : StationControllerAwareSystemBase<StationUnpackingSystemReference> {
        /// <summary>
        /// Shared by all instances, and null means no load is pending. Only one payload is held, so
        /// a second ScheduleUnpacking before the next update replaces the first.
        /// </summary>
        private static JsonDictionary _payloadToUnpack;

        /// <summary>
        /// Only stores the payload, and the actual unpacking happens in the next OnUpdate.
        /// </summary>
        public static void ScheduleUnpacking(JsonDictionary payload) {
            _payloadToUnpack = payload;
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        [Preserve]
        protected override void OnUpdate() {
            if (_payloadToUnpack == null) {
                return;
            }

            // Running jobs are finished first because the steps below write through EntityManager,
            // SystemAPI singletons and command buffers on the main thread.
            Dependency.Complete();

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            var payload = _payloadToUnpack;
            // The field is cleared before unpacking, so a payload whose unpacking throws is not
            // tried again on the following update.
            _payloadToUnpack = null;

            UnpackCamera(payload);
            UnpackStation(payload);
            UnpackModules(payload);

            stopWatch.Stop();

            Debug.Log($"Unpacking took {stopWatch.ElapsedMilliseconds}ms.");
        }

        /// <summary>
        /// Needs a "camera" object with "focusPoint", "angles" and "distance". The two vectors must
        /// parse, or the method throws, and distance is read as a double and narrowed to float.
        /// </summary>
        private static void UnpackCamera(JsonDictionary payload) {
            var cam = OrbitCamera.Instance;
            var cameraPayload = GetValue<JsonDictionary>(payload, "camera");
            if (!GetValue<JsonDictionary>(cameraPayload, "focusPoint").TryParse(out Vector3 focusPoint)) {
                throw new Exception("Malformed focus point encountered.");
            }
            cam.FocusPoint = focusPoint;
            if (!GetValue<JsonDictionary>(cameraPayload, "angles").TryParse(out Vector2 angles)) {
                throw new Exception("Malformed angles encountered.");
            }
            cam.Angles = angles;
            cam.Distance = (float)GetValue<double>(cameraPayload, "distance");
        }

        private void UnpackStation(JsonDictionary payload) {
            StationController.StationName = GetValue<string>(payload, "name");

            StationController.ShowInteriors = GetValue<bool>(payload, "showInterior");

            // The saved funds are added to the current balance rather than set. The cast drops any
            // fraction, so 1234.9 becomes 1234.
            StationController.AddFunds((ulong)GetValue<double>(payload, "funds"));

            // Optional. Keys are the id type as a decimal string and values are the next id, so an
            // entry "2": "17" loads next id 17 for type 2. Type 0 is skipped.
            if (payload.TryGetValue("nextResourceDeliveryPromiseIds", out JsonDictionary nextResourceDeliveryPromiseIds)) {
                foreach (var (typeString, id) in nextResourceDeliveryPromiseIds) {
                    var typeByte = byte.Parse(typeString);
                    if (typeByte == 0) {
                        continue;
                    }
                    var type = (ResourceDeliveryPromiseIdType)typeByte;
                    var value = uint.Parse(id.ToString());
                    DeliveryIdSingleton.LoadNextId(EntityManager, type, value);
                }
            }

            // Each setting is applied only when its key is present, so absent keys leave the
            // singleton's current value.
            if (payload.TryGetValue("deliveryConfiguration", out JsonDictionary deliveryConfigurationPayload)) {
                ref var deliveryConfiguration = ref SystemAPI.GetSingletonRW<ResourceDeliveryConfigurationSingleton>().ValueRW;
                if (deliveryConfigurationPayload.TryGetValue("autoFillNextDeliveryEnabled", out bool autoFillNextDeliveryEnabled)) {
                    deliveryConfiguration.AutoFillNextDeliveryEnabled = autoFillNextDeliveryEnabled;
                }
                if (deliveryConfigurationPayload.TryGetValue("nextLaunchTime", out double nextLaunchTime)) {
                    deliveryConfiguration.NextLaunchTime = (float)nextLaunchTime;
                }
                if (deliveryConfigurationPayload.TryGetValue("launchNow", out bool launchNow)) {
                    deliveryConfiguration.LaunchNow = launchNow;
                }
            }

            var time = GetValue<double>(payload, "time");
            TimeUtil.TimeOffset = 0;
            // The offset is zeroed before NextFixedTime is read, so the new offset comes from that
            // value with no offset set. For example, a saved time of 500 with NextFixedTime at 20
            // gives an offset of 480.
            TimeUtil.TimeOffset = (float)time - TimeUtil.NextFixedTime;
        }

        /// <summary>
        /// Uses two passes so that connections can name modules that appear later in the payload.
        /// </summary>
        private void UnpackModules(JsonDictionary payload) {
            var modulesPayload = GetValue<JsonDictionary>(payload, "modules");

            var moduleIdToEntity = new Dictionary<string, Entity>();
            var token = StationController.WorldBehaviour.GetCreationBufferToken();
            // Holds the command buffer returned by the most recent CreateModule, which the
            // connection pass then uses.
            EntityCommandBuffer buffer = default;

            foreach (var (moduleIdString, modulePayloadRaw) in modulesPayload) {
                var modulePayload = (JsonDictionary)modulePayloadRaw;

                if (!GetValue<JsonDictionary>(modulePayload, "position").TryParse(out Vector3 position)) {
                    throw new Exception($"Malformed position encountered in module {moduleIdString}.");
                }
                if (!GetValue<JsonDictionary>(modulePayload, "rotation").TryParse(out Vector3 rotationEuler)) {
                    throw new Exception($"Malformed rotation encountered in module {moduleIdString}.");
                }
                // The saved rotation is in Euler degrees, as Quaternion.Euler expects.
                var rotation = Quaternion.Euler(rotationEuler);

                var moduleName = GetValue<string>(modulePayload, "name");

                // The type id is stored as a string and must parse as a ulong.
                if (!ulong.TryParse(GetValue<string>(modulePayload, "typeId"), out var typeId)) {
                    throw new Exception($"Malformed type ID encountered in module {moduleIdString}.");
                }

                var module = StationController.GetModuleTypeForId(typeId);
                // All later component writes for this module go through the buffer returned here.
                var (moduleEntity, updatedBuffer) = StationController.CreateModule(module, position, rotation, token, moduleName);

                // "enabled" is required, and "sealed" is applied only when present.
                var isModuleEnabled = GetValue<bool>(modulePayload, "enabled");
                updatedBuffer.SetComponent(moduleEntity, new EnabledData { Value = isModuleEnabled });
                if (modulePayload.TryGetValue("sealed", out bool isModuleSealed)) {
                    updatedBuffer.SetComponent(moduleEntity, new ModuleSealedData(isModuleSealed));
                }

                // A construction component is added only for modules saved while under
                // construction.
                if (modulePayload.TryGetValue("construction", out JsonDictionary constructionPayload)) {
                    var startTime = (float)GetValue<double>(constructionPayload, "startTime");
                    var duration = (float)GetValue<double>(constructionPayload, "duration");
                    updatedBuffer.AddComponent(moduleEntity, new StationModuleConstructionData {
                        ConstructionStartTime = startTime,
                        ConstructionDuration = duration,
                    });
                }

                if (modulePayload.TryGetValue("heat", out double heat)) {
                    updatedBuffer.SetComponent(moduleEntity, new ContainedHeatData((float)heat));
                }

                if (modulePayload.TryGetValue("atmosphere", out JsonDictionary atmospherePayload)) {
                    var atmosphere = new AtmosphereData();
                    // Only the known atmosphere resources are read, each under its resource name.
                    // Any resource missing from the save keeps AtmosphereData's default.
                    foreach (var r in ResourceTypes.AtmosphereResources) {
                        if (atmospherePayload.TryGetValue(r.ToString(), out double amount)) {
                            atmosphere[r] = (float)amount;
                        }
                    }
                    updatedBuffer.SetComponent(moduleEntity, new ContainedAtmosphereData(atmosphere));
                }

                if (modulePayload.TryGetValue("desiredPressure", out double desiredPressure)) {
                    updatedBuffer.SetComponent(moduleEntity, new AtmosphereDesiredPressureData((float)desiredPressure));
                }

                if (modulePayload.TryGetValue("desiredGasMix", out JsonDictionary desiredGasMixPayload)) {
                    var desiredGasMix = new AtmosphereData();
                    foreach (var r in ResourceTypes.AtmosphereResources) {
                        if (desiredGasMixPayload.TryGetValue(r.ToString(), out double amount)) {
                            desiredGasMix[r] = (float)amount;
                        }
                    }
                    // The desired gas mix is normalized before it is stored.
                    updatedBuffer.SetComponent(moduleEntity, new AtmosphereDesiredGasMixData(desiredGasMix.Normalized()));
                }

                // Either one stays null when its key is absent, which the port loop checks for.
                modulePayload.TryGetValue("incomingResources", out JsonDictionary incomingResourcesPayload);
                modulePayload.TryGetValue("outgoingResources", out JsonDictionary outgoingResourcesPayload);
                // Receptacles are built from the recipe's ports, not from the save. Saved amounts
                // are matched to ports by resource name, and saved resources with no matching port
                // are ignored.
                if (module.Recipe != null && module.Recipe.Ports.Count > 0) {
                    var receptacles = updatedBuffer.AddBuffer<ResourceReceptacleElement>(moduleEntity);
                    foreach (var port in module.Recipe.Ports) {
                        var element = new ResourceReceptacleElement {
                            Resource = port.Resource,
                            Direction = port.Direction,
                            Capacity = port.Capacity,
                            Order = port.Order,
                            MaxRatePerSecond = port.MaxRate,
                            ConfiguredCapacityFraction = 1f,
                        };
                        // Any direction other than Out counts as incoming, which decides which
                        // saved resources block is searched.
                        var isIncoming = port.Direction != ResourceDirection.Out;
                        var resourcesPayload = isIncoming ? incomingResourcesPayload : outgoingResourcesPayload;
                        if (resourcesPayload != null && resourcesPayload.TryGetValue(port.Resource.ToString(), out object resourcePayloadRaw)) {
                            var resourcePayload = (JsonDictionary)resourcePayloadRaw;
                            // When a port's resource is found in the save, its "amount" is
                            // required.
                            element.Amount = (float)GetValue<double>(resourcePayload, "amount");
                            if (resourcePayload.TryGetValue("configuredCapacityFraction", out double configuredCapacityFractionPayload)) {
                                element.ConfiguredCapacityFraction = (float)configuredCapacityFractionPayload;
                            }
                            // Auto-refill settings are restored only for incoming ports.
                            if (isIncoming) {
                                if (resourcePayload.TryGetValue("autoRefillThreshold", out double autoRefillThresholdPayload)) {
                                    element.AutoRefillThresholdFraction = (float)autoRefillThresholdPayload;
                                }
                                if (resourcePayload.TryGetValue("autoRefillMaxAmount", out double autoRefillMaxAmountPayload)) {
                                    element.AutoRefillMaxFraction = (float)autoRefillMaxAmountPayload;
                                }
                            }
                        }
                        receptacles.Add(element);
                    }
                    if (module.Recipe is BatteryRecipeDefinition) {
                        // The battery's previous charge is seeded from the loaded amount in its
                        // Energy output receptacle.
                        updatedBuffer.SetComponent(moduleEntity, new BatteryRecipeData { PreviousChargeAmount = receptacles.GetOutput(Resource.Energy).element.Amount });
                    }
                }

                // Each promise's type, value, resource and cost are stored as strings and parsed,
                // while amount and order time are numbers. Each promise is tied to the module's
                // new entity.
                if (modulePayload.TryGetValue("deliveryPromises", out JsonList deliveryPromisesJsonList)) {
                    var deliveryPromises = updatedBuffer.AddBuffer<ResourceDeliveryPromiseElement>(moduleEntity);
                    foreach (JsonDictionary deliveryPromisePayload in deliveryPromisesJsonList) {
                        var id = deliveryPromisePayload.GetDictionary("id");
                        var deliveryPromise = new ResourceDeliveryPromiseElement {
                            Id = new ResourceDeliveryPromiseId(
                                byte.Parse(id.GetString("type")).ToResourceDeliveryPromiseIdType(),
                                uint.Parse(id.GetString("value"))),
                            Resource = byte.Parse(deliveryPromisePayload.GetString("resource")).ToResource(),
                            Amount = (float)deliveryPromisePayload.GetNumber("amount").Value,
                            Cost = ulong.Parse(deliveryPromisePayload.GetString("cost")),
                            OrderTime = (float)deliveryPromisePayload.GetNumber("orderTime").Value,
                            Entity = moduleEntity,
                        };
                        deliveryPromises.Add(deliveryPromise);
                    }
                }

                // Specialized recipes.

                if (modulePayload.TryGetValue("accumulatedScienceTime", out double accumulatedScienceTime)) {
                    // A science module's accumulated time is applied only when it was saved.
                    updatedBuffer.SetComponent(moduleEntity, new SimpleScienceRecipeData { AccumulatedScienceTime = (float)accumulatedScienceTime });
                }

                // Records the new entity under its saved id so the connection pass can resolve it.
                moduleIdToEntity[moduleIdString] = moduleEntity;
                buffer = updatedBuffer;
            }

            // SetBuffer replaces the connection buffer's contents, and saved order is kept. "-1"
            // stands for an empty slot stored as Entity.Null, while any other id missing from the
            // map throws. With no modules this loop does not run, so the default buffer is never
            // used.
            foreach (var (moduleIdString, moduleEntity) in moduleIdToEntity) {
                var modulesBuffer = buffer.SetBuffer<StationModuleBufferElement>(moduleEntity);
                var modulePayload = GetValue<JsonDictionary>(modulesPayload, moduleIdString);
                foreach (string connectedModuleIdString in GetValue<JsonList>(modulePayload, "connections")) {
                    var connectedModule = (connectedModuleIdString == "-1") ? Entity.Null : moduleIdToEntity[connectedModuleIdString];
                    modulesBuffer.Add(new StationModuleBufferElement { Value = connectedModule });
                }
            }

            // Forces a garbage collection once the load is done.
            GC.Collect();
        }

        /// <summary>
        /// Throws an exception naming the key whenever TryGetValue does not return a value of type
        /// T.
        /// </summary>
        private static T GetValue<T>(JsonDictionary payload, string key) {
            if (payload.TryGetValue<T>(key, out var value)) {
                return value;
            }
            throw new Exception($"'{key}' not found.");
        }
    }
}
