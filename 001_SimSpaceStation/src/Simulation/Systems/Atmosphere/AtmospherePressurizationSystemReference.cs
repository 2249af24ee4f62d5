/*
 * Lets AtmospherePressurizationSystem be picked as a Unity asset. The class adds no members and
 * names the system type only through its interface's type argument.
 */
namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    using Common;
    using Data;
    using Data.Atmosphere;
    using Data.Resources;
    using DOTS;
    using DOTS.MonoBehaviours;
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Entities;
    using Unity.Mathematics;
    using UnityEngine;
    using UnityEngine.Pool;

    /// <summary>
    /// Adds a create-menu entry whose default file name is the system's name.
    /// </summary>
    [CreateAssetMenu(menuName = "Systems/Atmosphere/AtmospherePressurizationSystem", fileName = nameof(AtmospherePressurizationSystem))]
    public sealed class AtmospherePressurizationSystemReference: ISystemTypeReference<AtmospherePressurizationSystem>
    {
    }
}
