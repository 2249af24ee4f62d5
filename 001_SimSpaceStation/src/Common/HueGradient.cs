/*
 * Turns a fraction into a color by interpolating hue between keys at a fixed saturation and value.
 * Keys are sorted by fraction, with ties ordered by hue. Fractions outside the key range take the
 * hue of the nearest end key. Between two keys, the hue moves in the direction set on the earlier
 * key, wrapping past 1 when needed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dorredor.SimSpaceStation.Common {
    [Serializable]
    public struct HueGradient {
        [Range(0, 1)] public float Saturation;
        [Range(0, 1)] public float Value;
        [FormerlySerializedAs("hueKeys")] public HueGradientKey[] HueKeys;

        public Color Evaluate(float fraction)
        {
            if (HueKeys.Length == 0)
            {
                return Color.black;
            }

            if (HueKeys.Length == 1)
            {
                return Color.HSVToRGB(HueKeys[0].Hue, Saturation, Value);
            }

            // Sorted again on every call, so HueKeys may be stored in any order.
            var keys = HueKeys.OrderBy(k => k.Fraction)
                .GroupBy(k => k.Fraction)
                .Select(group => group.OrderBy(k => k.Hue))
                .SelectMany(group => group)
                .ToList();

            if (fraction <= keys[0].Fraction)
            {
                return Color.HSVToRGB(keys[0].Hue, Saturation, Value);
            }

            if (fraction >= keys[^1].Fraction)
            {
                return Color.HSVToRGB(keys[^1].Hue, Saturation, Value);
            }

            // The checks above leave keys[0].Fraction < fraction, so the first key past fraction
            // has i >= 1 and effectiveDelta > 0.
            for (int i = 0; i < keys.Count; i++)
            {
                HueGradientKey k = keys[i];
                if (k.Fraction <= fraction)
                {
                    continue;
                }

                HueGradientKey prevKey = keys[i - 1];

                float effectiveDelta = k.Fraction - prevKey.Fraction;

                float f = (fraction - prevKey.Fraction) / effectiveDelta;
                float hStart = prevKey.Hue;
                float hEnd = k.Hue;

                switch (prevKey.Direction)
                {
                    // Example: Plus from hue 0.9 to 0.1 becomes 0.9 to 1.1, and at f = 0.5 this
                    // gives 1.0 % 1 = 0. Minus from 0.1 to 0.9 instead starts at 1.1.
                    case HueGradientKey.HueDirection.Plus when hEnd < hStart:
                        hEnd += 1;
                        break;
                    case HueGradientKey.HueDirection.Minus when hEnd > hStart:
                        hStart += 1;
                        break;
                }

                return Color.HSVToRGB(Mathf.Lerp(hStart, hEnd, f) % 1, Saturation, Value);
            }

            throw new Exception("This shouldn't happen.");
        }
    }
}
