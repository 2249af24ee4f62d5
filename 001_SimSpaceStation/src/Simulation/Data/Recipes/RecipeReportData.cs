/*
 * ECS component recording a recipe's operating fraction, set through the constructor or the field.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes
{
    public struct RecipeReportData : IComponentData
    {
        public float OperatingFraction;

        public RecipeReportData(float operatingFraction)
        {
            OperatingFraction = operatingFraction;
        }
    }
}
