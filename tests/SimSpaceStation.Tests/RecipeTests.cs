/*
 * Runs the recipe systems in a TestWorld and checks what one or a few fixed steps do to
 * receptacles, gas amounts, RecipeReportData and the recipe problem buffer. Hydroponics and
 * Electrolysis build module types whose recipe assets get their per-second rates by serialized
 * field name. Fill writes energy into receptacle 0 and water into receptacle 1, the order
 * EnergyAndWater declares. The expected numbers are per-second rates times one 1/60 s step, scaled
 * by the operating fraction when an input runs short. Later tests cover disabled recipes, how one
 * recipe asset is baked onto a shared recipe entity, and the text commands of the debug recipe.
 */
using System.Linq;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Collections;
using Unity.Entities;
using UnityEngine.StandIn;
using Xunit;
using ProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;
using static SimSpaceStation.Tests.TestWorld;

namespace SimSpaceStation.Tests
{
    public class RecipeTests
    {
        /// <summary>
        /// Putting energy first and water second fixes the receptacle indices the tests read; both
        /// ports hold 10 and keep the default rate of 600 per second.
        /// </summary>
        private static readonly RecipePort[] EnergyAndWater =
        {
            RecipePort(Resource.Energy, ResourceDirection.In, 10f), RecipePort(Resource.LiquidWater, ResourceDirection.In, 10f),
        };

        /// <summary>
        /// An atmosphere capacity of 10 gives the module a contained atmosphere to take CO2 from
        /// and put O2 into.
        /// </summary>
        private static Entity Hydroponics(TestWorld w) =>
            w.Module(ModuleType(Recipe<HydroponicsRecipeDefinition>(EnergyAndWater,
                ("_energyUsedPerSecond", 60f), ("_maxWaterUsedPerSecond", 6f), ("_maxCo2ToO2ConversionPerSecond", 3f)), atmosphereCapacity: 10f));

        private static Entity Electrolysis(TestWorld w) =>
            w.Module(ModuleType(Recipe<ElectrolysisRecipeDefinition>(EnergyAndWater,
                ("_energyUsedPerSecond", 60f), ("_maxWaterUsedPerSecond", 6f), ("_maxO2ProducedPerSecond", 3f)), atmosphereCapacity: 10f));

        /// <summary>
        /// Amounts are set directly rather than moved in, so each test starts from known inputs.
        /// </summary>
        private static void Fill(TestWorld w, Entity module, float energy, float water)
        {
            w.SetReceptacle(module, (ref ResourceReceptacleElement r) => r.Amount = energy, 0);
            w.SetReceptacle(module, (ref ResourceReceptacleElement r) => r.Amount = water, 1);
        }

        private static AtmosphereData Air(TestWorld w, Entity module) => w.Data<ContainedAtmosphereData>(module).Value;

        [Fact]
        public void HydroponicsTurnsCo2AndWaterIntoO2WithEnergy()
        {
            using var w = new TestWorld();
            var farm = Hydroponics(w);
            Fill(w, farm, 10f, 10f);
            w.SetData(farm, new ContainedAtmosphereData(new AtmosphereData { CO2 = 1f }));

            w.Tick();

            // One step at 60 energy, 6 water and 3 CO2 per second uses 1 energy and 0.1 water and
            // turns 0.05 CO2 into 0.05 O2, so energy goes from 10 to 9, water from 10 to 9.9 and
            // CO2 from 1 to 0.95.
            Assert.Equal(9f, w.Receptacle(farm, 0).Amount, 4);
            Assert.Equal(9.9f, w.Receptacle(farm, 1).Amount, 4);
            Assert.Equal(0.95f, Air(w, farm).CO2, 4);
            Assert.Equal(0.05f, Air(w, farm).O2, 4);
            Assert.Equal(1f, w.Data<RecipeReportData>(farm).OperatingFraction);
        }

