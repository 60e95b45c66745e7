/*
 * Drives a player character's actions on timers. An action pushed by _onPushAction waits in the
 * next slot, then _onReady copies its ActTime into the current slot and zeroes the shared timers,
 * and from then on each _onUpdate advances it. Every reactFrequency of time, _updateReact applies
 * the cycle effects, tests two break conditions and charges energy, and it cancels the action when
 * one of these fails. Every full cycle, _updateCurrentAct applies the end effects, counts down the
 * repeats and charges gold for each further one. Halfway through the total time one round of
 * events is tried, and start, halfway and end may each add a spoken reaction.
 */
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// 玩家控制器
/// </summary>
public class PlayerActionController : ActionController
{
    /// <summary>
	/// 计时器类
	/// </summary>
	public struct ActTime
    {
        /// <summary>
        /// _time is the length of one cycle, _count is the number of repeats still owed beyond the
        /// first cycle, and _totalTime is the length of all cycles together. minus runs once per
        /// finished cycle, so a count below zero means the last cycle is done.
        /// </summary>
        private float _totalTime;
        private float _time;
        private int _count;

        public float totalTime
        {
            get { return _totalTime; }
        }
        public float time
        {
            get { return _time; }
        }
        public int count
        {
            get { return _count; }
        }

        /// <summary>
		/// 清除
		/// </summary>
		public void	clear()
        {
            _totalTime = _time = _count = 0;
        }
        /// <summary>
		/// 精灵：添加计时
		/// </summary>
		public int add()
        {
            // Adds one more cycle of the current length: set(60) followed by add() gives totalTime
            // 120 and count 1, so the first minus returns 0 and the second returns -1.
            _totalTime += _time;
            return ++_count;
        }
        /// <summary>
		/// 精灵：减少计时
		/// </summary>
		public int minus()
        {
            // Returns the count after decrementing it; straight after set this is -1, which ends
            // the action on its first cycle.
            return --_count;
        }
        /// <summary>
		/// 系统：设置计时
		/// </summary>
		public void set(float sec)
        {
            // Starts a fresh single-cycle timing and drops any repeats added before.
            _time = sec;
            _count = 0;
            _totalTime = _time;
        }
    }

    /// <summary>
    /// Passed with 100 to Func.ChancePass for each start, halfway and end reaction.
    /// </summary>
    private const int SayChance = 30;       //说话概率
    private Player m_character;             //英雄对象
    /// <summary>
    /// Timing of the running action, filled from m_nextActTime by _onReady or set directly by
    /// _onPassiveAction.
    /// </summary>
    private ActTime m_currentActTime;       //正在执行的行为计时
    private ActTime m_nextActTime;        //下一次行为计时
    /// <summary>
    /// m_actTotalTimer grows across all cycles and feeds currentActTimer and currentActTimeRate.
    /// m_actTimer runs within one cycle and keeps any overshoot. m_reactTimer counts toward the
    /// next reactFrequency tick. m_eventTriggerTimer counts up to half the total time and is set to
    /// -1 once the halfway step has run.
    /// </summary>
    private float m_actTotalTimer = 0;      //行为总计时
    private float m_actTimer = 0;           //行为执行计时
    private float m_reactTimer = 0;         //行为反应计时
    private float m_eventTriggerTimer = 0f; //行为触发事件计时
    

