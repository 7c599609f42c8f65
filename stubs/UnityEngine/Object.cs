// Stand-in for Unity's object model: Object (with Unity's null semantics), GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool _destroyed;
		private string _name = string.Empty;

		public virtual string name { get { return _name; } set { _name = value; } }

		internal static bool IsDead(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsDead(a) || IsDead(b)) return IsDead(a) && IsDead(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsDead(o); }

		public override bool Equals(object other)
		{
			if (other == null) return IsDead(this);
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Only the short type name is appended, giving "Cube (GameObject)", where Unity writes the
		/// full type name, as in "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object obj, float t = 0f) { EngineLoop.Destroy(obj, t); }

		public static void DestroyObject(Object obj, float t = 0f) { EngineLoop.Destroy(obj, t); }

		public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

		public static Object Instantiate(Object original) { return EngineLoop.Instantiate(original, null, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EngineLoop.Instantiate(original, position, rotation); }

		public static T Instantiate<T>(T original) where T : Object { return (T)EngineLoop.Instantiate(original, null, null); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)EngineLoop.Instantiate(original, position, rotation); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal RectTransform _transform;
		internal bool _activeSelf = true;
		// An asset (a loaded prefab) is outside the scene: no life cycle, not found by Find.
		internal bool _isAsset;
		// A blank stand-in for what a scene or prefab would hold (see EngineLoop).
		internal bool _isPlaceholder;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool isAsset)
		{
			this.name = name;
			_isAsset = isAsset;
			// Every object here gets a RectTransform, where Unity gives a new GameObject a plain
			// Transform.
			_transform = new RectTransform();
			_transform._gameObject = this;
			_components.Add(_transform);
			if (!isAsset) EngineLoop.Register(this);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get { return _activeSelf && !_isAsset && !_destroyed && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); }
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			EngineLoop.ChangeActivation(this, () => _activeSelf = value);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (var c in _components)
				if (!c._destroyed && type.IsInstanceOfType(c)) return c;
			return _isPlaceholder ? EngineLoop.PlaceholderComponent(this, type) : null;
		}

		public T[] GetComponents<T>() { return _components.Where(c => !c._destroyed).OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var found = GetComponentsInChildren<T>(includeInactive);
			if (found.Length > 0) return found[0];
			return _isPlaceholder ? GetComponent<T>() : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			Collect(this, type, includeInactive, list);
			return list.ToArray();
		}

		private static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			if (go._destroyed || (!includeInactive && !go._activeSelf)) return;
			foreach (var c in go._components)
				if (!c._destroyed && type.IsInstanceOfType(c)) list.Add(c);
			foreach (var child in go._transform._children.ToArray())
				Collect(child.gameObject, type, includeInactive, list);
		}

		public T GetComponentInParent<T>()
		{
			// Parents are searched whether or not they are active, unlike Unity's overload without
			// includeInactive, which skips components on inactive objects.
			for (var t = _transform as Transform; t != null; t = t._parent)
			{
				foreach (var c in t.gameObject._components)
					if (!c._destroyed && c is T) return (T)(object)c;
			}
			return default(T);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return _transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = this;
			_components.Add(c);
			EngineLoop.ComponentAdded(c);
			return c;
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			var received = false;
			foreach (var c in _components.ToArray())
			{
				if (c is MonoBehaviour && !c._destroyed)
					received |= EngineLoop.CallByName(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				var parts = name.TrimStart('/').Split('/');
				var root = EngineLoop.SceneObjects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0]);
				var t = root == null ? null : root.transform.Find(string.Join("/", parts.Skip(1)));
				return t == null ? null : t.gameObject;
			}
			return EngineLoop.SceneObjects().FirstOrDefault(g => g.name == name);
		}

		public static GameObject FindWithTag(string tag) { return EngineLoop.SceneObjects().FirstOrDefault(g => g.tag == tag); }

		public static GameObject[] FindGameObjectsWithTag(string tag) { return EngineLoop.SceneObjects().Where(g => g.tag == tag).ToArray(); }
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		// made by the wiring for one field: that field's own part, which no other field finds
		internal bool _forField;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject == null ? null : _gameObject._transform; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
		public override string name { get { return _gameObject == null ? base.name : _gameObject.name; } set { _gameObject.name = value; } }
		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return _gameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, SendMessageOptions options) { _gameObject.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		internal bool _wired;
		internal bool _awoken;
		internal bool _started;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (_awoken && _gameObject != null && _gameObject.activeInHierarchy)
					EngineLoop.CallMessage(this, value ? "OnEnable" : "OnDisable");
			}
		}

	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = EngineLoop.InvokeByName(this, methodName, value) as IEnumerator;
			return routine == null ? null : EngineLoop.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine) { EngineLoop.StopCoroutines(this, c => c == routine); }

		public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, c => c._methodName == methodName); }

		public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }

		public void CancelInvoke(string methodName) { EngineLoop.CancelInvoke(this, methodName); }

		public bool IsInvoking(string methodName) { return EngineLoop.IsInvoking(this, methodName); }

	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal string _methodName;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal object _wait;
		internal float _resumeAt;
		internal int _frame;
		internal bool _done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
