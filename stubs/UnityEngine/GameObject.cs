// Stand-in for the Unity engine's GameObject (no renderer, no tags or layers): a named, activable
// holder of components with a Transform (replaced by a RectTransform when one is added).
// AddComponent honours [RequireComponent] and runs Awake at once when the object is active
// (else when it is activated); GetComponent matches subclasses and interfaces; Find sees only
// active objects and matches '/'-separated paths against the end of an object's hierarchy path.
using System;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool keepOnLoad;
		internal bool dying;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			_transform = new Transform();
			_transform._gameObject = this;
			components.Add(_transform);
			Player.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			if(components != null) {
				foreach(Type t in components) {
					AddComponent(t);
				}
			}
		}

		public Transform transform { get { return _transform; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy {
			get {
				for(Transform t = _transform; t != null; t = t._parent) {
					if(!t._gameObject._activeSelf) {
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if(_activeSelf == value) {
				return;
			}
			_activeSelf = value;
			if(value && activeInHierarchy) {
				Player.AwakeHierarchy(this);
			}
		}

		public Component AddComponent(Type componentType)
		{
			return Player.AddComponent(this, componentType, true);
		}

		public T AddComponent<T>() where T : Component
		{
			return AddComponent(typeof(T)) as T;
		}

		public Component GetComponent(Type type)
		{
			foreach(Component c in components) {
				if(IsAlive(c) && type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach(Component c in components) {
				if(IsAlive(c) && c is T) {
					return (T)(object)c;
				}
			}
			return default(T);
		}

		// Components on this object and its descendants that are active in the hierarchy (or all
		// of them with includeInactive), this object first, depth first in child order.
		public Component[] GetComponentsInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(this, c => type.IsInstanceOfType(c), found, false);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(this, c => c is T, found, includeInactive);
			T[] result = new T[found.Count];
			for(int i = 0; i < found.Count; i++) {
				result[i] = (T)(object)found[i];
			}
			return result;
		}

		private static void CollectInChildren(GameObject go, Predicate<Component> match, List<Component> found, bool includeInactive)
		{
			if(!includeInactive && !go.activeInHierarchy) {
				return;
			}
			foreach(Component c in go.components) {
				if(IsAlive(c) && match(c)) {
					found.Add(c);
				}
			}
			foreach(Transform child in go._transform._children.ToArray()) {
				CollectInChildren(child._gameObject, match, found, includeInactive);
			}
		}

		/// <summary>
		/// The first active object whose name is NAME, or, for "A/B/C", whose hierarchy path ends
		/// with A/B/C ("/A/B/C": A is a root). Null when none matches.
		/// </summary>
		public static GameObject Find(string name)
		{
			if(name == null) {
				return null;
			}
			bool rooted = name.StartsWith("/");
			string[] parts = (rooted ? name.Substring(1) : name).Split('/');
			foreach(GameObject go in Player.LiveObjects()) {
				if(go.name != parts[parts.Length - 1] || !go.activeInHierarchy) {
					continue;
				}
				Transform t = go._transform;
				bool ok = true;
				for(int i = parts.Length - 2; i >= 0; i--) {
					t = t._parent;
					if(t == null || t._gameObject.name != parts[i]) {
						ok = false;
						break;
					}
				}
				if(ok && (!rooted || t._parent == null)) {
					return go;
				}
			}
			return null;
		}
	}
}
