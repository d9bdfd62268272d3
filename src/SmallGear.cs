/*
 * A small puzzle gear that the player winds by dragging around it, and that then turns a linked
 * large gear one tooth at a time. The build step lays out a ring of teeth with pulsing blur
 * copies, a tooth-count label, a rotation arrow and a GearButton background. GearButton turns
 * pointer drags into a signed wind count, and on release the gear joins the gear controller's
 * queue. Once started from that queue, update animates whole turns of 1.3 seconds each, with a 0.5
 * second rest between them. The flags for rotating, resting and waiting for a turn block new input
 * until every turn has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Must be built before any other member is used, because most methods read the teeth, the arrow,
/// the tooltip and the button that build creates.
/// </summary>
public class SmallGear : Gear
{
	/// <summary>
	/// Seconds for one full 360 degree turn; both the rotation time and each tooth's hit time are
	/// derived from it.
	/// </summary>
	private const float _totalRotateTime = 1.3f;
	/// <summary>
	/// Used without a null check in update, onUnFocus, onGearHeldDown and onGearLetGo, so it must
	/// be assigned before any of these run.
	/// </summary>
	public LargeGear largeGear = null;

	/// <summary>
	/// Each of these three callbacks, when set, is invoked with itself as its argument.
	/// </summary>
	public Utils.AnonFunction onOneRotationCallback = null;
	public Utils.AnonFunction onFinishedRotatingCallback = null;
	public Utils.AnonFunction onSuccessfulWindCallback = null;

	public bool amPartOfTutorial = false;

	protected UIComponent _blurBG = null;

	protected UIComponent _rotationToolTip = null;
	protected UIComponent _rotationToolTipBG = null;
	protected UIComponent _tooltipText = null;
	protected UIComponent _toothCountText = null;
	protected UIComponent _rotationArrow = null;
	protected GearButton _myButton = null;
	protected List<UIComponent> _teeth = null;
	protected List<UIComponent> _teethBlurs = null;
	/// <summary>
	/// Seconds into a turn at which each tooth reaches the contact point; index i is tooth i.
	/// </summary>
	protected float[] _toothTimes = null;
	/// <summary>
	/// Marks the teeth already counted in the current turn, so each tooth drives the large gear
	/// once per turn.
	/// </summary>
	protected bool[] _toothHitCache = null;
	/// <summary>
	/// Either "clockwise" or "counter-clockwise"; it sets the side on which the teeth are laid out
	/// and whether update waits _counterRotWaitTime before counting teeth.
	/// </summary>
	protected string _buildDirection = null;

	/// <summary>
	/// Rotating means animating a turn, resting means the pause between turns, and waiting means
	/// queued but not yet started; canIGetInput refuses input while any of the three is set.
	/// </summary>
	protected bool _iAmRotating = false;
	protected bool _stoppingAtEndOfTurn = false;
	protected bool _iAmResting = false;
	protected bool _waitingForTurn = false;
	protected bool _hasFocus = false;
	protected float _iAmRestingTick = 0.0f;
	protected float _iAmRestingTime = 0.5f;
	/// <summary>
	/// Delay before tooth hits start counting, used only when the spin direction equals the build
	/// direction; it is set from the last tooth in build.
	/// </summary>
	protected float _counterRotWaitTime = 0.0f;
	
	protected float _rotationTick = 0.0f;
	protected float _rotationTime = 0.0f;
	protected string _rotDir = string.Empty;
	/// <summary>
	/// Turns still to run; update decrements it at the end of each turn and finishes the whole wind
	/// when it reaches 0.
	/// </summary>
	protected int _currRotCount = 0;

	protected GameObject _turnSound = null;
	/// <summary>
	/// Real time at which the turn sound started, used to measure how much of it has played when
	/// the game pauses.
	/// </summary>
	protected float _turnSoundTime = 0.0f;
	protected float _turnSoundPausePlayback = 0.0f;
	protected GameObject _turnSoundCallback = null;
	protected float _lastToothSoundTime = 0.0f;

	/// <summary>
	/// Sibling indices of the root, the arrow and the label as they were before setupForTutorial
	/// raised them, in that order.
	/// </summary>
	protected int[] _beforeTutorialChildIndices = null;

	public SmallGear(GameObject root, UIComponent gearRoot) : base(root, gearRoot)
	{
		_rotationToolTip = null;
		_iAmRotating = _waitingForTurn = _iAmResting = _stoppingAtEndOfTurn = _hasFocus = false;
		_rotationTick = _rotationTime = 0.0f;
		_currRotCount = 0;
		_iAmRestingTick = 0.0f;
		_iAmRestingTime = 0.5f;
		_rotDir = string.Empty;
	}

	// Getters/Setters
	public bool iAmRotating
	{
		get { return _iAmRotating; }
	}

	// Override Functions
	public override void build(Hashtable buildProps)
	{
		// The base build comes first because the code below parents its images under
		// _transformRoot and reads _root.
		base.build(buildProps);

		int toothCount = 0;
		// Without a tooth count there are no teeth, label, arrow or tooth timing arrays, and
		// reset, update and setupForTutorial all need them.
		if(buildProps.ContainsKey("gear_tooth_count"))
		{
			_teeth = new List<UIComponent>();
			_teethBlurs = new List<UIComponent>();

			toothCount = (int)buildProps["gear_tooth_count"];
			Vector2 toothSize = (Vector2)buildProps["gear_tooth_size"];
			// A missing key makes the Hashtable indexer return null, so the radius falls back to
			// 83.
			float toothRadius = buildProps["gear_tooth_radius"] == null ?
				83.0f :
				(float)buildProps["gear_tooth_radius"];

			// Degrees between neighbouring teeth, so the teeth form an arc that starts straight up
			// rather than a full ring.
			float progressiveDegreeOffset = 12.5f;
			float blurSizeMod = 25.0f;
			Vector2 progressiveVect = new Vector2(0.0f, 1.0f);
			// Any value other than exactly "counter-clockwise" lays the teeth out clockwise.
			_buildDirection = buildProps["tooth_build_dir"] == null ?
				"counter-clockwise" :
				buildProps["tooth_build_dir"] as string;
			
			_toothTimes = new float[toothCount];
			_toothHitCache = new bool[toothCount];
			for(int i = 0; i < toothCount; i++)
			{
				// Tooth i sits at 12.5 times i degrees, mirrored for a clockwise build; for
				// example, tooth 4 is at 50 degrees, or at -50 when clockwise.
				float currDegree = progressiveDegreeOffset * (float)i * (_buildDirection == "counter-clockwise" ? 1.0f : -1.0f);

				Vector2 toothProgressiveVec = Utils.rotateVectorByDegrees(progressiveVect, currDegree);
				Vector2 toothPos = toothRadius * toothProgressiveVec;

				string toothAsset = buildProps["gear_tooth_path"] as string;
				// The blur asset name is the tooth path up to its first dot plus "_blur.png", so
				// "Puzzle/tooth.png" becomes "Puzzle/tooth_blur.png"; a path with no dot makes
				// Substring throw.
				string blurToothAsset = toothAsset.Substring(0, toothAsset.IndexOf(".")) + "_blur.png";
				// Tooth Blurs
				UIComponent toothBlur = Game.instance.uiManager.createImageFromDownload(_transformRoot.gameObject,
					"center", "center", blurToothAsset, 
					new Rect(0, 0, toothSize.x + blurSizeMod, toothSize.y + blurSizeMod), 
					new Vector2((toothSize.x + blurSizeMod) * 0.4f, (toothSize.y + blurSizeMod) * 0.3f), 
					new Vector2(0.5f, 0.5f), toothPos, gameController.onPuzzleAssetLoaded);
				toothBlur.name = "tooth_" + i.ToString() + "_blur";
				toothBlur.transform.Rotate(new Vector3(0.0f, 0.0f, currDegree));
				toothBlur.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
				_teethBlurs.Add(toothBlur);

				// Fades toward full alpha when the image is below 1, and otherwise toward 0.7,
				// over 2 seconds; onFadeDone goes back to the same object, whose handler holds
				// this callback, so the glow keeps pulsing.
				iTweenHandler.iTweenCallback fadeTweenCallback = (GameObject tweenObject) =>
				{
					iTween.FadeTo(tweenObject, iTween.Hash("alpha", tweenObject.GetComponent<Image>().color.a < 1.0f ? 
						1.0f : 0.7f, "easeType", "linear", "loopType", "none", 
						                      "time", 2.0f, "islocal", true, 
						                      "oncompletetarget", tweenObject, "oncomplete", "onFadeDone"));
				};

				iTweenHandler newToothBlurHandler = toothBlur.gameObject.AddComponent (typeof(iTweenHandler)) as iTweenHandler;
				newToothBlurHandler.fadeDoneCallback = fadeTweenCallback;
				// One direct call starts the first fade, and after that the pulse is driven by the
				// completion message.
				fadeTweenCallback (newToothBlurHandler.gameObject); // Start it!


				UIComponent tooth = Game.instance.uiManager.createImageFromDownload(_transformRoot.gameObject,
					"center", "center", toothAsset, 
					new Rect(0.0f, -1.0f, toothSize.x, toothSize.y), 
					new Vector2(toothSize.x * 0.4f, toothSize.y * 0.3f), 
					new Vector2(0.5f, 0.5f), toothPos, gameController.onPuzzleAssetLoaded);
				tooth.name = "tooth_" + i.ToString();
				tooth.transform.Rotate(new Vector3(0.0f, 0.0f, currDegree));
				_teeth.Add(tooth);
				// The hit time is the tooth's share of a full turn; tooth 4 at 50 degrees gives 50
				// / 360 * 1.3, about 0.181 seconds.
				_toothTimes[i] = Mathf.Abs(currDegree) / 360.0f * _totalRotateTime;
				_toothHitCache[i] = false;

				// Computed once, from the last tooth. With 4 teeth the last time is about 0.135
				// and the gap about 0.045, so the wait is (360 - 0.135) / 360 * 1.3 - 0.045 * 4,
				// about 1.119 seconds; with a single tooth the gap term is 0.
				if(i == (toothCount - 1))
				{
					float toothTimeGap = 0.0f;
					if(i > 0)
					{
						toothTimeGap = _toothTimes[i] - _toothTimes[i - 1];
					}

					float firstQuarterAngle = 360.0f - _toothTimes[i];
					_counterRotWaitTime = firstQuarterAngle / 360.0f * _totalRotateTime - (toothTimeGap * toothCount);
				}
			}

			// The label sits 13 units below the gear's centre and is parented to the controller
			// root, not to _transformRoot, so it does not spin with the gear.
			Vector3 toothLabelPos = new Vector3(_root.gameObject.transform.localPosition.x,
				_root.gameObject.transform.localPosition.y - 13.0f,
				_root.gameObject.transform.localPosition.z);
			
			_toothCountText = Game.instance.uiManager.createText(_controllerRoot, "center", 
			                                                     "center", toothCount.ToString(), 
			                                                     Game.instance.uiManager.helveticaFontPrefab, 60,
			                                                     new Vector2(70.0f, 70.0f), toothLabelPos);
			_toothCountText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			_toothCountText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			_toothCountText.GetComponent<Text>().color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
			_toothCountText.name = _root.name + "_tooth_label";
			_toothCountText.gameObject.AddComponent(typeof(IgnoreMouseClicks));
			// IgnoreMouseClicks is added so the label does not take the pointer from the gear
			// button underneath.
			gameController.sceneNode.addAsImmediateChild(_toothCountText);

			// The arrow is centred on the gear and starts fully transparent; onFocus fades it in
			// and onUnFocus fades it out.
			_rotationArrow = Game.instance.uiManager.createImageFromDownload(_controllerRoot, string.Empty, string.Empty, 
				"Puzzle/rotation_arrow.png", 
				new Rect(0.0f, 0.0f, 271.0f, 271.0f),
				new Vector2(149.05f, 149.05f),
				new Vector2(0.5f, 0.5f), _root.gameObject.transform.localPosition,
				gameController.onPuzzleAssetLoaded);
			_rotationArrow.name = _root.name + "_rotation_arrow";
			_rotationArrow.gameObject.AddComponent(typeof(IgnoreMouseClicks));
			_rotationArrow.gameObject.AddComponent(typeof(iTweenHandler));
			_rotationArrow.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			gameController.sceneNode.addAsImmediateChild(_rotationArrow);
		}

		if(buildProps.ContainsKey("gear_bg_path"))
		{
			Vector2 gearSize = (Vector2)buildProps["gear_bg_size"];
			string gearImage = buildProps["gear_bg_path"] as string;
			string gearBlurImage = gearImage.Substring(0, gearImage.IndexOf(".")) + "_blur.png";
			// blur_size must be stored as a boxed float, because the cast fails on any other type,
			// including a missing key.
			float blurSizeMod = (float)buildProps["blur_size"];
			
			_blurBG = Game.instance.uiManager.createImageFromDownload(_transformRoot.gameObject,
				"center", "center", gearBlurImage, 
				new Rect(0, 0, gearSize.x + blurSizeMod, gearSize.y + blurSizeMod), 
				new Vector2((gearSize.x + blurSizeMod) * 0.6f, (gearSize.y + blurSizeMod) * 0.6f), 
				new Vector2(0.5f, 0.5f), Vector2.zero, gameController.onPuzzleAssetLoaded);
			// Moved to the first sibling so the background blur draws behind every tooth and the
			// gear image.
			_blurBG.transform.SetAsFirstSibling();
			_blurBG.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
			_blurBG.name = "blur_bg";
			iTweenHandler.iTweenCallback blurBGFadeCallback = (GameObject tweenObject) =>
			{
				iTween.FadeTo(tweenObject, iTween.Hash("alpha", tweenObject.GetComponent<Image>().color.a < 1.0f ? 
					1.0f : 0.7f, "easeType", "linear", "loopType", "none", 
				                      "time", 2.0f, "islocal", true, 
				                      "oncompletetarget", tweenObject, "oncomplete", "onFadeDone"));
			};
			
			iTweenHandler blurBGHandler = _blurBG.gameObject.AddComponent (typeof(iTweenHandler)) as iTweenHandler;
			blurBGHandler.fadeDoneCallback = blurBGFadeCallback;
			blurBGFadeCallback(blurBGHandler.gameObject); // Start it!

			// The gear image is itself the GearButton, so every pointer event on it reaches the
			// wind logic of this gear.
			_bg = Game.instance.uiManager.createCustomButtonFromDownload(_transformRoot.gameObject,
				"center", "center", gearImage, 
				new Rect(0, 0, gearSize.x, gearSize.y), 
				new Vector2(gearSize.x * 0.6f, gearSize.y * 0.6f), 
				new Vector2(0.5f, 0.5f), Vector2.zero, typeof(GearButton), gameController.onPuzzleAssetLoaded);
			_bg.name = "bg";
			_myButton = _bg.GetComponent<GearButton>();
			_myButton.gearData = buildProps;
			_myButton.gear = this;
			_myButton.transition = Selectable.Transition.ColorTint;
		}

		// This needs both _blurBG and the teeth blurs, so a gear must be built with gear_bg_path
		// and gear_tooth_count.
		makeGlowWhite();
	}

	/// <summary>
	/// Saves the current sibling indices, then raises the root, the arrow and the label to the top
	/// of their parents so they draw above the rest of the scene during the tutorial.
	/// </summary>
	public void setupForTutorial(UIComponent gearUINode)
	{
		_beforeTutorialChildIndices = new int[] {
			_root.transform.GetSiblingIndex(),
			_rotationArrow.transform.GetSiblingIndex(),
			_toothCountText.transform.GetSiblingIndex()
		};

		_root.transform.SetAsLastSibling();
		_rotationArrow.transform.SetAsLastSibling();
		_toothCountText.transform.SetAsLastSibling();
	}

	/// <summary>
	/// The tutorial flag is cleared before the simulated press, so that onFocus builds the tooltip
	/// and input is judged by the normal rules. The tooltip then shows the button's current count.
	/// </summary>
	public void startFromTutorialState()
	{
		amPartOfTutorial = false;
		onSuccessfulWindCallback = null;

		if(_beforeTutorialChildIndices != null)
		{
			_root.transform.SetSiblingIndex(_beforeTutorialChildIndices[0]);
			_rotationArrow.transform.SetSiblingIndex(_beforeTutorialChildIndices[1]);
			_toothCountText.transform.SetSiblingIndex(_beforeTutorialChildIndices[2]);
		}

		// OnPointerDown does not read its event argument, so null stands in for a real press.
		_myButton.OnPointerDown(null);
		_tooltipText.GetComponent<Text>().text = _myButton.currWindCount.ToString();
	}

	/// <summary>
	/// Stops a turn sound that is still playing and drops the references to the label, the arrow
	/// and the tooltip; the game objects themselves are not destroyed here.
	/// </summary>
	public override void cleanup()
	{
		if(_turnSound != null)
		{
			Game.instance.soundManager.killSound(_turnSound);
			_turnSound = null;
		}

		_toothCountText = null;
		_rotationArrow = null;
		_tooltipText = null;
		_rotationToolTip = null;
	}

	public override void pause()
	{
		// A second pause would measure the playback again from the old start time, so it is
		// ignored.
		if(_paused) return;
		
		// Drops the pending end-of-sound kill, so it cannot fire while the sound is paused.
		if(_turnSoundCallback != null) 
		{
			_turnSoundCallback.GetComponent<DestroyInvoker>().onDestroyCallback = null;
			Object.DestroyImmediate(_turnSoundCallback);
			_turnSoundCallback = null;
		}
		
		if(_turnSound != null && _turnSound.GetComponent<AudioSource>() != null) 
		{
			Game.instance.soundManager.destroyOneShotCallback(_turnSound);
			_turnSound.GetComponent<AudioSource>().Pause();
			// Seconds of the sound already heard; for example, started at 10.0 and paused at 10.4
			// gives 0.4.
			_turnSoundPausePlayback = Time.realtimeSinceStartup - _turnSoundTime;
		}
	
		base.pause();
	}
	
	public override void unpause()
	{
		if(!_paused) return;

		if(_turnSound != null && _turnSound.GetComponent<AudioSource>() != null)
		{
			_turnSound.GetComponent<AudioSource>().UnPause();
			
			Utils.AnonFunction killTurnSoundFunc = delegate (Utils.AnonFunction self)
			{
				if(_turnSound != null)
				{
					Game.instance.soundManager.killSound(_turnSound);
					_turnSound = null;
				}
			};
			
			// Schedules a kill for the unplayed remainder minus 0.05 seconds; a 1.3 second clip
			// paused after 0.4 seconds is killed 0.85 seconds after unpausing.
			float turnSoundLength = _turnSound.GetComponent<AudioSource>().clip.length;
			_turnSoundCallback = Utils.callFunctionAfterTime(turnSoundLength - _turnSoundPausePlayback - 0.05f, killTurnSoundFunc);
			// The start time moves on by the pause, so a later pause measures only the time played.
			_turnSoundTime = Time.realtimeSinceStartup - _turnSoundPausePlayback;
		} 
		
		base.unpause();
	}

	public override void reset()
	{
		// Clears the turn state, the count, the tooltip and the tooth hits, and returns the gear
		// to angle zero with the arrow clockwise.
		base.reset();

		if(_tooltipText != null)
		{
			_tooltipText.GetComponent<Text>().text = "0";
		}
		_rotationTick = 0.0f;
		_currRotCount = 0;
		_waitingForTurn = _iAmRotating = _iAmResting = _stoppingAtEndOfTurn = _hasFocus = false;
		_transformRoot.transform.localEulerAngles = Vector3.zero;
		setArrowDirection("clockwise");
		// onUnFocus also releases the large gear and fades the tooltip and the arrow out.
		onUnFocus();
		_myButton.reset();
		for(int i = 0; i < _toothHitCache.Length; i++)
		{
			_toothHitCache[i] = false;
		}
	}

	/// <summary>
	/// Removes the hover highlight material from the gear image.
	/// </summary>
	public override void handleWin()
	{
		base.handleWin();

		_bg.setMaterial(null);
	}

	/// <summary>
	/// Ends the motion at once and snaps the gear upright, leaving the tooltip and the tooth hits
	/// as they are.
	/// </summary>
	public void stopImmediately()
	{
		_currRotCount = 0;
		_iAmRotating = _iAmResting = false;
		_transformRoot.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
	}

	/// <summary>
	/// Setting the count to 1 makes the turn now running the last one; update then takes the
	/// stopping branch instead of finishing all rotations.
	/// </summary>
	public void stopAtEndOfTurn()
	{
		_stoppingAtEndOfTurn = true;
		_currRotCount = 1;
	}

	public override void update(float delta)
	{
		if(_paused) return;

		// Resting is checked first, so during the pause between turns the rotation is frozen even
		// though _iAmRotating stays true.
		if(!_iAmResting && _iAmRotating)
		{
			_rotationTick += delta;
			if(_rotationTick > _rotationTime)
			{
				_rotationTick = _rotationTime;
			}
			// Progress from 0 to 1 through the turn; at a tick of 0.65 out of 1.3 the gear is at
			// 180 degrees, negative for clockwise because a positive z angle turns
			// counter-clockwise.
			float normT = _rotationTick / _rotationTime;
			_transformRoot.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 360.0f * normT * (_rotDir == "clockwise" ? -1.0f : 1.0f));
			
			// Check if our gear hits the big gear's teeth
			
			bool spinMatchesBuildDir = (_rotDir == "clockwise" && _buildDirection == "clockwise") || 
				(_rotDir == "counter-clockwise" && _buildDirection == "counter-clockwise");
			// For example, with a counter-clockwise build spun counter-clockwise, no tooth counts
			// until about 1.119 seconds into the turn in the four-tooth case.
			float rotateOffset = spinMatchesBuildDir ? _counterRotWaitTime : 0.0f;
			if(_rotationTick >= rotateOffset)
			{
				for(int i = 0; i < _toothTimes.Length; i++)
				{
					// A tooth counts once its hit time has passed, and the cache stops it from
					// counting again in later frames of the same turn.
					if(_rotationTick >= rotateOffset + _toothTimes[i] && !_toothHitCache[i])
					{
						_toothHitCache[i] = true;

						// Click sounds are spaced at least 0.08 seconds apart, so teeth passed in
						// the same frame play a single click.
						if(Time.time - _lastToothSoundTime >= 0.08f)
						{
							_lastToothSoundTime = Time.time;
							
							Game.instance.soundManager.playSound("Sounds/gear_click.wav", 
							                                     SoundManager.PlayType.OneShot, 
							                                     SoundManager.SoundType.Sound, "gear_tooth_click",
							                                     delegate(GameObject soundObj)
							                                     {
								soundObj.GetComponent<AudioSource>().volume = Game.instance.soundManager.soundVolume * 0.2f;
							});
						}

						// The first argument is true only for the last tooth of the turn, when
						// every entry in the cache is set; the second is +1 for clockwise and -1
						// for counter-clockwise.
						int smallTeethHit = 0;
						for(int j = 0; j < _toothHitCache.Length; j++)
						{
							if(_toothHitCache[j]) smallTeethHit++;
						}
						largeGear.doOneToothRotate(smallTeethHit == _toothHitCache.Length, _rotDir == "clockwise" ? 1 : -1, this);
					}
				}
			}
			
			// The tick was clamped to the rotation time above, so the end of a turn is reached on
			// the frame that crosses it.
			if(_rotationTick >= _rotationTime)
			{
				_transformRoot.transform.localEulerAngles = Vector3.zero;
				// For example, a wind of 3 runs three turns; the first two end in
				// iHaveFinishedOneRotation and the third ends the whole wind.
				if(--_currRotCount == 0)
				{
					if(_stoppingAtEndOfTurn)
					{
						// The tooltip text is parsed as an int, so it must hold a plain integer at
						// this point; its sign is the direction, so the count moves toward 0.
						_tooltipText.GetComponent<Text>().text = (int.Parse(_tooltipText.GetComponent<Text>().text) - (_rotDir == "clockwise" ? 1 : -1)).ToString();
						_iAmRotating = false;
					}
					else
					{
						onUnFocus();
						iHaveFinishedAllRotations();
					}
				}
				else
				{
					iHaveFinishedOneRotation();
				}
			}
		}
		else if(_iAmResting)
		{
			// After the 0.5 second rest the turn sound starts again; _rotationTick was reset when
			// the last turn ended, so the next turn begins from 0 degrees.
			_iAmRestingTick += delta;
			if(_iAmRestingTick >= _iAmRestingTime)
			{
				_iAmResting = false;
				_turnSound = Game.instance.soundManager.playSound("Sounds/gear_turning.wav", 
				                                                  SoundManager.PlayType.OneShot, 
				                                                  SoundManager.SoundType.Sound, "gear_turn",
				                                                  delegate(GameObject soundObj)
				                                                  {
				});
				_turnSoundTime = Time.realtimeSinceStartup;
			}
		}
	}

	public void makeGlowWhite()
	{
		doGlow(Game.instance.uiManager.tintSpriteWhiteMat);
	}

	public void makeGlowLightBlue()
	{
		doGlow(Game.instance.uiManager.tintSpriteBlueMat);
	}

	public void makeGlowOrange()
	{
		doGlow(Game.instance.uiManager.tintSpriteOrangeMat);
	}

	/// <summary>
	/// Puts the same tint material on the background blur and on every tooth blur; the white, light
	/// blue and orange variants mark idle, turning and focused.
	/// </summary>
	public void doGlow(Material glowMat)
	{
		_blurBG.setMaterial(glowMat);

		for(int i = 0; i < _teethBlurs.Count; i++)
		{
			_teethBlurs[i].setMaterial(glowMat);
		}
	}

	/// <summary>
	/// Starts the turns set up by onWindSuccess: it clears the waiting flag, sets the rotating
	/// flag, plays the turn sound and records the time it started.
	/// </summary>
	public void onFrontOfGearQueue()
	{
		_iAmRotating = true;
		_waitingForTurn = false;
		_turnSound = Game.instance.soundManager.playSound("Sounds/gear_turning.wav", 
		                                                  SoundManager.PlayType.OneShot, 
		                                                  SoundManager.SoundType.Sound, "gear_turn",
		                                                  delegate(GameObject soundObj)
		                                                  {
		});
		_turnSoundTime = Time.realtimeSinceStartup;
		
		// Start glow
		makeGlowLightBlue();

		// Log
		int gearDelta = _currRotCount * (_rotDir == "counter-clockwise" ? -1 : 1);
		// The current level ID must parse as an int; level "0" is reported as "puzzle_1".
		string puzzleID = "puzzle_" + (int.Parse(Game.instance.currentLevelID)+1).ToString();
		Hashtable currDeltaHash = null;

		if(gearDelta < 0)
		{
			currDeltaHash = Game.instance.nornemexReporter.getLogVal("wo1", "negative_turn_for_level") as Hashtable;
			// A missing table starts a new one, and a missing entry starts this puzzle's count at
			// 1 beside the other puzzles' counts.
			if(currDeltaHash == null || !currDeltaHash.ContainsKey(puzzleID))
			{
				if(currDeltaHash == null) currDeltaHash = new Hashtable();
				currDeltaHash[puzzleID] = 1;
			}
			else
			{
				currDeltaHash[puzzleID] = (int)currDeltaHash[puzzleID] + 1;
			}
			Game.instance.nornemexReporter.trackLog("wo1", "negative_turn_for_level", currDeltaHash);

			// A single negative turn goes to one counter and larger negative winds go to the
			// other; the per-puzzle table above is updated for both.
			if(Mathf.Abs(gearDelta) == 1)
			{
				Game.instance.nornemexReporter.incrementReportVal("wo1", "negative_rot_count", 1);
			}

			if(Mathf.Abs(gearDelta) > 1)
			{
				Game.instance.nornemexReporter.incrementReportVal("wo1", "mult_negative_rot_count", 1);
			}
		}

		// This block runs for winds of two or more turns in either direction.
		if(Mathf.Abs(gearDelta) > 1)
		{
			currDeltaHash = Game.instance.nornemexReporter.getLogVal("wo2", "mult_turn_for_level") as Hashtable;
			if(currDeltaHash == null || !currDeltaHash.ContainsKey(puzzleID))
			{
				if(currDeltaHash == null) currDeltaHash = new Hashtable();
				currDeltaHash[puzzleID] = 1;
			}
			else
			{
				currDeltaHash[puzzleID] = (int)currDeltaHash[puzzleID] + 1;
			}
			Game.instance.nornemexReporter.trackLog("wo2", "mult_turn_for_level", currDeltaHash);

			Game.instance.nornemexReporter.incrementReportVal("wo2", "multiple_rot_count", 1);
		}
	}

	/// <summary>
	/// In the gray state the root gets IgnoreMouseClicks, and leaving it destroys one such
	/// component; each call with true adds another one.
	/// </summary>
	public override void handleGrayState(bool inGrayState)
	{
		if(inGrayState)
		{
			if(_rotationArrow != null)
			{
				_rotationArrow.makeGrayScale(false);
			}

			if(_rotationToolTip != null)
			{
				_rotationToolTip.makeGrayScale(true);
			}

			_root.gameObject.AddComponent(typeof(IgnoreMouseClicks));
		}
		else
		{
			if(_rotationArrow != null)
			{
				_rotationArrow.revertGrayScale(false);
			}
			
			if(_rotationToolTip != null)
			{
				_rotationToolTip.revertGrayScale(true);
			}

			Object.DestroyImmediate(_root.gameObject.GetComponent<IgnoreMouseClicks>());
		}
	}

	public float turnRadius
	{ 
		// Half the background image's width scaled by aspectScale, compared in GearButton.Update
		// with the pointer's screen distance from the centre.
		get { return _bg.GetComponent<RectTransform>().rect.width * 0.5f * Game.instance.uiManager.aspectScale; } 
	}

	protected bool canIGetInput
	{
		// The tutorial flag lets input through even while the gear is turning, waiting or locked.
		get { return (!_iAmRotating && !_iAmResting && !_waitingForTurn && !gameController.inputLock && !_paused) || amPartOfTutorial; }
	}

	// Internal Functions
	protected void onMouseOver()
	{
		// Reads as (input locked and not in the tutorial) or focused, so a focused gear keeps its
		// glow and is not given the hover highlight.
		if(gameController.inputLock && !amPartOfTutorial || _hasFocus) return;

		_bg.setMaterial(Game.instance.uiManager.gearHighlightMat);
	}

	protected void onMouseExit()
	{
		if(gameController.inputLock && !amPartOfTutorial || _hasFocus) return;
		
		_bg.setMaterial(null);
	}

	protected void onFocus()
	{	
		_hasFocus = true;

		// The tooltip is built on the first focus outside the tutorial and is reused afterwards;
		// later calls only show it and tween it in.
		if(!amPartOfTutorial && _rotationToolTip == null)
		{
			// The tooltip sits 155 units above the gear's centre, starts at scale 0.7 and grows to
			// 1 in the tweens below.
			Vector3 tooltipOffset = new Vector3(_root.gameObject.transform.localPosition.x,
				_root.gameObject.transform.localPosition.y + 155.0f,
			    _root.gameObject.transform.localPosition.z);
			
			AssetManager.onAssetLoaded tooltipBGCallback = delegate(GameObject assetObj)
			{
				assetObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				gameController.onPuzzleAssetLoaded(assetObj);
			};
			
			_rotationToolTip = Game.instance.uiManager.createEmptyUIObject(_controllerRoot, string.Empty, string.Empty, 
			                                                               Vector2.zero, new Vector2(0.5f, 0.5f));
			_rotationToolTip.name = _root.name + "_rotation_tooltip";
			_rotationToolTip.transform.localPosition = tooltipOffset;
			_rotationToolTip.transform.localScale = new Vector3(0.7f, 0.7f, 1);
			// Placing it right after the gear root draws the tooltip above its own gear.
			_rotationToolTip.transform.SetSiblingIndex(_root.transform.GetSiblingIndex() + 1);

			
			_rotationToolTipBG = Game.instance.uiManager.createImageFromDownload(_rotationToolTip.gameObject,
				"center", "center", 
				                                                   	"Puzzle/rotation_tooltip.png",
				new Rect(0.0f, 0.0f, 
				         255.0f, 301.0f),
				new Vector2(127.5f, 
				            150.5f), 
				new Vector2(0.5f, 0.5f), Vector2.zero, tooltipBGCallback);
			_rotationToolTipBG.gameObject.AddComponent(typeof(iTweenHandler));
			_rotationToolTipBG.name = _root.name + "_rotation_tooltip";
			_rotationToolTipBG.GetComponent<RectTransform>().SetSiblingIndex(GameController.SmallGearToolTipLayer);
			// The background starts invisible and is faded in by the tween on the tooltip root
			// below.
			_rotationToolTipBG.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			
			_tooltipText = Game.instance.uiManager.createText(_rotationToolTip.gameObject, 
			                                                  "center", 
			                                                  "center", "0",
			                                                  Game.instance.uiManager.helveticaFontPrefab,
			                                                  50,
			                                                  new Vector2(60.0f, 60.0f), 
			                                                  new Vector2(0.0f, 2.0f));
			_tooltipText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
			_tooltipText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
			_tooltipText.GetComponent<Text>().color = new Color(0.99607843f, 0.76470588f, 0.04313725f, 1);
			_tooltipText.name = "text";
			
			gameController.sceneNode.addAsImmediateChild(_rotationToolTip);
		}
		
		// Undoes any hiding done by onGearHeldDown or an earlier onUnFocus before fading back in.
		if(_rotationToolTipBG != null)
		{
			_rotationToolTipBG.GetComponent<Image>().enabled = true;
		}
		
		if(_rotationArrow != null)
		{
			_rotationArrow.GetComponent<Image>().enabled = true;
		}
		
		if (_tooltipText != null)
		{
			_tooltipText.GetComponent<Text>().enabled = true;
			_tooltipText.GetComponent<Text>().enabled = true;
		}
		
		makeGlowOrange();

		if(_rotationToolTip != null)
		{
			iTween.ScaleTo(_rotationToolTip.gameObject, iTween.Hash("scale", new Vector3(1.0f, 1.0f, 1.0f), "easeType", "easeOutQuint", "loopType", "none", 
			                                                        "time", 0.5f, "islocal", true));
			iTween.FadeTo(_rotationToolTip.gameObject, iTween.Hash("alpha", 1.0f, "easeType", "easeOutQuint", "loopType", "none", 
			                                                       "time", 0.5f, "islocal", true));
		}
		
		if(_tooltipText != null)
		{
			iTween.FadeTo(_tooltipText.gameObject, iTween.Hash("alpha", 1.0f, "easeType", "easeOutQuint", "loopType", "none", 
			                                                   "time", 0.5f, "islocal", true));
		}
		
		if(_rotationArrow != null)
		{
			iTween.FadeTo(_rotationArrow.gameObject, iTween.Hash("alpha", 1.0f, "easeType", "easeOutQuint", "loopType", "none", 
			                                                     "time", 0.5f, "islocal", true));
		}
		
		// Restores the gear root to full scale; onUnFocus shrinks it to 0.9.
		iTween.ScaleTo(_root.gameObject, iTween.Hash("scale", new Vector3(1.0f, 1.0f, 1.0f), "easeType", "easeOutQuint", "loopType", "none", 
		                                                        "time", 0.5f, "islocal", true));

		gameController.showTapEffect(_root.transform.position);
	}

	protected void onUnFocus()
	{
		_hasFocus = false;
		// Called from reset, from a pointer release with no wind, and after the last turn, so the
		// large gear is always released when focus ends.
		largeGear.onSmallGearLetGo();

		makeGlowWhite();

		if(_rotationToolTip != null)
		{
			iTween.ScaleTo(_rotationToolTip.gameObject, iTween.Hash("scale", new Vector3(0.7f, 0.7f, 1.0f), "easeType", "easeOutQuint", "loopType", "none", 
			                                                        "time", 0.5f, "islocal", true));
		}
		
		if(_rotationToolTip != null)
		{
			iTween.FadeTo(_rotationToolTip.gameObject, iTween.Hash("alpha", 0.0f, "easeType", "easeOutQuint", "loopType", "none", 
			                                                       "time", 0.5f, "islocal", true));
		}
		
		if(_tooltipText != null)
		{
			iTween.FadeTo(_tooltipText.gameObject, iTween.Hash("alpha", 0.0f, "easeType", "easeOutQuint", "loopType", "none", 
			                                                   "time", 0.5f, "islocal", true));
		}
		
		iTween.ScaleTo(_root.gameObject, iTween.Hash("scale", new Vector3(0.9f, 0.9f, 1.0f), 
		                                                     "easeType", "easeOutQuint", "loopType", "none", "time", 0.5f, 
		                                                     "islocal", true));

		// Each unfocus replaces the arrow handler's callback, so the tooltip text is hidden only
		// once the arrow has finished fading out.
		_rotationArrow.GetComponent<iTweenHandler>().fadeDoneCallback = delegate(GameObject tweenObject)
		{
			if(_tooltipText != null)
			{
				_tooltipText.GetComponent<Text>().enabled = false;
			}
		};
		iTween.FadeTo(_rotationArrow.gameObject, iTween.Hash("alpha", 0.0f, "easeType", "easeOutQuint", "loopType", "none", 
		                                                     "time", 0.5f, "islocal", true, 
		                                       				 "oncompletetarget", _rotationArrow.gameObject, "oncomplete", "onFadeDone"));
	}

	private void setArrowDirection(string windDir)
	{
		if(_rotationArrow != null)
		{
			// A mirrored x scale flips the arrow graphic to point counter-clockwise.
			_rotationArrow.transform.localScale = new Vector3(windDir == "clockwise" ? 1 : -1, 1, 1);
		}
	}

	/// <summary>
	/// Clears the tooth hits for the next turn and starts the rest period. It also shows the turns
	/// left; a wind of -3 shows -2 after its first turn, and that value is stored back into the
	/// button.
	/// </summary>
	private void iHaveFinishedOneRotation()
	{
		for(int i = 0; i < _toothHitCache.Length; i++)
		{
			_toothHitCache[i] = false;
		}

		int tooltipInt = _currRotCount * (_rotDir == "clockwise" ? 1 : -1);

		_iAmResting = true;
		_iAmRestingTick = 0.0f;
		_rotationTick = 0.0f;
		_tooltipText.GetComponent<Text>().text = tooltipInt.ToString();
		_myButton.onGearRotateUpdate(tooltipInt);
		
		if(onOneRotationCallback != null)
		{
			onOneRotationCallback(onOneRotationCallback);
		}
	}

	/// <summary>
	/// Ends the wind: it clears the hits, stops rotating, sets the tooltip and the button count to
	/// 0, and tells the gear controller this gear is done.
	/// </summary>
	private void iHaveFinishedAllRotations()
	{
		for(int i = 0; i < _toothHitCache.Length; i++)
		{
			_toothHitCache[i] = false;
		}

		_iAmRotating = false;
		_tooltipText.GetComponent<Text>().text = "0";
		_myButton.onGearRotateDone(0);
		gearController.onGearDoneRotating(this);
		
		if(onFinishedRotatingCallback != null)
		{
			onFinishedRotatingCallback(onFinishedRotatingCallback);
		}
	}

	/// <summary>
	/// Reached after the press has been held still for one second; it hides the tooltip so the
	/// large gear's own display can take over.
	/// </summary>
	private void onGearHeldDown()
	{
		if(amPartOfTutorial) return;

		Game.instance.soundManager.playSound("Sounds/tooth_info.wav", 
		                                     SoundManager.PlayType.OneShot, 
		                                     SoundManager.SoundType.Sound, "click", null);

		if(_rotationToolTipBG != null)
		{
			_rotationToolTipBG.GetComponent<Image>().enabled = false;
		}
		
		if(_tooltipText != null)
		{
			_tooltipText.GetComponent<Text>().enabled = false;
		}

		largeGear.onSmallGearHeldDown();
	}

	/// <summary>
	/// Shows the tooltip again and releases the large gear once a held press starts moving.
	/// </summary>
	private void onGearLetGo()
	{
		if(amPartOfTutorial) return;
		
		if(_rotationToolTipBG != null)
		{
			_rotationToolTipBG.GetComponent<Image>().enabled = true;
		}
		
		if(_tooltipText != null)
		{
			_tooltipText.GetComponent<Text>().enabled = true;
		}

		largeGear.onSmallGearLetGo();
	}

	/// <summary>
	/// Called on every change of the wind count while dragging, so the label shows the pending
	/// signed count before release.
	/// </summary>
	protected void onWindCountUpdate(int windCount)
	{
		Game.instance.soundManager.playSound("Sounds/small_gear_ding.wav",
		                                     SoundManager.PlayType.OneShot, 
		                                     SoundManager.SoundType.Sound, "gear_ding", null);

		if(_tooltipText != null)
		{
			_tooltipText.GetComponent<Text>().text = windCount.ToString();
		}

		gameController.onGearWind();

		if(onSuccessfulWindCallback != null)
		{
			onSuccessfulWindCallback(onSuccessfulWindCallback);
		}
	}

	/// <summary>
	/// Called on release with a nonzero count. Its sign picks the direction and its size the number
	/// of turns, so -3 means three counter-clockwise turns.
	/// </summary>
	protected void onWindSuccess(int windCount)
	{
		// Waiting blocks input until the controller starts this gear from its queue.
		_waitingForTurn = true;
		_rotationTick = 0;
		_rotationTime = _totalRotateTime;
		_currRotCount = Mathf.Abs(windCount);
		_rotDir = windCount < 0 ? "counter-clockwise" : "clockwise";
		
		setArrowDirection(_rotDir);
		
		gameController.updateMovesUsedForPuzzle();
		
		gearController.addGearToQueue(this);
	}

	// Classes
	public class GearButton : UnityEngine.UI.Button
	{
		/// <summary>
		/// Half the width of a sector; getSectorIndexFromAngle accepts angles within this many
		/// degrees of a sector's centre.
		/// </summary>
		private const float _sectorAngleDelta = 45.0f;
		private const int _sectorCount = 7;
		/// <summary>
		/// Sector centres in degrees, counted counter-clockwise from the right on screen; index 0
		/// uses 360 in place of 0.
		/// </summary>
		private float[] _angleSectors = null;

		private Vector2 _currPressPos = new Vector2();
		private Vector2 _startPressPos = new Vector2();

		// Wind Properties
		private bool _inWindSession = false;
		private bool _isHeldDown = false;
		private float _isHeldTick = 0.0f;
		private float _isHeldTime = 1.0f;
		
		private int _sectorIndex = 0;
		private int _prevSectorIndex = 0;
		private int _originSectorIndex = 0;
		private string _windDir = string.Empty;
		private string _prevWindDir = string.Empty;
		
		private int _currWindCount = 0;
		private GameObject _windSound = null;
		private float _windStartTime = 0.0f;

		/// <summary>
		/// For each sector, the neighbouring sector in each direction; a move to any other sector
		/// is not counted as a step.
		/// </summary>
		private Dictionary<string, int>[] _sectorSeekMap = null;

		public Hashtable gearData = null;
		public SmallGear gear = null;

		public GearButton()
		{}

		public int currWindCount
		{
			get { return _currWindCount; }
		}

		protected override void Start()
		{
			base.Start();

			_sectorSeekMap = new Dictionary<string, int>[_sectorCount];
			for(int i = 0; i < _sectorCount; i++)
			{
				_sectorSeekMap[i] = new Dictionary<string, int>();
				// First one is special case, it can only go clockwise or counter-clockwise
				_sectorSeekMap[i].Add("clockwise", 	i == 0 ? 6 : i - 1);
				_sectorSeekMap[i].Add("counter-clockwise",	i == 6 ? 0 : i + 1);
			}

			_sectorIndex = 0;
			_prevSectorIndex = 0;
			_angleSectors = new float[]{ 360.0f, _sectorAngleDelta, 90.0f, 135.0f, 180.0f, 225.0f, 270.0f };
			_inWindSession = false;
			_isHeldDown = false;
			_isHeldTick = 0.0f;
			_isHeldTime = 1.0f;
			_currWindCount = 0;
			_windDir = _prevWindDir = string.Empty;
			_windStartTime = 0.0f;
		}
		
		public override void OnPointerEnter(PointerEventData eventData)
		{
			gear.onMouseOver();
		}
		
		public override void OnPointerExit(PointerEventData eventData)
		{
			gear.onMouseExit();
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			// A press that is refused here starts no wind session, so Update ignores pointer
			// motion until the next accepted press.
			if(!gear.canIGetInput) return;
			
			Game.instance.soundManager.playSound("Sounds/click_1.wav", 
			                                     SoundManager.PlayType.OneShot, 
			                                     SoundManager.SoundType.Sound, "click", null);

			_inWindSession = true;
			_prevSectorIndex = 0;
			_sectorIndex = getSectorIndexFromAngle(getCurrentWindAngle());
			_startPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			// A wind step is counted only when the drag comes back to this origin sector in the
			// same direction.
			_originSectorIndex = _sectorIndex;
			gear.setArrowDirection("clockwise");
			gear.onFocus();
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			if(!gear.canIGetInput) return;

			if(_windSound != null)
			{
				Game.instance.soundManager.killSound(_windSound);
				_windSound = null;
			}

			_inWindSession = false;
			_isHeldDown = false;
			_isHeldTick = 0.0f;

			// A release with a count of zero only ends the focus, while a nonzero count queues the
			// turns.
			if(Mathf.Abs(_currWindCount) != 0)
			{
				gear.onWindSuccess(_currWindCount);
			}
			else
			{
				gear.onUnFocus();
			}
		}

		/// <summary>
		/// Leaves the sector indices alone, because the next press sets them again.
		/// </summary>
		public void reset()
		{
			_inWindSession = false;
			_isHeldDown = false;
			_isHeldTick = 0.0f;
			_currWindCount = 0;
		}

		public void onGearRotateUpdate(int newWindCount)
		{
			_currWindCount = newWindCount;
		}

		public void onGearRotateDone(int newWindCount)
		{
			_currWindCount = newWindCount;
		}

		private void Update()
		{
			if(_inWindSession)
			{
				float turnRadius = gear.turnRadius;
				Vector2 centerPos = Camera.main.WorldToScreenPoint(this.gameObject.transform.position);
				// The pointer's screen distance is compared with turnRadius; outside it nothing
				// updates, so sector tracking pauses until the pointer comes back inside.
				float mouseToCenter = Vector2.Distance(centerPos, Input.mousePosition);
				if(mouseToCenter <= turnRadius)
				{
					_prevSectorIndex = _sectorIndex;
					_sectorIndex = getSectorIndexFromAngle(getCurrentWindAngle());

					Vector2 pressOffset = _currPressPos - _startPressPos;
					// A squared distance under 100 means within 10 pixels of the press point;
					// staying there for a second counts as a hold.
					if(pressOffset.sqrMagnitude < 100.0f)
					{
						if(!_isHeldDown)
						{
							_isHeldTick += Time.deltaTime;
							_isHeldDown = _isHeldTick >= _isHeldTime;
							if(_isHeldDown)
							{
								gear.onGearHeldDown();
							}
						}
					}
					else if(_isHeldDown)
					{
						_isHeldDown = false;
						_isHeldTick = 0.0f;
						gear.onGearLetGo();
					}

					if(_prevSectorIndex != _sectorIndex)
					{
						// Only a step to a direct neighbour is counted; a jump over sectors leaves
						// the direction and the count unchanged.
						bool isClockwise = _sectorSeekMap[_prevSectorIndex]["clockwise"] == _sectorIndex;
						bool isCounterClockwise = _sectorSeekMap[_prevSectorIndex]["counter-clockwise"] == _sectorIndex;
						if(isClockwise || isCounterClockwise)
						{
							// Update arrow
							if(isClockwise)
							{
								gear.setArrowDirection("clockwise");
							}
							else
							{
								gear.setArrowDirection("counter-clockwise");
							}


							_prevWindDir = _windDir;
							if(isClockwise)
							{
								_windDir = "clockwise";
							}
							if(isCounterClockwise)
							{
								_windDir = "counter-clockwise";
							}

							
							// A reversal moves the origin to the current sector. For example,
							// origin 2, then a step clockwise to 1, then back to 2 counts nothing,
							// and a full turn from 2 is needed to count.
							if(_prevWindDir != string.Empty && _prevWindDir != _windDir)
							{
								_prevSectorIndex = _originSectorIndex = _sectorIndex;
							}
							else if(_originSectorIndex == _sectorIndex)
							{
								_currWindCount += _windDir == "clockwise" ? 1 : -1;
								// The count is clamped to max_turns, keeping its sign; with
								// max_turns 3, a count of -4 becomes -3.
								if(Mathf.Abs(_currWindCount) > (int)gearData["max_turns"])
								{
									_currWindCount = (int)gearData["max_turns"] * (_currWindCount < 0 ? -1 : 1);
								}

								gear.onWindCountUpdate(_currWindCount);
							}
						}
						
						// The wind sound is restarted at most once every 0.9 seconds while sectors
						// keep changing, and the old sound is killed first.
						if(Time.time - _windStartTime >= 0.9f)
						{
							_windStartTime = Time.time;
							
							if(_windSound != null)
							{
								Game.instance.soundManager.killSound(_windSound);
							}
							
							SoundManager.onSoundDone soundDone = delegate(GameObject soundObj)
							                                                        {	
								_windSound = null;
							};
							
							_windSound = Game.instance.soundManager.playSound("Sounds/gear_wind.wav", 
							                                										SoundManager.PlayType.OneShot, 
							                                										SoundManager.SoundType.Sound, "wind", soundDone);
						}
					}
				}
			}
		}

		/// <summary>
		/// Also stores the pointer position in _currPressPos, which Update uses for hold detection
		/// after this call.
		/// </summary>
		private float getCurrentWindAngle()
		{
			_currPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			Vector2 centerPos = Camera.main.WorldToScreenPoint(this.gameObject.transform.position);
			float angleRad = Mathf.Atan2(_currPressPos.y - centerPos.y, _currPressPos.x - centerPos.x);
			float angleDeg = angleRad * Mathf.Rad2Deg;
			// Atan2 gives -180 to 180 degrees, so adding 360 to negatives maps the angle onto 0 to
			// 360; -90 becomes 270.
			if(angleDeg < 0.0f)
			{
				angleDeg += 360.0f;
			}
			return angleDeg;
		}
		
		/// <summary>
		/// The first sector whose range holds the angle wins, and the ranges overlap. Sector 0
		/// takes 315 to 360, sector 1 takes 0 to 90, and each later sector takes the 45 degrees
		/// after the one before it; for example, 100 degrees gives sector 2.
		/// </summary>
		private int getSectorIndexFromAngle(float angle)
		{
			int sectorIndex = -1;
			for(int i = 0; i < _angleSectors.Length; i++)
			{
				if(angle >= convertAngleForSector(_angleSectors[i] - _sectorAngleDelta) && angle <= convertAngleForSector(_angleSectors[i] + _sectorAngleDelta))
				{
					sectorIndex = i;
					break;
				}
			}
			
			return sectorIndex;
		}
		
		/// <summary>
		/// A negative bound wraps by adding 360, so -30 becomes 330; bounds above 360 are left as
		/// they are, so sector 0's upper bound stays 405.
		/// </summary>
		private float convertAngleForSector(float angle)
		{
			if(angle < 0.0f)
			{
				return 360.0f + angle;
			}
			return angle;
		}
	}
}
