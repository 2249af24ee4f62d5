/*
 * Atmosphere behaviour is checked end to end inside a TestWorld. Room builds a module with a given
 * atmosphere capacity, sealed flag and starting gas, and Pressuriser builds an enabled pressuriser
 * with its three inputs filled. Chain or Connect links them before Tick advances the simulation,
 * and Air, Island, receptacles and buffers are read back. Per-second settings are compared with
 * per-tick results at 1/60 s a tick, so a rate of 6 a second shows as 0.1 after one tick. Rooms
 * leak in every test, which is why most gas totals are checked to only a few decimals.
 */
using System.Collections.Generic;
using System.Linq;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using Xunit;
using RecipePort = Dorredor.SimSpaceStation.Simulation.Data.Recipes.RecipePort;
using RecipeProblemElement = Dorredor.SimSpaceStation.Simulation.Data.Recipes.RecipeProblemElement;
using RecipeReportData = Dorredor.SimSpaceStation.Simulation.Data.Recipes.RecipeReportData;
using static SimSpaceStation.Tests.TestWorld;
using static Dorredor.SimSpaceStation.Common.AtmosphericPressurizationRecipeDefinition;

namespace SimSpaceStation.Tests
{
    public class AtmosphereTests
    {
        /// <summary>
        /// Leaving air at its default starts the room with no gas, which the no-input test checks
        /// as a total of 0.
        /// </summary>
        private static Entity Room(TestWorld w, bool sealedRoom, AtmosphereData air = default, float capacity = 10f)
        {
            var room = w.Module(ModuleType(atmosphereCapacity: capacity));
            w.SetData(room, new ModuleSealedData(sealedRoom));
            w.SetData(room, new ContainedAtmosphereData(air));
            return room;
        }

        // Makes O2 from water (one for one) and N2 from liquid nitrogen, with a minimum of energy each second.
        private static Entity Pressuriser(TestWorld w, float ratePerSecond = 6f)
        {
            // Each step gives the gas made per unit of its inputs: one water gives one O2 and one
            // liquid nitrogen gives two N2, so making 0.08 N2 costs only 0.04 liquid nitrogen, as
            // the fill test expects.
            var steps = new List<PressurizationStep>
            {
                new PressurizationStep { GasType = Resource.O2, GasAmount = 1f, Inputs = new List<PressurizationInput> { new PressurizationInput { Resource = Resource.LiquidWater, Amount = 1f } } },
                new PressurizationStep { GasType = Resource.N2, GasAmount = 2f, Inputs = new List<PressurizationInput> { new PressurizationInput { Resource = Resource.NitrogenLiquid, Amount = 1f } } },
            };
            // Port order fixes the receptacle indices, 0 energy, 1 water and 2 liquid nitrogen,
            // which the fill below and every w.Receptacle(pressuriser, i) call rely on. The energy
            // minimum of 60 a second is 1 a tick, and the no-input test expects nothing to be made
            // when 0.5 is held.
            var recipe = Recipe<AtmosphericPressurizationRecipeDefinition>(new[]
                {
                    RecipePort(Resource.Energy, ResourceDirection.In, 10f), RecipePort(Resource.LiquidWater, ResourceDirection.In, 100f),
                    RecipePort(Resource.NitrogenLiquid, ResourceDirection.In, 100f),
                },
                ("_minimumEnergyNeededToOperatePerSecond", 60f), ("_maximumPressurizationRatePerSecond", ratePerSecond), ("_steps", steps));
            var pressuriser = w.Module(ModuleType(recipe));
            // A new pressuriser module starts disabled, so the helper switches it on before
            // filling it.
            Assert.False(w.Data<EnabledData>(pressuriser));
            w.SetData(pressuriser, new EnabledData(true));
            // Pairs each amount with its index and fills receptacles 0 to 2 up to their port
            // capacities of 10, 100 and 100.
            new[] { 10f, 100f, 100f }.Select((amount, i) => (amount, i)).ToList()
                .ForEach(p => w.SetReceptacle(pressuriser, (ref ResourceReceptacleElement r) => r.Amount = p.amount, p.i));
            return pressuriser;
        }

        private static AtmosphereData Air(TestWorld w, Entity module) => w.Data<ContainedAtmosphereData>(module).Value;

