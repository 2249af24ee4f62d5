/*
 * Shows one queued order as a UI row with the resource name, amount, price and target module,
 * without the capacity fill bar that the next-delivery row has. Activate binds a delivery promise,
 * its module and three callbacks and shows the row. Deactivate clears all of them and hides it so
 * the object can be bound again. The public press handlers only hand this row back to the owner's
 * callbacks, which read DeliveryPromise and Module to decide what to do.
 */
using System;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
    public class OrderQueueItemController : MonoBehaviour
    {
        /// <summary>
        /// Reset to NullPromiseElement on Deactivate, so a hidden row never keeps a stale promise.
        /// </summary>
        [SerializeField] private ResourceDeliveryPromiseElement _deliveryPromise;
        [SerializeField] private StationModulePresentation _module;

        [SerializeField] private TextMeshProUGUI _resourceNameDisplay;
        [SerializeField] private TextMeshProUGUI _amountDisplay;
        [SerializeField] private TextMeshProUGUI _priceDisplay;
        [SerializeField] private TextMeshProUGUI _moduleNameDisplay;
        [SerializeField] private Button _moveToNextDeliveryButton;

        private Action<OrderQueueItemController> _onCancelOrderPressed;
        private Action<OrderQueueItemController> _onMoveToNextDeliveryPressed;
        private Action<OrderQueueItemController> _onGoToModulePressed;

        public ResourceDeliveryPromiseElement DeliveryPromise => _deliveryPromise;
        public StationModulePresentation Module => _module;

        /// <summary>
        /// Write-only; Activate and Deactivate leave it alone, so its state carries over when the
        /// row is reused.
        /// </summary>
        public bool MoveToNextDeliveryButtonEnabled
        {
            set => _moveToNextDeliveryButton.interactable = value;
        }

        public void Activate(ResourceDeliveryPromiseElement deliveryPromise, StationModulePresentation module,
                             Action<OrderQueueItemController> onCancelOrderPressed,
                             Action<OrderQueueItemController> onMoveToNextDeliveryPressed,
                             Action<OrderQueueItemController> onGoToModulePressed)
        {
            // The promise Id in the object name tells rows apart in the hierarchy.
            name = "OrderQueueItem " + deliveryPromise.Id;
            _deliveryPromise = deliveryPromise;
            _module = module;

            _resourceNameDisplay.text = ResourceDescription.GetNameForResource(deliveryPromise.Resource);
            // F1 gives one decimal, so 3 shows as x3.0; Cost uses default formatting after the
            // currency sign.
            _amountDisplay.text = $"x{deliveryPromise.Amount:F1}";
            _priceDisplay.text = $"¤{deliveryPromise.Cost}";
            _moduleNameDisplay.text = module.name;
            _onCancelOrderPressed = onCancelOrderPressed;
            _onMoveToNextDeliveryPressed = onMoveToNextDeliveryPressed;
            _onGoToModulePressed = onGoToModulePressed;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Clearing the callbacks turns later presses on this row into no-ops through the
        /// null-conditional invokes.
        /// </summary>
        public void Deactivate()
        {
            name = "OrderQueueItem";
            _deliveryPromise = ResourceDeliveryPromiseElement.NullPromiseElement;
            _module = null;

            _resourceNameDisplay.text = "";
            _amountDisplay.text = "";
            _priceDisplay.text = "";
            _moduleNameDisplay.text = "";
            _onCancelOrderPressed = null;
            _onMoveToNextDeliveryPressed = null;
            _onGoToModulePressed = null;
            gameObject.SetActive(false);
        }

        public void OnCancelOrderPressed()
        {
            _onCancelOrderPressed?.Invoke(this);
        }

        public void OnMoveToNextDeliveryPressed()
        {
            _onMoveToNextDeliveryPressed?.Invoke(this);
        }

        public void OnGoToModulePressed()
        {
            _onGoToModulePressed?.Invoke(this);
        }
    }
}
