// Stands in for UnityEngine's Sprite, Texture2D, Material, Renderer, SpriteRenderer, SortingLayer,
// Light, AudioClip and AudioSource (no drawing or sound: state only).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture2D : Object
	{
		public Texture2D(int width, int height) { }
	}

	public class Sprite : Object
	{
		[SerializeField] internal Rect m_rect;
		public Rect rect { get { return m_rect; } }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { m_rect = rect };
		}
	}

	public class Material : Object
	{
		// host-only: a material known by its name (the host registers "LightSprite")
		public Material(string name) { m_name = name; }
		Material() { }
	}

	public class Renderer : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		[SerializeField] internal Material m_material;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material material { get { return m_material; } set { m_material = value; } }
		public int sortingLayerID;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	// The project's sorting layers. layers is host-only: their unique ids in render order, Default
	// (id 0) alone unless the host adds more.
	public struct SortingLayer
	{
		public static readonly List<int> layers = new List<int> { 0 };
		// the layer's place in render order counted from Default (0 for an unknown id)
		public static int GetLayerValueFromID(int id)
		{
			return layers.Contains(id) ? layers.IndexOf(id) - layers.IndexOf(0) : 0;
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class AudioClip : Object
	{
		internal float m_length;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { m_name = name, m_length = (float)lengthSamples / frequency };
		}
	}

	// A clip "plays" from Play until Stop, or until its length has passed on the game clock unless it loops.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		float m_startTime = -1;
		public void Play() { m_startTime = Time.time; }
		public void Stop() { m_startTime = -1; }
		public bool isPlaying
		{
			get { return m_startTime >= 0 && clip != null && (loop || Time.time - m_startTime < clip.m_length); }
		}
	}
}
