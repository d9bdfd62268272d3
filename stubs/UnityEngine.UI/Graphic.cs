// Stand-in for the Unity engine's UI graphics (UnityEngine.UI Graphic, Image, RawImage, Text; no
// renderer): they keep what the game sets (colour, material, sprite, texture, text and its style)
// for the pointer hit test and the host's `show` printer.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		private Color _color = new Color(1f, 1f, 1f, 1f);

		public Color color
		{
			get { return _color; }
			set { _color = value; }
		}

		// The material set on the graphic; null means the default UI material.
		public Material material { get; set; }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}

	public class Text : Graphic
	{
		private string _text = string.Empty;

		public string text
		{
			get { return _text; }
			set { _text = value ?? string.Empty; }
		}

		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
	}
}
