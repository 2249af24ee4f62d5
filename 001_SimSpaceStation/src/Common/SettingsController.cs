/*
 * Holds camera rotation sensitivity, read once from PlayerPrefs (default 1.0) when the class first
 * loads, and saves each assigned value back there.
 */
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    public static class SettingsController
    {
        private static float _cameraRotationSensitivity = PlayerPrefs.GetFloat("CameraRotationSensitivity", 1.0f);
        
        public static float CameraRotationSensitivity
        {
            get => _cameraRotationSensitivity;
            set => PlayerPrefs.SetFloat("CameraRotationSensitivity", _cameraRotationSensitivity = value);
        }
    }
}
