/*
 * Drives the panel shown while a module is being moved. The confirm and cancel buttons forward to
 * serialized events, messages are shown sorted and joined with " | ", and rotation is edited
 * through a linked slider and text field. The two rotation handlers write into each other, so
 * _inputStarted lets only the first handler in a frame run, and LateUpdate clears it. _ignoreSnap
 * lets one update pass through without rounding to the current snap step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorredor.Components.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class MoveMenuController : CanvasMonoBehaviour
	{
		[SerializeField] private Button _confirmButton = null!;

		[SerializeField] private GameObject _messagePanel = null!;

		[SerializeField] private TextMeshProUGUI _messageDisplay = null!;

		private readonly ISet<string> _messages = new HashSet<string>();

		[SerializeField] private UnityEngine.Events.UnityEvent _onCancel = null!;

		public bool ConfirmButtonEnabled { get => _confirmButton.interactable; set => _confirmButton.interactable = value; }

		[SerializeField] private UnityEngine.Events.UnityEvent _onConfirm = null!;

		public void Show()
		{
			base.Canvas.gameObject.SetActive(true);

			UpdateMessageDisplay();
		}

		public void Hide()
		{
			UpdateMessageDisplay();

			_inputStarted = false;
			_ignoreSnap = false;

			if (Canvas)
			{
				base.Canvas.gameObject.SetActive(false);
			}
		}

		[SerializeField] private Slider _rotationSlider = null!;

		[SerializeField] private TMP_InputField _rotationInput = null!;

		[SerializeField] private UnityEngine.Events.UnityEvent<float> _onRotationChanged = null!;

		private static readonly int[] SnapLevels = {1, 15, 30, 45, 60, 90};

		/// <summary>
		/// Starts at index 3, the 45° step. OnSnapChanged cycles 45 → 60 → 90 → 1 → 15 → 30 and
		/// updates the label.
		/// </summary>
		private int _snapIndex = Array.IndexOf(SnapLevels, 45);

		private bool _inputStarted;
		private bool _ignoreSnap;

		[SerializeField] private TMP_Text _snapLabel = null!;

		public float ModuleRotation
		{
			get => _rotationSlider.value;
			set
			{
				// Programmatic rotation bypasses both the frame guard and snapping, so the exact
				// value reaches the slider, the text field and the event.
				_ignoreSnap = true;
				_inputStarted = false;

				OnRotationSliderChanged(value);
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
				_messagePanel.SetActive(_messages.Count > 0);
			}

			if (_messageDisplay)
			{
				_messageDisplay.text = string.Join(" | ", _messages.OrderBy(s => s));
			}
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

			if (!float.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var rotationValue))
			{
				rotationValue = 0.0f;
			}

			var unwrappedRotationValue = rotationValue;
			rotationValue %= 360.0f;

			while (rotationValue < 0)
			{
				rotationValue += 360.0f;
			}

			while (rotationValue > 360)
			{
				rotationValue -= 360.0f;
			}

			// Typed values are applied unsnapped and unwrapped, and an unparsable string becomes
			// 0.
			_ignoreSnap = true;
			_rotationSlider.value = unwrappedRotationValue;

			_onRotationChanged?.Invoke(unwrappedRotationValue);
		}

		public void OnRotationSliderChanged(float newValue)
		{
			if (_inputStarted)
			{
				return;
			}

			_inputStarted = true;

			var unwrappedRotationValue = newValue;

			while (newValue < 0)
			{
				newValue += 360.0f;
			}

			while (newValue > 360)
			{
				newValue -= 360.0f;
			}

			if (!_ignoreSnap)
			{
				var snapValue = SnapLevels[_snapIndex];
				// Integer division rounds down to the snap step. For example, 100 with a 45° step
				// gives 100/45 = 2, then 2 × 45 = 90.
				unwrappedRotationValue =
					Mathf.FloorToInt(unwrappedRotationValue) / snapValue * snapValue;
			}
			else
			{
				_ignoreSnap = false;
			}

			_rotationInput.text =
				unwrappedRotationValue.ToString(CultureInfo.InvariantCulture);
			_onRotationChanged?.Invoke(unwrappedRotationValue);
			_rotationSlider.value = unwrappedRotationValue;
		}

		public void OnSnapChanged()
		{
			_snapIndex = (_snapIndex + 1) % SnapLevels.Length;
			_snapLabel.text = $"SNAP\n{SnapLevels[_snapIndex]}°";

			// Re-runs the slider handler so the current value is rounded to the new step.
			OnRotationSliderChanged(_rotationSlider.value);
		}

		private void LateUpdate()
		{
			// Clears the guard so the first rotation change in the next frame is processed.
			_inputStarted = false;
		}
	}
}
