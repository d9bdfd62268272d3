/*
 * Keeps layout data for two title textures, keyed by relative path, and returns it on request.
 * Start builds the table, so getTexture throws until Start has run; an unknown path returns null.
 */
using System.Collections.Generic;

using LitJson;

using UnityEngine;

public class SKUProfile : MonoBehaviour
{
	public Texture2D embeddedLoadGraphic;
	
	public string gameDataURI;
	
	public string titleTextureURI;

	private Dictionary<string, SKUProfileTexture> _skuProfileTextures;

	public class SKUProfileTexture
	{
		public Vector2 textureSize;
		public Vector2 size;
		public Vector2 offset;
		public Vector2 pivot;

		public SKUProfileTexture(Vector2 textureSize, Vector2 size, Vector2 offset, Vector2 pivot)
		{
			this.textureSize = textureSize;
			this.size = size;
			this.offset = offset;
			this.pivot = pivot;
		}
	};

	public void Start ()
	{
		_skuProfileTextures = new Dictionary<string, SKUProfileTexture>();

		// In each entry the display size is half the texture size, and the offset is half the
		// display size with y negated: 784x405 gives 392x202.5, then 196,-101.25.
		_skuProfileTextures["MainMenu/mainmenu_title.png"] = new SKUProfileTexture(
			new Vector2(784.0f, 405.0f), // texture size
			new Vector2(392.0f, 202.5f), // display size
			new Vector2(196.0f, -101.25f), // display offset
			new Vector2(0.5f, 0.5f) // pivot offset
		);

		_skuProfileTextures["MainMenu/mainmenu_title_jr.png"] = new SKUProfileTexture(
			new Vector2(702.0f, 559.0f), // texture size
			new Vector2(351.0f, 279.5f), // display size
			new Vector2(175.5f, -139.75f), // display offset
			new Vector2(0.5f, 0.5f) // pivot offset
		);
	}
	
	public SKUProfileTexture getTexture(string uri)
	{
		// Keys must match exactly, including case.
		if (_skuProfileTextures.ContainsKey(uri))
		{
			return _skuProfileTextures[uri];
		}
		
		return null;
	}
}
