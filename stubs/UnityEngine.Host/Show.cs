// The renderer's plain stand-in for the Unity engine stand-in: prints the active UI tree as text,
// one line per active object, indented two spaces a level:
//   NAME "TEXT" [button] sprite=SPRITE (alpha A)
// "TEXT" is its enabled Text's text (line breaks as \n); [button] marks a Button ([button disabled]
// when it can't be clicked); sprite= names its enabled Image's sprite
// (none when it has none); (alpha A) shows a see-through Text or Image.
using System.Globalization;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Host
{
	public static class Show
	{
		// Prints the trees of the active root objects that are UI (a Canvas or a RectTransform).
		public static void Print(TextWriter output)
		{
			foreach(Transform root in PointerRaycast.Roots())
			{
				if(root.gameObject.activeSelf && (root is RectTransform || root.GetComponent<Canvas>() != null))
				{
					print(root, 0, output);
				}
			}
		}

		public static string PathOf(GameObject go)
		{
			string path = go.name;
			for(Transform t = go.transform.parent; t != null; t = t.parent)
			{
				path = t.name + "/" + path;
			}
			return path;
		}

		private static void print(Transform t, int depth, TextWriter output)
		{
			GameObject go = t.gameObject;
			if(!go.activeSelf)
			{
				return;
			}
			output.WriteLine(new string(' ', depth * 2) + go.name + describe(go));
			foreach(Transform child in Player.Children(t))
			{
				print(child, depth + 1, output);
			}
		}

		private static string describe(GameObject go)
		{
			string line = string.Empty;
			float alpha = 1f;
			Text text = go.GetComponent<Text>();
			if(text != null && text.enabled)
			{
				line += " \"" + text.text.Replace("\r", "").Replace("\n", "\\n") + "\"";
				alpha = text.color.a;
			}
			Button button = go.GetComponent<Button>();
			if(button != null)
			{
				line += !button.enabled ? " [button disabled]" : " [button]";
			}
			Image image = go.GetComponent<Image>();
			if(image != null && image.enabled)
			{
				line += " sprite=" + spriteName(image.sprite);
				alpha = image.color.a;
			}
			if(alpha < 1f)
			{
				line += " (alpha " + alpha.ToString("0.##", CultureInfo.InvariantCulture) + ")";
			}
			return line;
		}

		private static string spriteName(Sprite sprite)
		{
			if(sprite == null)
			{
				return "none";
			}
			if(!string.IsNullOrEmpty(sprite.name))
			{
				return sprite.name;
			}
			return sprite.texture != null && !string.IsNullOrEmpty(sprite.texture.name) ? sprite.texture.name : "unnamed";
		}
	}
}
