/*
 * Shows a rocket's unused capacity as a label and a bar, scaled so full capacity is 500 units
 * high. Both refresh whenever Amount or RocketCapacity is set.
 */
using System;
using TMPro;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class NextDeliveryEmptySpaceController : MonoBehaviour
	{
		private float _amount;
		private float _rocketCapacity;

		public float Amount { get => _amount;
			set
			{
				_amount = value;
				UpdateAppearance();
			}
		}

		public float RocketCapacity { get => _rocketCapacity;
			set
			{
				_rocketCapacity = value;
				UpdateAppearance();
			}
		}

		[SerializeField] private TextMeshProUGUI _display = null!;

		[SerializeField] private RectTransform _outerItemContainer = null!;

		[SerializeField] private RectTransform _fillIndicator = null!;

		[SerializeField] private float _minimumHeight = 20;

		private void UpdateAppearance()
		{
			_display.text = $"{_amount:F1} Empty";

			// For example, 50 of 200 gives 125. 2 of 200 gives a 5-unit fill, but the container
			// keeps _minimumHeight, which is 20 by default.
			var height = 500 * (_amount / _rocketCapacity);
			height = Math.Max(0, height);

			_fillIndicator.sizeDelta = new Vector2(_fillIndicator.sizeDelta.x, height);
			_outerItemContainer.sizeDelta =
				new Vector2(_outerItemContainer.sizeDelta.x, Math.Max(height, _minimumHeight));
		}
	}
}
