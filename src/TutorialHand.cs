/*
 * Builds a ring of 30 dot images around this component's center, a hand sprite and a winds-left
 * counter, all created invisible in Awake. startAnimation fades them in, and the completion
 * callback on the last dot's fade calls startHandWinding, which turns on tracing so Update glides
 * the hand root from dot to dot, flashing each dot as it arrives and wrapping after the last. Each
 * call of the onSuccessfulGearWind delegate counts one wind: it lowers the counter, dims
 * shadeBackground, and at zero hides the counter, shrinks and destroys the tip popup and calls
 * gameController.onTutorialStepOneDone. Awake must run before startAnimation, because every object
 * the later methods touch is created there.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using System.Linq;
using System;

public class TutorialHand : UIComponent {
	/// <summary>
	/// Assigned in Awake. Each invocation counts one successful wind.
	/// </summary>
	public Utils.AnonFunction onSuccessfulGearWind;
	/// <summary>
	/// Optional. When it is null the dimming step is skipped; otherwise its alpha is driven to
	/// (_windsLeft / _maxWinds) * 0.5.
	/// </summary>
	public UIComponent shadeBackground;

	/// <summary>
	/// Starting value of the counter and divisor for the shade alpha; with 1, the first wind
	/// finishes the step.
	/// </summary>
	private const int _maxWinds = 1;

	public GameController gameController;

	private List<TraceCircle> _circleTrace;
	private Hand _hand;
	private UIManager.ShadowedText _windsLeftText;
	private UIComponent _ftuePopUp;

	/// <summary>
	/// Index of the dot the hand is currently moving toward.
	/// </summary>
	private int _currTraceIndex;
	/// <summary>
	/// Seconds per dot-to-dot segment; _traceIndexTick counts seconds into the current segment.
	/// </summary>
	private float _traceIndexTime;
	private float _traceIndexTick;
	private Vector2 _traceIndexBeginPos;
	private Vector2 _traceIndexEndPos;
	private bool _tracing;
	private int _windsLeft;

	protected override void Awake() {
		base.Awake();

		_circleTrace = new List<TraceCircle>();
		_windsLeft = _maxWinds;

		// Create 30 circles
		int circlesInCircle = 30;
		// 360 / 30 = 12 degrees between neighbouring dots.
		float degreeEach = 360f / (float)circlesInCircle;
		float radius = 78f;
		Vector2 upVector = Vector2.up;
		for (int i = 0; i < circlesInCircle; i++) {
			float degreeToSet = degreeEach * (float)i;
			// Negated, so dot i sits at -12 * i degrees from up; for example i = 1 gives -12.
			degreeToSet *= -1f;

			Vector2 newVector = Utils.rotateVectorByDegrees(upVector, degreeToSet);
			// Radius 78 puts dot 0 at (0, 78) relative to this object.
			Vector2 finalPos = radius * newVector;

			TraceCircle newCircle = new TraceCircle();
			newCircle.offCircle = Game.instance.uiManager.createImageFromDownload(gameObject, "", "", "Common/pagingdot_off.png", new Rect(0, 0, 54, 54), new Vector2(13.5f, 13.5f), new Vector2(0.5f, 0.5f), finalPos);
			newCircle.offCircle.name = i.ToString() + "_trace_off";
			// The off dot starts fully transparent so startAnimation can fade it in.
			newCircle.offCircle.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
			newCircle.offCircle.gameObject.AddComponent(typeof(iTweenHandler));
			newCircle.offCircle.gameObject.AddComponent(typeof(IgnoreMouseClicks));

			newCircle.onCircle = Game.instance.uiManager.createImageFromDownload(gameObject, "", "", "Common/pagingdot_on.png", new Rect(0, 0, 54, 54), new Vector2(13.5f, 13.5f), new Vector2(0.5f, 0.5f), finalPos);
			newCircle.onCircle.name = i.ToString() + "_trace_on";
			// The on dot is the flash overlay at the same position, hidden until turnOnAndFade
			// enables it.
			newCircle.onCircle.GetComponent<Image>().enabled = false;
			newCircle.onCircle.gameObject.AddComponent(typeof(iTweenHandler));
			newCircle.onCircle.gameObject.AddComponent(typeof(IgnoreMouseClicks));

			_circleTrace.Add(newCircle);
		}

		// The counter sits at (0, 125), above the ring.
		_windsLeftText = Game.instance.uiManager.createShadowedText("winds_left", gameObject, "", "", _windsLeft.ToString(), Game.instance.uiManager.obelixProFontPrefab, 40, new Vector2(50, 50), new Vector2(0, 125));
		_windsLeftText.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
		_windsLeftText.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		// Both the text and its shadow start at alpha 0.
		_windsLeftText.text.GetComponent<Text>().color = new Color(254f / 255f, 195f / 255f, 11f / 255f, 0f);

		_windsLeftText.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
		_windsLeftText.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		_windsLeftText.shadow.GetComponent<Text>().color = new Color(0f, 0f, 0f, 0f);

		// Create hand
		_hand = new Hand();

		// The root
		_hand.handRoot = Game.instance.uiManager.createEmptyUIObject(gameObject, "", "", Vector2.zero, _circleTrace[0].onCircle.transform.localPosition);
		_hand.handRoot.name = "hand_root";

		// Not pressed state
		Vector2 assetSize = new Vector2(103, 118.75f);
		_hand.hand = Game.instance.uiManager.createImageFromDownload(_hand.handRoot.gameObject, "", "", "PuzzleUI/tutorial_hand.png", new Rect(0, 0, 412, 475), assetSize, new Vector2(0.5f, 0.5f), Vector2.zero);
		// The sprite is offset inside the root, so Update moves the root rather than the sprite's
		// center along the ring.
		_hand.hand.transform.localPosition = new Vector3(9.9f, -43.3f);
		_hand.hand.gameObject.AddComponent(typeof(iTweenHandler));
		_hand.hand.gameObject.AddComponent(typeof(IgnoreMouseClicks));
		_hand.hand.name = "hand";

		// Pressed state. Hidden initially.
		assetSize = new Vector2(85, 101.5f);
		_hand.handPressed = Game.instance.uiManager.createImageFromDownload(_hand.handRoot.gameObject, "", "", "PuzzleUI/tutorial_tap.png", new Rect(0, 0, 340, 406), assetSize, new Vector2(0.5f, 0.5f), Vector2.zero);
		_hand.handPressed.transform.localPosition = new Vector3(6.2f, -14.1f);
		_hand.handPressed.gameObject.AddComponent(typeof(IgnoreMouseClicks));
		_hand.handPressed.name = "hand_pressed";

		// Completely fade off the hand and hide the pressed state
		_hand.hand.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
		_hand.handPressed.GetComponent<Image>().enabled = false;

		// Action for wind response to receiving gear wind
		onSuccessfulGearWind = (self) => {
			// The clamp keeps the counter at 0 if more winds arrive after it runs out.
			if (--_windsLeft < 0) {
				_windsLeft = 0;
			}

			_windsLeftText.text.GetComponent<Text>().text = _windsLeft.ToString();
			_windsLeftText.shadow.GetComponent<Text>().text = _windsLeft.ToString();

			if (shadeBackground != null) {
				// Example: with _maxWinds 1, one wind leaves _windsLeft at 0, so the shade fades
				// to alpha 0 over 0.25 s.
				iTween.FadeTo(shadeBackground.gameObject, iTween.Hash("alpha", ((float)_windsLeft / (float)_maxWinds) * 0.5f, "easeType", "linear", "loopType", "none", "time", 0.25f, "islocal", true));
			}

			if (_windsLeft == 0) {
				_windsLeftText.text.GetComponent<Text>().enabled = false;
				_windsLeftText.shadow.GetComponent<Text>().enabled = false;

				if (_ftuePopUp != null) {
					iTweenHandler handler = _ftuePopUp.gameObject.GetComponent<iTweenHandler>();

					// The callback is set before the tween starts, so onScaleDone on the handler
					// destroys the popup and clears the field at the end of the 0.5 s shrink.
					handler.scaleDoneCallback = (GameObject tweenObject) => {
						Destroy(_ftuePopUp.gameObject);
						_ftuePopUp = null;
					};

					// The shrink and the fade below run in parallel over the same 0.5 s.
					iTween.ScaleTo(_ftuePopUp.gameObject, iTween.Hash("x", 0.005f, "y", 0.005f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.5f, "islocal", true, "oncompletetarget", handler.gameObject, "oncomplete", "onScaleDone"));
					iTween.FadeTo(_ftuePopUp.gameObject, iTween.Hash("alpha", 0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.5f, "islocal", true));
				}

				gameController.onTutorialStepOneDone();
			}
		};
	}

	protected override void Update() {
		base.Update();

		// Only true after startHandWinding has run.
		if (_tracing) {
			_traceIndexTick += Time.deltaTime;
			// Clamped so step never exceeds 1 and the exact equality test below can match.
			if (_traceIndexTick > _traceIndexTime) {
				_traceIndexTick = _traceIndexTime;
			}

			// step runs from 0 to 1 and linearly interpolates between the two dots, keeping the
			// root's z.
			float step = _traceIndexTick / _traceIndexTime;

			_hand.handRoot.transform.localPosition = new Vector3(_traceIndexBeginPos.x + (_traceIndexEndPos.x - _traceIndexBeginPos.x) * step, _traceIndexBeginPos.y + (_traceIndexEndPos.y - _traceIndexBeginPos.y) * step, _hand.handRoot.transform.localPosition.z);

			// Segment finished: flash the dot reached, advance with wrap (29 goes back to 0), and
			// start the next segment from the current position. At 0.05 s per dot, a full lap
			// takes 30 * 0.05 = 1.5 s, the same as the flash fade time.
			if (_traceIndexTick == _traceIndexTime) {
				_circleTrace[_currTraceIndex].turnOnAndFade();

				if (++_currTraceIndex == _circleTrace.Count) {
					_currTraceIndex = 0;
				}

				_traceIndexTick = 0;
				_traceIndexBeginPos = _hand.handRoot.transform.localPosition;
				_traceIndexEndPos = _circleTrace[_currTraceIndex].onCircle.transform.localPosition;
			}
		}
	}

	/// <summary>
	/// Fades in every dot, the hand and the winds-left counter over 1 s. Only the last dot's fade
	/// has a completion callback, and that callback starts the winding. When inFTUE is true it also
	/// builds the tip popup and scales it up from 0.1.
	/// </summary>
	public void startAnimation(bool inFTUE) {
		// Callback after fading in all the trace points
		Utils.AnonFunction onReadyForWinding = (self) => {
			// Runs once, from the last dot's fade-done callback.
			startHandWinding();
		};

		if (inFTUE) {
			// The popup is an outline image with an inner background 10 px smaller and a text
			// child. _ftuePopUp holds the outline so the wind callback can remove the whole group.
			UIComponent outline = Game.instance.uiManager.createEmptyImage(gameObject, "", "", new Vector2(310, 160), new Vector2(0.5f, 0.5f), new Vector2(-166, 199));
			outline.gameObject.AddComponent(typeof(iTweenHandler));
			outline.GetComponent<Image>().color = new Color(53f / 255f, 60f / 255f, 54f / 255f, 1f);
			outline.name = "ftue_popup_outline";
			_ftuePopUp = outline;

			UIComponent bg = Game.instance.uiManager.createEmptyImage(outline.gameObject, "", "", new Vector2(300, 150), new Vector2(0.5f, 0.5f), Vector2.zero);
			bg.GetComponent<Image>().color = new Color(184f / 255f, 174f / 255f, 144f / 255f, 1f);
			bg.name = "ftue_popup";

			UIComponent text = Game.instance.uiManager.createText(bg.gameObject, "center", "center", Utils.getTutorialTipForClue(), Game.instance.uiManager.obelixProFontPrefab, 23, new Vector2(300, 150), new Vector2(-6, -6));
			text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			text.GetComponent<Text>().color = new Color(53f / 255f, 60f / 255f, 54f / 255f, 1f);
			text.GetComponent<Text>().fontStyle = FontStyle.BoldAndItalic;
			text.name = "ftue_text";

			// Grows from scale 0.1 to 1 over 0.5 s.
			outline.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
			iTween.ScaleTo(outline.gameObject, iTween.Hash("x", 1f, "y", 1f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.5f, "islocal", true));
		}

		for (int i = 0; i < _circleTrace.Count; i++) {
			// Only the last dot carries a completion callback. All dot fades last 1 s, so winding
			// starts once the ring is fully visible.
			if (i == _circleTrace.Count - 1) {
				iTweenHandler handler = _circleTrace[i].offCircle.GetComponent<iTweenHandler>();

				handler.fadeDoneCallback = (GameObject tweenObject) => {
					// The delegate is passed itself as its self argument.
					onReadyForWinding(onReadyForWinding);
				};
				iTween.FadeTo(handler.gameObject, iTween.Hash("alpha", 1f, "easeType", "linear", "loopType", "none", "time", 1f, "islocal", true, "oncompletetarget", handler.gameObject, "oncomplete", "onFadeDone"));
			}
			else {
				iTween.FadeTo(_circleTrace[i].offCircle.gameObject, iTween.Hash("alpha", 1f, "easeType", "linear", "loopType", "none", "time", 1f, "islocal", true));
			}
		}
		iTween.FadeTo(_hand.hand.gameObject, iTween.Hash("alpha", 1f, "easeType", "linear", "loopType", "none", "time", 1f, "islocal", true));
		iTween.FadeTo(_windsLeftText.shadow.gameObject, iTween.Hash("alpha", 1f, "easeType", "linear", "loopType", "none", "time", 1f, "islocal", true));
	}

	private void startHandWinding() {
		// Start at index 1 because dot 0 is flashed immediately and the hand root already sits on
		// it.
		_tracing = true;

		_currTraceIndex = 1;

		_traceIndexTime = 0.05f;
		_traceIndexTick = 0f;
		// Indexes dots 0 and 1, so the ring needs at least two dots; Awake makes 30.
		_traceIndexBeginPos = _circleTrace[0].onCircle.transform.localPosition;
		_traceIndexEndPos = _circleTrace[1].onCircle.transform.localPosition;

		_circleTrace[0].turnOnAndFade();
	}

	/// <summary>
	/// A pair of images at one position: the off dot is the steady ring and the on dot is the flash
	/// drawn above it.
	/// </summary>
	private class TraceCircle {
		public UIComponent onCircle;
		public UIComponent offCircle;

		public TraceCircle() {
		}

		/// <summary>
		/// Shows the on dot at full alpha, fades it to 0 over 1.5 s, then disables it. Calling it
		/// again before the fade ends resets the color and replaces the callback.
		/// </summary>
		public void turnOnAndFade() {
			onCircle.GetComponent<Image>().enabled = true;
			onCircle.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);

			iTweenHandler handler = onCircle.GetComponent<iTweenHandler>();
			handler.fadeDoneCallback = (GameObject tweenObject) => {
				onCircle.GetComponent<Image>().enabled = false;
			};
			iTween.FadeTo(handler.gameObject, iTween.Hash("alpha", 0f, "easeType", "linear", "loopType", "none", "time", 1.5f, "islocal", true, "oncompletetarget", handler.gameObject, "oncomplete", "onFadeDone"));
		}

		public void turnOff() {
			onCircle.GetComponent<Image>().enabled = false;
			offCircle.GetComponent<Image>().enabled = true;
		}
	}

	/// <summary>
	/// handRoot is the object Update moves; hand and handPressed are its children.
	/// </summary>
	private class Hand {
		public UIComponent hand;
		public UIComponent handPressed;
		public UIComponent handRoot;
	}
}
