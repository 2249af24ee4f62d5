/*
 * Plays the game through text commands and checks the screen text, the player log and a few live
 * UI objects for time controls, module menus, enable and seal toggles, refills, deliveries and
 * debug commands. The constructor starts the player on its start screen with a per-test data
 * directory. Dispose fails any test that left an exception in Engine.Exceptions, then resets the
 * engine. Canned registers and loads a four-module station and returns a module's generated name
 * by its position, which the tests then use in click commands and regexes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.UI.Elements;
using SimSpaceStation.Player;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using PlayerProgram = SimSpaceStation.Player.Player;
using Screen = SimSpaceStation.Player.Screen;

namespace SimSpaceStation.Tests
{
    public sealed class PlayModeTests : IDisposable
    {
        /// <summary>
        /// Path prefix of the liquid water row in a module menu; the trailing slash lets tests
        /// append child names such as Refill Button10.
        /// </summary>
        private const string Water = "Single Resources Row Prefab - Liquid Water/";
        private readonly string _data = Directory.CreateTempSubdirectory("simspacestation-play").FullName;
        private readonly PlayerProgram _player = new PlayerProgram(new StringWriter());

        public PlayModeTests()
        {
            Environment.SetEnvironmentVariable("SIMSPACESTATION_DATA", _data);
            typeof(SaveFileUtils).GetField("_saveDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            _player.Start();
        }

        public void Dispose()
        {
            // Checked here so that every test fails on an engine exception, even without an
            // assertion of its own.
            Assert.Empty(Engine.Exceptions);
            Engine.Reset();
            Directory.Delete(_data, true);
        }

        [Fact]
        public void TimeControlsPauseResumeAndSpeedUpTheClock()
        {
            // Each Play call returns the screen after its commands, so the five snapshots show
            // start, triple speed, pause, resume and double speed in turn.
            var start = Play("click Start", "frames 10");
            var fast = Play("click Sim X3", "seconds 15");
            var paused = Play("click Pause", "seconds 15");
            var resumed = Play("key space", "seconds 15");
            var doubled = Play("click Sim X2", "seconds 15");

            Assert.Contains("toggle Sim X1 [x]", start);
            Assert.Contains("Time Display: January 01, 2100 / 01:00", fast);
            Assert.Contains("toggle Pause [x]", paused);
            Assert.Contains("/ 01:00", paused);
            // Space resumes from pause at the speed chosen before it, X3, rather than at X1.
            Assert.Contains("toggle Sim X3 [x]", resumed);
            Assert.Contains("/ 02:00", resumed);
            Assert.Contains("/ 02:30", doubled);
        }

        [Fact]
        public void ClickingAModuleOpensItsMenuWithItsStatusResourcesAndRates()
        {
            var menu = Play("click Start", "frames 10", "click Lab", "frames 30");
            // After the lab menu opens, hovering the energy row's tooltip shows the source of its
            // rate.
            var tip = Play("hover Single Resources Row Prefab - Energy/Show Tool Tip While Pointer Over");

            Assert.Contains("Module Name Display: Lab", menu);
            Assert.Contains("toggle Enabled [x]", menu);
            // Each row shows amount over capacity with a per-second rate: here a capacity of 50
            // gaining 0.5, and an energy store of 10 losing 1.0.
            Assert.Matches(@"Under Fill Text: [\d.]+ / 50.0 \(\+0.5/s\)", menu);
            Assert.Contains("Atmosphere Pressure Display: 1.00 ATM", menu);
            Assert.Matches(@"Label: Energy\s+Display: [\d.]+ / 10.0 \(-1.0/s\)", menu);
            // The lab's menu shows neither the debug command input nor the mix slider.
            Assert.DoesNotContain("Submit Debug Command", menu);
            Assert.DoesNotContain("slider Mix", menu);
            Assert.Contains("Text: -1.000 Operating", tip);
        }

        [Fact]
        public void ModulesAreEnabledFromTheirMenuOrOneClickEachWithTheModifierKey()
        {
            var off = Play("click Start", "frames 10", "click Lab", "click Enabled", "frames 2");
            var tip = Play("hover Lab status icon/Tool Tip Component");
            // With leftCtrl held each module click flips that module's enabled state: the lab
            // comes back on and the hub goes off.
            var toggled = Play("hold leftCtrl", "click Lab", "click Hub", "release leftCtrl", "frames 2");

            Assert.Contains("toggle Enabled [ ]", off);
            // A disabled module's screen line ends in "disabled" in place of its heat reading, and
            // its status icon turns cyan.
            Assert.Matches(@"Lab \[Operational\] at \([^)]*\) disabled", off);
            Assert.Contains("== Lab status icon colour cyan", off);
            Assert.Contains("Module is not enabled!", tip);
            Assert.Matches(@"Lab \[Operational\] at \([^)]*\) heat", toggled);
            Assert.Matches(@"Hub \[Operational\] at \([^)]*\) disabled", toggled);
        }

        [Fact]
        public void ModulesAreSealedFromTheirMenuOrWithTheModifierKey()
        {
            var closed = Play("click Start", "frames 10", "click Hub", "click Sealed", "frames 2");
            var tip = Play("hover Hub status icon/Tool Tip Component");
            // With leftAlt held a click on the hub unseals it again, and its line goes back to
            // showing heat.
            var open = Play("hold leftAlt", "click Hub", "release leftAlt", "frames 2");

            Assert.Contains("toggle Sealed [x]", closed);
            Assert.Matches(@"Hub \[Operational\] at \([^)]*\) sealed", closed);
            Assert.Contains("Module is sealed.", tip);
            Assert.Contains("toggle Sealed [ ]", open);
            Assert.Matches(@"Hub \[Operational\] at \([^)]*\) heat", open);
        }

        [Fact]
        public void RefillsAreBoughtForAnInputPaidAtOnceAndDeliveredByTheNextRocket()
        {
            var electrolysis = Canned("0, 0, 3.5");
            // Refill Button10 buys 1 unit of water for 2 funds, taking them from 1000 to 998.
            var tenth = Play($"click {electrolysis}", $"click {Water}Refill Button10", "frames 2");
            // The first Refill Button100 buys the remaining 9 for 18, down to 980, which fills the
            // capacity of 10; the second finds no room and only logs a message.
            var rest = Play($"click {Water}Refill Button100", $"click {Water}Refill Button100", "frames 2");
            var log = _player.TakeLog();
            // A bar made from one that already shows promise segments shows them too.
            var copy = UnityEngine.Object.Instantiate(PlayerProgram.Find(Water.TrimEnd('/')).GetComponentInChildren<SingleResourceProgressBar>());
            copy.RefreshUi();
            UnityEngine.Object.Destroy(copy.gameObject);
            // After the delivery the water stands at 10/10 and funds stay at 980, since the refill
            // was paid for when it was bought.
            var arrived = Play("click Auto Fill Next Delivery", "click Sim X3", "seconds 30");
            // Setting the configured capacity to 0.5 and pressing Excess Amount dumps water down
            // to 5 of 10.
            var dumped = Play($"slide {Water}Configured Capacity = 0.5", $"click {Water}Excess Amount", "frames 2");

            Assert.Contains("Funds Display: 998", tenth);
            Assert.Contains("Amount Display: x1.0", tenth);
            Assert.Contains("Funds Display: 980", rest);
            Assert.Contains("Amount Display: x9.0", rest);
            Assert.Contains("Attempted to buy up to 10xLiquidWater but there is not enough available capacity.", log);
            Assert.Contains("button Fill (not interactable)", arrived);
            Assert.Contains("LiquidWater 10/10", arrived);
            Assert.Contains("Funds Display: 980", arrived);
            Assert.Contains("LiquidWater 5/10", dumped);
        }

        [Fact]
        public void DeliveriesPanelQueuesOrdersFillsTheNextRocketAndLaunchesItNow()
        {
            var electrolysis = Canned("0, 0, 3.5");
            var queued = Play($"click {electrolysis}", $"click {Water}Refill Button100", "frames 2");
            // Fill moves the queued order onto the next rocket: its empty space drops from 1000 to
            // 990 and it shows 10 of 1000 loaded, but Launch stays disabled.
            var next = Play("click Fill", "frames 2");
            var later = Play("seconds 25");
            // The immediate launch price is parsed from the screen so the funds check after launch
            // can subtract it from 980.
            var price = int.Parse(Regex.Match(later, @"Immediate Launch Price Display: ¤(\d+)").Groups[1].Value);
            var launched = Play("click Launch", "frames 2");

            Assert.Matches($@"Liquid Water\s+Amount Display: x10.0\s+Price Display: ¤20\s+Module Name Display: {electrolysis}\s+button Move To Next Delivery", queued);
            Assert.Contains("Display: 1000.0 Empty", queued);
            Assert.Contains("button Move To Order Queue", next);
            Assert.Contains("Display: 990.0 Empty", next);
            Assert.Contains("Under Fill Text: 10 / 1000", next);
            Assert.Contains("toggle Launch [ ] (not interactable)", next);
            Assert.Contains("Next Rocket Countdown Display: 1:34", later);
            Assert.Matches(@"toggle Launch \[ \]\s+Immediate", later);
            // 980 is the 1000 starting funds less the ¤20 order; launching also delivers the water
            // and empties the rocket again.
            Assert.Contains($"Funds Display: {980 - price}", launched);
            Assert.Contains("LiquidWater 10/10", launched);
            Assert.Contains("Display: 1000.0 Empty", launched);
        }

        [Fact]
        public void DebugModulesTakeCommandsFromTheirMenu()
        {
            var debug = Canned("2.5, 0, 1.5");
            // The debug module runs the typed command, clears its input field and writes the
            // command to the log.
            var screen = Play($"click {debug}", "type Input = atmo add co2 5", "click Submit Debug Command", "frames 2");

            Assert.Matches($@"{debug} [^\n]* CO2 5 ", screen);
            Assert.Contains("field Input = \"\"", screen);
            Assert.Contains("DEBUG COMMAND: atmo add co2 5", _player.TakeLog());

            // Gas taken below nothing shows as no share of the mix bar, whose shares fill it and no more.
            Play("type Input = atmo add n2 -10", "click Submit Debug Command", "frames 2");
            // The mix bar's share rectangles are its children named Bar-, and the largest
            // anchorMax.x among them is how far the shares reach across the bar.
            var bars = PlayerProgram.Find("Atmosphere Mix Bar").GetComponentsInChildren<RectTransform>().Where(t => t.name.StartsWith("Bar-")).ToList();
            Assert.Equal(1f, bars.Max(t => t.anchorMax.x), 3);
        }

        /// <summary>
        /// Runs the commands in order and returns the screen after the last one; unlike the menus
        /// helper, it never starts a station.
        /// </summary>
        private string Play(params string[] commands)
        {
            foreach (var command in commands)
            {
                _player.Run(command);
            }
            return Screen.Text();
        }

        /// <summary>Loads a canned station (docking port, corridor, an electrolysis module with a water input, a debug module); the name of the module at a position.</summary>
        private string Canned(string at)
        {
            // The scene is registered under the name Play and then built by "load Play" inside the
            // running player.
            Engine.RegisterScene("Play", () => SceneSetup.Build(Scenes.Canned(("DockingPort", Vector3.zero), ("Corridor", new Vector3(0f, 0f, 1.5f)),
                ("Electrolysis", new Vector3(0f, 0f, 3.5f)), ("Debug", new Vector3(2.5f, 0f, 1.5f)))));
            // Group 1 is the module name on the screen line for the given position; with no such
            // line the match fails and an empty string comes back.
            return Regex.Match(Play("load Play", "frames 10"), $@"(\S+) \[Operational\] at \({at}\)").Groups[1].Value;
        }
    }
}
