/*
 * Mirrors one station-module entity into a Unity GameObject: it reads the entity's components and
 * buffers for status, heat, atmosphere, power and recipe data, keeps the transform and the
 * connection links in step with the entity, and shows a status icon with a warning tooltip. Awake
 * builds the cached readers that back every public property. OnPostInstantiate then binds the
 * object to its entity, records it in the static entity map and registers it with the station
 * controller. OnUpdate runs once per frame: it shows construction progress and handles
 * cancellation, syncs connections and transform, and for operational modules drives effects and
 * the tooltip. The status icon is created on demand and destroyed at the end of any frame in which
 * no code path asked for it.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dorredor.DOTS.Presentation;
using Dorredor.DOTS.Presentation.Components.Rendering;
using Dorredor.DOTS.Systems.EntityCommandBufferSystems;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Presentation.UI;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.Utils;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using ProblemTypes = Dorredor.SimSpaceStation.Common.ProblemTypes;
using RecipeProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;

namespace Dorredor.SimSpaceStation.Presentation {
	[SelectionBase]
	public sealed class StationModulePresentation : InteractiveEntityBehaviour
	{
		/// <summary>
		/// Maps each bound entity to its presentation. It is filled in OnPostInstantiate, emptied
		/// in OnDestroy, and read by SyncConnections to reach a neighbour's connection objects, so
		/// a neighbour must be registered before its link is synced or the dictionary lookup throws
		/// KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<Entity, StationModulePresentation> EntityAssociations = new();
		/// <summary>
		/// Static and shared by every instance. The first Awake creates it, and its factory asks
		/// the world's post-managed-update command buffer system for a buffer, so commands recorded
		/// into it are played back by that system rather than applied at once.
		/// </summary>
		private static FrameCache<EntityCommandBuffer> _postUpdateEcb = null;

		private StationController _stationController;
		/// <summary>
		/// Set to "index:version" of the bound entity in OnPostInstantiate.
		/// </summary>
		private string _entityId = "";
		
		/// <summary>
		/// Holds one tracker per exterior MeshRenderer, each remembering the renderer's original
		/// shared material so that SetExteriorMaterial(null) can restore it.
		/// </summary>
		private readonly List<DefaultMaterialTracker> _defaultMaterialTrackers = new(4);
		/// <summary>
		/// Collects effect controllers from both the exterior and the interior; each operational
		/// frame they receive the operating fraction and the enabled flag.
		/// </summary>
		private readonly List<EnabledEffectController> _effectControllers = new(2);

		[SerializeField]
		private StationModuleArchetypeProducer _archetypeProducer;
		public StationModuleArchetypeProducer ArchetypeProducer => _archetypeProducer;
		
		[SerializeField]
		private StationModuleConnection[] _connections;
		/// <summary>
		/// Slot i of this array pairs with slot i of the entity's StationModuleBufferElement
		/// buffer, and SyncConnections depends on that order matching.
		/// </summary>
		public IReadOnlyList<StationModuleConnection> Connections => _connections;
		/// <summary>
		/// Throws if the serialized array is empty.
		/// </summary>
		public StationModuleConnection FirstConnection => _connections[0];
		
		[SerializeField]
		private GameObject _exterior;
		public GameObject Exterior => _exterior;
		
		[SerializeField]
		private GameObject _interior;
		
		[SerializeField]
		private GameObject _buildGizmosContainer;
		
		private ModuleStatusIconController _moduleStatusUi;
		/// <summary>
		/// Reset to false at the start of each non-pending OnUpdate and set by
		/// EnsureStatusIconExists; if it is still false at the end of the frame, the icon is
		/// destroyed.
		/// </summary>
		private bool _moduleStatusUiWasUsed;
		
		/// <summary>
		/// Write-only. The value is ignored unless an interior exists and the module is
		/// operational, so a module that is pending or under construction never shows its interior.
		/// </summary>
		public bool ShowInterior
		{
			set
			{
				if (_interior && _status.GetValue() == StationModuleStatus.Operational)
					_interior.SetActive(value);
			}
		}

		/// <summary>
		/// Pending while no entity is bound, UnderConstruction while the entity has
		/// StationModuleConstructionData, and Operational otherwise.
		/// </summary>
		private FrameCache<StationModuleStatus> _status;
		public StationModuleStatus Status => _status;
		/// <summary>
		/// Holds the status seen at the end of the previous OnUpdate, which lets the code detect
		/// the frame on which construction finishes.
		/// </summary>
		private StationModuleStatus _previousFrameStatus;

		private FrameCache<bool> _isDebugModule;
		public bool IsDebugModule => _isDebugModule;
		
		private FrameCache<float> _containedHeat;
		public float ContainedHeat => _containedHeat;

		private FrameCache<float> _heatCapacity;
		public float HeatCapacity => _heatCapacity;
		
		private FrameCache<float> _generatedHeat;
		public float GeneratedHeat => _generatedHeat;
		
		private FrameCache<bool> _powered;
		public bool Powered => _powered;
				
		/// <summary>
		/// Reused by every GetResourceRateBreakdown call, so a dictionary returned earlier is
		/// cleared and overwritten by the next call.
		/// </summary>
		private readonly Dictionary<ResourceChangeCause, float> _resourceRateBreakdown = new();
		
		private FrameCache<AtmosphereData> _containedAtmosphere;
		public AtmosphereData ContainedAtmosphere => _containedAtmosphere;
		
		private FrameCache<float> _atmosphereCapacity;
		public float AtmosphereCapacity => _atmosphereCapacity;
		
		private FrameCache<bool> _sealed;
		public bool Sealed => _sealed;
		
		private FrameCache<float> _atmospherePressure;
		public float AtmospherePressure => _atmospherePressure;
		
		private FrameCache<bool> _pressurizesAtmosphere;
		public bool PressurizesAtmosphere => _pressurizesAtmosphere;
		
		private FrameCache<float> _desiredPressure;
		public float DesiredPressure => _desiredPressure;
		
		private FrameCache<AtmosphereData> _desiredGasMixRatio;
		public AtmosphereData DesiredGasMixRatio => _desiredGasMixRatio;
		
		private FrameCache<float> _generatedEnergy;
		public float GeneratedEnergy => _generatedEnergy;
		
		private FrameCache<bool> _canBeRemoved;
		public bool CanBeRemoved => _canBeRemoved;
		
		private FrameCache<bool> _enabled;
		public bool Enabled => _enabled;
		
		private FrameCache<float> _recipeOperatingFraction;
		public float RecipeOperatingFraction => _recipeOperatingFraction;
		
		private FrameCache<ResourceReceptacleElement[]> _resourceReceptacles;
		public ResourceReceptacleElement[] ResourceReceptacles => _resourceReceptacles;
		
		private FrameCache<ResourceDeliveryPromiseElement[]> _deliveryPromises;
		public ResourceDeliveryPromiseElement[] DeliveryPromises => _deliveryPromises;

		private Action _cancelConstructionAction;
		/// <summary>
		/// Set by the icon's cancel action and acted on during the next under-construction
		/// OnUpdate.
		/// </summary>
		private bool _constructionCancelClicked;

		/// <summary>
		/// Each reader is built before base.Awake runs. Every lambda returns a default when no
		/// entity is bound or the component is missing, which keeps the properties readable in the
		/// Pending state.
		/// </summary>
		protected override void Awake() 
		{
			_cancelConstructionAction = () =>
			{
				_constructionCancelClicked = true;
			};
			
            _postUpdateEcb ??= new FrameCache<EntityCommandBuffer>(() => 
	            WorldBehaviour.World.GetExistingSystemManaged<PostManagedMonoBehaviourUpdateEntityCommandBufferSystem>().CreateCommandBuffer());
			
			// Adds a DefaultMaterialTracker to every exterior renderer, inactive children
			// included, and stores that renderer's current shared material.
			if (_exterior) {
				_exterior.GetComponentsInChildren<MeshRenderer>(true).ForEach((MeshRenderer mr) => {
					var defaultMaterialTracker = mr.gameObject.AddComponent<DefaultMaterialTracker>();
					defaultMaterialTracker.Material = mr.sharedMaterial;
					defaultMaterialTracker.MeshRenderer = mr;
					_defaultMaterialTrackers.Add(defaultMaterialTracker);
				});

				_effectControllers.AddRange(_exterior.GetComponentsInChildren<EnabledEffectController>(true));
			}

			if (_interior)
				_effectControllers.AddRange(_interior.GetComponentsInChildren<EnabledEffectController>(true));

			_isDebugModule = new FrameCache<bool>(() => Entity != Entity.Null && EntityManager.HasComponent<DebugCommandData>(Entity));

			_status = new FrameCache<StationModuleStatus>(() => Entity == Entity.Null ? StationModuleStatus.Pending : 
				(EntityManager.HasComponent<StationModuleConstructionData>(Entity) ? StationModuleStatus.UnderConstruction : StationModuleStatus.Operational));

			_containedHeat = new FrameCache<float>(() => Entity == Entity.Null ? 0f : 
				(EntityManager.HasComponent<ContainedHeatData>(Entity) ? EntityManager.GetComponentData<ContainedHeatData>(Entity).Value : 0f));

			_heatCapacity = new FrameCache<float>(() => Entity == Entity.Null ? 0f : 
				(EntityManager.HasComponent<HeatCapacityData>(Entity) ? EntityManager.GetComponentData<HeatCapacityData>(Entity).Value : 0f));
			
			// Sums the heat diff amounts and divides by the fixed delta time to get a per-second
			// rate; Spread-cause entries are only logged and left out of the sum. For example,
			// diffs of 0.2 and 0.3 with a fixed step of 0.02 give (0.2+0.3)/0.02 = 25.
			_generatedHeat = new FrameCache<float>(() =>
			{
				if (Entity == Entity.Null || !EntityManager.HasComponent<ResourceDiffElement>(Entity))
					return 0f;

				var resourceDiffs = EntityManager.GetBuffer<ResourceDiffElement>(Entity);
				var generatedHeatInFixedTime = 0f;
				
				for (int i = 0; i < resourceDiffs.Length; i++) {
					ResourceDiff resourceDiff = resourceDiffs[i].Contents;
					if (resourceDiff.Resource == Resource.Heat) {
						if (resourceDiff.Reason == ResourceChangeCause.Spread)
						{
							Debug.LogWarning("Encountered a Spread-cause heat resource diff, which should never be written.");
						}
						else
						{
							generatedHeatInFixedTime += resourceDiff.Amount;
						}
					}
				}
				
				return generatedHeatInFixedTime / TimeUtil.FixedDeltaTime;
			});
			
			// Works like the heat reader, but every cause counts, Spread included.
			_generatedEnergy = new FrameCache<float>(() =>
			{
				if (Entity == Entity.Null || !EntityManager.HasComponent<ResourceDiffElement>(Entity))
					return 0f;

				var resourceDiffs = EntityManager.GetBuffer<ResourceDiffElement>(Entity);
				var generatedEnergyPerFixedTime = 0f;
				
				for (int i = 0; i < resourceDiffs.Length; i++) {
					ResourceDiff resourceDiff = resourceDiffs[i].Contents;
					if (resourceDiff.Resource == Resource.Energy) {
						generatedEnergyPerFixedTime += resourceDiff.Amount;
					}
				}
				
				return generatedEnergyPerFixedTime / TimeUtil.FixedDeltaTime;
			});
			
			// The module counts as powered unless a recipe problem reports that energy is missing
			// from the input buffer; having no entity or no problem buffer also counts as powered.
			_powered = new FrameCache<bool>(() => {
				if (Entity == Entity.Null || !EntityManager.HasComponent<RecipeProblemElement>(Entity))
					return true;
				
				DynamicBuffer<RecipeProblemElement> recipeProblems = EntityManager.GetBuffer<RecipeProblemElement>(Entity);
				for (int i = 0; i < recipeProblems.Length; i++)
				{
					RecipeProblemElement.RecipeProblem recipeProblem = recipeProblems[i].Contents;
					if (recipeProblem.Resource == Resource.Energy && recipeProblem.Reason == RecipeProblemTypes.NotEnoughResourcesInInputBuffer)
						return false;
				}
				
				return true;
			});

			_containedAtmosphere = new FrameCache<AtmosphereData>(() => Entity == Entity.Null ? new AtmosphereData() : 
				(EntityManager.HasComponent<ContainedAtmosphereData>(Entity) ? EntityManager.GetComponentData<ContainedAtmosphereData>(Entity).Value : new AtmosphereData()));

			_atmosphereCapacity = new FrameCache<float>(() => Entity == Entity.Null ? 0f : 
				(EntityManager.HasComponent<AtmosphereCapacityData>(Entity) ? EntityManager.GetComponentData<AtmosphereCapacityData>(Entity).Value : 0f));
			
			_sealed = new FrameCache<bool>(() => Entity == Entity.Null ? false : 
				(EntityManager.HasComponent<ModuleSealedData>(Entity) ? EntityManager.GetComponentData<ModuleSealedData>(Entity) : false));
			
			// Derived from the ContainedAtmosphere and AtmosphereCapacity properties rather than
			// from the entity directly, so it inherits their empty and zero fallbacks.
			_atmospherePressure = new FrameCache<float>(() => ContainedAtmosphere.CalculatePressure(AtmosphereCapacity));

			_pressurizesAtmosphere = new FrameCache<bool>(() => Entity != Entity.Null && EntityManager.HasComponent<AtmosphereDesiredPressureData>(Entity));

			_desiredPressure = new FrameCache<float>(() => Entity == Entity.Null ? 0f : 
				(EntityManager.HasComponent<AtmosphereDesiredPressureData>(Entity) ? EntityManager.GetComponentData<AtmosphereDesiredPressureData>(Entity).Value : 0f));
			
			// The fallback mix is pure oxygen: O2 is 1 and every other field keeps its default.
			_desiredGasMixRatio = new FrameCache<AtmosphereData>(() => Entity == Entity.Null ? new AtmosphereData { O2 = 1f } : 
				(EntityManager.HasComponent<AtmosphereDesiredGasMixData>(Entity) ? EntityManager.GetComponentData<AtmosphereDesiredGasMixData>(Entity).Value : new AtmosphereData { O2 = 1f }));
			
			// With no entity bound, the module reads as removable and enabled. Once an entity is
			// bound, these two components are read without a HasComponent check, so every module
			// entity must carry them.
			_canBeRemoved = new FrameCache<bool>(() => Entity == Entity.Null ? true : EntityManager.GetComponentData<ModuleCanBeRemovedData>(Entity));
			
			_enabled = new FrameCache<bool>(() => Entity == Entity.Null ? true : EntityManager.GetComponentData<EnabledData>(Entity));
			
			_recipeOperatingFraction = new FrameCache<float>(() =>
			{
				if (Entity == Entity.Null || !EntityManager.HasComponent<RecipeReportData>(Entity))
				{
					return 0f;
				}

				var recipeReport = EntityManager.GetComponentData<RecipeReportData>(Entity);
				return recipeReport.OperatingFraction;
			});

			// Copies the buffer element by element into a managed array, so callers get a snapshot
			// that does not depend on the DynamicBuffer staying valid.
			_resourceReceptacles = new FrameCache<ResourceReceptacleElement[]>(() =>
			{
				if (Entity == Entity.Null || !EntityManager.HasComponent<ResourceReceptacleElement>(Entity))
				{
					return Array.Empty<ResourceReceptacleElement>();
				}
				
				var originalArray = EntityManager.GetBuffer<ResourceReceptacleElement>(Entity);
				var returnedArray = new ResourceReceptacleElement[originalArray.Length];

				for (int i = 0; i < returnedArray.Length; ++i)
				{
					returnedArray[i] = originalArray[i];
				}

				return returnedArray;
			});

			// Takes the same kind of snapshot, this time through ToArray.
			_deliveryPromises = new FrameCache<ResourceDeliveryPromiseElement[]>(() =>
			{
				if (Entity == Entity.Null || !EntityManager.HasComponent<ResourceDeliveryPromiseElement>(Entity))
				{
					return Array.Empty<ResourceDeliveryPromiseElement>();
				}
				
				return EntityManager.GetBuffer<ResourceDeliveryPromiseElement>(Entity).ToArray();
			});
			
			base.Awake();
			
			// Links each connection back to this module so that code holding only a connection can
			// reach its owner.
			_connections?.ForEach(connection => connection.Module = this);
		}

		/// <summary>
		/// Adds up every diff for the given resource, whatever its cause, and turns the amount per
		/// fixed step into an amount per second. Returns 0 when no entity is bound or the diff
		/// buffer is missing.
		/// </summary>
		public float GetResourceRate(Resource resource) {
			if (Entity == Entity.Null || !EntityManager.HasComponent<ResourceDiffElement>(Entity))
				return 0f;
			
			var resourceDiffs = EntityManager.GetBuffer<ResourceDiffElement>(Entity);
			var generatedResourceInFixedTime = 0f;
				
			for (int i = 0; i < resourceDiffs.Length; i++) {
				ResourceDiff resourceDiff = resourceDiffs[i].Contents;
				if (resourceDiff.Resource == resource) {
					// Note: We don't treat heat differently from other resources because when measuring the heat output
					// of a module, we measure it before heat has been redistributed.
					generatedResourceInFixedTime += resourceDiff.Amount;
				}
			}
			
			return generatedResourceInFixedTime / TimeUtil.FixedDeltaTime;
		}
		
		/// <summary>
		/// Groups the per-second rates by cause, and diffs with the same cause add together. For
		/// example, two diffs of 0.1 and 0.05 with one cause and a fixed step of 0.02 give 5 + 2.5
		/// = 7.5 under that cause.
		/// </summary>
		public IReadOnlyDictionary<ResourceChangeCause, float> GetResourceRateBreakdown(Resource resource)
		{
			_resourceRateBreakdown.Clear();
			
			if (Entity == Entity.Null || !EntityManager.HasComponent<ResourceDiffElement>(Entity))
				return _resourceRateBreakdown;
			
			var resourceDiffs = EntityManager.GetBuffer<ResourceDiffElement>(Entity);
				
			for (int i = 0; i < resourceDiffs.Length; i++) {
				ResourceDiff resourceDiff = resourceDiffs[i].Contents;
				if (resourceDiff.Resource == resource) {
					if (resourceDiff.Reason == ResourceChangeCause.Spread)
					{
						Debug.LogWarning("Encountered a Spread-cause heat resource diff, which should never be written.");
					}
					else
					{
						_resourceRateBreakdown.TryGetValue(resourceDiff.Reason, out var oldValue);

						// Insert new value
						_resourceRateBreakdown[resourceDiff.Reason] = oldValue + (resourceDiff.Amount / TimeUtil.FixedDeltaTime);
					}
				}
			}
			
			return _resourceRateBreakdown;
		}

        /// <summary>
        /// Binds the object to its freshly created entity. It registers in the static map, finds
        /// the StationController of the same world (First throws if there is none), resolves the
        /// archetype producer through the archetype entity's id, applies the construction material
        /// if needed, then copies the name and transform and registers with the controller.
        /// </summary>
        public override void OnPostInstantiate() 
		{
			this._entityId = $"{Entity.Index}:{Entity.Version}";
			EntityAssociations[Entity] = this;
			
			this._stationController = FindObjectsByType<StationController>().First(sc => sc.World == WorldBehaviour.World);
			var archetypeEntity = EntityManager.GetComponentData<StationModuleData>(Entity).ArchetypeEntity;
			var moduleArchetypeData = EntityManager.GetComponentData<ModuleArchetypeData>(archetypeEntity);
			this._archetypeProducer = _stationController.GetModuleTypeForId(moduleArchetypeData.Id);

            if (Exterior && _status.GetValue() == StationModuleStatus.UnderConstruction)
				SetExteriorMaterial(_stationController.UnderConstructionMaterial);

			var data = EntityManager.GetComponentData<StationModuleData>(Entity);
			name = data.Name.ToString();

            SyncTransform();
			_stationController.RenderMode.ApplyToModule(this);
			_stationController.AddModule(Entity, this);
			// Seeded here so the first OnUpdate does not mistake an already operational module for
			// one that has just finished construction; the render mode was applied just above
			// anyway.
			_previousFrameStatus = _status;
        }

		protected override void OnUpdate() {

			base.OnUpdate();
			
			// Pending modules have no entity yet, so only their gizmos are refreshed, and the
			// status icon bookkeeping below is skipped entirely.
			var status = (StationModuleStatus)this._status;
			if (status == StationModuleStatus.Pending)
			{
				UpdateConnectionsGizmos();
				return;
			}

			_moduleStatusUiWasUsed = false;
			
			if (status == StationModuleStatus.UnderConstruction) {
				var ui = EnsureStatusIconExists();
				ui.Mode = ModuleStatusIconController.DisplayMode.UnderConstruction;
				ui.ProgressIndicatorEnabled = true;
				
				var constructionData = EntityManager.GetComponentData<StationModuleConstructionData>(Entity);

				// Progress is -1 until the start time is reached. After that it is the elapsed
				// fraction: a start of 10, an end of 30 and a presentation time of 15 give
				// (15-10)/(30-10) = 0.25.
				if (TimeUtil.PresentationTime < constructionData.ConstructionStartTime)
				{
					ui.Progress = -1f;
				}
				else
				{
					var constructionTime = constructionData.ConstructionEndTime - constructionData.ConstructionStartTime;
					var timeConstructed = TimeUtil.PresentationTime - constructionData.ConstructionStartTime;
					ui.Progress = timeConstructed / constructionTime;
				}

				var canBeRemoved = CanBeRemoved;

				// Cancellation is offered only in build mode, only when the build mode allows it,
				// and only when the module can be removed. Play mode and every other case get an
				// explanatory tooltip and no action.
				if (BuildModeController.ConstructionCancellationAllowed && 
				    canBeRemoved && 
				    _stationController.Mode == typeof(BuildModeController)) 
				{
					ui.CancelAction = _cancelConstructionAction;
					ui.ToolTip = "Module is under construction. Click to cancel.";
				}
				else if (_stationController.Mode == typeof(PlayModeController)) 
				{
					ui.CancelAction = null;
					ui.ToolTip = "Module is under construction. Construction cannot be cancelled in play mode.";
				}
				else
				{
					ui.CancelAction = null;
					ui.ToolTip = "Module is under construction. Construction cannot be cancelled because doing so would fragment the station.";
				}
				
				if (canBeRemoved && _constructionCancelClicked) {

					// The implicit conversion from the shared cache yields a buffer played back by
					// the post-update system, so the markers below are added after managed updates
					// finish.
					EntityCommandBuffer ecb = _postUpdateEcb;
					
					var connectedStationModules = EntityManager.GetBuffer<StationModuleBufferElement>(Entity);

					// Neighbours that are still under construction are tagged so their
					// construction times get re-evaluated once this module is gone.
					foreach (StationModuleBufferElement entityElement in connectedStationModules)
					{
						Entity connectedEntity = entityElement;

						if (connectedEntity == Entity.Null)
							continue;
						
						if (EntityManager.HasComponent<StationModuleConstructionData>(connectedEntity)) {
							ecb.AddComponent<ModuleConstructionTimeShouldBeEvaluatedData>(connectedEntity);
						}
					}
					
					// If construction has already started, there's nothing to refund.
					if (constructionData.ConstructionStartTime > TimeUtil.PresentationTime)
					{
						// The refund is the archetype's full price.
						_stationController.AddFunds(ArchetypeProducer.Price);
					}
					
					// Use DestroyModule here to properly unlink tunnels everywhere.
					_stationController.DestroyModule(this);
				}
			}
			
			// Runs for both under-construction and operational modules; pending modules returned
			// earlier.
			SyncConnections();
			SyncTransform();

			if (status == StationModuleStatus.Operational) {
				// On the first operational frame after construction, the render mode is applied
				// again so the module drops its under-construction look.
				if (_previousFrameStatus == StationModuleStatus.UnderConstruction) {
					_stationController.RenderMode.ApplyToModule(this);
				}

				_effectControllers.ForEach(eec => eec.SetEffectParameters(_recipeOperatingFraction.GetValue(), _enabled.GetValue()));
				
				ConfigureTooltip();
			}

			// Removes the icon when neither the construction branch nor ConfigureTooltip asked for
			// it this frame, for example once every problem has cleared.
			if (!_moduleStatusUiWasUsed && _moduleStatusUi)
			{
				Destroy(_moduleStatusUi.gameObject);
				_moduleStatusUi = null;
			}
			
			_previousFrameStatus = _status;
		}

		/// <summary>
		/// Builds one warning text and a severity for each category from the presentation problems,
		/// the enabled flag and the recipe problems. The icon is shown only if some text was
		/// written or some severity is above Hidden. The builder is created lazily, so "Warning:"
		/// appears only in front of real messages.
		/// </summary>
		private void ConfigureTooltip()
		{
			StringBuilder tooltipMessageBuilder = null;

			StringBuilder GetTooltipBuilder()
			{
				tooltipMessageBuilder ??= new StringBuilder("Warning:");
				return tooltipMessageBuilder;
			}
			
			var worstValue = ProblemSeverities.Hidden;
			
			void RecordValue(ProblemSeverities severity)
			{
				if (severity > worstValue)
				{
					worstValue = severity;
				}
			}
			
			var resourcesValue = ProblemSeverities.Hidden;
			
			void RecordResourceValue(ProblemSeverities severity)
			{
				if (severity > resourcesValue)
				{
					resourcesValue = severity;
				}
			}

			var temperatureValue = ProblemSeverities.Hidden;
			var atmosphereValue = ProblemSeverities.Hidden;
			var sealedValue = ProblemSeverities.Hidden;
			// A disabled module counts as Info in the enabled category.
			var enabledValue = _enabled.GetValue() ? ProblemSeverities.Hidden : ProblemSeverities.Info;
			
			var presentationProblems = EntityManager.GetBuffer<PresentationProblemElement>(Entity);
			for (int i = 0; i < presentationProblems.Length; i++)
			{
				var problemElement = presentationProblems[i];
				// When several problems share a category, the last element's severity overwrites
				// the earlier ones instead of keeping the worst. Problem types not listed here are
				// ignored.
				switch (problemElement.ProblemType) {
					case ProblemTypes.ModuleTooHot:
						temperatureValue = problemElement.ProblemSeverity;
						ProblemMessages.AppendTemperatureMessage(GetTooltipBuilder(), problemElement.ProblemSeverity);
						break;
					
					 case ProblemTypes.Sealed:
						sealedValue = problemElement.ProblemSeverity;
						ProblemMessages.AppendSealedMessage(GetTooltipBuilder());
						break;
					case ProblemTypes.AtmospherePressureHigh:
					case ProblemTypes.AtmospherePressureLow:
					case ProblemTypes.AtmosphereOxygenHigh:
					case ProblemTypes.AtmosphereOxygenLow:
					case ProblemTypes.AtmosphereNitrogenHigh:
					case ProblemTypes.AtmosphereCarbonDioxideHigh:
						atmosphereValue = problemElement.ProblemSeverity;
						ProblemMessages.AppendAtmosphereMessage(GetTooltipBuilder(), problemElement.ProblemType, problemElement.ProblemSeverity);
						break;
				}
			}

			// The severity was already set above; this step adds the not-enabled message to the
			// text.
			if (!_enabled.GetValue()) {
				enabledValue = ProblemSeverities.Info;
				ProblemMessages.AppendNotEnabledMessage(GetTooltipBuilder());
			}

			if (EntityManager.HasComponent<RecipeProblemElement>(Entity)) {
				DynamicBuffer<RecipeProblemElement> recipeProblems = EntityManager.GetBuffer<RecipeProblemElement>(Entity);
				for (int problemIndex = 0; problemIndex < recipeProblems.Length; ++problemIndex) {
					RecipeProblemElement recipeProblem = recipeProblems[problemIndex];
					// A message is appended for every recipe problem, even for reasons missing
					// from the switch. Such reasons leave resourcesValue unchanged, but the
					// builder is no longer null, so the icon still appears.
					ProblemMessages.AppendResourceBufferMessage(GetTooltipBuilder(), recipeProblem.Contents.Reason, recipeProblem.Contents.Resource);
					switch (recipeProblem.Contents.Reason) {
						case RecipeProblemTypes.LowSpaceInOutputBuffer:
						case RecipeProblemTypes.LowResourcesInInputBuffer:
							RecordResourceValue(ProblemSeverities.Info);
							break;
						case RecipeProblemTypes.NotEnoughSpaceInOutputBuffer:
						case RecipeProblemTypes.NotEnoughResourcesInInputBuffer:
						case RecipeProblemTypes.NotEnoughFundsToAutoRefillBuffer:
							RecordResourceValue(ProblemSeverities.Warning);
							break;
					}
				}
			}

			// Folds the five category severities into one overall maximum.
			worstValue = ProblemSeverities.Hidden;
			
			// So that the icon will be hidden if these types of problems are all info/hidden.
			RecordValue(atmosphereValue);
			RecordValue(enabledValue);
			RecordValue(temperatureValue);
			RecordValue(sealedValue);
			RecordValue(resourcesValue);

			// Any appended message shows the icon even if every severity is Hidden; the
			// empty-string fallback applies only when no message was written.
			if (tooltipMessageBuilder != null || worstValue > ProblemSeverities.Hidden)
			{
				var ui = EnsureStatusIconExists();
				ui.Mode = ModuleStatusIconController.DisplayMode.Operational;
				ui.CancelAction = null;

				ui.ToolTip = tooltipMessageBuilder?.ToString() ?? "";
				
				ui.EnabledValue = enabledValue;
				ui.TemperatureValue = temperatureValue;
				ui.AtmosphereValue = atmosphereValue;
				ui.ResourcesValue = resourcesValue;
				ui.SealedValue = sealedValue;
			}
		}

        /// <summary>
        /// The icon is instantiated without a parent, so it has to be destroyed explicitly here.
        /// </summary>
        protected override void OnDestroy()
        {
	        if (_moduleStatusUi) {
		        Destroy(_moduleStatusUi.gameObject);
	        }

            EntityAssociations.Remove(Entity);
            base.OnDestroy();

            // Stop module from being detected as a global interaction which will cause an error from it not being destroyed
            if (_stationController)
			    _stationController.RemoveModule(this);
        }
		
        /// <summary>
        /// Any mode other than play or build leaves the gizmo container as it is.
        /// </summary>
        public void OnStationModeChange(Type mode)
        {
            if (mode == typeof(PlayModeController)) {
	            if (_buildGizmosContainer) {
	                _buildGizmosContainer.SetActive(false);
	            }
            } else if (mode == typeof(BuildModeController)) {
	            if (_buildGizmosContainer) {
		            _buildGizmosContainer.SetActive(true);
	            }
            }
        }
        
        /// <summary>
        /// The hover indicator tracks only operational modules.
        /// </summary>
        protected override void OnMouseEnterWithoutUi()
        {
			if (_status.GetValue() == StationModuleStatus.Operational)
			{
				MouseOverModuleIndicator.Module = this;
			}
        }

        /// <summary>
        /// The indicator is cleared only when it still points at this module, so a module entered
        /// in the meantime keeps it.
        /// </summary>
        protected override void OnMouseExitWithoutUi()
        {
	        if (_status.GetValue() == StationModuleStatus.Operational &&
			    MouseOverModuleIndicator.Module == this)
	        {
		        MouseOverModuleIndicator.Module = null;
	        }
        }

        protected override void OnMouseDownWithoutUi() 
        {
            if (!_stationController)
				return;

			_stationController.OnModuleClicked(this);
        }
		
		public void OnConnectionClicked(StationModuleConnection connection) {
			_stationController.OnConnectionClicked(connection);
		}
		
		/// <summary>
		/// A pending module has no entity, so its presentation links are cut on both sides, the end
		/// caps are shown again and each neighbour's gizmos are refreshed. Otherwise the links are
		/// cleared on both sides in the entity buffers, and the neighbours and this module then
		/// rebuild their presentation links from those buffers.
		/// </summary>
		public void DisconnectAllConnections() {
			if (Status == StationModuleStatus.Pending) {
				foreach (StationModuleConnection connection in _connections) {
					if (connection.OtherConnection != null) {
						StationModulePresentation otherModule = connection.OtherConnection.Module;
						connection.SetEndCapsActive(true);
						connection.OtherConnection.SetEndCapsActive(true);
						connection.OtherConnection.OtherConnection = null;
						connection.OtherConnection = null;
						otherModule.UpdateConnectionsGizmos();
					}
				}
			} else {
				DynamicBuffer<StationModuleBufferElement> stationModuleBufferElements = EntityManager.GetBuffer<StationModuleBufferElement>(Entity);
				// Captured while OtherConnection is still set, because SyncConnections nulls it
				// further down.
				StationModulePresentation[] modulesToBeDisconnected = _connections.Where(c => c.OtherConnection != null).Select(c => c.OtherConnection.Module).ToArray();
				for (int elementIndex = 0; elementIndex < stationModuleBufferElements.Length; ++elementIndex)
				{
					Entity entity = stationModuleBufferElements[elementIndex];
					if (entity == Entity.Null)
						continue;
					
					DynamicBuffer<StationModuleBufferElement> otherConnectedEntities = EntityManager.GetBuffer<StationModuleBufferElement>(entity);
					for (int connectingModuleIndex = 0; connectingModuleIndex < otherConnectedEntities.Length; ++connectingModuleIndex) {
						// Every slot in the neighbour that points back at this entity is nulled;
						// the buffer keeps its length, so the slot order stays aligned with that
						// neighbour's connections.
						if (otherConnectedEntities[connectingModuleIndex] == Entity) {
							otherConnectedEntities[connectingModuleIndex] = Entity.Null;
						}
					}

					stationModuleBufferElements[elementIndex] = Entity.Null;
				}
				modulesToBeDisconnected.ForEach(n => n.SyncConnections());
				SyncConnections();
			}
		}

        /// <summary>
        /// The end cap is hidden only when the connection joins an operational neighbour that has
        /// an interior; every other connection stays capped.
        /// </summary>
        public void UpdateConnectionsGizmos()
        {
	        foreach (StationModuleConnection connection in _connections)
	        {
		        connection.gameObject.SetActive(BuildModeController.ShouldBuildGizmoBeActive(connection));
		        connection.SetEndCapsActive(!(connection.OtherConnection != null &&
		                                      connection.OtherConnection.Module.Status == StationModuleStatus.Operational &&
		                                      connection.OtherConnection.Module._interior));
	        }
        }

        /// <summary>
        /// Returns early if this Unity object has been destroyed. A null material restores each
        /// renderer's original material, and the shadow mode is applied in both cases.
        /// </summary>
        public void SetExteriorMaterial(Material material, ShadowCastingMode shadowCastingMode = ShadowCastingMode.On) {
	        if (!this)
		        return;
	        
	        _defaultMaterialTrackers.ForEach(defaultMaterialTracker =>
	        {
		        var meshRenderer = defaultMaterialTracker.MeshRenderer;
		        meshRenderer.shadowCastingMode = shadowCastingMode;
		        if (material == null)
		        {
			        meshRenderer.sharedMaterial = defaultMaterialTracker.Material;
		        }
		        else
		        {
			        meshRenderer.sharedMaterial = material;
		        }
	        });
        }

		/// <summary>
		/// Rebuilds OtherConnection from the entity buffer, slot by slot. For a neighbour entity it
		/// finds where this entity sits in the neighbour's buffer and takes the neighbour's
		/// connection at that index: if this entity is slot 2 there, the link goes to the
		/// neighbour's _connections[2]. An empty slot keeps an existing link to a pending module.
		/// </summary>
		private void SyncConnections() {
			var connectionsToEntities = EntityManager.GetBuffer<StationModuleBufferElement>(Entity);

			for (int i = 0; i < connectionsToEntities.Length; i++) {
				StationModuleBufferElement connectionToEntity = connectionsToEntities[i];
				Entity otherEntity = connectionToEntity.Value;

				if (otherEntity == Entity.Null)
				{
					var connection = _connections[i];
					
					// Can be null while the entity is in the process of being destroyed, or while a new
					// module is being spawned in a pending state.
					if (!connection || !connection.OtherConnection ||
					    connection.OtherConnection.Module.Status != StationModuleStatus.Pending)
					{
						_connections[i].OtherConnection = null;
					}
				}
				else 
				{
					var otherConnectionsToEntities = EntityManager.GetBuffer<StationModuleBufferElement>(otherEntity);
					var indexOfConnectionInTargetSharedBuffer = otherConnectionsToEntities.IndexOf(Entity);
					_connections[i].OtherConnection = EntityAssociations[otherEntity]._connections[indexOfConnectionInTargetSharedBuffer];
				}
			}
			UpdateConnectionsGizmos();
		}
		
		/// <summary>
		/// Copies the entity's position and rotation into the local transform, but only when either
		/// one differs.
		/// </summary>
		private void SyncTransform() {
			var transformData = EntityManager.GetComponentData<TransformData>(Entity);
			var thisTransform = transform;

			// If localPosition is the same, the rest will probably be too, so we can save a few calculations we don't
			// need to make in the 60% case.
			if (!thisTransform.localPosition.Equals(transformData.Position) ||
			    !thisTransform.localRotation.Equals(transformData.Rotation))
			{
				thisTransform.localPosition = transformData.Position;
				thisTransform.localRotation = transformData.Rotation;

				// Physics.SyncTransforms is not called when simulation mode is set to Script.
				if (Physics.simulationMode == SimulationMode.Script)
				{
					// Running a simulation step of Single.Epsilon advances the physics scene by a
					// negligible amount while still applying the moved transform.
					Physics.Simulate(Single.Epsilon);
				}
			}
		}

        /// <summary>
        /// Renames both the GameObject and the entity's StationModuleData name.
        /// </summary>
        public void SetName(string newName) 
		{
			name = newName;

			var data = EntityManager.GetComponentData<StationModuleData>(Entity);
			data.Name = newName;
			EntityManager.SetComponentData(Entity, data);
		}

        /// <summary>
        /// Overwrites the entity's DebugCommandData with the command text stored as a
        /// FixedString128Bytes.
        /// </summary>
        public void SetDebugCommand(string command) {
			EntityManager.SetComponentData(Entity, new DebugCommandData {
                Value = new FixedString128Bytes(command)
            });
        }
		
		/// <summary>
		/// Marks the icon as used this frame. The icon is created from the controller's prefab only
		/// once, anchored to this transform, and reused on later frames.
		/// </summary>
		private ModuleStatusIconController EnsureStatusIconExists() {
			_moduleStatusUiWasUsed = true;
			if (!_moduleStatusUi) 
			{
				_moduleStatusUi = Instantiate(_stationController.ModuleStatusUiPrefab);
				_moduleStatusUi.name = name + " status icon";
				_moduleStatusUi.Anchor = transform;
			}

			return _moduleStatusUi;
		}

        /// <summary>
        /// OnPostInstantiate overwrites this value with the controller it finds for the world.
        /// </summary>
        public void SetStationController(StationController sc) => this._stationController = sc;

		/// <summary>
		/// Throws KeyNotFoundException for an entity that has no registered presentation.
		/// </summary>
		public static StationModulePresentation GetStationModulePresentationForEntity(Entity entity) => EntityAssociations[entity];
	}
}
