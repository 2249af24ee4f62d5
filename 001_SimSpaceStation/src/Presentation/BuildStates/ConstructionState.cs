/*
 * Drives the build-mode step where a new module is previewed against a clicked connection and then
 * ordered built. A pending copy of the selected prefab is instantiated, snapped onto the origin
 * connection with ModuleUtils, and tinted by whether it fits and is affordable. That copy is
 * destroyed whenever the selection changes or the state is disabled. Confirming spends the price
 * and records the module as an entity with its neighbour links. Holding the continue-construction
 * input instead builds and then starts planning the next module at the matching connection. The
 * origin connection, pending module and selected type are shared state that the handlers read and
 * rewrite.
 */
using System;
using Dorredor.Components;
using Dorredor.EngineExtensions;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Presentation.Systems.Construction;
using Dorredor.SimSpaceStation.Presentation.UI;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using Collections = System.Collections.Generic.Collections;

namespace Dorredor.SimSpaceStation.Presentation.BuildStates
{
    public sealed class ConstructionState : State
    {
        [SerializeField] private StationController _stationController;
        [SerializeField] private BuildModeController _buildModeController;
        [SerializeField] private ConstructionMenuController _constructionMenuController;
        [SerializeField] private Material _pendingMaterial;
        [SerializeField] private Material _obstructedMaterial;

        [SerializeField] private string _obstructedMessage = "obstructed";
        [SerializeField] private string _insufficientFundsMessage = "insufficient funds";

        /// <summary>
        /// Module type selected on first enable; OnEnable uses it only while nothing has been
        /// chosen yet, so a choice made earlier survives disabling and re-enabling.
        /// </summary>
        [SerializeField] private StationModuleArchetypeProducer _initialModuleType;

        private StationModuleArchetypeProducer _selectedArchetypeProducer;
        /// <summary>
        /// Existing connection the preview attaches to; null until a connection is clicked, and
        /// reset on disable.
        /// </summary>
        private StationModuleConnection _selectedOriginConnection;
        /// <summary>
        /// Preview instance owned by this state: RealizeBuildMenuUpdate is the only place that
        /// creates it and ClearPendingModule the only place that destroys it.
        /// </summary>
        private StationModulePresentation _pendingModule;

        private void OnEnable()
        {
            // The whitelist here includes Pending, unlike ContextMenuState, which matches the
            // handlers below that accept clicks on the preview's own connections.
            BuildModeController.ConstructionCancellationAllowed = false;
            BuildModeController.BuildGizmoWhitelist =
                StationModuleStatus.Pending |
                StationModuleStatus.Operational |
                StationModuleStatus.UnderConstruction;

            _constructionMenuController.PopulateModules(_stationController.ModuleTypes);
            if (_selectedArchetypeProducer == null)
            {
                _selectedArchetypeProducer = _initialModuleType;
            }
        }

        /// <summary>
        /// Shows the menu and routes the first connection through the same path as later clicks, so
        /// the preview is built at once.
        /// </summary>
        public void Enter(StationModuleConnection connection)
        {
            _constructionMenuController.Show();
            OnConnectionClicked(connection);
        }

        private void OnDisable()
        {
            ClearPendingModule();
            if (_constructionMenuController)
            {
                _constructionMenuController.Hide();
            }

            _selectedOriginConnection = null;
            _constructionMenuController.ModuleRotation = 0;
        }

        public override void OnConnectionClicked(StationModuleConnection connection)
        {
            // Unless continue-construction is held, a preview exists and it is confirmable (it
            // fits and is affordable), a click only moves or re-orients the preview.
            if (!StationInput.Controls.Build.ContinueConstruction.IsPressed() || !_pendingModule || !_constructionMenuController.ConfirmButtonEnabled)
            {
                BeginPlanningModuleAtConnection(connection);
                return;
            }

            // A clicked connection that already has a partner cannot host the next module, so
            // nothing is built.
            if (connection.OtherConnection != null)
            {
                Debug.LogError(
                    "Wow, the player hit a 1-frame window where continuing construction could have been bad! " +
                    "Good thing that bug is fixed.");
                return;
            }

            // When the click was on the preview itself, the module to continue from does not exist
            // yet and is looked up after creation; otherwise the next module branches off the
            // clicked existing module.
            StationModulePresentation moduleToBranchFrom = connection.Module.Status == StationModuleStatus.Pending
                ? null
                : connection.Module;
            // Position of the clicked connection in its module's list, counted from 0, so the
            // third entry gives 2.
            var connectionIndex = -1;
            var connectionIndexUpperBound = connection.Module.Connections.Count;
            foreach (var foundConnection in connection.Module.Connections)
            {
                connectionIndex++;

                if (connection == foundConnection)
                {
                    break;
                }
            }

            // Builds the confirmed preview before re-planning, which also spends its price.
            BeginConstructionOnPendingModule();

            if (connectionIndex >= connectionIndexUpperBound || connectionIndex < 0)
            {
                Debug.LogError("Add-on module connection index was outside the expected range!");
                return;
            }

            // Defer twice on the main thread to make sure the new module exists.
            MainThreadJobExecutor.ExecuteOnMainThread(() =>
            {
                MainThreadJobExecutor.ExecuteOnMainThread(() =>
                {
                    // The lookup goes by index because the built module is a different object from
                    // the preview: clicking preview connection 2 plans the next module at
                    // connection 2 of the built module.
                    StationModulePresentation mostRecentlyConstructedOrPending = moduleToBranchFrom == null
                        ? _stationController.MostRecentlyAddedModule
                        : moduleToBranchFrom;
                    var foundConnectionIndex = 0;
                    foreach (var foundConnection in mostRecentlyConstructedOrPending.Connections)
                    {
                        if (foundConnectionIndex == connectionIndex)
                        {
                            // This connection differs from the old origin, so planning rebuilds
                            // the preview for the next module.
                            BeginPlanningModuleAtConnection(foundConnection);
                            break;
                        }

                        foundConnectionIndex++;
                    }
                });
            });
        }

