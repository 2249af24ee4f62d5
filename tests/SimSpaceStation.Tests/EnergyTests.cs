/*
 * Each energy recipe is built as a module type with one energy port and run in a TestWorld. The
 * battery, drain and science tests place a producer and a consumer with no Chain or Connect and
 * still expect energy to move between them. Assertions read receptacle amounts, contained heat,
 * recipe reports and diff or problem buffers after a number of ticks, with 1 energy a tick for
 * every 60 a second. Charged sets a battery's stored charge and its previous charge together so
 * that it can start partly full.
 */
using System.Linq;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.SimSpaceStation.Simulation.Systems.Energy;
using Unity.Entities;
using UnityEngine;
using Xunit;
using ProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;
using static SimSpaceStation.Tests.TestWorld;

namespace SimSpaceStation.Tests
{
    public class EnergyTests
    {
        // Per-second values are 60 times the per-tick ones (one fixed step of 1/60 s a frame).
        public static StationModuleArchetypeProducer Solar(float perSecond, float capacity = 100f) =>
            ModuleType(Recipe<SolarEnergyGenerationRecipeDefinition>(new[] { RecipePort(Resource.Energy, ResourceDirection.Out, capacity) },
                ("_energyGeneratedPerSecond", perSecond)));

        /// <summary>
        /// Heat is expected to scale with the energy the drain actually received, as the
        /// partial-energy test below shows.
        /// </summary>
        public static StationModuleArchetypeProducer Drain(float perSecond, float heatPerSecond = 0f, float capacity = 10f) =>
            ModuleType(Recipe<GenericEnergyDrainRecipeDefinition>(new[] { RecipePort(Resource.Energy, ResourceDirection.In, capacity) },
                ("_energyUsedPerSecond", perSecond), ("_heatGeneratedPerSecond", heatPerSecond)));

        /// <summary>
        /// The single bidirectional port lets the battery both take and give energy. Charging keeps
        /// 90% of what arrives and turns the lost part into heat at one heat per unit lost. With no
        /// curve passed, the discharge curve is a flat zero, so there is no self-discharge.
        /// </summary>
        private static StationModuleArchetypeProducer Battery(AnimationCurve autoDischarge = null) =>
            ModuleType(Recipe<BatteryRecipeDefinition>(new[] { RecipePort(Resource.Energy, ResourceDirection.Bidirectional, 100f, order: 1) },
                ("_storedResource", Resource.Energy), ("_chargeEfficiency", 0.9f), ("_chargeInefficiencyHeatCoefficient", 1f),
                ("_autoDischargeCurve", autoDischarge ?? AnimationCurve.Constant(0f, 1f, 0f))));

        /// <summary>
        /// PreviousChargeAmount is written with the same value as the receptacle, so the recorded
        /// charge matches the new amount before the next tick.
        /// </summary>
        private static Entity Charged(TestWorld w, Entity battery, float amount)
        {
            w.SetReceptacle(battery, (ref ResourceReceptacleElement r) => r.Amount = amount);
            w.SetData(battery, new BatteryRecipeData { PreviousChargeAmount = amount });
            return battery;
        }

        [Fact]
        public void SolarGenerationIsScaledByTemperatureEfficiency()
        {
            using var w = new TestWorld();
            var solar = w.Module(Solar(60f));

            w.Tick();

            // The 60 a second becomes 1 in one tick, with the panel at full operating fraction and
            // a single GeneratedSolar diff.
            Assert.Equal(1f, w.Receptacle(solar).Amount, 4);
            Assert.Equal(1f, w.Data<RecipeReportData>(solar).OperatingFraction);
            var diff = w.Buffer<ResourceDiffElement>(solar).Single().Contents;
            Assert.Equal((Resource.Energy, ResourceChangeCause.GeneratedSolar), (diff.Resource, diff.Reason));

            // Heat of 87.5 is read back as a temperature of 0.875. Over the two ticks the panel
            // then adds 1.5, less than the 2 it would make at full efficiency.
            w.SetData(solar, new ContainedHeatData(87.5f));
            w.Tick(2);

            Assert.Equal(0.875f, w.Data<TemperatureData>(solar).Value, 4);
            Assert.Equal(2.5f, w.Receptacle(solar).Amount, 4);

            // Once disabled, the panel keeps its 2.5 and reports an operating fraction of zero.
            w.SetData(solar, new EnabledData(false));
            w.Tick();

            Assert.Equal(2.5f, w.Receptacle(solar).Amount, 4);
            Assert.Equal(0f, w.Data<RecipeReportData>(solar).OperatingFraction);
        }

