/*
 * Keeps a single tooltip panel that follows the mouse, reached through the static Begin and End.
 * Awake stores the instance in a static field, so an instance must have awakened before either
 * static method is called, and the last one to awaken wins. Begin enables the canvas and sets the
 * text and placement hints. Each LateUpdate places the panel beside the cursor, on the side the
 * hints choose or, without hints, away from the nearest screen edges.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    public class ToolTip : MonoBehaviour
    {
        private static ToolTip _instance;

        [SerializeField]
        private Canvas _canvas;
        [SerializeField]
        private RectTransform _panel;
        [SerializeField]
        private TextMeshProUGUI _text;
        [SerializeField]
        private Vector2 _cursorOffset = Vector2.zero;

        [SerializeField]
        private ToolTipHorizontalHint _horizontalHint;
        [SerializeField]
        private ToolTipVerticalHint _verticalHint;

        private void Awake()
        {
            _instance = this;
        }

        private void LateUpdate()
        {
            var canvasSize = ((RectTransform)_canvas.transform).sizeDelta;
            Vector2 halfSize = canvasSize / 2;
            // Without a mouse device the cursor is treated as the bottom-left corner.
            Vector2 cursorPosition = Mouse.current?.position.ReadValue() ?? Vector2.zero;
            Vector2 positionProp = new Vector2(
                cursorPosition.x / Screen.width,
                cursorPosition.y / Screen.height); // [0,1]
            Vector2 positionPropScaled = Vector2.Scale(positionProp, canvasSize);
            Vector2 mousePosition = positionPropScaled - halfSize; // [-halfSize, +halfSize]

            // Rounding gives 1 when the cursor is in the right or top half and 0 otherwise. Hints
            // override this: Left forces x to 1, and with a panel 200 wide and an x offset of 10
            // the position lands 105 left of the cursor.
            Vector2 nearestEdge = new Vector2(Mathf.Round(positionProp.x), Mathf.Round(positionProp.y));
            if (_horizontalHint == ToolTipHorizontalHint.Left)
            {
                nearestEdge.x = 1;
            }
            else if (_horizontalHint == ToolTipHorizontalHint.Right)
            {
                nearestEdge.x = 0;
            }
            if (_verticalHint == ToolTipVerticalHint.Up)
            {
                // A y of 0 makes the translation negative, so Up moves the panel above the cursor
                // and Down below it.
                nearestEdge.y = 0;
            }
            else if (_verticalHint == ToolTipVerticalHint.Down)
            {
                nearestEdge.y = 1;
            }

            Vector2 inPaneTranslation = Vector2.Scale((nearestEdge - 0.5f * Vector2.one), _panel.sizeDelta + _cursorOffset);
            _panel.localPosition = mousePosition - inPaneTranslation;
        }

        /// <summary>
        /// The hints default to None, so a caller that passes only text gets edge-based placement.
        /// </summary>
        public static void Begin(string text, ToolTipHorizontalHint horizontalHint = ToolTipHorizontalHint.None, ToolTipVerticalHint verticalHint = ToolTipVerticalHint.None)
        {
            _instance._canvas.enabled = true;
            _instance._text.text = text;
            _instance._horizontalHint = horizontalHint;
            _instance._verticalHint = verticalHint;
        }

        public static void End()
        {
            _instance._text.text = "";
            _instance._canvas.enabled = false;
        }

        public enum ToolTipHorizontalHint
        {
            None,
            Left,
            Right
        }

        public enum ToolTipVerticalHint
        {
            None,
            Up,
            Down
        }
    }
}
