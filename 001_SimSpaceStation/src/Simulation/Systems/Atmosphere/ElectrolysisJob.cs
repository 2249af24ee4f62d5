using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using static Unity.Mathematics.math;
using ProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
	[BurstCompile]
	[WithAll(typeof(ElectrolysisRecipeData), typeof(StationModuleData))]
	[WithNone(typeof(StationModuleConstructionData))]
	public partial struct ElectrolysisJob : IJobEntity
	{
		/// <summary>
		/// Delta-time of the system that this job is running in.
		/// </summary>
		public float Dt;

		/// <summary>
		/// Access to resolve the recipe entity in <see cref="StationModuleData"/>. 
		/// </summary>
		[ReadOnly]
		public ComponentLookup<ElectrolysisRecipeParams> RecipeParamsLookup;

		/// <summary>
		/// Turns energy and water into O2 at the highest rate the inputs and temperature allow.
		/// </summary>
		private void Execute(
			ref DynamicBuffer<ResourceReceptacleElement> incomingResourcesBuffer,
			ref RecipeReportData recipeReportData,
			ref DynamicBuffer<ResourceDiffElement> resourceDiffs,
			ref DynamicBuffer<AdvertisedRateElement> advertisedRates,
			ref DynamicBuffer<RecipeProblemElement> recipeProblemBuffer,
			ref ContainedAtmosphereData atmosphereData,
			in EnabledData enabledData,
			in StationModuleData stationModuleData,
			in TemperatureData temperatureData)
		{
			//Early-out because we're not enabled
			if (!enabledData)
			{
				// Returning here also skips the advertised rates and the diffs.
				recipeReportData.OperatingFraction = 0f;
				return;
			}

			//Get our recipe
			var recipe = RecipeParamsLookup[stationModuleData.RecipeEntity];

			//Figure out how much energy we want to use based on time
			var maxEnergyUsed = Dt * recipe.EnergyUsedPerSecond;

			//Figure out how much energy we can accommodate
			var (energyReceptacle, energyBufferIndex) = incomingResourcesBuffer.GetInput(Resource.Energy);
			var actualEnergyAmount = energyReceptacle.Amount;
			var maxEnergyAmountForOperation = min(actualEnergyAmount, maxEnergyUsed);
			// Share of the wanted energy on hand, where a recipe needing none counts as fully
			// supplied; for example, 0.5 available of 2 wanted gives 0.25.
			var energyProductionModifierHax = maxEnergyUsed > 0f ? maxEnergyAmountForOperation / maxEnergyUsed : 1f;

			//Figure out how much water we want to use based on time
			var maxWaterUsed = Dt * recipe.MaxWaterUsedPerSecond;

			//Figure out how much water we can accommodate
			var (waterReceptacle, waterBufferIndex) = incomingResourcesBuffer.GetInput(Resource.LiquidWater);
			var actualWaterAmount = waterReceptacle.Amount;
			var operatingWaterAmountForOperation = min(actualWaterAmount, maxWaterUsed);
			var waterProductionModifierHax = maxWaterUsed > 0f ? operatingWaterAmountForOperation / maxWaterUsed : 1f;

			// The scarcest input limits the run, then temperature efficiency scales it; for
			// example, energy 0.25, water 1 and efficiency 0.8 give 0.2.
			var operatingFraction = temperatureData.Efficiency * min(energyProductionModifierHax, waterProductionModifierHax);

			recipeReportData.OperatingFraction = operatingFraction;

			// Problems are reported only when nothing ran, and only for inputs that were fully
			// missing; a zero caused by temperature alone adds none.
			if (operatingFraction <= 0d)
			{
				if (energyProductionModifierHax <= 0f)
				{
					recipeProblemBuffer.Add(new RecipeProblemElement(Resource.Energy,
						ProblemTypes.NotEnoughResourcesInInputBuffer));
				}

				if (waterProductionModifierHax <= 0f)
				{
					recipeProblemBuffer.Add(new RecipeProblemElement(Resource.LiquidWater,
						ProblemTypes.NotEnoughResourcesInInputBuffer));
				}
			}
			else
			{
				//Take the resources out of the input receptacles.
				var energyUsed = operatingFraction * maxEnergyUsed;
				var waterUsed  = operatingFraction * maxWaterUsed;
				// Use is based on the operating fraction, not on the amounts available, so energy
				// and water fall in step.
				incomingResourcesBuffer[energyBufferIndex] = energyReceptacle.WithAmount(energyReceptacle.Amount - energyUsed);
				incomingResourcesBuffer[waterBufferIndex]  = waterReceptacle.WithAmount(waterReceptacle.Amount             - waterUsed);

				var atmoStorage = atmosphereData.Value;

				//Produce O2 based on the operating fraction.
				atmoStorage.O2 += operatingFraction * Dt * recipe.MaxO2ProducedPerSecond;

				// Assigned back because atmoStorage is a copy of the struct.
				atmosphereData = new ContainedAtmosphereData
				{
					Value = atmoStorage
				};
			}

			//Advertise our needed input resources and record what was used based on
			//the operating fraction.
			advertisedRates.Add(new AdvertisedRateElement
			{
				Resource = Resource.Energy,
				RatePerSecond = -recipe.EnergyUsedPerSecond,
				Reason = ResourceChangeCause.Operating
			});
			// Diffs record actual use, while the advertised rates state the full-rate demand.
			resourceDiffs.Add(new ResourceDiffElement
			{
				Contents = new ResourceDiff
				{
					Amount = -maxEnergyUsed * recipeReportData.OperatingFraction,
					Resource = Resource.Energy,
					Reason = ResourceChangeCause.Operating
				}
			});
			advertisedRates.Add(new AdvertisedRateElement
			{
				Resource = Resource.LiquidWater,
				RatePerSecond = -recipe.MaxWaterUsedPerSecond,
				Reason = ResourceChangeCause.Operating
			});
			resourceDiffs.Add(new ResourceDiffElement
			{
				Contents = new ResourceDiff
				{
					Amount = -maxWaterUsed * recipeReportData.OperatingFraction,
					Resource = Resource.LiquidWater,
					Reason = ResourceChangeCause.Operating
				}
			});
		}
	}
}
