using Dorredor.DOTS.MonoBehaviours;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    /// <summary>
    /// The static configuration asset for the spread heat system.
    /// </summary>
    [CreateAssetMenu(menuName = "Systems/Heat/SpreadHeatSystem", fileName = "SpreadHeatSystem")]
    public sealed class SpreadHeatSystemReference : ISystemTypeReference<SpreadHeatSystem>
    {
        /// <inheritdoc />
        /// <summary>
        /// Set the static configuration of the spread heat system.
        /// </summary>
        public override void SetConfig(EntityManager entityManager, SystemHandle systemHandle)
            => entityManager.AddComponentData(systemHandle, new SpreadHeatConfig
            {
                SpreadScale = _spreadScale,
            });
        
        /// <summary>
        /// Limited to 0 to 1 in the inspector; the value is copied into SpreadHeatConfig when
        /// SetConfig runs.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float _spreadScale = 1f;
    }
}
