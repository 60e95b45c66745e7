// Stands in for the GAF animation plug-in (namespaces GAF, GAF.Core, GAFInternal.Core): a movie clip
// that only keeps time. A clip lasts `length` seconds and loops or plays once; a one-shot clip stops
// playing when its length has run (advanced in Update by Time.deltaTime). on_start_play and
// on_stop_play fire when it starts and stops playing. No rendering.
using System;
using UnityEngine;

namespace GAFInternal.Core
{
	// the type of on_start_play's and on_stop_play's argument
	public interface IGAFMovieClip { }
}

namespace GAF.Core
{
	public class GAFMovieClip : MonoBehaviour, GAFInternal.Core.IGAFMovieClip
	{
		// host-only settings (the clip's length and wrap mode as its animation file would give them)
		public float length = 1f;
		public bool loop = true;
		float m_time;
		bool m_playing;

		public event Action<GAFInternal.Core.IGAFMovieClip> on_start_play;
		public event Action<GAFInternal.Core.IGAFMovieClip> on_stop_play;

		// from the start, or on from where pause left it
		public void play()
		{
			if (!m_playing && on_start_play != null) on_start_play(this);
			m_playing = true;
		}
		public void stop()
		{
			if (m_playing && on_stop_play != null) on_stop_play(this);
			m_playing = false; m_time = 0;
		}
		public void pause() { m_playing = false; }
		public bool isPlaying() { return m_playing; }

		void Update()
		{
			if (!m_playing) return;
			m_time += Time.deltaTime;
			if (m_time < length) return;
			if (loop) m_time %= length > 0 ? length : 1;
			else { stop(); }
		}
	}
}

namespace GAF
{
	// only `using GAF;` refers to this namespace
	internal static class Namespace { }
}
