// Stand-in for Unity.Jobs: jobs run at once when scheduled, so every JobHandle is complete.
using System;

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public interface IJobFor
    {
        void Execute(int index);
    }

    public struct JobHandle : IEquatable<JobHandle>
    {
        public void Complete()
        {
        }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;

        public bool Equals(JobHandle other) => true;
        public override bool Equals(object obj) => obj is JobHandle;
        public override int GetHashCode() => 0;
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }

    public static class IJobForExtensions
    {
        /// <summary>
        /// innerloopBatchCount and dependency are ignored, and indices run in order on the calling
        /// thread. Unity splits the range into batches across worker threads.
        /// </summary>
        public static JobHandle ScheduleParallel<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependency) where T : struct, IJobFor
        {
            Run(jobData, arrayLength);
            return default;
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobFor
        {
            for (var i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
        }
    }
}

namespace Unity.Profiling
{
    // Stand-in for Unity.Profiling.ProfilerMarker (the namespace is imported; nothing measures here).
    public struct ProfilerMarker
    {
        public ProfilerMarker(string name)
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }
}
