/*
 * Extension helpers for Unity scene objects: a depth-first walk over a transform hierarchy, adding
 * or removing one shared material on every renderer under a GameObject, and a plain cast between
 * component types.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Dorredor.EngineExtensions
{
    public static class EngineExtensions
    {
        public static void ForEachChildTopDown(this Transform transform, Action<Transform> action)
        {
            // Pre-order: the parent is visited before its children, and each subtree finishes
            // before the next sibling starts.
            action(transform);
            foreach (Transform child in transform)
            {
                child.ForEachChildTopDown(action);
            }
        }

        public static void AddMaterialIfNotPresentToAllChildren(this GameObject gameObject, Material material)
        {
            // The true argument includes renderers on inactive objects, and the root's own
            // renderers are part of the result.
            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer.sharedMaterials.Contains(material))
                {
                    renderer.sharedMaterials = renderer.sharedMaterials.Append(material).ToArray();
                }
            }
        }

        public static void RemoveMaterialFromAllChildren(this GameObject gameObject, Material material)
        {
            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                renderer.sharedMaterials = renderer.sharedMaterials.Where(m => m != material).ToArray();
            }
        }
    }
}

namespace Dorredor
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// A direct cast, so a component that isn't a T throws InvalidCastException instead of
        /// giving null.
        /// </summary>
        public static T As<T>(this Component component) where T : Component => (T)component;
    }
}
