/*
 * Keeps every GameScene under this object in a dictionary keyed by object name, and switches which
 * one is active. Scenes come in three ways: from child objects already in the editor, from prefab
 * templates found on disk, or from saved .scene files built on a base prefab. Switching a scene
 * tears down the old one (map, scene, deactivation) and builds the new one (scene, map, actions).
 * Registered callbacks run around each switch. reset and clearAllScenes differ: the first keeps
 * the scenes but deactivates them, the second destroys them and empties the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class GameSceneManager : MonoBehaviour {
	
	private Dictionary<string, GameScene> m_scenes = new Dictionary<string, GameScene>();
	
	private GameScene m_currentScene;
	
	private string m_basePath = "Prefabs/Scenes/";
	
	public string defaultScene = "Scene1_home_day";
	
	private event beforeSceneChangeDelegate _beforeSceneChangeEvent;
	private event onSceneChangedDelegate _onSceneChangedEvent;
	public delegate void beforeSceneChangeDelegate();
	public delegate void onSceneChangedDelegate();
	
	/// <summary>
	/// Both handlers are added together, and releaseSceneEvent removes them together, so the same
	/// pair should be passed to each.
	/// </summary>
	public void registerSceneEvent(beforeSceneChangeDelegate bef,
	                               onSceneChangedDelegate chg) {
		_beforeSceneChangeEvent += bef;
		_onSceneChangedEvent += chg;
	}
	
	public void releaseSceneEvent(beforeSceneChangeDelegate bef,
	                              onSceneChangedDelegate chg) {
		_beforeSceneChangeEvent -= bef;
		_onSceneChangedEvent -= chg;
	}
	
	
	
	public GameScene currentScene {
		get {return m_currentScene;}
	}
	
	public GameScene findScene(string sceneName) {
		// Scans the dictionary values in order and returns the first match, or null when none
		// matches.
		foreach (GameScene gs in m_scenes.Values) {
			if (gs.sceneName == sceneName) {
				return gs;
			}
		}
		return null;
	}
	
	public GameScene findScene(int sceneId) {
		foreach (GameScene gs in m_scenes.Values) {
			if (gs.sceneID == sceneId) {
				return gs;
			}
		}
		return null;
	}
	
	public GameScene findScene(int type, Character character) {
		int sceneId = -1;
		
		// Type 1 maps to home, 2 to school and 3 to company. Any other type looks up id -1.
		switch (type) 
		{
		case 1:
			sceneId = character.homeId;
			break;
		case 2:
			sceneId = character.schoolId;
			break;
		case 3:
			sceneId = character.companyId;
			break;
		}
		
		return findScene(sceneId);
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}


	public void reset() {
		// clear data
		m_currentScene = null;
		
		// Every scene stays in the dictionary, so a later changeScene can rebuild it.
		foreach (GameScene gs in m_scenes.Values) {
			gs.clearMap();
			gs.releaseScene();
			gs.gameObject.SetActive(false);
		}
	}

	public Dictionary<string, GameScene> scenes {
		get {return m_scenes;}
	}

	/**
	 * 清空所有场景
	 **/
	public void clearAllScenes() {
		foreach (GameScene gs in m_scenes.Values) {
			gs.clearAllData ();
			Destroy(gs.gameObject);
		}
		m_scenes.Clear ();
	}

	public void changeSceneByType(int type) {
		// Only home (1) and school (2) are handled here, using the world player's info; other
		// types do nothing.
		if (type == 1) {
			changeScene(GameWorldManager.instance.player.subInfo.homeId);
		} else if (type == 2) {
			changeScene(GameWorldManager.instance.player.subInfo.schoolId);
		}
	}

	public void changeScene(int sceneId) {
		
		foreach (GameScene gs in m_scenes.Values) {
			if (gs.sceneID == sceneId) {
				changeScene(gs);
				return;
			}
		}
	}
	
	public void changeScene(string objName) {
		if (!m_scenes.ContainsKey(objName)) {
			return;
		}
		
		changeScene(m_scenes[objName]);
	}
	
	public void changeScene(GameScene gs) {
		if (gs == null)
			return;
		
		// The before-change callback runs only when a scene is already active. Asking for the
		// current scene again tears it down and rebuilds it.
		if (m_currentScene != null) {
			if (_beforeSceneChangeEvent != null) {
				_beforeSceneChangeEvent();
			}
			m_currentScene.clearMap();
			m_currentScene.releaseScene();
			m_currentScene.gameObject.SetActive(false);
		}
		
		m_currentScene = gs;
		m_currentScene.gameObject.SetActive(true);
		
		m_currentScene.buildScene();
		m_currentScene.buildMap();
		m_currentScene.buildActions ();
		
		if (_onSceneChangedEvent != null) {
			_onSceneChangedEvent();
		}
	}


	/**
	 * 编译调试专用
	 * 导入已经在场景中已经编辑好的场景
	 **/
	public void loadUnityEditorData() {

		for (int i=0; i < this.transform.childCount; i++) {
			GameScene gs = this.transform.GetChild(i).GetComponent<GameScene>();

			if (gs != null) {
				// Scenes are keyed by object name, so a later child with the same name replaces
				// the earlier entry.
				m_scenes[gs.name] = gs;
				gs.transform.parent = this.transform;
				gs.loadLocalData();
				gs.gameObject.SetActive(false);
			}
		}
	}

	/**
	 * 编译调试专用
	 * 导入unity模板场景
	 *
	 **/
	public void loadTemplateData() {

		DirectoryInfo dir = new DirectoryInfo(DataPathManager.prefabScenesData);
		DirectoryInfo sceneDir = new DirectoryInfo (DataPathManager.sceneData);

		foreach (FileInfo fi in dir.GetFiles()) {
			if (fi.Extension == ".prefab") {
				// The extension is stripped to form the Resources path under m_basePath. The two
				// base templates are skipped because they are not playable scenes.
				string s = fi.Name.Substring(0, fi.Name.LastIndexOf('.'));

				if (s == "BaseGameScene" || s == "NewGameScene")
					continue;

				GameScene g = ((GameObject)Instantiate(Resources.Load (m_basePath + s))).GetComponent<GameScene>();
				g.name = s;
				m_scenes[s] = g;
				g.transform.parent = this.transform;
				g.loadLocalData();
			}
		}
		
		foreach (GameScene gs in m_scenes.Values) {
			gs.gameObject.SetActive(false);
		}
	}
	
	/**
	 * 将场景信息保存到磁盘文件中去
	 **/
	public void saveData() {
		foreach (GameScene gs in m_scenes.Values) {
			gs.saveConfigData(DataPathManager.sceneData);
		}
		
		Debug.Log ("Save SceneData Ok.");
	}

	/**
	 * 从磁盘文件中读取场景数据
	 * 
	 * @return bool	磁盘中是否存有场景数据
	 **/
	public bool loadData() {
		
		DirectoryInfo dir = new DirectoryInfo (DataPathManager.sceneData);
		
		GameObject assetBase = Resources.Load (m_basePath + "BaseGameScene") as GameObject;
		GameScene baseGameScene = assetBase.GetComponent<GameScene>();
		
		// 加载磁盘中的数据
		foreach (FileInfo fi in dir.GetFiles ()) {
			if (fi.Extension == ".scene") {
				// 从预设体中创建
				GameScene g = Instantiate (baseGameScene);

				g.loadConfigData(fi.FullName);

				g.transform.parent = this.transform;
				
				m_scenes[g.name] = g;

				g.gameObject.SetActive(false);
			}
		}
				
		// The count includes scenes already in the dictionary before this call. When defaultScene
		// is missing, the first key enumerated replaces it, and Dictionary does not guarantee
		// which key that is.
		if (m_scenes.Count > 0) {

			if (!m_scenes.ContainsKey(defaultScene)) {
				foreach(string s in m_scenes.Keys) {
					defaultScene = s;
					break;
				}
			}

			Debug.Log ("Load SceneData.");
			return true;
		} else {
			return false;
		}
	}
}