        private static int Island(TestWorld w, Entity module) => w.Data<AtmosphereIslandData>(module).Id;

        /// <summary>
        /// Room passes the capacity only to the module type, so the per-module capacity data is
        /// read back after a tick.
        /// </summary>
        [Fact]
        public void CapacityComesFromTheModuleType()
        {
            using var w = new TestWorld();
            var room = Room(w, true, capacity: 25f);

            w.Tick();

            Assert.Equal(25f, w.Data<AtmosphereCapacityData>(room).Value);
        }

        /// <summary>
        /// The chain runs a, b, sealedRoom, c, with the pressuriser on b's connection 2. So a, b
        /// and the pressuriser share one island, while the sealed room cuts c off from them even
        /// though c is itself unsealed.
        /// </summary>
        [Fact]
        public void ConnectedUnsealedModulesAndTheirPressurisersFormAnIslandAndASealedModuleIsItsOwn()
        {
            using var w = new TestWorld();
            var a = Room(w, false);
            var b = Room(w, false);
            var sealedRoom = Room(w, true);
            var c = Room(w, false);
            var pressuriser = Pressuriser(w);
            w.Chain(a, b, sealedRoom, c);
            w.Connect(b, 2, pressuriser, 0);

            w.Tick();

            Assert.Equal(Island(w, a), Island(w, b));
            Assert.Equal(Island(w, a), Island(w, pressuriser));
            // Appending -1 and counting four distinct values proves that a, sealedRoom and c all
            // hold different island ids and that none of them is -1.
            Assert.Equal(4, new[] { a, sealedRoom, c }.Select(m => Island(w, m)).Append(-1).Distinct().Count());
        }

        [Fact]
        public void ConnectedUnsealedModulesEqualisePressureAndMix()
        {
            using var w = new TestWorld();
            var full = Room(w, false, new AtmosphereData { N2 = 10f });
            var empty = Room(w, false);
            var oxygen = Room(w, false, new AtmosphereData { O2 = 10f });
            var sealedRoom = Room(w, true, new AtmosphereData { O2 = 10f });
            w.Chain(full, empty);
            w.Chain(oxygen, sealedRoom);

            w.Tick();

            // After one tick the two connected rooms still hold the 10 they started with. The leak
            // of 0.05% a second takes about 0.00008 a tick, which is below the three decimals
            // checked.
            Assert.Equal(10f, Air(w, full).Total + Air(w, empty).Total, 3);
            Assert.Equal(1f / 60f * 0.5f * 1f, Air(w, empty).N2, 5); // a tick moves Dt x area x pressure difference of gas

            w.Tick(1200);

            // Twenty seconds later the oxygen room and the sealed room beside it hold equal O2, so
            // no gas crossed into the sealed room and both lost the same amount to leaks: 10 ×
            // 0.9995^20 is about 9.90, above the 9.8 checked.
            Assert.Equal(Air(w, sealedRoom).O2, Air(w, oxygen).O2, 4);
            Assert.True(Air(w, oxygen).O2 > 9.8f);

            w.Tick(3600);

            // After a further minute the two N2 rooms are expected to hold the same total to one
            // decimal.
            Assert.Equal(Air(w, full).Total, Air(w, empty).Total, 1);
        }

        [Fact]
        public void UnsealedModulesOfDifferentMixesMixWithoutLosingGas()
        {
            using var w = new TestWorld();
            var nitrogen = Room(w, false, new AtmosphereData { N2 = 10f });
            var oxygen = Room(w, false, new AtmosphereData { O2 = 10f });
            w.Chain(nitrogen, oxygen);

            // The 120 ticks are two seconds. The NaN check covers the case where each room starts
            // with a gas the other has none of.
            w.Tick(120);

            var air = Air(w, nitrogen);
            Assert.False(float.IsNaN(air.Total));
            // The combined start of 20 must survive to one decimal despite leaks. Equal N2 on one
            // side and O2 on the other shows the exchange is symmetric, and O2 above 4.9 in the
            // nitrogen room means it is nearly half and half.
            Assert.Equal(20f, air.Total + Air(w, oxygen).Total, 1);
            Assert.Equal(air.N2, Air(w, oxygen).O2, 2);
            Assert.True(air.O2 > 4.9f);
        }

