/*
 * The editing stage of a SceneEditor found on the parent object. While entered, it routes screen
 * touches to camera panning and a double tap to a glide toward the player. It routes each part's
 * touches to dragging that part, and dropping a part on the recycle bin removes it. Every update
 * asks the editor to rebuild its map after parts move. The public button handlers open and close
 * the save, load and create panels and pass saving and loading to the editor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// 场景编辑器,ex
/// </summary>
public class SceneEditStageEx : StageManager.Stage
{
    public GameObject saveUI;
    public GameObject loadUI;
    public GameObject createUI;
    public Dropdown sceneDataListUI;
    public InputField sceneNameInputUI;
    public Image recycleBinButtonUI;

    private SceneEditor m_sceneEditor;

    //零件缓存
    private bool m_isPartTouched;
    private Vector2 m_partTouchOffset;
    //是否进入了垃圾桶范围
    private bool m_isRecycleBinEntered;

    //场景触碰缓存
    private bool m_isScreenTouched;
    private Vector3 m_screenTouchDownPos;
    private float m_lastTouchTime;
    
    
    protected override bool _onInit()
    {
        // The editor must be a component of the parent; without it, init fails.
        m_sceneEditor = transform.parent.GetComponent<SceneEditor>();
        if(m_sceneEditor == null)
        {
            Debug.LogError("Not found SceneEditor! :in " + sName);
            return false;
        }

        // Needs the editor to have created pathsViewer already, which the editor's own _onInit
        // does; the path view starts hidden.
        m_sceneEditor.pathsViewer.gameObject.SetActive(false);

        return true;
    }
    protected override void _onRelease()
    {
        
    }
    protected override void _onEnter()
    {
        m_lastTouchTime = 0;
        // The same four delegates are passed to releaseScreenTouchEvent in _onLeave, and the two
        // lists must match.
        m_sceneEditor.touchEventManager.registerScreenTouchEvent(
            _onScreenTouchDown,
            _onScreenTouchUp,
            _onScreenTouchDrag,
            _onScreenDoubleTouched
            );
        // Only the parts present now get handlers; a part added later is not registered until the
        // stage is entered again.
        foreach (var item in m_sceneEditor.parts)
        {
            item.registerTouchEventDown(_onPartTouchDown);
            item.registerTouchEventUp(_onPartTouchUp);
            item.registerTouchEventDrag(_onPartTouchDrag);
        }
    }
    protected override void _onLeave()
    {
        m_sceneEditor.touchEventManager.releaseScreenTouchEvent(
            _onScreenTouchDown,
            _onScreenTouchUp,
            _onScreenTouchDrag,
            _onScreenDoubleTouched
            );
        foreach (var item in m_sceneEditor.parts)
        {
            item.releaseTouchEventDown(_onPartTouchDown);
            item.releaseTouchEventUp(_onPartTouchUp);
            item.releaseTouchEventDrag(_onPartTouchDrag);
        }

        m_sceneEditor.pathsViewer.gameObject.SetActive(false);

    }
    protected override void _onUpdate(float deltaTime)
    {
        // Compares part positions every frame so the map follows dragged roads, stairs and doors.
        m_sceneEditor.updateMapData();
    }
    protected override void _onPause()
    {

    }
    protected override void _onResume()
    {

    }
    protected override void _onQuit()
    {

    }
    /// <summary>
    /// 详细显示按下事件
    /// </summary>
    /// <param name="btn">按钮的引用</param>
    public void onShowPathButtonClicked(Button btn)
    {
        // The button shows red while the path view is hidden and white while it is shown.
        if(m_sceneEditor.pathsViewer.isActiveAndEnabled)
        {
            btn.image.color = Color.red;
            m_sceneEditor.pathsViewer.gameObject.SetActive(false);
        }
        else
        {
            btn.image.color = Color.white;
            m_sceneEditor.pathsViewer.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// 测试按钮响应
    /// </summary>
    public void onTestButtonClicked()
    {
        m_sceneEditor.changeStage("SceneTestStage");
    }
    /// <summary>
    /// 保存按钮点击响应
    /// </summary>
    public void onSaveButtonClicked()
    {
        saveUI.transform.parent.SetSiblingIndex(-1);
        // The input field is filled with the current scene name so it can be kept or changed.
        saveUI.SetActive(true);
        //同步显示界面名称
        sceneNameInputUI.text = m_sceneEditor.sceneName;
    }
    /// <summary>
    /// 保存界面返回按钮响应
    /// </summary>
    public void onSaveBackButtonClicked()
    {
        saveUI.transform.parent.SetSiblingIndex(1);
        saveUI.SetActive(false);
        // Backing out drops any typed name; the editor's sceneName stays as it was.
        sceneNameInputUI.text = string.Empty;
    }
    /// <summary>
    /// 保存完成确认按钮响应
    /// </summary>
    public void onSaveOkButtonClicked()
    {
        saveUI.transform.parent.SetSiblingIndex(1);
        // The name must be set before saveData, which names the saved copy after sceneName.
        m_sceneEditor.sceneName = sceneNameInputUI.text;
        m_sceneEditor.saveData(DataPathManager.sceneData);
        saveUI.SetActive(false);
    }
    /// <summary>
    /// 读取按钮响应
    /// </summary>
    public void onLoadButtonClicked()
    {
        loadUI.transform.parent.SetSiblingIndex(-1);
        //清除列表
        sceneDataListUI.ClearOptions();
        //显示界面
        loadUI.SetActive(true);
        //读取文件
        DirectoryInfo tempInfo = new DirectoryInfo(DataPathManager.sceneData);
        //获取文件名列表
        List<string> temps = new List<string>();
        //展示文件名，特殊处理如去除地址差异等
        foreach (FileInfo item in tempInfo.GetFiles())
        {
            // Only .scene files are listed, and they are shown without the extension; loadData
            // adds it back.
            if (item.Extension == ".scene")
            {
                // Cuts at the last dot, so level.one.scene gives level.one.
                string str = item.Name.Substring(0, item.Name.LastIndexOf('.'));

                temps.Add(str);
            }
        }
        //保证有场景
        if (temps.Count > 0)
        {
            //添加列表
            sceneDataListUI.AddOptions(temps);
        }
    }
    /// <summary>
    /// 读取界面返回按钮响应
    /// </summary>
    public void onLoadBackButtonClicked()
    {
        loadUI.transform.parent.SetSiblingIndex(1);
        loadUI.SetActive(false);
    }
    /// <summary>
    /// 读取界面确认按钮响应
    /// </summary>
    public void onLoadOkButtonClicked()
    {
        // An empty list has nothing to load.
        if (sceneDataListUI.options.Count == 0)
        {
            return;
        }
        // Handlers are released from the old parts before those parts are destroyed and registered
        // on the new parts after loading. Without this pair, the old parts would keep their
        // callbacks and the new ones would get none.
        _onLeave();
        //清除之前的数据
        m_sceneEditor.clearData();
        //读取数据
        m_sceneEditor.loadData(DataPathManager.sceneData, sceneDataListUI.options[sceneDataListUI.value].text);
        loadUI.transform.parent.SetSiblingIndex(1);
        loadUI.SetActive(false);

        _onEnter();
    }
    /// <summary>
    /// 创建按钮响应
    /// </summary>
    public void onCreateButtonClicked()
    {
        createUI.transform.SetSiblingIndex(-1);
        createUI.SetActive(true);
    }
    /// <summary>
    /// 创建关闭按钮响应
    /// </summary>
    public void onCreateCloseButtonClicked()
    {
        createUI.transform.SetSiblingIndex(1);
        createUI.SetActive(false);
    }
    /// <summary>
    /// 鼠标移动到垃圾桶图标范围后响应
    /// </summary>
    public void onRecycleBinEnter()
    {
        recycleBinButtonUI.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
        // Read when a part is dropped; the scale change only shows the hover.
        m_isRecycleBinEntered = true;
    }
    /// <summary>
    /// 鼠标移出垃圾桶图标范围后响应
    /// </summary>
    public void onRecycleBinExit()
    {
        recycleBinButtonUI.transform.localScale = new Vector3(1f, 1f, 1f);
        m_isRecycleBinEntered = false;
    }
    /// <summary>
    /// 屏幕触碰滑动响应
    /// </summary>
    /// <param name="touchPos"></param>
    private void _onScreenTouchDrag(Vector3 touchPos)
    {

        // The offset is measured from the down point rather than the last drag event and moves the
        // camera the opposite way; revisePosWithCamera then keeps the camera inside the scene.
        Vector3 tempOffsetPos = touchPos - m_screenTouchDownPos;
        Vector3 tempCameraPos = Camera.main.transform.position;
        tempCameraPos.x -= tempOffsetPos.x;
        tempCameraPos.y -= tempOffsetPos.y;
        //摄像机位移
        Camera.main.transform.position = m_sceneEditor.revisePosWithCamera(tempCameraPos);
    }
    /// <summary>
    /// 屏幕触碰拿下响应
    /// </summary>
    /// <param name="touchPos"></param>
    private void _onScreenTouchDown(Vector3 touchPos)
    {
        m_screenTouchDownPos = touchPos;
    }
    /// <summary>
    /// 屏幕触碰放开响应
    /// </summary>
    /// <param name="touchPos"></param>
    private void _onScreenTouchUp(Vector3 touchPos)
    {

    }
    /// <summary>
    /// 屏幕双击响应
    /// </summary>
    /// <param name="touchPos"></param>
    private void _onScreenDoubleTouched(Vector3 touchPos)
    {
        // Glides over 0.2 to the player's position, clamped to the scene.
        m_sceneEditor.moveCamera(m_sceneEditor.revisePosWithCamera(m_sceneEditor.player.transform.position), 0.2f);
    }
    /// <summary>
    /// 零件的按下事件
    /// </summary>
    /// <param name="part"></param>
    /// <param name="touchPos"></param>
    private void _onPartTouchDown(Part part, Vector3 touchPos)
    {
        m_isPartTouched = true;
        // Keeping the part's offset from the touch stops it jumping onto the touch point when
        // dragging starts.
        m_partTouchOffset = part.transform.position - touchPos;
    }
    /// <summary>
    /// 零件的放开事件
    /// </summary>
    /// <param name="part"></param>
    /// <param name="touchPos"></param>
    private void _onPartTouchUp(Part part, Vector3 touchPos)
    {
        m_partTouchOffset = Vector2.zero;
        m_isPartTouched = false;

        //滑进垃圾桶
        if (m_isRecycleBinEntered)
        {
            //垃圾桶不能回收角色
            if (part.type != Part.Type.CHARACTER)
            {
                //先断开事件的注册，不然销毁对象会出错
                part.releaseTouchEventDown(_onPartTouchDown);
                part.releaseTouchEventUp(_onPartTouchUp);
                part.releaseTouchEventDrag(_onPartTouchDrag);
                // Removal also marks the map dirty, so the next update rebuilds it.
                m_sceneEditor.removePart(part);
            }
        }
    }
    /// <summary>
    /// 零件的拖动事件
    /// </summary>
    /// <param name="part"></param>
    /// <param name="touchPos"></param>
    private void _onPartTouchDrag(Part part, Vector3 touchPos)
    {
        // If this part is a road, stair or door, the next updateMapData rebuilds the map around
        // its new position.
        part.transform.position = touchPos + (Vector3)m_partTouchOffset;
    }
}
