/*
 * Shows one upcoming rocket delivery as a UI row with the resource name, amount, price and target
 * module, plus a fill bar sized by how much of the rocket's capacity the order takes. Activate
 * binds a promise, its module and three callbacks and shows the row. Deactivate clears all of them
 * and hides the row so the same object can be bound again. Press handlers only hand this row back
 * to the owner, which reads DeliveryPromise and Module to act on it.
 */
using System;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
    public class NextDeliveryItemController : MonoBehaviour
    {
        /// <summary>
        /// Serialized so the bound promise shows in the inspector; Deactivate replaces it with
        /// NullPromiseElement instead of leaving the last one.
        /// </summary>
        [SerializeField] private ResourceDeliveryPromiseElement _deliveryPromise;
        [SerializeField] private StationModulePresentation _module;

        [SerializeField] private TextMeshProUGUI _resourceNameDisplay;
        [SerializeField] private TextMeshProUGUI _amountDisplay;
        [SerializeField] private TextMeshProUGUI _priceDisplay;
        [SerializeField] private TextMeshProUGUI _moduleNameDisplay;
        [SerializeField] private RectTransform _outerItemContainer;
        [SerializeField] private RectTransform _innerItemContainer;
        [SerializeField] private RectTransform _fillIndicator;
        [SerializeField] private Button _moveToOrderQueueButton;

        private Action<NextDeliveryItemController> _onCancelOrderPressed;
        private Action<NextDeliveryItemController> _onMoveToOrderQueuePressed;
        private Action<NextDeliveryItemController> _onGoToModulePressed;

        public ResourceDeliveryPromiseElement DeliveryPromise => _deliveryPromise;
        public StationModulePresentation Module => _module;

        /// <summary>
        /// Write-only; neither Activate nor Deactivate changes it, so the owner has to set it for
        /// each row it binds.
        /// </summary>
        public bool MoveToOrderQueueButtonEnabled
        {
            set => _moveToOrderQueueButton.interactable = value;
        }

        public void Activate(ResourceDeliveryPromiseElement deliveryPromise, StationModulePresentation module,
                             float rocketCapacity,
                             Action<NextDeliveryItemController> onCancelOrderPressed,
                             Action<NextDeliveryItemController> onMoveToOrderQueuePressed,
                             Action<NextDeliveryItemController> onGoToModulePressed)
        {
            // The promise Id in the GameObject name tells rows apart in the hierarchy; Deactivate
            // restores the bare name.
            name = "NextDeliveryItem " + deliveryPromise.Id;
            _deliveryPromise = deliveryPromise;
            _module = module;

            _resourceNameDisplay.text = ResourceDescription.GetNameForResource(deliveryPromise.Resource);
            // One decimal place, so an amount of 3 shows as x3.0.
            _amountDisplay.text = $"x{deliveryPromise.Amount:F1}";
            _priceDisplay.text = $"¤{deliveryPromise.Cost}";
            _moduleNameDisplay.text = module.name;
            _onCancelOrderPressed = onCancelOrderPressed;
            _onMoveToOrderQueuePressed = onMoveToOrderQueuePressed;
            _onGoToModulePressed = onGoToModulePressed;
            gameObject.SetActive(true);

            UpdateAppearance(deliveryPromise.Amount, rocketCapacity);
        }

        public void Deactivate()
        {
            name = "NextDeliveryItem";
            _deliveryPromise = ResourceDeliveryPromiseElement.NullPromiseElement;
            _module = null;

            _resourceNameDisplay.text = "";
            _amountDisplay.text = "";
            _priceDisplay.text = "";
            _moduleNameDisplay.text = "";
            _onCancelOrderPressed = null;
            _onMoveToOrderQueuePressed = null;
            _onGoToModulePressed = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Fill height is 500 units at full capacity, scaled linearly and never below 1: an amount
        /// of 25 in a rocket of 100 gives 125. The outer container takes the larger of that and the
        /// inner content's height, so a small order keeps room for its text and a large one grows
        /// the row to fit the bar.
        /// </summary>
        private void UpdateAppearance(float amount, float rocketCapacity)
        {
            var height = 500 * (amount / rocketCapacity);
            height = Math.Max(1, height);

            _fillIndicator.sizeDelta = new Vector2(_fillIndicator.sizeDelta.x, height);
            var contentHeight = _innerItemContainer.sizeDelta.y;
            _outerItemContainer.sizeDelta =
                    new Vector2(_outerItemContainer.sizeDelta.x, Math.Max(height, contentHeight));
        }

        /// <summary>
        /// Passes this row to the callback given to Activate; after Deactivate the callback is null
        /// and the press is ignored.
        /// </summary>
        public void OnCancelOrderPressed()
        {
            _onCancelOrderPressed?.Invoke(this);
        }

        public void OnMoveToOrderQueuePressed()
        {
            _onMoveToOrderQueuePressed?.Invoke(this);
        }

        public void OnGoToModulePressed()
        {
            _onGoToModulePressed?.Invoke(this);
        }
    }
}
