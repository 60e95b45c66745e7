/*
 * Hosts the scene editor as a StageManager singleton. On init it finds the player and a
 * GameSceneManager among its children, measures the view and creates the path viewer. Its stages
 * then call in to load, save, clear and edit the single scene being worked on. Loading builds a
 * GameScene from the base prefab and a .scene file, saving writes out a copy, and updateMapData
 * rebuilds the map whenever a road, stair or door moves or a part is removed. The camera helpers
 * keep the view inside the scene and glide it to a target over time.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 场景编辑器
/// </summary>
public class SceneEditor : StageManager
{
    /// <summary>
    /// Set in Awake and null before then.
    /// </summary>
    private static SceneEditor m_instance;

    private Vector2 m_camSize;
    private Player m_player;
    private GameSceneManager m_sceneManager;
    private PathsViewer m_pathsViewer;
    private TouchEventManager m_touchEventManager;

    // 正在编辑的场景 (built from a .scene file by loadData)
    private GameScene m_scene;
    private string m_sceneName = string.Empty;
    // 地图零件上次的位置, 移动后地图重建
    private Dictionary<Part, Vector3> m_mapPartPos = new Dictionary<Part, Vector3>();
    /// <summary>
    /// Set by removePart and by moved parts, and cleared once updateMapData rebuilds the map.
    /// </summary>
    private bool m_mapDirty;

    private string m_basePath = "Prefabs/Scenes/";
    private string m_pathsViewerPath = "Prefabs/Tools/PathsViewer";

    /// <summary>
    /// A glide is running while m_camMoveTotalTime is above 0; it goes from m_camOldPos to
    /// m_camMoveDest, and m_camMoveTimer holds the time spent so far.
    /// </summary>
    private float m_camMoveTimer;
    private float m_camMoveTotalTime;
    private Vector3 m_camMoveDest;
    private Vector3 m_camOldPos;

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
    public PathsViewer pathsViewer
    {
        get { return m_pathsViewer; }
    }
    public TouchEventManager touchEventManager
    {
        get { return m_touchEventManager; }
    }
    // 正在编辑的场景的零件
    public List<Part> parts
    {
        // With no scene, a new empty list is returned each time, so adding to it changes nothing.
        get { return m_scene != null ? m_scene.parts : new List<Part>(); }
    }
    // 场景名 (the .scene file name)
    public string sceneName
    {
        get { return m_sceneName; }
        set { m_sceneName = value; }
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
        // Awake runs before Start, so instance is set before init runs.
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
        // Data paths and the part index are set up before anything that loads parts.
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

            // The world point of the screen's top-right corner. revisePosWithCamera uses it as
            // half the view's width and height, which holds when the camera is centred on the
            // origin at this moment.
            m_camSize = tempCam.ScreenToWorldPoint(tempPos);
        }

        // As GameSceneMaker: the path view from its prefab, touches from this object's manager.
        m_pathsViewer = Instantiate(Resources.Load<GameObject>(m_pathsViewerPath)).GetComponent<PathsViewer>();
        m_touchEventManager = GetComponent<TouchEventManager>();
        
        m_sceneManager = GetComponentInChildren<GameSceneManager>();
        if (m_sceneManager == null)
        {
            Debug.LogError("Not found GameSceneManager!!!");
            return false;
        }
        m_sceneManager.loadUnityEditorData();

        return true;
    }
    protected override void _onRelease()
    {
        
    }
    protected override void _onUpdate(float deltaTime)
    {
        // Runs only while a glide is set; moveCamera with time 0 never starts one.
        if (m_camMoveTotalTime > 0)
        {
            _updateCameraMovement(deltaTime);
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

    /// <summary>
    /// 保存场景: GameScene writes its config list, not its live parts, so a copy of the edited
    /// scene is read like a laid-out scene (loadLocalData) and written under sceneName.
    /// </summary>
    public void saveData(string path)
    {
        if (m_scene == null)
        {
            Debug.LogWarning("No scene to save!");
            return;
        }
        GameScene copy = Instantiate(m_scene);
        copy.name = m_sceneName;
        copy.loadLocalData();
        copy.saveConfigData(path);
        // The copy is removed before returning, so only the written file remains.
        DestroyImmediate(copy.gameObject);
        // The edited scene takes the saved name as well.
        m_scene.name = m_sceneName;
        // loadLocalData cleared the shared map
        m_scene.buildMap();
    }
    /// <summary>
    /// 读取场景: built from the base scene prefab like GameSceneManager.loadData, then its parts and
    /// map; the player stands at its gateway.
    /// </summary>
    public void loadData(string path, string fileName)
    {
        GameObject assetBase = Resources.Load(m_basePath + "BaseGameScene") as GameObject;
        GameScene scene = Instantiate(assetBase.GetComponent<GameScene>());
        // A failed load destroys the new scene and leaves the current one as it was. A successful
        // load replaces m_scene without releasing it, which is why the load stage calls clearData
        // first.
        if (!scene.loadConfigData(path + fileName + ".scene"))
        {
            Debug.LogWarning("Load SceneData failed! :" + fileName);
            DestroyImmediate(scene.gameObject);
            return;
        }
        scene.transform.parent = m_sceneManager.transform;
        m_scene = scene;
        // sceneName follows whatever name the loaded scene carries.
        m_sceneName = scene.name;
        m_scene.buildScene();
        m_scene.buildMap();
        if (m_scene.gateway != null)
        {
            m_player.immediatelyMoveTo(m_scene);
        }
    }
    // 清除场景
    public void clearData()
    {
        if (m_scene == null)
        {
            return;
        }
        // The scene is released before it is destroyed, and the saved positions are dropped with
        // it so the next scene is compared afresh.
        m_scene.releaseScene();
        DestroyImmediate(m_scene.gameObject);
        m_scene = null;
        m_mapPartPos.Clear();
    }
    // 删除零件 (any type: GameScene.removePart only takes goods and characters)
    public void removePart(Part part)
    {
        // Types not listed are removed from parts only, and a character part is looked up in
        // characters as a Player.
        switch (part.type)
        {
            case Part.Type.ROAD: m_scene.roads.Remove(part as Road); break;
            case Part.Type.STAIR: m_scene.stairs.Remove(part as Stair); break;
            case Part.Type.DOOR: m_scene.doors.Remove(part as Door); break;
            case Part.Type.GOODS: m_scene.goods.Remove(part as Goods); break;
            case Part.Type.PLACE: m_scene.places.Remove(part as Place); break;
            case Part.Type.GATE: m_scene.gates.Remove(part as Gate); break;
            case Part.Type.BACKGROUND: m_scene.bkgs.Remove(part as Background); break;
            case Part.Type.CHARACTER: m_scene.characters.Remove(part as Player); break;
        }
        m_scene.parts.Remove(part);
        m_mapPartPos.Remove(part);
        // The map is rebuilt by the next updateMapData, not here.
        m_mapDirty = true;
        // Destroy takes effect at the end of the frame.
        Destroy(part.gameObject);
    }
    /// <summary>
    /// 地图跟随零件: when a road, stair or door has moved (or a part was removed) the map is built
    /// again; roads and stairs first work out their line ends again through a save/load round trip
    /// of their own place (Part.loadData runs their _onInit).
    /// </summary>
    public void updateMapData()
    {
        if (m_scene == null)
        {
            return;
        }
        foreach (Part part in m_scene.parts)
        {
            // Only these three types affect the map.
            if (part.type != Part.Type.ROAD && part.type != Part.Type.STAIR && part.type != Part.Type.DOOR)
            {
                continue;
            }
            Vector3 pos = part.transform.position;
            Vector3 lastPos;
            // Unity's Vector3 == is approximate, so tiny moves are ignored. A part with no saved
            // position counts as moved, so the first call records every such part and rebuilds
            // once.
            if (m_mapPartPos.TryGetValue(part, out lastPos) && lastPos == pos)
            {
                continue;
            }
            m_mapPartPos[part] = pos;
            m_mapDirty = true;
            if (part.type != Part.Type.DOOR)
            {
                // Doors trigger only the rebuild; roads and stairs also go through saveData and
                // then loadData.
                Part.BaseData bd = new Part.BaseData();
                part.saveData(ref bd);
                part.loadData(bd);
            }
        }
        if (m_mapDirty)
        {
            m_mapDirty = false;
            // One clear and rebuild covers every part that moved in this pass.
            m_scene.clearMap();
            m_scene.buildMap();
        }
    }
    /// <summary>
    /// 调整摄像机位置, as GameSceneMaker: the view is kept inside the edited scene's bounds
    /// (unchanged while no scene is loaded)
    /// </summary>
    public Vector3 revisePosWithCamera(Vector3 p)
    {
        // z always stays the camera's own.
        Vector3 p1 = Camera.main.transform.position;
        p1.x = p.x;
        p1.y = p.y;
        if (m_scene == null)
        {
            return p1;
        }
        // Example: offset (0,0) and size (20,10) give r 10, l -10, u 5 and d -5; with camSize
        // (4,3), x 8 becomes 6 and y -4 becomes -2.
        float u = m_scene.offset.y + m_scene.size.y * 0.5f;
        float d = m_scene.offset.y - m_scene.size.y * 0.5f;
        float r = m_scene.offset.x + m_scene.size.x * 0.5f;
        float l = m_scene.offset.x - m_scene.size.x * 0.5f;
        if (p1.x + m_camSize.x > r)
        {
            p1.x = r - m_camSize.x;
        }
        // Left and bottom are checked last, so they win in a scene narrower or lower than the
        // view.
        if (p1.x - m_camSize.x < l)
        {
            p1.x = l + m_camSize.x;
        }
        if (p1.y + m_camSize.y > u)
        {
            p1.y = u - m_camSize.y;
        }
        if (p1.y - m_camSize.y < d)
        {
            p1.y = d + m_camSize.y;
        }
        return p1;
    }
    // 摄像机移动, time 0: at once, else a glide updated in _onUpdate
    public void moveCamera(Vector3 dest, float time = 0)
    {
        // Only x and y move toward the target; z stays.
        dest.z = Camera.main.transform.position.z;
        if (time == 0)
        {
            Camera.main.transform.position = dest;
        }
        else
        {
            m_camMoveTotalTime = time;
            m_camMoveTimer = 0;
            m_camMoveDest = dest;
            m_camOldPos = Camera.main.transform.position;
        }
    }
    private void _updateCameraMovement(float deltaTime)
    {
        // Ends once less than 0.001 of the time remains and snaps exactly to the target.
        if (m_camMoveTotalTime - m_camMoveTimer < 0.001f)
        {
            m_camMoveTotalTime = 0;
            Camera.main.transform.position = m_camMoveDest;
        }
        else
        {
            // Func.curve_fastSlow is given the fraction of time spent and 1, and its result sets
            // how far along the line the camera stands.
            float t = Func.curve_fastSlow(m_camMoveTimer / m_camMoveTotalTime, 1);
            Camera.main.transform.position = m_camOldPos + (m_camMoveDest - m_camOldPos) * t;
        }
        // The timer advances after placing, so the first frame uses fraction 0: a 0.2 glide at
        // 0.05 per frame places at 0, 0.25, 0.5 and 0.75, then snaps to the target.
        m_camMoveTimer += deltaTime;
    }
}
