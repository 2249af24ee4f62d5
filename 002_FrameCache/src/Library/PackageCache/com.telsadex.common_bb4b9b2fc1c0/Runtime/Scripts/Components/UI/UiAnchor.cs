// The world transform that a screen-space UI element is anchored over.
using UnityEngine;

namespace Dorredor.Components.UI
{
    public sealed class UiAnchor : MonoBehaviour
    {
        private Transform _anchor;

        public Transform Anchor
        {
            set => _anchor = value;
        }
    }
}
