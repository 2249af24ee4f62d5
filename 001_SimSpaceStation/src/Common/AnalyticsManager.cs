/*
 * Keeps a single instance alive across scene loads that initializes Unity Services and applies the
 * player's analytics consent, which is stored in PlayerPrefs as 1 or 0. If no choice is stored,
 * both consent intents are set to Unknown and the consent panel is shown. Otherwise the stored
 * choice is loaded into the consent state and the toggle. OnAnalyticsConsentChanged saves the
 * toggle, flushes or requests deletion as needed, and hides the panel. On quit, events are flushed
 * only if services are initialized and consent is given.
 */
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UnityConsent;

namespace Dorredor.SimSpaceStation.Common {
    public class AnalyticsManager : MonoBehaviour {
        private const string AnalyticsConsentPrefKey = "analyticsConsent";
        private static AnalyticsManager _instance;

        [SerializeField] private GameObject _consentPanel;

        [SerializeField] private Toggle _consentToggle;
        [SerializeField] private Toggle _removeDataToggle;

        private bool _consentGiven;

        private async void Start()
        {
            // Any later instance, such as one created when the scene loads again, destroys itself
            // so that the first one alone handles consent.
            if (_instance)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);
            InitializationOptions options = new InitializationOptions();
            // Tags events as "editor" when running in the Editor and as "player" in builds.
            options.SetOption("com.unity.services.core.environment-name", Application.isEditor ? "editor" : "player");
            await UnityServices.InitializeAsync(options);

            if (!PlayerPrefs.HasKey(AnalyticsConsentPrefKey))
            {
                EndUserConsent.SetConsentState(new ConsentState
                    { AdsIntent = ConsentStatus.Unknown, AnalyticsIntent = ConsentStatus.Unknown });
                _consentPanel.SetActive(true);
            }
            else
            {
                // Any nonzero stored int counts as consent.
                _consentGiven = PlayerPrefs.GetInt(AnalyticsConsentPrefKey) != 0;
                EndUserConsent.SetConsentState(new ConsentState
                {
                    AdsIntent = ConsentStatus.Unknown,
                    AnalyticsIntent = _consentGiven ? ConsentStatus.Granted : ConsentStatus.Denied
                });
                _consentToggle.isOn = _consentGiven;
            }
        }

        public void OnAnalyticsConsentChanged()
        {
            PlayerPrefs.SetInt(AnalyticsConsentPrefKey, _consentToggle.isOn ? 1 : 0);
            // Flushes only when consent is withdrawn after being granted, and before the state
            // below changes to Denied, so events gathered under consent are still sent.
            if (!_consentToggle.isOn && _consentGiven)
            {
                AnalyticsService.Instance.Flush();
            }

            if (_removeDataToggle.isOn)
            {
                AnalyticsService.Instance.RequestDataDeletion();
            }

            EndUserConsent.SetConsentState(new ConsentState
            {
                AdsIntent = ConsentStatus.Unknown,
                AnalyticsIntent = _consentToggle.isOn ? ConsentStatus.Granted : ConsentStatus.Denied
            });
            // Updated only after the check above, so that check compares against the previous
            // choice.
            _consentGiven = _consentToggle.isOn;
            _consentPanel.SetActive(false);
        }

        private void OnApplicationQuit()
        {
            // Quitting before the awaited InitializeAsync in Start finishes leaves services
            // uninitialized, so nothing is flushed.
            if (UnityServices.State == ServicesInitializationState.Uninitialized)
            {
                return;
            }

            if (!_consentGiven)
            {
                return;
            }
            AnalyticsService.Instance.Flush();
        }
    }
}
