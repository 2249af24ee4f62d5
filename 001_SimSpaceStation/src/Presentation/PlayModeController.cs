/*
 * Runs the station's play mode. It turns the pause and speed toggles and the space key into
 * Time.timeScale and physics stepping, opens a context menu for a clicked module and refreshes it
 * every frame, and turns menu edits and purchases into entity changes. Most changes to the
 * selected module are recorded in an entity command buffer and applied when that buffer plays
 * back, so reads made in the same frame still show the old values. Two entity queries created in
 * Start locate singleton buffers for launch order ids and resource promises; OnDestroy disposes
 * them.
 */
using System;
using Dorredor.DOTS.Systems.EntityCommandBufferSystems;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.UI;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

namespace Dorredor.SimSpaceStation.Presentation
{
    public sealed class PlayModeController : ModeController
    {
        [SerializeField]
        [ColorUsage(true, false)]
        private Color _pauseScreenEdgeColor = Color.white;

        [SerializeField]
        private StationController _stationController;

        [SerializeField]
        private MainUiController _mainUiController;
        
        [SerializeField]
        private PlayContextMenuController _playContextMenuController;

        [SerializeField]
        private Toggle _pauseToggle;
        
        [SerializeField]
        private Toggle _simX1Toggle;
        
        [SerializeField]
        private Toggle _simX2Toggle;
        
        [SerializeField]
        private Toggle _simX3Toggle;
        
        /// <summary>
        /// Pause and speed are stored separately, so pausing keeps the chosen speed for when play
        /// resumes.
        /// </summary>
        private bool _desiredPaused = false;
        
        private float _desiredTimeScale = 1f;
        
        /// <summary>
        /// The module shown in the context menu. Every SetContextModule method, every purchase and
        /// every cancel acts on it.
        /// </summary>
        private StationModulePresentation _contextModule;

        private EntityQuery _resourcePromiseCollectionSingletonQuery;
        
        private EntityQuery _nextLaunchOrderIdCollectionSingletonQuery;

        private void Start()
        {
            // Both queries come from the station controller's EntityManager. This one is
            // read-write because ModifyPromisesCollectionSingleton writes into its buffer.
            _resourcePromiseCollectionSingletonQuery = _stationController.EntityManager.CreateEntityQuery(
                ComponentType.ReadWrite<ResourcePromiseCollectionSingletonElement>());
            _nextLaunchOrderIdCollectionSingletonQuery = _stationController.EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NextLaunchOrderIdCollectionSingletonElement>());
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Reapplies the stored pause state and speed on return from another mode, such as
            // build mode, which sets the time scale to zero.
            ApplyTimeFactor();
        }

        private void Update()
        {
            // Space is ignored while a TMP input field has focus, so typing a space does not pause
            // the game.
            if (Keyboard.current != null &&
                Keyboard.current.spaceKey.wasPressedThisFrame &&
                !IsTypingInInputField())
            {
                // Only the toggle states change here; SetPaused is not called directly. When
                // paused, the toggle matching the stored speed is switched on rather than the
                // pause toggle, so resuming keeps the previous speed.
                if (_desiredPaused)
                    SpeedToggleFor(_desiredTimeScale).isOn = true;
                else
                    _pauseToggle.isOn = true;
            }
        }

        private Toggle SpeedToggleFor(float timeScale)
        {
            // Speed 2 maps to the X2 toggle and speed 4 to the X3 toggle, since OnSimX3Clicked
            // sets 4. Any other value, including 1, gives the X1 toggle.
            if (Mathf.Approximately(timeScale, 2f)) return _simX2Toggle;
            if (Mathf.Approximately(timeScale, 4f)) return _simX3Toggle;
            return _simX1Toggle;
        }

        private static bool IsTypingInInputField()
        {
            var es = EventSystem.current;
            var selected = es ? es.currentSelectedGameObject : null;
            // Having no EventSystem, or no selected object, counts as not typing.
            return selected != null && selected.TryGetComponent<TMP_InputField>(out var field) && field.isFocused;
        }

        private void LateUpdate()
        {
            // Refreshes the menu after Update on every frame it is visible, so its values follow
            // the simulation.
            if (_playContextMenuController.gameObject.activeInHierarchy)
                SetContextMenuContents();
        }

