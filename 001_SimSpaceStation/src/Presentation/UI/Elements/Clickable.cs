/*
 * Routes a pointer click on this UI object to one of three UnityEvents, chosen by the mouse button
 * that made the click, so each button's response can be wired in the inspector. The ?. skips an
 * event field that holds no UnityEvent instance.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;

    using Object = UnityEngine.Object;

    public class Clickable : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent OnLeftClick;
        public UnityEvent OnMiddleClick;
        public UnityEvent OnRightClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            // InputButton has exactly Left, Right and Middle, so every click reaches one case
            // below.
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    this.OnLeftClick?.Invoke();
                    break;
                case PointerEventData.InputButton.Middle:
                    this.OnMiddleClick?.Invoke();
                    break;
                case PointerEventData.InputButton.Right:
                    this.OnRightClick?.Invoke();
                    break;
            }
        }
    }
}
