/*
 * Asset type, creatable from the Unity asset menu, that refers to EnergyOverviewPresentationSystem
 * through its ISystemTypeReference base and declares no members of its own.
 */
using UnityEngine;
using Dorredor.DOTS.MonoBehaviours;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Energy
{
    [CreateAssetMenu(menuName = "Systems/Energy/EnergyOverviewPresentationSystem", fileName = nameof(EnergyOverviewPresentationSystem))]
    public sealed class EnergyOverviewPresentationSystemReference : ISystemTypeReference<EnergyOverviewPresentationSystem>
    {
    }
}
