// The game's World as a scene builds it: a WorldBehaviour whose system references run in SystemOrder, stepped by Engine frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Presentation.Systems;
using Dorredor.SimSpaceStation.Presentation.Systems.Resources;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.SimSpaceStation.Simulation.Systems;
using Dorredor.SimSpaceStation.Simulation.Systems.Energy;
using Dorredor.SimSpaceStation.Simulation.Systems.Resources;
using Unity.Entities;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimSpaceStation.Tests
{
    public delegate void Change<T>(ref T value);

    public sealed class TestWorld : IDisposable
    {
        // Creation order puts each singleton's maker before its readers; each fixed step runs the list in this order.
        public static readonly List<Type> SystemOrder = new List<Type>
        {
            typeof(FundsSingletonSystemReference),
            typeof(ResourceDeliveryConfigurationSystemReference),
            typeof(StationInfoSystemReference),
            typeof(ResourceDiffResetSystemReference),
            typeof(AdvertisedRateResetSystemReference),
            typeof(ResourceReceptacleCapacitySystemReference),
            typeof(MoveResourcesSystemReference),
            typeof(ResourceStorageSystemReference),
            typeof(GenericEnergyDrainSystemReference),
            typeof(ResourceAutoRefillSystemReference),
            typeof(ResourcePromiseCollectorSystemReference),
            typeof(CalculateNextDeliveryPriceSystemReference),
            typeof(FillNextResourceDeliverySystemReference),
            typeof(FillNextResourceDeliveryAfterUiCallbacksButBeforeUiChangesSystemReference),
            typeof(LaunchResourceDeliverySystemReference),
        };

        public TestWorld()
        {
            Engine.Reset();
            var go = new GameObject("World");
            go.SetActive(false);
            Behaviour = go.AddComponent<WorldBehaviour>();
            typeof(WorldBehaviour).GetField("_systemReferences", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(Behaviour, SystemOrder.Select(t => (SystemTypeReference)ScriptableObject.CreateInstance(t)).ToArray());
            go.SetActive(true);
            Assert.Empty(Engine.Exceptions);
        }

        public WorldBehaviour Behaviour { get; }

        public EntityManager Em => Behaviour.EntityManager;

        public static ArchetypeReceptacleElement Port(Resource resource, ResourceDirection direction, float capacity, sbyte order = 0, float rate = 600f) =>
            new ArchetypeReceptacleElement { Resource = resource, Direction = direction, Capacity = capacity, Order = order, MaxRatePerSecond = rate };

        public void Tick(int frames = 1)
        {
            Engine.Frames(frames);
            Assert.Empty(Engine.Exceptions);
        }

        public T Get<T>() where T : unmanaged, IComponentData => Em.CreateEntityQuery(typeof(T)).GetSingleton<T>();

        public void Set<T>(Change<T> change) where T : unmanaged, IComponentData
        {
            var entity = Em.CreateEntityQuery(typeof(T)).GetSingletonEntity();
            var value = Em.GetComponentData<T>(entity);
            change(ref value);
            Em.SetComponentData(entity, value);
        }

        public DynamicBuffer<T> Singleton<T>() where T : unmanaged, IBufferElementData =>
            Em.CreateEntityQuery(typeof(T)).GetSingletonBuffer<T>();

        // A module as StationController.CreateModule makes it from its producer: baked archetype entity, Produce's components, AddBuffers, SetModuleDefaults.
        public Entity Module(bool dockingPort, Entity recipe, params ArchetypeReceptacleElement[] ports)
        {
            var archetype = Em.CreateEntity(typeof(ModuleArchetypeTag));
            Em.AddComponentData(archetype, new ModuleArchetypeData { IsDockingPort = dockingPort, RecipeEntity = recipe });
            var template = Em.AddBuffer<ArchetypeReceptacleElement>(archetype);
            ports.ToList().ForEach(p => template.Add(p));

            var module = Em.CreateEntity(typeof(StationModuleData), typeof(EnabledData), typeof(ModuleCanBeRemovedData), typeof(TransformData),
                typeof(ContainedHeatData), typeof(HeatCapacityData), typeof(TemperatureData));
            Em.SetComponentData(module, new StationModuleData { ArchetypeEntity = archetype, RecipeEntity = recipe });
            Em.SetComponentData(module, new EnabledData(true));
            Em.AddBuffer<SimProblemElement>(module);
            Em.AddBuffer<PresentationProblemElement>(module);
            Em.AddBuffer<ResourceDiffElement>(module);
            Em.AddBuffer<AdvertisedRateElement>(module);
            Em.AddBuffer<HeatDiffElement>(module);
            if (ports.Length == 0)
            {
                return module;
            }

            Em.AddComponent<RecipeReportData>(module);
            Em.AddBuffer<RecipeProblemElement>(module);
            var receptacles = Em.AddBuffer<ResourceReceptacleElement>(module);
            ports.ToList().ForEach(p => receptacles.Add(new ResourceReceptacleElement
            {
                Resource = p.Resource, Direction = p.Direction, Capacity = p.Capacity, ConfiguredCapacityFraction = 1f, Order = p.Order, MaxRatePerSecond = p.MaxRatePerSecond,
            }));
            if (ports.Any(p => p.Direction != ResourceDirection.Out && ResourceTypes.ReplenishableResources.ContainsKey(p.Resource)))
            {
                Em.AddBuffer<ResourceDeliveryPromiseElement>(module);
            }

            return module;
        }

        public Entity Module(params ArchetypeReceptacleElement[] ports) => Module(false, Entity.Null, ports);

        public ResourceReceptacleElement Receptacle(Entity module, int index = 0) => Em.GetBuffer<ResourceReceptacleElement>(module)[index];

        public void SetReceptacle(Entity module, Change<ResourceReceptacleElement> change, int index = 0)
        {
            var buffer = Em.GetBuffer<ResourceReceptacleElement>(module);
            var receptacle = buffer[index];
            change(ref receptacle);
            buffer[index] = receptacle;
        }

        public float Now => TimeUtil.PreviousFixedTime;

        public void Dispose() => Engine.Reset();
    }
}
