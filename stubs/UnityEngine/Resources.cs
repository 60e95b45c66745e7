// Stands in for UnityEngine.Resources over a registry the host fills (Register is host-only API).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		// registration order is kept for LoadAll
		internal static List<KeyValuePair<string, Object>> s_assets = new List<KeyValuePair<string, Object>>();

		// host-only: path without extension, e.g. "Prefabs/Character/Player"; the object becomes an asset
		public static void Register(string path, Object asset)
		{
			var go = asset as GameObject ?? (asset as Component)?.gameObject;
			if (go != null) Host.MakeAsset(go);
			s_assets.RemoveAll(a => a.Key == path);
			s_assets.Add(new KeyValuePair<string, Object>(path, asset));
		}

		static Object as_(Object o, Type t)
		{
			if (o == null) return null;
			if (t.IsInstanceOfType(o)) return o;
			if (o is GameObject go && typeof(Component).IsAssignableFrom(t)) return go.GetComponent(t);
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		internal static Object Load(string path, Type type)
		{
			foreach (var a in s_assets)
				if (a.Key == path)
				{
					var o = as_(a.Value, type);
					if (o != null) return o;
				}
			return null;
		}

		// every asset of type T under the folder (subfolders included)
		public static T[] LoadAll<T>(string path) where T : Object
		{
			string prefix = path.TrimEnd('/') + "/";
			var l = new List<T>();
			foreach (var a in s_assets)
				if ((prefix == "/" || a.Key.StartsWith(prefix, StringComparison.Ordinal)) && as_(a.Value, typeof(T)) is T t) l.Add(t);
			return l.ToArray();
		}

		// nothing is unloaded: the registry holds every asset
		public static void UnloadUnusedAssets() { }
	}
}
