// Stand-in for Unity's Transform and RectTransform: the hierarchy (parent, children, sibling order,
// paths) and stored positions, rotations, scales and rect values. Nothing is laid out or drawn; a
// world position is the parent's position plus the scaled local one, and anchoredPosition is the
// local position's x and y.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		public bool hasChanged { get; set; }

		public Transform parent { get { return parentValue; } set { SetParent(value); } }
		public Transform root { get { var t = this; while (!ReferenceEquals(t.parentValue, null)) t = t.parentValue; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentValue)) return;
			Vector3 world = position;
			Vector3 scale = lossyScale;
			bool wasActive = go.activeInHierarchy;
			if (!ReferenceEquals(parentValue, null)) parentValue.children.Remove(this);
			else Engine.roots.Remove(go);
			parentValue = parent;
			if (!ReferenceEquals(parent, null))
			{
				parent.children.Add(this);
				if (parent.go.inScene && !go.inScene) Engine.EnterScene(go);
			}
			else if (go.inScene) Engine.roots.Add(go);
			if (worldPositionStays)
			{
				position = world;
				Vector3 ps = ReferenceEquals(parent, null) ? Vector3.one : parent.lossyScale;
				_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool nowActive = go.activeInHierarchy;
			if (wasActive && !nowActive) Engine.Deactivate(go);
			else if (!wasActive && nowActive) Engine.Activate(go);
			if (!ReferenceEquals(parent, null)) Engine.ChildrenChanged(parent);
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (var part in name.Split('/'))
			{
				Transform next = null;
				foreach (var c in t.children) if (c.go.name == part && !c.destroyed) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		[Obsolete] public Transform FindChild(string name) { return Find(name); }

		public int GetSiblingIndex() { return ReferenceEquals(parentValue, null) ? Engine.roots.IndexOf(go) : parentValue.children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			// A root keeps its place here, unlike Unity, which also reorders root objects in the
			// scene.
			if (ReferenceEquals(parentValue, null)) return;
			var list = parentValue.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
			Engine.ChildrenChanged(parentValue);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		/// <summary>The world position, rotation and scale, from the root down in one pass.</summary>
		void World(out Vector3 pos, out Quaternion rot, out Vector3 scale)
		{
			if (ReferenceEquals(parentValue, null)) { pos = _localPosition; rot = _localRotation; scale = _localScale; return; }
			parentValue.World(out pos, out rot, out scale);
			bool turned = rot != Quaternion.identity;
			pos = pos + (turned ? rot * Vector3.Scale(scale, _localPosition) : Vector3.Scale(scale, _localPosition));
			if (_localRotation != Quaternion.identity) rot = turned ? rot * _localRotation : _localRotation;
			scale = Vector3.Scale(scale, _localScale);
		}

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; hasChanged = true; } }
		public Vector3 position
		{
			get { World(out var p, out _, out _); return p; }
			set { localPosition = ReferenceEquals(parentValue, null) ? value : parentValue.InverseTransformPoint(value); }
		}
		/// <summary>
		/// Only localPosition and position set hasChanged here, while Unity also sets it when
		/// rotation or scale change.
		/// </summary>
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Quaternion rotation
		{
			get { World(out _, out var r, out _); return r; }
			set { _localRotation = ReferenceEquals(parentValue, null) ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 lossyScale { get { World(out _, out _, out var sc); return sc; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p) { World(out var pos, out var rot, out var sc); return pos + rot * Vector3.Scale(sc, p); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			World(out var pos, out var rot, out var s);
			Vector3 v = Quaternion.Inverse(rot) * (p - pos);
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}
		public void Translate(Vector3 translation) { position += translation; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		/// <summary>
		/// This stub rotates by the Euler angles axis * angle, unlike Unity, which turns angle
		/// degrees about the axis; the two differ for any axis off a single principal one, as axis
		/// (1,1,0) with 90 gives Euler(90,90,0).
		/// </summary>
		public void Rotate(Vector3 axis, float angle) { Rotate(axis * angle); }
		/// <summary>
		/// LookAt does nothing in this stub, unlike Unity, which turns the transform so its forward
		/// axis points at the target.
		/// </summary>
		public void LookAt(Transform target) { }
		public void LookAt(Vector3 worldPosition) { }
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		/// <summary>
		/// offsetMin and offsetMax are stored apart here and move nothing, unlike Unity, where they
		/// are read from and written through anchoredPosition and sizeDelta.
		/// </summary>
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect
		{
			get
			{
				Vector2 parentSize = parentValue is RectTransform p ? p.rect.size
					: go != null && go.GetComponent<Canvas>() != null ? new Vector2(Screen.width, Screen.height) : Vector2.zero;
				var size = new Vector2(parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x,
					parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
				return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 parentSize = parentValue is RectTransform p ? p.rect.size : Vector2.zero;
			Vector2 s = sizeDelta;
			if (axis == Axis.Horizontal) s.x = size - parentSize.x * (anchorMax.x - anchorMin.x);
			else s.y = size - parentSize.y * (anchorMax.y - anchorMin.y);
			sizeDelta = s;
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
	}
}
