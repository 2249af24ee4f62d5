/*
 * Abstract component; subclasses set effect parameters from an operating fraction and an enabled
 * flag.
 */
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation {

    public abstract class EnabledEffectController : MonoBehaviour {

        public abstract void SetEffectParameters(float recipeOperatingFraction, bool moduleEnabled);

    }

}
