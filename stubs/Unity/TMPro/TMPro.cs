// Stand-in for TextMesh Pro's TMPro text and input field components (they keep their text and raise their events).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";

        public virtual string text
        {
            get => _text;
            set => _text = value ?? "";
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_SelectionCaret : MaskableGraphic
    {
    }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = "";
        [SerializeField] private SubmitEvent _onEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent _onSubmit = new SubmitEvent();
        [SerializeField] private OnChangeEvent _onValueChanged = new OnChangeEvent();
        [SerializeField] private SelectionEvent _onSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent _onDeselect = new SelectionEvent();

        [NonSerialized] private TMP_SelectionCaret _caret;

        public TMP_Text textComponent { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public SubmitEvent onEndEdit => _onEndEdit;

        public string text
        {
            get => _text;
            set => Set(value, true);
        }

        private void Set(string value, bool notify)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit)
            {
                value = value.Substring(0, characterLimit);
            }
            if (_text == value)
            {
                return;
            }
            _text = value;
            if (textComponent != null)
            {
                textComponent.text = value;
            }
            if (notify)
            {
                _onValueChanged.Invoke(value);
            }
        }

        /// <summary>As TextMesh Pro does, makes the field's selection caret (a raycast target) first beside its text.</summary>
        protected virtual void OnEnable()
        {
            if (_caret == null)
            {
                var caret = new GameObject("Caret", typeof(RectTransform), typeof(TMP_SelectionCaret)) { hideFlags = HideFlags.DontSave };
                caret.transform.SetParent(textComponent != null ? textComponent.transform.parent : transform, false);
                caret.transform.SetAsFirstSibling();
                _caret = caret.GetComponent<TMP_SelectionCaret>();
            }
        }

        /// <summary>
        /// Focus is set at once here, whereas TextMesh Pro only marks the field to be activated on
        /// its next update.
        /// </summary>
        public void ActivateInputField() => isFocused = IsInteractable();

        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            _onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            _onSelect.Invoke(_text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            _onDeselect.Invoke(_text);
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable() && isFocused)
            {
                _onSubmit.Invoke(_text);
                DeactivateInputField();
            }
        }
    }
}
