/*
 * Base MonoBehaviour for UI elements, providing three independent services. First, one pending
 * delayed action, run from Update after a frame count or a real-time delay. Second, cached sibling
 * indices of registered immediate children, used to reverse or restore draw order. Third,
 * grayscale toggling that swaps Image and RawImage materials for the UI manager's grayscale
 * material and grays Text color, saving the originals for revert. Subclasses that override Start
 * or Update must call base, since Start initializes the timer and Update drives the delay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;



public class UIComponent : MonoBehaviour {
	//IMPORTANT NOTE REGARDING IMMEDIATE CHILDREN:
	//Directly caches the sorting indices of these immediate children.
	//They must never be added to or removed from this object's children after this data structure is initialized and sorting indices are cached. 
	//They are to only be modified by editing their localPosition and/or scale !!

	private int _frameDelayCounter;
	/// <summary>
	/// Frame mode uses _frameDelayCount and _frameDelayCounter; time mode uses _frameDelayTime,
	/// _frameDelayTick and _prevFrameTime.
	/// </summary>
	private int _frameDelayCount;
	private float _frameDelayTick;
	private float _frameDelayTime;
	private float _prevFrameTime;
	private DelayAction _delayAction;

	public string xAnchor = "";
	public string yAnchor = "";

	public Vector2 offset;
	public Vector2 initialOffset;

	public Vector3 initialLocalPosition;

	private Material _matBeforeGrayScale;
	/// <summary>
	/// A single saved slot shared by Image and RawImage.
	/// </summary>
	private Color _colorBeforeGrayScale;

	/// <summary>
	/// Registered children, with each child's sibling index captured at the time it was registered.
	/// </summary>
	private List<UIComponent> _immediateChildren;
	private Dictionary<UIComponent, int> _cachedSortIndices;

	/***************************must be true for this object to be gray scaled***********************/
	public bool canGrayScale = true;
	public Texture2D materialTexture;

	protected virtual void Awake() {

  }

	protected virtual void Start() {
    _prevFrameTime = -1f;
  }

  protected virtual void Update()
  {
    if (_delayAction != null)
    {
      // Frame mode is checked first; a frame delay of 0 falls through to time mode.
      if (_frameDelayCount > 0)
      {
        // Pre-increment: frameDelay 3 runs the action on the third Update after the call.
        if (++_frameDelayCounter == _frameDelayCount)
        {
          _delayAction();
          _delayAction = null;
          _frameDelayCount = 0;
        }
      }
      else if (_frameDelayTime > 0f)
      {
        // The first timed Update only records the clock, so its delta is 0. realtimeSinceStartup
        // makes the delay ignore Time.timeScale.
        if (_prevFrameTime < 0f)
        {
          _prevFrameTime = Time.realtimeSinceStartup;
        }

        float nowTime = Time.realtimeSinceStartup;
        float delta = (nowTime - _prevFrameTime);

        _frameDelayTick += delta;
        // Example: timeDelay 0.5 with 0.2 s frames fires on the Update where the tick reaches 0.6.
        if (_frameDelayTick >= _frameDelayTime)
        {
          _delayAction();
          _delayAction = null;
          _frameDelayTime = 0;
        }

        _prevFrameTime = nowTime;
      }
    }
  }

  public virtual void destroy() {
		Destroy(this.gameObject);
	}

	public void removeAsImmediateChild(UIComponent child) {		
		// Removes the child only when it is present in both collections.
		if (_immediateChildren.Contains(child) && _cachedSortIndices.ContainsKey(child)) {
			_cachedSortIndices.Remove(child);
			_immediateChildren.Remove(child);
		}
	}

	public void addAsImmediateChild(UIComponent child, bool debugOutput = false) {
		if (_cachedSortIndices == null) {
			_cachedSortIndices = new Dictionary<UIComponent, int>();
		}

		if (_immediateChildren == null) {
			_immediateChildren = new List<UIComponent>();
		}
		
		if (!_immediateChildren.Contains(child)) {
			_immediateChildren.Add(child);

			if(debugOutput){
				Debug.LogWarning("Adding this immediate child " + child.name + " to " + this.name);
			}
		}
		
		if (!_cachedSortIndices.ContainsKey(child)) {
			// The index is captured once; both reorder methods rely on it rather than the current
			// index.
			_cachedSortIndices.Add(child, child.transform.GetSiblingIndex());
		}		
	}

	public void reverseMyImmediateChildrenOrder(bool debugOutput = false) {
		for (int i = 0; i < _immediateChildren.Count; i++) {
			UIComponent child = _immediateChildren [i];

			if(debugOutput){
				Debug.LogWarning("Child " + child.name + " index originally was: " + child.transform.GetSiblingIndex() + " 11cached at: " + _cachedSortIndices [child] + " because of a sort reversal. It should be " + (_immediateChildren.Count - 1 - i) + 
				", when reversal done check is: " + (_immediateChildren.Count - 1 - _cachedSortIndices[child]) + " vs " + (_immediateChildren.Count - 1 - child.transform.GetSiblingIndex()));                 
			}

			// Example: with 3 children, a child cached at 0 moves to 2. Because the cached index
			// is used, repeated calls give the same order instead of toggling it.
			child.transform.SetSiblingIndex(_immediateChildren.Count - 1 - _cachedSortIndices [child]);
		}
	}

	public void restoreImmediateChildrenOrder() {
		foreach (KeyValuePair<UIComponent, int> kvp in _cachedSortIndices) {
			kvp.Key.transform.SetSiblingIndex(kvp.Value);
		}
	}

	public virtual void onAdded(Controller controllerContext = null)
	{
	}

	protected virtual void OnDestroy(){
      _matBeforeGrayScale = null;
      _colorBeforeGrayScale = new Color();
    }

    public void setMaterial(Material material)
    {
        Image img = this.GetComponent<Image>();
        if (img != null)
        {
            img.material = _matBeforeGrayScale = material;
        }
    }

    public void makeGrayScale(bool includeChildren = false, Dictionary<GameObject, bool> childrenToIgnore = null) {
		if (canGrayScale) {
			Image img = this.GetComponent<Image> ();
			if (img != null) {
				// Skipped when the element is already gray, so a second call does not overwrite
				// the saved original with the gray material.
				if (img.material != Game.instance.uiManager.grayScaleMat) {
					_matBeforeGrayScale = img.material;
					img.material = Game.instance.uiManager.grayScaleMat;
				}
			}

			RawImage rawImg = this.GetComponent<RawImage>();
			if (rawImg != null) {
				if (rawImg.material != Game.instance.uiManager.grayScaleMat) {
					_matBeforeGrayScale = rawImg.material;
					rawImg.material = Game.instance.uiManager.grayScaleMat;
				}
			}

			Text tx = this.GetComponent<Text> ();
			if (tx != null) {
				_colorBeforeGrayScale = tx.color;
				// The three-argument Color sets alpha to 1; revert restores the saved color,
				// including its alpha.
				tx.color = new Color (tx.color.grayscale, tx.color.grayscale, tx.color.grayscale);
			}
		}

        if (includeChildren) {
			// GetComponentsInChildren includes this object itself, which was grayed above and is
			// skipped here. The ignore map is checked by GameObject.
			Component[] myUIChildren = this.gameObject.GetComponentsInChildren (typeof(UIComponent));
			for (int i = 0; i < myUIChildren.Length; i++) {
				if ( myUIChildren[i] != this && ((childrenToIgnore == null) || 
					 ((childrenToIgnore != null) && !childrenToIgnore.ContainsKey(myUIChildren[i].gameObject))) ) {
					(myUIChildren [i] as UIComponent).makeGrayScale (false);
				}
			}
		}
	}

	public void revertGrayScale(bool includeChildren = false, Dictionary<GameObject, bool> childrenToIgnore = null) {
		if (canGrayScale) {
			Image img = this.GetComponent<Image> ();
			if (img != null) {
				img.material = _matBeforeGrayScale;
			}

			RawImage rawImg = this.GetComponent<RawImage> ();
			if (rawImg != null) {
				rawImg.material = _matBeforeGrayScale;
			}

			Text tx = this.GetComponent<Text> ();
			if (tx != null) {
				tx.color = _colorBeforeGrayScale;
			}
		}

		if (includeChildren) {
			Component[] myUIChildren = this.gameObject.GetComponentsInChildren (typeof(UIComponent));
			for (int i = 0; i < myUIChildren.Length; i++) {
				if ( (childrenToIgnore == null) || 
					 ((childrenToIgnore != null) && !childrenToIgnore.ContainsKey(myUIChildren[i].gameObject)) ) {
					(myUIChildren [i] as UIComponent).revertGrayScale (false);
				}
			}
		}
	}

	public Component getChild(string gameObjectName, Type componentType) {
		// GameObject.Find searches the whole scene by name, not only this object's children, and
		// returns null if nothing matches.
		GameObject targetObject = GameObject.Find (gameObjectName);
		if (targetObject != null) {
			return targetObject.GetComponent (componentType);
		}

		return null;
	}

	public void doDelayAction(DelayAction action, int frameDelay) {
		// Replaces any pending action.
		_delayAction = action;
		_frameDelayCount = frameDelay;

		_frameDelayCounter = 0;
	}

	public void doDelayAction(DelayAction action, float timeDelay) {
		_delayAction = action;
		_frameDelayTime = timeDelay;

		_frameDelayTick = 0f;
		// Reset to -1 so timing starts from the first Update after this call.
		_prevFrameTime = -1f;
	}

	/// <summary>
	/// Walks up the parents to build a path such as root/panel/name.
	/// </summary>
	public string absoluteNamePath {
		get {
			string path = name;
			Transform trans = transform;
			while (trans != null) {
				trans = trans.parent;
				if (trans != null) {
					path = trans.name + "/" + path;
				}
			}
			return path;
		}
	}

	public delegate void DelayAction();
}
