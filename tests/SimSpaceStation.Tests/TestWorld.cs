// The game's World as a scene builds it: a WorldBehaviour whose system references run in SystemOrder (each fixed step) and
// PresentationOrder (each frame), stepped by Engine frames; modules made as StationController makes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Presentation.Systems;
using Dorredor.SimSpaceStation.Presentation.Systems.Construction;
using Dorredor.SimSpaceStation.Presentation.Systems.Energy;
using Dorredor.SimSpaceStation.Presentation.Systems.Heat;
using Dorredor.SimSpaceStation.Presentation.Systems.Resources;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.SimSpaceStation.Simulation.Systems;
using Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Systems.Energy;
using Dorredor.SimSpaceStation.Simulation.Systems.Heat;
using Dorredor.SimSpaceStation.Simulation.Systems.Recipes;
using Dorredor.SimSpaceStation.Simulation.Systems.Resources;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimSpaceStation.Tests
{
    /// <summary>
    /// Lets a caller edit a copy of a struct by ref; the helpers that take it write the copy back,
    /// because components and buffer elements are read as values.
    /// </summary>
    public delegate void Change<T>(ref T value);

    public sealed class TestWorld : IDisposable
    {
        // Creation order puts each singleton's maker before its readers; each fixed step runs the list in this order:
        // resets, capacities, generation, piping, batteries and waste, recipes, atmosphere, heat (diffs, then apply, then
        // temperature), deliveries.
        public static readonly List<Type> SystemOrder = new List<Type>
        {
            typeof(FundsSingletonSystemReference),
            typeof(ResourceDeliveryConfigurationSystemReference),
            typeof(StationInfoSystemReference),
            typeof(ResourceDiffResetSystemReference),
            typeof(AdvertisedRateResetSystemReference),
            typeof(HeatDiffResetSystemReference),
            typeof(RecipeProblemResetSystemReference),
            typeof(ResourceReceptacleCapacitySystemReference),
            typeof(HeatCapacitySystemReference),
            typeof(SolarEnergyGenerationSystemReference),
            typeof(MoveResourcesSystemReference),
            typeof(ResourceStorageSystemReference),
            typeof(BatteryChargeSystemReference),
            typeof(WasteEnergyToHeatSystemReference),
            typeof(GenericEnergyDrainSystemReference),
            typeof(SimpleScienceSystemReference),
            typeof(HydroponicsSystemReference),
            typeof(ElectrolysisSystemReference),
            typeof(DebugSystemReference),
            typeof(AtmosphereEqualizeSystemReference),
            typeof(AtmosphereLeakSystemReference),
            typeof(AtmospherePressurizationSystemReference),
            typeof(AtmosphereProblemSystemReference),
            typeof(HeatInitialDiffSystemReference),
            typeof(PassiveHeatRadiatorSystemReference),
            typeof(SpreadHeatSystemReference),
            typeof(ApplyHeatDiffSystemReference),
            typeof(TemperatureSystemReference),
            typeof(ResourceAutoRefillSystemReference),
            typeof(ResourcePromiseCollectorSystemReference),
            typeof(CalculateNextDeliveryPriceSystemReference),
            typeof(FillNextResourceDeliverySystemReference),
            typeof(FillNextResourceDeliveryAfterUiCallbacksButBeforeUiChangesSystemReference),
            typeof(LaunchResourceDeliverySystemReference),
        };

        // Once a frame, after the fixed steps (and while build mode pauses them): build-mode links, construction times and
        // removability, construction completion, then what the screen shows of the last step's problems and diffs.
        public static readonly List<Type> PresentationOrder = new List<Type>
        {
            typeof(StationModuleEntityConnectionsSystemReference),
            typeof(ModuleConstructionTimeEvaluationSystemReference),
            typeof(ModuleConstructionCompletionSystemReference),
            typeof(ModuleRemovableEvaluationSystemReference),
            typeof(ProblemPresentationSystemReference),
            typeof(EnergyOverviewPresentationSystemReference),
            typeof(HeatOverviewPresentationSystemReference),
        };

        /// <summary>
        /// One recipe entity per recipe asset, passed to every module type's baking in this world,
        /// so types that reuse an asset get the same entity.
        /// </summary>
        private readonly Dictionary<RecipeDefinition, Entity> _recipeEntities = new Dictionary<RecipeDefinition, Entity>();
        /// <summary>
        /// One archetype entity per module type asset, baked on the first Module call for that
        /// asset; it is keyed by reference, so each ModuleType call makes a new key.
        /// </summary>
        private readonly Dictionary<StationModuleArchetypeProducer, Entity> _archetypeEntities = new Dictionary<StationModuleArchetypeProducer, Entity>();

        // References given here (e.g. with their serialized values set) replace the default ones of their type.
        public TestWorld(params SystemTypeReference[] configured)
        {
            // Engine state is static and is reset here and in Dispose, which is why the assembly
            // attribute turns off parallel tests.
            Engine.Reset();
            var go = new GameObject("World");
            // The object is kept inactive until both reference arrays are set, then activated so
            // the behaviour starts with them.
            go.SetActive(false);
            Behaviour = go.AddComponent<WorldBehaviour>();
            // For each type in the order this takes the first configured reference of exactly that
            // type, or else a new instance of it; an instance of a subclass does not match.
            SystemTypeReference[] References(List<Type> order) =>
                order.Select(t => configured.FirstOrDefault(r => r.GetType() == t) ?? (SystemTypeReference)ScriptableObject.CreateInstance(t)).ToArray();
            SetField(Behaviour, "_systemReferences", References(SystemOrder));
            SetField(Behaviour, "_presentationSystemReferences", References(PresentationOrder));
            go.SetActive(true);
            // Construction fails the test if activation recorded any exception.
            Assert.Empty(Engine.Exceptions);
        }

        public WorldBehaviour Behaviour { get; }

        public EntityManager Em => Behaviour.EntityManager;

        public void Tick(int frames = 1)
        {
            // All frames run before the check, so an exception in any of them fails the test only
            // after the last frame.
            Engine.Frames(frames);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// Builds a new query on each call; GetSingleton requires exactly one matching entity.
        /// </summary>
        public T Get<T>() where T : unmanaged, IComponentData => Em.CreateEntityQuery(typeof(T)).GetSingleton<T>();

        public void Set<T>(Change<T> change) where T : unmanaged, IComponentData
        {
            // The component is read, changed and written back; it stays a copy until
            // SetComponentData runs.
            var entity = Em.CreateEntityQuery(typeof(T)).GetSingletonEntity();
            var value = Em.GetComponentData<T>(entity);
            change(ref value);
            Em.SetComponentData(entity, value);
        }

        public DynamicBuffer<T> Singleton<T>() where T : unmanaged, IBufferElementData =>
            Em.CreateEntityQuery(typeof(T)).GetSingletonBuffer<T>();

        /// <summary>
        /// Returns a copy of the element; SetReceptacle is the way to change it.
        /// </summary>
        public ResourceReceptacleElement Receptacle(Entity module, int index = 0) => Em.GetBuffer<ResourceReceptacleElement>(module)[index];

        public void SetReceptacle(Entity module, Change<ResourceReceptacleElement> change, int index = 0)
        {
            var buffer = Em.GetBuffer<ResourceReceptacleElement>(module);
            var receptacle = buffer[index];
            change(ref receptacle);
            // Written back by index, because the element taken from the buffer is a copy.
            buffer[index] = receptacle;
        }

        public float Now => TimeUtil.PreviousFixedTime;

        public static void SetField(object target, string name, object value)
        {
            var type = target.GetType();
            // GetField with these flags does not find private fields declared on base classes, so
            // the search walks up the hierarchy; a name that no class declares ends with type null
            // and a NullReferenceException.
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
            {
                type = type.BaseType;
            }

            type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        // An asset as its inspector left it: serialized fields by name, e.g. ("_heatCapacity", 100f).
        public static T Asset<T>(params (string Field, object Value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = typeof(T).Name;
            fields.ToList().ForEach(f => SetField(asset, f.Field, f.Value));
            return asset;
        }

        public static RecipePort RecipePort(Resource resource, ResourceDirection direction, float capacity, float rate = 600f, sbyte order = 0) =>
            new RecipePort { Resource = resource, Direction = direction, Capacity = capacity, MaxRate = rate, Order = order };

        public static T Recipe<T>(RecipePort[] ports, params (string Field, object Value)[] fields) where T : RecipeDefinition
        {
            var recipe = Asset<T>(fields);
            // Ports go into the private _ports list, apart from the named fields.
            SetField(recipe, "_ports", ports.ToList());
            return recipe;
        }

        /// <summary>
        /// Each call makes a new asset, so equal arguments still give a distinct module type and
        /// archetype entity; the defaults are no atmosphere and a 1 s construction duration.
        /// </summary>
        public static StationModuleArchetypeProducer ModuleType(RecipeDefinition recipe = null, float heatCapacity = 100f, float atmosphereCapacity = 0f,
            float ambientHeatPerSecond = 0f, float constructionDuration = 1f) =>
            Asset<StationModuleArchetypeProducer>(("_recipe", recipe), ("_heatCapacity", heatCapacity), ("_atmosphereCapacity", atmosphereCapacity),
                ("_ambientHeatPerSecond", ambientHeatPerSecond), ("_constructionDuration", constructionDuration));

        // As StationController does: the type's shared entities baked once, then CreateModule (Produce, StationModuleData, one
        // neighbour slot per connection, AddBuffers) and SetModuleDefaults, the command buffer played back.
        public Entity Module(StationModuleArchetypeProducer type, int connections = 4)
        {
            if (!_archetypeEntities.TryGetValue(type, out var archetypeEntity))
            {
                // Baked once per type, with _recipeEntities shared so that a recipe used by
                // several types is baked once.
                _archetypeEntities[type] = archetypeEntity = type.BakeSharedEntities(Em, _recipeEntities);
            }

            var module = Em.CreateEntity(type.Produce(Em));
            // The recipe entity is read from the archetype entity's data, not from the type asset.
            Em.SetComponentData(module, new StationModuleData
            {
                ArchetypeEntity = archetypeEntity, RecipeEntity = Em.GetComponentData<ModuleArchetypeData>(archetypeEntity).RecipeEntity,
            });
            var neighbours = Em.AddBuffer<StationModuleBufferElement>(module);
            // Every slot starts as Entity.Null; Connect and Chain index into these slots, so the
            // slots they use must be below connections.
            Enumerable.Range(0, connections).ToList().ForEach(_ => neighbours.Add(Entity.Null));
            // Buffers and defaults go through a temporary command buffer that is played back and
            // disposed here, so they are in place when Module returns.
            var ecb = new EntityCommandBuffer(Allocator.Temp);
            type.AddBuffers(module, ecb);
            type.SetModuleDefaults(module, ecb);
            ecb.Playback(Em);
            ecb.Dispose();
            return module;
        }

        /// <summary>
        /// Writes both directions so that each module lists the other; a slot already in use is
        /// overwritten without clearing the old neighbour's back link.
        /// </summary>
        public void Connect(Entity a, int aSlot, Entity b, int bSlot)
        {
            var aNeighbours = Em.GetBuffer<StationModuleBufferElement>(a);
            aNeighbours[aSlot] = b;
            var bNeighbours = Em.GetBuffer<StationModuleBufferElement>(b);
            bNeighbours[bSlot] = a;
        }

        public void Chain(params Entity[] modules)
        {
            // Links slot 1 of each module to slot 0 of the next, leaving slot 0 of the first and
            // slot 1 of the last free; fewer than two modules links nothing.
            for (var i = 1; i < modules.Length; i++)
            {
                Connect(modules[i - 1], 1, modules[i], 0);
            }
        }

        public void Mode(StationMode mode)
        {
            // Creates the mode singleton on first use; later calls only change its mode.
            if (Em.CreateEntityQuery(typeof(SimulationModeSingleton)).IsEmpty)
            {
                Em.CreateSingleton<SimulationModeSingleton>("SimulationModeSingleton");
            }

            Set((ref SimulationModeSingleton m) => m.Mode = mode);
        }

        public T Data<T>(Entity entity) where T : unmanaged, IComponentData => Em.GetComponentData<T>(entity);

        public void SetData<T>(Entity entity, T value) where T : unmanaged, IComponentData => Em.SetComponentData(entity, value);

        /// <summary>
        /// Returns a copy, not the live buffer: later changes to the buffer are not seen, and edits
        /// to the list are not written back.
        /// </summary>
        public List<T> Buffer<T>(Entity entity) where T : unmanaged, IBufferElementData => Em.GetBuffer<T>(entity).AsNativeArray().ToArray().ToList();

        /// <summary>
        /// Resets the engine as the constructor does, so the next test starts from that reset
        /// state.
        /// </summary>
        public void Dispose() => Engine.Reset();
    }
}
