/*
 * Builds a login popup inside its own object: a background, a logo drawn over a tinted copy of
 * itself, and a large button with a shadowed "LOG IN" label. Pressing the button dims the widget,
 * pulls saved data from the server, applies it to the game state, then destroys the widget and
 * calls the inherited onHide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RaldeRaLoginWidget : PlatformLoginWidget
{
    private PopUpFactory.PopUp _background;
    private UIComponent _loginShade;

    protected override void Awake()
    {
        base.Awake();

        _background                     = Game.instance.uiManager.popupFactory.createCommonPopUp(200, "widget_background", gameObject, "center", "center", new Vector2(0.5f, 0.5f), Vector2.zero);

        UIComponent logoShadow          = Game.instance.uiManager.createImageFromDownload(gameObject, "", "", "MainMenu/raldera-logo.png", new Rect(0, 0, 250, 215), new Vector2(125f, 107.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 0+31), null);
        logoShadow.setMaterial(Game.instance.uiManager.bpLogoTinMat);
        logoShadow.name                 = "bp_logo_shadow";

        // Parented to the shadow and offset by (1, 2), so the tinted copy shows one unit left and
        // two below the logo.
        UIComponent logo                = Game.instance.uiManager.createImageFromDownload(logoShadow.gameObject, "", "", "MainMenu/raldera-logo.png", new Rect(0, 0, 250, 215), new Vector2(125f, 107.5f), new Vector2(0.5f, 0.5f), new Vector2(0+1, 0+2), null);
        logo.name                       = "bp_logo";

        UIComponent loginBtn            = Game.instance.uiManager.createButtonFromDownload(gameObject, "", "", "Settings/btn_large.png", new Rect(0, 0, 694, 228), new Vector2(347, 114), new Vector2(0.5f, 0.5f), new Vector2(0, 0-126.5f + 0), null);
        loginBtn.name                   = "login_button";
        loginBtn.GetComponent<Button>().onClick.AddListener(delegate() {
            doLoginProcess();
        });

        UIManager.ShadowedText loginLabel   = Game.instance.uiManager.createShadowedText("label", loginBtn.gameObject, "", "", "LOG IN", Game.instance.uiManager.obelixProFontPrefab, 40, new Vector2(400, 80), new Vector2(0, 0));
        loginLabel.text.GetComponent<Text>().verticalOverflow  = VerticalWrapMode.Overflow;
        loginLabel.text.GetComponent<Text>().alignment         = TextAnchor.MiddleCenter;
        loginLabel.text.GetComponent<Text>().color             = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        // Only the front text is moved, by (1, 4), which offsets it from its shadow.
        loginLabel.text.transform.localPosition = new Vector3(1f, 4f, 0);
        loginLabel.shadow.GetComponent<Text>().verticalOverflow  = VerticalWrapMode.Overflow;
        loginLabel.shadow.GetComponent<Text>().alignment         = TextAnchor.MiddleCenter;
    }

    public void hide()
    {
        // Destroy takes effect after the current frame, so onHide still runs here.
        Destroy(gameObject);

        if (onHide != null) { onHide(onHide); }
    }

    void doLoginProcess()
    {
        _loginShade = Game.instance.uiManager.createScreenShade(gameObject);
        _loginShade.GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);

        // Order matters: state is applied from persistence only after the server sync finishes,
        // and the widget is removed last.
        Game.instance.persistence.syncFromServer(delegate {
            Game.instance.persistence.syncGameStateFromPersistence();
            hide();
        });
    }
}
