/*
 * Drives the whole player program through text commands (click, hover, drag, scroll, slide,
 * frames) and asserts on the rendered screen text and on live objects such as OrbitCamera. The
 * tests cover metric views, interiors, the overview panels, hover marking, help, settings, camera
 * input, analytics consent and HUD wiring. Each test gets its own temporary data directory through
 * SIMSPACESTATION_DATA, and Dispose resets the shared Engine and the static camera setting. Play
 * starts the default station lazily, so tests that need the start screen call _player.Start
 * themselves first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Cameras;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using PlayerProgram = SimSpaceStation.Player.Player;
using Screen = SimSpaceStation.Player.Screen;

namespace SimSpaceStation.Tests
{
    public sealed class MenusTests : IDisposable
    {
        /// <summary>
        /// A fresh temporary directory for each test instance, deleted with its contents in
        /// Dispose.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("simspacestation-menus").FullName;
        /// <summary>
        /// The player writes to a StringWriter that these tests never read; they read the log
        /// through TakeLog and the screen through Screen.Text instead.
        /// </summary>
        private readonly PlayerProgram _player = new PlayerProgram(new StringWriter());

        public MenusTests()
        {
            // The data variable is set first, and then the private static _saveDirectory is
            // cleared by reflection, so no value kept from an earlier test in the same process
            // stays in place.
            Environment.SetEnvironmentVariable("SIMSPACESTATION_DATA", _data);
            typeof(SaveFileUtils).GetField("_saveDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            // The sensitivity is static and the sensitivity test sets it to 2.5, so it is put back
            // to 1 before the engine is reset.
            SettingsController.CameraRotationSensitivity = 1f;
            Engine.Reset();
            Directory.Delete(_data, true);
        }

        [Fact]
        public void MetricTogglesRecolourTheModulesByTheirMetric()
        {
            // Each metric paints the modules with a look named after it plus a bucket "n of 4"; a
            // module with nothing to show for a metric, here the battery under atmosphere
            // pressure, shows "no data" instead.
            var screen = Play("click Contained Heat Metric");
            Assert.Contains("toggle Contained Heat Metric [x]", screen);
            Assert.Contains("toggle No Metric [ ]", screen);
            Assert.Matches(@"Hub \[.*look ContainedHeat - 1 of 4\n", screen);
            screen = Play("click Atmosphere Pressure Visualization");
            Assert.Matches(@"Lab \[.*look AtmospherePressure - 2 of 4\n", screen);
            Assert.Matches(@"Battery \[.*look AtmospherePressure - no data\n", screen);
            Assert.Matches(@"Solar Array \[.*look EnergyGeneration - 3 of 4\n", Play("click Energy Generation Metric"));
            Assert.Matches(@"Radiator \[.*look HeatGeneration - 2 of 4\n", Play("click Heat Generation Metric"));
            Assert.Matches(@"Lab \[.*look Powered - 4 of 4\n", Play("click Powered Visualization"));
            // No Metric removes every look from the screen.
            Assert.DoesNotContain(" look ", Play("click No Metric"));
            Assert.Empty(Engine.Exceptions);

            // A module short of water but not of energy is still powered.
            Engine.RegisterScene("Dry", () => SimSpaceStation.Player.SceneSetup.Build(SimSpaceStation.Player.Scenes.Canned(("DockingPort", Vector3.zero),
                ("Corridor", new Vector3(0f, 0f, 1.5f)), ("Electrolysis", new Vector3(0f, 0f, 3.5f)), ("Solar", new Vector3(0f, 0f, 5.5f)))));
            // Registering a scene by name lets "load Dry" swap out the default station; the regex
            // accepts any numbered module that shows nonzero energy and the top Powered bucket.
            Assert.Matches(@"Module-\d+ \[.*Energy [1-9].*look Powered - 4 of 4\n", Play("load Dry", "seconds 2", "click Powered Visualization"));
        }

        [Fact]
        public void ShowInteriorShowsThemInTheDefaultViewOnly()
        {
            // Interiors show only while no metric is active: a metric hides them, No Metric brings
            // them back, and a second Show Interior click turns them off.
            Play("click Show Interior");
            Assert.Contains("Show interiors: True", _player.TakeLog());
            Assert.True(LabInterior.activeSelf);
            Play("click Contained Heat Metric");
            Assert.False(LabInterior.activeSelf);
            Play("click No Metric");
            Assert.True(LabInterior.activeSelf);
            Play("click Show Interior");
            Assert.False(LabInterior.activeSelf);
        }

        [Fact]
        public void EnergyAndHeatOverviewsListEachModuleAndFocusTheCameraOnIt()
        {
            Assert.DoesNotContain("Module Name Display", Play());
            var energy = Play("hover HUD/Energy");
            // The energy list shows one line per module and source with a signed rate; +4 from the
            // solar array and -1 from the lab add up to the +3.0 total.
            Assert.Contains("Module Name Display: Solar Array\n    Description Display: \t+4.000 from GeneratedSolar", energy);
            Assert.Contains("Module Name Display: Lab\n    Description Display: \t-1.000 from Operating", energy);
            Assert.Contains("Energy Display: +3.0", energy);
            Play("unhover");
            var heat = Play("hover HUD/Heat");
            // The heat list draws only on heat changes, so the solar generation entry does not
            // appear in it.
            Assert.DoesNotContain("GeneratedSolar", heat);
            Assert.Contains("Module Name Display: Radiator\n    Description Display: \t-2.000 from Radiated", heat);
            // Clicking the first list element moves the camera focus onto that module's position
            // and sets the distance to 10.
            Play("click HUD/Heat/Module List Element Prefab(Clone)");
            Assert.Equal(new Vector3(2.5f, 0f, 1.5f), OrbitCamera.Instance.FocusPoint);
            Assert.Equal(10f, OrbitCamera.Instance.Distance);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void MouseOverIndicatorMarksTheHoveredModule()
        {
            Assert.DoesNotContain("== Mouse Over", Play());
            var screen = Play("hover Hub");
            Assert.Contains("== Mouse Over", screen);
            // Hovering adds the mouse-over material on top of the blank look; moving the hover to
            // the lab takes it off the hub, and unhover clears every look.
            Assert.Matches(@"Hub \[.*look Blank \+ Mouse Over Material\n", screen);
            screen = Play("hover Lab");
            Assert.Matches(@"Lab \[.*look Blank \+ Mouse Over Material\n", screen);
            Assert.DoesNotMatch(@"Hub \[.*look", screen);
            screen = Play("unhover");
            Assert.DoesNotContain("== Mouse Over", screen);
            Assert.DoesNotContain(" look ", screen);
        }

        [Fact]
        public void HelpOpensOverTheHudAndHoldsTheCamera()
        {
            Assert.Contains("  [Help Canvas]\n    button Back", Play("click Help"));
            var angle = OrbitCamera.Instance.Angles.x;
            // While the help canvas is open a drag leaves the camera angle unchanged; after Back
            // the same drag of 10 turns it by 10.
            Play("unhover", "drag 10 0");
            Assert.Equal(angle, OrbitCamera.Instance.Angles.x);
            Assert.DoesNotContain("[Help Canvas]", Play("click Back"));
            Play("unhover", "drag 10 0");
            Assert.Equal(angle + 10f, OrbitCamera.Instance.Angles.x);
        }

        [Fact]
        public void CameraRotationSensitivityIsKeptAndScalesRotation()
        {
            _player.Start();
            _player.Run("click Settings");
            // The slider is set on the start screen before any station runs; Play then starts the
            // game, and its Settings panel still reads 2.5.
            _player.Run("slide Camera Rotation = 2.5");
            Assert.Contains("slider Camera Rotation = 2.5\n    Camera Rotation Value Display: 2.5", Screen.Text());
            Assert.Contains("slider Camera Rotation = 2.5", Play("click Settings"));
            var angle = OrbitCamera.Instance.Angles.x;
            Play("click Back", "unhover", "drag 10 0");
            // A drag of 10 scaled by the sensitivity of 2.5 turns the camera by 25.
            Assert.Equal(angle + 25f, OrbitCamera.Instance.Angles.x);
            Engine.Reset();
            // The value outlives Engine.Reset because it is read back from PlayerPrefs under
            // CameraRotationSensitivity.
            Assert.Equal(2.5f, PlayerPrefs.GetFloat("CameraRotationSensitivity"));
        }

        [Fact]
        public void OrbitCameraRotatesZoomsAndPansUnlessOverUiOrInAField()
        {
            Play();
            var camera = OrbitCamera.Instance;
            var (angle, distance, focus) = (camera.Angles.x, camera.Distance, camera.FocusPoint);
            // Dragging 10 adds 10 to the angle, a scroll of 0.1 shortens the distance by a tenth,
            // and holding Pan at (1, 0) over the following frames moves the focus by the square
            // root of the new distance.
            Play("unhover", "drag 10 0", "scroll 0.1", "action Pan = 1 0", "frames 59", "action Pan =");
            Assert.Equal(angle + 10f, camera.Angles.x);
            Assert.Equal(distance * 0.9f, camera.Distance, 3);
            Assert.Equal(Mathf.Sqrt(camera.Distance), Vector3.Distance(focus, camera.FocusPoint), 2);
            // Over the HUD, drag and scroll are ignored; clicking the Station Name field keeps
            // input in the field, so the drag after unhover still does nothing.
            Play("hover HUD", "drag 10 0", "scroll 0.1", "click Station Name", "unhover", "drag 10 0");
            Assert.Equal(angle + 10f, camera.Angles.x);
            Assert.Equal(distance * 0.9f, camera.Distance, 3);
            // Clicking a module leaves the field, so the next drag turns the camera again, to 20
            // past the starting angle.
            Play("click Hub", "drag 10 0");
            Assert.Equal(angle + 20f, camera.Angles.x);
        }

        [Fact]
        public void AnalyticsConsentIsRecordedAndStartsDataCollection()
        {
            // The first start shows the consent panel, and confirming data removal logs a deletion
            // request before collection starts.
            _player.Start();
            Assert.Contains("== Consent Panel", Screen.Text());
            _player.Run("click Consent");
            _player.Run("click Remove Data");
            _player.Run("click Confirm");
            Assert.DoesNotContain("Consent Panel", Screen.Text());
            Assert.Equal(new[] { "Analytics: RequestDataDeletion", "Analytics: StartDataCollection" }, AnalyticsCalls());
            // A second start in the same data directory skips the panel and only starts
            // collection, which shows the consent was recorded; quitting then flushes.
            _player.Start();
            Assert.DoesNotContain("Consent Panel", Screen.Text());
            Assert.Equal(new[] { "Analytics: StartDataCollection" }, AnalyticsCalls());
            _player.Run("quit");
            Assert.Equal(new[] { "Analytics: Flush" }, AnalyticsCalls());
        }

        [Fact]
        public void HudCanvasShowsThroughTheUiCamera()
        {
            Play();
            Assert.Same(PlayerProgram.Find("UI Camera").GetComponent<Camera>(), PlayerProgram.Find("HUD").GetComponent<Canvas>().worldCamera);
        }

        [Fact]
        public void StationNameCaretLetsThePointerThrough()
        {
            Play();
            // The caret object inside the Station Name field is expected to have raycastTarget
            // off.
            Assert.False(PlayerProgram.Find("Station Name").GetComponentInChildren<TMP_SelectionCaret>().raycastTarget);
        }

        /// <summary>
        /// Takes the player log and keeps only the Analytics lines; the analytics test expects each
        /// call to return only what was logged since the previous take.
        /// </summary>
        private string[] AnalyticsCalls() => _player.TakeLog().Split(Environment.NewLine).Where(l => l.StartsWith("Analytics: ")).ToArray();

        /// <summary>
        /// Single throws unless exactly one object named Interior sits under a parent named Lab.
        /// </summary>
        private static GameObject LabInterior => Engine.AllObjects().Single(o => o.name == "Interior" && o.transform.parent.name == "Lab");

        /// <summary>Starts the game with the default station (once), runs the commands and returns the screen.</summary>
        private string Play(params string[] commands)
        {
            // A null OrbitCamera.Instance means no station is running yet, so the start sequence
            // (Start, click Start, ten frames) runs only on the first call in a test.
            if (OrbitCamera.Instance == null)
            {
                _player.Start();
                _player.Run("click Start");
                _player.Run("frames 10");
            }
            foreach (var command in commands)
            {
                _player.Run(command);
            }
            return Screen.Text();
        }
    }
}
