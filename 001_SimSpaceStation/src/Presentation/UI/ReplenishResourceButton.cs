/*
 * Sets up a button with a label, a tooltip and a click action, replacing any action from an
 * earlier Setup call. A null action leaves the button showing its label and tooltip but not
 * interactable.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI
{
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    using Object = UnityEngine.Object;

    public class ReplenishResourceButton : MonoBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private Elements.ShowToolTipWhilePointerOver _tooltip;

        [SerializeField]
        private TextMeshProUGUI _label;

        public void Setup(string label, string tooltip, Action action)
        {
            this._label.text = label;
            this._tooltip.Text = tooltip;
            // RemoveAllListeners clears only listeners added from code, so repeated Setup calls
            // never stack actions, while inspector-wired listeners remain.
            this._button.onClick.RemoveAllListeners();
            if (action is null)
            {
                this._button.interactable = false;
            }
            else
            {
                this._button.interactable = true;
                this._button.onClick.AddListener(action.Invoke);
            }
        }
    }
}
