/*
 * The whole player program is driven through text commands such as click, type, frames, seconds,
 * hold, release and load, and the tests check the text dump Screen.Text gives of the scene. The
 * constructor points SIMSPACESTATION_DATA at a new temporary folder, clears the save directory
 * SaveFileUtils holds in a static field, and starts the player, so the first screen shows no save
 * to load. Dispose resets the engine and deletes the folder. It then fails the test if the engine
 * recorded any exception during the run, even when the test's own assertions passed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation;
using SimSpaceStation.Player;
using UnityEngine.StandIn;
using Xunit;
using PlayerProgram = SimSpaceStation.Player.Player;

namespace SimSpaceStation.Tests
{
    public sealed class BuildModeTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("simspacestation-build").FullName;
        private readonly PlayerProgram _player = new PlayerProgram(TextWriter.Null);

        public BuildModeTests()
        {
            Environment.SetEnvironmentVariable("SIMSPACESTATION_DATA", _data);
            // The private static field is set back to null through reflection after the variable
            // changes, so a directory held from an earlier test in the same process is dropped.
            typeof(SaveFileUtils).GetField("_saveDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            _player.Start();
        }

        public void Dispose()
        {
            // The count is read before Engine.Reset and asserted only after the folder is deleted,
            // so cleanup happens even when the run threw.
            var exceptions = Engine.Exceptions.Count;
            Engine.Reset();
            Directory.Delete(_data, true);
            Assert.Equal(0, exceptions);
        }

        [Fact]
        public void ConstructsAModuleAtAFreeConnectionThatBecomesOperationalInPlay()
        {
            var build = Run("click Start", "frames 10", "click Build");
            var planned = Run("click Radiator/Front", "click Build Button - Battery", "type Rotation Input = 90");
            var built = Run("click Confirm Build");
            // Rotation is read from the new module's transform right after confirming. The 90
            // typed into the rotation input is expected as a z angle, to within one degree.
            var rotation = UnityEngine.Object.FindObjectsByType<StationModulePresentation>().Single(m => m.name.StartsWith("Module-")).transform.eulerAngles;
            var building = Run("click Sim X1", "seconds 1");
            var played = Run("seconds 5");

            Assert.Contains("[No State Canvas]", build);
            Assert.Contains("Radiator [Operational] at (0, 0, 5.5) gizmos Front", build);
            Assert.Contains("Pending Module [Pending] at (0, 0, 7.5)", planned);
            Assert.Contains("Funds Display: 9850", built);
            Assert.Matches(@"Module-\d+ \[UnderConstruction\] at \(0, 0, 7.5\)", built);
            Assert.Equal(90f, rotation.z, 1f);
            // One second at X1 puts the construction status icon at 0.2, and five more seconds
            // make the module operational.
            Assert.Matches(@"== Module-\d+ status icon progress 0.2\n", building);
            Assert.DoesNotContain("[No State Canvas]", played);
            Assert.Matches(@"Module-\d+ \[Operational\] at \(0, 0, 7.5\)", played);
            // The new module now sits on the radiator's front connection, and the radiator's
            // Decommission button is expected to be disabled.
            Assert.Contains("button Decommission (not interactable)", Run("click Build", "click Radiator"));
        }

        [Fact]
        public void MovesAModuleToAnotherFreeConnection()
        {
            Run("click Start", "frames 10", "click Build");
            // Typing 1e20 into the rotation input is expected to show the slider at 360, its top.
            var moving = Run("click Radiator", "click Move", "click Lab/Front", "type Move Menu/Rotation Input = 1e20");
            var moved = Run("click Move Menu/Confirm");

            Assert.Contains("Pending Module [Pending] at (4.5, 0, 1.5)", moving);
            Assert.Contains("slider Rotation = 360", moving);
            // The radiator now shows a Back gizmo at its new place, and the solar array at z 3.5
            // shows a Front gizmo again where the radiator had been.
            Assert.Contains("Radiator [Operational] at (4.5, 0, 1.5) gizmos Back", moved);
            Assert.Contains("Solar Array [Operational] at (0, 0, 3.5) gizmos Front", moved);
            Assert.DoesNotContain("Move Menu", moved);
        }

        [Fact]
        public void RenamesAModuleFromItsContextMenu()
        {
            Run("click Start", "frames 10", "click Build");
            // Pointer Exit is expected both to keep the typed name and to close the build context
            // menu.
            var renamed = Run("click Radiator", "type Module Name = Cooler", "click Pointer Exit");

            Assert.Contains("Cooler [Operational] at (0, 0, 5.5)", renamed);
            Assert.DoesNotContain("Build Context Menu", renamed);
        }

        [Fact]
        public void DecommissionsOnlyAModuleWhoseRemovalKeepsTheStationWhole()
        {
            Run("click Start", "frames 10", "click Build");
            // The hub's Decommission is disabled. Removing the radiator leaves five modules, funds
            // at 10000 and a Front gizmo on the solar array.
            var hub = Run("click Hub");
            var removed = Run("click Pointer Exit", "click Radiator", "click Decommission");

            Assert.Contains("button Decommission (not interactable)", hub);
            Assert.Contains("Module Count Display: 5", removed);
            Assert.Contains("Funds Display: 10000", removed);
            Assert.Contains("Solar Array [Operational] at (0, 0, 3.5) gizmos Front", removed);
            Assert.DoesNotContain("Radiator", removed);
        }

        [Fact]
        public void SavesFromTheMenuAndLoadsFromTheStartMenu()
        {
            // Captured before any command: with an empty data folder the Load button is not
            // interactable.
            var first = Screen.Text();
            Run("click Start", "type Station Name = Orbit One", "click Build", "click Radiator", "type Module Name = Cooler", "click Pointer Exit");
            Run("click Sim X1", "click Hub", "click Sealed");
            var saved = Run("click Sim X1", "seconds 3.5", "click Pause", "click HUD/Menu", "click Save");
            // Runs one frame per spin until Load becomes interactable, for at most ten seconds.
            // SpinUntil's result is not used, so an unfinished save shows up in the checks on the
            // loaded scene instead.
            SpinWait.SpinUntil(() => !Run("frames 1").Contains("button Load (not interactable)"), TimeSpan.FromSeconds(10));
            var menu = Run("click Main Menu");
            var loaded = Run("click Load", "frames 1");

            Assert.Contains("button Load (not interactable)", first);
            // Carriage returns are removed so that an enabled Load button, whose line ends right
            // after its label, matches the same way on every platform.
            Assert.Contains("button Load\n", menu.Replace("\r", ""));
            Assert.Contains("Cooler [Operational] at (0, 0, 5.5)", loaded);
            Assert.Matches(@"Hub \[Operational\] at \([^)]*\) sealed", loaded);
            // Each of these lines must read the same before saving and after loading. Line picks
            // the single screen line starting with the text, so a label shown twice would throw.
            foreach (var shown in new[] { "field Station Name", "Funds Display", "Module Count Display", "Time Display: January 01, 2100 / 00:03" })
            {
                Assert.Equal(Line(saved, shown), Line(loaded, shown));
            }
        }

        [Fact]
        public void ContinuingConstructionPlansFirstAndBuildsOnlyWhatConfirmWould()
        {
            // Registers a scene with a corridor at z 1.5 and a debug module at x 2.5, and the
            // regex then captures the corridor's generated name for the next click.
            Engine.RegisterScene("Close", () => SceneSetup.Build(Scenes.Canned(("Corridor", new UnityEngine.Vector3(0f, 0f, 1.5f)), ("Debug", new UnityEngine.Vector3(2.5f, 0f, 1.5f)))));
            var corridor = Regex.Match(Run("load Close", "frames 10", "click Build"), @"(\S+) \[Operational\] at \(0, 0, 1.5\)").Groups[1].Value;
            // Holding left shift while clicking the corridor's right connection plans a module at
            // (2, 0, 1.5), which the message display reports as obstructed.
            var planned = Run("hold leftShift", $"click {corridor}/Right");
            var obstructed = Run("click Pending Module/Back", "release leftShift", "frames 3");

            Assert.Contains("Pending Module [Pending] at (2, 0, 1.5)", planned);
            Assert.Contains("Message Display: obstructed", planned);
            Assert.Contains("Funds Display: 1000", obstructed);
            Assert.Contains("== Modules (3)", obstructed);
        }

        /// <summary>
        /// Runs the commands in order and reads the screen once after the last, so a test sees only
        /// the final state of each batch.
        /// </summary>
        private string Run(params string[] lines)
        {
            Array.ForEach(lines, line => _player.Run(line));
            return Screen.Text();
        }

        /// <summary>
        /// Single throws unless exactly one screen line, after leading spaces, starts with the
        /// given text.
        /// </summary>
        private static string Line(string screen, string start) => screen.Split('\n').Single(l => l.TrimStart().StartsWith(start));
    }
}
