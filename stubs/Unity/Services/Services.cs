// Stand-in for Unity Gaming Services Core and Analytics: they keep what they are given, log what analytics is asked, and send nothing.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized = 0,
        Initialized = 2,
    }

    public class InitializationOptions
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public InitializationOptions SetOption(string key, string value)
        {
            Values[key] = value;
            return this;
        }
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }
        public static InitializationOptions Options { get; private set; }

        public static Task InitializeAsync(InitializationOptions options)
        {
            Options = options;
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void Flush();
        void RequestDataDeletion();
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new RecordingAnalyticsService();
    }

    /// <summary>Stand-in: logs the calls made (e.g. "Analytics: Flush"), and data collection starting and stopping as the
    /// end user's analytics consent is granted or withdrawn ("Analytics: StartDataCollection", "Analytics: StopDataCollection").</summary>
    public sealed class RecordingAnalyticsService : IAnalyticsService
    {
        public bool Collecting { get; private set; }

        internal void OnConsent(bool granted)
        {
            if (granted != Collecting)
            {
                Collecting = granted;
                Log(granted ? "StartDataCollection" : "StopDataCollection");
            }
        }

        internal void Reset()
        {
            Collecting = false;
        }
        public void Flush() => Log(nameof(Flush));

        public void RequestDataDeletion() => Log(nameof(RequestDataDeletion));

        private static void Log(string call) => UnityEngine.Debug.Log("Analytics: " + call);
    }
}
