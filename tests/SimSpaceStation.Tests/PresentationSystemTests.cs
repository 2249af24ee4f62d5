/*
 * Exercises the systems TestWorld runs once a frame: how long presented problems stay on screen,
 * how placed modules get queued construction times and finish in play mode, that neighbour links
 * are written only in build mode, and which modules may be removed. Each test builds its own
 * TestWorld, switches the station mode through the mode singleton, advances frames with Tick and
 * reads components and buffers back. Place gives a module a connecting entry per slot, an
 * unstarted construction record and the evaluation flag. Building treats that record's presence as
 * meaning the module is still under construction.
 */
using System.Collections;
using System.Linq;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Presentation.Systems;
using Dorredor.SimSpaceStation.Presentation.Systems.Construction;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using Xunit;
using static SimSpaceStation.Tests.TestWorld;

namespace SimSpaceStation.Tests
{
    public class PresentationSystemTests
    {
        /// <summary>
        /// True when any presented problem on the module has this type; Buffer copies the elements,
        /// so the check sees the state after the last Tick.
        /// </summary>
        private static bool Shows(TestWorld w, Entity module, ProblemTypes type) =>
            w.Buffer<PresentationProblemElement>(module).Any(p => p.ProblemType == type);

        // A module placed in build mode as ConstructionState places it: connecting entries per slot, not yet started.
        private static Entity Place(TestWorld w, float duration, params (int Slot, Entity Other, int OtherSlot)[] links)
        {
            var module = w.Module(ModuleType(constructionDuration: duration));
            var connecting = w.Em.AddBuffer<StationModuleConnectingBufferElement>(module);
            // Four slots, the same count Module gives each module; a slot missing from links gets
            // the default tuple, so its Other is Entity.Null and its OtherIndex is 0.
            for (var slot = 0; slot < 4; slot++)
            {
                var link = links.FirstOrDefault(l => l.Slot == slot);
                connecting.Add(new StationModuleConnectingBufferElement { Value = new StationModuleConnectingData { Other = link.Other, OtherIndex = link.OtherSlot } });
            }

            // A start time of positive infinity marks construction as not yet started, leaving the
            // real times to the evaluation that the next component asks for.
            w.Em.AddComponentData(module, new StationModuleConstructionData { ConstructionStartTime = float.PositiveInfinity, ConstructionDuration = duration });
            w.Em.AddComponent<ModuleConstructionTimeShouldBeEvaluatedData>(module);
            return module;
        }

        private static bool Building(TestWorld w, Entity module) => w.Em.HasComponent<StationModuleConstructionData>(module);

