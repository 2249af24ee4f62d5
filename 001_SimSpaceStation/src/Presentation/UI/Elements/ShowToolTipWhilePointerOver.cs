/*
 * Shows the shared ToolTip while the pointer is over this UI element, and hides it when the
 * pointer fully leaves or the component is disabled. _isShown records whether the pointer is over
 * the element. A Text assignment made during hover then refreshes the visible tooltip, and
 * OnDisable can end a tooltip that is still open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    public class ShowToolTipWhilePointerOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [FormerlySerializedAs("Text"), SerializeField]
        private string _text = "";
        public ToolTip.ToolTipHorizontalHint HorizontalHint;
        public ToolTip.ToolTipVerticalHint VerticalHint;

        private bool _isShown;

        public string Text
        {
            set
            {
                _text = value;
                if (_isShown && !string.IsNullOrEmpty(_text))
                {
                    // This overload leaves the hints at their None defaults, so a refresh during
                    // hover drops this element's HorizontalHint and VerticalHint.
                    ToolTip.Begin(_text);
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Set before the empty-text check, so a later Text assignment during the same hover
            // can still open the tooltip.
            _isShown = true;
            if (string.IsNullOrEmpty(_text))
            {
                return;
            }

            ToolTip.Begin(_text, HorizontalHint, VerticalHint);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // An exit into a child element is not a full exit; returning here keeps the tooltip up
            // while the pointer stays inside the hierarchy.
            if (!eventData.fullyExited)
            {
                return;
            }

            _isShown = false;
            ToolTip.End();
        }

        private void OnDisable()
        {
            if (_isShown)
            {
                _isShown = false;
                ToolTip.End();
            }
        }
    }
}
