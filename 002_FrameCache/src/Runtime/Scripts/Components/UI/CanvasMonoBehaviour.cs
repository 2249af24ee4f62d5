/*
 * Base component caching the nearest Canvas from GetComponentInParent, inactive ones included;
 * lookup repeats while none is found.
 */
using UnityEngine;

namespace Dorredor.Components.UI
{
    public abstract class CanvasMonoBehaviour : MonoBehaviour
    {
        private Canvas _canvas;

        protected Canvas Canvas => _canvas ? _canvas : _canvas = GetComponentInParent<Canvas>(true);
    }
}
