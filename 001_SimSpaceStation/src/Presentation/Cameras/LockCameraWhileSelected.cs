/*
 * Holds a camera lock while the attached Selectable is selected. The lock is released on deselect,
 * disable or destroy, so it cannot outlive the object. Unlocking an unheld lock only removes
 * nothing from the set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.Cameras {
    [RequireComponent(typeof (Selectable))]
    public class LockCameraWhileSelected : MonoBehaviour, ISelectHandler, IDeselectHandler {
        public void OnSelect(BaseEventData eventData)
        {
            OrbitCamera.LockCamera(this);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OrbitCamera.UnlockCamera(this);
        }

        protected void OnDestroy()
        {
            OrbitCamera.UnlockCamera(this);
        }

        protected void OnDisable()
        {
            OrbitCamera.UnlockCamera(this);
        }
    }
}
