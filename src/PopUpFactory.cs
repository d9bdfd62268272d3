using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the common popup: a root object named by the caller that holds the popup background,
/// to which the caller adds its contents. The background is size tall plus a border above and
/// below. Nothing touches Game.instance.uiManager until a popup is built.
/// </summary>
public class PopUpFactory
{
	private const float popUpWidth = 460.0f;
	private const float popUpBorder = 80.0f;

	public class PopUp
	{
		public UIComponent ui;
		public UIComponent closeButton;
		public float height;

		/// <summary>
		/// Adds a close button in the popup's top right corner, as a direct child of ui.
		/// </summary>
		public void addCloseButton(UnityAction onClose)
		{
			closeButton = Game.instance.uiManager.createButtonFromDownload(ui.gameObject, string.Empty, string.Empty, "Common/popup_btn_close.png", new Rect(0, 0, 131, 132), new Vector2(65.5f, 66.0f), new Vector2(0.5f, 0.5f), new Vector2(popUpWidth * 0.5f - 40.0f, height * 0.5f - 40.0f));
			closeButton.name = "close_button";
			closeButton.GetComponent<Button>().onClick.AddListener(onClose);
		}
	}

	public PopUp createCommonPopUp(float size, string name, GameObject parent, string xAnchor, string yAnchor, Vector2 pivot, Vector2 offset)
	{
		PopUp popUp = new PopUp();
		popUp.height = size + popUpBorder * 2.0f;
		popUp.ui = Game.instance.uiManager.createEmptyUIObject(parent, xAnchor, yAnchor, new Vector2(popUpWidth, popUp.height), offset);
		popUp.ui.GetComponent<RectTransform>().pivot = pivot;
		popUp.ui.name = name;

		UIComponent bg = Game.instance.uiManager.createImageFromDownload(popUp.ui.gameObject, string.Empty, string.Empty, "Common/popup_bg.png", new Rect(0, 0, popUpWidth, popUp.height), new Vector2(popUpWidth, popUp.height), new Vector2(0.5f, 0.5f), Vector2.zero);
		bg.name = "popup_bg";

		return popUp;
	}
}
