// Stand-in for the Unity engine's player loop (UnityEngine.Host.Player): the host's side of the
// stand-in engine. It keeps the live GameObjects, runs frames (Start, FixedUpdate, Update,
// coroutine resumes, end-of-frame Destroy / delayed Destroy / LoadLevel) on a fixed 0.02 s game
// clock, sends messages by name, clones objects for Instantiate and loads scenes through a hook
// that the host sets (Unity's scene files are not read). No rendering, no physics, no threads of
// its own: a pending download is waited for before a frame so that runs repeat.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Host
{
	public static class Player
	{
		internal static long frame;

		private static readonly List<GameObject> objects = new List<GameObject>();
		private static bool objectsDirty;
		private static readonly List<Object> destroyQueue = new List<Object>();
		private static readonly List<KeyValuePair<Object, double>> delayedDestroys = new List<KeyValuePair<Object, double>>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<WWW> pendingDownloads = new List<WWW>();
		private static readonly Dictionary<string, int> sceneIndices = new Dictionary<string, int>();
		private static readonly List<MonoBehaviour> deferredAwakes = new List<MonoBehaviour>();
		private static int awakeDeferral;
		private static string pendingLevel;

		private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
		private static readonly MethodInfo memberwiseClone =
			typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>Host hook that builds a scene's objects by name (for LoadScene and Application.LoadLevel).</summary>
		public static Action<string> SceneLoader;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;

		/// <summary>Raised by Reset, after the stand-in engine is cleared, for other stand-ins to clear theirs.</summary>
		public static event Action Resetting;

		/// <summary>The number of the frame being run: counted up at the start of each Step, kept between Steps.</summary>
		public static int FrameCount { get; private set; }

		/// <summary>A snapshot of the live GameObjects (active or not), in creation order.</summary>
		public static GameObject[] AllObjects {
			get { return LiveObjects().ToArray(); }
		}

		// ------------------------------------------------------------------ frames

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			WaitForDownloads();
			FrameCount++;

			RunStarts();
			// FixedUpdate is sent exactly once per Step, unlike Unity, which runs it as many times
			// as fixed timesteps have passed since the last frame, which can be none or several.
			foreach(MonoBehaviour mb in Behaviours()) {
				if(mb.started && Ready(mb)) {
					Send(mb, "FixedUpdate", null);
				}
			}
			foreach(MonoBehaviour mb in Behaviours()) {
				if(mb.started && Ready(mb)) {
					Send(mb, "Update", null);
				}
			}
			// No LateUpdate is sent in this stub, unlike Unity, which calls LateUpdate on each
			// enabled behaviour after every Update.
			ResumeCoroutines();
			EndOfFrame();
		}

		/// <summary>Runs frames for the given seconds of game time (stops early on Application.Quit).</summary>
		public static void RunFor(float seconds)
		{
			long frames = (long)Math.Ceiling(seconds / Time.step - 1e-4);
			for(long i = 0; i < frames && !QuitRequested; i++) {
				Step();
			}
		}

		/// <summary>Builds the start scene through SceneLoader (no OnLevelWasLoaded, as for Unity's first scene).</summary>
		public static void LoadScene(string name)
		{
			SceneIndex(name);
			BuildScene(name);
		}

		/// <summary>Sets Screen.width/height; canvases follow.</summary>
		public static void SetScreen(int width, int height)
		{
			Screen._width = width;
			Screen._height = height;
			foreach(GameObject go in LiveObjects().ToArray()) {
				Canvas c = go.GetComponent<Canvas>();
				if(c != null) {
					c.Apply();
				}
			}
		}

		/// <summary>
		/// Forgets every object (no OnDestroy), pending destroys, loads, coroutines and downloads;
		/// time back to 0, screen back to 1140x720, PlayerPrefs re-read from disk, QuitRequested
		/// cleared. SceneLoader is kept. For tests that run in one process.
		/// </summary>
		public static void Reset()
		{
			foreach(GameObject go in objects) {
				go.destroyed = true;
				foreach(Component c in go.components) {
					c.destroyed = true;
				}
			}
			objects.Clear();
			objectsDirty = false;
			destroyQueue.Clear();
			delayedDestroys.Clear();
			coroutines.Clear();
			pendingDownloads.Clear();
			sceneIndices.Clear();
			deferredAwakes.Clear();
			awakeDeferral = 0;
			pendingLevel = null;
			frame = 0;
			FrameCount = 0;
			QuitRequested = false;
			Screen._width = 1140;
			Screen._height = 720;
			PlayerPrefs.Forget();
			Action resetting = Resetting;
			if(resetting != null) {
				resetting();
			}
		}

		// ------------------------------------------------------------------ host helpers

		/// <summary>Calls the method named methodName (any accessibility; with value as its argument if it takes one) on every MonoBehaviour of an active object. False when none has it.</summary>
		public static bool SendMessage(GameObject go, string methodName, object value = null)
		{
			if(!Object.IsAlive(go) || !go.activeInHierarchy) {
				return false;
			}
			bool any = false;
			foreach(Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if(!Object.IsAlive(mb)) {
					continue;
				}
				if(value != null && Send(mb, methodName, new object[] { value })) {
					any = true;
				}
				else if(Send(mb, methodName, null)) {
					any = true;
				}
			}
			return any;
		}

		/// <summary>The children of a transform, in sibling order (last drawn on top).</summary>
		public static Transform[] Children(Transform t)
		{
			return t._children.ToArray();
		}

		/// <summary>The live components of an object, its Transform first.</summary>
		public static Component[] Components(GameObject go)
		{
			return go.components.FindAll(c => Object.IsAlive(c)).ToArray();
		}

		// ------------------------------------------------------------------ objects

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		// The object list itself (callers must not run game code while iterating it).
		internal static List<GameObject> LiveObjects()
		{
			if(objectsDirty) {
				objects.RemoveAll(o => o.destroyed);
				objectsDirty = false;
			}
			return objects;
		}

		internal static Component AddComponent(GameObject go, Type type, bool runAwake)
		{
			if(!Object.IsAlive(go)) {
				return null;
			}
			if(type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) {
				Debug.LogError("AddComponent: " + (type == null ? "null" : type.FullName) + " is not a component type.");
				return null;
			}
			if(type == typeof(Transform)) {
				return go._transform;
			}
			foreach(RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach(Type needed in new Type[] { req.m_Type0, req.m_Type1 }) {
					if(needed != null && go.GetComponent(needed) == null) {
						AddComponent(go, needed, runAwake);
					}
				}
			}
			if(type == typeof(RectTransform)) {
				if(!(go._transform is RectTransform)) {
					ReplaceTransform(go);
				}
				return go._transform;
			}

			Component c;
			try {
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch(TargetInvocationException e) {
				LogException(e.InnerException ?? e);
				return null;
			}
			c._gameObject = go;
			go.components.Add(c);
			c.OnAttached();
			MonoBehaviour mb = c as MonoBehaviour;
			if(runAwake && mb != null && go.activeInHierarchy) {
				RunAwake(mb);
			}
			return c;
		}

		// A RectTransform takes the Transform's place: same local values, parent slot and children.
		private static void ReplaceTransform(GameObject go)
		{
			Transform old = go._transform;
			RectTransform rt = new RectTransform();
			rt._gameObject = go;
			rt.CopyLocalValues(old);
			if(old._parent != null) {
				int index = old._parent._children.IndexOf(old);
				old._parent._children[index] = rt;
				rt._parent = old._parent;
				old._parent = null;
			}
			foreach(Transform child in old._children) {
				child._parent = rt;
				rt._children.Add(child);
			}
			old._children.Clear();
			go.components[go.components.IndexOf(old)] = rt;
			go._transform = rt;
			old.destroyed = true;
		}

		private static void RunAwake(MonoBehaviour mb)
		{
			if(mb.awoken) {
				return;
			}
			mb.awoken = true;
			if(awakeDeferral > 0) {
				deferredAwakes.Add(mb);
				return;
			}
			Send(mb, "Awake", null);
		}

		// Runs the pending Awake of every component in the active part of go's hierarchy.
		internal static void AwakeHierarchy(GameObject go)
		{
			if(!Object.IsAlive(go) || !go._activeSelf) {
				return;
			}
			foreach(Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if(Object.IsAlive(mb) && !mb.awoken && go.activeInHierarchy) {
					RunAwake(mb);
				}
			}
			foreach(Transform child in go._transform._children.ToArray()) {
				AwakeHierarchy(child._gameObject);
			}
		}

		internal static void KeepOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if(go == null && target is Component) {
				go = ((Component)target)._gameObject;
			}
			if(Object.IsAlive(go)) {
				go.keepOnLoad = true;
			}
		}

		// ------------------------------------------------------------------ destroy

		internal static void DestroyLater(Object obj, float t)
		{
			if(!Object.IsAlive(obj)) {
				return;
			}
			if(t <= 0f) {
				destroyQueue.Add(obj);
			}
			else {
				delayedDestroys.Add(new KeyValuePair<Object, double>(obj, frame * (double)Time.step + t));
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if(!Object.IsAlive(obj)) {
				return;
			}
			GameObject go = obj as GameObject;
			if(go != null) {
				if(go.dying) {
					return;
				}
				go._transform.Attach(null, -1);
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go, tree);
				foreach(GameObject g in tree) {
					g.dying = true;
				}
				foreach(GameObject g in tree) {
					foreach(Component c in g.components.ToArray()) {
						MonoBehaviour mb = c as MonoBehaviour;
						if(Object.IsAlive(mb) && mb.awoken) {
							Send(mb, "OnDestroy", null);
						}
					}
				}
				foreach(GameObject g in tree) {
					foreach(Component c in g.components) {
						c.destroyed = true;
					}
					g.destroyed = true;
				}
				objectsDirty = true;
				return;
			}
			if(obj is Transform) {
				Debug.LogError("Destroying the Transform component of " + obj.name + " is not permitted; destroy the GameObject instead.");
				return;
			}
			Component comp = obj as Component;
			if(comp != null) {
				MonoBehaviour mb = comp as MonoBehaviour;
				if(mb != null && mb.awoken) {
					Send(mb, "OnDestroy", null);
				}
				if(comp._gameObject != null) {
					comp._gameObject.components.Remove(comp);
				}
				comp.destroyed = true;
				return;
			}
			obj.destroyed = true;
		}

		private static void CollectTree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach(Transform child in go._transform._children) {
				CollectTree(child._gameObject, into);
			}
		}

		// ------------------------------------------------------------------ scenes

		internal static void RequestLoad(string name)
		{
			pendingLevel = name;
		}

		private static int SceneIndex(string name)
		{
			int index;
			if(!sceneIndices.TryGetValue(name, out index)) {
				index = sceneIndices.Count;
				sceneIndices[name] = index;
			}
			return index;
		}

		// Runs the host's SceneLoader; Awake of the objects it builds runs after it returns, as in a
		// scene load.
		private static void BuildScene(string name)
		{
			awakeDeferral++;
			try {
				if(SceneLoader != null) {
					SceneLoader(name);
				}
			}
			catch(Exception e) {
				LogException(e);
			}
			finally {
				awakeDeferral--;
			}
			if(awakeDeferral == 0) {
				MonoBehaviour[] pending = deferredAwakes.ToArray();
				deferredAwakes.Clear();
				foreach(MonoBehaviour mb in pending) {
					if(!Object.IsAlive(mb)) {
						continue;
					}
					if(mb._gameObject.activeInHierarchy) {
						Send(mb, "Awake", null);
					}
					else {
						mb.awoken = false;
					}
				}
			}
		}

		private static void LoadLevelNow(string name)
		{
			foreach(GameObject go in LiveObjects().ToArray()) {
				if(Object.IsAlive(go) && go._transform._parent == null && !go.keepOnLoad) {
					DestroyNow(go);
				}
			}
			int index = SceneIndex(name);
			BuildScene(name);
			foreach(MonoBehaviour mb in Behaviours()) {
				if(Object.IsAlive(mb) && mb.awoken && mb._gameObject.activeInHierarchy) {
					Send(mb, "OnLevelWasLoaded", new object[] { index });
				}
			}
		}

		// ------------------------------------------------------------------ frame parts

		private static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach(GameObject go in LiveObjects()) {
				if(go.destroyed) {
					continue;
				}
				foreach(Component c in go.components) {
					MonoBehaviour mb = c as MonoBehaviour;
					if(mb != null && !mb.destroyed) {
						list.Add(mb);
					}
				}
			}
			return list;
		}

		private static bool Ready(MonoBehaviour mb)
		{
			return Object.IsAlive(mb) && mb.enabled && mb._gameObject.activeInHierarchy;
		}

		private static void RunStarts()
		{
			for(int pass = 0; pass < 16; pass++) {
				bool any = false;
				foreach(MonoBehaviour mb in Behaviours()) {
					if(!mb.started && mb.awoken && Ready(mb)) {
						mb.started = true;
						any = true;
						Send(mb, "Start", null);
					}
				}
				if(!any) {
					break;
				}
			}
		}

		private static void EndOfFrame()
		{
			double now = frame * (double)Time.step + 1e-6;
			List<Object> due = new List<Object>();
			delayedDestroys.RemoveAll(d => {
				if(d.Value <= now) {
					due.Add(d.Key);
					return true;
				}
				return false;
			});
			foreach(Object o in due) {
				DestroyNow(o);
			}
			for(int pass = 0; pass < 16 && destroyQueue.Count > 0; pass++) {
				Object[] queued = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach(Object o in queued) {
					DestroyNow(o);
				}
			}
			if(pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				LoadLevelNow(level);
			}
			frame++;
		}

		// ------------------------------------------------------------------ coroutines and downloads

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if(routine == null) {
				return null;
			}
			if(!owner._gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.routine = routine;
			co.owner = owner;
			Advance(co);
			if(!co.finished) {
				coroutines.Add(co);
			}
			return co;
		}

		private static void Advance(Coroutine co)
		{
			try {
				if(!co.routine.MoveNext()) {
					co.finished = true;
					return;
				}
				co.waitingFor = co.routine.Current;
				// Any yielded value other than an unfinished WWW resumes on the next frame in this
				// stub, unlike Unity, where yields such as WaitForSeconds or WaitForEndOfFrame
				// wait for their own condition.
				co.resumeFrame = FrameCount + 1;
			}
			catch(Exception e) {
				LogException(e);
				co.finished = true;
			}
		}

		private static void ResumeCoroutines()
		{
			foreach(Coroutine co in coroutines.ToArray()) {
				if(co.finished) {
					continue;
				}
				if(!Object.IsAlive(co.owner) || !co.owner._gameObject.activeInHierarchy) {
					co.finished = true;
					continue;
				}
				if(co.resumeFrame > FrameCount) {
					continue;
				}
				WWW www = co.waitingFor as WWW;
				if(www != null && !www.isDone) {
					continue;
				}
				Advance(co);
			}
			coroutines.RemoveAll(c => c.finished);
		}

		internal static void AddPending(WWW www)
		{
			pendingDownloads.Add(www);
		}

		/// <summary>Blocks until every download started so far has finished.</summary>
		public static void WaitForDownloads()
		{
			while(pendingDownloads.Count > 0) {
				WWW[] pending = pendingDownloads.ToArray();
				pendingDownloads.Clear();
				foreach(WWW w in pending) {
					w.Wait();
				}
			}
		}

		// ------------------------------------------------------------------ messages

		// Finds a method by name and parameter count on the most-derived type first, any
		// accessibility, and calls it once (a virtual one dispatches as usual). False when missing.
		internal static bool Send(Component target, string method, object[] args)
		{
			int argc = args == null ? 0 : args.Length;
			MethodInfo m = FindMethod(target.GetType(), method, argc);
			if(m == null) {
				return false;
			}
			try {
				m.Invoke(target, args);
			}
			catch(TargetInvocationException e) {
				LogException(e.InnerException ?? e);
			}
			catch(ArgumentException e) {
				LogException(e);
			}
			return true;
		}

		private static MethodInfo FindMethod(Type type, string name, int argc)
		{
			(Type, string, int) key = (type, name, argc);
			MethodInfo found;
			if(methodCache.TryGetValue(key, out found)) {
				return found;
			}
			for(Type t = type; t != null && t != typeof(Object); t = t.BaseType) {
				foreach(MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if(m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition) {
						found = m;
						break;
					}
				}
				if(found != null) {
					break;
				}
			}
			methodCache[key] = found;
			return found;
		}

		internal static void LogException(Exception e)
		{
			Console.Error.WriteLine(e.ToString());
		}

		// ------------------------------------------------------------------ Instantiate

		internal static Object Clone(Object original, Vector3? position)
		{
			if(!Object.IsAlive(original)) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			if(source == null && original is Component) {
				source = ((Component)original)._gameObject;
			}
			if(source == null) {
				Object copy = (Object)memberwiseClone.Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(source, null, map, pairs);
			clone.name = source.name + "(Clone)";
			// The clone is always made active here, unlike Unity, where Instantiate gives an
			// inactive copy of an inactive original.
			clone._activeSelf = true;
			Transform ct = clone._transform;
			ct._localPosition = position.HasValue ? position.Value : source._transform.position;
			ct._localScale = source._transform._localScale;
			// The rotation given to Instantiate never reaches this method, so a clone placed at a
			// position always gets zero rotation, unlike Unity, which applies the given rotation.
			ct._localEulerAngles = position.HasValue ? Vector3.zero
				: new Vector3(0f, 0f, Transform.Wrap(source._transform.WorldAngle()));

			foreach(KeyValuePair<Component, Component> p in pairs) {
				CopyFields(p.Key, p.Value, map);
			}
			foreach(KeyValuePair<Component, Component> p in pairs) {
				p.Value.OnAttached();
			}
			AwakeHierarchy(clone);
			object result;
			return map.TryGetValue(original, out result) ? (Object)result : clone;
		}

		private static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map,
		                                    List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name);
			if(src._transform is RectTransform) {
				ReplaceTransform(go);
				RectTransform srt = (RectTransform)src._transform;
				RectTransform drt = (RectTransform)go._transform;
				drt._size = srt._size;
				drt._pivot = srt._pivot;
			}
			go._transform.CopyLocalValues(src._transform);
			go._activeSelf = src._activeSelf;
			map[src] = go;
			map[src._transform] = go._transform;
			if(parent != null) {
				go._transform.Attach(parent._transform, -1);
			}
			foreach(Component c in src.components) {
				if(c is Transform || !Object.IsAlive(c)) {
					continue;
				}
				Component copy;
				try {
					copy = (Component)Activator.CreateInstance(c.GetType(), true);
				}
				catch(TargetInvocationException e) {
					LogException(e.InnerException ?? e);
					continue;
				}
				copy._gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach(Transform child in src._transform._children) {
				CloneTree(child._gameObject, go, map, pairs);
			}
			return go;
		}

		// Copies the serialisable fields of a component (as Unity would serialise them): values,
		// strings, engine objects (references inside the cloned hierarchy go to the clones),
		// arrays and lists of those, and [Serializable] classes of the game or the stand-in.
		// Other fields keep what the new instance's constructor gave them.
		private static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			for(Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType) {
				if(t == typeof(MonoBehaviour)) {
					continue;
				}
				if(t == typeof(Behaviour)) {
					((Behaviour)dst).enabled = ((Behaviour)src).enabled;
					continue;
				}
				CopyDeclaredFields(t, src, dst, map, 0);
			}
		}

		private static void CopyDeclaredFields(Type t, object src, object dst, Dictionary<object, object> map, int depth)
		{
			// Every instance field of a serialisable type is copied, private ones without
			// [SerializeField], [NonSerialized] ones and readonly ones included, unlike Unity,
			// which copies only public or [SerializeField] fields that are neither [NonSerialized]
			// nor readonly.
			foreach(FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if(!Serialisable(f.FieldType)) {
					continue;
				}
				f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
			}
		}

		private static bool Serialisable(Type t)
		{
			if(t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) {
				return true;
			}
			if(typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) {
				return false;
			}
			if(t.IsValueType || typeof(Object).IsAssignableFrom(t)) {
				return true;
			}
			if(t.IsArray) {
				return t.GetArrayRank() == 1 && Serialisable(t.GetElementType());
			}
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				return Serialisable(t.GetGenericArguments()[0]);
			}
			string ns = t.Namespace ?? "";
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !ns.StartsWith("System") && !ns.StartsWith("LitJson");
		}

		private static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if(v == null || depth > 16) {
				return null;
			}
			Type t = v.GetType();
			if(v is Object) {
				object mapped;
				return map.TryGetValue(v, out mapped) ? mapped : v;
			}
			if(t.IsValueType || v is string) {
				return v;
			}
			if(t.IsArray) {
				Array a = (Array)v;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for(int i = 0; i < a.Length; i++) {
					copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if(v is IList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(t);
				foreach(object item in (IList)v) {
					copy.Add(CopyValue(item, map, depth + 1));
				}
				return copy;
			}
			object obj = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: RuntimeHelpers.GetUninitializedObject(t);
			for(Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType) {
				CopyDeclaredFields(bt, v, obj, map, depth + 1);
			}
			return obj;
		}
	}
}
