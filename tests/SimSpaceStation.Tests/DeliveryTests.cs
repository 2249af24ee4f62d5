using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Entities;
using Xunit;
using ProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;
using static SimSpaceStation.Tests.TestWorld;

namespace SimSpaceStation.Tests
{
    public class DeliveryTests
    {
        private static ResourceDeliveryPromiseId Order(TestWorld w, Entity module, uint id, float amount)
        {
            // OrderTime is the id, so lower ids count as older orders.
            var promise = new ResourceDeliveryPromiseElement
            {
                Id = new ResourceDeliveryPromiseId(ResourceDeliveryPromiseIdType.ManualRefill, id), Resource = Resource.LiquidWater, Amount = amount, OrderTime = id, Entity = module,
            };
            w.Em.GetBuffer<ResourceDeliveryPromiseElement>(module).Add(promise);
            return promise.Id;
        }

        private static Entity Dock(TestWorld w) => w.Module(Asset<StationModuleArchetypeProducer>(("_isDockingPort", true)));

        private static Entity Tank(TestWorld w, float capacity = 200f) => w.Module(ResourceFlowTests.Store(Resource.LiquidWater, ResourceDirection.In, capacity));

        [Fact]
        public void NextRocketTakesOrdersUpToItsCapacityAndLaunchesAtItsTime()
        {
            using var w = new TestWorld();
            Dock(w);
            var tank = Tank(w);
            var first = Order(w, tank, 1, 60f);
            var tooBig = Order(w, tank, 2, 50f);
            var third = Order(w, tank, 3, 30f);
            w.Set((ref ResourceDeliveryConfigurationSingleton c) =>
            {
                c.NextLaunchCapacity = 100f;
                c.NextLaunchTime = 0.5f;
            });

            w.Tick();
            // Orders are only assigned to a rocket once a fill is asked for.
            Assert.Equal(0, w.Singleton<NextLaunchOrderIdCollectionSingletonElement>().Length);

            w.Set((ref ResourceDeliveryConfigurationSingleton c) => c.FillNextDeliveryNow = true);
            w.Tick();
            var next = w.Singleton<NextLaunchOrderIdCollectionSingletonElement>();
            // 60 fits the 100, 60 + 50 = 110 does not, and 60 + 30 = 90 does, so the 50 is
            // skipped.
            Assert.Equal(new[] { first, third }, new[] { next[0].Id, next[1].Id });
            Assert.Equal(2, next.Length);

            // 29 ticks is just short of 0.5 s. The 30th tick reaches the launch time.
            w.Tick(27);
            Assert.Equal(0f, w.Receptacle(tank).Amount);

            w.Tick();
            Assert.Equal(90f, w.Receptacle(tank).Amount);
            Assert.Equal(tooBig, w.Em.GetBuffer<ResourceDeliveryPromiseElement>(tank)[0].Id);
            // The next launch is 120 s after this one: 0.5 + 120.
            Assert.Equal(120.5f, w.Get<ResourceDeliveryConfigurationSingleton>().NextLaunchTime);
        }

        [Fact]
        public void RocketsLaunchOnlyWhileAnEnabledDockingPortExists()
        {
            using var w = new TestWorld();
            var tank = Tank(w);
            Order(w, tank, 1, 40f);
            w.Set((ref ResourceDeliveryConfigurationSingleton c) =>
            {
                c.AutoFillNextDeliveryEnabled = true;
                c.NextLaunchTime = 0.1f;
            });
            var port = Dock(w);
            w.Em.SetComponentData(port, new EnabledData(false));

            w.Tick(10);

            Assert.Equal(0f, w.Receptacle(tank).Amount);
            // With the port disabled the launch time does not move on, even though it has passed.
            Assert.Equal(0.1f, w.Get<ResourceDeliveryConfigurationSingleton>().NextLaunchTime);

            w.Em.SetComponentData(port, new EnabledData(true));
            w.Tick();

            Assert.Equal(40f, w.Receptacle(tank).Amount);
        }

