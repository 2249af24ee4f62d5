/*
 * Shows and hides the help canvas from button callbacks, and holds a camera lock keyed by this
 * instance for as long as the component is enabled.
 */
using Dorredor.SimSpaceStation.Presentation.Cameras;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation
{
	public class HelpController : MonoBehaviour
	{
		[SerializeField] private Canvas _helpCanvas;

		private void OnEnable()
		{
			OrbitCamera.LockCamera(this);
		}

		private void OnDisable()
		{
			OrbitCamera.UnlockCamera(this);
		}

		public void OnHelpClicked()
		{
			_helpCanvas.gameObject.SetActive(true);
		}

		public void OnBackClicked()
		{
			_helpCanvas.gameObject.SetActive(false);
		}
	}
}
