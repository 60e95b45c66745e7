// Stands in for UnityEngine.Object: name, Unity's null semantics for destroyed objects,
// Instantiate (deep copy of the hierarchy, see Serializer.cs), Destroy, DestroyImmediate, FindObjectOfType.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_destroyed;
		internal string m_name = "";

		public string name
		{
			get { return this is Component c ? c.gameObject.m_name : m_name; }
			set { if (this is Component c) c.gameObject.m_name = value; else m_name = value; }
		}

		// A destroyed object compares equal to null and is false as a bool.
		static bool isNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = isNull(a), bn = isNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !isNull(o); }
		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original)
		{
			if (isNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Serializer.Instantiate(original);
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		// Removes the object at the end of the frame (Host.Step); a Component is removed from its GameObject.
		public static void Destroy(Object obj)
		{
			if (isNull(obj)) return;
			Host.s_pendingDestroy.Add(obj);
		}
		public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }

		// Live, active scene objects only (assets are never found).
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var r in Host.roots.ToArray())
			{
				var c = r.GetComponentInChildren<T>();
				if (c != null) return c;
			}
			return null;
		}
	}
}
