/*
 * Asset, created from the Systems/Energy menu, that refers to SolarEnergyGenerationSystem by type.
 */
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    [CreateAssetMenu(menuName = "Systems/Energy/SolarEnergyGenerationSystem", fileName = "SolarEnergyGenerationSystem")]
    public sealed class SolarEnergyGenerationSystemReference : ISystemTypeReference<SolarEnergyGenerationSystem>
    {
    }
}
