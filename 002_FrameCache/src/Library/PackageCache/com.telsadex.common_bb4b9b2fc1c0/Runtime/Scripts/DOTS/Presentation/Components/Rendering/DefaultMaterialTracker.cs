// Remembers a renderer's original material so it can be restored.
using UnityEngine;

namespace Dorredor.DOTS.Presentation.Components.Rendering
{
    public sealed class DefaultMaterialTracker : MonoBehaviour
    {
        public Material Material;
        public MeshRenderer MeshRenderer;
    }
}