        [Fact]
        public void HydroponicsWorksOnlyAsFastAsItsScarcestInput()
        {
            using var w = new TestWorld();
            var farm = Hydroponics(w);
            Fill(w, farm, 10f, 10f);
            w.SetData(farm, new ContainedAtmosphereData(new AtmosphereData { CO2 = 0.01f }));

            w.Tick();

            // 0.01 CO2 is a fifth of the 0.05 a full step converts, so the fraction is 0.2, energy
            // use falls from 1 to 0.2 and 9.8 is left.
            Assert.Equal(0.2f, w.Data<RecipeReportData>(farm).OperatingFraction, 4);
            Assert.Equal(9.8f, w.Receptacle(farm, 0).Amount, 4);
            Assert.Equal(0f, Air(w, farm).CO2, 4);
        }

        [Fact]
        public void ElectrolysisSplitsWaterIntoO2WithEnergy()
        {
            using var w = new TestWorld();
            var splitter = Electrolysis(w);
            Fill(w, splitter, 10f, 0.05f);

            w.Tick();

            // 0.05 water is half the 0.1 a full step needs, so at a fraction of 0.5 the splitter
            // uses 0.5 energy and all the water, and makes half of 0.05 O2.
            Assert.Equal(0.5f, w.Data<RecipeReportData>(splitter).OperatingFraction, 4);
            Assert.Equal(9.5f, w.Receptacle(splitter, 0).Amount, 4);
            Assert.Equal(0f, w.Receptacle(splitter, 1).Amount, 4);
            Assert.Equal(0.025f, Air(w, splitter).O2, 4);

            // A splitter that needs no water works at its energy's pace instead of turning its amounts to NaN.
            var dry = w.Module(ModuleType(Recipe<ElectrolysisRecipeDefinition>(EnergyAndWater,
                ("_energyUsedPerSecond", 60f), ("_maxWaterUsedPerSecond", 0f), ("_maxO2ProducedPerSecond", 3f)), atmosphereCapacity: 10f));
            Fill(w, dry, 10f, 0f);
            w.Tick();

            // Energy alone sets the pace: a full step uses 1 energy and makes 3/60 = 0.05 O2.
            Assert.Equal(9f, w.Receptacle(dry, 0).Amount, 4);
            Assert.Equal(0.05f, Air(w, dry).O2, 4);
        }

        [Fact]
        public void ARecipeShortOfInputReportsItAndProblemsResetEachTick()
        {
            using var w = new TestWorld();
            var farm = Hydroponics(w);
            var splitter = Electrolysis(w);
            Fill(w, farm, 10f, 0f);
            w.SetData(farm, new ContainedAtmosphereData(new AtmosphereData { CO2 = 1f }));

            // The splitter is never filled, so both its inputs are short; Single after three ticks
            // shows the farm's problem is not added again on each tick.
            w.Tick(3);

            var problem = w.Buffer<RecipeProblemElement>(farm).Single().Contents;
            Assert.Equal((Resource.LiquidWater, ProblemTypes.NotEnoughResourcesInInputBuffer), (problem.Resource, problem.Reason));
            // The splitter's problems are expected in port order, energy before water.
            Assert.Equal(new[] { Resource.Energy, Resource.LiquidWater }, w.Buffer<RecipeProblemElement>(splitter).Select(p => p.Contents.Resource));
            Assert.Equal(0f, w.Data<RecipeReportData>(farm).OperatingFraction);
            // The farm is short of water and spends none of its energy.
            Assert.Equal(10f, w.Receptacle(farm, 0).Amount);

            Fill(w, farm, 10f, 10f);
            Fill(w, splitter, 10f, 10f);
            // One tick with full inputs is expected to empty both problem buffers.
            w.Tick();

            Assert.Empty(w.Buffer<RecipeProblemElement>(farm));
            Assert.Empty(w.Buffer<RecipeProblemElement>(splitter));
        }

