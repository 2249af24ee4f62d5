// Stand-in for Unity's UnityEngine.UnityConsent: keeps the consent state it is given; analytics collects while it is granted.
namespace UnityEngine.UnityConsent
{
    public enum ConsentStatus
    {
        Unknown = 0,
        Granted = 1,
        Denied = 2,
    }

    public struct ConsentState
    {
        public ConsentState()
        {
            AdsIntent = ConsentStatus.Unknown;
            AnalyticsIntent = ConsentStatus.Unknown;
        }

        public ConsentStatus AdsIntent { get; set; }
        public ConsentStatus AnalyticsIntent { get; set; }
    }

    public static class EndUserConsent
    {
        private static ConsentState _state = new ConsentState();

        public static void SetConsentState(ConsentState consentState)
        {
            _state = consentState;
            ((Unity.Services.Analytics.RecordingAnalyticsService)Unity.Services.Analytics.AnalyticsService.Instance).OnConsent(consentState.AnalyticsIntent == ConsentStatus.Granted);
        }
    }
}
