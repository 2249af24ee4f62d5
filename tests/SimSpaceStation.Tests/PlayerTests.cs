/*
 * Checks the player program's two start-up paths, the default station after clicking Start and a
 * named canned scene, by reading the screen text before and after simulated time. The constructor
 * points SIMSPACESTATION_DATA at a fresh temporary directory, clears the cached save directory and
 * resets the engine before the player is created; Dispose resets the engine again and deletes the
 * directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorredor.SimSpaceStation.Common;
using SimSpaceStation.Player;
using UnityEngine.StandIn;
using Xunit;
using PlayerProgram = SimSpaceStation.Player.Player;

namespace SimSpaceStation.Tests
{
    public sealed class PlayerTests : IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("simspacestation-player").FullName;
        private readonly StringWriter _output = new StringWriter();
        private readonly PlayerProgram _player;

        public PlayerTests()
        {
            Environment.SetEnvironmentVariable("SIMSPACESTATION_DATA", _data);
            typeof(SaveFileUtils).GetField("_saveDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The engine is reset before the player is built, so nothing from an earlier test is
            // still present when it starts.
            Engine.Reset();
            _player = new PlayerProgram(_output);
        }

        public void Dispose()
        {
            Engine.Reset();
            Directory.Delete(_data, true);
        }

        [Fact]
        public void StartBuildsTheDefaultStationAndRunsIt()
        {
            _player.Start();
            _player.Run("click Start");
            _player.Run("frames 10");
            var first = Screen.Text();
            // Three seconds of play move the clock from 00:00 to 00:03 and change the battery's
            // line.
            _player.Run("seconds 3");
            var later = Screen.Text();

            Assert.Contains("field Station Name = \"L1 Station\"", first);
            Assert.Contains("Funds Display: 10000", first);
            Assert.Contains("Module Count Display: 6", first);
            Assert.Contains("Population Display: 0", first);
            Assert.Contains("Time Display: January 01, 2100 / 00:00", first);
            Assert.Contains("Time Display: January 01, 2100 / 00:03", later);
            Assert.Contains("== Modules (6)", first);
            Assert.Contains("Hub [Operational] at (0, 0, 1.5)", first);
            // Only the battery lines are compared, so the check shows its readings change over
            // time whatever the other lines do.
            Assert.NotEqual(Lines(first, "Battery ["), Lines(later, "Battery ["));
            Assert.Matches(@"Battery \[Operational\] at \([^)]*\) heat 0/50 Energy 99\.", first);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void CannedSceneBuildsItsModules()
        {
            _player.Start("Canned");
            _player.Run("frames 10");
            _player.Run("key escape");
            _player.Run("frames 2");

            var screen = Screen.Text();
            Assert.Contains("== Modules (3)", screen);
            Assert.Contains("Funds Display: 1000", screen);
            // The module at (0, 0, 1.5) reports heat over a capacity of 50 and air of 3 O2 and 7
            // N2.
            Assert.Matches(@"\[Operational\] at \(0, 0, 1.5\) heat [\d.]+/50 air O2 3 N2 7 ", screen);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// Joins the lines that begin, after leading spaces, with the given prefix, so two screens
        /// can be compared on those lines alone.
        /// </summary>
        private static string Lines(string screen, string start) =>
            string.Join("\n", screen.Split('\n').Where(l => l.TrimStart().StartsWith(start)));
    }
}
