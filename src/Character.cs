/*
 * Runs one character in the scene each frame. It pushes face settings to the animator, moves the
 * character along map paths, shows speech bubbles and attribute-gain popups, and scales its audio
 * by distance to the player. Scene actions are filtered by permission, attribute checks and
 * gateway rules into a table per part, then flattened into one index by action id. When the action
 * controller has a next action and no current one, the character books a seat at that action's
 * part, walks there, and on arrival readies and starts the action, or waits for an animation
 * first. Entering, changing or leaving a scene cancels pending actions and clears transient state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

using System.Xml;
using System;

/// <summary>
/// Awake fetches this component with GetComponent and uses it at once without a null check, so the
/// attribute has to guarantee it exists.
/// </summary>
[RequireComponent (typeof(PathMovementController))]
public class Character : Part {

	/// <summary>
	/// faceId and faceAgeType are copied to the animator in update whenever they differ. A value
	/// set through setFace or setFaceAgeType lasts only until the next update puts the field value
	/// back.
	/// </summary>
	public int cId;
	public int faceId;
	public int faceAgeType;

	/// <summary>
	/// Seconds each spoken line stays in the bubble before the next queued line or the close.
	/// </summary>
	public float speakTime = 1.5f;
	/// <summary>
	/// Popup lifetime in seconds; it is also the divisor that fades alpha from 1 down to 0.
	/// </summary>
	public float attributeUpUITime = 1f;
	/// <summary>
	/// Upward drift of the popup in local units per second.
	/// </summary>
	public float attributeUpSpeed = 40f;

	/// <summary>
	/// Awake stores uiConUp's local position and uses it as the start point for all three attribute
	/// popups.
	/// </summary>
	public RectTransform uiSpeakFrame;
	public RectTransform uiCanvas;
	public Text uiSpeakText;
	public RectTransform uiConUp;
	public RectTransform uiWisUp;
	public RectTransform uiCharmUp;

	public Thinker thinker;
	/// <summary>
	/// Added to the map point when placing the character, and subtracted from the transform when
	/// moveTo finds the current map point.
	/// </summary>
	public Vector2 posOffset;
	//动作动画播放器
	protected CharacterAnimator m_animator;
	private PathMovementController m_movement;

	/// <summary>
	/// Filled by reference through Map.getVerticalLineIntersection in moveTo and immediatelyMoveTo;
	/// the values carry over from call to call.
	/// </summary>
	private Vector2 m_lastOrigin;		//临时使用的路径
	private Vector2 m_lastDest;			//临时使用的路径
	protected AudioPlayer m_audioPlayer;

	private List<Word> m_wordList = new List<Word>();
	private float m_speakTimer = 0;//说话时间计时器
	private float m_upUITimer = 0;//升属性时间计时器
	private Vector3 m_upUIPos;
	private RectTransform m_currentUpUI;
	private Word m_currentWord;
	/// <summary>
	/// The z captured in Awake. init, resetLayer and _resetInfo restore it, and xml_save writes it
	/// as the z attribute.
	/// </summary>
	private float m_layer;//初始Z轴
	/// <summary>
	/// The queued action the character is walking toward. A seat is booked at its part while this
	/// is set.
	/// </summary>
	private Action m_targetAct;//目标动作
	/// <summary>
	/// The animation whose continue event should start the action. Cleared by any continue event
	/// and by the start of any move.
	/// </summary>
	private AnimState m_waitAnim;//等待动画

	//角色想要执行的动作
	protected Dictionary<int,Action> m_actions = new Dictionary<int, Action> ();
	//角色可做的操作
	protected Dictionary<Part,Dictionary<int,Action>> m_actionDict = new Dictionary<Part, Dictionary<int, Action>> ();

	/// <summary>
	/// Sets the Part type tag and partId 1 when the object is created, before Awake runs.
	/// </summary>
	public Character(){
		m_type = Part.Type.CHARACTER;
		partId = 1;
	}

	public delegate void onMoveStartDelegate();
	public delegate void onMoveStopDelegate();
	public delegate void onActionUpdateDelegate(Part p);
	public delegate void onActionClassUpdateDelegate(Part p, bool isAdd);
	public delegate void onActionClassResetDelegate();
	public delegate void onLeaveSceneDelegate(Character character, GameScene targetScene);

	/// <summary>
	/// Each event is raised only after a null check, so having no subscribers is fine.
	/// </summary>
	private event onMoveStopDelegate _onMoveStopEvent;
	private event onMoveStartDelegate _onMoveStartEvent;
	private event onActionUpdateDelegate _onActionUpdate;
	private event onActionClassUpdateDelegate _onActionClassUpdate;
	private event onActionClassResetDelegate _onActionClassReset;
	private event onLeaveSceneDelegate _onLeaveSceneEvent;

	protected virtual void onMoveStart(){}
	protected virtual void onMoving(){}
	protected virtual void onMoveEnd(){}
	protected virtual void onVerticalMovement(bool isVer){}

	/// <summary>
	/// These properties read m_animator, so they work only after Awake has set it.
	/// </summary>
	public CharacterAnimator.State state{ get{return m_animator.state;} }
	public CharacterAnimator.StateType stateType{get{ return m_animator.currentStateType; } }
	public Sprite faceSprite{get{return m_animator.faceSprite;}}
	public virtual bool canChangeScene{get{ return true;}}
	
	public float layer{ get{ return m_layer; } }
	//真正的家在Location_HOME里
	public virtual int homeId{
		get{
			return -1;
		}
	}
	//真正的学校在Location_SCHOOL里
	public virtual int schoolId{
		get{
			return -1;
		}
	}
	public virtual int companyId{
		get{
			return -1;
		}
	}
	/// <summary>
	/// Returns the live dictionary itself, so readers see later rebuilds and diffs.
	/// </summary>
	public Dictionary<Part,Dictionary<int,Action>> actionDict{get{ return m_actionDict; }}
	/// <summary>
	/// Null in the base, yet init, update paths and scene methods call it without checks, so a
	/// derived class must supply a controller.
	/// </summary>
	public virtual ActionController actController{get{return null;}}
	public virtual GameScene locatedScene{get{return null;}}

	public void registerMoveEvent(onMoveStartDelegate startEvent,onMoveStopDelegate stopEvent){
		_onMoveStartEvent += startEvent;
		_onMoveStopEvent += stopEvent;
	}
	/// <summary>
	/// Removing works only with the same delegate instances that were registered.
	/// </summary>
	public void releaseMoveEvent(onMoveStartDelegate startEvent,onMoveStopDelegate stopEvent){
		_onMoveStartEvent -= startEvent;
		_onMoveStopEvent -= stopEvent;
	}
	public void registerActionEvent(onActionUpdateDelegate act, onActionClassUpdateDelegate actClass, onActionClassResetDelegate reset){
		_onActionUpdate += act;
		_onActionClassUpdate += actClass;
		_onActionClassReset += reset;
	}
	public void releaseActionEvent(onActionUpdateDelegate act, onActionClassUpdateDelegate actClass, onActionClassResetDelegate reset){
		_onActionUpdate -= act;
		_onActionClassUpdate -= actClass;
		_onActionClassReset -= reset;
	}
	public void registerLeaveSceneEvent(onLeaveSceneDelegate del){
		_onLeaveSceneEvent += del;
	}
	public void releaseLeaveSceneEvent(onLeaveSceneDelegate del){
		_onLeaveSceneEvent -= del;
	}
	/// <summary>
	/// m_movement and m_animator must exist before idle() plays on the animator. m_audioPlayer is
	/// fetched after idle, so idle's stopAudio call is skipped here.
	/// </summary>
	void Awake(){
		m_movement = transform.GetComponent<PathMovementController> ();
		m_movement.registerEvent (_onFlip, _onMoveStart, _onMoveEnd,_onVerticalMovement);
		m_animator = GetComponentInChildren<CharacterAnimator> ();
		idle ();
		m_layer = transform.position.z;
		m_audioPlayer = GetComponent<AudioPlayer> ();
		m_upUIPos = uiConUp.localPosition;
	}

	void Start () {
	}

	void Update(){
	}
	//Awake执行后执行
	public virtual void init(){
		// Subscribes the callbacks that clear m_targetAct or stop walking, then puts z back to the
		// layer captured in Awake.
		actController.registerActionStartEvent (_onActionStart);
		actController.registerActionEndedEvent (_onActionEnded);
		actController.registerActionSupplementEvent (_onActionSupplement);
		actController.registerActionInterruptedEvent (_onActionInterrupted);
		actController.registerNextActionCanceledEvent (_onNextActionCanceled);
		actController.registerPassiveActionStartEvent (_onPassiveActionStart);
		m_animator.registerEvent(_onAnimContinue);
		Vector3 pos = transform.position;
		pos.z = m_layer;
		transform.position = pos;
	}

	public void resetInfo(){
		// Runs the shared reset first, then the hook for the derived class.
		_resetInfo ();
		_onResetInfo ();
	}

	protected void _resetInfo(){
		// Clears speech, popups, both action tables, movement and the think box. It fires no
		// action-list events, so listeners are not told the tables are empty.
		if ( m_audioPlayer != null ){
			m_audioPlayer.stopAudio();
		}
		Vector3 pos = transform.position;
		pos.z = m_layer;
		transform.position = pos;
		uiConUp.localPosition = m_upUIPos;
		uiWisUp.localPosition = m_upUIPos;
		uiCharmUp.localPosition = m_upUIPos;
		uiConUp.gameObject.SetActive(false);
		uiWisUp.gameObject.SetActive(false);
		uiCharmUp.gameObject.SetActive(false);
		m_upUITimer = 0;
		m_speakTimer = 0;
		// With the timer at 0 _updateSpeak never closes the bubble, so it closes here.
		uiSpeakFrame.gameObject.SetActive(false);
		m_targetAct = null;
		m_waitAnim = null;
		m_wordList.Clear ();
		m_actionDict.Clear ();
		m_actions.Clear ();
		halt ();
		thinkEnd ();
	}
	protected virtual void _onResetInfo(){}

	/// <summary>
	/// Driven by frame time. Movement is stepped first so that onMoving and the move callbacks see
	/// the new state, and _updateActMovement then checks for a new next action.
	/// </summary>
	public override void update(float deltaTime){
		if ( faceId != m_animator.faceId ){
			m_animator.faceId = faceId;
		}
		if ( faceAgeType != m_animator.faceAgeType ){
			m_animator.faceAgeType = faceAgeType;
		}
		m_movement.update (deltaTime);
		if ( m_movement.state == PathMovementController.State.Move ){
			onMoving();
		}

		_updateUIDirection ();
		_updateSpeak (Time.deltaTime);
		_updateActMovement ();
		_onUpdate (deltaTime);
		_updateAttributeUpUI ();
		_audioDecay ();
	}

	public void onGameTimeUpdate(float gameDeltaTime){
		// The game clock, not frame time, drives the action controller, so actions follow game
		// speed while movement and UI follow real frames.
		actController.update (gameDeltaTime);
		_onGameTimeUpdate (gameDeltaTime);
	}

	private void _updateAttributeUpUI(){
		// Frozen while the system is paused. With time 1 and speed 40, after 0.25 s the timer
		// reads 0.75, the popup has risen 10 units and every child image has alpha 0.75.
		if ( GameWorldManager.instance.system.pause ){
			return;
		}
		float deltaTime = Time.deltaTime;
		if (m_upUITimer > 0) {
			m_upUITimer -= deltaTime;
			if ( m_upUITimer <= 0 ){
				m_upUITimer = 0;
				m_currentUpUI.localPosition = m_upUIPos;
				m_currentUpUI.gameObject.SetActive(false);
			}else{
				Vector3 pos = m_currentUpUI.localPosition;
				pos.y += attributeUpSpeed*deltaTime;
				m_currentUpUI.localPosition = pos;
				Color color = Color.white;
				color.a = m_upUITimer / attributeUpUITime;
				Image[] images = m_currentUpUI.GetComponentsInChildren<Image> ();
				foreach ( Image image in images ){
					image.color = color;
				}
			}
		}
	}
	protected void _showUpUI(int type){
		// Only one popup shows at a time; a request is dropped while one is still fading. Type 0
		// is constitution, 1 wisdom, 2 charm.
		if (m_upUITimer > 0) {
			return;
		}
		switch (type) {
		case 0:
			m_currentUpUI = uiConUp;
			break;
		case 1:
			m_currentUpUI = uiWisUp;
			break;
		case 2:
			m_currentUpUI = uiCharmUp;
			break;
		default:
			break;
		}
		m_upUITimer = attributeUpUITime;
		m_currentUpUI.gameObject.SetActive (true);
	}
	protected virtual void _onUpdate(float deltaTime){}
	protected virtual void _onGameTimeUpdate(float gameDeltaTime){}
	public virtual bool scenePermission(GameScene gs){
		return true;
	}
	public void onYearChanged(int addYear){
		// These forwarders pass calendar changes to hooks that derived classes override.
		_onYearChanged (addYear);
	}
	public void onSeasonChanged(int addSeason){
		_onSeasonChanged (addSeason);
	}
	public void onDayChanged(int addDay){
		_onDayChanged (addDay);
	}
	public void onHourChanged(int addHour){
		_onHourChanged (addHour);
	}
	public void onMinuteChanged(int addMinute){
		_onMinuteChanged (addMinute);
	}
	protected virtual void _onYearChanged(int addYear){}
	protected virtual void _onSeasonChanged(int addSeason){}
	protected virtual void _onDayChanged(int addDay){}
	protected virtual void _onHourChanged(int addHour){}
	protected virtual void _onMinuteChanged(int addMinute){}
	protected virtual void _onLeaveScene(GameScene targetScene){
	}
	protected virtual void _onEnterScene(GameScene currentScene){}
	protected virtual void _onSceneChanged(GameScene scene){}

	public void setFace(int faceId){
		m_animator.faceId = faceId;
	}
	public void setFaceAgeType( int faceAgeType ){
		m_animator.faceAgeType = faceAgeType;
	}
	public void setLayer(float targetZ, bool front){
		Vector3 p = transform.position;
		// For a target z of 5, front gives 4.98 and back gives 5.02, which keeps the character
		// just off the reference plane.
		p.z = targetZ + ( front ? -0.02f : 0.02f );
		transform.position = p;
	}
	public Action getAction(int idx, Part classPart = null){
		// Without classPart it looks in the flattened index; with one it looks only in that part's
		// table. Either way a missing id gives null.
		if ( classPart == null ){
			if ( !m_actions.ContainsKey(idx)){
				return null;
			}else{
				return m_actions[idx];
			}
		}
		if ( !m_actionDict.ContainsKey( classPart ) || !m_actionDict[classPart].ContainsKey(idx) ){
			return null;
		}else{
			return m_actionDict[classPart][idx];
		}
	}
	public void resetLayer(){
		Vector3 p = transform.position;
		p.z = m_layer;
		transform.position = p;
	}
	//speak
	public void say(string text, int weight = 0){
		// A line that arrives while another is showing replaces it only if its weight is strictly
		// higher. In that case the timer restarts and the queue is cleared. Otherwise it can only
		// overwrite the first queued line if it outranks that line. The talk sound plays on every
		// call, even when the line is dropped.
		if (m_speakTimer > 0)
		{ // speaking
			if(weight > m_currentWord.weight){ // play now
				m_currentWord = new Word(text,weight);
				m_speakTimer = speakTime;
				_say(text);
				m_wordList.Clear();
			}else if(m_wordList.Count > 0 && weight > m_wordList[0].weight){
				m_wordList[0].text = text;
				m_wordList[0].weight = weight;
			}
		}else{ // new
			uiSpeakFrame.gameObject.SetActive(true);
			m_speakTimer = speakTime;
			m_currentWord = new Word(text,weight);
			_say(text);
		}
		if ( m_audioPlayer != null ){
			m_audioPlayer.playAudio(1, true, 0f);
		}
	}
	//直接说
	private void _say(string text) {
		uiSpeakText.text = text;
	}

	public void think( string imageName, float time = 0 ){
		thinker.openThinkBox (imageName,time);
	}
	public void thinkEnd(){
		thinker.closeThinkBox ();
	}

	/// <summary>
	/// Sits down.
	/// </summary>
	/// <param name="isFront">If set to <c>true</c> look at viewer.</param>
	/// <param name="isRight">If set to <c>true</c> right.</param>
	public AnimState sitDown(bool isFront, bool isRight, bool skip = false){
		// skip picks the alternate clip name for the same pose.
		if (isFront) {
			m_animator.play ( skip ? "Sitting_Front" :"Sit_Front");
		} else {
			m_animator.play ( skip ? "Sitting_Back" : "Sit_Back");
		}
		// A negative val times scale.x means the facing is wrong. For example, isRight with
		// scale.x = -1 gives -1, so x flips to 1. Otherwise the scale is left alone.
		int val = isRight?1:-1;
		Vector3 scale = transform.localScale;
		if ( val * scale.x < 0 ){
			scale.x *= -1;
			transform.localScale = scale;
		}
		if ( m_audioPlayer != null ){
			m_audioPlayer.playAudio (2, false, 0f);
		}
		// The returned clip can be passed to waitAnim so that the action starts when this
		// animation's continue event fires.
		return m_animator.currentAnim;
	}
	public AnimState sleep(bool isRight, bool skip = false){
		m_animator.play ( skip ? "Sleeping" :"Sleep");
		int val = isRight?1:-1;
		Vector3 scale = transform.localScale;
		if ( val * scale.x < 0 ){
			scale.x *= -1;
			transform.localScale = scale;
		}
		if ( m_audioPlayer != null ){
			m_audioPlayer.playAudio (3, false, 0f);
		}
		return m_animator.currentAnim;
	}
	//放空
	public void idle(){
		// Used as the neutral pose in Awake and immediatelyMoveTo; it also silences any running
		// sound.
		m_animator.play ("Idle_Front");
		if ( m_audioPlayer != null ){
			m_audioPlayer.stopAudio ();
		}
	}
	public void act( bool isRight ){
		// Plays the back-facing idle and turns the character to the given side, without playing a
		// sound.
		m_animator.play ("Idle_Back");
		int val = isRight?1:-1;
		Vector3 scale = transform.localScale;
		if ( val * scale.x < 0 ){
			scale.x *= -1;
			transform.localScale = scale;
		}
	}
	public void onBookSeatEmpty( Part p ){
		// Whether a seat at the part frees up or is taken, the character books again and walks to
		// the seat position returned.
		moveTo (p.bookSeat (this));
	}

	public void onBookSeatEngaged( Part p ){
		moveTo (p.bookSeat (this));
	}

	public void leaveScene(GameScene targetScene){	// 离开场景前调用
		// The derived-class hook runs before outside listeners.
		_onLeaveScene (targetScene);
		if (_onLeaveSceneEvent != null) {
			_onLeaveSceneEvent (this, targetScene);
		}
	}

	public void enterScene(GameScene currentScene){	// 进入场景后调用
		// Drops the queued and current actions by force, clears state, and rebuilds the action
		// table for the new scene. Unlike onSceneChanged, it does not raise the class-reset event.
		actController.cancelNextAction ();
		actController.cancelCurrentAction (ActionController.InterruptType.Compel,true);
		_resetInfo ();
		_rebuildActions (currentScene);
		_onEnterScene (currentScene);
	}

	public void onSceneChanged( GameScene scene ){
		actController.cancelNextAction ();
		actController.cancelCurrentAction (ActionController.InterruptType.Compel,true);
		_resetInfo ();
		_rebuildActions (scene);
		if ( _onActionClassReset != null ){
			_onActionClassReset.Invoke();
		}
		_onSceneChanged(scene);
	}

	public void onLeaveGameSceneStage(){
		// Works like resetInfo but cancels actions first, and leaves the action tables empty until
		// a rebuild.
		actController.cancelNextAction ();
		actController.cancelCurrentAction (ActionController.InterruptType.Compel,true);
		_resetInfo ();
		_onResetInfo ();
	}

	protected void _rebuildActions(GameScene scene){
		// An action is kept only if its part permits this character and the controller accepts its
		// attributes. For a Gateway, the character must also be able to change scene and be
		// allowed into the scene with id ActionId minus GameScene.actIdFlag. The stored items are
		// clones. Dictionary.Add throws if one part lists the same id twice.
		m_actionDict.Clear();
		foreach (Part part in scene.actionDict.Keys) {
			foreach ( Action act in scene.actionDict[part] ){
				if ( !act.part.permission(this) || !actController.checkAttribute (act)){
					continue;
				}
				if ( act.part is Gateway ){
					if ( !canChangeScene || !scenePermission(GameWorldManager.instance.sceneManager.findScene( act.data.ActionId-GameScene.actIdFlag ))){
						continue;
					}
				}
				if ( !m_actionDict.ContainsKey(part) ){
					m_actionDict[part] = new Dictionary<int, Action>();
				}
				m_actionDict[part].Add (act.data.ActionId, act.clone ());
			}
		}
		// Refreshes the flat index only; no action events fire here.
		_onActListUpdate ();
	}

	public void updateActionList(GameScene scene){
		// Diffs each part that the scene lists. A part new to the character gets an empty table
		// first. If that table ends up empty, it is removed, and a removal event fires only if the
		// part existed before. A new, non-empty part fires an add event after the per-part action
		// event. For example, a new part with two allowed actions raises an action update, then a
		// class update with isAdd true.
		foreach (Part part in scene.actionDict.Keys) {
			bool isAdd = false;
			if ( !m_actionDict.ContainsKey(part) ){
				m_actionDict[part] = new Dictionary<int, Action>();
				isAdd = true;
			}
			if ( isActListUpdate(m_actionDict[part], scene.actionDict[part]) ){
				_onActListUpdate(part);
			}
			if ( m_actionDict[part].Count == 0 ){
				m_actionDict.Remove(part);
				if ( !isAdd ){
					_onActPartUpdate(part,false);
				}
			}else{
				if ( isAdd ){
					_onActPartUpdate(part,true);
				}
			}
		}
	}
	// true when changed
	private bool isActListUpdate( Dictionary<int,Action> myActList, List<Action> sceneActList){
		// Existing entries are removed when they no longer pass the checks used by
		// _rebuildActions. Missing entries that pass are added as clones. Any removal or addition
		// makes the result true.
		bool isChanged = false;
		foreach (Action act in sceneActList) {
			if ( myActList.ContainsKey (act.data.ActionId) ){
				if ( !act.part.permission(this) || !actController.checkAttribute (act)){
					isChanged = true;
					myActList.Remove (act.data.ActionId);
				}else{
					if ( act.part is Gateway ){
						if ( !canChangeScene || !scenePermission(GameWorldManager.instance.sceneManager.findScene( act.data.ActionId-GameScene.actIdFlag ))){
							isChanged = true;
							myActList.Remove (act.data.ActionId);
						}
					}
				}
			} else {
				if ( !act.part.permission(this) || !actController.checkAttribute (act)){
					continue;
				}
				if ( act.part is Gateway ){
					if ( !canChangeScene || !scenePermission(GameWorldManager.instance.sceneManager.findScene( act.data.ActionId-GameScene.actIdFlag ))){
						continue;
					}
				}
				isChanged = true;
				myActList.Add (act.data.ActionId, act.clone());
			}
		}
		return isChanged;
	}

	private void _onActPartUpdate(Part part, bool isAdd){
		// Rebuilds the flat index before notifying, so handlers can already read the new actions
		// through getAction.
		_onActListUpdate ();
		if (_onActionClassUpdate != null) {
			_onActionClassUpdate (part, isAdd);
		}
	}
	private void _onActListUpdate(Part part){
		_onActListUpdate ();
		if (_onActionUpdate != null) {
			_onActionUpdate (part);
		}
	}
	private void _onActListUpdate(){
		// Later parts overwrite earlier ones that share an action id. Which part wins follows the
		// dictionary's enumeration order.
		m_actions.Clear ();
		foreach (Part part in m_actionDict.Keys) {
			foreach ( Action act in m_actionDict[part].Values ){
				m_actions[act.data.ActionId] = act;
			}
		}
	}

	public void immediatelyMoveTo(Vector2 destination, bool isRight){
		// Stops any path and snaps the character to the map line found below the destination, or
		// to the raw point if none is found. It then adds posOffset and sets the scale sign and
		// the movement facing to isRight.
		m_movement.halt ();
		idle ();
		Vector3 position = transform.position;
		if (Map.instance.getVerticalLineIntersection (destination, ref m_lastDest)) {
			position.x = m_lastDest.x;
			position.y = m_lastDest.y;
		} else {
			position.x = destination.x;
			position.y = destination.y;
		}
		transform.position = position + (Vector3)posOffset;
		if (transform.localScale.x > 0 && !isRight || transform.localScale.x < 0 && isRight) {
			Vector3 scale = transform.localScale;
			scale.x *= -1;
			transform.localScale = scale;
		}
		m_movement.setFacingRight (isRight);
	}

	public void immediatelyMoveTo(GameScene gs){
		immediatelyMoveTo (gs.gateway.transform.position, gs.gateway.isRight);
	}

	public void immediatelyMoveTo(Part part, bool isRight){
		immediatelyMoveTo (part.transform.position, isRight);
	}

	public void halt()
	{
		m_movement.halt ();
	}

	public bool moveTo(Vector2 destination)
	{
		// The movement is told the current facing so it can raise flips against it.
		m_movement.setFacingRight( transform.localScale.x >= 0 );
		Map mapInst = Map.instance;
		bool onMap = mapInst.getVerticalLineIntersection (destination, ref m_lastDest);
		if ( onMap ){
			// The origin is the transform minus posOffset, with y raised 0.01 above that point.
			onMap = mapInst.getVerticalLineIntersection( transform.position - new Vector3(posOffset.x,posOffset.y-0.01f), ref m_lastOrigin );
		}
		// A false return means there is no distance to travel; callers treat it as already
		// arrived.
		if ( (m_lastDest - m_lastOrigin).magnitude <= 0.001f ){
			return false;
		}
		if (onMap ) {
			// Temporary nodes are added for the two endpoints and removed again after the search.
			Map.Node head = mapInst.addSingleNode( m_lastOrigin );
			Map.Node tail = mapInst.addSingleNode( m_lastDest );
			if( head != null && tail != null){
				Vector3[] posArray;
				if( Map.instance.getShortestPathPoints( head, tail, out posArray, posOffset ) ){
					m_movement.move (posArray);
				}
			}
			mapInst.removeSingleNode (head);
			mapInst.removeSingleNode (tail);
		}
		return true;
	}

	public void waitAnim(AnimState anim){
		m_waitAnim = anim;
	}

	private void _onAnimContinue(AnimState anim){
		// The action starts only if the awaited clip is the one that continued. Any continue event
		// clears the wait.
		if ( m_waitAnim == anim ){
			actController.startAction ();
		}
		m_waitAnim = null;
	}

	private void _updateActMovement(){
		//动作开始或者开始时
		if ( actController.currentAct == null &&
			actController.nextAct != null && m_targetAct != actController.nextAct ){
			if ( m_targetAct != null ){
				m_targetAct.part.cancelBookSeat ( this );
			}
			m_targetAct = actController.nextAct;
			if (!moveTo (m_targetAct.part.bookSeat (this))) {
				_onArrivedTargetAct ();
			}
		}
	}

	private void _onArrivedTargetAct(){
		// Clears the target, then starts the action if the controller is ready and no animation is
		// being awaited.
		m_targetAct = null;
		if ( actController.readyAction () && m_waitAnim == null ){
			actController.startAction ();
		}
	}

	//动作回调
	private void _onActionStart(Action act){
	}

	private void _onActionEnded(Action act){
	}

	private void _onActionSupplement(Action act){
	}

	private void _onPassiveActionStart(Action act){
		// A passive action stops any walk toward a booked seat.
		m_targetAct = null;
		halt ();
	}

	private void _onNextActionCanceled(Action act){
		m_targetAct = null;
	}

	private void _onActionInterrupted(Action act, ActionController.InterruptType type){
		m_targetAct = null;
		// Only the player speaks interruption reasons. Weight 1 lets them replace a weight-0 line
		// at once.
		if ( this is Player ){
			switch ( type ){
			case ActionController.InterruptType.NoMoney:
				say("并木有钱",1);
				break;
			case ActionController.InterruptType.NoEnergy:
				say("好累啊,还是不做了",1);
				break;
			case ActionController.InterruptType.NoSeat:
				say("= =位置被占了...",1);
				break;
			default:
				break;
			}
		}
	}

	private void _updateSpeak( float deltaTime ){
		// With speakTime 1.5, the bubble closes 1.5 s after a line, or the first queued line takes
		// over for another 1.5 s.
		if (m_speakTimer > 0) {//正在说话
			if ((m_speakTimer -= deltaTime) <= 0) {
				if(m_wordList.Count > 0){
					m_currentWord = m_wordList[0];
					_say(m_currentWord.text);
					m_wordList.Remove(m_currentWord);
					m_speakTimer = speakTime;
				}else{
					m_speakTimer = 0;
					uiSpeakFrame.gameObject.SetActive(false);
				}
			}
		}
	}

	private void _onMoveStart(){
		// Clearing m_waitAnim keeps a pending animation from starting an action in the middle of a
		// walk.
		m_animator.play ("Run");
		m_waitAnim = null;
		if (m_audioPlayer) {
			m_audioPlayer.playAudio (0, false, 0f);
		}
		onMoveStart ();
		if (_onMoveStartEvent != null) {
			_onMoveStartEvent ();
		}
	}

	private void _onMoveEnd(){
		//到达目的地后
		m_animator.play ("Idle_Front");
		if ( m_audioPlayer != null ){
			m_audioPlayer.stopAudio ();
		}
		if ( m_targetAct != null ){
			// Counts as arrived only if the target is still the controller's next action and the
			// part lies within 0.001 of the character in x and y. Otherwise the old seat is
			// released and the current next action is booked and walked to.
			if ( actController.nextAct == m_targetAct &&((Vector2)m_targetAct.part.transform.position-(Vector2)transform.position).magnitude  <= 0.001f){
				_onArrivedTargetAct();
			}else{
				m_targetAct.part.cancelBookSeat ( this );
				m_targetAct = actController.nextAct;
				if (!moveTo (m_targetAct.part.bookSeat (this))) {
					_onArrivedTargetAct ();
				}
			}
		}
		onMoveEnd ();
		if (_onMoveStopEvent != null) {
			_onMoveStopEvent ();
		}
	}

	private void _onFlip(bool isRight){
		// isRight is ignored; each flip event toggles the x-scale sign.
		Vector3 scale = transform.localScale;
		scale.x *= -1;
		transform.localScale = scale;
	}

	private void _updateUIDirection(){
		// Flips the canvas whenever its x-scale sign differs from the character's, so both signs
		// stay the same.
		if (transform.localScale.x * uiCanvas.transform.localScale.x < 0) {
			Vector3 scale = uiCanvas.transform.localScale;
			scale.x *= -1;
			uiCanvas.transform.localScale = scale;
		}
	}

	private void _onVerticalMovement(bool isVer){
		// While moving vertically, the character is set just behind the stair's z; afterward it
		// returns to its own layer. With no Stair in the scene, z is left alone.
		Stair stair = FindObjectOfType<Stair> ();
		if (stair != null) {
			if (isVer) {
				setLayer( stair.transform.position.z, false);
			} else {
				resetLayer();
			}
		}
		onVerticalMovement (isVer);
	}

	/// <summary>
	/// Binary save and load do nothing here; state goes through xml_save and xml_load.
	/// </summary>
	protected override void _onLoad (BinaryReader reader){}
	protected override void _onSave (BinaryWriter writer){}

	private void _audioDecay(){
		if ( m_audioPlayer == null ){
			return;
		}
		GameWorldManager instance = GameWorldManager.instance;
		float distance = getDistance(instance.player);
		// The fade is linear between the two ranges. With a minimum of 2, a maximum of 10 and a
		// distance of 6, the volume rate is 1 - 4/8 = 0.5.
		if ( distance < instance.system.audioRangeMin ){
			m_audioPlayer.volumeRate = 1f;
		}else if ( distance >=  instance.system.audioRangeMax ){
			m_audioPlayer.volumeRate = 0;
		}else{
			m_audioPlayer.volumeRate = 1f-((distance - instance.system.audioRangeMin)/(instance.system.audioRangeMax-instance.system.audioRangeMin));
		}
	}

	public void xml_save(XmlTextWriter xWrite){
		// The element is named after the runtime type. The position comes from the transform, but
		// z comes from m_layer.
		xWrite.WriteStartElement (GetType().Name);
		xWrite.WriteAttributeString ("name",name);
		xWrite.WriteAttributeString ("id", cId.ToString());
		xWrite.WriteAttributeString ("faceId", faceId.ToString());
		xWrite.WriteAttributeString ("faceAgeType", faceAgeType.ToString());
		Transform tran = transform;
		xWrite.WriteAttributeString ("direction", tran.localScale.x > 0 ? "right":"left");
		xWrite.WriteAttributeString ("x",tran.position.x.ToString ());
		xWrite.WriteAttributeString ("y",tran.position.y.ToString ());
		xWrite.WriteAttributeString ("z",m_layer.ToString ());
		xml_onSave (xWrite);
		xWrite.WriteEndElement ();
	}

	public void xml_load( XmlReader xReader ){
		// Reads the attributes written by xml_save. "right" keeps the current x-scale sign and
		// anything else flips it. z goes to the transform only, so m_layer keeps its Awake value.
		name = xReader.GetAttribute ("name");
		cId = Convert.ToInt32 (xReader.GetAttribute ("id"));
		faceId = Convert.ToInt32 (xReader.GetAttribute ("faceId"));
		faceAgeType = Convert.ToInt32 (xReader.GetAttribute ("faceAgeType"));
		Transform tran = transform;
		Vector3 scale = tran.localScale;
		scale.x *= xReader.GetAttribute ("direction") == "right"?1:-1;
		tran.localScale = scale;
		Vector3 pos = new Vector3 ();
		pos.x = Convert.ToSingle (xReader.GetAttribute ("x"));
		pos.y = Convert.ToSingle (xReader.GetAttribute ("y"));
		pos.z = Convert.ToSingle (xReader.GetAttribute ("z"));
		tran.position = pos;
		xml_onLoad (xReader);
	}

	protected virtual void xml_onSave(XmlTextWriter xWrite){}
	protected virtual void xml_onLoad(XmlReader xReader){}
}
