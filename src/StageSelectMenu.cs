/*
 * Builds a sideways-scrolling stage-select panel with three stage cards, a star-total badge, a
 * back button and a pager, then slides it down into view. Start reads the puzzle data and the
 * player's persistence, and locks a card when its stage's starUnlockCount exceeds the summed
 * stars. A card tap opens a locked-stage pop-up or starts a room load. Every close goes through
 * destroy, which chooses an exit tween from _gotoStageID and tells the MainMenuController where it
 * is heading. The tween's completion calls onStageSelectHidden, which unregisters the back
 * listener, sets the current stage and only then calls base.destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LitJson;

public class StageSelectMenu : UIComponent
{
	/// <summary>
	/// Scroll view whose width Start sets to the screen width.
	/// </summary>
	ScrollRect _cardScrollView				= null;
	/// <summary>
	/// Content node that parents the cards; Start sets its width from the card count so the scroll
	/// range covers every card.
	/// </summary>
	Image _scrollviewNode					= null;

	UIComponent _backButton					= null;

	/// <summary>
	/// Loading overlay; it exists only between the room loader's first callback and its done
	/// callback.
	/// </summary>
	UIComponent _roomLoaderUI				= null;

	// cards
	List<UIComponent> _cards				= null;

	/// <summary>
	/// Set in onAdded; the pop-up and close paths send their notifications here.
	/// </summary>
	MainMenuController _controller			= null;

	// stage locked pop up
	PopUpFactory.PopUp _stageLockedPopUp	= null;

	// ftue
	GameObject _ftueSparkles				= null;
	/// <summary>
	/// Kept so Update can keep the FTUE sparkles on the first card while the scroll view moves.
	/// </summary>
	UIComponent _botanyCard					= null;

	/// <summary>
	/// Stage picked once a room load finishes; null means "close back to the main menu", and
	/// destroy and onStageSelectHidden branch on it.
	/// </summary>
	string _gotoStageID						= null;


	/// <summary>
	/// Puzzle data keyed by stage ID; its starUnlockCount and levels entries drive the lock checks,
	/// the tallies and the pop-up text.
	/// </summary>
	JsonData _allPuzzleData					= null;
	JsonData _levelPersistence				= null;

	/// <summary>
	/// Kept in a field so onStageSelectHidden can remove the same delegate instance it registered.
	/// </summary>
	private Utils.AnonFunction _onBackButtonPressed = null;

	/// <summary>
	/// Becomes true only when the entry tween completes, and destroy sets it false first, so the
	/// back key or back button can't start a second close mid-tween.
	/// </summary>
	private bool _shown = false;

	protected override void Start()
	{
		base.Start();

		_allPuzzleData = Game.instance.assetManager.getJsonData( Game.instance.skuProfile.gameDataURI );
		_levelPersistence = Game.instance.persistence.getData( "level_data" );

		JsonData playerData = Game.instance.persistence.getData( "player_data" );
		// The flag's string form is parsed, so a stored value other than a boolean string makes
		// bool.Parse throw here.
		bool useFTUE = bool.Parse(playerData["needsFTUE"].ToString());

		// stars
		////////////////
		int totalStars	= Utils.getTotalForAllStages("stars");
		// Stage 1 is never locked. Stages 2 and 3 use a strict compare: with starUnlockCount 20, a
		// total of 19 stars locks the card and a total of 20 unlocks it.
		bool botanyLocked = false;
		bool inventionLocked = int.Parse(_allPuzzleData["stage_2"]["starUnlockCount"].ToString()) > totalStars;
		bool futureLocked = int.Parse(_allPuzzleData["stage_3"]["starUnlockCount"].ToString()) > totalStars;

		// x y
		UIComponent starTotalCard = Game.instance.uiManager.createImageFromDownload(
			gameObject,
			"right",
			"top",
			"Common/startotal.png",
			new Rect(0, 0, 381, 171),
			new Vector2(381 * 0.5f, 171 * 0.5f),
			new Vector2(0.5f, 0.5f),
			new Vector2(-90.25f, -171 * 0.25f));

		UIComponent starTotalText = Game.instance.uiManager.createText(
				starTotalCard.gameObject, string.Empty, string.Empty,
				Utils.getTotalForAllStages("stars").ToString(),
				Game.instance.uiManager.obelixProFontPrefab,
				30,
				new Vector2(100, 50),
				new Vector2(21, -2));

		starTotalText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		starTotalText.GetComponent<Text>().color = new Color(254f/255f, 195f/255f, 11f/255f);
		starTotalText.name = "star_text";

		// scrollingframe
		/////////////////

		_cardScrollView = (ScrollRect) getChild( gameObject.name + "/card_scrollview", typeof(ScrollRect) );
		// Width only; height keeps its current anchored size.
		_cardScrollView.GetComponent<RectTransform>().SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, Game.instance.uiManager.screenRect.width );

		// necessary because scroll doesn't work reliably when it's getting resized...
		_scrollviewNode = (Image) getChild( gameObject.name + "/card_scrollview/scrollview_node", typeof(Image) );

		// whole thing (tween)
		gameObject.transform.localPosition = new Vector3(0, Game.instance.uiManager.screenRect.height * 0.5f + 750, 10);

		// back button
		/////////////////////////////////////////

		_backButton	= Game.instance.uiManager.createButton(gameObject, "left", "top",
		                                              		string.Empty,
		                                              		new Rect(0, 0, 199, 161),
		                                              		new Vector2(199 * 0.5f, 161 * 0.5f),
		                                              		new Vector2(0.5f, 0.5f),
		                                              		new Vector2(199 * 0.25f, -161 * 0.25f));
		// The click sound always plays, but the menu closes only once the entry tween is done and
		// neither a room load nor the pop-up holds the back-button lock.
		_backButton.gameObject.name 					= "back_button";
		_backButton.GetComponent<Button>().onClick.AddListener(delegate() { Game.instance.soundManager.playSound("Sounds/click_3.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click"); if(_shown && !Game.instance.backButtonLocked) { destroy(); } } );
		Game.instance.assetManager.setDownloadToButton( _backButton.GetComponent<Button>(), "Common/backbutton.png", new Rect(0, 0, 199, 161), new Vector2(0.5f, 0.5f) );

		// cards
		///////////////////////
		const float FIRST_X_OFFSET = 495f;
		// Distance between card centres; FIRST_X_OFFSET is the first card's x inside the content
		// node.
		const float X_OFFSET_ADD = 695f;

		// Order of insertion sets left-to-right order, because the placement loop below uses each
		// card's list index.
		_cards = new List<UIComponent>();

		// stage 1
		UIComponent botanyCard = Game.instance.uiManager.createButtonFromDownload(
			_scrollviewNode.gameObject,
			string.Empty,
			string.Empty,
			"StageSelect/stagecard_0.png",
			new Rect(0, 0, 1190, 1102),
			new Vector2(1190 * 0.5f, 1102 * 0.5f),
			new Vector2(0, 0),
			Vector2.zero
		);
		botanyCard.gameObject.name = "botany_card";
		_botanyCard = botanyCard;
		_cards.Add(botanyCard);
		// Tapping while the level select menu already exists does nothing, so a second load can't
		// start on top of one in progress.
		botanyCard.GetComponent<Button>().onClick.AddListener(delegate { Game.instance.soundManager.playSound("Sounds/click_4.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click"); if (botanyLocked) { showStageLockPopUp("stage_1"); } else if (Game.instance.uiManager.levelselectmenu == null) { goIntoRoom("stage_1"); } } );

		// particles
		if(useFTUE)
		{
			// Sparkles are parented to the menu root, not the card, so they would not follow the
			// card when it scrolls; Update keeps them on it.
			_ftueSparkles = Game.instance.particleFactory.createParticlesFromPrefab(gameObject, "particle_ftue_1");
			_ftueSparkles.transform.position = botanyCard.transform.position;
			// Copying the world position also overwrites z, so local z is forced back to -2
			// afterwards.
			_ftueSparkles.transform.localPosition = new Vector3(_ftueSparkles.transform.localPosition.x, _ftueSparkles.transform.localPosition.y, -2);
		}

		// stage 2
		UIComponent inventionCard = Game.instance.uiManager.createButtonFromDownload(
			_scrollviewNode.gameObject,
			string.Empty,
			string.Empty,
			"StageSelect/stagecard_1.png",
			new Rect(0, 0, 1145, 1216),
			new Vector2(1145 * 0.5f, 1216 * 0.5f),
			new Vector2(0, 0),
			Vector2.zero
		);
		inventionCard.gameObject.name = "invention_card";
		_cards.Add(inventionCard);
		inventionCard.GetComponent<Button>().onClick.AddListener(delegate { Game.instance.soundManager.playSound("Sounds/click_4.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click"); if (inventionLocked) { showStageLockPopUp("stage_2"); } else if (Game.instance.uiManager.levelselectmenu == null) { goIntoRoom("stage_2"); } } );

		// stage 3
		UIComponent futureCard = Game.instance.uiManager.createButtonFromDownload(
			_scrollviewNode.gameObject,
			string.Empty,
			string.Empty,
			"StageSelect/stagecard_2.png",
			new Rect(0, 0, 1076, 1204),
			new Vector2(1076 * 0.5f, 1204 * 0.5f),
			new Vector2(0, 0),
			Vector2.zero
		);
		futureCard.gameObject.name = "future_card";
		_cards.Add(futureCard);
		futureCard.GetComponent<Button>().onClick.AddListener(delegate { Game.instance.soundManager.playSound("Sounds/click_4.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click"); if (futureLocked) { showStageLockPopUp("stage_3"); } else if (Game.instance.uiManager.levelselectmenu == null) { goIntoRoom("stage_3"); } } );

		// resize scroll
		_scrollviewNode.GetComponent<RectTransform>().SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, X_OFFSET_ADD * _cards.Count + X_OFFSET_ADD * ( 1.0f / 2.0f) );

		// reposition cards
		int i;
		UIComponent card;

		// With three cards the content width above is 695 × 3 + 347.5 = 2432.5, and card i lands
		// at x = 495 + 695·i, which gives 495, 1190 and 1885.
		for(i=0; i < _cards.Count; i++)
		{
			card = _cards[i];
			card.transform.localPosition = new Vector3(FIRST_X_OFFSET + X_OFFSET_ADD * i, 0, 0);
		}

		// cards extra info
		updateStageSlot(botanyCard.gameObject, "stage_1", botanyLocked);
		updateStageSlot(inventionCard.gameObject, "stage_2", inventionLocked);
		updateStageSlot(futureCard.gameObject, "stage_3", futureLocked);

		// pager [depends on card size and pos]
		UIComponent pager = Game.instance.uiManager.createCustomUI(gameObject, "center", "bottom",
			string.Empty,
			new Rect(),
			Vector2.zero,
			new Vector2(0.5f, 0.5f),
			new Vector2(-40, 20),
			typeof(ScrollViewPager)
		);

		pager.name = "stageselect_pager";
		pager.GetComponent<ScrollViewPager>().setupFromScrollView( _scrollviewNode.gameObject );

		// tween
		iTweenHandler handler = gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
		// Completion only sets _shown, which is what lets the back key and back button close the
		// menu.
		handler.moveDoneCallback = delegate(GameObject tweenObject)
		{
			// animation done
			_shown = true;
		};

		// The panel started half a screen plus 750 above centre; this eases it to local y = 0 over
		// one second and then calls the handler's onMoveDone.
		Hashtable param = iTween.Hash(
			"y",				0f,
			"easeType",			"easeOutQuint",
			"loopType",			"none",
			"time",				1.0f,
			"islocal",			true,
			"oncompletetarget",	handler.gameObject,
			"oncomplete",		"onMoveDone");
		iTween.MoveTo( gameObject, param );

		// The back key closes the menu only after the entry tween is done; it goes through destroy
		// just like the back button.
		_onBackButtonPressed = delegate(Utils.AnonFunction self)
		{
			if(_shown)
			{
				// escape
				destroy();
			}
		};
		Game.instance.addBackButtonListener(_onBackButtonPressed, Game.BackButtonPriority.High);

		// Reset so that a close without a chosen stage takes the main-menu exit.
		_gotoStageID = null;

	}

	/// <summary>
	/// Hides the sparkles and loads the stage's bundles. The first callback puts up a loading
	/// overlay and locks the back button; the done callback removes it, records the stage and calls
	/// destroy, which then takes the level-select exit.
	/// </summary>
	private void goIntoRoom(string stageIDToGoTo)
	{
		if(_ftueSparkles)
		{
			_ftueSparkles.gameObject.SetActive(false);
		}

		// begin loading
		Game.instance.roomLoader.loadRooms( Utils.getBundlesNeededForRoom( stageIDToGoTo ),
			// first callback, used to create ui
			delegate() {
				
				// Locked so the back button cannot close the menu while bundles load; the done
				// callback releases it.
				Game.instance.backButtonLocked = true;
				_roomLoaderUI = Game.instance.uiManager.createCustomUI(gameObject, string.Empty, string.Empty, string.Empty,
				                                                       new Rect(0, 0, 0, 0),
				                                                       Vector2.zero,
				                                                       new Vector2(0.5f, 0.5f),
				                                                       Vector2.zero,
				                                                       typeof(RoomLoaderUI));
				
				_roomLoaderUI.GetComponent<RoomLoaderUI>().createRoomTitle( stageIDToGoTo );
			},
			// done callback, used to move forward
			delegate(Utils.AnonFunction self) {
				
				// Guard, since the overlay is only made in the first callback.
				if(_roomLoaderUI != null)
				{
					_roomLoaderUI.GetComponent<RoomLoaderUI>().destroy();
					// Destroyed immediately rather than at frame end, so the overlay is gone
					// before the exit tween starts.
					GameObject.DestroyImmediate(_roomLoaderUI.gameObject);
					_roomLoaderUI = null;
				}
				Game.instance.backButtonLocked = false;
				// Must be set before destroy so destroy takes the downward exit and reports
				// "levelselect".
				_gotoStageID = stageIDToGoTo;
				destroy();
			});
	}

	/// <summary>
	/// Builds and slides in a single locked-stage pop-up; while _stageLockedPopUp is non-null,
	/// further locked taps do nothing. One close delegate serves both the back key and the OK
	/// button: it unregisters itself, tweens the pop-up off, and the tween completion destroys it
	/// and clears the field.
	/// </summary>
	private void showStageLockPopUp(string stageID)
	{
		if(_stageLockedPopUp == null)
		{
			Utils.AnonFunction lockPopUpBBL = null;

			// Runs with itself as self, so removeBackButtonListener removes exactly the registered
			// instance whether the back key or OK triggered it.
			lockPopUpBBL = delegate(Utils.AnonFunction self)
			{
				// Held through the exit tween; onStageLockedPopUpHidden releases it.
				Game.instance.backButtonLocked = true;
				Game.instance.removeBackButtonListener(self);
				
				if(_ftueSparkles)
				{
					_ftueSparkles.gameObject.SetActive(true);
				}

				// Then the controller is told, and the pop-up eases to -(half screen + half pop-up
				// + 30), which is fully below the screen, over 0.5 s. Completion calls
				// onStageLockedPopUpHidden on this object.
				Game.instance.soundManager.playSound("Sounds/click_5.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
				
				// success
				_controller.onStageLockedPopUpHidden();
				
				// tween
				iTween.MoveTo(_stageLockedPopUp.ui.gameObject,
				              iTween.Hash(
					"y",				-(Game.instance.uiManager.screenRect.height * 0.5f + _stageLockedPopUp.height * 0.5f + 30 /* shadow extra */),
					"easeType",			"easeOutQuint",
					"loopType",			"none",
					"time",				0.5f,
					"islocal",			true,
					"oncompletetarget",	gameObject,
					"oncomplete",		"onStageLockedPopUpHidden"));
			};
			
			Game.instance.addBackButtonListener(lockPopUpBBL, Game.BackButtonPriority.High);

			// Locked until the entry tween finishes; the handler set up below releases it.
			Game.instance.backButtonLocked = true;

			// Sparkles are hidden while the pop-up is open and shown again by the close delegate.
			if(_ftueSparkles)
			{
				_ftueSparkles.gameObject.SetActive(false);
			}
			
			// success
			_controller.onStageLockedPopUpShown();
			
			_stageLockedPopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(345, "stage_locked_popup", gameObject, "center", "center",
			                                                                           new Vector2(0.5f, 0.5f),
			                                                                           Vector2.zero);

			// divider asset
			UIComponent divider = Game.instance.uiManager.createImageFromDownload(
			_stageLockedPopUp.ui.gameObject, "center", "center",
			"Common/base_divider.png",
			new Rect(0, 0, 782, 549),
			new Vector2(782 * 0.5f, 549 * 0.5f),
			new Vector2(0.5f, 0.5f),
			new Vector2(0, -86)
			);
			divider.name = "ok_button_divider";

			// lock asset
			UIComponent lockAsset = Game.instance.uiManager.createImageFromDownload(
				_stageLockedPopUp.ui.gameObject, "center", "center",
				"StageSelect/lockicon.png",
				new Rect(0, 0, 251, 340),
				new Vector2(251 * 0.5f, 340 * 0.5f),
				new Vector2(0.5f, 0.5f),
				new Vector2(0, 240)
				);
			lockAsset.name = "lock_icon";

			UIComponent lockText = Game.instance.uiManager.createImageFromDownload(
			_stageLockedPopUp.ui.gameObject, "center", "center",
			"StageSelect/lockedtext.png",
			new Rect(0, 0, 382, 171),
			new Vector2(382 * 0.5f, 171 * 0.5f),
			new Vector2(0.5f, 0.5f),
			new Vector2(0, 127));
			lockText.name = "lock_text_label";
			
			JsonData djStage                            = _allPuzzleData[stageID];
			// Stars still missing: with starUnlockCount 20 and 14 stars earned, the text reads
			// "You need 6 more stars".
			int starsNeededToUnlock						= int.Parse(djStage["starUnlockCount"].ToString()) - Utils.getTotalForAllStages("stars");
			
			UIComponent lockedTextOne = Game.instance.uiManager.createText(
				_stageLockedPopUp.ui.gameObject, "center", "center",
				"You need "+starsNeededToUnlock+" more stars to unlock the\n\n\ncollect more stars.",
				Game.instance.uiManager.obelixProFontPrefab,
				25,
				new Vector2(400, 100),
				new Vector2(0, -8)
				);
			lockedTextOne.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			lockedTextOne.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			lockedTextOne.name = "locked_text_one";
			
			Color lockedTextColor = new Color();
			string lockedStageName = string.Empty;
			// Only stage_2 and stage_3 have a name and colour here; any other ID leaves an empty
			// name and new Color(), which is all zero, fully transparent.
			switch(stageID)
			{
			case "stage_2":			
				lockedStageName	= "INVENTION ROOM";
				lockedTextColor		= new Color(225f/255f, 171f/255f, 23f/255f);
				break;
			case "stage_3":			
				lockedStageName	= "FUTURE TECH LAB";
				lockedTextColor		= new Color(216f/255f, 63f/255f, 223f/255f);
				break;
			}
			
			UIManager.ShadowedText lockedTextTwo = Game.instance.uiManager.createShadowedText(
				"locked_text_two", _stageLockedPopUp.ui.gameObject, "center", "center",
				lockedStageName,
				Game.instance.uiManager.obelixProFontPrefab,
				35,
				new Vector2(400, 100),
				new Vector2(0, -29)
				);
			lockedTextTwo.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			lockedTextTwo.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			lockedTextTwo.text.GetComponent<Text>().color = lockedTextColor;
			lockedTextTwo.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			lockedTextTwo.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			
			// Handler on the pop-up object so the entry tween's completion releases the
			// back-button lock.
			iTweenHandler handler = _stageLockedPopUp.ui.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
			
			handler.moveDoneCallback = delegate(GameObject tweenObject)
			{
				Game.instance.backButtonLocked = false;
			};
			
			// tween
			_stageLockedPopUp.ui.transform.localPosition = new Vector3(0, Game.instance.uiManager.screenRect.height * 0.5f + _stageLockedPopUp.height * 0.5f, _stageLockedPopUp.ui.transform.localPosition.z);
			// Starts just above the top edge (half screen + half pop-up) and eases to centre in
			// 0.5 s.
			iTween.MoveTo(_stageLockedPopUp.ui.gameObject,
			              iTween.Hash(
				"y",				0f,
				"easeType",			"easeOutQuint",
				"loopType",			"none",
				"time",				0.5f,
				"islocal",			true,
				"oncompletetarget",	handler.gameObject,
				"oncomplete",		"onMoveDone"));

			// OK button
			////////////////
			UIComponent OKButton = Game.instance.uiManager.createButtonFromDownload(
				_stageLockedPopUp.ui.gameObject, "center", "center",
				"Settings/btn_large.png",
				new Rect(0, 0, 694, 228),
				new Vector2(694 * 0.5f, 228 * 0.5f),
				new Vector2(0.5f, 0.5f),
				new Vector2(0, -194)
				);
			OKButton.name = "ok_button";
			
			// OK button label
			UIComponent OKButtonLabel = Game.instance.uiManager.createImageFromDownload(
				OKButton.gameObject, "center", "center",
				"Settings/settings_oktext.png",
				new Rect(0, 0, 160, 119),
				new Vector2(160 * 0.5f, 119 * 0.5f),
				new Vector2(0.5f, 0.5f),
				new Vector2(0, 8)
				);
			OKButtonLabel.name = "ok_button_label";
			
			// OK runs the same close path as the back key.
			OKButton.GetComponent<Button>().onClick.AddListener(delegate {
                lockPopUpBBL(lockPopUpBBL); });

		}
	}

	/// <summary>
	/// Reached by name as the exit tween's oncomplete on this object. Clearing the field is what
	/// lets the next locked tap build a fresh pop-up.
	/// </summary>
	private void onStageLockedPopUpHidden()
	{
		Game.instance.backButtonLocked = false;
		_stageLockedPopUp.ui.destroy();
		_stageLockedPopUp = null;
	}

	/// <summary>
	/// Adds a stage title image to a card. Unlocked cards also get a star tally and a score total;
	/// locked cards are greyed and get a lock icon, locked text, a small star and the required star
	/// count.
	/// </summary>
	private void updateStageSlot(GameObject slot, string stageID, bool locked)
	{
		JsonData djStage			= _allPuzzleData[stageID];

		Rect	labelRect			= new Rect();
		Vector2	labelSize			= Vector2.zero;
		string	imageName			= string.Empty;

		switch(stageID)
		{
		case "stage_1":
			labelRect				= new Rect(0, 0, 489, 299);
			labelSize				= new Vector2(489 * 0.5f, 299 * 0.5f);
			imageName				= "stageName_0" + ".png";
			break;
		case "stage_2":
			labelRect				= new Rect(0, 0, 628, 333);
			labelSize				= new Vector2(628 * 0.5f, 303 * 0.5f);
			imageName				= "stageName_1" + ".png";
			break;
		case "stage_3":
			labelRect				= new Rect(0, 0, 634, 367);
			labelSize				= new Vector2(634 * 0.5f, 367 * 0.5f);
			imageName				= "stageName_2" + ".png";
			break;
		}

		// title
		UIComponent title			= Game.instance.uiManager.createImageFromDownload(
			slot, "center", "center", "StageSelect/" + imageName, 
			labelRect,
			labelSize,
			new Vector2(0.5f, 0.5f),
			new Vector2(0, 100)
		);

		title.gameObject.name				= stageID + "_label";

		if(!locked)
		{
			int numLevels					= djStage["levels"].Count;
			int numStars					= Utils.getTotalForStage(stageID, "stars");
			// Three stars per level at most: a stage with 12 levels shows e.g. "20/36".
			int maxStars					= numLevels * 3;

			// star slot
			///////////////////

			UIComponent starTallyText		= Game.instance.uiManager.createText(slot, "center", "center",
			                                                                    numStars.ToString() + "/" + maxStars.ToString(),
			                                                                    Game.instance.uiManager.obelixProFontPrefab,
			                                                                    50,
			                                                                    new Vector2(500, 100),
			                                                                    new Vector2(40.5f, -36));
			
			starTallyText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			starTallyText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			starTallyText.GetComponent<Text>().color = new Color(254f/255f, 195f/255f, 11f/255f);
			starTallyText.gameObject.name = "star_tally_text";

			// point slot
			/////////////////////

			int totalScore				= Utils.getTotalForStage(stageID, "score");
			// "n0" adds group separators for the current culture with no decimals, e.g. 12345
			// becomes "12,345" under en-US.
			UIComponent pointTotalText	= Game.instance.uiManager.createText(slot, "center", "center",
			                                                              string.Format("{0:n0}", totalScore),
			                                                              Game.instance.uiManager.obelixProFontPrefab, 50,
			                                                              new Vector2(500, 100),
			                                                              new Vector2(9, -159));

			pointTotalText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			pointTotalText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			pointTotalText.GetComponent<Text>().color = new Color(254f/255f, 195f/255f, 11f/255f);
			pointTotalText.gameObject.name = "point_total_text";

		}
		else
		{
			// darkn it...
			slot.GetComponent<Image>().color			= new Color(102f/255f, 102f/255f, 102f/255f);
			// The card image is tinted grey (102/255, about 0.4 per channel), and the title is
			// darkened through the UI manager.
			Game.instance.uiManager.darkenUI( title );
			
			// lock
			///////////////////
			UIComponent lockAsset				= Game.instance.uiManager.createImageFromDownload(
				slot, "center", "center",
				"StageSelect/lockicon.png",
				new Rect(0, 0, 251, 340),
				new Vector2(251 * 0.5f, 340 * 0.5f),
				new Vector2(0.5f, 0.5f),
				new Vector2(0, 0)
			);
			lockAsset.gameObject.name			= "lock_icon";
			
			UIComponent lockText				= Game.instance.uiManager.createImageFromDownload(
				slot, "center", "center",
				"StageSelect/lockedtext.png",
				new Rect(0, 0, 382, 171),
				new Vector2(382 * 0.5f, 171 * 0.5f),
				new Vector2(0.5f, 0.5f),
				new Vector2(0, -127)
				);
			lockText.gameObject.name			= "lock_text_label";
			// Same grey tint as the card, so the locked label matches it.
			lockText.GetComponent<Image>().color = new Color(102f/255f, 102f/255f, 102f/255f);

			UIComponent starIcon				= Game.instance.uiManager.createImageFromDownload(
				slot, "center", "center",
				"StageSelect/smallstar.png",
				new Rect(0, 0, 75, 78),
				new Vector2(65 * 0.5f, 78 * 0.5f),
				new Vector2(0.5f, 0.5f),
				new Vector2(-36, -181)
				);
			starIcon.gameObject.name			= "lock_star_icon";
			starIcon.GetComponent<Image>().color = new Color(102f/255f, 102f/255f, 102f/255f);

			// star locked text
			UIComponent starLockText			= Game.instance.uiManager.createText(
				slot, "center", "center",
				djStage["starUnlockCount"].ToString(),
				Game.instance.uiManager.obelixProFontPrefab, 
				20,
				new Vector2(150, 40),
				new Vector2(64, -183)
				);
			// Shows the raw starUnlockCount from the data, not the number of stars still missing.
			starLockText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			starLockText.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
			starLockText.GetComponent<Text>().color = new Color(254f/255f, 195f/255f, 11f/255f);
			// darkn em some...
			starLockText.gameObject.name		= "star_lock_text";
			Game.instance.uiManager.darkenUI( starLockText );
		}
	}

	public override void onAdded(Controller controllerContext = null)
	{
		base.onAdded(controllerContext);

		// The as cast leaves _controller null for any other controller type, and the close and
		// pop-up paths then call into it.
		_controller = controllerContext as MainMenuController;
	}

	/// <summary>
	/// Does not remove the object right away: it clears _shown, starts an exit tween and tells the
	/// controller its destination. base.destroy runs later from onStageSelectHidden. With a chosen
	/// stage the panel drops to y = -750 in 0.5 s. Otherwise it returns to the entry start height
	/// above the screen in 1 s.
	/// </summary>
	public override void destroy()
	{
		_shown = false;

		if(_gotoStageID != null)
		{
			iTween.MoveTo(gameObject,
			              iTween.Hash(
				"y",				-(750f) /* shadow offset */,
				"easeType",			"easeOutQuint",
				"loopType",			"none",
				"time",				0.5f,
				"islocal",			true,
				"oncomplete",		"onStageSelectHidden"));

			_controller.onStageSelectGoingToHide("levelselect");
		}
		else
		{
			// tween off
			iTween.MoveTo(gameObject,
			              iTween.Hash(
				"y",				(Game.instance.uiManager.screenRect.height * 0.5f) + ( 750 /* height */ ),
				"easeType",			"easeOutQuint",
				"loopType",			"none",
				"time",				1.0f,
				"islocal",			true,
				"oncomplete",		"onStageSelectHidden"));

			_controller.onStageSelectGoingToHide("mainmenu");
		}

	}

	/// <summary>
	/// Exit-tween completion. With no oncompletetarget, iTween calls it on this object. Order
	/// matters: the listener goes first, then currentStageID (null on the main-menu path), then the
	/// hidden notice, then the stage press, and base.destroy comes last.
	/// </summary>
	private void onStageSelectHidden()
	{
		Game.instance.removeBackButtonListener( _onBackButtonPressed );
		_onBackButtonPressed = null;

		Game.instance.currentStageID = _gotoStageID;

		_controller.onStageSelectHidden();

		if(_gotoStageID != null)
		{
			_controller.onStageSlotPressed( _gotoStageID );
		}

		base.destroy();
	}

	/// <summary>
	/// Re-anchors the sparkles to the first card every frame so they follow it as it scrolls; z is
	/// reset because the world-position copy overwrites it.
	/// </summary>
	protected override void Update()
	{
		if(_ftueSparkles != null)
		{
			_ftueSparkles.transform.position = _botanyCard.transform.position;
			_ftueSparkles.transform.localPosition = new Vector3(_ftueSparkles.transform.localPosition.x, _ftueSparkles.transform.localPosition.y, -2);
		}
	}
}