        [Fact]
        public void AModuleLeaksSlowly()
        {
            using var w = new TestWorld();
            var room = Room(w, false, new AtmosphereData { N2 = 10f });

            w.Tick(60);

            // Sixty ticks are one second, after which the room keeps 99.95% of its N2, that is
            // 9.995 of 10.
            Assert.Equal(10f * 0.9995f, Air(w, room).N2, 4);
            // The buffer must hold exactly one N2 diff, and it must be tagged as a nominal leak.
            var diff = w.Buffer<ResourceDiffElement>(room).Single(d => d.Contents.Resource == Resource.N2).Contents;
            Assert.Equal(ResourceChangeCause.NominalLeak, diff.Reason);
        }

        [Fact]
        public void APressuriserFillsItsIslandTowardsTheDesiredPressureAndMix()
        {
            using var w = new TestWorld();
            var room = Room(w, true);
            var pressuriser = Pressuriser(w);
            w.Chain(room, pressuriser);
            w.SetData(pressuriser, new AtmosphereDesiredGasMixData(new AtmosphereData { O2 = 0.2f, N2 = 0.8f }));

            w.Tick();

            // One tick at 6 a second adds 0.1 gas, split 20/80 by the desired mix. The 0.02 O2
            // costs 0.02 water (100 to 99.98), the 0.08 N2 costs 0.04 liquid nitrogen (100 to
            // 99.96), and energy drops from 10 to 9 at 60 a second. The report's operating
            // fraction is expected to equal the 0.1 made.
            Assert.Equal(0.02f, Air(w, room).O2, 4);
            Assert.Equal(0.08f, Air(w, room).N2, 4);
            Assert.Equal(9f, w.Receptacle(pressuriser, 0).Amount, 4);
            Assert.Equal(99.98f, w.Receptacle(pressuriser, 1).Amount, 4);
            Assert.Equal(99.96f, w.Receptacle(pressuriser, 2).Amount, 4);
            Assert.Equal(0.1f, w.Data<RecipeReportData>(pressuriser).OperatingFraction, 4);

            // With energy no longer limiting, 200 ticks could make 20 gas, yet the room is
            // expected to end at 10, its capacity.
            w.SetReceptacle(pressuriser, (ref ResourceReceptacleElement r) => r.Amount = 10000f, 0);
            w.Tick(200);

            Assert.Equal(10f, Air(w, room).Total, 2);
        }

        [Fact]
        public void APressuriserVentsDownToTheDesiredPressure()
        {
            using var w = new TestWorld();
            var room = Room(w, true, new AtmosphereData { O2 = 5f, N2 = 15f });
            var pressuriser = Pressuriser(w);
            w.Chain(room, pressuriser);

            w.Tick();

            // The room starts at 20 in a capacity of 10. One tick vents 0.1, the same per-tick
            // rate, keeps O2 at 5/20 = 0.25 of the total, and reports the removal as an operating
            // fraction of -0.1.
            Assert.Equal(19.9f, Air(w, room).Total, 3);
            Assert.Equal(0.25f, Air(w, room).O2 / Air(w, room).Total, 4);
            Assert.Equal(-0.1f, w.Data<RecipeReportData>(pressuriser).OperatingFraction, 4);
        }

        [Fact]
        public void APressuriserWithoutEnergyOrInputReportsItAndMakesNothing()
        {
            using var w = new TestWorld();
            var room = Room(w, true);
            var pressuriser = Pressuriser(w);
            w.Chain(room, pressuriser);
            // Only the water receptacle (index 1) is emptied, and energy and liquid nitrogen stay
            // full. Even so, no gas at all is expected, and water is the single reported problem.
            w.SetReceptacle(pressuriser, (ref ResourceReceptacleElement r) => r.Amount = 0f, 1);

            w.Tick();

            Assert.Equal(0f, Air(w, room).Total);
            Assert.Equal(Resource.LiquidWater, w.Buffer<RecipeProblemElement>(pressuriser).Single().Contents.Resource);

            // The 0.5 energy is below the 1 a tick that the 60-a-second minimum needs, so energy
            // becomes the reported problem and none of the 0.5 is used.
            w.SetReceptacle(pressuriser, (ref ResourceReceptacleElement r) => r.Amount = 0.5f, 0);
            w.Tick();

            Assert.Equal(Resource.Energy, w.Buffer<RecipeProblemElement>(pressuriser).Single().Contents.Resource);
            Assert.Equal(0.5f, w.Receptacle(pressuriser, 0).Amount);
        }

