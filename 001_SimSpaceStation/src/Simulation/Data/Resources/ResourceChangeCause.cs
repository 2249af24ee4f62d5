/*
 * Byte-sized reasons a resource amount changed; Unknown is the default zero value.
 */
namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public enum ResourceChangeCause : byte
    {
        Unknown,
        Operating,
        Pressurization,
        Radiated,
        Absorbed,
        Spread,
        Waste,
        WasteEnergy,
        NominalLeak,
        GeneratedSolar,
    }
}
