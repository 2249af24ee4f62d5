/*
 * Drives a context menu canvas for a station module. It exposes the module name and the enabled
 * state of the Move and Decommission buttons, places the menu panel at the mouse when shown, and
 * forwards UI callbacks to UnityEvents assigned in the inspector.
 */
using Dorredor.Components.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
	public class BuildContextMenuController : CanvasMonoBehaviour
	{
		[SerializeField] private UnityEvent _onPointerExit;
		[SerializeField] private TMP_InputField _moduleNameInput;
		[SerializeField] private UnityEvent<string> _onModuleNameChanged;
		[SerializeField] private UnityEvent _onMoveClicked;
		[SerializeField] private UnityEvent _onDecommissionClicked;
		[SerializeField] private RectTransform _menuPanel;
		[SerializeField] private Button _decommissionButton;
		[SerializeField] private Button _moveButton;

		public string ModuleNameValue
		{
			set
			{
				// If the input field is missing, setting the name does nothing, and the change
				// event is not raised either.
				if (_moduleNameInput)
				{
					_moduleNameInput.text = value;
					_onModuleNameChanged?.Invoke(value);
				}
			}
		}

		public bool DecommissionButtonEnabled
		{
			get => _decommissionButton.interactable;
			set => _decommissionButton.interactable = value;
		}

		public bool MoveButtonEnabled
		{
			get => _moveButton.interactable;
			set => _moveButton.interactable = value;
		}

		public void Show()
		{
			Canvas.gameObject.SetActive(true);
			var canvasSize = ((RectTransform)Canvas.transform).sizeDelta;
			var offset = canvasSize / 2;
			// The mouse is mapped from screen pixels to canvas units, then half the canvas size is
			// subtracted. With a 1920x1080 screen and canvas, the mouse at (960, 540) gives (0,
			// 0). With no mouse, the position becomes minus half the canvas size.
			var mousePosition = Mouse.current?.position.ReadValue() ?? Vector2.zero;
			var newPosition = Vector2.Scale(
				new Vector2(mousePosition.x / Screen.width, mousePosition.y / Screen.height),
				canvasSize
			) - offset;
			_menuPanel.localPosition = newPosition;
		}

		public void Hide()
		{
			// Unity's bool check skips an unassigned or destroyed canvas.
			if (Canvas)
			{
				Canvas.gameObject.SetActive(false);
			}
		}

		public void OnPointerExit() => _onPointerExit?.Invoke();

		public void OnModuleNameChange(string moduleName) => _onModuleNameChanged?.Invoke(moduleName);

		public void OnMoveClicked() => _onMoveClicked?.Invoke();

		public void OnDecommissionClicked() => _onDecommissionClicked?.Invoke();
	}
}
