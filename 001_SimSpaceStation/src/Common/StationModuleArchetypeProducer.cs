/*
 * Describes one kind of station module as an editable asset and turns it into ECS data. Produce
 * builds the entity archetype from fixed components plus atmosphere and recipe extras.
 * BakeSharedEntities creates one template entity per module and one recipe entity per distinct
 * recipe, reusing it through the caller's cache. AddBuffers and SetModuleDefaults then fill in
 * per-instance buffers and starting values through a command buffer. The atmosphere and recipe
 * checks are repeated across these methods, so changing one test without the others can set a
 * component the archetype lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorredor.DOTS.Archetypes;
using Dorredor.SimSpaceStation.Presentation;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using Random = System.Random;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Station Module Archetype Producer", fileName = "New Station Module Archetype")]
    public class StationModuleArchetypeProducer : ArchetypeProducer
    {
        /// <summary>
        /// Picks which availability rule applies. The uint backing lets stored values be read back
        /// directly.
        /// </summary>
        private enum ArchetypeConditionalName : uint
        {
            Never = 0,
            Always = 1,
            Debug = 2
        }

        private static class Conditions
        {
            public static bool ResolveCondition(StationController stationController,
                ArchetypeConditionalName conditionalName)
            {
                // Any value outside the three names, such as a stray stored number, throws instead
                // of quietly counting as unavailable.
                return conditionalName switch
                {
                    ArchetypeConditionalName.Never => false,
                    ArchetypeConditionalName.Always => true,
                    ArchetypeConditionalName.Debug => stationController.DebugEnabled,
                    _ => throw new ArgumentException($"Conditional not supported: {conditionalName}",
                        nameof(conditionalName))
                };
            }
        }

        [SerializeField] private string _displayName = "Module";
        /// <summary>
        /// The default id is the raw bit pattern of a random double, assigned each time the field
        /// initializer runs; the serialized value replaces it once the asset is saved.
        /// </summary>
        [SerializeField] private ulong _id = BitConverter.ToUInt64(BitConverter.GetBytes(new Random().NextDouble()));

        [SerializeField]
        private ArchetypeConditionalName _availabilityConditional = ArchetypeConditionalName.Always;

        [Header("Construction")] [SerializeField]
        private float _previewScaleFactor = 0.25f;

        [Min(0)] [SerializeField] private ulong _price = 1;

        [Tooltip("How long it takes to construct the module in seconds.")] [SerializeField]
        private float _constructionDuration = 1f;

        [TextArea] [SerializeField] private string _notes = "";

        [Header("Heat")]
        [Tooltip("The amount of heat the module can store before taking damage.")]
        [Min(1)]
        [SerializeField]
        private float _heatCapacity = 1f;

        [SerializeField]
        [Min(0)]
        private float _ambientHeatPerSecond;

        [Header("Atmosphere")]
        [Tooltip("The amount of atmosphere the module contains at 1 atmosphere of pressure.")]
        [SerializeField]
        private float _atmosphereCapacity;

        [Header("Recipe")]
        [Tooltip("The recipe asset that defines this module's resource transformation. May be empty.")]
        [SerializeField]
        private RecipeDefinition _recipe;

        [Header("Docking")] [SerializeField] private bool _isDockingPort;

        /// <summary>
        /// A direct cast, so a Prefab of any other type throws InvalidCastException here.
        /// </summary>
        public StationModulePresentation ModulePrefab => (StationModulePresentation)Prefab;
        public string DisplayName => _displayName;
        public ulong Id => _id;

        public bool IsAvailable(StationController stationController)
        {
            return Conditions.ResolveCondition(stationController, _availabilityConditional);
        }

        public float PreviewScaleFactor => _previewScaleFactor;
        public ulong Price => _price;
        public float ConstructionDuration => _constructionDuration;
        public string Notes => _notes;
        public float HeatCapacity => _heatCapacity;
        public float AmbientHeatPerSecond => _ambientHeatPerSecond;
        public float AtmosphereCapacity => _atmosphereCapacity;
        public RecipeDefinition Recipe => _recipe;
        public bool IsDockingPort => _isDockingPort;

        public override EntityArchetype Produce(EntityManager entityManager)
        {
            // A set rather than a list, so a component a recipe also lists is added only once
            // before the array is built.
            var componentTypes = new HashSet<ComponentType>
            {
                typeof(StationModuleData),
                typeof(EnabledData),
                typeof(ModuleCanBeRemovedData),
                typeof(TransformData),
                typeof(ContainedHeatData),
                typeof(HeatCapacityData),
                typeof(TemperatureData)
            };

            // Only a capacity above zero makes the module hold air. A capacity of 0, or a negative
            // one, gets none of these four components.
            if (_atmosphereCapacity > 0f)
            {
                componentTypes.Add(typeof(ModuleSealedData));
                componentTypes.Add(typeof(ContainedAtmosphereData));
                componentTypes.Add(typeof(AtmosphereCapacityData));
                componentTypes.Add(typeof(AtmosphereIslandData));
            }

            // Recipe-specific components come from the recipe asset itself, so two modules sharing
            // a recipe get the same extras.
            if (_recipe != null)
            {
                componentTypes.Add(typeof(RecipeReportData));
                foreach (var archetypeComponent in _recipe.ModuleComponentTypes)
                    componentTypes.Add(archetypeComponent);
            }

            return entityManager.CreateArchetype(componentTypes.ToArray());
        }

        public Entity BakeSharedEntities(EntityManager entityManager, Dictionary<RecipeDefinition, Entity> recipeEntityCache)
        {
            var bakedRecipeEntity = Entity.Null;
            // When the cache already holds this recipe, TryGetValue fills bakedRecipeEntity and
            // nothing is rebuilt. With no recipe, the check stops early and the value stays
            // Entity.Null.
            if (_recipe != null && !recipeEntityCache.TryGetValue(_recipe, out bakedRecipeEntity))
            {
                bakedRecipeEntity = entityManager.CreateEntity();
                entityManager.SetName(bakedRecipeEntity, new FixedString64Bytes("Recipe-" + _recipe.name));
                entityManager.AddComponent<RecipeTag>(bakedRecipeEntity);
                _recipe.BakeRecipeParams(entityManager, bakedRecipeEntity);
                DynamicBuffer<RecipeRequiredResourceElement> requiredResourceBuffer =
                    entityManager.AddBuffer<RecipeRequiredResourceElement>(bakedRecipeEntity);
                // Only the resource and direction of each port are copied here. Capacity and rate
                // go to the per-module receptacles instead.
                foreach (var port in _recipe.Ports)
                {
                    requiredResourceBuffer.Add(new RecipeRequiredResourceElement
                    {
                        Resource = port.Resource, Direction = port.Direction
                    });
                }

                var advertisedRateBuffer =
                    entityManager.AddBuffer<RecipeAdvertisedRateElement>(bakedRecipeEntity);
                foreach (RecipeAdvertisedRateElement advertisedRate in _recipe.GetAdvertisedRates())
                {
                    advertisedRateBuffer.Add(advertisedRate);
                }

                // Stored only after the entity is fully built, so later modules with the same
                // recipe share this one entity.
                recipeEntityCache[_recipe] = bakedRecipeEntity;
            }

            var bakedEntity = entityManager.CreateEntity();
            entityManager.SetName(bakedEntity, new FixedString64Bytes("Archetype-" + _displayName));

            entityManager.AddComponent<ModuleArchetypeTag>(bakedEntity);
            // Copies the inspector values into component data so systems can read them without
            // this asset. RecipeEntity is Entity.Null for modules without a recipe.
            entityManager.AddComponentData(bakedEntity, new ModuleArchetypeData
            {
                Id = _id,
                Price = _price,
                ConstructionDuration = _constructionDuration,
                HeatCapacity = _heatCapacity,
                AmbientHeatPerSecond = _ambientHeatPerSecond,
                AtmosphereCapacity = _atmosphereCapacity,
                IsDockingPort = _isDockingPort,
                RecipeEntity = bakedRecipeEntity
            });

            // Added even without a recipe, so every template entity has the buffer, empty in that
            // case.
            var receptacleBuffer =
                entityManager.AddBuffer<ArchetypeReceptacleElement>(bakedEntity);
            if (_recipe != null)
            {
                foreach (var port in _recipe.Ports)
                {
                    receptacleBuffer.Add(new ArchetypeReceptacleElement
                    {
                        Resource = port.Resource,
                        Direction = port.Direction,
                        Capacity = port.Capacity,
                        Order = port.Order,
                        MaxRatePerSecond = port.MaxRate
                    });
                }
            }

            return bakedEntity;
        }

        /// <summary>
        /// Queued on the command buffer, so the buffers exist only once it is played back. The
        /// first five are added to every module.
        /// </summary>
        public void AddBuffers(Entity e, EntityCommandBuffer ecb)
        {
            ecb.AddBuffer<SimProblemElement>(e);
            ecb.AddBuffer<PresentationProblemElement>(e);
            ecb.AddBuffer<ResourceDiffElement>(e);
            ecb.AddBuffer<AdvertisedRateElement>(e);
            ecb.AddBuffer<HeatDiffElement>(e);
            if (_recipe != null)
            {
                ecb.AddBuffer<RecipeProblemElement>(e);
                // A recipe with no ports gets the problem buffer but no receptacle buffer.
                if (_recipe.Ports.Count > 0)
                {
                    var receptacleBuffer = ecb.AddBuffer<ResourceReceptacleElement>(e);
                    foreach (var port in _recipe.Ports)
                    {
                        // Each receptacle starts empty (Amount 0) and with its full capacity
                        // configured (fraction 1).
                        receptacleBuffer.Add(new ResourceReceptacleElement
                        {
                            Resource = port.Resource,
                            Direction = port.Direction,
                            Capacity = port.Capacity,
                            ConfiguredCapacityFraction = 1f,
                            Amount = 0,
                            Order = port.Order,
                            MaxRatePerSecond = port.MaxRate
                        });
                    }

                    // Delivery promises matter only for ports that can take a resource in. For
                    // example, one In port on a replenishable resource is enough; Out-only ports
                    // never add the buffer.
                    if (_recipe.Ports.Any(p =>
                        p.Direction is ResourceDirection.In or ResourceDirection.Bidirectional &&
                        ResourceTypes.ReplenishableResources.ContainsKey(p.Resource)))
                        ecb.AddBuffer<ResourceDeliveryPromiseElement>(e);
                }
            }

        }

        public void SetModuleDefaults(Entity e, EntityCommandBuffer ecb)
        {
            // Uses the same test as Produce, so the sealed flag is only set on modules whose
            // archetype has it.
            if (_atmosphereCapacity > 0f)
            {
                ecb.SetComponent(e, new ModuleSealedData(true));
            }

            var enabled = true;
            // The recipe decides the starting enabled state; without a recipe the module starts
            // enabled.
            if (_recipe != null)
            {
                enabled = _recipe.SetRecipeDefaults(e, ecb);
            }

            ecb.SetComponent(e, new EnabledData(enabled));
        }
    }
}
