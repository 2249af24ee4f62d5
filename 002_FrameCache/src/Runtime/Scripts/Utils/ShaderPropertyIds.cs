/*
 * Caches the integer id of the _EmissionColor shader property.
 */
using UnityEngine;

namespace Dorredor.Utils
{
    public static class ShaderPropertyIds
    {
        public static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    }
}
