// The station's input actions (the Input System's generated wrapper of StationControls.inputactions), with their default bindings.
using UnityEngine.InputSystem;

namespace Dorredor.SimSpaceStation.Common
{
    public sealed class StationControls
    {
        /// <summary>
        /// Holds every action from the four groups so Enable and Disable can switch them all in one
        /// loop; an action added to a group but not to this array would not be switched by either.
        /// </summary>
        private readonly InputAction[] _actions;

        /// <summary>
        /// Each action gets a name, a type and, where given, one default binding path; Pan and
        /// PanThrough get no binding, so they report no input until one is added.
        /// </summary>
        public StationControls()
        {
            Build = new BuildActions
            {
                ContinueConstruction = new InputAction("ContinueConstruction", InputActionType.Button, "<Keyboard>/leftShift"),
            };
            Camera = new CameraActions
            {
                RotateEnable = new InputAction("RotateEnable", InputActionType.Button, "<Mouse>/rightButton"),
                Rotate = new InputAction("Rotate", InputActionType.Value, "<Mouse>/delta"),
                Zoom = new InputAction("Zoom", InputActionType.Value, "<Mouse>/scroll/y"),
                Pan = new InputAction("Pan", InputActionType.Value),
                PanThrough = new InputAction("PanThrough", InputActionType.Value),
            };
            Debug = new DebugActions
            {
                ToggleDebug = new InputAction("ToggleDebug", InputActionType.Button, "<Keyboard>/backquote"),
            };
            Modifiers = new ModifiersActions
            {
                MassEnable = new InputAction("MassEnable", InputActionType.Button, "<Keyboard>/leftCtrl"),
                Seal = new InputAction("Seal", InputActionType.Button, "<Keyboard>/leftAlt"),
            };
            _actions = new[]
            {
                Build.ContinueConstruction, Camera.RotateEnable, Camera.Rotate, Camera.Zoom, Camera.Pan, Camera.PanThrough,
                Debug.ToggleDebug, Modifiers.MassEnable, Modifiers.Seal,
            };
        }

        /// <summary>
        /// Set only in the constructor; the groups' init-only properties also prevent reassigning
        /// individual actions afterwards.
        /// </summary>
        public BuildActions Build { get; }
        public CameraActions Camera { get; }
        public DebugActions Debug { get; }
        public ModifiersActions Modifiers { get; }

        /// <summary>
        /// New InputActions start disabled, so this must be called before any action reports input.
        /// </summary>
        public void Enable()
        {
            foreach (var action in _actions)
            {
                action.Enable();
            }
        }

        /// <summary>
        /// Stops input from every action until Enable is called again.
        /// </summary>
        public void Disable()
        {
            foreach (var action in _actions)
            {
                action.Disable();
            }
        }

        /// <summary>
        /// The groups are structs, so each property read returns a copy, but the InputAction
        /// references inside it are shared.
        /// </summary>
        public struct BuildActions
        {
            public InputAction ContinueConstruction { get; init; }
        }

        public struct CameraActions
        {
            public InputAction RotateEnable { get; init; }
            public InputAction Rotate { get; init; }
            public InputAction Zoom { get; init; }
            public InputAction Pan { get; init; }
            public InputAction PanThrough { get; init; }
        }

        public struct DebugActions
        {
            public InputAction ToggleDebug { get; init; }
        }

        public struct ModifiersActions
        {
            public InputAction MassEnable { get; init; }
            public InputAction Seal { get; init; }
        }
    }
}
