/*
 * Sets up and runs a scene for testing: it creates the player and a paths viewer, loads and builds
 * the attached GameScene, and moves the camera. Awake creates the objects and registers touch
 * callbacks, Start builds the scene, and Update applies the inspector toggles each frame. While
 * the player is shown, the camera follows it and a tap or click moves it. While the player is
 * hidden, dragging pans the camera instead. Every camera position is clamped to the scene bounds
 * by revisePosWithCamera.
 */
using UnityEngine;

public class GameSceneMaker : MonoBehaviour {

	public bool player;
	public bool showPaths;

	private Player m_player;
	private PathsViewer m_pathsViewer;
	private GameScene m_scene;

	/// <summary>
	/// Holds the previous value of the player toggle, so that _updateVisible acts only on the frame
	/// the toggle changes.
	/// </summary>
	private bool m_visibleFlag = true;

	private string playerPath = "Prefabs/Character/Player";
	private string pathsViewerPath = "Prefabs/Tools/PathsViewer";

	private TouchEventManager m_touchEventManager;	// 触屏系统控制

	private Vector2 m_camSize;

	private Vector3 m_screenTouchDownPos;
	
	private float m_camMoveTimer;
	private float m_camMoveTotalTime;
	private Vector3 m_camMoveDest;
	private Vector3 m_camOldPos;


	void Awake() {
		DataPathManager.init ();
		PrefabFactory.instance.load ();

		m_player = Instantiate (Resources.Load<GameObject> (playerPath)).GetComponent<Player> ();

		m_pathsViewer = Instantiate (Resources.Load<GameObject> (pathsViewerPath)).GetComponent<PathsViewer> ();

		m_scene = GetComponent<GameScene> ();

		Vector2 v = new Vector2 ();
		Camera c = Camera.main;
		v.x = Screen.width;
		v.y = Screen.height;
		// World position of the screen's top-right corner, worked out once here;
		// revisePosWithCamera uses it as the camera's half-extent on each axis.
		m_camSize = c.ScreenToWorldPoint (v);

		// 触屏事件注册
		m_touchEventManager = GetComponent<TouchEventManager> ();
		m_touchEventManager.registerScreenTouchEvent (_onScreenTouchDown,
		                                              _onScreenTouchUp,
		                                              _onScreenTouchDrag,
		                                              _onScreenDoubleTouched);


		m_player.init ();
	}

	// Use this for initialization
	void Start () {
		m_scene.loadLocalData ();
		m_scene.buildScene ();
		m_scene.buildMap ();

		// Configuration is saved only when the built scene has parts.
		if (m_scene.parts.Count > 0) {
			m_scene.saveConfigData(DataPathManager.sceneData);
		}

		if (m_scene.gateway != null) {
			m_player.immediatelyMoveTo(m_scene);
		}
	}
	
	// Update is called once per frame
	void Update () {
		m_player.gameObject.SetActive (player);
		m_pathsViewer.visible = showPaths;

		_updateVisible ();
		_updatePlayerMovement ();
		
		if (m_camMoveTotalTime > 0) {
			_updateCameraMovement(Time.deltaTime);
		}
	}

	void _updateVisible() {
		// When the player is hidden, it is halted once. When it is shown again, the camera eases
		// over 0.25 seconds towards the player's clamped position.
		if (m_visibleFlag && !player) {
			m_visibleFlag = false;
			m_player.halt ();
		} else if (!m_visibleFlag && player) {
			moveCamera(revisePosWithCamera(m_player.transform.position), 0.25f);
			m_visibleFlag = true;
		}

	}

	void _updatePlayerMovement() {
		if (!player) {
			return;
		}

		m_player.update (Time.deltaTime);

		// A left click or the first touch beginning this frame tells the player to move.
		if (Input.GetMouseButtonDown (0) || (Input.touchCount > 0 && Input.GetTouch (0).phase == TouchPhase.Began)) {
			m_player.move();
		}

		// 调整摄像机
		Camera.main.transform.position = revisePosWithCamera (m_player.transform.position);
	}


