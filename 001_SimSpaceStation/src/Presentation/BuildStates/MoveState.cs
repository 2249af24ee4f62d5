/*
 * Moves an existing module. Its GameObject is hidden and disconnected, and a pending copy of its
 * prefab is attached where it was, then re-attached or rotated as the player clicks. Confirming
 * writes the copy's pose and neighbour links into the module's entity and shows the module again.
 * Cancelling restores the entity links recorded on entry. Enter must run before the handlers,
 * since it sets the selected module, origin connection, previous links and the copy that the other
 * methods use.
 */
using System;
using System.Linq;
using Dorredor.EngineExtensions;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Systems.Construction;
using Dorredor.SimSpaceStation.Presentation.UI;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using Collections = System.Collections.Generic.Collections;

namespace Dorredor.SimSpaceStation.Presentation.BuildStates
{
    public sealed class MoveState : State
    {
        [SerializeField] private StationController _stationController;
        [SerializeField] private BuildModeController _buildModeController;
        [SerializeField] private MoveMenuController _moveMenuController;
        [SerializeField] private Material _pendingMaterial;
        [SerializeField] private Material _obstructedMaterial;

        [SerializeField] private string _obstructedMessage = "obstructed";

        /// <summary>
        /// Connection on a neighbour that the copy attaches to; Enter sets it to the first
        /// neighbour found.
        /// </summary>
        private StationModuleConnection _selectedOriginConnection;
        private StationModulePresentation _selectedModule;
        private StationModulePresentation _pendingModule;
        /// <summary>
        /// One entry per connection of the moved module, in connection order: the neighbour
        /// connection it was linked to and that connection's index on its own module, or (null, -1)
        /// when it was unlinked.
        /// </summary>
        private Tuple<StationModuleConnection, int>[] _selectedModulePreviousConnections;

        private void OnEnable()
        {
            BuildModeController.ConstructionCancellationAllowed = false;
            BuildModeController.BuildGizmoWhitelist =
                StationModuleStatus.Pending |
                StationModuleStatus.Operational;

            _moveMenuController.Show();
        }

        public void Enter(StationModulePresentation module)
        {
            _selectedModule = module;
            // The real module stays hidden during the move; OnCancel and OnConfirm are the places
            // that reactivate it.
            module.gameObject.SetActive(false);
            _selectedOriginConnection = null;
            _selectedModulePreviousConnections = module.Connections
                .Select(connection =>
                {
                    var connectionIndexOnOtherModule = -1;
                    StationModuleConnection neighbor = connection.OtherConnection;
                    if (neighbor)
                    {
                        // The first linked neighbour in connection order becomes the origin the
                        // copy attaches to.
                        if (!_selectedOriginConnection)
                        {
                            _selectedOriginConnection = neighbor;
                        }

                        // Finds the neighbour connection's position on its own module, so the
                        // third connection there gives 2.
                        var index = 0;
                        foreach (StationModuleConnection otherConnection in neighbor.Module.Connections)
                        {
                            if (neighbor == otherConnection)
                            {
                                connectionIndexOnOtherModule = index;
                                break;
                            }

                            index++;
                        }
                    }

                    return new Tuple<StationModuleConnection, int>(neighbor, connectionIndexOnOtherModule);
                }).ToArray();

            // Finds which of the moved module's connections faced the origin, so the copy attaches
            // by the same connection; the index stays 0 when none matches.
            var selectedConnectionIndex = 0;
            for (var connectionIndex = 0; connectionIndex < module.Connections.Count; connectionIndex++)
            {
                if (module.Connections[connectionIndex].OtherConnection == _selectedOriginConnection)
                {
                    Debug.Log(
                        $"Selecting connection index {connectionIndex} on selected module for move.");
                    selectedConnectionIndex = connectionIndex;
                    break;
                }
            }

            // Disconnected only after the previous links are recorded above, since both loops read
            // OtherConnection.
            module.DisconnectAllConnections();

            // create pending module
            Transform moduleTransform = module.transform;
            // The copy starts at the module's own pose.
            _pendingModule = Instantiate(
                module.ArchetypeProducer.ModulePrefab, moduleTransform.position, moduleTransform.rotation);
            _pendingModule.name = "Pending Module";
            _pendingModule.SetExteriorMaterial(_pendingMaterial, ShadowCastingMode.On);

            // The angle derived from the origin and the copy's matching connection is shown in the
            // menu and used for the snap, so the two agree.
            float angle = ModuleUtils.AngleBetween(
                _selectedOriginConnection, _pendingModule.Connections[selectedConnectionIndex]);
            _moveMenuController.ModuleRotation = angle;
            ModuleUtils.ConnectModules(
                existingConnection: _selectedOriginConnection,
                newConnection: _pendingModule.Connections[selectedConnectionIndex],
                angle);
        }

        /// <summary>
        /// Hides the menu, destroys the copy if it still exists, and clears the origin and the menu
        /// rotation.
        /// </summary>
        private void OnDisable()
        {
            if (_moveMenuController)
            {
                _moveMenuController.Hide();
            }

            if (_pendingModule)
            {
                Destroy(_pendingModule.gameObject);
            }

            _selectedOriginConnection = null;
            _moveMenuController.ModuleRotation = 0;
        }

