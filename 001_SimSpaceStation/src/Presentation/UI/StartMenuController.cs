/*
 * A start menu whose two buttons load the same scene. Load first records the "initial" save
 * through GameStartInformation.Create, and its button is enabled only when that save file exists.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI
{
    using System.IO;
    using Common;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;

    public class StartMenuController : MonoBehaviour
    {
        [SerializeField]
        private Button _loadButton;

        /// <summary>
        /// Checked only once, at Start, so a save file written later does not enable the button.
        /// </summary>
        void Start() =>
            this._loadButton.interactable = File.Exists(SaveFileUtils.GetSavePath("initial"));

        public void OnStartPressed()
        {
            SceneManager.LoadScene("EmptyScene");
        }
        public void OnLoadPressed()
        {
            GameStartInformation.Create("initial");
            SceneManager.LoadScene("EmptyScene");
        }
    }
}
