/*
 * Schedules AtmosphereProblemJob in parallel on every update. The asset-menu attribute on the
 * reference class lets an asset be created that refers to this system type.
 */
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.SimSpaceStation.Simulation.Systems.Recipes;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
  [CreateAssetMenu(menuName = "Systems/Atmosphere/AtmosphereProblemSystem", fileName = "AtmosphereProblemSystem")]
  public sealed class AtmosphereProblemSystemReference : DOTS.MonoBehaviours.ISystemTypeReference<AtmosphereProblemSystem>
  {
  }

  [BurstCompile]
  public partial struct AtmosphereProblemSystem : ISystem
  {
    public void OnUpdate(ref SystemState state)
    {
      // No job fields are set. ScheduleParallel with no argument chains on, and replaces, the
      // system's Dependency.
      new AtmosphereProblemJob
      {
      }.ScheduleParallel();
    }
  }
}
