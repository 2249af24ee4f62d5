/*
 * Per-module status badge placed over a module through a UiAnchor, switching between a
 * construction circle and an operational capsule. In construction mode, a negative Progress shows
 * an indeterminate spinner and a non-negative one shows a wedge bar, both gated by
 * ProgressIndicatorEnabled. A cancel button calls a caller-supplied action. In operational mode,
 * five severity values each tint their own icon, and every change recomputes the summary warning
 * icon from the worst of the five.
 */
using System;
using Dorredor.Components.UI;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.UI.Elements;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class ModuleStatusIconController : MonoBehaviour
	{
		public enum DisplayMode
		{
			None,
			UnderConstruction,
			Operational,
		}

		[SerializeField] private UiAnchor _uiAnchor = null!;

		[Header("Construction")]
		[SerializeField] private GameObject _constructionCircle = null!;
		[SerializeField] private WedgeProgressBar _progressBar = null!;

		[SerializeField] private UiSpinner _spinner = null!;

		[SerializeField] private Button _cancelButton = null!;

		[SerializeField] private ShowToolTipWhilePointerOver _toolTipComponent = null!;

		[Header("Operational")]
		[SerializeField] private GameObject _operationalCapsule = null!;

		[SerializeField] private SVGImage _warningIconBackground = null!;

		[SerializeField] private SVGImage _warningIcon = null!;

		[SerializeField] private SVGImage _sealedIcon = null!;

		[SerializeField] private SVGImage _atmosphereIcon = null!;

		[SerializeField] private SVGImage _temperatureIcon = null!;

		[SerializeField] private SVGImage _enabledIcon = null!;

		[SerializeField] private SVGImage _resourcesIcon = null!;

		public Transform Anchor { set => _uiAnchor.Anchor = value; }

		public DisplayMode Mode
		{
			set
			{
				// In None both roots are hidden; otherwise exactly one is active. Unknown enum
				// values throw.
				switch (value)
				{
					case DisplayMode.None:
						_constructionCircle.SetActive(false);
						_operationalCapsule.SetActive(false);
						break;

					case DisplayMode.UnderConstruction:
						_constructionCircle.SetActive(true);
						_operationalCapsule.SetActive(false);
						break;

					case DisplayMode.Operational:
						_constructionCircle.SetActive(false);
						_operationalCapsule.SetActive(true);
						break;

					default:
						throw new ArgumentOutOfRangeException(nameof(value), value, "Unknown display mode!");
				}
			}
		}

		public float Progress
		{
			set
			{
				// A negative value means there is no measurable fraction. The bar is zeroed and
				// hidden, and the spinner is activated only if it was inactive and indicators are
				// enabled.
				if (value < 0)
				{
					if (_progressBar)
					{
						_progressBar.Fraction = 0;
						_progressBar.gameObject.SetActive(false);
					}

					if (_spinner && !_spinner.gameObject.activeSelf)
					{
						_spinner.gameObject.SetActive(_progressIndicatorEnabled);
					}
				}
				else
				{
					// For example, 0.4 with indicators enabled shows the bar at 0.4 and hides a
					// running spinner. With indicators disabled, the fraction is still stored but
					// the bar stays hidden.
					if (_progressBar)
					{
						_progressBar.gameObject.SetActive(_progressIndicatorEnabled);
						_progressBar.Fraction = value;
					}

					if (_spinner && _spinner.gameObject.activeSelf)
					{
						_spinner.gameObject.SetActive(false);
					}
				}
			}
		}

		private bool _progressIndicatorEnabled;

		public bool ProgressIndicatorEnabled
		{
			set
			{
				_progressIndicatorEnabled = value;
				// Both are switched together here. The next Progress assignment hides whichever
				// one does not fit the sign of its value.
				_spinner.gameObject.SetActive(value);
				_progressBar.gameObject.SetActive(value);
			}
		}

		private Action? _cancelAction;

		public Action? CancelAction
		{
			set
			{
				_cancelAction = value;
				// A null action makes the button non-interactive and stops its graphic from
				// catching raycasts.
				_cancelButton.interactable = value != null;

				var graphic = _cancelButton.targetGraphic;
				graphic.raycastTarget = value != null;
			}
		}

		public void OnCancelClick()
		{
			_cancelAction?.Invoke();
		}

		private ProblemSeverities _atmosphereValue = ProblemSeverities.Hidden;

		public ProblemSeverities AtmosphereValue
		{
			set
			{
				_atmosphereValue = value;
				_atmosphereIcon.color = ToColor(value);

				UpdateWarningIcon();
			}
		}

		private ProblemSeverities _temperatureValue = ProblemSeverities.Hidden;

		public ProblemSeverities TemperatureValue
		{
			set
			{
				_temperatureValue = value;
				_temperatureIcon.color = ToColor(value);

				UpdateWarningIcon();
			}
		}

		private ProblemSeverities _sealedValue = ProblemSeverities.Hidden;

		public ProblemSeverities SealedValue
		{
			set
			{
				_sealedValue = value;
				_sealedIcon.color = ToColor(value);

				UpdateWarningIcon();
			}
		}

		private ProblemSeverities _enabledValue = ProblemSeverities.Hidden;

		public ProblemSeverities EnabledValue
		{
			set
			{
				_enabledValue = value;
				_enabledIcon.color = ToColor(value);

				UpdateWarningIcon();
			}
		}

		private ProblemSeverities _resourcesValue = ProblemSeverities.Hidden;

		public ProblemSeverities ResourcesValue
		{
			set
			{
				_resourcesValue = value;
				_resourcesIcon.color = ToColor(value);

				UpdateWarningIcon();
			}
		}

		public string ToolTip
		{
			set => _toolTipComponent.Text = value;
		}

		private void Update()
		{
			// While Modifiers.Any is true, the warning background ignores raycasts.
			_warningIconBackground.raycastTarget = !Modifiers.Any;
		}

		public void Reset()
		{
			CancelAction = null;

			// This order leaves both progress visuals hidden, because disabling indicators
			// deactivates the spinner and the bar after Progress has set the bar.
			Progress = 0;
			ProgressIndicatorEnabled = false;

			ToolTip = "";

			AtmosphereValue = ProblemSeverities.Hidden;
			TemperatureValue = ProblemSeverities.Hidden;
			SealedValue = ProblemSeverities.Hidden;
			EnabledValue = ProblemSeverities.Hidden;
			ResourcesValue = ProblemSeverities.Hidden;

			UpdateWarningIcon();
		}

		private void UpdateWarningIcon()
		{
			// Picks the highest severity by enum value. For example, atmosphere Warning and
			// temperature Danger give Danger, so the icon turns red; with all five Hidden it stays
			// green.
			var worstValue = ProblemSeverities.Hidden;

			void CheckValue(ProblemSeverities severity)
			{
				if (severity > worstValue)
				{
					worstValue = severity;
				}
			}

			CheckValue(_atmosphereValue);
			CheckValue(_sealedValue);
			CheckValue(_enabledValue);
			CheckValue(_temperatureValue);
			CheckValue(_resourcesValue);

			_warningIcon.color = ToColor(worstValue);
		}

		/// <summary>
		/// Values outside the four listed severities fall back to magenta.
		/// </summary>
		private static Color ToColor(ProblemSeverities severity) =>
			severity switch
			{
				ProblemSeverities.Hidden => Color.green,
				ProblemSeverities.Info => Color.cyan,
				ProblemSeverities.Warning => Color.yellow,
				ProblemSeverities.Danger => Color.red,
				_ => Color.magenta,
			};
	}
}
