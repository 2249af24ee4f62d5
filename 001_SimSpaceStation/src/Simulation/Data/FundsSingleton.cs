/*
 * Holds an unsigned fund balance. TrySpendFunds deducts the cost and writes the balance back only
 * when the balance covers it: 100 minus 100 leaves 0, while a cost of 101 returns false and
 * changes nothing.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct FundsSingleton : IComponentData
    {
        public ulong Value;

        public static bool TrySpendFunds(ulong cost, Entity fundsEntity, ComponentLookup<FundsSingleton> lookup)
        {
            FundsSingleton funds = lookup[fundsEntity];
            if (funds.Value < cost)
            {
                return false;
            }

            funds.Value -= cost;
            lookup[fundsEntity] = funds;
            return true;
        }
    }
}
