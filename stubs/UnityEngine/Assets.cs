// Stand-in for the Unity engine's asset types: Texture, Texture2D, RenderTexture, Sprite,
// TextAsset, Material, Font, ScriptableObject and the text enums. No pixels are kept and nothing
// is drawn: a texture is a name and a size (read from the PNG or JPEG header), a material a
// texture and float properties, a font only a name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int _width;
		internal int _height;

		public virtual int width { get { return _width; } }
		public virtual int height { get { return _height; } }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			_width = width;
			_height = height;
		}

		// A texture sized from the image header (PNG or JPEG); an unreadable image gives Unity's
		// 8x8 stand-in size.
		internal static Texture2D FromImageBytes(string name, byte[] data)
		{
			int w, h;
			if(!ReadImageSize(data, out w, out h)) {
				w = 8;
				h = 8;
			}
			Texture2D tex = new Texture2D(w, h);
			tex.name = name ?? "";
			return tex;
		}

		internal static bool ReadImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if(d == null) {
				return false;
			}
			// PNG: signature, then the IHDR chunk with big-endian width and height.
			if(d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47) {
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			// JPEG: walk the segments to a start-of-frame marker.
			if(d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8) {
				int i = 2;
				while(i + 9 < d.Length) {
					if(d[i] != 0xFF) {
						i++;
						continue;
					}
					byte marker = d[i + 1];
					if(marker == 0xFF) {
						i++;
						continue;
					}
					int len = (d[i + 2] << 8) | d[i + 3];
					bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if(sof) {
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			_width = width;
			_height = height;
		}
	}

	public sealed class Sprite : Object
	{
		private Texture2D _texture;

		private Sprite()
		{
		}

		public Texture2D texture { get { return _texture; } }

		// The sprite takes its texture's name, so the text renderer can name it.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite s = new Sprite();
			s._texture = texture;
			s.name = texture != null ? texture.name : "";
			return s;
		}
	}

	public class TextAsset : Object
	{
		private string _text;

		public TextAsset(string text)
		{
			_text = text ?? "";
		}

		public string text { get { return _text; } }

		public override string ToString()
		{
			return _text;
		}
	}

	public class Material : Object
	{
		internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Texture mainTexture { get; set; }

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}
	}

	public sealed class Font : Object
	{
	}

	public class ScriptableObject : Object
	{
	}

	public enum FontStyle
	{
		BoldAndItalic = 3
	}

	public enum TextAnchor
	{
		UpperCenter = 1,
		MiddleLeft = 3,
		MiddleCenter = 4
	}

	public enum VerticalWrapMode
	{
		Overflow = 1
	}

	// Turns a loaded file into the asset Unity would import it as, by its extension.
	internal static class AssetFiles
	{
		internal static Object Make(string fileName, byte[] data)
		{
			string ext = Path.GetExtension(fileName).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(fileName);
			switch(ext) {
				case ".json":
				case ".txt":
					TextAsset ta = new TextAsset(DecodeText(data));
					ta.name = name;
					return ta;
				case ".png":
				case ".jpg":
				case ".jpeg":
					return Texture2D.FromImageBytes(name, data);
				case ".wav":
				case ".mp3":
				case ".ogg":
					return AudioClip.FromBytes(name, ext, data);
			}
			return null;
		}

		internal static Type TypeFor(string fileName)
		{
			switch(Path.GetExtension(fileName).ToLowerInvariant()) {
				case ".json":
				case ".txt":
					return typeof(TextAsset);
				case ".png":
				case ".jpg":
				case ".jpeg":
					return typeof(Texture2D);
				case ".wav":
				case ".mp3":
				case ".ogg":
					return typeof(AudioClip);
			}
			return null;
		}

		internal static string DecodeText(byte[] data)
		{
			if(data == null) {
				return "";
			}
			int start = (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) ? 3 : 0;
			return Encoding.UTF8.GetString(data, start, data.Length - start);
		}
	}
}
