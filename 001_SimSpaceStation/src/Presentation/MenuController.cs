/*
 * Handles the in-game menu buttons: showing, hiding or toggling the menu canvas, saving and
 * loading through the save game controller, switching scenes and quitting. While enabled it holds
 * a camera lock keyed by this instance.
 */
using System;
using System.IO;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Cameras;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation
{
	public class MenuController : MonoBehaviour
	{
		[SerializeField] private Canvas _menuCanvas;
		[SerializeField] private SaveGameController _saveGameController;
		[SerializeField] private Button _loadButton;

		private void OnEnable()
		{
			OrbitCamera.LockCamera(this);

			// Load is usable only if a save file for the "initial" slot exists, and this is
			// checked again each time the menu is enabled.
			string savePath = SaveFileUtils.GetSavePath("initial");
			_loadButton.interactable = File.Exists(savePath);
		}

		private void OnDisable()
		{
			OrbitCamera.UnlockCamera(this);
		}

		public void OnSaveClicked()
		{
			// The callback passed here makes Load usable right away, without waiting for the next
			// OnEnable check.
			_saveGameController.SaveGame(() =>
			{
				// enable the Load button
				_loadButton.interactable = true;

				// perform garbage collection since we haven't done that in a while
				GC.Collect();
			});
		}

		public void OnLoadClicked()
		{
			_saveGameController.LoadGame();
		}

		public void OnMenuClicked()
		{
			_menuCanvas.gameObject.SetActive(true);
		}

		public void OnBackClicked()
		{
			_menuCanvas.gameObject.SetActive(false);
		}

		public void ToggleMenu()
		{
			_menuCanvas.gameObject.SetActive(!_menuCanvas.gameObject.activeSelf);
		}

		public void OnMainMenuClicked()
		{
			SceneManager.LoadScene("StartMenu");
		}

		public void OnResetClicked()
		{
			SceneManager.LoadScene("EmptyScene");
		}

		public void OnExitClicked()
		{
			Application.Quit();
		}
	}
}
