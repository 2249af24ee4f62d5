/*
 * Turns a recipe operating fraction into the alpha of a particle system's start colour: the scaled
 * fraction is clamped between the two bounds and mapped to 0..1. When the alpha is nearly zero the
 * system is stopped; otherwise it is tinted white with that alpha and played.
 */
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation {

    [ExecuteAlways]
    public class OperatingFractionParticleSystemController : EnabledEffectController {

        [SerializeField] private ParticleSystem _particleSystem;
        [SerializeField] private float _maximum = 1f;
        [SerializeField] private float _minimum;
        [SerializeField] private float _operatingFractionScale = 1f;

        private void Awake() {
            if (_particleSystem == null) {
                _particleSystem = GetComponent<ParticleSystem>();
            }
        }

        public override void SetEffectParameters(float recipeOperatingFraction, bool moduleEnabled) {
            var value = _operatingFractionScale * recipeOperatingFraction;

            // Ordering the bounds lets Clamp work when _minimum exceeds _maximum, and that case
            // inverts the ramp below. For example, minimum 1, maximum 0 and fraction 0.25 give
            // alpha 0.75, while equal bounds leave the alpha at 1.
            var low = _minimum < _maximum ? _minimum : _maximum;
            var high = _maximum > _minimum ? _maximum : _minimum;
            var clamped = Mathf.Clamp(value, low, high);

            var newAlpha = 1f;

            if (_minimum < _maximum) {
                newAlpha = Mathf.InverseLerp(_minimum, _maximum, clamped);
            } else if (_maximum < _minimum) {
                newAlpha = 1f - Mathf.InverseLerp(_maximum, _minimum, clamped);
            }

            // The threshold equals 1/256.
            if (newAlpha < 0.00390625f) {
                if (!_particleSystem.isStopped) {
                    _particleSystem.Stop();
                }

                return;
            }

            var main = _particleSystem.main;
            main.startColor = new Color(1f, 1f, 1f, newAlpha);

            if (!_particleSystem.isPlaying) {
                _particleSystem.Play();
            }
        }

    }

}
