// Stand-in for Unity's Transform and RectTransform: the hierarchy and its local/world placement.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		private Vector3 _localPosition;
		private Quaternion _localRotation = Quaternion.identity;
		private Vector3 _localScale = Vector3.one;

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return _children.Count; } }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale { get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); } }

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var s = lossyScale;
			var v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}

		public void Rotate(Vector3 eulers) { _localRotation = _localRotation * Quaternion.Euler(eulers); }

		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			EngineLoop.ChangeActivation(gameObject, () =>
			{
				if (_parent != null) _parent._children.Remove(this);
				_parent = p;
				if (p != null) p._children.Add(this);
			});
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = p == null ? Vector3.one : p.lossyScale;
				_localScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
			}
		}

		public Transform GetChild(int index) { return _children[index]; }

		public void SetSiblingIndex(int index)
		{
			// A root transform stays where it is in this stub, and GetSiblingIndex gives 0 for it;
			// Unity reorders a root among the scene's root objects and gives its index there.
			if (_parent == null) return;
			_parent._children.Remove(this);
			_parent._children.Insert(System.Math.Min(index, _parent._children.Count), this);
		}

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public int GetSiblingIndex() { return _parent == null ? 0 : _parent._children.IndexOf(this); }

		// Finds a child by name or by a path of names; a placeholder answers with a placeholder child.
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				var next = t._children.FirstOrDefault(c => !c._destroyed && c.gameObject.name == part);
				if (next == null && t.gameObject._isPlaceholder)
					next = EngineLoop.PlaceholderChild(t.gameObject, part).transform;
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			// Here anchoredPosition is just the local x and y; in Unity it is the pivot's offset
			// from the anchors' reference point, which equals the local position only when the
			// anchors sit at the parent's pivot.
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Scale(sizeDelta, pivot); }
			set
			{
				var d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Scale(d, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				var d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Scale(d, pivot);
			}
		}

		// The size is sizeDelta plus the stretch of the anchors over the parent's size (the screen for a root).
		public Rect rect
		{
			get
			{
				var parentRect = _parent as RectTransform;
				var parentSize = parentRect != null ? parentRect.rect.size : new Vector2(Screen.width, Screen.height);
				var size = sizeDelta + Scale(parentSize, anchorMax - anchorMin);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		private static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
	}
}
