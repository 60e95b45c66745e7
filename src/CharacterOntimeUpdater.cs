using System.Collections.Generic;

/// <summary>
/// 定时规则: runs the HumanRealTimeUpdater rows for the player. A row whose ConId passes gives
/// BuffId x BuffCount, applies Effect and raises its events the way an action's half-way events
/// are raised. CheckFrequency codes: 0 = every game-time update,
/// 1 = minute, 2 = hour, 3 = day, 4 = season, 5 = year; a call that crosses several units runs
/// the rows once per unit.
/// </summary>
public class CharacterOntimeUpdater
{
    private Player m_player;

    public CharacterOntimeUpdater(Player player)
    {
        m_player = player;
    }

    public void init()
    {
        TableDataManager<TBL_HumanRealTimeUpdater>.instance.load(DataPathManager.tbls, "HumanRealTimeUpdater.tbl");
    }

    /// <summary>
    /// The rules run first, then the player's values are kept within their bounds.
    /// </summary>
    public void update(float gameDeltaTime)
    {
        _run(0, 1);
        m_player.ControlPlayerMaxValue();
    }

    public void onMinuteUpdate(int addMinute)
    {
        _run(1, addMinute);
    }

    public void onHourUpdate(int addHour)
    {
        _run(2, addHour);
    }

    public void onDayUpdate(int addDay)
    {
        _run(3, addDay);
    }

    public void onSeasonUpdate(int addSeason)
    {
        _run(4, addSeason);
    }

    public void onYearUpdate(int addYear)
    {
        _run(5, addYear);
    }

    private void _run(int frequency, int times)
    {
        Dictionary<int, TBL_HumanRealTimeUpdater> tbls = TableDataManager<TBL_HumanRealTimeUpdater>.instance.tbls;
        // 没有规则表: 无规则
        if (tbls == null)
        {
            return;
        }
        for (int i = 0; i < times; i++)
        {
            foreach (TBL_HumanRealTimeUpdater row in tbls.Values)
            {
                if (row.CheckFrequency == frequency && m_player.CheckCondition(row.ConId))
                {
                    m_player.addBuff(row.BuffId, row.BuffCount);
                    m_player.AttributeRevise(row.Effect);
                    _triggerEvent(row);
                }
            }
        }
    }

    /// <summary>
    /// As PlayerActionController does for an action: the chance events join the pool when the
    /// EventChance roll (out of 100) passes, the certain ones always; the event manager's filters
    /// then pick one id to trigger.
    /// </summary>
    private void _triggerEvent(TBL_HumanRealTimeUpdater row)
    {
        int[] events = new int[]
        {
            row.ChanceEvent1, row.ChanceEvent2, row.ChanceEvent3, row.ChanceEvent4, row.ChanceEvent5,
            row.CertainEvent1, row.CertainEvent2, row.CertainEvent3, row.CertainEvent4, row.CertainEvent5
        };
        GameEventManager eventManager = GameWorldManager.instance.eventManager;
        List<int> eventLists = new List<int>();
        bool chancePass = Func.ChancePass(row.EventChance, 100);
        for (int i = 0; i < events.Length; i++)
        {
            if (events[i] != 0 && (i >= 5 || chancePass))
            {
                eventManager.AddEventListDataToList(eventLists, events[i]);
            }
        }

        if (eventLists.Count > 0)
            eventLists = Func.RemoveAllZeroFromIntList(eventLists);

        if (eventLists.Count > 0)
            eventLists = eventManager.FilterCondition(eventLists, m_player);

        if (eventLists.Count > 0)
            eventLists = eventManager.FilterTriggerTime(eventLists, m_player);

        if (eventLists.Count > 0)
            eventLists = eventManager.FilterPriority(eventLists);

        if (eventLists.Count > 0)
            eventManager.triggerEvent(eventManager.FilterProportion(eventLists), m_player);
    }
}
