/*
 * Component storing a Transform set through the write-only Anchor property.
 */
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
