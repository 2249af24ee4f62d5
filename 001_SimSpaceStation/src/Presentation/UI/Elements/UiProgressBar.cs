/*
 * Shows a text over a horizontally filled image whose fill amount is Fraction. Each property
 * setter, Start and OnValidate call OnChanged, which pushes the current values to the fill image
 * and to both text elements, skipping any that are unassigned. Because the component runs in edit
 * mode, inspector edits appear immediately.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    [ExecuteAlways]
    public class UiProgressBar : MonoBehaviour
    {
        [SerializeField]
        private string _text = "";
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _fraction = 1.0f;
        [SerializeField]
        [ColorUsage(true, false)]
        private Color _barColor = Color.white;
        [SerializeField]
        [ColorUsage(true, false)]
        private Color _barTextColor = Color.black;
        [SerializeField]
        [ColorUsage(true, false)]
        private Color _textColor = Color.white;
        /// <summary>
        /// Both text elements show the same string; this one uses _textColor and _overFillText uses
        /// _barTextColor.
        /// </summary>
        [SerializeField]
        private TMP_Text _underFillText = null;
        [SerializeField]
        private TMP_Text _overFillText = null;
        [SerializeField]
        private Image _fill = null;

        public string Text
        {
            get => _text;
            set
            {
                // A null value throws before OnChanged runs, so the previous text stays displayed.
                _text = value ?? throw new ArgumentException("Progress bar text cannot be null.");
                OnChanged();
            }
        }

        public float Fraction
        {
            get => _fraction;
            set
            {
                _fraction = value;
                OnChanged();
            }
        }

        public Color BarColor
        {
            get => _barColor;
            set
            {
                _barColor = value;
                OnChanged();
            }
        }
        public Color BarTextColor
        {
            get => _barTextColor;
            set
            {
                _barTextColor = value;
                OnChanged();
            }
        }
        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                OnChanged();
            }
        }

        protected virtual void Start()
        {
            OnChanged();
        }

        protected virtual void OnValidate()
        {
            OnChanged();
        }

        /// <summary>
        /// Virtual, and every setter and lifecycle method goes through it, so an override sees
        /// every change.
        /// </summary>
        protected virtual void OnChanged()
        {
            if (_fill != null)
            {
                _fill.fillMethod = Image.FillMethod.Horizontal;
                // The Range limit applies only in the inspector; a value from the Fraction setter
                // is passed through without clamping.
                _fill.fillAmount = _fraction;
                _fill.color = _barColor;
            }

            if (_underFillText != null)
            {
                _underFillText.text = _text;
                _underFillText.color = _textColor;
            }

            if (_overFillText != null)
            {
                _overFillText.text = _text;
                _overFillText.color = _barTextColor;
            }
        }
    }
}
