/*
 * Base for build-mode states, each handling clicks on connection gizmos and on module bodies.
 */
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.BuildStates
{
    public abstract class State : MonoBehaviour
    {
        public abstract void OnConnectionClicked(StationModuleConnection connection);
        public abstract void OnModuleClicked(StationModulePresentation module);
    }
}
