using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 场景测试: the player walks the edited scene by tap (as in GameSceneMaker) and the camera
/// follows; the back button returns to the editing stage.
/// </summary>
public class SceneTestStage : StageManager.Stage
{
    private SceneEditor m_sceneEditor;
    private Player m_player;

    protected override bool _onInit()
    {
        m_sceneEditor = transform.parent.GetComponent<SceneEditor>();
        if (m_sceneEditor == null)
        {
            Debug.LogError("Not found SceneEditor! :in " + sName);
            return false;
        }
        // Only this stage drives the player, so it is set up here, as GameSceneMaker does.
        m_player = m_sceneEditor.player;
        m_player.init();
        return true;
    }
    protected override void _onRelease()
    {
    }
    protected override void _onEnter()
    {
    }
    protected override void _onLeave()
    {
        m_player.halt();
    }
    protected override void _onUpdate(float deltaTime)
    {
        m_player.update(deltaTime);

        // 点击场景 (not a button) 移动
        if (Input.GetMouseButtonDown(0) && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()))
        {
            m_player.move();
        }
        Camera.main.transform.position = m_sceneEditor.revisePosWithCamera(m_player.transform.position);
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
    /// 返回按钮响应
    /// </summary>
    public void onBackButtonClicked()
    {
        m_sceneEditor.changeStage("SceneEditStageEx");
    }
}
