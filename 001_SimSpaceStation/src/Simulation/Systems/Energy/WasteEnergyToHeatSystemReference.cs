/*
 * A designer asset, created from the asset menu, holds a heat-per-waste-energy ratio. When
 * SetConfig is called with a system handle, it attaches that ratio to the system's entity as a
 * WasteEnergyToHeatConfig component, where the system can read it.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Energy
{
    [CreateAssetMenu(menuName = "Systems/Energy/WasteEnergyToHeatSystem", fileName = "WasteEnergyToHeatSystem")]
    public sealed class WasteEnergyToHeatSystemReference : ISystemTypeReference<WasteEnergyToHeatSystem>
    {
        /// <summary>
        /// Min(0) clamps the value only in the inspector. With the default 0.1, 10 waste energy
        /// yields 1 heat.
        /// </summary>
        [SerializeField, Min(0)] private float _heatGeneratedPerWasteEnergy = 0.1f;

        public override void SetConfig(EntityManager entityManager, SystemHandle systemHandle)
        {
            entityManager.AddComponentData(systemHandle, new WasteEnergyToHeatConfig() { HeatGeneratedPerWasteEnergy = _heatGeneratedPerWasteEnergy });
        }
    }
}
