using Dorredor.SimSpaceStation.Common;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
    /// <summary>
    /// Sends a message to <see cref="AnalyticsManager"/> indicating that analytics consent can be collected.
    /// This is required because we don't know if the player has consented until they confirm that they understand
    /// the effects of their decisions.
    /// </summary>
    public class ConfirmAnalyticsConsentController : MonoBehaviour
    {
        public void OnConfirmPressed()
        {
            // An active AnalyticsManager must exist in a loaded scene; otherwise the lookup
            // returns null and this call throws.
            FindAnyObjectByType<AnalyticsManager>().OnAnalyticsConsentChanged();
        }
    }
}
