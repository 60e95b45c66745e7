/*
 * Runs a non-player character from a time schedule. init collects the TBL_AutoMotion rows whose
 * NpcId matches cId, keyed by MotionIndex. On each update the first row whose time range holds the
 * current game time decides what the NPC does: take the row's action if a seat is free in the
 * row's own scene, walk toward that action's part, or push the action for the row's scene id plus
 * GameScene.actIdFlag. While the player is within talk distance, each of the row's four reaction
 * slots fires at most once per activation of that row, with text picked by the NPC's personality
 * axes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class Npc : Character
{
    /// <summary>
    /// Exposed through tempData; replaced by a fresh clone of m_defaultInfo on reset and by the
    /// deserialized object on load.
    /// </summary>
    public NpcData info;

    /// <summary>
    /// Snapshot cloned in init; _onResetInfo clones it again, so later edits to info never reach
    /// the snapshot.
    /// </summary>
    private NpcData m_defaultInfo;

    private NpcActionController m_actController;
    /// <summary>
    /// Sorted by MotionIndex, so _currentMotionIdx checks rows in ascending index order and the
    /// lowest index wins where time ranges overlap.
    /// </summary>
    private SortedList<int, TBL_AutoMotion> m_motionList = new SortedList<int, TBL_AutoMotion>();

    /// <summary>
    /// -1 means no row matched last time; -2 matches no result of _currentMotionIdx unless a row
    /// uses -2 as its MotionIndex, so setting it forces the next comparison to treat the row as
    /// new.
    /// </summary>
    private int m_lastMotionIdx = -1;    
    /// <summary>
    /// False until the current row's action has been pushed; while false and the row is in the
    /// current scene, every update tries again.
    /// </summary>
    private bool m_onAction = false;
    /// <summary>
    /// One flag per reaction slot; cleared whenever the active row changes, so each slot fires once
    /// per row activation.
    /// </summary>
    private bool[] m_reactFlag = new bool[4];

    public override ActionController actController
    {
        get { return m_actController; }
    }

    public override GameScene locatedScene
    {
        get 
        {
            // Gives the scene named by the active row, or null when no row covers the current
            // time.
            int i = _currentMotionIdx;
            if (i < 0)
            {
                return null;
            }
            return GameWorldManager.instance.sceneManager.findScene(m_motionList[i].SceneId);
        }
    }
    /// <summary>
    /// Linear scan on every read; returns -1 when the list is empty or no range contains the
    /// current time.
    /// </summary>
    private int _currentMotionIdx
    {
        get
        {
            GameWorldManager gwm = GameWorldManager.instance;
            foreach (int i in m_motionList.Keys)
            {
                if (gwm.inTimeRange(
                    m_motionList[i].StartHour,
                    m_motionList[i].StartMinute,
                    m_motionList[i].EndHour,
                    m_motionList[i].EndMinute))
                {
                    return i;
                }
            }

            return -1;
        }
    }
    public override object tempData
    {
        get { return info; }
        set { info = value as NpcData; }
    }

    public override int homeId
    {
        get { return info.homeId; }
    }

    public override int schoolId
    {
        get { return info.schoolId; }
    }

    public override int companyId
    {
        get { return info.companyId; }
    }

    /// <summary>
    /// Clones info before anything can change it, and builds the controller and the schedule before
    /// base.init runs.
    /// </summary>
    public override void init()
    {
        //------------------ set data ------------------
        m_defaultInfo = info.clone();

        //------------------ set instance ------------------ 
        m_actController = new NpcActionController(this);

        //------------------ set motions ------------------ 
        Dictionary<int, TBL_AutoMotion> t_tbls = TableDataManager<TBL_AutoMotion>.instance.tbls;
        foreach (TBL_AutoMotion t in t_tbls.Values)
        {
            if (t.NpcId == cId)
            {
                // SortedList.Add throws ArgumentException if two rows for this NPC share a
                // MotionIndex.
                m_motionList.Add(t.MotionIndex, t);
            }
        }
        
        //------------------ super init ------------------         
        base.init();
        
    }
    /// <summary>
    /// Row index 3 active and unchanged: nothing is redispatched until the controller goes idle or
    /// the row changes. When the time moves into row 5, the flags are cleared and row 5's action is
    /// dispatched once.
    /// </summary>
    protected override void _onUpdate(float deltaTime)
    {
        int currentIdx = _currentMotionIdx;

        //when move events finished , mark Npc as wait for event state.
        if (m_lastMotionIdx == currentIdx
            && m_actController.currentAct == null
            && m_actController.nextAct == null)
        {
            // The != test below now passes in this same call, so an idle NPC has its row's action
            // dispatched again without waiting a frame.
            m_lastMotionIdx = -2;
        }

        if (m_lastMotionIdx != currentIdx)
        {
            m_onAction = false;
            m_reactFlag[0] = m_reactFlag[1] = m_reactFlag[2] = m_reactFlag[3] = false;
            m_lastMotionIdx = currentIdx;
            // No row covers the current time, so the action keyed by GameScene.actIdFlag alone is
            // pushed.
            if (currentIdx == -1)
            {
                //No event now
                m_actController.pushAction(getAction(GameScene.actIdFlag));
            }
            else
            {
                if (m_motionList[currentIdx].SceneId == GameWorldManager.instance.sceneManager.currentScene.sceneID)
                {
                    Action ac = _filtrateEnabledAct(m_motionList[currentIdx].ActionId);
                    if (ac != null)
                    {
                        m_actController.pushAction(ac);
                        m_onAction = true;
                    }
                    else
                    {
                        // No free seat: the current action is dropped and the NPC walks to the
                        // part. m_onAction stays false, so the else branch below keeps retrying.
                        m_actController.endAct();
                        moveTo(getAction(m_motionList[currentIdx].ActionId).part.transform.position); 
                    }
                }
                else
                {
                    // The row belongs to another scene; for SceneId 3 the pushed id is 3 +
                    // GameScene.actIdFlag.
                    m_actController.pushAction(getAction(m_motionList[currentIdx].SceneId + GameScene.actIdFlag));
                }
            }
        }
        else
        {
            //for some case , action in motion is invalid now.
            // Only in the row's own scene: on the way to another scene's gateway the row's action
            // is not in this scene's list.
            if (!m_onAction && currentIdx != -1
                && m_motionList[currentIdx].SceneId == GameWorldManager.instance.sceneManager.currentScene.sceneID)
            {
                Action act = _filtrateEnabledAct(m_motionList[currentIdx].ActionId);
                if (act != null)
                {
                    m_actController.pushAction(act);
                    m_onAction = true;
                }
                else
                {
                    m_actController.endAct();
                    // Issued on every frame for as long as no seat frees up.
                    moveTo(getAction(m_motionList[currentIdx].ActionId).part.transform.position);
                }
            }
        }

        // Reactions are checked every frame while any row is active, even before its action
        // starts.
        if (currentIdx != -1)
        {
            _updateReaction(m_motionList[currentIdx]);
        }
    }

    protected override void _onResetInfo()
    {
        info = m_defaultInfo.clone();
        m_onAction = false;
        // -2 makes the next update redispatch the current row even if the time has not moved to
        // another row.
        m_lastMotionIdx = -2;
        m_reactFlag[0] = m_reactFlag[1] = m_reactFlag[2] = m_reactFlag[3] = false;
    }
    protected override void _onGameTimeUpdate(float gameDeltaTime)
    {
    }
    protected override void _onSceneChanged(GameScene gs)
    {
        // Places the NPC at once instead of walking. m_motionList is indexed with this value, so a
        // row must cover the current time when this runs; the SortedList indexer throws
        // KeyNotFoundException for -1.
        m_lastMotionIdx = _currentMotionIdx;
        m_onAction = false;
        Action act = _filtrateEnabledAct(m_motionList[m_lastMotionIdx].ActionId);
        if (act != null)
        {
            // Jumps to the point bookSeat returns. If enter refuses, the booking is cancelled and
            // m_onAction stays false, so _onUpdate retries.
            immediatelyMoveTo(act.part.bookSeat(this), true);
            if (!act.part.enter(this, 0, true))
            {
                act.part.cancelBookSeat(this);
            }
            else
            {
                m_actController.immediatelyAction(act);
                m_onAction = true;
            }
        }
        else
        {
            m_actController.endAct();
            // Uses the Part overload of immediatelyMoveTo here, while the seat path above uses a
            // booked position.
            immediatelyMoveTo(getAction(m_motionList[m_lastMotionIdx].ActionId).part, true);
        }
    }
    protected override void _onEnterScene(GameScene currentScene)
    {
        // -2 forces the first update in the new scene to dispatch the current row, after the
        // actions are rebuilt for that scene.
        m_lastMotionIdx = -2;
        m_onAction = false;
        m_actController.endAct();
        immediatelyMoveTo(currentScene);

        _rebuildActions(currentScene);
    }

    protected override void _onYearChanged(int addYear)
    {
        info.Age += addYear;
        // Switches the face only from KID and only once Age reaches the system's second-face age;
        // for example Age 11 plus 2 years against a threshold of 12 switches it.
        if ((faceAgeType == FaceAgeType.KID) && (info.Age >= GameWorldManager.instance.system.character2ndFaceAge))
        {
            faceAgeType = 1;
        }
    }
    protected override void _onSeasonChanged(int addSeason)
    {
    }
    protected override void _onDayChanged(int addDay)
    {
    }
    protected override void _onHourChanged(int addHour)
    {
    }
    protected override void _onMinuteChanged(int addMinute)
    {
    }

    /// <summary>
    /// Walks every action table in m_actionDict and returns the first action with key actId whose
    /// part reports a free seat. If an earlier table's part is full, later tables are still
    /// searched. Returns null when the id is absent or every match is full.
    /// </summary>
    private Action _filtrateEnabledAct(int actId)
    {
        foreach(Dictionary<int, Action> td in m_actionDict.Values)
        {
            foreach(int i in td.Keys)
            {
                if (i == actId)
                {
                    if (td[i].part.haveEmptySeat)
                    {
                        return td[i];
                    }
                }
            }
        }

        return null;
    }
    private void _updateReaction(TBL_AutoMotion motion)
    {
        GameWorldManager gwm = GameWorldManager.instance;

        //If player too far 
        if (gwm.player.getDistance(this) > gwm.system.characterTalkDist)
        {
            return;
        }

        // Shared across the four calls, so at most one slot fires per frame, and the lowest
        // eligible slot goes first.
        bool t_bIsReacted = false;

        _tryReaction(0, ref t_bIsReacted, motion.ConId1, motion.ReAction1);
        _tryReaction(1, ref t_bIsReacted, motion.ConId2, motion.ReAction2);
        _tryReaction(2, ref t_bIsReacted, motion.ConId3, motion.ReAction3);
        _tryReaction(3, ref t_bIsReacted, motion.ConId4, motion.ReAction4);
    }
    /// <summary>
    /// A reactionId of 0 or less marks an empty slot, and a conId of 0 or less means no player
    /// condition is checked. The flags are set only when reaction returns true. For example, slot 1
    /// with conId 0 and reactionId 7 fires, sets m_reactFlag[1], and blocks slots 2 and 3 until the
    /// next frame.
    /// </summary>
    private void _tryReaction(int index, ref bool isReacted, int conId, int reactionId)
    {
        if (isReacted || m_reactFlag[index])
            return;

        if (reactionId > 0)
        {
            if (conId > 0)
            {
                if (GameWorldManager.instance.player.CheckCondition(conId))
                {
                    if (reaction(reactionId))
                    {
                        m_reactFlag[index] = isReacted = true;
                    }
                }
            }
            else
            {
                if (reaction(reactionId))
                {
                    m_reactFlag[index] = isReacted = true;
                }
            }
        }
    }

    /// <summary>
    /// Returns false only when the id is missing from TBL_Reaction. Otherwise it says the first
    /// non-empty text whose MBTI mask passes, and still returns true when none passes.
    /// </summary>
    public bool reaction(int id)
    {
        Dictionary<int, TBL_Reaction> reactions = TableDataManager<TBL_Reaction>.instance.tbls;

        if (!reactions.ContainsKey(id))
        {
            return false;
        }

        TBL_Reaction r = reactions[id];
        if (_checkMBTI(r.MBTI1) && r.PlayerText1 != string.Empty)
        {
            say(r.PlayerText1, 5);
        }
        else if (_checkMBTI(r.MBTI2) && r.PlayerText2 != string.Empty)
        {
            say(r.PlayerText2, 5);
        }
        else if (_checkMBTI(r.MBTI3) && r.PlayerText3 != string.Empty)
        {
            say(r.PlayerText3, 5);
        }
        else if (_checkMBTI(r.MBTI4) && r.PlayerText4 != string.Empty)
        {
            say(r.PlayerText4, 5);
        }

        return true;
    }
    /// <summary>
    /// Each test pairs a FlagMask letter with one sign of one axis in info. If
    /// Func.IsSomeValueInMask reports that letter for the mask and the axis has that sign, the text
    /// is rejected; for example, a mask with E rejects an NPC whose EI is 3. An axis value of 0 is
    /// never rejected, and only a mask that clears all eight tests passes.
    /// </summary>
    private bool _checkMBTI(int MBTIMask)
    {
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.E) && info.EI > 0)  //EI mask
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.I) && info.EI < 0)  //EI mask
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.S) && info.SN > 0)  //SN mask
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.N) && info.SN < 0)  //SN mask
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.F) && info.FT > 0)  //FT mask
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.T) && info.FT < 0)  //FT mask
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.P) && info.PJ > 0)  //PJ mask
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.J) && info.PJ < 0)  //PJ mask
        {
            return false;
        }

        return true;
    }

    protected override void xml_onSave(XmlTextWriter xWriter)
    {
        // The serializer is built from the runtime type of info, so a type derived from NpcData is
        // written with its own fields.
        XmlSerializer xs = new XmlSerializer(info.GetType());
        xs.Serialize(xWriter, info);
    }
    protected override void xml_onLoad(XmlReader xReader)
    {
        // The serializer type comes from the current info, so info must already hold an object of
        // the saved type before loading.
        XmlSerializer xs = new XmlSerializer(info.GetType());
        // Advances the reader past declarations and whitespace, so Deserialize starts on the root
        // element.
        do
        {
            xReader.Read();
        } while (xReader.NodeType != XmlNodeType.Element);

        // The as cast leaves info null if the deserialized object is not an NpcData.
        info = xs.Deserialize(xReader) as NpcData;
    }
}
