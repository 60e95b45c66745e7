using UnityEngine;

/// <summary>
/// 场景编辑器
/// </summary>
public class SceneEditor : StageManager
{
    private static SceneEditor m_instance;

    private Vector2 m_camSize;
    private Player m_player;
    private GameSceneManager m_sceneManager;

    public override string sName
    {
        get {  return "SceneEditor"; }
    }
    public Player player
    {
        get{ return m_player; }
    }
    public Vector2 camSize
    {
        get
        {
            return m_camSize;
        }
    }
    public GameSceneManager sceneManager
    {
        get { return m_sceneManager; }
    }
    public static SceneEditor instance
    {
        get
        {
            return m_instance;
        }
    }

    private void Awake()
    {
        // The static instance is set in Awake so that other objects can reach it before init runs
        // in Start.
        m_instance = this;
    }
    private void Start()
    {
        init();
    }
    private void Update()
    {
        update(Time.deltaTime);
    }

    protected override bool _onInit()
    {
        // Paths and the part list must exist before the scene data below loads parts.
        DataPathManager.init();
        PrefabFactory.instance.load();
        

        m_player = GetComponentInChildren<Player>();
        if (m_player == null)
        {
            Debug.LogError("Not found player!!!");
            return false;
        }

        {
            m_camSize = new Vector2();
            var tempCam = Camera.main;
            Vector2 tempPos = new Vector2();
            tempPos.x = Screen.width;
            tempPos.y = Screen.height;

            // This holds the world position of the top-right screen corner, not a width and
            // height, so it depends on the camera's position at init.
            m_camSize = tempCam.ScreenToWorldPoint(tempPos);
        }
        
        m_sceneManager = GetComponentInChildren<GameSceneManager>();
        if (m_sceneManager == null)
        {
            Debug.LogError("Not found GameSceneManager!!!");
            return false;
        }
        // Needs m_sceneManager found first, and initialisation fails if it is missing.
        m_sceneManager.loadUnityEditorData();

        return true;
    }
    protected override void _onRelease()
    {
        
    }
    protected override void _onUpdate(float deltaTime)
    {
        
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
}
