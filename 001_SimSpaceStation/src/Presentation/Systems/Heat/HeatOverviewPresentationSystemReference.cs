/*
 * Editor asset type, created from the Systems/Heat asset menu, whose only content is its generic
 * reference to HeatOverviewPresentationSystem.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Presentation.Systems.Heat;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Heat
{
    [CreateAssetMenu (menuName = "Systems/Heat/HeatOverviewPresentationSystem", fileName = "HeatOverviewPresentationSystem")]
    public sealed class HeatOverviewPresentationSystemReference : ISystemTypeReference <HeatOverviewPresentationSystem> { }
}
