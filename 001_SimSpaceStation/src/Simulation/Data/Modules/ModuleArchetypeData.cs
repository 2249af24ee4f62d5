/*
 * Settings of one module type. Price is a ulong like FundsSingleton.Value, so it can go straight
 * to TrySpendFunds. ModuleArchetypeTag is an empty marker component.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Modules
{
    public struct ModuleArchetypeData : IComponentData
    {
        public ulong Id;
        public ulong Price;
        public float ConstructionDuration;
        public float HeatCapacity;
        public float AmbientHeatPerSecond;
        public float AtmosphereCapacity;
        public bool IsDockingPort;
        public Entity RecipeEntity;
    }

    public struct ModuleArchetypeTag : IComponentData
    {
    }
}
