using UnityEngine;

/// <summary>
/// One item on the large gear: its definition (id, type, points, image) from the item data, the
/// tooth it sits on, its image once built, and whether the player has collected it.
/// </summary>
public class GearItem
{
	public string id;
	public string type;
	public int points;
	public string imagePath;
	public Vector2 imageSize;
	public int tooth;
	public UIComponent instance;
	public bool grabbed;
}
