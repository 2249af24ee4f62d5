/*
 * Shows or hides a target GameObject as the pointer enters or fully leaves this object.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    using Object = UnityEngine.Object;
    using Time = UnityEngine.Time;

    public class PopoutOverShowHide : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private GameObject _targetObject;

        /// <summary>
        /// With no target assigned, the component toggles its own GameObject.
        /// </summary>
        void Awake()
        {
            if (!this._targetObject)
            {
                // In that case, hiding the object also stops it from receiving pointer events, so
                // only something else can show it again.
                this._targetObject = this.gameObject;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this._targetObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Moving onto a child does not count as leaving, which keeps the target visible while
            // the pointer is over nested elements.
            if (!eventData.fullyExited)
            {
                return;
            }

            this._targetObject.SetActive(false);
        }
    }
}
