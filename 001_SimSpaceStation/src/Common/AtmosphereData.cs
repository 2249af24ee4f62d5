/*
 * Holds amounts of four gases (O2, N2, CO2, water vapor) in one value type that serves both as a
 * contained mix and as a signed change. Component-wise +, - and scalar * combine amounts, the
 * Resource indexer reaches a gas by enum, and the remaining members derive sums, shares and
 * pressure from the four fields.
 */
using System;

namespace Dorredor.SimSpaceStation.Common
{
    [Serializable]
    public struct AtmosphereData
    {
        public float O2;
        public float N2;
        public float CO2;
        public float WaterVapor;

        /// <summary>
        /// Signed sum, so a change of +5 O2 and -5 CO2 totals 0, while TotalAbs gives 10.
        /// </summary>
        public float Total => O2 + N2 + CO2 + WaterVapor;

        public float TotalAbs => Math.Abs(O2) + Math.Abs(N2) + Math.Abs(CO2) + Math.Abs(WaterVapor);

        /// <summary>
        /// Only the four gas members of Resource map to fields; Energy, Heat or a liquid throws
        /// ArgumentOutOfRangeException, on get and on set alike.
        /// </summary>
        public float this[Resource resource]
        {
            get => resource switch
            {
                Resource.O2 => O2,
                Resource.N2 => N2,
                Resource.CO2 => CO2,
                Resource.WaterVapor => WaterVapor,
                _ => throw new ArgumentOutOfRangeException(nameof(resource), resource, null),
            };
            set
            {
                switch (resource)
                {
                    case Resource.O2:
                        O2 = value;
                        break;
                    case Resource.N2:
                        N2 = value;
                        break;
                    case Resource.CO2:
                        CO2 = value;
                        break;
                    case Resource.WaterVapor:
                        WaterVapor = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(resource), resource, null);
                }
            }
        }

        // The unit vector of the amounts (a mix of gases sums to 1; a diff's magnitudes sum to 1).
        public AtmosphereData Normalized()
        {
            // Example: O2 +3, CO2 -1 gives total 4, so O2 0.75 and CO2 -0.25; all-zero amounts
            // divide 0 by 0 and every field becomes NaN.
            float total = TotalAbs;
            return new AtmosphereData { O2 = O2 / total, N2 = N2 / total, CO2 = CO2 / total, WaterVapor = WaterVapor / total };
        }

        /// <summary>
        /// Float division: Total 150 with capacity 100 gives 1.5; a zero capacity gives infinity,
        /// or NaN when Total is also 0.
        /// </summary>
        public float CalculatePressure(float capacity) => Total / capacity;

        public static AtmosphereData operator +(AtmosphereData a, AtmosphereData b) => new AtmosphereData
        {
            O2 = a.O2 + b.O2, N2 = a.N2 + b.N2, CO2 = a.CO2 + b.CO2, WaterVapor = a.WaterVapor + b.WaterVapor,
        };

        public static AtmosphereData operator -(AtmosphereData a, AtmosphereData b) => new AtmosphereData
        {
            O2 = a.O2 - b.O2, N2 = a.N2 - b.N2, CO2 = a.CO2 - b.CO2, WaterVapor = a.WaterVapor - b.WaterVapor,
        };

        /// <summary>
        /// The scalar must come first, as in 0.5f * mix; no overload here takes the float second.
        /// </summary>
        public static AtmosphereData operator *(float f, AtmosphereData a) => new AtmosphereData
        {
            O2 = f * a.O2, N2 = f * a.N2, CO2 = f * a.CO2, WaterVapor = f * a.WaterVapor,
        };
    }
}
