/*
 * Storage recipe setting naming the stored resource, plus an empty tag component.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data
{
    public struct StorageRecipeParams : IComponentData
    {
        public Resource StoredResource;
    }

    public struct StorageRecipeData : IComponentData
    {
    }
}
