/*
 * Dynamic buffer element for presentation, recording a problem type, its severity and an
 * expiration time. InternalBufferCapacity(0) stores the elements outside the chunk from the first
 * element on.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Presentation.Data {
    [InternalBufferCapacity(0)]
    public struct PresentationProblemElement : IBufferElementData {
        public ProblemTypes ProblemType;
        public ProblemSeverities ProblemSeverity;
        public float ExpirationTime;

        public PresentationProblemElement(ProblemTypes problemType, ProblemSeverities problemSeverity,
                float expirationTime) {
            ProblemType = problemType;
            ProblemSeverity = problemSeverity;
            ExpirationTime = expirationTime;
        }
    }
}
