// Stands in for UnityEngine.Input (mouse, keys; no touches), KeyCode, Touch, TouchPhase.
// SetMousePosition / SetMouseButton / SetKey are host-only setters; Host.Step clears the edges.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly bool[] s_button = new bool[3], s_down = new bool[3], s_up = new bool[3];
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButtonDown(int button) { return s_down[button]; }
		public static bool GetMouseButtonUp(int button) { return s_up[button]; }
		public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
		/// <summary>
		/// touchCount is always 0 in this stub, unlike Unity, which counts the fingers touching the
		/// screen.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }

		public static void SetMousePosition(Vector3 screenPos) { mousePosition = screenPos; }
		public static void SetMouseButton(int button, bool down)
		{
			if (s_button[button] == down) return;
			s_button[button] = down;
			if (down) s_down[button] = true; else s_up[button] = true;
		}
		public static void SetKey(KeyCode key, bool down) { if (down) s_keys.Add(key); else s_keys.Remove(key); }

		internal static void EndFrame()
		{
			for (int i = 0; i < 3; i++) s_down[i] = s_up[i] = false;
		}
		internal static void Reset()
		{
			EndFrame();
			for (int i = 0; i < 3; i++) s_button[i] = false;
			s_keys.Clear();
			mousePosition = new Vector3();
		}
	}

	public enum KeyCode { LeftControl = 306 }

	public enum TouchPhase { Began }

	public struct Touch
	{
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
	}
}
