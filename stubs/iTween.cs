// Stand-in for the iTween tweening plug-in (own small replacement, written from the game's calls):
// MoveTo, ScaleTo, RotateTo and FadeTo add an iTween component to the tweened GameObject, which the
// engine's frame loop advances in Update over game time (Time.deltaTime) until "time" has passed;
// then it sends the "oncomplete" message by name to "oncompletetarget" (else the tweened object)
// and removes itself. Keys read: time, easeType ("linear", "easeOutQuint"; others run linear),
// islocal, x, y, scale, rotation, alpha, oncomplete, oncompletetarget; loopType is always "none"
// and is not read. FadeTo sets the alpha of the Image, Text and RawImage colours of the object and
// its children (iTween's "includechildren", true by default); MoveTo moves localPosition when islocal
// is true, else position; ScaleTo and RotateTo change localScale and localEulerAngles (turning
// through every angle between, not the shortest way). A new tween of the same kind on an
// object replaces the running one, whose oncomplete is then not sent; tweens of different kinds run
// together. Pause and Resume hold and continue every tween on the object. No delay, paths, speed,
// loops or callbacks other than oncomplete.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
	private enum Kind { Move, Scale, Rotate, Fade }

	private Kind kind;
	private Hashtable args;
	private float duration;
	private float elapsed;
	private bool paused;
	private bool finished;
	private bool isLocal;

	private Vector3 fromVector;
	private Vector3 toVector;
	private List<Graphic> graphics;
	private List<float> fromAlphas;
	private float toAlpha;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		launch(target, Kind.Move, args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		launch(target, Kind.Scale, args);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		launch(target, Kind.Rotate, args);
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		launch(target, Kind.Fade, args);
	}

	public static void Pause(GameObject target)
	{
		foreach (iTween tween in tweensOn(target))
			tween.paused = true;
	}

	public static void Resume(GameObject target)
	{
		foreach (iTween tween in tweensOn(target))
			tween.paused = false;
	}

	private static void launch(GameObject target, Kind kind, Hashtable args)
	{
		foreach (iTween running in tweensOn(target)) {
			if (running.kind == kind && !running.finished) {
				running.finished = true;
				Destroy(running);
			}
		}

		// Keys are matched without regard to case ("easeType", "loopType").
		Hashtable lowered = new Hashtable();
		foreach (DictionaryEntry entry in args)
			lowered[entry.Key.ToString().ToLowerInvariant()] = entry.Value;

		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = lowered;
		tween.duration = lowered.ContainsKey("time") ? Convert.ToSingle(lowered["time"]) : 1.0f;
		tween.isLocal = lowered.ContainsKey("islocal") && (bool)lowered["islocal"];
	}

	// The start values are taken when the tween first runs (Start comes before the first Update).
	private void Start()
	{
		switch (kind) {
		case Kind.Move:
			fromVector = isLocal ? transform.localPosition : transform.position;
			toVector = withXY(fromVector);
			break;
		case Kind.Scale:
			fromVector = transform.localScale;
			toVector = args.ContainsKey("scale") ? (Vector3)args["scale"] : fromVector;
			toVector = withXY(toVector);
			break;
		case Kind.Rotate:
			fromVector = transform.localEulerAngles;
			toVector = args.ContainsKey("rotation") ? (Vector3)args["rotation"] : fromVector;
			break;
		case Kind.Fade:
			graphics = new List<Graphic>();
			graphics.AddRange(GetComponentsInChildren<Graphic>());
			fromAlphas = new List<float>();
			foreach (Graphic graphic in graphics)
				fromAlphas.Add(graphic.color.a);
			toAlpha = args.ContainsKey("alpha") ? Convert.ToSingle(args["alpha"]) : 0.0f;
			break;
		}
	}

	private void Update()
	{
		if (paused || finished)
			return;

		elapsed += Time.deltaTime;
		// A small allowance so that summed frame steps reach the end on the frame they should.
		float t = duration <= 0.0f || elapsed >= duration - 0.0001f ? 1.0f : elapsed / duration;
		apply(ease(t));

		if (t < 1.0f)
			return;

		finished = true;
		Destroy(this);
		if (args.ContainsKey("oncomplete")) {
			GameObject receiver = args.ContainsKey("oncompletetarget") ? args["oncompletetarget"] as GameObject : gameObject;
			Player.SendMessage(receiver, (string)args["oncomplete"]);
		}
	}

	private float ease(float t)
	{
		switch ((args["easetype"] as string) ?? "linear") {
		case "easeOutQuint":
			float r = 1.0f - t;
			return 1.0f - r * r * r * r * r;
		default:
			return t;
		}
	}

	private void apply(float e)
	{
		switch (kind) {
		case Kind.Move:
			if (isLocal)
				transform.localPosition = lerp(fromVector, toVector, e);
			else
				transform.position = lerp(fromVector, toVector, e);
			break;
		case Kind.Scale:
			transform.localScale = lerp(fromVector, toVector, e);
			break;
		case Kind.Rotate:
			transform.localEulerAngles = lerp(fromVector, toVector, e);
			break;
		case Kind.Fade:
			for (int i = 0; i < graphics.Count; i++) {
				Color c = graphics[i].color;
				graphics[i].color = new Color(c.r, c.g, c.b, fromAlphas[i] + (toAlpha - fromAlphas[i]) * e);
			}
			break;
		}
	}

	private Vector3 withXY(Vector3 v)
	{
		if (args.ContainsKey("x"))
			v.x = Convert.ToSingle(args["x"]);
		if (args.ContainsKey("y"))
			v.y = Convert.ToSingle(args["y"]);
		return v;
	}

	private static List<iTween> tweensOn(GameObject target)
	{
		List<iTween> found = new List<iTween>();
		foreach (Component component in Player.Components(target)) {
			iTween tween = component as iTween;
			if (tween != null)
				found.Add(tween);
		}
		return found;
	}

	private static Vector3 lerp(Vector3 a, Vector3 b, float e)
	{
		return new Vector3(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.z + (b.z - a.z) * e);
	}
}
