/*
 * Drives a context menu anchored at the cursor that shows one station module's state and turns the
 * player's edits into outgoing UnityEvents. Owners push state in through the value properties and
 * the Set*Data methods. Each section hides its row when the module has no capacity or role for it,
 * and otherwise redraws its labels, bars and sliders from the passed values. Player input flows
 * out the other way: toggles, sliders and per-resource bar callbacks raise the serialized events,
 * and the value setters both raise an event and write back to the widget. Resource rows are
 * created on first use, one per ResourceOrder entry, and reused with fresh callbacks on every
 * refresh.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Common;
    using Simulation.Data;
    using Simulation.Data.Resources;
    using Dorredor.Components.UI;
    using Unity.Entities;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.InputSystem;
    using UnityEngine.UI;
    using Slider = UnityEngine.UI.Slider;
    using Toggle = UnityEngine.UI.Toggle;

    public class PlayContextMenuController : CanvasMonoBehaviour
    {
        /// <summary>
        /// Fixes both the number and the order of resource rows: bar i always shows
        /// ResourceOrder[i]. A new entry here gets its row on the next SetResourceData call.
        /// </summary>
        private static readonly Resource[] ResourceOrder =
            { Resource.Energy, Resource.LiquidWater, Resource.WaterIce, Resource.O2Liquid, Resource.NitrogenLiquid };

        [SerializeField]
        private RectTransform _menuPanel;

        [SerializeField]
        private TMPro.TMP_Text _moduleNameDisplay;

        [SerializeField]
        private Toggle _enabledToggle;

        [SerializeField]
        private UnityEvent<bool> _onEnabledChanged;

        [Header("Debug")]
        [SerializeField]
        private RectTransform _debugRow;

        [SerializeField]
        private TMPro.TMP_InputField _inputField;

        [SerializeField]
        private UnityEvent<string> _onDebugCommandSubmitted;

        [Header("Heat")]
        [SerializeField]
        private ProgressBarRow _heatRow;

        [SerializeField]
        private Gradient _heatBarGradient = new Gradient();

        /// <summary>
        /// Angular rate, in radians per unscaled second, of the heat bar's saturation pulse. The
        /// pulse follows |sin|, so at 1 it peaks about every 3.14 seconds.
        /// </summary>
        [SerializeField]
        private float _heatFlashRate = 1f;

        /// <summary>
        /// Tooltip on the heat row. It may be left unassigned, since SetHeatData checks it before
        /// use.
        /// </summary>
        [SerializeField]
        private Elements.ShowToolTipWhilePointerOver _showToolTipWhilePointerOver;

        [Header("Atmosphere")]
        [SerializeField]
        private Toggle _sealedToggle;

        [SerializeField]
        private UnityEvent<bool> _onSealedChanged;

        [SerializeField]
        private RectTransform _atmosphereRow;

        [SerializeField]
        private Elements.UiFractionBar _atmosphereMixBar;

        [SerializeField]
        private TMPro.TMP_Text _atmospherePressureDisplay;

        /// <summary>
        /// Bar colours and labels for the four gas segments. _labelColor is shared by all four
        /// labels but not by the "Vacuum" segment.
        /// </summary>
        [SerializeField]
        private Color32 _n2Color;
        [SerializeField]
        private string _n2Label;
        [SerializeField]
        private Color32 _o2Color;
        [SerializeField]
        private string _o2Label;
        [SerializeField]
        private Color32 _co2Color;
        [SerializeField]
        private string _co2Label;
        [SerializeField]
        private Color32 _waterVaporColor;
        [SerializeField]
        private string _waterVaporLabel;
        [SerializeField]
        private Color32 _labelColor;
        /// <summary>
        /// SetAtmosphereData clears and refills this same list on every call and hands that one
        /// instance to the mix bar, instead of building a new list each time.
        /// </summary>
        private readonly List<Elements.UiFractionBar.SegmentInfo> _persistentAtmosphereSegmentInfosList = new List<Elements.UiFractionBar.SegmentInfo>(3);
        /// <summary>
        /// Puts segments in ascending order of Value, so the smallest gas comes first in the bar.
        /// </summary>
        private readonly AtmosphereMixSorter _atmosphereMixSorter = new AtmosphereMixSorter();

        [Header("Pressurization")]
        [SerializeField]
        private RectTransform _pressurizationRow;

        [SerializeField]
        private Slider _mixSlider;
        [SerializeField]
        private TMPro.TMP_Text _mixLabel;
        /// <summary>
        /// Receives only N2 and O2, as split by the mix slider; other gases are left at their
        /// defaults.
        /// </summary>
        [SerializeField]
        private UnityEvent<AtmosphereData> _onMixChanged;

        [SerializeField]
        private Slider _desiredPressureSlider;
        [SerializeField]
        private TMPro.TMP_Text _desiredPressureLabel;
        [SerializeField]
        private UnityEvent<float> _onDesiredPressureChanged;

        [Header("Resources")]
        [SerializeField]
        private RectTransform _storedResourcesRow;

        [SerializeField]
        private RectTransform _storedResourcesContainer;

        [SerializeField]
        private Elements.SingleResourceProgressBar _singleResourcesRowPrefab;

        [SerializeField]
        private Color _resourcePromiseBarPrimaryColor = Color.green;

        [SerializeField]
        private Color _resourcePromiseBarSecondaryColor = Color.cyan;

        [SerializeField]
        private Color _resourcePromiseBarInNextDeliveryPrimaryColor = Color.red;

        [SerializeField]
        private Color _resourcePromiseBarInNextDeliverySecondaryColor = Color.magenta;

        /// <summary>
        /// Takes the resource and an amount in the same units as the summed receptacle capacity.
        /// </summary>
        [SerializeField]
        private UnityEvent<Resource, float> _buyResourceIntoContextModule;

        /// <summary>
        /// These three events take the new fraction first and the resource second.
        /// </summary>
        [SerializeField]
        private UnityEvent<float, Resource> _onAutoRefillThresholdChanged;

        [SerializeField]
        private UnityEvent<float, Resource> _onAutoRefillMaximumChanged;

        [SerializeField]
        private UnityEvent<float, Resource> _onConfiguredCapacityChanged;

        [SerializeField]
        private UnityEvent<Resource> _dumpExcess;

        [SerializeField]
        private UnityEvent<ResourceDeliveryPromiseId> _cancelResourcePromise;

        /// <summary>
        /// Used only to jump to a delivery when a promise marker on a bar is selected.
        /// </summary>
        [SerializeField]
        private DeliveryUIController _deliveryMenu;

        /// <summary>
        /// Filled lazily in SetResourceData; the entry at index i is the row for ResourceOrder[i].
        /// </summary>
        private readonly IList<Elements.SingleResourceProgressBar> _currentResourceProgressBars =
            new List<Elements.SingleResourceProgressBar>();

        /// <summary>
        /// Scratch set of order ids in the next launch. SetResourceData fills it at the start and
        /// clears it at the end of a call, so it is empty between calls.
        /// </summary>
        private readonly ISet<ResourceDeliveryPromiseId> _currentNextDeliveryOrderIdSet =
            new HashSet<ResourceDeliveryPromiseId>();

        /// <summary>
        /// Reused by every tooltip build. ToString returns a new string, so callers keep their text
        /// after the builder is cleared.
        /// </summary>
        private readonly StringBuilder _resourceRateBreakdownTextBuilder = new StringBuilder();

        /// <summary>
        /// Pairs a row with its bar, so Show and Hide toggle the label and the bar together.
        /// </summary>
        [Serializable]
        public struct ProgressBarRow
        {
            public RectTransform Row;
            public Elements.UiProgressBar ProgressBar;

            public void Show() =>
                this.Row.gameObject.SetActive(true);

            public void Hide() =>
                this.Row.gameObject.SetActive(false);
        }

        public string ModuleNameValue
        {
            set
            {
                if (this._moduleNameDisplay)
                {
                    this._moduleNameDisplay.text = value;
                }
            }
        }

        /// <summary>
        /// Raises _onEnabledChanged on every set, even when the toggle already holds the value, and
        /// does nothing if no toggle is assigned.
        /// </summary>
        public bool ModuleEnabledValue
        {
            set
            {
                if (this._enabledToggle)
                {
                    this._enabledToggle.isOn = value;
                    this._onEnabledChanged?.Invoke(value);
                }
            }
        }

        public bool ModuleSealedValue
        {
            set
            {
                if (this._sealedToggle)
                {
                    this._sealedToggle.isOn = value;
                    this._onSealedChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// The value is the N2 fraction and O2 gets the remainder. For example, 0.78 gives a label
        /// of about "78% N2 | 22% O2" and AtmosphereData N2 0.78, O2 0.22.
        /// </summary>
        public float ModuleMixValue
        {
            set
            {
                if (this._mixSlider && this._mixLabel)
                {
                    this._mixLabel.text = $"{value:P0} N2 | {1f - value:P0} O2";
                    this._onMixChanged?.Invoke(new AtmosphereData
                    {
                        N2 = value,
                        O2 = 1f - value,
                    });
                    // The event has already fired at this point, so it goes out even when the
                    // slider is left untouched.
                    if (Mathf.Approximately(this._mixSlider.value, value))
                    {
                        // Prevention of infinite loop, since program sets slider value to match value.
                        return;
                    }

                    this._mixSlider.value = value;
                }
            }
        }

        /// <summary>
        /// Desired pressure in atmospheres. The label uses two decimals, so 1 shows as "1.00 ATM".
        /// The event fires on every set, and the slider is only written when it differs.
        /// </summary>
        public float ModuleDesiredPressureValue
        {
            set
            {
                if (this._desiredPressureSlider && this._desiredPressureLabel)
                {
                    this._desiredPressureLabel.text = $"{value:F2} ATM";
                    this._onDesiredPressureChanged?.Invoke(value);
                    if (Mathf.Approximately(this._desiredPressureSlider.value, value))
                    {
                        // Prevention of infinite loop, since program sets slider value to match value.
                        return;
                    }

                    this._desiredPressureSlider.value = value;
                }
            }
        }

        /// <summary>
        /// Unlike Hide, this does not check that a Canvas is present before using it.
        /// </summary>
        public void Show()
        {
            this.Canvas.gameObject.SetActive(true);
            var canvasSize = this.Canvas.transform.As<RectTransform>().sizeDelta;
            var canvasHalfSize = canvasSize / 2;
            // With no mouse device, the cursor counts as the screen origin, which puts the panel
            // at the canvas's bottom-left corner.
            var cursorPos = Mouse.current?.position.ReadValue() ?? Vector2.zero;
            // Flip and scale the coordinates and then shift to center the coordinate system.
            var rectLocalPos = Vector2.Scale(
                new Vector2(cursorPos.x / Screen.width, cursorPos.y / Screen.height),
                canvasSize) - canvasHalfSize;

            // Example: a 1920x1080 screen and canvas with the cursor at (1440, 270) normalises to
            // (0.75, 0.25), scales to (1440, 270) and shifts by (960, 540), giving (480, -270).
            this._menuPanel.localPosition = rectLocalPos;
        }

        public void Hide()
        {
            // Unity's bool test also skips a canvas that has been destroyed.
            if (this.Canvas)
            {
                this.Canvas.gameObject.SetActive(false);
            }
        }

        public void SetHeatData(
            float amount,
            float capacity,
            float generated,
            IReadOnlyDictionary<ResourceChangeCause, float> rateBreakdown)
        {
            // A module with no heat capacity hides the row. This also keeps the fraction below
            // from dividing by zero.
            if (capacity <= 0)
            {
                this._heatRow.Hide();
                return;
            }

            this._heatRow.Show();
            // Not clamped, so an amount over capacity gives a fraction above 1.
            var fraction = amount / capacity;
            this._heatRow.ProgressBar.Fraction = fraction;
            // Example: 12.34, 50 and 0.5 give "12.3 / 50.0 (+0.5/s)". A negative rate prints its
            // own minus sign, and zero prints "0.0/s" with no sign.
            this._heatRow.ProgressBar.Text =
                $"{amount:F1} / {capacity:F1} ({(generated > 0 ? "+" : "")}{generated:F1}/s)";

            if (this._showToolTipWhilePointerOver)
            {
                this._showToolTipWhilePointerOver.Text = this.BuildRateBreakdownTooltipText(rateBreakdown);
            }

            // The gradient colour for the current fraction is split into hue, saturation and
            // value, so that only the saturation is animated below.
            Color.RGBToHSV(
                this._heatBarGradient.Evaluate(fraction),
                out var h,
                out var s,
                out var v);
            // Saturation is scaled by |sin(rate × unscaled time)|, so the bar pulses between grey
            // and the full gradient colour and keeps pulsing while timeScale is 0. The pulse only
            // advances when this method is called again.
            s = Mathf.Abs(Mathf.Sin(this._heatFlashRate * Time.unscaledTime)) * s;
            this._heatRow.ProgressBar.BarColor = Color.HSVToRGB(h, s, v);
        }

        public void SetAtmosphereData(float capacity, bool moduleSealed, AtmosphereData containedAtmosphere)
        {
            // Without atmosphere capacity, both the sealed toggle and the atmosphere row are
            // hidden.
            if (capacity <= 0)
            {
                this._sealedToggle.gameObject.SetActive(false);
                this._atmosphereRow.gameObject.SetActive(false);
                return;
            }

            this._sealedToggle.gameObject.SetActive(true);
            this._atmosphereRow.gameObject.SetActive(true);

            // Set directly, so unlike ModuleSealedValue this does not raise _onSealedChanged.
            this._sealedToggle.isOn = moduleSealed;

            this._persistentAtmosphereSegmentInfosList.Clear();
            // A non-empty atmosphere always yields four segments, zero-valued gases included.
            // Example: N2 0.78, O2 0.21, CO2 0.01 and vapour 0 sort to vapour, CO2, O2, N2.
            // List.Sort is not stable, so equal values may swap places between calls.
            if (containedAtmosphere.Total > 0)
            {
                this._persistentAtmosphereSegmentInfosList.Add(
                    MakeSegmentInfo(this._n2Label, this._n2Color, containedAtmosphere.N2));
                this._persistentAtmosphereSegmentInfosList.Add(
                    MakeSegmentInfo(this._o2Label, this._o2Color, containedAtmosphere.O2));
                this._persistentAtmosphereSegmentInfosList.Add(
                    MakeSegmentInfo(this._co2Label, this._co2Color, containedAtmosphere.CO2));
                this._persistentAtmosphereSegmentInfosList.Add(
                    MakeSegmentInfo(this._waterVaporLabel, this._waterVaporColor, containedAtmosphere.WaterVapor));
                this._persistentAtmosphereSegmentInfosList.Sort(this._atmosphereMixSorter);
            }
            else
            {
                // An empty atmosphere becomes a single full-width, transparent segment labelled
                // "Vacuum" in white.
                this._persistentAtmosphereSegmentInfosList.Add(new Elements.UiFractionBar.SegmentInfo
                {
                    BarColor = Color.clear,
                    LabelColor = Color.white,
                    LabelText = "Vacuum",
                    Value = 1,
                });
            }

            // The same list instance is assigned on every call.
            this._atmosphereMixBar.SegmentInfos = this._persistentAtmosphereSegmentInfosList;

            float pressure = containedAtmosphere.CalculatePressure(capacity);
            this._atmospherePressureDisplay.text = $"{pressure:F2} ATM";

            // A local function, so it can read _labelColor from this instance.
            Elements.UiFractionBar.SegmentInfo MakeSegmentInfo(string label, Color32 color, float value)
            {
                return new Elements.UiFractionBar.SegmentInfo
                {
                    LabelText = label,
                    LabelColor = this._labelColor,
                    BarColor = color,
                    Value = value,
                };
            }
        }

        public void SetPressurizationData(bool pressurizesAtmosphere, AtmosphereData gasMixRatio, float pressure)
        {
            // Modules that do not pressurize hide the row and leave the sliders as they were.
            if (!pressurizesAtmosphere)
            {
                this._pressurizationRow.gameObject.SetActive(false);
                return;
            }

            this._pressurizationRow.gameObject.SetActive(true);

            // The slider holds the N2 share of the mix: N2 3 with Total 4 gives 0.75. Callers must
            // pass a non-zero Total, since it is the divisor.
            this._mixSlider.value = gasMixRatio.N2 / gasMixRatio.Total;
            this._mixLabel.text = $"{this._mixSlider.value:P0} N2 | {1f - this._mixSlider.value:P0} O2";

            this._desiredPressureSlider.value = pressure;
            this._desiredPressureLabel.text = $"{pressure:F2} ATM";

            // The sliders already match at this point, so these setters only raise _onMixChanged
            // and _onDesiredPressureChanged with the simulation's own values. Their guards then
            // skip writing back to the sliders.
            this.ModuleMixValue = gasMixRatio.N2 / gasMixRatio.Total;
            this.ModuleDesiredPressureValue = pressure;
        }

        /// <summary>
        /// Builds one line per cause, such as "+0.125 Cause", with line breaks only between
        /// entries. An empty breakdown gives an empty string, and lines follow the dictionary's
        /// enumeration order.
        /// </summary>
        private string BuildRateBreakdownTooltipText(IReadOnlyDictionary<ResourceChangeCause, float> rateBreakdown)
        {
            this._resourceRateBreakdownTextBuilder.Clear();
            foreach (var kvp in rateBreakdown)
            {
                if (this._resourceRateBreakdownTextBuilder.Length > 0)
                {
                    this._resourceRateBreakdownTextBuilder.AppendLine();
                }

                // The key is appended as its ToString text, after the signed rate with three
                // decimals.
                this._resourceRateBreakdownTextBuilder.Append(SignedRateFormat.Format(kvp.Value, "0.000"))
                    .Append(" ")
                    .Append(kvp.Key);
            }

            return this._resourceRateBreakdownTextBuilder.ToString();
        }

        public void SetResourceData(
            ResourceReceptacleElement[] resourceReceptacles,
            ResourceDeliveryPromiseElement[] deliveryPromises,
            DynamicBuffer<NextLaunchOrderIdCollectionSingletonElement> nextLaunchOrderIdCollection,
            Func<Resource, float> getResourceRate,
            Func<Resource, IReadOnlyDictionary<ResourceChangeCause, float>> getResourceRateBreakdown)
        {
            // A module with no receptacles hides the whole resources section. This return comes
            // before the next-delivery set is filled, so the set stays empty.
            if (resourceReceptacles.Length == 0)
            {
                this._storedResourcesRow.gameObject.SetActive(false);
                return;
            }

            this._storedResourcesRow.gameObject.SetActive(true);
            // Collects the order ids in the next launch, so promises in that delivery can be
            // coloured differently below.
            for (int i = 0; i < nextLaunchOrderIdCollection.Length; i++)
            {
                this._currentNextDeliveryOrderIdSet.Add(nextLaunchOrderIdCollection[i].Id);
            }

            // Bars are only ever added, never removed. After the first call, later calls reuse the
            // same bars.
            while (this._currentResourceProgressBars.Count < ResourceOrder.Length)
            {
                var newBar = Instantiate(this._singleResourcesRowPrefab, this._storedResourcesContainer);
                this._currentResourceProgressBars.Add(newBar);
                // Count minus one is the index of the bar just added, so each bar gets the name of
                // its own ResourceOrder entry.
                var resourceName = ResourceDescription.GetNameForResource(
                    ResourceOrder[this._currentResourceProgressBars.Count - 1]);
                newBar.LabelText = resourceName;
                newBar.name = this._singleResourcesRowPrefab.name + " - " + resourceName;
            }

            for (int i = 0; i < ResourceOrder.Length; i++)
            {
                var resource = ResourceOrder[i];
                var bar = this._currentResourceProgressBars[i];

                float capacity = 0;
                float amount = 0;
                float autoRefillThreshold = 0;
                float autoRefillMaximum = 0;
                float configuredCapacityFraction = 1;
                bool isIncoming = false;

                // Sums every receptacle holding this resource. The configured capacity fraction is
                // taken from whichever matching receptacle comes last.
                resourceReceptacles.Where(it => it.Resource == resource).ForEach(it =>
                {
                    capacity += it.Capacity;
                    // Each receptacle's amount is capped at its own capacity. For example, 10 in 8
                    // plus 5 in 7 counts as 8 + 5 = 13 out of 15.
                    amount += Math.Min(it.Amount, it.Capacity);
                    configuredCapacityFraction = it.ConfiguredCapacityFraction;
                    // Only one input per module, so this covers each _rate_ value once.
                    if (it.IsInput)
                    {
                        autoRefillThreshold = it.AutoRefillThresholdFraction;
                        autoRefillMaximum = it.AutoRefillMaxFraction;
                        isIncoming = true;
                    }
                });

                // Hidden when the module has no capacity for this resource, but the bar is still
                // updated below.
                bar.gameObject.SetActive(capacity > 0);

                bar.ContentsAmount = amount;
                bar.Capacity = capacity;
                bar.Rate = getResourceRate(resource);
                bar.RateBreakdownTooltip =
                    this.BuildRateBreakdownTooltipText(getResourceRateBreakdown(resource));
                // The refill controls appear only when the module has an input receptacle for the
                // resource and the resource is listed as replenishable.
                bar.ShowRefillUi = isIncoming && ResourceTypes.ReplenishableResources.ContainsKey(resource);
                bar.AutoRefillThreshold = autoRefillThreshold;
                bar.AutoRefillMaximum = autoRefillMaximum;
                bar.ConfiguredCapacityFraction = configuredCapacityFraction;

                bar.Promises.Clear();
                for (int j = 0; j < deliveryPromises.Length; j++)
                {
                    var promise = deliveryPromises[j];
                    // Promises for other resources are skipped. Those in the next launch take the
                    // next-delivery colour pair.
                    var inNextDelivery = this._currentNextDeliveryOrderIdSet.Contains(promise.Id);
                    if (promise.Resource == resource)
                    {
                        bar.Promises.Add(new Elements.SingleResourceProgressBar.PromiseEntry
                        {
                            Amount = promise.Amount,
                            Id = promise.Id,
                            PrimaryColor = inNextDelivery ? this._resourcePromiseBarInNextDeliveryPrimaryColor : this._resourcePromiseBarPrimaryColor,
                            SecondaryColor = inNextDelivery ? this._resourcePromiseBarInNextDeliverySecondaryColor : this._resourcePromiseBarSecondaryColor,
                        });
                    }
                }

                // All callbacks are replaced on each refresh and capture this iteration's resource
                // and capacity. With capacity 200, an incremental fill asks for 20 and a full fill
                // asks for 200, whatever the current amount.
                bar.OnFillIncrementally = () =>
                    this._buyResourceIntoContextModule?.Invoke(resource, 0.1f * capacity);

                bar.OnFillToCapacity = () =>
                    this._buyResourceIntoContextModule?.Invoke(resource, capacity);

                bar.OnCancelPromise = promiseId => this._cancelResourcePromise?.Invoke(promiseId);

                bar.OnShowPromise = promiseId => this._deliveryMenu.GoToDelivery(promiseId);

                bar.OnDumpExcessRequested = () => this._dumpExcess?.Invoke(resource);

                bar.OnAutoRefillThresholdChanged = newThreshold =>
                {
                    // Unity's bool test makes the handler do nothing once the bar has been
                    // destroyed.
                    if (bar)
                    {
                        // The event is raised before the comparison, so it fires even when the bar
                        // already holds the value.
                        this._onAutoRefillThresholdChanged?.Invoke(newThreshold, resource);
                        if (Mathf.Approximately(bar.AutoRefillThreshold, newThreshold))
                        {
                            // Prevention of infinite loop, since program sets slider value to match value.
                            return;
                        }

                        bar.AutoRefillThreshold = newThreshold;
                    }
                };

                bar.OnAutoRefillMaximumChanged = newMax =>
                {
                    if (bar)
                    {
                        this._onAutoRefillMaximumChanged?.Invoke(newMax, resource);
                        if (Mathf.Approximately(bar.AutoRefillMaximum, newMax))
                        {
                            // Prevention of infinite loop, since program sets slider value to match value.
                            return;
                        }

                        bar.AutoRefillMaximum = newMax;
                    }
                };

                bar.OnConfiguredCapacityChanged = newConfiguredCapacityFraction =>
                {
                    if (bar)
                    {
                        this._onConfiguredCapacityChanged?.Invoke(newConfiguredCapacityFraction, resource);
                        if (Mathf.Approximately(
                                bar.ConfiguredCapacityFraction,
                                newConfiguredCapacityFraction))
                        {
                            // Prevention of infinite loop, since program sets slider value to match value.
                            return;
                        }

                        bar.ConfiguredCapacityFraction = newConfiguredCapacityFraction;
                    }
                };

                // Runs once every property and callback is set, so the bar redraws from a
                // consistent state.
                bar.RefreshUi();
            }

            // Cleared here so the next call starts from only that call's order ids.
            this._currentNextDeliveryOrderIdSet.Clear();
        }

        public void SetDebugData(bool hasDebugData) =>
            this._debugRow.gameObject.SetActive(hasDebugData);

        public void OnSubmitDebugCommandClicked()
        {
            // The command text goes out first and the field is cleared afterwards, ready for the
            // next command.
            this._onDebugCommandSubmitted.Invoke(this._inputField.text);
            this._inputField.text = string.Empty;
        }

        private class AtmosphereMixSorter : IComparer<Elements.UiFractionBar.SegmentInfo>
        {
            /// <summary>
            /// Ascending by Value. The sort is not stable, so equal values keep no fixed order.
            /// </summary>
            public int Compare(Elements.UiFractionBar.SegmentInfo x, Elements.UiFractionBar.SegmentInfo y) =>
                x.Value.CompareTo(y.Value);
        }
    }
}
