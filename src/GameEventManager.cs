using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 事件管理: 事件候选的筛选(条件, 次数, 优先级, 权重), 事件的触发和结局的字幕显示.
/// GameWorldManager holds the one instance; its clock stops while onEvent is true.
/// </summary>
public class GameEventManager
{
    private bool m_onEvent = false;     // 事件字幕显示中
    private float m_cdTimer = 0f;       // 冷却剩余(游戏秒)

    public bool onEvent { get { return m_onEvent; } }

    public void init()
    {
        m_onEvent = false;
        m_cdTimer = 0f;
    }

    /// <summary>
    /// 冷却计时. Runs only while the clock runs, so the cooldown counts game time after the event's
    /// caption has closed.
    /// </summary>
    public void update(float gameDeltaTime)
    {
        if (m_cdTimer > 0f)
            m_cdTimer -= gameDeltaTime;
    }

    /// <summary>
    /// 触发事件. False for an unknown id, while another event is shown, or during the cooldown.
    /// </summary>
    public bool triggerEvent(int eventId, Player player)
    {
        TBL_Event tbl;
        if (m_onEvent || m_cdTimer > 0f || !TableDataManager<TBL_Event>.instance.tbls.TryGetValue(eventId, out tbl))
            return false;

        // 发生次数
        int count;
        player.flagData.eventCount.TryGetValue(eventId, out count);
        player.flagData.eventCount[eventId] = count + 1;

        // 结局: 条件满足的结局中, 按声明顺序取第一个, 或 Flag 的 RandomConditionTrueResult 位时随机取一个.
        // A slot with no EndText is no ending (an EndCon of 0 passes always, so unused slots
        // would pass). The ending's effect and reaction apply at once; the caption follows.
        var ends = new[]
        {
            new { con = tbl.EndCon1, judge = tbl.JudgeText1, text = tbl.EndText1, func = tbl.FunctionText1, effect = tbl.EndEffect1, react = tbl.EndReAction1 },
            new { con = tbl.EndCon2, judge = tbl.JudgeText2, text = tbl.EndText2, func = tbl.FunctionText2, effect = tbl.EndEffect2, react = tbl.EndReAction2 },
            new { con = tbl.EndCon3, judge = tbl.JudgeText3, text = tbl.EndText3, func = tbl.FunctionText3, effect = tbl.EndEffect3, react = tbl.EndReAction3 },
        };
        var passed = System.Array.FindAll(ends, e => !string.IsNullOrEmpty(e.text) && player.CheckCondition(e.con, 1));
        // 事件名 goes first, as its own page.
        var texts = new List<string> { tbl.Name, tbl.MainText };
        if (passed.Length > 0)
        {
            bool random = Func.IsSomeValueInMask(tbl.Flag, (int)TBL_Event.FlagMask.RandomConditionTrueResult);
            var end = passed[random ? Random.Range(0, passed.Length) : 0];
            player.AttributeRevise(end.effect);
            player.reaction(end.react);
            texts.AddRange(new[] { end.judge, end.text, end.func });
        }
        // 字幕: 每段文字一页 (slot 0), 空的不显示, so a caption prefab with a single Text is enough.
        var pages = new List<GameAside.AsideCurtainData>();
        foreach (string t in texts)
        {
            if (!string.IsNullOrEmpty(t))
                pages.Add(new GameAside.AsideCurtainData { texts = new[] { t } });
        }

        m_onEvent = true;
        m_cdTimer = GameWorldManager.instance.system.eventCDTime;
        MainGame.instance.createAside(pages.ToArray(), _onEventAsideEnded);
        return true;
    }

    private void _onEventAsideEnded()
    {
        m_onEvent = false;
    }

    /// <summary>
    /// 把事件组(EventList)中非0的事件ID加入列表
    /// </summary>
    public void AddEventListDataToList(List<int> list, int eventListId)
    {
        TBL_EventList tbl;
        if (!TableDataManager<TBL_EventList>.instance.tbls.TryGetValue(eventListId, out tbl))
            return;
        foreach (int id in new[] { tbl.EventId0, tbl.EventId1, tbl.EventId2, tbl.EventId3, tbl.EventId4,
            tbl.EventId5, tbl.EventId6, tbl.EventId7, tbl.EventId8, tbl.EventId9 })
        {
            if (id != 0)
                list.Add(id);
        }
    }

    /// <summary>
    /// 条件筛选: 事件的 ConId 查第二张条件表(ConditionFunctionEvent.tbl, index 1). Unknown event ids drop.
    /// </summary>
    public List<int> FilterCondition(List<int> list, Player player)
    {
        var tbls = TableDataManager<TBL_Event>.instance.tbls;
        return list.FindAll(id => tbls.ContainsKey(id) && player.CheckCondition(tbls[id].ConId, 1));
    }

    /// <summary>
    /// 次数筛选: TriggerTime 是可发生的次数 (0 不限), 已发生次数在 flagData.eventCount
    /// </summary>
    public List<int> FilterTriggerTime(List<int> list, Player player)
    {
        var tbls = TableDataManager<TBL_Event>.instance.tbls;
        return list.FindAll(id =>
        {
            int count;
            player.flagData.eventCount.TryGetValue(id, out count);
            return tbls[id].TriggerTime == 0 || count < tbls[id].TriggerTime;
        });
    }

    /// <summary>
    /// 优先级筛选: 只留最高 Priority 的事件
    /// </summary>
    public List<int> FilterPriority(List<int> list)
    {
        var tbls = TableDataManager<TBL_Event>.instance.tbls;
        int max = int.MinValue;
        foreach (int id in list)
            max = Mathf.Max(max, tbls[id].Priority);
        return list.FindAll(id => tbls[id].Priority == max);
    }

    /// <summary>
    /// 按权重 Proportion 抽取一个事件. As TBL_Event's comments say, Proportion only counts for
    /// random events (Flag bit RandomTriggerEvent); a certain event among the candidates is taken first. With no weight at
    /// all the first id is taken.
    /// </summary>
    public int FilterProportion(List<int> list)
    {
        var tbls = TableDataManager<TBL_Event>.instance.tbls;
        int total = 0;
        foreach (int id in list)
        {
            if (!Func.IsSomeValueInMask(tbls[id].Flag, (int)TBL_Event.FlagMask.RandomTriggerEvent))
                return id;
            total += tbls[id].Proportion;
        }
        int roll = total > 0 ? Random.Range(0, total) : 0;
        foreach (int id in list)
        {
            roll -= tbls[id].Proportion;
            if (roll < 0)
                return id;
        }
        return list[0];
    }
}
