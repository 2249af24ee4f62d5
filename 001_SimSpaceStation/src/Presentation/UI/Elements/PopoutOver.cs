/*
 * Shows a linked popout while the pointer is over this object and hides it once the pointer has
 * fully left.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    using Object = UnityEngine.Object;

    public class PopoutOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private PopoutOverShowHide _popout;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Unity's overloaded bool test is false when no popout is assigned or it has been
            // destroyed, so both handlers then do nothing.
            if (!this._popout)
            {
                return;
            }

            this._popout.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!this._popout)
            {
                return;
            }

            // fullyExited is false when the pointer only moved onto a child of this object, so the
            // popout stays up in that case.
            if (!eventData.fullyExited)
            {
                return;
            }

            this._popout.gameObject.SetActive(false);
        }
    }
}