        /// <summary>
        /// Handles a connection click without building. A click on the preview's own connection
        /// keeps the origin and swaps which preview connection attaches to it. A click on another
        /// connection makes it the origin and rebuilds the preview. Clicking the current origin
        /// again does nothing.
        /// </summary>
        private void BeginPlanningModuleAtConnection(StationModuleConnection connection)
        {
            if (_selectedOriginConnection && _pendingModule && connection.Module == _pendingModule)
            {
                Debug.LogFormat("Re-orienting pending build to connect using {0} instead.", connection.name);
                ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);
                ModuleUtils.ConnectModules(
                    existingConnection: _selectedOriginConnection,
                    connection,
                    _constructionMenuController.ModuleRotation);
                CheckIfPendingModuleFits();
                return;
            }

            if (_selectedOriginConnection != connection)
            {
                Debug.LogFormat("Build at: {0} ({1})", connection.Module.name, connection.name);
                ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);
                _selectedOriginConnection = connection;
                RealizeBuildMenuUpdate();
            }
        }

        public override void OnModuleClicked(StationModulePresentation module)
        {
            _buildModeController.SwitchToContextMenu(module);
        }

        /// <summary>
        /// Switching type always rebuilds the preview from the new prefab at the current origin.
        /// </summary>
        public void OnModuleTypeChanged(StationModuleArchetypeProducer archetypeProducer)
        {
            Debug.Log("Module type: " + archetypeProducer.DisplayName);
            _selectedArchetypeProducer = archetypeProducer;
            RealizeBuildMenuUpdate();
        }

        public void OnCancel()
        {
            _buildModeController.SwitchToNoState();
        }

        /// <summary>
        /// Builds first, since the build reads the preview and its links.
        /// </summary>
        public void OnConfirm()
        {
            BeginConstructionOnPendingModule();
            _buildModeController.SwitchToNoState();
        }

        /// <summary>
        /// Turns the preview into a real module. It pays the price, creates the entity at the
        /// preview's pose through a command buffer, and adds neighbour links, construction timing,
        /// the evaluation marker and archetype defaults. The preview GameObject is not destroyed
        /// here.
        /// </summary>
        private void BeginConstructionOnPendingModule()
        {
            _stationController.SpendFunds(_selectedArchetypeProducer.Price);

            Transform pendingTransform = _pendingModule.transform;
            Debug.Log("rotation: ");
            // Read before the disconnect below, which calls DisconnectAllConnections on the module
            // across from the origin, so the preview's links are still in place.
            Tuple<Entity, int>[] neighbors = ModuleUtils.GetNeighborsAndIndices(_pendingModule);
            ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);

            (Entity stationModuleEntity, EntityCommandBuffer entityCommandBuffer) =
                _stationController.CreateModule(
                    _selectedArchetypeProducer, pendingTransform.position, pendingTransform.rotation);

            // One element per preview connection in connection order, empty ones included as
            // (Entity.Null, -1), so element i matches connection i.
            DynamicBuffer<StationModuleConnectingBufferElement> connectors =
                entityCommandBuffer.AddBuffer<StationModuleConnectingBufferElement>(stationModuleEntity);

            Collections.ForEach(neighbors, entry =>
            {
                (Entity neighbor, int neighborIndex) = entry;
                connectors.Add(new StationModuleConnectingBufferElement
                {
                    Value = new StationModuleConnectingData
                    {
                        Other = neighbor,
                        OtherIndex = neighborIndex
                    }
                });
            });

            entityCommandBuffer.AddComponent(stationModuleEntity, new StationModuleConstructionData
            {
                ConstructionStartTime = float.PositiveInfinity,
                ConstructionDuration = _selectedArchetypeProducer.ConstructionDuration,
            });
            entityCommandBuffer.AddComponent<ModuleConstructionTimeShouldBeEvaluatedData>(stationModuleEntity);

            _selectedArchetypeProducer.SetModuleDefaults(stationModuleEntity, entityCommandBuffer);

            // Links to neighbours changed, so removal state is evaluated again.
            ModuleRemovableEvaluationSystem.ScheduleRemovalStateEvaluation();
        }

        /// <summary>
        /// Rebuilds the preview from scratch for the selected type. The old instance is destroyed,
        /// and a new one attaches its first connection to the origin with the menu's rotation; then
        /// fit and funds are checked. ConnectModules reads the origin's transform, so an origin
        /// must already be selected.
        /// </summary>
        private void RealizeBuildMenuUpdate()
        {
            ClearPendingModule();

            _pendingModule = Instantiate(_selectedArchetypeProducer.ModulePrefab);
            _pendingModule.name = "Pending Module";
            _pendingModule.SetStationController(_stationController);

            ModuleUtils.ConnectModules(
                existingConnection: _selectedOriginConnection,
                newConnection: _pendingModule.FirstConnection,
                _constructionMenuController.ModuleRotation);

            // Starts enabled so either failed check below can switch it off. Both messages are
            // refreshed every time, so an affordable but obstructed preview shows only the
            // obstructed message.
            _constructionMenuController.ConfirmButtonEnabled = true;

            if (ModuleUtils.CheckIfModuleFits(_pendingModule))
            {
                _constructionMenuController.RemoveMessage(_obstructedMessage);
            }
            else
            {
                _constructionMenuController.ConfirmButtonEnabled = false;
                _constructionMenuController.AddMessage(_obstructedMessage);
            }

            if (_stationController.AreFundsAvailable(_selectedArchetypeProducer.Price))
            {
                _constructionMenuController.RemoveMessage(_insufficientFundsMessage);
            }
            else
            {
                _constructionMenuController.ConfirmButtonEnabled = false;
                _constructionMenuController.AddMessage(_insufficientFundsMessage);
            }

            // Tint follows the confirm button, so an unaffordable but unobstructed preview still
            // uses the obstructed material.
            _pendingModule.SetExteriorMaterial(
                _constructionMenuController.ConfirmButtonEnabled
                    ? _pendingMaterial
                    : _obstructedMaterial,
                ShadowCastingMode.Off);
        }

        /// <summary>
        /// Returns early when there is no preview; otherwise it unlinks the preview from its
        /// neighbours before destroying it.
        /// </summary>
        private void ClearPendingModule()
        {
            if (!_pendingModule)
            {
                return;
            }

            ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);

            // Unity must not process OnTriggerExit for any connections.
            _pendingModule.transform.ForEachChildTopDown(child =>
                Collections.ForEach(child.GetComponents<Collider>(), c => c.enabled = false));
            // Destroy takes effect later in the frame, so the field is cleared at once for the
            // checks in the other handlers.
            Destroy(_pendingModule.gameObject);
            _pendingModule = null;
        }

        /// <summary>
        /// Re-snaps the current preview connection with the new angle instead of rebuilding the
        /// preview. The preview connection is read through the origin's partner before the
        /// disconnect runs.
        /// </summary>
        public void OnRotationChanged(float newRotation)
        {
            if (!_selectedOriginConnection)
            {
                return;
            }

            StationModuleConnection pendingConnection = _selectedOriginConnection.OtherConnection;
            ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);
            ModuleUtils.ConnectModules(
                existingConnection: _selectedOriginConnection,
                newConnection: pendingConnection,
                newRotation);
            CheckIfPendingModuleFits();
        }

        /// <summary>
        /// Confirm needs both a fit and enough funds, but only the obstructed message is refreshed
        /// here; the funds message keeps whatever RealizeBuildMenuUpdate last set.
        /// </summary>
        private void CheckIfPendingModuleFits()
        {
            bool fits = ModuleUtils.CheckIfModuleFits(_pendingModule);
            _constructionMenuController.ConfirmButtonEnabled = fits && _stationController.AreFundsAvailable(_selectedArchetypeProducer.Price);
            if (fits)
            {
                _constructionMenuController.RemoveMessage(_obstructedMessage);
            }
            else
            {
                _constructionMenuController.AddMessage(_obstructedMessage);
            }

            _pendingModule.SetExteriorMaterial(
                _constructionMenuController.ConfirmButtonEnabled ? _pendingMaterial : _obstructedMaterial,
                ShadowCastingMode.Off);
        }
    }
}
