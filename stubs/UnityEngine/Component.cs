// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (no native side):
// components live in a GameObject's list; MonoBehaviour messages (Awake, Start, Update,
// FixedUpdate, OnDestroy, OnLevelWasLoaded) are found by name and sent by UnityEngine.Host.Player;
// StartCoroutine runs the enumerator to its first yield at once and the frame loop resumes it.
// No Invoke, no StopCoroutine, no OnEnable/OnDisable.
using System;
using System.Collections;
using UnityEngine.Host;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }

		public Transform transform { get { return _gameObject != null ? _gameObject.transform : null; } }

		// A component's name is its GameObject's name.
		public override string name {
			get { return _gameObject != null ? _gameObject.name : base.name; }
			set {
				if(_gameObject != null) {
					_gameObject.name = value;
				}
				else {
					base.name = value;
				}
			}
		}

		public T GetComponent<T>()
		{
			return _gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return _gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		// Called by the stand-in right after the component is attached (before Awake), so a
		// stand-in component can set itself up (e.g. Canvas drives its RectTransform).
		internal virtual void OnAttached()
		{
		}
	}

	public class Behaviour : Component
	{
		private bool _enabled = true;

		public bool enabled {
			get { return _enabled; }
			set { _enabled = value; }
		}
	}

	/// <summary>What StartCoroutine hands back (nothing in the game reads it).</summary>
	public sealed class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waitingFor;
		internal long resumeFrame;
		internal bool finished;

		internal Coroutine()
		{
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// Lifecycle state kept by UnityEngine.Host.Player.
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Player.StartCoroutine(this, routine);
		}
	}
}
