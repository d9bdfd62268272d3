// Stand-in for the Unity engine's Transform and RectTransform (no renderer, no layout system,
// no anchors): local position/scale/rotation about z, a parent and an ordered child list
// (later siblings are drawn on top). World units are screen pixels. A RectTransform is a size and
// a pivot; its rect is centred on the pivot. Rotation about x and y is kept but not applied.
using System;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition = Vector3.zero;
		internal Vector3 _localScale = new Vector3(1f, 1f, 1f);
		internal Vector3 _localEulerAngles = Vector3.zero;

		internal Transform()
		{
		}

		public Transform parent { get { return _parent; } }

		public Vector3 localPosition {
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Vector3 localScale {
			get { return _localScale; }
			set { _localScale = value; }
		}

		// Angles are given back in [0, 360).
		public Vector3 localEulerAngles {
			get { return new Vector3(Wrap(_localEulerAngles.x), Wrap(_localEulerAngles.y), Wrap(_localEulerAngles.z)); }
			set { _localEulerAngles = value; }
		}

		public Vector3 position {
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles.x, eulerAngles.y, eulerAngles.z);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			_localEulerAngles = new Vector3(Wrap(_localEulerAngles.x + xAngle),
			                                Wrap(_localEulerAngles.y + yAngle),
			                                Wrap(_localEulerAngles.z + zAngle));
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = position;
			for(Transform t = this; t != null; t = t._parent) {
				p = t.LocalToParent(p);
			}
			return p;
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			List<Transform> chain = new List<Transform>();
			for(Transform t = this; t != null; t = t._parent) {
				chain.Add(t);
			}
			Vector3 p = position;
			for(int i = chain.Count - 1; i >= 0; i--) {
				p = chain[i].ParentToLocal(p);
			}
			return p;
		}

		/// <summary>Sets the parent, keeping the world position, scale and rotation.</summary>
		public void SetParent(Transform parent)
		{
			if(ReferenceEquals(parent, _parent)) {
				return;
			}
			Vector3 worldPos = position;
			Vector3 worldScale = LossyScale();
			float worldAngle = WorldAngle();

			Attach(parent, -1);

			if(parent == null) {
				_localPosition = worldPos;
				_localScale = worldScale;
				_localEulerAngles.z = Wrap(worldAngle);
			}
			else {
				Vector3 ps = parent.LossyScale();
				_localPosition = parent.InverseTransformPoint(worldPos);
				_localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
				_localEulerAngles.z = Wrap(worldAngle - parent.WorldAngle());
			}

			if(_gameObject != null && _gameObject.activeInHierarchy) {
				Player.AwakeHierarchy(_gameObject);
			}
		}

		// The child at the path under this transform ('/' between names), active or not; null if none.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach(string part in n.Split('/')) {
				t = t._children.Find(c => c._gameObject != null && c._gameObject.name == part);
				if(t == null) {
					return null;
				}
			}
			return t;
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			if(_parent != null) {
				SetSiblingIndex(_parent._children.Count - 1);
			}
		}

		public int GetSiblingIndex()
		{
			return _parent == null ? 0 : _parent._children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if(_parent == null) {
				return;
			}
			List<Transform> siblings = _parent._children;
			siblings.Remove(this);
			if(index < 0) {
				index = 0;
			}
			if(index > siblings.Count) {
				index = siblings.Count;
			}
			siblings.Insert(index, this);
		}

		// Puts this transform under parent (null: a root) at the given child index (-1: last),
		// without touching the local values.
		internal void Attach(Transform parent, int index)
		{
			if(_parent != null) {
				_parent._children.Remove(this);
			}
			_parent = parent;
			if(parent != null) {
				if(index < 0 || index > parent._children.Count) {
					parent._children.Add(this);
				}
				else {
					parent._children.Insert(index, this);
				}
			}
		}

		internal Vector3 LocalToParent(Vector3 p)
		{
			double a = _localEulerAngles.z * Math.PI / 180.0;
			double c = Math.Cos(a), s = Math.Sin(a);
			double sx = p.x * _localScale.x, sy = p.y * _localScale.y;
			return new Vector3((float)(c * sx - s * sy) + _localPosition.x,
			                   (float)(s * sx + c * sy) + _localPosition.y,
			                   p.z * _localScale.z + _localPosition.z);
		}

		internal Vector3 ParentToLocal(Vector3 p)
		{
			double a = -_localEulerAngles.z * Math.PI / 180.0;
			double c = Math.Cos(a), s = Math.Sin(a);
			double dx = p.x - _localPosition.x, dy = p.y - _localPosition.y;
			return new Vector3(Div((float)(c * dx - s * dy), _localScale.x),
			                   Div((float)(s * dx + c * dy), _localScale.y),
			                   Div(p.z - _localPosition.z, _localScale.z));
		}

		internal Vector3 LossyScale()
		{
			Vector3 s = _localScale;
			for(Transform t = _parent; t != null; t = t._parent) {
				s = new Vector3(s.x * t._localScale.x, s.y * t._localScale.y, s.z * t._localScale.z);
			}
			return s;
		}

		internal float WorldAngle()
		{
			float a = 0f;
			for(Transform t = this; t != null; t = t._parent) {
				a += t._localEulerAngles.z;
			}
			return a;
		}

		// Copies the local values and the place in the hierarchy from another transform (used when
		// a RectTransform replaces a Transform, and when cloning).
		internal void CopyLocalValues(Transform other)
		{
			_localPosition = other._localPosition;
			_localScale = other._localScale;
			_localEulerAngles = other._localEulerAngles;
		}

		private static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		internal static float Wrap(float angle)
		{
			angle %= 360f;
			if(angle < 0f) {
				angle += 360f;
			}
			return angle;
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		internal Vector2 _size = new Vector2(100f, 100f);
		internal Vector2 _pivot = new Vector2(0.5f, 0.5f);

		public RectTransform()
		{
		}

		public Vector2 pivot {
			get { return _pivot; }
			set { _pivot = value; }
		}

		// A canvas's rect is the screen divided by its scale factor.
		internal Vector2 size {
			get {
				Canvas canvas = _gameObject != null ? _gameObject.GetComponent<Canvas>() : null;
				if(canvas != null) {
					float f = canvas.scaleFactor == 0f ? 1f : canvas.scaleFactor;
					return new Vector2(Screen.width / f, Screen.height / f);
				}
				return _size;
			}
		}

		public Rect rect {
			get {
				Vector2 s = size;
				return new Rect(-_pivot.x * s.x, -_pivot.y * s.y, s.x, s.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			if(axis == Axis.Horizontal) {
				_size.x = size;
			}
			else {
				_size.y = size;
			}
		}

		/// <summary>Fills fourCornersArray with the world corners: bottom-left, top-left, top-right, bottom-right.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if(fourCornersArray == null || fourCornersArray.Length < 4) {
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
		}
	}
}
