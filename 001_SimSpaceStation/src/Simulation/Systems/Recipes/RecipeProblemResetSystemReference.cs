/*
 * Adds an editor create-menu entry for an asset that references RecipeProblemResetSystem through
 * ISystemTypeReference.
 */
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Recipes
{
    [CreateAssetMenu(menuName = "Systems/Recipes/RecipeProblemResetSystem", fileName = "RecipeProblemResetSystem")]
    public sealed class RecipeProblemResetSystemReference : ISystemTypeReference<RecipeProblemResetSystem>
    {
    }
}
