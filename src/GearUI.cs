/*
 * Builds and runs the in-puzzle heads-up display: key slots, a counting points label, a moves
 * label and three corner buttons, plus help, pause, info, trophy and win popups that all sit under
 * one shared popup root. initFromRoot must run first, after gameController is assigned, because it
 * creates every element and popup that the other methods later reach by field or by name path.
 * Each popup's show method grays the HUD, grays and pauses the stage and fades in one shared
 * shade. The matching hide method reverses those steps, and iTween completion callbacks then
 * unlock the back button or run a caller's continuation. Update drives the points count-up and
 * steps the win popup's sliding panels. Back presses go to listeners registered with Game: the
 * HUD's own handler at normal priority, and each open popup's handler at high priority.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using LitJson;

public class GearUI : UIComponent
{
    /// <summary>
    /// One top-bar key slot: a silhouette image and an emblem image placed at the same offset, with
    /// isEmpty recording whether a collected key has filled it yet. Slots fill from the lowest
    /// index upward, because both onKeyWasCollected and onKeyAtEmblem pick the first empty one.
    /// </summary>
    public class GearUIKey
    {
        public UIComponent silhoutte;
        public UIComponent keyEmblem;
        /// <summary>
        /// Set true when the slot is created and again by reset; set false only by onKeyAtEmblem
        /// when a flying key lands.
        /// </summary>
        public bool isEmpty;
    }

    /// <summary>
    /// Must be assigned before initFromRoot, which passes its asset-loaded callback to each HUD
    /// download and reads its puzzle data and Wuzzit camera while building the popups.
    /// </summary>
    public GameController gameController;

    /// <summary>
    /// Set by pause and unpause. While true, Update skips the base update and the points count-up,
    /// but the win slide timing, which comes before that check, keeps running.
    /// </summary>
    protected bool _paused = false;

    /// <summary>
    /// Seconds that one points count-up takes to go from its start value to its target, however
    /// large the difference is.
    /// </summary>
    private float _pointCountTime = 1.0f;

    /// <summary>
    /// Seconds the win slider rests on a panel before it moves on; _winSlideCount is the highest
    /// step number Update will advance to.
    /// </summary>
    private float _winSlideTime = 1.50f;
    private int _winSlideCount = 3;

    /// <summary>
    /// The parent passed to initFromRoot. This component's object and the popup root both hang
    /// under it, and help and popup grayscale are applied from it.
    /// </summary>
    private UIComponent _root;
    private UIComponent _topLeft;
    private UIComponent _topLeftBG;
    private UIComponent _topRightBG;
    private UIComponent _bottomLeft;
    private UIComponent _bottomLeftBG;

    private UIComponent _pointsText;
    private UIComponent _movesText;

    private UIComponent _pauseButton;
    private UIComponent _infoButton;
    private UIComponent _helpButton;

    /// <summary>
    /// Parent of the shade and of every popup. It is created under _root after this component's
    /// object, so as a later sibling it draws over the HUD.
    /// </summary>
    private UIComponent _popUpRoot;
    /// <summary>
    /// A single shade shared by all popups: each show fades it in to 0.4 alpha, and each hide fades
    /// it to 0 and deactivates it through its iTweenHandler.
    /// </summary>
    private UIComponent _popupShade;

    private UIComponent _helpPopUp;

    private PopUpFactory.PopUp _pausePopUp;
    private UIComponent _pausePuzzleName;
    private UIComponent _pauseMovesLabel;
    private UIComponent _pausePointsLabel;
    private PopUpFactory.PopUp _infoPopUp;
    private PopUpFactory.PopUp _winPopUp;

    private PopUpFactory.PopUp _trophyPopUp;

    /// <summary>
    /// One entry per key slot, in left-to-right order. It stays null when the level has no keys.
    /// </summary>
    private List<GearUIKey> _uiKeys = null;

    // Temp vars for flying key
    private UIComponent _flyingKey = null;

    /// <summary>
    /// Points count-up state: _currPoints is the value on the label, and it moves from _beginPoints
    /// toward _endPoints as _pointTick grows toward _pointCountTime.
    /// </summary>
    private int _currPoints = 0;
    private int _beginPoints = 0;
    private int _endPoints = 0;
    private float _pointTick = 0.0f;

    /// <summary>
    /// Win slider state: while _manageWinSlides is set and no move tween is running, Update adds to
    /// _winSlideTick and, once it passes _winSlideTime, advances _winSlideStep and moves
    /// _winSlideNode to the matching entry of _winSlideOffsets.
    /// </summary>
    private bool _manageWinSlides = false;
    private bool _winSlidesMoving = false;
    private float _winSlideTick = 0.0f;
    private int _winSlideStep = 0;
    private Vector2[] _winSlideOffsets = null;
    private UIComponent _winSlideNode = null;

    /// <summary>
    /// Trophies waiting to be shown. The head of the list is the one on screen; hideTrophyPopUp
    /// removes it before moving on to the next.
    /// </summary>
    private List<QuestManager.Quest> _queuedQuests = null;
    /// <summary>
    /// Runs once, when the trophy queue becomes empty, and is then cleared.
    /// </summary>
    private Utils.AnonFunction _onDoneViewingQuests = null;

    /// <summary>
    /// Continuation for the key currently in flight; onKeyAtEmblem calls it and clears it. Only one
    /// flight and one continuation are held at a time.
    /// </summary>
    private GameController.onItemDone _onEventDone = null;

    private Wuzzit.WuzzitInstance _celebratingWuzzit = null;

    /// <summary>
    /// HUD-level back handler, also run by the pause button, that opens the pause popup. It is set
    /// to null whenever it is unregistered, so the pause button's click then does nothing.
    /// </summary>
    private Utils.AnonFunction _backButtonListener = null;
    /// <summary>
    /// Registered at high priority only while the pause popup is open. A back press then leaves the
    /// puzzle instead of reopening pause.
    /// </summary>
    private Utils.AnonFunction _pausePopUpBackBtnListener = null;
    private Utils.AnonFunction _helpPopUpBackBtnListener = null;

    public UIComponent popUpRoot { get { return _popUpRoot; } }

    /// <summary>
    /// Creates the whole HUD under root. Order matters: _popUpRoot must exist before the build
    /// calls, and buildHelpPopUp must run before the others because it creates the shared shade
    /// that every popup shows and hides.
    /// </summary>
    public void initFromRoot(UIComponent root)
    {
        _root = root;
        // Moves this component's object under root, so the corner anchors created below on
        // this.gameObject sit inside the given hierarchy.
        this.gameObject.transform.SetParent(_root.transform);

        // Empty anchor for the top-left bar. Its background, and later the key slots and the
        // flying key, are registered as immediate children, so their sibling order can be reversed
        // and restored around popups.
        _topLeft = Game.instance.uiManager.createEmptyUIObject(this.gameObject, "left", "top", Vector2.zero, new Vector2(200, -44.75f));
        _topLeft.name = "top_left";

        _topLeftBG = Game.instance.uiManager.createImageFromDownload(_topLeft.gameObject,
                                                                    string.Empty,
                                                                    string.Empty, 
                                                                    "PuzzleUI/top_left_bar.png",
                                                                    new Rect(1, 1, 822, 179),
                                                                    new Vector2(412, 89.5f),
                                                                    new Vector2(0.50f, 0.50f),
                                                                    Vector2.zero,
                                                                    gameController.onPuzzleAssetLoaded);
        _topLeftBG.name = "bg";
        _topLeft.addAsImmediateChild(_topLeftBG, false);

        // Top right
        _topRightBG = Game.instance.uiManager.createImageFromDownload(this.gameObject,
                                                                    "right", 
                                                                    "top", 
                                                                    "PuzzleUI/top_right_bar.png",
                                                                    new Rect(1, 1, 800, 179),
                                                                    new Vector2(400, 89.5f),
                                                                    new Vector2(0.50f, 0.50f), 
                                                                    new Vector2(-200, -44.75f), 
                                                                    gameController.onPuzzleAssetLoaded);
        _topRightBG.name = "top_right";

        // Bottom left
        _bottomLeft = Game.instance.uiManager.createEmptyUIObject(this.gameObject, "left", "bottom", Vector2.zero, new Vector2(126, 52.6f));
        _bottomLeft.name = "bottom_left";

        _bottomLeftBG = Game.instance.uiManager.createImageFromDownload(_bottomLeft.gameObject,
                                                                     string.Empty,
                                                                     string.Empty, 
                                                                     "PuzzleUI/side_menu_BG.png",
                                                                     new Rect(0, 0, 630, 263),
                                                                     new Vector2(252.0f, 105.2f),
                                                                     new Vector2(0.50f, 0.50f),
                                                                     Vector2.zero,
                                                                     gameController.onPuzzleAssetLoaded);
        _bottomLeftBG.name = "bg";
        _bottomLeft.addAsImmediateChild(_bottomLeftBG, false);

        // Text labels
        _pointsText = Game.instance.uiManager.createText(_topRightBG.gameObject, string.Empty, string.Empty, "0", Game.instance.uiManager.obelixProFontPrefab, 25, new Vector2(150, 40), new Vector2(54, -10));
        _pointsText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _pointsText.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        _pointsText.GetComponent<Text>().color = new Color(254.0f / 255.0f, 195.0f / 255.0f, 11.0f / 255.0f);
        _pointsText.gameObject.name = "points_text";

        _movesText = Game.instance.uiManager.createText(_topRightBG.gameObject, string.Empty, string.Empty, "0", Game.instance.uiManager.obelixProFontPrefab, 25, new Vector2(50, 40), new Vector2(-128, -10));
        _movesText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _movesText.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        _movesText.GetComponent<Text>().color = new Color(254.0f / 255.0f, 195.0f / 255.0f, 11.0f / 255.0f);
        _movesText.gameObject.name = "moves_text";

        // Runs for both the device back button and the pause button. It does nothing while the
        // game controller holds its input lock; otherwise it looks up the stored best score and
        // best moves for this stage and level and opens the pause popup with them.
        _backButtonListener = delegate(Utils.AnonFunction self)
        {
            if (gameController.inputLock) return;
            gameController.showTapEffect(_pauseButton.transform.position);
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            // Get high score data for puzzle
            JsonData levelData = Game.instance.persistence.getData("level_data");
            // level_data is indexed first by the current stage ID; within a stage, each level's
            // entry is keyed by its ID after conversion for persistence.
            JsonData stageData = levelData[Game.instance.currentStageID];

            string levelKey = Game.instance.persistence.convertLevelIDForPersistence(Game.instance.currentLevelID);

            // A level with no stored entry shows zero for both bests. Stored values are read
            // through ToString and int.Parse, so each must print as a plain integer or the parse
            // throws.
            int bestScore = 0;
            int bestMoves = 0;
            if (Utils.doesJsonContainsKey(stageData, levelKey))
            {
                JsonData levelEntry = stageData[levelKey];

                bestScore = int.Parse(levelEntry["score"].ToString());
                bestMoves = int.Parse(levelEntry["moves"].ToString());
            }

            showPausePopUp(bestScore, bestMoves);
        };
        // Normal priority lets the high-priority listeners of open popups take back presses first.
        Game.instance.addBackButtonListener(_backButtonListener, Game.BackButtonPriority.Normal);

        // Buttons
        _pauseButton = Game.instance.uiManager.createButtonFromDownload(_bottomLeft.gameObject,
                                                                        string.Empty,
                                                                        string.Empty,
                                                                        "PuzzleUI/settings_BTN.png",
                                                                        new Rect(0, 0, 187, 187),
                                                                        new Vector2(74.8f, 74.8f),
                                                                        new Vector2(0.50f, 0.50f),
                                                                        new Vector2(-84.3f, 6.7f),
                                                                        gameController.onPuzzleAssetLoaded);
        _pauseButton.name = "pause_button";
        // Reads the field at click time instead of capturing the delegate, so once the listener is
        // removed and nulled the pause button stops opening the pause popup.
        _pauseButton.GetComponent<Button>().onClick.AddListener(delegate() { if (_backButtonListener != null) _backButtonListener(_backButtonListener); });
        _bottomLeft.addAsImmediateChild(_pauseButton, false);

        _infoButton = Game.instance.uiManager.createButtonFromDownload(_bottomLeft.gameObject,
                                                                        string.Empty,
                                                                        string.Empty,
                                                                        "PuzzleUI/star_menu_BTN.png",
                                                                        new Rect(0, 0, 187, 187),
                                                                        new Vector2(74.8f, 74.8f),
                                                                        new Vector2(0.50f, 0.50f),
                                                                        new Vector2(-6.6f, 6.7f),
                                                                        gameController.onPuzzleAssetLoaded);
        // Opens the info popup with the level's key count and its two star thresholds. The
        // thresholds are passed as strings because showInfoPopUp reads them back with int.Parse on
        // string values.
        _infoButton.GetComponent<Button>().onClick.AddListener(delegate()
        {
            if (gameController.inputLock) return;
            gameController.showTapEffect(_infoButton.transform.position);
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            showInfoPopUp(gameController.keyCountForPuzzle,
                          Utils.Hash("two_stars", gameController.levelData["starRates"]["twoStars"].ToString(), "three_stars", gameController.levelData["starRates"]["threeStars"].ToString()));
        });
        _infoButton.name = "info_button";
        _bottomLeft.addAsImmediateChild(_infoButton, false);

        _helpButton = Game.instance.uiManager.createButtonFromDownload(_bottomLeft.gameObject,
                                                                        string.Empty,
                                                                        string.Empty,
                                                                        "PuzzleUI/help_BTN.png",
                                                                        new Rect(0, 0, 187, 187),
                                                                        new Vector2(74.8f, 74.8f),
                                                                        new Vector2(0.50f, 0.50f),
                                                                        new Vector2(71.8f, 6.7f),
                                                                        gameController.onPuzzleAssetLoaded);
        _helpButton.name = "help_button";
        _helpButton.GetComponent<Button>().onClick.AddListener(delegate() 
        {
            if (gameController.inputLock) return;
            gameController.showTapEffect(_helpButton.transform.position);
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            showHelpPopUp();
        });
        _bottomLeft.addAsImmediateChild(_helpButton, false);

		// Created after the HUD corners, so as a later sibling under root it draws popups over
		// them.
		_popUpRoot = Game.instance.uiManager.createEmptyUIObject(_root.gameObject, string.Empty, string.Empty, Vector2.zero, Vector2.zero);
		_popUpRoot.name = "popup_root";

        // Build the popup stuff
        buildHelpPopUp();
        buildPausePopUp();
        buildInfoPopUp();
        buildWinPopUp();
        buildTrophyPopUp();
    }

    /// <summary>
    /// Tears down this UI: unregisters the HUD back handler, then destroys the two labels, the
    /// shade, the help, pause and info popups and the celebrating Wuzzit object, setting each field
    /// to null.
    /// </summary>
    public void cleanup()
    {
        // The main back listener goes with this UI, so no back press can reach it once torn down.
        Game.instance.removeBackButtonListener(_backButtonListener);
        _backButtonListener = null;

        // Destroy text
        GameObject.Destroy(_movesText.gameObject);
        _movesText = null;

        GameObject.Destroy(_pointsText.gameObject);
        _pointsText = null;

        // Destroy popups
        GameObject.Destroy(_popupShade.gameObject);
        _popupShade = null;

        // Helpers
        GameObject.Destroy(_helpPopUp.gameObject);
        _helpPopUp = null;

        // Pause Popup
        GameObject.Destroy(_pausePopUp.ui.gameObject);
        _pausePopUp = null;

        // Info Popup
        GameObject.Destroy(_infoPopUp.ui.gameObject);
        _infoPopUp = null;

        GameObject.Destroy(_celebratingWuzzit.obj);
        _celebratingWuzzit = null;
    }

	/// <summary>
	/// Besides setting _paused, freezes a key that is mid-flight, so on unpause it continues from
	/// the same point.
	/// </summary>
	public void pause() 
	{ 
		_paused = true; 
		
		if (_flyingKey != null)
			iTween.Pause(_flyingKey.gameObject);
	}

	/// <summary>
	/// Resumes the flying key's tween, if one is running, and lets Update run the base update and
	/// the count-up again.
	/// </summary>
	public void unpause() 
	{ 
		_paused = false; 

		if (_flyingKey != null)
			iTween.Resume(_flyingKey.gameObject);
	}

    /// <summary>
    /// Returns the HUD to its starting state for a replay: every key slot empty with its emblem
    /// hidden, points shown as 0 with no count-up, and moves shown as 0. It walks _uiKeys, so
    /// setupFromLevel must already have created the slots.
    /// </summary>
    public void reset()
    {
        // Lower key state
		for (int i = 0; i < _uiKeys.Count; i++)
        {
            _uiKeys[i].isEmpty = true;
			_uiKeys[i].keyEmblem.GetComponent<Image>().enabled = false;
        }

        // Points
        updatePointsImmediate(0);

        // Moves
        updateMoves(0);
    }

    /// <summary>
    /// Grays the points and moves labels only when the top-right bar is inactive in its own right;
    /// when the bar is active, nothing changes here.
    /// </summary>
    public void onInitialGrayState()
    {
        if (!_topRightBG.gameObject.activeSelf)
        {
            _pointsText.makeGrayScale(false);
            _movesText.makeGrayScale(false);
        }
    }

    #region Help PopUp
    /// <summary>
    /// Creates the shared shade and the help popup. The shade is deactivated right away, while the
    /// help image is deactivated from its own download callback.
    /// </summary>
    private void buildHelpPopUp()
    {
        // Shade
        _popupShade = Game.instance.uiManager.createScreenShade(_popUpRoot.gameObject);
        _popupShade.gameObject.SetActive(false);
        // The shade gets an iTweenHandler so the hide methods can deactivate it when its fade-out
        // completes.
        _popupShade.gameObject.AddComponent(typeof(iTweenHandler));

        // BG
        _helpPopUp = Game.instance.uiManager.createImageFromDownload(_popUpRoot.gameObject, 
                                                                string.Empty,
                                                                string.Empty,
								                                "PuzzleUI/WT_BG2.0_help.png",
                                                                new Rect (0, 0, 1055, 1465), 
                                                                new Vector2(422.0f, 586.0f),
                                                                new Vector2(0.50f, 0.50f),
                                                                Vector2.zero, 
                                                                delegate(GameObject assetObj) { assetObj.SetActive(false); });
        _helpPopUp.name = "help_popup";
        _helpPopUp.gameObject.AddComponent(typeof(iTweenHandler));

        // Close button
        UIComponent closeBtn = null;
        closeBtn = Game.instance.uiManager.createButtonFromDownload(_helpPopUp.gameObject,
                                                                    string.Empty, 
                                                                    string.Empty,
														            "Common/popup_btn_close.png",
                                                                    new Rect(0, 0, 131, 132), 
                                                                    new Vector2(65.50f, 66.0f),
                                                                    new Vector2(0.50f, 0.50f), 
                                                                    new Vector2(176, 256), 
                                                                    null);
        closeBtn.name = "close_button";
        // The close button reaches hideHelpPopUp just as a back press does, adding a tap effect
        // and a cancel sound.
        closeBtn.GetComponent<Button>().onClick.AddListener (delegate() 
        {
            gameController.showTapEffect(closeBtn.transform.position);
            Game.instance.soundManager.playSound("Sounds/cancel_1.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            hideHelpPopUp();
        });
    }

    /// <summary>
    /// Opens the help image. Unlike the other popups it grays all of _root directly and reverses
    /// the corner nodes itself, instead of going through setGrayscaleBelowPopUp. The back button
    /// stays locked until the image's fade-in completes.
    /// </summary>
    public void showHelpPopUp()
    {
        // Registered at high priority, so a back press closes help rather than reaching the HUD
        // handler that opens pause.
        _helpPopUpBackBtnListener = delegate(Utils.AnonFunction self)
        {
            hideHelpPopUp();
        };
        Game.instance.addBackButtonListener(_helpPopUpBackBtnListener, Game.BackButtonPriority.High);
        Game.instance.backButtonLocked = true;

        _root.makeGrayScale(true);
        gameController.changeStageGrayState(true);
        gameController.setPauseState(true);
        _topLeft.reverseMyImmediateChildrenOrder();
        _bottomLeft.reverseMyImmediateChildrenOrder();

        _popupShade.gameObject.SetActive(true);
        _helpPopUp.gameObject.SetActive(true);

        // Set up our initial values
        _popupShade.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        _helpPopUp.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        _helpPopUp.transform.localScale = new Vector3(0.10f, 0.10f, 1.0f);

        iTweenHandler handler = _helpPopUp.GetComponent<iTweenHandler>();
        // iTween sends onFadeDone to the handler when the image's fade ends; this callback only
        // lifts the back-button lock.
        handler.fadeDoneCallback = delegate (GameObject tweenObject)
        {
            Game.instance.backButtonLocked = false;
        };

        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.40f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));
        iTween.FadeTo(_helpPopUp.gameObject, iTween.Hash("alpha", 1.0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", handler.gameObject, "oncomplete", "onFadeDone"));
        iTween.ScaleTo(_helpPopUp.gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));
    }

    /// <summary>
    /// Reverses showHelpPopUp. The back button is locked for the 0.5 second fade-out. When the help
    /// image's fade ends, its back listener is removed, the lock is lifted and the image is
    /// deactivated, while the shade deactivates when its own fade ends.
    /// </summary>
    public void hideHelpPopUp()
    {
        _root.revertGrayScale(true);
        gameController.changeStageGrayState(false);
        gameController.setPauseState(false);
        _topLeft.restoreImmediateChildrenOrder();
        _bottomLeft.restoreImmediateChildrenOrder();

        // The shade's fade-done callback is replaced on every hide, so it always deactivates the
        // shade, whichever popup set it before.
        iTweenHandler shadeHandler = _popupShade.gameObject.GetComponent<iTweenHandler>();
        shadeHandler.fadeDoneCallback = delegate(GameObject tweenObject) { tweenObject.SetActive(false); };

        Game.instance.backButtonLocked = true;
        iTweenHandler helpHandler = _helpPopUp.gameObject.GetComponent<iTweenHandler>();
        // This replaces the unlock-only callback that showHelpPopUp set on the same handler.
        helpHandler.fadeDoneCallback = delegate(GameObject tweenObject)
        {
            Game.instance.removeBackButtonListener(_helpPopUpBackBtnListener);
            _helpPopUpBackBtnListener = null;

            Game.instance.backButtonLocked = false;

            tweenObject.SetActive(false);
        };

        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.00f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", _popupShade.gameObject, "oncomplete", "onFadeDone"));
        iTween.FadeTo(_helpPopUp.gameObject, iTween.Hash("alpha", 0.00f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", _helpPopUp.gameObject, "oncomplete", "onFadeDone"));
        iTween.ScaleTo(_helpPopUp.gameObject, iTween.Hash("x", 0.10f, "y", 0.10f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));
    }
    #endregion

    #region Trophy PopUp
    /// <summary>
    /// Builds the trophy popup once and leaves it hidden: a divider, a starburst, an OK button, and
    /// the title and "Trophy Earned!" labels. The trophy image itself is added per trophy by
    /// showTrophy.
    /// </summary>
    private void buildTrophyPopUp()
    {
        _trophyPopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(310, "trophy_popup", _popUpRoot.gameObject, string.Empty, string.Empty, new Vector2(0.5f, 0.5f), Vector2.zero);
        // Both the corner close button and the OK button lead to hideTrophyPopUp, which advances
        // the queue.
        _trophyPopUp.addCloseButton(delegate() 
        {
            gameController.showTapEffect(_trophyPopUp.closeButton.transform.position);
            hideTrophyPopUp();
        });

        UIComponent divider = Game.instance.uiManager.createImageFromDownload(_trophyPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -88.0f), null);
        divider.name = "base_divider";

        UIComponent bg = Game.instance.uiManager.createImageFromDownload(_trophyPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/results_starburst.png", new Rect(0, 0, 954, 946), new Vector2(477, 473), new Vector2(0.50f, 0.50f), new Vector2(0, 160.0f), null);
        // The starburst needs an iTweenHandler so that its rotate-done callback can restart the
        // spin.
        bg.gameObject.AddComponent(typeof(iTweenHandler));
        bg.name = "starburst";

        UIComponent okBtn = Game.instance.uiManager.createButtonFromDownload(_trophyPopUp.ui.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, -187), null);
        okBtn.name = "ok_button";
        okBtn.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
        okBtn.GetComponent<Button>().onClick.AddListener(delegate() { hideTrophyPopUp(); });

        UIComponent okLabel = Game.instance.uiManager.createImageFromDownload(okBtn.gameObject, string.Empty, string.Empty, "Settings/settings_oktext.png", new Rect(0, 0, 160, 119), new Vector2(80, 59.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 9.0f), null);
        okLabel.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
        okLabel.name = "label";

        UIComponent questTitle = Game.instance.uiManager.createText(_trophyPopUp.ui.gameObject, string.Empty, string.Empty, "Quest Title Here", Game.instance.uiManager.obelixProFontPrefab, 25, new Vector2(400, 60), new Vector2(0, -42.0f));
        questTitle.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        questTitle.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        questTitle.name = "quest_title";
        questTitle.GetComponent<Text>().color = new Color(57.0f / 255.0f, 60.0f / 255.0f, 49.0f / 255.0f);

        // Trophy earned text
        UIManager.ShadowedText trophyEarned = Game.instance.uiManager.createShadowedText("trophy_earned_text", _trophyPopUp.ui.gameObject, string.Empty, string.Empty, "Trophy Earned!", Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(400, 50), new Vector2(0, 34.0f));
        trophyEarned.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        trophyEarned.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        trophyEarned.text.GetComponent<Text>().color = new Color(239.0f / 255.0f, 239.0f / 255.0f, 206.0f / 255.0f);

        trophyEarned.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        trophyEarned.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;

        _trophyPopUp.ui.gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds a trophy without showing anything; showAllTrophies later starts showing the queue from
    /// its head.
    /// </summary>
    public void queueUpTrophy(QuestManager.Quest quest)
    {
        if (_queuedQuests == null)
            _queuedQuests = new List<QuestManager.Quest>();

        _queuedQuests.Add(quest);
    }

    /// <summary>
    /// Shows queued trophies one at a time and calls onDone after the last one is dismissed. With a
    /// null or empty queue, onDone runs at once and is cleared.
    /// </summary>
    public void showAllTrophies(Utils.AnonFunction onDone)
    {
        _onDoneViewingQuests = onDone;

        if (_queuedQuests != null && _queuedQuests.Count > 0)
            showTrophy(_queuedQuests[0], false);
        else
        {
            if (_onDoneViewingQuests != null)
                _onDoneViewingQuests(_onDoneViewingQuests);
            _onDoneViewingQuests = null;
        }
    }

    /// <summary>
    /// Adds the trophy, and shows it only if it is the only entry. If one is already on screen, the
    /// new one waits until hideTrophyPopUp reaches it. For example, after two calls in a row, the
    /// first shows and the second only queues, leaving a count of 2.
    /// </summary>
    public void showTrophy(QuestManager.Quest quest)
    {
        if (_queuedQuests == null)
            _queuedQuests = new List<QuestManager.Quest>();

        _queuedQuests.Add(quest);
        if (_queuedQuests.Count > 1)
            return;

        showTrophy(quest, false);
    }

    /// <summary>
    /// fromQueue is true when hideTrophyPopUp chains to the next trophy. The HUD is then still gray
    /// and the stage still paused, so those steps are skipped, which keeps the grayscale and
    /// child-order reversal paired with the single revert done when the queue empties.
    /// </summary>
    private void showTrophy(QuestManager.Quest quest, bool fromQueue)
    {
		if (!fromQueue)
		{
			setGrayscaleBelowPopUp(_trophyPopUp.ui, true);
			gameController.changeStageGrayState(true);
			gameController.setPauseState(true);
		}

        // Active before the lookups: GameObject.Find sees active objects only.
        _trophyPopUp.ui.gameObject.SetActive(true);
        // Swap new image
        GameObject oldTrophyImage = GameObject.Find(_trophyPopUp.ui.absoluteNamePath + "/trophy_img");
        if (oldTrophyImage != null)
            GameObject.Destroy(oldTrophyImage);

        // assetSize in the quest data is a two-element array of width and height. The image is
        // drawn at half its pixel size; for example, a 300 by 200 asset shows at 150 by 100.
        Vector2 assetSize = new Vector2(float.Parse(quest.data["assetSize"][0].ToString()), float.Parse(quest.data["assetSize"][1].ToString()));
        UIComponent trophyIMG = Game.instance.uiManager.createImageFromDownload(_trophyPopUp.ui.gameObject, string.Empty, string.Empty, quest.data["assetPath"].ToString(), new Rect(0, 0, assetSize.x, assetSize.y), new Vector2(assetSize.x * 0.50f, assetSize.y * 0.50f), new Vector2(0.50f, 0.50f), new Vector2(0, 154), null);
        trophyIMG.name = "trophy_img";

        // The title label is reused for each trophy; only its text changes, taken from the quest's
        // name.
        UIComponent questTitle = GameObject.Find(_trophyPopUp.ui.absoluteNamePath + "/quest_title").GetComponent<UIComponent>();
        if (questTitle != null)
            questTitle.GetComponent<Text>().text = quest.data["name"].ToString();

        // Later siblings draw on top in Unity UI, so this keeps the close button above the trophy
        // image that was just added.
        _trophyPopUp.closeButton.transform.SetAsLastSibling();

        // Starburst
        UIComponent starburst = GameObject.Find(_trophyPopUp.ui.absoluteNamePath + "/starburst").GetComponent<UIComponent>();
        // Spins the starburst from 1 to 359 degrees over 10 seconds. Its rotate-done callback then
        // calls the same delegate again, which it receives as self, so the spin repeats each time
        // a turn completes.
        Utils.AnonFunction animateStarburst = delegate(Utils.AnonFunction self)
        {
            starburst.gameObject.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 1.0f);
            starburst.GetComponent<iTweenHandler>().rotateDoneCallback = delegate(GameObject tweenObject) { self(self); };
            iTween.RotateTo(starburst.gameObject, iTween.Hash("rotation", new Vector3(0.0f, 0.0f, 359.0f), "easeType", "linear", "loopType", "none", "islocal", true, "time", 10.0f, "oncompletetarget", starburst.gameObject, "oncomplete", "onRotateDone"));
        };
        animateStarburst(animateStarburst);

        // Dim popup shade to draw more focus to popup
        _popupShade.gameObject.SetActive(true);

        // The shade starts from alpha 0 so the 0.5 second fade-in to 0.4 looks the same whatever
        // state an earlier hide left it in.
        _popupShade.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.40f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));

        _trophyPopUp.ui.gameObject.SetActive(true);
        // The popup opens from scale 0.1 while fadeUI takes it from alpha 0 to 1, both over 0.5
        // seconds.
        _trophyPopUp.ui.transform.localScale = new Vector3(0.10f, 0.10f, 1.0f);
        iTween.ScaleTo(_trophyPopUp.ui.gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));
        Game.instance.uiManager.fadeUI(_trophyPopUp.ui, 0.5f, 0.0f, 1.0f, delegate(GameObject tweenObject) { });
        Game.instance.soundManager.playSound("Sounds/slot_machine_win_22.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "trophy_show");
    }

    /// <summary>
    /// Dismisses the trophy on screen. The queue's head is removed first. If nothing remains,
    /// grayscale and pause are lifted right away, and when the fade-out ends the popup is
    /// deactivated and the done callback runs. If trophies remain, the fade-out callback shows the
    /// next one with fromQueue true.
    /// </summary>
    public void hideTrophyPopUp()
    {
        // Make sure we remove the currently queued quests
        _queuedQuests.RemoveAt(0);
        
        if (_queuedQuests.Count == 0)
		{
			setGrayscaleBelowPopUp(_trophyPopUp.ui, false);
			gameController.changeStageGrayState(false);
			gameController.setPauseState(false);
		}

        // The shade fades out and deactivates even when another trophy follows; showTrophy
        // reactivates it and fades it in again.
        iTweenHandler handler = _popupShade.gameObject.GetComponent<iTweenHandler>();
        handler.fadeDoneCallback = delegate(GameObject tweenObject) { tweenObject.SetActive(false); };

        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.00f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", _popupShade.gameObject, "oncomplete", "onFadeDone"));
        iTween.ScaleTo(_trophyPopUp.ui.gameObject, iTween.Hash("x", 0.10f, "y", 0.10f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));
		Game.instance.uiManager.fadeUI(_trophyPopUp.ui, 0.5f, 1.0f, 0.0f, delegate(GameObject tweenObject) 
        { 
            if (_queuedQuests.Count == 0)
            {
                _trophyPopUp.ui.gameObject.SetActive(false);
                if (_onDoneViewingQuests != null)
                    _onDoneViewingQuests(_onDoneViewingQuests);
                _onDoneViewingQuests = null;
            }
            else
                showTrophy(_queuedQuests[0], true);
        });
    }
    #endregion

    #region Pause PopUp
    /// <summary>
    /// Builds the pause popup once and leaves it hidden: a stats plate, dividers, continue, replay,
    /// exit and next buttons, and labels for the puzzle name and the best moves and points.
    /// showPausePopUp fills in those labels.
    /// </summary>
    private void buildPausePopUp()
    {
        _pausePopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(310, "pause_popup", _popUpRoot.gameObject, string.Empty, string.Empty, new Vector2(0.5f, 0.5f), Vector2.zero);

        UIComponent infoPlate = Game.instance.uiManager.createImageFromDownload(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "Settings/settings_score_moves.png", new Rect (0, 0, 677, 222), new Vector2(338.5f, 111), new Vector2(0.50f, 0.50f), new Vector2(0, 64), null);
        infoPlate.name = "info_plate";

        UIComponent divider = Game.instance.uiManager.createImageFromDownload(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 10.0f), null);
        divider.name = "base_divider";

        UIComponent faded_divider = Game.instance.uiManager.createImageFromDownload(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider_faded.png", new Rect(0, 0, 643, 8), new Vector2(321.5f, 4), new Vector2(0.50f, 0.50f), new Vector2(0, 135.0f), null);
        faded_divider.name = "faded_divider";

        UIComponent pauseContinueBtn = Game.instance.uiManager.createButtonFromDownload(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, -98), null);
        pauseContinueBtn.name = "continue_button";
        pauseContinueBtn.GetComponent<Button>().onClick.AddListener(delegate() 
        {
            gameController.showTapEffect(pauseContinueBtn.transform.position);
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            hidePausePopUp();
        });

        UIComponent pauseContinueLabel = Game.instance.uiManager.createImageFromDownload(pauseContinueBtn.gameObject, string.Empty, string.Empty, "Settings/settings_continuetext.png", new Rect(0, 0, 426, 112), new Vector2(213, 56), new Vector2(0.5f, 0.5f), new Vector2(0, 9), null);
        pauseContinueLabel.gameObject.AddComponent(typeof(IgnoreMouseClicks));
        pauseContinueLabel.name = "label";

        // Buttons
        UIComponent buttonReplay = Game.instance.uiManager.createButtonFromDownload(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/btn_replay.png", new Rect(0, 0, 226, 226), new Vector2(101.7f, 101.7f), new Vector2(0.50f, 0.50f), new Vector2(-138.0f, -199.0f), null);
        buttonReplay.name = "replay_button";
        buttonReplay.GetComponent<Button>().onClick.AddListener(delegate()
        {
            gameController.showTapEffect(buttonReplay.transform.position);
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            // The controller is reset before the popup hides, so the stage is already back at its
            // start when it is ungrayed and unpaused.
            gameController.reset();

            hidePausePopUp();
        });

        UIComponent exitButton = Game.instance.uiManager.createButtonFromDownload(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/btn_exit.png", new Rect(0, 0, 226, 226), new Vector2(101.7f, 101.7f), new Vector2(0.50f, 0.50f), new Vector2(0, -199.0f), null);
        exitButton.GetComponent<Button>().onClick.AddListener(delegate()
        {
            // Both the pause popup's handler and the HUD handler are removed before leaving, so
            // neither can run once the puzzle has exited.
            Game.instance.removeBackButtonListener(_pausePopUpBackBtnListener);
            Game.instance.removeBackButtonListener(_backButtonListener);
            _pausePopUpBackBtnListener = _backButtonListener = null;

            gameController.showTapEffect(exitButton.transform.position);
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            // Check to see if we're in a puzzle. If so we want to see if we
            // finished it or not and track that accordingly
            if (!gameController.puzzleCompleted)
                gameController.trackUnfinishedPuzzle();

            gameController.exit();
        });
        exitButton.name = "exit_button";

        UIComponent nextButton = Game.instance.uiManager.createButtonFromDownload(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/btn_next.png", new Rect(0, 0, 290, 290), new Vector2(101.5f, 101.5f), new Vector2(0.50f, 0.50f), new Vector2(135.0f, -199.0f), null);
        nextButton.GetComponent<Button>().onClick.AddListener(delegate()
        {
            gameController.showTapEffect(nextButton.transform.position);
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            // Check to see if we're in a puzzle. If so we want to see if we
            // finished it or not and track that accordingly
            if (!gameController.puzzleCompleted)
                gameController.trackUnfinishedPuzzle();

            // Moving to the next puzzle waits until the popup has faded out and been deactivated,
            // since it is passed as the hide continuation.
            Utils.AnonFunction onHideDone = delegate(Utils.AnonFunction self)
            {
                gameController.gotoNextPuzzleFromPause();
            };
            hidePausePopUp(onHideDone);
        });
        nextButton.name = "next_button";

        _pausePuzzleName = Game.instance.uiManager.createText(_pausePopUp.ui.gameObject, string.Empty, string.Empty, string.Empty, Game.instance.uiManager.obelixProFontPrefab, 30, new Vector2(400, 80), new Vector2(17, 190));
        _pausePuzzleName.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _pausePuzzleName.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        _pausePuzzleName.name = "pause_puzzle_name";

        // The "1" and "1,000" placeholders are overwritten each time showPausePopUp runs.
        _pauseMovesLabel = Game.instance.uiManager.createText(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "1", Game.instance.uiManager.obelixProFontPrefab, 25, new Vector2(100, 40), new Vector2(112, 38));
        _pauseMovesLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _pauseMovesLabel.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        _pauseMovesLabel.name = "pause_moves_label";
        _pauseMovesLabel.GetComponent<Text>().color = new Color(254.0f / 255.0f, 195.0f / 255.0f, 11.0f / 255.0f);

        _pausePointsLabel = Game.instance.uiManager.createText(_pausePopUp.ui.gameObject, string.Empty, string.Empty, "1,000", Game.instance.uiManager.obelixProFontPrefab, 25, new Vector2(150, 40), new Vector2(-61, 38));
        _pausePointsLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _pausePointsLabel.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        _pausePointsLabel.name = "pause_points_label";
        _pausePointsLabel.GetComponent<Text>().color = new Color(254.0f / 255.0f, 195.0f / 255.0f, 11.0f / 255.0f);

        _pausePopUp.ui.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the pause popup with the given best score and best moves. It registers a high-priority
    /// back handler that leaves the puzzle, and keeps the back button locked until the scale-in
    /// completes.
    /// </summary>
    public void showPausePopUp(int bestScore, int bestMoves)
    {
        _pausePopUpBackBtnListener = delegate(Utils.AnonFunction self) 
        {
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            Game.instance.removeBackButtonListener(_pausePopUpBackBtnListener);
            Game.instance.removeBackButtonListener(_backButtonListener);
            _pausePopUpBackBtnListener = _backButtonListener = null;

            // Check to see if we're in a puzzle. If so we want to see if we
            // finished it or not and track that accordingly
            if (!gameController.puzzleCompleted)
                gameController.trackUnfinishedPuzzle();

            gameController.exit();
        };
        Game.instance.addBackButtonListener(_pausePopUpBackBtnListener, Game.BackButtonPriority.High);
        Game.instance.backButtonLocked = true;

        setGrayscaleBelowPopUp(_pausePopUp.ui, true);
        gameController.changeStageGrayState(true);
        gameController.setPauseState(true);

        _popupShade.gameObject.SetActive(true);

        _popupShade.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.40f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));

        // The handler is added on the first show and reused afterward; each show replaces its
        // scale-done callback.
        iTweenHandler handler = _pausePopUp.ui.GetComponent<iTweenHandler>();
        if (handler == null)
            handler = _pausePopUp.ui.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
        handler.scaleDoneCallback = delegate (GameObject tweenObject) 
        {
            Game.instance.backButtonLocked = false;
        };

        _pausePopUp.ui.gameObject.SetActive(true);
        _pausePopUp.ui.transform.localScale = new Vector3(0.10f, 0.10f, 1.0f);
        // iTween sends onScaleDone to the handler when the 0.5 second scale-in ends, which lifts
        // the back-button lock set above.
        iTween.ScaleTo(_pausePopUp.ui.gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", handler.gameObject, "oncomplete", "onScaleDone"));
        Game.instance.uiManager.fadeUI(_pausePopUp.ui, 0.5f, 0.0f, 1.0f, delegate(GameObject tweenObject) { });

        // Set up Puzzle info
        JsonData gearData = gameController.puzzleData;
        // The level ID is stored as a zero-based number string, so it is shown one higher; for
        // example, level "4" reads "Puzzle 5" under the stage name.
        _pausePuzzleName.GetComponent<Text>().text = gearData["stageName"].ToString() + "\nPuzzle " + ((int.Parse(Game.instance.currentLevelID))+1).ToString();

        // The n0 format groups digits and drops decimals; for example, 12345 shows as "12,345"
        // under a culture that groups with commas.
        _pausePointsLabel.GetComponent<Text>().text = string.Format("{0:n0}", bestScore);
        _pauseMovesLabel.GetComponent<Text>().text = string.Format("{0:n0}", bestMoves);

        // Handle First Time Flow
        System.Collections.Hashtable userData = Game.instance.persistence.getDataAsHashtable("player_data");
        // needsFTUE must be stored as a string that bool.Parse accepts, such as "True" or "False".
        bool isFTUEGameMode = bool.Parse(userData["needsFTUE"].ToString());

        UIComponent nextButton = GameObject.Find(_pausePopUp.ui.absoluteNamePath + "/next_button").GetComponent<UIComponent>();
        // In first-time mode the next button is disabled and its image is dimmed to 30 percent
        // brightness; otherwise it is enabled and shown at full color.
        nextButton.GetComponent<Button>().enabled = !isFTUEGameMode;
        nextButton.GetComponent<Image>().color = new Color(isFTUEGameMode ? 0.3f : 1.0f, isFTUEGameMode ? 0.3f : 1.0f, isFTUEGameMode ? 0.3f : 1.0f, 1.0f);
    }

    /// <summary>
    /// Reverses showPausePopUp. The back button stays locked until the scale-out completes, and at
    /// that point the pause back listener is removed. onHideDone runs when the fade-out ends, after
    /// the popup is deactivated.
    /// </summary>
    public void hidePausePopUp(Utils.AnonFunction onHideDone = null)
    {
        setGrayscaleBelowPopUp(_pausePopUp.ui, false);
        gameController.changeStageGrayState(false);
        gameController.setPauseState(false);

        iTweenHandler shadeHandler = _popupShade.gameObject.GetComponent<iTweenHandler>();
        // The shade's fade-done callback is reset here so it deactivates the shade, whichever
        // popup last set it.
        shadeHandler.fadeDoneCallback = delegate(GameObject tweenObject) { tweenObject.SetActive(false); };
        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.00f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", _popupShade.gameObject, "oncomplete", "onFadeDone"));

        Game.instance.backButtonLocked = true;

        iTweenHandler scaleHandler = _pausePopUp.ui.gameObject.GetComponent<iTweenHandler>();
        // This replaces the unlock-only callback set by showPausePopUp, adding removal of the
        // pause back listener.
        scaleHandler.scaleDoneCallback = delegate(GameObject tweenObject) 
        {
            Game.instance.backButtonLocked = false;
            Game.instance.removeBackButtonListener(_pausePopUpBackBtnListener);
            _pausePopUpBackBtnListener = null;
        };
        iTween.ScaleTo(_pausePopUp.ui.gameObject, iTween.Hash("x", 0.1f, "y", 0.1f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", scaleHandler.gameObject, "oncomplete", "onScaleDone"));

        Game.instance.uiManager.fadeUI(_pausePopUp.ui, 0.5f, 1.0f, 0.0f, delegate(GameObject tweenObject) 
        { 
            _pausePopUp.ui.gameObject.SetActive(false);

            if (onHideDone != null)
                onHideDone(onHideDone);
        });
    }
    #endregion

    #region Info PopUp
    /// <summary>
    /// Builds the info popup once and leaves it hidden. The puzzle label is set now and again on
    /// each show, while the key row and the item columns are rebuilt on every show.
    /// </summary>
    private void buildInfoPopUp()
    {
        _infoPopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(380, "info_popup", _popUpRoot.gameObject, string.Empty, string.Empty, new Vector2(0.5f, 0.5f), Vector2.zero);

        UIComponent divider = Game.instance.uiManager.createImageFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 19), null);
        divider.name = "base_divider";

        UIComponent divider2 = Game.instance.uiManager.createImageFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -110), null);
        divider2.name = "base_divider_two";

        UIComponent okBtn = Game.instance.uiManager.createButtonFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, -222), null);
        okBtn.name = "ok_button";

        UIComponent okLabel = Game.instance.uiManager.createImageFromDownload(okBtn.gameObject, string.Empty, string.Empty, "Settings/settings_oktext.png", new Rect(0, 0, 160, 119), new Vector2(80, 59.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 9), null);
        okLabel.name = "label";

        // Get Puzzle info
        JsonData gearData = gameController.puzzleData;
        UIComponent infoPuzzleLabel = Game.instance.uiManager.createText(_infoPopUp.ui.gameObject, string.Empty, string.Empty, gearData["stageName"].ToString() + "\nPuzzle " + ((int.Parse(Game.instance.currentLevelID))+1).ToString(), Game.instance.uiManager.obelixProFontPrefab, 28, new Vector2(400, 80), new Vector2(-3, 235));
        infoPuzzleLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        infoPuzzleLabel.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        infoPuzzleLabel.name = "info_puzzle_label";

        UIComponent infoExplanation = Game.instance.uiManager.createText(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "Tap & turn the small gears to move the keys to the pointer", Game.instance.uiManager.obelixProFontPrefab, 25, new Vector2(400, 80), new Vector2(-3, -76));
        infoExplanation.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        infoExplanation.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        infoExplanation.name = "info_explanation";

        // Items in puzzle
        UIComponent infoStats = Game.instance.uiManager.createImageFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/info_statsbase.png", new Rect(0, 0, 673, 220), new Vector2(336.5f, 110), new Vector2(0.50f, 0.50f), new Vector2(0, -72), null);
        infoStats.name = "info_stats";
        // The stats background starts hidden; showInfoPopUp enables it only when the level has
        // items to list.
        infoStats.GetComponent<Image>().enabled = false;

        UIComponent fadedDividerOne = Game.instance.uiManager.createImageFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider_faded.png", new Rect(0, 0, 643, 8), new Vector2(321.5f, 4), new Vector2(0.50f, 0.50f), new Vector2(0, 60), null);
        fadedDividerOne.name = "faded_divider_one";

        UIComponent fadedDividerTwo = Game.instance.uiManager.createImageFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider_faded.png", new Rect(0, 0, 643, 8), new Vector2(321.5f, 4), new Vector2(0.50f, 0.50f), new Vector2(0, 129), null);
        fadedDividerTwo.name = "faded_divider_two";

        // Star nodes
        int[]      starCounts = new int[3] { 1, 2, 3 };
        Vector2[]  positions  = new Vector2[3] { new Vector2(88.0f, 159.0f), new Vector2(60.0f, 93.0f), new Vector2(31.0f, 23.0f) };

        for (int i = 0; i < 3; i++)
        {
            UIComponent node = Game.instance.uiManager.createEmptyUIObject(_infoPopUp.ui.gameObject, string.Empty, string.Empty, Vector2.zero, positions[i]);
            node.name = "star_node_" + i.ToString();

            for (int j = 0; j < starCounts[i]; j++)
            {
                Vector2 offset = new Vector2(57.5f * j, 0.0f);

                UIComponent star = Game.instance.uiManager.createImageFromDownload(node.gameObject, string.Empty, string.Empty, "PuzzleUI/popup_star.png", new Rect(0, 0, 115, 116), new Vector2(57.5f, 58), new Vector2(0.50f, 0.50f), offset, null);
                star.name = "star_" + j.ToString();
            }
        }

        UIComponent eq1 = Game.instance.uiManager.createImageFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/popup_equal.png", new Rect(0, 0, 37, 34), new Vector2(18.5f, 17.0f), new Vector2(0.5f, 0.5f), new Vector2(-23, 160), null);
        eq1.name = "equal_one";

        UIComponent eq2 = Game.instance.uiManager.createImageFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/popup_equal.png", new Rect(0, 0, 37, 34), new Vector2(18.5f, 17.0f), new Vector2(0.5f, 0.5f), new Vector2(-23, 92), null);
        eq2.name = "equal_two";

        UIComponent eq3 = Game.instance.uiManager.createImageFromDownload(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/popup_equal.png", new Rect(0, 0, 37, 34), new Vector2(18.5f, 17.0f), new Vector2(0.5f, 0.5f), new Vector2(-23, 23), null);
        eq3.name = "equal_three";

        // These default texts are replaced on every show with the level's real thresholds.
        UIComponent twoStarText = Game.instance.uiManager.createText(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "3 moves\nor fewer", Game.instance.uiManager.obelixProFontPrefab, 20, new Vector2(150, 80), new Vector2(-112, 91));
        twoStarText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        twoStarText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        twoStarText.name = "two_star_move_text";

        UIComponent threeStarText = Game.instance.uiManager.createText(_infoPopUp.ui.gameObject, string.Empty, string.Empty, "1 move\nor fewer", Game.instance.uiManager.obelixProFontPrefab, 20, new Vector2(150, 80), new Vector2(-112, 23));
        threeStarText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        threeStarText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        threeStarText.name = "three_star_move_text";

        _infoPopUp.ui.gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds a key_node holding keyCount key images placed 28 apart from (-151, 163). Each key is
    /// drawn 28 wide, so they abut; for example, 3 keys sit at x 0, 28 and 56 within the node.
    /// </summary>
    private void createInfoKeys(int keyCount)
    {
        UIComponent infoKeyNode = Game.instance.uiManager.createEmptyUIObject(_infoPopUp.ui.gameObject, string.Empty, string.Empty, Vector2.zero, new Vector2(-151, 163));
        infoKeyNode.name = "key_node";

        for(int i = 0; i < keyCount; i++)
        { 
			Vector2 offset = new Vector2(28*i, 0.0f);
			UIComponent key = Game.instance.uiManager.createImageFromDownload(infoKeyNode.gameObject, string.Empty, string.Empty, "Puzzle/key.png", new Rect(0, 0, 40, 84), new Vector2(28, 58.8f), new Vector2(0.50f, 0.50f), offset, null);
			key.name = "key_" + i.ToString();
        }
    }

    /// <summary>
    /// Opens the info popup. levelKeyCount sets how many keys are drawn, and movesRamp must hold
    /// string values under "two_stars" and "three_stars". onHidden runs through onPopUpHiding when
    /// the popup's fade-out ends, after the back-button lock is lifted and the info back listener
    /// is removed.
    /// </summary>
    public void showInfoPopUp(int levelKeyCount, Hashtable movesRamp, Utils.AnonFunction onHidden = null)
    {
        // Declared before onPopUpHiding so that delegate captures the variable and sees the
        // listener assigned further down.
        Utils.AnonFunction infoBackBtnListener = null;
        Utils.AnonFunction onPopUpHiding = delegate(Utils.AnonFunction self) 
        { 
            Game.instance.backButtonLocked = false;

            Game.instance.removeBackButtonListener(infoBackBtnListener);
            infoBackBtnListener = null;

            if (onHidden != null)
                onHidden(onHidden);
        };

        // Active before the lookup: GameObject.Find sees active objects only.
        _infoPopUp.ui.gameObject.SetActive(true);
        UIComponent infoOKBtn = GameObject.Find(_infoPopUp.ui.absoluteNamePath + "/ok_button").GetComponent<UIComponent>();
        // The OK button is rebound on every show; clearing it first stops listeners from earlier
        // opens piling up, each of which would call hideInfoPopUp again.
        infoOKBtn.GetComponent<Button>().onClick.RemoveAllListeners();
        infoOKBtn.GetComponent<Button>().onClick.AddListener(delegate () 
        { 
            // The lock is set before hiding and lifted in onPopUpHiding, so a back press during
            // the fade-out cannot start a second hide.
            Game.instance.backButtonLocked = true;
            gameController.showTapEffect(infoOKBtn.transform.position);
            Game.instance.soundManager.playSound("Sounds/cancel_1.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            hideInfoPopUp(onPopUpHiding);
        });

        infoBackBtnListener = delegate(Utils.AnonFunction self)
        {
            Game.instance.backButtonLocked = true;
            gameController.showTapEffect(infoOKBtn.transform.position);
            Game.instance.soundManager.playSound("Sounds/cancel_1.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            hideInfoPopUp(onPopUpHiding);
        };
        Game.instance.addBackButtonListener(infoBackBtnListener, Game.BackButtonPriority.High);
        Game.instance.backButtonLocked = true;

        iTweenHandler handler = _infoPopUp.ui.GetComponent<iTweenHandler>();
        if (handler == null)
            handler = _infoPopUp.ui.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
        // Lifts the back-button lock set below once the 0.5 second scale-in completes.
        handler.scaleDoneCallback = delegate(GameObject tweenObject) 
        {
            Game.instance.backButtonLocked = false;
        };

        setGrayscaleBelowPopUp(_infoPopUp.ui, true);
        gameController.changeStageGrayState(true);
        gameController.setPauseState(true);

        _popupShade.gameObject.SetActive(true);

        _popupShade.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.40f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));

        _infoPopUp.ui.gameObject.SetActive(true);
        _infoPopUp.ui.transform.localScale = new Vector3(0.10f, 0.10f, 1.0f);
        iTween.ScaleTo(_infoPopUp.ui.gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", handler.gameObject, "oncomplete", "onScaleDone"));
        Game.instance.uiManager.fadeUI(_infoPopUp.ui, 0.5f, 0.0f, 1.0f, delegate(GameObject tweenObject) { });

        // Redo key count
        string removeNode = _infoPopUp.ui.absoluteNamePath + "/key_node";
        // The previous key_node is destroyed and rebuilt, because the key count can differ from
        // one level to the next.
        GameObject.Destroy(GameObject.Find(removeNode));
        createInfoKeys(levelKeyCount);

        // Item informaton
        List<GearItem> infoItems = gameController.largeGear.gearItems;

        // Powerups and bonuses are listed as good items and obstacles as bad ones; items of any
        // other type are not listed.
        List<GearItem> goodItems = new List<GearItem>();
        List<GearItem> badItems = new List<GearItem>();
        for (int i = 0; i < infoItems.Count; i++)
        {
            GearItem item = infoItems[i];
            if (item.type == "powerup" || item.type == "bonus")
                goodItems.Add(item);
            else if (item.type == "obstacle")
                badItems.Add(item);
        }

        // With at least one listed item, the stats background and item columns are shown; with
        // none, the text explanation is shown instead.
        bool useStats = goodItems.Count > 0 || badItems.Count > 0;
        
        UIComponent infoStats = GameObject.Find(_infoPopUp.ui.absoluteNamePath + "/info_stats").GetComponent<UIComponent>();
        UIComponent infoExplanation = GameObject.Find(_infoPopUp.ui.absoluteNamePath + "/info_explanation").GetComponent<UIComponent>();

        if (useStats)
        {
            // DestroyImmediate removes the old container before a new one with the same name is
            // created, so later name lookups cannot find the stale one.
            GameObject infoNodeContainer = GameObject.Find(infoStats.absoluteNamePath + "/item_node_container");
            if (infoNodeContainer != null)
                GameObject.DestroyImmediate(infoNodeContainer);

            // Create new items
            UIComponent itemNodeContainer = Game.instance.uiManager.createEmptyUIObject(infoStats.gameObject, string.Empty, string.Empty, Vector2.zero, Vector2.zero);
            itemNodeContainer.name = "item_node_container";

            // Each item is placed at the running total of the widths returned so far, with good
            // items first and bad items after them.
            float totalOffset = 0.0f;
            int totalItems = goodItems.Count + badItems.Count;
            for (int i = 0; i < goodItems.Count; i++)
                totalOffset += createInfoItem(goodItems[i], itemNodeContainer, true, totalOffset);

            for (int i = 0; i < badItems.Count; i++)
                totalOffset += createInfoItem(badItems[i], itemNodeContainer, false, totalOffset);

            // The container moves left by 35.6 for each item after the first; for example, three
            // items put it at x -71.2.
            itemNodeContainer.transform.localPosition = new Vector3(-35.6f * (totalItems - 1), itemNodeContainer.transform.localPosition.y, 0.0f);
        }

        infoStats.GetComponent<Image>().enabled = useStats;
        infoExplanation.GetComponent<Text>().enabled = !useStats;



        // Set move rates
        UIComponent twoStars = GameObject.Find(_infoPopUp.ui.absoluteNamePath + "/two_star_move_text").GetComponent<UIComponent>();
        UIComponent threeStars = GameObject.Find(_infoPopUp.ui.absoluteNamePath + "/three_star_move_text").GetComponent<UIComponent>();

        // The thresholds are parsed from strings. A value above 1 takes a plural: 3 gives "3
        // moves\nor fewer", while 1 gives "1 move\nor fewer".
        int two_stars = int.Parse(movesRamp["two_stars"] as string);
        int three_stars = int.Parse(movesRamp["three_stars"] as string);
        twoStars.GetComponent<Text>().text = two_stars.ToString() + " move" + (two_stars > 1 ? "s" : string.Empty) + "\nor fewer";
        threeStars.GetComponent<Text>().text = three_stars.ToString() + " move" + (three_stars > 1 ? "s" : string.Empty) + "\nor fewer";

        // Set up Puzzle info
        JsonData gearData = gameController.puzzleData;
        UIComponent infoPuzzleLabel = GameObject.Find(_infoPopUp.ui.absoluteNamePath + "/info_puzzle_label").GetComponent<UIComponent>();
        infoPuzzleLabel.GetComponent<Text>().text = gearData["stageName"].ToString() + "\nPuzzle " + ((int.Parse(Game.instance.currentLevelID))+1).ToString();
    }

    /// <summary>
    /// Builds one item column at totalOffset: a green "GOOD!" or red "BAD!" label, the item image
    /// and its points, prefixed with "+" for good items. It returns 0.8 times the width of the
    /// points text rect as the step to the next column; a rect that keeps its 90 width gives 72.
    /// </summary>
    private float createInfoItem(GearItem gearItem, UIComponent itemNodeContainer, bool isGood, float totalOffset)
    {
        UIComponent node = Game.instance.uiManager.createEmptyUIObject(itemNodeContainer.gameObject, string.Empty, string.Empty, Vector2.zero, new Vector2(totalOffset, 0.0f));
        node.name = "item_node";

        // Set the Good/Bad Label
        UIComponent label = Game.instance.uiManager.createText(node.gameObject, string.Empty, string.Empty, isGood ? "GOOD!" : "BAD!", Game.instance.uiManager.obelixProFontPrefab, 18, new Vector2(90, 30), new Vector2(0, 33));
        label.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        label.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        label.GetComponent<Text>().color = isGood ? new Color(0.0f, 1.0f, 0.0f, 1.0f) : new Color(1.0f, 0.0f, 0.0f, 1.0f);
        label.name = "label";

        // Assett
        float scale = gearItem.type == "bonus" ? 0.18f : 0.50f;
        UIComponent image = Game.instance.uiManager.createImageFromDownload(node.gameObject, string.Empty, string.Empty, gearItem.imagePath, new Rect(0, 0, gearItem.imageSize.x, gearItem.imageSize.y), new Vector2(gearItem.imageSize.x * scale, gearItem.imageSize.y * scale), new Vector2(0.50f, 0.50f), new Vector2(0, 0), null);
        image.name = "item";

        // Assett points amount
        UIComponent points = Game.instance.uiManager.createText(node.gameObject, string.Empty, string.Empty, (isGood ? "+" : string.Empty) + gearItem.points.ToString(), Game.instance.uiManager.obelixProFontPrefab, 18, new Vector2(90, 30), new Vector2(0, -40));
        points.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        points.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        points.name = "points";

        return points.GetComponent<RectTransform>().rect.width * 0.8f;
    }

    /// <summary>
    /// Ungrays and unpauses at once, then fades the shade and the popup out over 0.5 seconds.
    /// onHidden runs when the popup's fade ends, before the popup is deactivated.
    /// </summary>
    public void hideInfoPopUp(Utils.AnonFunction onHidden = null)
    {
        setGrayscaleBelowPopUp(_infoPopUp.ui, false);
        gameController.changeStageGrayState(false);
        gameController.setPauseState(false);

        iTweenHandler handler = _popupShade.gameObject.GetComponent<iTweenHandler>();
        handler.fadeDoneCallback = delegate(GameObject tweenObject) { tweenObject.SetActive(false); };

        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.00f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", _popupShade.gameObject, "oncomplete", "onFadeDone"));
        iTween.ScaleTo(_infoPopUp.ui.gameObject, iTween.Hash("x", 0.1f, "y", 0.1f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));
        Game.instance.uiManager.fadeUI(_infoPopUp.ui, 0.5f, 1.0f, 0.0f, delegate(GameObject tweenObject) 
        { 
            if (onHidden != null)
                onHidden(onHidden);

            _infoPopUp.ui.gameObject.SetActive(false);
        });
    }
    #endregion

    #region Win popup
    /// <summary>
    /// Replaces the win popup's star row with starCount stars 57.5 apart, with the node shifted
    /// left by half the row's span. For example, 3 stars put the node at x -57.5, so the stars sit
    /// at -57.5, 0 and 57.5 across the popup.
    /// </summary>
    private void createWinStars(int starCount)
    {
        GameObject existingStarNode = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/star_node");
        if (existingStarNode != null)
        {
            // DestroyImmediate removes the old row before the new star_node is created, so the
            // name lookup on the next win finds only the current one.
            GameObject.DestroyImmediate(existingStarNode);
            existingStarNode = null;
        }

        // Set x pos of node to line up correctly
        UIComponent starNode = Game.instance.uiManager.createEmptyUIObject(_winPopUp.ui.gameObject, string.Empty, string.Empty, Vector2.zero, new Vector2(-57.50f * (starCount-1) * 0.50f, 191));
        starNode.name = "star_node";

        for (int i = 0; i < starCount; i++)
        {
            Vector2 offset = new Vector2(57.5f * i, 0.0f);
            
            UIComponent star = Game.instance.uiManager.createImageFromDownload(starNode.gameObject, string.Empty, string.Empty, "PuzzleUI/popup_star.png", new Rect(0, 0, 115, 116), new Vector2(57.5f, 58), new Vector2(0.50f, 0.50f), offset, null);
            star.name = "star_" + i.ToString();
        }
    }

    /// <summary>
    /// Rebuilds the sliding stats strip for this win inside a masked 320 by 94 scroll view: key
    /// images with an equals sign and the earned points, then the earned points again beside a
    /// high-score header, a divider and the best points. It then resets the slider to step 1 and
    /// applies that step, leaving Update to advance it.
    /// </summary>
    private void createWinSlide(int keyCount, int earnedPoints, int bestPoints)
    {
        // Clear out existing actors
        if (_winSlideNode != null)
        {
            GameObject.DestroyImmediate(_winSlideNode);
            _winSlideNode = null;
        }

        // The scroll view from an earlier win is destroyed immediately, so a fresh one with the
        // same name can be created and found.
        GameObject existingScrollView = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/winslide_scrollview");
        if (existingScrollView != null)
        {
            GameObject.DestroyImmediate(existingScrollView);
            existingScrollView = null;
        }

        // Create scroll view at proper location
        _winSlideNode = Game.instance.uiManager.createEmptyUIObject(_winPopUp.ui.gameObject, string.Empty, string.Empty, Vector2.zero, new Vector2(0, 0));
        _winSlideNode.name = "winslide_node";
        _winSlideNode.gameObject.AddComponent(typeof(iTweenHandler));

        UIComponent scrollView = Game.instance.uiManager.createScrollView(_winPopUp.ui.gameObject, _winSlideNode.gameObject, string.Empty, string.Empty, new Vector2(320, 94), new Vector2(2, -55));
        scrollView.name = "winslide_scrollview";
        // The mask still clips the strip's children, but its own graphic is not drawn.
        scrollView.GetComponent<Mask>().showMaskGraphic = false;

        // Moving the slide node under the scroll view puts it inside the mask, so only the part
        // within the 320 by 94 window shows.
        _winSlideNode.transform.SetParent(scrollView.transform);

        // Key progress
        UIComponent keyNode = Game.instance.uiManager.createEmptyUIObject(_winSlideNode.gameObject, string.Empty, string.Empty, Vector2.zero, new Vector2(-134, -4));
        keyNode.name = "key_node";

        for (int i = 0; i < keyCount; i++)
        { 
			Vector2 offset = new Vector2(28*i, 0.0f);
			UIComponent key = Game.instance.uiManager.createImageFromDownload(keyNode.gameObject, string.Empty, string.Empty, "Puzzle/key.png", new Rect(0, 0, 40, 84), new Vector2(28, 58.8f), new Vector2(0.50f, 0.50f), offset, null);
			key.name = "key_" + i.ToString();
        }

        // Points progress
        UIComponent equalsText = Game.instance.uiManager.createText(_winSlideNode.gameObject, string.Empty, string.Empty, "=", Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(50, 50), new Vector2(-12, -5));
        equalsText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        equalsText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        equalsText.GetComponent<Text>().color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        equalsText.name = "equal_sign";

        UIComponent earnedPointsText = Game.instance.uiManager.createText(_winSlideNode.gameObject, string.Empty, string.Empty, string.Format("{0:n0}", earnedPoints), Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(150, 50), new Vector2(105, -14.0f));
        earnedPointsText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        earnedPointsText.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        earnedPointsText.name = "earned_points_text";

        UIComponent earnedPointsTwoText = Game.instance.uiManager.createText(_winSlideNode.gameObject, string.Empty, string.Empty, string.Format("{0:n0}", earnedPoints), Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(150, 50), new Vector2(284, -14));
        earnedPointsTwoText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        earnedPointsTwoText.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        earnedPointsTwoText.name = "earned_points_text_two";

        UIComponent earnedPointsTwoHeader = Game.instance.uiManager.createImageFromDownload(_winSlideNode.gameObject, string.Empty, string.Empty, "PuzzleUI/results_statsbase-highscoretext.png", new Rect(0, 0, 215, 47), new Vector2(107.50f, 23.50f), new Vector2(0.5f, 0.5f), new Vector2(432, 30), null);
        earnedPointsTwoHeader.name = "earned_points_two_header";

        UIComponent pointsDivider = Game.instance.uiManager.createImageFromDownload(_winSlideNode.gameObject, string.Empty, string.Empty, "PuzzleUI/results_statsbase-verticaldiv.png", new Rect(0, 0, 8, 164), new Vector2(4.0f, 82.0f), new Vector2(0.5f, 0.5f), new Vector2(350, 0), null);
        pointsDivider.name = "points_divider";

        UIComponent bestPointsText = Game.instance.uiManager.createText(_winSlideNode.gameObject, string.Empty, string.Empty, string.Format("{0:n0}", bestPoints), Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(150, 50), new Vector2(446, -14.0f));
        bestPointsText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        bestPointsText.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        bestPointsText.name = "best_points_text";

        UIComponent earnedPointsTextThree = Game.instance.uiManager.createText(_winSlideNode.gameObject, string.Empty, string.Empty, string.Format("{0:n0}", earnedPoints), Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(150, 50), new Vector2(684, -14.0f));
        earnedPointsTextThree.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        earnedPointsTextThree.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        earnedPointsTextThree.name = "earned_points_text_three";

        // Reset size of the win slide node
        _winSlideNode.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 2000.0f);
        _winSlideNode.transform.localPosition = new Vector3(0, 0, 0);

        // Reset properties
        if (_winSlideOffsets == null)
            _winSlideOffsets = new Vector2[]{ new Vector2(0, 0), new Vector2(-425.0f + 73, 0), new Vector2(-856.0f + 185.0f, 0) };

        _manageWinSlides = true;
        _winSlidesMoving = false;
        _winSlideTick = 0.0f;
        // Step 1 is applied now; Update moves to step 2 after _winSlideTime seconds and to step 3
        // after another rest.
        _winSlideStep = 1;

        doWinSlideStep();
    }

    /// <summary>
    /// Builds the win popup once and leaves it hidden. The next button gets its listener in
    /// showWinPopUp, since that listener depends on whether the player is in the tutorial.
    /// </summary>
    public void buildWinPopUp()
    {
        _winPopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(380, "win_popup", _popUpRoot.gameObject, string.Empty, string.Empty, new Vector2(0.5f, 0.5f), Vector2.zero);
        
        UIComponent bg_lines = Game.instance.uiManager.createImageFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/results_starburst.png", new Rect(0, 0, 954, 946), new Vector2(477, 473), new Vector2(0.50f, 0.50f), new Vector2(0, 190.0f), null);
        bg_lines.name = "starburst";
        bg_lines.gameObject.AddComponent(typeof(iTweenHandler));

        UIComponent divider = Game.instance.uiManager.createImageFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 166), null);
        divider.name = "base_divider";

        UIComponent divider2 = Game.instance.uiManager.createImageFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -98), null);
        divider2.name = "base_divider_two";

        // Progress columns
        UIComponent infoFields  = Game.instance.uiManager.createImageFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/results_statsbase.png", new Rect(0, 0, 673, 440), new Vector2(336.5f, 220), new Vector2(0.50f, 0.50f), new Vector2(0, 0), null);
        infoFields.name = "info_fields";

        // Replay resets the controller and then hides the popup, with no continuation.
        UIComponent buttonReplay = Game.instance.uiManager.createButtonFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/btn_replay.png", new Rect(0, 0, 226, 226), new Vector2(101.70f, 101.70f), new Vector2(0.50f, 0.50f), new Vector2(-101, -214), null);
        buttonReplay.name = "replay_button";
        buttonReplay.GetComponent<Button>().onClick.AddListener(delegate()
        {
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            gameController.reset();

            hideWinPopUp();
        });

        UIComponent exitButton = Game.instance.uiManager.createButtonFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/btn_exit.png", new Rect(0, 0, 226, 226), new Vector2(101.70f, 101.70f), new Vector2(0.50f, 0.50f), new Vector2(0.0f, -214), null);
        exitButton.GetComponent<Button>().onClick.AddListener(delegate()
        {
            gameController.exit();
            Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
        });
        exitButton.name = "exit_button";

        UIComponent nextButton = Game.instance.uiManager.createButtonFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/btn_next.png", new Rect(0, 0, 290, 290), new Vector2(145, 145), new Vector2(0.50f, 0.50f), new Vector2(121, -214), null);
        nextButton.name = "next_button";

        UIComponent nextText = Game.instance.uiManager.createText(_winPopUp.ui.gameObject, string.Empty, string.Empty, "NEXT PUZZLE", Game.instance.uiManager.obelixProFontPrefab, 30, new Vector2(250, 45), new Vector2(-74, -210));
        nextText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        nextText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        nextText.name = "next_text";

        // Header points, moves & best
        UIComponent currentMovesText = Game.instance.uiManager.createText(_winPopUp.ui.gameObject, string.Empty, string.Empty, "0", Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(100, 80), new Vector2(-88, 51));
        currentMovesText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        currentMovesText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        currentMovesText.name = "current_moves_text";

        UIComponent bestMovesText = Game.instance.uiManager.createText(_winPopUp.ui.gameObject, string.Empty, string.Empty, string.Empty, Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(100, 80), new Vector2(77, 51));
        bestMovesText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        bestMovesText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        bestMovesText.name = "best_moves_text";

        UIComponent scoreImage = Game.instance.uiManager.createImageFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/results_statsbase-scoretext.png", new Rect(0, 0, 174, 84), new Vector2(87, 42), new Vector2(0.50f, 0.50f), new Vector2(-123, -10), null);
        scoreImage.name = "score_image";
        // The score and final-score captions share one spot and both start hidden; doWinSlideStep
        // shows one or the other.
        scoreImage.GetComponent<Image>().enabled = false;

        UIComponent finalScoreImage = Game.instance.uiManager.createImageFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/results_statsbase-finaltext.png", new Rect(0, 0, 159, 79), new Vector2(79.50f, 39.50f), new Vector2(0.50f, 0.50f), new Vector2(-123, -10), null);
        finalScoreImage.name = "final_score_image";
        finalScoreImage.GetComponent<Image>().enabled = false;

        // Setup badges
        UIComponent bestMoveBadge = Game.instance.uiManager.createImageFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/results_statsbase-newbestmoves.png", new Rect(0, 0, 206, 214), new Vector2(103, 107), new Vector2(0.50f, 0.50f), new Vector2(178, 54), null);
        bestMoveBadge.name = "best_moves_badge";
        bestMoveBadge.GetComponent<Image>().enabled = false;

        UIComponent bestPointsBadge = Game.instance.uiManager.createImageFromDownload(_winPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/results_statsbase-newnewhighscore.png", new Rect(0, 0, 222, 214), new Vector2(111, 107), new Vector2(0.50f, 0.50f), new Vector2(181, -57), null);
        bestPointsBadge.name = "best_points_badge";
        bestPointsBadge.GetComponent<Image>().enabled = false;

        // Celebrating Wuzzit
        _celebratingWuzzit = Game.instance.wuzzit.createInstance(Utils.Hash(
			"name", "celebrating_wuzzit", 
			"levelID", int.Parse(Game.instance.currentLevelID), 
			"stageID", Utils.getStageIndex(Game.instance.currentStageID), 
			"animation_action", "celebrate", 
			"scale", new Vector3(0.25f, 0.25f, 1.0f), 
			"position", new Vector3(0.0f, -28.4f, 1.0f), 
			"parent", gameController.winscreenWuzzitCam.gameObject
		));

        // Show Wuzzit
        UIComponent celebratingWuzzit = Game.instance.uiManager.createCustomUI(_winPopUp.ui.gameObject, string.Empty, string.Empty, string.Empty, new Rect(), new Vector2(250, 250), new Vector2(0.5f, 0.5f), new Vector2(-162, 215), typeof(RawImage));
        celebratingWuzzit.name = "celebrating_wuzzit";
        celebratingWuzzit.GetComponent<RawImage>().texture = Game.instance.wuzzit.winscreenRenderTexture;

        _winPopUp.ui.gameObject.SetActive(false);
    }

    /// <summary>
    /// Applies the caption for the current slide step: step 1 shows the score caption, step 2 swaps
    /// to the final-score caption, and step 3 changes nothing.
    /// </summary>
    private void doWinSlideStep()
    {
        switch (_winSlideStep)
        {
            case 1:
                GameObject.Find(_winPopUp.ui.absoluteNamePath + "/score_image").GetComponent<Image>().enabled = true;
                GameObject.Find(_winPopUp.ui.absoluteNamePath + "/final_score_image").GetComponent<Image>().enabled = false;
                break;

            case 2:
                GameObject.Find(_winPopUp.ui.absoluteNamePath + "/score_image").GetComponent<Image>().enabled = false;
                GameObject.Find(_winPopUp.ui.absoluteNamePath + "/final_score_image").GetComponent<Image>().enabled = true;
                break;

            case 3:
                break;
        }
    }

    /// <summary>
    /// Opens the win popup over a grayed, paused stage. It fills the current and best moves, sets
    /// the buttons for tutorial or normal play, rebuilds the stats strip and the star row, and
    /// reveals any new-best badges after short delays.
    /// </summary>
    public void showWinPopUp()
    {
        // Handle persistence
        setGrayscaleBelowPopUp(_winPopUp.ui, true);
        gameController.changeStageGrayState(true);
        gameController.setPauseState(true);

        JsonData levelAndStageData = Game.instance.persistence.getData("level_data");
        JsonData stageData = levelAndStageData[Game.instance.currentStageID];

        _winPopUp.ui.gameObject.SetActive(true);
        _winPopUp.ui.transform.localScale = new Vector3(0.10f, 0.10f, 1.0f);
        iTween.ScaleTo(_winPopUp.ui.gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));
        Game.instance.uiManager.fadeUI(_winPopUp.ui, 0.5f, 0.0f, 1.0f, delegate(GameObject tweenObject) { });

        // Animate Starburst
        UIComponent starburst = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/starburst").GetComponent<UIComponent>();
        // Same self-restarting spin as the trophy starburst: each 10 second turn's completion
        // starts the next turn.
        Utils.AnonFunction animateStarburst = delegate(Utils.AnonFunction self)
        {
            starburst.gameObject.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 1.0f);
            starburst.GetComponent<iTweenHandler>().rotateDoneCallback = delegate(GameObject tweenObject) { self(self); };
            iTween.RotateTo(starburst.gameObject, iTween.Hash("rotation", new Vector3(0.0f, 0.0f, 359.0f), "easeType", "linear", "loopType", "none", "islocal", true, "time", 10.0f, "oncompletetarget", starburst.gameObject, "oncomplete", "onRotateDone"));
        };
        animateStarburst(animateStarburst);

        // Moves
        UIComponent currentMoves = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/current_moves_text").GetComponent<UIComponent>();
        currentMoves.GetComponent<Text>().text = gameController.currentMoves.ToString();

        UIComponent bestMoves = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/best_moves_text").GetComponent<UIComponent>();
        // previousMoves of 0 means no earlier best, so the current count is shown as best, as it
        // is when it beats the earlier best.
        bestMoves.GetComponent<Text>().text = (gameController.previousMoves == 0 || gameController.currentMoves < gameController.previousMoves) ? gameController.currentMoves.ToString() : gameController.previousMoves.ToString();

        UIComponent replayButton = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/replay_button").GetComponent<UIComponent>();
        UIComponent exitButton = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/exit_button").GetComponent<UIComponent>();

        Button actualReplayButton = replayButton.GetComponent<Button>();
        // In the tutorial, replay and exit are both hidden and disabled, and only the "NEXT
        // PUZZLE" text and the next button remain.
        replayButton.GetComponent<Image>().enabled = actualReplayButton.enabled = !gameController.inTutorial;

        Button actualExitButton = exitButton.GetComponent<Button>();
        exitButton.GetComponent<Image>().enabled = actualExitButton.enabled = !gameController.inTutorial;

        UIComponent nextText = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/next_text").GetComponent<UIComponent>();
        nextText.GetComponent<Text>().enabled = gameController.inTutorial;

        UIComponent nextButton = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/next_button").GetComponent<UIComponent>();
        // The popup is reused across wins and the next action depends on tutorial mode, so the
        // previous listener is cleared before a new one is bound.
        nextButton.GetComponent<Button>().onClick.RemoveAllListeners();
        if (gameController.inTutorial)
        {
            nextButton.GetComponent<Button>().onClick.AddListener(delegate()
            {
                Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

                // In the tutorial, next first shows a goals popup over its own shade on top of the
                // win popup.
                UIComponent ftueGoalShade = Game.instance.uiManager.createScreenShade(_winPopUp.ui.gameObject);
                UIComponent ftuePopUp = null;

                Utils.AnonFunction onWinPopUpHidden = delegate(Utils.AnonFunction selftwo)
                {
                    gameController.gotoNextPuzzle();
                };
                // Closing the goals popup destroys it and its shade, then hides the win popup and
                // moves to the next puzzle once the hide finishes.
                Utils.AnonFunction tutorialGoalClose = delegate(Utils.AnonFunction self)
                {
                    GameObject.DestroyImmediate(ftueGoalShade.gameObject);
                    GameObject.DestroyImmediate(ftuePopUp.gameObject);

                    ftueGoalShade = null;
                    ftuePopUp = null;

                    hideWinPopUp(onWinPopUpHidden);
                };

                ftuePopUp = Utils.createTutorialGoalsPopUp(_winPopUp.ui.gameObject, "ftue_popup_two", tutorialGoalClose, string.Empty);
            });
        }
        else
        {
            nextButton.GetComponent<Button>().onClick.AddListener(delegate()
            {
                Utils.AnonFunction onWinPopUpHidden = delegate(Utils.AnonFunction self)
                {
                    gameController.gotoNextPuzzle();
                };
                hideWinPopUp(onWinPopUpHidden);

                Game.instance.soundManager.playSound("Sounds/click_6.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            });
        }

        // Handle win sliding
        createWinSlide(gameController.keyCountForPuzzle, gameController.currentPoints, (gameController.totalPointsForPuzzle));
        createWinStars(gameController.starsForCurrentMoves);

        UnityEngine.UI.Image bestMoveBadgeIMG = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/best_moves_badge").GetComponent<UnityEngine.UI.Image>();
        UnityEngine.UI.Image bestPointsBadgeIMG = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/best_points_badge").GetComponent<UnityEngine.UI.Image>();
        // The popup is reused within a visit, so an earlier win's badges are cleared first.
        bestMoveBadgeIMG.enabled = bestPointsBadgeIMG.enabled = false;

        // Setup badges
        bool unlockNewBestMovesBadge = gameController.previousMoves == 0 || gameController.previousMoves > gameController.currentMoves;
        bool unlockNewBestPointsBadge = gameController.previousScore == 0 || gameController.previousScore < gameController.currentPoints;

        // Each call moves an element to the end of the sibling list, so the badges, the Wuzzit and
        // the final-score caption are drawn above the stats strip, with the last moved on top.
        bestMoveBadgeIMG.transform.SetAsLastSibling();
        bestPointsBadgeIMG.transform.SetAsLastSibling();

        UIComponent celebratingWuzzitNode = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/celebrating_wuzzit").GetComponent<UIComponent>();
        celebratingWuzzitNode.gameObject.transform.SetAsLastSibling();

        UIComponent finalScoreImage = GameObject.Find(_winPopUp.ui.absoluteNamePath + "/final_score_image").GetComponent<UIComponent>();
        finalScoreImage.transform.SetAsLastSibling();

        // The moves badge appears after 0.25 seconds and the points badge after 0.75, each with a
        // beep; neither appears in the tutorial.
        if (!gameController.inTutorial && unlockNewBestMovesBadge)
            Utils.callFunctionAfterTime(0.25f, delegate(Utils.AnonFunction self) 
            { 
                Game.instance.soundManager.playSound("Sounds/achievement_beep.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "trophy_show");
                bestMoveBadgeIMG.enabled = true; 
            });

        if (!gameController.inTutorial && unlockNewBestPointsBadge)
            Utils.callFunctionAfterTime(0.75f, delegate(Utils.AnonFunction self) 
            { 
                Game.instance.soundManager.playSound("Sounds/achievement_beep.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "trophy_show");
                bestPointsBadgeIMG.enabled = true;
            });
    }

    /// <summary>
    /// Stops the slider and ungrays at once. The stage stays paused until the 0.5 second fade-out
    /// ends; then the popup is deactivated, pause is lifted and onHideDone runs.
    /// </summary>
    public void hideWinPopUp(Utils.AnonFunction onHideDone = null)
    {
        _manageWinSlides = false;
        setGrayscaleBelowPopUp(_winPopUp.ui, false);
        gameController.changeStageGrayState(false);

        iTweenHandler handler = _popupShade.gameObject.GetComponent<iTweenHandler>();
        handler.fadeDoneCallback = delegate(GameObject tweenObject) { tweenObject.SetActive(false); };

        iTween.FadeTo(_popupShade.gameObject, iTween.Hash("alpha", 0.00f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true, "oncompletetarget", _popupShade.gameObject, "oncomplete", "onFadeDone"));
        iTween.ScaleTo(_winPopUp.ui.gameObject, iTween.Hash("x", 0.1f, "y", 0.1f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.50f, "islocal", true));

        Game.instance.uiManager.fadeUI(_winPopUp.ui, 0.5f, 1.0f, 0.0f, delegate(GameObject tweenObject) 
        { 
            _winPopUp.ui.gameObject.SetActive(false);
            gameController.setPauseState(false);

            if (onHideDone != null)
                onHideDone(onHideDone);
        });
    }
    #endregion

    /// <summary>
    /// Creates one key slot per key in the top-left bar. levelProps["key_count"] must hold a boxed
    /// int for the cast. Slots are 65 apart starting at -30 times the count; for example, 3 keys
    /// sit at x -90, -25 and 40. With zero keys no list is created.
    /// </summary>
    public void setupFromLevel(Hashtable levelProps)
    {
        int keyCount = (int)levelProps["key_count"];

        float padding = 5.0f;
        if (keyCount > 0)
        {
            _uiKeys = new List<GearUIKey>();
            Vector2 baseOffset = new Vector2((-(60.0f * keyCount) * 0.50f), 2.0f);

            for (int i = 0; i < keyCount; i++)
            {
				GearUIKey gearUIKey = new GearUIKey();
                gearUIKey.isEmpty = true;

                Vector2 offset = new Vector2(baseOffset.x + 60.0f * i + padding*i, baseOffset.y);

                gearUIKey.silhoutte = Game.instance.uiManager.createImageFromDownload(_topLeft.gameObject, string.Empty, string.Empty, "PuzzleUI/key_shillouette.png", new Rect(0, 0, 120, 120), new Vector2(60, 60), new Vector2(0.50f, 0.50f), offset, null);
                gearUIKey.silhoutte.name = "uikey_silhouette_" + i.ToString();
                _topLeft.addAsImmediateChild(gearUIKey.silhoutte);

                // Each emblem hides its image as soon as it loads, so the slot shows only its
                // silhouette until a key is collected.
                AssetManager.onAssetLoaded onKeyEmblemLoadedCallback = delegate(GameObject assetObj)
                {
                    assetObj.GetComponent<Image>().enabled = false;
                };

                gearUIKey.keyEmblem = Game.instance.uiManager.createImageFromDownload(_topLeft.gameObject, string.Empty, string.Empty, "PuzzleUI/key_collected.png", new Rect(0, 0, 120, 120), new Vector2(60, 60), new Vector2(0.50f, 0.50f), offset, onKeyEmblemLoadedCallback);
                gearUIKey.keyEmblem.name = "uikey_emblem_" + i.ToString();
                _topLeft.addAsImmediateChild(gearUIKey.keyEmblem);

                _uiKeys.Add(gearUIKey);
            }
        }
    }

    /// <summary>
    /// Flies a key image from keyStartPos, a world position, to the first empty slot's emblem over
    /// 1.25 seconds, then hands off to onKeyAtEmblem. If no slot is empty, the target stays at the
    /// top-left bar's origin.
    /// </summary>
    public void onKeyWasCollected(Vector3 keyStartPos, GameController.onItemDone onEventDone)
    {
        _onEventDone = onEventDone;

        // Find inner empty emblem 
        Vector2 offset = Vector2.zero;
        for (int i = 0; i < _uiKeys.Count; i++)
        {
			if (_uiKeys[i].isEmpty)
            {
				offset = _uiKeys[i].keyEmblem.transform.localPosition;
                break;
            }
        }

        // Converts the world start point into the top-left bar's local space, so it matches the
        // local move tween below.
        Vector2 trueStartPos = _topLeft.transform.InverseTransformPoint(keyStartPos);
        _flyingKey = Game.instance.uiManager.createImageFromDownload(_topLeft.gameObject, string.Empty, string.Empty, "Puzzle/key.png", new Rect(0, 0, 40, 84), new Vector2(20, 42), new Vector2(0.50f, 0.50f), trueStartPos, null);
        _topLeft.addAsImmediateChild(_flyingKey);

        // iTween calls onKeyAtEmblem by name on this object when the move completes, so that
        // method has no direct caller here.
        iTween.MoveTo(_flyingKey.gameObject, iTween.Hash("x", offset.x, "y", offset.y, "easeType", "easeOutQuint", "loopType", "none", "time", 1.25f, "islocal", true, "oncompletetarget", this.gameObject, "oncomplete", "onKeyAtEmblem"));   
    }

    /// <summary>
    /// Fills the first empty slot, which is the same one the key flew toward, shows its emblem,
    /// removes the flying key and then runs and clears the stored continuation.
    /// </summary>
    private void onKeyAtEmblem()
    {
        for (int i = 0; i < _uiKeys.Count; i++)
        {
			if (_uiKeys[i].isEmpty)
            {
				_uiKeys[i].isEmpty = false;
				_uiKeys[i].keyEmblem.GetComponent<Image>().enabled = true;
                break;
            }
        }

        _topLeft.removeAsImmediateChild(_flyingKey);
        GameObject.Destroy(_flyingKey.gameObject);
        _flyingKey = null;

        // Callback
        if (_onEventDone != null)
            _onEventDone();
        _onEventDone = null;
    }
    
    /// <summary>
    /// Sets the moves label at once; moves have no count-up.
    /// </summary>
    public void updateMoves(int updatedMoves)
    {
        _movesText.GetComponent<Text>().text = updatedMoves.ToString();
    }

    /// <summary>
    /// Starts a count-up from the value currently shown to updatedPoints. For example, going from
    /// 100 to 300 shows 150 after 0.25 seconds and 300 after one second. A call during a count-up
    /// restarts from the value on screen at that moment.
    /// </summary>
    public void updatePoints(int updatedPoints)
    {
        _beginPoints = _currPoints;
        _endPoints = updatedPoints;
        _pointTick = 0.0f;
    }

    public void updatePointsImmediate(int updatedPoints)
    {
        // Sets the label and the count-up state, so the next count-up starts from this value.
        _currPoints = _endPoints = updatedPoints;
        _pointsText.GetComponent<Text>().text = updatedPoints.ToString();
    }

    /// <summary>
    /// Grays _root except the popup and its UIComponent children, and reverses the top-left and
    /// bottom-left child order; passing false restores the order and reverts the gray. Calls must
    /// come in pairs, since each reverse is undone by one restore.
    /// </summary>
    private void setGrayscaleBelowPopUp(UIComponent popup, bool doGrayScale)
    {
        // Compile list of objects to not gray svcale
        Dictionary<GameObject, bool> ignoreObjs = new Dictionary<GameObject, bool>();
        ignoreObjs.Add(popup.gameObject, true);
        UIComponent[] children = popup.gameObject.GetComponentsInChildren<UIComponent>();
        for (int i = 0; i < children.Length; i++)
        {
            // GetComponentsInChildren also returns the component on the popup itself, so without
            // this check the popup's object would be added twice and Dictionary.Add would throw.
            if (!ignoreObjs.ContainsKey(children[i].gameObject))
                ignoreObjs.Add(children[i].gameObject, true);
        }

        if (doGrayScale)
        {
            _topLeft.reverseMyImmediateChildrenOrder();
            _bottomLeft.reverseMyImmediateChildrenOrder();

            _root.makeGrayScale(true, ignoreObjs);
        }
        else
        {
            _topLeft.restoreImmediateChildrenOrder();
            _bottomLeft.restoreImmediateChildrenOrder();

            _root.revertGrayScale(true, ignoreObjs);
        }
    }

    /// <summary>
    /// Advances the win slider first, then, unless paused, runs the base update and the points
    /// count-up.
    /// </summary>
    protected override void Update()
    {
        // Handle win slides
        if (_manageWinSlides && !_winSlidesMoving)
        {
            _winSlideTick += Time.deltaTime;

            if (_winSlideTick >= _winSlideTime)
            {
                // The step is incremented before the bound check. From step 3 it becomes 4, which
                // exceeds _winSlideCount, so the slider stops.
                if (++_winSlideStep <= _winSlideCount)
                {
                    doWinSlideStep();

                    _winSlideTick = 0.0f;
                    // _winSlidesMoving holds the timer still during the 1.25 second move; the
                    // move-done callback below clears it so the next rest can begin.
                    _winSlidesMoving = true;
                    _winSlideNode.GetComponent<iTweenHandler>().moveDoneCallback = delegate (GameObject tweenObject) { _winSlidesMoving = false; };
                    // Step n moves to _winSlideOffsets[n - 1]; for example, step 2 moves the strip
                    // to x -352.
                    iTween.MoveTo(_winSlideNode.gameObject, iTween.Hash("x", _winSlideOffsets[_winSlideStep - 1].x, "easeType", "easeOutQuint", "loopType", "none", "time", 1.25f, "islocal", true, "oncompletetarget", _winSlideNode.gameObject, "oncomplete", "onMoveDone"));
                }
                else
                {
                    _manageWinSlides = false;
                }
            }

        }

        // Do NOT attempt any code in update if we're paused
        if (_paused)
        {
            return;
        }

        base.Update();

		// Runs only while the shown value differs from the target, so an idle label costs nothing.
		if (_currPoints != _endPoints)
		{
			_pointTick += Time.deltaTime;
			// The tick is clamped at _pointCountTime so the last frame lands exactly on _endPoints
			// and the loop condition then stops.
			if (_pointTick > _pointCountTime)
				_pointTick = _pointCountTime;

			float alpha = _pointTick / _pointCountTime;
			// Linear interpolation rounded to an int; for example, with a start of 100, a target
			// of 300 and an alpha of 0.5, it shows 200.
			_currPoints = Mathf.RoundToInt(_beginPoints + (_endPoints - _beginPoints) * alpha);
			
			_pointsText.GetComponent<Text>().text = string.Format("{0:n0}", _currPoints);
		}
	}
}
