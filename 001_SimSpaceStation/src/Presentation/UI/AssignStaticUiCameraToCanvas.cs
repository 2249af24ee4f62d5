/*
 * On Awake, points the required Canvas at the shared static UI camera and sets its plane distance
 * from the inspector value.
 */
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	[RequireComponent(typeof(Canvas))]
	public class AssignStaticUiCameraToCanvas : MonoBehaviour
	{
		public float PlaneDistance;
		
		private void Awake()
		{
			var canvas = GetComponent<Canvas>();
			canvas.worldCamera = StaticUiCameraReference.Instance;
			canvas.planeDistance = PlaneDistance;
		}
	}
}
