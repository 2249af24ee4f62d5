/*
 * Links the ECS world to the station's presentation and UI. Awake indexes module archetype
 * producers by Id and registers every mode controller disabled. Start then registers and bakes
 * those producers into the world and resolves or creates the singleton entities this class reads
 * and writes: funds, station survey, simulation mode, manual delivery ids and next-launch orders.
 * After that it activates the first listed mode controller and runs scene starters by name. A mode
 * switch enables one controller, notifies every tracked module and writes the mode into the
 * simulation singleton, while LateUpdate pushes funds, counts, date and energy and heat overviews
 * to the UI each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorredor.DOTS.Archetypes;
using Dorredor.DOTS.MonoBehaviours;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.CannedScenes;
using Dorredor.SimSpaceStation.Presentation;
using Dorredor.SimSpaceStation.Presentation.UI;
using Dorredor.SimSpaceStation.Presentation.Visualization;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.SimSpaceStation.Simulation.Systems.Energy;
using Dorredor.SimSpaceStation.Simulation.Systems.Heat;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = System.Random;
using Dorredor.SimSpaceStation.Presentation.Systems.Construction;
using Dorredor.SimSpaceStation.Presentation.Systems.Heat;
using Dorredor.SimSpaceStation.Presentation.Systems.Energy;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;

namespace Dorredor.SimSpaceStation.Common
{
    public sealed class StationController : MonoBehaviour
    {
        /// <summary>
        /// Supplies World and EntityManager for everything here; if left unassigned, Awake takes
        /// the WorldBehaviour on the same GameObject.
        /// </summary>
        [SerializeField] public WorldBehaviour WorldBehaviour;
        public World World => WorldBehaviour.World;
        public EntityManager EntityManager => WorldBehaviour.EntityManager;

        /// <summary>
        /// Filled in Awake, keyed by each controller's concrete type, so a type given to Mode that
        /// is not among _inputModeControllers makes the setter's lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Type, ModeController> _modeControllers = new();

        public Type Mode
        {
            // Null until the first mode is set in Start.
            get => _activeModeController == null ? null : _activeModeController.GetType();
            set
            {
                if (value == null)
                {
                    throw new ArgumentException("Cannot set mode to null.");
                }

                if (_activeModeController)
                {
                    // Setting the mode that is already active returns here, so modules and the
                    // simulation singleton are not notified a second time.
                    if (_activeModeController.GetType() == value)
                    {
                        return;
                    }
                    
                    // The old controller is disabled before the new one is enabled, so only one
                    // controller is left enabled.
                    _activeModeController.enabled = false;
                }

                _activeModeController = _modeControllers[value];
                _activeModeController.enabled = true;
                
                _modules.ForEach((_, module) => module.OnStationModeChange(value));
                
                // The layer priority is optional; when assigned, it is enabled only while the mode
                // maps to Build.
                if (_buildModeMousePriority)
                {
                    _buildModeMousePriority.enabled = MapMode(value) == StationMode.Build;
                }
                
                // Before Start creates the singleton this entity is Null and the write is skipped;
                // Start creates it before its own Mode assignment, so the initial mode still
                // reaches the simulation.
                if (_simulationModeSingletonEntity != Entity.Null)
                {
                    EntityManager.SetComponentData(_simulationModeSingletonEntity, new SimulationModeSingleton { Mode = MapMode(value) });
                }
            }
        }

        private static StationMode MapMode(Type modeControllerType)
        {
            // Only BuildModeController maps to Build; any other controller type maps to Play.
            return modeControllerType == typeof(BuildModeController) ? StationMode.Build : StationMode.Play;
        }

        /// <summary>
        /// Filled in Awake by indexer assignment, so if two producers share an Id the later one in
        /// _moduleTypes wins.
        /// </summary>
        private readonly IDictionary<ulong, StationModuleArchetypeProducer> _moduleTypesById =
            new Dictionary<ulong, StationModuleArchetypeProducer>();

        /// <summary>
        /// Holds, per producer Id, the shared entity returned by BakeSharedEntities in Start;
        /// CreateModule reads the module's recipe entity from its ModuleArchetypeData.
        /// </summary>
        private readonly Dictionary<ulong, Entity> _archetypeEntitiesById = new Dictionary<ulong, Entity>();

        /// <summary>
        /// Tracks the presentation of each module entity, kept by AddModule and RemoveModule;
        /// ModuleCount and the render-mode pass both read it.
        /// </summary>
        private readonly IDictionary<Entity, StationModulePresentation> _modules =
            new Dictionary<Entity, StationModulePresentation>();

        public IReadOnlyCollection<StationModuleArchetypeProducer> ModuleTypes => _moduleTypes;

        public IEnumerable<StationModulePresentation> Modules => _modules.Values;

        public StationModulePresentation MostRecentlyAddedModule => _mostRecentlyAddedModule;

        public bool ShowInteriors
        {
            get => _showInteriors;
            set
            {
                // Acts only on a change: it reapplies the render mode to every module so the new
                // interior setting takes effect, and mirrors the value to the UI.
                if (_showInteriors != value)
                {
                    Debug.Log($"Show interiors: {value}");
                    _showInteriors = value;
                    ApplyRenderModeToAllModules();
                    _mainUiController.ShowInteriorValue = value;
                }
            }
        }

        private string _stationName = "L1 Station";

        public string StationName 
        { 
            get => _stationName;
            set 
            {
                // The UI is only updated when the name actually changes.
                if (_stationName != value)
                {
                    _stationName = value;
                    _mainUiController.StationNameValue = value;
                }
            }
        }

        public ulong Funds
        {
            get
            {
                // Funds live in the FundsSingleton component resolved in Start; every read and
                // write goes straight to that component, so there is no local copy to fall out of
                // step.
                return EntityManager.GetComponentData<FundsSingleton>(_fundsEntity).Value;
            }
            private set
            {
                EntityManager.SetComponentData(_fundsEntity, new FundsSingleton { Value = value });
            }
        }

        public int ModuleCount => _modules.Count;

        public ulong Population => 0;

        [Header("Sim Space Station Customizations Below This Line")]
        private ModeController _activeModeController;
        
        [SerializeField]
        private ModeController[] _inputModeControllers;
        
        [SerializeField]
        private StationModuleArchetypeProducer[] _moduleTypes;

        private StationModulePresentation _mostRecentlyAddedModule;

        [SerializeField]
        private MainUiController _mainUiController;

        [SerializeField] private MenuController _menuController;
        
        [SerializeField] private LayerMousePriority _buildModeMousePriority;
        
        private bool _showInteriors;
        
        [SerializeField] private ModuleStatusIconController _moduleStaticUiPrefab;
        
        [SerializeField] private Material _underConstructionMaterial;
        
        /// <summary>
        /// The number of in-universe seconds that pass per simulation second. This only affects the date display.
        /// </summary>
        [Header("The number of in-universe seconds that pass per simulation second. This only affects the date display.")]
        [SerializeField]
        private float _displayTimeScale = 1f;
        
        /// <summary>
        /// Used only to generate default module names in CreateModule, separate from any simulation
        /// randomness.
        /// </summary>
        private static readonly Random NonSimulationRandom = new Random();
        
        public ModuleStatusIconController ModuleStatusUiPrefab => _moduleStaticUiPrefab;
        public Material UnderConstructionMaterial => _underConstructionMaterial;

        private AbstractModuleRenderMode _renderMode;
        public AbstractModuleRenderMode RenderMode
        {
            get => _renderMode;
            set
            {
                // Null is rejected, and every accepted value is applied at once to all tracked
                // modules.
                _renderMode = value ?? throw new ArgumentException("_renderMode cannot be null.");
                ApplyRenderModeToAllModules();
            }
        }

        public bool DebugEnabled;
        
        /// <summary>
        /// Counter entity loaded in Start for manual-refill promise ids;
        /// NextManualDeliveryPromiseId passes it to DeliveryIdCounter.GetNextId on every access.
        /// </summary>
        private Entity _manualDeliveryPromiseIdCounter;

        public ResourceDeliveryPromiseId NextManualDeliveryPromiseId =>
            DeliveryIdCounter.GetNextId(_manualDeliveryPromiseIdCounter, EntityManager, ResourceDeliveryPromiseIdType.ManualRefill);

        private Entity _fundsEntity;

        private Entity _stationSurveySingletonEntity = Entity.Null;
        /// <summary>
        /// Reports 0 until Start has resolved the survey singleton.
        /// </summary>
        public uint EnabledDockingPortCount => _stationSurveySingletonEntity == Entity.Null 
            ? 0 
            : EntityManager.GetComponentData<StationSurveySingleton>(_stationSurveySingletonEntity).EnabledDockingPortCount;

        private EntityQuery _nextLaunchOrderIdCollectionSingletonQuery;
        
        private Entity _simulationModeSingletonEntity = Entity.Null;
        
        private void Awake()
        {
            if (!WorldBehaviour)
            {
                // Falls back to the component on this GameObject when the serialized reference is
                // empty.
                WorldBehaviour = GetComponent<WorldBehaviour>();
            }
            // Set through the field rather than RenderMode, so no module pass runs while no
            // modules exist yet.
            _renderMode = new DefaultRenderMode(this);
            foreach (var moduleType in _moduleTypes)
            {
                _moduleTypesById[moduleType.Id] = moduleType;
            }
            // Every controller starts disabled, so only the one later chosen through Mode runs.
            _inputModeControllers.ForEach(modeController =>
            {
                _modeControllers[modeController.GetType()] = modeController;
                modeController.enabled = false;
            });
        }

        private void Start()
        {
            // All producers are registered with the world before any is baked.
            _moduleTypes.ForEach(moduleType => { WorldBehaviour.AddArchetypeProducer(moduleType); });

            // One cache is passed to every bake call, so producers can reuse recipe entities that
            // earlier bakes already created.
            var recipeEntityCache = new Dictionary<RecipeDefinition, Entity>();

            _moduleTypes.ForEach(moduleType =>
            {
                _archetypeEntitiesById[moduleType.Id] = moduleType.BakeSharedEntities(EntityManager, recipeEntityCache);
            });

            {
                _nextLaunchOrderIdCollectionSingletonQuery = EntityManager.CreateEntityQuery(typeof(NextLaunchOrderIdCollectionSingletonElement));

                
                // GetSingletonEntity throws unless exactly one FundsSingleton entity exists.
                _fundsEntity = EntityManager.CreateEntityQuery(ComponentType.ReadOnly<FundsSingleton>()).GetSingletonEntity();

                _manualDeliveryPromiseIdCounter = DeliveryIdSingleton.LoadNextId(EntityManager, ResourceDeliveryPromiseIdType.ManualRefill);
                // Created and owned by this controller, and destroyed again in OnDestroy.
                _simulationModeSingletonEntity = EntityManager.CreateSingleton<SimulationModeSingleton>("SimulationModeSingleton");

                _stationSurveySingletonEntity = EntityManager.CreateEntityQuery(ComponentType.ReadOnly<StationSurveySingleton>()).GetSingletonEntity();
            }

            // The first serialized controller is the starting mode; this must follow the singleton
            // creation above so the initial mode reaches the simulation, and an empty array throws
            // here.
            Mode = _inputModeControllers[0].GetType();
            
            // Scene starters run in name order, after the mode is set and all singletons are
            // resolved.
            FindObjectsByType<CannedSceneStarter>().OrderBy(starter => starter.name).ForEach(starter => starter.Execute());
            
            GC.Collect();
        }

        private void OnDestroy()
        {
            // Each cleanup step sits in its own try, so a failure in one does not stop the other.
            try
            {
                _nextLaunchOrderIdCollectionSingletonQuery.Dispose();
            }
            catch (Exception)
            {
                // Ignored since it's only for cleanup.
            }

            try
            {
                if (_simulationModeSingletonEntity != Entity.Null)
                {
                    EntityManager.DestroyEntity(_simulationModeSingletonEntity);
                    // Reset to Null so any later Mode assignment skips the simulation write.
                    _simulationModeSingletonEntity = Entity.Null;
                }
            }
            catch (Exception)
            {
                // Ignored since it's only for cleanup.
            }
        }

        private void LateUpdate()
        {
            // The property pattern also covers a null Keyboard.current when no keyboard is
            // present.
            if (Keyboard.current is { escapeKey: { wasPressedThisFrame: true } })
            {
                _menuController.ToggleMenu();
            }
            
            // Only switches debug on; nothing in this class switches it off.
            if (StationInput.Controls.Debug.ToggleDebug.IsPressed())
            {
                DebugEnabled = true;
            }
            _mainUiController.FundsDisplayValue = Funds;
            _mainUiController.ModuleCountDisplayValue = (ulong)ModuleCount;
            _mainUiController.PopulationDisplayValue = Population;
            
            // DateTime ticks are 100 ns, so one second is 1e7 ticks.
            const float secondScale = 1e7f; // presentation-seconds to ticks
            
            var dateOrigin = new DateTime(2100, 01, 01);
            // Example: with _displayTimeScale 60 and PresentationTime 10, the result is 60 × 1e7 ×
            // 10 = 6e9 ticks, which is 600 s, so the displayed date is 2100-01-01 00:10.
            var elapsedTime = new TimeSpan((long)(_displayTimeScale * secondScale * TimeUtil.PresentationTime));
            var date = dateOrigin.Add(elapsedTime);
            _mainUiController.TimeDisplay = date;
            _renderMode.OnUpdate();
            
            // These overview systems may not exist yet, so each one is read only after its
            // IsCreated check.
            if (EnergyOverviewPresentationSystem.IsCreated)
            {
                _mainUiController.EnergyData = EnergyOverviewPresentationSystem.Instance.EnergyOverviewEntries;
            }
            
            if (HeatOverviewPresentationSystem.IsCreated)
            {
                _mainUiController.HeatData = HeatOverviewPresentationSystem.Instance.HeatOverviewEntries;
            }
        }

        public void AddFunds(ulong amount)
        {
            Funds += amount;
        }

        public bool AreFundsAvailable(ulong amount)
        {
            return Funds >= amount;
        }

        /// <summary>
        /// Throws when funds fall short, so the ulong subtraction below cannot go below zero;
        /// TrySpendFunds does the same check but returns false instead.
        /// </summary>
        public void SpendFunds(ulong amount)
        {
            if (Funds < amount)
                throw new Exception("Not enough funds available!");

            Funds -= amount;
        }

        public bool TrySpendFunds(ulong amount)
        {
            if (Funds >= amount)
            {
                Funds -= amount;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the new entity together with the command buffer its components are recorded
        /// into; none of these writes are applied to the EntityManager here.
        /// </summary>
        public (Entity, EntityCommandBuffer) CreateModule(StationModuleArchetypeProducer archetypeProducer,
            Vector3 position, Quaternion rotation, WorldBehaviour.CreationBufferToken creationBufferToken = null, string name = null)
        {
            var (entity, ecb) = WorldBehaviour.Create(archetypeProducer, creationBufferToken);
            // Throws KeyNotFoundException for a producer that was not in _moduleTypes when Start
            // ran.
            var archetypeEntity = _archetypeEntitiesById[archetypeProducer.Id];
            var recipeEntity = EntityManager
                .GetComponentData<ModuleArchetypeData>(archetypeEntity).RecipeEntity;
            ecb.SetComponent(entity,
                new StationModuleData
                {
                    ArchetypeEntity = archetypeEntity,
                    RecipeEntity = recipeEntity,
                    Name = new FixedString32Bytes(name ?? $"Module-{NonSimulationRandom.Next(1000000, 9999999)}")
                });
            ecb.SetComponent(entity, new TransformData(position, rotation));
            
            // Adds one neighbour slot, set to Entity.Null, per prefab connection; a prefab with 4
            // connections gets 4 empty slots.
            var neighborsBuffer = ecb.AddBuffer<StationModuleBufferElement>(entity);
            archetypeProducer.ModulePrefab.Connections.ForEach(_ => neighborsBuffer.Add(new StationModuleBufferElement { Value = Entity.Null }));

            archetypeProducer.AddBuffers(entity, ecb);
            
            return (entity, ecb);
        }

        public void AddModule(Entity entity, StationModulePresentation module)
        {
            // Dictionary.Add throws if the entity is already tracked.
            _modules.Add(entity, module);
            // The new module receives the current mode straight away, because it missed any
            // earlier mode broadcast.
            module.OnStationModeChange(Mode);
            _mostRecentlyAddedModule = module;
        }

        public void RemoveModule(StationModulePresentation module)
        {
            // Only stops tracking the module; the entity and MostRecentlyAddedModule are left
            // untouched.
            _modules.Remove(module.Entity);
        }

        public void DestroyModule(StationModulePresentation module)
        {
            // Connections are cleared before the entity is destroyed, then the removal state is
            // scheduled for evaluation again; the module is not taken out of _modules here.
            module.DisconnectAllConnections();
            WorldBehaviour.Destroy(module.Entity);
            ModuleRemovableEvaluationSystem.ScheduleRemovalStateEvaluation();
        }

        public void OnModuleClicked(StationModulePresentation module)
        {
            // With no active mode, clicks are ignored; otherwise they are forwarded to the active
            // controller.
            if (_activeModeController == null)
            {
                return;
            }
            _activeModeController.OnModuleClicked(module);
        }

        public void OnConnectionClicked(StationModuleConnection connection)
        {
            if (_activeModeController == null)
            {
                return;
            }
            _activeModeController.OnConnectionClicked(connection);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an Id that no producer registered in Awake.
        /// </summary>
        public StationModuleArchetypeProducer GetModuleTypeForId(ulong id) => _moduleTypesById[id];

        /// <summary>
        /// Throws KeyNotFoundException for an entity that was never added or has been removed.
        /// </summary>
        public StationModulePresentation GetStationModulePresentationForEntity(Entity entity) =>
            _modules[entity];

        private void ApplyRenderModeToAllModules()
        {
            Modules.ForEach(module => _renderMode.ApplyToModule(module));
        }

        public void CancelPromise(StationModulePresentation module, ResourceDeliveryPromiseId id)
        {
            {
                // Removes only the first promise with a matching id from the module's buffer, then
                // removes the id from the next-launch collection as well.
                var promises = EntityManager.GetBuffer<ResourceDeliveryPromiseElement>(module.Entity);
                for (var i = 0; i < promises.Length; i++)
                {
                    if (promises[i].Id == id)
                    {
                        promises.RemoveAt(i);
                        break;
                    }
                }
            }

            RemovePromiseFromNextDelivery(id);
        }

        public void RemovePromiseFromNextDelivery(ResourceDeliveryPromiseId id)
        {
            // The temporary array is disposed by the using; with no singleton nothing is done, and
            // with several, the first is used after a warning.
            using var singletonEntities = _nextLaunchOrderIdCollectionSingletonQuery.ToEntityArray(Allocator.Temp);
            if (singletonEntities.Length > 0)
            {
                var entity = singletonEntities[0];
                if (singletonEntities.Length > 1)
                {
                    Debug.LogWarning("More than one Next Launch Promise IDs Collection Singleton entity found!");
                }
                var elements = EntityManager.GetBuffer<NextLaunchOrderIdCollectionSingletonElement>(entity);
                // Only the first matching id is removed; the loop stops right after that RemoveAt,
                // so the shifted indices are never visited.
                for (var i = 0; i < elements.Length; i++)
                {
                    if (elements[i].Id == id)
                    {
                        elements.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }
}
