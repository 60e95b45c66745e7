// Host-only frame driver (not Unity API): stands in for the Unity player loop. It runs the message
// methods (Awake, Start, Update, OnDestroy, OnApplicationQuit) by reflection, the end-of-frame
// destroys, scene loading and resets. Assets (made while assetMode, or registered in Resources)
// never get messages. Exceptions thrown by a message are written to stderr and the loop goes on,
// as Unity logs them and carries on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		public static bool assetMode;
		public static List<GameObject> roots = new List<GameObject>();
		internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static List<Object> s_pendingDestroy = new List<Object>();
		static bool s_loading;
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		// removal by reference: Object.Equals makes every destroyed object equal to every other one
		internal static void RemoveRef<T>(List<T> l, T item) where T : class
		{
			int i = l.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0) l.RemoveAt(i);
		}

		internal static void Send(MonoBehaviour mb, string message)
		{
			var key = (mb.GetType(), message);
			if (!s_methods.TryGetValue(key, out var m))
			{
				for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				s_methods[key] = m;
			}
			if (m == null) return;
			try { m.Invoke(mb, null); }
			catch (TargetInvocationException e) { Console.Error.WriteLine(message + " of " + mb.GetType().Name + ": " + e.InnerException); }
		}

		internal static void AwakeOne(MonoBehaviour mb)
		{
			if (mb.m_awoken || s_loading || mb.m_gameObject.m_isAsset) return;
			mb.m_awoken = true;
			Send(mb, "Awake");
		}

		// Awake for every behaviour of go and its children that is active in hierarchy (parents first).
		internal static void AwakeTree(GameObject go)
		{
			if (s_loading || go.m_isAsset || !go.activeInHierarchy) return;
			foreach (var c in go.m_components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_destroyed) AwakeOne(mb);
			foreach (var ch in go.transform.m_children.ToArray())
				AwakeTree(ch.gameObject);
		}

		public static void Step(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.realtimeSinceStartup += deltaTime;
			var snap = s_behaviours.ToArray();
			foreach (var mb in snap)
				if (!mb.m_destroyed && mb.m_awoken && !mb.m_started && mb.isActiveAndEnabled)
				{
					mb.m_started = true;
					Send(mb, "Start");
				}
			foreach (var mb in snap)
				if (!mb.m_destroyed && mb.m_started && mb.isActiveAndEnabled)
					Send(mb, "Update");
			while (s_pendingDestroy.Count > 0)
			{
				var l = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (var o in l) DestroyNow(o);
			}
			Input.EndFrame();
		}

		// OnApplicationQuit goes to every behaviour on an active object, disabled ones included
		public static void Quit()
		{
			foreach (var mb in s_behaviours.ToArray())
				if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy) Send(mb, "OnApplicationQuit");
		}

		public static void Reset()
		{
			foreach (var r in roots.ToArray()) markDestroyed(r);
			foreach (var a in Resources.s_assets) if (a.Value is GameObject g) markDestroyed(g); else a.Value.m_destroyed = true;
			roots.Clear();
			s_behaviours.Clear();
			s_pendingDestroy.Clear();
			Resources.s_assets.Clear();
			assetMode = false;
			s_loading = false;
			Time.deltaTime = Time.time = Time.realtimeSinceStartup = 0;
			Input.Reset();
			SortingLayer.layers.Clear();
			SortingLayer.layers.Add(0);
			Debug.logger.logEnabled = true;
			EventSystems.EventSystem.current = null;
		}

		// Builds a scene: no Awake while build runs; then Awake on every active object, parents first.
		public static void LoadScene(Action build)
		{
			s_loading = true;
			try { build(); }
			finally { s_loading = false; }
			foreach (var r in roots.ToArray()) AwakeTree(r);
		}

		static void markDestroyed(GameObject go)
		{
			go.m_destroyed = true;
			foreach (var c in go.m_components) c.m_destroyed = true;
			foreach (var ch in go.transform.m_children) markDestroyed(ch.gameObject);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
			if (obj is Component c)
			{
				if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
				if (c is MonoBehaviour mb && mb.m_awoken) Send(mb, "OnDestroy");
				c.m_destroyed = true;
				RemoveRef(c.m_gameObject.m_components, c);
				if (c is MonoBehaviour b) RemoveRef(s_behaviours, b);
				return;
			}
			if (obj is GameObject go)
			{
				onDestroyTree(go);
				var t = go.transform;
				if (t.m_parent != null) RemoveRef(t.m_parent.m_children, t);
				else RemoveRef(roots, go);
				t.m_parent = null;
				removeTree(go);
				return;
			}
			obj.m_destroyed = true;
		}
		static void onDestroyTree(GameObject go)
		{
			foreach (var c in go.m_components.ToArray())
				if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Send(mb, "OnDestroy");
			foreach (var ch in go.transform.m_children.ToArray()) onDestroyTree(ch.gameObject);
		}
		static void removeTree(GameObject go)
		{
			go.m_destroyed = true;
			foreach (var c in go.m_components)
			{
				c.m_destroyed = true;
				if (c is MonoBehaviour mb) RemoveRef(s_behaviours, mb);
			}
			foreach (var ch in go.transform.m_children) removeTree(ch.gameObject);
		}

		// Resources.Register: the object and its children become assets.
		internal static void MakeAsset(GameObject go)
		{
			if (go.transform.m_parent == null) RemoveRef(roots, go);
			setAsset(go);
		}
		static void setAsset(GameObject go)
		{
			go.m_isAsset = true;
			foreach (var c in go.m_components) if (c is MonoBehaviour mb) RemoveRef(s_behaviours, mb);
			foreach (var ch in go.transform.m_children) setAsset(ch.gameObject);
		}
	}
}
