// Marks the mouse priority of a physics layer; the station enables it in build mode.
using UnityEngine;

namespace Dorredor.DOTS.MonoBehaviours
{
    public sealed class LayerMousePriority : MonoBehaviour
    {
    }
}
