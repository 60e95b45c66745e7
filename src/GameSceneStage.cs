/*
 * Drives the in-game screen as a Unity stage: each update advances the world, turns a click or
 * touch outside the UI into a player move, keeps the camera inside the current scene, and redraws
 * the action, buff, curtain and attribute panels. It listens to the player's action controller, to
 * player events registered in _onEnter and released in _onLeave, and to the scene manager's change
 * events. A scene change is a chain: the leave-scene callback stores the target and fades the
 * curtain in while the UI and controller are locked and game time runs faster. Once the
 * accumulated game time passes the change cost, the scene switches, the time rate returns to 1,
 * and the curtain fades out; only the end of that fade unlocks the controls. Game data is saved
 * after moves, after each action callback, from the save button and on quit, and a text console
 * applies debug commands.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Convert = System.Convert;

public class GameSceneStage : StageManager.Stage
{

    /// <summary>
    /// Cached in _onInit from the singletons and used for the rest of the stage's life.
    /// </summary>
    private MainGame m_mainGame;
    private GameWorldManager m_world;

    // 玩家 及 对象
    private Player m_player;

    // 场景管理器
    private GameSceneManager m_sceneManager;
    // 人物管理器
    private GameCharacterManager m_characterManager;

    // 幕布动画时间
    public float curtainTime;
    // 场景切换时间
    public float changeSceneTime = 1.0f;
    // 选项按钮字体大小
    public int fontSize_act = 24;
    public int fontSize_actClass = 28;
    public int fontSize_buff = 24;

    // 选项按钮选中时颜色
    public Color color_actClassSelected;
    /// <summary>
    /// Read from the action-class button prefab's Image in _onInit, then written back onto a class
    /// button when another class gets selected.
    /// </summary>
    private Color color_actClassNormal;

    // 启动剧情语句表
    private List<string> m_startupTextList = new List<string>();

    // 进度条最大长度
    private float m_uiActTimerMaxWidth;
    /// <summary>
    /// Reused vector: y keeps the bar parent's height, and only x is rewritten when the timer bar
    /// shrinks or resets.
    /// </summary>
    private Vector2 m_uiActTimerSize;

    // 幕布 关闭／打开剩余时间
    private float m_closeCurtainTimer;
    /// <summary>
    /// Both curtain timers count down in _updateCurtain. The open timer is checked first, so a
    /// close started while an open is still running waits until the open finishes.
    /// </summary>
    private float m_openCurtainTimer;

    // 切换场景用剩余时间
    private float m_changeSceneTimer;
    // 切换场景后行动列表界面需要更新
    private bool m_needUpdateChangeSceneAct;

    // 下一个场景
    private GameScene m_nextGameScene;

    // 动作界面上锁
    private bool m_actUIlocked;
    // 是否已经读取过存档数据
    private bool m_isLoadPlayerData;

    // 角色面板临时数据
    private bool ConstitutionFlashState = false;
    /// <summary>
    /// Flash flags and timers per attribute bar. A flag set by a change callback makes
    /// _updateCharacterAttributeUI pulse that bar's alpha until its timer runs out.
    /// </summary>
    private bool WisdomFlashState = false;
    private bool CharismaFlashState = false;
    private float ConstitutionFlashTime = 1.0f;
    private float WisdomFlashTime = 1.0f;
    private float CharismaFlashTime = 1.0f;
    /// <summary>
    /// Current per-frame alpha step for each bar. It starts positive (+0.03) and flips sign at the
    /// alpha bounds in _updateCharacterAttributeUI.
    /// </summary>
    private float ConstitutionFlashValue = Mathf.Abs(FlashChangeValue);
    private float WisdomFlashValue = Mathf.Abs(FlashChangeValue);
    private float CharismaFlashValue = Mathf.Abs(FlashChangeValue);

    // 动作列表按钮
    private Dictionary<Part, Button> m_uiActClassBtns = new Dictionary<Part, Button>();

    // 需要更新增益状态
    private bool m_needUpdateBuffUI;

    // 控制台输入框
    public InputField uiCommand;

    // 增益列表的按钮
    public Button uiObjBuffBtn;
    // 动作列表的按钮
    public Button uiObjActBtn;
    // 动作类型的按钮
    public Button uiObjActClassBtn;

    // 场景幕布图像
    public Image uiSceneCurtain;

    /// <summary>
    /// Part whose action buttons are shown; null when no class is selected. It is also used as a
    /// key into m_uiActClassBtns.
    /// </summary>
    private Part m_currentActClass;
    public RectTransform uiActBtnGroup;
    public RectTransform uiActClassBtnGroup;
    public Scrollbar uiActScrollBar;
    public Text uiCurrentActText;
    public Text uiNextActText;
    public Image uiActTimerBar;

    /// <summary>
    /// Buff tip panel, shown while a buff button is held down and hidden on release or when that
    /// button is destroyed.
    /// </summary>
    public GameObject uiBuffTips;   // 增益文字

    private GridLayoutGroup m_uiActBtnGrid;
    private GridLayoutGroup m_uiActClassBtnGrid;
    /// <summary>
    /// RectTransform of the progress bar; its sizeDelta.x is set to a fraction of
    /// m_uiActTimerMaxWidth.
    /// </summary>
    private RectTransform m_uiActTimerBarRTF;

    public RectTransform uiBuffBtnGroup;
    private GridLayoutGroup m_uiBuffBtnGrid;
    /// <summary>
    /// Buff button that is currently held, or null. While it is set, presses on other buff buttons
    /// are ignored, so only one tip shows at a time.
    /// </summary>
    private Button m_uiCurrentBuffBtn;

    public Image uiFace;
    public Text uiAge;
    public Text uiSeason;
    public Text uiTime;
    public Text uiMoney;
    public Text uiBuffName;
    public Text uiBuffDesc;
    public Image uiBuffTip;	//tip地点
    /// <summary>
    /// Base height of the tip panel, taken in _onInit; the panel grows above it only when the name
    /// and description need more room.
    /// </summary>
    private float m_buffTipHeight;

    // 角色情况的滑条
    // 生存
    public Slider uiSurvival;
    // 快乐
    public Slider uiHappiness;
    // 体力
    public Slider uiConstitution;
    // 智力
    public Slider uiWisdom;
    // 魅力
    public Slider uiCharisma;
    // 生存滑条的填充色
    public Image uiSurvivalFillBar;
    // 快乐滑条的填充色
    public Image uiHappinessFillBar;
    // 体力滑条的填充色
    public Image uiConstitutionFillBar;
    // 智力滑条的填充色
    public Image uiWisdomFillBar;
    // 魅力滑条的填充色
    public Image uiCharismaFillBar;

    /// <summary>
    /// Alpha change per frame during a flash. Its absolute value, 0.03, is the fade-in step, and
    /// the negative value is the fade-out step.
    /// </summary>
    private const float FlashChangeValue = -0.03f;
	
    /// <summary>
    /// Caches managers, measures the progress bar's full width from its parent rect, and subscribes
    /// once to the action controller's start, end, supplement and interrupt events. The other
    /// player events are registered per visit in _onEnter instead.
    /// </summary>
    protected override bool _onInit()
    {
        m_mainGame = MainGame.instance;
        m_world = GameWorldManager.instance;

        m_sceneManager = m_world.sceneManager;
        m_characterManager = m_world.characterManager;

        m_uiActTimerBarRTF = uiActTimerBar.GetComponent<RectTransform>();
        // 进度条 参数
        m_uiActTimerSize = m_uiActTimerBarRTF.parent.GetComponent<RectTransform>().rect.size;
        // The bar is full when its width equals the parent's width, so later widths are this value
        // times a remaining fraction.
        m_uiActTimerMaxWidth = m_uiActTimerSize.x;

        m_player = m_world.player;
        // 动作控制器使用的回调 注册
        m_player.actController.registerActionStartEvent(_onPlayerActionStart);
        m_player.actController.registerActionEndedEvent(_onPlayerActionEnded);
        m_player.actController.registerActionSupplementEvent(_onPlayerActionSupplement);
        m_player.actController.registerActionInterruptedEvent(_onPlayerActionInterrupted);

        m_uiActBtnGrid = uiActBtnGroup.transform.GetComponent<GridLayoutGroup>();
        m_uiActClassBtnGrid = uiActClassBtnGroup.transform.GetComponent<GridLayoutGroup>();
        m_uiBuffBtnGrid = uiBuffBtnGroup.transform.GetComponent<GridLayoutGroup>();

        // The prefab colour is the unselected look that a class button returns to when it loses
        // selection.
        color_actClassNormal = uiObjActClassBtn.GetComponent<Image>().color;

        // buff提示框高度
        m_buffTipHeight = uiBuffTip.rectTransform.sizeDelta.y;
        return true;
    }

    protected override void _onRelease()
    {

    }

    /// <summary>
    /// Turns on characters and hooks scene and player callbacks. If scenes exist but none is
    /// current, it opens the default scene.
    /// </summary>
    protected override void _onEnter()
    {
        // 开启场景中的人物
        m_characterManager.setActive(true);

        // Registered before the initial changeScene below, so the callbacks are in place for that
        // first change.
        m_sceneManager.registerSceneEvent(_beforeSceneChange, _onSceneChanged);

        // 玩家回调函数
        m_player.registerMoveEvent(_onPlayerMoveStart, _onPlayerMoveEnded);
        m_player.registerBuffEvent(_onPlayerBuffUpdate);
        m_player.registerActionEvent(_onPlayerActListUpdate, _onPlayerActClassUpdate, _resetActionClassUI);
        m_player.registerPlayerInfoChangedEvent(_onPlayerConstitutionChanged, _onPlayerWisdomChanged, _onPlayerCharismaChanged);
        m_player.registerLeaveSceneEvent(_onPlayerChangeSceneStart);

        // 打开初始场景
        if (m_sceneManager.scenes.Count > 0)
        {
            // A scene kept from an earlier visit is not changed here. _onLeave resets the scene
            // manager, which brings the stage back to this branch on the next entry.
            if (m_sceneManager.currentScene == null)
            {
                m_sceneManager.changeScene(m_sceneManager.defaultScene);
            }
        }

        // 释放引用
        PrefabFactory.instance.releaseAssets();
    }

    /// <summary>
    /// Undoes _onEnter in reverse: it unhooks the callbacks, restores the player, deactivates
    /// characters, resets scenes, and clears the load flag so the next entry can consume a save
    /// again.
    /// </summary>
    protected override void _onLeave()
    {
        m_sceneManager.releaseSceneEvent(_beforeSceneChange, _onSceneChanged);

        // 还原玩家状态
        m_player.onLeaveGameSceneStage();

        // 注册回调 移除
        m_player.releaseMoveEvent(_onPlayerMoveStart, _onPlayerMoveEnded);
        m_player.releaseBuffEvent(_onPlayerBuffUpdate);
        m_player.releaseActionEvent(_onPlayerActListUpdate, _onPlayerActClassUpdate, _resetActionClassUI);
        m_player.releasePlayerInfoChangedEvent(_onPlayerConstitutionChanged, _onPlayerWisdomChanged, _onPlayerCharismaChanged);
        m_player.releaseLeaveSceneEvent(_onPlayerChangeSceneStart);

        // 关闭场景人物
        m_characterManager.setActive(false);

        // 重置场景
        m_sceneManager.reset();
        // Cleared here so _onSceneChanged skips repositioning once more after the next save load.
        m_isLoadPlayerData = false;
        // 停止音乐
        MainGame.instance.stopAudio();
    }

    /// <summary>
    /// Per-frame order matters. The world updates first, then input and camera, then the
    /// scene-change timer runs before the action UI reads its state, and the deferred buff rebuild
    /// comes last.
    /// </summary>
    protected override void _onUpdate(float deltaTime)
    {
        m_world.update(deltaTime);

        // Move input is taken only when a scene is loaded and no action is running. During a scene
        // change the controller is locked, and this gate relies only on currentAct.
        if (m_sceneManager.currentScene != null && m_player.actController.currentAct == null)
        {
            bool doMove = false;
            if (Input.GetMouseButtonDown(0))
            {
                doMove = true;
            }
            else if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
            {
                doMove = true;
            }

            if (doMove)
            {
                // 检测是否在游戏界面上(按钮也算)
                if (!EventSystem.current.IsPointerOverGameObject(Input.touchCount > 0 ? Input.GetTouch(0).fingerId : -1))
                {
                    // 玩家移动指令
                    m_player.actController.cancelNextAction();
                    // Any queued next action is dropped before the move, so a tap replaces the
                    // queue instead of adding to it.
                    m_player.move();
                    MainGame.instance.xml_saveGameData();
                }
            }

            // Control Camera
            Camera.main.transform.position = revisePosWithCamera(m_player.transform.position);
        }

        // Action Update
        m_player.updateActionList(m_sceneManager.currentScene);

        // Scene Curtain Update
        _updateCurtain(deltaTime);
        _updateChangeSceneAct();
        _updateActionClassUI();
        _updateActionUI();
        _updateBuffUI();

        // Updates only when the player's face sprite reference changes, and resizes the image to
        // the sprite's own rect.
        if (uiFace.sprite != m_player.faceSprite)
        {
            uiFace.sprite = m_player.faceSprite;
            uiFace.rectTransform.sizeDelta = m_player.faceSprite.rect.size;
        }
        // This second camera write runs every frame and comes after the one above, so the final
        // position for the frame follows a point 1.9 units above the player, clamped to the scene.
        Camera.main.transform.position = revisePosWithCamera(m_player.transform.position + new Vector3(0, 1.9f, 0));
        _updateCharacterAttributeUI();

        // Buff changes only set a flag, so several changes in one frame lead to a single rebuild
        // here.
        if (m_needUpdateBuffUI)
        {
            m_needUpdateBuffUI = false;
            _resetBuffUI();
        }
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

    // 玩家离开场景回调函数 没离开之前
    public void _onPlayerChangeSceneStart(Character player, GameScene gs)
    {
        // 设置时间
        m_changeSceneTimer = 0.0f;
        m_nextGameScene = gs;
        openCurtain();  // 打开 幕布
    }

    /// <summary>
    /// Called once the change cost has elapsed: restores normal time, switches scene (which runs
    /// _onSceneChanged), then starts the uncovering fade. Controls stay locked until that fade
    /// ends.
    /// </summary>
    private void _onPlayerChangeSceneEnd()
    {
        // 恢复游戏时间
        GameWorldManager.instance.system.rate_gameTime = 1.0f;
        // 切换场景
        m_sceneManager.changeScene(m_nextGameScene);
        m_nextGameScene = null;
        closeCurtain(); // 关闭 幕布
    }

    // 打开幕布 动画
    public void openCurtain()
    {
        // Starts the fade that takes the curtain to full alpha. The locks set here are lifted only
        // by _onCurtainClosed.
        m_openCurtainTimer = curtainTime;
        // 场景动画中锁住界面
        m_actUIlocked = true;
        // 锁住玩家动作控制器
        m_player.actController.locked = true;
        // Starts the game-time counter in _updateChangeSceneAct and switches the progress display
        // to the destination scene.
        m_needUpdateChangeSceneAct = true;

        // 加快游戏时间速度 (bug:会抛弃第一动画中途播放的游戏时间)
        GameWorldManager.instance.system.rate_gameTime =
            m_world.system.changeSceneCostTime /
            (changeSceneTime * m_world.system.ratio_gameTimeToReal);
    }

    // 关闭幕布 动画
    public void closeCurtain()
    {
        // Starts the fade back to zero alpha. If the open fade is still running, this one starts
        // after it ends.
        m_closeCurtainTimer = curtainTime;
    }

    // 打开幕布时 画面消失 回调函数
    private void _onCurtainOpened()
    {
    }

    // 打开幕布时 画面出现 回调函数
    private void _onCurtainClosed()
    {
        // 幕布动画播放完毕 解锁玩家动作控制器
        m_player.actController.locked = false;
        // 解锁界面
        m_actUIlocked = false;
    }

    // 玩家 开始移动
    private void _onPlayerMoveStart()
    {
    }

    // 玩家 停止移动
    private void _onPlayerMoveEnded()
    {
    }

    // 玩家 改变体力
    private void _onPlayerConstitutionChanged()
    {
        // Each constitution change restarts the 0.5 s flash, even while a flash is already
        // running. Wisdom and charisma below start a flash only when none is active.
        ConstitutionFlashState = true;
        ConstitutionFlashTime = 0.5f;
    }

    // 玩家 改变智力
    private void _onPlayerWisdomChanged()
    {
        if (!WisdomFlashState)
        {
            WisdomFlashState = true;
            WisdomFlashTime = 0.5f;
        }
    }

    // 玩家 改变魅力
    private void _onPlayerCharismaChanged()
    {
        if (!CharismaFlashState)
        {
            CharismaFlashState = true;
            CharismaFlashTime = 0.5f;
        }
    }

    // 属性条的闪烁
    private void FillBarFlash(Image Pic, float FlashValue)
    {
        // Adds FlashValue to the image's alpha and keeps RGB. There is no clamping here, and
        // _updateCharacterAttributeUI relies on alpha passing 1 to end a flash.
        Pic.color = new Color(Pic.color.r, Pic.color.g, Pic.color.b, Pic.color.a + FlashValue);
    }

    // 角色 动作开始
    private void _onPlayerActionStart(Action act)
    {
        // 动作之前需要暂停时间 吃饭或丢弃东西的话 不调整时间速度
        if (act.part == null || act.part is Goods)
        {
            GameWorldManager.instance.system.rate_gameTime = _getGameTimeRateWithAct(m_player.actController.currentActTime);
        }
        // 保存玩家数据
        MainGame.instance.xml_saveGameData();
    }

    //通知角色動作結束
    private void _onPlayerActionEnded(Action act)
    {
        // 动作结束 恢复时间速度
        if (act.part == null || act.part is Goods)
        {
            GameWorldManager.instance.system.rate_gameTime = 1.0f;
        }
        // 保存玩家数据
        MainGame.instance.xml_saveGameData();
    }
    
    // 角色 补充动作
    private void _onPlayerActionSupplement(Action act)
    {
        // Only Goods actions recompute the rate here; a null part does not, unlike in the start
        // callback.
        if (act.part is Goods)
        {
            GameWorldManager.instance.system.rate_gameTime = _getGameTimeRateWithAct(m_player.actController.currentActTime);
        }

        // 保存玩家数据
        MainGame.instance.xml_saveGameData();
    }

    // 角色 中断动作
    private void _onPlayerActionInterrupted(Action act, ActionController.InterruptType type)
    {
        // 动作结束 恢复时间速度
        if (act.part == null || act.part is Goods)
        {
            GameWorldManager.instance.system.rate_gameTime = 1.0f;
        }
        // 保存玩家数据
        MainGame.instance.xml_saveGameData();
    }

    // 重置增益UI
    private void _resetBuffUI()
    {
        // Destroy is deferred to the end of the frame, so childCount and the indices stay stable
        // while this loop runs.
        for (int i = 0; i < uiBuffBtnGroup.childCount; ++i)
        {
            GameObject btnGo = uiBuffBtnGroup.GetChild(i).gameObject;
            // If the held button is about to go, the tip is hidden and the hold is cleared;
            // otherwise the tip would stay open and later presses would be ignored.
            if (m_uiCurrentBuffBtn != null && m_uiCurrentBuffBtn.gameObject == btnGo)
            {
                m_uiCurrentBuffBtn = null;
                uiBuffTips.SetActive(false);
            }

            // Listeners are released before destroying each button so the delegates added below
            // are not left attached.
            EventTriggerListener.Get(btnGo).release();
            Destroy(btnGo);
        }

        foreach (List<Buff> buffLst in m_player.buffController.buffClassDict.Values)
        {
            foreach (Buff buff in buffLst)
            {
                // Only buffs whose Flag has mask 1 set get a button; others stay in the controller
                // without a UI entry.
                if (Func.IsSomeValueInMask(buff.data.Flag, 1))
                {
                    Button btn = Instantiate(uiObjBuffBtn);
                    btn.name = buff.data.Name;
                    btn.GetComponent<RectTransform>().SetParent(uiBuffBtnGroup, false);
                    Text uiText = btn.GetComponentInChildren<Text>();
                    uiText.fontSize = fontSize_buff;
                    uiText.text = btn.name;

                    // btn is declared inside the loop and C# foreach gives each iteration its own
                    // buff, so every delegate sees its own buff and button.
                    EventTriggerListener.Get(btn.gameObject).onDown += delegate () { _onBuffButtonDown(buff, btn); };
                    EventTriggerListener.Get(btn.gameObject).onUp += delegate () { _onBuffButtonUp(btn); };
                }
            }
        }
    }

    // 每帧更新增益UI
    private void _updateBuffUI()
    {
        // Buff buttons flow horizontally: the group's width follows the grid's minimum width plus
        // left padding, and the height delta is 0.
        uiBuffBtnGroup.sizeDelta = new Vector2(m_uiBuffBtnGrid.minWidth + m_uiBuffBtnGrid.padding.left, 0.0f);
    }

    // 重置动作种类UI
    private void _resetActionClassUI()
    {
        // Rebuilds the class buttons from actionDict's keys. It drops the selection and clears the
        // action list, because the previously selected part may no longer exist.
        _clearActionUI();

        m_currentActClass = null;
        foreach (Button classBtn in m_uiActClassBtns.Values)
        {
            Destroy(classBtn.gameObject);
        }
        m_uiActClassBtns.Clear();

        foreach (Part p in m_player.actionDict.Keys)
        {
            _addActClassBtn(p);
        }
    }

    // 添加一个动作种类
    private void _onActionClassUIUpdate(Part p, bool isAdd)
    {
        if (isAdd)
        {
            _addActClassBtn(p);
        }
        else
        {
            // 已经更新了m_player.actionDict数据
            if (m_currentActClass == p)
            {
                m_currentActClass = null;
                _clearActionUI();       // 将动作界面信息清空
            }

            // DestroyImmediate removes the button within this call rather than at the end of the
            // frame.
            DestroyImmediate(m_uiActClassBtns[p].gameObject);
            m_uiActClassBtns.Remove(p);
        }
    }

    // 每帧更新动作种类UI
    private void _updateActionClassUI()
    {
        // Class buttons stack vertically, so the group's height follows the grid's minimum height
        // plus top padding.
        uiActClassBtnGroup.sizeDelta = new Vector2(0.0f, m_uiActClassBtnGrid.minHeight + m_uiActClassBtnGrid.padding.top);
    }

    // 增加一个动作种类
    private void _addActClassBtn(Part p)
    {
        // The button name doubles as its label, so the label shows p.partName. The same part key
        // later indexes this button for selection colours.
        Button classBtn = Instantiate(uiObjActClassBtn);
        classBtn.name = p.partName;
        classBtn.GetComponent<RectTransform>().SetParent(uiActClassBtnGroup, false);
        Text uiText = classBtn.GetComponentInChildren<Text>();
        uiText.fontSize = fontSize_actClass;
        uiText.text = classBtn.name;

        EventTriggerListener.Get(classBtn.gameObject).onDown += delegate () { _onActionClassButtonDown(p); };

        m_uiActClassBtns[p] = classBtn;
    }

    // 清空动作包含的所有按钮
    private void _clearActionUI()
    {
        // Destroy is deferred, so iterating by index over childCount removes every child once.
        for (int i = 0; i < uiActBtnGroup.childCount; ++i)
        {
            Destroy(uiActBtnGroup.GetChild(i).gameObject);
        }
    }

    // 重置动作界面UI
    private void _resetActionUI(Part classPart)
    {
        _clearActionUI();

        foreach (int actId in m_player.actionDict[classPart].Keys)
        {
            Action act = m_player.actionDict[classPart][actId];
            Button btn = Instantiate(uiObjActBtn);
            btn.name = act.data.Name;
            btn.GetComponent<RectTransform>().SetParent(uiActBtnGroup, false);

            // 显示动作名称 和 消耗时间段
            string btnText = act.data.Name;
            // Gateway actions show the shared scene-change cost. Others show CostTime times 60
            // converted to text; for example, CostTime 90 gives 5400 seconds, shown as "01时 30分".
            btnText += "\n<color=red>" + _secondToDateText((act.part is Gateway) ? m_world.system.changeSceneCostTime : act.data.CostTime * 60) + "</color>";

            Text uiText = btn.GetComponentInChildren<Text>();
            uiText.fontSize = fontSize_act;
            uiText.text = btnText;
            // 按钮事件
            btn.onClick.AddListener(delegate { _onActionButtonClicked(act); });
        }

        uiActScrollBar.value = 1.0f;
        // The timer bar is drawn at full width after a class switch, and _updateActionUI redraws
        // it the next frame.
        m_uiActTimerSize.x = m_uiActTimerMaxWidth;
        m_uiActTimerBarRTF.sizeDelta = m_uiActTimerSize;
    }

    // 更新动作UI
    private void _updateActionUI()
    {
        // Update Act List
        uiActBtnGroup.sizeDelta = new Vector2(0.0f, m_uiActBtnGrid.minHeight + m_uiActBtnGrid.padding.top);

        // Update Current Act UI
        if (m_player.actController.currentAct != null)
        {
            uiActTimerBar.enabled = true;
            // Remaining game time of the running action: its total time minus the time elapsed so
            // far.
            float lastActTime = m_player.actController.currentActTime - m_player.actController.currentActTimer;
            uiCurrentActText.text = m_player.actController.currentAct.data.Name;

            uiCurrentActText.text += " [" + _secondToDateText(lastActTime) + "]";

            // The bar shrinks as the action progresses; for example, a currentActTimeRate of 0.25
            // leaves 75% of the full width.
            m_uiActTimerSize.x = m_uiActTimerMaxWidth * (1.0f - m_player.actController.currentActTimeRate);
            m_uiActTimerBarRTF.sizeDelta = m_uiActTimerSize;
        }
        else if (m_needUpdateChangeSceneAct)
        {
            uiActTimerBar.enabled = true;
            uiCurrentActText.text = m_nextGameScene.sceneName;
            uiCurrentActText.text += " [" + _secondToDateText(m_world.system.changeSceneCostTime - m_changeSceneTimer) + "]";

            // For example, with a cost of 1800 and 450 elapsed, the bar keeps 75% of its width and
            // the label shows the remaining 1350 seconds.
            m_uiActTimerSize.x = m_uiActTimerMaxWidth * (1.0f - m_changeSceneTimer / m_world.system.changeSceneCostTime);
            m_uiActTimerBarRTF.sizeDelta = m_uiActTimerSize;

        }
        else
        {
            uiCurrentActText.text = "--------";
            uiActTimerBar.enabled = false;
        }

        // Update Next Act UI
        if (m_player.actController.nextAct != null)
        {
            // A queued gateway is labelled with "去" before its name and shows the fixed
            // scene-change cost instead of nextActTime.
            if (m_player.actController.nextAct.part is Gateway)
            {
                uiNextActText.text = "去" + m_player.actController.nextAct.data.Name;
                uiNextActText.text += " [" + _secondToDateText(m_world.system.changeSceneCostTime) + "]";
            }
            else
            {
                uiNextActText.text = m_player.actController.nextAct.data.Name;
                uiNextActText.text += " [" + _secondToDateText(m_player.actController.nextActTime) + "]";
            }
        }
        else
        {
            uiNextActText.text = "--------";
        }
    }

    // 更新幕布所需资源
    private void _updateCurtain(float deltaTime)
    {
        // 动画开场
        if (m_openCurtainTimer > 0.0f)
        {
            m_openCurtainTimer -= deltaTime;

            Color color = uiSceneCurtain.color;
            // The timer is clamped to 0 so the branch stops on the next frame and the finished
            // callback runs only once.
            if (m_openCurtainTimer <= 0.0f)
            {
                m_openCurtainTimer = 0.0f;
                color.a = 1.0f;

                _onCurtainOpened();
            }
            else
            {
                color.a = Func.curve_fastSlow(1.0f - m_openCurtainTimer / curtainTime, 1.0f);
            }
            uiSceneCurtain.color = color;
        }
        // 动画收场
        else if (m_closeCurtainTimer > 0.0f)
        {
            m_closeCurtainTimer -= deltaTime;

            Color color = uiSceneCurtain.color;
            if (m_closeCurtainTimer <= 0.0f)
            {
                m_closeCurtainTimer = 0.0f;
                color.a = 0.0f;

                _onCurtainClosed();
            }
            else
            {
                color.a = Func.curve_slowFast(m_closeCurtainTimer / curtainTime, 1.0f);
            }
            uiSceneCurtain.color = color;
        }
    }

    // 更新跳转场景动作
    private void _updateChangeSceneAct()
    {
        if (!m_needUpdateChangeSceneAct)
        {
            return;
        }

        m_changeSceneTimer += m_world.gameDeltaTime;
        if (m_changeSceneTimer > m_world.system.changeSceneCostTime)
        {
            // The flag is cleared before the scene switch so this method and _updateActionUI stop
            // using m_nextGameScene right away.
            m_needUpdateChangeSceneAct = false;
            _onPlayerChangeSceneEnd();
        }
    }

    // 增益变化 标记需要更新增益UI
    private void _onPlayerBuffUpdate()
    {
        m_needUpdateBuffUI = true;
    }

    // 通知场景更改 周围内容即将销毁
    private void _beforeSceneChange()
    {
    }

    // 通知场景更改 场景更改完毕
    private void _onSceneChanged()
    {
        // 将角色移至 传送门
        if (m_sceneManager.currentScene.gateway != null)
        {
            if (m_mainGame.isLoadSaveData && !m_isLoadPlayerData)
            {
                m_isLoadPlayerData = true;
            }
            else
            {
                m_player.immediatelyMoveTo(m_sceneManager.currentScene);
            }
        }
        
        // 场景更改后 动作界面也要更改
        _onSceneChangedUpdate();
        // UI 增益集 也需要更新
        _onPlayerBuffUpdate();
    }

    private void _onSceneChangedUpdate()
    {

    }

    
    // 动作列表发生变化 再显示动作列表界面
    private void _onPlayerActListUpdate(Part p)
    {
        // Rebuilds the visible list only if the changed part is the selected class.
        if (m_currentActClass == p)
        {
            _resetActionUI(p);
        }

        // 下一个动作为空 或者 有变化
        if (m_player.actController.nextAct != null &&
            p == m_player.actController.nextAct.part)
        {
            // A queued action from the changed part is dropped if its ActionId is no longer
            // available in that part's actions.
            if (!m_player.actionDict[p].ContainsKey(m_player.actController.nextAct.data.ActionId))
            {
                m_player.actController.cancelNextAction();
            }
        }
    }

    // 动作种类发生变化 再显示动作种类界面
    private void _onPlayerActClassUpdate(Part p, bool isAdd)
    {
        _onActionClassUIUpdate(p, isAdd);
    }

    // 摄像机追踪玩家
    public Vector3 revisePosWithCamera(Vector3 p)
    {
        // Needs a current scene; a null scene would throw on cs.offset.
        GameScene cs = m_sceneManager.currentScene;
        float upY = cs.offset.y + cs.size.y * 0.5f;
        float downY = cs.offset.y - cs.size.y * 0.5f;
        float rightX = cs.offset.x + cs.size.x * 0.5f;
        float leftX = cs.offset.x - cs.size.x * 0.5f;

        Vector3 camPos = Camera.main.transform.position;
        camPos.x = p.x;
        camPos.y = p.y;

        // 出界判定
        if (camPos.x + m_mainGame.camSize.x > rightX)
        {
            camPos.x = rightX - m_mainGame.camSize.x;
        }
        if (camPos.x - m_mainGame.camSize.x < leftX)
        {
            camPos.x = leftX + m_mainGame.camSize.x;
        }
        if (camPos.y + m_mainGame.camSize.y > upY)
        {
            camPos.y = upY - m_mainGame.camSize.y;
        }
        if (camPos.y - m_mainGame.camSize.y < downY)
        {
            camPos.y = downY + m_mainGame.camSize.y;
        }

        return camPos;
    }

    // 根据动作时间 得到移动游戏时间的速度
    private float _getGameTimeRateWithAct(float actTime)
    {
        GameWorldManager.SystemConfig system = m_world.system;
        if (actTime <= system.act_minTimeRange)
        {
            return actTime / (system.act_minRealTime * m_world.system.ratio_gameTimeToReal);
        }
        else if (actTime >= system.act_maxTimeRange)
        {
            return actTime / (system.act_maxRealTime * m_world.system.ratio_gameTimeToReal);
        }
        else
        {
            float perc = (actTime - system.act_minTimeRange) / (system.act_maxTimeRange - system.act_minTimeRange);
            return actTime / ((perc * (system.act_maxRealTime - system.act_minRealTime) + system.act_minRealTime) * m_world.system.ratio_gameTimeToReal);
        }
    }

    // 时间转换为字符串
    private string _secondToDateText(float sec)
    {
        float minAmount = sec / 60.0f;
        int minute = 0,/*分*/hour = 0;//*时*/
        // The cast truncates before the modulo, so fractional minutes are dropped; for example,
        // 3700 seconds gives 61 minutes and a minute value of 1.
        minute = (int)minAmount % 60;

        string dateText = (minute < 10 ? "0" + minute : minute.ToString()) + "分";
        if (minAmount >= 60.0f)
        {
            float hourAmount = minAmount / 60.0f;
            hour = (int)hourAmount % 24;
            dateText = (hour < 10 ? "0" + hour : hour.ToString()) + "时 " + dateText;

            // 计算日期
            if (hourAmount >= 24.0f)
            {
                float dayAmount = hourAmount / 24.0f;
                // The day count modulo 4 is shown before 季, and whole groups of four days before
                // 年.
                dateText = ((int)(dayAmount % 4.0f)).ToString() + "季 " + dateText;
                if (dayAmount >= 4.0f)
                {
                    dateText = ((int)(dayAmount / 4)).ToString() + "年 " + dateText;
                }
            }
        }

        return dateText;
    }

    // 动作种类按钮 按下
    private void _onActionClassButtonDown(Part p)
    {
        if (m_actUIlocked)
        {
            return;
        }

        // 背景颜色改变
        if (m_currentActClass != null)
        {
            // Assumes the previous class still has a button. Removals clear m_currentActClass
            // before deleting the button, which keeps this lookup valid.
            m_uiActClassBtns[m_currentActClass].GetComponent<Image>().color = color_actClassNormal;
        }
        m_currentActClass = p;
        m_uiActClassBtns[p].GetComponent<Image>().color = color_actClassSelected;

        // 改变动作列表
        _resetActionUI(p);
    }

    // 动作按钮 按下
    private void _onActionButtonClicked(Action act)
    {
        if (m_actUIlocked)
        {
            return;
        }

        if (!m_player.pushAction(act))
        {
            Debug.Log("Action cant use");
        }
    }

    // 增益按钮按下
    private void _onBuffButtonDown(Buff buff, Button btn)
    {
        if (m_uiCurrentBuffBtn != null)
        {
            return;
        }

        // 增益注意面板
        // 打开 BuffTip
        uiBuffName.text = buff.data.Name;
        uiBuffDesc.text = buff.data.Desc;
        float nameHeight = uiBuffName.preferredHeight;
        float descHeight = uiBuffDesc.preferredHeight;
        // +2是为了让两行之间空隔大些、显示到中间的效果
        uiBuffDesc.rectTransform.sizeDelta = new Vector2(uiBuffDesc.rectTransform.sizeDelta.x, descHeight + 2);
        // The panel only grows past its designed height; shorter text keeps the base size.
        if (nameHeight + descHeight > m_buffTipHeight)
        {
            uiBuffTip.rectTransform.sizeDelta = new Vector2(uiBuffTip.rectTransform.sizeDelta.x, nameHeight + descHeight + 4);
        }
        else
        {
            uiBuffTip.rectTransform.sizeDelta = new Vector2(uiBuffTip.rectTransform.sizeDelta.x, m_buffTipHeight);
        }

        m_uiCurrentBuffBtn = btn;
        uiBuffTips.SetActive(true);
    }

    // 增益按钮取消 弹起
    private void _onBuffButtonUp(Button btn)
    {
        // 松开后(移动后也会自动取消)
        if (m_uiCurrentBuffBtn == btn)
        {
            m_uiCurrentBuffBtn = null;
            uiBuffTips.SetActive(false);  // 提示注意面
        }
    }

    //保存按钮
    public void onSaveButtonClicked()
    {
        // Saves before the stage change, as exit() does: _onLeave resets the scene (currentScene is
        // gone after it), and nothing else saves a console buff or the clock since the last action.
        m_mainGame.xml_saveGameData();
        m_mainGame.changeStage("GameStartupStage");
        Debug.Log("Save GameData Ok.");
    }

    //控制台命令
    public void onCommand()
    {
        // The field is cleared before parsing, so a command that throws still leaves the input
        // empty.
        string cmdLine = uiCommand.text;
        uiCommand.text = string.Empty;

        //解析指令 并执行
        string[] args = cmdLine.Split(new char[]{' '}, System.StringSplitOptions.RemoveEmptyEntries);
        if (args == null || args.Length == 0)
        {
            return;
        }

        switch (args[0])
        {
            case "buff":
                if (args.Length > 1)
                {
                    // "buff -c id" removes a buff class. "buff id [count]" adds, or removes when
                    // id is negative. Count defaults to 1, and Convert.ToInt32 throws
                    // FormatException on non-numeric text.
                    if (args[1] == "-c" && args.Length >= 3)
                        _removeBuffClass(Convert.ToInt32(args[2]));
                    else
                    {
                        int cnt = (args.Length >= 3 ? Convert.ToInt32(args[2]) : 1);
                        int buffId = Convert.ToInt32(args[1]);
                        _addBuff(buffId, cnt);
                    }
                }
                break;

            case "event":
                if (args.Length > 1)
                    _addEvent(Convert.ToInt32(args[1]));
                break;

            case "say":
                if (args.Length > 1)
                {
                    m_player.say(args[1], 9999);
                }
                break;
            case "think":
                if (args.Length > 1)
                {
                    m_player.think(args[1], 0.0f);
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
            case "speed":
                if (args.Length > 1)
                {
                    // Sets the time rate directly. Later action callbacks and scene changes
                    // overwrite it.
                    m_world.system.rate_gameTime = Convert.ToInt32(args[1]);
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
            case "year":
                if (args.Length > 1)
                {
                    // The clock commands write the world date fields directly without range
                    // checks. The season display in _updateCharacterAttributeUI only has text for
                    // 0 to 3.
                    m_world.worldData.year = Convert.ToInt32(args[1]);
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
            case "season":
                if (args.Length > 1)
                {
                    m_world.worldData.season = Convert.ToInt32(args[1]);
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
            case "day":
                if (args.Length > 1)
                {
                    m_world.worldData.day = Convert.ToInt32(args[1]);
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
            case "hour":
                if (args.Length > 1)
                {
                    m_world.worldData.hour = Convert.ToInt32(args[1]);
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
            case "minute":
                if (args.Length > 1)
                {
                    m_world.worldData.minute = Convert.ToInt32(args[1]);
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
            case "exit":
                m_mainGame.exit();
                break;
            case "scene":
                if (args.Length > 1)
                {
                    // Starts a regular scene change through the player, which runs
                    // _onPlayerChangeSceneStart, with the scene found by numeric id.
                    m_world.player.leaveScene(GameWorldManager.instance.sceneManager.findScene(Convert.ToInt32(args[1])));
                }
                else
                {
                    m_player.thinkEnd();
                }
                break;
        }
    }

    // 添加增益
    private void _addBuff(int buffId, int count)
    {
        if (buffId < 0)
        {
            m_player.removeBuff(-buffId, 999999,
                (count > 1 || count < 0) ? count : 1);
        }
        else
        {
            m_player.addBuff(buffId, count);
        }
    }
    // 移除增益组
    private void _removeBuffClass(int classId)
    {
        m_player.removeBuffsWithClass(classId, 999999, -1);
    }

    // 添加事件
    private void _addEvent(int eventId)
    {
        GameWorldManager.instance.eventManager.triggerEvent(eventId, m_player);
    }

    // 属性更新
    private void _updateCharacterAttributeUI()
    {
        /*体力闪烁*/
        if (ConstitutionFlashState && ConstitutionFlashTime >0)
        {
            ConstitutionFlashTime -= Time.deltaTime;//闪烁时间
            if (uiConstitutionFillBar.color.a <= 0.2)
            {
                ConstitutionFlashValue = Mathf.Abs(FlashChangeValue);
            }
            else if (uiConstitutionFillBar.color.a >= 1)
            {
                ConstitutionFlashValue = FlashChangeValue;
            }
            FillBarFlash(uiConstitutionFillBar, ConstitutionFlashValue);
        }
        else
        {
            // This branch also runs when idle. It keeps pushing alpha just above 1, so a new flash
            // always starts from an opaque bar.
            if (uiConstitutionFillBar.color.a <= 1)
            {
                FillBarFlash(uiConstitutionFillBar, Mathf.Abs(FlashChangeValue));
            }
            else
            {
                ConstitutionFlashState = false;
                ConstitutionFlashTime = 1.0f;
            }
        }
        /*智力闪烁*/
        if (WisdomFlashState && WisdomFlashTime > 0)
        {
            WisdomFlashTime -= Time.deltaTime;
            if (uiWisdomFillBar.color.a <= 0.2)
            {
                WisdomFlashValue = Mathf.Abs(FlashChangeValue);
            }
            else if (uiWisdomFillBar.color.a >= 1)
            {
                WisdomFlashValue = FlashChangeValue;
            }
            FillBarFlash(uiWisdomFillBar, WisdomFlashValue);
        }
        else
        {
            if (uiWisdomFillBar.color.a <= 1)
            {
                FillBarFlash(uiWisdomFillBar, Mathf.Abs(FlashChangeValue));
            }
            else
            {
                WisdomFlashState = false;
                WisdomFlashTime = 1.0f;
            }
        }
        /*魅力闪烁*/
        if (CharismaFlashState && CharismaFlashTime > 0)
        {
            CharismaFlashTime -= Time.deltaTime;
            if (uiCharismaFillBar.color.a <= 0.2)
            {
                CharismaFlashValue = Mathf.Abs(FlashChangeValue);
            }
            else if (uiCharismaFillBar.color.a >= 1)
            {
                CharismaFlashValue = FlashChangeValue;
            }
            FillBarFlash(uiCharismaFillBar, CharismaFlashValue);
        }
        else
        {
            if (uiCharismaFillBar.color.a <= 1)
            {
                FillBarFlash(uiCharismaFillBar, Mathf.Abs(FlashChangeValue));
            }
            else
            {
                CharismaFlashState = false;
                CharismaFlashTime = 1.0f;
            }
        }
        uiSurvival.value = m_player.info.Survival;
        // The survival bar's colour is replaced every frame with green at 3000 or more and red
        // below. This also sets its alpha to 1.
        if (m_player.info.Survival >= 3000f)
        {
            uiSurvivalFillBar.color = Color.green;
        }
        else
        {
            uiSurvivalFillBar.color = Color.red;
        }
        uiHappiness.value = m_player.info.Happiness;
        uiConstitution.value = m_player.info.Constitution;
        uiWisdom.value = m_player.info.Wisdom;
        uiCharisma.value = m_player.info.Charisma;
        uiAge.text = m_player.info.Age.ToString() + "岁";
        string hourText = " ", minuteText = " ";
        // Seasons outside 0 to 3 leave the previous text in place.
        switch (m_world.worldData.season)
        {
            case 0:
                uiSeason.text = "春";
                break;
            case 1:
                uiSeason.text = "夏";
                break;
            case 2:
                uiSeason.text = "秋";
                break;
            case 3:
                uiSeason.text = "冬";
                break;
        }
        // Hours and minutes are zero-padded to two digits, so 7 and 5 give "07:05".
        if (m_world.worldData.hour < 10)
        {
            hourText = "0" + m_world.worldData.hour.ToString();
        }
        else
        {
            hourText = m_world.worldData.hour.ToString();
        }
        if (m_world.worldData.minute < 10)
        {
            minuteText = "0" + m_world.worldData.minute.ToString();
        }
        else
        {
            minuteText = m_world.worldData.minute.ToString();
        }
        uiTime.text = hourText + ":" + minuteText;
        uiMoney.text = m_player.info.Money.ToString();
    }

    /// <summary>
    /// Unity calls this on application quit; saving here keeps progress made since the last action
    /// or move.
    /// </summary>
    private void OnApplicationQuit()
    {
        m_mainGame.xml_saveGameData();
    }

}
