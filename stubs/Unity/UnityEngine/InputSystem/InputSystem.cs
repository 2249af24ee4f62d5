// Stand-in for Unity's Input System: devices and controls whose state the Player sets through Engine, and actions read from bindings or set values.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        protected InputControl(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public abstract object ReadValueAsObject();
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected InputControl(string name) : base(name)
        {
        }

        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }

    public abstract class InputDevice
    {
        private readonly Dictionary<string, InputControl> _controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        protected T Add<T>(T control) where T : InputControl
        {
            _controls[control.name] = control;
            return control;
        }

        public InputControl this[string path] => _controls.TryGetValue(path, out var c) ? c : null;
    }

    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        internal Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != Key.None)
                {
                    var name = key.ToString();
                    _keys[key] = Add(new KeyControl(char.ToLowerInvariant(name[0]) + name.Substring(1), key));
                }
            }
        }

        /// <summary>
        /// This stub gives one fixed keyboard that is never null, unlike Unity, where
        /// Keyboard.current is null when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => _keys[key];
        public KeyControl spaceKey => _keys[Key.Space];
        public KeyControl escapeKey => _keys[Key.Escape];

        internal IEnumerable<KeyControl> Keys => _keys.Values;
    }

    public class Pointer : InputDevice
    {
        protected Pointer()
        {
            position = Add(new Vector2Control("position"));
            delta = Add(new Vector2Control("delta"));
            press = Add(new ButtonControl("press"));
        }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; }
    }

    public class Mouse : Pointer
    {
        internal Mouse()
        {
            scroll = Add(new Vector2Control("scroll"));
            leftButton = Add(new ButtonControl("leftButton"));
            rightButton = Add(new ButtonControl("rightButton"));
            middleButton = Add(new ButtonControl("middleButton"));
        }

        public static Mouse current { get; } = new Mouse();

        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        internal ButtonControl Button(int index) => index == 0 ? leftButton : index == 1 ? rightButton : middleButton;
    }

    public enum InputActionType
    {
        Value = 0,
        Button = 1,
    }

    /// <summary>An action reads its bound controls ("&lt;Keyboard&gt;/space", "&lt;Mouse&gt;/position"), or the value the Player set (Engine.SetAction).</summary>
    public sealed class InputAction
    {
        internal static readonly List<WeakReference<InputAction>> All = new List<WeakReference<InputAction>>();
        private readonly List<string> _bindings = new List<string>();
        internal object SetValue;

        /// <summary>
        /// Unlike Unity, this stub ignores interactions, processors and expectedControlType, and
        /// keeps only the single binding path given here.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null,
            string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null)
            {
                _bindings.Add(binding);
            }
            All.Add(new WeakReference<InputAction>(this));
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled)
            {
                return default;
            }
            var value = SetValue ?? BoundValue();
            // Unity throws when TValue does not match the control's value type. This stub instead
            // returns a matching value as it is, turns a bool into 1 or 0 for float, gives default
            // when there is no value, and otherwise tries Convert.ChangeType.
            return value switch
            {
                TValue t => t,
                bool b when typeof(TValue) == typeof(float) => (TValue)(object)(b ? 1f : 0f),
                null => default,
                _ => (TValue)Convert.ChangeType(value, typeof(TValue)),
            };
        }

        public bool IsPressed() => enabled && Pressed();

        private bool Pressed()
        {
            var value = SetValue ?? BoundValue();
            return value switch
            {
                bool b => b,
                float f => f >= 0.5f,
                Vector2 v => v.sqrMagnitude > 0f,
                _ => false,
            };
        }

        private object BoundValue()
        {
            foreach (var path in _bindings)
            {
                var control = Resolve(path);
                if (control is ButtonControl button)
                {
                    if (button.isPressed)
                    {
                        return true;
                    }
                }
                else if (control != null)
                {
                    return control.ReadValueAsObject();
                }
            }
            return type == InputActionType.Button ? false : null;
        }

        private static InputControl Resolve(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0)
            {
                return null;
            }
            var device = path.Substring(0, slash).Trim('<', '>');
            var parts = path.Substring(slash + 1).Split('/');
            // Only Keyboard, Mouse and Pointer device names resolve, and they are matched
            // case-sensitively. Any other device, and any path without a slash, gives null, so
            // such a binding is silently skipped instead of resolving as it would in Unity.
            var control = device switch
            {
                "Keyboard" => Keyboard.current[parts[0]],
                "Mouse" or "Pointer" => Mouse.current[parts[0]],
                _ => null,
            };
            return parts.Length > 1 && control is Vector2Control vector ? (parts[1] == "x" ? vector.x : vector.y) : control;
        }

        internal void Reset()
        {
            SetValue = null;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float Value;

        public AxisControl(string name) : base(name)
        {
        }

        public override float ReadValue() => Value;
    }

    public class ButtonControl : AxisControl
    {
        internal int PressedFrame = -1;

        public ButtonControl(string name) : base(name)
        {
        }

        public bool isPressed => Value >= 0.5f;
        public bool wasPressedThisFrame => PressedFrame == Time.frameCount;

        internal void Set(bool pressed, int frame)
        {
            if (pressed == isPressed)
            {
                return;
            }
            Value = pressed ? 1f : 0f;
            if (pressed)
            {
                PressedFrame = frame;
            }
        }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(string name, Key keyCode) : base(name)
        {
            this.keyCode = keyCode;
        }

        public Key keyCode { get; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 Value;

        public Vector2Control(string name) : base(name)
        {
        }

        public override Vector2 ReadValue() => Value;

        /// <summary>
        /// Unlike Unity, each read builds a new AxisControl that holds a copy of the current
        /// component. It does not follow later changes and is not the same object on the next
        /// access.
        /// </summary>
        public AxisControl x => new AxisControl("x") { Value = Value.x };
        public AxisControl y => new AxisControl("y") { Value = Value.y };
    }
}
