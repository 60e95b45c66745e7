/*
 * Runs parameterless callbacks when a UI object is pressed or released: Get reuses or adds one
 * listener per GameObject, each pointer handler calls its delegate if set, and release clears
 * both.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UI 按下/抬起事件监听 (added to a UI object once by Get)
/// </summary>
public class EventTriggerListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public delegate void VoidDelegate();

    public VoidDelegate onDown;
    public VoidDelegate onUp;

    // 获取对象上的监听, 没有就添加
    public static EventTriggerListener Get(GameObject go)
    {
        // Repeated Get calls share this component, so setting onDown with = replaces an earlier
        // callback.
        EventTriggerListener listener = go.GetComponent<EventTriggerListener>();
        if (listener == null)
        {
            listener = go.AddComponent<EventTriggerListener>();
        }
        return listener;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (onDown != null)
        {
            onDown();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (onUp != null)
        {
            onUp();
        }
    }

    // 清除所有监听
    public void release()
    {
        // Presses and releases then do nothing until new callbacks are assigned.
        onDown = null;
        onUp = null;
    }
}
