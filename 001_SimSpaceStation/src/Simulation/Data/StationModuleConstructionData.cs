/*
 * The end time is derived as start plus duration: start 10 and duration 5 give 15.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct StationModuleConstructionData : IComponentData
    {
        public float ConstructionStartTime;
        public float ConstructionDuration;

        public float ConstructionEndTime => ConstructionStartTime + ConstructionDuration;
    }
}
