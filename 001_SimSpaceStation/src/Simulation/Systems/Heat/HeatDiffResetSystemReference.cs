/*
 * Editor-creatable asset that refers to HeatDiffResetSystem by type through the generic
 * ISystemTypeReference base.
 */
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    [CreateAssetMenu(menuName = "Systems/Heat/HeatDiffResetSystem", fileName = "HeatDiffResetSystem")]
    public sealed class HeatDiffResetSystemReference : ISystemTypeReference<HeatDiffResetSystem>
    {
    }
}
