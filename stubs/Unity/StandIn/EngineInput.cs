// The stand-in's input side of the Engine API: keys, mouse, actions, UI pointer events and 3D mouse messages.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        private static GameObject _hoveredUI;
        private static GameObject _hovered3D;
        private static GameObject _pressed3D;
        private static Vector2 _lastMousePosition;

        /// <summary>Set by the Player when the pointer is over UI without a particular object; hovering a UI object also counts.</summary>
        public static bool PointerOverUI { get; set; }

        internal static bool IsPointerOverUI => PointerOverUI || _hoveredUI != null;

        private static int InputFrame => Registry.InFrame ? Time.frameCount : Time.frameCount + 1;

        /// <summary>Presses (held until released) or releases a key; wasPressedThisFrame holds in the next frame.</summary>
        public static void SetKey(Key key, bool pressed) => Keyboard.current[key].Set(pressed, InputFrame);

        /// <summary>Presses and releases a key within the next frame.</summary>
        public static void TapKey(Key key)
        {
            SetKey(key, true);
            SetKey(key, false);
        }

        /// <summary>0 = left, 1 = right, 2 = middle.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            Mouse.current.Button(button).Set(pressed, InputFrame);
            if (button == 0)
            {
                Mouse.current.press.Set(pressed, InputFrame);
            }
        }

        public static Vector2 MousePosition
        {
            get => Mouse.current.position.Value;
            set => Mouse.current.position.Value = value;
        }

        /// <summary>Scroll delta seen during the next frame only.</summary>
        public static void Scroll(Vector2 delta) => Mouse.current.scroll.Value = delta;

        /// <summary>Sets the value that live InputActions named "Action" return (bool, float, Vector2); null returns them to their bindings.</summary>
        public static int SetAction(string name, object value)
        {
            int count = 0;
            foreach (var action in LiveActions())
            {
                if (string.Equals(action.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    action.SetValue = value;
                    count++;
                }
            }
            return count;
        }

        private static List<InputAction> LiveActions()
        {
            var live = new List<InputAction>();
            InputAction.All.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var weak in InputAction.All)
            {
                if (weak.TryGetTarget(out var action))
                {
                    live.Add(action);
                }
            }
            return live;
        }

        private static void BeginInputFrame()
        {
            var mouse = Mouse.current;
            mouse.delta.Value = mouse.position.Value - _lastMousePosition;
            _lastMousePosition = mouse.position.Value;
            if (_hovered3D != null)
            {
                SendMouse(_hovered3D, "OnMouseOver");
            }
        }

        private static void EndInputFrame() => Mouse.current.scroll.Value = Vector2.zero;

        private static void ResetInput()
        {
            foreach (var key in Keyboard.current.Keys)
            {
                Reset(key);
            }
            foreach (var button in new[] { Mouse.current.leftButton, Mouse.current.rightButton, Mouse.current.middleButton, Mouse.current.press })
            {
                Reset(button);
            }
            Mouse.current.position.Value = Mouse.current.scroll.Value = Mouse.current.delta.Value = _lastMousePosition = Vector2.zero;
            foreach (var action in LiveActions())
            {
                action.Reset();
            }
            _hoveredUI = _hovered3D = _pressed3D = null;
            PointerOverUI = false;
            EventSystem.current = null;
        }

        private static void Reset(ButtonControl button)
        {
            button.Value = 0f;
            button.PressedFrame = -1;
        }

        /// <summary>Calls the handler on each live T of go; an exception is logged and the others still run, as the event system does.</summary>
        internal static void Execute<T>(GameObject go, Action<T> handler)
        {
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is T t && (c is not Behaviour b || b.isActiveAndEnabled) && !c._destroyed)
                {
                    try
                    {
                        handler(t);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e is System.Reflection.TargetInvocationException { InnerException: { } inner } ? inner : e);
                    }
                }
            }
        }

        private static GameObject FindHandler<T>(GameObject go)
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                bool found = false;
                Execute<T>(t.gameObject, _ => found = true);
                if (found)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static PointerEventData Pointer(GameObject enter)
        {
            return new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                position = MousePosition,
                pointerEnter = enter,
                clickCount = 1,
                clickTime = Time.unscaledTime,
                eligibleForClick = true,
            };
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            return chain;
        }

        /// <summary>The pointer moves onto a UI object: OnPointerExit on the old hierarchy, OnPointerEnter on the new one (up to their common parent).</summary>
        public static void PointerEnter(GameObject go)
        {
            var old = _hoveredUI != null ? _hoveredUI : null;
            if (old == go)
            {
                return;
            }
            var oldChain = Chain(old);
            var newChain = Chain(go);
            var data = Pointer(go);
            data.fullyExited = true;
            foreach (var exited in oldChain)
            {
                if (!newChain.Contains(exited))
                {
                    Execute<IPointerExitHandler>(exited, h => h.OnPointerExit(data));
                }
            }
            _hoveredUI = go;
            data.fullyExited = false;
            foreach (var entered in newChain)
            {
                if (!oldChain.Contains(entered))
                {
                    Execute<IPointerEnterHandler>(entered, h => h.OnPointerEnter(data));
                }
            }
        }

        /// <summary>The pointer leaves the UI object it is over (go, or the hovered one when null).</summary>
        public static void PointerExit(GameObject go = null)
        {
            var data = Pointer(null);
            data.fullyExited = true;
            foreach (var exited in Chain(go ?? _hoveredUI))
            {
                Execute<IPointerExitHandler>(exited, h => h.OnPointerExit(data));
            }
            _hoveredUI = null;
        }

        /// <summary>A left click on a UI object as the event system delivers it: enter, down (selection), up, click.</summary>
        public static void Click(GameObject go)
        {
            PointerEnter(go);
            var data = Pointer(go);
            var eventSystem = EventSystem.current;
            if (eventSystem != null && FindHandler<ISelectHandler>(go) != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, data);
            }
            var press = FindHandler<IPointerDownHandler>(go);
            if (press != null)
            {
                Execute<IPointerDownHandler>(press, h => h.OnPointerDown(data));
            }
            var click = FindHandler<IPointerClickHandler>(go);
            press ??= click;
            data.pointerPress = press;
            if (press != null)
            {
                Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            }
            if (click != null && click == press)
            {
                data.pointerClick = click;
                Execute<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            }
        }

        /// <summary>Sends ISubmitHandler.OnSubmit to the selected object (Enter on a focused input field or button).</summary>
        public static void Submit()
        {
            var selected = EventSystem.current?.currentSelectedGameObject;
            if (selected != null)
            {
                Execute<ISubmitHandler>(selected, h => h.OnSubmit(new BaseEventData(EventSystem.current)));
            }
        }

        /// <summary>The mouse is over a 3D object with a collider (null: over nothing): OnMouseExit / OnMouseEnter.</summary>
        public static void MouseOver(GameObject go)
        {
            var old = _hovered3D != null ? _hovered3D : null;
            if (old == go)
            {
                return;
            }
            if (old != null)
            {
                SendMouse(old, "OnMouseExit");
            }
            _hovered3D = go;
            if (go != null)
            {
                SendMouse(go, "OnMouseEnter");
            }
        }

        /// <summary>A left press in the world; off the UI it clears the UI selection, as the UI input module does.</summary>
        public static void MouseDown()
        {
            if (!IsPointerOverUI && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            _pressed3D = _hovered3D != null ? _hovered3D : null;
            if (_pressed3D != null)
            {
                SendMouse(_pressed3D, "OnMouseDown");
            }
        }

        public static void MouseUp()
        {
            var pressed = _pressed3D != null ? _pressed3D : null;
            _pressed3D = null;
            if (pressed == null)
            {
                return;
            }
            SendMouse(pressed, "OnMouseUp");
            if (pressed == _hovered3D)
            {
                SendMouse(pressed, "OnMouseUpAsButton");
            }
        }

        private static void SendMouse(GameObject go, string message)
        {
            foreach (var c in go.GetComponents<MonoBehaviour>())
            {
                if (c.isActiveAndEnabled)
                {
                    Messages.Send(c, message);
                }
            }
        }
    }
}
