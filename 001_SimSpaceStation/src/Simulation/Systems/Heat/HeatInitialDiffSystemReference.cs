/*
 * Editor-creatable asset that refers to HeatInitialDiffSystem by type through the generic
 * ISystemTypeReference base.
 */
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    [CreateAssetMenu(menuName = "Systems/Heat/HeatInitialDiffSystem", fileName = "HeatInitialDiffSystem")]
    public sealed class HeatInitialDiffSystemReference : ISystemTypeReference<HeatInitialDiffSystem>
    {
    }
}
