/*
 * Owns an ECS World and drives it from Unity's frame loop. Update runs the simulation systems once
 * per elapsed fixed step; LateUpdate plays back queued creations, links new entities to
 * behaviours, then runs the presentation systems. Create queues an entity in a command buffer and
 * instantiates its prefab at once, pairing them by a numeric id until the entity exists.
 */
using System;
using System.Collections.Generic;
using Dorredor.DOTS.Archetypes;
using Dorredor.DOTS.Data;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Presentation;
using Dorredor.DOTS.Systems.EntityCommandBufferSystems;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.DOTS.Utils
{
    public sealed class WorldBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Lets several Create calls share one command buffer: the first call stores its buffer
        /// here, and later calls reuse it.
        /// </summary>
        public sealed class CreationBufferToken
        {
            internal EntityCommandBuffer? Buffer;
        }

        [SerializeField] private SystemTypeReference[] _systemReferences = Array.Empty<SystemTypeReference>();
        [SerializeField] private SystemTypeReference[] _presentationSystemReferences = Array.Empty<SystemTypeReference>();

        private readonly List<Action> _systemUpdates = new List<Action>();
        private readonly List<Action> _presentationSystemUpdates = new List<Action>();
        private readonly Dictionary<ArchetypeProducer, EntityArchetype> _archetypes = new Dictionary<ArchetypeProducer, EntityArchetype>();
        /// <summary>
        /// Behaviours waiting for their entity, keyed by the id written into InteractiveEntityData;
        /// each moves to _behaviours once linked.
        /// </summary>
        private readonly Dictionary<int, InteractiveEntityBehaviour> _pendingBehaviours = new Dictionary<int, InteractiveEntityBehaviour>();
        private readonly Dictionary<Entity, InteractiveEntityBehaviour> _behaviours = new Dictionary<Entity, InteractiveEntityBehaviour>();
        private PostPresentationEntityCommandBufferSystem _postPresentationBufferSystem;
        private PostManagedMonoBehaviourUpdateEntityCommandBufferSystem _postManagedUpdateBufferSystem;
        private EntityQuery _createdEntitiesQuery;
        private int _lastBehaviourId;

        public World World { get; private set; }

        public EntityManager EntityManager => World.EntityManager;

        private void Awake()
        {
            // TimeUtil is static, so this reset restarts time for every reader of it.
            TimeUtil.Reset();
            World = new World(name);
            _postPresentationBufferSystem = World.CreateSystemManaged<PostPresentationEntityCommandBufferSystem>();
            _postManagedUpdateBufferSystem = World.CreateSystemManaged<PostManagedMonoBehaviourUpdateEntityCommandBufferSystem>();
            _createdEntitiesQuery = EntityManager.CreateEntityQuery(ComponentType.ReadOnly<InteractiveEntityData>());
            foreach (var systemReference in _systemReferences)
            {
                _systemUpdates.Add(systemReference.CreateSystem(World));
            }

            foreach (var systemReference in _presentationSystemReferences)
            {
                _presentationSystemUpdates.Add(systemReference.CreateSystem(World));
            }
        }

        private void Update()
        {
            TimeUtil.Advance(Time.deltaTime);
            // Catch-up loop: a 60 ms first frame runs three fixed steps, while a short frame may
            // run none.
            while (TimeUtil.TryBeginFixedStep())
            {
                _systemUpdates.ForEach(update => update());
                _postPresentationBufferSystem.Update();
            }
        }

        private void LateUpdate()
        {
            // Plays back buffers from Create and Destroy first, so new entities exist before
            // LinkCreatedBehaviours looks for their ids.
            _postManagedUpdateBufferSystem.Update();
            if (_pendingBehaviours.Count > 0)
            {
                LinkCreatedBehaviours();
            }

            _presentationSystemUpdates.ForEach(update => update());
            _postPresentationBufferSystem.Update();
        }

        private void OnDestroy()
        {
            World.Dispose();
        }

        public void AddArchetypeProducer(ArchetypeProducer producer)
        {
            // Must precede Create with this producer, since Create's archetype lookup throws
            // KeyNotFoundException otherwise.
            _archetypes[producer] = producer.Produce(EntityManager);
        }

        public CreationBufferToken GetCreationBufferToken() => new CreationBufferToken();

        public (Entity, EntityCommandBuffer) Create(ArchetypeProducer producer, CreationBufferToken token = null)
        {
            // Without a token buffer a fresh one comes from the post-managed-update system and is
            // played back in the next LateUpdate.
            var buffer = token?.Buffer ?? _postManagedUpdateBufferSystem.CreateCommandBuffer();
            if (token != null)
            {
                token.Buffer = buffer;
            }

            // The returned entity is a deferred placeholder valid only within this buffer until
            // playback; callers add data through the returned buffer.
            var entity = buffer.CreateEntity(_archetypes[producer]);
            buffer.AddComponent(entity, new InteractiveEntityData { BehaviourId = ++_lastBehaviourId });
            var behaviour = Instantiate(producer.Prefab);
            behaviour.WorldBehaviour = this;
            behaviour.AwaitingEntity = true;
            _pendingBehaviours[_lastBehaviourId] = behaviour;
            return (entity, buffer);
        }

        public void Destroy(Entity entity)
        {
            // The flag is added immediately, while destruction waits for the next playback; a
            // linked GameObject is destroyed now.
            EntityManager.AddComponent<DestroyFlagComponentData>(entity);
            _postManagedUpdateBufferSystem.CreateCommandBuffer().DestroyEntity(entity);
            if (_behaviours.Remove(entity, out var behaviour))
            {
                Destroy(behaviour.gameObject);
            }
        }

        private void LinkCreatedBehaviours()
        {
            var linked = new List<InteractiveEntityBehaviour>();
            // Scans every entity with InteractiveEntityData, linked ones included; ids that are
            // not pending are skipped.
            using (var entities = _createdEntitiesQuery.ToEntityArray(Allocator.Temp))
            {
                foreach (var entity in entities)
                {
                    var id = EntityManager.GetComponentData<InteractiveEntityData>(entity).BehaviourId;
                    if (_pendingBehaviours.Remove(id, out var behaviour))
                    {
                        behaviour.Entity = entity;
                        behaviour.AwaitingEntity = false;
                        _behaviours[entity] = behaviour;
                        linked.Add(behaviour);
                    }
                }
            }

            // Hooks run after the whole batch is linked, so each hook sees every new behaviour's
            // Entity already assigned.
            linked.ForEach(behaviour => behaviour.OnPostInstantiate());
        }
    }
}
