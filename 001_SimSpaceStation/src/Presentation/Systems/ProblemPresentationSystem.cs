/*
 * Turns the simulation's per-frame problem reports into a presentation list in which each problem
 * stays listed for at least a minimum time. The system reads its config from its own entity,
 * captures the current and fixed-step times, and schedules the job in parallel over every entity
 * that has both buffers. For each reported type and severity, the job either refreshes the expiry
 * of the matching presentation entries or adds a new one. It then drops expired entries and clears
 * the simulation buffer, so each report is used once.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Data;
using Dorredor.SimSpaceStation.Simulation.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems
{
    public partial struct ProblemPresentationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // The config is stored on the system's own entity, so it must be added there before
            // the first update.
            var config = state.EntityManager.GetComponentData<ProblemPresentationConfig>(state.SystemHandle);
            state.Dependency = new ProblemPresentationJob
            {
                MinimumTimes = config.MinimumTimes,
                MinimumDelay = Time.fixedDeltaTime,
                Time = Time.time
            }.ScheduleParallel(state.Dependency);
        }
    }

    [BurstCompile]
    public partial struct ProblemPresentationJob : IJobEntity
    {
        /// <summary>
        /// Per-type minimum display times; a type missing from this list falls back to the default
        /// given to GetMinimumTime.
        /// </summary>
        public FixedList128Bytes<ProblemPresentationTimeEntry> MinimumTimes;
        public float MinimumDelay;
        public float Time;

        private void Execute(ref DynamicBuffer<SimProblemElement> simProblems, ref DynamicBuffer<PresentationProblemElement> presentationProblems)
        {
            var minimumDelay = MinimumDelay;
            var time = Time;

            // The buffer is copied into a temporary list so that entries can be added and removed
            // freely before the result is written back in one step.
            var updatedPresentationProblems = new NativeList<PresentationProblemElement>(Allocator.Temp);
            using (var presentationProblemsArray = presentationProblems.ToNativeArray(Allocator.Temp))
            {
                updatedPresentationProblems.AddRange(presentationProblemsArray);
            }

            for (int i = 0; i < simProblems.Length; i++)
            {
                var simProblem = simProblems[i];
                var found = false;

                for (int j = 0; j < updatedPresentationProblems.Length; j++)
                {
                    var presProblem = updatedPresentationProblems[j];
                    // A match needs both type and severity, so a new severity for the same type
                    // becomes its own entry. The loop does not break, so every matching entry is
                    // refreshed.
                    if (simProblem.ProblemType == presProblem.ProblemType
                        && simProblem.ProblemSeverity == presProblem.ProblemSeverity)
                    {
                        var minimumTime = GetMinimumTime(presProblem.ProblemType.ToNumber(), 0.25f);
                        // Expiry is now plus the larger of the fixed step and the minimum time,
                        // for example 10 + max(0.02, 0.25) = 10.25.
                        updatedPresentationProblems[j] = new PresentationProblemElement(presProblem.ProblemType, presProblem.ProblemSeverity, time + math.max(minimumDelay, minimumTime));
                        found = true;
                    }
                }

                if (!found)
                {
                    var minimumTime = GetMinimumTime(simProblem.ProblemType.ToNumber(), 0.25f);
                    var newProblem = new PresentationProblemElement(simProblem.ProblemType, simProblem.ProblemSeverity, time + math.max(minimumDelay, minimumTime));
                    updatedPresentationProblems.Add(newProblem);
                }
            }

            for (var i = 0; i < updatedPresentationProblems.Length;)
            {
                // An entry survives until the current time reaches its expiry. The index only
                // advances when nothing was removed, so the element shifted into slot i is still
                // checked.
                if (updatedPresentationProblems[i].ExpirationTime <= time)
                {
                    updatedPresentationProblems.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            presentationProblems.Clear();
            presentationProblems.AddRange(updatedPresentationProblems.AsArray());
            updatedPresentationProblems.Dispose();

            // Clearing the input means a problem stays visible only while it keeps being reported,
            // or until its expiry passes.
            simProblems.Clear();
        }

        /// <summary>
        /// Returns the first matching entry's time, so duplicate entries for one type after the
        /// first are ignored.
        /// </summary>
        private float GetMinimumTime(byte problemTypeNumber, float defaultDelay)
        {
            for (var i = 0; i < MinimumTimes.Length; i++)
            {
                if (MinimumTimes[i].ProblemType == problemTypeNumber)
                {
                    return MinimumTimes[i].MinimumTime;
                }
            }

            return defaultDelay;
        }
    }
}
