/*
 * Turns primary-button mouse or touch input into press, drag, release and double-tap
 * notifications. Each frame, update either follows an ongoing press or looks for a new one. A new
 * press goes either to the Part under the pointer on the highest sorting layer or to the screen
 * handlers added through registerScreenTouchEvent. That target is kept in m_currentPart for the
 * whole press, so every drag and the release go where the press started.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 触摸事件管理器
/// </summary>
public class TouchEventManager : MonoBehaviour
{
    /// <summary>
    /// 屏幕触摸按下事件委托
    /// </summary>
    public delegate void onScreenTouchDownDelegate(Vector3 touchPos);
    /// <summary>
    /// 屏幕触摸抬起事件委托
    /// </summary>
    public delegate void onScreenTouchUpDelegate(Vector3 touchPos);
    /// <summary>
    /// 屏幕触摸拖动事件委托
    /// </summary>
    public delegate void onScreenTouchDragDelegate(Vector3 touchPos);
    /// <summary>
    /// 屏幕触摸双击事件委托
    /// </summary>
    public delegate void onScreenDoubleTouchedDelegate(Vector3 touchPos);

    #region ==============================( 事件 )==============================
    /// <summary>
    /// 触发屏幕触摸按下事件
    /// </summary>
    private event onScreenTouchDownDelegate _onScreenTouchDownEvent;
    /// <summary>
    /// 触发屏幕触摸抬起事件
    /// </summary>
    private event onScreenTouchUpDelegate _onScreenTouchUpEvent;
    /// <summary>
    /// 触发屏幕触摸拖动事件
    /// </summary>
    private event onScreenTouchDragDelegate _onScreenTouchDragEvent;
    /// <summary>
    /// 触发屏幕触摸双击事件
    /// </summary>
    private event onScreenDoubleTouchedDelegate _onScreenDoubleTouchedEvent;
    #endregion

    /// <summary>
    /// 注册屏幕触摸事件
    /// </summary>
    public void registerScreenTouchEvent(onScreenTouchDownDelegate touchDown,
        onScreenTouchUpDelegate touchUp, onScreenTouchDragDelegate touchDrag, onScreenDoubleTouchedDelegate doubleTouch)
    {
        // Delegates combine, so registering the same handler twice makes it fire twice, and a null
        // argument leaves that event unchanged.
        _onScreenTouchDownEvent += touchDown;
        _onScreenTouchUpEvent += touchUp;
        _onScreenTouchDragEvent += touchDrag;
        _onScreenDoubleTouchedEvent += doubleTouch;
    }

    /// <summary>
    /// 释放屏幕触摸事件
    /// </summary>
    public void releaseScreenTouchEvent(onScreenTouchDownDelegate touchDown,
        onScreenTouchUpDelegate touchUp, onScreenTouchDragDelegate touchDrag, onScreenDoubleTouchedDelegate doubleTouch)
    {
        // Each removal takes off one matching registration; removing a handler that was never
        // added does nothing.
        _onScreenTouchDownEvent -= touchDown;
        _onScreenTouchUpEvent -= touchUp;
        _onScreenTouchDragEvent -= touchDrag;
        _onScreenDoubleTouchedEvent -= doubleTouch;
    }

    /// <summary>
    /// 触摸模式枚举
    /// </summary>
    public enum ScreenTouchMode
    {
        /// <summary>
        /// FirstPriority always sends presses to the screen handlers, LastPriority always raycasts
        /// for a Part, and LeftCtrl_TwoFingers sends presses to the screen only while Left Control
        /// is held.
        /// </summary>
        FirstPriority = 0,                      // 屏幕优先模式
        LastPriority = 1,                       // 物体优先模式
        LeftCtrl_TwoFingers = 2,                // 按键+双指模式
    }

    // 屏幕触摸模式
    public ScreenTouchMode screenTouchMode = ScreenTouchMode.LeftCtrl_TwoFingers;
    // 双击时间间隔
    public float doubleTouchTime = 0.25f;

    // 是否按下标志
    private bool m_isMouseDown = false;

    // 记录当前点击的对象
    private Part m_currentPart;
    // 记录上次点击时间
    private float m_lastTouchTime = 0;

    /// <summary>
    /// 触摸事件更新
    /// </summary>
    public void update()
    {
        // 如果有按下操作
        if (m_isMouseDown)
        {
            // 如果监测到松开
            if (_isTouchUp())
            {
                // 如果没选取到Part
                if (m_currentPart == null)
                {
                    // 调用屏幕抬起事件
                    if (_onScreenTouchUpEvent != null)
                        _onScreenTouchUpEvent(_touchPos);
                }
                else
                {
                    // 调用Part的抬起事件
                    m_currentPart.onMouseUp(_touchPos);
                    // Clearing here matters for double taps: that path skips _isPartTouched, so
                    // its drag and release frames go to the screen handlers only because the part
                    // was left null here.
                    m_currentPart = null;
                }
                m_isMouseDown = false;
            }
            else
            {
                // 如果没选取到Part
                if (m_currentPart == null)
                {
                    // 调用屏幕拖动事件
                    if (_onScreenTouchDragEvent != null)
                        _onScreenTouchDragEvent(_touchPos);
                }
                else
                {
                    // 调用Part的拉拽事件
                    m_currentPart.onMouseDrag(_touchPos);
                }
            }
        }
        // 如果有检测到按下操作
        else if (_isTouchDown())
        {
            // Setting this before the double-tap test keeps the frames after a double tap tracked.
            // With doubleTouchTime 0.25, presses at 10.00 s and 10.20 s form a double tap,
            // measured press to press. The stored time is then cleared, so a third press at 10.40
            // s counts as a single press. Without a double-tap subscriber, every press is a single
            // press.
            m_isMouseDown = true;

            // 判断双击事件
            if (m_lastTouchTime != 0 && Time.realtimeSinceStartup - m_lastTouchTime <= doubleTouchTime && _onScreenDoubleTouchedEvent != null)
            {
                // 調用屏幕双击事件
                _onScreenDoubleTouchedEvent(_touchPos);
                // 清空时间
                m_lastTouchTime = 0;
                // A double tap ends here: no Part is looked up and no screen down event fires.
                return;
            }
            else
            {
                // 记录时间
                m_lastTouchTime = Time.realtimeSinceStartup;
            }

            // 判断按下的位置 ( 在场景物体上 或 在屏幕上 )
            int ret = _isPartTouched(ref m_currentPart);
            // Result 2 is a Part and 1 is the screen. Result 0 means the raycast found no Part
            // with a SpriteRenderer; that cancels the press, so no drag or release follows, though
            // its time still counts toward a double tap.
            switch (ret)
            {
                case 2:     // 场景物体
                    {
                        // 调用Part的按下事件
                        m_currentPart.onMouseDown(_touchPos);
                    }
                    break;
                case 1:     // 屏幕
                    {
                        if (_onScreenTouchDownEvent != null)
                            _onScreenTouchDownEvent(_touchPos);
                    }
                    break;
                default:
                    {
                        m_isMouseDown = false;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// 触摸事件管理器更新
    /// </summary>
    private void Update()
    {
        update();
    }

    /// <summary>
    /// 触摸是否按下
    /// </summary>
    private bool _isTouchDown()
    {
        // Presses over a UI element are ignored; the check uses the first touch's fingerId when
        // touches exist and -1, the mouse pointer, otherwise.
        if (Input.GetMouseButtonDown(0))
        {
            if (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject(Input.touchCount > 0 ? Input.GetTouch(0).fingerId : -1))
                return true;
        }
        return false;
    }

    /// <summary>
    /// 触摸是否抬起
    /// </summary>
    private bool _isTouchUp()
    {
        // Release is not filtered by UI, so a press that ends over UI still ends normally.
        if (Input.GetMouseButtonUp(0))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 是否选取到Part
    /// </summary>
    private int _isPartTouched(ref Part part)
    {
        // Reset first so that a screen result or a miss always leaves part null.
        part = null;

        // 永远的屏幕优先
        if (screenTouchMode == ScreenTouchMode.FirstPriority)
            return 1;
        // 按键+双指
        else if (screenTouchMode == ScreenTouchMode.LeftCtrl_TwoFingers)
        {
            if (Input.GetKey(KeyCode.LeftControl))
                return 1;
        }

        //physically launching the Raycast
        Ray checkTouch = Camera.main.ScreenPointToRay(Input.mousePosition);
        //saving the info into an array
        RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(checkTouch, Mathf.Infinity);

        // Among the overlapping parts, the one on the highest sorting layer in render order wins.
        // A part with no SpriteRenderer can never be picked.
        int maxLayerValue = int.MinValue;
        // The strict greater-than keeps the earliest hit among parts on the same sorting layer,
        // and sortingOrder is not compared. For example, if parts on layers with values 0 and 2
        // overlap, the layer-2 part is picked.
        foreach (var hit in hits)
        {
            var p = hit.transform.GetComponent<Part>();
            if (p == null)
                continue;

            var sp = hit.transform.GetComponent<SpriteRenderer>();
            if (sp != null)
            {
                int layerValue = SortingLayer.GetLayerValueFromID(sp.sortingLayerID);
                if (layerValue > maxLayerValue)
                {
                    maxLayerValue = layerValue;
                    part = p;
                }
            }
        }
        return part == null ? 0 : 2;
    }


    /// <summary>
    /// 获取触摸的WorldPosition
    /// </summary>
    private Vector3 _touchPos
    {
        get
        {
            // z is zeroed so handlers get a point on the z = 0 plane.
            var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            return pos;
        }
    }
}
