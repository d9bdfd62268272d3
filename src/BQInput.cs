/*
 * Polls mouse or touch input every frame, turns it into BQTouch records, and dispatches each phase
 * to the BQButtons whose screen rectangles contain the point. initialize must run before any
 * button registers or the first Update, since it creates the listener lists and adds a
 * StandaloneInputModule to the game's event system. Only the first SimulataneousInputCount touches
 * of a frame are dispatched.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

//http://docs.unity3d.com/Manual/MobileInput.html

public class BQTouch {
    /// <summary>
    /// Screen pixel coordinates of the touch or mouse.
    /// </summary>
    public float x;
    public float y;
    public BQInputPhase phase;

    public BQTouch(float x, float y, BQInputPhase phase)
    {
        this.x      = x;
        this.y      = y;
        this.phase  = phase;
    }

    public override string ToString()
    {
        return "x: " + x.ToString() + " y: " + y.ToString() + " phase: " + phase;
    }
}

public class BQInput : MonoBehaviour
{
    public enum InputType {
        InputType_Mouse,
        InputType_Touch
    }

    public delegate void onInput();
    /// <summary>
    /// Static, so it applies to every BQInput; with 1, a second finger is ignored.
    /// </summary>
    public static int SimulataneousInputCount = 1;

    public InputType inputType;
    private List<BQButton> _listeners;
    /// <summary>
    /// Scratch list refilled for each touch and reused so no new list is allocated per frame.
    /// </summary>
    private List<BQButton> _listenersFromScreenPoint;

    public void initialize()
    {
        _listeners                  = new List<BQButton>();
        _listenersFromScreenPoint   = new List<BQButton>();

        onGetBrowserType("");
    }

    void onGetBrowserType(string browser)
    {
        inputType = InputType.InputType_Mouse;

        if (inputType == InputType.InputType_Mouse || inputType == InputType.InputType_Touch) {
            //https://docs.unity3d.com/ScriptReference/EventSystems.StandaloneInputModule.html
            StandaloneInputModule module = Game.instance.eventSystem.AddComponent(typeof(StandaloneInputModule)) as StandaloneInputModule;
            // forceModuleActive makes the event system treat this module as active regardless of
            // its usual activation check.
            module.forceModuleActive = true;
        }
    }

    public void addListener(BQButton listener)
    {
        if (!_listeners.Contains(listener)) {
            _listeners.Add(listener);
        }
    }

    public void removeListener(BQButton listener)
    {
        if (_listeners.Contains(listener)) {
            _listeners.Remove(listener);
        }
    }

    private void gatherListenersFromScreenPoint(float x, float y)
    {
        // Cleared first, so the list holds only the buttons under the current point.
        _listenersFromScreenPoint.Clear();
        for (int i = 0; i < _listeners.Count; i++) {
            if (_listeners[i].buttonContainsTouch(x, y)) {
                _listenersFromScreenPoint.Add(_listeners[i]);
            }
        }
    }

	private BQTouch[] getFrameTouches()
	{
		BQTouch[] frameTouches = null;

		if (inputType == InputType.InputType_Mouse) {
			float x = Input.mousePosition.x;
            float y = Input.mousePosition.y;

            // Down is checked before up, so a click pressed and released within one frame reports
            // only Began; with no button activity the method returns null.
            if (Input.GetMouseButtonDown(0)) {
                frameTouches   	= new BQTouch[]{ new BQTouch(x, y, BQInputPhase.Began) };
            } else if (Input.GetMouseButtonUp(0)) {
                frameTouches   	= new BQTouch[]{ new BQTouch(x, y, BQInputPhase.Ended) };
            } else if (Input.GetMouseButton(0)) {
                frameTouches   	= new BQTouch[]{ new BQTouch(x, y, BQInputPhase.Moved) };
            }
		} else {
			int touchCount      = Input.touches.Length;
        	frameTouches = new BQTouch[touchCount];

	        for (int i = 0; i < touchCount; i++) {
	            Touch t                     = Input.GetTouch(i);
	            BQInputPhase phase 			= BQInputPhase.None;

                // Stationary and Canceled stay None, which Update dispatches to no button.
                switch (t.phase) {
                    case TouchPhase.Began:
                        phase   = BQInputPhase.Began;
                        break;
                    case TouchPhase.Moved:
                        phase   = BQInputPhase.Moved;
                        break;
                    case TouchPhase.Ended:
                        phase   = BQInputPhase.Ended;
                        break;
                }

	            frameTouches[i] = new BQTouch(t.position.x, t.position.y, phase);
	        }
		}

        return frameTouches;
    }

    void Update()
    {
		BQTouch[] frameTouches = getFrameTouches();

        if (frameTouches != null) {
            // Example: three touches with the count at 1 handle index 0 only; an empty touch array
            // is skipped by the length check.
            for (int i = 0; i < BQInput.SimulataneousInputCount; i++) {
                if (i < frameTouches.Length) {
                    BQTouch touch   = frameTouches[i];

                    gatherListenersFromScreenPoint(touch.x, touch.y);

                    // Every button under the point gets the event, so overlapping buttons all
                    // fire.
                    for (int j = 0; j < _listenersFromScreenPoint.Count; j++) {
                        switch (touch.phase) {
                            case BQInputPhase.Began:
                                _listenersFromScreenPoint[j].onDown();
                                break;
                            case BQInputPhase.Moved:
                                _listenersFromScreenPoint[j].onMoved();
                                break;
                            case BQInputPhase.Ended:
                                _listenersFromScreenPoint[j].onRelease();
                                break;
                        }
                    }
                }
            }
        }
    }
}
