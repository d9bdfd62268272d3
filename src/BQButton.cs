/*
 * Gives a UI element a screen-space hit test and forwards press, move and release events from
 * BQInput to callbacks. Registering any callback adds the button to the shared BQInput listener
 * list, whose Update hit-tests each listener with buttonContainsTouch and then calls onDown,
 * onMoved or onRelease.
 */
using UnityEngine;

public class BQButton : MonoBehaviour
{
    public BQInput.onInput onDownCallback;
    public BQInput.onInput onReleaseCallback;
    public BQInput.onInput onMovedCallback;

    private Vector3[] _screenCorners    = null;
    private Vector3 _prevPosition       = Vector3.zero;

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Each add replaces the earlier callback of that kind; repeated registration is harmless
    /// because addListener skips buttons already listed.
    /// </summary>
    public void addDownCallback(BQInput.onInput downCallback)
    {
        onDownCallback = downCallback;

        Game.instance.bqInput.addListener(this);
    }

    public void addReleaseCallback(BQInput.onInput releaseCallback)
    {
        onReleaseCallback = releaseCallback;
        Game.instance.bqInput.addListener(this);
    }

    public void addMovedCallback(BQInput.onInput movedCallback)
    {
        onMovedCallback = movedCallback;
        Game.instance.bqInput.addListener(this);
    }

    public void onDown()
    {
        Debug.Log(name + " onDown()");

        if (onDownCallback != null)
        {
            onDownCallback();
        }
    }

    public void onRelease()
    {
        Debug.Log(name + " onRelease()");

        if (onReleaseCallback != null)
        {
            onReleaseCallback();
        }
    }

    public void onMoved()
    {
        Debug.Log(name + " onMoved()");

        if (onMovedCallback != null)
        {
            onMovedCallback();
        }
    }

    /// <summary>
    /// Expects screen pixel coordinates, like Input.mousePosition or a touch position.
    /// </summary>
    public bool buttonContainsTouch(float x, float y)
    {
        // Screen corners are built on the first touch and rebuilt only when the world position
        // moves by more than 0.001 on any axis, which saves camera projections on every touch.
        if (_screenCorners == null ||
            _prevPosition.x > transform.position.x + 0.001 || _prevPosition.x < transform.position.x - 0.001 ||
            _prevPosition.y > transform.position.y + 0.001 || _prevPosition.y < transform.position.y - 0.001 ||
            _prevPosition.z > transform.position.z + 0.001 || _prevPosition.z < transform.position.z - 0.001) {
            _prevPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            _screenCorners = new Vector3[4];
            GetComponent<RectTransform>().GetWorldCorners(_screenCorners);

            for (int i = 0; i < _screenCorners.Length; i++) {
                _screenCorners[i] = UnityEngine.Camera.main.WorldToScreenPoint(_screenCorners[i]);
            }
        }

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0, 2
        // and 1 give the box; this holds only while the element is unrotated.
        float minCornerX = _screenCorners[0].x;
        float minCornerY = _screenCorners[0].y;
        float maxCornerX = _screenCorners[2].x;
        float maxCornerY = _screenCorners[1].y;

        // The bounds are strict: with corners from x 100 to 300, a touch at x 100 misses.
        return x > minCornerX && x < maxCornerX && y > minCornerY && y < maxCornerY;
    }
}
