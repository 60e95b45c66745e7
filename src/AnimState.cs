/*
 * A Unity component that drives a GAF movie clip on the same GameObject: it plays, stops and
 * pauses the clip and relays the clip's start and stop callbacks to listeners added through
 * registerEvent. It also swaps the head sprite and holds a face type, state name and next state
 * for other code to read.
 */
using UnityEngine;
using GAF.Core;

public class AnimState : MonoBehaviour
{
    public delegate void onStartPlay(AnimState anim);

    public delegate void onEndedPlay(AnimState anim);

    private event onStartPlay _onStartEvent;
    private event onEndedPlay _onEndedEvent;

    /// <summary>
    /// Adds both listeners in one call; a null argument leaves that event unchanged.
    /// </summary>
    public void registerEvent(onStartPlay start, onEndedPlay end)
    {


        _onStartEvent += start;



        _onEndedEvent += end;


    }

    public bool isPlay
    {
        get { return m_gaf.isPlaying(); }
    }

    private void Awake()
    {
        // Expects a GAFMovieClip on the same object. The clip's start and end are forwarded to
        // listeners.
        m_gaf = GetComponent<GAFMovieClip>();
        m_gaf.on_start_play += _onStart;
        m_gaf.on_stop_play += _onEnded;
    }

    public void start()
    {
        m_gaf.play();
    }

    public void stop()
    {
        m_gaf.stop();
    }

    public void pause()
    {
        m_gaf.pause();
    }

    public void changeHead(Sprite sp)
    {
        headSprite.sprite = sp;
    }
    protected virtual void _onStart()
    {

    }

    protected virtual void _onStop()
    {

    }

    protected virtual void _onPause()
    {

    }

    private void _onStart(GAFInternal.Core.IGAFMovieClip gaf)
    {

        if (_onStartEvent != null)
        {
            _onStartEvent(this);
        }
    }

    /// <summary>
    /// Wired to the clip's on_stop_play, so a stop call also raises the ended event.
    /// </summary>
    private void _onEnded(GAFInternal.Core.IGAFMovieClip gaf)
    {
        if (_onEndedEvent != null)
        {
            _onEndedEvent(this);
        }
    }

    public SpriteRenderer headSprite;


    public CharacterAnimator.FaceType faceType;

    public string stateName;

    public AnimState nextState;

    private GAFMovieClip m_gaf;
}
