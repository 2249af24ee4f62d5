/*
 * Buffer element recording one recipe problem: a resource and the reason it has a problem. The
 * pair is nested in the inner RecipeProblem struct, so it copies as one value, and the constructor
 * fills it in one step.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes
{
    public struct RecipeProblemElement : IBufferElementData
    {
        public struct RecipeProblem
        {
            public Resource Resource;
            public ProblemTypes Reason;
        }

        public RecipeProblem Contents;

        public RecipeProblemElement(Resource resource, ProblemTypes reason)
        {
            Contents = new RecipeProblem { Resource = resource, Reason = reason };
        }
    }
}
