/*
 * Exposes AtmosphereEqualizeSystem as a Unity asset, created from the Systems/Atmosphere menu and
 * named after the system.
 */
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
	[CreateAssetMenu(menuName = "Systems/Atmosphere/AtmosphereEqualizeSystem", fileName = nameof(AtmosphereEqualizeSystem))]
	public sealed class AtmosphereEqualizeSystemReference : ISystemTypeReference<AtmosphereEqualizeSystem>
	{
	}
}
