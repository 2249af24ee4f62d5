/*
 * Draws one resource's storage bar: a label, a text readout of contents, capacity and rate, a
 * filled part up to the configured capacity fraction, an overfilled part beyond it, and one
 * clickable segment per delivery promise, laid end to end. Callers set the properties and then
 * call RefreshUi, which rebuilds every visual from the fields; apart from that, only Start and
 * OnValidate redraw. The slider handlers clamp the moved value so that the threshold stays at or
 * below the maximum and the maximum stays at or below the configured capacity fraction. They then
 * report the value through the public Action fields. Promise segments report their id through
 * OnShowPromise on left click and OnCancelPromise on right click.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    /// <summary>
    /// Runs in edit mode as well, so inspector edits redraw through OnValidate. RefreshUi uses the
    /// label, display, bars, parent, prefab, sliders and buttons without null checks, so each of
    /// them has to be assigned.
    /// </summary>
    [ExecuteAlways]
    public sealed class SingleResourceProgressBar : MonoBehaviour
    {
        [SerializeField]
        private string _labelText = "";
        [SerializeField]
        private string _rateBreakdownTooltip = "";
        [SerializeField]
        private TextMeshProUGUI _label = null;
        [SerializeField]
        private TextMeshProUGUI _display = null;
        [SerializeField]
        private RectTransform _filledBar = null;
        [SerializeField]
        private RectTransform _overFilledBar = null;
        [SerializeField]
        private RectTransform _barParent = null;
        [SerializeField]
        private Clickable _promisePrefab = null;
        [SerializeField]
        private List<PromiseEntry> _promises = new List<PromiseEntry>();
        [SerializeField]
        private Slider _autoRefillThresholdSlider = null;
        /// <summary>
        /// Fraction of _capacity that auto refill fills up to; the inspector limits it to 0..1.
        /// </summary>
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _autoRefillMaximum = 1.0f;
        [SerializeField]
        private Slider _autoRefillMaximumSlider = null;
        /// <summary>
        /// Portion of _capacity drawn as normal fill; contents above it appear in the overfilled
        /// bar.
        /// </summary>
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _configuredCapacityFraction = 1.0f;
        [SerializeField]
        private Slider _configuredCapacitySlider = null;
        [SerializeField]
        private bool _showRefillUi = true;
        [SerializeField]
        private Button _refillButton10 = null;
        [SerializeField]
        private Button _refillButton100 = null;
        [SerializeField]
        private float _contentsAmount;
        [SerializeField]
        private float _capacity;
        [SerializeField]
        private float _rate;
        /// <summary>
        /// Fraction of _capacity; judging by the name, auto refill starts below it. The slider
        /// handlers keep it at or below _autoRefillMaximum.
        /// </summary>
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _autoRefillThreshold;
        public Action<float> OnAutoRefillThresholdChanged = null;
        public Action<float> OnAutoRefillMaximumChanged = null;
        public Action<float> OnConfiguredCapacityChanged = null;
        public Action OnFillToCapacity = null;
        public Action OnFillIncrementally = null;
        public Action<ResourceDeliveryPromiseId> OnCancelPromise = null;
        public Action<ResourceDeliveryPromiseId> OnShowPromise = null;
        public Action OnDumpExcessRequested = null;
        [SerializeField]
        private ShowToolTipWhilePointerOver _showToolTipWhilePointerOver = null;

        private readonly List<Image> _clickableSegments = new List<Image>();
        /// <summary>
        /// Cleared while RefreshUi writes slider values, so that the handlers ignore change
        /// notifications caused by those writes.
        /// </summary>
        private bool _autoFillCallbacksEnabled = true;

        public string LabelText
        {
            get => _labelText;
            // Null is rejected with an ArgumentException, whereas RateBreakdownTooltip turns null
            // into an empty string.
            set => _labelText = value ?? throw new ArgumentException("Progress bar label cannot be null.");
        }
        public float ContentsAmount
        {
            get => _contentsAmount;
            set => _contentsAmount = value;
        }
        public float Capacity
        {
            get => _capacity;
            set => _capacity = value;
        }
        public float Rate
        {
            get => _rate;
            set => _rate = value;
        }
        public string RateBreakdownTooltip
        {
            get => _rateBreakdownTooltip;
            set => _rateBreakdownTooltip = value ?? "";
        }
        public List<PromiseEntry> Promises => _promises;
        public float AutoRefillThreshold
        {
            get => _autoRefillThreshold;
            set => _autoRefillThreshold = value;
        }
        public float AutoRefillMaximum
        {
            get => _autoRefillMaximum;
            set => _autoRefillMaximum = value;
        }
        public float ConfiguredCapacityFraction
        {
            get => _configuredCapacityFraction;
            set => _configuredCapacityFraction = value;
        }
        public bool ShowRefillUi
        {
            get => _showRefillUi;
            set => _showRefillUi = value;
        }

        private void Start()
        {
            RefreshUi();
        }

        private void OnValidate()
        {
            RefreshUi();
        }

        public void OnAutoRefillThresholdSliderChanged(float newValue)
        {
            if (!_autoFillCallbacksEnabled)
            {
                return;
            }

            // Unchanged values return early, so the callback fires only when the value actually
            // moves.
            if (newValue == _autoRefillThreshold)
            {
                return;
            }

            // Example: with the maximum at 0.8, dragging the threshold to 0.9 snaps the slider
            // back to 0.8, and 0.8 is stored and reported.
            if (newValue > _autoRefillMaximum)
            {
                newValue = _autoRefillMaximum;
                _autoRefillThresholdSlider.value = newValue;
            }
            _autoRefillThreshold = newValue;
            OnAutoRefillThresholdChanged?.Invoke(newValue);
        }

        public void OnAutoRefillMaximumSliderChanged(float newValue)
        {
            if (!_autoFillCallbacksEnabled)
            {
                return;
            }

            if (newValue == _autoRefillMaximum)
            {
                return;
            }

            // The lower bound is applied before the upper bound. Example: with threshold 0.3 and
            // capacity fraction 0.7, a drag to 0.9 ends at 0.7.
            if (newValue < _autoRefillThreshold)
            {
                newValue = _autoRefillThreshold;
                _autoRefillMaximumSlider.value = newValue;
            }

            if (newValue > _configuredCapacityFraction)
            {
                newValue = _configuredCapacityFraction;
                _autoRefillMaximumSlider.value = newValue;
            }

            _autoRefillMaximum = newValue;
            OnAutoRefillMaximumChanged?.Invoke(newValue);
        }

        public void OnConfiguredCapacitySliderChanged(float newValue)
        {
            if (!_autoFillCallbacksEnabled)
            {
                return;
            }

            if (newValue == _configuredCapacityFraction)
            {
                return;
            }

            // The configured capacity can't drop below the refill maximum; with a maximum of 0.6,
            // a drag to 0.4 yields 0.6.
            if (newValue < _autoRefillMaximum)
            {
                newValue = _autoRefillMaximum;
                _configuredCapacitySlider.value = newValue;
            }

            _configuredCapacityFraction = newValue;
            OnConfiguredCapacityChanged?.Invoke(newValue);
        }

        /// <summary>
        /// These button and click handlers only forward to the callbacks; an unset callback makes
        /// them do nothing.
        /// </summary>
        public void OnFillToCapacityButtonPressed()
        {
            OnFillToCapacity?.Invoke();
        }

        public void OnFillIncrementallyButtonPressed()
        {
            OnFillIncrementally?.Invoke();
        }

        public void OnExcessAmountClicked()
        {
            OnDumpExcessRequested?.Invoke();
        }

        public void RefreshUi()
        {
            _label.text = _labelText;
            // The rate suffix appears only for a nonzero rate. Example: contents 12.5, capacity 40
            // and rate -2.34 display as "12.50 / 40.0 (-2.3/s)".
            string rateFmtStr = _rate == 0.0f ? "" : $" ({(_rate > 0.0f ? '+' : '-')}{Mathf.Abs(_rate):F1}/s)";
            _display.text = $"{_contentsAmount:F2} / {Capacity:F1}{rateFmtStr}";

            if (_showToolTipWhilePointerOver)
            {
                _showToolTipWhilePointerOver.Text = _rateBreakdownTooltip;
            }

            // The filled width is contents / capacity, capped at the configured fraction. Example:
            // 30 of 40 with fraction 0.6 gives 0.6. A capacity of zero or less fills the bar
            // completely.
            _filledBar.anchorMax = new Vector2(_capacity > 0.0f ? Mathf.Min(_contentsAmount / _capacity, _configuredCapacityFraction) : 1.0f, _filledBar.anchorMax.y);
            float lastPosition = _filledBar.anchorMax.x;
            _overFilledBar.anchorMin = new Vector2(_capacity > 0.0f ? lastPosition : 0.0f, _overFilledBar.anchorMin.y);
            // Only the part above the configured fraction counts as overfill; continuing the
            // example, 0.75 - 0.6 = 0.15, so the overfilled bar spans 0.6 to 0.75.
            float overFillAmount = _capacity > 0.0f ? Mathf.Max(0.0f, _contentsAmount / _capacity - _configuredCapacityFraction) : 0.0f;
            lastPosition += overFillAmount;
            _overFilledBar.anchorMax = new Vector2(lastPosition, _overFilledBar.anchorMax.y);
            lastPosition = _overFilledBar.anchorMax.x;
            // The loop below starts at child index 2, so promise k is child k + 2. Segments are
            // only ever added here; surplus ones are deactivated, not destroyed.
            while (_barParent.childCount < _promises.Count + 2)
            {
                _clickableSegments.Add(Instantiate(_promisePrefab, _barParent).GetComponent<Image>());
            }
            for (int i = 2; i < _barParent.childCount; ++i)
            {
                int promiseIndex = i - 2;
                RectTransform childRTrans = (RectTransform)_barParent.GetChild(i);
                if (promiseIndex < _promises.Count)
                {
                    childRTrans.gameObject.SetActive(true);
                }
                else
                {
                    childRTrans.gameObject.SetActive(false);
                    continue;
                }

                PromiseEntry promiseEntry = _promises[promiseIndex];
                // Even-indexed promises use PrimaryColor and odd-indexed ones use SecondaryColor,
                // which alternates adjacent segments.
                childRTrans.GetComponent<Image>().color = promiseIndex % 2 == 0 ? promiseEntry.PrimaryColor : promiseEntry.SecondaryColor;
                // Segments stack from where the previous part ended. Example: after 0.75, a
                // promise of 4 on capacity 40 spans 0.75 to 0.85. The total can pass 1.
                childRTrans.anchorMin = new Vector2(lastPosition, childRTrans.anchorMin.y);
                float amountFraction = _capacity > 0.0f ? promiseEntry.Amount / _capacity : 0.0f;
                lastPosition += amountFraction;
                childRTrans.anchorMax = new Vector2(lastPosition, childRTrans.anchorMax.y);

                Clickable clickable = childRTrans.GetComponent<Clickable>();
                // Segments are reused across refreshes, so the old listeners are removed first;
                // otherwise each refresh would add another pair and one click would fire the
                // callbacks several times.
                clickable.OnLeftClick.RemoveAllListeners();
                clickable.OnRightClick.RemoveAllListeners();
                // Each lambda captures this id, so every segment reports its own promise rather
                // than one from another iteration.
                ResourceDeliveryPromiseId promiseEntryId = promiseEntry.Id;
                clickable.OnLeftClick.AddListener(() =>
                {
                    OnShowPromise?.Invoke(promiseEntryId);
                });
                clickable.OnRightClick.AddListener(() =>
                {
                    OnCancelPromise?.Invoke(promiseEntryId);
                });
            }

            // Hiding the refill UI hides the threshold and maximum sliders and disables both
            // refill buttons; the configured capacity slider stays visible.
            _autoRefillThresholdSlider.gameObject.SetActive(_showRefillUi);
            _autoRefillMaximumSlider.gameObject.SetActive(_showRefillUi);
            _refillButton10.interactable = _showRefillUi;
            _refillButton100.interactable = _showRefillUi;
            // Writing slider values may raise change notifications; with the flag off, the
            // handlers return at once instead of clamping values or invoking callbacks.
            _autoFillCallbacksEnabled = false;
            _autoRefillThresholdSlider.value = _autoRefillThreshold;
            _autoRefillMaximumSlider.value = _autoRefillMaximum;
            _configuredCapacitySlider.value = _configuredCapacityFraction;
            _autoFillCallbacksEnabled = true;
        }

        [Serializable]
        public struct PromiseEntry : IEquatable<PromiseEntry>
        {
            public float Amount;
            public ResourceDeliveryPromiseId Id;
            public Color PrimaryColor;
            public Color SecondaryColor;

            /// <summary>
            /// Only Amount and Id take part in equality and hashing, so entries that differ only in
            /// their colors compare equal.
            /// </summary>
            public bool Equals(PromiseEntry other)
            {
                return Amount.Equals(other.Amount) && Id == other.Id;
            }

            public override bool Equals(object obj)
            {
                return obj is PromiseEntry other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Amount, Id);
            }

            public static bool operator ==(PromiseEntry left, PromiseEntry right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(PromiseEntry left, PromiseEntry right)
            {
                return !left.Equals(right);
            }
        }
    }
}
