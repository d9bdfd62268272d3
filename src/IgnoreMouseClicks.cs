/*
 * Makes a UI graphic reject every raycast so clicks pass through it.
 */
using UnityEngine;
using UnityEngine.UI;

public class IgnoreMouseClicks : MonoBehaviour, ICanvasRaycastFilter
{
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return false;
    }
}
