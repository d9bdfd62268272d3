using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown while a room's bundles load: the name of the room that is being entered.
/// </summary>
public class RoomLoaderUI : UIComponent
{
	public void createRoomTitle(string stageID)
	{
		UIComponent title = Game.instance.uiManager.createText(gameObject, string.Empty, string.Empty, "Loading " + Utils.getStageName(stageID) + "...", Game.instance.uiManager.obelixProFontPrefab, 40, new Vector2(600, 80), Vector2.zero);
		title.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		title.name = "room_title";
	}
}
