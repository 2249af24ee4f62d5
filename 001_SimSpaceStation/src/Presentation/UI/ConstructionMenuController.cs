/*
 * Drives the construction menu: it shows and hides the canvas, lists deduplicated status messages,
 * and keeps one build button per module producer, shown only when that module is available. It
 * also keeps the rotation slider and the typed rotation value in step, snapping slider values down
 * to a selectable step. Each rotation change is reported through _onRotationChanged. A per-frame
 * flag, reset in LateUpdate and Hide, lets only the first rotation change in a frame run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorredor.Components.UI;
using Dorredor.EngineExtensions;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.UI.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
    /// <summary>
    /// Controls the construction menu GUI.
    /// </summary>
    public class ConstructionMenuController : CanvasMonoBehaviour
    {
        [SerializeField] private StationController _stationController;

        /// <summary>
        /// Buttons are created once per producer and reused, so repeated PopulateModules calls only
        /// toggle visibility.
        /// </summary>
        private readonly Dictionary<StationModuleArchetypeProducer, BuildModuleButton> _moduleButtons =
            new Dictionary<StationModuleArchetypeProducer, BuildModuleButton>();

        /// <summary>
        /// A set, so adding the same message twice shows it once and one RemoveMessage removes it.
        /// </summary>
        private readonly ISet<string> _messages = new HashSet<string>();

        [FormerlySerializedAs("ConfirmBuildButton")]
        [SerializeField]
        private Button _confirmBuildButton;

        [FormerlySerializedAs("MessagePanel")]
        [SerializeField]
        private GameObject _messagePanel;

        [FormerlySerializedAs("MessageDisplay")]
        [SerializeField]
        private TextMeshProUGUI _messageDisplay;

        public bool ConfirmButtonEnabled
        {
            get => _confirmBuildButton.interactable;
            set => _confirmBuildButton.interactable = value;
        }

        [SerializeField] private UnityEvent _onCancel;
        [SerializeField] private UnityEvent _onConfirm;
        [SerializeField] private RectTransform _moduleButtonContentParent;
        [SerializeField] private UnityEvent<StationModuleArchetypeProducer> _onBuildModuleButtonClicked;
        [SerializeField] private BuildModuleButton _moduleButtonPrefab;
        [SerializeField] private Slider _rotationSlider;
        [SerializeField] private TMP_InputField _rotationInput;
        [SerializeField] private UnityEvent<float> _onRotationChanged;
        [SerializeField] private TMP_Text _snapLabel;

        /// <summary>
        /// Snap steps in degrees, cycled by OnSnapChanged; the default index points at 45, which is
        /// index 3.
        /// </summary>
        private static readonly int[] SnapLevels = { 1, 15, 30, 45, 60, 90 };
        private int _snapIndex = Array.IndexOf(SnapLevels, 45);
        /// <summary>
        /// Set by the first rotation change in a frame; later changes that frame return early,
        /// which stops slider and input updates from feeding back into each other. LateUpdate and
        /// Hide clear it.
        /// </summary>
        private bool _inputStarted;

        public float ModuleRotation
        {
            get => _rotationSlider.value;
            set
            {
                // The flag makes the next slider change skip snapping, so a value set from code is
                // kept exactly. If a rotation change already ran this frame, the call returns
                // early and the flag stays set for the next slider change.
                _ignoreSnap = true;
                OnRotationSliderChanged(value);
            }
        }

        private bool _ignoreSnap;

        public void Show()
        {
            Canvas.gameObject.SetActive(true);
            UpdateMessageDisplay();
        }


        public void Hide()
        {
            _messages.Clear();
            UpdateMessageDisplay();
            _inputStarted = false;
            if (Canvas)
            {
                Canvas.gameObject.SetActive(false);
            }
        }

        public void AddMessage(string message)
        {
            _messages.Add(message);
            UpdateMessageDisplay();
        }

        public void RemoveMessage(string message)
        {
            _messages.Remove(message);
            UpdateMessageDisplay();
        }

        private void UpdateMessageDisplay()
        {
            if (_messagePanel)
            {
                _messagePanel.SetActive((_messages.Count > 0));
            }

            if (_messageDisplay)
            {
                // Messages are sorted before joining, so a set holding "b" and "a" shows as "a |
                // b" regardless of insertion order.
                _messageDisplay.text = string.Join(" | ", _messages.OrderBy(s => s));
            }
        }

        public void PopulateModules(IEnumerable<StationModuleArchetypeProducer> archetypeProducers)
        {
            archetypeProducers.ForEach(archetypeProducer =>
            {
                // A producer already seen reuses its button; producers missing from a later call
                // keep their buttons unchanged.
                if (!_moduleButtons.TryGetValue(archetypeProducer, out var moduleButton))
                {
                    moduleButton = Instantiate(_moduleButtonPrefab, _moduleButtonContentParent);
                    moduleButton.name = "Build Button - " + archetypeProducer.DisplayName;
                    _moduleButtons[archetypeProducer] = moduleButton;
                    // The button's callback forwards straight to the serialized UnityEvent with
                    // the clicked producer.
                    moduleButton.OnClickEvent = _onBuildModuleButtonClicked.Invoke;
                    moduleButton.ArchetypeProducer = archetypeProducer;
                }

                // Availability is re-evaluated against the station on every call, so calling this
                // again refreshes which buttons show.
                moduleButton.gameObject.SetActive(archetypeProducer.IsAvailable(_stationController));
            });
        }

        public void OnConfirm()
        {
            _onConfirm?.Invoke();
        }

        public void OnCancel()
        {
            _onCancel?.Invoke();
        }

        public void OnRotationInputChanged(string stringValue)
        {
            if (_inputStarted)
            {
                return;
            }

            _inputStarted = true;
            // Text that does not parse under the invariant culture is treated as 0°.
            if (!float.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                value = 0f;
            }

            float desired = value;
            value %= 360f;

            for (; value < 0f; value += 360f)
            {
            }

            for (; value > 360f; value -= 360f)
            {
            }

            // Typed values skip snapping and go to the slider and listeners as entered.
            _rotationSlider.value = desired;
            _onRotationChanged?.Invoke(desired);
        }

        public void OnRotationSliderChanged(float newValue)
        {
            if (_inputStarted)
            {
                return;
            }

            _inputStarted = true;
            float desired = newValue;

            for (; newValue < 0f; newValue += 360f)
            {
            }

            for (; newValue > 360f; newValue -= 360f)
            {
            }

            if (!_ignoreSnap)
            {
                int step = SnapLevels[_snapIndex];
                // Integer division floors toward zero. With a step of 45, 100.7 becomes 100 / 45 ×
                // 45 = 90, and -10 becomes 0.
                desired = Mathf.FloorToInt(desired) / step * step;
            }
            else
            {
                _ignoreSnap = false;
            }

            // The input field shows the snapped value in invariant format, and the slider is then
            // set to that same value.
            _rotationInput.text = desired.ToString(CultureInfo.InvariantCulture);
            _onRotationChanged?.Invoke(desired);
            _rotationSlider.value = desired;
        }

        public void OnSnapChanged()
        {
            // The snap step advances and wraps, going 45, 60, 90, 1, 15 and so on, and the current
            // slider value is then re-snapped to the new step.
            _snapIndex = (_snapIndex + 1) % SnapLevels.Length;
            _snapLabel.text = $"SNAP\n{SnapLevels[_snapIndex]}°";
            OnRotationSliderChanged(_rotationSlider.value);
        }

        void LateUpdate()
        {
            // Clearing the guard here allows exactly one rotation update to start in each frame.
            _inputStarted = false;
        }
    }
}
