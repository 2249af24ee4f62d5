/*
 * A list entry that shows one station module's name and a description and, when clicked, points
 * the shared orbit camera at that module.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    using Cameras;
    using TMPro;
    using UnityEngine;

    using Object = UnityEngine.Object;

    public class ModuleListElement : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _moduleNameDisplay;

        [SerializeField]
        private TMP_Text _descriptionDisplay;

        private StationModulePresentation _module;

        /// <summary>
        /// Write-only; it keeps the module for OnClick and shows the module GameObject's name, so
        /// it must be set before any click.
        /// </summary>
        public StationModulePresentation Module
        {
            set
            {
                this._module = value;
                this._moduleNameDisplay.text = value.name;
            }
        }

        public string DescriptionText { set => this._descriptionDisplay.text = value; }

        public void OnClick()
        {
            // Focuses the OrbitCamera singleton on the module's world position and pulls the
            // camera to a fixed distance of 10 units.
            OrbitCamera.Instance.FocusPoint = this._module.transform.position;
            OrbitCamera.Instance.Distance = 10f;
        }
    }
}