        [Fact]
        public void BatteryChargesFromSurplusLosingPartAsHeat()
        {
            using var w = new TestWorld();
            var solar = w.Module(Solar(60f, 10f));
            var battery = w.Module(Battery());

            w.Tick();

            // One tick moves the panel's 1 into the battery, which stores 0.9 and gains 0.1 heat,
            // matching a Waste diff of about -0.1.
            Assert.Equal(0f, w.Receptacle(solar).Amount, 4);
            Assert.Equal(0.9f, w.Receptacle(battery).Amount, 4);
            Assert.Equal(0.1f, w.Data<ContainedHeatData>(battery).Value, 4);
            Assert.Contains(w.Buffer<ResourceDiffElement>(battery), d => d.Contents.Reason == ResourceChangeCause.Waste && d.Contents.Amount < -0.099f);
        }

        [Fact]
        public void BatteryDischargesOnDemandWithoutLoss()
        {
            using var w = new TestWorld();
            var battery = Charged(w, w.Module(Battery()), 50f);
            var drain = w.Module(Drain(60f, capacity: 1f));

            // The drain takes 1 a tick from the battery, so three ticks leave 47, and discharging
            // is expected to make no heat.
            w.Tick(3);

            Assert.Equal(47f, w.Receptacle(battery).Amount, 4);
            Assert.Equal(0f, w.Data<ContainedHeatData>(battery).Value);
            Assert.Equal(1f, w.Data<RecipeReportData>(drain).OperatingFraction);
        }

        [Fact]
        public void BatteryAutoDischargeFollowsItsCurveOverTheChargeFraction()
        {
            using var w = new TestWorld();
            // The curve maps a charge fraction of 0 to 0 and 1 to 60 a second. Full at 100, the
            // battery loses 1 in a tick and that 1 becomes heat. At 50, a fraction of 0.5, it
            // loses 30 a second, or 0.5 a tick, leaving 49.5.
            var battery = Charged(w, w.Module(Battery(AnimationCurve.Linear(0f, 0f, 1f, 60f))), 100f);

            w.Tick();

            Assert.Equal(99f, w.Receptacle(battery).Amount, 3);
            Assert.Equal(1f, w.Data<ContainedHeatData>(battery).Value, 3);

            Charged(w, battery, 50f);
            w.Tick();

            Assert.Equal(49.5f, w.Receptacle(battery).Amount, 3);
        }

        [Fact]
        public void GenericDrainUsesEnergyAndMakesHeatScaledByWhatItGot()
        {
            using var w = new TestWorld();
            // The settings of 60 energy and 120 heat a second are 1 and 2 a tick, so from 1.5 the
            // first tick uses 1 and makes 2 heat with no problem.
            var drain = w.Module(Drain(60f, 120f));
            w.SetReceptacle(drain, (ref ResourceReceptacleElement r) => r.Amount = 1.5f);

            w.Tick();

            Assert.Equal(0.5f, w.Receptacle(drain).Amount, 4);
            Assert.Equal(2f, w.Data<ContainedHeatData>(drain).Value, 4);
            Assert.Empty(w.Buffer<RecipeProblemElement>(drain));

            // The second tick finds only 0.5, so the drain runs at half, adding 1 heat for a total
            // of 3. It reports missing energy and still advertises its full 60 a second as a rate
            // of -60.
            w.Tick();

            Assert.Equal(0.5f, w.Data<RecipeReportData>(drain).OperatingFraction, 4);
            Assert.Equal(3f, w.Data<ContainedHeatData>(drain).Value, 4);
            var problem = w.Buffer<RecipeProblemElement>(drain).Single().Contents;
            Assert.Equal((Resource.Energy, ProblemTypes.NotEnoughResourcesInInputBuffer), (problem.Resource, problem.Reason));
            Assert.Contains(w.Buffer<AdvertisedRateElement>(drain), r => r.Resource == Resource.Energy && r.RatePerSecond == -60f);
        }

