// The scenes that the game loads by name, as the lists of objects and MonoBehaviours they held, with the scene data no code can infer.
using System.Collections.Generic;
using System.Linq;
using Dorredor.DOTS.MonoBehaviours;
using UnityEngine;
using UnityEngine.StandIn;

namespace SimSpaceStation.Player
{
    public static class Scenes
    {
        public const string First = "StartMenu";

        /// <summary>The Resources folder of the assets Unity's player settings preload at start (their OnEnable registers them).</summary>
        public const string Preloaded = "Preloaded";

        /// <summary>
        /// The simulation systems on the WorldBehaviour (their "...Reference" assets), in the order each fixed step runs them: the
        /// order of tests/SimSpaceStation.Tests/TestWorld.cs: resets, capacities and solar, piping, recipes, atmosphere, heat, deliveries.
        /// </summary>
        public static readonly string[] SimulationSystems = References(
            "FundsSingletonSystem ResourceDeliveryConfigurationSystem StationInfoSystem",
            "ResourceDiffResetSystem AdvertisedRateResetSystem HeatDiffResetSystem RecipeProblemResetSystem",
            "ResourceReceptacleCapacitySystem HeatCapacitySystem SolarEnergyGenerationSystem MoveResourcesSystem ResourceStorageSystem",
            "BatteryChargeSystem WasteEnergyToHeatSystem GenericEnergyDrainSystem SimpleScienceSystem HydroponicsSystem",
            "ElectrolysisSystem DebugSystem AtmosphereEqualizeSystem AtmosphereLeakSystem AtmospherePressurizationSystem",
            "AtmosphereProblemSystem HeatInitialDiffSystem PassiveHeatRadiatorSystem SpreadHeatSystem ApplyHeatDiffSystem TemperatureSystem",
            "ResourceAutoRefillSystem ResourcePromiseCollectorSystem CalculateNextDeliveryPriceSystem FillNextResourceDeliverySystem",
            "FillNextResourceDeliveryAfterUiCallbacksButBeforeUiChangesSystem LaunchResourceDeliverySystem");

        /// <summary>The presentation systems, run once a frame even while the simulation is paused: loading, construction, overviews, saving.</summary>
        public static readonly string[] PresentationSystems = References(
            "StationUnpackingSystem StationModuleEntityConnectionsSystem ModuleConstructionTimeEvaluationSystem",
            "ModuleConstructionCompletionSystem ModuleRemovableEvaluationSystem ProblemPresentationSystem",
            "EnergyOverviewPresentationSystem HeatOverviewPresentationSystem StationPackagingSystem");

        /// <summary>Where a scene keeps a field's (or a handler's) widget inside the object of another field of the same component: a row, a bar's parent.</summary>
        public static readonly Dictionary<string, string> Inside = new Dictionary<string, string>
        {
            ["_inputField"] = "_debugRow", ["OnSubmitDebugCommandClicked"] = "_debugRow", ["ProgressBar"] = "Row", ["_atmospherePressureDisplay"] = "_atmosphereRow",
            ["_mixSlider"] = "_pressurizationRow", ["_mixLabel"] = "_pressurizationRow", ["_desiredPressureSlider"] = "_pressurizationRow",
            ["_desiredPressureLabel"] = "_pressurizationRow", ["_storedResourcesContainer"] = "_storedResourcesRow",
            ["_filledBar"] = "_barParent", ["_overFilledBar"] = "_barParent", ["_cancelButton"] = "_constructionCircle",
            ["_progressBar"] = "_constructionCircle", ["_warningIcon"] = "_operationalCapsule",
        };

        /// <summary>Widgets bound to a handler that their names don't tell: field → handler.</summary>
        public static readonly Dictionary<string, string> Bindings = new Dictionary<string, string>
        {
            ["_refillButton10"] = "OnFillIncrementallyButtonPressed", ["_refillButton100"] = "OnFillToCapacityButtonPressed",
        };

        public static readonly IReadOnlyList<SceneObject> StartMenu = new[]
        {
            new SceneObject("Main Camera", "Camera"),
            new SceneObject("EventSystem", "EventSystem"),
            new SceneObject("Analytics", "AnalyticsManager"),
            new SceneObject("Analytics/Consent Panel", "Canvas", "ConfirmAnalyticsConsentController") { Active = false },
            new SceneObject("Analytics/Consent Panel/Consent", "Toggle"),
            new SceneObject("Analytics/Consent Panel/Remove Data", "Toggle"),
            new SceneObject("Start Menu", "Canvas", "StartMenuController"),
            new SceneObject("Start Menu/Settings Canvas", "Canvas", "SettingsController") { Active = false },
            CameraRotationSlider("Start Menu/Settings Canvas"),
        };

