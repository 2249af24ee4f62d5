/*
 * Builds one shared StationControls instance lazily on first access, enables it and hooks
 * application quit. On quit, the handler unhooks itself, disables the controls and clears the
 * field, so a later access would build and enable a fresh instance.
 */
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    // Wrapper around the InputSystem-driven StationControls for easier global access
    public static class StationInput
    {
        private static StationControls _controls;
        
        public static StationControls Controls {
            get
            {
                if (_controls == null)
                {
                    _controls = new StationControls();
                    _controls.Enable();

                    Application.quitting += Teardown;
                }
                return _controls;
            }
        }

        private static void Teardown()
        {
            if (_controls == null)
            {
                return;
            }
            
            Application.quitting -= Teardown;
            _controls.Disable();
            _controls = null;
        }
    }
}
