/*
 * Byte-sized resource kinds: energy, heat, four gases, and liquid or frozen forms.
 */
namespace Dorredor.SimSpaceStation.Common
{
    public enum Resource : byte
    {
        Energy,
        Heat,
        O2,
        N2,
        CO2,
        WaterVapor,
        O2Liquid,
        NitrogenLiquid,
        LiquidWater,
        WaterIce,
    }
}