        [Fact]
        public void LaunchNowCostsTenPerSecondSavedAndNeedsTheFunds()
        {
            using var w = new TestWorld();
            Dock(w);
            var tank = Tank(w);
            Order(w, tank, 1, 40f);
            w.Set((ref FundsSingleton f) => f.Value = 100);
            w.Set((ref ResourceDeliveryConfigurationSingleton c) =>
            {
                c.AutoFillNextDeliveryEnabled = true;
                c.NextLaunchTime = 10f;
            });
            w.Tick(60);
            // After 60 ticks (1 s), 9 s are left, and at ten per second that costs 90.
            Assert.Equal(90UL, w.Get<ResourceDeliveryConfigurationSingleton>().ForceLaunchCost);

            w.Set((ref FundsSingleton f) => f.Value = 89);
            w.Set((ref ResourceDeliveryConfigurationSingleton c) => c.LaunchNow = true);
            w.Tick();

            // A launch request that cannot be paid is dropped, and the funds are left alone.
            Assert.False(w.Get<ResourceDeliveryConfigurationSingleton>().LaunchNow);
            Assert.Equal(0f, w.Receptacle(tank).Amount);
            Assert.Equal(89UL, w.Get<FundsSingleton>().Value);

            w.Set((ref FundsSingleton f) => f.Value = 100);
            w.Set((ref ResourceDeliveryConfigurationSingleton c) => c.LaunchNow = true);
            w.Tick();

            Assert.Equal(40f, w.Receptacle(tank).Amount);
            // 100 - 90 = 10.
            Assert.Equal(10UL, w.Get<FundsSingleton>().Value);
        }

        [Fact]
        public void AutoRefillOrdersUpToTheMaximumWhileFundsAllow()
        {
            using var w = new TestWorld();
            Dock(w);
            var tank = Tank(w, 100f);
            w.SetReceptacle(tank, (ref ResourceReceptacleElement r) =>
            {
                r.Amount = 10f;
                r.AutoRefillThresholdFraction = 0.2f;
                r.AutoRefillMaxFraction = 0.8f;
            });
            Order(w, tank, 1, 5f);
            var floored = Tank(w, 100f);
            w.SetReceptacle(floored, (ref ResourceReceptacleElement r) =>
            {
                r.Amount = 10.3f;
                r.AutoRefillThresholdFraction = 0.8f;
                r.AutoRefillMaxFraction = 0.8f;
            });
            w.Set((ref FundsSingleton f) => f.Value = 1000);
            w.Set((ref ResourceDeliveryConfigurationSingleton c) =>
            {
                c.AutoFillNextDeliveryEnabled = true;
                c.NextLaunchTime = 0.5f;
            });

            w.Tick(2);

            var promise = w.Em.GetBuffer<ResourceDeliveryPromiseElement>(tank)[1];
            Assert.Equal(ResourceDeliveryPromiseIdType.AutoRefill, promise.Id.IdType);
            // 100 x 0.8 = 80, minus the 10 held and the 5 already ordered, gives 65. It sits at
            // index 1, after the manual order.
            Assert.Equal(65f, promise.Amount);
            // 69.7 costs 139.4, floored to 139 for 69.5: the 0.2 still missing costs 0 and is not ordered
            Assert.Equal(69.5f, Assert.Single(w.Buffer<ResourceDeliveryPromiseElement>(floored)).Amount);
            // 1000 - 65 x 2 - 139 = 731.
            Assert.Equal(731UL, w.Get<FundsSingleton>().Value);

            w.Tick(28);

            // The rocket arrives 30 ticks (0.5 s) in: 10 + 5 + 65 = 80.
            Assert.Equal(80f, w.Receptacle(tank).Amount);
            Assert.Equal(0, w.Em.GetBuffer<ResourceDeliveryPromiseElement>(tank).Length);
        }

        [Fact]
        public void AutoRefillReportsMissingFunds()
        {
            using var w = new TestWorld();
            var tank = Tank(w, 100f);
            w.SetReceptacle(tank, (ref ResourceReceptacleElement r) =>
            {
                r.AutoRefillThresholdFraction = 0.2f;
                r.AutoRefillMaxFraction = 0.8f;
            });
            // 159 is one short of 160, the price of 80 units at 2 each.
            w.Set((ref FundsSingleton f) => f.Value = 159);

            w.Tick();

            Assert.Equal(0, w.Em.GetBuffer<ResourceDeliveryPromiseElement>(tank).Length);
            // A refill that cannot be paid in full orders nothing and spends nothing.
            Assert.Equal(159UL, w.Get<FundsSingleton>().Value);
            var problem = w.Em.GetBuffer<RecipeProblemElement>(tank)[0].Contents;
            Assert.Equal((Resource.LiquidWater, ProblemTypes.NotEnoughFundsToAutoRefillBuffer), (problem.Resource, problem.Reason));
        }
    }
}
