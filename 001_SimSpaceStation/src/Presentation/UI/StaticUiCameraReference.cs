/*
 * Publishes this object's Camera in a static field when it wakes. The last instance to wake wins.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI
{
    using UnityEngine;

    [RequireComponent(typeof(Camera))]
    public class StaticUiCameraReference : MonoBehaviour
    {
        public static Camera Instance;

        private void Awake() =>
            Instance = this.GetComponent<Camera>();
    }
}
