namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{

    [global::UnityEngine.CreateAssetMenuAttribute(fileName = "ResourceReceptacleCapacitySystem", menuName = "Systems/Resources/ResourceReceptacleCapacitySystem")]
    public sealed class ResourceReceptacleCapacitySystemReference : global::Dorredor.DOTS.MonoBehaviours.ISystemTypeReference<global::Dorredor.SimSpaceStation.Simulation.Systems.Resources.ResourceReceptacleCapacitySystem>
    {
    }

}
