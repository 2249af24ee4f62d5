using UnityEngine;

namespace Dorredor.DOTS.Presentation.Components.Rendering
{
    public sealed class DefaultMaterialTracker : MonoBehaviour
    {
        public Material Material;
        public MeshRenderer MeshRenderer;
    }
}
