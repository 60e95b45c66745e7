// Stands in for Unity's serializer as Instantiate uses it: copies what Unity serializes (public and
// [SerializeField] fields of primitive, enum, string, struct, UnityEngine.Object, arrays/List<T> of
// those, and [Serializable] classes, deep); references into the copied hierarchy are remapped to
// the copies; other fields keep what the clone's constructor gives. Also gives a new component an
// instance for each null serialized class/array/list field, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serializer
	{
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] Fields(Type t)
		{
			if (s_fields.TryGetValue(t, out var fs)) return fs;
			var l = new List<FieldInfo>();
			for (var b = t; b != null && b != typeof(Object) && b != typeof(object); b = b.BaseType)
				foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && CanSerialize(f.FieldType))
						l.Add(f);
			return s_fields[t] = l.ToArray();
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t)
				&& !typeof(Delegate).IsAssignableFrom(t) && t.Namespace != "System"
				&& t.IsDefined(typeof(SerializableAttribute), false);
		}
		static Type ElementType(Type t)
		{
			if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}
		static bool CanSerialize(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType) return !t.IsGenericType;
			var e = ElementType(t);
			if (e != null) return ElementType(e) == null && CanSerialize(e);
			return IsSerializableClass(t);
		}

		static object Copy(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (t.IsValueType || t == typeof(string)) return v;
			if (depth > 10) return null;
			var e = ElementType(t);
			if (e != null)
			{
				var src = (IList)v;
				IList dst = t.IsArray ? (IList)Array.CreateInstance(e, src.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < src.Count; i++)
				{
					var x = Copy(src[i], e, map, depth + 1);
					if (t.IsArray) dst[i] = x; else dst.Add(x);
				}
				return dst;
			}
			// The copy takes the value's runtime type and that type's fields, unlike Unity, whose
			// serializer stores such a field as its declared type, so a derived instance would
			// come back as the base class.
			var n = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, n, map, depth + 1);
			return n;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in Fields(src.GetType()))
				f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
		}

		internal static void FillNulls(object obj, int depth = 0)
		{
			if (depth > 10) return;
			foreach (var f in Fields(obj.GetType()))
			{
				var t = f.FieldType;
				var v = f.GetValue(obj);
				if (v == null)
				{
					if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
					else if (ElementType(t) != null || IsSerializableClass(t)) f.SetValue(obj, v = Activator.CreateInstance(t, true));
				}
				if (v != null && IsSerializableClass(t)) FillNulls(v, depth + 1);
			}
		}

		internal static Object Instantiate(Object original)
		{
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null)
			{
				var c = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, c, new Dictionary<Object, Object>(), 0);
				c.m_name = original.m_name + "(Clone)";
				return c;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			var root = cloneTree(srcRoot, map, pairs);
			root.m_name = srcRoot.m_name + "(Clone)";
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map, 0);
			foreach (var p in pairs) FillNulls(p.Value);
			Host.AwakeTree(root);
			return map[original];
		}

		static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(src.m_name, src.transform is RectTransform);
			go.m_activeSelf = src.m_activeSelf;
			go.layer = src.layer;
			map[src] = go;
			map[src.transform] = go.transform;
			pairs.Add(new KeyValuePair<Component, Component>(src.transform, go.transform));
			foreach (var c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var n = go.create(c.GetType());
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (var ch in src.transform.m_children)
			{
				var cgo = cloneTree(ch.gameObject, map, pairs);
				Host.RemoveRef(Host.roots, cgo);
				cgo.transform.m_parent = go.transform;
				go.transform.m_children.Add(cgo.transform);
			}
			return go;
		}
	}
}
