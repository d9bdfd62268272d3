/*
 * Forwards the end of a move, scale, fade or rotate to callbacks set from outside, passing along
 * this component's GameObject.
 */
using UnityEngine;

public class iTweenHandler : MonoBehaviour {

	public delegate void iTweenCallback(GameObject tweenObject);

	public iTweenCallback moveDoneCallback;
	public iTweenCallback scaleDoneCallback;
	public iTweenCallback fadeDoneCallback;
	public iTweenCallback rotateDoneCallback;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Each on...Done method calls its matching callback field if one is set and does nothing
	/// otherwise.
	/// </summary>
	private void onMoveDone()
	{
		if (moveDoneCallback != null)
			moveDoneCallback (gameObject);
	}

	private void onScaleDone()
	{
		if (scaleDoneCallback != null)
			scaleDoneCallback (gameObject);
	}

	private void onFadeDone()
	{
		if (fadeDoneCallback != null)
			fadeDoneCallback (gameObject);
	}

	private void onRotateDone()
	{
		if (rotateDoneCallback != null)
			rotateDoneCallback (gameObject);
	}
}
