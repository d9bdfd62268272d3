/*
 * Builds and runs the main menu screen. Awake finds the scene-placed background, buttons and
 * character images, binds each to a downloaded texture and wires the buttons, and onAdded supplies
 * the MainMenuController that Start and the click handlers report to. Start either slides the menu
 * in from above or, when the controller asks to go straight back to stage select, hides the menu
 * parts and fades a black shade away. The settings, credits, reset and exit pop-ups are built on
 * demand. Each slides in from above and out below, and each registers a back-button listener that
 * it removes on close; most of them hold backButtonLocked while sliding in. Update pulses a tint
 * on the play button while player data says the first-time flow is still needed, and destroy
 * slides the menu back up before the base teardown, whereas destroyImmediate tears it down at
 * once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using LitJson;

/// <summary>
/// Main menu user interface component.
/// </summary>
public class MainMenu : UIComponent
{

    /// <summary>
    /// Awake finds these three buttons by path under this object's name, so the scene must hold
    /// children named settings_button, trophy_button and play_button.
    /// </summary>
    private Button _settingsButton;
    private Button _trophyButton;
    private Button _playButton;
    /// <summary>
    /// Not taken from the scene: Awake makes it from the SKU profile's title texture, and
    /// onMainMenuHidden destroys it explicitly before the base teardown.
    /// </summary>
    private UIComponent _title;

    private Image _orangeWuzzit;
    private Image _greenWuzzit;

    private Image _background;
    private Image _starburst;

    /// <summary>
    /// Set only in onAdded. Start tests it for null, but the click handlers, the pop-up code and
    /// getCurrentLoginWidget call it directly, so a MainMenuController must be supplied before any
    /// of them run.
    /// </summary>
    private MainMenuController _controller;

    /// <summary>
    /// Each pop-up field is null while that pop-up is closed and holds it while it is on screen.
    /// The show methods test the field so they never build a second copy, and the close paths clear
    /// it only after the slide-out tween ends, so a pop-up can't be reopened until its exit
    /// animation has finished.
    /// </summary>
    private PopUpFactory.PopUp _settingsPopUp;
    private PopUpFactory.PopUp _creditsPopUp;
    private PopUpFactory.PopUp _resetGamePopUp;
    private PopUpFactory.PopUp _gameDidResetPopUp;
    private PopUpFactory.PopUp _exitGamePopUp;


    /// <summary>
    /// Filled in Start from getCurrentLoginWidget; it stays null when no login widget was needed.
    /// </summary>
    private UIComponent _loginWidget;

    /// <summary>
    /// Pulse state for the play button tint. While the flag is set, Update advances _flashTick
    /// toward _flashTime and blends the tint from _flashSrc to _flashDest, then swaps both ends
    /// between 0 and 0.4 so the tint ramps up and back down.
    /// </summary>
    private bool _playBtnNeedsFlash;
    private float _flashDest;
    private float _flashSrc;
    private float _flashTick;
    private float _flashTime;

    /// <summary>
    /// The single exit-game listener at Normal priority; null means none is registered. Start, its
    /// autoback branch and onMainMenuShown all test it so only one is ever added, and both destroy
    /// paths remove it and reset it to null.
    /// </summary>
    private Utils.AnonFunction _backButtonListener;

    protected override void Awake()
    {
        base.Awake();

        xAnchor = "center";
        yAnchor = "center";

        // Each scene child goes through the same steps: find it by path, bind a downloaded texture
        // with its source rect in texture pixels and a centred pivot, then register it with
        // addAsImmediateChild. The background's source rect, for example, is 2280 by 1440.
        _background = getChild(name + "/background", typeof(Image)) as Image;
        Game.instance.assetManager.setDownloadToImage(_background, "MainMenu/WT_BG2.0_Home_v2.png", new Rect(0, 0, 2280, 1440), new Vector2(0.5f, 0.5f));
        addAsImmediateChild(_background.GetComponent<UIComponent>());

        SKUProfile.SKUProfileTexture titleInfo = Game.instance.skuProfile.getTexture(Game.instance.skuProfile.titleTextureURI);
        // The title is built rather than found. The SKU profile's texture size gives the source
        // rect, and its size, pivot and offset place the image, anchored left and top.
        _title = Game.instance.uiManager.createImageFromDownload(gameObject, "left", "top", Game.instance.skuProfile.titleTextureURI, new Rect(0, 0, titleInfo.textureSize.x, titleInfo.textureSize.y), titleInfo.size, titleInfo.pivot, titleInfo.offset);
        _title.gameObject.name = "title";
        addAsImmediateChild(_title);

        _settingsButton = getChild(name + "/settings_button", typeof(Button)) as Button;
        // Only the settings button copies its scene-placed local position into offset and
        // initialOffset, and it does so before its texture is bound.
        _settingsButton.GetComponent<UIComponent>().offset = new Vector2(_settingsButton.transform.localPosition.x, _settingsButton.transform.localPosition.y);
        _settingsButton.GetComponent<UIComponent>().initialOffset = _settingsButton.GetComponent<UIComponent>().offset;
        Game.instance.assetManager.setDownloadToButton(_settingsButton, "MainMenu/mainmenu_settings_btn.png", new Rect(0, 0, 213, 213), new Vector2(0.5f, 0.5f));
        // Every main menu button plays its click sound before it does anything else.
        _settingsButton.onClick.AddListener(delegate
        {
            Game.instance.soundManager.playSound("Sounds/click_5.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            showSettingsPopUp();
        });
        addAsImmediateChild(_settingsButton.GetComponent<UIComponent>());

        _trophyButton = getChild(name + "/trophy_button", typeof(Button)) as Button;
        Game.instance.assetManager.setDownloadToButton(_trophyButton, "MainMenu/mainmenu_trophyroom_btn.png", new Rect(0, 0, 213, 213), new Vector2(0.5f, 0.5f));
        _trophyButton.onClick.AddListener(delegate
        {
            Game.instance.soundManager.playSound("Sounds/click_5.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            // The state change is requested only while uiManager has no trophy menu, so a second
            // tap while one exists does nothing beyond the sound.
            if (Game.instance.uiManager.trophymenu == null)
            {
                Game.instance.changeState(Game.GameState.TrophyMenu, null);
            }
        });
        addAsImmediateChild(_trophyButton.GetComponent<UIComponent>());

        _playButton = getChild(name + "/play_button", typeof(Button)) as Button;
        Game.instance.assetManager.setDownloadToButton(_playButton, "MainMenu/mainmenu_playgame_btn.png", new Rect(0, 0, 805, 325), new Vector2(0.5f, 0.5f));
        _playButton.onClick.AddListener(delegate
        {
            Game.instance.soundManager.playSound("Sounds/click_4.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            // The menu parts are hidden only when the controller says stage select can be reached.
            // onPlayButtonPressed is called either way, so the controller decides what happens
            // when it can't.
            if (_controller.canGoToStageSelect())
            {
                toggleElements(false);
            }
            _controller.onPlayButtonPressed();
        });
        addAsImmediateChild(_playButton.GetComponent<UIComponent>());

        // This must come after _playButton is found, because the flash state sets that button's
        // material.
        updatePlayButtonFlashState();

        // Both characters and the starburst use the same find, bind and register steps.
        // toggleElements hides the starburst but never the two characters.
        _greenWuzzit = getChild(name + "/green_wuzzit", typeof(Image)) as Image;
        Game.instance.assetManager.setDownloadToImage(_greenWuzzit, "MainMenu/mainmenu_goomy1.png", new Rect(0, 0, 500, 759), new Vector2(0.5f, 0.5f));
        addAsImmediateChild(_greenWuzzit.GetComponent<UIComponent>());

        _orangeWuzzit = getChild(name + "/orange_wuzzit", typeof(Image)) as Image;
        Game.instance.assetManager.setDownloadToImage(_orangeWuzzit, "MainMenu/mainmenu_goomy2.png", new Rect(0, 0, 409, 484), new Vector2(0.5f, 0.5f));
        addAsImmediateChild(_orangeWuzzit.GetComponent<UIComponent>());

        _starburst = getChild(name + "/starburst", typeof(Image)) as Image;
        Game.instance.assetManager.setDownloadToImage(_starburst, "MainMenu/mainmenu_starburst.png", new Rect(0, 0, 1217, 996), new Vector2(0.5f, 0.5f));
        addAsImmediateChild(_starburst.GetComponent<UIComponent>());
    }

    protected override void Start()
    {
        base.Start();

        // The menu is placed at z 10 first. The animated branch below replaces the whole position,
        // z included, with the uiManager's world z.
        gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 10.0f);

        if (_controller != null && _controller.needsAnimTransition)
        {
            _background = getChild(name + "/background", typeof(Image)) as Image;
            float height = _background.GetComponent<RectTransform>().rect.height;
            // Puts the menu just above the visible area: half the screen height plus half the
            // background height. For a screen 1080 high and a background 1440 high it starts at y
            // 1260, so its lower edge touches the top of the screen; the tween then brings it to y
            // 0 in one second.
            gameObject.transform.localPosition = new Vector3(0, Game.instance.uiManager.screenRect.height * 0.5f + height * 0.5f, Game.instance.uiManager.transform.position.z);
            // The onMainMenuShown message goes to this object when the move ends. On this path the
            // exit listener is added only then, so unless the autoback branch below adds it, no
            // exit listener exists during the slide-in.
            iTween.MoveTo(
                gameObject,
                iTween.Hash(
                    "y", 0.0f,
                    "easeType", "easeOutQuint",
                    "loopType", "none",
                    "time", 1.0f,
                    "islocal", true,
                    "oncompletetarget",
                    gameObject,
                    "oncomplete",
                    "onMainMenuShown"
                )
            );
        }

        else
        {
            // With no slide-in, the exit listener is registered at once.
            _backButtonListener = delegate(Utils.AnonFunction self) { showExitGamePopUp(); };
            Game.instance.addBackButtonListener(_backButtonListener, Game.BackButtonPriority.Normal);
        }

        // Returning straight to stage select skips the menu UI. The null check stops a second exit
        // listener from being added when the non-animated branch already added one; if the
        // animated branch also ran, onMainMenuShown keeps the one added here.
        if (_controller != null && _controller.autobackToLevelSelect)
        {
            if (_backButtonListener == null)
            {
                _backButtonListener = delegate(Utils.AnonFunction self) { showExitGamePopUp(); };
                Game.instance.addBackButtonListener(_backButtonListener, Game.BackButtonPriority.Normal);
            }

            // Hides the menu parts, tells the controller the player came back from a game, then
            // opens the slot for Game.instance.currentStageID, all before the shade is made.
            toggleElements(false);
            _controller.backFromGame();
            _controller.onStageSlotPressed(Game.instance.currentStageID);

            // The black shade goes on the uiManager root, not on the menu, so the menu's hidden
            // parts don't affect it.
            UIComponent transitionShade = Game.instance.uiManager.createScreenShade(Game.instance.uiManager.gameObject);
            transitionShade.name = "transition_shade";
            transitionShade.GetComponent<Image>().color = Color.black;

            // The shade carries its own iTweenHandler. Its fadeDoneCallback destroys the shade's
            // object at once and drops the captured reference.
            iTweenHandler fader = transitionShade.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
            fader.fadeDoneCallback = delegate(GameObject tweenObject)
            {
                DestroyImmediate(fader.gameObject);
                fader = null;
            };

            // Fades the shade to alpha 0 over 0.6 seconds. The onFadeDone message goes to the
            // shade's handler, which is where fadeDoneCallback is attached.
            iTween.FadeTo(
                fader.gameObject,
                iTween.Hash(
                    "alpha", 0.0f,
                    "easeType", "linear",
                    "loopType", "none",
                    "time", 0.6f,
                    "islocal", true,
                    "oncompletetarget", fader.gameObject,
                    "oncomplete", "onFadeDone"
                )
            );
        }

        // The login widget is made last, after the autoback handling, and the controller is told
        // it is showing just as with the pop-ups.
        _loginWidget = getCurrentLoginWidget();

        if (_loginWidget != null)
        {
            _controller.onPopUpShow(_loginWidget);
        }
    }

    /// <summary>
    /// Reached through the oncomplete message at the end of the slide-in from Start. The null test
    /// stops it from adding a second listener when the autoback branch has already added one.
    /// </summary>
    private void onMainMenuShown()
    {
        if (_backButtonListener == null)
        {
            _backButtonListener = delegate(Utils.AnonFunction self) { showExitGamePopUp(); };
            Game.instance.addBackButtonListener(_backButtonListener, Game.BackButtonPriority.Normal);
        }
    }

    /// <summary>
    /// Returns null when no login is needed: either no school-platform integration is active, or
    /// the client is already connected, logged in or inited. Otherwise it builds the widget that
    /// matches the active platform; RaldeRa's not on the automatic return to level select, whose
    /// shade the widget's would replace.
    /// </summary>
    private UIComponent getCurrentLoginWidget()
    {
        // Each branch builds the same kind of custom UI under this object and differs only in
        // widget type and name. The TallaRex test uses "or", so either a lost connection or a
        // missing login brings up its widget, while the RaldeRa test uses "and".
        UIComponent widget = null;

        if (Game.instance.integrationState == Game.IntegrationState.TallaRex)
        {
            if (!Game.instance.glJSClient.isConnected || !Game.instance.glJSClient.isLoggedIn)
            {
                widget = Game.instance.uiManager.createCustomUI(
                    gameObject,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    new Rect(0, 0, 0, 0),
                    Vector2.zero,
                    new Vector2(0.5f, 0.5f),
                    Vector2.zero,
                    typeof(TallaRexLoginWidget));
                widget.name = "tallarex_widget";
            }
        }

        else if (Game.instance.integrationState == Game.IntegrationState.OpenEd)
        {
            if (!Game.instance.openEdClient.inited)
            {
                widget = Game.instance.uiManager.createCustomUI(
                    gameObject,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    new Rect(0, 0, 0, 0),
                    Vector2.zero,
                    new Vector2(0.5f, 0.5f),
                    Vector2.zero,
                    typeof(OpenEdLoginWidget));
                widget.name = "opened_widget";
            }
        }

        else if (Game.instance.integrationState == Game.IntegrationState.RaldeRa)
        {
            if (!Game.instance.bpClient.loggedin && !_controller.autobackToLevelSelect)
            {
                widget = Game.instance.uiManager.createCustomUI(
                    gameObject,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    new Rect(0, 0, 0, 0),
                    Vector2.zero,
                    new Vector2(0.5f, 0.5f),
                    Vector2.zero,
                    typeof(RaldeRaLoginWidget));
                widget.name = "raldera_widget";
            }
        }

        // onHide tells the controller the widget has gone and re-reads player_data through
        // updatePlayButtonFlashState, so the play button flash matches whatever player data exists
        // once the widget closes.
        if (widget != null)
        {
            widget.GetComponent<PlatformLoginWidget>().onHide = delegate(Utils.AnonFunction self)
            {
                _controller.onPopUpHidden(widget);
                updatePlayButtonFlashState();                
            };
        }

        return widget;
    }

    public override void onAdded(Controller controllerContext = null)
    {
        base.onAdded(controllerContext);
        // The "as" cast leaves _controller null when the context is missing or isn't a
        // MainMenuController.
        _controller = controllerContext as MainMenuController;
    }

    /// <summary>
    /// Doesn't tear down at once. It removes the exit listener, then slides the menu up to the same
    /// off-screen height Start uses. The oncomplete message reaches this object's onMainMenuHidden,
    /// which notifies the controller and runs the base teardown, so the object stays live for that
    /// one-second move.
    /// </summary>
    public override void destroy()
    {
        Game.instance.removeBackButtonListener(_backButtonListener);
        _backButtonListener = null;

        iTween.MoveTo(
            gameObject,
            iTween.Hash(
                "y", Game.instance.uiManager.screenRect.height * 0.5f + _background.GetComponent<RectTransform>().rect.height * 0.5f,
                "easeType", "easeOutQuint",
                "loopType", "none",
                "time", 1.0f,
                "islocal", true,
                "oncomplete",
                "onMainMenuHidden"
            )
        );
    }

    /// <summary>
    /// Skips the slide-out: the listener is removed and the base teardown runs at once, so neither
    /// the controller's onMainMenuHidden nor _title.destroy is called on this path.
    /// </summary>
    public void destroyImmediate()
    {
        Game.instance.removeBackButtonListener(_backButtonListener);
        _backButtonListener = null;

        base.destroy();
    }

    protected override void Update()
    {
        base.Update();

        if (_playBtnNeedsFlash)
        {
            // Worked example with _flashTime 1.5: after 0.75 s the percent is 0.5 and the tint is
            // 0.2 on the way up. At 1.5 s the tick is clamped, so the percent is exactly 1 and the
            // tint reaches 0.4, never beyond it.
            _flashTick = _flashTick + Time.deltaTime;
            if (_flashTick > _flashTime)
            {
                _flashTick = _flashTime;
            }

            float percent = _flashTick / _flashTime;
            float value = _flashSrc + (_flashDest - _flashSrc) * percent;
            _playButton.GetComponent<Image>().material.SetFloat("_TintAmount", value);
            
            if (percent >= 1.0f)
            {
                // The ends only ever take 0 or 0.4, so each test flips its end, and the tick
                // restarts. The next 1.5 s then runs from 0.4 back to 0.
                _flashDest = _flashDest > 0.0f ? 0.0f : 0.4f;
                _flashSrc = _flashSrc > 0.0f ? 0.0f : 0.4f;
                _flashTick = 0.0f;
            }
        }

    }

    /// <summary>
    /// Hides or shows the title, starburst and the three buttons; the background and both
    /// characters stay as they are.
    /// </summary>
    public void toggleElements(bool show)
    {
        _settingsButton.gameObject.SetActive(show);
        _playButton.gameObject.SetActive(show);
        _trophyButton.gameObject.SetActive(show);
        _title.gameObject.SetActive(show);
        _starburst.gameObject.SetActive(show);
    }

    public void updatePlayButtonFlashState()
    {
        // With no player_data stored, the player counts as new and the flash is switched on.
        bool needsFTUE = true;
        JsonData playerData = Game.instance.persistence.getData("player_data");
        if (playerData != null)
        {
            // needsFTUE is stored as text. bool.Parse accepts only true or false, in any letter
            // case, and throws on any other text.
            needsFTUE = bool.Parse(playerData["needsFTUE"].ToString());
        }

        if (needsFTUE)
        {
            // Switching on assigns playFlashMat and restarts the pulse from 0 toward 0.4 over 1.5
            // s, so a second call while already flashing restarts the cycle from 0.
            _playButton.GetComponent<UIComponent>().setMaterial(Game.instance.uiManager.playFlashMat);
            _playBtnNeedsFlash = true;
            _flashDest = 0.4f;
            _flashSrc = 0.0f;
            _flashTick = 0.0f;
            _flashTime = 1.5f;
        }
        else
        {
            // Switching off clears the material and stops Update from writing the tint.
            _playButton.GetComponent<UIComponent>().setMaterial(null);
            _playBtnNeedsFlash = false;
        }
    }

    /// <summary>
    /// Builds the settings close path once and uses it for both the back button, at High priority,
    /// and the pop-up's close button. The delegate receives itself as self, which lets it remove
    /// its own registration whichever way it is triggered.
    /// </summary>
    private Utils.AnonFunction addCloseHandlersToSettings()
    {
        Utils.AnonFunction settingsBBL = delegate(Utils.AnonFunction self)
        {
            Game.instance.removeBackButtonListener(self);
            _controller.onPopUpHidden(_settingsPopUp.ui);
            // Slides the pop-up down until its top edge passes the bottom of the screen: minus
            // half the screen height minus half its height. The completion message goes to this
            // MainMenu, not to the pop-up's handler, so onSettingsPopUpHidden destroys the pop-up
            // and clears the field.
            iTween.MoveTo(
                _settingsPopUp.ui.gameObject,
                iTween.Hash(
                    "y", -(Game.instance.uiManager.screenRect.height * 0.5f + _settingsPopUp.height * 0.5f),
                    "easeType", "easeOutQuint",
                    "loopType", "none",
                    "time", 0.5f,
                    "islocal", true,
                    "oncompletetarget", gameObject,
                    "oncomplete", "onSettingsPopUpHidden"
                )
            );
        };

        Game.instance.addBackButtonListener(settingsBBL, Game.BackButtonPriority.High);

        // The close button calls settingsBBL with itself, so both close routes run the same
        // removal and slide-out.
        _settingsPopUp.addCloseButton(delegate
        {
            settingsBBL(settingsBBL);
        });

        return settingsBBL;
    }

    private void showSettingsPopUp()
    {
        // A second tap while the pop-up exists does nothing, because the field is cleared only
        // after the slide-out ends.
        if (_settingsPopUp == null)
        {
            JsonData playerData = Game.instance.persistence.getData("player_data");

            _settingsPopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(310.0f, "settings_popup", gameObject, "center", "center", new Vector2(0.5f, 0.5f), Vector2.zero);

            // The close handlers are attached right after creation, so the back-button listener
            // exists before the lock below is raised and before any child is built.
            addCloseHandlersToSettings();

            //lock back button while popup is in motion
            Game.instance.backButtonLocked = true;
            //background for music and sound
            UIComponent musicSbase = Game.instance.uiManager.createButtonFromDownload(_settingsPopUp.ui.gameObject, string.Empty, string.Empty, "Settings/settings_sliderbase.png", new Rect(0, 0, 662, 128), new Vector2(331.0f, 64.0f), new Vector2(0.5f, 0.5f), new Vector2(0, 43));
            // The slider bases are buttons, and the label and knob on each ignore clicks, so a tap
            // anywhere on the bar reaches the base's toggle handler.
            musicSbase.name = "music_slider_base";

            UIComponent musicLabel = Game.instance.uiManager.createText(musicSbase.gameObject, string.Empty, string.Empty, "Music", Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(150, 80), new Vector2(-62, -3));
            musicLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            musicLabel.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
            musicLabel.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            musicLabel.name = "label";

            // Knob positions inside a slider base: x 131 when on, x 65 when off, both 5 down. Both
            // knobs are created at the on position and moved once the stored flags are read.
            Vector2 onOffset = new Vector2(131.0f, -5.0f);
            Vector2 offOffset = new Vector2(65.0f, -5.0f);

            UIComponent musicKnob = Game.instance.uiManager.createImageFromDownload(musicSbase.gameObject, string.Empty, string.Empty, "Settings/settings_thumb.png", new Rect(0, 0, 160, 160), new Vector2(80, 80), new Vector2(0.5f, 0.5f), onOffset);
            musicKnob.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            musicKnob.name = "knob";

            // create and position sound slider
            UIComponent soundSbase = Game.instance.uiManager.createButtonFromDownload(_settingsPopUp.ui.gameObject, string.Empty, string.Empty, "Settings/settings_sliderbase.png", new Rect(0, 0, 662, 128), new Vector2(331.0f, 64.0f), new Vector2(0.5f, 0.5f), new Vector2(0, 128));
            soundSbase.name = "sound_slider_base";

            UIComponent soundLabel = Game.instance.uiManager.createText(soundSbase.gameObject, string.Empty, string.Empty, "Sound", Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(150, 80), new Vector2(-62, -3));
            soundLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            soundLabel.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
            soundLabel.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            soundLabel.name = "label";

            UIComponent soundKnob = Game.instance.uiManager.createImageFromDownload(soundSbase.gameObject, string.Empty, string.Empty, "Settings/settings_thumb.png", new Rect(0, 0, 160, 160), new Vector2(80, 80), new Vector2(0.5f, 0.5f), onOffset);
            soundKnob.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            soundKnob.name = "knob";

            UIComponent fadedDivider = Game.instance.uiManager.createImageFromDownload(_settingsPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider_faded.png", new Rect(0, 0, 643, 8), new Vector2(321.5f, 4.0f), new Vector2(0.5f, 0.5f), new Vector2(0, 191));
            fadedDivider.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            fadedDivider.name = "faded_divider";

            UIComponent baseDivider = Game.instance.uiManager.createImageFromDownload(_settingsPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391.0f, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 15));
            baseDivider.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            baseDivider.name = "base_divider";

            UIComponent settingsLabel = Game.instance.uiManager.createText(_settingsPopUp.ui.gameObject, string.Empty, string.Empty, "Settings", Game.instance.uiManager.obelixProFontPrefab, 40, new Vector2(400, 80), new Vector2(0, 214));
            settingsLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            settingsLabel.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            settingsLabel.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            settingsLabel.name = "settings_label";

            // Credits and reset each open a pop-up that deactivates this settings pop-up until
            // that pop-up closes.
            UIComponent creditsButton = Game.instance.uiManager.createButtonFromDownload(_settingsPopUp.ui.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, -89));
            creditsButton.name = "credits_button";
            creditsButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                Game.instance.soundManager.playSound("Sounds/click_5.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
                showCreditsPopUp();
            });

            UIComponent creditLabel = Game.instance.uiManager.createImageFromDownload(creditsButton.gameObject, string.Empty, string.Empty, "Settings/settings_creditstext.png", new Rect(0, 0, 365, 110), new Vector2(182.5f, 55), new Vector2(0.5f, 0.5f), new Vector2(0, 9));
            creditLabel.name = "label";

            UIComponent resetButton = Game.instance.uiManager.createButtonFromDownload(_settingsPopUp.ui.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, -192));
            resetButton.name = "reset_button";
            resetButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                Game.instance.soundManager.playSound("Sounds/click_5.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
                showResetGamePopUp();
            });
            // The reset button is drawn at 0.7 scale and its label at 1.3 inside it, so the label
            // ends up at 0.91 of its texture size.
            resetButton.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);

            UIComponent resetLabel = Game.instance.uiManager.createImageFromDownload(resetButton.gameObject, string.Empty, string.Empty, "Settings/settings_resetgametext.png", new Rect(0, 0, 365, 110), new Vector2(182.5f, 55), new Vector2(0.5f, 0.5f), new Vector2(0, 6));
            resetLabel.name = "label";
            resetLabel.transform.localScale = new Vector3(1.3f, 1.3f, 1.0f);

            // With no player_data yet the player is new and both are on; otherwise musicOn and
            // soundOn are stored as "true" or "false" text.
            bool musicMuted = playerData != null && !bool.Parse(playerData["musicOn"].ToString());
            // These flags are captured by the slider handlers below, which overwrite them on every
            // click.
            bool soundMuted = playerData != null && !bool.Parse(playerData["soundOn"].ToString());

            // Knobs for settings that are off move to the off position; with no player_data both
            // stay on.
            musicKnob.transform.localPosition = musicMuted ? offOffset : onOffset;
            soundKnob.transform.localPosition = soundMuted ? offOffset : onOffset;

            musicSbase.GetComponent<Button>().onClick.AddListener(delegate
            {
                // The toggle reads the live volume rather than the stored flag. The two
                // assignments leave musicMuted equal to whether the volume was above 0, so a click
                // while music plays mutes it and a click while muted restores volume 1.
                bool on = Game.instance.soundManager.musicVolume > 0.0f;
                musicMuted = !on;
                musicMuted = !musicMuted;
                // bool.ToString writes True or False with a capital letter, and the bool.Parse
                // reads in this class accept either case, so the saved value reads back correctly.
                Game.instance.persistence.saveDataToServer("player_data", Utils.Hash("musicOn", (!musicMuted).ToString()));
                musicKnob.transform.localPosition = musicMuted ? offOffset : onOffset;
                // The volume goes to 0 or 1 only, and liveUpdateSoundVolumes applies it before the
                // click sound plays.
                Game.instance.soundManager.musicVolume = musicMuted ? 0.0f : 1.0f;
                Game.instance.soundManager.liveUpdateSoundVolumes();
                Game.instance.soundManager.playSound("Sounds/click_2.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            });

            // The same toggle for sound effects, saved as soundOn and applied to soundVolume.
            soundSbase.GetComponent<Button>().onClick.AddListener(delegate
            {
                bool on = Game.instance.soundManager.soundVolume > 0.0f;
                soundMuted = !on;
                soundMuted = !soundMuted;
                Game.instance.persistence.saveDataToServer("player_data", Utils.Hash("soundOn", (!soundMuted).ToString()));
                soundKnob.transform.localPosition = soundMuted ? offOffset : onOffset;
                Game.instance.soundManager.soundVolume = soundMuted ? 0.0f : 1.0f;
                Game.instance.soundManager.liveUpdateSoundVolumes();
                Game.instance.soundManager.playSound("Sounds/click_2.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
            });

            // The controller is told the pop-up is showing before the slide-in starts.
            _controller.onPopUpShow(_settingsPopUp.ui);

            // This callback clears the back-button lock when the slide-in ends. The settings close
            // path sends its completion to MainMenu instead, so this callback is never replaced.
            iTweenHandler settingsPopUpHandler = _settingsPopUp.ui.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
            settingsPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
            {
                Game.instance.backButtonLocked = false;
            };

            // It starts half the screen height plus half the pop-up height above centre, just off
            // the top, then moves to 0 over 0.5 s.
            _settingsPopUp.ui.transform.localPosition = new Vector3(0.0f, Game.instance.uiManager.screenRect.height * 0.5f + _settingsPopUp.height * 0.5f, 0.0f);
            iTween.MoveTo(
                _settingsPopUp.ui.gameObject,
                iTween.Hash(
                    "y", 0.0f,
                    "easeType", "easeOutQuint",
                    "loopType", "none",
                    "time", 0.5f,
                    "islocal", true,
                    "oncompletetarget", settingsPopUpHandler.gameObject,
                    "oncomplete", "onMoveDone"
                )
            );
        }
    }

    /// <summary>
    /// Re-reads the music and sound flags from player_data and moves the knobs of the open settings
    /// pop-up, found by the names given when it was built. It needs player_data with musicOn and
    /// soundOn and needs _settingsPopUp to exist. handleResetGameData meets both: it calls this
    /// right after saving both flags as "true", while settings is still open and deactivated.
    /// </summary>
    private void updateSettingsSoundKnobs()
    {
        JsonData playerData = Game.instance.persistence.getData("player_data");
        Vector2 onOffset = new Vector2(131.0f, -5.0f);
        Vector2 offOffset = new Vector2(65.0f, -5.0f);

        UIComponent musicSbase = _settingsPopUp.ui.transform.Find("music_slider_base").GetComponent<UIComponent>();
        UIComponent musicKnob = musicSbase.transform.Find("knob").GetComponent<UIComponent>();

        UIComponent soundSbase = _settingsPopUp.ui.transform.Find("sound_slider_base").GetComponent<UIComponent>();
        UIComponent soundKnob = soundSbase.transform.Find("knob").GetComponent<UIComponent>();

        bool musicMuted = !bool.Parse(playerData["musicOn"].ToString());
        bool soundMuted = !bool.Parse(playerData["soundOn"].ToString());

        musicKnob.transform.localPosition = musicMuted ? offOffset : onOffset;
        soundKnob.transform.localPosition = soundMuted ? offOffset : onOffset;
    }

    /// <summary>
    /// Runs as the completion message of the settings slide-out. Once the field is cleared,
    /// showSettingsPopUp can build a fresh pop-up.
    /// </summary>
    private void onSettingsPopUpHidden()
    {
        _settingsPopUp.ui.destroy();
        _settingsPopUp = null;
    }

    private void showExitGamePopUp()
    {
        // The closures are built on every call, but the pop-up, its handler and the listener are
        // made only when no exit pop-up exists. closeCallback can be reached only through the
        // close button or the High-priority listener, and both are created in that same branch,
        // where exitPopUpHandler is set.
        iTweenHandler exitPopUpHandler = null;
        Utils.AnonFunction backBtnPressed = null;
        UnityAction closeCallback = delegate()
        {
            // The destroy callback is attached at close time, just before the slide-out. The
            // slide-in tween has no oncomplete, so this callback runs only after the slide-out.
            exitPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
            {
                _exitGamePopUp.ui.gameObject.SetActive(true);
                _exitGamePopUp.ui.destroy();
                _exitGamePopUp = null;
            };

            // The listener is removed as the close starts, so a back press during the slide-out
            // can only reach other listeners. If it reaches the menu's exit listener,
            // showExitGamePopUp does nothing, because _exitGamePopUp is still set.
            _controller.onPopUpHidden(_exitGamePopUp.ui);
            Game.instance.removeBackButtonListener(backBtnPressed);

            iTween.MoveTo(
            _exitGamePopUp.ui.gameObject,
            iTween.Hash(
                "y", -(Game.instance.uiManager.screenRect.height * 0.5f + _exitGamePopUp.height * 0.5f),
                "easeType", "easeOutQuint",
                "loopType", "none",
                "time", 0.5f,
                "islocal", true,
                "oncompletetarget", exitPopUpHandler.gameObject,
                "oncomplete", "onMoveDone"
            )
        );
        };

        // backBtnPressed ignores self and goes through closeCallback, which removes it through the
        // captured variable. Declaring the variable as null first lets closeCallback capture it
        // before it is assigned.
        backBtnPressed = delegate(Utils.AnonFunction self)
        {
            closeCallback();
        };

        if (_exitGamePopUp == null)
        {
            _exitGamePopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(75.0f, "exitgame_popup", gameObject, "center", "center", new Vector2(0.5f, 0.5f), Vector2.zero);
            exitPopUpHandler = _exitGamePopUp.ui.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
            _exitGamePopUp.addCloseButton(closeCallback);

            UIComponent askLabel = Game.instance.uiManager.createText(_exitGamePopUp.ui.gameObject, string.Empty, string.Empty, "Are you sure you want to exit the game?", Game.instance.uiManager.obelixProFontPrefab, 28, new Vector2(400, 80), new Vector2(0, 29));
            askLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            askLabel.GetComponent<Text>().color = new Color(239.0f / 255.0f, 239.0f / 255.0f, 206.0f / 255.0f);
            askLabel.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            askLabel.name = "ask_label";

            // Yes quits the game outright. Cancelling is left to the close button and the back
            // button.
            UIComponent yesButton = Game.instance.uiManager.createButtonFromDownload(_exitGamePopUp.ui.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, -83));
            yesButton.name = "ok_button";
            yesButton.GetComponent<Button>().onClick.AddListener(delegate 
            {                                
                Game.instance.quit();
            });
            yesButton.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);

            UIManager.ShadowedText yesLabel = Game.instance.uiManager.createShadowedText("ok_label", yesButton.gameObject, string.Empty, string.Empty, "YES", Game.instance.uiManager.obelixProFontPrefab, 50, new Vector2(200, 80), new Vector2(0, 0));
            yesLabel.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            yesLabel.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            yesLabel.text.GetComponent<Text>().color = new Color(254.0f / 255.0f, 195.0f / 255.0f, 11.0f / 255.0f);
            yesLabel.text.transform.localPosition = new Vector3(0, 4, 0);
            yesLabel.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            yesLabel.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;

            // Order: tell the controller, register the listener at High rather than the menu's
            // Normal priority, move the pop-up off the top, then slide it to 0.
            _controller.onPopUpShow(_exitGamePopUp.ui);
            Game.instance.addBackButtonListener(backBtnPressed, Game.BackButtonPriority.High);
            _exitGamePopUp.ui.transform.localPosition = new Vector3(0.0f, Game.instance.uiManager.screenRect.height * 0.5f + _exitGamePopUp.height * 0.5f, _exitGamePopUp.ui.transform.localPosition.z);
            iTween.MoveTo(
            _exitGamePopUp.ui.gameObject,
            iTween.Hash(
                "y", 0.0f,
                "easeType", "easeOutQuint",
                "loopType", "none",
                "time", 0.5f,
                "islocal", true
            )
        );
        }
    }

    private void showResetGamePopUp()
    {
        // Opens only when neither reset pop-up is up, so tapping reset again while the did-reset
        // pop-up shows does nothing. Settings is deactivated rather than closed, so its field
        // stays set and its own listener stays registered.
        if (_resetGamePopUp == null && _gameDidResetPopUp == null)
        {

            _settingsPopUp.ui.gameObject.SetActive(false);
            _controller.onResetGamePopUpShow();

            _resetGamePopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(200.0f, "reset_game_popup", gameObject, "center", "center", new Vector2(0.5f, 0.5f), Vector2.zero);

            iTweenHandler resetPopUpHandler = _resetGamePopUp.ui.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;

            // The cancel path, shared by the back button and the close button. It removes itself,
            // locks the back button for the slide-out, and on completion reactivates settings,
            // destroys this pop-up and unlocks.
            Utils.AnonFunction resetGameBBL = delegate(Utils.AnonFunction self)
            {
                Game.instance.removeBackButtonListener(self);
                Game.instance.backButtonLocked = true;
                // Replacing moveDoneCallback here means the slide-out's completion runs this
                // cleanup instead of the unlock set up for the slide-in.
                resetPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
                {
                    _settingsPopUp.ui.gameObject.SetActive(true);
                    _resetGamePopUp.ui.destroy();
                    _resetGamePopUp = null;

                    Game.instance.backButtonLocked = false;
                };

                iTween.MoveTo(
                    _resetGamePopUp.ui.gameObject,
                    iTween.Hash(
                        "y", -(Game.instance.uiManager.screenRect.height * 0.5f + _resetGamePopUp.height * 0.5f),
                        "easeType", "easeOutQuint",
                        "loopType", "none",
                        "time", 0.5f,
                        "islocal", true,
                        "oncompletetarget", resetPopUpHandler.gameObject,
                        "oncomplete", "onMoveDone"
                    )
                );
            };

            // The listener is registered before the lock goes up, so it is in place even though
            // back presses are ignored until the slide-in ends.
            Game.instance.addBackButtonListener(resetGameBBL, Game.BackButtonPriority.High);

            //lock back button while popup is in motion
            Game.instance.backButtonLocked = true;

            // The close button calls resetGameBBL with itself, so both close routes run the same
            // removal and cleanup.
            _resetGamePopUp.addCloseButton(delegate()
            {
                resetGameBBL(resetGameBBL);
            });

            UIComponent baseDivider = Game.instance.uiManager.createImageFromDownload(_resetGamePopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391.0f, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -52));
            baseDivider.name = "base_divider";

            UIComponent askLabel = Game.instance.uiManager.createText(_resetGamePopUp.ui.gameObject, string.Empty, string.Empty, "Are you sure you want to reset the game?", Game.instance.uiManager.obelixProFontPrefab, 28, new Vector2(400, 80), new Vector2(0, 92));
            askLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            askLabel.GetComponent<Text>().color = new Color(239.0f / 255.0f, 239.0f / 255.0f, 206.0f / 255.0f);
            askLabel.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            askLabel.name = "ask_label";

            UIComponent deleteLabel = Game.instance.uiManager.createText(_resetGamePopUp.ui.gameObject, string.Empty, string.Empty, "All progress will be deleted", Game.instance.uiManager.obelixProFontPrefab, 18, new Vector2(300, 80), new Vector2(0, -21));
            deleteLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            deleteLabel.GetComponent<Text>().color = new Color(53.0f / 255.0f, 56.0f / 255.0f, 45.0f / 255.0f);
            deleteLabel.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            deleteLabel.name = "delete_message";

            UIComponent continueButton = Game.instance.uiManager.createButtonFromDownload(_resetGamePopUp.ui.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, -142));
            continueButton.name = "continue_button";
            // The confirm path removes the cancel listener through its variable, locks the back
            // button, and resets the data before the slide-out starts. On completion it destroys
            // this pop-up and opens the did-reset pop-up, leaving settings deactivated. The lock
            // stays held until the did-reset pop-up finishes sliding in.
            continueButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                Game.instance.removeBackButtonListener(resetGameBBL);

                Game.instance.backButtonLocked = true;
                handleResetGameData();
                Game.instance.soundManager.playSound("Sounds/click_2.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
                resetPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
                {
                    _resetGamePopUp.ui.destroy();
                    _resetGamePopUp = null;
                    showDidResetGamePopUp();
                };
                iTween.MoveTo(
                    _resetGamePopUp.ui.gameObject,
                    iTween.Hash(
                        "y", -(Game.instance.uiManager.screenRect.height * 0.5f + _resetGamePopUp.height * 0.5f),
                        "easeType", "easeOutQuint",
                        "loopType", "none",
                        "time", 0.5f,
                        "islocal", true,
                        "oncompletetarget", resetPopUpHandler.gameObject,
                        "oncomplete", "onMoveDone"
                    )
                );
            });
            continueButton.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);

            UIComponent continueLabel = Game.instance.uiManager.createImageFromDownload(continueButton.gameObject, string.Empty, string.Empty, "Settings/settings_continuetext.png", new Rect(0, 0, 426, 112), new Vector2(213.0f, 56.0f), new Vector2(0.5f, 0.5f), new Vector2(0, 9));
            continueLabel.name = "label";

            //callback for when tween is done
            resetPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
            {
                // The initial callback only unlocks after the slide-in. The cancel and confirm
                // paths each replace it before their own slide-out.
                Game.instance.backButtonLocked = false;
            };

            // Starts just above the screen, then moves to 0 over 0.5 s with the completion message
            // sent to its handler.
            _resetGamePopUp.ui.transform.localPosition = new Vector3(0.0f, Game.instance.uiManager.screenRect.height * 0.5f + _resetGamePopUp.height * 0.5f, _resetGamePopUp.ui.transform.localPosition.z);

            iTween.MoveTo(
                _resetGamePopUp.ui.gameObject,
                iTween.Hash(
                    "y", 0.0f,
                    "easeType", "easeOutQuint",
                    "loopType", "none",
                    "time", 0.5f,
                    "islocal", true,
                    "oncompletetarget", resetPopUpHandler.gameObject,
                    "oncomplete", "onMoveDone"
                )
            );
        }
    }

    private void showDidResetGamePopUp()
    {
        // Shown only from the confirm path of the reset pop-up, while settings is still
        // deactivated and the back button locked.
        if(_gameDidResetPopUp == null)
        {
            _gameDidResetPopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(200.0f, "did_reset_game_popup", gameObject, "center", "center", new Vector2(0.5f, 0.5f), Vector2.zero);

            iTweenHandler didResetPopUpHandler = _gameDidResetPopUp.ui.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;

            // The one close path for the OK button, the close button and the back button. Each
            // calls it with itself so its first line can remove the registration.
            Utils.AnonFunction didResetBBL = delegate(Utils.AnonFunction self)
            {
                Game.instance.removeBackButtonListener(self);

                Game.instance.backButtonLocked = true;
                Game.instance.soundManager.playSound("Sounds/click_2.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
                // The controller gets onResetGamePopUpHidden with the settings UI when the close
                // starts, while settings itself is reactivated only when the slide-out ends.
                _controller.onResetGamePopUpHidden(_settingsPopUp.ui);
                didResetPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
                {
                    Game.instance.backButtonLocked = false;
                    _settingsPopUp.ui.gameObject.SetActive(true);
                    _gameDidResetPopUp.ui.destroy();
                    _gameDidResetPopUp = null;
                };

                iTween.MoveTo(
                    _gameDidResetPopUp.ui.gameObject,
                    iTween.Hash(
                        "y", -(Game.instance.uiManager.screenRect.height * 0.5f + _gameDidResetPopUp.height * 0.5f),
                        "easeType", "easeOutQuint",
                        "loopType", "none",
                        "time", 0.5f,
                        "islocal", true,
                        "oncompletetarget", didResetPopUpHandler.gameObject,
                        "oncomplete", "onMoveDone"
                    )
                );
            };

            Game.instance.addBackButtonListener(didResetBBL, Game.BackButtonPriority.High);

            // The lock is raised again although the confirm path already set it. The slide-in
            // callback below is what clears it.
            Game.instance.backButtonLocked = true;

            _gameDidResetPopUp.addCloseButton(delegate()
            {
                didResetBBL(didResetBBL);
            });

            UIComponent baseDivider = Game.instance.uiManager.createImageFromDownload(_gameDidResetPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider.png", new Rect(0, 0, 782, 549), new Vector2(391.0f, 274.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -11));
            baseDivider.name = "base_divider";

            UIComponent okButton = Game.instance.uiManager.createButtonFromDownload(_gameDidResetPopUp.ui.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, -132));
            okButton.name = "ok_button";
            okButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                didResetBBL(didResetBBL);
            });

            okButton.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
            UIComponent okLabel = Game.instance.uiManager.createImageFromDownload(okButton.gameObject, string.Empty, string.Empty, "Settings/settings_oktext.png", new Rect(0, 0, 160, 119), new Vector2(80.0f, 59.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 9));
            okLabel.name = "label";

            UIComponent resetLabel = Game.instance.uiManager.createText(_gameDidResetPopUp.ui.gameObject, string.Empty, string.Empty, "GAME RESET", Game.instance.uiManager.obelixProFontPrefab, 45, new Vector2(400, 80), new Vector2(0, 6));
            resetLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            resetLabel.GetComponent<Text>().color = new Color(202.0f / 255.0f, 202.0f / 255.0f, 175.0f / 255.0f);
            resetLabel.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            resetLabel.name = "reset_message";

            UIComponent checkmark = Game.instance.uiManager.createImageFromDownload(_gameDidResetPopUp.ui.gameObject, string.Empty, string.Empty, "Settings/settings_resetcheckmark.png", new Rect(0, 0, 234, 264), new Vector2(117.0f, 132.0f), new Vector2(0.5f, 0.5f), new Vector2(0, 110));
            checkmark.name = "checkmark";

            didResetPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
            {
                Game.instance.backButtonLocked = false;
            };

            // Starts just off the top like the other pop-ups, then moves to 0 over 0.5 s.
            _gameDidResetPopUp.ui.transform.localPosition = new Vector3(0.0f, Game.instance.uiManager.screenRect.height * 0.5f + _gameDidResetPopUp.height * 0.5f, 0.0f);

            iTween.MoveTo(
                _gameDidResetPopUp.ui.gameObject,
                iTween.Hash(
                    "y", 0.0f,
                    "easeType", "easeOutQuint",
                    "loopType", "none",
                    "time", 0.5f,
                    "islocal", true,
                    "oncompletetarget", didResetPopUpHandler.gameObject,
                    "oncomplete", "onMoveDone"
                )
            );
        }
    }

    private void showCreditsPopUp()
    {
        if (_creditsPopUp == null)
        {
            // Credits replace settings on screen: settings is deactivated and the controller told
            // before the credits pop-up is built, and closing the credits reverses both.
            _settingsPopUp.ui.gameObject.SetActive(false);
            _controller.onCreditsPopUpShow();

            _creditsPopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(310.0f, "credits_popup", gameObject, "center", "center", new Vector2(0.5f, 0.5f), Vector2.zero);

            iTweenHandler creditPopUpHandler = _creditsPopUp.ui.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;

            // The close path locks first, then removes its own listener. The controller's
            // onCreditsPopUpHidden gets the settings UI before the slide-out starts, while
            // settings is reactivated and the lock cleared only after the slide-out ends.
            Utils.AnonFunction creditsBBL = delegate(Utils.AnonFunction self)
            {
                Game.instance.backButtonLocked = true;
                Game.instance.removeBackButtonListener(self);

                creditPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
                {
                    _settingsPopUp.ui.gameObject.SetActive(true);
                    _creditsPopUp.ui.destroy();
                    _creditsPopUp = null;

                    Game.instance.backButtonLocked = false;
                };
                _controller.onCreditsPopUpHidden(_settingsPopUp.ui);
                iTween.MoveTo(
                    _creditsPopUp.ui.gameObject,
                    iTween.Hash(
                        "y", -(Game.instance.uiManager.screenRect.height * 0.5f + _creditsPopUp.height * 0.5f),
                        "easeType", "easeOutQuint",
                        "loopType", "none",
                        "time", 0.5f,
                        "islocal", true,
                        "oncompletetarget", creditPopUpHandler.gameObject,
                        "oncomplete", "onMoveDone"
                    )
                );
            };

            // Registered at High priority before the lock is raised, like the other pop-ups.
            Game.instance.addBackButtonListener(creditsBBL, Game.BackButtonPriority.High);

            Game.instance.backButtonLocked = true;

            _creditsPopUp.addCloseButton(delegate()
            {
                creditsBBL(creditsBBL);
            });

            UIComponent topDivider = Game.instance.uiManager.createImageFromDownload(_creditsPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider_faded.png", new Rect(0, 0, 643, 8), new Vector2(321.5f, 4.0f), new Vector2(0.5f, 0.5f), new Vector2(0, 238));
            topDivider.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            topDivider.name = "faded_divider_one";

            UIComponent bottomDivider = Game.instance.uiManager.createImageFromDownload(_creditsPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider_faded.png", new Rect(0, 0, 643, 8), new Vector2(321.5f, 4.0f), new Vector2(0.5f, 0.5f), new Vector2(0, -229));
            bottomDivider.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            bottomDivider.name = "faded_divider_two";

            //empty node
            UIComponent creditsTextNode = Game.instance.uiManager.createEmptyUIObject(_creditsPopUp.ui.gameObject, string.Empty, string.Empty, new Vector2(350.0f, 1600.0f), new Vector2(0, -566));
            creditsTextNode.name = "credits_text_node";

            //credits scrollview
            UIComponent creditsPopUp_scrollview = Game.instance.uiManager.createScrollView(_creditsPopUp.ui.gameObject, creditsTextNode.gameObject, string.Empty, string.Empty, Vector2.zero, new Vector2(0, 4.5f));
            creditsPopUp_scrollview.name = "credits_scrollview";
            creditsPopUp_scrollview.GetComponent<Mask>().showMaskGraphic = false;
            creditsPopUp_scrollview.GetComponent<ScrollRect>().horizontal = false;
            creditsPopUp_scrollview.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 360.0f);
            creditsPopUp_scrollview.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 462.0f);
            // Reparenting after the size calls keeps the content node out of the scroll view's
            // layout until its viewport rect is fixed.
            creditsTextNode.transform.SetParent(creditsPopUp_scrollview.transform);

            // Three text layers of the same size, font size and top-centred alignment are stacked
            // on the node at 0, 0, each with its own colour. This first one holds group headings
            // with a rule line under each. The rows of all three line up only through the counted
            // line breaks, so adding or removing one break in any layer shifts every later row
            // against the other two.
            UIComponent layer1Text = Game.instance.uiManager.createText(creditsTextNode.gameObject, string.Empty, string.Empty, string.Empty, Game.instance.uiManager.obelixProFontPrefab, 20, new Vector2(350, 1600), new Vector2(0, 0));
            layer1Text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            layer1Text.GetComponent<Text>().alignment = TextAnchor.UpperCenter;
            layer1Text.GetComponent<Text>().color = new Color(35.0f / 255.0f, 39.0f / 255.0f, 35.0f / 255.0f);
            layer1Text.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            layer1Text.name = "credits_layer_one";
            layer1Text.GetComponent<Text>().text = "Lanternfish Labs";
            layer1Text.GetComponent<Text>().text += "\n" + "-----------------------";
            layer1Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n";
            layer1Text.GetComponent<Text>().text += "Harborlight Studio:";
            layer1Text.GetComponent<Text>().text += "\n" + "-----------------------";
            layer1Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n";
            layer1Text.GetComponent<Text>().text += "Copperleaf Interactive:";
            layer1Text.GetComponent<Text>().text += "\n" + "-----------------------";

            // Role headings. Three leading breaks put the first heading on row 3, below the first
            // group heading on row 0 and its rule on row 1.
            UIComponent layer2Text = Game.instance.uiManager.createText(creditsTextNode.gameObject, string.Empty, string.Empty, string.Empty, Game.instance.uiManager.obelixProFontPrefab, 20, new Vector2(350, 1600), new Vector2(0, 0));
            layer2Text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            layer2Text.GetComponent<Text>().alignment = TextAnchor.UpperCenter;
            layer2Text.GetComponent<Text>().color = new Color(163.0f / 255.0f, 218.0f / 255.0f, 63.0f / 255.0f);
            layer2Text.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            layer2Text.name = "credits_layer_two";
            layer2Text.GetComponent<Text>().text = "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "CREATIVE DIRECTION:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "EDUCATION GURU:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "EXECUTIVE PRODUCER:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "MATH GUY:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "ENGINEERING:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "EXECUTIVE PRODUCER:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "CREATIVE LEAD:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "ART DIRECTOR:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "ILLUSTRATORS:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "MUSIC:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "ENGINEERING:";
            layer2Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n" + "\n";
            layer2Text.GetComponent<Text>().text += "PRODUCER:";

            // Names, left at createText's default colour. Four leading breaks put the first name
            // on row 4, directly under the role heading on row 3, and the three-break gaps that
            // follow match the gaps in the heading layer.
            UIComponent layer3Text = Game.instance.uiManager.createText(creditsTextNode.gameObject, string.Empty, string.Empty, string.Empty, Game.instance.uiManager.obelixProFontPrefab, 20, new Vector2(350, 1600), new Vector2(0, 0));
            layer3Text.GetComponent<Text>().alignment = TextAnchor.UpperCenter;
            layer3Text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            layer3Text.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            layer3Text.name = "credits_layer_three";
            layer3Text.GetComponent<Text>().text = "\n" + "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Nolan Pryce" + "\n";
            layer3Text.GetComponent<Text>().text += "Celia Marsh";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Ruth Okafor";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Trent Vasquez";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Howard Lindqvist";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Lead - Owen Castillo" + "\n";
            layer3Text.GetComponent<Text>().text += "Felix Brandt";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Grant Holloway";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Dean Whitford";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Victor Nakamura";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Bluefinch Audio" + "\n";
            layer3Text.GetComponent<Text>().text += "Tobias Renner";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Lionel Ashby";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n" + "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Marco Ventresca" + "\n";
            layer3Text.GetComponent<Text>().text += "Stefan Kovac" + "\n";
            layer3Text.GetComponent<Text>().text += "Gordon Ellery";
            layer3Text.GetComponent<Text>().text += "\n" + "\n" + "\n";
            layer3Text.GetComponent<Text>().text += "Harriet Quill";

            // The title logo is drawn at 0.3 scale, 235.2 by 121.5, at y -679 on the content node,
            // so it scrolls with the credits.
            UIComponent titleLogo = Game.instance.uiManager.createImageFromDownload(creditsTextNode.gameObject, string.Empty, string.Empty, "MainMenu/mainmenu_title.png", new Rect(0, 0, 784, 405), new Vector2(784 * 0.3f, 405 * 0.3f), new Vector2(0.5f, 0.5f), new Vector2(0, -679));
            titleLogo.name = "credit_title";

            //callback for when tween is done
            creditPopUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
            {
                // After the slide-in only the lock is cleared. The close path replaces this
                // callback with its own cleanup.
                Game.instance.backButtonLocked = false;
            };

            // Starts just off the top, then moves to 0 over 0.5 s.
            _creditsPopUp.ui.transform.localPosition = new Vector3(0.0f, Game.instance.uiManager.screenRect.height * 0.5f + _creditsPopUp.height * 0.5f, 0.0f);

            iTween.MoveTo(
                _creditsPopUp.ui.gameObject,
                iTween.Hash(
                    "y", 0.0f,
                    "easeType", "easeOutQuint",
                    "loopType", "none",
                    "time", 0.5f,
                    "islocal", true,
                    "oncompletetarget", creditPopUpHandler.gameObject,
                    "oncomplete", "onMoveDone"
                )
            );
        }
    }

    /// <summary>
    /// Deletes all progress and settings, then rewrites defaults. The later steps read the
    /// rewritten data, so the saves have to come first.
    /// </summary>
    private void handleResetGameData()
    {
        //delete all user progress and settings data
        Game.instance.persistence.deleteData("player_data");
        Game.instance.persistence.deleteData("level_data");
        Game.instance.persistence.deleteData("report_data");
        // The player defaults mark the first-time flow as needed, turn sound and music on and mark
        // the quests as reset, all stored as text. That text matches what
        // updatePlayButtonFlashState and updateSettingsSoundKnobs parse next.
        Game.instance.persistence.saveDataToServer("player_data", Utils.Hash(
            "needsFTUE", "true", 
            "soundOn", "true", 
            "musicOn", "true",
            "quests", Utils.Hash("reset", "true")));
        // Stage 1 is written with unlockedLevel "1" and a record under key "0" whose score, stars
        // and moves are all "0".
        Hashtable levelStage1Hash = Utils.Hash("unlockedLevel", "1", "0", Utils.Hash("score", "0", "stars", "0", "moves", "0"));
        Game.instance.persistence.saveDataToServer("level_data", Utils.Hash("stage_1", levelStage1Hash));
        // Report data is left holding only the reset marker.
        Game.instance.persistence.saveDataToServer("report_data", Utils.Hash("reset", "true"));

        //reset all quests data
        Game.instance.questManager.resetAllQuests();

        //reset sound
        Game.instance.soundManager.musicVolume = 1.0f;
        // The volumes are set to 1 directly to match the "true" flags written above, then applied
        // live.
        Game.instance.soundManager.soundVolume = 1.0f;
        Game.instance.soundManager.liveUpdateSoundVolumes();

        //reset settings popup
        updateSettingsSoundKnobs();

        //reset play flash
        updatePlayButtonFlashState();
    }

    /// <summary>
    /// Completion message of the slide-out started in destroy. The controller is told first, then
    /// the title made in Awake is destroyed, then the base teardown runs.
    /// </summary>
    private void onMainMenuHidden()
    {
        _controller.onMainMenuHidden();
        _title.destroy();

        base.destroy();
    }
}
