/*
 * Station modes. Build is 0, so a default-initialized mode is Build.
 */
namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public enum StationMode
    {
        Build,
        Play,
    }
}
