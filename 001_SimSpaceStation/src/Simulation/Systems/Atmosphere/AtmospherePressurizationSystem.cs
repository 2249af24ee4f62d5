/*
 * Each update, the system rebuilds atmosphere islands among sealed station modules that are not
 * under construction, then runs pressurization over those islands. OnCreate allocates persistent
 * native containers that hold island membership between jobs. OnUpdate waits for earlier jobs and
 * clears that state. It then schedules a reset job, a single labeling job that fills the island
 * lists, and a chain of pressurization jobs that read those lists. OnDestroy releases the
 * containers.
 */
using System;
using System.Linq;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Heat;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
[BurstCompile]
public partial struct AtmospherePressurizationSystem : ISystem
{
    /// <summary>
    /// Persistent copy of the atmosphere resource set, built once in OnCreate so Burst jobs can
    /// read it.
    /// </summary>
    private NativeArray<Resource> _atmosphericResources;
    /// <summary>
    /// Shared value that the labeling job and the pressurization jobs both receive; it is set to -1
    /// at the start of every update, before labeling.
    /// </summary>
    private NativeReference<int> _currentIslandIdSingleton;
    /// <summary>
    /// The labeling job fills these three lists and the pressurization jobs read them; their layout
    /// is defined by those jobs.
    /// </summary>
    private NativeList<Entity> _islandEntities;
    private NativeList<int> _islandEntityIndices;
    private NativeList<int> _islandEntityCounts;
    private EntityQuery _labelQuery;

    public void OnCreate(ref SystemState state)
    {
        _atmosphericResources = new NativeArray<Resource>(ResourceTypes.AtmosphereResources.ToArray(), Allocator.Persistent);
        _currentIslandIdSingleton = new NativeReference<int>(0, Allocator.Persistent);
        _islandEntities = new NativeList<Entity>(Allocator.Persistent);
        _islandEntityIndices = new NativeList<int>(Allocator.Persistent);
        _islandEntityCounts = new NativeList<int>(Allocator.Persistent);

        // Selects modules that have island data, a sealed flag and a neighbor buffer, and skips
        // any still under construction.
        _labelQuery = new EntityQueryBuilder(Allocator.Temp)
            .WithAll<AtmosphereIslandData, ModuleSealedData, StationModuleBufferElement>()
            .WithNone<StationModuleConstructionData>()
            .Build(ref state);
    }

    public void OnUpdate(ref SystemState state)
    {
        // 0. Clear island data
        state.Dependency.Complete();
        _currentIslandIdSingleton.Value = -1;
        _islandEntities.Clear();
        _islandEntityIndices.Clear();
        _islandEntityCounts.Clear();
        
        // The reset job runs after all earlier work and before labeling in the dependency chain.
        state.Dependency = new ResetAtmosphereIslandsJob().ScheduleParallel(state.Dependency);
        
        // 1. Label islands
        var entitiesToLabel = _labelQuery.ToEntityArray(Allocator.TempJob);

        // The entity list is a snapshot taken on the main thread here, before any of this update's
        // jobs have run.
        var labelJob = new LabelAtmosphereIslandsJob
        {
            EntitiesToLabel = entitiesToLabel,
            CurrentIslandId = _currentIslandIdSingleton,
            IslandEntities = _islandEntities,
            IslandEntityIndices = _islandEntityIndices,
            IslandEntityCounts = _islandEntityCounts,
            NeighborsLookup = SystemAPI.GetBufferLookup<StationModuleBufferElement>(true),
            ConstructionLookup = SystemAPI.GetComponentLookup<StationModuleConstructionData>(true),
            SealedLookup = SystemAPI.GetComponentLookup<ModuleSealedData>(true),
            DesiredPressureLookup = SystemAPI.GetComponentLookup<AtmosphereDesiredPressureData>(true),
            IslandLookup = SystemAPI.GetComponentLookup<AtmosphereIslandData>()
        };
        // Scheduled as one job rather than in parallel, because it writes the shared counter and
        // lists; it runs after the reset job.
        state.Dependency = labelJob.Schedule(state.Dependency);
        // Disposal is tied to the label job's handle, so the array stays alive until that job
        // finishes.
        entitiesToLabel.Dispose(state.Dependency);
    
        // 2. Pressurize islands
        var dt = TimeUtil.FixedDeltaTime;
        // One job per logical processor; for example, with 8 processors this creates eight jobs
        // with JobIndex 0 through 7 and JobCount 8.
        var split = Environment.ProcessorCount;
        
        for (int i = 0; i < split; ++i)
        {
            var pressurizeJob = new PressurizeAtmosphereJob
            {
                JobIndex = i,
                JobCount = split,
                Dt = dt,
                
                // Island data
                CurrentIslandId = _currentIslandIdSingleton,
                IslandEntities = _islandEntities,
                IslandEntityIndices = _islandEntityIndices,
                IslandEntityCounts = _islandEntityCounts,
                AtmosphericResources = _atmosphericResources,
                
                // Lookups
                StationModuleDataLookup = SystemAPI.GetComponentLookup<StationModuleData>(true),
                EnabledLookup = SystemAPI.GetComponentLookup<EnabledData>(true),
                AtmosphereCapacityLookup = SystemAPI.GetComponentLookup<AtmosphereCapacityData>(true),
                DesiredPressureLookup = SystemAPI.GetComponentLookup<AtmosphereDesiredPressureData>(true),
                DesiredGasMixLookup = SystemAPI.GetComponentLookup<AtmosphereDesiredGasMixData>(true),
                TemperatureLookup = SystemAPI.GetComponentLookup<TemperatureData>(true),
                AtmosphereContentsLookup = SystemAPI.GetComponentLookup<ContainedAtmosphereData>(),
                ResourceDiffsLookup = SystemAPI.GetBufferLookup<ResourceDiffElement>(),
                AdvertisedRatesLookup = SystemAPI.GetBufferLookup<AdvertisedRateElement>(),
                IncomingResourcesLookup = SystemAPI.GetBufferLookup<ResourceReceptacleElement>(),
                RecipeProblemsLookup = SystemAPI.GetBufferLookup<RecipeProblemElement>(),
                RecipeReportLookup = SystemAPI.GetComponentLookup<RecipeReportData>(),
                PressurizationParamsLookup = SystemAPI.GetComponentLookup<AtmosphericPressurizationRecipeParams>(true),
                PressurizationStepsLookup = SystemAPI.GetBufferLookup<PressurizationRecipeStepElement>(true),
                PressurizationInputsLookup = SystemAPI.GetBufferLookup<PressurizationRecipeInputElement>(true),
            };
            // Each job is chained onto the previous handle, so the jobs run one after another, and
            // all of them run after labeling.
            state.Dependency = pressurizeJob.Schedule(state.Dependency);
        }
    }

    public void OnDestroy(ref SystemState state)
    {
        // Releases every container OnCreate allocated with Allocator.Persistent; otherwise they
        // would leak when the system is destroyed.
        _atmosphericResources.Dispose();
        _currentIslandIdSingleton.Dispose();
        _islandEntities.Dispose();
        _islandEntityIndices.Dispose();
        _islandEntityCounts.Dispose();
    }
}
}
