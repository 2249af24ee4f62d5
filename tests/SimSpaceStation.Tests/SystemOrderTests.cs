/*
 * Checks that the fixed-step order in TestWorld.SystemOrder lets solar energy be generated, piped,
 * used by a drain and turned into heat and temperature within a single step. It also checks that
 * every module type under ModuleTypes in Resources can run chained together for 600 steps without
 * any temperature or atmosphere total becoming NaN.
 */
using System.Linq;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using UnityEngine;
using Xunit;
using static SimSpaceStation.Tests.TestWorld;

namespace SimSpaceStation.Tests
{
    public class SystemOrderTests
    {
        [Fact]
        public void EnergyMadeInATickIsPipedUsedAndItsHeatBecomesTemperatureInThatTick()
        {
            using var w = new TestWorld();
            w.Module(EnergyTests.Solar(60f, 10f));
            var drain = w.Module(EnergyTests.Drain(60f, 1200f));

            w.Tick();

            // All four results must hold after one tick, which needs generation, piping, draining,
            // heat application and temperature to run in that sequence within one step.
            Assert.Equal(1f, w.Data<RecipeReportData>(drain).OperatingFraction);
            Assert.Equal(0f, w.Receptacle(drain).Amount, 4);
            Assert.Equal(20f, w.Data<ContainedHeatData>(drain).Value, 3);
            Assert.Equal(0.2f, w.Data<TemperatureData>(drain).Value, 4);
        }

        [Fact]
        public void TheGamesModuleTypesRunTogetherWithoutFaults()
        {
            using var w = new TestWorld();
            var types = Resources.LoadAll<StationModuleArchetypeProducer>("ModuleTypes");
            var modules = types.Select(t => w.Module(t)).ToArray();
            w.Chain(modules);
            // Modules with an atmosphere are unsealed and enabled so that the atmosphere systems
            // act on them during the run.
            foreach (var module in modules.Where(m => w.Em.HasComponent<ContainedAtmosphereData>(m)))
            {
                w.SetData(module, new ModuleSealedData(false));
                w.SetData(module, new EnabledData(true));
            }

            w.Tick(600);

            // The count is pinned at twelve, so the number of types in the folder is part of the
            // check.
            Assert.Equal(12, types.Length);
            Assert.All(modules, m => Assert.False(float.IsNaN(w.Data<TemperatureData>(m).Value)));
            Assert.All(modules.Where(m => w.Em.HasComponent<ContainedAtmosphereData>(m)), m => Assert.False(float.IsNaN(w.Data<ContainedAtmosphereData>(m).Value.Total)));
        }
    }
}
