using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems.Serialization
{
	/// <summary>
	/// Scriptable object reference for <see cref="StationPackagingSystem"/>.
	/// </summary>
	[CreateAssetMenu(menuName = "Systems/Serialization/StationPackagingSystem", fileName = nameof(StationPackagingSystem))]
	public sealed class StationPackagingSystemReference : SystemTypeReference<StationPackagingSystem>
	{
	}
}
