using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Serialization {
    /// <summary>
    /// An asset file for referencing the simulation system.
    /// </summary>
    [CreateAssetMenu(
        menuName = "Systems/Serialization/StationUnpackingSystem",
        fileName = "StationUnpackingSystem")]
    public sealed class StationUnpackingSystemReference : SystemTypeReference<StationUnpackingSystem> {}
}
