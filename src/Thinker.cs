/*
 * Shows one image in the think box at a time and can hide it after a countdown. openThinkBox loads
 * the sprite from a prefab and may set the timer. Update counts down only while an image is shown
 * and the game is not paused, and closeThinkBox resets everything.
 */
using UnityEngine;
using UnityEngine.UI;

public class Thinker : MonoBehaviour
{
    public RectTransform thinkBox;
    public Image thinkImage;

    private float m_timer = 0;

    private string m_current = string.Empty;

    void Awake()
    {
    }

    void Update()
    {
        if (m_current == string.Empty || GameWorldManager.instance.system.pause)
            return;

        if (m_timer > 0)
        {
            m_timer -= Time.deltaTime;
            if (m_timer <= 0)
                closeThinkBox();
        }
    }

    public void openThinkBox(string thinkImageName, float time = 0)
    {
        // A positive time restarts the countdown even when the same image is already shown. Time 0
        // keeps any running countdown, so with none running the box stays open until
        // closeThinkBox.
        if (time > 0)
            m_timer = time;
        if (m_current == thinkImageName)
            return;
        var sr = PrefabFactory.instance.create<SpriteRenderer>(DataPathManager.resPrefabLoadPath + "Sprites/Think/" + thinkImageName);
        if (sr == null)
        {
            Debug.Log("Not found think image! :" + thinkImageName);
            return;
        }

        m_current = thinkImageName;
        thinkImage.sprite = sr.sprite;
        thinkBox.gameObject.SetActive(true);
        // The prefab instance only supplies its sprite and is destroyed at once.
        DestroyImmediate(sr.gameObject);
    }

    public void closeThinkBox()
    {
        m_timer = 0;
        m_current = string.Empty;
        thinkImage.sprite = null;
        thinkBox.gameObject.SetActive(false);
    }
}
