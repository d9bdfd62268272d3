/*
 * Runs one gear puzzle at a time. It reads the stage and level from the JSON game data, builds the
 * scene under one scene node (background, large gear, up to four small gears, pointer and gear
 * UI), and tears all of it down in destroyPuzzle. Player actions come back through startItemEvent,
 * updateMovesUsedForPuzzle and onGearWind, which update moves, points and timers. When every key
 * on the large gear is grabbed, a chain of callbacks records stats, unlocks the next puzzle,
 * updates quests and shows the win popup. loadPuzzle must run before anything that reads
 * _largeGear or _smallGears, such as keyCountForPuzzle and update, and gotoNextPuzzle fades out,
 * rebuilds from the last unlocked IDs and fades back in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using static UnityEngine.Object;

using LitJson;

public class GameController : Controller
{
	/// <summary>
	/// Signature of the callback handed to the gear UI or the large gear when an item's collect
	/// animation ends; startItemEvent builds a fresh one for each item it handles.
	/// </summary>
	public delegate void onItemDone();

	public static int SmallGearToolTipLayer = 2;

	/// <summary>
	/// Set true while an item event runs and during the first-time tutorial; cleared by reset,
	/// resetPuzzleVars, onTutorialStepOneDone and the item path that does not win the puzzle.
	/// </summary>
	public bool inputLock;
	/// <summary>
	/// loadPuzzle sets this false, and it becomes true only inside startItemEvent's win chain, once
	/// the winning gear has stopped; reset leaves it alone.
	/// </summary>
	public bool puzzleCompleted;
	/// <summary>
	/// Incremented once per updateMovesUsedForPuzzle call; starsForCurrentMoves and
	/// recordPuzzleStats both read it.
	/// </summary>
	public int currentMoves;
	/// <summary>
	/// Running sum of the points of collected items; recordPuzzleStats saves it as the score only
	/// when it beats the stored best.
	/// </summary>
	public int currentPoints;

	// These values hold the level's saved bests for the goal popup
	public int previousMoves;
	/// <summary>
	/// Filled by recordPuzzleStats just before it may overwrite the saved record, and zeroed by
	/// resetPuzzleVars.
	/// </summary>
	public int previousScore;
	public int previousStars;

	/// <summary>
	/// Non-null after the first initialization, which is what keeps a reused controller from
	/// registering the quest listener a second time.
	/// </summary>
	private QuestManager.QuestListener _questListener;
	/// <summary>
	/// Root of the gear UI, created as a child of the scene node; it is moved to last sibling so it
	/// draws above the tutorial objects.
	/// </summary>
	private UIComponent _gearUINode;
	
	private UIComponent _bgNode;
	/// <summary>
	/// The downloaded background image; its load callback is onPuzzleAssetLoaded.
	/// </summary>
	private UIComponent _bg;
	
	/// <summary>
	/// Parent of everything a puzzle creates, so destroying it in destroyPuzzle also removes every
	/// child object built under it.
	/// </summary>
	private UIComponent _sceneNode;
	public UIComponent sceneNode
	{
		get { return _sceneNode; }
	}
	
	private UIComponent _largeGearNode;
	private LargeGear _largeGear;
	public LargeGear largeGear
	{
		get { return _largeGear; }
	}
	
	/// <summary>
	/// One node per fixed slot. Each node is created even when its gear is hidden, so the rotation,
	/// scale and grayscale calls on them always have a target.
	/// </summary>
	private UIComponent _gearOneNode;
	private UIComponent _gearTwoNode;
	private UIComponent _gearThreeNode;
	private UIComponent _gearFourNode;
	/// <summary>
	/// Holds only the visible gears, in slot order, so an index is not a slot number: with slot one
	/// hidden, entry 0 is slot two's gear.
	/// </summary>
	private List<SmallGear> _smallGears;
	
	/// <summary>
	/// The pointer triangle holds the background image and the number text; the text object is also
	/// handed to the large gear.
	/// </summary>
	private UIComponent _pointerTriangle;
	private UIComponent _pointerText;
	private UIComponent _pointerTriangleBG;

	/// <summary>
	/// Exists from the start of room loading in gotoNextPuzzle until the load-done callback
	/// destroys it.
	/// </summary>
	private UIComponent _roomLoaderUI;
	
	/// <summary>
	/// One GearController is shared by the large gear and every small gear. It is created once in
	/// the constructor and only reset between puzzles.
	/// </summary>
	private GearController _gearController;
	
	/// <summary>
	/// Remembered so that images which finish loading after the stage went gray are grayed as well;
	/// see onPuzzleAssetLoaded.
	/// </summary>
	private bool _inGrayState;
	/// <summary>
	/// Starts true and is replaced by unlockNextPuzzle's result; when it is false, gotoNextPuzzle
	/// goes to the main menu instead of loading.
	/// </summary>
	private bool _canGoToNextPuzzle;
	/// <summary>
	/// Set when a bonus item is taken; on a win it triggers the extra special_item quest update.
	/// </summary>
	private bool _gotCollectible;
	/// <summary>
	/// Target of gotoNextPuzzle and loadNextPuzzle; unlockNextPuzzle is the only writer of these
	/// two fields.
	/// </summary>
	private string _lastUnlockedStageID;
	private string _lastUnlockedLevelID;
	
	/// <summary>
	/// Whole game data, then one stage of it, then one entry of that stage's levels array, picked
	/// by the level ID used as an index.
	/// </summary>
	private JsonData _allPuzzleData;
	private JsonData _puzzleData;
	private JsonData _levelData;
	public JsonData allPuzzleData { get { return _allPuzzleData; } }
	public JsonData puzzleData { get { return _puzzleData; } }
	public JsonData levelData { get { return _levelData; } }
	
	/// <summary>
	/// True only in the first-time tutorial, not in later tutorial levels.
	/// </summary>
	private bool _inTutorial;
	public bool inTutorial { get { return _inTutorial; } }
	
	/// <summary>
	/// The shade is built only in the first-time tutorial, while the hand is built in any tutorial
	/// level; onTutorialDone removes the hand.
	/// </summary>
	private UIComponent _tutorialShade;
	private UIComponent _tutorialHandUI;
	
	private float[] _winParticleSrcDest = new float[2];
	private float _winParticlesFadeTick;
	private float _winParticlesFadeTime;
	private bool _winParticlesFade;
	
	/// <summary>
	/// Realtime at puzzle load. Both durations stay at -1 until measured and are truncated to
	/// hundredths of a second.
	/// </summary>
	private float _puzzleStartTime;
	private float _timeToTurnGear = -1.0f;
	private float _timeToFinishPuzzle = -1.0f;
	/// <summary>
	/// Celebration particles made on a win; reset and destroyPuzzle destroy them.
	/// </summary>
	private GameObject _winParticles;
	
	/// <summary>
	/// Registers under the name game_controller. The gear controller is built here rather than per
	/// puzzle, so the same object lives across puzzles.
	/// </summary>
	public GameController() : base("game_controller")
	{
		inputLock = false;
		currentMoves = 0;
		currentPoints = 0;
		
		_gearController = new GearController();
	}

	/// <summary>
	/// Each camera getter searches the scene by exact object name on first access and caches the
	/// result. An active object with that name must exist, since GetComponent is called on whatever
	/// Find returns.
	/// </summary>
	private Camera _wuzzitCam;
	public Camera wuzzitCamera
	{
		get 
		{
			if (_wuzzitCam == null)
				_wuzzitCam = GameObject.Find("Wuzzit Camera").GetComponent<Camera>();
			return _wuzzitCam;
		}
	}

	private Camera _winscreenWuzzitCam;
	public Camera winscreenWuzzitCam
	{
		get 
		{
			if (_winscreenWuzzitCam == null)
				_winscreenWuzzitCam = GameObject.Find("Wuzzit WinScreen Camera").GetComponent<Camera>();
			return _winscreenWuzzitCam;
		}
	}

	private Camera _particleCam;
	public Camera particleCam
	{
		get 
		{
			if (_particleCam == null)
				_particleCam = GameObject.Find("Win Particles Camera").GetComponent<Camera>();
			return _particleCam;
		}
	}

	
	/// <summary>
	/// Entry point for the first puzzle. The steps load data, add the quest listener, build the
	/// scene, set up the tutorial or the info popup, then fade in from black.
	/// </summary>
	public override void initialization(Game game, Hashtable initProps = null)
	{
		base.initialization(game);

		// Clears the per-puzzle flags before anything is built, so a reused controller starts
		// unlocked and outside the tutorial.
		resetPuzzleVars();

		// initProps must carry stage_id and level_id. level_id is parsed and used directly as a
		// zero-based index into the stage's levels array.
		string stageID = initProps["stage_id"] as string;
		string levelID = initProps["level_id"] as string;
		
		_allPuzzleData = Game.instance.assetManager.getJsonData(Game.instance.skuProfile.gameDataURI);
		_puzzleData = _allPuzzleData[stageID];
		_levelData = _puzzleData["levels"][int.Parse(levelID)];

		// Only quest completions whose questType is trophy are queued on the gear UI; every other
		// event or quest type is ignored.
		QuestManager.QuestListener listener = (eventType, quest) => 
		{
			if (eventType == "complete")
			{
				if (quest.data["questType"].ToString() == "trophy")
				{
					Game.instance.uiManager.gearui.queueUpTrophy(quest);
				}
			}
		};
		// This controller serves every level, so its listener is added once.
		if (_questListener == null)
		{
			_questListener = listener;
			Game.instance.questManager.addListener(listener);
		}

		// Must come before setupFromLevel, because keyCountForPuzzle counts items on the large
		// gear that loadPuzzle builds.
		loadPuzzle(stageID, levelID);
		
		Hashtable fromLeveldata = new Hashtable();
		fromLeveldata.Add("key_count", keyCountForPuzzle);
		Game.instance.uiManager.gearui.setupFromLevel(fromLeveldata);
		
		Hashtable playerData = Game.instance.persistence.getDataAsHashtable("player_data");
		// The saved flag is turned to text and parsed with bool.Parse, so it must read as true or
		// false.
		bool needsFTUE = bool.Parse(playerData["needsFTUE"].ToString());
		
		// The tutorial runs for first-time players anywhere, or for stage_1 levels up to
		// MaxTutorialLevel. The stage test reads Game.instance.currentStageID, not the stageID
		// argument. Example: needsFTUE false, stage_1, level 0 gives a tutorial whenever 0 <=
		// MaxTutorialLevel.
		if (needsFTUE || ((int.Parse(levelID) <= Game.Constants.MaxTutorialLevel) && Game.instance.currentStageID == "stage_1"))
		{
			setupTutorial(needsFTUE);
		}
		else
		{
			// Without a tutorial, the stage starts gray and the info popup shows the key count and
			// both star thresholds; its close callback does nothing.
			Game.instance.uiManager.gearui.onInitialGrayState();

			Game.instance.uiManager.gearui.showInfoPopUp(keyCountForPuzzle, Utils.Hash(
				"two_stars", _levelData["starRates"]["twoStars"].ToString(),
				"three_stars", _levelData["starRates"]["threeStars"].ToString()), self => {
				});
		}

		// A full-screen black shade at alpha 1 fades to 0 over 0.6 s. iTween then calls onFadeDone
		// on the handler, whose callback destroys the shade.
		UIComponent transitionShade = Game.instance.uiManager.createScreenShade(_sceneNode.gameObject);
		transitionShade.name = "transition_shade";
		transitionShade.GetComponent<Image>().color = new Color(0f, 0f, 0f, 1f);
		iTweenHandler fader = transitionShade.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
		fader.fadeDoneCallback = (GameObject tweenObject) => {
			DestroyImmediate(fader.gameObject);
			fader = null;
		};
		iTween.FadeTo(fader.gameObject, iTween.Hash("alpha", 0.0f, "easeType", "linear", "loopType", "none",
		                                                 "time", 0.6f, "islocal", true,
		                                                 "oncompletetarget", fader.gameObject, "oncomplete", "onFadeDone"));
	}
	
	public override void shutdown() 
	{
		// The base class shuts down first, then every object this puzzle created is destroyed.
		base.shutdown ();

		destroyPuzzle();
	}

	/// <summary>
	/// Builds the scene from _puzzleData and _levelData, which callers set first. Every image is
	/// found in itemdefinitions.json by item id, which gives an imgPath and a two-element imgSize
	/// array parsed as floats.
	/// </summary>
	private void loadPuzzle(string stageID, string levelID)
	{
		JsonData items = Game.instance.assetManager.getJsonData("Data/itemdefinitions.json")["definitions"];
		
		string stageBGPath = items[_puzzleData["stageBGID"].ToString()]["imgPath"].ToString();
		JsonData imageSize = items[_puzzleData["stageBGID"].ToString()]["imgSize"];
		Vector2 stageBGImageSize = new Vector2(float.Parse(imageSize[0].ToString()), float.Parse(imageSize[1].ToString()));

		//
		// SCENE NODE
		_sceneNode = Game.instance.uiManager.createEmptyUIObject(Game.instance.uiManager.gameObject);
		_sceneNode.name = "scene_node";

		//
		// BACKGROUND
		_bgNode = Game.instance.uiManager.createEmptyUIObject(_sceneNode.gameObject);
		_bgNode.name = "bg_node";
		
		// The background size comes from Utils.getFullScreenBackgroundSize with 125 as its second
		// argument, and onPuzzleAssetLoaded is passed as the load callback.
		_bg = Game.instance.uiManager.createImageFromDownload(_bgNode.gameObject, 
         	"center", "center", stageBGPath, new Rect(0, 0, stageBGImageSize.x, stageBGImageSize.y), 
			Utils.getFullScreenBackgroundSize(stageBGImageSize, 125f), new Vector2(0.5f, 0.5f),
        	new Vector2(0, 0), onPuzzleAssetLoaded);
		_bg.name = "bg";
		_bg.gameObject.AddComponent(typeof(IgnoreMouseClicks));
		_sceneNode.addAsImmediateChild(_bgNode, false);
		
		//
		// LARGE GEAR AND NODE
		_largeGearNode = Game.instance.uiManager.createEmptyUIObject(_sceneNode.gameObject, "", "", Vector2.zero, new Vector2(0f, 75f));
		_largeGearNode.name = "large_gear_node";
		_largeGearNode.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        // This localPosition is set after the node is created with a (0, 75) vector, and it moves
        // the node to (0, 40) at 0.9 scale.
        _largeGearNode.transform.localPosition = new Vector3(0f, 40f, 0f);
		_largeGearNode.gameObject.AddComponent(typeof(IgnoreMouseClicks));
		_sceneNode.addAsImmediateChild(_largeGearNode, false);
		
		//
		// GEAR FROM DATA 
		JsonData largeGear = _levelData["largeGear"];

		//
		// LARGE GEAR PLACEHOLDER FROM DATA
		Hashtable largeGearTable = new Hashtable();
		
		// Adding gear background and the wrapper around the whole thing
		largeGearTable["gear_bg_path"] = items[largeGear["itemID"].ToString()]["imgPath"].ToString();
		// Casing background and casing top are separate items named in the stage data, and each
		// carries its own path and size.
		JsonData casingBGArray = items[_puzzleData["casingBGItemID"].ToString()]["imgSize"];
		largeGearTable["casing_bg_path"] = items[_puzzleData["casingBGItemID"].ToString()]["imgPath"].ToString();
		largeGearTable["casing_bg_size"] = new Vector2(float.Parse(casingBGArray[0].ToString()), float.Parse(casingBGArray[1].ToString()));
		JsonData casingTopArray = items[_puzzleData["casingTopItemID"].ToString()]["imgSize"];
		largeGearTable["casing_top_path"] = items[_puzzleData["casingTopItemID"].ToString()]["imgPath"].ToString();
		largeGearTable["casing_top_size"] = new Vector2(float.Parse(casingTopArray[0].ToString()), float.Parse(casingTopArray[1].ToString()));
		largeGearTable["gear_bg_size"] = new Vector2(float.Parse(items[largeGear["itemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[largeGear["itemID"].ToString()]["imgSize"][1].ToString()));
		
		// Gathering all gear items
		JsonData gearItems = largeGear["gearItems"];
		List<GearItem> largeGearItems = new List<GearItem>();
		
		// Each gearItems entry gives an id and a toothLocation. Type, points and image come from
		// the definitions keyed by that id, so an id with no definition fails here.
		for (int i = 0; i < gearItems.Count; i++)
		{
			JsonData jItem = gearItems[i];
			
			string id = jItem["id"].ToString();
			int tooth = int.Parse(jItem["toothLocation"].ToString());
			
			GearItem gi = new GearItem();
			gi.id = id;
			gi.type = items[id]["itemType"].ToString();
			gi.points = int.Parse(items[id]["pointValue"].ToString());
			gi.imagePath = items[id]["imgPath"].ToString();

			gi.imageSize = new Vector2(float.Parse(items[id]["imgSize"][0].ToString()), float.Parse(items[id]["imgSize"][1].ToString()));
			gi.tooth = tooth;
			largeGearItems.Add(gi);
		}
		
		// adding them to the gear's placeholder table
		largeGearTable["gear_items"] = largeGearItems;

		// SMALL GEAR FROM DATA    

		bool readBackwards = Game.instance.persistence.readGearDataBackwards;

		JsonData smallGearOne = readBackwards 	? _levelData["smallGearFour"] 	: _levelData["smallGearOne"];
		JsonData smallGearTwo = readBackwards 	? _levelData["smallGearThree"] 	: _levelData["smallGearTwo"];
		JsonData smallGearThree = readBackwards ? _levelData["smallGearTwo"] 	: _levelData["smallGearThree"];
		JsonData smallGearFour = readBackwards 	? _levelData["smallGearOne"] 	: _levelData["smallGearFour"];
		
		//
		// SMALL GEAR PLACEHOLDER FROM DATA
		Hashtable smallGearOneTable = new Hashtable();
		
		// Adding gear background and gear teeth image data to the small gear table placeholder
		smallGearOneTable["gear_bg_path"] = items[smallGearOne["itemID"].ToString()]["imgPath"].ToString();
		smallGearOneTable["gear_bg_size"] = new Vector2(float.Parse(items[smallGearOne["itemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[smallGearOne["itemID"].ToString()]["imgSize"][1].ToString()));
		// All four tables use the same keys, a tooth radius of 86 and a blur of 50. Tooth count
		// and max turns are parsed as ints from the level data.
		smallGearOneTable["gear_tooth_count"] = int.Parse(smallGearOne["toothCount"].ToString());
		smallGearOneTable["gear_tooth_path"] = items[smallGearOne["toothItemID"].ToString()]["imgPath"].ToString();
		smallGearOneTable["gear_tooth_size"] = new Vector2(float.Parse(items[smallGearOne["toothItemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[smallGearOne["toothItemID"].ToString()]["imgSize"][1].ToString()));
		smallGearOneTable["gear_tooth_radius"] = 86.0f;
		smallGearOneTable["gets_input"] = true;
		smallGearOneTable["max_turns"] = int.Parse(smallGearOne["maxGearTurns"].ToString());
		// tooth_build_dir is set only for slots one and three; the tables for slots two and four
		// leave the key out.
		smallGearOneTable["tooth_build_dir"] = "clockwise";
		smallGearOneTable["blur_size"] = 50.0f;
		
		Hashtable smallGearTwoTable = new Hashtable();
		
		smallGearTwoTable["gear_bg_path"] = items[smallGearTwo["itemID"].ToString()]["imgPath"].ToString();
		smallGearTwoTable["gear_bg_size"] = new Vector2(float.Parse(items[smallGearTwo["itemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[smallGearTwo["itemID"].ToString()]["imgSize"][1].ToString()));
		smallGearTwoTable["gear_tooth_count"] = int.Parse(smallGearTwo["toothCount"].ToString());
		smallGearTwoTable["gear_tooth_path"] = items[smallGearTwo["toothItemID"].ToString()]["imgPath"].ToString();
		smallGearTwoTable["gear_tooth_size"] = new Vector2(float.Parse(items[smallGearTwo["toothItemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[smallGearTwo["toothItemID"].ToString()]["imgSize"][1].ToString()));
		smallGearTwoTable["gear_tooth_radius"] = 86.0f;
		smallGearTwoTable["gets_input"] = true;
		smallGearTwoTable["max_turns"] = int.Parse(smallGearTwo["maxGearTurns"].ToString());
		smallGearTwoTable["blur_size"] = 50.0f;
		
		Hashtable smallGearThreeTable = new Hashtable();

		smallGearThreeTable["gear_bg_path"] = items[smallGearThree["itemID"].ToString()]["imgPath"].ToString();
		smallGearThreeTable["gear_bg_size"] = new Vector2(float.Parse(items[smallGearThree["itemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[smallGearThree["itemID"].ToString()]["imgSize"][1].ToString()));
		smallGearThreeTable["gear_tooth_count"] = int.Parse(smallGearThree["toothCount"].ToString());
		smallGearThreeTable["gear_tooth_path"] = items[smallGearThree["toothItemID"].ToString()]["imgPath"].ToString();
		smallGearThreeTable["gear_tooth_size"] = new Vector2(float.Parse(items[smallGearThree["toothItemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[smallGearThree["toothItemID"].ToString()]["imgSize"][1].ToString()));
		smallGearThreeTable["gear_tooth_radius"] = 86.0f;
		smallGearThreeTable["gets_input"] = true;
		smallGearThreeTable["max_turns"] = int.Parse(smallGearThree["maxGearTurns"].ToString());
		smallGearThreeTable["tooth_build_dir"] = "clockwise";
		smallGearThreeTable["blur_size"] = 50.0f;
		
		Hashtable smallGearFourTable = new Hashtable();
		
		smallGearFourTable["gear_bg_path"] = items[smallGearFour["itemID"].ToString()]["imgPath"].ToString();
		smallGearFourTable["gear_bg_size"] = new Vector2(float.Parse(items[smallGearFour["itemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[smallGearFour["itemID"].ToString()]["imgSize"][1].ToString()));
		smallGearFourTable["gear_tooth_count"] = int.Parse(smallGearFour["toothCount"].ToString());
		smallGearFourTable["gear_tooth_path"] = items[smallGearFour["toothItemID"].ToString()]["imgPath"].ToString();
		smallGearFourTable["gear_tooth_size"] = new Vector2(float.Parse(items[smallGearFour["toothItemID"].ToString()]["imgSize"][0].ToString()), 
			float.Parse(items[smallGearFour["toothItemID"].ToString()]["imgSize"][1].ToString()));
		smallGearFourTable["gear_tooth_radius"] = 86.0f;
		smallGearFourTable["gets_input"] = true;
		smallGearFourTable["max_turns"] = int.Parse(smallGearFour["maxGearTurns"].ToString());
		smallGearFourTable["blur_size"] = 50.0f;
		
		//
		// CREATING GEARS FROM DATA
		GameObject sceneObject = _sceneNode.gameObject;
		
		// The large gear is built before any small gear, because each small gear is given a
		// reference to it.
		_largeGear = new LargeGear(sceneObject, _largeGearNode);
		_largeGear.gearController = _gearController;
		_largeGear.gameController = this;
		_largeGear.build(largeGearTable);

		// SMALL GEAR ONE
		_smallGears = new List<SmallGear>();
		// Slot positions are fixed: one and four sit left and right near y -20, two and three sit
		// lower, near y -225.
		_gearOneNode = Game.instance.uiManager.createEmptyUIObject(sceneObject, "", "", Vector2.zero, new Vector2(-286.6f, -20.4f));
		_gearOneNode.name = "gear_one_node";
 		_sceneNode.addAsImmediateChild(_gearOneNode, false);
		
		// SMALL GEAR TWO
		_gearTwoNode = Game.instance.uiManager.createEmptyUIObject(sceneObject, "", "", Vector2.zero, new Vector2(-123.5f, -224.4f));
		_gearTwoNode.name = "gear_two_node";
		_sceneNode.addAsImmediateChild(_gearTwoNode, false);
		
		// SMALL GEAR THREE
		_gearThreeNode = Game.instance.uiManager.createEmptyUIObject(sceneObject, "", "", Vector2.zero, new Vector2(115f, -228.2f));
		_gearThreeNode.name = "gear_three_node";
		_sceneNode.addAsImmediateChild(_gearThreeNode, false);
		
		// SMALL GEAR FOUR
		_gearFourNode = Game.instance.uiManager.createEmptyUIObject(sceneObject, "", "", Vector2.zero, new Vector2(285.6f, -18.8f));
		_gearFourNode.name = "gear_four_node";
		_sceneNode.addAsImmediateChild(_gearFourNode, false);

		// The visible flags decide both which SmallGear objects are built and, further down, which
		// slot nodes stay active.
		bool[] visiblity = { 	bool.Parse(smallGearOne["visible"].ToString()), 
			bool.Parse(smallGearTwo["visible"].ToString()),
			bool.Parse(smallGearThree["visible"].ToString()),
			bool.Parse(smallGearFour["visible"].ToString()) };
		
		// Create a SmallGear for node one and if it's visible, add it to the list
		if (visiblity[0])
		{
			SmallGear sgOne = new SmallGear(sceneObject, _gearOneNode);
			sgOne.gearController = _gearController;
			sgOne.largeGear = _largeGear;
			sgOne.gameController = this;
			sgOne.build(smallGearOneTable);
			_smallGears.Add(sgOne);
		}
		
		// ... Two
		if (visiblity[1])
		{
			SmallGear sgTwo = new SmallGear(sceneObject, _gearTwoNode);
			sgTwo.gearController = _gearController;
			sgTwo.largeGear = _largeGear;
			sgTwo.gameController = this;
			sgTwo.build(smallGearTwoTable);
			_smallGears.Add(sgTwo);
		}
		
		// ... Three
		if (visiblity[2])
		{
			SmallGear sgThree = new SmallGear(sceneObject, _gearThreeNode);
			sgThree.gearController = _gearController;
			sgThree.largeGear = _largeGear;
			sgThree.gameController = this;
			sgThree.build(smallGearThreeTable);
			_smallGears.Add(sgThree);
		}
		
		// ... Four
		if (visiblity[3])
		{
			SmallGear sgFour = new SmallGear(sceneObject, _gearFourNode);
			sgFour.gearController = _gearController;
			sgFour.largeGear = _largeGear;
			sgFour.gameController = this;
			sgFour.build(smallGearFourTable);
			_smallGears.Add(sgFour);
		}

		// Rotation and 0.9 scale go on the slot nodes, so they apply to whatever each SmallGear
		// built under its node, and to the hidden slots as well.
		_gearOneNode.transform.Rotate(new Vector3(0.0f, 0.0f, 280.8603f));
		_gearTwoNode.transform.Rotate(new Vector3(0.0f, 0.0f, 341.5499f));
		_gearThreeNode.transform.Rotate(new Vector3(0.0f, 0.0f, 25.68817f));
		_gearFourNode.transform.Rotate(new Vector3(0.0f, 0.0f, 80.7495f));

        _gearOneNode.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        _gearTwoNode.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        _gearThreeNode.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        _gearFourNode.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);

		// Toggle the visiblity of the small gear nodes
		_gearOneNode.gameObject.SetActive(visiblity[0]);
		_gearTwoNode.gameObject.SetActive(visiblity[1]);
		_gearThreeNode.gameObject.SetActive(visiblity[2]);
		_gearFourNode.gameObject.SetActive(visiblity[3]);
		
		//
		// POINTER TRIANGLE
		string pointerItemID = _puzzleData["pointerItemID"].ToString();
		string pointerTriPath = items[pointerItemID]["imgPath"].ToString();
		Vector2 pointerTriImageSize = new Vector2(float.Parse(items[pointerItemID]["imgSize"][0].ToString()), 
			float.Parse(items[pointerItemID]["imgSize"][1].ToString()));
		
		//
		// POINTER TRIANGLE NODE
		_pointerTriangle = Game.instance.uiManager.createEmptyUIObject(_sceneNode.gameObject, "", "", Vector2.zero, new Vector2(0, 273.0f));
		_pointerTriangle.name = "pointer_triangle";
		_sceneNode.addAsImmediateChild(_pointerTriangle, false);

		// The source rect is twice the listed image size and starts at y = 1, while the displayed
		// size stays the listed size.
		Rect srcRect = new Rect(0, 1, pointerTriImageSize.x * 2, pointerTriImageSize.y * 2);

		_pointerTriangleBG = Game.instance.uiManager.createImageFromDownload(_pointerTriangle.gameObject, 
        	"", "", pointerTriPath, srcRect, pointerTriImageSize, new Vector2(0.5f, 0.5f), new Vector2(-3f, 0), null);
		_pointerTriangleBG.name = "bg";
		
		// POINTER TEXT
		_pointerText = Game.instance.uiManager.createText(_pointerTriangle.gameObject, "", "", "0",
			Game.instance.uiManager.obelixProFontPrefab, 28, new Vector2(80.0f, 80.0f), new Vector2(-2.4f, 13.0f));
        // The text starts at "0", matching what reset writes back; the overflow setting lets the
        // number run past the 80x80 box vertically.
        _pointerText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
		_pointerText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		_pointerText.name = "pointer_text";

		// The large gear writes into this text object, which is why reset clears it alongside the
		// gears.
		_largeGear.pointerText = _pointerText;

		//
		// GEAR UI
		_gearUINode = Game.instance.uiManager.createEmptyUIObject(_sceneNode.gameObject, "center", "center");
		_gearUINode.name = "gear_ui_node";
		_sceneNode.addAsImmediateChild(_gearUINode, false);
		
		// UI init
		Game.instance.uiManager.showGearUI(this);
		Game.instance.uiManager.gearui.gameController = this;
		Game.instance.uiManager.gearui.initFromRoot(_gearUINode);
		
		puzzleCompleted = false;
		// The timing starts here, so time_to_turn_gear and time_to_finish are measured from load,
		// not from the end of the fade-in.
		_puzzleStartTime = Time.realtimeSinceStartup;
		_timeToFinishPuzzle = _timeToTurnGear = -1.0f;

		// Create a session id for this particular puzzle instance (ie all reports in this puzzle will share the same session id)
		Game.instance.nornemexReporter.beginReportSession();
	}
	
	/// <summary>
	/// Sets up either the first-time tutorial (popup, shade, locked input) or the lighter hand-only
	/// tutorial of later levels.
	/// </summary>
	private void setupTutorial(bool inFTUE)
	{
		// Input is locked only in the first-time tutorial; in later tutorial levels the player can
		// turn gears while the hand animates.
		inputLock = _inTutorial = inFTUE;
		
		// Callback for showing the first popup and the tutorial hand UI
		Utils.AnonFunction setupTutorialGearOne = delegate(Utils.AnonFunction self)
		{
			if (inFTUE)
			{
				// Creates a grayed screen behind the popup and first gear to focus all attention on it
				_tutorialShade = Game.instance.uiManager.createScreenShade(_sceneNode.gameObject);
				_tutorialShade.name = "tutorial_shade";
				
				// The shade starts fully transparent and is faded up to 0.9 half a second later.
				_tutorialShade.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
				_tutorialShade.gameObject.AddComponent(typeof(IgnoreMouseClicks));
			}
			
			// Entry 0 is the first visible gear, so at least one small gear must be visible in
			// tutorial levels.
			_smallGears[0].amPartOfTutorial = true;

			if (inFTUE)
			{
				_smallGears[0].setupForTutorial(_gearUINode);
			}
			
			// Create the tutorial hand near the first gear
			_tutorialHandUI = Game.instance.uiManager.createCustomUI(_sceneNode.gameObject, 
         		"", "", "", new Rect(), Vector2.zero, 
         		new Vector2(0.5f, 0.5f), new Vector2(-125.0f, -226.0f),
         		typeof(TutorialHand));
			// The hand gets _tutorialShade, which this method sets only in the first-time
			// tutorial.
			_tutorialHandUI.GetComponent<TutorialHand>().shadeBackground = _tutorialShade;
			_tutorialHandUI.GetComponent<TutorialHand>().gameController = this;
			_tutorialHandUI.name = "tutorial_hand_ui";

			// Since the gear ui is a sibling of the scene node, it draw ing too soon 
			// (as soon as the gear ui node is the same order in Z as the scene node)
			// so we set it to be the last sibling now that the priority tutorial objects
			// are in their correct position so the UI hands and such don't go on top
			// of the gear ui
			if (!inFTUE)
			{
				_gearUINode.transform.SetAsLastSibling();
			}
			
			// Winding the tutorial gear calls straight into the hand, which is how the tutorial
			// learns that the player turned it.
			_smallGears[0].onSuccessfulWindCallback = _tutorialHandUI.GetComponent<TutorialHand>().onSuccessfulGearWind;

			// After 0.5 s the shade, if there is one, fades from 0 to 0.9 alpha over 1 s, and the
			// hand animation starts. The shade stays until onTutorialStepOneDone destroys it.
			Utils.callFunctionAfterTime(0.5f, delegate(Utils.AnonFunction selftwo) 
			{
				// Fade in the shade making the background dark
				if (_tutorialShade != null)
				{
					iTweenHandler fader = _tutorialShade.gameObject.AddComponent<iTweenHandler>();
					fader.fadeDoneCallback = (GameObject tweenObject) =>
					{
					};
					iTween.FadeTo(fader.gameObject, iTween.Hash("alpha", 0.9f, "easeType", "linear", "loopType", "none",
					                                            "time", 1.0f, "islocal", true,
					                                            "oncompletetarget", fader.gameObject, "oncomplete", "onFadeDone"));
				}
				
				_tutorialHandUI.GetComponent<TutorialHand>().startAnimation(inFTUE);
			});
		};
		
		// In the first-time tutorial, the delegate is handed to the goals popup to call. Otherwise
		// it runs at once and is passed itself as its Utils.AnonFunction argument.
		if (inFTUE)
		{
			// Popup explaining the toothed rocker to the player
			Utils.createTutorialGoalsPopUp(_sceneNode.gameObject, "ftue_popup_one", setupTutorialGearOne, "");
		}
		else
		{
			// Skip straight to the UI hand and call it like normal
			setupTutorialGearOne(setupTutorialGearOne);
		}

		// A plain string compare on the current level ID. Level "2" is the only tutorial level
		// that also gets the gray start and the info popup that non-tutorial levels receive in
		// initialization.
		if (Game.instance.currentLevelID == "2")
		{
			Game.instance.uiManager.gearui.onInitialGrayState();

			Game.instance.uiManager.gearui.showInfoPopUp(keyCountForPuzzle, Utils.Hash(
				"two_stars", _levelData["starRates"]["twoStars"].ToString(),
				"three_stars", _levelData["starRates"]["threeStars"].ToString()), self => {
				});
		}
	}

	/// <summary>
	/// Resets only flags and the saved-best fields; moves, points and gear state are cleared by
	/// reset instead.
	/// </summary>
	private void resetPuzzleVars()
	{
		_canGoToNextPuzzle = true;
		_gotCollectible = false;
		inputLock = false;
		_inGrayState = false;
		_inTutorial = false;
		previousMoves = previousScore = previousStars = 0;
	}
	
	public void onTutorialStepOneDone()
	{
		// After the user has successfully turned a hand don't show the tutorial toothed rocker again
		inputLock = false;
		// Returns the tutorial gear to normal play; this is also the first-visible-gear entry, not
		// necessarily slot one.
		_smallGears[0].startFromTutorialState();
		
		// Removing the grayscreen behind the popup
		if (_tutorialShade != null)
		{
			// Destroy is deferred to the end of the frame in Unity, so the reference is nulled at
			// once to keep later null checks honest.
			Destroy(_tutorialShade.gameObject);
			_tutorialShade = null;	
		}
		
		// Since the gear ui is a sibling of the scene node, it draw ing too soon 
		// (as soon as the gear ui node is the same order in Z as the scene node)
		// so we set it to be the last sibling now that the priority tutorial objects
		// are in their correct position so the UI hands and such don't go on top
		// of the gear ui
		_gearUINode.transform.SetAsLastSibling();
	}
	
	/// <summary>
	/// Called on every win, tutorial or not; when no hand exists, the null check makes it do
	/// nothing.
	/// </summary>
	public void onTutorialDone()
	{
		if (_tutorialHandUI != null)
		{
			_sceneNode.removeAsImmediateChild(_tutorialHandUI);
			Destroy(_tutorialHandUI.gameObject);
			_tutorialHandUI = null;	
		}
	}
	
	/// <summary>
	/// The flag is stored first so late-loading images follow it. Nodes are grayed with their
	/// subtrees, including the hidden slots, while the pointer parts use the default argument and
	/// each gear then adjusts its own state.
	/// </summary>
	public void changeStageGrayState(bool makeGray)
	{
		_inGrayState = makeGray;
		
		if (makeGray)
		{
			_bgNode.makeGrayScale(true);
			_largeGearNode.makeGrayScale(true);
			_pointerTriangleBG.makeGrayScale();
			_pointerText.makeGrayScale();
			
			_gearOneNode.makeGrayScale(true);
			_gearTwoNode.makeGrayScale(true);
			_gearThreeNode.makeGrayScale(true);
			_gearFourNode.makeGrayScale(true);
			
			if (_tutorialHandUI != null)
			{
				_tutorialHandUI.makeGrayScale(true);
			}
		}
		else
		{
			_bgNode.revertGrayScale(true);
			_largeGearNode.revertGrayScale(true);
			_pointerTriangleBG.revertGrayScale();
			_pointerText.revertGrayScale();
			
			_gearOneNode.revertGrayScale(true);
			_gearTwoNode.revertGrayScale(true);
			_gearThreeNode.revertGrayScale(true);
			_gearFourNode.revertGrayScale(true);
			
			if (_tutorialHandUI != null)
			{
				_tutorialHandUI.revertGrayScale(true);
			}
		}
		
		for (int i = 0; i < _smallGears.Count; i++)
		{
			_smallGears[i].handleGrayState(makeGray);
		}
		
		_largeGear.handleGrayState(makeGray);
	}
	
	/// <summary>
	/// Pauses or resumes small gears, the large gear and the gear UI together; every call passes
	/// the same flag to all of them.
	/// </summary>
	public void setPauseState(bool paused)
	{
		for (int i = 0; i < _smallGears.Count; i++)
		{
			if (paused)
			{
				_smallGears[i].pause();
			}
			else
			{
				_smallGears[i].unpause();
			}
		}
		
		if (paused)
		{
			_largeGear.pause();
		}
		else
		{
			_largeGear.unpause();	
		}
		
		if (paused)
		{
			Game.instance.uiManager.gearui.pause();
		}
		else
		{
			Game.instance.uiManager.gearui.unpause();
		}
	}
	
	/// <summary>
	/// Puts the current puzzle back to its start without rebuilding it. Timers, puzzleCompleted and
	/// _gotCollectible are not touched.
	/// </summary>
	public void reset()
	{
		for (int i = 0; i < _smallGears.Count; i++)
		{
			_smallGears[i].reset();
		}
		
		_largeGear.reset();

		inputLock = false;
		currentMoves = 0;
		currentPoints = 0;
		_pointerText.GetComponent<Text>().text = "0";
		// The shared gear controller is reset after the gears themselves.
		_gearController.reset();
		
		if (_winParticles != null)
		{
			Destroy(_winParticles);
			_winParticles = null;
		}

		Game.instance.uiManager.gearui.reset();
	}

	/// <summary>
	/// DestroyImmediate removes the gear UI and the scene tree within the call, so loadNextPuzzle
	/// can build the new puzzle in the same frame. The gear objects get cleanup afterwards.
	/// </summary>
	public void destroyPuzzle()
	{
		Game.instance.uiManager.gearui.cleanup();
		DestroyImmediate(Game.instance.uiManager.gearui.gameObject);
		Game.instance.uiManager.gearui = null;

		DestroyImmediate(_sceneNode.gameObject);
		_sceneNode = null;
		
		_gearUINode = null;
		
		if (_winParticles != null)
		{
			DestroyImmediate(_winParticles);
			_winParticles = null;
		}
		
		for (int i = 0; i < _smallGears.Count; i++)
		{
			_smallGears[i].cleanup();
			_smallGears[i] = null;
		}
		
		// Clear empties the list after each slot has been nulled, leaving an empty list that
		// loadPuzzle replaces with a new one.
		_smallGears.Clear();
		
		_largeGear.cleanup();
		_largeGear = null;

		// clear references!
		_bgNode 
			= _largeGearNode 
			= _pointerTriangle
			= _pointerText
			= _gearOneNode
			= _gearTwoNode
			= _gearThreeNode
			= _gearFourNode
			= null;
	}
	
	/// <summary>
	/// Saves this run's score, stars and moves when they improve the record, clears the first-time
	/// flag, and sends tracking. It expects level_data to hold an entry for the current stage.
	/// </summary>
	public void recordPuzzleStats()
	{
		Hashtable allLevelData = Game.instance.persistence.getDataAsHashtable("level_data");
		
		Hashtable stageData = allLevelData[Game.instance.currentStageID] as Hashtable;
		// The save data uses its own level key, produced by convertLevelIDForPersistence from the
		// current level ID.
		string saveDataLevelID = Game.instance.persistence.convertLevelIDForPersistence(Game.instance.currentLevelID);

		Hashtable levelData = stageData[saveDataLevelID] as Hashtable;

		// When the level has no record yet, a new one is attached to the stage and the previous
		// bests count as zero.
		if (levelData == null)
		{
			levelData = new Hashtable();
			stageData[saveDataLevelID] = levelData;

			previousStars = previousScore = previousMoves = 0;
		}
		else
		{	
			// A missing field in an existing record counts as 0.
			previousMoves = levelData.ContainsKey("moves") ? int.Parse(levelData["moves"].ToString()) : 0;
			previousScore = levelData.ContainsKey("score") ? int.Parse(levelData["score"].ToString()) : 0;
			previousStars = levelData.ContainsKey("stars") ? int.Parse(levelData["stars"].ToString()) : 0;
		}

		// The previous bests are read before a better run replaces them, so the win popup can
		// compare this run with them. Values are stored as strings.
		if (currentPoints > previousScore) levelData["score"] = currentPoints.ToString();
		// Stars only go up; for example, a stored "2" is replaced only by a 3-star run.
		if (starsForCurrentMoves > previousStars) levelData["stars"] = starsForCurrentMoves.ToString();
		// Lower moves are better, and 0 means no record yet. Example: stored 14 and current 12
		// saves "12"; stored 0 always takes the current count.
		if (previousMoves == 0 || currentMoves < previousMoves) levelData["moves"] = currentMoves.ToString();

		Game.instance.persistence.saveDataToServer("level_data", allLevelData);

		Hashtable playerData = Game.instance.persistence.getDataAsHashtable("player_data");
		bool needsFTUE = bool.Parse(playerData["needsFTUE"].ToString());
		// The first win ends the first-time experience, so later loads skip the FTUE tutorial.
		if (needsFTUE)
		{
			playerData["needsFTUE"] = false;
			Game.instance.persistence.saveDataToServer("player_data", playerData);
		}

		// The report label is one-based: level ID "4" becomes "puzzle_5".
		string curPuzzle = (int.Parse(Game.instance.currentLevelID) + 1).ToString();
		Hashtable starsHash = Utils.Hash("puzzle_" + curPuzzle, starsForCurrentMoves);

		Game.instance.nornemexReporter.trackLog("wo3", "stars_earned_for_level", starsHash);

		// The totals come from a predicate that keeps only entries equal to 3, and are then
		// divided by 3 with integer division.
		int total_3_stars = Utils.getTotalForStage("stage_1", "stars", (string stageID, string totalLevelID, string totalType, int total) => {
			return total == 3;
		});
		total_3_stars /= 3;

		// Same count, limited to level IDs that parse to 15 or more.
		int total_3_stars_after15 = Utils.getTotalForStage("stage_1", "stars", (string stageID, string totalLevelID, string totalType, int total) => {
			return total == 3 && int.Parse(totalLevelID) >= 15;
		});
		total_3_stars_after15 /= 3;

		Hashtable total3StarsHash = Utils.Hash(
			"three_stars", total_3_stars,
			"three_stars_after_fifteen", total_3_stars_after15);
				
		Game.instance.nornemexReporter.trackLog("wo3", "3_stars_tracking", total3StarsHash);

		Game.instance.nornemexReporter.trackLog("so7", "current_stage_id", Game.instance.currentStageID);
		Game.instance.nornemexReporter.trackLog("so7", "current_level_index", curPuzzle);
		Game.instance.nornemexReporter.trackLog("so7", "current_moves", currentMoves.ToString());

		// How long did it take for the user to finish the puzzle?
		_timeToFinishPuzzle = Time.realtimeSinceStartup - _puzzleStartTime;
		// Truncates to hundredths: 12.3456 s becomes 1234 and then 12.34.
		_timeToFinishPuzzle = (int)(_timeToFinishPuzzle * 100.0f) / 100.0f;

		Hashtable trackingParams = Utils.Hash(
			"event_name", "Puzzle Complete",
			"level", Utils.getStageName(Game.instance.currentStageID) + " Puzzle " + (int.Parse(Game.instance.currentLevelID) + 1).ToString(),
			"time_to_turn_gear", _timeToTurnGear.ToString() + " seconds",
			"time_to_finish", _timeToFinishPuzzle.ToString() + " seconds");

		Game.instance.analytics.log(trackingParams, VelneNix.Category_Log, "Puzzle Complete");
	}
	
	/// <summary>
	/// Writes the next unlock into level_data and stores where to go next. It returns false when
	/// the last level of the last stage is done, or when the next stage is not unlocked yet.
	/// </summary>
	public bool unlockNextPuzzle()
	{
		int numberOfLevelsForStage = puzzleData["levels"].Count;
		int currentLevel = int.Parse(Game.instance.persistence.convertLevelIDForPersistence(Game.instance.currentLevelID));
		JsonData allPuzzleData = Game.instance.assetManager.getJsonData(Game.instance.skuProfile.gameDataURI);
		// The stage order is fixed at these three IDs; stage advancement walks through this array.
		string[] stageIDs = new string[] { "stage_1", "stage_2", "stage_3" };
		string foundStageID = Game.instance.currentStageID;
		Hashtable hash = Game.instance.persistence.getDataAsHashtable("level_data");
		Hashtable curStage = null;

		int stageIndex = Utils.getStageIndex(Game.instance.currentStageID);

		// Unlock new stages if we have enough stars.
		for (int i = 0; i < stageIDs.Length; i++)
		{
			string stageID = stageIDs[i];
			JsonData oneStageData = allPuzzleData[stageID];
			// A stage unlocks once the star total across all stages reaches its starUnlockCount. A
			// stage that is already present is left as it is.
			if (int.Parse(oneStageData["starUnlockCount"].ToString()) <= Utils.getTotalForAllStages("stars") && !hash.ContainsKey(stageID))
			{
				// A newly unlocked stage gets unlockedLevel "1" and an empty record under level
				// key "0".
				hash[stageID] = Utils.Hash("unlockedLevel", "1", "0", Utils.Hash("score", "0", "stars", "0", "moves", "0"));
			}
		}

		Game.instance.persistence.saveDataToServer("level_data", hash);

		// Reached when the persisted ID of the current level equals the stage's level count, that
		// is, the last level of the stage.
		if (currentLevel == numberOfLevelsForStage)
		{
			curStage = hash[Game.instance.currentStageID] as Hashtable;
			curStage["unlockedLevel"] = numberOfLevelsForStage.ToString();
			Game.instance.persistence.saveDataToServer("level_data", hash);
			
			// The next stage starts at index 0; stageIndex is moved past the current stage.
			currentLevel = 0;
			stageIndex++;
			if (stageIndex < stageIDs.Length)
			{
				foundStageID = stageIDs[stageIndex];

				// If the next stage isn't unlocked yet, we're still done.
				if (!hash.ContainsKey(foundStageID))
				{
					return false;
				}
			}
			else
			{
				// No more stages!
				return false;
			}
		}
		else
		{
			// Don't reset to first level! Increment to go to next level.
			currentLevel++;
			
			curStage = hash[Game.instance.currentStageID] as Hashtable;
			
			// The unlock mark only rises. Example: unlockedLevel "3" with currentLevel 5 becomes
			// "5"; with currentLevel 2 it stays "3".
			if (int.Parse(curStage["unlockedLevel"].ToString()) < currentLevel)
			{
				curStage["unlockedLevel"] = currentLevel.ToString();
			}
			
			// The next level gets an empty record when it has none, so save data exists for it
			// before it is played.
			if (!curStage.ContainsKey(currentLevel.ToString()))
			{	
				curStage[currentLevel.ToString()] = Utils.Hash("score", "0", "moves", "0", "stars", "0");
			}
			
			Game.instance.persistence.saveDataToServer("level_data", hash);
			
			// Don't leave the current id as a number that doesn't exist (in the save data) on the server.
			currentLevel--;
		}
		
		// In the non-final case, currentLevel has been decremented back to the persisted ID of the
		// level just played. loadNextPuzzle then uses that value as the zero-based levels index.
		_lastUnlockedStageID = foundStageID;
		_lastUnlockedLevelID = currentLevel.ToString();
		
		return true;
	}
	
	private void loadNextPuzzle()
	{
		// reset runs before destroyPuzzle because it still touches the gears and pointer text that
		// destroyPuzzle removes.
		reset();
		destroyPuzzle();
		resetPuzzleVars();
		
		Game.instance.currentStageID = _lastUnlockedStageID;
		Game.instance.currentLevelID = _lastUnlockedLevelID;
		
		// Reuses the game data loaded in initialization rather than fetching it again.
		_puzzleData = _allPuzzleData[Game.instance.currentStageID];
		_levelData = _puzzleData["levels"][int.Parse(Game.instance.currentLevelID)];
		
		loadPuzzle(Game.instance.currentStageID, Game.instance.currentLevelID);
		
		Hashtable fromLevelData = new Hashtable();
		fromLevelData.Add("key_count", keyCountForPuzzle);
		Game.instance.uiManager.gearui.setupFromLevel(fromLevelData);
		
		Hashtable playerData = Game.instance.persistence.getDataAsHashtable("player_data");
		bool needsFTUE = bool.Parse(playerData["needsFTUE"].ToString());
		
		// Same tutorial rule as initialization, applied to the level just unlocked.
		if (needsFTUE || ((int.Parse(_lastUnlockedLevelID) <= Game.Constants.MaxTutorialLevel) && Game.instance.currentStageID == "stage_1"))
		{
			setupTutorial(needsFTUE);
		}
		else
		{
			Game.instance.uiManager.gearui.onInitialGrayState();

			Game.instance.uiManager.gearui.showInfoPopUp(keyCountForPuzzle, Utils.Hash(
				"two_stars", _levelData["starRates"]["twoStars"].ToString(),
				"three_stars", _levelData["starRates"]["threeStars"].ToString()), selftwo => {
				});
		}
	}

	// unlocks the next puzzle then goes to it, or to the main menu if there is none
	public void gotoNextPuzzleFromPause()
	{
		// Runs the unlock itself, since leaving from pause skips the win chain that normally calls
		// unlockNextPuzzle.
		_canGoToNextPuzzle = unlockNextPuzzle();
		gotoNextPuzzle();
	}

	/// <summary>
	/// Sends the unfinished-level log and report only when integrationState is TallaRex; in other
	/// states it does nothing.
	/// </summary>
	public void trackUnfinishedPuzzle()
	{
		// Track!
		if (Game.instance.integrationState == Game.IntegrationState.TallaRex)
		{
			// The level is reported one-based, as in recordPuzzleStats.
			string curPuzzle = (int.Parse(Game.instance.currentLevelID) + 1).ToString();
			string puzzleString = "puzzle_" + curPuzzle;
			Hashtable unfinished_level_hash = Utils.Hash("unfinished_level", puzzleString);

			Game.instance.nornemexReporter.trackLog("wo4", "unfinished_level", unfinished_level_hash);

			// Do logging and reporting.
			Game.instance.nornemexReporter.doSingleLog("wo4");
			Game.instance.nornemexReporter.doSingleReport("wo4");
			Game.instance.nornemexReporter.writeOutReports();
		}
	}

	public void gotoNextPuzzle()
	{		
		if (_canGoToNextPuzzle)
		{
			// Loads the bundles for the target stage. The first callback builds a loader UI with
			// that stage's title under the gear UI node, and the second runs the transition.
			Game.instance.roomLoader.loadRooms(Utils.getBundlesNeededForRoom(_lastUnlockedStageID), () =>
			{
				_roomLoaderUI = Game.instance.uiManager.createCustomUI(_gearUINode.gameObject, "", "", "", new Rect(), Vector2.zero, new Vector2(0.5f, 0.5f), Vector2.zero, typeof(RoomLoaderUI));
				_roomLoaderUI.GetComponent<RoomLoaderUI>().createRoomTitle(_lastUnlockedStageID);
			}, self =>
			{
				// Hide the room loading UI elements
				if (_roomLoaderUI != null)
				{
					_roomLoaderUI.GetComponent<RoomLoaderUI>().destroy();
					DestroyImmediate(_roomLoaderUI.gameObject);
					_roomLoaderUI = null;
				}

				// A transparent shade on the old scene fades to black over 0.6 s. Its done
				// callback rebuilds the puzzle, then fades a new black shade on the new scene node
				// back to 0 and destroys it.
				UIComponent transitionShade = Game.instance.uiManager.createScreenShade(_sceneNode.gameObject);
				transitionShade.name = "transition_shade";
				transitionShade.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);

				iTweenHandler fader = transitionShade.gameObject.AddComponent<iTweenHandler>();
				fader.fadeDoneCallback = (GameObject tweenObject) =>
				{
					// Clear things, reload things from data, create things off the data
					loadNextPuzzle();
					
					// Move the new scene to the beginning of the ui display so it fades in nicely and can't click on other stuff
					transitionShade = Game.instance.uiManager.createScreenShade(_sceneNode.gameObject);
					transitionShade.name = "transition_shade";
					transitionShade.GetComponent<Image>().color = new Color(0f, 0f, 0f, 1f);
					fader = transitionShade.gameObject.AddComponent<iTweenHandler>();
					fader.fadeDoneCallback = (GameObject tweenObjectTwo) =>
					{
						// This shade belongs to the new scene node, so only it needs explicit
						// removal; the old shade's scene node is destroyed by loadNextPuzzle.
						DestroyImmediate(transitionShade.gameObject);
						transitionShade = null;
					};
					iTween.FadeTo(fader.gameObject, iTween.Hash("alpha", 0.0f, "easeType", "linear", "loopType", "none",
					                                                 "time", 0.6f, "islocal", true,
					                                                 "oncompletetarget", fader.gameObject, "oncomplete", "onFadeDone"));
				};
				iTween.FadeTo(fader.gameObject, iTween.Hash("alpha", 1.0f, "easeType", "linear", "loopType", "none",
				                                                 "time", 0.6f, "islocal", true,
				                                                 "oncompletetarget", fader.gameObject, "oncomplete", "onFadeDone"));
			});
		}
		else
		{
			// Go back to the main menu
			Game.instance.changeState(Game.GameState.MainMenu, Utils.Hash("anim_transition", false));
		}
	}
	
	public void exit()
	{
		// The puzzle is reset before leaving, and nothing is recorded or unlocked on this path.
		reset();
		Game.instance.changeState(Game.GameState.MainMenu, Utils.Hash("anim_transition", false, "back_to_levelselect", true));
	}
	
	/// <summary>
	/// Locks input, applies the item's points and effects, and chains callbacks. A non-winning item
	/// ends by unlocking input; a winning key ends with stats, unlock, quests, trophies, the win
	/// effects and the win popup.
	/// </summary>
	public void startItemEvent(GearItem item, SmallGear invoker)
	{
		inputLock = true;
		
		// Only the key branch ever sets this true. The delegates capture the variable, not its
		// value, so they see whatever it holds when they run.
		bool weBeatPuzzle = false;
		
		// Runs 1.5 s after the celebration particles appear and opens the win popup.
		Utils.AnonFunction onParticlePauseDone = delegate(Utils.AnonFunction self)
		{
			Game.instance.uiManager.gearui.showWinPopUp();
		};
		
		Utils.AnonFunction onInvokerDoneRotating = delegate(Utils.AnonFunction self)
		{
			// THE PUZZLE IS ALL DONE AND WE ARE GOING TO EVALUATE THE USER'S PERFORMANCE

			// Stop the small gear that's turning
			invoker.pause();
			// The puzzle counts as complete only after the winning gear has been paused here.
			puzzleCompleted = true;
			
			//
			// LOG AND REPORT TO SOW
			if (Game.instance.integrationState == Game.IntegrationState.TallaRex)
			{
				// Reporting runs only in the TallaRex integration state; logs are written out and
				// reset before the report session ends.
				Game.instance.nornemexReporter.doAllLogging(Utils.Hash("wo4", true));
				Game.instance.nornemexReporter.doAllReporting(Utils.Hash("wo4", true));
				Game.instance.nornemexReporter.writeOutReports();
				Game.instance.nornemexReporter.resetLogsForAllReports();

				// The puzzle session is over so the session id is no longer needed. Actually... that's not true. SOW
				// wants to store the session id for future (meta games) uses.
				Game.instance.nornemexReporter.endReportSession();
			}
			
			//
			// YOU WIN SOUND
			Game.instance.soundManager.playSound("Sounds/goomie_freed.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "you_win");
			
			// The large gear and every visible small gear play their win handling together.
			_largeGear.handleWin();
			
			for (int i = 0; i < _smallGears.Count; i++)
			{
				_smallGears[i].handleWin();
			}
			
			//
			// CELEBRATION PARTICLES
			_winParticles = Game.instance.particleFactory.createParticlesFromPrefab(Game.instance.uiManager.gameObject,
				"particle_celebration");
            // Particles are pushed to local z -2; the tap and key-get effects use the same offset.
            _winParticles.transform.localPosition = new Vector3(_winParticles.transform.localPosition.x, _winParticles.transform.localPosition.y, -2);
			
			Utils.callFunctionAfterTime(1.50f, onParticlePauseDone);
		};
		
		// Bridges the trophy display to the final stage of the win chain.
		Utils.AnonFunction onDoneAfterWinTrophies = delegate(Utils.AnonFunction self)
		{
			onInvokerDoneRotating(onInvokerDoneRotating);
		};
		
		//
		// SINGLE TRAP ITEM STARTING / ENDING FUNCTIONS
		
		onItemDone onSingleItemDone = delegate()
		{
			// Called once an item's collect animation and any trophies are done; weBeatPuzzle
			// decides between unlocking input and running the win.
			Utils.AnonFunction onDoneAfterCollectTrophies = delegate(Utils.AnonFunction self)
			{
				// What happens after collectible if the player won the puzzle, were not going to keep as an input lock
				if (!weBeatPuzzle)
				{
					inputLock = false;
				}
				else
				{
					//
					// THE USER HAS WON THE PUZZLE
					_largeGear.pause();

					// Stats are recorded before unlockNextPuzzle, which reads level_data again and
					// saves it.
					recordPuzzleStats();
					
					//
					// UNLOCK NEXT PUZZLE
					_canGoToNextPuzzle = unlockNextPuzzle();

					onTutorialDone();
					
					//
					// UPDATE QUEST DATA
					
					// 1. Update any number of wuzzit tasks
					Game.instance.questManager.perform("save", "wuzzit", 1, QuestManager.Quest.UpdateType.Increment);
					
					// 2. Updating star inventory quest
					int totalStars = Utils.getTotalForAllStages("stars");
					// Star quests assign the full total, while the other quest updates increment
					// by 1.
					Game.instance.questManager.perform("have", "star", totalStars, QuestManager.Quest.UpdateType.Assign);

					// 3. Updating levels quest
					if (Utils.hasFinishedAllPuzzles())
					{
						Game.instance.questManager.perform("finish_all", "levels", 1, QuestManager.Quest.UpdateType.Increment);	
					}

					// Send one for each stage, but only if you just finished it.
					string[] stageIDs = new string[] { "stage_1", "stage_2", "stage_3" };
					// hasFinishedAllPuzzlesForStage is checked for each of the three stages on
					// every win.
					for (int i = 0; i < stageIDs.Length; i++)
					{
						if (Utils.hasFinishedAllPuzzlesForStage(stageIDs[i]))
						{
							Game.instance.questManager.perform("finish", stageIDs[i], 1, QuestManager.Quest.UpdateType.Increment);	
						}
					}
					
					// 4. Do a special inventory quest if we got a special item
					if (_gotCollectible)
					{
						Game.instance.questManager.perform("have", "special_item", 1, QuestManager.Quest.UpdateType.Increment);
					}
					
					// Trophies queued by the quest listener are shown before the win continues
					// through onDoneAfterWinTrophies.
					Game.instance.uiManager.gearui.showAllTrophies(onDoneAfterWinTrophies);
				}
			};

			// Key, obstacle and powerup items finish at once. A bonus first updates its own quest
			// noun and shows trophies, then finishes.
			switch (item.type)
			{
			case "key":
				onDoneAfterCollectTrophies(onDoneAfterCollectTrophies);
				break;
			case "obstacle":
				onDoneAfterCollectTrophies(onDoneAfterCollectTrophies);
				break;
			case "powerup":
				onDoneAfterCollectTrophies(onDoneAfterCollectTrophies);
				break;
			case "bonus":
				// We get a special item which plays for an extra 5 seconds before closing out as a normal puzzle
				_gotCollectible = true;
				
				// Grab the actual item data for its quest noun
				JsonData items = Game.instance.assetManager.getJsonData("Data/itemdefinitions.json")["definitions"];
				// The quest noun comes from the item definition, so each bonus item drives its own
				// inventory quest.
				string nounToUse = items[item.id]["questNoun"].ToString();
				Game.instance.questManager.perform("have", nounToUse, 1, QuestManager.Quest.UpdateType.Increment);

				Game.instance.uiManager.gearui.showAllTrophies(onDoneAfterCollectTrophies);
				break;
			}
		};
		
		//
		// THE SPECIFIC ITEMS TYPE IS BEING STARTED
		switch (item.type)
		{
		// The key branch hands onSingleItemDone to the gear UI's key-collected animation rather
		// than to the large gear.
		case "key":
			currentPoints += item.points;
			Game.instance.uiManager.gearui.updatePoints(currentPoints);
			
			Game.instance.uiManager.gearui.onKeyWasCollected(item.instance.transform.position, onSingleItemDone);
			
			// Create a "got it" sparkle for the key
			GameObject gotParticles = Game.instance.particleFactory.createParticlesFromPrefab(Game.instance.uiManager.gameObject,
				"particle_key_get");
			gotParticles.transform.position = new Vector3(item.instance.transform.position.x, 
            	item.instance.transform.position.y, item.instance.transform.position.z);
            gotParticles.transform.localPosition = new Vector3(gotParticles.transform.localPosition.x, gotParticles.transform.localPosition.y, -2);
			// The key sparkle is destroyed after 5 seconds.
			Destroy(gotParticles, 5.0f);

			int keys = keyCountForPuzzle;
			int foundKeys = 0;
			
			// Grabbed items of type "key" are counted here, as keyCountForPuzzle counts them. The
			// puzzle is won only when those two counts match.
			for (int i = 0; i < _largeGear.gearItems.Count; i++)
			{
				if (_largeGear.gearItems[i].type == "key" && _largeGear.gearItems[i].grabbed)
				{
					foundKeys++;
				}
			}
			
			// Counts keys already marked grabbed against all keys. Example: with 3 keys and 2
			// grabbed this is false; the third key makes it true.
			weBeatPuzzle = (foundKeys == keys);
			break;
			
		// These three types go to the large gear with the callback; an item type outside all four
		// cases gets no callback here, so inputLock stays true.
		case "obstacle":
		case "powerup":
		case "bonus":
			currentPoints += item.points;
			Game.instance.uiManager.gearui.updatePoints(currentPoints);

			_largeGear.onItemWasCollected(item, onSingleItemDone);

			if (item.type == "obstacle")
			{
				// The trapped character stomps for 1.7 s on an obstacle and celebrates for 2.467 s
				// on a powerup; a bonus gets no action.
				_largeGear.haveTrappedWuzzitDoAction("stomp", 1.7f);
			}
			else if (item.type == "powerup")
			{
				_largeGear.haveTrappedWuzzitDoAction("celebrate", 2.467f);
			}
			break;
		}

		// Every type except obstacle, unknown types included, plays the collected sound.
		if (item.type != "obstacle")
		{
			Game.instance.soundManager.playSound("Sounds/key_collected_snd.wav",
			                                     SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "got_item");
		}
		else
		{
			Game.instance.soundManager.playSound("Sounds/obstacle.wav",
			                                     SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "got_obstacle");
		}
		
		// Adjust the invoking gear's rotation so it feels better visually with the key's scale and celebration
		if (weBeatPuzzle && invoker.iAmRotating)
		{
			// On the winning key, a rotating gear within 1 degree of zero stops at once; otherwise
			// it finishes its turn. Example: z = 359.5 stops immediately, while z = 45 waits.
			float z = invoker.transformRoot.transform.localEulerAngles.z;
			
			if (z < 1.0f || z > 359.0f)
			{
				invoker.stopImmediately();
			}
			else
			{
				invoker.stopAtEndOfTurn();
			}
		}
	}
	
	public void updateMovesUsedForPuzzle()
	{
		// Each call adds exactly one move and pushes the new count to the gear UI.
		currentMoves++;
		Game.instance.uiManager.gearui.updateMoves(currentMoves);
	}
	
	public void showTapEffect(Vector3 worldPosition)
	{
		GameObject onTapParticles = Game.instance.particleFactory.createParticlesFromPrefab(Game.instance.uiManager.gameObject,
			"particle_tap");
		// The world position is set first, and then only local z is forced to -2, keeping x and y.
		onTapParticles.transform.position = worldPosition;
        onTapParticles.transform.localPosition = new Vector3(onTapParticles.transform.localPosition.x, onTapParticles.transform.localPosition.y, -2);
		Destroy(onTapParticles, 5.0f);
	}

	/// <summary>
	/// Records the time to the first wind only once; later calls see a non-negative value and skip.
	/// If no wind was recorded, -1 is what gets logged.
	/// </summary>
	public void onGearWind()
	{
		// If this is the first time turning a gear, stop the gear timer count.
		if (_timeToTurnGear < 0.0f)
		{
			_timeToTurnGear = Time.realtimeSinceStartup - _puzzleStartTime;
			_timeToTurnGear = (int)(_timeToTurnGear * 100.0f) / 100.0f;
		}
	}

	/// <summary>
	/// Counts the large gear's key items whether grabbed or not, so it is the number needed to win.
	/// </summary>
	public int keyCountForPuzzle
	{
		get
		{
			int count = 0;
			
			for (int i = 0; i < _largeGear.gearItems.Count; i++)
			{
				if (_largeGear.gearItems[i].type == "key")	count++;
			}
			
			return count;
		}
	}
	
	/// <summary>
	/// Only positive values are summed. Example: items worth 10, -5 and 20 give 30.
	/// </summary>
	public int totalPointsForPuzzle
	{
		get
		{
			int count = 0;
			
			for (int i = 0; i < _largeGear.gearItems.Count; i++)
			{
				if (_largeGear.gearItems[i].points > 0) count += _largeGear.gearItems[i].points;
			}
			
			return count;
		}
	}
	
	/// <summary>
	/// More moves than twoStars gives 1 star; more than threeStars but not above twoStars gives 2;
	/// otherwise MaxStarRating. Example: twoStars 20, threeStars 12 gives 1 star for 25 moves, 2
	/// for 15, and MaxStarRating for 10.
	/// </summary>
	public int starsForCurrentMoves
	{
		get
		{
			JsonData starRates = _levelData["starRates"];
			
			int twoStarUpperLimit = int.Parse(starRates["twoStars"].ToString());
			int threeStarUpperLimit = int.Parse(starRates["threeStars"].ToString());
			
			int stars = Game.Constants.MaxStarRating;
			
			if (currentMoves > twoStarUpperLimit)
			{
				stars = 1;
			}
			else if (currentMoves <= twoStarUpperLimit && currentMoves > threeStarUpperLimit)
			{
				stars = 2;
			}

			return stars;
		}
	}
	
	/// <summary>
	/// Load callback for the downloaded background. It grays the new image only when the stage is
	/// gray at that moment, with false as the argument, unlike the true passed for nodes.
	/// </summary>
	public void onPuzzleAssetLoaded(GameObject assetObj)
	{
		if (_inGrayState)
		{
			assetObj.GetComponent<UIComponent>().makeGrayScale(false);
		}
	}
	
	/// <summary>
	/// Steps the large gear first, then each visible small gear, then the base controller, whose
	/// result is returned.
	/// </summary>
	public override bool update(float timeStep)
	{
		_largeGear.update(timeStep);
		
		for (int i = 0; i < _smallGears.Count; i++)
		{
			_smallGears[i].update(timeStep);
		}
		
		return base.update(timeStep);
	}
}
