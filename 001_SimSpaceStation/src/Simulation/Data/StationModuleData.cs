/*
 * Links a module to its archetype and recipe entities and gives it a name of at most 29 UTF-8
 * bytes.
 */
using Unity.Collections;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct StationModuleData : IComponentData
    {
        public Entity ArchetypeEntity;
        public Entity RecipeEntity;
        public FixedString32Bytes Name;
    }
}
