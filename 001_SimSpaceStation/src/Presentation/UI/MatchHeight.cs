/*
 * Keeps this RectTransform's height equal to the preferred layout height of HeightSource, in edit
 * and play mode, and leaves the width alone.
 */
using System;
using Dorredor.Components.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	[ExecuteAlways]
	public class MatchHeight : CanvasMonoBehaviour
	{
		public RectTransform HeightSource;

		private RectTransform _rectTransform;

		private void Awake()
		{
			_rectTransform = transform as RectTransform;
		}

		private void LateUpdate()
		{
			if (HeightSource)
			{
				var oldSize = _rectTransform.sizeDelta;
				var newHeight = LayoutUtility.GetPreferredHeight(HeightSource);
				// Rebuilds the layout only on a real change.
				if (Math.Abs(newHeight - oldSize.y) > float.Epsilon)
				{
					_rectTransform.sizeDelta = new Vector2(oldSize.x, newHeight);
					LayoutRebuilder.MarkLayoutForRebuild(_rectTransform);
				}
			}
		}
	}
}
