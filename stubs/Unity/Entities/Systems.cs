// Stand-in for Unity.Entities' systems: ISystem, SystemState, SystemHandle, ComponentSystemBase, SystemBase, groups and attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Jobs;

namespace Unity.Entities
{
    public interface ISystem
    {
        void OnCreate(ref SystemState state)
        {
        }

        void OnUpdate(ref SystemState state)
        {
        }

        void OnDestroy(ref SystemState state)
        {
        }
    }

    public interface ISystemStartStop
    {
        void OnStartRunning(ref SystemState state);
        void OnStopRunning(ref SystemState state);
    }

    // One created system (managed or unmanaged) with its state; Current is the system whose callback is running (for SystemAPI).
    internal sealed class SystemRecord
    {
        [ThreadStatic] public static SystemRecord Current;

        public World World;
        public Type Type;
        public SystemHandle Handle;
        public object Unmanaged;
        public ComponentSystemBase Managed;
        public SystemState State;
        public JobHandle Dependency;
        public bool Running;
        public readonly List<EntityQuery> Required = new List<EntityQuery>();

        public static SystemRecord Ambient =>
            Current ?? throw new InvalidOperationException("SystemAPI may only be used inside a system's OnCreate/OnUpdate/OnDestroy.");

        private void Call(Action<SystemRecord> callback)
        {
            var previous = Current;
            Current = this;
            try
            {
                callback(this);
            }
            finally
            {
                Current = previous;
            }
        }

        private void CallUnmanaged(string name)
        {
            Call(r =>
            {
                switch (name)
                {
                    case "Create": ((ISystem)Unmanaged).OnCreate(ref State); break;
                    case "Update": ((ISystem)Unmanaged).OnUpdate(ref State); break;
                    case "Destroy": ((ISystem)Unmanaged).OnDestroy(ref State); break;
                    case "Start": ((ISystemStartStop)Unmanaged).OnStartRunning(ref State); break;
                    case "Stop": ((ISystemStartStop)Unmanaged).OnStopRunning(ref State); break;
                }
            });
        }

        private void Invoke(string name)
        {
            if (Managed != null)
            {
                Call(r => Managed.Invoke(name));
            }
            else if (Unmanaged is ISystemStartStop || (name != "Start" && name != "Stop"))
            {
                CallUnmanaged(name);
            }
        }

        public void Create() => Invoke("Create");

        public void Update()
        {
            if (Required.Any(q => q.IsEmpty))
            {
                Stop();
                return;
            }
            if (!Running)
            {
                Running = true;
                Invoke("Start");
            }
            Invoke("Update");
        }

        private void Stop()
        {
            if (Running)
            {
                Running = false;
                Invoke("Stop");
            }
        }

        public void Destroy()
        {
            Stop();
            Invoke("Destroy");
        }
    }

    public struct SystemHandle : IEquatable<SystemHandle>
    {
        internal Entity Entity;
        internal int WorldId;

        internal SystemHandle(Entity entity, int worldId)
        {
            Entity = entity;
            WorldId = worldId;
        }

        public void Update(WorldUnmanaged world) => world.World.Find(this).Update();

        public bool Equals(SystemHandle other) => Entity == other.Entity && WorldId == other.WorldId;
        public override bool Equals(object obj) => obj is SystemHandle other && Equals(other);
        public override int GetHashCode() => Entity.GetHashCode() * 31 + WorldId;
        public static bool operator ==(SystemHandle lhs, SystemHandle rhs) => lhs.Equals(rhs);
        public static bool operator !=(SystemHandle lhs, SystemHandle rhs) => !lhs.Equals(rhs);
        public override string ToString() => $"SystemHandle({Entity})";
    }

    public struct SystemState
    {
        internal readonly SystemRecord Record;

        internal SystemState(SystemRecord record) => Record = record;

        public JobHandle Dependency
        {
            get => Record.Dependency;
            set => Record.Dependency = value;
        }

        public World World => Record.World;
        public WorldUnmanaged WorldUnmanaged => Record.World.Unmanaged;
        public EntityManager EntityManager => Record.World.EntityManager;
        public SystemHandle SystemHandle => Record.Handle;

        public EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => EntityManager.CreateEntityQuery(componentTypes);
        public EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => EntityManager.CreateEntityQuery(queryDesc);

        public void RequireForUpdate<T>() =>
            RequireForUpdate(new EntityQueryBuilder(Allocator.Temp).WithAll<T>().WithOptions(EntityQueryOptions.IncludeSystems).Build(EntityManager));

        public void RequireForUpdate(EntityQuery query) => Record.Required.Add(query);

        /// <summary>
        /// isReadOnly is ignored in this stub. In Unity it marks the lookup read-only for the job
        /// safety system, and the same holds for the buffer lookup below.
        /// </summary>
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : unmanaged, IComponentData =>
            new ComponentLookup<T>(EntityManager.Store);

        public BufferLookup<T> GetBufferLookup<T>(bool isReadOnly = false) where T : unmanaged, IBufferElementData =>
            new BufferLookup<T>(EntityManager.Store);
    }

    public abstract class ComponentSystemBase
    {
        private SystemState _state;

        internal void Init(SystemRecord record) => _state = new SystemState(record);

        internal void Invoke(string name)
        {
            switch (name)
            {
                case "Create": OnCreate(); break;
                case "Update": InvokeUpdate(); break;
                case "Destroy": OnDestroy(); break;
                case "Start": OnStartRunning(); break;
                case "Stop": OnStopRunning(); break;
            }
        }

        public ref SystemState CheckedStateRef => ref _state;
        public World World => _state.World;
        public EntityManager EntityManager => _state.EntityManager;
        public SystemHandle SystemHandle => _state.SystemHandle;

        public abstract void Update();

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnStartRunning()
        {
        }

        protected virtual void OnStopRunning()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal virtual void InvokeUpdate()
        {
        }

        public EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => _state.GetEntityQuery(queryDesc);
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : unmanaged, IComponentData => _state.GetComponentLookup<T>(isReadOnly);
        /// <summary>
        /// This returns default in this stub, unlike Unity, which gives a handle that chunk jobs
        /// can use. The two methods below do the same.
        /// </summary>
        public ComponentTypeHandle<T> GetComponentTypeHandle<T>(bool isReadOnly = false) where T : unmanaged, IComponentData => default;
        public BufferTypeHandle<T> GetBufferTypeHandle<T>(bool isReadOnly = false) where T : unmanaged, IBufferElementData => default;
        public EntityTypeHandle GetEntityTypeHandle() => default;
    }

    public abstract class SystemBase : ComponentSystemBase
    {
        protected JobHandle Dependency
        {
            get => CheckedStateRef.Dependency;
            set => CheckedStateRef.Dependency = value;
        }

        public sealed override void Update() => CheckedStateRef.Record.Update();

        protected abstract void OnUpdate();

        internal override void InvokeUpdate() => OnUpdate();
    }

    public abstract class ComponentSystemGroup : SystemBase
    {
        /// <summary>
        /// This is empty in this stub, so a group updates none of its systems. Unity's
        /// ComponentSystemGroup.OnUpdate updates its child systems in order.
        /// </summary>
        protected override void OnUpdate()
        {
        }
    }

    /// <summary>
    /// This stub keeps only GroupType. Unity's attribute also has OrderFirst and OrderLast.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public UpdateInGroupAttribute(Type groupType) => GroupType = groupType;

        public Type GroupType { get; }
    }
}
