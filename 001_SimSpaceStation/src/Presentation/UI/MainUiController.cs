/*
 * Drives the station's main HUD. Other code pushes values through write-only properties, and each
 * one writes straight into a serialized widget or a sub-menu controller. The funds, module and
 * population texts cache their last value, so an unchanged value skips the text rebuild. Warnings
 * are kept in a set and shown joined in one tooltip indicator, which is visible only while the set
 * is non-empty. Each frame the controller reads the resource delivery singleton from the entity
 * world, through a query built in Start, to fill the next-delivery progress image.
 */
using System;
using System.Collections.Generic;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Systems.Energy;
using Dorredor.SimSpaceStation.Presentation.Systems.Heat;
using Dorredor.SimSpaceStation.Presentation.UI.Elements;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using TMPro;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class MainUiController : MonoBehaviour
	{
		[SerializeField] private StationController _stationController = null!;

		[SerializeField] private Image[] _screenEdges = null!;

		[SerializeField] private Toggle _showInteriorToggle = null!;

		[SerializeField] private UnityEngine.Events.UnityEvent<bool> _onShowInteriorToggleValueChanged = null!;

		[SerializeField] private TextMeshProUGUI _moduleCountDisplay = null!;
		[SerializeField] private TextMeshProUGUI _fundsDisplay = null!;
		[SerializeField] private TextMeshProUGUI _populationDisplay = null!;

		[SerializeField] private TMP_InputField _stationNameInput = null!;

		[SerializeField] private UnityEngine.Events.UnityEvent<string> _onStationNameInputValueChanged = null!;

		[SerializeField] private TextMeshProUGUI _timeDisplay = null!;
		
		[Multiline]
		[SerializeField] private string _timeFormat = "MMMM dd, yyyy\nHH:mm";

		[SerializeField] private ShowToolTipWhilePointerOver _warningIndicator = null!;

		[SerializeField] private EnergyMenuController _energyMenuController = null!;
		[SerializeField] private HeatMenuController _heatMenuController = null!;

		[SerializeField] private Image _nextDeliveryProgressImage = null!;
		
		private EntityQuery _resourceDeliveryConfigurationSingletonQueryReadOnly;

		/// <summary>
		/// Updates the toggle and then raises the serialized event with the same value. Nothing
		/// happens when no toggle is assigned.
		/// </summary>
		public bool ShowInteriorValue
		{
			set
			{
				if (_showInteriorToggle)
				{
					_showInteriorToggle.isOn = value;
					_onShowInteriorToggleValueChanged?.Invoke(value);
				}
			}
		}

		public string StationNameValue
		{
			set
			{
				if (_stationNameInput)
				{
					_stationNameInput.text = value;
					_onStationNameInputValueChanged?.Invoke(value);
				}
			}
		}

		public DateTime TimeDisplay
		{
			set => _timeDisplay.text = value.ToString(_timeFormat);
		}

		public INativeList<EnergyOverviewEntry> EnergyData
		{
			set => _energyMenuController.Refresh(value);
		}

		public INativeList<HeatOverviewEntry> HeatData
		{
			set => _heatMenuController.Refresh(value);
		}

		public Color ScreenEdgesColor
		{
			set
			{
				if (_screenEdges == null)
				{
					Debug.LogWarning("No screen edges array!");
					return;
				}

				// An alpha under 1.5/255 means at most one step of an 8-bit alpha channel. It is
				// treated as fully transparent, so the edges are disabled instead of drawn
				// invisibly.
				if (value.a < 1.5f / 255)
				{
					// No borders, disable all the images
					foreach (var edge in _screenEdges)
					{
						edge.enabled = false;
						edge.color = Color.clear;
					}

					return;
				}

				foreach (var edge in _screenEdges)
				{
					edge.enabled = true;
					edge.color = value;
				}
			}
		}

		/// <summary>
		/// Starts at ulong.MaxValue, so any first value other than ulong.MaxValue differs and
		/// writes the text. The module count and population counters use the same sentinel.
		/// </summary>
		private ulong _fundsDisplayValue = ulong.MaxValue;

		public ulong FundsDisplayValue
		{
			set
			{
				if (value != _fundsDisplayValue && _fundsDisplay)
				{
					_fundsDisplayValue = value;
					_fundsDisplay.text = value.ToString();
				}
			}
		}

		private ulong _moduleCountDisplayValue = ulong.MaxValue;

		public ulong ModuleCountDisplayValue
		{
			set
			{
				if (value != _moduleCountDisplayValue && _moduleCountDisplay)
				{
					_moduleCountDisplayValue = value;
					_moduleCountDisplay.text = value.ToString();
				}
			}
		}

		private ulong _populationDisplayValue = ulong.MaxValue;

		public ulong PopulationDisplayValue
		{
			set
			{
				if (value != _populationDisplayValue && _populationDisplay)
				{
					_populationDisplayValue = value;
					_populationDisplay.text = value.ToString();
				}
			}
		}

		private readonly HashSet<string> _warnings = new();

		/// <summary>
		/// The set drops duplicate messages, so a warning added twice appears once and a single
		/// RemoveWarning clears it.
		/// </summary>
		public void AddWarning(string message)
		{
			_warnings.Add(message);

			_warningIndicator.Text = string.Join("\n", _warnings);
			_warningIndicator.gameObject.SetActive(_warnings.Count > 0);
		}

		public void RemoveWarning(string message)
		{
			_warnings.Remove(message);

			_warningIndicator.Text = string.Join("\n", _warnings);
			_warningIndicator.gameObject.SetActive(_warnings.Count > 0);
		}

		private void Start()
		{
			// Update depends on this query, and Unity runs Start before the first Update, so the
			// query exists in time.
			_resourceDeliveryConfigurationSingletonQueryReadOnly = _stationController.EntityManager.CreateEntityQuery(
				ComponentType.ReadOnly<ResourceDeliveryConfigurationSingleton>());
		}

		private void Update()
		{
			using (var configurationEntities =
			       _resourceDeliveryConfigurationSingletonQueryReadOnly.ToEntityArray(Allocator.Temp))
			{
				// With no configuration entity the bar is shown empty. With several, the first is
				// used and a warning is logged every frame.
				if (configurationEntities.Length > 0)
				{
					var configurationEntity = configurationEntities[0];
					if (configurationEntities.Length > 1)
					{
						Debug.LogWarning("More than one Resource Delivery Configuration Singleton entity found!");
					}

					var singleton =
						_stationController.EntityManager
							.GetComponentData<ResourceDeliveryConfigurationSingleton>(configurationEntity);
					// The fill is the elapsed share of the current launch interval. With an
					// interval of 100 and 25 left until NextLaunchTime, 1 - 25/100 = 0.75. The
					// modulo wraps a remaining time of 125 to the same 0.75.
					_nextDeliveryProgressImage.fillAmount =
						1 - (((singleton.NextLaunchTime - TimeUtil.PresentationTime) % singleton.LaunchInterval) / singleton.LaunchInterval);
				}
				else
				{
					_nextDeliveryProgressImage.fillAmount = 0;
				}
			}
		}

		private void OnEnable()
		{
			// Makes the indicator match the current warning set whenever the HUD is enabled.
			_warningIndicator.gameObject.SetActive(_warnings.Count > 0);
		}
	}
}
