using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 阶段管理器
/// init runs _onInit, then inits the stages (a Stage on each direct child, in child order) and
/// enters the first one. Only the current stage is updated, and a stage's GameObject is active
/// only while it is current, so each stage's UI shows with it. Pause, resume and quit follow
/// OnApplicationPause / OnApplicationQuit; release follows OnDestroy.
/// </summary>
public abstract class StageManager : MonoBehaviour
{
    /// <summary>
    /// 阶段, on a direct child of its manager; its name is its class name
    /// </summary>
    public abstract class Stage : MonoBehaviour
    {
        public virtual string sName
        {
            get { return GetType().Name; }
        }

        internal bool init() { return _onInit(); }
        internal void release() { _onRelease(); }
        internal void enter()
        {
            gameObject.SetActive(true);
            _onEnter();
        }
        internal void leave()
        {
            _onLeave();
            gameObject.SetActive(false);
        }
        internal void update(float deltaTime) { _onUpdate(deltaTime); }
        internal void pause() { _onPause(); }
        internal void resume() { _onResume(); }
        internal void quit() { _onQuit(); }

        protected abstract bool _onInit();
        protected abstract void _onRelease();
        protected abstract void _onEnter();
        protected abstract void _onLeave();
        protected abstract void _onUpdate(float deltaTime);
        protected abstract void _onPause();
        protected abstract void _onResume();
        protected abstract void _onQuit();
    }

    protected Stage m_currentStage;

    private List<Stage> m_stages = new List<Stage>();
    private bool m_isInited;

    public abstract string sName
    {
        get;
    }

    // 初始化: a manager whose _onInit fails stays idle (update does nothing)
    public bool init()
    {
        if (!_onInit())
        {
            Debug.LogError("Init failed! :" + sName);
            return false;
        }

        m_stages.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            Stage stage = transform.GetChild(i).GetComponent<Stage>();
            if (stage != null)
            {
                m_stages.Add(stage);
            }
        }
        foreach (Stage stage in m_stages)
        {
            if (!stage.init())
            {
                Debug.LogError("Stage init failed! :" + stage.sName);
            }
            stage.gameObject.SetActive(false);
        }

        m_isInited = true;
        if (m_stages.Count > 0)
        {
            m_currentStage = m_stages[0];
            m_currentStage.enter();
        }
        return true;
    }

    public void update(float deltaTime)
    {
        if (!m_isInited)
        {
            return;
        }
        _onUpdate(deltaTime);
        if (m_currentStage != null)
        {
            m_currentStage.update(deltaTime);
        }
    }

    // 切换阶段: leaves the current stage and enters the named one; an unknown name changes nothing
    public bool changeStage(string stageName)
    {
        Stage next = m_stages.Find(s => s.sName == stageName);
        if (next == null)
        {
            Debug.LogError("Not found stage! :" + stageName + " in " + sName);
            return false;
        }

        if (m_currentStage != null)
        {
            m_currentStage.leave();
        }
        m_currentStage = next;
        m_currentStage.enter();
        return true;
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (!m_isInited)
        {
            return;
        }
        if (isPaused)
        {
            _onPause();
            if (m_currentStage != null)
            {
                m_currentStage.pause();
            }
        }
        else
        {
            _onResume();
            if (m_currentStage != null)
            {
                m_currentStage.resume();
            }
        }
    }

    private void OnApplicationQuit()
    {
        if (!m_isInited)
        {
            return;
        }
        if (m_currentStage != null)
        {
            m_currentStage.quit();
        }
        _onQuit();
    }

    private void OnDestroy()
    {
        if (!m_isInited)
        {
            return;
        }
        foreach (Stage stage in m_stages)
        {
            stage.release();
        }
        _onRelease();
    }

    protected abstract bool _onInit();
    protected abstract void _onRelease();
    protected abstract void _onUpdate(float deltaTime);
    protected abstract void _onPause();
    protected abstract void _onResume();
    protected abstract void _onQuit();
}
