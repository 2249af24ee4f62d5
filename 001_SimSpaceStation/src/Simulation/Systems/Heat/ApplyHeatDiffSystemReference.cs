/*
 * Adds an editor create-menu entry for an asset that references ApplyHeatDiffSystem through
 * ISystemTypeReference.
 */
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    [CreateAssetMenu(menuName = "Systems/Heat/ApplyHeatDiffSystem", fileName = "ApplyHeatDiffSystem")]
    public sealed class ApplyHeatDiffSystemReference : ISystemTypeReference<ApplyHeatDiffSystem>
    {
    }
}
