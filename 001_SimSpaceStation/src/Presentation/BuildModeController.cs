/*
 * Runs the station's build mode. While enabled it freezes time and script-driven physics, and it
 * routes clicks on modules and connections to one of three build sub-states, or starts one when
 * none is active. Only one sub-state is enabled at a time, because every switch disables the
 * previous state first. Two static fields publish the cancellation flag and a module-status gizmo
 * mask to code that reads them statically. ShouldBuildGizmoBeActive combines that mask with the
 * ContinueConstruction input.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.BuildStates;
using Dorredor.SimSpaceStation.Presentation.UI;
using Dorredor.Utils;
using UnityEngine;
using State = Dorredor.SimSpaceStation.Presentation.BuildStates.State;

namespace Dorredor.SimSpaceStation.Presentation
{
    public sealed class BuildModeController : ModeController
    {
        /// <summary>
        /// Shared statically: set to true in the idle state and reset to false when build mode is
        /// disabled.
        /// </summary>
        public static bool ConstructionCancellationAllowed = false;

        /// <summary>
        /// Bit mask of module statuses whose free connections may show a build gizmo. Zero hides
        /// the gizmo for every status except Pending, which ShouldBuildGizmoBeActive handles before
        /// the mask.
        /// </summary>
        public static StationModuleStatus BuildGizmoWhitelist = 0;

        [SerializeField]
        private StationController _stationController;

        [SerializeField]
        private MainUiController _mainUiController;

        [SerializeField]
        private ConstructionState _constructionState;

        [SerializeField]
        private ContextMenuState _contextMenuState;

        [SerializeField]
        private MoveState _moveState;

        [SerializeField]
        private Canvas _noStateCanvas;

        /// <summary>
        /// Null means no sub-state is active, so a click starts a context menu or construction
        /// instead of being forwarded.
        /// </summary>
        private State _currentState;

        protected override void OnEnable()
        {
            base.OnEnable();
            // A time scale of zero with script-driven physics stops the simulation while building.
            Physics.simulationMode = SimulationMode.Script;
            Time.timeScale = 0f;
            _mainUiController.ScreenEdgesColor = ScreenEdgeColor;
            SwitchToNoState();
        }

        protected override void OnDisable()
        {
            if (_currentState)
                _currentState.enabled = false;
            _currentState = null;
            // The statics are reset so readers see build mode as off: no cancellation and an empty
            // whitelist.
            ConstructionCancellationAllowed = false;
            BuildGizmoWhitelist = 0;
            if (_noStateCanvas)
                _noStateCanvas.gameObject.SetActive(false);
            base.OnDisable();
        }

        public void OnBuildClicked()
        {
            _stationController.Mode = GetType();
        }

        public override void OnModuleClicked(StationModulePresentation module)
        {
            // Modules not "operational" should never be clickable
            if (module.Status != StationModuleStatus.Operational)
                return;
            // With no sub-state, a click opens the context menu; otherwise the active state
            // decides what the click does.
            if (_currentState == null)
                SwitchToContextMenu(module);
            else
                _currentState.OnModuleClicked(module);
        }

        public override void OnConnectionClicked(StationModuleConnection connection)
        {
            if (_currentState == null)
                SwitchToConstructionState(connection);
            else
                _currentState.OnConnectionClicked(connection);
        }

        private static readonly FrameCache<bool> IsContinuingConstructionInput = new
        (() => StationInput.Controls.Build.ContinueConstruction.IsPressed());

        public void SwitchToNoState()
        {
            if (_currentState)
                _currentState.enabled = false;
            _currentState = null;
            ConstructionCancellationAllowed = true;
            // With these three statuses listed, unconnected connections of pending, operational
            // and under-construction modules can show a gizmo while idle.
            BuildGizmoWhitelist = StationModuleStatus.Pending | StationModuleStatus.Operational |
                                  StationModuleStatus.UnderConstruction;
            _noStateCanvas.gameObject.SetActive(true);
        }

        public void SwitchToContextMenu(StationModulePresentation module)
        {
            // The old state is disabled before the new one is enabled and entered, so only one
            // state runs. The statics keep whatever the idle state last set.
            if (_currentState)
                _currentState.enabled = false;
            _currentState = _contextMenuState;
            _contextMenuState.enabled = true;
            _contextMenuState.Enter(module);
            _noStateCanvas.gameObject.SetActive(false);
        }

        public void SwitchToMoveState(StationModulePresentation module)
        {
            if (_currentState)
                _currentState.enabled = false;
            _currentState = _moveState;
            _moveState.enabled = true;
            _moveState.Enter(module);
            _noStateCanvas.gameObject.SetActive(false);
        }

        public void SwitchToConstructionState(StationModuleConnection connection)
        {
            if (_currentState)
                _currentState.enabled = false;
            _currentState = _constructionState;
            _constructionState.enabled = true;
            _constructionState.Enter(connection);
            _noStateCanvas.gameObject.SetActive(false);
        }

        public static bool ShouldBuildGizmoBeActive(StationModuleConnection connection)
        {
            var module = connection.Module;
            var connected = connection.OtherConnection != null;

            // For pending modules the gizmo stays on unless the connection is already linked while
            // ContinueConstruction is held. Pending, connected and held gives false; pending and
            // unconnected always gives true.
            if (module.Status == StationModuleStatus.Pending)
                return !IsContinuingConstructionInput || !connected;

            if (connected)
                return false;

            // Example: an unconnected connection on an operational module gives true under the
            // idle whitelist. After OnDisable the mask is zero, so the result is false.
            return (connection.Module.Status & BuildGizmoWhitelist) != 0;
        }
    }
}
