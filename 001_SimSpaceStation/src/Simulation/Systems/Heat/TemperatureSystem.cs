/*
 * Schedules TemperatureJob in parallel on each update, chained after earlier work, so completed
 * modules' HeatData is recomputed from their contained heat.
 */
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Heat
{
    /// <summary>
    /// Lets a reference asset for TemperatureSystem be created from the editor's asset menu; the
    /// system is given only as the generic argument.
    /// </summary>
    [CreateAssetMenu(menuName = "Systems/Heat/TemperatureSystem", fileName = "TemperatureSystem")]
    public sealed class TemperatureSystemReference : ISystemTypeReference<TemperatureSystem>
    {

    }
    
    [BurstCompile]
    public partial struct TemperatureSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            state.Dependency = new TemperatureJob()
            {
            }
            .ScheduleParallel(state.Dependency);
        }
    }
}
