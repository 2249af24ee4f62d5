/*
 * Ties the settings canvas to the shared camera rotation sensitivity. It seeds the slider from the
 * stored value when enabled, and it writes slider changes back while showing them to one decimal
 * place.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SettingsCommonController = Dorredor.SimSpaceStation.Common.SettingsController;

namespace Dorredor.SimSpaceStation.Presentation
{
	public class SettingsController : MonoBehaviour
	{
		[SerializeField] private Canvas _settingsCanvas;
		[SerializeField] private Slider _cameraRotationSlider;
		[SerializeField] private TMP_Text _cameraRotationValueDisplay;

		public void OnSettingsClicked()
		{
			_settingsCanvas.gameObject.SetActive(true);
		}

		public void OnBackClicked()
		{
			_settingsCanvas.gameObject.SetActive(false);
		}

		public void OnEnable()
		{
			// Setting the slider value raises its change event when the value differs, which also
			// refreshes the text display.
			_cameraRotationSlider.value = SettingsCommonController.CameraRotationSensitivity;
		}

		public void OnCameraRotationSliderValueChange(float newValue)
		{
			SettingsCommonController.CameraRotationSensitivity = newValue;
			// F1 shows one decimal, so 2.34 is displayed as "2.3".
			_cameraRotationValueDisplay.text = $"{newValue:F1}";
		}
	}
}
