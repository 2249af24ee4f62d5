/*
 * Mirrors the station's delivery state, held in ECS singletons, into two UI lists and a launch
 * panel, and writes player input back into those singletons. Each Update reads three things: the
 * delivery configuration, the list of resource promises and the list of promise ids reserved for
 * the next launch. It then splits the promises into the order queue (not reserved) and the
 * next-delivery list (reserved), reusing child rows by position, instantiating missing ones and
 * deactivating surplus ones. Button and toggle handlers edit the configuration through a
 * read-modify-write helper, append to the next-launch id buffer, or forward to the station
 * controller. The next Update then redraws from the changed data. Queries are created in Start and
 * disposed in OnDestroy.
 */
using System;
using Dorredor.DOTS.Utils;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.Cameras;
using Dorredor.SimSpaceStation.Presentation.UI.Elements;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;
using TMPro;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class DeliveryUIController : MonoBehaviour
	{
		[SerializeField]
		private StationController _stationController;

		[Header("Order Queue")]
		[SerializeField]
		private RectTransform _orderQueueItemParent;
		[SerializeField]
		private OrderQueueItemController _orderQueueItemPrefab;
		[SerializeField]
		private Toggle _autoFillNextDeliveryToggle;
		[FormerlySerializedAs("FillButton")]
		[SerializeField]
		private Button _fillButton;

		[Header("Next Delivery")]
		[SerializeField]
		private RectTransform _nextDeliveryItemParent;
		/// <summary>
		/// Cached in Start from the next-delivery parent and pushed through one immediate layout
		/// pass at the end of the first Update.
		/// </summary>
		private LayoutGroup _nextDeliveryItemParentLayoutGroup;
		/// <summary>
		/// Set during the first Update so that the forced layout pass runs only once.
		/// </summary>
		private bool _nextDeliveryItemParentLayoutGroupInitialized;
		[SerializeField]
		private NextDeliveryEmptySpaceController _nextDeliveryEmptySpaceController;
		[SerializeField]
		private NextDeliveryItemController _nextDeliveryItemPrefab;
		[SerializeField]
		private UiProgressBar _nextDeliveryFillProgressBar;
		[SerializeField]
		private TextMeshProUGUI _nextRocketCountdownDisplay;
		[SerializeField]
		private Toggle _launchToggle;
		[FormerlySerializedAs("ImmediateLaunchPriceDisplay")]
		[SerializeField]
		private TextMeshProUGUI _immediateLaunchPriceDisplay;

		/// <summary>
		/// Promise list buffer, read every frame to fill both lists and the id lookup.
		/// </summary>
		private EntityQuery _resourcePromiseCollectionSingletonQuery;
		/// <summary>
		/// Two queries on the same configuration component: the read-only one serves per-frame
		/// reads in Update, and the read-write one serves SetConfigurationValue, which writes the
		/// component back.
		/// </summary>
		private EntityQuery _resourceDeliveryConfigurationSingletonQueryReadOnly;
		private EntityQuery _resourceDeliveryConfigurationSingletonQueryReadWrite;
		/// <summary>
		/// Read-write because OnMoveToNextDeliveryPressedOnElement appends ids to this buffer,
		/// while Update only reads it.
		/// </summary>
		private EntityQuery _nextLaunchOrderIdCollectionSingletonQuery;

		/// <summary>
		/// Update and every handler use these queries and the cached layout group, so they rely on
		/// Start having run first.
		/// </summary>
		private void Start()
		{
			_resourcePromiseCollectionSingletonQuery = _stationController.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<ResourcePromiseCollectionSingletonElement>());
			_resourceDeliveryConfigurationSingletonQueryReadOnly = _stationController.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<ResourceDeliveryConfigurationSingleton>());
			_resourceDeliveryConfigurationSingletonQueryReadWrite = _stationController.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<ResourceDeliveryConfigurationSingleton>());
			_nextLaunchOrderIdCollectionSingletonQuery = _stationController.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NextLaunchOrderIdCollectionSingletonElement>());
			_nextDeliveryItemParentLayoutGroup = _nextDeliveryItemParent.GetComponent<LayoutGroup>();
		}

		[SerializeField]
		private Toggle _menuToggle;

		private void Update()
		{
			float nextDeliveryAmountCombined = 0;

			using (NativeArray<Entity> configurationSingletonEntityArray = _resourceDeliveryConfigurationSingletonQueryReadOnly.ToEntityArray(Allocator.Temp))
			{
				// With no configuration entity, this default-constructed struct is used, so every
				// field below reads as its default value.
				ResourceDeliveryConfigurationSingleton configurationSingleton = new ResourceDeliveryConfigurationSingleton();
				if (configurationSingletonEntityArray.Length > 0)
				{
					Entity configurationSingletonEntity = configurationSingletonEntityArray[0];
					// With several matches, the first entity is used and a warning is logged; the
					// same pattern applies to the other two singletons.
					if (configurationSingletonEntityArray.Length > 1)
					{
						Debug.LogWarning("More than one Resource Delivery Configuration Singleton entity found!");
					}
					configurationSingleton = _stationController.EntityManager.GetComponentData<ResourceDeliveryConfigurationSingleton>(configurationSingletonEntity);
				}

				// Left as a default buffer when no entity exists; IsCreated is then false, and
				// every loop over it is skipped.
				DynamicBuffer<ResourcePromiseCollectionSingletonElement> resourcePromiseCollectionSingletonBuffer = new DynamicBuffer<ResourcePromiseCollectionSingletonElement>();
				using (NativeArray<Entity> resourcePromiseCollectionSingletonEntityArray = _resourcePromiseCollectionSingletonQuery.ToEntityArray(Allocator.Temp))
				{
					if (resourcePromiseCollectionSingletonEntityArray.Length > 0)
					{
						Entity resourcePromiseCollectionSingletonEntity = resourcePromiseCollectionSingletonEntityArray[0];
						if (resourcePromiseCollectionSingletonEntityArray.Length > 1)
						{
							Debug.LogWarning("More than one Resource Promise Collection Singleton entity found!");
						}
						resourcePromiseCollectionSingletonBuffer = _stationController.EntityManager.GetBuffer<ResourcePromiseCollectionSingletonElement>(resourcePromiseCollectionSingletonEntity);
					}

					using NativeHashMap<ResourceDeliveryPromiseId, ResourceDeliveryPromiseElement> idToPromise = new NativeHashMap<ResourceDeliveryPromiseId, ResourceDeliveryPromiseElement>(
						resourcePromiseCollectionSingletonBuffer.IsCreated ? resourcePromiseCollectionSingletonBuffer.Length : 0,
						Allocator.Temp);
					// Lookup from promise id to promise, used to resolve the reserved ids in the
					// next-delivery list; a duplicate id keeps the later promise.
					if (resourcePromiseCollectionSingletonBuffer.IsCreated)
					{
						for (int i = 0; i < resourcePromiseCollectionSingletonBuffer.Length; i++)
						{
							ResourceDeliveryPromiseElement promise = resourcePromiseCollectionSingletonBuffer[i].Value;
							idToPromise[promise.Id] = promise;
						}
					}

					// Same defaulting as the promise buffer: without the entity, no ids count as
					// reserved.
					DynamicBuffer<NextLaunchOrderIdCollectionSingletonElement> nextLaunchOrderIdCollectionSingletonBuffer = new DynamicBuffer<NextLaunchOrderIdCollectionSingletonElement>();
					using (NativeArray<Entity> nextLaunchOrderIdCollectionSingletonEntityArray = _nextLaunchOrderIdCollectionSingletonQuery.ToEntityArray(Allocator.Temp))
					{
						if (nextLaunchOrderIdCollectionSingletonEntityArray.Length > 0)
						{
							Entity nextLaunchOrderIdCollectionSingletonEntity = nextLaunchOrderIdCollectionSingletonEntityArray[0];
							if (nextLaunchOrderIdCollectionSingletonEntityArray.Length > 1)
							{
								Debug.LogWarning("More than one Next Launch Promise IDs Collection Singleton entity found!");
							}
							nextLaunchOrderIdCollectionSingletonBuffer = _stationController.EntityManager.GetBuffer<NextLaunchOrderIdCollectionSingletonElement>(nextLaunchOrderIdCollectionSingletonEntity);
						}

						using NativeHashSet<ResourceDeliveryPromiseId> promiseIdsReservedForNextLaunch = new NativeHashSet<ResourceDeliveryPromiseId>(
							nextLaunchOrderIdCollectionSingletonBuffer.IsCreated ? nextLaunchOrderIdCollectionSingletonBuffer.Length : 0,
							Allocator.Temp);
						// Reserved ids go into a set so membership can be tested while the
						// promises are split between the two lists.
						if (nextLaunchOrderIdCollectionSingletonBuffer.IsCreated)
						{
							for (int i = 0; i < nextLaunchOrderIdCollectionSingletonBuffer.Length; i++)
							{
								promiseIdsReservedForNextLaunch.Add(nextLaunchOrderIdCollectionSingletonBuffer[i].Id);
							}
						}

						// Counted before any rows are added, so only positions at or beyond this
						// count are instantiated and all earlier rows are reused in place.
						int currentOrderQueueItemCount = _orderQueueItemParent.childCount;
						int indexToFill = 0;
						if (resourcePromiseCollectionSingletonBuffer.IsCreated)
						{
							for (int i = 0; i < resourcePromiseCollectionSingletonBuffer.Length; i++)
							{
								ResourceDeliveryPromiseElement promise = resourcePromiseCollectionSingletonBuffer[i].Value;
								if (!promiseIdsReservedForNextLaunch.Contains(promise.Id))
								{
									// indexToFill counts the rows filled so far. For example, with
									// promises P1, P2 and P3 where P2 is reserved, P1 fills row 0,
									// P3 fills row 1, and indexToFill ends at 2.
									++indexToFill;
									int orderQueueItemControllerIndex = indexToFill - 1;
									OrderQueueItemController elementController;
									if (orderQueueItemControllerIndex < currentOrderQueueItemCount)
									{
										elementController = _orderQueueItemParent.GetChild(orderQueueItemControllerIndex).GetComponent<OrderQueueItemController>();
									}
									else
									{
										elementController = Instantiate(_orderQueueItemPrefab, _orderQueueItemParent);
										// Only new rows take the move-button state from the
										// configuration here; existing rows keep the state last
										// set by OnAutoFillToggled.
										elementController.MoveToNextDeliveryButtonEnabled = !configurationSingleton.AutoFillNextDeliveryEnabled;
									}
									elementController.Activate(promise, _stationController.GetStationModulePresentationForEntity(promise.Entity), OnCancelPressedOnElement, OnMoveToNextDeliveryPressedOnElement, OnGoToModulePressedOnElement);
								}
							}
						}
						// Rows past the filled count are deactivated rather than destroyed, so
						// they can be reused later. For example, 5 rows and 2 unreserved promises
						// deactivates rows 2 to 4.
						for (int i = indexToFill; i < currentOrderQueueItemCount; i++)
						{
							OrderQueueItemController elementController = _orderQueueItemParent.GetChild(i).GetComponent<OrderQueueItemController>();
							elementController.Deactivate();
						}

						// This count includes the empty-space row, which is one of the parent's
						// children.
						int currentNextDeliveryItemCount = _nextDeliveryItemParent.childCount;
						// Moving the empty-space row to the front puts item rows at indices 1
						// onward, matching nextDeliveryItemIndex = i + 1 below.
						_nextDeliveryEmptySpaceController.transform.SetAsFirstSibling();
						// Starts at 1 to skip the empty-space row. After the loop it equals 1 plus
						// the number of reserved ids; for example, 3 ids gives 4, so deactivation
						// starts at child 4.
						indexToFill = 1;
						if (nextLaunchOrderIdCollectionSingletonBuffer.IsCreated)
						{
							for (int i = 0; i < nextLaunchOrderIdCollectionSingletonBuffer.Length; i++)
							{
								ResourceDeliveryPromiseId promiseId = nextLaunchOrderIdCollectionSingletonBuffer[i].Id;
								// Assumes each reserved id is also present in the promise buffer,
								// since the lookup was built from that buffer.
								ResourceDeliveryPromiseElement promise = idToPromise[promiseId];
								++indexToFill;
								// The reserved amounts are summed once here and reused for the
								// empty space, the progress bar and its text.
								nextDeliveryAmountCombined += promise.Amount;

								NextDeliveryItemController elementController;
								int nextDeliveryItemIndex = i + 1;
								if (nextDeliveryItemIndex < currentNextDeliveryItemCount)
								{
									elementController = _nextDeliveryItemParent.GetChild(nextDeliveryItemIndex).GetComponent<NextDeliveryItemController>();
								}
								else
								{
									elementController = Instantiate(_nextDeliveryItemPrefab, _nextDeliveryItemParent);
									elementController.MoveToOrderQueueButtonEnabled = !configurationSingleton.AutoFillNextDeliveryEnabled;
								}
								elementController.gameObject.SetActive(true);
								elementController.Activate(promise, _stationController.GetStationModulePresentationForEntity(promise.Entity), configurationSingleton.NextLaunchCapacity,
									OnCancelPressedOnElement, OnMoveToOrderQueuePressedOnElement, OnGoToModulePressedOnElement);
							}
						}
						for (int i = indexToFill; i < currentNextDeliveryItemCount; i++)
						{
							NextDeliveryItemController elementController = _nextDeliveryItemParent.GetChild(i).GetComponent<NextDeliveryItemController>();
							elementController.Deactivate();
						}
						// Moved back to the end so it follows the items. Its Amount is the
						// remaining capacity; for example, capacity 100 with reserved amounts 30
						// and 25 gives 45.
						_nextDeliveryEmptySpaceController.transform.SetAsLastSibling();
						_nextDeliveryEmptySpaceController.RocketCapacity = configurationSingleton.NextLaunchCapacity;
						_nextDeliveryEmptySpaceController.Amount = configurationSingleton.NextLaunchCapacity - nextDeliveryAmountCombined;

						// Force launch is offered only when the configuration allows it, funds
						// cover the cost, at least one promise is reserved, and at least one
						// docking port is enabled.
						bool canForceLaunchNow = configurationSingleton.UserCanForceLaunchNow
						                         && _stationController.AreFundsAvailable(configurationSingleton.ForceLaunchCost)
						                         && promiseIdsReservedForNextLaunch.Count > 0
						                         && _stationController.EnabledDockingPortCount >= 1;
						_launchToggle.interactable = canForceLaunchNow;
						// The toggle's on state is taken from the configuration each frame rather
						// than kept by the toggle itself.
						_launchToggle.isOn = configurationSingleton.LaunchNow;

						_immediateLaunchPriceDisplay.text = $"¤{configurationSingleton.ForceLaunchCost}";

						// Shows the remaining seconds as minutes:seconds; for example, 125 seconds
						// gives 2:05.
						float secondsToLaunch = configurationSingleton.NextLaunchTime - TimeUtil.PresentationTime;
						_nextRocketCountdownDisplay.text = $"{Mathf.Floor(secondsToLaunch / 60f):0}:{Mathf.Floor(secondsToLaunch % 60f):00}";
						

						// The fill fraction and label come from the same sum; for example, 55 of
						// 100 gives 0.55 and "55 / 100".
						_nextDeliveryFillProgressBar.Fraction = nextDeliveryAmountCombined / configurationSingleton.NextLaunchCapacity;
						_nextDeliveryFillProgressBar.Text = string.Format("{0:0} / {1:0}", nextDeliveryAmountCombined, configurationSingleton.NextLaunchCapacity);

						_autoFillNextDeliveryToggle.isOn = configurationSingleton.AutoFillNextDeliveryEnabled;

						// Runs only on the first Update. It computes and applies the layout
						// group's sizes and positions immediately instead of waiting for the UI's
						// own rebuild.
						if (!_nextDeliveryItemParentLayoutGroupInitialized)
						{
							_nextDeliveryItemParentLayoutGroupInitialized = true;
							_nextDeliveryItemParentLayoutGroup.CalculateLayoutInputHorizontal();
							_nextDeliveryItemParentLayoutGroup.CalculateLayoutInputVertical();
							_nextDeliveryItemParentLayoutGroup.SetLayoutHorizontal();
							_nextDeliveryItemParentLayoutGroup.SetLayoutVertical();
						}
					}
				}
			}
		}

		/// <summary>
		/// Each query is disposed in its own try block, so an exception from one does not stop the
		/// others from being disposed; exceptions are discarded.
		/// </summary>
		private void OnDestroy()
		{
			try
			{
				_resourcePromiseCollectionSingletonQuery.Dispose();
			}
			catch { }
			try
			{
				_resourceDeliveryConfigurationSingletonQueryReadOnly.Dispose();
			}
			catch { }
			try
			{
				_resourceDeliveryConfigurationSingletonQueryReadWrite.Dispose();
			}
			catch { }
			try
			{
				_nextLaunchOrderIdCollectionSingletonQuery.Dispose();
			}
			catch { }
		}

		/// <summary>
		/// When auto-fill is on, the manual fill button and every existing row's move button are
		/// disabled, and they are re-enabled when it is turned off. The new setting is then stored
		/// in the configuration. Children without the matching controller are skipped.
		/// </summary>
		public void OnAutoFillToggled(bool newValue)
		{
			_fillButton.interactable = !newValue;
			foreach (Transform childTransform in _orderQueueItemParent)
			{
				if (childTransform.TryGetComponent(out OrderQueueItemController elementController))
				{
					elementController.MoveToNextDeliveryButtonEnabled = !newValue;
				}
			}
			foreach (Transform childTransform in _nextDeliveryItemParent)
			{
				if (childTransform.TryGetComponent(out NextDeliveryItemController elementController))
				{
					elementController.MoveToOrderQueueButtonEnabled = !newValue;
				}
			}
			SetConfigurationValue(config =>
			{
				config.AutoFillNextDeliveryEnabled = newValue;
				return config;
			});
		}

		/// <summary>
		/// Only raises FillNextDeliveryNow in the configuration; nothing in this class resets it.
		/// </summary>
		public void OnFillPressed()
		{
			SetConfigurationValue(config =>
			{
				config.FillNextDeliveryNow = true;
				return config;
			});
		}

		/// <summary>
		/// Stores the player's choice in LaunchNow, which Update reads back into the toggle every
		/// frame.
		/// </summary>
		public void OnLaunchToggled(bool newValue)
		{
			SetConfigurationValue(config =>
			{
				config.LaunchNow = newValue;
				return config;
			});
		}

		/// <summary>
		/// Read-modify-write: the component is a struct copy, so the mutator returns the changed
		/// value and it is written back with SetComponentData. A null mutator writes the original
		/// back unchanged. Expects at least one configuration entity, because element 0 is read
		/// without a length check.
		/// </summary>
		private void SetConfigurationValue(Func<ResourceDeliveryConfigurationSingleton, ResourceDeliveryConfigurationSingleton> mutator)
		{
			using NativeArray<Entity> configurationSingletonEntityArray = _resourceDeliveryConfigurationSingletonQueryReadWrite.ToEntityArray(Allocator.Temp);
			Entity configurationSingletonEntity = configurationSingletonEntityArray[0];
			ResourceDeliveryConfigurationSingleton configurationSingleton = _stationController.EntityManager.GetComponentData<ResourceDeliveryConfigurationSingleton>(configurationSingletonEntity);
			configurationSingleton = mutator?.Invoke(configurationSingleton) ?? configurationSingleton;
			_stationController.EntityManager.SetComponentData(configurationSingletonEntity, configurationSingleton);
		}

		/// <summary>
		/// Both cancel overloads pass the row's module and promise id to the station controller, so
		/// a promise can be cancelled from either list.
		/// </summary>
		public void OnCancelPressedOnElement(OrderQueueItemController elementController)
		{
			_stationController.CancelPromise(elementController.Module, elementController.DeliveryPromise.Id);
		}
		public void OnCancelPressedOnElement(NextDeliveryItemController elementController)
		{
			_stationController.CancelPromise(elementController.Module, elementController.DeliveryPromise.Id);
		}

		/// <summary>
		/// Appends the promise id straight to the next-launch buffer, so the next Update lists that
		/// promise under next delivery instead of the order queue. Does nothing when no buffer
		/// entity exists, and adds the id without checking whether it is already present.
		/// </summary>
		public void OnMoveToNextDeliveryPressedOnElement(OrderQueueItemController elementController)
		{
			using NativeArray<Entity> nextLaunchOrderIdCollectionSingletonEntityArray = _nextLaunchOrderIdCollectionSingletonQuery.ToEntityArray(Allocator.Temp);
			if (nextLaunchOrderIdCollectionSingletonEntityArray.Length > 0)
			{
				Entity nextLaunchOrderIdCollectionSingletonEntity = nextLaunchOrderIdCollectionSingletonEntityArray[0];
				if (nextLaunchOrderIdCollectionSingletonEntityArray.Length > 1)
				{
					Debug.LogWarning("More than one Next Launch Promise IDs Collection Singleton entity found!");
				}
				DynamicBuffer<NextLaunchOrderIdCollectionSingletonElement> nextLaunchOrderIdCollectionSingletonBuffer = _stationController.EntityManager.GetBuffer<NextLaunchOrderIdCollectionSingletonElement>(nextLaunchOrderIdCollectionSingletonEntity);
				nextLaunchOrderIdCollectionSingletonBuffer.Add(new NextLaunchOrderIdCollectionSingletonElement { Id = elementController.DeliveryPromise.Id });
			}
		}
		/// <summary>
		/// Removal goes through the station controller, while adding edits the buffer directly in
		/// this class.
		/// </summary>
		public void OnMoveToOrderQueuePressedOnElement(NextDeliveryItemController elementController)
		{
			_stationController.RemovePromiseFromNextDelivery(elementController.DeliveryPromise.Id);
		}
		/// <summary>
		/// Both overloads point the orbit camera at the row's module position.
		/// </summary>
		public void OnGoToModulePressedOnElement(OrderQueueItemController elementController)
		{
			OrbitCamera.Instance.FocusPoint = elementController.Module.transform.position;
		}
		public void OnGoToModulePressedOnElement(NextDeliveryItemController elementController)
		{
			OrbitCamera.Instance.FocusPoint = elementController.Module.transform.position;
		}
		/// <summary>
		/// Shows this panel and switches on the menu toggle, then logs the requested promise id.
		/// </summary>
		public void GoToDelivery(ResourceDeliveryPromiseId promiseId)
		{
			gameObject.SetActive(true);
			_menuToggle.isOn = true;
			Debug.Log($"Would go to promise: {promiseId}");
		}
	}
}
