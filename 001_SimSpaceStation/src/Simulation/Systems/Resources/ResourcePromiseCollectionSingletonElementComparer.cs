/*
 * Orders promise collection elements by order time, then by id type number, then by id value, so
 * ties break the same way every time. At equal times a ManualRefill (1) sorts before an AutoRefill
 * (2), and among ManualRefill ids, 3 sorts before 7.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
    public struct ResourcePromiseCollectionSingletonElementComparer : IComparer<ResourcePromiseCollectionSingletonElement>
    {
        public int Compare(ResourcePromiseCollectionSingletonElement x, ResourcePromiseCollectionSingletonElement y)
        {
            int byTime = x.Value.OrderTime.CompareTo(y.Value.OrderTime);
            if (byTime != 0)
            {
                return byTime;
            }

            int byType = x.Value.Id.IdType.ToNumber().CompareTo(y.Value.Id.IdType.ToNumber());
            return byType != 0 ? byType : x.Value.Id.Value.CompareTo(y.Value.Id.Value);
        }
    }
}
