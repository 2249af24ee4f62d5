/*
 * Assets naming a system type to create in a given world; CreateSystem builds the system and
 * returns a delegate that runs one update of it, which WorldBehaviour stores and calls each tick.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.DOTS.MonoBehaviours
{
    public abstract class SystemTypeReference : ScriptableObject
    {
        internal abstract Action CreateSystem(World world);
    }

    public abstract class ISystemTypeReference<TSystem> : SystemTypeReference where TSystem : struct, ISystem
    {
        public virtual void SetConfig(EntityManager entityManager, SystemHandle systemHandle)
        {
        }

        internal override Action CreateSystem(World world)
        {
            var systemHandle = world.CreateSystem(typeof(TSystem));
            // The config hook runs once, right after creation and before the returned delegate
            // first updates the system.
            SetConfig(world.EntityManager, systemHandle);
            return () => systemHandle.Update(world.Unmanaged);
        }
    }

    public abstract class SystemTypeReference<TSystem> : SystemTypeReference where TSystem : SystemBase
    {
        internal override Action CreateSystem(World world) => world.CreateSystemManaged(typeof(TSystem)).Update;
    }
}
