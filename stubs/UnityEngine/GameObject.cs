// Stands in for UnityEngine.GameObject: components, active state, layer, AddComponent
// ([RequireComponent] honoured, Awake at once when active in hierarchy), GetComponent* with Unity's
// rules on inactive objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		[ThreadStatic] internal static GameObject s_adding;   // the object a component being constructed joins

		public int layer;

		public GameObject(string name, params Type[] components)
		{
			m_name = name;
			m_isAsset = Host.assetMode;
			bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
			attach(rect ? new RectTransform() : new Transform());
			if (!m_isAsset) Host.roots.Add(this);
			foreach (var t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		// clone path: a bare object with a transform of the given kind, no messages
		internal GameObject(string name, bool rect)
		{
			m_name = name;
			m_isAsset = Host.assetMode;
			attach(rect ? new RectTransform() : new Transform());
			if (!m_isAsset) Host.roots.Add(this);
		}

		internal void attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour mb && !m_isAsset) Host.s_behaviours.Add(mb);
		}

		public Transform transform { get { return (Transform)m_components[0]; } }

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.m_parent)
					if (!t.gameObject.m_activeSelf) return false;
				return true;
			}
		}
		/// <summary>
		/// This sends neither OnEnable nor OnDisable, which Unity sends when an object is activated
		/// or deactivated; only Awake runs, for behaviours that become active and have not yet
		/// woken.
		/// </summary>
		public void SetActive(bool value)
		{
			m_activeSelf = value;
			if (value) Host.AwakeTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		internal Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null)
				{
					if (rc.m_Type0 == typeof(RectTransform)) replaceTransform();
					else AddComponent(rc.m_Type0);
				}
			Component c = create(type);
			Serializer.FillNulls(c);
			if (c is MonoBehaviour mb && activeInHierarchy) Host.AwakeOne(mb);
			return c;
		}

		internal Component create(Type type)
		{
			var prev = s_adding;
			s_adding = this;
			try
			{
				var c = (Component)Activator.CreateInstance(type, true);
				attach(c);
				return c;
			}
			finally { s_adding = prev; }
		}

		void replaceTransform()
		{
			var old = transform;
			var rt = new RectTransform();
			rt.m_gameObject = this;
			rt.m_localPosition = old.m_localPosition; rt.m_localRotation = old.m_localRotation; rt.m_localScale = old.m_localScale;
			rt.m_parent = old.m_parent; rt.m_children = old.m_children;
			if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
			foreach (var ch in rt.m_children) ch.m_parent = rt;
			m_components[0] = rt;
			old.m_destroyed = true;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		internal Component GetComponent(Type type)
		{
			foreach (var c in m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			var l = new List<T>();
			foreach (var c in m_components) if (c is T t && !c.m_destroyed) l.Add(t);
			return l.ToArray();
		}

		// Depth first from this object; without includeInactive only objects active in hierarchy count.
		public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		internal Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			var c = GetComponent(type);
			if (c != null) return c;
			foreach (var ch in transform.m_children.ToArray())
			{
				c = ch.gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		internal T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			collect(l, includeInactive);
			return l.ToArray();
		}
		void collect<T>(List<T> l, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in m_components) if (c is T t && !c.m_destroyed) l.Add(t);
			foreach (var ch in transform.m_children.ToArray()) ch.gameObject.collect(l, includeInactive);
		}
	}
}
