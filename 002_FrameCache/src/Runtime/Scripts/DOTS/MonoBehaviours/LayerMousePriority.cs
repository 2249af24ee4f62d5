/*
 * Empty marker component with no behaviour of its own.
 */
using UnityEngine;

namespace Dorredor.DOTS.MonoBehaviours
{
    public sealed class LayerMousePriority : MonoBehaviour
    {
    }
}
