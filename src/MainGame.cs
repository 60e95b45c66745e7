/*
 * Runs one game session as a single-instance stage manager, including startup loading, round start
 * and end, and saving and loading. On startup it loads the data tables, the prefab factory, the
 * camera extent and the child GameWorldManager, which the rest of the class reads world, player,
 * NPC and scene state from. Each frame it checks the player's age and survival and ends the round
 * once. Saved games go to save.xml under DataPathManager.saveData and hold the world time, the
 * characters and the per-scene objects in m_tempDatas. createNewData or a load fills m_tempDatas,
 * each scene exchanges its state through it, and a save writes it back out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;


public class MainGame : StageManager {

    /// <summary>
    /// Subscribers added through registerOnGameDataLoadedEvent are called only at the end of a
    /// successful loadGameData, after every scene has received its saved data.
    /// </summary>
    public delegate void onGameDataLoaded();
    event onGameDataLoaded _onGameDataLoadedEvent;
    public void registerOnGameDataLoadedEvent(onGameDataLoaded del) => _onGameDataLoadedEvent += del;

    /// <summary>
    /// Becomes true only when loadGameData completes; createNewData sets it back to false.
    /// </summary>
    bool m_isLoadSaveData = false;

    /// <summary>
    /// Holds the named objects of one scene. The scene fills it in buildTempData, reads it back in
    /// loadTempData, and xml_saveObj writes each entry as an Object element.
    /// </summary>
    public class TempData {
        public Dictionary<string, object> datas = new Dictionary<string, object>();
    }
    /// <summary>
    /// Keyed by scene name; these keys become the Scene elements of the save file.
    /// </summary>
    Dictionary<string, TempData> m_tempDatas = new Dictionary<string, TempData>();

    // 基础路径
    string m_basePath = "Prefabs/Scenes/";

    public override string sName { get { return "MainGame"; } }
    /// <summary>
    /// Assigned in Awake, so instance is null until a MainGame has woken and then refers to the
    /// latest one.
    /// </summary>
    static MainGame m_instance;
    public static MainGame instance { get { return m_instance; } }
    public bool isLoadSaveData { get { return m_isLoadSaveData; } }

    public GameAside startupAside;  // 开始时提示
    public GameAside endAside; // 结束时提示
    public GameAside deathAside; // 死亡时提示

    public bool OnOffTextList;        // 控制声音和提示_打开和关闭选项

    AudioPlayer m_audioPlayer;
    GameWorldManager m_worldManager;

    Vector2 m_camSize;  // 相机尺寸
    public Vector2 camSize { get { return m_camSize; } }

    public AudioPlayer audioPlayer { get { return m_audioPlayer; } }

    /// <summary>
    /// Latch so endGame fires once per round even though the end conditions stay true on later
    /// frames; createNewData clears it.
    /// </summary>
    bool m_endFlag = false;

    // 初始化
    void Awake() {
        m_instance = this;
        m_audioPlayer = GetComponent<AudioPlayer>();
    }
    void Start() {
        init();
    }
    void Update() {
        update(Time.deltaTime);
    }

    /// <summary>
    /// Returns false when there is no GameWorldManager child or its init fails; tables and prefabs
    /// are loaded before that check.
    /// </summary>
    protected override bool _onInit() {
        // 关闭log界面
        Debug.logger.logEnabled = false;

        // 初始化数据路径
        DataPathManager.init();

        // 数据表初始化
        TableDataManager<TBL_Action>.instance.load(DataPathManager.tbls, "Action.tbl");
        TableDataManager<TBL_AttributeFunction>.instance.load(DataPathManager.tbls, "AttributeFunction.tbl");
        TableDataManager<TBL_ConditionFunction>.instance.load(DataPathManager.tbls, "ConditionFunction.tbl");
        // Both condition tables are passed to the same TBL_ConditionFunction manager instance.
        TableDataManager<TBL_ConditionFunction>.instance.load(DataPathManager.tbls, "ConditionFunctionEvent.tbl");
        TableDataManager<TBL_HumanAgeRate>.instance.load(DataPathManager.tbls, "HumanAgeRate.tbl");
        TableDataManager<TBL_Event>.instance.load(DataPathManager.tbls, "Event.tbl");
        TableDataManager<TBL_EventList>.instance.load(DataPathManager.tbls, "EventList.tbl");
        TableDataManager<TBL_Reaction>.instance.load(DataPathManager.tbls, "ReAction.tbl");
        TableDataManager<TBL_Buff>.instance.load(DataPathManager.tbls, "Buff.tbl");
        // 新整理的Ai表
        TableDataManager<TBL_AutoMotion>.instance.load(DataPathManager.tbls, "NpcAi.tbl");

        // 初始化预制体工厂
        PrefabFactory.instance.load();

        // Converts the screen's pixel size (pixelWidth, pixelHeight) into the world-space point at
        // that corner, which camSize exposes.
        Vector2 screenPos = new Vector2();
        Camera cam = Camera.main;
        screenPos.x = cam.pixelWidth;
        screenPos.y = cam.pixelHeight;
        m_camSize = cam.ScreenToWorldPoint(screenPos);

        // 设置WorldManager
        m_worldManager = GetComponentInChildren<GameWorldManager>();
        if (m_worldManager == null) {
            Debug.LogError("Not found GameWorldManager!!!");
            return false;
        }
        if (!m_worldManager.init()) {
            return false;
        }

        return true;
    }

    protected override void _onRelease() {
    }

    protected override void _onUpdate(float deltaTime) {
        // Age is tested first and in any stage; reaching 6 ends normally. Survival at or below
        // zero ends with the death aside, but only in GameSceneStage. If both hold in one frame,
        // age wins and isDead is false.
        if (!m_endFlag && m_worldManager.player.info.Age >= 6f) {
            m_endFlag = true;
            endGame(false);
        }
        else if (m_currentStage.sName == "GameSceneStage" && !m_endFlag && m_worldManager.player.info.Survival <= 0) {
            m_endFlag = true;
            endGame(true);
        }
    }

    protected override void _onPause() {
    }
    protected override void _onResume() {
    }
    protected override void _onQuit() {
    }

    // 开始游戏流程
    public void startGame(bool isLoad = false) {
        // The startup aside plays only for a new game with OnOffTextList set; a loaded game skips
        // it.
        changeStage("GameSceneStage");
        if (!isLoad && OnOffTextList)
            createAside(startupAside);
    }

    // 结束游戏流程
    public void endGame(bool isDead = false) {
        // Ending deletes save.xml, so a finished or lost run cannot be loaded again, then returns
        // to the startup stage.
        m_worldManager.closeTimeAside();
        createAside(isDead ? deathAside : endAside);
        string savePath = DataPathManager.saveData + "save.xml";
        if (File.Exists(savePath)) {
            File.Delete(savePath);
        }
        changeStage("GameStartupStage");
    }

    // 退出游戏流程
    public void exit() {
        // Unlike endGame, exiting keeps progress by writing the save before leaving the stage.
        xml_saveGameData();
        changeStage("GameStartupStage");
    }

    // 创建字幕, 不传参就用默认路径的预制体, 构造一个默认字幕
    public void createAside(GameAside.AsideCurtainData[] asideCurtainDatas = null,
        GameAside.onAsideEndedDelegate del = null) {
        // With no array the prefab keeps its own curtain list; a non-null array replaces that list
        // entirely.
        GameAside aside = PrefabFactory.instance.create<GameAside>(DataPathManager.resPrefabLoadPath + "GameElement/GameAside");
        if (asideCurtainDatas != null) {
            aside.asideCurtainDataList.Clear();
            aside.asideCurtainDataList.AddRange(asideCurtainDatas);
        }
        if (del != null) {
            aside.registerAsideEvent(del);
        }
        aside.start();
    }

    // 创建字幕, 传参用参数构造的预制体,创建一个参数字幕
    public void createAside(GameAside aside) {
        // An unassigned aside such as endAside or deathAside is skipped and nothing is shown.
        if (aside == null) return;
        GameAside newAside = Instantiate(aside);
        newAside.start();
    }

    // 播放音频, 传入要播放的AudioClip的index, 并调用播放函数
    public bool playAudio(int idx) {
        // Passes fixed arguments false and 0.5f along with the index; the result is whatever
        // AudioPlayer.playAudio reports.
        return m_audioPlayer.playAudio(idx, false, 0.5f);
    }

    // 停止音频播放
    public void stopAudio() {
        m_audioPlayer.stopAudio();
    }

    // 插入数据, 时间场景角色每局都重置
    public void createNewData() {
        // Clears the end latch and load flag so a new round can end again, then gives each scene a
        // fresh TempData to fill.
        m_endFlag = false;
        m_isLoadSaveData = false;
        m_tempDatas.Clear();
        foreach (GameScene scene in m_worldManager.sceneManager.scenes.Values) {
            m_tempDatas[scene.name] = new TempData();
            scene.buildTempData(m_tempDatas[scene.name]);
        }
        Debug.Log("Create New GameData.");
    }
    // 读档数据
    public bool loadGameData() {
        // xml_loadGameData has already applied world time and characters before this loop. A scene
        // missing from the file still makes the method return false, and the event is then not
        // raised.
        if (!xml_loadGameData()) {
            Debug.Log("Load GameData Failed!");
            return false;
        }
        foreach (GameScene scene in m_worldManager.sceneManager.scenes.Values) {
            if (m_tempDatas.ContainsKey(scene.name)) {
                scene.loadTempData(m_tempDatas[scene.name]);
            }
            else {
                Debug.Log("Bad Gamedata! :" + scene.name);
                return false;
            }
        }
        m_isLoadSaveData = true;
        Debug.Log("Load GameData.");

        // 执行读档动作伴随的成就检测
        if (_onGameDataLoadedEvent != null)
            _onGameDataLoadedEvent();

        return true;
    }

    /* XML操作 */
    public void xml_saveGameData() {
        // Creating the writer on the same path replaces any previous save.
        string savePath = DataPathManager.saveData + "save.xml";
        // 获取XML编辑器
        XmlTextWriter xWrite = new XmlTextWriter(savePath, null);
        xWrite.Formatting = Formatting.Indented;
        // 结点名, 语法糖 <节点名 ... > .... </节点名>
        xWrite.WriteStartElement("GameData");
        // 给节点加属性, 语法糖 <... 属性名="属性值">
        xWrite.WriteAttributeString("currentScene", m_worldManager.sceneManager.currentScene.name);
        xWrite.WriteAttributeString("year", m_worldManager.worldData.year.ToString());
        xWrite.WriteAttributeString("season", m_worldManager.worldData.season.ToString());
        xWrite.WriteAttributeString("day", m_worldManager.worldData.day.ToString());
        xWrite.WriteAttributeString("hour", m_worldManager.worldData.hour.ToString());
        xWrite.WriteAttributeString("minute", m_worldManager.worldData.minute.ToString());
        xWrite.WriteAttributeString("second", m_worldManager.worldData.second.ToString());
        // Player and each NPC write their own elements through xml_save; xml_loadGameData
        // dispatches on the element names Player and Npc.
        m_worldManager.player.xml_save(xWrite);
        foreach (Npc npc in m_worldManager.characterManager.npcList) {
            npc.xml_save(xWrite);
        }
        // 保存场景信息
        foreach (string sceneName in m_tempDatas.Keys) {
            TempData temps = m_tempDatas[sceneName];
            xWrite.WriteStartElement("Scene");
            xWrite.WriteAttributeString("name", sceneName);
            foreach (string objName in temps.datas.Keys) {
                xWrite.WriteStartElement("Object");
                xml_saveObj(xWrite, temps.datas[objName], objName);
                xWrite.WriteEndElement();
            }
            xWrite.WriteEndElement();
        }
        xWrite.WriteEndElement();
        xWrite.Close();
    }

    /// <summary>
    /// Returns false for a missing or zero-length file, for any element name outside the five
    /// handled cases, or when an exception is thrown while reading.
    /// </summary>
    public bool xml_loadGameData() {
        string savePath = DataPathManager.saveData + "save.xml";
        // 如果文件不存在或大小为0
        if (!File.Exists(savePath)) return false;
        FileInfo file = new FileInfo(savePath);
        if (file.Length == 0) return false;
        // 读取节点
        XmlTextReader xReader = new XmlTextReader(savePath);
        // With no resolver the reader does not fetch external resources such as DTDs named in the
        // file.
        xReader.XmlResolver = null;
        string sceneName = string.Empty;   // 当前场景
        string objName = string.Empty;
        object obj = null;
        try {
            while (xReader.Read()) {
                if (xReader.NodeType == XmlNodeType.Element) {
                    switch (xReader.Name) {
                        case "GameData":
                            string currentScene = xReader.GetAttribute("currentScene");
                            int year = Convert.ToInt32(xReader.GetAttribute("year"));
                            int season = Convert.ToInt32(xReader.GetAttribute("season"));
                            int day = Convert.ToInt32(xReader.GetAttribute("day"));
                            int hour = Convert.ToInt32(xReader.GetAttribute("hour"));
                            int minute = Convert.ToInt32(xReader.GetAttribute("minute"));
                            int second = Convert.ToInt32(xReader.GetAttribute("second"));
                            // Rebuilds a total second count with four seasons per year. Example:
                            // year 0, season 1, day 2, hour 3, with ratio_dayToSeason of 30 gives
                            // 2592000 + 172800 + 10800 = 2775600 seconds.
                            m_worldManager.worldData.reset(year * 86400 * 4 * m_worldManager.system.ratio_dayToSeason 
                                + season * 86400 * m_worldManager.system.ratio_dayToSeason
                                + day * 86400 + hour * 3600 + minute * 60 + second);
                            // An unknown scene name leaves defaultScene as it was and loading
                            // continues.
                            if (m_worldManager.sceneManager.scenes.ContainsKey(currentScene)) {
                                m_worldManager.sceneManager.defaultScene = currentScene;
                            }
                            else {
                                Debug.Log("Current Scene is wrong!");
                            }
                            break;
                        case "Player":
                            m_worldManager.player.xml_load(xReader);
                            break;
                        case "Npc":
                            // NPCs are matched to existing entries in npcDict by their id
                            // attribute; no new NPC is created.
                            int namedNpcId = Convert.ToInt32(xReader.GetAttribute("id"));
                            m_worldManager.characterManager.npcDict[namedNpcId].xml_load(xReader);
                            break;
                        case "Scene":
                            // Object elements are added to the scene named by the most recent
                            // Scene element, so file order decides ownership.
                            sceneName = xReader.GetAttribute("name");
                            m_tempDatas[sceneName] = new TempData();
                            break;
                        case "Object":
                            // obj stays null when the type cannot be resolved or deserialization
                            // fails, and that null is still stored under objName.
                            xml_loadObj(xReader, out obj, out objName);
                            m_tempDatas[sceneName].datas[objName]
                                = obj;
                            break;
                        default:
                            xReader.Close();
                            return false;
                    }
                }
            }
        }
        catch (Exception e) {
            Debug.LogException(e);
            xReader.Close();
            return false;
        }
        xReader.Close();
        return true;
    }

    // 保存Obj
    void xml_saveObj(XmlTextWriter xWrite, object obj, string objName) {
        xWrite.WriteAttributeString("name", objName);
        // The FullName written here is what Type.GetType resolves on load; a plain full name is
        // only found in the calling assembly or the core library.
        xWrite.WriteAttributeString("type", obj.GetType().FullName);
        XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
        if (xmlSerializer != null)
            xmlSerializer.Serialize(xWrite, obj);
    }

    // 加载Obj
    void xml_loadObj(XmlReader xReader, out object obj, out string objName) {
        obj = null;
        objName = xReader.GetAttribute("name");
        string objTypeName = xReader.GetAttribute("type");
        Type t = System.Type.GetType(objTypeName);
        if (t != null) {
            XmlSerializer xmlSerializer = new XmlSerializer(t);
            if (xmlSerializer != null) {
                // 不停的读直到结点类型为Element
                do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);
                try {
                    obj = xmlSerializer.Deserialize(xReader);
                }
                catch (Exception) {
                    Debug.Log("Obj Data is Failed! :" + t.Name);
                }
            }
        }
    }

    // 保存Character
    void xml_saveCharacter(XmlTextWriter xWrite, Player player) {
        // Writes name, facing and position as attributes of the element already open, then info,
        // subInfo and the eventCount block, in the order xml_loadCharacter reads them.
        xWrite.WriteAttributeString("name", player.name);
        var t = player.transform;
        // Facing comes from the sign of the x scale; zero is written as left.
        xWrite.WriteAttributeString("direction", t.localScale.x > 0 ? "right" : "left");
        xWrite.WriteAttributeString("x", t.position.x.ToString());
        xWrite.WriteAttributeString("y", t.position.y.ToString());
        xWrite.WriteAttributeString("z", t.position.z.ToString());
        XmlSerializer xmlSerializer = new XmlSerializer(player.info.GetType());
        xmlSerializer.Serialize(xWrite, player.info);
        xmlSerializer = new XmlSerializer(player.subInfo.GetType());
        xmlSerializer.Serialize(xWrite, player.subInfo);

        // 保存成就flag
        xWrite.WriteStartElement("eventCount");
        // The count attribute lets the reader know how many event children to read.
        xWrite.WriteAttributeString("num", player.flagData.eventCount.Count.ToString());
        foreach (int id in player.flagData.eventCount.Keys) {
            xWrite.WriteStartElement("event");
            xWrite.WriteAttributeString("id", id.ToString());
            xWrite.WriteAttributeString("count", player.flagData.eventCount[id].ToString());
            xWrite.WriteEndElement();
        }
        xWrite.WriteEndElement();
    }

    // 加载Character
    void xml_loadCharacter(XmlReader xReader, ref Player player) {
        player.name = xReader.GetAttribute("name");
        var t = player.transform;
        var scale = t.localScale;
        // Multiplies the existing x scale: right keeps its sign, anything else negates it.
        scale.x *= xReader.GetAttribute("direction") == "right" ? 1 : -1;
        t.localScale = scale;
        t.position = new Vector3 {
            x = Convert.ToSingle(xReader.GetAttribute("x")),
            y = Convert.ToSingle(xReader.GetAttribute("y")),
            z = Convert.ToSingle(xReader.GetAttribute("z"))
        };
        XmlSerializer xmlSerializer = new XmlSerializer(player.info.GetType());
        // Each skip moves to the next element, so info must come before subInfo, as saved.
        do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);
        player.info = xmlSerializer.Deserialize(xReader) as CharacterData;

        xmlSerializer = new XmlSerializer(player.subInfo.GetType());
        do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);
        player.subInfo = xmlSerializer.Deserialize(xReader) as CharacterSubData;
        // The first element after subInfo is eventCount; its num attribute says how many event
        // elements follow, and the loop stops after reading them.
        while (xReader.Read()) {
            if (xReader.NodeType == XmlNodeType.Element) {
                // <eventCount num> 读取成就数量, <event>, .... </event> </eventCount>
                int num = Convert.ToInt32(xReader.GetAttribute("num"));
                for (int i = 0; i < num; i++) {
                    do { xReader.Read(); } while (xReader.NodeType != XmlNodeType.Element);
                    player.flagData.eventCount[Convert.ToInt32(xReader.GetAttribute("id"))] = Convert.ToInt32(xReader.GetAttribute("count"));
                }
                break;
            }
        }
    }
}
