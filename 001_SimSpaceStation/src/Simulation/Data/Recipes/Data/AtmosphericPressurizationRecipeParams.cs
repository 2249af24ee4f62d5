/*
 * Pressurization recipe settings: a minimum energy per second needed to operate and a maximum
 * pressurization rate.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct AtmosphericPressurizationRecipeParams : IComponentData
    {
        public float MinimumEnergyNeededToOperatePerSecond;
        public float MaximumPressurizationRatePerSecond;
    }
}