        public static readonly IReadOnlyList<SceneObject> Game = new[]
        {
            new SceneObject("Main Camera", "Camera", "OrbitCamera"),
            new SceneObject("UI Camera", "Camera", "StaticUiCameraReference"),
            new SceneObject("EventSystem", "EventSystem"),
            new SceneObject("Station", "WorldBehaviour", "StationController", "SaveGameController")
            {
                Values =
                {
                    ["_moduleTypes"] = "ModuleTypes",
                    ["_systemReferences"] = Systems(SimulationSystems),
                    ["_presentationSystemReferences"] = Systems(PresentationSystems),
                    ["_displayTimeScale"] = 60f,
                },
            },
            new SceneObject("HUD", "Canvas", "AssignStaticUiCameraToCanvas", "MainUiController", "LockCameraOver"),
            new SceneObject("HUD/Menu Canvas", "Canvas", "MenuController") { Active = false },
            new SceneObject("HUD/Help Canvas", "Canvas", "HelpController") { Active = false },
            new SceneObject("HUD/Settings Canvas", "Canvas", "SettingsController") { Active = false },
            CameraRotationSlider("HUD/Settings Canvas"),
            new SceneObject("HUD/Station Name", "TMP_InputField", "CaretRaycastTargetDisabler", "LockCameraWhileSelected") { Values = { ["_text"] = "L1 Station" } },
            new SceneObject("HUD/Play Mode", "PlayModeController"),
            new SceneObject("HUD/Play Mode/Pause", "Toggle"),
            new SceneObject("HUD/Play Mode/Sim X1", "Toggle") { Values = { ["_isOn"] = true } },
            new SceneObject("HUD/Build Mode", "BuildModeController", "ConstructionState", "ContextMenuState", "MoveState")
            {
                Disabled = new[] { "ConstructionState", "ContextMenuState", "MoveState" },
                Values = { ["_initialModuleType"] = "ModuleTypes/Corridor" },
            },
            new SceneObject("HUD/Visualization", "ModuleVisualizationMenuController"),
            new SceneObject("HUD/Deliveries", "DeliveryUIController"),
            new SceneObject("HUD/Deliveries/Next Delivery Item Parent", "VerticalLayoutGroup"),
            new SceneObject("HUD/Deliveries/Next Delivery Item Parent/Next Delivery Empty Space", "NextDeliveryEmptySpaceController"),
            new SceneObject("HUD/Energy", "EnergyMenuController", "PopoutOver"),
            new SceneObject("HUD/Energy/Energy Details Parent", "PopoutOverShowHide") { Active = false },
            new SceneObject("HUD/Heat", "HeatMenuController", "PopoutOver"),
            new SceneObject("HUD/Heat/Heat Details Parent", "PopoutOverShowHide") { Active = false },
            new SceneObject("Play Context Menu", "Canvas", "PlayContextMenuController")
            {
                Active = false,
                Values = { ["_n2Label"] = "N2", ["_o2Label"] = "O2", ["_co2Label"] = "CO2", ["_waterVaporLabel"] = "H2O" },
            },
            new SceneObject("Play Context Menu/Menu Panel", "MatchHeight"),
            new SceneObject("Play Context Menu/Atmosphere Row/Atmosphere Mix Bar", "UiFractionBar", "MixedResourceFractionBar"),
            new SceneObject("Play Context Menu/Replenish", "Button", "ReplenishResourceButton") { Active = false },
            new SceneObject("Construction Menu", "Canvas", "ConstructionMenuController") { Active = false },
            new SceneObject("Construction Menu/Rotation", "Slider") { Values = { ["_maxValue"] = 360f } },
            new SceneObject("Build Context Menu", "Canvas", "BuildContextMenuController") { Active = false },
            new SceneObject("Move Menu", "Canvas", "MoveMenuController") { Active = false },
            new SceneObject("Move Menu/Rotation", "Slider") { Values = { ["_maxValue"] = 360f } },
            new SceneObject("Tool Tip", "Canvas", "ToolTip"),
            new SceneObject("Mouse Over", "Canvas", "UiAnchor", "MouseOverModuleIndicator", "UiLine"),
        };

        /// <summary>A canned scene: the game scene with its save loader disabled (it loads nothing), with a CannedSceneStarter and the given modules.</summary>
        public static IReadOnlyList<SceneObject> Canned(params (string ModuleType, Vector3 Position)[] modules) =>
            Game.Select(o => o.Path != "Station" ? o : new SceneObject(o.Path, "WorldBehaviour", "StationController", "SaveGameController", "CannedSceneStarter")
                { Values = o.Values, Disabled = new[] { "SaveGameController" } })
                .Concat(modules.Select((m, i) => new SceneObject($"Canned {i}", "CannedStationModule")
                {
                    Position = m.Position,
                    Values = { ["_archetypeProducer"] = "ModuleTypes/" + m.ModuleType },
                }))
                .ToList();

        /// <summary>The canned scene the Player offers as "Canned": a docking port, a corridor and a lab.</summary>
        public static readonly IReadOnlyList<SceneObject> CannedDemo =
            Canned(("DockingPort", Vector3.zero), ("Corridor", new Vector3(0f, 0f, 1.5f)), ("Lab", new Vector3(0f, 0f, 3.5f)));

        public static void Register()
        {
            Engine.RegisterScene(First, () => SceneSetup.Build(StartMenu));
            Engine.RegisterScene("EmptyScene", () => SceneSetup.Build(Game));
            Engine.RegisterScene("Canned", () => SceneSetup.Build(CannedDemo));
        }

        /// <summary>The settings' camera rotation sensitivity slider, with the range the scene gives it.</summary>
        private static SceneObject CameraRotationSlider(string canvas) =>
            new SceneObject(canvas + "/Camera Rotation", "Slider") { Values = { ["_minValue"] = 0.1f, ["_maxValue"] = 5f } };

        private static string[] References(params string[] lines) =>
            string.Join(" ", lines).Split(' ').Select(name => name + "Reference").ToArray();

        private static SystemTypeReference[] Systems(string[] names) =>
            names.Select(name => (SystemTypeReference)ScriptableObject.CreateInstance(SceneSetup.FindType(name, typeof(SystemTypeReference)))).ToArray();
    }
}
