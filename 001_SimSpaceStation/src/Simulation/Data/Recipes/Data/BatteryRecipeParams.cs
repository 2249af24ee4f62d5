/*
 * Battery recipe settings: the stored resource, the charge efficiency and a heat coefficient tied
 * to charge inefficiency.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct BatteryRecipeParams : IComponentData
    {
        public Resource StoredResource;
        public float ChargeEfficiency;
        public float ChargeInefficiencyHeatCoefficient;
    }
}
