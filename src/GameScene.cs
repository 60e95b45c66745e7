/*
 * Holds the parts of one scene in typed lists plus a single Gateway, and turns them into a saved
 * file, a live hierarchy, a shared path map and per-part action lists. In the authoring path,
 * loadLocalData gathers child parts, buildConfigData snapshots them into m_partsConfigData,
 * releaseScene destroys the live parts, and saveConfigData writes the snapshot to a binary
 * ".scene" file. In the runtime path, loadConfigData reads the file back, buildScene instantiates
 * parts from the snapshot, and buildMap and buildActions then derive the map and the action table
 * from the typed lists. The map is the shared Map.instance, so clearMap on any scene empties it
 * for all of them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// 场景
/// 负责制作连通地图，动作表等
/// </summary>
[AddComponentMenu("场景/场景")]
public class GameScene : MonoBehaviour
{
    /// <summary>
    /// Written to and read from the scene file, and also used to build portal action ids in other
    /// scenes' buildActions.
    /// </summary>
    public int sceneID;
    public string sceneName;

    /// <summary>
    /// Cached by Awake; its size and offset are saved to and restored from the scene file and
    /// exposed through size and offset.
    /// </summary>
    private BoxCollider2D m_bc;

    /// <summary>
    /// Set by _onPartLoad or _loadConfigData. It is never put into m_allParts, so clearAllData
    /// neither destroys it nor drops the reference. buildActions uses it as the owner of the leave
    /// and portal actions.
    /// </summary>
    private Gateway m_gateway;

    /// <summary>
    /// Snapshot of part data; clearAllData does not touch it, so it survives releaseScene and feeds
    /// buildScene, buildTempData and saveConfigData.
    /// </summary>
    private List<Part.BaseData> m_partsConfigData = new List<Part.BaseData>();

    /// <summary>
    /// Filled by wait with pairs of an Npc and a target action id.
    /// </summary>
    private List<WaitEvent> m_waitEventList = new List<WaitEvent>();
    

    /// <summary>
    /// Actions grouped by the part that owns them; rebuilt from scratch by buildActions.
    /// </summary>
    private Dictionary<Part, List<Action>> m_actionDict = new Dictionary<Part, List<Action>>();

    private List<Road> m_roads = new List<Road>();

    private List<Door> m_doors = new List<Door>();

    private List<Stair> m_stairs = new List<Stair>();

    private List<Goods> m_goods = new List<Goods>();

    private List<Place> m_places = new List<Place>();

    private List<Player> m_characters = new List<Player>();

    private List<Gate> m_gates = new List<Gate>();

    private List<Background> m_bkgs = new List<Background>();

    /// <summary>
    /// Every part registered through _onPartLoad or addPart, except the Gateway; clearAllData
    /// destroys each entry's GameObject.
    /// </summary>
    private List<Part> m_allParts = new List<Part>();


    // actionID.FLAG 用以区分传送门的Action
    public static int actIdFlag = 1000000;

    public class WaitEvent
    {
        private Npc npc;
        private int actId;

        public WaitEvent(Npc n,int act)
        {
            npc = n;
            actId = act;
        }

    }

    /// <summary>
    /// These getters return the live lists and dictionary themselves, so callers' changes affect
    /// the scene directly.
    /// </summary>
    public Dictionary<Part, List<Action>> actionDict { get { return m_actionDict; } }
    public Gateway gateway { get { return m_gateway; } }

    public List<Road> roads { get { return m_roads; } }
    public List<Door> doors { get { return m_doors; } }
    public List<Stair> stairs { get { return m_stairs; } }
    public List<Goods> goods { get { return m_goods; } }
    public List<Place> places { get { return m_places; } }
    public List<Player> characters { get { return m_characters; } }
    public List<Gate> gates { get { return m_gates; } }
    public List<Background> bkgs { get { return m_bkgs; } }
    public List<Part> parts { get { return m_allParts; } }
    
    //传过来的场景的长度 
    public Vector2 offset { get { return m_bc.offset; } }
    /// <summary>
    /// Reads the collider directly, so m_bc must already be set by Awake.
    /// </summary>
    public Vector2 size { get { return m_bc.size; } }

    // Use this for initialization
    void Awake()
    {
        // loadLocalData calls Awake itself, so m_bc is set even if Unity has not run Awake yet.
        m_bc = transform.GetComponent<BoxCollider2D>();
    }

    void Start()
    {
    }
    void Update()
    {

    }

    void OnDestroy()
    {

    }

    /// <summary>
    /// Ticked by the caller with an explicit delta rather than through Unity's Update, which is
    /// empty; only goods are advanced.
    /// </summary>
    public void update(float deltaTime)
    {
        foreach(Goods goods in m_goods)
        {
            goods.update(deltaTime);
        }

    }

    public void wait( Npc npc, int targetActId)
    {
        m_waitEventList.Add(new WaitEvent(npc, targetActId));
    }

    /// <summary>
    /// Only GOODS and CHARACTER parts are accepted; any other type is ignored. Unlike _onPartLoad,
    /// no loadData runs here, and the part is reparented under the scene.
    /// </summary>
    public void addPart( Part pt)
    {
        switch (pt.type)
        {
            case Part.Type.GOODS:
                m_goods.Add(pt as Goods);
                m_allParts.Add(pt);
                pt.transform.parent = transform;
                break;
            case Part.Type.CHARACTER:
                m_characters.Add(pt as Player);
                m_allParts.Add(pt);
                pt.transform.parent = transform;
                break;
        }
    }
    /// <summary>
    /// Mirrors addPart: only goods and characters are removed, and their GameObject is destroyed
    /// with the deferred Destroy.
    /// </summary>
    public void removePart(Part pt)
    {
        switch (pt.type)
        {
            case Part.Type.GOODS:
                m_goods.Remove(pt as Goods);
                m_allParts.Remove(pt);
                Destroy(pt.gameObject);
                break;
            case Part.Type.CHARACTER:
                m_characters.Remove(pt as Player);
                m_allParts.Remove(pt);
                Destroy(pt.gameObject);
                break;
        }
    }


    /// <summary>
    /// Clears the action table, the shared map and every typed list, then destroys all registered
    /// parts at once with DestroyImmediate. m_gateway and m_partsConfigData are left intact, so
    /// buildScene can rebuild from the snapshot afterwards.
    /// </summary>
    public void clearAllData()
    {
        m_actionDict.Clear();
        clearMap();

        m_roads.Clear();
        m_doors.Clear();
        m_stairs.Clear();
        m_characters.Clear();
        m_goods.Clear();
        m_places.Clear();
        m_gates.Clear();
        m_bkgs.Clear();


        foreach(Part part in m_allParts)
        {
            DestroyImmediate(part.gameObject);
        }
        m_allParts.Clear();

    }

    private void _addAct(Action act)
    {
        // Lists are created lazily, so a part only gets a key once it has at least one action.
        if(!m_actionDict.ContainsKey(act.part))
        {
            m_actionDict[act.part] = new List<Action>();
        }
        m_actionDict[act.part].Add(act);

    }

    /// <summary>
    /// Starts with a "leave" action whose id is actIdFlag, then adds one portal action per other
    /// loaded scene with id actIdFlag + sceneID, e.g. sceneID 3 gives 1000003. All of these are
    /// owned by the gateway. Goods actions and the actions of goods sitting on places follow, taken
    /// from the TBL_Action table.
    /// </summary>
    public void buildActions()
    {
        m_actionDict.Clear();

        //离开
        TBL_Action act = new TBL_Action();
        act.Name = "离开";
        act.ActionId = actIdFlag;

        Action ac = new Action(act, gateway);

        _addAct(ac);

        //场景传送门表
        foreach (GameScene scene in GameWorldManager.instance.sceneManager.scenes.Values)
        {
            // Skipping the current scene means no portal leads back to itself.
            if(scene == this)
            {
                continue;
            }

            act = new TBL_Action();
            act.Name = scene.sceneName;
            act.ActionId = actIdFlag + scene.sceneID;

            ac = new Action(act, gateway);
            _addAct(ac);


        }


        //构造动作表
        Dictionary<int, TBL_Action> dictAction = TableDataManager<TBL_Action>.instance.tbls;

        //物品动作
        foreach (Goods pt in m_goods)
        {
            foreach (int id in pt.actionIDList)
            {
                // A zero id is skipped without logging; an id that is not in the table is logged
                // and skipped.
                if (id == 0)
                {
                    continue;
                }
                if (dictAction.ContainsKey(id))
                {
                    _addAct(new Action(dictAction[id], pt));
                }
                else
                {
                    Debug.LogFormat("Not found ActionID:{0} /" + pt.name, id);
                }

            }
        }

        //位置上物品的动作
        foreach (Place pt in m_places)
        {
            // An empty place contributes no actions.
            if (pt.currentGoods == null)
            {
                continue;
            }
            foreach (int id in pt.currentGoods.actionIDList)
            {
                if (id == 0)
                {
                    continue;
                }
                if (dictAction.ContainsKey(id))
                {
                    _addAct(new Action(dictAction[id], pt.currentGoods));
                }
                else
                {
                    Debug.LogFormat("Not found ActionID:{0} /Place/" + pt.currentGoods.name, id);
                }

            }
        }



    }

    /// <summary>
    /// Adds each road (left to right) and each stair (top to bottom) as a main path, and only then
    /// handles doors. For each door, two probe points are taken half a width to each side, lowered
    /// by posOffset.y. For example, a door at (10,5) with width 2 and posOffset.y 1 probes (9,4)
    /// and (11,4).
    /// </summary>
    public void buildMap()
    {
        Map map = Map.instance;

        foreach (Road road in m_roads)
        {
            map.addMainPathByLine(road.left, road.right);
        }
        foreach (Stair stair in m_stairs)
        {
            map.addMainPathByLine(stair.top, stair.bottom);
        }

        foreach (Door door in m_doors)
        {
            Vector2 point = door.transform.position;
            point.y -= door.posOffset.y;
            point.x -= door.width * 0.5f;

            Vector2 point2 = door.transform.position;
            point2.y -= door.posOffset.y;
            point2.x += door.width * 0.5f;

            Vector2 outPt = new Vector2();
            // When the map reports an intersection, a single node is added at the returned point,
            // carrying the door's closed state, and becomes the door's left node; a null node
            // leaves the door's node unchanged.
            if (map.getVerticalLineIntersectionEx(point, ref outPt))
            {
                Map.Node node = map.addSingleNode(outPt, door.isClosed);
                if (node != null)
                {
                    door.leftNode = node;
                }
            }
            if (map.getVerticalLineIntersectionEx(point2, ref outPt))
            {
                Map.Node node = map.addSingleNode(outPt, door.isClosed);
                if (node != null)
                {
                    door.rightNode = node;
                }
            }
        }

    }
    public void clearMap()
    {
        Map.instance.clear();
    }

    /// <summary>
    /// Registers the parts already in the hierarchy without applying data, then snapshots and
    /// releases them. A missing gateway only makes the result false; the snapshot and release still
    /// run.
    /// </summary>
    public bool loadLocalData()
    {
        Awake();

        bool result = true;

        Part[] parts = GetComponentsInChildren<Part>();
        foreach (Part part in parts)
        {
            _onPartLoad(part);
        }

        if (m_gateway == null)
        {
            result = false;
            Debug.Log("No Gateway! :" + name);
        }

        buildConfigData();
        // After this, only the gateway and m_partsConfigData remain; the child parts have been
        // destroyed.
        releaseScene();

        return result;

    }

    /// <summary>
    /// Creates one fresh temp-data object for each snapshot entry whose factory type is not null,
    /// keyed by prefab name. Entries that share a prefab name overwrite each other, leaving one
    /// object per name.
    /// </summary>
    public void buildTempData(MainGame.TempData tempData)
    {
        PrefabFactory factory = PrefabFactory.instance;
        foreach (Part.BaseData bd in m_partsConfigData)
        {
            string prefabName;
            System.Type type;
            factory.getPartInfo(bd.partId, out prefabName, out type);

            if (type != null)
            {
                //临时数据
                tempData.datas[prefabName] = System.Activator.CreateInstance(type);
            }
        }


    }
    public void loadTempData(MainGame.TempData tempData)
    {
        foreach (Part part in m_allParts)
        {
            // Only parts that already hold temp data are reassigned, looked up by the part's
            // object name. A name missing from the dictionary makes the indexer throw
            // KeyNotFoundException.
            if (part.tempData != null)
            {
                part.tempData = tempData.datas[part.name];
            }
        }

    }


    public void buildConfigData()
    {
        foreach (Part part in m_allParts)
        {
            Part.BaseData bd = new Part.BaseData();
            part.saveData(ref bd);

            m_partsConfigData.Add(bd);

        }
    }
    /// <summary>
    /// Returns false for a missing file or when the leading tag is not "[SCEN]"; otherwise the
    /// result comes from _loadConfigData.
    /// </summary>
    public bool loadConfigData(string filename)
    {
        if (!File.Exists(filename))
        {
            return false;
        }

        //stream
        FileStream fs = File.OpenRead(filename);
        BinaryReader br = new BinaryReader(fs);

        string tag = br.ReadString();
        bool result = false;
        if (tag == "[SCEN]")
        {
            result = _loadConfigData(br);
        }
        else
        {
            result = false;
            Debug.LogWarning("Bad SceneData! :" + filename);
        }

        br.Close();
        fs.Close();
        fs.Dispose();

        return result;
    }
    /// <summary>
    /// The file name is path + name + ".scene" joined without a separator, so path must end with
    /// one. The write order must match _loadConfigData exactly: tag, name, id, sceneName, size x/y,
    /// offset x/y, gateway data, entry count, entries.
    /// </summary>
    public void saveConfigData(string path)
    {
        //stream
        FileStream fs = new FileStream(path + name + ".scene", FileMode.Create);
        BinaryWriter bw = new BinaryWriter(fs);

        bw.Write("[SCEN]");
        bw.Write(name);
        bw.Write(sceneID); bw.Write(sceneName);

        bw.Write(m_bc.size.x);
        bw.Write(m_bc.size.y);
        bw.Write(m_bc.offset.x);
        bw.Write(m_bc.offset.y);


        //Part gate
        m_gateway.saveData(bw);

        bw.Write(m_partsConfigData.Count);
        foreach (Part.BaseData bd in m_partsConfigData)
        {
            bd.save(bw);
        }

        bw.Close();
        fs.Close();
        fs.Dispose();
    }

    /// <summary>
    /// Returns false when the snapshot is empty or when any part cannot be created. Parts built
    /// before a failure stay registered and parented.
    /// </summary>
    public bool buildScene()
    {
        if (m_partsConfigData.Count == 0)
        {
            return false;
        }

        PrefabFactory factory = PrefabFactory.instance;
        foreach (Part.BaseData bd in m_partsConfigData)
        {
            Part part = factory.createPart(bd.partId);
            if (part == null)
            {
                Debug.LogWarning("Build Scene Parts failed! :" + name + "/partID:" + bd.partId);
                return false;
            }

            // The snapshot entry is passed in, so each part's loadData is applied before it is
            // registered.
            _onPartLoad(part, bd);
            part.transform.parent = transform;
        }

        return true;
    }

    /// <summary>
    /// Destroys the live parts and then releases the factory's assets; the snapshot and the gateway
    /// are kept.
    /// </summary>
    public void releaseScene()
    {
        clearAllData();
        PrefabFactory.instance.releaseAssets();

    }


    /// <summary>
    /// 加载原始数据
    /// </summary>
    /// <param name="br"></param>
    /// <returns></returns>
    private bool _loadConfigData(BinaryReader br)
    {
        // Any exception during the read is logged and turns into false. Fields already read, such
        // as name and sceneID, keep their new values.
        try
        {
            name = br.ReadString();
            sceneID = br.ReadInt32(); sceneName = br.ReadString();

            Vector2 vec = new Vector2();
            vec.x = br.ReadSingle();
            vec.y = br.ReadSingle();
            m_bc.size = vec;
            vec.x = br.ReadSingle();
            vec.y = br.ReadSingle();
           m_bc.offset =vec;

            //Part gate
            m_gateway = PrefabFactory.instance.createPart(-1) as Gateway;
            // The gateway is created with factory id -1, and then the part id stored in the file
            // replaces it.
            m_gateway.partId = br.ReadInt32();
            m_gateway.loadData(br);
            m_gateway.transform.parent = transform;

            // Loaded entries are appended to whatever the snapshot already holds.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Part.BaseData pd = new Part.BaseData();
                pd.load(br);

                m_partsConfigData.Add(pd);
            }
        }
        catch
        {
            Debug.LogError("Bad PartsConfigData! :" + name);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 加载生成数据
    /// </summary>
    /// <param name="part"></param>
    /// <param name="bd"></param>
    private void _onPartLoad(Part part, Part.BaseData bd = null)
    {
        // A null bd marks a part found in the hierarchy, whose data is already in place. A
        // non-null bd marks a part built from the snapshot, whose data is applied first. Part
        // types the switch does not list are still added to m_allParts.
        switch (part.type)
        {
            case Part.Type.ROAD:
                {
                    Road r = part as Road;
                    if (bd != null)
                    {
                        r.loadData(bd);
                    }
                    m_roads.Add(r);
                }
                break;

            case Part.Type.STAIR:
                {
                    Stair r = part as Stair;
                    if (bd != null)
                    {
                        r.loadData(bd);
                    }
                    m_stairs.Add(r);
                }
                break;

            case Part.Type.DOOR:
                {
                    Door r = part as Door;
                    if (bd != null)
                    {
                        r.loadData(bd);
                    }
                    m_doors.Add(r);
                }
                break;

            case Part.Type.CHARACTER:
                {
                    Player r = part as Player;
                    if (bd != null)
                    {
                        r.loadData(bd);
                    }
                    m_characters.Add(r);
                }
                break;
            case Part.Type.GOODS:
                {
                    Goods r = part as Goods;
                    if (bd != null)
                    {
                        r.loadData(bd);
                    }
                    m_goods.Add(r);
                }
                break;
            case Part.Type.PLACE:
                {
                    Place r = part as Place;
                    if (bd != null)
                    {
                        r.loadData(bd);
                    }
                    m_places.Add(r);
                }
                break;
            case Part.Type.GATE:
                {
                    Gate r = part as Gate;
                    if (bd != null)
                    {
                        r.loadData(bd);
                    }
                    m_gates.Add(r);
                }
                break;

            case Part.Type.GATEWAY:
                {
                    m_gateway = part as Gateway;
                    if (bd != null)
                    {
                        m_gateway.loadData(bd);
                    }
                    // This early return is the only reason the gateway never reaches m_allParts.
                    return;
                }
            case Part.Type.BACKGROUND:
                {
                    Background r = part as Background;
                    if (bd != null)
                    {
                        r.loadData(bd);
                    }
                    m_bkgs.Add(r);
                }
                break;

        }
        m_allParts.Add(part);

    }


}
