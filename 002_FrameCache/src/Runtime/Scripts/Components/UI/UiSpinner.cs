/*
 * Rotates its object clockwise about Z at a set rate, using unscaled time so it keeps spinning
 * when timeScale is 0.
 */
using UnityEngine;

namespace Dorredor.Components.UI
{
    public sealed class UiSpinner : MonoBehaviour
    {
        [SerializeField] private float _degreesPerSecond = 180f;

        private void Update()
        {
            transform.localRotation *= Quaternion.Euler(0f, 0f, -_degreesPerSecond * Time.unscaledDeltaTime);
        }
    }
}
