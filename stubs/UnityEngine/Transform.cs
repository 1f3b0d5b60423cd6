// Stands in for the Unity engine: Transform and RectTransform (hierarchy, local and world position, rotation and scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a tree of transforms in which world position, rotation and scale are worked out on
	/// each read by walking up through parent_transform; SetParent, Attach and ReplaceWith edit
	/// both the child lists and the parent links, and SetParent tells Engine to activate or
	/// deactivate the object when moving it changes activeInHierarchy.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parent_transform;
		internal List<Transform> children = new List<Transform>();
		Vector3 local_position = Vector3.zero;
		Quaternion local_rotation = Quaternion.identity;
		Vector3 local_scale = Vector3.one;

		public Vector3 localPosition { get { return local_position; } set { local_position = value; } }
		/// <summary>
		/// This stub only sets localRotation, while Unity's localRotation can also be read.
		/// </summary>
		public Quaternion localRotation { set { local_rotation = value; } }
		public Vector3 localScale { get { return local_scale; } set { local_scale = value; } }
		public Vector3 localEulerAngles { get { return local_rotation.eulerAngles; } set { local_rotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parent_transform == null ? local_position : parent_transform.TransformPoint(local_position); }
			set { local_position = parent_transform == null ? value : parent_transform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parent_transform == null ? local_rotation : parent_transform.rotation * local_rotation; }
			set { local_rotation = parent_transform == null ? value : Quaternion.Inverse(parent_transform.rotation) * value; }
		}
		public Vector3 lossyScale { get { return parent_transform == null ? local_scale : Vector3.Scale(parent_transform.lossyScale, local_scale); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = local_position + local_rotation * Vector3.Scale(local_scale, p);
			return parent_transform == null ? v : parent_transform.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = parent_transform == null ? p : parent_transform.InverseTransformPoint(p);
			v = Quaternion.Inverse(local_rotation) * (v - local_position);
			return new Vector3(Divide(v.x, local_scale.x), Divide(v.y, local_scale.y), Divide(v.z, local_scale.z));
		}
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
		static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform parent { get { return parent_transform; } set { SetParent(value, true); } }
		public Transform root { get { return parent_transform == null ? this : parent_transform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform new_parent) { SetParent(new_parent, true); }
		public void SetParent(Transform new_parent, bool world_position_stays)
		{
			if(new_parent == parent_transform) return;
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			bool was = gameObject.activeInHierarchy;
			Attach(new_parent);
			if(world_position_stays) {
				position = p;
				rotation = r;
				Vector3 ps = new_parent == null ? Vector3.one : new_parent.lossyScale;
				local_scale = new Vector3(Divide(s.x, ps.x), Divide(s.y, ps.y), Divide(s.z, ps.z));
			}
			bool now = gameObject.activeInHierarchy;
			if(was && !now) Engine.Deactivate(gameObject);
			else if(!was && now) Engine.Activate(gameObject);
		}

		// Moves in the hierarchy keeping the local values, with no callbacks.
		internal void Attach(Transform new_parent)
		{
			if(parent_transform != null) parent_transform.children.Remove(this);
			parent_transform = new_parent;
			if(new_parent != null) {
				new_parent.children.Add(this);
				gameObject.scene_name = new_parent.root.gameObject.scene_name;
			}
		}

		internal void CopyLocal(Transform s)
		{
			local_position = s.local_position;
			local_rotation = s.local_rotation;
			local_scale = s.local_scale;
			if(this is RectTransform r && s is RectTransform source) {
				r.sizeDelta = source.sizeDelta;
				r.pivot = source.pivot;
			}
		}

		// Takes this transform's place in the hierarchy (when a RectTransform replaces it).
		internal void ReplaceWith(Transform t)
		{
			t.parent_transform = parent_transform;
			if(parent_transform != null) parent_transform.children[parent_transform.children.IndexOf(this)] = t;
			t.children = children;
			foreach(Transform child in children) child.parent_transform = t;
			parent_transform = null;
			children = new List<Transform>();
			destroyed = true;
		}

		// Finds a child by name, or a descendant by a path ("a/b"); inactive ones too.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach(string part in path.Split('/')) {
				Transform found = null;
				foreach(Transform child in t.children) {
					if(child.name == part) { found = child; break; }
				}
				if(found == null) return null;
				t = found;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		// Corners in world space: bottom left, top left, top right, bottom right.
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
			corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
		}

		/// <summary>
		/// This stub takes the size from sizeDelta alone, while Unity's rect also depends on the
		/// anchors and matches sizeDelta only when the anchors meet at one point.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
	}
}
