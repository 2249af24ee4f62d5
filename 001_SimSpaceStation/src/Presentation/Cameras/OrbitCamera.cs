/*
 * Each frame, places the camera on a sphere around FocusPoint using Angles (x yaw, y pitch) and
 * Distance, driven by rotate, zoom and pan input. A static set of lock holders, filled through
 * LockCamera and UnlockCamera, zeroes every input while it is non-empty. Position is still
 * recomputed while locked. ExecuteAlways makes this run in the Editor too.
 */
using Dorredor.SimSpaceStation.Common;
using System.Collections.Generic;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Cameras {
    [ExecuteAlways]
    public class OrbitCamera : MonoBehaviour {
        public static OrbitCamera Instance;
        public Vector3 FocusPoint = Vector3.zero;

        public Vector2 Angles = Vector2.zero;

        public float Distance = 10f;

        public Vector2 RotationSensitivity = Vector2.one;

        public float DistanceSensitivity = 1f;
        public float TranslateSensitivity = 1f;

        public float MinY = -89f;
        public float MaxY = 89f;

        public float DistanceMin = 1f;
        public float DistanceMax = 100f;

        /// <summary>
        /// A set, so a requester that locks twice is counted once and a single unlock releases it.
        /// </summary>
        private static readonly ISet<Object> CameraLocks = new HashSet<Object>();

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            Transform tr = transform;
            StationControls.CameraActions camera = StationInput.Controls.Camera;
            // Multiplies every input contribution below, so any held lock freezes user control.
            float lockMultiplier = CameraLocks.Count > 0 ? 0f : 1f;
            if (camera.RotateEnable.IsPressed())
            {
                float rotSensitivity = global::Dorredor.SimSpaceStation.Common.SettingsController.CameraRotationSensitivity;
                Vector2 rotateValue = camera.Rotate.ReadValue<Vector2>();
                Angles.x += rotSensitivity * RotationSensitivity.y * rotateValue.x * lockMultiplier;
                Angles.y += rotSensitivity * RotationSensitivity.x *
                            rotateValue.y * lockMultiplier;
            }
            // Pitch is clamped every frame, not only while rotating, so values set in the
            // inspector are limited too.
            Angles.y = Mathf.Max(MinY, Mathf.Min(MaxY, Angles.y));

            // Pitch is negated so that a positive Angles.y tilts the view upward.
            tr.localRotation = Quaternion.Euler(-Angles.y, Angles.x, 0);

            Vector3 tForward = tr.forward;
            Vector3 tRight = tr.right;

            // The zoom step is proportional to the current distance. Example: DistanceSensitivity
            // 1, zoom input 0.1 and Distance 10 give 10 - 1 = 9, which is then clamped to
            // [DistanceMin, DistanceMax].
            Distance = Mathf.Max(DistanceMin,
                Mathf.Min(DistanceMax,
                    Distance + DistanceSensitivity * -camera.Zoom.ReadValue<float>() * Distance * lockMultiplier));

            Vector2 planarTranslate = camera.Pan.ReadValue<Vector2>();
            float throughTranslate = camera.PanThrough.ReadValue<float>();
            // The direction is normalized, so diagonal panning is no faster. Speed scales with the
            // square root of distance: at 100 it is 10 times the speed at 1. Unscaled time keeps
            // panning working when game time is scaled.
            Vector3 translate = Mathf.Sqrt(Distance) *
                                Time.unscaledDeltaTime *
                                new Vector3(planarTranslate.x * lockMultiplier,
                                    throughTranslate * lockMultiplier,
                                    planarTranslate.y * lockMultiplier).normalized;
            // Forward is flattened onto the horizontal plane so panning keeps height. The
            // flattened vector is not renormalized, so forward panning slows at steep pitch.
            FocusPoint += TranslateSensitivity * translate.z * new Vector3(tForward.x, 0, tForward.z);
            FocusPoint += TranslateSensitivity * translate.x * tRight;
            FocusPoint += new Vector3(0, TranslateSensitivity * translate.y, 0);

            // Sets the camera Distance units back from FocusPoint along its forward axis, so it
            // always looks at the focus.
            tr.localPosition = FocusPoint - Distance * tForward;
        }

        public static void LockCamera(Object requester)
        {
            Debug.Log("Camera lock requested: " + requester.name);
            CameraLocks.Add(requester);
        }

        public static void UnlockCamera(Object requester)
        {
            CameraLocks.Remove(requester);
            Debug.Log("Camera lock relinquished: " + requester.name);
        }
    }
}