        [Fact]
        public void APressuriserFillsEveryModuleOfARingOnce()
        {
            using var w = new TestWorld();
            var ring = Enumerable.Range(0, 4).Select(_ => Room(w, false)).ToArray();
            w.Chain(ring);
            // Chain links the four rooms in a line, and this extra connection closes room 3 back
            // onto room 0, making a ring.
            w.Connect(ring[3], 1, ring[0], 0);
            // At 600 a second the pressuriser makes 10 a tick. Spread over the four rooms of the
            // ring that is 2.5 O2 each, so 2.5 in every room shows each got exactly one share.
            var pressuriser = Pressuriser(w, 600f);
            w.Connect(ring[0], 2, pressuriser, 0);
            // An island whose rooms are filled unevenly, one above the desired pressure: it gets what was made, no more.
            var over = Room(w, false, new AtmosphereData { O2 = 15f });
            var under = Room(w, false);
            var second = Pressuriser(w);
            w.Chain(over, under, second);

            w.Tick();

            Assert.All(ring, room => Assert.Equal(2.5f, Air(w, room).O2, 3));
            // The uneven island starts with 15 and the second pressuriser makes 0.1 in the tick,
            // so 15.1 is expected in total.
            Assert.Equal(15.1f, Air(w, over).Total + Air(w, under).Total, 2);
        }

        /// <summary>
        /// Each row fills an unsealed room of capacity 10 and expects exactly one problem after a
        /// tick. For example, 1.5 O2 and 4.5 N2 make 6 in all and give a low-pressure warning,
        /// while 0.5 O2 in a full 10 gives only a low-oxygen danger.
        /// </summary>
        [Theory]
        [InlineData(0.05f, 0f, 0f, ProblemTypes.AtmospherePressureLow, ProblemSeverities.Danger)]
        [InlineData(1.5f, 4.5f, 0f, ProblemTypes.AtmospherePressureLow, ProblemSeverities.Warning)]
        [InlineData(3f, 52f, 0f, ProblemTypes.AtmospherePressureHigh, ProblemSeverities.Warning)]
        [InlineData(0.5f, 9.5f, 0f, ProblemTypes.AtmosphereOxygenLow, ProblemSeverities.Danger)]
        [InlineData(13f, 0f, 0f, ProblemTypes.AtmosphereOxygenHigh, ProblemSeverities.Danger)]
        [InlineData(2f, 7.8f, 0.2f, ProblemTypes.AtmosphereCarbonDioxideHigh, ProblemSeverities.Warning)]
        [InlineData(2f, 7f, 1f, ProblemTypes.AtmosphereCarbonDioxideHigh, ProblemSeverities.Danger)]
        public void PressureAndGasProblemsAreReported(float o2, float n2, float co2, ProblemTypes type, ProblemSeverities severity)
        {
            using var w = new TestWorld();
            var room = Room(w, false, new AtmosphereData { O2 = o2, N2 = n2, CO2 = co2 });

            w.Tick();

            var problem = w.Buffer<PresentationProblemElement>(room).Single();
            Assert.Equal((type, severity), (problem.ProblemType, problem.ProblemSeverity));
        }

        [Fact]
        public void BreathableAirReportsNothingAndASealedModuleSaysSo()
        {
            using var w = new TestWorld();
            var room = Room(w, false, new AtmosphereData { O2 = 2f, N2 = 8f });
            var sealedRoom = Room(w, true, new AtmosphereData { O2 = 2f, N2 = 8f });

            w.Tick();

            // The same 2 O2 and 8 N2 raise no problem in an unsealed room, while the sealed copy
            // is expected to carry only the informational Sealed entry.
            Assert.Empty(w.Buffer<PresentationProblemElement>(room));
            var problem = w.Buffer<PresentationProblemElement>(sealedRoom).Single();
            Assert.Equal((ProblemTypes.Sealed, ProblemSeverities.Info), (problem.ProblemType, problem.ProblemSeverity));
        }
    }
}
