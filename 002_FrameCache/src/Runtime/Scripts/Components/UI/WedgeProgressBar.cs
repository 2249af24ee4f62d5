/*
 * Sets an Image's fill amount from a fraction clamped to 0..1, so 1.3 shows full.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.Components.UI
{
    public sealed class WedgeProgressBar : MonoBehaviour
    {
        [SerializeField] private Image _wedge;

        public float Fraction
        {
            set => _wedge.fillAmount = Mathf.Clamp01(value);
        }
    }
}
