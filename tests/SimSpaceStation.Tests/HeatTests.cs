/*
 * Checks the heat simulation through a TestWorld: each test builds modules, sets their contained
 * heat, advances ticks and then reads back heat, capacity, temperature, diff buffers, recipe
 * reports and problem elements. The helpers Heat, Hot and Radiator wrap the world's data access
 * and module creation, so the tests read as plain heat amounts. The expected values treat a tick
 * as one sixtieth of a second, so a rate of 60 per second moves one unit per tick.
 */
using System.Linq;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using RecipeReportData = Dorredor.SimSpaceStation.Simulation.Data.Recipes.RecipeReportData;
using RecipePort = Dorredor.SimSpaceStation.Simulation.Data.Recipes.RecipePort;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.SimSpaceStation.Simulation.Systems.Heat;
using Unity.Entities;
using Xunit;
using static SimSpaceStation.Tests.TestWorld;

namespace SimSpaceStation.Tests
{
    public class HeatTests
    {
        /// <summary>
        /// Returns the contained heat the simulation last wrote for the module.
        /// </summary>
        private static float Heat(TestWorld w, Entity module) => w.Data<ContainedHeatData>(module).Value;

        /// <summary>
        /// Overwrites the module's contained heat and hands back the same entity, so it can wrap
        /// w.Module(...) inline wherever a test needs a pre-heated module.
        /// </summary>
        private static Entity Hot(TestWorld w, Entity module, float heat)
        {
            w.SetData(module, new ContainedHeatData(heat));
            return module;
        }

        /// <summary>
        /// Creates a module whose type carries a passive radiator recipe with no ports and its
        /// _heatRadiatedPerSecond field set to the given rate.
        /// </summary>
        private static Entity Radiator(TestWorld w, float perSecond) =>
            w.Module(ModuleType(Recipe<PassiveHeatRadiatorRecipeDefinition>(new RecipePort[0], ("_heatRadiatedPerSecond", perSecond))));

        [Fact]
        public void AmbientHeatIsAbsorbedEachTickAndDiffsStartAfresh()
        {
            using var w = new TestWorld();
            var module = w.Module(ModuleType(ambientHeatPerSecond: 60f));

            // Three ticks at 60 per second add 1 each, so the total reaches 3 while the heat diff
            // buffer holds only the last tick's 1 rather than a running 3.
            w.Tick(3);

            Assert.Equal(3f, Heat(w, module), 4);
            Assert.Equal(1f, w.Buffer<HeatDiffElement>(module).Single().Amount, 4);
            var diff = w.Buffer<ResourceDiffElement>(module).Single().Contents;
            Assert.Equal((Resource.Heat, ResourceChangeCause.Absorbed), (diff.Resource, diff.Reason));
        }

        [Fact]
        public void HeatSpreadsBetweenConnectedModulesByTemperature()
        {
            // The two small modules each start at 25 heat over a capacity of 50, a temperature of
            // 0.5, and only hot is chained to the cold module.
            using var w = new TestWorld(Asset<SpreadHeatSystemReference>(("_spreadScale", 0.5f)));
            var small = ModuleType(heatCapacity: 50f);
            var hot = Hot(w, w.Module(small), 25f);
            var cold = w.Module(ModuleType());
            var alone = Hot(w, w.Module(small), 25f);
            w.Chain(hot, cold);

            w.Tick();

            // Heat moves rather than appears: hot loses exactly the 0.25 that cold gains, while
            // the unconnected module keeps exactly 25.
            Assert.Equal(24.75f, Heat(w, hot), 4);
            Assert.Equal(0.25f, Heat(w, cold), 4);
            Assert.Equal(25f, Heat(w, alone));
        }

        [Fact]
        public void HeatDoesNotSpreadIntoModulesUnderConstruction()
        {
            using var w = new TestWorld();
            var hot = Hot(w, w.Module(ModuleType()), 50f);
            var building = w.Module(ModuleType());
            // A start time of positive infinity keeps the module under construction for the whole
            // test, so the chain link carries no heat into it.
            w.Em.AddComponentData(building, new StationModuleConstructionData { ConstructionStartTime = float.PositiveInfinity, ConstructionDuration = 1f });
            w.Chain(hot, building);

            w.Tick();

            Assert.Equal(50f, Heat(w, hot));
            Assert.Equal(0f, Heat(w, building));
        }

