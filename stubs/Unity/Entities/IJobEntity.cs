// Stand-in for Unity.Entities' IJobEntity: the job runs at once over the entities its Execute parameters and query attributes select.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Jobs;

namespace Unity.Entities
{
    public interface IJobEntity
    {
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithAllAttribute : Attribute
    {
        public WithAllAttribute(params Type[] types) => Types = types;

        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithNoneAttribute : Attribute
    {
        public WithNoneAttribute(params Type[] types) => Types = types;

        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class WithOptionsAttribute : Attribute
    {
        public WithOptionsAttribute(EntityQueryOptions options) => Options = options;

        public EntityQueryOptions Options { get; }
    }

    public static class IJobEntityExtensions
    {
        private static JobHandle Chain<T>(ref T jobData) where T : struct, IJobEntity
        {
            ref var state = ref SystemRecord.Ambient.State;
            state.Dependency = JobEntityRunner.Run(jobData, state.EntityManager.Store, state.Dependency);
            return state.Dependency;
        }

        private static JobHandle RunNow<T>(T jobData, JobHandle dependsOn) where T : struct, IJobEntity =>
            JobEntityRunner.Run(jobData, SystemRecord.Ambient.State.EntityManager.Store, dependsOn);

        /// <summary>
        /// Schedule and ScheduleParallel run Execute right away on the calling thread, one entity
        /// after another, instead of queuing work for worker threads; the handle they return is the
        /// dependency unchanged, with the work already done.
        /// </summary>
        public static void Schedule<T>(this T jobData) where T : struct, IJobEntity => Chain(ref jobData);
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn) where T : struct, IJobEntity => RunNow(jobData, dependsOn);
        public static void ScheduleParallel<T>(this T jobData) where T : struct, IJobEntity => Chain(ref jobData);
        public static JobHandle ScheduleParallel<T>(this T jobData, JobHandle dependsOn) where T : struct, IJobEntity => RunNow(jobData, dependsOn);
        public static JobHandle ScheduleByRef<T>(this T jobData, JobHandle dependsOn) where T : struct, IJobEntity => RunNow(jobData, dependsOn);
    }

    internal static class JobEntityRunner
    {
        private enum Kind
        {
            Entity,
            Value,
            Ref,
            Buffer,
        }

        private sealed class Plan
        {
            public MethodInfo Execute;
            public Kind[] Kinds;
            public Type[] Keys;
            public Func<object, object>[] Makers;
            public Action<object, object>[] Writers;
            public QueryDesc Query;
        }

        private static readonly ConcurrentDictionary<Type, Plan> s_plans = new ConcurrentDictionary<Type, Plan>();

        private static object MakeBuffer<TE>(object store) where TE : unmanaged => new DynamicBuffer<TE>((NativeStore<TE>)store);

        private static void Write<TC>(object box, object value) where TC : struct => System.Runtime.CompilerServices.Unsafe.Unbox<TC>(box) = (TC)value;

        private static TDelegate Generic<TDelegate>(string name, Type type) where TDelegate : Delegate =>
            typeof(JobEntityRunner).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type).CreateDelegate<TDelegate>();

        private static Plan MakePlan(Type job)
        {
            var execute = job.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(m => m.Name == "Execute" && m.GetParameters().All(p => p.ParameterType.GetElementType() != typeof(ArchetypeChunk)));
            var parameters = execute.GetParameters();
            var types = parameters.Select(p => p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType).ToArray();
            // Only Entity, DynamicBuffer and component-struct parameters are accepted here, and
            // any other type throws NotSupportedException, while Unity's IJobEntity also takes
            // parameters such as RefRO/RefRW or an int marked with [EntityIndexInQuery].
            var kinds = parameters.Select((p, i) =>
                types[i] == typeof(Entity) ? Kind.Entity
                : types[i].IsGenericType && types[i].GetGenericTypeDefinition() == typeof(DynamicBuffer<>) ? Kind.Buffer
                : typeof(IComponentData).IsAssignableFrom(types[i]) ? (p.ParameterType.IsByRef && !p.IsIn ? Kind.Ref : Kind.Value)
                : throw new NotSupportedException($"{job.Name}.Execute parameter '{p.Name}' of type {types[i].Name} is not supported.")).ToArray();
            var keys = types.Select(t => t.IsGenericType ? t.GetGenericArguments()[0] : t).ToArray();
            var all = keys.Where((t, i) => kinds[i] != Kind.Entity).Concat(job.GetCustomAttributes<WithAllAttribute>().SelectMany(a => a.Types));
            return new Plan
            {
                Execute = execute,
                Kinds = kinds,
                Keys = keys,
                Makers = keys.Select((t, i) => kinds[i] == Kind.Buffer ? Generic<Func<object, object>>(nameof(MakeBuffer), t) : null).ToArray(),
                Writers = keys.Select((t, i) => kinds[i] == Kind.Ref ? Generic<Action<object, object>>(nameof(Write), t) : null).ToArray(),
                Query = new QueryDesc
                {
                    All = all.Distinct().ToArray(),
                    None = job.GetCustomAttributes<WithNoneAttribute>().SelectMany(a => a.Types).Distinct().ToArray(),
                    Options = job.GetCustomAttribute<WithOptionsAttribute>()?.Options ?? EntityQueryOptions.Default,
                },
            };
        }

        // Calls Execute for each matching entity, in creation order, on one boxed copy of the job; ref components are written back.
        public static JobHandle Run<T>(T jobData, EntityStore store, JobHandle dependsOn) where T : struct, IJobEntity
        {
            var plan = s_plans.GetOrAdd(typeof(T), MakePlan);
            object job = jobData;
            var args = new object[plan.Kinds.Length];
            foreach (var record in store.Query(plan.Query))
            {
                for (var i = 0; i < args.Length; i++)
                {
                    args[i] = plan.Kinds[i] switch
                    {
                        Kind.Entity => record.Entity,
                        Kind.Buffer => plan.Makers[i](record.Data[plan.Keys[i]]),
                        _ => record.Data[plan.Keys[i]],
                    };
                }
                plan.Execute.Invoke(job, args);
                for (var i = 0; i < args.Length; i++)
                {
                    if (plan.Writers[i] != null && record.Data.TryGetValue(plan.Keys[i], out var box) && box != args[i])
                    {
                        plan.Writers[i](box, args[i]);
                    }
                }
            }
            return dependsOn;
        }
    }
}
