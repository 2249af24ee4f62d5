// Stand-in for Unity's UnityEngine.EventSystems: the event system's selection and pointer state, event data, handler interfaces.
using UnityEngine.StandIn;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;
        private GameObject _selected;

        public static EventSystem current
        {
            get => _current != null ? _current : null;
            set => _current = value;
        }

        public GameObject currentSelectedGameObject => _selected != null ? _selected : null;
        public bool alreadySelecting { get; private set; }

        protected virtual void OnEnable()
        {
            if (_current == null)
            {
                _current = this;
            }
        }

        protected virtual void OnDisable()
        {
            if (_current == this)
            {
                _current = null;
            }
        }

        public bool IsPointerOverGameObject() => Engine.IsPointerOverUI;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call made during selection returns silently, whereas Unity logs an error
            // for selecting while already selecting.
            if (alreadySelecting || selected == currentSelectedGameObject)
            {
                return;
            }
            alreadySelecting = true;
            var previous = currentSelectedGameObject;
            _selected = selected;
            if (previous != null)
            {
                Engine.Execute<IDeselectHandler>(previous, h => h.OnDeselect(pointer));
            }
            if (selected != null)
            {
                Engine.Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            alreadySelecting = false;
        }
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            // This is always null here, whereas Unity's event data reports the event system's
            // current input module.
            currentInputModule = null;
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
        public object currentInputModule { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool fullyExited { get; set; }
        public bool eligibleForClick { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerClick { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }
}
