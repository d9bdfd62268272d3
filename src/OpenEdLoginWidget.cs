/*
 * Builds a login panel at Awake: a background popup, a logo drawn over a shadow copy of itself, a
 * username label and input, and a login button whose click runs doLoginProcess. A non-empty
 * username puts a dark shade over the panel and runs the client's init, then silentLogin in its
 * callback. The login's success and its failure both call hide, which destroys the widget and
 * fires the inherited onHide callback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OpenEdLoginWidget : PlatformLoginWidget
{
	private UIComponent												_usernameInput;
	private UIComponent												_loginShade;
	private PopUpFactory.PopUp										_background;

	protected override void Awake()
	{
		base.Awake();

		_background = Game.instance.uiManager.popupFactory.createCommonPopUp(200.0f, "widget_background", this.gameObject, "center", "center", new Vector2(0.5f,0.5f), Vector2.zero);

		UIComponent logo_shadow = Game.instance.uiManager.createImageFromDownload(this.gameObject, string.Empty, string.Empty, "MainMenu/opened-logo.png", new Rect(0.0f, 0.0f, 700.0f, 197.0f), new Vector2(350.0f, 98.5f), new Vector2(0.5f,0.5f), new Vector2(0.0f, 112.6f));
		logo_shadow.name = "opened_logo_shadow";		
		// The tinted logo is a child of the shadow image, offset 5 units up from it, so the
		// untinted copy shows below it and both move together.
		UIComponent logo = Game.instance.uiManager.createImageFromDownload(logo_shadow.gameObject, string.Empty, string.Empty, "MainMenu/opened-logo.png", new Rect(0.0f, 0.0f, 700.0f, 197.0f), new Vector2(350.0f, 98.5f), new Vector2(0.5f,0.5f), new Vector2(0,5.0f));
		logo.setMaterial(Game.instance.uiManager.openEdLogoTintMat);
		logo.name = "opened_logo";

		// USERNAME TEXT INPUT
		UIComponent usernameLabel = Game.instance.uiManager.createText(this.gameObject, string.Empty, string.Empty, "USERNAME", Game.instance.uiManager.obelixProFontPrefab, 20, new Vector2(200.0f, 30.0f), new Vector2(-74.0f, 24.3f)); 
		usernameLabel.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
		usernameLabel.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
		usernameLabel.GetComponent<Text>().color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
		usernameLabel.gameObject.AddComponent( typeof(IgnoreMouseClicks) );
		usernameLabel.name = "username_label";

		_usernameInput = Game.instance.uiManager.createInputText(this.gameObject, string.Empty, string.Empty, Game.instance.uiManager.obelixProFontPrefab, 30, new Vector2(5, -7), new Vector2(350.0f, 50), new Vector2(0f, -17.4f));
		_usernameInput.name = "username_input";

		// LOGIN BUTTON
		UIComponent loginButton = Game.instance.uiManager.createButtonFromDownload(this.gameObject, string.Empty, string.Empty, "Settings/btn_large.png", new Rect(0.0f, 0.0f, 694.0f, 228.0f), new Vector2(347.0f, 114.0f), new Vector2(0.5f, 0.5f), new Vector2(0.0f, -126.5f));
		loginButton.name = "login_button";
		// The listener calls doLoginProcess, which does nothing while the username field is empty.
		loginButton.GetComponent<Button>().onClick.AddListener(delegate{ doLoginProcess(); });
		UIManager.ShadowedText loginText = Game.instance.uiManager.createShadowedText("label", loginButton.gameObject, string.Empty, string.Empty, "LOG IN", Game.instance.uiManager.obelixProFontPrefab, 40, new Vector2(400f, 80f), new Vector2(0f, 0f));
		loginText.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
		loginText.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		// Only the front text is set to white; the shadow text keeps the color createShadowedText
		// gave it, and the front is raised 4 units so the shadow shows beneath.
		loginText.text.GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		loginText.text.transform.localPosition = new Vector3(0f, 4f, 0f);
		loginText.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
		loginText.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
	}

	public void hide() 
	{ 
		// Unity's Destroy takes effect at the end of the frame, so onHide still runs on this
		// instance after the call.
		GameObject.Destroy(this.gameObject); 

		if(onHide != null)
		{ 
			// onHide is called with itself as its argument, the Utils.AnonFunction pattern used in
			// these files.
			onHide(onHide);
		} 
	}

	private void doLoginProcess()
	{
		// Reads the typed text from a child named text under the input's path; if GameObject.Find
		// finds no such object, the GetComponent call throws NullReferenceException.
		string usernameToAttempt = GameObject.Find(this._usernameInput.absoluteNamePath + "/text").GetComponent<Text>().text;
		
		// An empty username returns without a shade or any login call, so the player can type a
		// name and press again.
		if(usernameToAttempt != string.Empty)
		{
			// The shade stays up until hide destroys the widget, after the login or its failure,
			// so the menu goes on without the platform.
			_loginShade = Game.instance.uiManager.createScreenShade( this.gameObject );
			// An alpha of 0.6 makes the shade a translucent black over the panel while the login
			// runs.
			_loginShade.GetComponent<Image>().color = new Color( 0, 0, 0, 0.6f );
			UnityEngine.Debug.Log("OpenEdLoginWidget: attempt this username - " + usernameToAttempt);

			// init has to finish before silentLogin, because the login is chained inside the init
			// callback.
			// The login and its failure both hide the widget.
			Utils.AnonFunction onLoginDone = delegate(Utils.AnonFunction selftwo){ hide(); };
			Game.instance.openEdClient.init( delegate(Utils.AnonFunction self) { 
				Game.instance.openEdClient.silentLogin( usernameToAttempt, onLoginDone, onLoginDone );
			});
		}
	}
}
