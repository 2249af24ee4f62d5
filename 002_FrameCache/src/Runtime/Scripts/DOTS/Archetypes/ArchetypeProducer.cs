/*
 * Asset type pairing an interactive prefab with an entity archetype that each subclass builds from
 * a given EntityManager.
 */
using Dorredor.DOTS.Presentation;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.DOTS.Archetypes
{
    public abstract class ArchetypeProducer : ScriptableObject
    {
        [SerializeField] private InteractiveEntityBehaviour _prefab;

        public InteractiveEntityBehaviour Prefab => _prefab;

        public abstract EntityArchetype Produce(EntityManager entityManager);
    }
}
