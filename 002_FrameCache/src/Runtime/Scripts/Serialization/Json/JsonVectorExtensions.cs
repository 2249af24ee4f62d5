/*
 * Converts Unity vectors to and from JsonDictionary objects with "x", "y" and "z" entries.
 */
using UnityEngine;

namespace Dorredor.Serialization.Json
{
    public static class JsonVectorExtensions
    {
        public static JsonDictionary PackageForJson(this Vector2 vector) => new JsonDictionary { ["x"] = vector.x, ["y"] = vector.y };

        public static JsonDictionary PackageForJson(this Vector3 vector) => new JsonDictionary { ["x"] = vector.x, ["y"] = vector.y, ["z"] = vector.z };

        /// <summary>
        /// Expects doubles, as parsing gives; a dictionary fresh from PackageForJson holds floats
        /// and fails.
        /// </summary>
        public static bool TryParse(this JsonDictionary payload, out Vector2 vector)
        {
            // The non-short-circuit & tries every key; a missing or non-double component leaves 0
            // in the vector and makes the result false.
            var parsed = payload.TryGetValue("x", out double x) & payload.TryGetValue("y", out double y);
            vector = new Vector2((float)x, (float)y);
            return parsed;
        }

        public static bool TryParse(this JsonDictionary payload, out Vector3 vector)
        {
            var parsed = payload.TryGetValue("x", out double x) & payload.TryGetValue("y", out double y) & payload.TryGetValue("z", out double z);
            vector = new Vector3((float)x, (float)y, (float)z);
            return parsed;
        }
    }
}
