/*
 * Highlights the module under the pointer through static state backed by the last-awakened
 * instance. Setting Module re-anchors a canvas to that module and moves a highlight material from
 * the previous module's exterior to the new one. Any object may lock the indicator. While at least
 * one lock is held, EvaluateState changes nothing, and the final unlock applies whatever Module
 * was set in the meantime.
 */
using System;
using System.Collections.Generic;
using Dorredor.Components.UI;
using Dorredor.EngineExtensions;
using Dorredor.Utils;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class MouseOverModuleIndicator : MonoBehaviour
	{
		private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

		private static MouseOverModuleIndicator? _instance;

		public UiAnchor UiAnchor;

		public Material MouseOverMaterial = null!;

		public Canvas Canvas = null!;

		/// <summary>
		/// Because this is a set, repeated locks by one requester need only a single unlock.
		/// </summary>
		private static readonly ISet<UnityEngine.Object> MouseOverLocks = new HashSet<UnityEngine.Object>();

		private static StationModulePresentation? _oldModule;

		private static StationModulePresentation? _module;

		public static StationModulePresentation? Module { get => _module;
			set
			{
				_module = value;
				EvaluateState();
			}
		}

		private void Awake()
		{
			_instance = this;

			EvaluateState();
		}

		private static void EvaluateState()
		{
			if (MouseOverLocks.Count > 0)
			{
				return;
			}

			if (_instance && _instance.UiAnchor)
			{
				if (_module)
				{
					_instance.UiAnchor.Anchor = _module!.transform;
					_instance.Canvas.gameObject.SetActive(true);
				}
				else
				{
					_instance.UiAnchor.Anchor = null;
					_instance.Canvas.gameObject.SetActive(false);
				}
			}

			if (_instance && _instance.MouseOverMaterial)
			{
				// The material is removed from the previous module first. When the module is
				// unchanged, it is removed and then added back.
				if (_oldModule)
				{
					_oldModule!.Exterior.RemoveMaterialFromAllChildren(_instance.MouseOverMaterial);
					_oldModule = null;
				}

				if (_module)
				{
					_module!.Exterior.AddMaterialIfNotPresentToAllChildren(_instance.MouseOverMaterial);
					_oldModule = _module;
				}
			}
		}

		public static void SetColor(Color color, Color emission)
		{
			_instance!.MouseOverMaterial.SetColor(BaseColorId, color);
			_instance!.MouseOverMaterial.SetColor(ShaderPropertyIds.EmissionColor, emission);
		}

		public static void LockMouseOver(UnityEngine.Object requester)
		{
			MouseOverLocks.Add(requester);
			EvaluateState();
		}

		public static void UnlockMouseOver(UnityEngine.Object requester)
		{
			MouseOverLocks.Remove(requester);
			EvaluateState();
		}
	}
}
