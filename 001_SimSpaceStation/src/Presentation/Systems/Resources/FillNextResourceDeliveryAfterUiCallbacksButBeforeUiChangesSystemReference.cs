using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Resources {
    /// <summary>
    /// An asset file for referencing the simulation system.
    /// </summary>
    [CreateAssetMenu(
        menuName = "Systems/Resources/FillNextResourceDeliveryAfterUiCallbacksButBeforeUiChangesSystem",
        fileName = "FillNextResourceDeliveryAfterUiCallbacksButBeforeUiChangesSystem")]
    public sealed class FillNextResourceDeliveryAfterUiCallbacksButBeforeUiChangesSystemReference : ISystemTypeReference<FillNextResourceDeliveryAfterUiCallbacksButBeforeUiChangesSystem> {}
}
