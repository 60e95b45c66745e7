using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 场景布局: what the Unity scene files held, built in code (call inside Host.LoadScene, after
/// Prefabs.register). The game's scenes as laid out for the maker and the editor: parts are prefab
/// instances under a GameScene whose box is the scene's bounds.
/// </summary>
public static class Layouts
{
	// 家 (1001): two floors joined by a stair, a door on the ground floor, goods on both floors.
	public static GameScene home(Transform parent)
	{
		GameScene gs = scene("Scene1_home_day", parent, 1001, "家", new Vector2(28, 12), new Vector2(0, 4));
		place(gs, "Background", "Background", 0, 4, 10, 28, 12);
		place(gs, "Road", "Road_1F", 0, 0, 2, 24);
		place(gs, "Road", "Road_2F", -4, 5, 2, 16);
		place(gs, "Stair", "Stair", 4, 2.5f, 1.5f, 1, 5);
		place(gs, "Door", "Door", -6, 1.2f, 1.5f);
		place(gs, "Toys", "Toys", -10, 0, 1);
		place(gs, "DiningTable", "DiningTable", -2, 0, 1);
		place(gs, "TV", "TV", 7, 0, 1);
		place(gs, "Bed", "Bed", -8, 5, 1);
		((Gateway)place(gs, "Gateway", "Gateway", 11, 1, 1)).isRight = false;
		return gs;
	}

	// 公园 (2001): one road with goods.
	public static GameScene park(Transform parent)
	{
		GameScene gs = scene("Scene2_park", parent, 2001, "公园", new Vector2(24, 10), new Vector2(0, 3));
		place(gs, "Background", "Background", 0, 3, 10, 24, 10);
		place(gs, "Road", "Road", 0, 0, 2, 22);
		place(gs, "Slide", "Slide", -5, 0, 1);
		place(gs, "Bench", "Bench", 3, 0, 1);
		((Gateway)place(gs, "Gateway", "Gateway", 9, 1, 1)).isRight = false;
		return gs;
	}

	// the layouts by scene name, as the maker is told which to run
	public static readonly Dictionary<string, Func<Transform, GameScene>> scenes = new Dictionary<string, Func<Transform, GameScene>> {
		{ "Scene1_home_day", home },
		{ "Scene2_park", park },
	};

	static GameScene scene(string name, Transform parent, int id, string sceneName, Vector2 size, Vector2 offset)
	{
		GameObject go = Prefabs.obj(name, parent, typeof(BoxCollider2D), typeof(GameScene));
		BoxCollider2D bc = go.GetComponent<BoxCollider2D>();
		bc.size = size;
		bc.offset = offset;
		GameScene gs = go.GetComponent<GameScene>();
		gs.sceneID = id;
		gs.sceneName = sceneName;
		return gs;
	}

	// a prefab instance placed in the scene, named as in the scene file
	static Part place(GameScene gs, string prefab, string name, float x, float y, float z, float sx = 1, float sy = 1)
	{
		Part p = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(Prefabs.partsPath + prefab)).GetComponent<Part>();
		p.name = name;
		p.transform.SetParent(gs.transform, false);
		p.transform.position = new Vector3(x, y, z);
		p.transform.localScale = new Vector3(sx, sy, 1);
		return p;
	}

	public static Camera camera()
	{
		Camera c = Prefabs.obj("Main Camera", null, typeof(Camera)).GetComponent<Camera>();
		c.transform.position = new Vector3(0, 0, -10);
		return c;
	}

	// 世界: the clock and settings the characters read, with its outdoor and indoor lights
	public static GameWorldManager world(Transform parent)
	{
		GameWorldManager w = Prefabs.obj("GameWorldManager", parent, typeof(GameWorldManager)).GetComponent<GameWorldManager>();
		w.outdoorLight = Prefabs.obj("OutdoorLight", w.transform, typeof(Light)).GetComponent<Light>();
		w.indoorLight = Prefabs.obj("IndoorLight", w.transform, typeof(Light), typeof(AudioPlayer)).GetComponent<Light>();
		w.indoorLight.intensity = 0.8f;
		Prefabs.clips(w.indoorLight.GetComponent<AudioPlayer>(), 1, "switch");
		return w;
	}

	/// <summary>
	/// 场景制作: a laid-out scene with GameSceneMaker and TouchEventManager on it, the world and a
	/// camera; the maker shows the player and hides the paths until told otherwise.
	/// </summary>
	public static GameSceneMaker maker(string sceneName)
	{
		camera();
		world(null);
		Func<Transform, GameScene> layout;
		if (!scenes.TryGetValue(sceneName ?? "Scene1_home_day", out layout))
		{
			throw new ArgumentException("no such scene layout: " + sceneName);
		}
		GameScene gs = layout(null);
		// the maker takes screen touches only (it registers no part events)
		gs.gameObject.AddComponent<TouchEventManager>().screenTouchMode = TouchEventManager.ScreenTouchMode.FirstPriority;
		GameSceneMaker m = gs.gameObject.AddComponent<GameSceneMaker>();
		m.player = true;
		return m;
	}

	/// <summary>
	/// 主游戏: MainGame with its music and captions; the world (player, lights, scene manager, the
	/// character manager with the NPCs); the startup and play stages with their UI; camera and
	/// event system.
	/// </summary>
	public static MainGame mainGame()
	{
		camera();
		Prefabs.obj("EventSystem", null, typeof(EventSystem));

		Host.assetMode = true;
		GameAside startup = Prefabs.aside("StartupAside", 1, new[] { "你3岁了。" }, new[] { "今天起, 你要自己安排每一天。" });
		GameAside end = Prefabs.aside("EndAside", 1, new[] { "你6岁了, 要上小学啦!" }, new[] { "童年结束了。" });
		GameAside death = Prefabs.aside("DeathAside", 1, new[] { "你没能照顾好自己……" }, new[] { "游戏结束。" });
		Button actClassBtn = Prefabs.button("ActClassBtn", null, "");
		Button actBtn = Prefabs.button("ActBtn", null, "");
		Button buffBtn = Prefabs.button("BuffBtn", null, "");
		Host.assetMode = false;

		GameObject go = Prefabs.obj("MainGame", null, typeof(AudioPlayer), typeof(MainGame));
		Prefabs.clips(go.GetComponent<AudioPlayer>(), 60, "music_day", "music_night");
		MainGame main = go.GetComponent<MainGame>();
		main.startupAside = startup;
		main.endAside = end;
		main.deathAside = death;
		main.OnOffTextList = true;

		GameWorldManager w = world(go.transform);
		Prefabs.character<Player>("Player", w.transform, true);
		w.sceneManager = Prefabs.obj("GameSceneManager", w.transform, typeof(GameSceneManager)).GetComponent<GameSceneManager>();
		w.characterManager = Prefabs.obj("GameCharacterManager", w.transform, typeof(GameCharacterManager)).GetComponent<GameCharacterManager>();
		// 妈妈: her day is NpcAi.tbl's rows for NpcId 2
		Npc mom = Prefabs.character<Npc>("Mom", w.characterManager.transform, true);
		mom.cId = 2;
		mom.faceId = 301;
		mom.info = new NpcData { Age = 30, EI = 1, SN = 1, FT = 1, PJ = 1, homeId = 1001 };

		// 开始界面
		GameStartupStage startupStage = Prefabs.obj("GameStartupStage", go.transform, typeof(RectTransform), typeof(GameStartupStage)).GetComponent<GameStartupStage>();
		Prefabs.text("Title", startupStage.transform, "三岁到六岁");
		Prefabs.button("New Game", startupStage.transform, "新游戏", startupStage.onNewGameClicked);
		startupStage.uiContinue = Prefabs.button("Continue", startupStage.transform, "继续", startupStage.onContinueClicked).image;

		// 游戏界面
		GameSceneStage s = Prefabs.obj("GameSceneStage", go.transform, typeof(RectTransform), typeof(GameSceneStage)).GetComponent<GameSceneStage>();
		Transform t = s.transform;
		s.curtainTime = 0.5f;
		s.color_actClassSelected = new Color(1, 0.8f, 0.2f);
		s.uiObjActClassBtn = actClassBtn;
		s.uiObjActBtn = actBtn;
		s.uiObjBuffBtn = buffBtn;
		s.uiFace = Prefabs.image("Face", t, 64, 64);
		s.uiAge = Prefabs.text("Age", t, "");
		s.uiSeason = Prefabs.text("Season", t, "");
		s.uiTime = Prefabs.text("Time", t, "");
		s.uiMoney = Prefabs.text("Money", t, "");
		// bar maxima: the player's limits; constitution, wisdom and charisma chosen as 1000
		s.uiSurvival = Prefabs.slider("Survival", t, Player.MaxSurvival, out s.uiSurvivalFillBar);
		s.uiHappiness = Prefabs.slider("Happiness", t, Player.MaxHappiness, out s.uiHappinessFillBar);
		s.uiConstitution = Prefabs.slider("Constitution", t, 1000, out s.uiConstitutionFillBar);
		s.uiWisdom = Prefabs.slider("Wisdom", t, 1000, out s.uiWisdomFillBar);
		s.uiCharisma = Prefabs.slider("Charisma", t, 1000, out s.uiCharismaFillBar);
		s.uiActClassBtnGroup = Prefabs.grid("ActClassGroup", t, 200, 0, new Vector2(200, 48));
		s.uiActBtnGroup = Prefabs.grid("ActGroup", t, 200, 0, new Vector2(200, 64));
		s.uiActScrollBar = Prefabs.rect("ActScrollbar", t, 20, 300).gameObject.AddComponent<Scrollbar>();
		s.uiCurrentActText = Prefabs.text("CurrentAct", t, "");
		s.uiNextActText = Prefabs.text("NextAct", t, "");
		s.uiActTimerBar = Prefabs.image("ActTimerBar", Prefabs.image("ActTimer", t, 300, 16).transform, 300, 16);
		s.uiBuffBtnGroup = Prefabs.grid("BuffGroup", t, 0, 48, new Vector2(120, 48));
		s.uiBuffTips = Prefabs.rect("BuffTips", t, 300, 120).gameObject;
		s.uiBuffTip = Prefabs.image("BuffTip", s.uiBuffTips.transform, 300, 120);
		s.uiBuffName = Prefabs.text("BuffName", s.uiBuffTip.transform, "", 280, 30);
		s.uiBuffDesc = Prefabs.text("BuffDesc", s.uiBuffTip.transform, "", 280, 60);
		s.uiBuffTips.SetActive(false);
		s.uiCommand = Prefabs.rect("uiCommand", t, 400, 30).gameObject.AddComponent<InputField>();
		s.uiCommand.onEndEdit.AddListener(delegate { s.onCommand(); });
		Prefabs.button("Save", t, "保存", s.onSaveButtonClicked);
		s.uiSceneCurtain = Prefabs.image("SceneCurtain", t, 1280, 720);
		s.uiSceneCurtain.color = new Color(0, 0, 0, 0);
		return main;
	}
}
