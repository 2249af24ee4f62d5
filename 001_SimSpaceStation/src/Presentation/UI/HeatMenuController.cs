/*
 * Follows the same flow as EnergyMenuController, but for heat. Refresh updates the total on every
 * call and rebuilds the per-module breakdown only while it is visible: right after it opens, then
 * at most once per refresh interval. Runs of entries for the same module become one pooled list
 * element, and surplus elements are hidden.
 */
using System.Collections.Generic;
using System.Text;
using Dorredor.SimSpaceStation.Presentation.UI.Elements;
using Dorredor.SimSpaceStation.Presentation.Systems.Heat;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class HeatMenuController : MonoBehaviour
	{
		[SerializeField]
		private float _refreshIntervalSeconds = 1;

		[SerializeField]
		private TMPro.TextMeshProUGUI _heatDisplay;
		[SerializeField]
		private RectTransform _heatDetailsParent;
		[SerializeField]
		private ModuleListElement _moduleListElementPrefab;

		/// <summary>
		/// Pool grown by SetElement and never shrunk; index n holds the n-th module group.
		/// </summary>
		private readonly List<ModuleListElement> _elements = new List<ModuleListElement>();
		
		private float _lastUpdatedTime;
		private bool _menuWasActivePreviousFrame;

		public void Refresh(INativeList<HeatOverviewEntry> newData)
		{
			// Every entry counts toward the total, with no filter on the cause.
			float totalHeatConsumption = 0;
			for (int i = 0; i < newData.Length; i++)
			{
				totalHeatConsumption += newData[i].Amount;
			}

			_heatDisplay.text = SignedRateFormat.Format(totalHeatConsumption, "0.0");
			bool menuIsActive = _heatDetailsParent.gameObject.activeInHierarchy;
			// Detects the menu opening since the previous Refresh call, which forces an immediate
			// rebuild despite the interval.
			bool menuJustActivated = !_menuWasActivePreviousFrame && menuIsActive;
			_menuWasActivePreviousFrame = menuIsActive;
			if (!menuIsActive)
			{
				return;
			}
			if (!menuJustActivated && Time.unscaledTime < _lastUpdatedTime + _refreshIntervalSeconds)
			{
				return;
			}
			_lastUpdatedTime = Time.unscaledTime;

			int index = 0;
			Entity previousEntity = newData.Length > 0 ? newData[0].ModuleEntity : Entity.Null;
			StringBuilder descriptionBuilder = new StringBuilder();
			// Runs of equal ModuleEntity become one element each; for example, A, A, B gives two
			// elements, the first with two lines.
			for (int i = 0; i < newData.Length; i++)
			{
				HeatOverviewEntry entry = newData[i];
				if (previousEntity != entry.ModuleEntity)
				{
					SetElement(index, previousEntity, descriptionBuilder);
					++index;
				}

				previousEntity = entry.ModuleEntity;
				descriptionBuilder.AppendLine($"\t{SignedRateFormat.Format(entry.Amount, "0.000")} from {entry.Reason}");
			}
			// Flushes the last run. With no entries, index stays 0 and every pooled element is
			// hidden.
			SetElement(index, previousEntity, descriptionBuilder);
			if (previousEntity != Entity.Null)
			{
				++index;
			}
			for (;index < _elements.Count; ++index)
			{
				_elements[index].gameObject.SetActive(false);
			}
			
		}

		/// <summary>
		/// Ignores a null module or empty text. Otherwise it reuses or adds a pooled element, fills
		/// it, and clears the builder.
		/// </summary>
		private void SetElement(int index, Entity moduleEntity, StringBuilder descriptionBuilder)
		{
			if (moduleEntity == Entity.Null || index < 0 || descriptionBuilder == null || descriptionBuilder.Length <= 0)
			{
				return;
			}
			if (_elements.Count <= index)
			{
				_elements.Add(Instantiate(_moduleListElementPrefab, _heatDetailsParent));
			}
			ModuleListElement element = _elements[index];
			element.gameObject.SetActive(true);
			element.Module = StationModulePresentation.GetStationModulePresentationForEntity(moduleEntity);
			element.DescriptionText = descriptionBuilder.ToString();
			descriptionBuilder.Clear();

		}
	}
}
