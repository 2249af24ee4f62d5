/*
 * Base component that forwards Unity's mouse enter, exit and down callbacks to virtual hooks only
 * when the pointer is not over a UI element; subclasses override the hooks they need.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorredor.Components
{
    public abstract class MouseOverBehaviour : MonoBehaviour
    {
        /// <summary>
        /// With no current EventSystem this is false, so every mouse event passes through to the
        /// hooks.
        /// </summary>
        private static bool PointerOverUi => EventSystem.current && EventSystem.current.IsPointerOverGameObject();

        private void OnMouseEnter()
        {
            if (!PointerOverUi)
            {
                OnMouseEnterWithoutUi();
            }
        }

        private void OnMouseExit()
        {
            if (!PointerOverUi)
            {
                OnMouseExitWithoutUi();
            }
        }

        private void OnMouseDown()
        {
            if (!PointerOverUi)
            {
                OnMouseDownWithoutUi();
            }
        }

        protected virtual void OnMouseEnterWithoutUi()
        {
        }

        protected virtual void OnMouseExitWithoutUi()
        {
        }

        protected virtual void OnMouseDownWithoutUi()
        {
        }
    }
}
