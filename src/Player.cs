/*
 * Drives the player-controlled character. It owns a buff controller, an action controller and a
 * timed updater, passes game-time ticks and calendar changes on to them, and calls the game save
 * when a year or season passes. Table rows drive most gameplay. An attribute-function row applies
 * up to three effects, such as attribute changes, buff adds or removes, scene changes, passive
 * actions, scene permissions and sub-data. A condition row tests up to six checks joined by AND or
 * OR, and a reaction row picks a line to say from the personality scores in info. Listeners attach
 * through register and release methods, and state is stored as XML in a fixed element order that
 * the loader reads back in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

public class Player : Character 
{
    #region Delegate and Event 

    /// <summary>
    /// Raised from OnTriggerEnter2D with the Gate found on the collider entered. The event field is
    /// private, so callers attach through registerGateEvent and detach through releaseGateEvent.
    /// </summary>
    public delegate void onIntoGateDelegate(Gate gt);
    private event onIntoGateDelegate _onIntoGateEvent;

    public delegate void onBuffUpdateDelegate();
    private event onBuffUpdateDelegate _onBuffUpdate;

    /// <summary>
    /// These three events fire from _RevisePlayerAttribute only when the matching attribute
    /// actually moved, that is on a non-zero adjustment, not on every write.
    /// </summary>
    public delegate void onConstitutionChanged();
    private event onConstitutionChanged _onConstitutionChangedEvent;
    public delegate void onWisdomChanged();
    private event onWisdomChanged _onWisdomChangedEvent;
    public delegate void onCharismaChanged();
    private event onCharismaChanged _onCharismaChangedEvent;

    #endregion

    #region Define

    /// <summary>
    /// Ceilings that ControlPlayerMaxValue uses to cap info.Survival and info.Happiness.
    /// </summary>
    public const int MaxSurvival = 10000;
    public const int MaxHappiness = 10000;

    public enum SpState
    {
        NoAct = 1
    }

    #endregion

    #region Data

    /// <summary>
    /// Replaced wholesale by _onResetInfo and by xml_onLoad, so a reference kept elsewhere goes
    /// stale after either one.
    /// </summary>
    public CharacterData info;

    /// <summary>
    /// Holds the home, school and company ids behind the overrides below, and the list of scene ids
    /// that scenePermission checks; replaced on reset and on load like info.
    /// </summary>
    public CharacterSubData subInfo;


    #endregion

    #region Member

    /// <summary>
    /// Also rebuilt in _onResetInfo. Its eventCount map and canNotChangeScene value are the only
    /// parts xml_onSave writes.
    /// </summary>
    public CharacterFlagData flagData = new CharacterFlagData();

    private PlayerActionController m_actController;

    private BuffController m_buffController;

    private CharacterOntimeUpdater m_ontimeUpdater;

    #endregion

    #region Interface

    public override ActionController actController
    {
        get
        {
            return m_actController;
        }
    }

    public BuffController buffController
    {
        get
        {
            return m_buffController;
        }
    }

    public CharacterOntimeUpdater ontimeUpdater
    {
        get
        {
            return m_ontimeUpdater;
        }
    }

    public override int homeId
    {
        get
        {
            return subInfo.homeId;
        }
    }

    public override int schoolId
    {
        get
        {
            return subInfo.schoolId;
        }
    }

    public override int companyId
    {
        get
        {
            return subInfo.companyId;
        }
    }

    /// <summary>
    /// The player is always taken to be in the scene manager's current scene, not in a stored scene
    /// of its own.
    /// </summary>
    public override GameScene locatedScene
    {
        get
        {
            return GameWorldManager.instance.sceneManager.currentScene;
        }
    }

    /// <summary>
    /// Any non-zero canNotChangeScene blocks scene changes; the value is saved and loaded in the
    /// "flag" element.
    /// </summary>
    public override bool canChangeScene
    {
        get
        {
            return flagData.canNotChangeScene == 0;
        }
    }

    public void registerGateEvent(onIntoGateDelegate ig)
    {
        _onIntoGateEvent += ig;
    }

    public void releaseGateEvent(onIntoGateDelegate ig)
    {
       _onIntoGateEvent -= ig;
    }

    public void registerBuffEvent(onBuffUpdateDelegate del)
    {
        _onBuffUpdate += del;
    }

    public void releaseBuffEvent(onBuffUpdateDelegate del)
    {
        _onBuffUpdate -= del;
    }

    /// <summary>
    /// Subscribes all three attribute listeners in one call; releasing with the same three
    /// delegates undoes it. Passing null for one leaves that event unchanged, since adding or
    /// removing a null delegate does nothing.
    /// </summary>
    public void registerPlayerInfoChangedEvent(onConstitutionChanged constitutionDel, onWisdomChanged wisdomDel, onCharismaChanged charismaDel)
    {
        _onConstitutionChangedEvent += constitutionDel;
        _onWisdomChangedEvent += wisdomDel;
        _onCharismaChangedEvent += charismaDel;
    }

    public void releasePlayerInfoChangedEvent(onConstitutionChanged constitutionDel, onWisdomChanged wisdomDel, onCharismaChanged charismaDel)
    {
        _onConstitutionChangedEvent -= constitutionDel;
        _onWisdomChangedEvent -= wisdomDel;
        _onCharismaChangedEvent -= charismaDel;
    }

    #endregion

    #region Component Func

    /// <summary>
    /// The controllers are built before base.init() runs. _onResetInfo and the time hooks use them
    /// without null checks, so they must exist before any of those hooks can be reached.
    /// </summary>
    public override void init()
    {
        m_buffController = new BuffController(this);
        m_actController = new PlayerActionController(this);
        m_ontimeUpdater = new CharacterOntimeUpdater(this);
        m_ontimeUpdater.init();
        
        base.init();
    }

    /// <summary>
    /// Replaces the data objects with fresh instances but keeps the buff controller, clearing its
    /// buffs instead.
    /// </summary>
    protected override void _onResetInfo()
    {
        info = new CharacterData();
        subInfo = new CharacterSubData();
        flagData = new CharacterFlagData();

        m_buffController.clear();
    }

    /// <summary>
    /// A null scene is refused; otherwise entry is allowed only when its sceneID is in
    /// subInfo.sceneList, which _RevisePlayerSceneRight edits.
    /// </summary>
    public override bool scenePermission(GameScene gs)
    {
        if (gs == null)
        {
            return false;
        }
        return subInfo.sceneList.Contains(gs.sceneID);
    }

    protected override void _onUpdate(float deltaTime)
    {
        
    }

    /// <summary>
    /// Both updaters receive the same game-time delta each tick, buffs first.
    /// </summary>
    protected override void _onGameTimeUpdate(float gameDeltaTime)
    {
        m_buffController.update(gameDeltaTime);
        m_ontimeUpdater.update(gameDeltaTime);
    }

    /// <summary>
    /// A scene change forcibly cancels the running action and drops the queued one, so no action
    /// continues across the change.
    /// </summary>
    protected override void _onSceneChanged(GameScene scene)
    {
        actController.cancelCurrentAction(ActionController.InterruptType.Compel, true);
        actController.cancelNextAction();
    }

    /// <summary>
    /// Ignored while the animator is in the Act state. Otherwise the mouse position is turned from
    /// screen to world space through Camera.main, and the Vector2 conversion drops its z part.
    /// </summary>
    public void move()
    {
        if (stateType == CharacterAnimator.StateType.Act)
        {
            return;
        }
        Vector2 v = Camera.main.ScreenToWorldPoint(UnityEngine.Input.mousePosition);
        moveTo(v);
    }

    /// <summary>
    /// Unity calls this when the player's 2D collider enters a trigger. Only colliders carrying a
    /// Gate component notify gate listeners; others are ignored.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        Gate gt = other.GetComponent<Gate>();
        if (gt != null)
        {
            if (_onIntoGateEvent != null)
                _onIntoGateEvent(gt);
        }
    }

    protected override void onMoveStart()
    {

    }

    protected override void onMoving()
    {
        
    }

    protected override void onMoveEnd()
    {

    }

    #endregion

    #region Play Func

    /// <summary>
    /// Raises the buff event for listeners and does nothing when none are registered.
    /// </summary>
    public void onBuffUpdate()
    {
        if (_onBuffUpdate != null)
            _onBuffUpdate();
    }

    public bool addBuff(int buffId, int count = 1)
    {
        return m_buffController.create(buffId, count);
    }

    /// <summary>
    /// The default level and count pass straight through to BuffController.removeBuff, which
    /// decides what they mean.
    /// </summary>
    public bool removeBuff(int buffId, int level = 999999, int count = -1)
    {
        return m_buffController.removeBuff(buffId, level, count);
    }

    public bool removeBuffsWithClass(int classId, int level = 999999, int count = -1)
    {
        return m_buffController.removeBuffWithClass(classId, level, count);
    }

    public bool pushAction(Action act)
    {
        return m_actController.pushAction(act);
    }

    /// <summary>
    /// Age grows by addYear, and a kid face moves to face age type 1 once age reaches
    /// character2ndFaceAge. Buffs and the timed updater then see the year change before the game is
    /// saved. Only year and season changes save, not day, hour or minute changes.
    /// </summary>
    protected override void _onYearChanged(int addYear)
	{
        info.Age += addYear;
        if (base.faceAgeType == FaceAgeType.KID)
        {
            if (info.Age >= GameWorldManager.instance.system.character2ndFaceAge)
            {
                base.faceAgeType = 1;
            }
        }
        m_buffController.onYearUpdate(addYear);
        m_ontimeUpdater.onYearUpdate(addYear);

        //存档
        MainGame.instance.xml_saveGameData();
	}

    /// <summary>
    /// Seasons feed only the timed updater; buffs have no season hook here.
    /// </summary>
    protected override void _onSeasonChanged(int addSeason)
    {
        m_ontimeUpdater.onSeasonUpdate(addSeason);

        //存档
        MainGame.instance.xml_saveGameData();
    }

    protected override void _onDayChanged(int addDay)
	{
        m_buffController.onDayUpdate(addDay);
        m_ontimeUpdater.onDayUpdate(addDay);
	}
	
	protected override void _onHourChanged(int addHour)
    {
        m_ontimeUpdater.onHourUpdate(addHour);
	}
	
	/// <summary>
	/// Minute ticks go to both buffs and the timed updater, buffs first, as with days.
	/// </summary>
	protected override void _onMinuteChanged(int addMinute)
	{
		m_buffController.onMinuteUpdate(addMinute);
        m_ontimeUpdater.onMinuteUpdate(addMinute);
	}

    /// <summary>
    /// Looks up the reaction row and tries its four MBTI and text pairs in order. The first pair
    /// whose mask fits the player's scores and whose text is non-empty is spoken, with 5 as say's
    /// second argument. Returns false only for an unknown id; a known row where no pair fits still
    /// returns true without saying anything.
    /// </summary>
    public bool reaction(int id)
    {
        Dictionary<int, TBL_Reaction> tbls = TableDataManager<TBL_Reaction>.instance.tbls;
        if (!tbls.ContainsKey(id)){
            return false;
        }
        TBL_Reaction tbl = tbls[id];
        if (this._checkMBTI(tbl.MBTI1) && tbl.PlayerText1 != string.Empty)
        {
            this.say(tbl.PlayerText1, 5);
        }
        else if (this._checkMBTI(tbl.MBTI2) && tbl.PlayerText2 != string.Empty)
        {
            this.say(tbl.PlayerText2, 5);
        }
        else if (this._checkMBTI(tbl.MBTI3) && tbl.PlayerText3 != string.Empty)
        {
            this.say(tbl.PlayerText3, 5);
        }
        else if (this._checkMBTI(tbl.MBTI4) && tbl.PlayerText4 != string.Empty)
        {
            this.say(tbl.PlayerText4, 5);
        }
        return true;
    }

    private bool _checkMBTI(int MBTIMask)
    {
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.E) && info.EI > 0)
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.I) && info.EI < 0)
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.S) && info.SN > 0)
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.N) && info.SN < 0)
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.F) && info.FT > 0)
        {
            return false;            
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.T) && info.FT < 0)
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.P) && info.PJ > 0)
        {
            return false;
        }
        if (Func.IsSomeValueInMask(MBTIMask, (int)TBL_Reaction.FlagMask.J) && info.PJ < 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Records what one AttributeRevise(id, count) call changed: for each of the row's three slots,
    /// the field index and the amount added. An index of -1 marks a slot that changed no attribute.
    /// </summary>
    public class AttributeData
    {
        public int index1 = -1;
        public float value1 = 0;
        public int index2 = -1;
        public float value2 = 0;
        public int index3 = -1;
        public float value3 = 0;
    }

    /// <summary>
    /// Subtracts each recorded amount from its field, skipping slots with index -1. Fed the result
    /// of AttributeRevise(id, count), it takes away what that call added. For example, a field
    /// raised from 50 to 70 (value 20) drops back to 50 if nothing else changed it. No bounds or
    /// change events run here.
    /// </summary>
    public void AttributeRevise(AttributeData data)
    {
        if (data.index1 > -1)
        {
            info.setFieldValue(data.index1, info.getFieldValue<float>(data.index1) - data.value1);
        }
        if (data.index2 > -1)
        {
            info.setFieldValue(data.index2, info.getFieldValue<float>(data.index2) - data.value2);
        }
        if (data.index3 > -1)
        {
            info.setFieldValue(data.index3, info.getFieldValue<float>(data.index3) - data.value3);
        }
    }

    /// <summary>
    /// Applies up to three effects from the TBL_AttributeFunction row, slot by slot in order. A
    /// slot runs when its MainType is non-zero and its chance passes, and only attribute changes
    /// (main type 1) are recorded in the returned data. An unknown id or id 0 changes nothing and
    /// returns data with all indices at -1.
    /// </summary>
    public AttributeData AttributeRevise(int id, int count = 1)
    {
        AttributeData data = new AttributeData();

        if (TableDataManager<TBL_AttributeFunction>.instance.tbls.ContainsKey(id))
        {
            if (id != 0)
            {
                Dictionary<int, TBL_AttributeFunction> tbls = TableDataManager<TBL_AttributeFunction>.instance.tbls;
                if (tbls[id].MainType1 != 0)
                {
                    // A chance of 0 means the slot always applies; any other value goes through
                    // Func.ChancePass against 100.
                    if (tbls[id].Chance1 == 0 || Func.ChancePass(tbls[id].Chance1, 100))
                    {
                        ChooseAttributeMainType(tbls[id].MainType1, tbls[id].SubType1, tbls[id].Value1_1, tbls[id].Value1_2, tbls[id].Value1_3, tbls[id].Value1_4, tbls[id].Value1_5, tbls[id].Value1_6, tbls[id].Text1_1, tbls[id].Flag1, tbls[id].Chance1, ref data.index1, ref data.value1, count); 
                    }
                }
                if (tbls[id].MainType2 != 0)
                {
                    if (tbls[id].Chance2 == 0 || Func.ChancePass(tbls[id].Chance2, 100))
                    {
                        ChooseAttributeMainType(tbls[id].MainType2, tbls[id].SubType2, tbls[id].Value2_1, tbls[id].Value2_2, tbls[id].Value2_3, tbls[id].Value2_4, tbls[id].Value2_5, tbls[id].Value2_6, tbls[id].Text2_1, tbls[id].Flag2, tbls[id].Chance2, ref data.index2, ref data.value2, count);
                    }
                }
                if (tbls[id].MainType3 != 0)
                {
                    if (tbls[id].Chance3 == 0 || Func.ChancePass(tbls[id].Chance3, 100))
                    {
                        ChooseAttributeMainType(tbls[id].MainType3, tbls[id].SubType3, tbls[id].Value3_1, tbls[id].Value3_2, tbls[id].Value3_3, tbls[id].Value3_4, tbls[id].Value3_5, tbls[id].Value3_6, tbls[id].Text3_1, tbls[id].Flag3, tbls[id].Chance3, ref data.index3, ref data.value3, count);
                    }
                }
            }
        }

        return data;
    }

    /// <summary>
    /// The BreakNowAction flag cancels the current action before the effect is applied, whatever
    /// the main type. Only main type 1 writes ModifyType and ModifyValue; the other types leave the
    /// caller's -1 and 0, so AttributeRevise(data) later skips them.
    /// </summary>
    private void ChooseAttributeMainType(int MainType, int SubType, float Value1, float Value2, float Value3, float Value4, float Value5, float Value6, string Text1, int Flag, int Chance, ref int ModifyType, ref float ModifyValue, int count = 1)
    {
        if (Func.IsSomeValueInMask(Flag, (int)TBL_AttributeFunction.FlagMask.BreakNowAction))
        {
            m_actController.cancelCurrentAction(ActionController.InterruptType.Compel, true);
        }
        switch (MainType)
        {
            case 1://PlayerAttributeType
                // Value1 and Value4 are truncated to int here, so a percent of 12.9 becomes 12 and
                // the related field index must be whole.
                ModifyValue = _RevisePlayerAttribute(SubType, (int)Value1, Value2, Value3, (int)Value4, Value5, Value6, Flag, count);
                ModifyType = SubType;
                break;
            case 2://AddPlayerBuff
                _RevisePlayerBuff(SubType, Value1, Value2, Value3, Value4, Value5, Value6);
                break;
            case 3://RemovePlayerBuff
                _RemovePlayerBuff(SubType, Value1, Value2, Value3, Value4, Value5, Value6);
                break;
            case 4://ChangeScene
                _ChangePlayerScene(SubType, (int)Value1, (int)Value2);
                break;
            case 5://PassiveAction
                _CreatePassiveAction(SubType, (int)Value1, (int)Value2, Text1);
                break;                                                                            
            case 6://PlayerScenePermission
                _RevisePlayerSceneRight(SubType, (int)Value1, (int)Value2, (int)Value3, (int)Value4, (int)Value5, (int)Value6);
                break;
            case 7://PlayerSubData
                _RevisePlayerSubData(SubType, (int)Value1);
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Returns the amount actually added to the field after the bounds, which AttributeRevise
    /// records. A ModifyType of 0 names no field, so it returns 0 without writing.
    /// </summary>
    private float _RevisePlayerAttribute(int ModifyType, int PercentRevise, float ValueRevise, float ReviseMinMax, int RelatedType, float RelatedValue, float PercentMinMax, int Flag, int count = 1)
    {
        if (ModifyType == 0)
        {
            return 0;
        }
        float AdjustValue = 0;
        float RevisePercentage;
        // With UseEnergyRate the change is scaled by info.NowEnergyRate read as a percentage;
        // otherwise it is scaled by 100 percent, which leaves it unchanged.
        if (Func.IsSomeValueInMask(Flag, (int)TBL_AttributeFunction.FlagMask.UseEnergyRate))
            RevisePercentage = info.NowEnergyRate;
        else
            RevisePercentage = 100;

        float RevisePercentage2;
        // A RelatedType of 0 means no related field, so the multiplier is 1. Otherwise
        // Func.GetRateBetweenTwoBorder derives it from the related field's current value,
        // RelatedValue and the two percentages split out of PercentMinMax.
        if (RelatedType == 0)
            RevisePercentage2 = 1;
        else
        {
            float RelatedPercent_Min, RelatedPercent_Max;
            Func.SplitNumToMinAndMax(PercentMinMax, out RelatedPercent_Min, out RelatedPercent_Max);
            RevisePercentage2 = Func.GetRateBetweenTwoBorder(info.getFieldValue<float>( RelatedType), RelatedValue, RelatedPercent_Min, RelatedPercent_Max);
        }

        float NowValue = info.getFieldValue<float>(ModifyType);
        // Example: current 50, PercentRevise 10, ValueRevise 5, no related field, no energy rate
        // and count 2 gives (50 * 0.1 + 5) * 1 * 1 * 2 = 20, so the field goes to 70. Dividing by
        // 100f stops integer division from cutting a percent such as 10 down to 0.
        AdjustValue = ((NowValue * (PercentRevise / 100f) + ValueRevise) * RevisePercentage2 * (RevisePercentage / 100f)) * count;
        float FinalValue = NowValue + AdjustValue;
        float ReviseMin, ReviseMax;
        Func.SplitNumToMinAndMax(ReviseMinMax, out ReviseMin, out ReviseMax);
        // The bound only applies to movement toward it. A drop that crosses the minimum stops
        // exactly at the minimum. A value already at or below the minimum is not lowered further
        // (the same at the maximum). A value of 0 means no bound on that side.
        if (ReviseMin != 0 && FinalValue < NowValue)
        {
            if (FinalValue <= ReviseMin && NowValue > ReviseMin)
            {
                // For example, with current 30, minimum 20 and a computed change of -25, the
                // change becomes -10 (ReviseMin - NowValue) and the value ends at 20.
                AdjustValue = ReviseMin - NowValue;
                FinalValue = ReviseMin;
            }
            else if (NowValue <= ReviseMin)
            {
                AdjustValue = 0;
                FinalValue = NowValue;
            }
        }
        else if (ReviseMax != 0 && FinalValue > NowValue)
        {
            if (FinalValue >= ReviseMax && NowValue < ReviseMax)
            {
                AdjustValue = ReviseMax - NowValue;
                FinalValue = ReviseMax;
            }
            else if (NowValue >= ReviseMax)
            {
                AdjustValue = 0;
                FinalValue = NowValue;
            }
        }
        // The field is written even when the adjustment ends up as 0.
        info.setFieldValue(ModifyType, FinalValue);
        // Listeners and the stat popups run only for a real change. The written field is
        // identified by comparing the field looked up by index with those looked up by name, so
        // Constitution, Wisdom and Charisma need no fixed index here.
        if (AdjustValue != 0)
        {
            if (info.getField(ModifyType) == info.getField("Constitution"))
            {
                _showUpUI(0);
                if (_onConstitutionChangedEvent != null)
                    _onConstitutionChangedEvent();
            }
            if (info.getField(ModifyType) == info.getField("Wisdom") && _onWisdomChangedEvent != null)
            {
                _showUpUI(1);
                _onWisdomChangedEvent();
            }
            if (info.getField(ModifyType) == info.getField("Charisma") && _onCharismaChangedEvent != null)
            {
                _showUpUI(2);
                _onCharismaChangedEvent();
            }
        }
        return AdjustValue;
    }

    /// <summary>
    /// ModifyType 0 adds both buffs Value_1 and Value_2, type 1 adds one of the two at random, and
    /// type 2 adds one of the six values at random with count 1. Other types do nothing, and buff
    /// ids come from truncated floats.
    /// </summary>
    private void _RevisePlayerBuff(int ModifyType, float Value_1, float Value_2, float Value_3, float Value_4, float Value_5, float Value_6)
    {
        if (ModifyType == 0 || ModifyType == 1)
        {
            // Value_3 is the count, with 0 meaning 1, and a related field in Value_4 scales it as
            // in _RevisePlayerAttribute. The count is truncated when passed on, so 3 scaled by 0.6
            // gives 1.8 and adds 1.
            float CountRate;
            if (Value_3 == 0)
                CountRate = 1;
            else
                CountRate = Value_3;

            if (Value_4 != 0)
            {
                float RevisePercent2 = 1;
                float RelatedPercent_Min, RelatedPercent_Max;
                Func.SplitNumToMinAndMax(Value_6, out RelatedPercent_Min, out RelatedPercent_Max);
                RevisePercent2 = Func.GetRateBetweenTwoBorder(info.getFieldValue<float>((int)Value_4), Value_5,RelatedPercent_Min,RelatedPercent_Max);
                CountRate *= RevisePercent2;
            }
            List<int> randomBuff = new List<int>();
            randomBuff.Add((int)Value_1);
            randomBuff.Add((int)Value_2);
            if (ModifyType == 0)
            {
                for (int d = 0; d < randomBuff.Count; d++)
                {
                    addBuff(randomBuff[d], (int)CountRate);
                }
            }
            else if (ModifyType == 1)
                addBuff(randomBuff[UnityEngine.Random.Range(0, randomBuff.Count)], (int)CountRate);
        }
        else if (ModifyType == 2)
        {
            List<int> SurpriseBuff = new List<int>();
            SurpriseBuff.Add((int)Value_1);
            SurpriseBuff.Add((int)Value_2);
            SurpriseBuff.Add((int)Value_3);
            SurpriseBuff.Add((int)Value_4);
            SurpriseBuff.Add((int)Value_5);
            SurpriseBuff.Add((int)Value_6);
            // Random.Range with int arguments excludes the upper bound, so each of the six entries
            // is equally likely, including any that are 0.
            addBuff(SurpriseBuff[UnityEngine.Random.Range(0, SurpriseBuff.Count)], 1);
        }
    }

    /// <summary>
    /// Value_1 is the buff id (type 0) or buff class (type 1), and 0 removes nothing. Value_2 caps
    /// the level, with 0 meaning 99999. Value_3 is the count, with 0 meaning -1 as handed to the
    /// buff controller.
    /// </summary>
    private void _RemovePlayerBuff(int ModifyType, float Value_1, float Value_2, float Value_3, float Value_4, float Value_5, float Value_6)
    {
        if (Value_1 != 0)
        {
            float CountRate;
            if (Value_3 == 0)
                CountRate = -1;
            else
                CountRate = Value_3;
            int LevelMax;
            if (Value_2 == 0)
                LevelMax = 99999;
            else
                LevelMax = (int)Value_2;

            // Scaling applies only when an explicit count was given, so the -1 default is never
            // turned into another value. For example, a count of 4 with a rate of 0.5 removes 2.
            if (Value_4 != 0 && Value_3 != 0)
            {
                float RevisePercent2 = 1;
                float RelatedPercent_Min, RelatedPercent_Max;
                Func.SplitNumToMinAndMax(Value_6, out RelatedPercent_Min, out RelatedPercent_Max);
                RevisePercent2 = Func.GetRateBetweenTwoBorder(info.getFieldValue<float>((int)Value_4), Value_5, RelatedPercent_Min, RelatedPercent_Max);
                CountRate *= RevisePercent2;
            }
            if (ModifyType == 0)
                removeBuff((int)Value_1, LevelMax ,(int)CountRate);
            else if (ModifyType == 1)
                removeBuffsWithClass((int)Value_1, LevelMax, (int)CountRate);
        }
    }

    /// <summary>
    /// A positive SceneId wins. SceneEnum is used only when SceneId is not positive, and when
    /// neither is positive nothing happens.
    /// </summary>
    private void _ChangePlayerScene(int ModifyType, int SceneId, int SceneEnum)
    {
        if (SceneId > 0)
        {
            GameWorldManager.instance.sceneManager.changeScene(SceneId);
        }
        else if (SceneEnum > 0)
        {
            GameWorldManager.instance.sceneManager.changeSceneByType(SceneEnum);          
        }
    }

    private void _CreatePassiveAction(int ModifyType, int Time, int AnimType, string Name)
    {
        // The argument order differs from this method's parameters: name first, then time, then
        // animation type.
        m_actController.passiveAction(Name, Time, AnimType);
    }

    /// <summary>
    /// The six ids are collected and zeros dropped. Type 0 then grants each missing id and type 1
    /// revokes each present one. Duplicates are never added, and scenePermission reads the result.
    /// </summary>
    private void _RevisePlayerSceneRight(int ModifyType, int SceneID1, int SceneID2, int SceneID3, int SceneID4, int SceneID5, int SceneID6)
    {
        List<int> NewScene = new List<int>();
        NewScene.Add(SceneID1);
        NewScene.Add(SceneID2);
        NewScene.Add(SceneID3);
        NewScene.Add(SceneID4);
        NewScene.Add(SceneID5);
        NewScene.Add(SceneID6);
        NewScene = Func.RemoveAllZeroFromIntList(NewScene);

        if (ModifyType == 0 && NewScene.Count > 0)
        {
            for (int i = 0; i < NewScene.Count; i++)
            {
                if (!subInfo.sceneList.Contains(NewScene[i]))
                    subInfo.sceneList.Add(NewScene[i]);
            }
        }
        else if (ModifyType == 1 && NewScene.Count > 0)
        {
            for (int i = 0; i < NewScene.Count; i++)
            {
                if (subInfo.sceneList.Contains(NewScene[i]))
                    subInfo.sceneList.Remove(NewScene[i]);
            }
        }
    }

    /// <summary>
    /// Codes 0 to 5 match those read by _CheckPlayerSubData. A Value of 0 or below is ignored, so
    /// this path cannot set these fields to 0.
    /// </summary>
    private void _RevisePlayerSubData(int ModifyType, int Value)
    {
        if (Value > 0)
        {
            switch (ModifyType)
            {
                case 0:
                    faceId = Value;
                    break;
                case 1:
                    faceAgeType = Value;
                    break;
                case 2:
                    subInfo.homeId = Value;
                    break;
                case 3:
                    subInfo.schoolId = Value;
                    break;
                case 4:
                    subInfo.schoolLevel = Value;
                    break;
                case 5:
                    subInfo.salary = Value;
                    break;
            }
        }
    }

    /// <summary>
    /// ConId 0 always passes, and a missing table or unknown id fails. TableIndex picks which
    /// condition table getTbls returns, and slots with MainCon 0 are skipped.
    /// </summary>
    public bool CheckCondition(int ConId, int TableIndex = 0)
    {
        if (ConId == 0)
            return true;
        Dictionary<int, TBL_ConditionFunction> ConDefineTable = TableDataManager<TBL_ConditionFunction>.instance.getTbls(TableIndex);
        if (ConDefineTable == null)
            return false;
        if (ConDefineTable.ContainsKey(ConId))
        {
            // With OnlyOneTrue the row passes if any used slot passes (OR); otherwise every used
            // slot must pass (AND). A row whose six MainCon values are all 0 therefore fails under
            // OR but passes under AND.
            if(Func.IsSomeValueInMask(ConDefineTable[ConId].Flag, (int)TBL_ConditionFunction.FlagMask.OnlyOneTrue))
            {
                if (ConDefineTable[ConId].MainCon1 != 0)
                {
                    if (_CheckConditionSub(ConDefineTable[ConId].MainCon1, ConDefineTable[ConId].SubCon1, ConDefineTable[ConId].MinValue1, ConDefineTable[ConId].MaxValue1))
                        return true;
                }                    
                if (ConDefineTable[ConId].MainCon2 != 0)
                {
                    if (_CheckConditionSub(ConDefineTable[ConId].MainCon2, ConDefineTable[ConId].SubCon2, ConDefineTable[ConId].MinValue2, ConDefineTable[ConId].MaxValue2))
                        return true;
                }
                if (ConDefineTable[ConId].MainCon3 != 0)
                {
                    if (_CheckConditionSub(ConDefineTable[ConId].MainCon3, ConDefineTable[ConId].SubCon3, ConDefineTable[ConId].MinValue3, ConDefineTable[ConId].MaxValue3))
                        return true;
                }
                if (ConDefineTable[ConId].MainCon4 != 0)
                {
                    if (_CheckConditionSub(ConDefineTable[ConId].MainCon4, ConDefineTable[ConId].SubCon4, ConDefineTable[ConId].MinValue4, ConDefineTable[ConId].MaxValue4))
                        return true;
                }
                if (ConDefineTable[ConId].MainCon5 != 0)
                {
                    if (_CheckConditionSub(ConDefineTable[ConId].MainCon5, ConDefineTable[ConId].SubCon5, ConDefineTable[ConId].MinValue5, ConDefineTable[ConId].MaxValue5))
                        return true;
                }
                if (ConDefineTable[ConId].MainCon6 != 0)
                {
                    if (_CheckConditionSub(ConDefineTable[ConId].MainCon6, ConDefineTable[ConId].SubCon6, ConDefineTable[ConId].MinValue6, ConDefineTable[ConId].MaxValue6))
                        return true;
                }
                return false;
            }
            else
            {
                if (ConDefineTable[ConId].MainCon1 != 0)
                {
                    if (!_CheckConditionSub(ConDefineTable[ConId].MainCon1, ConDefineTable[ConId].SubCon1, ConDefineTable[ConId].MinValue1, ConDefineTable[ConId].MaxValue1))
                        return false;
                }
                if (ConDefineTable[ConId].MainCon2 != 0)
                {
                    if (!_CheckConditionSub(ConDefineTable[ConId].MainCon2, ConDefineTable[ConId].SubCon2, ConDefineTable[ConId].MinValue2, ConDefineTable[ConId].MaxValue2))
                        return false;
                }
                if (ConDefineTable[ConId].MainCon3 != 0)
                {
                    if (!_CheckConditionSub(ConDefineTable[ConId].MainCon3, ConDefineTable[ConId].SubCon3, ConDefineTable[ConId].MinValue3, ConDefineTable[ConId].MaxValue3))
                        return false;
                }
                if (ConDefineTable[ConId].MainCon4 != 0)
                {
                    if (!_CheckConditionSub(ConDefineTable[ConId].MainCon4, ConDefineTable[ConId].SubCon4, ConDefineTable[ConId].MinValue4, ConDefineTable[ConId].MaxValue4))
                        return false;
                }
                if (ConDefineTable[ConId].MainCon5 != 0)
                {
                    if (!_CheckConditionSub(ConDefineTable[ConId].MainCon5, ConDefineTable[ConId].SubCon5, ConDefineTable[ConId].MinValue5, ConDefineTable[ConId].MaxValue5))
                        return false;
                }
                if (ConDefineTable[ConId].MainCon6 != 0)
                {
                    if (!_CheckConditionSub(ConDefineTable[ConId].MainCon6, ConDefineTable[ConId].SubCon6, ConDefineTable[ConId].MinValue6, ConDefineTable[ConId].MaxValue6))
                        return false;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each value goes through Func.ControlValueBetweenZeroToMax with its own ceiling: 100000000
    /// for money, the sum of the three energy maxima for energy, and the class constants for
    /// survival and happiness.
    /// </summary>
    public void ControlPlayerMaxValue()
    {
        info.Money = Func.ControlValueBetweenZeroToMax(info.Money, 100000000);
        info.Energy = Func.ControlValueBetweenZeroToMax(info.Energy, info.L_Energy_Max + info.M_Energy_Max + info.H_Energy_Max);
        info.Survival = Func.ControlValueBetweenZeroToMax(info.Survival, Player.MaxSurvival);
        info.Happiness = Func.ControlValueBetweenZeroToMax(info.Happiness, Player.MaxHappiness);
    }

    /// <summary>
    /// An unknown MainCon passes, so it never blocks an AND row but does satisfy an OR row. Type 1
    /// compares the info field numbered SubCon, and type 2 the count of buff SubCon.
    /// </summary>
    private bool _CheckConditionSub(int MainCon, int SubCon, float MinValue, float MaxValue)
    {
        switch (MainCon)
        {
            default:
                return true;
            case 1:
                return Func.CheckConLogic(info.getFieldValue<float>(SubCon), MinValue, MaxValue, false);
            case 2:
                return Func.CheckConLogic(buffController.getBuffCount(SubCon), MinValue, MaxValue, true);
            case 3:
                return _CheckWorldTime(SubCon, MinValue, MaxValue);
            case 4:
                return _CheckPlayerSubData(SubCon, MinValue, MaxValue);
            case 5:
                return _CheckPlayerNowScene(SubCon, MinValue, MaxValue);

        }
    }

    /// <summary>
    /// Unlike the other checks, an unknown time type fails. Hour (0) and season (1) come from
    /// worldData, compared against bounds truncated to int.
    /// </summary>
    private bool _CheckWorldTime(int TimeType, float MinValue, float MaxValue)
    {
        switch (TimeType)
        {
            default:
                return false;
            case 0:
                return Func.CheckTimeLogic(GameWorldManager.instance.worldData.hour, (int)MinValue, (int)MaxValue);
            case 1:
                return Func.CheckTimeLogic(GameWorldManager.instance.worldData.season, (int)MinValue, (int)MaxValue);
        }
    }

    private bool _CheckPlayerSubData(int SubType, float MinValue, float MaxValue)
    {
        switch (SubType)
        {
            default:
                return true;
            case 0:
                return Func.CheckConLogic(faceId, MinValue, MaxValue, true);
            case 1:
                return Func.CheckConLogic(faceAgeType, MinValue, MaxValue, true);
            case 2:
                return Func.CheckConLogic(subInfo.homeId, MinValue, MaxValue, true);
            case 3:
                return Func.CheckConLogic(subInfo.schoolId, MinValue, MaxValue, true);
            case 4:
                return Func.CheckConLogic(subInfo.schoolLevel, MinValue, MaxValue, true);
            case 5:
                return Func.CheckConLogic(subInfo.salary, MinValue, MaxValue, true);
            // Type 6 reuses the two bounds as two scene ids that must both be in sceneList. A
            // bound of 0 or below is not checked, so 0 and 0 passes.
            case 6:
                if(MinValue > 0 && !subInfo.sceneList.Contains((int)MinValue))
                {
                    return false;
                }
                if(MaxValue > 0 && !subInfo.sceneList.Contains((int)MaxValue))
                {
                    return false;
                }
                return true;
        }
    }

    /// <summary>
    /// Passes when the current scene equals either id, truncated to int. With SubType 1, being in
    /// the home scene (subInfo.homeId) also passes.
    /// </summary>
    private bool _CheckPlayerNowScene(int SubType, float SceneId1, float SceneId2)
    {
        int NowSceneId = GameWorldManager.instance.sceneManager.currentScene.sceneID;
        if (SubType == 1 && NowSceneId == subInfo.homeId)
        {
            return true;
        }
        if ((int)SceneId1 == NowSceneId || (int)SceneId2 == NowSceneId)
        {
            return true;
        }
        return false;
    }
    #endregion

    #region Load and Save

    /// <summary>
    /// Player writes nothing to the binary stream; its state goes only through the XML pair below.
    /// </summary>
    protected override void _onLoad(BinaryReader reader)
    {
    }

    protected override void _onSave(BinaryWriter writer)
    {
    }

    /// <summary>
    /// Written in this order: info, subInfo, eventCount with its num attribute and one event
    /// element per entry, flag, then the buff controller's own data. xml_onLoad reads in exactly
    /// this order, so both must change together.
    /// </summary>
    protected override void xml_onSave(XmlTextWriter xWriter)
    {
        XmlSerializer s = new XmlSerializer(info.GetType());
        s.Serialize(xWriter, info);

        s = new XmlSerializer(subInfo.GetType());
        s.Serialize(xWriter, subInfo);

        xWriter.WriteStartElement("eventCount");
        xWriter.WriteAttributeString("num", flagData.eventCount.Count.ToString());
        foreach (int eventId in flagData.eventCount.Keys)
        {
            xWriter.WriteStartElement("event");
            xWriter.WriteAttributeString("id", eventId.ToString());
            xWriter.WriteAttributeString("count", flagData.eventCount[eventId].ToString());
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();

        xWriter.WriteStartElement("flag");
        xWriter.WriteAttributeString("canNotChangeScene", flagData.canNotChangeScene.ToString());
        xWriter.WriteEndElement();

        m_buffController.xml_save(xWriter);
    }

    /// <summary>
    /// Each do/while moves the reader forward at least one node until it stands on an element
    /// start, then reads that element. The steps mirror the order of xml_onSave.
    /// </summary>
    protected override void xml_onLoad(XmlReader xReader)
    {
        XmlSerializer s = new XmlSerializer(info.GetType());
        do
        {
            xReader.Read();
        } while (xReader.NodeType != XmlNodeType.Element);
        // The as cast gives null, not an exception, if the deserialized object is not a
        // CharacterData.
        info = s.Deserialize(xReader) as CharacterData;

        s = new XmlSerializer(subInfo.GetType());
        do
        {
            xReader.Read();
        } while (xReader.NodeType != XmlNodeType.Element);
        subInfo = s.Deserialize(xReader) as CharacterSubData;

        do
        {
            xReader.Read();
        } while (xReader.NodeType != XmlNodeType.Element);
        // num sets how many event elements follow. Each is stored by id, replacing any entry with
        // the same id already in flagData.eventCount.
        int n = Convert.ToInt32(xReader.GetAttribute("num"));
        for (int i = 0; i < n; i++)
        {
            do
            {
                xReader.Read();
            } while (xReader.NodeType != XmlNodeType.Element);
            int id = Convert.ToInt32(xReader.GetAttribute("id"));
            int count = Convert.ToInt32(xReader.GetAttribute("count"));
            flagData.eventCount[id] = count;
        }

        do
        {
            xReader.Read();
        } while (xReader.NodeType != XmlNodeType.Element);
        flagData.canNotChangeScene = Convert.ToInt32(xReader.GetAttribute("canNotChangeScene"));

        // The buff controller continues reading from where the reader stands after the flag
        // element.
        m_buffController.xml_load(xReader);
    }
    #endregion
}
