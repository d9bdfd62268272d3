/*
 * Builds a 5×5 level picker for one stage, slides it down into view, and slides it away again when
 * the player picks a level or backs out. initFromStage reads saved player and level data to decide
 * which slots are playable buttons and how many stars each shows, then starts the slide-in tween.
 * _shown blocks the back-button listener registered with Game until that tween ends. destroy picks
 * the exit direction from _gotoLevelID, and the tween's completion message reaches
 * onLevelSelectHidden. That method releases the listener, reports the choice to the
 * MainMenuController kept by onAdded, and only then removes the component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;

public class LevelSelectMenu : UIComponent
{
	List<UIComponent> _levelSelectSlots = null;
	UIComponent _backButton = null;
	UIComponent _starsTotal = null;
	/// <summary>
	/// Zero-based level index as a string, set only by clicking an unlocked slot; null means the
	/// menu is closing without a choice, which decides both the exit direction in destroy and what
	/// onLevelSelectHidden reports.
	/// </summary>
	string _gotoLevelID = null;
	string _gotoStageID = null;
	MainMenuController _controller = null;
	GameObject _ftueSparkles = null;
	UIComponent _firstLevelSlot = null;
	Utils.AnonFunction _onBackButtonPressed = null;
	/// <summary>
	/// True only between the end of the slide-in tween and the next destroy call; the back-button
	/// listener ignores presses while it is false.
	/// </summary>
	bool _shown = false;

	public void initFromStage (string stageID)
	{
		_gotoStageID = stageID;
		// Starts half a screen height above its resting local y of 0, from which the tween near
		// the end of this method slides it down.
		gameObject.transform.localPosition = new Vector3(0, Game.instance.uiManager.screenRect.height * 0.5f, gameObject.transform.position.z);

		_backButton = Game.instance.uiManager.createButton(gameObject, UIManager.ScreenSide.Left, UIManager.ScreenSide.Top, string.Empty, new Rect(0, 0, 199, 161), new Vector2(99.5f, 80.5f), new Vector2(0.5f, 0.5f), new Vector2(49.75f, -40.25f));
		_backButton.gameObject.name = "back_button";
		Game.instance.assetManager.setDownloadToButton(_backButton.GetComponent<Button>(), "Common/backbutton.png", new Rect(0, 0, 199, 161), new Vector2(0.5f, 0.5f));
		// Unlike the back-button listener below, this click handler closes the menu without
		// checking _shown; _gotoLevelID is null here, so destroy slides the menu upward.
		_backButton.GetComponent<Button>().onClick.AddListener(() => { Game.instance.soundManager.playSound("Sounds/click_3.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click"); this.destroy(); });

		_starsTotal = Game.instance.uiManager.createImageFromDownload(gameObject, UIManager.ScreenSide.Right, UIManager.ScreenSide.Top, "Common/startotal.png", new Rect(0, 0, 381, 171), new Vector2(190.5f, 85.5f), new Vector2(0.5f, 0.5f), new Vector2(-90.25f, -42.75f));
		// The label shows the star total across every stage, not just this one.
		UIComponent totalStarsLabel = Game.instance.uiManager.createText(_starsTotal.gameObject, UIManager.ScreenSide.Center, UIManager.ScreenSide.Center, Utils.getTotalForAllStages("stars").ToString(), Game.instance.uiManager.obelixProFontPrefab, 30, new Vector2(100, 50), new Vector2(21, -2));
		totalStarsLabel.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		totalStarsLabel.GetComponent<Text>().color = new Color(254.0f / 255.0f, 195.0f / 255.0f, 11.0f / 255.0f, 1);
		totalStarsLabel.name = "star_text";

		_levelSelectSlots = new List<UIComponent>();
		JsonData playerData = Game.instance.persistence.getData("player_data");
		// bool.Parse here and int.Parse below throw if the stored values are missing or
		// unparsable, so saved data must hold needsFTUE and the stage's unlockedLevel.
		bool requestingFTUE = bool.Parse(playerData["needsFTUE"].ToString());

		int xMax = 5;
		int yMax = 5;
		// Centres the grid: x starts at -(99 × 5) / 2 = -247.5, and with 117 between columns the
		// fifth column sits at 220.5; rows step down 120 from y 240, so the fifth row is at -240.
		Vector2 startPoint = new Vector2(-((99 * yMax) * 0.5f), 240);

		JsonData levelData = Game.instance.persistence.getData("level_data");
		JsonData stageData = levelData[stageID];
		// Levels 1 through unlockedLevel become buttons and every higher number gets the locked
		// image: with unlockedLevel 3, slots 1–3 are playable and 4–25 locked.
		int unlockedLevel = int.Parse(stageData["unlockedLevel"].ToString());

		// make 25 level slots
		for(int i = 0; i < yMax; i++)
		{
			for(int j = 0; j < xMax; j++)
			{
				UIComponent levelSlot = null;
				// Row-major and 1-based: row i = 2, column j = 3 gives 2 × 5 + 3 + 1 = 14.
				int levelNum = i * xMax + j + 1;
				if(levelNum > unlockedLevel)
				{
					levelSlot = Game.instance.uiManager.createImageFromDownload(gameObject, UIManager.ScreenSide.None, UIManager.ScreenSide.None, "LevelSelect/levelbase_locked.png", new Rect(0, 0, 220, 220), new Vector2(110, 110), new Vector2(0.5f, 0.5f), new Vector2(0, 0));
					levelSlot.name = "levelslot_" + levelNum.ToString();
					levelSlot.transform.localPosition = new Vector3(startPoint.x + (117 * j), startPoint.y + (-120 * i), 0);
					levelSlot.transform.localScale = new Vector3(0.9f, 0.9f, 1);
					_levelSelectSlots.Add(levelSlot);
				}
				else {
					levelSlot = Game.instance.uiManager.createButton(gameObject, UIManager.ScreenSide.None, UIManager.ScreenSide.None, string.Empty, new Rect(0, 0, 220, 220), new Vector2(110, 110), new Vector2(0.5f, 0.5f), new Vector2(0, 0));
					Game.instance.assetManager.setDownloadToButton(levelSlot.GetComponent<Button>(), "LevelSelect/levelbase.png", new Rect(0, 0, 220, 220), new Vector2(0.5f, 0.5f));
					levelSlot.name = "levelslot_" + levelNum.ToString();
					levelSlot.transform.localPosition = new Vector3(startPoint.x + (117 * j), startPoint.y + (-120 * i), 0);
					levelSlot.transform.localScale = new Vector3(0.9f, 0.9f, 1);
					_levelSelectSlots.Add(levelSlot);
					// levelNum is declared inside the loop body, so each closure captures its own
					// value. The stored ID is zero-based: clicking slot 14 sets "13", which makes
					// destroy slide the menu down.
					levelSlot.GetComponent<Button>().onClick.AddListener(() => { Game.instance.soundManager.playSound("Sounds/click_4.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click"); this._gotoLevelID = (levelNum - 1).ToString(); this.destroy();});

					UIManager.ShadowedText shadowedText = Game.instance.uiManager.createShadowedText("level_num_text", levelSlot.gameObject, string.Empty, string.Empty, levelNum.ToString(), Game.instance.uiManager.obelixProFontPrefab, 30, new Vector2(50, 50), new Vector2(0f, 42));
					shadowedText.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
					shadowedText.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
					shadowedText.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
					shadowedText.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;

					switch(stageID)
					{
						case "stage_1":
							shadowedText.text.GetComponent<Text>().color = new Color(156.0f / 255.0f, 219.0f / 255.0f, 41.0f / 255.0f, 1);
							break;
						case "stage_2":
							shadowedText.text.GetComponent<Text>().color = new Color(225.0f / 255.0f, 171.0f / 255.0f, 23.0f / 255.0f, 1);
							break;
						case "stage_3":
							shadowedText.text.GetComponent<Text>().color = new Color(216.0f / 255.0f, 63.0f / 255.0f, 223.0f / 255.0f, 1);
							break;
						default:
							break;
					}

					int starCount = 0;
					JsonData levelDataForLevel = null;
					// Star counts are keyed by the 1-based level number string; a level with no
					// entry, or an entry without "stars", shows the stars_0 image.
					if(Utils.doesJsonContainsKey(stageData, levelNum.ToString()))
					{
						levelDataForLevel = stageData[levelNum.ToString()];
						starCount = (Utils.doesJsonContainsKey(levelDataForLevel, "stars")) ? int.Parse(levelDataForLevel["stars"].ToString()) : 0;
					}

					UIComponent starSprite = Game.instance.uiManager.createImageFromDownload(levelSlot.gameObject, UIManager.ScreenSide.None, UIManager.ScreenSide.None, "LevelSelect/stars_" + starCount.ToString() + ".png", new Rect(0, 0, 190, 85), new Vector2(95, 42.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -17));
					starSprite.name = "stars";
				}
				// Runs for slot 1 whether it is locked or a button.
				if(levelNum == 1 && requestingFTUE)
				{
					_ftueSparkles = Game.instance.particleFactory.createParticlesFromPrefab(gameObject, "particle_ftue_2");
					_firstLevelSlot = levelSlot;
					_ftueSparkles.transform.position = _firstLevelSlot.transform.position;
					// Position is copied in world space, then z is forced to -2 in local space;
					// Update repeats both steps every frame, so the sparkles follow the slot while
					// the menu tweens.
					_ftueSparkles.transform.localPosition = new Vector3(_ftueSparkles.transform.localPosition.x, _ftueSparkles.transform.localPosition.y, -2);
				}
			}
		}

		// slide in go
		iTweenHandler handler = gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
		// Called through iTweenHandler's onMoveDone, which the slide-in tween targets, so _shown
		// becomes true only once the menu has settled.
		handler.moveDoneCallback = delegate (GameObject tweenObject) 
		{
			this._shown = true;
		};
		iTween.MoveTo(gameObject, iTween.Hash(
			"y",  0f, 
			"easeType", "easeOutQuint", 
			"loopType", "none", 
			"time", 0.5f, 
			"islocal", true, 
			"oncompletetarget", handler.gameObject, 
			"oncomplete", "onMoveDone"));

		// hook in back-button
		_onBackButtonPressed = delegate (Utils.AnonFunction self) { 
			if(this._shown)
			{
				this.destroy();
			}
		};
		Game.instance.addBackButtonListener(_onBackButtonPressed, Game.BackButtonPriority.High);
		// Clears any level choice so destroy treats the menu as backing out until a slot is
		// clicked.
		_gotoLevelID = null;
	}

	public override void onAdded (Controller controllerContext)
	{
		base.onAdded (controllerContext);
		// The cast yields null if the controller is not a MainMenuController, in which case
		// onLevelSelectHidden has nothing to report to.
		_controller = controllerContext as MainMenuController;
	}

	protected override void Update ()
	{
		if(_ftueSparkles != null)
		{
			_ftueSparkles.transform.position = _firstLevelSlot.transform.position;
			_ftueSparkles.transform.localPosition = new Vector3(_ftueSparkles.transform.localPosition.x, _ftueSparkles.transform.localPosition.y, -2);
		}
	}

	public override void destroy ()
	{
		// Clearing _shown first stops the back-button listener from calling destroy again
		// mid-exit.
		_shown = false;

		// slide away 
		if(_gotoLevelID != null)
		{
			// A chosen level slides the menu down to local y -750; otherwise it slides up to half
			// a screen height plus 750. No oncompletetarget is given, so iTween sends
			// onLevelSelectHidden to this object.
			iTween.MoveTo(gameObject, iTween.Hash(
				"y",  -750f, 
				"easeType", "easeOutQuint", 
				"loopType", "none", 
				"time", 0.5f, 
				"islocal", true, 
				"oncomplete", "onLevelSelectHidden"));

		}
		else
		{
			iTween.MoveTo(gameObject, iTween.Hash(
				"y",  Game.instance.uiManager.screenRect.height * 0.5f + 750, 
				"easeType", "easeOutQuint", 
				"loopType", "none", 
				"time", 0.5f, 
				"islocal", true, 
				"oncomplete", "onLevelSelectHidden"));
		}
	}

	void onLevelSelectHidden ()
	{
		// release back-button
		Game.instance.removeBackButtonListener(_onBackButtonPressed);
		_onBackButtonPressed = null;

		// Game.currentLevelID is set before the controller is told, so its handler can already
		// read it; a back-out passes null for both stage and level.
		if(_gotoLevelID != null)
		{
			Game.instance.currentLevelID = _gotoLevelID;
			this._controller.onLevelSelectHidden(_gotoStageID, _gotoLevelID);
		}
		else
		{
			this._controller.onLevelSelectHidden(null, null);
		}
		base.destroy ();
	}
}
