/*
 * Declares an empty sealed class that refers to MoveResourcesSystem only through its generic base
 * type.
 */
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    /// <summary>
    /// Adds a Create-menu entry so these can be made as editor assets.
    /// </summary>
    [CreateAssetMenu(menuName = "Systems/Resources/MoveResourcesSystem",
         fileName = "MoveResourcesSystem")]
    public sealed class
        MoveResourcesSystemReference : ISystemTypeReference<MoveResourcesSystem>
    {
    }
}
