/*
 * Prefixes "+" or "-": Format(-0.5f, "0.000") gives "-0.500", and zero gives "+0.000".
 */
namespace Dorredor.SimSpaceStation.Presentation.UI
{
    using UnityEngine;

    public static class SignedRateFormat
    {
        public static string Format(float value, string decimalFormat) =>
            (value < 0 ? "-" : "+") + Mathf.Abs(value).ToString(decimalFormat);
    }
}
