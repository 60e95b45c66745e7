using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 场景编辑器: what the editor's Unity scene held, built in code (call inside Host.LoadScene, after
/// Prefabs.register). SceneEditor with its TouchEventManager; under it the GameSceneManager with the
/// laid-out scenes, the player, and the two stages with their UI; the world the characters read,
/// camera and event system. UI positions are screen points (a screen-space canvas): only the recycle
/// bin has one, as the host's pointer passes over it (see Shell.hover).
/// </summary>
public static class EditorLayout
{
	// the bin's screen point: world (7, -4) from the camera at 72 pixels a unit
	public static readonly Vector2 binPos = new Vector2(1144, 72);

	public static SceneEditor sceneEditor()
	{
		Layouts.camera();
		Prefabs.obj("EventSystem", null, typeof(EventSystem));
		Layouts.world(null);

		GameObject go = Prefabs.obj("SceneEditor", null, typeof(TouchEventManager), typeof(SceneEditor));
		Transform sm = Prefabs.obj("GameSceneManager", go.transform, typeof(GameSceneManager)).transform;
		foreach (System.Func<Transform, GameScene> layout in Layouts.scenes.Values)
		{
			layout(sm);
		}
		// the player prefab's instance, as the maker makes it
		GameObject player = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Character/Player"));
		player.name = "Player";
		player.transform.SetParent(go.transform, false);

		// 编辑
		SceneEditStageEx s = Prefabs.obj("SceneEditStageEx", go.transform, typeof(RectTransform), typeof(SceneEditStageEx)).GetComponent<SceneEditStageEx>();
		Transform bar = Prefabs.rect("Toolbar", s.transform, 1280, 40);
		Button showPath = Prefabs.button("ShowPath", bar, "显示路径");
		showPath.onClick.AddListener(() => s.onShowPathButtonClicked(showPath));
		Prefabs.button("Test", bar, "测试", s.onTestButtonClicked);
		Prefabs.button("Save", bar, "保存", s.onSaveButtonClicked);
		Prefabs.button("Load", bar, "读取", s.onLoadButtonClicked);
		Prefabs.button("Create", bar, "创建", s.onCreateButtonClicked);

		// the save and load panels share a parent, which the stage moves to the top while one shows
		Transform panels = Prefabs.rect("Panels", s.transform, 1280, 720);
		s.saveUI = Prefabs.image("SavePanel", panels, 400, 200).gameObject;
		s.sceneNameInputUI = Prefabs.rect("SceneName", s.saveUI.transform, 300, 30).gameObject.AddComponent<InputField>();
		Prefabs.button("SaveOK", s.saveUI.transform, "确定", s.onSaveOkButtonClicked);
		Prefabs.button("SaveBack", s.saveUI.transform, "返回", s.onSaveBackButtonClicked);
		s.saveUI.SetActive(false);
		s.loadUI = Prefabs.image("LoadPanel", panels, 400, 200).gameObject;
		s.sceneDataListUI = Prefabs.rect("SceneList", s.loadUI.transform, 300, 30).gameObject.AddComponent<Dropdown>();
		Prefabs.button("LoadOK", s.loadUI.transform, "确定", s.onLoadOkButtonClicked);
		Prefabs.button("LoadBack", s.loadUI.transform, "返回", s.onLoadBackButtonClicked);
		s.loadUI.SetActive(false);
		s.createUI = Prefabs.image("CreatePanel", panels, 400, 300).gameObject;
		Prefabs.text("CreateTitle", s.createUI.transform, "创建零件");
		Prefabs.button("CreateClose", s.createUI.transform, "关闭", s.onCreateCloseButtonClicked);
		s.createUI.SetActive(false);

		// 垃圾桶: pointer enter and exit through an EventTrigger
		s.recycleBinButtonUI = Prefabs.image("RecycleBin", s.transform, 96, 96, Prefabs.sprite("recycle_bin", 96, 96));
		s.recycleBinButtonUI.transform.localPosition = binPos;
		EventTrigger et = s.recycleBinButtonUI.gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
		enter.callback.AddListener(d => s.onRecycleBinEnter());
		EventTrigger.Entry exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
		exit.callback.AddListener(d => s.onRecycleBinExit());
		et.triggers.Add(enter);
		et.triggers.Add(exit);

		// 测试
		SceneTestStage test = Prefabs.obj("SceneTestStage", go.transform, typeof(RectTransform), typeof(SceneTestStage)).GetComponent<SceneTestStage>();
		Prefabs.button("Back", test.transform, "返回", test.onBackButtonClicked);
		return go.GetComponent<SceneEditor>();
	}
}
