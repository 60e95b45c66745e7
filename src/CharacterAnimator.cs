using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 角色动画播放器. Sits on a child of each character; its AnimState children are the states, found
/// by their stateName ("Idle_Front", "Idle_Back", "Run", "Sit_Front", "Sitting_Front", "Sit_Back",
/// "Sitting_Back", "Sleep", "Sleeping"). Only the playing state's GameObject is active, so the
/// states are kept inactive in the prefab; activating one wakes it. A state with a nextState is a
/// one-shot: when its clip stops playing the animator plays nextState and tells the continue
/// listeners which state ended. Everything is set up on first use, so the character may call it from
/// its own Awake, before this one's.
/// Face sprites are loaded from Resources at
/// DataPathManager.resPrefabLoadPath + "Sprites/Face/" + faceId + "_" + faceAgeType + "_" + FaceType,
/// e.g. "Prefabs/Sprites/Face/101_0_Front", beside the think images in Sprites/Think/.
/// </summary>
public class CharacterAnimator : MonoBehaviour
{
    // Which side of the head a state shows; the head sprite of the state is the face of that side.
    public enum FaceType { Front, Back }

    public enum State { Idle_Front, Idle_Back, Run, Sit_Front, Sitting_Front, Sit_Back, Sitting_Back, Sleep, Sleeping }

    // Idle_Front is standing, Run is walking; every other state is an action pose (Idle_Back
    // is the pose a character takes at goods, see Character.act), during which Player.move ignores
    // clicks.
    public enum StateType { Idle, Move, Act }

    public delegate void onContinueDelegate(AnimState endedAnim);

    private event onContinueDelegate _onContinueEvent;

    private Dictionary<string, AnimState> m_states;
    private AnimState m_currentAnim;
    private State m_state;
    private StateType m_currentStateType;
    private bool m_needStart;    // the state was switched on while the character was hidden
    private int m_faceId;
    private int m_faceAgeType;
    private Sprite[] m_faceSprites;

    public AnimState currentAnim { get { return m_currentAnim; } }
    public State state { get { return m_state; } }
    public StateType currentStateType { get { return m_currentStateType; } }

    public int faceId
    {
        get { return m_faceId; }
        set { m_faceId = value; _loadFace(); }
    }

    public int faceAgeType
    {
        get { return m_faceAgeType; }
        set { m_faceAgeType = value; _loadFace(); }
    }

    // The front face, which the HUD shows.
    public Sprite faceSprite { get { return _getFace(FaceType.Front); } }

    public void registerEvent(onContinueDelegate del)
    {
        _onContinueEvent += del;
    }

    /// <summary>
    /// Asking for the state already playing leaves it playing.
    /// </summary>
    public void play(string stateName)
    {
        _init();
        AnimState anim;
        if (!m_states.TryGetValue(stateName, out anim))
        {
            Debug.Log("Not found anim state! :" + stateName);
            return;
        }
        if (anim == m_currentAnim)
        {
            return;
        }
        if (m_currentAnim != null)
        {
            if (!m_needStart)
            {
                m_currentAnim.stop();
            }
            m_currentAnim.gameObject.SetActive(false);
        }
        m_currentAnim = anim;
        m_state = (State)Enum.Parse(typeof(State), stateName);
        m_currentStateType = m_state == State.Idle_Front ? StateType.Idle : (m_state == State.Run ? StateType.Move : StateType.Act);
        anim.gameObject.SetActive(true);
        anim.changeHead(_getFace(anim.faceType));
        // A state under a hidden character has not woken yet; it starts in the first Update after
        // the character shows again.
        m_needStart = !anim.gameObject.activeInHierarchy;
        if (!m_needStart)
        {
            anim.start();
        }
    }

    void Update()
    {
        if (m_currentAnim == null)
        {
            return;
        }
        if (m_needStart)
        {
            m_needStart = false;
            m_currentAnim.start();
            return;
        }
        if (m_currentAnim.nextState != null && !m_currentAnim.isPlay)
        {
            AnimState ended = m_currentAnim;
            play(ended.nextState.stateName);
            if (_onContinueEvent != null)
            {
                _onContinueEvent(ended);
            }
        }
    }

    private void _init()
    {
        if (m_states != null)
        {
            return;
        }
        m_states = new Dictionary<string, AnimState>();
        foreach (AnimState st in GetComponentsInChildren<AnimState>(true))
        {
            m_states[st.stateName] = st;
        }
    }

    private Sprite _getFace(FaceType type)
    {
        if (m_faceSprites == null)
        {
            _loadFace();
        }
        return m_faceSprites[(int)type];
    }

    private void _loadFace()
    {
        m_faceSprites = new Sprite[2];
        foreach (FaceType type in Enum.GetValues(typeof(FaceType)))
        {
            string path = DataPathManager.resPrefabLoadPath + "Sprites/Face/" + m_faceId + "_" + m_faceAgeType + "_" + type;
            m_faceSprites[(int)type] = Resources.Load<Sprite>(path);
            if (m_faceSprites[(int)type] == null)
            {
                Debug.Log("Not found face image! :" + path);
            }
        }
        // 头像跟随
        if (m_currentAnim != null)
        {
            m_currentAnim.changeHead(m_faceSprites[(int)m_currentAnim.faceType]);
        }
    }
}
