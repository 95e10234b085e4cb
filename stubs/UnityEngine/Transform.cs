// Stand-in for the Unity engine: Transform, the hierarchy and the local/world placement of a GameObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// World placement is worked out through the parent chain on each read. Lossy scale here
	/// multiplies local scales axis by axis and ignores rotation, so under a rotated, non-uniformly
	/// scaled parent it shows none of the skew Unity's does.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		// ---- hierarchy ----
		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentTransform || destroyed) return;
			if (parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("Cannot parent " + name + " under its own child " + parent.name);
				return;
			}
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			bool was = owner.IsLiveActive;
			SetParentRaw(parent);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				localScl = new Vector3(Div(ws.x, ps.x, localScl.x), Div(ws.y, ps.y, localScl.y), Div(ws.z, ps.z, localScl.z));
			}
			bool now = owner.IsLiveActive;
			if (was != now) Lifecycle.ActivationChanged(owner, now);
		}

		static float Div(float a, float b, float keep) { return b == 0f ? keep : a / b; }

		internal void SetParentRaw(Transform parent)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = parent;
			if (parent != null) parent.children.Add(this);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null) t = t.parentTransform;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			// A placeholder holds whatever its prefab would: missing children up to index are made on demand.
			while (index >= children.Count && index >= 0 && owner.placeholder && !owner.isAsset)
				new GameObject(owner.name + "Child" + children.Count, this, true, false, owner.fillDepth);
			if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
			return children[index];
		}

		public Transform Find(string name)
		{
			if (name == null) return null;
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.owner.name == part) { next = c; break; }
				// A placeholder holds whatever its prefab would: a missing child is made on demand.
				if (next == null && t.owner.placeholder && !t.owner.isAsset)
					next = new GameObject(part, t, true, false, t.owner.fillDepth).transform;
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.parentTransform)
				if (t == parent) return true;
			return false;
		}

		public IEnumerator GetEnumerator() { return new ChildEnumerator(this); }

		sealed class ChildEnumerator : IEnumerator
		{
			readonly Transform outer;
			int index = -1;
			public ChildEnumerator(Transform outer) { this.outer = outer; }
			public object Current { get { return outer.GetChild(index); } }
			public bool MoveNext() { return ++index < outer.childCount; }
			public void Reset() { index = -1; }
		}

		internal IEnumerable<Transform> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform c in children.ToArray())
				foreach (Transform d in c.SelfAndDescendants()) yield return d;
		}

		// ---- placement ----
		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }

		public Vector3 localEulerAngles
		{
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPos + localRot * Vector3.Scale(localScl, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			p = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(p.x, localScl.x, 0f), Div(p.y, localScl.y, 0f), Div(p.z, localScl.z, 0f));
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}
}