        protected override void OnDisable()
        {
            _playContextMenuController.Hide();
            base.OnDisable();
        }
        
        private void OnDestroy()
        {
            // Each disposal has its own try block, so an exception from the first does not skip
            // the second. Exceptions are swallowed.
            try
            {
                _resourcePromiseCollectionSingletonQuery.Dispose();
            }
            catch (Exception)
            {
                // ignored
            }
            
            try
            {
                _nextLaunchOrderIdCollectionSingletonQuery.Dispose();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The setters store the requested value, then reapply pause and speed together.
        /// </summary>
        private void SetTimeScale(float factor)
        {
            _desiredTimeScale = factor;
            ApplyTimeFactor();
        }

        private void SetPaused(bool active)
        {
            _desiredPaused = active;
            ApplyTimeFactor();
        }

        private void ApplyTimeFactor()
        {
            // Script simulation mode stops automatic physics steps while paused; FixedUpdate mode
            // resumes them.
            if (_desiredPaused)
            {
                Time.timeScale = 0;
                Physics.simulationMode = SimulationMode.Script;
                _mainUiController.ScreenEdgesColor = _pauseScreenEdgeColor;
            }
            else
            {
                Time.timeScale = _desiredTimeScale;
                Physics.simulationMode = SimulationMode.FixedUpdate;
                _mainUiController.ScreenEdgesColor = ScreenEdgeColor;
            }
        }

        public void OnPauseClicked()
        {
            // Each button first requests this mode on the station controller, so pressing one from
            // another mode switches to play mode.
            _stationController.Mode = GetType();
            SetPaused(true);
        }

        public void OnSimX1Clicked()
        {
            _stationController.Mode = GetType();
            // Unpausing and setting the speed each call ApplyTimeFactor, and the second call
            // leaves the requested speed in effect.
            SetPaused(false);
            SetTimeScale(1f);
        }

        public void OnSimX2Clicked()
        {
            _stationController.Mode = GetType();
            SetPaused(false);
            SetTimeScale(2f);
        }

        public void OnSimX3Clicked()
        {
            _stationController.Mode = GetType();
            SetPaused(false);
            SetTimeScale(4f);
        }

        public override void OnModuleClicked(StationModulePresentation module)
        {
            // Modifier keys change what a click does. Enable flips EnabledData, Seal flips
            // ModuleSealedData only on modules that have it, and a plain click opens the context
            // menu.
            if (Modifiers.Enable)
            {
                var ecb = CreatePostManagedMonoBehaviourEcb();
                // The new value is the inverse of what the presentation reports now, and it takes
                // effect when the command buffer plays back.
                ecb.SetComponent(module.Entity, new EnabledData(!module.Enabled));
            }
            else if (Modifiers.Seal)
            {
                if (!_stationController.EntityManager.HasComponent<ModuleSealedData>(module.Entity)) return;
                var ecb = CreatePostManagedMonoBehaviourEcb();
                ecb.SetComponent(module.Entity, new ModuleSealedData(!module.Sealed));
            }
            else
            {
                _contextModule = module;
                _playContextMenuController.Show();
                _playContextMenuController.ModuleNameValue = module.name;
                // The name and enabled flag are set once here; SetContextMenuContents fills in
                // everything else each frame.
                _playContextMenuController.ModuleEnabledValue = module.Enabled;
            }
        }

        public override void OnConnectionClicked(StationModuleConnection connection)
        {
            Debug.LogWarning("Should not be able to click on connections while PlayModeController is enabled!");
        }

        public void SetContextModuleEnabledChanged(bool newValue)
        {
            // An unchanged value is skipped so no needless command is recorded.
            if (_contextModule.Enabled == newValue) return;
            var ecb = CreatePostManagedMonoBehaviourEcb();
            ecb.SetComponent(_contextModule.Entity, new EnabledData(newValue));
        }

        public void SetContextModuleSealedChanged(bool newValue)
        {
            if (_contextModule.Sealed == newValue) return;
            var ecb = CreatePostManagedMonoBehaviourEcb();
            ecb.SetComponent(_contextModule.Entity, new ModuleSealedData(newValue));
        }

        public void SetContextModuleDesiredPressureChanged(float newValue)
        {
            if (Mathf.Approximately(_contextModule.DesiredPressure, newValue)) return;
            var ecb = CreatePostManagedMonoBehaviourEcb();
            ecb.SetComponent(_contextModule.Entity, new AtmosphereDesiredPressureData(newValue));
        }

        public void SetContextModuleDesiredGasMixChanged(AtmosphereData newValue)
        {
            // Only the N2 share is compared to decide whether the mix changed.
            if (Mathf.Approximately(_contextModule.DesiredGasMixRatio.N2, newValue.N2)) return;
            var ecb = CreatePostManagedMonoBehaviourEcb();
            ecb.SetComponent(_contextModule.Entity, new AtmosphereDesiredGasMixData(newValue));
        }

        public void SetContextModuleAutoRefillThresholdChanged(float amount, Resource resource)
        {
            var receptacles = _contextModule.ResourceReceptacles;
            var changed = false;
            for (var i = 0; i < receptacles.Length; i++)
            {
                var element = receptacles[i];
                // Only input receptacles holding the given resource are touched, and the loop
                // stops at the first one whose value actually changes.
                if (!element.IsInput || element.Resource != resource) continue;
                if (Mathf.Approximately(element.AutoRefillThresholdFraction, amount)) continue;
                element.AutoRefillThresholdFraction = amount;
                receptacles[i] = element;
                changed = true;
                break;
            }
            // Nothing is written when no receptacle matched or the value was already equal.
            if (!changed) return;
            WriteReceptaclesBack(receptacles);
        }

        public void SetContextModuleAutoRefillMaxAmountChanged(float amount, Resource resource)
        {
            var receptacles = _contextModule.ResourceReceptacles;
            var changed = false;
            for (var i = 0; i < receptacles.Length; i++)
            {
                var element = receptacles[i];
                if (!element.IsInput || element.Resource != resource)
                    continue;
                if (Mathf.Approximately(element.AutoRefillMaxFraction, amount))
                    continue;
                element.AutoRefillMaxFraction = amount;
                receptacles[i] = element;
                changed = true;
                break;
            }
            if (!changed) return;
            WriteReceptaclesBack(receptacles);
        }

        public void SetContextModuleConfiguredCapacityFraction(float configuredCapacityFraction, Resource resource)
        {
            var receptacles = _contextModule.ResourceReceptacles;
            var changed = false;
            for (var i = 0; i < receptacles.Length; i++)
            {
                var element = receptacles[i];
                // Unlike the auto-refill setters, this updates every receptacle of the resource,
                // input or not, and does not stop at the first match.
                if (element.Resource != resource) continue;
                if (Mathf.Approximately(element.ConfiguredCapacityFraction, configuredCapacityFraction)) continue;
                element.ConfiguredCapacityFraction = configuredCapacityFraction;
                receptacles[i] = element;
                changed = true;
            }
            if (!changed) return;
            WriteReceptaclesBack(receptacles);
        }

        public void DumpExcessResourceFromContextModule(Resource resource)
        {
            // Energy is never dumped.
            if (resource == Resource.Energy) return;
            
            var receptacles = _contextModule.ResourceReceptacles;
            var changed = false;

            for (var i = 0; i < receptacles.Length; i++)
            {
                var element = receptacles[i];
                if (element.Resource != resource) continue;
                // Any amount above ConfiguredCapacity is cut down to it: Amount 120 with
                // ConfiguredCapacity 100 becomes 100. Amounts at or below the limit are left
                // alone.
                if (element.Amount <= element.ConfiguredCapacity) continue;
                element.Amount = element.ConfiguredCapacity;
                receptacles[i] = element;
                changed = true;
            }
            
            if (!changed) return;
            WriteReceptaclesBack(receptacles);
        }

        private void WriteReceptaclesBack(ResourceReceptacleElement[] receptacles)
        {
            // An empty array records nothing, which leaves the buffer as it is.
            if (receptacles.Length < 1) return;
            var ecb = CreatePostManagedMonoBehaviourEcb();
            // SetBuffer yields an empty buffer that replaces the entity's buffer on playback, so
            // every element is appended, not only the changed ones.
            var buf = ecb.SetBuffer<ResourceReceptacleElement>(_contextModule.Entity);
            for (var i = 0; i < receptacles.Length; i++)
                buf.Add(receptacles[i]);
        }

        private void SetContextMenuContents()
        {
            var heat = _contextModule.ContainedHeat;
            var heatCapacity = _contextModule.HeatCapacity;
            var heatRate = _contextModule.GeneratedHeat;
            var heatBreakdown = _contextModule.GetResourceRateBreakdown(Resource.Heat);
            _playContextMenuController.SetHeatData(heat, heatCapacity, heatRate, heatBreakdown);

            var atmoCapacity = _contextModule.AtmosphereCapacity;
            var atmoSealed = _contextModule.Sealed;
            var containedAtmo = _contextModule.ContainedAtmosphere;
            _playContextMenuController.SetAtmosphereData(atmoCapacity, atmoSealed, containedAtmo);

            var atmoPressurized = _contextModule.PressurizesAtmosphere;
            var desiredAtmo = _contextModule.DesiredGasMixRatio;
            var desiredPressure = _contextModule.DesiredPressure;
            _playContextMenuController.SetPressurizationData(atmoPressurized, desiredAtmo, desiredPressure);

            // The Temp array is disposed by the using declaration when the method ends.
            using var singletonEntities = _nextLaunchOrderIdCollectionSingletonQuery.ToEntityArray(Allocator.Temp);
            
            // Stays default when no singleton exists, so the menu then receives an uncreated
            // buffer.
            DynamicBuffer<NextLaunchOrderIdCollectionSingletonElement> nextLaunchOrderIdCollectionSingletonBuffer = default;
            if (singletonEntities.Length >= 1)
                nextLaunchOrderIdCollectionSingletonBuffer = _stationController.EntityManager.GetBuffer<NextLaunchOrderIdCollectionSingletonElement>(singletonEntities[0]);
            
            _playContextMenuController.SetResourceData(
                _contextModule.ResourceReceptacles,
                _contextModule.DeliveryPromises,
                nextLaunchOrderIdCollectionSingletonBuffer,
                _contextModule.GetResourceRate,
                _contextModule.GetResourceRateBreakdown);

            _playContextMenuController.SetDebugData(_contextModule.IsDebugModule);
        }

        public bool TryBuyResourceIntoContextModule(Resource resourceType, float amount, ulong cost)
        {
            // A local helper, so every rejection logs the requested amount, the resource and the
            // price.
            void LogResourcePurchaseWarning(string message)
            {
                Debug.LogWarning($"Attempted to buy {amount}x{resourceType.ToString()} for {cost} credits but {message}.");
            }

            if (amount <= 0f)
            {
                LogResourcePurchaseWarning("the amount was negative");
                return false;
            }

            // cost is unsigned, so this check rejects only zero.
            if (cost <= 0)
            {
                LogResourcePurchaseWarning("the cost was negative");
                return false;
            }
            
            // An early funds check. The actual deduction happens later in TrySpendFunds, which can
            // still fail.
            if (!_stationController.AreFundsAvailable(cost))
            {
                LogResourcePurchaseWarning("there are not enough funds available (pre-check)");
                return false;
            }

            // Verify the module can receive incoming resources and the receptacle accommodates the resource
            if (!_stationController.EntityManager.HasComponent<ResourceReceptacleElement>(_contextModule.Entity))
            {
                LogResourcePurchaseWarning("the module can't receive incoming resources");
                return false;
            }
            
            if (!_stationController.EntityManager.HasComponent<ResourceDeliveryPromiseElement>(_contextModule.Entity))
            {
                LogResourcePurchaseWarning("the module can't have delivery promises");
                return false;
            }


            // Get capacity
            var receptacles = _stationController.EntityManager.GetBuffer<ResourceReceptacleElement>(_contextModule.Entity);
            var receptacleResourceCapacity = 0f;
            var receptacleResourceAmount = 0f;
            for (var i = 0; i < receptacles.Length; i++)
            {
                var receptacle = receptacles[i];
                if (!receptacle.IsInput || receptacle.Resource != resourceType) continue;
                // Only the first matching input receptacle is used.
                receptacleResourceCapacity = receptacle.Capacity;
                receptacleResourceAmount = receptacle.Amount;
                break;
            }

            if (receptacleResourceCapacity <= 0f)
            {
                LogResourcePurchaseWarning("the module has no capacity for that type of resource");
                return false;
            }

            // Get prior promises
            var existingDeliveryPromises = _stationController.EntityManager.GetBuffer<ResourceDeliveryPromiseElement>(_contextModule.Entity);
            var existingDeliveryPromisesTotal = 0f;
            for (var i = 0; i < existingDeliveryPromises.Length; i++)
            {
                var deliveryPromise = existingDeliveryPromises[i];
                if (deliveryPromise.Resource != resourceType) continue;
                existingDeliveryPromisesTotal += deliveryPromise.Amount;
            }

            // Free space subtracts promised but undelivered amounts. With capacity 100, stock 30
            // and promises of 50, 20 remains, so buying 25 fails and buying 20 succeeds.
            var totalPredictedFutureStock = receptacleResourceAmount + existingDeliveryPromisesTotal;
            var remainingCapacity = receptacleResourceCapacity - totalPredictedFutureStock;
            if (remainingCapacity < amount)
            {
                LogResourcePurchaseWarning("there is not enough available capacity");
                return false;
            }

            // Funds are spent only after every other check has passed, so a rejection earlier on
            // leaves funds untouched.
            if (!_stationController.TrySpendFunds(cost))
            {
                LogResourcePurchaseWarning("there are not enough funds available (time of spend)");
                return false;
            }

            // Buy the resources
            var ecb = CreatePostManagedMonoBehaviourEcb();
            // The promise is appended through the command buffer, with a new manual id and the
            // presentation time as its order time.
            ecb.AppendToBuffer(
                _contextModule.Entity,
                new ResourceDeliveryPromiseElement
                {
	                Id = _stationController.NextManualDeliveryPromiseId,
                    Resource = resourceType,
                    Amount = amount,
                    Cost = cost,
                    OrderTime = TimeUtil.PresentationTime,
                    Entity = _contextModule.Entity
                });
            return true;
        }

        public void BuyResourceIntoContextModuleUpToAmount(Resource resourceType, float amount)
        {
            void LogResourcePurchaseWarning(string message)
            {
                Debug.LogWarning($"Attempted to buy up to {amount}x{resourceType.ToString()} but {message}.");
            }

            if (amount <= 0f)
            {
                LogResourcePurchaseWarning("the amount was negative");
                return;
            }

            // Verify the module can receive incoming resources and the receptacle accommodates the resource
            if (!_stationController.EntityManager.HasComponent<ResourceReceptacleElement>(_contextModule.Entity))
            {
                LogResourcePurchaseWarning("the module can't receive incoming resources");
                return;
            }
            
            if (!_stationController.EntityManager.HasComponent<ResourceDeliveryPromiseElement>(_contextModule.Entity))
            {
                LogResourcePurchaseWarning("the module can't have delivery promises");
                return;
            }

            // Price per unit; the affordable amount is Funds divided by this price.
            var buyRate = ResourcePrices.Buy[resourceType];
            var maxStationCanAfford = (float)_stationController.Funds / buyRate;
            if (maxStationCanAfford <= 0f)
            {
                LogResourcePurchaseWarning("there are not enough funds available (pre-check)");
                return;
            }

            // The request is capped first by what the funds allow, then by the remaining capacity.
            var purchaseAmount = Mathf.Min(amount, maxStationCanAfford);
            
            // Get capacity
            var receptacles = _stationController.EntityManager.GetBuffer<ResourceReceptacleElement>(_contextModule.Entity);
            var receptacleResourceCapacity = 0f;
            var receptacleResourceAmount = 0f;
            for (var i = 0; i < receptacles.Length; i++)
            {
                var receptacle = receptacles[i];
                if (receptacle.Resource != resourceType || !receptacle.IsInput) continue;
                // Unlike TryBuyResourceIntoContextModule, capacity and stock are summed over all
                // matching input receptacles.
                receptacleResourceCapacity += receptacle.Capacity;
                receptacleResourceAmount += receptacle.Amount;
            }

            if (receptacleResourceCapacity <= 0f)
            {
                LogResourcePurchaseWarning("the module has no capacity for that type of resource");
                return;
            }

            // Get prior promises
            var existingDeliveryPromises = _stationController.EntityManager.GetBuffer<ResourceDeliveryPromiseElement>(_contextModule.Entity);
            var existingDeliveryPromisesTotal = 0f;
            for (var i = 0; i < existingDeliveryPromises.Length; i++)
            {
                var deliveryPromise = existingDeliveryPromises[i];
                if (deliveryPromise.Resource != resourceType) continue;
                existingDeliveryPromisesTotal += deliveryPromise.Amount;
            }

            var totalPredictedFutureStock = receptacleResourceAmount + existingDeliveryPromisesTotal;
            var remainingCapacity = receptacleResourceCapacity - totalPredictedFutureStock;
            if (remainingCapacity <= 0f)
            {
                LogResourcePurchaseWarning("there is not enough available capacity");
                return;
            }

            purchaseAmount = Mathf.Min(purchaseAmount, remainingCapacity);

            // Cost is truncated to whole credits and the amount is recomputed from it, so the
            // delivery never exceeds what was paid for. At rate 3, 10.5 units gives 31.5, so the
            // cost is 31 and the amount 10.333.
            var cost = (ulong)(purchaseAmount * buyRate);

            var purchasedAmount = (float)cost / buyRate;
            
            // Catches amounts too small to buy: at rate 3, 0.2 units gives 0.6, so the cost is 0
            // and the amount 0.
            if (purchasedAmount <= 0f)
            {
                LogResourcePurchaseWarning("the amount is so small that it cannot be purchased with 1 credit");
                return;
            }
            
            if (!_stationController.TrySpendFunds(cost))
            {
                LogResourcePurchaseWarning("there are not enough funds available (time of spend)");
                return;
            }

            // Buy the resources
            var ecb = CreatePostManagedMonoBehaviourEcb();
            var newPromise = new ResourceDeliveryPromiseElement
            {
                Id = _stationController.NextManualDeliveryPromiseId,
                Resource = resourceType,
                Amount = purchasedAmount,
                Cost = cost,
                OrderTime = TimeUtil.PresentationTime,
                Entity = _contextModule.Entity,
            };
            ecb.AppendToBuffer(_contextModule.Entity, newPromise);
            
            // The promise also goes into the singleton collection. That write happens at once
            // through the EntityManager, while the module's own buffer receives the promise only
            // at command buffer playback.
            ModifyPromisesCollectionSingleton(refillPromises =>
            {
                refillPromises.Add(new ResourcePromiseCollectionSingletonElement { Value = newPromise });
            });
        }

        public void CancelContextModuleResourcePromise(ResourceDeliveryPromiseId promiseId)
        {
            // A module without a promise buffer has nothing to cancel.
            if (!_stationController.EntityManager.HasComponent<ResourceDeliveryPromiseElement>(_contextModule.Entity))
                return;
            
            _stationController.CancelPromise(_contextModule, promiseId);
        }

        private void ModifyPromisesCollectionSingleton(Action<DynamicBuffer<ResourcePromiseCollectionSingletonElement>> action)
        {
            var refillPromises = default(DynamicBuffer<ResourcePromiseCollectionSingletonElement>);
            using var entities = _resourcePromiseCollectionSingletonQuery.ToEntityArray(Allocator.Temp);
            // Uses the first singleton found and logs a warning if there are duplicates.
            if (entities.Length > 0)
            {
                var singletonEntity = entities[0];
                if (entities.Length > 1)
                    Debug.LogWarning("More than one Resource Promise Collection Singleton entity found!");
                refillPromises = _stationController.EntityManager.GetBuffer<ResourcePromiseCollectionSingletonElement>(singletonEntity);
            }

            // Without a singleton the buffer stays uncreated and the action is not run.
            if (!refillPromises.IsCreated)
                return;
            action?.Invoke(refillPromises);
        }

        public void SubmitDebugCommand(string command)
        {
            // Hands the command text to the selected module.
            _contextModule.SetDebugCommand(command);
        }

        private EntityCommandBuffer CreatePostManagedMonoBehaviourEcb()
        {
            // Every command buffer in this class comes from this system, which plays back what was
            // recorded when it updates.
            return _stationController.World.GetExistingSystemManaged<PostManagedMonoBehaviourUpdateEntityCommandBufferSystem>().CreateCommandBuffer();
        }
    }
}
