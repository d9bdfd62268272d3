/*
 * Loads the Spine skeleton and texture atlas for the characters from an asset bundle, then creates
 * animated character objects from that data. buildFromBundle must run first: it fills
 * skeletonData, and createInstance reads the skins from it. Body type, head variation and skin are
 * all derived from the level and stage numbers. These are joined into one animation name such as
 * "idle chubby h3", so a given level always looks the same. doAction later swaps only the action
 * part of that name.
 */
using System;
using System.Collections;
using UnityEngine;
using Spine;


[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class Wuzzit : MonoBehaviour {

	public SkeletonData skeletonData;
	public ScriptableObject atlasAsset;
	public ScriptableObject skeletonAsset;
	public Material[] materials;
	public RenderTexture puzzleRenderTexture;
	public RenderTexture winscreenRenderTexture;

	/// <summary>
	/// Sets how many atlas materials buildFromBundle fills; the materials array needs at least this
	/// many entries.
	/// </summary>
	private int _wuzzitTypeCount = 5;
	/// <summary>
	/// Limits skin selection: getColorIndex takes levelID modulo this count minus one.
	/// </summary>
	private int _wuzzitColorCount = 5;
	private int _wuzzitBodyCount = 3;
	private int _wuzzitVarCount = 5;

	public class WuzzitInstance
	{
		public GameObject obj;
		public SkeletonAnimation anim;
		public int levelID;
		public int stageID;

		public WuzzitInstance(GameObject obj, SkeletonAnimation anim)
		{
			this.obj = obj;
			this.anim = anim;
		}
	}

	public void buildFromBundle(AssetBundle package)
	{
		AtlasAsset atlas = atlasAsset as AtlasAsset;
		atlas.materials = new Material[_wuzzitTypeCount];

		atlas.materials [0] = materials [0];
		// Material 0 uses wuzzit.png and material i uses wuzzit(i+1).png, so materials 1 to 4 load
		// wuzzit2 to wuzzit5.
		atlas.materials[0].mainTexture = package.LoadAsset("assets/wuzzits/wuzzit.png", typeof(Texture)) as Texture;

		for (int i = 1; i < _wuzzitTypeCount; i++)
		{
			string imgName = "assets/Wuzzits/wuzzit" + (i + 1) + ".png";
			atlas.materials [i] = materials [i];
			atlas.materials[i].mainTexture = package.LoadAsset(imgName, typeof(Texture)) as Texture;
		}
		atlas.atlasFile = package.LoadAsset("assets/wuzzits/wuzzit.atlas.txt", typeof(TextAsset)) as TextAsset;

		SkeletonDataAsset dataAsset = skeletonAsset as SkeletonDataAsset;
		dataAsset.atlasAssets = new AtlasAsset[]{atlas};
		dataAsset.skeletonJSON = package.LoadAsset("assets/wuzzits/wuzzit.json.txt", typeof(TextAsset)) as TextAsset;
		dataAsset.scale = 0.4f;

		// Builds the skeleton data with the 0.4 scale set above; createInstance later picks skins
		// from it.
		skeletonData = dataAsset.GetSkeletonData (true);
	}

	/// <summary>
	/// Reads optional config keys: levelID and stageID (boxed ints), name, animation_action
	/// (default "idle"), parent GameObject, position and scale (Vector3s, scale defaulting to
	/// 50,50,1). A key present with another type makes its cast throw.
	/// </summary>
	public WuzzitInstance createInstance(Hashtable config)
	{
		int levelID = config.ContainsKey ("levelID") ? (int)config ["levelID"] : 0;
		int stageID = config.ContainsKey ("stageID") ? (int)config ["stageID"] : 0;

		GameObject obj = new GameObject (config.ContainsKey ("name") ? config["name"] as string : "wuzzit", new Type[] {
			typeof (MeshFilter),
			typeof (MeshRenderer),
			typeof (SkeletonAnimation)
		});

		SkeletonAnimation anim = obj.GetComponent<SkeletonAnimation> ();
		anim.calculateNormals = false;
		anim.skeletonDataAsset = skeletonAsset as SkeletonDataAsset;

		Spine.Skin skinToUse = skeletonData.Skins.Items [getColorIndex(config.ContainsKey ("levelID") ? (int)config ["levelID"] : 0)];

		// Reset is called after the data asset is assigned, so the animation and skin set next
		// apply to the rebuilt skeleton.
		anim.Reset ();
		anim.loop = true;
		anim.AnimationName = getAnimationName (levelID, stageID, config.ContainsKey ("animation_action") ? config ["animation_action"] as string : "idle");
		anim.skeleton.SetSkin (skinToUse);
		anim.initialSkinName = skinToUse.Name;
		anim.timeScale = 0.75f;

		if (config.ContainsKey ("parent")) {
			obj.transform.SetParent ((config ["parent"] as GameObject).transform);
		}
			
		obj.transform.localPosition = config.ContainsKey ("position") ? (Vector3)config ["position"] : Vector3.zero;
		obj.transform.localScale = config.ContainsKey ("scale") ? (Vector3)config ["scale"] : new Vector3 (50, 50, 1);


		return new WuzzitInstance(obj, anim) {
			levelID = levelID,
			stageID = stageID,
		};
	}

	public void doAction(WuzzitInstance instance, string action)
	{
		instance.anim.AnimationName = getAnimationName (instance.levelID, instance.stageID, action);
	}

	private string getAnimationName(int levelID, int stageID, string action)
	{
		string body = getBody (levelID);
		string headVar = getHeadVariation (levelID, stageID);

		return action + " " + body + " " + headVar;
	}

	/// <summary>
	/// Example: levelID 4 gives 4%7+2 = 6, reduced by 3 twice to 0, so "normal"; levelID 0 gives 2,
	/// so "chubby".
	/// </summary>
	private string getBody(int levelID)
	{
		string[] bodies = new string[]{ "normal", "skinny", "chubby"};
		int bodyIndex = levelID % 7 + 2;
		// This subtraction loop acts as a modulo for non-negative bodyIndex.
		while (bodyIndex >= bodies.Length)
			bodyIndex -= bodies.Length;
		return bodies [bodyIndex];
	}

	private string getHeadVariation(int levelID, int stageID)
	{
		string[] headVars = new string[]{ "h1", "h2", "h3", "h4", "h5" };
		// Example: levelID 3 and stageID 1 give 3+1+2 = 6, reduced by 5 to 1, so "h2". The loop
		// handles stage values large enough to pass 5 more than once.
		int headIndex = levelID % 5 + stageID + 2;
		while (headIndex >= headVars.Length)
			headIndex -= headVars.Length;
		return headVars [headIndex];
	}

	private int getColorIndex(int levelID)
	{
		// With five colors this is levelID % 4, so only indices 0 to 3 come out: levelID 6 gives
		// 2.
		return levelID % (_wuzzitColorCount - 1);
	}

	private string getColor(int levelID)
	{
		string[] cols = new string[]{ "blue", "pink", "green", "black", "orange" };

		// Since the index only reaches 3, the colors returned are blue, pink, green and black.
		return cols [getColorIndex(levelID)];
	}
		
}
