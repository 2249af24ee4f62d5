/*
 * Checks how a resource moves between module receptacles over fixed steps, with no module
 * connected to another. It covers transfers capped by each port's rate and capacity, the per-tick
 * diff and advertised-rate buffers, which outputs drain and which inputs fill first by order,
 * random turns within one order, and storage that takes a surplus and gives it back later. Each
 * test builds modules with Store, sets starting amounts with SetReceptacle, ticks and compares
 * amounts. The expected numbers are rates per second times 1/60 s steps.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Modules;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Xunit;
using static SimSpaceStation.Tests.TestWorld;

namespace SimSpaceStation.Tests
{
    public class ResourceFlowTests
    {
        // A module type with one port and a recipe that only keeps it (storage has no system of its own).
        public static StationModuleArchetypeProducer Store(Resource resource, ResourceDirection direction, float capacity, sbyte order = 0, float rate = 600f) =>
            ModuleType(Recipe<StorageRecipeDefinition>(new[] { RecipePort(resource, direction, capacity, rate, order) }));

        [Fact]
        public void ResourcesFlowToConsumersEachTickAndDiffsKeepOneTick()
        {
            using var w = new TestWorld();
            var producer = w.Module(Store(Resource.Energy, ResourceDirection.Out, 100f, rate: 120f));
            var consumer = w.Module(EnergyTests.Drain(60f));
            w.SetReceptacle(producer, (ref ResourceReceptacleElement r) => r.Amount = 100f);

            w.Tick(3);

            // Each step the producer's 120 per second sends 2 and the drain uses 1 of its 60 per
            // second: after three steps 100 - 6 = 94 is left in the producer and 6 - 3 = 3 remains
            // in the consumer.
            Assert.Equal(94f, w.Receptacle(producer).Amount, 3);
            Assert.Equal(3f, w.Receptacle(consumer).Amount, 3);
            var diffs = w.Em.GetBuffer<ResourceDiffElement>(consumer);
            // Only one step's entries are expected, not three steps' worth; the first is the
            // drain's -1 for operating.
            Assert.Equal(2, diffs.Length);
            Assert.Equal(Resource.Energy, diffs[0].Contents.Resource);
            Assert.Equal(-1f, diffs[0].Contents.Amount, 3);
            Assert.Equal(ResourceChangeCause.Operating, diffs[0].Contents.Reason);
            Assert.Equal(1, w.Em.GetBuffer<AdvertisedRateElement>(consumer).Length);
        }

        [Fact]
        public void OutputsDrainAndInputsFillInTheirOrder()
        {
            using var w = new TestWorld();
            var late = w.Module(Store(Resource.Energy, ResourceDirection.Out, 10f, order: 1, rate: 60f));
            var early = w.Module(Store(Resource.Energy, ResourceDirection.Out, 10f, order: 0, rate: 60f));
            var alsoLate = w.Module(Store(Resource.Energy, ResourceDirection.Out, 10f, order: 1, rate: 60f));
            w.Module(Store(Resource.Energy, ResourceDirection.In, 100f, rate: 60f));
            var source = w.Module(Store(Resource.LiquidWater, ResourceDirection.Out, 10f, rate: 60f));
            var fillsLate = w.Module(Store(Resource.LiquidWater, ResourceDirection.In, 10f, order: 1));
            var fillsEarly = w.Module(Store(Resource.LiquidWater, ResourceDirection.In, 10f, order: 0));
            var alsoFillsLate = w.Module(Store(Resource.LiquidWater, ResourceDirection.In, 10f, order: 1));
            foreach (var output in new[] { late, early, alsoLate, source })
            {
                w.SetReceptacle(output, (ref ResourceReceptacleElement r) => r.Amount = 10f);
            }

            // A single module of the first order stays ahead of the shuffled group of the next one, tick after tick.
            w.Tick(9);

            Assert.Equal(10f, w.Receptacle(late).Amount);
            Assert.Equal(10f, w.Receptacle(alsoLate).Amount);
            // The single energy input takes 1 per step at 60 per second, all of it from early
            // (order 0). Nine steps leave early with 1 and both order-1 outputs full, while water
            // fills fillsEarly by the same 1 per step.
            Assert.Equal(1f, w.Receptacle(early).Amount, 3);
            Assert.Equal(9f, w.Receptacle(fillsEarly).Amount, 3);
            Assert.Equal(0f, w.Receptacle(fillsLate).Amount + w.Receptacle(alsoFillsLate).Amount);
        }

        [Fact]
        public void TwoModulesOfOneOrderTakeTurnsAtRandom()
        {
            using var w = new TestWorld();
            var drains = new[] { w.Module(Store(Resource.Energy, ResourceDirection.Out, 30f)), w.Module(Store(Resource.Energy, ResourceDirection.Out, 30f)) };
            w.Module(Store(Resource.Energy, ResourceDirection.In, 100f, rate: 60f));
            var source = w.Module(Store(Resource.LiquidWater, ResourceDirection.Out, 100f, rate: 60f));
            var fills = new[] { w.Module(Store(Resource.LiquidWater, ResourceDirection.In, 30f)), w.Module(Store(Resource.LiquidWater, ResourceDirection.In, 30f)) };
            foreach (var output in new[] { drains[0], drains[1], source })
            {
                // The water source starts at 100 and the drains at 30.
                w.SetReceptacle(output, (ref ResourceReceptacleElement r) => r.Amount = output == source ? 100f : 30f);
            }

            w.Tick(20);

            // At the input's 60 per second, 20 steps move 20 in all; each drain must have given
            // between 0.5 and 20 of it, so both took turns, and the same holds for the fills.
            Assert.All(drains, m => Assert.InRange(w.Receptacle(m).Amount, 10f, 29.5f));
            Assert.All(fills, m => Assert.InRange(w.Receptacle(m).Amount, 0.5f, 20f));
        }

        [Fact]
        public void FlowKeepsWithinConfiguredCapacityAndRates()
        {
            using var w = new TestWorld();
            var producer = w.Module(Store(Resource.Energy, ResourceDirection.Out, 100f, rate: 120f));
            var capped = w.Module(Store(Resource.Energy, ResourceDirection.In, 10f));
            var slow = w.Module(Store(Resource.LiquidWater, ResourceDirection.In, 10f, rate: 30f));
            var water = w.Module(Store(Resource.LiquidWater, ResourceDirection.Out, 10f));
            w.SetReceptacle(producer, (ref ResourceReceptacleElement r) => r.Amount = 100f);
            // A configured fraction of half of 10 leaves room for 5.
            w.SetReceptacle(capped, (ref ResourceReceptacleElement r) => r.ConfiguredCapacityFraction = 0.5f);
            w.SetReceptacle(water, (ref ResourceReceptacleElement r) => r.Amount = 10f);
            var template = w.Em.GetBuffer<ArchetypeReceptacleElement>(w.Em.GetComponentData<StationModuleData>(slow).ArchetypeEntity);
            // The archetype's receptacle template is edited after the module exists; the expected
            // capacity of 20 and rate of 30 per second show that the module picks up the change on
            // the next step.
            template[0] = new ArchetypeReceptacleElement { Resource = Resource.LiquidWater, Direction = ResourceDirection.In, Capacity = 20f, MaxRatePerSecond = 30f };

            w.Tick();

            // Capped gets 2 from the producer's 120 per second, and slow gets 0.5 at its own 30
            // per second.
            Assert.Equal(2f, w.Receptacle(capped).Amount, 3);
            Assert.Equal(0.5f, w.Receptacle(slow).Amount, 3);
            Assert.Equal(20f, w.Receptacle(slow).Capacity);

            w.Tick(5);

            // Five more steps would bring 10 more, but capped holds at 5, so only 5 have left the
            // producer.
            Assert.Equal(5f, w.Receptacle(capped).Amount, 3);
            Assert.Equal(95f, w.Receptacle(producer).Amount, 3);
        }

        [Fact]
        public void StorageTakesTheSurplusAndSuppliesItLater()
        {
            using var w = new TestWorld();
            var producer = w.Module(Store(Resource.Energy, ResourceDirection.Out, 10f, rate: 60f));
            var consumer = w.Module(Store(Resource.Energy, ResourceDirection.In, 10f, rate: 30f));
            var storage = w.Module(Store(Resource.Energy, ResourceDirection.Bidirectional, 10f, order: 1));
            w.SetReceptacle(producer, (ref ResourceReceptacleElement r) => r.Amount = 1f);
            w.SetReceptacle(storage, (ref ResourceReceptacleElement r) => r.Amount = 5f);

            w.Tick();

            // The producer's whole 1 goes out; the consumer takes its 0.5 per step at 30 per
            // second, and the order-1 storage takes the other 0.5.
            Assert.Equal(0.5f, w.Receptacle(consumer).Amount, 3);
            Assert.Equal(5.5f, w.Receptacle(storage).Amount, 3);

            w.Tick();

            // With the producer empty, the consumer's 0.5 comes from storage.
            Assert.Equal(1f, w.Receptacle(consumer).Amount, 3);
            Assert.Equal(5f, w.Receptacle(storage).Amount, 3);
        }
    }
}
