/*
 * Byte-sized problem kinds: module too hot, sealed, and atmospheric pressure or gas levels out of
 * range.
 */
namespace Dorredor.SimSpaceStation.Common
{
    public enum ProblemTypes : byte
    {
        ModuleTooHot,
        Sealed,
        AtmospherePressureHigh,
        AtmospherePressureLow,
        AtmosphereOxygenHigh,
        AtmosphereOxygenLow,
        AtmosphereNitrogenHigh,
        AtmosphereCarbonDioxideHigh,
    }
}
