/*
 * Holds the sprites and rigs for the character doll in three body builds. On Awake it gathers them
 * into a catalog keyed first by atlasAnimationName and then by body type ("skinny", "normal",
 * "chubby"). All three entries share one color-to-head-sprite table. getDollParts looks up a
 * build, and WuzzitDollParts then answers head and tint queries for it.
 */
using UnityEngine;
using System.Collections.Generic;

public class WuzzitDollAtlas : MonoBehaviour {

	public class WuzzitDollParts
	{
		public Sprite lArm;
		public Sprite rArm;
		public Sprite lLeg;
		public Sprite rLeg;
		public Sprite body;
		/// <summary>
		/// Maps a color name to its head sprites, indexed by head number; Awake passes the same
		/// dictionary to every body type.
		/// </summary>
		private Dictionary<string, Sprite[]> _heads;
		private GameObject _rig;

		public WuzzitDollParts(Sprite lArm,
			Sprite rArm,
			Sprite lLeg,
			Sprite rLeg,
			Sprite body,
			Dictionary<string, Sprite[]> heads,
			GameObject rig)
		{
			this.lArm = lArm;
			this.rArm = rArm;
			this.lLeg = lLeg;
			this.rLeg = rLeg;
			this.body = body;
			_heads = heads;
			_rig = rig;
		}

		public GameObject rig
		{
			get { return _rig; }
		}

		/// <summary>
		/// Returns null for an unknown color or an index at or past the end of that color's array.
		/// A negative index is not checked and throws.
		/// </summary>
		public Sprite getHead(int index, string color)
		{

			if (_heads.ContainsKey (color) && index < _heads [color].Length) {
				return (_heads [color] [index]);
			} else {
				return null;
			}
		}

		/// <summary>
		/// Tint for the body: blue, green, orange and pink have fixed RGB values, and any other
		/// name, such as "white", stays opaque white.
		/// </summary>
		public Color getBodyColor(string color)
		{
			Color col = new Color(1,1,1,1);

			switch (color) {
			case "blue":
				col = new Color (0f, 103f / 255f, 233f / 255f, 1f);
				break;
			case "green":
				col = new Color (71f / 255f, 224f / 255f, 81f / 255f, 1f);
				break;
			case "orange":
				col = new Color (232f / 255f, 59f / 255f, 0f, 1f);
				break;
			case "pink":
				col = new Color (233f / 255f, 20f / 255f, 95f / 255f, 1f);
				break;
			}

			return col;
		}
	}

	public Sprite[] whiteHeads;
	public Sprite[] greenHeads;
	public Sprite[] pinkHeads;
	public Sprite[] orangeHeads;
	public Sprite[] blueHeads;

	public Sprite normalLArm;
	public Sprite normalRArm;
	public Sprite normalLLeg;
	public Sprite normalRLeg;
	public Sprite skinnyLArm;
	public Sprite skinnyRArm;
	public Sprite skinnyLLeg;
	public Sprite skinnyRLeg;
	public Sprite chubbyLArm;
	public Sprite chubbyRArm;
	public Sprite chubbyLLeg;
	public Sprite chubbyRLeg;
	public Sprite skinnyBody;
	public Sprite normalBody;
	public Sprite chubbyBody;

	public GameObject skinnyRig;
	public GameObject normalRig;
	public GameObject chubbyRig;

	public string atlasAnimationName;

	private Dictionary<string, Dictionary<string, WuzzitDollParts>> _dollCatalog;

	// Use this for initialization
	void Awake () {
		_dollCatalog = new Dictionary<string, Dictionary<string, WuzzitDollParts>> ();
		// Every entry sits under this one key, so getDollParts only finds parts while
		// atlasAnimationName keeps the value it had when Awake ran.
		_dollCatalog.Add(atlasAnimationName, new Dictionary<string, WuzzitDollParts> ());

		Dictionary<string, Sprite[]> headsByColor = new Dictionary<string, Sprite[]> ();

		headsByColor.Add ("white", whiteHeads);
		headsByColor.Add ("green", greenHeads);
		headsByColor.Add ("pink", pinkHeads);
		headsByColor.Add ("orange", orangeHeads);
		headsByColor.Add ("blue", blueHeads);

		_dollCatalog [atlasAnimationName].Add ("skinny", new WuzzitDollParts(skinnyLArm, skinnyRArm, skinnyLLeg, skinnyRLeg, skinnyBody, headsByColor, skinnyRig));
		_dollCatalog [atlasAnimationName].Add ("normal", new WuzzitDollParts(normalLArm, normalRArm, normalLLeg, normalRLeg, normalBody, headsByColor, normalRig));
		_dollCatalog [atlasAnimationName].Add ("chubby", new WuzzitDollParts(chubbyLArm, chubbyRArm, chubbyLLeg, chubbyRLeg, chubbyBody, headsByColor, chubbyRig));
	}
	
	void Start () {
	
	}

	void Update()
	{
	}

	/// <summary>
	/// Returns null for an unknown body type. It must not be called before Awake has built the
	/// catalog.
	/// </summary>
	public WuzzitDollParts getDollParts(string bodyType)
	{
		if (_dollCatalog.ContainsKey (atlasAnimationName) && _dollCatalog [atlasAnimationName].ContainsKey (bodyType))
				return _dollCatalog [atlasAnimationName] [bodyType];
		return null;
	}
}
