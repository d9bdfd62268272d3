/*
 * Builds and lays out the game's runtime UI on one persistent Canvas. Each created object gets a
 * UIComponent holding an anchor pair and an offset, and is placed at an anchor point in _anchors
 * plus that offset. When the screen size settles after a change, calculateScale resets the canvas
 * scale factor and re-places every anchored child. It then tells the registered aspect-ratio
 * listeners. Awake must run before any create call or initialize, because it builds the anchor
 * table and listener list that they read.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIManager : MonoBehaviour {

	/// <summary>
	/// Returns a point relative to the canvas centre, worked out from the canvas's current size
	/// each time it is called.
	/// </summary>
	public delegate Vector2 AnchorFunc();
	/// <summary>
	/// Called with the previous and the current width/height ratio after each calculateScale, or
	/// once when a listener registers with getRatioUpdateImmediately.
	/// </summary>
	public delegate void AspectRatioListener(float oldRatio, float newRatio);

	// Anchor names for the create methods; None leaves an object unanchored.
	public static class ScreenSide {
		public const string None = "";
		public const string Left = "left";
		public const string Right = "right";
		public const string Top = "top";
		public const string Center = "center";
	}

	/// <summary>
	/// Outer key is the horizontal anchor (center, left, right) and inner key the vertical one
	/// (center, top, bottom); a pair with no entry here cannot be anchored.
	/// </summary>
	private Dictionary<string, Dictionary<string, AnchorFunc>> _anchors;

	//menus
	public GameObject mainmenuPrefab;
	public GameObject trophymenuPrefab;
	public GameObject stageselectmenuPrefab;
	public GameObject levelselectmenuPrefab;
	public GameObject gearuiPrefab;

	//fonts
	public Font equalSansFontPrefab;
	public Font obelixProFontPrefab;
	public Font helveticaFontPrefab;

	//materials
	public Material grayScaleMat;
	public Material textDarkTintMat;
	public Material imageDarkTintMat;
	public Material particleMat;
	public Material tintSpriteWhiteMat;
	public Material tintSpriteBlueMat;
	public Material tintSpriteOrangeMat;
	public Material playFlashMat;
	public Material gearHighlightMat;
	public Material openEdLogoTintMat;
	public Material bpLogoTinMat;
	public Material defaultSpriteMat;

	private Canvas _canvas;

	public PopUpFactory popupFactory;
	public MainMenu mainmenu;
	public TrophyMenu trophymenu;
	public StageSelectMenu stageselectmenu;
	public LevelSelectMenu levelselectmenu;
	public GearUI gearui;

	/// <summary>
	/// Last screen size accepted as stable; Update compares against these to detect a resize.
	/// </summary>
	private int _prevScreenWidth;
	private int _prevScreenHeight;

	/// <summary>
	/// Run in order of registration; a delegate is never added twice.
	/// </summary>
	private List<AspectRatioListener> _ratioListeners;

	/// <summary>
	/// Screen width divided by height; _prevAspectRatio keeps the value from before the latest
	/// calculateScale.
	/// </summary>
	private float _aspectRatio;
	private float _prevAspectRatio;
	private float _aspectScale;
	private float _xScale;
	private float _yScale;

	/// <summary>
	/// Counts frames since a size change was first seen, so the new size is accepted on the fourth
	/// frame.
	/// </summary>
	private int _resizeCounter;

	/// <summary>
	/// The smaller of the two screen-to-base-canvas scales, set as the canvas scale factor.
	/// </summary>
	public float aspectScale { get { return _aspectScale; } }

	// Use this for initialization
	void Awake () {

		_canvas = GetComponent<Canvas>();

		// Seeds the ratio so the first calculateScale has a previous value to report.
		_aspectRatio = (float)Screen.width / (float)Screen.height;
		_ratioListeners = new List<AspectRatioListener>();

		//setup anchors
		_anchors = new Dictionary<string, Dictionary<string,AnchorFunc>>();

		_anchors["center"] = new Dictionary<string, AnchorFunc>();
		_anchors["left"] = new Dictionary<string,AnchorFunc>();
		_anchors["right"] = new Dictionary<string,AnchorFunc>();

		//center anchors
		_anchors["center"]["center"] = () => { 
			
			//middle-center
			return Vector2.zero; 
		};

		// Each lambda reads the RectTransform when it is called, so anchors follow the canvas's
		// current size; for a 1280x720 rect this gives (0, 360), and left-top gives (-640, 360).
		_anchors["center"]["top"] = () => {
			
			//middle-top
			return new Vector2(0, gameObject.GetComponent<RectTransform>().rect.height * 0.5f);
		};

		_anchors["center"]["bottom"] = () => {
			
			//middle-bottom
			return new Vector2(0f, -gameObject.GetComponent<RectTransform>().rect.height * 0.5f);
		};

		//left anchors
		_anchors["left"]["top"] = () => { 
			
			//left-top
			return new Vector2(-gameObject.GetComponent<RectTransform>().rect.width * 0.5f, gameObject.GetComponent<RectTransform>().rect.height * 0.5f); 
		};

		_anchors["left"]["center"] = () => { 
			
			//left-center
			return new Vector2(-gameObject.GetComponent<RectTransform>().rect.width * 0.5f, 0); 
		};

		_anchors["left"]["bottom"] = () => { 
			
			//left-bottom
			return new Vector2(-gameObject.GetComponent<RectTransform>().rect.width * 0.5f, -gameObject.GetComponent<RectTransform>().rect.height * 0.5f); 
		};

		//right anchors
		_anchors["right"]["top"] = () => { 
			
			//right-top
			return new Vector2(gameObject.GetComponent<RectTransform>().rect.width * 0.5f, gameObject.GetComponent<RectTransform>().rect.height * 0.5f); 
		};

		_anchors["right"]["center"] = () => { 
			
			//right-center
			return new Vector2(gameObject.GetComponent<RectTransform>().rect.width * 0.5f, 0); 
		};

		_anchors["right"]["bottom"] = () => { 
			
			//right-bottom
			return new Vector2(gameObject.GetComponent<RectTransform>().rect.width * 0.5f, -gameObject.GetComponent<RectTransform>().rect.height * 0.5f); 
		};


		//create reusable prefabs
		popupFactory = new PopUpFactory();
	}
	
	// Use this for initialization
	void Start () {
	
		//do not want destroyed from level changes
		DontDestroyOnLoad(gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
		// While the size differs, calculateScale runs on every frame, so layout keeps up with each
		// intermediate size before the final one is stored.
		if(Screen.width != _prevScreenWidth ||
		   Screen.height != _prevScreenHeight) {

			//Screen attributes can change over 3 frames, need to wait until stable
			if(_resizeCounter < 3) {
				// Frames one to three only count; the stored size stays old so the check still
				// fires next frame.
				_resizeCounter++;
			}
			else {

				// On the fourth differing frame the new size becomes the reference and the counter
				// resets, ending the resize.
				_prevScreenWidth = Screen.width;
				_prevScreenHeight = Screen.height;
				_resizeCounter = 0;
			}

			calculateScale();
		}
	}

	/// <summary>
	/// Stores the current size first, so Update does not treat the first frame as a resize, then
	/// does the first layout pass.
	/// </summary>
	public void initialize() {

		_prevScreenWidth = Screen.width;
		_prevScreenHeight = Screen.height;
		_canvas = gameObject.GetComponent<Canvas>();

		//init scaling
		calculateScale();

		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// If getRatioUpdateImmediately is set, the listener is called even when it was already
	/// registered; before the first calculateScale the old ratio it gets is 0.
	/// </summary>
	public void addRatioListener(AspectRatioListener listener, bool getRatioUpdateImmediately = false) {
		if(!_ratioListeners.Contains(listener)) {
			_ratioListeners.Add(listener);
		}

		if(getRatioUpdateImmediately) {
			listener(_prevAspectRatio, _aspectRatio);
		}
	}

	#region UI Initializers

	//init stuff
	public void showMainMenu(MainMenuController controller) {
		// The prefab's root must carry a UIComponent of the menu type; otherwise the as cast
		// stores null.
		mainmenu = createUIFromPrefab(mainmenuPrefab, controller) as MainMenu;
	}

	public void showTrophyMenu(TrophyMenuController controller) {
		trophymenu = createUIFromPrefab(trophymenuPrefab, controller) as TrophyMenu;
	}

	public void showStageSelectMenu(MainMenuController controller) {
		stageselectmenu = createUIFromPrefab(stageselectmenuPrefab, controller) as StageSelectMenu;
	}

	public void showLevelSelectMenu(MainMenuController controller, string stageID) {
		levelselectmenu = createUIFromPrefab(levelselectmenuPrefab, controller) as LevelSelectMenu;
		// Runs after onAdded, so the menu is already parented, placed and given its controller
		// when it loads the stage.
		levelselectmenu.initFromStage(stageID);
	}

	public void showGearUI(GameController controller) {
		gearui = createUIFromPrefab(gearuiPrefab, controller) as GearUI;
	}

	#endregion

	#region UIComponent Initialization Helpers
	
	/// <summary>
	/// Size of this canvas's own rect, the same rect the anchor lambdas read.
	/// </summary>
	public Rect screenRect { get { return gameObject.GetComponent<RectTransform>().rect; } }

	/// <summary>
	/// Scale example: a 1920x1080 screen with a 1024x768 base gives 1.875 and 1.40625, so 1.40625
	/// is used and the whole base canvas fits with spare width.
	/// </summary>
	private void calculateScale() {

		float xScale = (float)Screen.width / (float)Game.instance.baseCanvasWidth;
		float yScale = (float)Screen.height / (float)Game.instance.baseCanvasHeight;
		_aspectScale = Mathf.Min(xScale, yScale);
		_xScale = xScale;
		_yScale = yScale;

		// Setting the scale factor changes the canvas's pixel rect, which the recentring below
		// reads.
		_canvas.scaleFactor = aspectScale;

		//change position based on canvas size (smaller aspect ratios will have smaller canvasses; center them)
		gameObject.transform.position = new Vector3(_canvas.pixelRect.width * 0.5f,
		                                            _canvas.pixelRect.height * 0.5f);

		//reposition everything based on anchors
		UIComponent[] components = GetComponentsInChildren<UIComponent>(true);
		// Includes inactive children, so hidden UI is also placed for the new size.
		for(int i = 0; i < components.Length; ++i) {

			Vector2 basePosition = Vector2.zero;
			UIComponent component = components[i];
			// Unlike createEmptyUIObject, unknown or empty anchor names are skipped here, so those
			// objects keep their current position.
			if(component.xAnchor != string.Empty &&
			   component.yAnchor != string.Empty &&
			   _anchors.ContainsKey(component.xAnchor) &&
			   _anchors[component.xAnchor].ContainsKey(component.yAnchor)) {

				// Uses the current offset, not initialOffset, so offsets changed after creation
				// are kept on resize.
				basePosition = _anchors[component.xAnchor][component.yAnchor]();
			
				component.transform.localPosition = new Vector3(basePosition.x + component.offset.x,
				                                                basePosition.y + component.offset.y, 
				                                                component.transform.localPosition.z);
			}
		}

		// The ratio from before this pass becomes the previous one, so listeners see the change
		// this call made.
		_prevAspectRatio = _aspectRatio;
		_aspectRatio = (float)Screen.width / (float)Screen.height;

		// A zero previous ratio is replaced so listeners never receive 0 from here.
		if(_prevAspectRatio == 0) {
			_prevAspectRatio = _aspectRatio;
		}

		Debug.Log("UIManager: Previous Aspect Ratio: " + _prevAspectRatio);
		Debug.Log("UIManager: Current Aspect Ratio: " + _aspectRatio);

		//call listeners
		for(int i = 0; i < _ratioListeners.Count; ++i) {
			_ratioListeners[i](_prevAspectRatio, _aspectRatio);
		}
	}

	/// <summary>
	/// Creates an unsprited Image and hands it to the asset manager, which fills it from the named
	/// download; the object is returned at once.
	/// </summary>
	public UIComponent createImageFromDownload(GameObject parent, string xAnchor, string yAnchor, string imgName, Rect sourceRect, Vector2 size, Vector2 pivot, Vector2 offset, AssetManager.onAssetLoaded downloadCallback = null) {
		UIComponent imgObj = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);
		
		Game.instance.assetManager.setDownloadToImage(imgObj.gameObject.AddComponent(typeof(Image)) as Image, imgName, sourceRect, pivot, downloadCallback);

		return imgObj;
	}

	public UIComponent createButtonFromDownload(GameObject parent, string xAnchor, string yAnchor, string imgName, Rect sourceRect, Vector2 size, Vector2 pivot, Vector2 offset, AssetManager.onAssetLoaded downloadCallback = null) {
		// An empty image name leaves the button's Image without a sprite until the download sets
		// it.
		UIComponent btn = createButton(parent, xAnchor, yAnchor, string.Empty, sourceRect, size, pivot, offset);
	
		Game.instance.assetManager.setDownloadToButton(btn.GetComponent<Button>(), imgName, sourceRect, pivot, downloadCallback);

		return btn;
	}

	public UIComponent createCustomButtonFromDownload(GameObject parent, string xAnchor, string yAnchor, string imgName, Rect sourceRect, Vector2 size, Vector2 pivot, Vector2 offset, System.Type buttonType, AssetManager.onAssetLoaded downloadCallback = null) {
		// buttonType must be Button or a subclass, as in createCustomButton.
		UIComponent btn = createCustomButton(parent, xAnchor, yAnchor, string.Empty, sourceRect, size, pivot, offset, buttonType);
		
		Game.instance.assetManager.setDownloadToButton(btn.GetComponent<Button>(), imgName, sourceRect, pivot, downloadCallback);

		return btn;
	}

	/// <summary>
	/// Builds the sprite from the given texture rather than loading it from Resources.
	/// </summary>
	public UIComponent createImage(GameObject parent, string xAnchor, string yAnchor, Texture2D imgSource, Rect sourceRect, Vector2 size, Vector2 pivot, Vector2 offset) {
		UIComponent imgObj = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);
		(imgObj.gameObject.AddComponent(typeof(Image)) as Image).sprite = Sprite.Create(imgSource, sourceRect, pivot);
		return imgObj;
	}
	
	/// <summary>
	/// Loads the texture from Resources under Sprites/ plus the given name.
	/// </summary>
	public UIComponent createImage(GameObject parent, string xAnchor, string yAnchor, string imgName, Rect sourceRect, Vector2 size, Vector2 pivot, Vector2 offset) {
		UIComponent imgObj = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);
		(imgObj.gameObject.AddComponent(typeof(Image)) as Image).sprite = Sprite.Create(Resources.Load("Sprites/" + imgName) as Texture2D, sourceRect, pivot);
		return imgObj;
	}

	/// <summary>
	/// Adds a component of uiType with no sprite; the image name, source rect and pivot are not
	/// read.
	/// </summary>
	public UIComponent createCustomUI(GameObject parent, string xAnchor, string yAnchor, string imgName, Rect sourceRect, Vector2 size, Vector2 pivot, Vector2 offset, System.Type uiType) {
		UIComponent obj = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);
		obj.gameObject.AddComponent(uiType);
		return obj;
	}

	/// <summary>
	/// The Image is both the button's target graphic and its sprite holder; an empty name leaves it
	/// with no sprite.
	/// </summary>
	public UIComponent createButton(GameObject parent, string xAnchor, string yAnchor, string imgName, Rect sourceRect, Vector2 size, Vector2 pivot, Vector2 offset) {
		UIComponent btnObj = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);
		Button btn = btnObj.gameObject.AddComponent(typeof(Button)) as Button;
		btn.image = btnObj.gameObject.AddComponent(typeof(Image)) as Image;
		if(imgName != string.Empty) btn.image.sprite = Sprite.Create(Resources.Load("Sprites/" + imgName) as Texture2D, sourceRect, pivot);
		return btnObj;
	}

	public UIComponent createCustomButton(GameObject parent, string xAnchor, string yAnchor, string imgName, Rect sourceRect, Vector2 size, Vector2 pivot, Vector2 offset, System.Type buttonType) {
		UIComponent btnObj = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);
		// The later casts need buttonType to derive from Button; for any other type the cast
		// yields null and setting image throws.
		Component customBtn = btnObj.gameObject.AddComponent(buttonType);
		(customBtn as Button).image = btnObj.gameObject.AddComponent(typeof(Image)) as Image;
		if(imgName != string.Empty) (customBtn as Button).image.sprite =  Sprite.Create(Resources.Load("Sprites/" + imgName) as Texture2D, sourceRect, pivot);
		return btnObj;
	}

	/// <summary>
	/// The font size is in canvas units, so on screen it follows the canvas scale factor.
	/// </summary>
	public UIComponent createText(GameObject parent, string xAnchor, string yAnchor, string textString, Font font, int fontSize, Vector2 size, Vector2 offset) {
		UIComponent txtObj = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);


		Text txt = txtObj.gameObject.AddComponent(typeof(Text)) as Text;
		txt.fontSize = fontSize;
		txt.text = textString;
		txt.font = font;

		return txtObj;
	}

	public struct ShadowedText {
		public UIComponent shadow;
		public UIComponent text;

		public ShadowedText(UIComponent shadow, UIComponent text) {
			this.shadow = shadow;
			this.text = text;
		}
	}

	/// <summary>
	/// Returns both parts so callers can change the shadow and the text on their own.
	/// </summary>
	public ShadowedText createShadowedText(string textObjName, GameObject parent, string xAnchor, string yAnchor, string textString, Font font, int fontSize, Vector2 size, Vector2 offset) {

		// The text child sits at (-2, +2) from the shadow, so the black copy shows 2 units right
		// of and below the text.
		float shadowOffset = 2f;

		// The shadow is the anchored parent, so moving or fading it also moves its text child.
		UIComponent shadowObj = createText(parent, xAnchor, yAnchor, textString, font, fontSize, size, offset);
		shadowObj.GetComponent<Text>().color = new Color(0f, 0f, 0f, 1f);
		shadowObj.name = textObjName + "_shadow";

		// The child has no anchors, so it sits at its offset from the parent whatever the
		// parent's anchors are.
		UIComponent textObj = createText(shadowObj.gameObject, string.Empty, string.Empty, textString, font, fontSize, size, 
		                                 new Vector2(-shadowOffset, shadowOffset));
		textObj.name = textObjName;
		
		return new ShadowedText(shadowObj, textObj);
	}

	public UIComponent createInputText(GameObject parent, string xAnchor, string yAnchor, Font font, int fontSize, Vector2 inputTextOffset, Vector2 size, Vector2 offset) {
		UIComponent inputTextObject = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);
		//invisible collidable image requiredd by Unit
		InputField inputText = inputTextObject.gameObject.AddComponent(typeof(InputField)) as InputField;
		// This Image is the input field's target graphic.
		Image img = inputTextObject.gameObject.AddComponent(typeof(Image)) as Image;
		inputText.targetGraphic = img;

		//create child objects for each subcomponent
		UIComponent textObj = createText(inputText.gameObject, string.Empty, string.Empty, string.Empty, font, fontSize, size, inputTextOffset);
		textObj.GetComponent<Text>().color = new Color(0f, 0f, 0f, 1f);
		textObj.name = "text";

		// Placeholder and text share offset, size and black colour; the placeholder starts with
		// empty content.
		UIComponent placeholderObj = createText(inputText.gameObject, string.Empty, string.Empty, string.Empty, font, fontSize, size, inputTextOffset);
		placeholderObj.GetComponent<Text>().color = new Color(0f, 0f, 0f, 1f);
		placeholderObj.name = "placeholder";

		// Both Text objects must exist before they are wired in as the field's text and
		// placeholder.
		inputText.textComponent = textObj.GetComponent<Text>();
		inputText.placeholder = placeholderObj.GetComponent<Text>();

		return inputTextObject;
	}

	/// <summary>
	/// An Image takes precedence: an object with both Image and Text gets only the image material;
	/// with neither it is left as it is.
	/// </summary>
	public void darkenUI(UIComponent uiToTint) {
		
		Image img = null;
		Text txt = null;
		if((img = uiToTint.GetComponent<Image>()) != null) {
			
			img.material = imageDarkTintMat;
		}
		else if((txt = uiToTint.GetComponent<Text>()) != null) {
			
			txt.material = textDarkTintMat;
		}
	}

	/// <summary>
	/// Sets every Image, Text and RawImage under uiToFade to alpha fadeSource at once, then tweens
	/// each object to fadeDest.
	/// </summary>
	public void fadeUI(UIComponent uiToFade, float fadeTime, float fadeSource, float fadeDest, iTweenHandler.iTweenCallback onDone = null) {

		// Returns uiToFade's own UIComponent as well as its children's; with none, no tween starts
		// and onDone never runs.
		UIComponent[] fadeComponents = uiToFade.gameObject.GetComponentsInChildren<UIComponent>();
		iTweenHandler fadeDoneHandler = uiToFade.GetComponent<iTweenHandler>();

		// A handler is added only when there is a callback to hold.
		if(fadeDoneHandler == null && onDone != null) {
			fadeDoneHandler = uiToFade.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
		}

		// An existing handler always gets the new callback, so a null onDone clears a callback
		// left from an earlier fade.
		if(fadeDoneHandler != null) fadeDoneHandler.fadeDoneCallback = onDone;

		for(int i = 0; i < fadeComponents.Length; ++i) {

			//transition from sourceAlpha
			if(fadeComponents[i].GetComponent<Image>() != null) {

				Color src = fadeComponents[i].GetComponent<Image>().color;
				fadeComponents[i].GetComponent<Image>().color = new Color(src.r, src.g, src.b, fadeSource);
			}
			
			if(fadeComponents[i].GetComponent<Text>() != null) {
				
				Color src = fadeComponents[i].GetComponent<Text>().color;
				fadeComponents[i].GetComponent<Text>().color = new Color(src.r, src.g, src.b, fadeSource);
			}
			
			if(fadeComponents[i].GetComponent<RawImage>() != null) {
				
				Color src = fadeComponents[i].GetComponent<RawImage>().color;
				fadeComponents[i].GetComponent<RawImage>().color = new Color(src.r, src.g, src.b, fadeSource);
			}

			// Only the last component's tween reports completion, by sending onFadeDone to
			// uiToFade; the tweens share one time, so that marks the whole fade.
			if(i == fadeComponents.Length - 1 && onDone != null) {

				iTween.FadeTo(fadeComponents[i].gameObject,
				              iTween.Hash("alpha", fadeDest, 
				            "easeType", "easeOutQuint", 
				            "loopType", "none",
				            "time", fadeTime, 
				            "islocal", true,
				            "oncompletetarget", uiToFade.gameObject, 
				            "oncomplete", "onFadeDone"));
			}
			else {

				iTween.FadeTo(fadeComponents[i].gameObject,
				              iTween.Hash("alpha", fadeDest, 
				            "easeType", "easeOutQuint", 
				            "loopType", "none",
				            "time", fadeTime, 
				            "islocal", true));
			}
		}
	}

	#endregion

	#region UI Object Helpers

	/// <summary>
	/// Full-screen 40% black overlay, centred on the parent and left out of gray-scaling.
	/// </summary>
	public UIComponent createScreenShade(GameObject parent) {
		Vector2 screenShadeSize = Utils.getFullScreenBackgroundSize(new Vector2(2280f, 1440f), 125f);
		UIComponent screenShade = createEmptyUIObject(parent, "center", "center", screenShadeSize, Vector2.zero);
		screenShade.gameObject.name = "shade";
		screenShade.canGrayScale = false;
		Image img = screenShade.gameObject.AddComponent(typeof(Image)) as Image;

		img.color = new Color(0, 0, 0, 0.4f);
		img.material = defaultSpriteMat;

		return screenShade;
	}

	/// <summary>
	/// Always anchored center-center; the xAnchor and yAnchor arguments are not read.
	/// </summary>
	public UIComponent createEmptyImage(GameObject parent, string xAnchor, string yAnchor, Vector2 size, Vector2 pivot, Vector2 offset) {
		UIComponent uiObj = createEmptyUIObject(parent, "center", "center", size, offset);
		uiObj.gameObject.AddComponent(typeof(Image));
		uiObj.GetComponent<RectTransform>().pivot = pivot;

		// A local sprite gives the Image something to draw with the requested pivot.
		uiObj.GetComponent<Image>().sprite = Game.instance.assetManager.createLocalSprite("empty_image_blip", pivot);

		return uiObj;
	}

	/// <summary>
	/// The Image and Mask clip the scrolled content to this object's rect.
	/// </summary>
	public UIComponent createScrollView(GameObject parent, GameObject content, string xAnchor, string yAnchor, Vector2 size, Vector2 offset) {
		UIComponent obj = createEmptyUIObject(parent, xAnchor, yAnchor, size, offset);
		obj.gameObject.AddComponent(typeof(Image));
		obj.gameObject.AddComponent(typeof(Mask));

		ScrollRect scrollRect = obj.gameObject.AddComponent(typeof(ScrollRect)) as ScrollRect;
		RectTransform rectTransform;

		//setup scrollrect content
		if((rectTransform = content.GetComponent<RectTransform>()) != null) {

			// The content is not reparented here; it must be placed under this object by the
			// caller.
			scrollRect.content = rectTransform;
		}
		else {
			// The scroll view is still returned, with no content set.
			Debug.LogError("UIManager:createScrollView() - Failed to create scroll view, invalid content.");
		}

		return obj;
	}

	/// <summary>
	/// Base for every create method: parent must not be null, and a non-empty anchor pair must
	/// exist in _anchors or the lookup below throws.
	/// </summary>
	public UIComponent createEmptyUIObject(GameObject parent, string xAnchor = "", string yAnchor = "", Vector2 size = default(Vector2), Vector2 offset = default(Vector2)) {
		GameObject emptyUIObj = new GameObject();
		emptyUIObj.AddComponent(typeof(RectTransform));
		emptyUIObj.AddComponent(typeof(CanvasRenderer));
		// Parented before sizing and positioning, so size and position are in the parent's local
		// space.
		emptyUIObj.transform.SetParent(parent.transform);
		emptyUIObj.transform.localScale = new Vector3(1,1,1);
		
		// initialOffset and initialLocalPosition keep the creation values for later resets, while
		// offset is what calculateScale reads.
		UIComponent uiObj = emptyUIObj.AddComponent(typeof(UIComponent)) as UIComponent;
		uiObj.xAnchor = xAnchor;
		uiObj.yAnchor = yAnchor;

		//base offset
		uiObj.offset = new Vector2(offset.x, offset.y);

		//remember offset in case aspect changes
		uiObj.initialOffset = uiObj.offset;

		//set size
		(uiObj.gameObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
		(uiObj.gameObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);

		//set initial position
		Vector2 basePosition = Vector2.zero;
		// An empty anchor leaves the object at its offset from the parent's origin, and
		// calculateScale will not move it.
		if(xAnchor != string.Empty && yAnchor != string.Empty) {
			basePosition = _anchors[uiObj.xAnchor][uiObj.yAnchor]();
		}

		// Example: left-center on a 1280x720 canvas with offset (100, 0) gives (-540, 0, 0);
		// onAdded(null) then runs with no controller.
		emptyUIObj.transform.localPosition = new Vector3(basePosition.x + offset.x, basePosition.y + offset.y, 0);

		//remember initial position for animation resets
		uiObj.initialLocalPosition = emptyUIObj.transform.localPosition;

		//spawn
		uiObj.onAdded(null);

		return uiObj;
	}
	
	/// <summary>
	/// Shared by the show methods; the instance becomes a child of this canvas at unit scale.
	/// </summary>
	private UIComponent createUIFromPrefab(GameObject uiPrefab, Controller controllerContext) {

		GameObject uiObj = (GameObject)Instantiate(uiPrefab, 
		                                     Vector3.zero, 
		                                     Quaternion.identity);
		uiObj.transform.SetParent(gameObject.transform);
		uiObj.transform.localScale = new Vector3(1,1,1);

		UIComponent component = uiObj.GetComponent<UIComponent>();
		// The prefab's root UIComponent must name an anchor pair in _anchors; there is no fallback
		// for a missing or empty one.
		Vector2 basePosition = _anchors[component.xAnchor][component.yAnchor]();
		uiObj.transform.localPosition = new Vector3(basePosition.x, basePosition.y, 0);

		// The controller reaches the UI only here, after the object is parented and placed.
		component.onAdded(controllerContext);

		return component;
	}

	#endregion
}
