/*
 * Runs pressurization for a strided share of entity islands, where each job instance handles every
 * JobCount-th island starting at JobIndex. For each island it first charges each pressurizing
 * module its minimum energy. It then visits the powered modules in ascending order of desired
 * pressure, and each one either vents atmosphere or turns input resources into gas toward its
 * goal. Venting and generation are netted into one change, which is spread over the island's
 * atmosphere containers. Along the way it records resource diffs, advertised rates, recipe
 * problems and recipe reports on the modules.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using ProblemTypes = Dorredor.SimSpaceStation.Simulation.Data.Recipes.ProblemTypes;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
  /// <summary>
  /// Single-threaded job. Parallelism comes from scheduling several instances that differ only in
  /// JobIndex.
  /// </summary>
  [BurstCompile]
  public struct PressurizeAtmosphereJob : IJob
  {
    /// <summary>
    /// Index of the first island this instance handles. For example, with JobCount 4 and JobIndex 1
    /// it processes islands 1, 5, 9 and so on.
    /// </summary>
    public int JobIndex;
    /// <summary>
    /// Stride between islands handled by the same instance; this should equal the number of
    /// scheduled instances.
    /// </summary>
    public int JobCount;

    public float Dt;

    /// <summary>
    /// Highest island index in use. Islands 0 through this value inclusive are processed.
    /// </summary>
    public NativeReference<int> CurrentIslandId;

    /// <summary>
    /// Entities of all islands stored back to back. Each island is a slice of this list.
    /// </summary>
    [ReadOnly] public NativeList<Entity> IslandEntities;
    /// <summary>
    /// Start offset of each island's slice in IslandEntities, indexed by island id.
    /// </summary>
    [ReadOnly] public NativeList<int> IslandEntityIndices;
    /// <summary>
    /// Number of entities in each island's slice, indexed by island id.
    /// </summary>
    [ReadOnly] public NativeList<int> IslandEntityCounts;

    /// <summary>
    /// The resource kinds that make up an atmosphere. These are the only kinds written as diffs
    /// when container contents change.
    /// </summary>
    [ReadOnly] public NativeArray<Resource> AtmosphericResources;
    [ReadOnly] public ComponentLookup<StationModuleData> StationModuleDataLookup;
    [ReadOnly] public ComponentLookup<EnabledData> EnabledLookup;

    [ReadOnly] public ComponentLookup<AtmosphereCapacityData> AtmosphereCapacityLookup;
    [ReadOnly] public ComponentLookup<AtmosphereDesiredPressureData> DesiredPressureLookup;
    [ReadOnly] public ComponentLookup<AtmosphereDesiredGasMixData> DesiredGasMixLookup;
    [ReadOnly] public ComponentLookup<TemperatureData> TemperatureLookup;
    public ComponentLookup<ContainedAtmosphereData> AtmosphereContentsLookup;
    public BufferLookup<ResourceDiffElement> ResourceDiffsLookup;
    public BufferLookup<AdvertisedRateElement> AdvertisedRatesLookup;
    public BufferLookup<ResourceReceptacleElement> IncomingResourcesLookup;
    public BufferLookup<RecipeProblemElement> RecipeProblemsLookup;
    public ComponentLookup<RecipeReportData> RecipeReportLookup;

    [ReadOnly] public ComponentLookup<AtmosphericPressurizationRecipeParams> PressurizationParamsLookup;
    [ReadOnly] public BufferLookup<PressurizationRecipeStepElement> PressurizationStepsLookup;
    [ReadOnly] public BufferLookup<PressurizationRecipeInputElement> PressurizationInputsLookup;

    public void Execute()
    {
      // Locals are copies of container and lookup handles, so writes through them reach the same
      // underlying data as the fields.
      int job = JobIndex;
      int count = JobCount;
      float dt = Dt;
      NativeReference<int> currentIslandId = CurrentIslandId;
      NativeList<Entity> islandEntities = IslandEntities;
      NativeList<int> islandIndices = IslandEntityIndices;
      NativeList<int> entityCounts = IslandEntityCounts;
      NativeArray<Resource> atmosphericResources = AtmosphericResources;

      ComponentLookup<StationModuleData> stationModuleDataLookup = StationModuleDataLookup;
      ComponentLookup<EnabledData> enabledLookup = EnabledLookup;

      ComponentLookup<AtmosphereCapacityData> atmosphereCapacityLookup = AtmosphereCapacityLookup;
      ComponentLookup<AtmosphereDesiredPressureData> desiredPressureLookup = DesiredPressureLookup;
      ComponentLookup<AtmosphereDesiredGasMixData> desiredGasMixLookup = DesiredGasMixLookup;
      ComponentLookup<TemperatureData> temperatureLookup = TemperatureLookup;
      ComponentLookup<ContainedAtmosphereData> atmosphereContentsLookup = AtmosphereContentsLookup;
      BufferLookup<ResourceDiffElement> resourceDiffsLookup = ResourceDiffsLookup;
      BufferLookup<AdvertisedRateElement> advertisedRatesLookup = AdvertisedRatesLookup;
      BufferLookup<ResourceReceptacleElement> incomingResourcesLookup = IncomingResourcesLookup;
      BufferLookup<RecipeProblemElement> recipeProblemsLookup = RecipeProblemsLookup;
      ComponentLookup<RecipeReportData> recipeReportsLookup = RecipeReportLookup;

      ComponentLookup<AtmosphericPressurizationRecipeParams> paramsLookup = PressurizationParamsLookup;
      BufferLookup<PressurizationRecipeStepElement> stepsLookup = PressurizationStepsLookup;
      BufferLookup<PressurizationRecipeInputElement> inputsLookup = PressurizationInputsLookup;

      // Plus one because the island id is inclusive. A value of 6 means islands 0 to 6.
      int end = 1 + currentIslandId.Value;
      for (int index = job; index < end; index += count)
      {
        int entityStartIndex = islandIndices[index];
        int entityCount = entityCounts[index];
        int entityEndIndex = entityStartIndex + entityCount;

        // Island-wide sums of container capacity and gas content. Pressure is treated as content
        // divided by capacity over the whole island.
        float totalAtmosphereCapacity = 0f;
        float totalAtmosphereContents = 0f;

        // Temp lists are rebuilt for each island and disposed at the end of its iteration.
        NativeList<SortableEntity<float>> modulesToPressurize = new NativeList<SortableEntity<float>>(Allocator.Temp);

        NativeList<Entity> atmosphereContainerEntities = new NativeList<Entity>(Allocator.Temp);

        for (int subIndex = entityStartIndex; subIndex < entityEndIndex; subIndex++)
        {
          Entity module = islandEntities[subIndex];

          // Only entities with capacity receive gas changes later. Content is summed separately,
          // so an entity can count toward contents without being a container.
          if (atmosphereCapacityLookup.HasComponent(module))
          {
            totalAtmosphereCapacity += atmosphereCapacityLookup[module].Value;
            atmosphereContainerEntities.Add(module);
          }

          if (atmosphereContentsLookup.HasComponent(module))
          {
            totalAtmosphereContents += atmosphereContentsLookup[module].Value.Total;
          }

          // Any entity with a desired pressure is treated as a pressurizing module.
          if (desiredPressureLookup.HasComponent(module))
          {
            // Without a report component the module is skipped entirely this tick: no energy
            // charge, rate or diff.
            if (!recipeReportsLookup.HasComponent(module))
            {
              Debug.LogError($"Pressurizing module {module} has no recipe report data!");
              continue;
            }

            // The report is reset to zero before the enabled check, so disabled or unpowered
            // modules report 0.
            recipeReportsLookup[module] = new RecipeReportData(0f);

            // A module without EnabledData counts as enabled.
            if (enabledLookup.HasComponent(module) && !enabledLookup[module])
            {
              continue;
            }

            if (!incomingResourcesLookup.HasBuffer(module))
            {
              Debug.LogError($"Pressurizing module {module} has no incoming resources data!");
              continue;
            }

            Entity recipeEntity = stationModuleDataLookup[module].RecipeEntity;
            AtmosphericPressurizationRecipeParams recipeParams = paramsLookup[recipeEntity];

            // Energy for this tick. For example, 2 per second with dt 0.5 needs 1.
            float minEnergyNeeded = dt * recipeParams.MinimumEnergyNeededToOperatePerSecond;
            DynamicBuffer<ResourceReceptacleElement> receptacles = incomingResourcesLookup[module];
            (ResourceReceptacleElement energyReceptacle, int energyInputIndex) =
              receptacles.GetInput(Resource.Energy);
            bool hasEnergy = false;
            // A negative index means the module has no energy input, so it runs without paying
            // energy.
            if (energyInputIndex < 0)
            {
              hasEnergy = true;
            }
            else
            {
              float energyAvailable = energyReceptacle.Amount;
              // All or nothing: if less than the minimum is stored, nothing is taken and the
              // module stays idle.
              if (energyAvailable >= minEnergyNeeded)
              {
                energyReceptacle.Amount -= minEnergyNeeded;
                // The buffer element is a struct copy, so the reduced amount must be written back.
                receptacles[energyInputIndex] = energyReceptacle;
                hasEnergy = true;
              }
            }

            if (hasEnergy)
            {
              // Keyed by desired pressure so the later sort orders modules by their goal.
              modulesToPressurize.Add(new SortableEntity<float>(module, desiredPressureLookup[module].Value));
            }
            else
            {
              // Raised only when an energy input exists but holds too little.
              var problems = recipeProblemsLookup[module];
              problems.Add(new RecipeProblemElement
              {
                Contents = new RecipeProblemElement.RecipeProblem
                {
                  Resource = Resource.Energy,
                  Reason = ProblemTypes.NotEnoughResourcesInInputBuffer
                }
              });
            }

            // The full per-second demand is advertised whether or not the module got power this
            // tick.
            var advertisedRates = advertisedRatesLookup[module];
            advertisedRates.Add(new AdvertisedRateElement
            {
              Resource = Resource.Energy,
              RatePerSecond = -recipeParams.MinimumEnergyNeededToOperatePerSecond,
              Reason = ResourceChangeCause.Pressurization
            });

            // The diff holds what was actually taken: the tick's minimum when powered, 0
            // otherwise.
            var resourceDiffs = resourceDiffsLookup[module];
            resourceDiffs.Add(new ResourceDiffElement
            {
              Contents = new ResourceDiff
              {
                Amount = hasEnergy ? -minEnergyNeeded : 0f,
                Reason = ResourceChangeCause.Pressurization,
                Resource = Resource.Energy
              }
            });
          }
        }

        // Ascending by desired pressure, so lower goals act first and later modules see the
        // atmosphere those earlier ones produced. Ties have no defined order from this comparison.
        modulesToPressurize.Sort();

        // These are running totals across the sorted modules. pressurePreUpdate is the amount
        // vented so far, and atmosphereGeneratedThisTick is the gas produced so far.
        // finalPressureGoal ends as the goal of the last module that gets past the skips below,
        // which is the highest goal among them.
        AtmosphereData atmosphereGeneratedThisTick = default;
        float pressurePreUpdate = 0f;
        float finalPressureGoal = 0f;

        for (int moduleIndex = 0; moduleIndex < modulesToPressurize.Length; moduleIndex++)
        {
          Entity module = modulesToPressurize[moduleIndex];
          // A powered module without a gas mix has already paid energy but does nothing more.
          if (!desiredGasMixLookup.HasComponent(module))
          {
            continue;
          }

          Entity recipeEntity = stationModuleDataLookup[module].RecipeEntity;
          float maxPressurizationRate =
            paramsLookup[recipeEntity].MaximumPressurizationRatePerSecond;
          // Temperature efficiency scales the rate. A rate of zero or less skips the module.
          maxPressurizationRate *= temperatureLookup[module].Efficiency;
          if (maxPressurizationRate <= 0f)
          {
            continue;
          }

          // The island's content as earlier modules have left it this tick.
          float totalAtmosphere =
            totalAtmosphereContents - pressurePreUpdate + atmosphereGeneratedThisTick.Total;
          float atmosphereFraction = totalAtmosphere / totalAtmosphereCapacity;

          // Negative goals are clamped to an empty atmosphere.
          float desiredPressure = Unity.Mathematics.math.max(0, desiredPressureLookup[module].Value);
          finalPressureGoal = desiredPressure;
          if (desiredPressure < atmosphereFraction)
          {
            // Example: capacity 100, total 80 and goal 0.5 give a maximum drop of 30. At rate 10
            // and dt 1 the drop is 10. Venting uses no recipe inputs.
            float maxPressureDrop = totalAtmosphere - (desiredPressure * totalAtmosphereCapacity);
            float actualPressureDrop =
              maxPressurizationRate * dt < maxPressureDrop ? maxPressurizationRate * dt : maxPressureDrop;

            pressurePreUpdate += actualPressureDrop;
            // Venting is reported as a negative amount.
            recipeReportsLookup[module] = new RecipeReportData(-actualPressureDrop);
          }
          else if (desiredPressure > atmosphereFraction)
          {
            // Example: capacity 100, total 40 and goal 0.5 need 10. At rate 20 and dt 0.5 the cap
            // is also 10, so 10 is added.
            float maxPressureIncrease = (desiredPressure * totalAtmosphereCapacity) - totalAtmosphere;
            float actualPressureIncrease =
              maxPressurizationRate * dt < maxPressureIncrease
                ? maxPressurizationRate * dt
                : maxPressureIncrease;

            AtmosphereData desiredGasMix = desiredGasMixLookup[module].Value;
            // The per-gas amounts this module wants to add this tick, following its desired mix.
            AtmosphereData desiredUnit = actualPressureIncrease * desiredGasMix;

            // Maps a resource number to the total input amount needed to make desiredUnit. Entries
            // are summed across steps that share an input.
            NativeParallelHashMap<byte, float> gasCoefficients
              = new NativeParallelHashMap<byte, float>(2, Allocator.Temp);

            DynamicBuffer<PressurizationRecipeStepElement> steps = stepsLookup[recipeEntity];
            DynamicBuffer<PressurizationRecipeInputElement> inputs = inputsLookup[recipeEntity];

            for (int i = 0; i < steps.Length; i++)
            {
              PressurizationRecipeStepElement element = steps[i];

              Resource productionResource = element.GasType;
              float productionPerUnit = element.GasAmount;
              // Units of this step needed this tick. Example: wanting 4 of a gas from a step that
              // yields 2 per unit means 2 units, and an input of 1 per unit then adds 2 to its
              // coefficient.
              float productionPerSecond = desiredUnit[productionResource] / productionPerUnit;

              // Each step owns the slice of the recipe's input buffer given by its start index and
              // count.
              int inputEndIndex = element.InputStartIndex + element.InputCount;
              for (int inputIndex = element.InputStartIndex; inputIndex < inputEndIndex; inputIndex++)
              {
                PressurizationRecipeInputElement input = inputs[inputIndex];
                Resource resource = input.InputResource;
                float amountPerUnit = input.InputAmount;
                float overallPerSecond = productionPerSecond * amountPerUnit;
                float resourceTotal = gasCoefficients.ContainsKey(resource.ToNumber())
                  ? gasCoefficients[resource.ToNumber()]
                  : 0;
                gasCoefficients[resource.ToNumber()] = resourceTotal + overallPerSecond;
              }
            }

            // Share of desiredUnit that the stored inputs can cover. It starts at 1 and only
            // decreases.
            float desiredUnitFraction = 1f;

            var receptacles = incomingResourcesLookup[module];
            for (int i = 0; i < receptacles.Length; i++)
            {
              var receptacle = receptacles[i];
              var resource = receptacle.Resource;
              float coefficient = gasCoefficients.ContainsKey(resource.ToNumber())
                ? gasCoefficients[resource.ToNumber()]
                : 0;

              // Only resources the recipe needs can limit output.
              if (coefficient > 0)
              {
                // Example: 1 stored against 2 needed gives 0.5, so only half the desired gas is
                // made.
                float availableProportion = receptacle.Amount / coefficient;
                // An empty or negative stock adds a problem and drives the fraction to zero or
                // below.
                if (availableProportion <= 0f)
                {
                  var problems = recipeProblemsLookup[module];
                  problems.Add(new RecipeProblemElement
                  {
                    Contents = new RecipeProblemElement.RecipeProblem
                    {
                      Resource = resource,
                      Reason = ProblemTypes.NotEnoughResourcesInInputBuffer
                    }
                  });
                }

                if (availableProportion < desiredUnitFraction)
                {
                  desiredUnitFraction = availableProportion;
                }
              }
            }

            // Each receptacle loses fraction times its coefficient. Receptacles the recipe does
            // not use still get a diff entry, with amount 0.
            for (int i = 0; i < receptacles.Length; i++)
            {
              var receptacle = receptacles[i];
              var resource = receptacle.Resource;
              float amount = desiredUnitFraction * (gasCoefficients.ContainsKey(resource.ToNumber())
                ? gasCoefficients[resource.ToNumber()]
                : 0);
              receptacle.Amount -= amount;
              receptacles[i] = receptacle;

              var resourceDiffs = resourceDiffsLookup[module];
              resourceDiffs.Add(new ResourceDiffElement
              {
                Contents = new ResourceDiff
                {
                  Amount = -amount,
                  Reason = ResourceChangeCause.Pressurization,
                  Resource = resource
                }
              });
            }

            gasCoefficients.Dispose();

            // Example: fraction 0.5 of 10 desired gives 5 generated.
            AtmosphereData generatedGas = desiredUnitFraction * desiredUnit;
            atmosphereGeneratedThisTick += generatedGas;
            // The report shows the gas produced, which replaces the zero set earlier.
            recipeReportsLookup[module] = new RecipeReportData(generatedGas.Total);
          }
        }

        // Venting and generation are netted. If venting wins, only the leftover vent remains,
        // capped at the island's content. Otherwise the generated gas is rescaled to the leftover
        // total using its normalized mix. Example: vent 3 and generate 5 leaves 2 generated.
        // Afterwards at most one of the two is nonzero.
        if (pressurePreUpdate >= atmosphereGeneratedThisTick.Total)
        {
          pressurePreUpdate -= atmosphereGeneratedThisTick.Total;
          atmosphereGeneratedThisTick = default;
          if (pressurePreUpdate > totalAtmosphereContents)
          {
            pressurePreUpdate = totalAtmosphereContents;
          }
        }
        else
        {
          atmosphereGeneratedThisTick = (atmosphereGeneratedThisTick.Total -
            pressurePreUpdate) * atmosphereGeneratedThisTick.Normalized();
          pressurePreUpdate = 0f;
        }

        // Changes below this small threshold are dropped, and containers are left untouched.
        if (pressurePreUpdate > 0.000001f || atmosphereGeneratedThisTick.Total > 0.000001f)
        {
          // Sum of each container's shortfall below finalPressureGoal, used as the weight for
          // sharing generated gas. Example: goal 0.5, a container of 100 holding 30 and one of 50
          // holding 25 give shortfalls 20 and 0, so all the gas goes to the first.
          float totalCapacity = 0f;
          for (int i = 0; i < atmosphereContainerEntities.Length; i++)
          {
            Entity atmosphereContainer = atmosphereContainerEntities[i];
            totalCapacity += math.max(0f, finalPressureGoal * atmosphereCapacityLookup[atmosphereContainer].Value - atmosphereContentsLookup[atmosphereContainer].Value.Total);
          }

          for (int i = 0; i < atmosphereContainerEntities.Length; i++)
          {
            Entity atmosphereContainer = atmosphereContainerEntities[i];

            AtmosphereData atmosphere = atmosphereContentsLookup[atmosphereContainer].Value;

            AtmosphereData atmosphereDiff;
            if (pressurePreUpdate > 0f)
            {
              // Each container vents in proportion to its share of island content, in its own mix.
              // Example: 60 of 80 total with 8 vented removes 6.
              float ventedPressure = atmosphere.Total / totalAtmosphereContents * pressurePreUpdate;
              atmosphereDiff = -1f * ventedPressure * atmosphere.Normalized();

              if (float.IsNaN(atmosphereDiff.Total))
              {
                Debug.Log($"Venting diff contains NaN.");
              }
            }
            else if (atmosphereGeneratedThisTick.Total > 0f)
            {
              AtmosphereCapacityData capacity = atmosphereCapacityLookup[atmosphereContainer];
              // Generated gas is shared by each container's shortfall over the summed shortfall.
              // Containers already at the goal get nothing.
              atmosphereDiff = math.max(0, finalPressureGoal * capacity.Value - atmosphere.Total) / totalCapacity * atmosphereGeneratedThisTick;

              if (float.IsNaN(atmosphereDiff.Total))
              {
                Debug.Log($"Pressurization diff contains NaN.");
              }
            }
            else
            {
              atmosphereDiff = default;
            }

            // Diffs are added only for atmospheric resources whose amount actually changed.
            if (atmosphereDiff.TotalAbs > 0f)
            {
              DynamicBuffer<ResourceDiffElement> diffs = resourceDiffsLookup[atmosphereContainer];

              for (int resourceIndex = 0; resourceIndex < atmosphericResources.Length; resourceIndex++)
              {
                Resource resource = atmosphericResources[resourceIndex];
                float amount = atmosphereDiff[resource];
                if (amount != 0)
                {
                  diffs.Add(new ResourceDiffElement()
                  {
                    Contents = new ResourceDiff()
                    {
                      Amount = amount,
                      Reason = ResourceChangeCause.Pressurization,
                      Resource = resource
                    }
                  });
                }
              }
            }

            // Contents are written back for every container, including those with a zero diff.
            atmosphereContentsLookup[atmosphereContainer] =
              new ContainedAtmosphereData(atmosphere + atmosphereDiff);
          }
        }

        modulesToPressurize.Dispose();
        atmosphereContainerEntities.Dispose();
      }
    }
  }

  /// <summary>
  /// Pairs an entity with a sort key. Ordering uses only Value, while equality and hashing use only
  /// Entity, so two entries for one entity with different keys are equal yet compare unequal.
  /// </summary>
  public readonly struct SortableEntity<T> :
    System.IComparable<SortableEntity<T>>,
    System.IEquatable<SortableEntity<T>> where T : struct, System.IComparable<T>
  {
    public readonly Entity Entity;
    public readonly T Value;

    public SortableEntity(Entity entity, T value)
    {
      this.Entity = entity;
      this.Value = value;
    }

    public int CompareTo(SortableEntity<T> other)
    {
      return Value.CompareTo(other.Value);
    }

    public bool Equals(SortableEntity<T> other)
    {
      return Entity.Equals(other.Entity);
    }

    public override bool Equals(object obj)
    {
      return obj is SortableEntity<T> other && Equals(other);
    }

    public override int GetHashCode()
    {
      return Entity.GetHashCode();
    }

    public static bool operator ==(SortableEntity<T> left, SortableEntity<T> right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(SortableEntity<T> left, SortableEntity<T> right)
    {
      return !left.Equals(right);
    }

    /// <summary>
    /// Lets sorted elements be used directly wherever an Entity is expected.
    /// </summary>
    public static implicit operator Entity(SortableEntity<T> sortableEntity)
    {
      return sortableEntity.Entity;
    }
  }
}
