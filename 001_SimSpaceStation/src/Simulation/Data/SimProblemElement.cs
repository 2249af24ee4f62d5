/*
 * Buffer element pairing a problem type with a severity. An entity can hold several of these, one
 * per element.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct SimProblemElement : IBufferElementData
    {
        public ProblemTypes ProblemType;
        public ProblemSeverities ProblemSeverity;

        public SimProblemElement(ProblemTypes problemType, ProblemSeverities problemSeverity)
        {
            ProblemType = problemType;
            ProblemSeverity = problemSeverity;
        }
    }
}