        /// <summary>
        /// Discards the move. It removes the copy and writes the entity links recorded in Enter
        /// back into the module's buffer and, at the recorded index, into each neighbour's buffer.
        /// Buffer slot i pairs with connection i, so both arrays are indexed the same way.
        /// </summary>
        public void OnCancel()
        {
            ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);
            Destroy(_pendingModule.gameObject);
            EntityManager entityManager = _stationController.EntityManager;
            DynamicBuffer<StationModuleBufferElement> moduleBuffer =
                entityManager.GetBuffer<StationModuleBufferElement>(_selectedModule.Entity);
            for (var index = 0; index < moduleBuffer.Length; index++)
            {
                (StationModuleConnection connection, int indexOnOtherModule) =
                    _selectedModulePreviousConnections[index];
                if (connection)
                {
                    Entity connectionModuleEntity = connection.Module.Entity;
                    moduleBuffer[index] = connectionModuleEntity;
                    if (connectionModuleEntity != Entity.Null)
                    {
                        DynamicBuffer<StationModuleBufferElement> connectionBuffer =
                            entityManager.GetBuffer<StationModuleBufferElement>(connectionModuleEntity);

                        connectionBuffer[indexOnOtherModule] = _selectedModule.Entity;
                    }
                }
                else
                {
                    moduleBuffer[index] = Entity.Null;
                }
            }

            _selectedModule.gameObject.SetActive(true);
            _buildModeController.SwitchToNoState();
        }

        /// <summary>
        /// Accepts the move. The entity takes the copy's pose, and links are rebuilt both ways from
        /// the copy's connections, with slot i of the module's buffer again matching connection i.
        /// An unlinked slot becomes Entity.Null and touches no neighbour.
        /// </summary>
        public void OnConfirm()
        {
            EntityManager entityManager = _stationController.EntityManager;
            // update module transform
            Transform pendingTransform = _pendingModule.transform;
            entityManager.SetComponentData(_selectedModule.Entity,
                new TransformData(pendingTransform.position, pendingTransform.rotation));

            // Read before the disconnect below so the copy's links are still present.
            Tuple<Entity, int>[] neighbors = ModuleUtils.GetNeighborsAndIndices(_pendingModule);
            ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);

            DynamicBuffer<StationModuleBufferElement> moduleBuffer =
                entityManager.GetBuffer<StationModuleBufferElement>(_selectedModule.Entity);
            for (var index = 0; index < neighbors.Length; index++)
            {
                (Entity neighbor, int neighborIndex) = neighbors[index];
                moduleBuffer[index] = neighbor;
                if (neighbor != Entity.Null)
                {
                    DynamicBuffer<StationModuleBufferElement> connectionBuffer =
                        entityManager.GetBuffer<StationModuleBufferElement>(neighbor);

                    connectionBuffer[neighborIndex] = _selectedModule.Entity;
                }
            }

            _selectedModule.gameObject.SetActive(true);

            // Links changed, so removal state is evaluated again.
            ModuleRemovableEvaluationSystem.ScheduleRemovalStateEvaluation();
            _buildModeController.SwitchToNoState();
        }

        /// <summary>
        /// Same click rules as construction: a click on the copy's own connection swaps which copy
        /// connection attaches. A click elsewhere moves the copy there, attached by its first
        /// connection with the current menu rotation. Unlike construction, the copy is reused and
        /// no funds check is made.
        /// </summary>
        public override void OnConnectionClicked(StationModuleConnection connection)
        {
            if (_selectedOriginConnection && _pendingModule && connection.Module == _pendingModule)
            {
                Debug.LogFormat("Re-orienting pending move to connect using {0} instead.",
                    connection.name);
                ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);
                ModuleUtils.ConnectModules(
                    existingConnection: _selectedOriginConnection,
                    newConnection: connection,
                    _moveMenuController.ModuleRotation);
                CheckIfPendingModuleFits();
                return;
            }

            // not the most recently connected one, try to connect at the gizmo we clicked.
            if (_selectedOriginConnection != connection)
            {
                Debug.LogFormat("Move to: {0} ({1})", connection.Module.name,
                    connection.name);
                ModuleUtils.DisconnectPendingConnection(_selectedOriginConnection);
                _selectedOriginConnection = connection;
                ModuleUtils.ConnectModules(
                    existingConnection: _selectedOriginConnection,
                    newConnection: _pendingModule.FirstConnection,
                    _moveMenuController.ModuleRotation);
                _moveMenuController.ConfirmButtonEnabled = true;

                if (ModuleUtils.CheckIfModuleFits(_pendingModule))
                {
                    _moveMenuController.RemoveMessage(_obstructedMessage);
                }
                else
                {
                    _moveMenuController.ConfirmButtonEnabled = false;
                    _moveMenuController.AddMessage(_obstructedMessage);
                }

                _pendingModule.SetExteriorMaterial(_moveMenuController.ConfirmButtonEnabled
                    ? _pendingMaterial
                    : _obstructedMaterial,
                    ShadowCastingMode.On);
            }
        }

        /// <summary>
        /// Cancels the move first, restoring the module, then opens the context menu for the
        /// clicked module.
        /// </summary>
        public override void OnModuleClicked(StationModulePresentation module)
        {
            OnCancel();
            _buildModeController.SwitchToContextMenu(module);
        }

        public void OnRotationChanged(float newRotation)
        {
            // Needs both an origin and a copy attached to it, since the copy connection is read
            // through the origin's partner.
            if (!_selectedOriginConnection || !_selectedOriginConnection.OtherConnection)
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
        /// Confirm depends only on the fit, and the material tint matches it.
        /// </summary>
        private void CheckIfPendingModuleFits()
        {
            bool fits = ModuleUtils.CheckIfModuleFits(_pendingModule);
            _moveMenuController.ConfirmButtonEnabled = fits;
            if (fits)
            {
                _moveMenuController.RemoveMessage(_obstructedMessage);
            }
            else
            {
                _moveMenuController.AddMessage(_obstructedMessage);
            }

            _pendingModule.SetExteriorMaterial(fits ? _pendingMaterial : _obstructedMaterial, ShadowCastingMode.On);
        }
    }
}