        [Fact]
        public void EnergyAboveAnOutputsConfiguredCapacityBecomesHeat()
        {
            // The world is built with a waste-to-heat setting of 2 heat per wasted energy. The
            // panel makes 3 a tick (180 a second) into a capacity of 2, so 1 is wasted and becomes
            // 2 heat.
            using var w = new TestWorld(Asset<WasteEnergyToHeatSystemReference>(("_heatGeneratedPerWasteEnergy", 2f)));
            var solar = w.Module(Solar(180f, 2f));

            w.Tick();

            Assert.Equal(2f, w.Receptacle(solar).Amount, 4);
            Assert.Equal(2f, w.Data<ContainedHeatData>(solar).Value, 4);
            var diffs = w.Buffer<ResourceDiffElement>(solar).Select(d => d.Contents).ToList();
            Assert.Contains(diffs, d => d.Resource == Resource.Energy && d.Reason == ResourceChangeCause.Waste && Mathf.Approximately(d.Amount, -1f));
            Assert.Contains(diffs, d => d.Resource == Resource.Heat && d.Reason == ResourceChangeCause.WasteEnergy && Mathf.Approximately(d.Amount, 2f));
        }

        [Fact]
        public void ScienceTurnsEnergyIntoFundsOncePerSecondOfWork()
        {
            using var w = new TestWorld();
            w.Module(Solar(60f, 10f));
            var science = w.Module(ModuleType(Recipe<SimpleScienceRecipeDefinition>(new[] { RecipePort(Resource.Energy, ResourceDirection.In, 10f) },
                ("_energyUsedPerSecond", 60f), ("_heatGeneratedPerSecond", 6f), ("_currencyGainedPerSecond", 25u))));
            w.Set((ref FundsSingleton f) => f.Value = 100);

            // The panel supplies 1 a tick and science uses 1 a tick, so after 59 ticks there is
            // less than one second of work and no payment. Meanwhile heat builds at 0.1 a tick to
            // 5.9.
            w.Tick(59);

            Assert.Equal(100UL, w.Get<FundsSingleton>().Value);
            Assert.Equal(5.9f, w.Data<ContainedHeatData>(science).Value, 3);

            // Two more ticks pass 60, one full second of work, which adds one payment of 25.
            w.Tick(2);

            Assert.Equal(125UL, w.Get<FundsSingleton>().Value);
            Assert.Equal(1f, w.Data<RecipeReportData>(science).OperatingFraction);
        }

        [Fact]
        public void UnpoweredScienceEarnsNothingAndReportsMissingEnergy()
        {
            using var w = new TestWorld();
            var science = w.Module(ModuleType(Recipe<SimpleScienceRecipeDefinition>(new[] { RecipePort(Resource.Energy, ResourceDirection.In, 10f) },
                ("_energyUsedPerSecond", 60f), ("_currencyGainedPerSecond", 25u))));
            w.Set((ref FundsSingleton f) => f.Value = 100);

            // With no energy source, two seconds of ticks leave funds at 100, the accumulated work
            // time at zero, and a single missing-energy problem.
            w.Tick(120);

            Assert.Equal(100UL, w.Get<FundsSingleton>().Value);
            Assert.Equal(0f, w.Data<SimpleScienceRecipeData>(science).AccumulatedScienceTime);
            Assert.Equal(ProblemTypes.NotEnoughResourcesInInputBuffer, w.Buffer<RecipeProblemElement>(science).Single().Contents.Reason);
        }
    }
}