        [Fact]
        public void DisabledRecipesDoNothing()
        {
            using var w = new TestWorld();
            var farm = Hydroponics(w);
            Fill(w, farm, 10f, 10f);
            w.SetData(farm, new ContainedAtmosphereData(new AtmosphereData { CO2 = 1f }));
            w.SetData(farm, new EnabledData(false));

            // With EnabledData false the farm is expected to leave its inputs and atmosphere
            // untouched and to report no shortage.
            w.Tick();

            Assert.Equal(10f, w.Receptacle(farm, 0).Amount);
            Assert.Equal(0f, Air(w, farm).O2);
            Assert.Empty(w.Buffer<RecipeProblemElement>(farm));
        }

        [Fact]
        public void RecipeDefinitionsBakeTheirValuesOntoOneSharedRecipeEntity()
        {
            using var w = new TestWorld();
            // One recipe asset is used by two module types; TestWorld bakes recipes through a
            // dictionary that every type in the world shares, keyed by the asset.
            var recipe = Recipe<HydroponicsRecipeDefinition>(EnergyAndWater, ("_energyUsedPerSecond", 60f), ("_maxWaterUsedPerSecond", 6f));
            var first = w.Module(ModuleType(recipe, atmosphereCapacity: 10f));
            // The second type has no atmosphere capacity, yet it still gets the recipe's
            // per-module data and receptacles.
            var second = w.Module(ModuleType(recipe));

            var entity = w.Data<StationModuleData>(first).RecipeEntity;
            Assert.Equal(entity, w.Data<StationModuleData>(second).RecipeEntity);
            Assert.True(w.Em.HasComponent<RecipeTag>(entity));
            Assert.Equal(6f, w.Data<Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data.HydroponicsRecipeParams>(entity).MaxWaterUsedPerSecond);
            Assert.Equal(new[] { Resource.Energy, Resource.LiquidWater }, w.Buffer<RecipeRequiredResourceElement>(entity).Select(r => r.Resource));
            // Advertised rates follow the port order: 60 energy and 6 water per second, taken from
            // the serialized fields.
            Assert.Equal(new[] { 60f, 6f }, w.Buffer<RecipeAdvertisedRateElement>(entity).Select(r => r.RatePerSecond));
            Assert.True(w.Em.HasComponent<Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data.HydroponicsRecipeData>(second));
            // The receptacle capacity comes from the port's 10.
            Assert.Equal(10f, w.Buffer<ResourceReceptacleElement>(second)[1].Capacity);
        }

        [Fact]
        public void TheDebugModulesCommandAddsGasOnceAndIsCleared()
        {
            using var w = new TestWorld();
            // DebugRecipeDefinition is given no ports or fields, so it is made with Asset
            // directly.
            var debug = w.Module(ModuleType(Asset<DebugRecipeDefinition>(), atmosphereCapacity: 10f));
            // The command is a fixed 128-byte string; the test expects "atmo add <gas> <amount>"
            // to add the amount to that gas once and then clear the string.
            w.SetData(debug, new DebugCommandData { Value = new FixedString128Bytes("atmo add o2 2.5") });

            w.Tick(2);

            Assert.Equal(2.5f, Air(w, debug).O2, 3);
            Assert.Equal(0, w.Data<DebugCommandData>(debug).Value.Length);

            w.SetData(debug, new DebugCommandData { Value = new FixedString128Bytes("atmo add n2 -1") });
            w.Tick();

            // A negative amount is applied as given and takes N2 below zero.
            Assert.Equal(-1f, Air(w, debug).N2, 3);

            // A command short of its words changes nothing and is cleared.
            foreach (var command in new[] { "atmo", "atmo add o2" })
            {
                w.SetData(debug, new DebugCommandData { Value = new FixedString128Bytes(command) });
                w.Tick();
                Assert.Equal(0, w.Data<DebugCommandData>(debug).Value.Length);
            }

            Assert.Equal(2.5f, Air(w, debug).O2, 3);
            // No exception may have been recorded while the commands that lack words were handled.
            Assert.Empty(Engine.Exceptions);
        }
    }
}