        [Fact]
        public void ProblemsStayPresentedForTheirMinimumTimeAfterTheyEnd()
        {
            var reference = Asset<ProblemPresentationSystemReference>();
            // The minimum times live in a private dictionary on the reference, so reflection adds
            // a 1 s minimum for ModuleTooHot before the reference goes to TestWorld, which uses it
            // in place of a default one; Add throws if the key is already there.
            var times = (IDictionary)reference.GetType().GetField("_minimumProblemPresentationTimes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(reference);
            times.Add(ProblemTypes.ModuleTooHot, 1f);
            using var w = new TestWorld(reference);
            var hot = w.Module(ModuleType());
            var room = w.Module(ModuleType(atmosphereCapacity: 10f));
            w.SetData(hot, new ContainedHeatData(90f));

            w.Tick();

            Assert.True(Shows(w, hot, ProblemTypes.ModuleTooHot));
            Assert.True(Shows(w, room, ProblemTypes.Sealed));
            // The test expects the heat problem to be presented while no SimProblemElement sits on
            // the hot module.
            Assert.Empty(w.Buffer<SimProblemElement>(hot));

            w.SetData(hot, new ContainedHeatData(0f));
            w.SetData(room, new Dorredor.SimSpaceStation.Simulation.Data.Atmosphere.ModuleSealedData(false));
            // 18 frames are 0.3 s at 60 frames a second, still inside ModuleTooHot's 1 s minimum,
            // while Sealed, which has no minimum set, is expected to be gone already.
            w.Tick(18);

            Assert.True(Shows(w, hot, ProblemTypes.ModuleTooHot));
            Assert.False(Shows(w, room, ProblemTypes.Sealed));

            // After 66 frames, 1.1 s since both problems ended, the minimum has passed and nothing
            // is presented.
            w.Tick(48);

            Assert.Empty(w.Buffer<PresentationProblemElement>(hot));
        }

        [Fact]
        public void PlacedModulesAreBuiltOneAfterAnother()
        {
            using var w = new TestWorld();
            var station = w.Module(ModuleType());
            w.Mode(StationMode.Build);
            var first = Place(w, 2f, (0, station, 1));
            w.Tick();
            // The second module links to the first only after a build-mode tick has handled the
            // first placement.
            var second = Place(w, 1f, (0, first, 1));

            w.Tick();

            var firstEnd = w.Data<StationModuleConstructionData>(first).ConstructionEndTime;
            Assert.Equal(1f / 60f + 2.001f, firstEnd, 3);
            // The second build is expected to start only once the first ends, so its end time is
            // counted from firstEnd.
            Assert.Equal(firstEnd + 0.501f, w.Data<StationModuleConstructionData>(second).ConstructionEndTime, 3);

            w.Mode(StationMode.Play);
            w.Tick(121);

            Assert.False(Building(w, first));
            Assert.True(Building(w, second));

            w.Tick(30);

            Assert.False(Building(w, second));
            // Presentation time must have passed the second end time for that build to count as
            // done.
            Assert.True(TimeUtil.PresentationTime >= firstEnd + 0.501f);

            // A module placed with no neighbour at all starts at once and is built in its time.
            var lone = Place(w, 1f);
            // The lone module is placed during play, so it gets its time only once a build-mode
            // frame runs; the 70 frames after that cover its 1 s duration.
            w.Mode(StationMode.Build);
            w.Tick();
            w.Mode(StationMode.Play);
            w.Tick(70);

            Assert.False(Building(w, lone));
        }

        [Fact]
        public void LinksAreOnlyMadeInBuildMode()
        {
            using var w = new TestWorld();
            var station = w.Module(ModuleType());
            w.Mode(StationMode.Play);
            var placed = Place(w, 1f, (0, station, 1));

            w.Tick();

            // In play mode the station's slot 1 stays empty and the connecting buffer is kept, so
            // the link waits for build mode.
            Assert.Equal(Entity.Null, w.Buffer<StationModuleBufferElement>(station)[1].Value);
            Assert.True(w.Em.HasBuffer<StationModuleConnectingBufferElement>(placed));
        }

        [Fact]
        public void OnlyModulesWhoseRemovalLeavesTheStationWholeAreRemovable()
        {
            using var w = new TestWorld();
            var type = ModuleType();
            var ring = Enumerable.Range(0, 4).Select(_ => w.Module(type)).ToArray();
            var alone = w.Module(type);
            w.Chain(ring);
            // Closing the chain into a ring gives each member two neighbours, so removing any one
            // still leaves a connected path; alone has no neighbours at all and is expected not to
            // be removable.
            w.Connect(ring[3], 1, ring[0], 0);
            // A hub whose four neighbours are two pairs, each pair linked only to each other: its removal splits them.
            var hub = w.Module(type);
            var pairs = Enumerable.Range(0, 4).Select(_ => w.Module(type)).ToArray();
            Enumerable.Range(0, 4).ToList().ForEach(i => w.Connect(hub, i, pairs[i], 0));
            w.Connect(pairs[0], 1, pairs[1], 1);
            w.Connect(pairs[2], 1, pairs[3], 1);
            w.Mode(StationMode.Build);
            // Requested before the tick so the removability results exist when the assertions read
            // them.
            ModuleRemovableEvaluationSystem.ScheduleRemovalStateEvaluation();

            w.Tick();

            Assert.All(ring, m => Assert.True(w.Data<ModuleCanBeRemovedData>(m)));
            Assert.False(w.Data<ModuleCanBeRemovedData>(alone));
            Assert.False(w.Data<ModuleCanBeRemovedData>(hub));
        }
    }
}
