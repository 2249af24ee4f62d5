/*
 * Serializable recipe port: resource, direction, capacity, a signed-byte order value and a maximum
 * rate.
 */
using System;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

namespace Dorredor.SimSpaceStation.Simulation.Data.Recipes
{
    [Serializable]
    public struct RecipePort
    {
        public Resource Resource;
        public ResourceDirection Direction;
        public float Capacity;
        public sbyte Order;
        public float MaxRate;
    }
}
