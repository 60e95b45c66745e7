using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// 字幕. A caption prefab ("GameElement/GameAside", "Aside/TimeUpdateAside", MainGame's
/// startup/end/death asides) made of:
///   the GameAside object (its own canvas/panel), holding this component;
///   one Text child per slot, referenced in order by uiTexts: slot i of the shown page goes to
///   uiTexts[i] (slots a page lacks show empty).
/// asideCurtainDataList holds the pages (set in the prefab, or replaced by MainGame.createAside).
/// start() shows the pages one after another, each for its showTime in real seconds, and holds the
/// world clock meanwhile (GameWorldManager.gameAsideCount); after the last page it gives the clock
/// back, tells the ended listeners and removes itself. destroy() removes it at once and leaves the
/// count to the caller (GameWorldManager.closeTimeAside).
/// </summary>
public class GameAside : MonoBehaviour
{
    [Serializable]
    public class AsideCurtainData
    {
        public string[] texts;          // 每个位置的文字
        public float showTime = 3f;     // 显示时间 (秒)
    }

    public delegate void onAsideEndedDelegate();

    private event onAsideEndedDelegate _onAsideEndedEvent;

    public Text[] uiTexts;
    public List<AsideCurtainData> asideCurtainDataList = new List<AsideCurtainData>();

    private int m_page = -1;     // -1: not started
    private float m_timer;

    public void registerAsideEvent(onAsideEndedDelegate del)
    {
        _onAsideEndedEvent += del;
    }

    // 设置文字 (before start(); a page shows its texts when it comes up)
    public void setText(int page, int slot, string text)
    {
        asideCurtainDataList[page].texts[slot] = text;
    }

    public void start()
    {
        GameWorldManager.instance.gameAsideCount++;
        m_page = -1;
        _nextPage();
    }

    public void destroy()
    {
        DestroyImmediate(gameObject);
    }

    void Update()
    {
        if (m_page < 0)
        {
            return;
        }
        m_timer -= Time.deltaTime;
        if (m_timer <= 0)
        {
            _nextPage();
        }
    }

    private void _nextPage()
    {
        m_page++;
        if (m_page >= asideCurtainDataList.Count)
        {
            // 结束
            m_page = -1;
            GameWorldManager.instance.gameAsideCount--;
            if (_onAsideEndedEvent != null)
            {
                _onAsideEndedEvent();
            }
            Destroy(gameObject);
            return;
        }
        m_timer = asideCurtainDataList[m_page].showTime;
        _showPage();
    }

    private void _showPage()
    {
        string[] texts = asideCurtainDataList[m_page].texts;
        for (int i = 0; i < uiTexts.Length; i++)
        {
            uiTexts[i].text = (texts != null && i < texts.Length) ? texts[i] : string.Empty;
        }
    }
}
