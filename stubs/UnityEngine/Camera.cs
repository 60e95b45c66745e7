// Stands in for UnityEngine.Camera (orthographic, looking along +z, pixel size = Screen), Screen,
// Ray, Physics2D.GetRayIntersectionAll, RaycastHit2D, Collider2D, BoxCollider2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> s_all = new List<Camera>();
		public Camera() { s_all.Add(this); }

		// Unity's default size; nothing changes it
		[SerializeField] internal float m_orthographicSize = 5f;

		// the first enabled camera on an active scene object
		public static Camera main
		{
			get
			{
				s_all.RemoveAll(c => c.m_destroyed);
				foreach (var c in s_all)
					if (c.m_gameObject != null && !c.m_gameObject.m_isAsset && c.isActiveAndEnabled) return c;
				return null;
			}
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

		float unitsPerPixel { get { return 2f * m_orthographicSize / Screen.height; } }

		// z of the screen point is the distance in front of the camera
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float u = unitsPerPixel;
			return new Vector3(c.x + (p.x - Screen.width * 0.5f) * u, c.y + (p.y - Screen.height * 0.5f) * u, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			float u = unitsPerPixel;
			return new Vector3((w.x - c.x) / u + Screen.width * 0.5f, (w.y - c.y) / u + Screen.height * 0.5f, w.z - c.z);
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			p.z = 0;
			return new Ray(ScreenToWorldPoint(p));
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public struct Ray
	{
		// along +z from its origin
		internal Vector3 origin;
		internal Ray(Vector3 origin) { this.origin = origin; }
	}

	public class Collider2D : Behaviour
	{
		internal static readonly List<Collider2D> s_all = new List<Collider2D>();
		public Collider2D() { s_all.Add(this); }

		[SerializeField] internal Vector2 m_offset;
		public Vector2 offset { get { return m_offset; } set { m_offset = value; } }
		internal virtual Vector2 localSize { get { return Vector2.zero; } }

		Vector3 worldCenter { get { Vector3 s = transform.lossyScale; return transform.position + (Vector3)rot(new Vector2(m_offset.x * s.x, m_offset.y * s.y), transform.eulerAngles.z); } }
		static Vector2 rot(Vector2 v, float deg)
		{
			double a = deg * Math.PI / 180.0;
			float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
		}
		// the box is scaled by the transforms and turned by the z rotation
		internal bool OverlapPoint(Vector2 p)
		{
			Vector3 s = transform.lossyScale;
			Vector2 d = rot(p - (Vector2)worldCenter, -transform.eulerAngles.z);
			return Math.Abs(d.x) <= Math.Abs(localSize.x * s.x) * 0.5f && Math.Abs(d.y) <= Math.Abs(localSize.y * s.y) * 0.5f;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		[SerializeField] internal Vector2 m_size = new Vector2(1, 1);
		public Vector2 size { get { return m_size; } set { m_size = value; } }
		internal override Vector2 localSize { get { return m_size; } }
	}

	public struct RaycastHit2D
	{
		internal Collider2D collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics2D
	{
		// hits: enabled colliders on active scene objects whose box holds the ray origin's x,y; nearest z first
		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance)
		{
			Collider2D.s_all.RemoveAll(c => c.m_destroyed);
			var l = new List<RaycastHit2D>();
			foreach (var c in Collider2D.s_all)
				if (c.m_gameObject != null && !c.m_gameObject.m_isAsset && c.isActiveAndEnabled && c.OverlapPoint(ray.origin))
					l.Add(new RaycastHit2D { collider = c });
			l.Sort((a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
			return l.ToArray();
		}
	}
}