	/****************************
	 * 调整Player位置
	 ***************************/
	public Vector3 revisePosWithCamera(Vector3 p) {
		// Scene edges are taken from its centre offset plus or minus half its size, so offset.x 0
		// and size.x 20 give l = -10 and r = 10.
		float u = m_scene.offset.y + m_scene.size.y * 0.5f;
		float d = m_scene.offset.y - m_scene.size.y * 0.5f;
		float r = m_scene.offset.x + m_scene.size.x * 0.5f;
		float l = m_scene.offset.x - m_scene.size.x * 0.5f;

		Vector3 p1 = Camera.main.transform.position;

		p1.x = p.x;
		p1.y = p.y;

		// With r = 10 and m_camSize.x = 4, a target x of 8 is pulled back to 6. The lower bound is
		// checked second, so it wins when the scene is narrower than the view.
		if (p1.x + m_camSize.x > r) {
			p1.x = r - m_camSize.x;
		}
		if (p1.x - m_camSize.x < l) {
			p1.x = l + m_camSize.x;
		}
		
		if (p1.y + m_camSize.y > u) {
			p1.y = u - m_camSize.y;
		}
		if (p1.y - m_camSize.y < d) {
			p1.y = d + m_camSize.y;
		}

		return p1;
	}

	public void moveCamera(Vector3 dest, float time = 0) {
		dest.z = Camera.main.transform.position.z;
		// A time of zero jumps the camera at once. Any other time records the start and
		// destination for _updateCameraMovement, and z always stays at the camera's current depth.
		if (time == 0) {
			Camera.main.transform.position = dest;
		} else {
			m_camMoveTotalTime = time;
			m_camMoveTimer = 0;
			m_camMoveDest = dest;
			m_camOldPos = Camera.main.transform.position;
		}
	}

	void _updateCameraMovement(float deltaTime) {
		// Once less than 0.001 seconds remain, the camera snaps to the destination. Setting the
		// total time to zero also stops Update from calling this method.
		if (m_camMoveTotalTime - m_camMoveTimer < 0.001f) {
			m_camMoveTotalTime = 0;
			Camera.main.transform.position = m_camMoveDest;
		} else {
			// The fraction of time elapsed, for example 0.125 of 0.25 giving 0.5, is shaped by the
			// curve. It then scales the full displacement from the start position.
			float u = Func.curve_fastSlow(m_camMoveTimer / m_camMoveTotalTime, 1);

			Vector3 delta = m_camMoveDest - m_camOldPos;
			float m = delta.magnitude;
			delta.Normalize ();
			Camera.main.transform.position = m_camOldPos + delta * u * m;
		}

		// The timer advances after it is used, so the first frame of a move is drawn at fraction
		// 0.
		m_camMoveTimer += deltaTime;
	}






	/***********************
	 *  触屏事件处理
	 ***********************/

	private void _onScreenTouchDrag(Vector3 touchPos) {
		
		if (player) {
			return;
		}

		// The offset is measured from the touch-down position and moves the camera the opposite
		// way, so the view follows the finger.
		Vector3 d = touchPos - m_screenTouchDownPos;
		
		Vector3 v = Camera.main.transform.position;
		v.x -= d.x;
		v.y -= d.y;
		
		Camera.main.transform.position = revisePosWithCamera (v);
	}

	private void _onScreenTouchDown(Vector3 touchPos) {
		if(player) {
			return;
		}
		
		m_screenTouchDownPos = touchPos;
	}
	
	private void _onScreenTouchUp(Vector3 touchPos)
	{
	}

	private void _onScreenDoubleTouched(Vector3 touchPos)
	{
	}
	
	/***********************
	 *  触屏事件处理 end
	 ***********************/
}
