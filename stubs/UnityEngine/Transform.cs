// Stands in for UnityEngine.Transform and RectTransform: a plain hierarchy model. World position is
// the parent's world position plus localPosition (parents' rotation and scale are not applied to
// positions); world rotation composes the parents' rotations.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		[SerializeField] internal Vector3 m_localPosition;
		[SerializeField] internal Quaternion m_localRotation = Quaternion.identity;
		[SerializeField] internal Vector3 m_localScale = new Vector3(1, 1, 1);

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.position + m_localPosition; }
			set { m_localPosition = m_parent == null ? value : value - m_parent.position; }
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : Quaternion.mul(m_parent.rotation, m_localRotation); }
			set { m_localRotation = m_parent == null ? value : Quaternion.mul(inverse(m_parent.rotation), value); }
		}
		static Quaternion inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		// product of the scales up the hierarchy (per axis)
		internal Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_localScale;
				for (var p = m_parent; p != null; p = p.m_parent) { s.x *= p.m_localScale.x; s.y *= p.m_localScale.y; s.z *= p.m_localScale.z; }
				return s;
			}
		}

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			// the same parent again changes nothing (the sibling order stays)
			if (p == m_parent) return;
			Vector3 wp = position;
			Quaternion wr = rotation;
			var go = gameObject;
			if (m_parent != null) Host.RemoveRef(m_parent.m_children, this);
			else Host.RemoveRef(Host.roots, go);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			else if (!go.m_isAsset) Host.roots.Add(go);
			if (worldPositionStays) { position = wp; rotation = wr; }
			Host.AwakeTree(go);
		}

		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		// path of child names separated by '/' (Unity's old name for Find)
		public Transform FindChild(string name)
		{
			Transform t = this;
			foreach (var part in name.Split('/'))
			{
				Transform found = null;
				foreach (var c in t.m_children) if (c.gameObject.m_name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		// a negative or too large index puts it last
		public void SetSiblingIndex(int index)
		{
			if (m_parent == null) return;
			var l = m_parent.m_children;
			Host.RemoveRef(l, this);
			l.Insert(index < 0 || index > l.Count ? l.Count : index, this);
		}
	}

	public class RectTransform : Transform
	{
		[SerializeField] internal Vector2 m_sizeDelta = new Vector2(100, 100);
		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
		// anchors are taken as one point and the pivot as the centre, so the rect is sizeDelta around it
		public Rect rect { get { return new Rect(-0.5f * m_sizeDelta.x, -0.5f * m_sizeDelta.y, m_sizeDelta.x, m_sizeDelta.y); } }
	}
}
