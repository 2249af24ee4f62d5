/*
 * Defines a storage recipe asset that bakes only which resource the module stores into a
 * StorageRecipeParams component. It advertises no rates and adds no checks beyond the base class's
 * duplicate-port warning.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Recipes/Storage", fileName = "StorageRecipe")]
    public sealed class StorageRecipeDefinition : RecipeDefinition
    {
        public override IEnumerable<ComponentType> ModuleComponentTypes => new ComponentType[] { typeof(StorageRecipeData) };

        [Tooltip("Informational: the resource this module stores. Author a matching Bidirectional port above.")]
        [SerializeField] private Resource _storedResource;

        /// <summary>
        /// The stored resource is copied as authored; nothing here checks it against the ports in
        /// the base class's Ports list.
        /// </summary>
        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity) =>
            entityManager.AddComponentData(recipeEntity, new StorageRecipeParams
            {
                StoredResource = _storedResource,
            });
    }
}
