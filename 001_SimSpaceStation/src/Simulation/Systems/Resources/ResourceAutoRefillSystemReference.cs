/*
 * Defines an asset, created from the editor's create-asset menu under Systems/Resources, that
 * names ResourceAutoRefillSystem as its system type.
 */
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    [CreateAssetMenu(menuName = "Systems/Resources/ResourceAutoRefillSystem", fileName = "ResourceAutoRefillSystem")]
    public sealed class ResourceAutoRefillSystemReference : ISystemTypeReference<ResourceAutoRefillSystem>
    {
    }
}
