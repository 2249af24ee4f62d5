/*
 * Serializable gradient key: a hue at a fraction along the gradient, with a Plus or Minus
 * direction.
 */
using System;

namespace Dorredor.SimSpaceStation.Common
{
    [Serializable]
    public struct HueGradientKey
    {
        public enum HueDirection
        {
            Plus,
            Minus,
        }

        public float Hue;
        public float Fraction;
        public HueDirection Direction;
    }
}
