using System.Collections.Generic;
using System.Linq;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    /// <summary>
    /// Base class for module recipe definitions. Each subclass defines the typed segment
    /// components the host module prefab carries (via <see cref="ModuleComponentTypes"/>) and
    /// bakes its designer-authored values into a recipe entity in <see cref="BakeRecipeParams"/>.
    /// Modules with no recipe parameters just return an empty enumerable / empty baking method.
    /// </summary>
    public abstract class RecipeDefinition : ScriptableObject
    {
        /// <summary>The typed recipe segment component types a host module prefab needs.</summary>
        public abstract IEnumerable<ComponentType> ModuleComponentTypes { get; }

        /// <summary>
        /// Duplicate resource/direction pairs are allowed to serialize; OnValidate only logs a
        /// warning about them.
        /// </summary>
        [Tooltip("Each resource flow this recipe has. Receptacles and the required-resource set derive from this list.")]
        [SerializeField] private List<RecipePort> _ports = new();

        /// <summary>The recipe's resource flows.</summary>
        public IReadOnlyList<RecipePort> Ports => _ports;

        /// <summary>
        /// Adds the typed recipe segment component with this definition's authored values onto
        /// the (empty) recipe entity.
        /// </summary>
        public abstract void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity);

        /// <summary>
        /// Flow rates the module advertises, for the UI-side inspector only. Empty by default.
        /// </summary>
        public virtual IEnumerable<RecipeAdvertisedRateElement> GetAdvertisedRates() => System.Linq.Enumerable.Empty<RecipeAdvertisedRateElement>();

        /// <summary>
        /// Hook for writing this recipe's initial component data onto the recipe entity through
        /// the given command buffer. The default writes nothing and returns true.
        /// </summary>
        public virtual bool SetRecipeDefaults(
            Entity e,
            EntityCommandBuffer ecb)
        {
            // Returning true means the defaults were handled.
            return true;
        }

        /// <summary>
        /// Runs only in the editor, when the asset changes; it reports duplicates but never removes
        /// them.
        /// </summary>
        protected virtual void OnValidate()
        {
            // Keyed on the resource and the direction together, so one resource may appear once as
            // In and once as Out.
            HashSet<(Resource resource, Dorredor.SimSpaceStation.Simulation.Data.Resources.ResourceDirection direction)> seen = new();

            foreach (RecipePort port in _ports)
            {
                // HashSet.Add returns false on a repeat, so every extra copy after the first gets
                // its own warning.
                if (!seen.Add((port.Resource, port.Direction)))
                {
                    Debug.LogWarning(
                        $"Recipe '{name}' has duplicate port for {port.Resource} ({port.Direction}).",
                        this);
                }
            }
        }
    }
}
