// Stand-in for the Unity engine's player loop: life cycle, coroutines, Invoke, Destroy, Instantiate and the
// placeholders that stand for what scenes and prefabs would hold. EngineLoop itself is not Unity's: it is the one
// entry the host and tests use to run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private static readonly object _sync = new object();
		private static readonly List<GameObject> _scene = new List<GameObject>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<Object, float>> _toDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
		private static readonly Stopwatch _clock = Stopwatch.StartNew();
		private static int _wiringDepth;

		internal static int FrameCount;
		internal static float CurrentTime;
		internal static float CurrentDeltaTime;
		internal static bool QuitRequested;

		// Simulated seconds a frame lasts, and the real seconds a frame takes at least (0: as fast as it goes).
		public static float FrameSeconds = 1f / 60f;
		public static float RealFrameSeconds = 1f / 60f;

		// Urls given to Application.OpenURL, newest last (nothing is opened).
		public static readonly List<string> OpenedUrls = new List<string>();

		// Android activities started (AndroidJavaObject "startActivity"), newest last (nothing is started).
		public static readonly List<AndroidJavaObject> StartedActivities = new List<AndroidJavaObject>();

		// The prefabs the host builds (CreatePrefab) for paths with no file, by path: Resources.Load gives that asset.
		public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

		// Called by Application.LoadLevel with the level's name, after the scene's objects are destroyed.
		public static Action<string> LevelLoader;

		public static bool Quit { get { return QuitRequested; } }

		public static void SetPaths(string dataPath, string persistentDataPath, string temporaryCachePath)
		{
			Application._dataPath = dataPath;
			Application._persistentDataPath = persistentDataPath;
			Application._temporaryCachePath = temporaryCachePath;
		}

		// A blank scene object standing for one the scene would hold (see PlaceholderComponent and Wire).
		public static GameObject CreatePlaceholder(string name)
		{
			return new GameObject(name) { _isPlaceholder = true };
		}

		// A blank prefab asset holding the scripts: outside the scene until instantiated, wired then as a placeholder.
		public static GameObject CreatePrefab(string name, params Type[] scripts)
		{
			var prefab = new GameObject(name, true) { _isPlaceholder = true };
			foreach (var script in scripts) prefab.AddComponent(script);
			return prefab;
		}

		public static void Run(float realSeconds) { RunUntil(() => false, realSeconds); }

		public static bool RunUntil(Func<bool> done, float realSeconds)
		{
			var end = _clock.Elapsed.TotalSeconds + realSeconds;
			while (!QuitRequested && _clock.Elapsed.TotalSeconds < end)
			{
				if (done()) return true;
				Frame();
			}
			return done();
		}

		public static void Frame()
		{
			var started = _clock.Elapsed.TotalSeconds;
			FrameCount++;
			CurrentDeltaTime = Math.Min(FrameSeconds, Time.maximumDeltaTime);
			CurrentTime += CurrentDeltaTime;

			var behaviours = LiveBehaviours();
			foreach (var b in behaviours)
			{
				if (!b._started && Alive(b))
				{
					b._started = true;
					var r = CallMessage(b, "Start") as IEnumerator;
					if (r != null && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, r, null);
				}
			}
			foreach (var b in behaviours) if (Alive(b)) CallMessage(b, "FixedUpdate");
			foreach (var b in behaviours) if (Alive(b)) CallMessage(b, "Update");
			RunInvokes();
			RunCoroutines(false);
			foreach (var b in behaviours) if (Alive(b)) CallMessage(b, "LateUpdate");
			RunCoroutines(true);
			RunDestroys();
			Input.EndFrame();
			if (Application._levelToLoad != null) LoadLevel();

			var rest = RealFrameSeconds - (_clock.Elapsed.TotalSeconds - started);
			if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
		}

		// Sends OnApplicationPause(paused) to every live behaviour, as a device does when the app leaves or returns.
		public static void Pause(bool paused)
		{
			foreach (var b in LiveBehaviours()) CallMessage(b, "OnApplicationPause", paused);
		}

		internal static float RealTime { get { return (float)_clock.Elapsed.TotalSeconds; } }

		private static bool Alive(Behaviour b) { return !b._destroyed && b._enabled && b._gameObject.activeInHierarchy; }

		private static List<Behaviour> LiveBehaviours()
		{
			lock (_sync)
			{
				return _scene.Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<Behaviour>()
					.Where(b => !b._destroyed && b._awoken && b._enabled).ToList();
			}
		}

		internal static void Register(GameObject go) { lock (_sync) _scene.Add(go); }

		internal static IEnumerable<GameObject> SceneObjects()
		{
			lock (_sync) return _scene.Where(g => g.activeInHierarchy).ToList();
		}

		// ---- life cycle ----

		internal static void ComponentAdded(Component c)
		{
			var b = c as Behaviour;
			if (b != null && c._gameObject.activeInHierarchy) Activate(b);
		}

		private static void Activate(Behaviour b)
		{
			if (!b._awoken)
			{
				b._awoken = true;
				WireFirst(b);
				CallMessage(b, "Awake");
			}
			if (b._enabled && !b._destroyed) CallMessage(b, "OnEnable");
		}

		// A scene or prefab wakes with every field set: the fields of all the objects that wake together are wired
		// before the first of their Awake runs.
		private static void WireFirst(Behaviour b)
		{
			if (b._wired || !IsPlaceholder(b._gameObject)) return;
			b._wired = true;
			Wire(b);
		}

		private static void WireFirst(IEnumerable<GameObject> waking)
		{
			foreach (var b in waking.SelectMany(g => g._components.OfType<Behaviour>()).ToList())
				if (!b._awoken && !b._destroyed) WireFirst(b);
		}

		// Runs a change of parent or active flag and then the Awake/OnEnable/OnDisable it causes below the object.
		internal static void ChangeActivation(GameObject go, Action change)
		{
			var subtree = new List<GameObject>();
			Subtree(go, subtree);
			var before = subtree.Select(g => g.activeInHierarchy).ToList();
			change();
			WireFirst(subtree.Where((g, i) => !before[i] && g.activeInHierarchy));
			for (var i = 0; i < subtree.Count; i++)
			{
				var now = subtree[i].activeInHierarchy;
				if (now == before[i]) continue;
				foreach (var b in subtree[i]._components.OfType<Behaviour>().ToList())
				{
					if (b._destroyed) continue;
					if (now) Activate(b);
					else if (b._awoken && b._enabled)
					{
						CallMessage(b, "OnDisable");
						if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, c => true);
					}
				}
			}
		}

		private static void Subtree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (var t in go._transform._children.ToList()) Subtree(t.gameObject, list);
		}

		// ---- engine messages found by name ----

		private static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = type.FullName + "." + name + "/" + argCount;
			lock (_methods)
			{
				MethodInfo m;
				if (_methods.TryGetValue(key, out m)) return m;
				for (var t = type; t != null && m == null; t = t.BaseType)
				{
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
				}
				_methods[key] = m;
				return m;
			}
		}

		// Calls an engine message method if the behaviour has one; an exception is logged and the frame goes on.
		internal static object CallMessage(Behaviour b, string name, params object[] args)
		{
			var m = FindMethod(b.GetType(), name, args.Length);
			if (m == null) return null;
			return Call(b, m, args);
		}

		private static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
				return null;
			}
		}

		internal static object InvokeByName(Component c, string name, object value)
		{
			var m = (value == null ? FindMethod(c.GetType(), name, 0) : null) ?? FindMethod(c.GetType(), name, 1);
			if (m == null)
			{
				Debug.LogError("No method " + name + " on " + c.GetType().Name);
				return null;
			}
			return Call(c, m, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
		}

		internal static bool CallByName(Component c, string name, object value)
		{
			var m = FindMethod(c.GetType(), name, 0) ?? FindMethod(c.GetType(), name, 1);
			if (m == null) return false;
			var r = Call(c, m, m.GetParameters().Length == 0 ? new object[0] : new[] { value }) as IEnumerator;
			if (r != null && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, r, name);
			return true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner._gameObject == null || !owner._gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { _owner = owner, _methodName = methodName };
			co._stack.Push(routine);
			lock (_sync) _coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			lock (_sync)
			{
				foreach (var co in _coroutines.Where(c => c._owner == (object)owner && which(c)).ToList())
				{
					co._done = true;
					_coroutines.Remove(co);
				}
			}
		}

		// Runs the coroutine until it yields; nested enumerators run at once, as in Unity.
		private static void Step(Coroutine co)
		{
			co._frame = FrameCount;
			while (!co._done)
			{
				var top = co._stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogError(e);
					Finish(co);
					return;
				}
				if (!moved)
				{
					co._stack.Pop();
					if (co._stack.Count == 0) Finish(co);
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator)
				{
					co._stack.Push((IEnumerator)y);
					continue;
				}
				co._wait = y;
				if (y is WaitForSeconds) co._resumeAt = CurrentTime + ((WaitForSeconds)y)._seconds;
				return;
			}
		}

		private static void Finish(Coroutine co)
		{
			co._done = true;
			lock (_sync) _coroutines.Remove(co);
		}

		private static bool Ready(Coroutine co, bool endOfFrame)
		{
			var w = co._wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || co._frame == FrameCount) return false;
			if (w is WaitForSeconds) return CurrentTime >= co._resumeAt;
			if (w is Coroutine) return ((Coroutine)w)._done;
			if (w is WWW) return ((WWW)w).isDone;
			return true;
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			List<Coroutine> list;
			lock (_sync) list = _coroutines.ToList();
			foreach (var co in list)
			{
				if (co._done) continue;
				if (co._owner._destroyed || !co._owner._gameObject.activeInHierarchy)
				{
					Finish(co);
					continue;
				}
				if (Ready(co, endOfFrame)) Step(co);
			}
		}

		// ---- Invoke ----

		private sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Time;
			public float Repeat;
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			lock (_sync) _invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = CurrentTime + time, Repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			lock (_sync) _invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			lock (_sync) return _invokes.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
		}

		private static void RunInvokes()
		{
			List<InvokeEntry> due;
			lock (_sync)
			{
				_invokes.RemoveAll(i => i.Owner._destroyed);
				due = _invokes.Where(i => i.Time <= CurrentTime && i.Owner._gameObject.activeInHierarchy).ToList();
				foreach (var i in due)
				{
					if (i.Repeat > 0) i.Time += i.Repeat;
					else _invokes.Remove(i);
				}
			}
			foreach (var i in due) InvokeByName(i.Owner, i.Method, null);
		}

		// ---- Destroy ----

		internal static void Destroy(Object obj, float t)
		{
			if (Object.IsDead(obj)) return;
			lock (_sync) _toDestroy.Add(new KeyValuePair<Object, float>(obj, CurrentTime + t));
		}

		private static void RunDestroys()
		{
			List<Object> due;
			lock (_sync)
			{
				due = _toDestroy.Where(p => p.Value <= CurrentTime).Select(p => p.Key).ToList();
				_toDestroy.RemoveAll(p => p.Value <= CurrentTime);
			}
			foreach (var o in due) DestroyNow(o);
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsDead(obj)) return;
			var go = obj as GameObject;
			if (go != null)
			{
				var list = new List<GameObject>();
				Subtree(go, list);
				var wasActive = list.Select(g => g.activeInHierarchy).ToList();
				for (var i = 0; i < list.Count; i++)
					foreach (var c in list[i]._components.ToList()) DestroyComponent(c, wasActive[i]);
				if (go._transform._parent != null) go._transform._parent._children.Remove(go._transform);
				lock (_sync)
				{
					foreach (var g in list)
					{
						g._destroyed = true;
						_scene.Remove(g);
					}
				}
			}
			else if (obj is Transform)
			{
				DestroyNow(((Transform)obj).gameObject);
			}
			else if (obj is Component)
			{
				var c = (Component)obj;
				DestroyComponent(c, c._gameObject.activeInHierarchy);
				c._gameObject._components.Remove(c);
			}
			else
			{
				obj._destroyed = true;
			}
		}

		private static void DestroyComponent(Component c, bool wasActive)
		{
			var b = c as Behaviour;
			if (b != null && b._awoken)
			{
				if (wasActive && b._enabled) CallMessage(b, "OnDisable");
				CallMessage(b, "OnDestroy");
				if (b is MonoBehaviour)
				{
					StopCoroutines((MonoBehaviour)b, x => true);
					CancelInvoke((MonoBehaviour)b, null);
				}
			}
			c._destroyed = true;
		}

		// ---- Instantiate ----

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			var go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (go == null)
			{
				var copy = (Object)original.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				return copy;
			}
			var map = new Dictionary<object, object>();
			var clone = CloneObjects(go, map);
			clone.name = go.name + "(Clone)";
			foreach (var pair in map.ToList())
			{
				var c = pair.Value as Component;
				if (c != null && !(c is Transform)) CopyFields((Component)pair.Key, c, map);
			}
			if (position.HasValue) clone._transform.position = position.Value;
			if (rotation.HasValue) clone._transform.rotation = rotation.Value;
			var all = new List<GameObject>();
			Subtree(clone, all);
			foreach (var g in all) Register(g);
			WireFirst(all.Where(g => g.activeInHierarchy));
			foreach (var g in all)
			{
				if (g.activeInHierarchy)
					foreach (var b in g._components.OfType<Behaviour>().ToList()) Activate(b);
			}
			return (Object)map[original];
		}

		private static GameObject CloneObjects(GameObject source, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name, true)
			{
				tag = source.tag, layer = source.layer, _activeSelf = source._activeSelf, _isPlaceholder = source._isPlaceholder
			};
			copy._isAsset = false;
			map[source] = copy;
			var st = source._transform;
			var ct = copy._transform;
			map[st] = ct;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			ct.anchorMin = st.anchorMin;
			ct.anchorMax = st.anchorMax;
			ct.pivot = st.pivot;
			ct.sizeDelta = st.sizeDelta;
			foreach (var c in source._components)
			{
				if (c is Transform || c._destroyed) continue;
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc._gameObject = copy;
				cc._forField = c._forField;
				var b = c as Behaviour;
				if (b != null) ((Behaviour)cc)._enabled = b._enabled;
				copy._components.Add(cc);
				map[c] = cc;
			}
			foreach (var child in source._transform._children)
			{
				if (child._destroyed) continue;
				var cg = CloneObjects(child.gameObject, map);
				cg._transform._parent = ct;
				ct._children.Add(cg._transform);
			}
			return copy;
		}

		// Copies what Unity serializes: public and [SerializeField] fields of game scripts (all fields of the engine's
		// own components); references into the copied hierarchy point at the copies.
		private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			var engine = from.GetType().Assembly == typeof(EngineLoop).Assembly;
			foreach (var f in SerializedFields(from.GetType(), engine))
				f.SetValue(to, Remap(f.GetValue(from), map));
		}

		private static IEnumerable<FieldInfo> SerializedFields(Type type, bool all)
		{
			for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != null; t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (all || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
				}
			}
		}

		private static object Remap(object value, Dictionary<object, object> map)
		{
			object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			var array = value as Array;
			if (array != null)
			{
				var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (var i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			var list = value as IList;
			if (list != null && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}

		// ---- placeholders ----

		private static bool IsPlaceholder(GameObject go) { return go._isPlaceholder; }

		internal static GameObject PlaceholderChild(GameObject parent, string name)
		{
			var child = new GameObject(name, parent._isAsset) { _isPlaceholder = true };
			child._transform._parent = parent._transform;
			parent._transform._children.Add(child._transform);
			if (!parent._isAsset && child.activeInHierarchy)
				foreach (var b in child._components.OfType<Behaviour>()) Activate(b);
			return child;
		}

		// A placeholder answers GetComponent<T> by adding T: always for the engine's own components, and for a game
		// script only while the object holds no script of the game's own (a prefab's script is what it was loaded as).
		internal static Component PlaceholderComponent(GameObject go, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
			var engineType = type.Assembly == typeof(EngineLoop).Assembly;
			if (!engineType && go._components.Any(c => !c._destroyed && c is MonoBehaviour && c.GetType().Assembly == type.Assembly))
				return null;
			return go.AddComponent(type);
		}

		// What a scene would have wired: each public or [SerializeField] field of an Object type that is still null
		// (and each empty slot of such an array) gets a placeholder (below); unset arrays and lists get empty ones,
		// strings an empty string.
		private static void Wire(Behaviour b)
		{
			if (b.GetType().Assembly == typeof(EngineLoop).Assembly) return;
			_wiringDepth++;
			try
			{
				foreach (var f in SerializedFields(b.GetType(), false))
				{
					var t = f.FieldType;
					var current = f.GetValue(b);
					var array = current as Array;
					if (array != null && typeof(Object).IsAssignableFrom(t.GetElementType()))
					{
						for (var i = 0; i < array.Length; i++)
							if (array.GetValue(i) == null) array.SetValue(Placeholder(b, t.GetElementType(), f.Name + i, false), i);
					}
					if (current != null) continue;
					object value;
					if (t == typeof(string)) value = string.Empty;
					else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
					else value = Placeholder(b, t, f.Name, true);
					if (value != null) f.SetValue(b, value);
				}
			}
			finally
			{
				_wiringDepth--;
			}
		}

		// A game script's field finds that script in the same root hierarchy (the scene's singletons), but not the part
		// made for another field; an engine component (a Text, an Image...) is one of its own, on a new child named after
		// the field, as are the scripts not found; a GameObject or Transform is a new child, a Sprite or Texture a blank one.
		private static object Placeholder(Behaviour b, Type t, string name, bool shared)
		{
			if (t == typeof(GameObject)) return PlaceholderChild(b.gameObject, name);
			if (typeof(Transform).IsAssignableFrom(t)) return PlaceholderChild(b.gameObject, name).transform;
			if (t == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
			if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(1, 1);
			if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
			{
				var found = shared && t.Assembly != typeof(EngineLoop).Assembly ? b.transform.root.gameObject.GetComponentsInChildren(t, true).FirstOrDefault(c => !c._forField) : null;
				if (found != null || _wiringDepth >= 4) return found;
				var part = PlaceholderChild(b.gameObject, name).AddComponent(t);
				part._forField = true;
				return part;
			}
			if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(t);
			return null;
		}

		// ---- levels ----

		private static void LoadLevel()
		{
			var level = Application._levelToLoad;
			Application._levelToLoad = null;
			List<GameObject> roots;
			lock (_sync) roots = _scene.Where(g => g._transform._parent == null).ToList();
			foreach (var g in roots) DestroyNow(g);
			if (LevelLoader != null) LevelLoader(level);
		}
	}
}
