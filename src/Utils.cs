/*
 * Static helpers shared across the game: screenshots, Base64, delayed calls, vector rotation,
 * background sizing, key/value Hashtable building, JsonData key checks, base conversion, tutorial
 * pop-ups and stage data. Most progress queries read the game data from the asset manager and the
 * player's saved "level_data" from persistence, both as JsonData, and match them by stage ID and
 * by 1-based level keys. The totals run a chain: all stages, then each stage, then each level.
 * Each level of the chain reads persistence again instead of passing data down.
 * almostFinishAllLevelsForStage is the one writer; it saves "level_data" back to the server.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
public class Utils
{
	/// <summary>
	/// Callback that receives itself, so a caller can pass the same delegate on again; the tutorial
	/// close button calls closeCallback(closeCallback) this way.
	/// </summary>
	public delegate void AnonFunction(AnonFunction self);
	public delegate void AnonDataReplyFunction(object reply);
    public delegate void AnonJsonDataReplyFunction(JsonData reply);

	public static  void takeScreenShot()
	{
		// The name uses whole seconds since the Unix epoch, so two captures within the same second
		// get the same file name.
		System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
		string screenShotName = Application.persistentDataPath + "/wuzzittrouble_" + cur_time+".png";
		Application.CaptureScreenshot(screenShotName);
	}

	public static string Base64Encode(string plainText) { 
		var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText); 
		return System.Convert.ToBase64String(plainTextBytes); } 

	public static string Base64Decode(string base64EncodedData) {
		// Convert.FromBase64String throws FormatException on input that is not valid Base64.
		var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes); }

	/// <summary>
	/// Creates a throwaway GameObject, puts func on its DestroyInvoker's onDestroyCallback, and has
	/// Unity destroy the object after time seconds; the returned object lets the caller destroy it
	/// sooner.
	/// </summary>
	public static GameObject callFunctionAfterTime(float time, AnonFunction func)
	{
		GameObject funcCallerObject = new GameObject ("Func Caller - " + time + " seconds");
		DestroyInvoker destroyInvoker = funcCallerObject.AddComponent (typeof(DestroyInvoker)) as DestroyInvoker;
		destroyInvoker.onDestroyCallback = func;
		Object.Destroy (funcCallerObject, time);
		return funcCallerObject;
	}

	/// <summary>
	/// Same setup as callFunctionAfterTime, but func goes on onUpdateCallback; the object still
	/// lives for time seconds.
	/// </summary>
	public static GameObject callFunctionForTime(float time, AnonFunction func)
	{
		GameObject funcCallerObject = new GameObject ("Func Caller - " + time + " seconds");
		DestroyInvoker destroyInvoker = funcCallerObject.AddComponent (typeof(DestroyInvoker)) as DestroyInvoker;
		destroyInvoker.onUpdateCallback = func;
		Object.Destroy (funcCallerObject, time);
		return funcCallerObject;
	}

	public static Vector2 rotateVectorByDegrees(Vector2 input, float degrees)
	{
		// The factor is pi/180, which turns degrees into radians.
		return rotateVectorByRadians (input, degrees * 0.017453292f);
	}

	/// <summary>
	/// Standard 2D rotation, counter-clockwise for positive angles: (1,0) rotated by 90 degrees
	/// gives (cos90, sin90) = (0,1).
	/// </summary>
	public static Vector2 rotateVectorByRadians(Vector2 input, float radians)
	{
		float cs = Mathf.Cos (radians);
		float sn = Mathf.Sin (radians);

		return new Vector2 (cs * input.x - sn * input.y,
			sn * input.x + cs * input.y);
	}

	/// <summary>
	/// Width fills the screen plus pixelBleed on each side, and height keeps the source aspect
	/// ratio: a 2000x1200 source on a 1000-wide screen with bleed 10 gives 1020 x 612. An
	/// originalSize.x of 0 makes the float ratio non-finite.
	/// </summary>
	public static Vector2 getFullScreenBackgroundSize(Vector2 originalSize, float pixelBleed)
	{
		float aspectRatio = originalSize.y / originalSize.x;

		float fullWidth = Game.instance.uiManager.screenRect.width + pixelBleed*2;
		float fullHeight = fullWidth * aspectRatio;
		return new Vector2 (fullWidth, fullHeight);
	}

	/// <summary>
	/// Builds a Hashtable from alternating key and value arguments: Hash("score", 5, "stars", 3)
	/// gives {score:5, stars:3}. An odd argument count logs an error and returns null.
	/// </summary>
	public static Hashtable Hash(params object[] args) {
		Hashtable hashTable = new Hashtable(args.Length/2);
		if (args.Length % 2 != 0) {
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		else {
			for(int i = 0; i < args.Length-1; i += 2)
				hashTable.Add(args[i], args[i+1]);
			return hashTable;
		}
	}

	public static bool doesJsonContainsKey(JsonData data, string key)
	{
		if (data == null)
			return false;
		if (data.IsObject == false)
			return false;
		// LitJson's JsonData implements IDictionary, so an object node can be checked for a key
		// without reading the missing member.
		IDictionary dictionary = data;
		if (dictionary == null)
			return false;
		return dictionary.Contains (key);
	}


	public static string DecimalToBase(int number, int radix)
	{
//		Check if the radix is in a valid range (Between 2 and 36).
		if (radix < 2 || radix > 36)
		{
			Debug.LogError("ConvertToBase(int number, int radix) - Radix must be between 2 and 36.");
			return null; 
		}

		// 33 slots are filled from the right because an int has at most 32 digits, reached in
		// radix 2, and a sign. The unused leading spaces are cut off at the end.
		System.Text.StringBuilder builder = new System.Text.StringBuilder("                                 ");
		int index = 33;
		bool negative = number < 0;

//		The loop keeps dividing by the radix untill the result is 0.
		do 
		{
			// Abs is applied to the remainder, not to number, so int.MinValue works: each
			// remainder is smaller than the radix. Trace for -10 in radix 16: remainder 10 gives
			// 'A', number becomes 0, then '-' is added, giving "-A".
			int remainder = System.Math.Abs(number % radix);
			number /= radix;

			// Check if it is necessary to insert a Letter/Number > 9 ('a' is 10 etc.).
			if (remainder <= 9) 
			{
//				Just insert a number. index is decremented before insertion.
				builder[--index] = (char)(remainder + 48);
			} 
			else 
			{
//				Letter/Number > 9. Insert a letter. Capital 'A' is 65. We used 55 because because 65 - 10 = 55. 
//				By getting the difference we can use our index and start at 10 any time we need a letter.
				builder[--index] = (char)(remainder + 55);
			}
		} while (number != 0);

		if (negative)
		{
			builder[--index] = '-';
		}
		// Drops the unused leading spaces, leaving only the characters written from index to the
		// end.
		builder.Remove(0, index);

		return builder.ToString();
	}

	/// <summary>
	/// Copies the first copyLength elements one at a time. Both arrays need at least that many
	/// slots, or an IndexOutOfRangeException is thrown.
	/// </summary>
	public static void nonSystemArrayCopy(object[] source, object[] dest, int copyLength)
	{
		for (int i = 0; i < copyLength; i++)
		{
			dest [i] = source [i];
		}
	}

	public static Hashtable jsonToHashtable(string json)
	{
		return null;
	}

	/// <summary>
	/// Every known stage needs puzzle_room1 plus its own room bundle. An unknown stage ID returns
	/// null.
	/// </summary>
	public static string[] getBundlesNeededForRoom(string stageID)
	{
		string[] bundles = null;
		switch (stageID) 
		{
		case "stage_1":
			bundles = new string[] { "AssetBundles/puzzle_room1.unity3d"};
			break;
		case "stage_2":
			bundles = new string[] { "AssetBundles/puzzle_room1.unity3d", "AssetBundles/puzzle_room2.unity3d"};
			break;
		case "stage_3":
			bundles = new string[] { "AssetBundles/puzzle_room1.unity3d", "AssetBundles/puzzle_room3.unity3d"};
			break;
		}
		return bundles;
	}

	public static string getTutorialTipForClue()
	{
		string tipText = "Click, Hold and Turn in a Circle";
		
		{
			tipText = "Tap and Turn in a Circle";
		}
		return tipText;
	}

	public static string getTutorialTipForFTUEPopUp()
	{
		string tipText = string.Empty;

		{
			tipText = "Tip:\nIf you are using a Touch Screen, Tap and Draw a circle around the small gear to turn it.";
		}
		return tipText;
	}

	/// <summary>
	/// Puts a container under parent with a 70% black screen shade, the downloaded goal image, and
	/// a next button offset to the bottom right. The close action plays a click sound, destroys the
	/// whole container, and then calls closeCallback with itself. A label is added only when tip is
	/// not empty.
	/// </summary>
	public static UIComponent createTutorialGoalsPopUp(GameObject parent, string ftueImgName, AnonFunction closeCallback, string tip = "")
	{
		UIComponent goalPopUp = Game.instance.uiManager.createEmptyUIObject (parent, string.Empty, string.Empty, Vector2.zero, Vector2.zero);
		goalPopUp.name = "tutorial_goal_popup";
		UIComponent shade = Game.instance.uiManager.createScreenShade (goalPopUp.gameObject);
		shade.name = "tutorial_popup_shade";
		shade.GetComponent<UnityEngine.UI.Image> ().color = new Color (0,0,0,0.7f);

		UIComponent popUp = Game.instance.uiManager.createImageFromDownload (goalPopUp.gameObject, string.Empty, string.Empty, "PuzzleUI/" + ftueImgName + ".png", new Rect (0, 0, 2000, 1200),
			new Vector2 (800, 480), new Vector2 (0.5f, 0.5f), new Vector2 (0, 0), null);
		UIComponent closeButton = Game.instance.uiManager.createButtonFromDownload (goalPopUp.gameObject, string.Empty, string.Empty, "PuzzleUI/btn_next.png", new Rect (0, 0, 145, 145),
			new Vector2 (87, 87), new Vector2 (0.5f, 0.5f), new Vector2 (350, -200), null);
		closeButton.gameObject.name = "close_button";
		UnityEngine.Events.UnityAction action = () => {
			Game.instance.soundManager.playSound("Sounds/cancel_1.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
			Object.Destroy(goalPopUp.gameObject);
			if (closeCallback != null)
				closeCallback(closeCallback);
		};
		closeButton.gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(action);
		if (tip != string.Empty)
		{
			// The text and its shadow are separate Text objects; only the text is turned white and
			// moved 4 units up, so the shadow shows beneath it.
			UIManager.ShadowedText ftuePopUpLabel = Game.instance.uiManager.createShadowedText("label", goalPopUp.gameObject, string.Empty, string.Empty, tip, 
				Game.instance.uiManager.obelixProFontPrefab, 20, new Vector2(680, 80), new Vector2(-37, -188));
			ftuePopUpLabel.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			ftuePopUpLabel.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			ftuePopUpLabel.text.GetComponent<Text>().color = new Color(1f,1f,1f, 1f);
			ftuePopUpLabel.text.transform.localPosition = new Vector3(0f, 4f);
			ftuePopUpLabel.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			ftuePopUpLabel.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		}

		return goalPopUp;
	}

	/// <summary>
	/// Writes fake progress for one stage, keeping other stages already in level_data, and saves it
	/// to the server. With 10 levels and almostCount 1: levels 1 to 8 get three-star data, levels 9
	/// and 10 get zeros, and unlockedLevel is 9.
	/// </summary>
	public static void almostFinishAllLevelsForStage(string stageID, int almostCount = 1)
	{
		JsonData gameData = Game.instance.assetManager.getJsonData (Game.instance.skuProfile.gameDataURI);
		Hashtable levelData = Game.instance.persistence.getDataAsHashtable ("level_data");
		if (levelData == null)
			levelData = new Hashtable ();
		Hashtable stageData = new Hashtable ();
		int count = gameData [stageID]["levels"].Count;
		for (int i = 0; i < count; i++) 
		{
			if (i < count - almostCount - 1) 
			{
				JsonData levelJsonData = gameData[stageID]["levels"][i];
				JsonData gearItems = levelJsonData ["largeGear"] ["gearItems"];
				int score = 0;
				for (int j = 0; j < gearItems.Count; j++) 
				{
					// Each gear item with id "test_key" adds 1000 to the level's score.
					if (gearItems [j] ["id"].ToString () == "test_key")
						score += 1000;
				}
				// Filled levels store ints and zeroed levels store strings. The readers parse
				// through ToString, so both forms work.
				stageData [(i+1).ToString ()] = Hash ("score", score, "stars", Game.Constants.MaxStarRating, "moves", int.Parse(levelJsonData ["starRates"] ["threeStars"].ToString ()) );
			} else 
			{
				stageData [(i+1).ToString ()] = Hash ("score", "0", "moves", "0", "stars", "0");
			}
		}
		stageData ["unlockedLevel"] = count - almostCount;
		levelData [stageID] = stageData;
		Game.instance.persistence.saveDataToServer ("level_data", levelData);
	}

	/// <summary>
	/// Returns true only if every stage in the game data passes hasFinishedAllPuzzlesForStage;
	/// empty game data returns true.
	/// </summary>
	public static bool hasFinishedAllPuzzles()
	{
		JsonData gameData = Game.instance.assetManager.getJsonData (Game.instance.skuProfile.gameDataURI);
		for (int i = 0; i < gameData.Count; i++) 
		{
			string stageID = gameData[i]["stageID"].ToString();
			if (!hasFinishedAllPuzzlesForStage (stageID))
				return false;
		}
		return true;
	}

	/// <summary>
	/// A stage counts as finished when its saved entry exists, unlockedLevel reaches the game
	/// data's level count, and each level from 1 to unlockedLevel is saved with at least one star.
	/// The data written by almostFinishAllLevelsForStage fails the count check.
	/// </summary>
	public static bool hasFinishedAllPuzzlesForStage(string stageID)
	{
		JsonData gameData = Game.instance.assetManager.getJsonData (Game.instance.skuProfile.gameDataURI);
		JsonData profileLevels = Game.instance.persistence.getData ("level_data");

		if (!doesJsonContainsKey (profileLevels, stageID))
			return false;
		JsonData stageData = profileLevels [stageID];
		int unlockedLevel = int.Parse (stageData ["unlockedLevel"].ToString ());
		if (unlockedLevel < gameData[stageID]["levels"].Count)
			return false;

		for (int i = 1; i <= unlockedLevel; i++) 
		{
			if (!doesJsonContainsKey (stageData, i.ToString ()))
				return false;
			JsonData levelData = stageData [i.ToString ()];
			if (int.Parse (levelData ["stars"].ToString ()) < 1)
				return false;
		}
		return true;
	}

    /// <summary>
    /// Filter used by the total methods: returning false leaves that level's value out of the sum.
    /// </summary>
    public delegate bool totalFilterFunc(string stageID, string levelID, string totalType, int total);
	/// <summary>
	/// Counts saved levels with more than zero stars in every stage. It looks only at levels up to
	/// each stage's count in the game data, and skips stages or levels with no saved entry.
	/// </summary>
	public static int completedLevelCount
	{
		get {
			JsonData gameData = Game.instance.assetManager.getJsonData (Game.instance.skuProfile.gameDataURI);
			JsonData profileLevels = Game.instance.persistence.getData ("level_data");
			int completedLevelCount = 0;

			for (int stageIndex = 0; stageIndex < gameData.Count; stageIndex++) 
			{
				string stageID = gameData[stageIndex]["stageID"].ToString();
				
				if (!doesJsonContainsKey (profileLevels, stageID))
					continue;
				JsonData stageData = profileLevels [stageID];
				
				for (int levelIndex = 0; levelIndex < gameData[stageID]["levels"].Count; levelIndex++) 
				{
					if (!doesJsonContainsKey (stageData, (levelIndex + 1).ToString ()))
						continue;
					JsonData levelData = stageData [(levelIndex + 1).ToString()];
					
					if (int.Parse (levelData ["stars"].ToString ()) <= 0)
						continue;

					completedLevelCount ++;
				}
			}

			return completedLevelCount;
		}
	}

	public static int getTotalForAllStages(string totalType, totalFilterFunc filter = null)
	{
		JsonData gameData = Game.instance.assetManager.getJsonData (Game.instance.skuProfile.gameDataURI);
		int total = 0;

		for (int stageIndex = 0; stageIndex < gameData.Count; stageIndex++) 
		{
			string stageID = gameData[stageIndex]["stageID"].ToString();

			total += getTotalForStage (stageID, totalType, filter);
		}

		return total;
	}

	/// <summary>
	/// Adds getTotalForLevel for levels 1 to the saved unlockedLevel; a stage with no saved entry
	/// gives 0.
	/// </summary>
	public static int getTotalForStage(string stageID, string totalType, totalFilterFunc filter = null)
	{
		int total = 0;
		JsonData profileLevels = Game.instance.persistence.getData ("level_data");

		if (doesJsonContainsKey (profileLevels, stageID))
		{
			JsonData stageData = profileLevels [stageID];
			int unlockedLevel = int.Parse (stageData ["unlockedLevel"].ToString ());
			
			for (int i = 1; i <= unlockedLevel; i++) 
			{
				total += getTotalForLevel(stageID, i.ToString(), totalType, filter);
			}
		}

		return total;
	}

	/// <summary>
	/// Returns the saved integer under totalType (e.g. "score" or "stars") for one level. It
	/// returns 0 when the stage, level or field is missing, or when filter rejects the value.
	/// </summary>
	public static int getTotalForLevel(string stageID, string levelID, string totalType, totalFilterFunc filter = null)
	{
		JsonData profileLevels = Game.instance.persistence.getData ("level_data");

		if (doesJsonContainsKey (profileLevels, stageID))
		{
			JsonData stageData = profileLevels [stageID];
			
			if (doesJsonContainsKey (stageData, levelID)) 
			{
				JsonData jsonLevelData = stageData [levelID];
				
				if (doesJsonContainsKey (jsonLevelData, totalType)) 
				{
					int levelTotal = int.Parse (jsonLevelData [totalType].ToString ());
					if (filter == null || filter(stageID, levelID, totalType, levelTotal) == true)
						return levelTotal;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Position of stageID in a fixed list, or -1 for an unknown ID.
	/// </summary>
	public static int getStageIndex(string stageID)
	{
		string[] stages = new string[] { "stage_1", "stage_2", "stage_3" };
		int index = -1;

		for (int i = 0; i < stages.Length; i++)
		{
			if (stages[i] == stageID)
				{
				index = i;
				break;
				}
		}
		return index;
	}

	public static string getStageName(string stageID)
	{
		// The table is rebuilt on each call; an unknown stage ID returns null.
		Hashtable stageDict = Utils.Hash ("stage_1", "Botany Lab",
			"stage_2", "Invention Room",
			"stage_3", "Future Tech Lab");
		if (stageDict.ContainsKey (stageID))
			return stageDict [stageID].ToString ();
		return null;
	}
}
