/*
 * Builds a login panel in code and runs a connect-then-login sequence through
 * Game.instance.glJSClient. Awake creates the background, logo, username and password fields,
 * their labels, a login button, and a hidden progress box whose text doLoginProcess rewrites as
 * the attempt advances. Clicking the button runs doLoginProcess, which puts a dark shade and the
 * progress box over the panel, connects if needed, and then logs in with the typed credentials. On
 * login success it waits two seconds, syncs from the server, applies the synced state, removes the
 * shade and destroys the widget. Any failure shows a yellow message for two seconds and then
 * removes only the shade and box, so the user can try again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class TallaRexLoginWidget : PlatformLoginWidget
{
    private PopUpFactory.PopUp _background;
    /// <summary>
    /// Null except during a login attempt; it is created by doLoginProcess or showLoginProgress and
    /// destroyed by hideLoginProgress.
    /// </summary>
    private UIComponent _loginShade;
    private UIComponent _loginProgress;
    private UIManager.ShadowedText _loginProgressText;
    private UIComponent _usernameInput;
    private UIComponent _passwordInput;
    
    protected override void Awake()
    {
        base.Awake();

        _background = Game.instance.uiManager.popupFactory.createCommonPopUp(
            310,
            "widget_background",
            this.gameObject,
            "center", "center",
            new Vector2(0.5f, 0.5f),
            new Vector2(0.0f, 0.0f));
        
        UIComponent logo = Game.instance.uiManager.createImageFromDownload(
            this.gameObject,
            string.Empty,
            string.Empty,
            "MainMenu/tallarex_logo.png",
            new Rect(0.0f, 0.0f, 501.0f, 500.0f),
            new Vector2(150.3f, 150.0f),
            new Vector2(0.5f, 0.5f),
            new Vector2(0.0f, 158.0f));
        logo.name = "tallarex_sphere";
        
        _usernameInput = Game.instance.uiManager.createInputText(
            this.gameObject,
            string.Empty,
            string.Empty,
            Game.instance.uiManager.obelixProFontPrefab,
            30,
            new Vector2( 5, -7 ),
            new Vector2( 350, 50 ),
            new Vector2(0.0f, 11.0f));
        _usernameInput.name = "username_input";
        
        _passwordInput = Game.instance.uiManager.createInputText(
            this.gameObject,
            string.Empty,
            string.Empty,
            Game.instance.uiManager.obelixProFontPrefab,
            30,
            new Vector2( 5, -7 ),
            new Vector2( 350, 50 ),
            new Vector2(0.0f, -75.0f));
        _passwordInput.name = "password_input";
        // The field then shows mask characters, while the typed value stays in InputField.text,
        // which is what the login step reads.
        _passwordInput.GetComponent<InputField>().contentType = InputField.ContentType.Password;
        
        UIComponent btn = Game.instance.uiManager.createButtonFromDownload(
            this.gameObject,
            string.Empty,
            string.Empty,
            "Settings/btn_large.png",
            new Rect(0.0f, 0.0f, 694.0f, 228.0f),
            new Vector2(347, 114),
            new Vector2(0.5f, 0.5f),
            new Vector2(0.0f, -190.0f));
        btn.name = "login_button";
        // The listener runs doLoginProcess on every click, and each run starts a new attempt with
        // its own shade.
        btn.GetComponent<Button>().onClick.AddListener(
            delegate { doLoginProcess(); });
        
        UIComponent usernameLabel = Game.instance.uiManager.createText(
            this.gameObject,
            string.Empty,
            string.Empty,
            "USERNAME",
            Game.instance.uiManager.obelixProFontPrefab,
            20,
            new Vector2( 200, 30 ),
            new Vector2( -74, 49 ));
        usernameLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        usernameLabel.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        usernameLabel.GetComponent<Text>().color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        // With this filter the label never catches a raycast, so clicks fall through to whatever
        // lies beneath it.
        usernameLabel.gameObject.AddComponent(typeof(IgnoreMouseClicks));
        usernameLabel.name = "username_label";
        
        UIComponent passwordLabel = Game.instance.uiManager.createText(
            this.gameObject,
            string.Empty,
            string.Empty,
            "PASSWORD",
            Game.instance.uiManager.obelixProFontPrefab,
            20,
            new Vector2( 200, 30 ),
            new Vector2( -75, -36 ));
        passwordLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        passwordLabel.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
        passwordLabel.GetComponent<Text>().color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        passwordLabel.gameObject.AddComponent(typeof(IgnoreMouseClicks));
        passwordLabel.name = "password_label";
        
        UIManager.ShadowedText btnLabel = Game.instance.uiManager.createShadowedText(
            "label",
            btn.gameObject,
            string.Empty,
            string.Empty,
            "LOG IN",
            Game.instance.uiManager.obelixProFontPrefab,
            40,
            new Vector2(400, 80),
            new Vector2(0f, 0));
        btnLabel.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        btnLabel.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        // This is the same green as the progress box foreground. Only the text copy gets a colour,
        // so the shadow keeps its default.
        btnLabel.text.GetComponent<Text>().color = new Color(0.61960787f, 0.8f, 0.32156864f, 1.0f);
        btnLabel.text.transform.localPosition = new Vector3(0.0f, 6.0f, 0.0f);
        btnLabel.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        btnLabel.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        
        _loginProgress = Game.instance.uiManager.createEmptyImage(
            this.gameObject,
            string.Empty,
            string.Empty,
            new Vector2(350, 150),
            new Vector2(0.5f, 0.5f),
            Vector2.zero);
        // The white box combined with its 345x145 child, which is 5 units smaller in each
        // direction, forms a white rim around the green panel.
        _loginProgress.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        _loginProgress.name = "login_progress";
        
        UIComponent loginProgressFg = Game.instance.uiManager.createEmptyImage(
            _loginProgress.gameObject,
            string.Empty,
            string.Empty,
            new Vector2(345, 145),
            new Vector2(0.5f, 0.5f),
            Vector2.zero);
        loginProgressFg.GetComponent<Image>().color = new Color(0.61960787f, 0.8f, 0.32156864f, 1.0f);
        loginProgressFg.name = "login_progress_fg";
        
        _loginProgressText = Game.instance.uiManager.createShadowedText(
            "login_text",
            loginProgressFg.gameObject,
            string.Empty,
            string.Empty,
            "CONNECTING...",
            Game.instance.uiManager.obelixProFontPrefab,
            35,
            new Vector2(350, 40),
            new Vector2(0f, -6.6f));
        _loginProgressText.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _loginProgressText.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        _loginProgressText.text.transform.localPosition = new Vector3(0.0f, 3.0f, 0.0f);
        _loginProgressText.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _loginProgressText.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        
        // The box stays hidden until an attempt starts, and deactivating it also hides its
        // foreground and text.
        _loginProgress.gameObject.SetActive(false);
    }
    
	public void hide()
	{
        // Unity defers Destroy until the end of the frame, so onHide still fires this frame. The
        // callback is passed itself as its argument, the same self-passing style the
        // Utils.AnonFunction delegates below use.
        GameObject.Destroy(this.gameObject);
        if (onHide != null) { onHide(onHide); }
	}
    
    private void showLoginProgress()
    {
        // The shade is created first and the box is then moved to the last sibling. When the shade
        // is a child of this widget, this order draws the box above the shade.
        _loginShade = Game.instance.uiManager.createScreenShade(this.gameObject);
        _loginShade.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.6f);
        _loginProgress.gameObject.SetActive(true);
        _loginProgress.transform.SetAsLastSibling();
    }
    
    private void hideLoginProgress()
    {
        // DestroyImmediate removes the shade at once. This method needs a shade to exist; with
        // _loginShade null the dereference throws.
        GameObject.DestroyImmediate(_loginShade.gameObject);
        _loginShade = null;
        _loginProgress.gameObject.SetActive(false);
    }
    
    private void doLoginProcess()
    {
        // The text and its colour are reset because an earlier failed attempt leaves yellow
        // failure text in the box.
        _loginProgressText.text.GetComponent<Text>().text = "CONNECTING...";
        _loginProgressText.shadow.GetComponent<Text>().text = "CONNECTING...";
        _loginProgressText.text.GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        _loginShade = Game.instance.uiManager.createScreenShade(this.gameObject);
        _loginShade.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.6f);
        _loginProgress.gameObject.SetActive(true);
        _loginProgress.transform.SetAsLastSibling();
        
        // The callbacks are built before connecting and capture this widget's fields. On success,
        // the two-second pause shows the message, then syncFromServer runs. Its callback applies
        // the synced state, removes the shade, and finally destroys the widget, in that order.
        Utils.AnonFunction onLoginSuccess = delegate(Utils.AnonFunction self) {
            _loginProgressText.text.GetComponent<Text>().text = "LOGIN SUCCESS!";
            _loginProgressText.shadow.GetComponent<Text>().text = "LOGIN SUCCESS!";
            Utils.callFunctionAfterTime(2.0f, delegate(Utils.AnonFunction selfTwo) {
                Persistence.OnSyncDone synced = delegate {
                    Game.instance.persistence.syncGameStateFromPersistence();
                    hideLoginProgress();
                    hide();
                };
                Game.instance.persistence.syncFromServer(synced);
            });
        };
        // Failure removes only the shade and progress box after two seconds, so the inputs keep
        // their values for a retry.
        Utils.AnonFunction onLoginFail = delegate(Utils.AnonFunction self) {
            _loginProgressText.text.GetComponent<Text>().text = "FAILED TO\nLOG IN";
            _loginProgressText.shadow.GetComponent<Text>().text = "FAILED TO\nLOG IN";
            _loginProgressText.text.GetComponent<Text>().color = new Color(1.0f, 1.0f, 0.0f, 1.0f);
            Utils.callFunctionAfterTime(2.0f, delegate(Utils.AnonFunction selfTwo) {
                hideLoginProgress();
            });
        };
        
        Utils.AnonFunction onConnectionSuccess = delegate(Utils.AnonFunction self) {
            _loginProgressText.text.GetComponent<Text>().text = "LOGGING IN...";
            _loginProgressText.shadow.GetComponent<Text>().text = "LOGGING IN...";
            _loginProgressText.text.GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            // GameObject.Find searches only active objects and returns null for a missing path, so
            // the username input must keep an active child named "text". The password's child
            // shows only the mask, so the typed value comes from its InputField.
            string username = GameObject.Find(_usernameInput.absoluteNamePath + "/text").GetComponent<Text>().text;
            string password = _passwordInput.GetComponent<InputField>().text;
            // The login outcome is reported only through onLoginSuccess or onLoginFail, each
            // called with itself as its argument.
            Game.instance.glJSClient.login(username, password, onLoginSuccess, onLoginFail);
        };
        Utils.AnonFunction onConnectionFail = delegate(Utils.AnonFunction self) {
            _loginProgressText.text.GetComponent<Text>().text = "FAILED TO CONNECT";
            _loginProgressText.shadow.GetComponent<Text>().text = "FAILED TO CONNECT";
            _loginProgressText.text.GetComponent<Text>().color = new Color(1.0f, 1.0f, 0.0f, 1.0f);
            Utils.callFunctionAfterTime(2.0f, delegate(Utils.AnonFunction selfTwo) {
                hideLoginProgress();
            });
        };
        
        // When the client is already connected, the connect step is skipped and
        // onConnectionSuccess runs at once on this call, so the login request starts immediately.
        if(!Game.instance.glJSClient.isConnected) {
            Game.instance.glJSClient.connect(onConnectionSuccess, onConnectionFail);
        }
        else {
            onConnectionSuccess(onConnectionSuccess);
        }
    }
}
