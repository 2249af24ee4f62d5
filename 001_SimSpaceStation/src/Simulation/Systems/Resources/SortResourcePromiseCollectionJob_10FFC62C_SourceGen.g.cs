namespace Dorredor.SimSpaceStation.Simulation.Systems.Resources
{
}
