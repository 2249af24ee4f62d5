/*
 * Empties the recipe-problem buffer of every entity that has StationModuleData.
 */
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Unity.Burst;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Recipes 
{
    [BurstCompile]
    [WithAll(typeof(StationModuleData))]
    public partial struct RecipeProblemResetJob : IJobEntity
    {
        private void Execute(ref DynamicBuffer<RecipeProblemElement> recipeProblems)
        {
            // Clear sets the buffer's length to zero, so problems added afterwards start from an
            // empty list.
            recipeProblems.Clear();
        }
    }
}
