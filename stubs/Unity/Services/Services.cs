// Stand-in for Unity Gaming Services Core and Analytics: they record what they are asked and send nothing.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized = 0,
        Initializing = 1,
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

        public static Task InitializeAsync() => InitializeAsync(new InitializationOptions());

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

    /// <summary>Stand-in: records the calls made (e.g. "Flush") in Calls, and data collection starting and stopping as the
    /// end user's analytics consent is granted or withdrawn ("StartDataCollection", "StopDataCollection").</summary>
    public sealed class RecordingAnalyticsService : IAnalyticsService
    {
        public List<string> Calls { get; } = new List<string>();
        public bool Collecting { get; private set; }

        internal void OnConsent(bool granted)
        {
            if (granted != Collecting)
            {
                Collecting = granted;
                Calls.Add(granted ? "StartDataCollection" : "StopDataCollection");
            }
        }

        internal void Reset()
        {
            Calls.Clear();
            Collecting = false;
        }
        public void Flush() => Calls.Add(nameof(Flush));

        public void RequestDataDeletion() => Calls.Add(nameof(RequestDataDeletion));
    }
}