        [Fact]
        public void RadiatorsShedHeatUpToWhatTheyHold()
        {
            using var w = new TestWorld();
            // At 60 per second each radiator can shed 1 per tick; the first holds 10 and the
            // second only 0.25.
            var radiator = Hot(w, Radiator(w, 60f), 10f);
            var nearlyCold = Hot(w, Radiator(w, 60f), 0.25f);

            w.Tick();

            Assert.Equal(9f, Heat(w, radiator), 4);
            Assert.Equal(1f, w.Data<RecipeReportData>(radiator).OperatingFraction, 4);
            // Shedding is capped at what is held: the nearly cold radiator drops to 0 and reports
            // an operating fraction of 0.25, the share of its 1-per-tick capacity it used.
            Assert.Equal(0f, Heat(w, nearlyCold), 4);
            Assert.Equal(0.25f, w.Data<RecipeReportData>(nearlyCold).OperatingFraction, 4);
            var diff = w.Buffer<ResourceDiffElement>(radiator).Single().Contents;
            Assert.Equal((Resource.Heat, ResourceChangeCause.Radiated, -1f), (diff.Resource, diff.Reason, diff.Amount));
        }

        [Fact]
        public void CapacityFollowsTheModuleTypeAndTemperatureFollowsHeatOverCapacity()
        {
            using var w = new TestWorld();
            // 10 heat over a capacity of 40 gives a temperature of 0.25.
            var module = Hot(w, w.Module(ModuleType(heatCapacity: 40f)), 10f);

            w.Tick();

            Assert.Equal(40f, w.Data<HeatCapacityData>(module).Value);
            Assert.Equal(0.25f, w.Data<TemperatureData>(module).Value, 4);

            var archetype = w.Data<StationModuleData>(module).ArchetypeEntity;
            // HeatCapacity is changed on the shared archetype, not on the module, so the next tick
            // must copy it from the type; with heat still at 10 the temperature doubles to 0.5.
            w.SetData(archetype, w.Data<ModuleArchetypeData>(archetype) with { HeatCapacity = 20f });
            w.Tick();

            Assert.Equal(20f, w.Data<HeatCapacityData>(module).Value);
            Assert.Equal(0.5f, w.Data<TemperatureData>(module).Value, 4);
        }

        /// <summary>
        /// Heat 75 raises no problem, 76 a warning and 101 danger, so for the default module type
        /// the warning threshold lies between 75 and 76 and the danger threshold between 76 and
        /// 101.
        /// </summary>
        [Theory]
        [InlineData(75f, null)]
        [InlineData(76f, ProblemSeverities.Warning)]
        [InlineData(101f, ProblemSeverities.Danger)]
        public void AModuleTooHotReportsAWarningThenDanger(float heat, ProblemSeverities? severity)
        {
            using var w = new TestWorld();
            var module = Hot(w, w.Module(ModuleType()), heat);

            w.Tick();

            var problems = w.Buffer<PresentationProblemElement>(module);
            Assert.Equal(severity == null ? 0 : 1, problems.Count);
            // With a null severity the count check expects no problems, so the lambda, and with it
            // severity.Value, is never run.
            Assert.All(problems, p => Assert.Equal((ProblemTypes.ModuleTooHot, severity.Value), (p.ProblemType, p.ProblemSeverity)));
        }

        [Fact]
        public void HeatIsKeptBetweenNothingAndAFifthOverCapacity()
        {
            using var w = new TestWorld();
            var hot = Hot(w, w.Module(ModuleType(ambientHeatPerSecond: 6000f)), 100f);

            // 6000 per second adds 100 a tick, which would be 500 over five ticks, yet the heat
            // must end held at 120.
            w.Tick(5);

            Assert.Equal(120f, Heat(w, hot), 3);
        }
    }
}
