/*
 * Shows the context menu for one clicked module and carries out its actions: renaming, switching
 * to move mode, and decommissioning. Enter sets the selected module and disabling clears it. The
 * move and decommission buttons are enabled only when the module reports it can be removed.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.UI;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.BuildStates
{
    public sealed class ContextMenuState : State
    {
        [SerializeField] private StationController _stationController;
        [SerializeField] private BuildModeController _buildModeController;
        [SerializeField] private BuildContextMenuController _buildContextMenuController;

        /// <summary>
        /// Writes through to the module and to the menu field only when the name really changes, so
        /// assigning the same value does nothing.
        /// </summary>
        public string ModuleName
        {
            get => _selectedModule.name;
            set
            {
                if (_selectedModule.name != value)
                {
                    _selectedModule.SetName(value);
                    _buildContextMenuController.ModuleNameValue = value;
                }
            }
        }

        private StationModulePresentation _selectedModule;

        private void OnEnable()
        {
            BuildModeController.ConstructionCancellationAllowed = false;
            BuildModeController.BuildGizmoWhitelist =
                StationModuleStatus.Operational |
                StationModuleStatus.UnderConstruction;
        }

        public void Enter(StationModulePresentation module)
        {
            _selectedModule = module;
            _buildContextMenuController.Show();
            _buildContextMenuController.ModuleNameValue = module.name;

            _buildContextMenuController.DecommissionButtonEnabled =
                _buildContextMenuController.MoveButtonEnabled =
                    module.CanBeRemoved;
        }

        /// <summary>
        /// Buttons are reset to disabled so the next Enter sets them from a fresh module.
        /// </summary>
        private void OnDisable()
        {
            _buildContextMenuController.Hide();
            _selectedModule = null;
            _buildContextMenuController.DecommissionButtonEnabled =
                _buildContextMenuController.MoveButtonEnabled = false;
        }

        public override void OnConnectionClicked(StationModuleConnection connection)
        {
            Debug.LogError("This should not be able to happen!");
        }

        public override void OnModuleClicked(StationModulePresentation module)
        {
            Debug.LogError("This should not be able to happen!");
        }

        /// <summary>
        /// Moving the pointer off the menu closes it.
        /// </summary>
        public void OnPointerExit()
        {
            _buildModeController.SwitchToNoState();
        }

        public void OnMoveClicked()
        {
            _buildModeController.SwitchToMoveState(_selectedModule);
        }

        /// <summary>
        /// The module is destroyed before leaving the state, while it is still selected.
        /// </summary>
        public void OnDecommissionClicked()
        {
            _stationController.DestroyModule(_selectedModule);
            _buildModeController.SwitchToNoState();
        }
    }
}
