/*
 * Holds a camera lock while the pointer is over this object. It registers with OrbitCamera on
 * enter and releases on a full exit, disable or destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorredor.SimSpaceStation.Presentation.Cameras {
    public class LockCameraOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        public void OnPointerEnter(PointerEventData eventData)
        {
            OrbitCamera.LockCamera(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Moving onto a child raises an exit with fullyExited false, so the lock is kept until
            // the pointer leaves the whole hierarchy.
            if (!eventData.fullyExited)
            {
                return;
            }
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
