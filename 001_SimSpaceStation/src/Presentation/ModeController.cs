/*
 * Base for the station's interaction modes. It holds the colors a mode uses, and on enable it
 * clears the mouse-over module indicator and recolors it before the subclass runs its own setup.
 * Subclasses must handle module clicks and connection clicks.
 */
using Dorredor.SimSpaceStation.Presentation.UI;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation
{
    public abstract class ModeController : MonoBehaviour
    {
        [SerializeField]
        [ColorUsage(false)]
        private Color _color = Color.white;

        [SerializeField]
        [ColorUsage(true, false)]
        private Color _screenEdgeColor = Color.white;

        [SerializeField]
        [ColorUsage(true, false)]
        private Color _mouseOverColor = new Color(1, 1, 1, 0.5f);

        /// <summary>
        /// HDR emission of 64/255, about 0.25 per channel, with alpha zero.
        /// </summary>
        [SerializeField]
        [ColorUsage(false, true)]
        private Color _mouseOverEmission = new Color(64, 64, 64, 0) / 255f;

        public Color Color
        {
            get { return _color; }
        }

        public Color ScreenEdgeColor
        {
            get { return _screenEdgeColor; }
        }

        protected virtual void OnEnable()
        {
            Debug.LogFormat(GetType().Name + " enabled.");
            MouseOverModuleIndicator.Module = null;
            MouseOverModuleIndicator.SetColor(_mouseOverColor, _mouseOverEmission);
        }

        protected virtual void OnDisable()
        {
            Debug.LogFormat(GetType().Name + " disabled.");
        }

        public abstract void OnModuleClicked(StationModulePresentation module);

        public abstract void OnConnectionClicked(StationModuleConnection connection);
    }
}
