using UnityEngine;

/// <summary>
/// 音频播放器. Plays one of its clips at a time through the AudioSource on the same object. The
/// callers number the clips: a character 0 run, 1 speak, 2 sit, 3 sleep; goods 0 use, 1 end of
/// use; MainGame 0 day music, 1 night music; the indoor light 0 switch.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioPlayer : MonoBehaviour
{
    public AudioClip[] clips;

    // Distance falloff set by the owner each frame, 0..1.
    public float volumeRate = 1f;

    private AudioSource m_source;
    private int m_index = -1;
    private float m_fadeTime;
    private float m_fadeTimer;

    private AudioSource source
    {
        get
        {
            if (m_source == null)
            {
                m_source = GetComponent<AudioSource>();
            }
            return m_source;
        }
    }

    /// <summary>
    /// False when there is no clip at index. The clip at index, if still playing, is left playing,
    /// so callers may ask every frame. fadeTime: the fade-in time of a newly started clip.
    /// </summary>
    public bool playAudio(int index, bool loop, float fadeTime)
    {
        if (clips == null || index < 0 || index >= clips.Length || clips[index] == null)
        {
            return false;
        }
        if (m_index == index && source.isPlaying)
        {
            return true;
        }
        m_index = index;
        m_fadeTime = fadeTime;
        m_fadeTimer = 0;
        source.clip = clips[index];
        source.loop = loop;
        _updateVolume();
        source.Play();
        return true;
    }

    public void stopAudio()
    {
        m_index = -1;
        source.Stop();
    }

    void Update()
    {
        if (m_fadeTimer < m_fadeTime)
        {
            m_fadeTimer += Time.deltaTime;
        }
        _updateVolume();
    }

    private void _updateVolume()
    {
        float fade = m_fadeTime > 0 ? Mathf.Clamp01(m_fadeTimer / m_fadeTime) : 1f;
        source.volume = fade * volumeRate;
    }
}