    public PlayerActionController( Player character )
    {
        m_character = character;
    }
    /// <summary>
    /// 角色
    /// </summary>
    protected override Character character
    {
        get { return m_character; }
    }
    /// <summary>
	/// 正在执行行动的时间
	/// </summary>
	public override float currentActTime 
    {
        get { return m_currentActTime.totalTime; }
    }
    /// <summary>
    /// 行为的时计时间
    /// </summary>
    public override float currentActTimer
    {
        get { return m_actTotalTimer; }
    }
    /// <summary>
	/// 行动准备执行的时间
	/// </summary>
	public override float nextActTime
    {
        get { return m_nextActTime.totalTime; }
    }
    /// <summary>
    /// 获取当前行为时间比率值
    /// </summary>
    public override float currentActTimeRate
    {
        // The fraction of the whole action that has elapsed: totalTime 120 with 30 elapsed gives
        // 0.25.
        get { return m_actTotalTimer / m_currentActTime.totalTime; }
    }
    /// <summary>
    /// 更新
    /// </summary>
    protected override void _onUpdate( float gameDeltaTime )
    {
        if(m_currentAct != null)
        {
            //触发1/2行为的随机事件
            if(m_eventTriggerTimer != -1f)
            {
                // A value of -1 means the halfway step already ran for this action; only _onReady,
                // _onPassiveAction and _onCancelCurrentAction put it back to 0.
                m_eventTriggerTimer += gameDeltaTime;
                // With totalTime 120 the step runs once, on the first update at which this timer
                // reaches 60.
                if(m_eventTriggerTimer >= m_currentActTime.totalTime * 0.5f)
                {
                    m_eventTriggerTimer = -1f;

                    // The halfway reaction is only a fallback for when no event gets triggered.
                    if(!_onActionHalfTriggerEvent(m_currentAct))
                    {
                        //是否触发说话
                        if(Func.ChancePass(SayChance,100))
                        {
                            m_character.reaction(m_currentAct.data.HalfReAction);
                        }  
                    }                      
                }
            }

            // Checked again so that the update is skipped if the current action is null after the
            // halfway step.
            if(m_currentAct != null)
            {
                _updateCurrentAct(gameDeltaTime);
            }
        }
     }
    /// <summary>
    /// 行动进入队列
    /// </summary>
    protected override bool _onPushAction( Action act )
    {
        // While locked, nothing is queued and false is returned.
        if ( locked ) return false;

        // Only an empty next slot is filled; if an action is already waiting, the new one is not
        // stored, yet true is still returned.
        if ( m_nextAct == null )
        {
            m_nextAct = act;
            // The action's CostTime, multiplied by 60, becomes the length of one cycle.
            m_nextActTime.set( act.data.CostTime * 60 );
        }

        return true;
    }
    /// <summary>
    /// 被动行动
    /// </summary>
    protected override void	_onPassiveAction( Action act )
    {
        // A passive action starts its timing at once without passing through the next slot, so the
        // timers are zeroed here just as in _onReady.
        m_actTimer = 0;
        m_actTotalTimer = 0;
        m_reactTimer = 0;
        m_eventTriggerTimer = 0f;
        m_currentActTime.set( act.data.CostTime * 60 );
    }
    protected override void _onCancelNextAction()
    {
        // Only the timing is cleared here.
        m_nextActTime.clear();
    }
    protected override void _onCancelCurrentAction()
    {
        // Zeroing this re-arms the halfway step for whatever action runs next.
        m_eventTriggerTimer = 0f;
        m_actTimer = 0;
        m_actTotalTimer = 0;
        m_reactTimer = 0;
        
        m_currentActTime.clear();

        Debug.Log("行为中断.");
    }
    protected override bool _onReady()
    {
        //下一个行动是否有效
        m_currentActTime = m_nextActTime;
        // ActTime is a struct, so the assignment above copied the timing, and clearing the next
        // slot leaves the current one intact.
        m_nextActTime.clear();

        m_actTimer = 0;
        m_actTotalTimer = 0;
        m_reactTimer = 0;
        m_eventTriggerTimer = 0f;

        // Sets m_isReady and always returns true; nothing in this method can fail.
        return m_isReady = true;
    }
    protected override void _onStart()
    {
        // The start charges one CostEnergy without calling checkEnergyCost first.
        _EnergyCost( m_currentAct.data.CostEnergy );

        //行为开始 反应
        if ( Func.ChancePass( SayChance,100 ) )
        {
            m_character.reaction( m_currentAct.data.StartReAction );
        }
    }
    protected override void _onEnd()
    {
        //行为结束 反应
        if ( Func.ChancePass( SayChance,100 ) )
        {
            m_character.reaction( m_currentAct.data.EndReAction );
        }

        // m_actTotalTimer is left as it is, so currentActTimer keeps the finished action's total
        // until _onReady zeroes it.
        m_actTimer = 0;
        m_reactTimer = 0;

        m_currentActTime.clear();
    }
    /// <summary>
    /// 更新行为
    /// </summary>
    private void	_updateCurrentAct( float gameDeltaTime )
    {
        //检查行为是否完成
        if(!_updateReact(gameDeltaTime))
        {
            // A cancel inside _updateReact ends the update here, so no time is added and no end
            // effect is applied.
            return;
        }
        
        //计时
        m_actTotalTimer += gameDeltaTime;
        // The cycle timer keeps its overshoot: with a cycle time of 60, an elapsed 61.5 leaves 1.5
        // for the next cycle. At most one cycle finishes per update.
        if( ( m_actTimer += gameDeltaTime ) >= m_currentActTime.time )
        {
            //计时剩余
            m_actTimer -= m_currentActTime.time;

            //行为结束 执行函数
            _endAct( m_currentAct );

            //完成N次行为?
            if ( m_currentActTime.minus() < 0 )
            {
                // The count went below zero, so the last cycle is done.
                _onActionEnded();
            }
            else             
            {
                // 检查金币是否够支付行为花销
                if ( !checkGoldCost( m_currentAct ) )
                {
                    // Each further cycle must be paid for. checkGoldCost takes CostGold from Money
                    // when there is enough; otherwise the action is cancelled with NoMoney.
                    cancelCurrentAction( InterruptType.NoMoney, true );
                }
            }
        }
    }
    /// <summary>
    /// 执行行动反应效果
    /// </summary>
    private bool _updateReact( float gameDeltaTime )
    {
        m_reactTimer += gameDeltaTime;

        if(m_reactTimer >= reactFrequency)
        {
            //行为反应数量
            int count = (int)(m_reactTimer / reactFrequency);
            // The number of whole ticks owed: with reactFrequency 1 and m_reactTimer 2.5 there are
            // two ticks, and 0.5 is kept after the loop.
            for(int i = 0 ;i < count ; i ++)
            {
                //反应执行函数
                _react( m_currentAct );

                //判断是否达到BreakCon1强制打断条件
                if(m_currentAct.data.BreakConId1 != 0)
                {
                    // A BreakConId of 0 means no condition. When the condition is met,
                    // BreakReAction1 is said, the action is cancelled with Compel, and returning
                    // false stops _updateCurrentAct.
                    if(m_character.CheckCondition(m_currentAct.data.BreakConId1, 0))
                    {
                        m_character.reaction(m_currentAct.data.BreakReAction1);
                        cancelCurrentAction(InterruptType.Compel, true);
                        return false;
                    }
                }
                //判断是否达到BreakCon2强制打断条件
                if(m_currentAct.data.BreakConId2 != 0)
                {
                    // Tested only if the first break condition did not end the action.
                    if(m_character.CheckCondition(m_currentAct.data.BreakConId2, 0))
                    {
                        m_character.reaction(m_currentAct.data.BreakReAction2);
                        cancelCurrentAction(InterruptType.Compel, true);
                        return false;
                    }
                }

                // 检查能量是否够支付行为花销
                if( checkEnergyCost( m_currentAct ) )
                {
                    //能量消耗
                    _EnergyCost( m_currentAct.data.CostEnergy );
                }
                else
                {
                    // Energy is checked after the tick's effects have been applied; when it falls
                    // short, the action is cancelled and the remaining ticks do not run.
                    cancelCurrentAction( InterruptType.NoEnergy, true );
                    return false;
                }
            }

            // Only reached when every tick ran.
            m_reactTimer -= count * reactFrequency;
        }

        return true;
    }
    /// <summary>
    /// 检查属性是否满足行为的基础要求
    /// </summary>
    public override bool checkAttribute(Action act)
    {
        //检查基础入口条件是否满足行为的进入
        if (!m_character.CheckCondition(act.data.ConId, 0))
        {
            return false;
        }
        return true;
    }
    /// <summary>
	/// 检查金币消耗是否足够执行自身这个行为
	/// </summary>
    public override bool checkGoldCost( Action act )
    {
        // This check also pays: on success CostGold is taken from Money, so each call charges
        // again.
        if( m_character.info.Money >= act.data.CostGold )
        {
            m_character.info.Money -= act.data.CostGold;
            return true;
        }
        return false;
    }
    /// <summary>
	/// 检查能量消耗是否足够执行自身这个行为
	/// </summary>
    public override bool checkEnergyCost( Action act )
    {
        // Only compares the values; the deduction happens in _EnergyCost.
        if( m_character.info.Energy >= act.data.CostEnergy )
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// 消耗能量
    /// </summary>
    private void _EnergyCost(float costValue)
    {
        // The efficiency band is picked from the energy before this cost is taken. With
        // L_Energy_Max 30 and M_Energy_Max 40, energy 75 gives H_Efficiency, 50 gives
        // M_Efficiency, and exactly 30 gives L_Efficiency because the tests are strict.
        if (m_character.info.Energy > m_character.info.L_Energy_Max + m_character.info.M_Energy_Max)
        {
            m_character.info.NowEnergyRate = m_character.info.H_Efficiency;
        }
        else if (m_character.info.Energy > m_character.info.L_Energy_Max)
        {
            m_character.info.NowEnergyRate = m_character.info.M_Efficiency;
        }
        else
        {
            m_character.info.NowEnergyRate = m_character.info.L_Efficiency;
        }

        m_character.info.Energy -= costValue;
    }
    /// <summary>
    /// 反应
    /// </summary>
    private void _react( Action act )
    {
        // Both cycle effect IDs are passed to AttributeRevise with 1, as they stand, even when
        // they are 0.
        var attrIDs = new int[]
        {
            act.data.CycleEffect1,
            act.data.CycleEffect2
        };

        for ( int i = 0; i < attrIDs.Length; ++i )
        {
            m_character.AttributeRevise( attrIDs[i], 1 );
        }
    }
    /// <summary>
    /// 行为结束
    /// </summary>
    private void _endAct( Action act )
    {
        // Works like _react but uses the end effects, and runs once per finished cycle.
        var attrIDs = new int[]
        {
            act.data.EndEffect1,
            act.data.EndEffect2
        };

        for ( int i = 0; i < attrIDs.Length; ++i )
        {
            m_character.AttributeRevise( attrIDs[i], 1 );
        }
    }
    /// <summary>
    /// 1/2行动触发条件随机事件
    /// </summary>
    private bool _onActionHalfTriggerEvent(Action act)
    {
        var events = new int[]
        {
            act.data.ChanceEvent1,
            act.data.ChanceEvent2,
            act.data.ChanceEvent3,
            act.data.ChanceEvent4,
            act.data.ChanceEvent5,
            act.data.CertainEvent1,
            act.data.CertainEvent2,
            act.data.CertainEvent3,
            act.data.CertainEvent4,
            act.data.CertainEvent5
        };

        // Counts the configured event IDs so that an action with none returns false at once.
        int eventNumber = 0;

        for(int i = 0 ; i < events.Length;i++)
        {
            if(events[i] != 0)
            {
                eventNumber += 1;
            }
        }

        if (eventNumber == 0)
            return false;

        GameEventManager eventManager = GameWorldManager.instance.eventManager;

        List<int> eventLists = new List<int>();

        int eventID = 0;

        // Chance events join the candidates only when EventChance passes; certain events always
        // join.
        if (Func.ChancePass(act.data.EventChance,100))
        {
            if(act.data.ChanceEvent1 != 0)
                eventManager.AddEventListDataToList(eventLists, act.data.ChanceEvent1);
            if (act.data.ChanceEvent2 != 0)
                eventManager.AddEventListDataToList(eventLists, act.data.ChanceEvent2);
            if (act.data.ChanceEvent3 != 0)
                eventManager.AddEventListDataToList(eventLists, act.data.ChanceEvent3);
            if (act.data.ChanceEvent4 != 0)
                eventManager.AddEventListDataToList(eventLists, act.data.ChanceEvent4);
            if (act.data.ChanceEvent5 != 0)
                eventManager.AddEventListDataToList(eventLists, act.data.ChanceEvent5);
        }
        if(act.data.CertainEvent1 != 0)
            eventManager.AddEventListDataToList(eventLists, act.data.CertainEvent1);
        if (act.data.CertainEvent2 != 0)
            eventManager.AddEventListDataToList(eventLists, act.data.CertainEvent2);
        if (act.data.CertainEvent3 != 0)
            eventManager.AddEventListDataToList(eventLists, act.data.CertainEvent3);
        if (act.data.CertainEvent4 != 0)
            eventManager.AddEventListDataToList(eventLists, act.data.CertainEvent4);
        if (act.data.CertainEvent5 != 0)
            eventManager.AddEventListDataToList(eventLists, act.data.CertainEvent5);

        // Each step narrows the list: zeros are removed, then filtering by condition, trigger time
        // and priority follows, and FilterProportion picks one ID. An empty list leaves eventID at
        // 0.
        if (eventLists.Count > 0)
            eventLists = Func.RemoveAllZeroFromIntList(eventLists);

        if (eventLists.Count > 0)
            eventLists = eventManager.FilterCondition(eventLists, m_character);

        if (eventLists.Count > 0)
            eventLists = eventManager.FilterTriggerTime(eventLists, m_character);

        if (eventLists.Count > 0)
            eventLists = eventManager.FilterPriority(eventLists);

        if(eventLists.Count > 0)
            eventID = eventManager.FilterProportion(eventLists);

        // True only if an event was picked and triggerEvent accepted it; otherwise the caller may
        // say the halfway reaction.
        if (eventID != 0 && GameWorldManager.instance.eventManager.triggerEvent(eventID, m_character))
            return true;
        else
            return false;
    }
}
