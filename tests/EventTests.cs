using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// GameEventManager: the candidate filters, the chosen ending, the caption, the cooldown and the
// count. Tables are registered straight into TableDataManager<T>._dicts and cleared after each
// test. (The half-way event of a running action needs the whole game: left to the job-level test.)
[Collection("Host")]
public class EventTests : IDisposable
{
    const int Money = 2;    // CharacterData field index

    readonly Player player;
    readonly GameWorldManager world;
    readonly GameEventManager mgr = new GameEventManager();
    readonly Dictionary<int, TBL_Event> eventTbl = table<TBL_Event>();
    readonly Dictionary<int, TBL_EventList> listTbl = table<TBL_EventList>();
    readonly Dictionary<int, TBL_AttributeFunction> attrTbl = table<TBL_AttributeFunction>();
    readonly Dictionary<int, TBL_ConditionFunction> conTbl = table<TBL_ConditionFunction>();
    readonly Dictionary<int, TBL_ConditionFunction> eventConTbl = new Dictionary<int, TBL_ConditionFunction>();

    static Dictionary<int, T> table<T>() where T : struct
    {
        var d = new Dictionary<int, T>();
        TableDataManager<T>.instance._dicts.Clear();
        TableDataManager<T>.instance._dicts.Add(d);
        return d;
    }

    static void setInstance<T>(T obj)
    {
        typeof(T).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, obj);
    }

    public EventTests()
    {
        Host.Reset();
        TableDataManager<TBL_ConditionFunction>.instance._dicts.Add(eventConTbl);   // ConditionFunctionEvent.tbl
        table<TBL_Reaction>();
        // Assets get no messages: the player needs none of its scene parts here, and MainGame does
        // not start. The caption prefab is what MainGame.createAside instantiates.
        Host.assetMode = true;
        player = new GameObject("Player").AddComponent<Player>();
        setInstance(new GameObject("MainGame").AddComponent<MainGame>());
        GameObject aside = new GameObject("GameAside");
        GameObject text = new GameObject("Text");
        text.transform.SetParent(aside.transform, false);
        aside.AddComponent<GameAside>().uiTexts = new[] { text.AddComponent<Text>() };
        Resources.Register("Prefabs/GameElement/GameAside", aside);
        world = new GameObject("World").AddComponent<GameWorldManager>();
        Host.assetMode = false;
        setInstance(world);
        world.system = new GameWorldManager.SystemConfig { eventCDTime = 0 };
        player.info = new CharacterData();
        mgr.init();

        // Condition 1: Money >= 10. In the first table it never passes, so only index 1 lets it.
        eventConTbl[1] = new TBL_ConditionFunction { Id = 1, MainCon1 = 1, SubCon1 = Money, MinValue1 = 10, MaxValue1 = 1e6f };
        conTbl[1] = new TBL_ConditionFunction { Id = 1, MainCon1 = 1, SubCon1 = Money, MinValue1 = 2e6f, MaxValue1 = 3e6f };
        attrTbl[1] = new TBL_AttributeFunction { Id = 1, MainType1 = 1, SubType1 = Money, Value1_2 = 100 };
        attrTbl[2] = new TBL_AttributeFunction { Id = 2, MainType1 = 1, SubType1 = Money, Value1_2 = 200 };
    }

    public void Dispose()
    {
        TableDataManager<TBL_Event>.instance._dicts.Clear();
        TableDataManager<TBL_EventList>.instance._dicts.Clear();
        TableDataManager<TBL_AttributeFunction>.instance._dicts.Clear();
        TableDataManager<TBL_ConditionFunction>.instance._dicts.Clear();
        TableDataManager<TBL_Reaction>.instance._dicts.Clear();
        Host.Reset();
    }

    void ev(int id, int conId = 0, int flag = 1, int triggerTime = 0, int proportion = 1, int priority = 0)
    {
        eventTbl[id] = new TBL_Event { EventId = id, ConId = conId, Flag = flag, TriggerTime = triggerTime, Proportion = proportion, Priority = priority, MainText = "main" + id };
    }

    // Runs frames until the event's caption has shown all its pages; returns the pages' texts.
    List<string> closeCaption()
    {
        var shown = new List<string>();
        GameAside aside = UnityEngine.Object.FindObjectOfType<GameAside>();
        while (mgr.onEvent)
        {
            shown.Add(aside.uiTexts[0].text);
            Host.Step(3f);
        }
        return shown;
    }

    [Fact]
    public void ListAndConditionFilters_UseTheEventTables()
    {
        listTbl[7] = new TBL_EventList { MainId = 7, EventId0 = 1, EventId3 = 2, EventId9 = 3 };
        var ids = new List<int>();
        mgr.AddEventListDataToList(ids, 7);
        mgr.AddEventListDataToList(ids, 8);                 // unknown list: nothing
        Assert.Equal(new[] { 1, 2, 3 }, ids);

        ev(1, conId: 1);
        ev(2, conId: 2);                                    // a condition no table holds fails
        ev(3);                                              // ConId 0: no condition
        ids.Add(4);                                         // no such event: dropped
        player.info.Money = 10;
        Assert.Equal(new[] { 1, 3 }, mgr.FilterCondition(ids, player));
        player.info.Money = 9;
        Assert.Equal(new[] { 3 }, mgr.FilterCondition(ids, player));
    }

    [Fact]
    public void TriggerTimePriorityAndProportion_NarrowToOneId()
    {
        ev(1, triggerTime: 2, priority: 3);
        ev(2, triggerTime: 0, priority: 3, proportion: 0);
        ev(3, triggerTime: 1, priority: 5);
        ev(4, priority: 1);
        player.flagData.eventCount[1] = 1;
        player.flagData.eventCount[2] = 9;
        player.flagData.eventCount[3] = 1;
        var ids = mgr.FilterTriggerTime(new List<int> { 1, 2, 3, 4 }, player);
        Assert.Equal(new[] { 1, 2, 4 }, ids);
        ids = mgr.FilterPriority(ids);
        Assert.Equal(new[] { 1, 2 }, ids);

        for (int i = 0; i < 20; i++)
            Assert.Equal(1, mgr.FilterProportion(ids));   // event 2 weighs 0
        ev(5, flag: 0, proportion: 0);                      // a certain event goes before random ones
        Assert.Equal(5, mgr.FilterProportion(new List<int> { 1, 5 }));
        ev(1, proportion: 0);
        Assert.Equal(1, mgr.FilterProportion(ids));         // no weight at all: the first
    }

    [Fact]
    public void Trigger_FirstPassingEndingInTableOrderAppliesAndShows()
    {
        // all three pass (Money >= 10, then no conditions): the first is taken. Ending 1 failing
        // its condition, the next one shown with its function text, is the job's path (EventJobTests).
        eventTbl[1] = new TBL_Event
        {
            EventId = 1, MainText = "main",
            EndCon1 = 1, JudgeText1 = "j1", EndText1 = "end1", EndEffect1 = 1,
            EndText2 = "end2", EndEffect2 = 2, EndText3 = "end3",
        };
        player.info.Money = 10;
        Assert.True(mgr.triggerEvent(1, player));
        Assert.Equal(new[] { "main", "j1", "end1" }, closeCaption());
        Assert.Equal(110, player.info.Money);
    }

    [Fact]
    public void Trigger_RandomFlagPicksAmongPassingEndings()
    {
        eventTbl[1] = new TBL_Event
        {
            EventId = 1, Flag = (int)TBL_Event.FlagMask.RandomConditionTrueResult,
            EndCon1 = 1, EndText1 = "end1", EndText2 = "end2", EndText3 = "end3",
        };
        var seen = new HashSet<string>();
        for (int i = 0; i < 40; i++)
        {
            Assert.True(mgr.triggerEvent(1, player));
            seen.UnionWith(closeCaption());
        }
        Assert.Equal(new HashSet<string> { "end2", "end3" }, seen);
        Assert.Equal(40, player.flagData.eventCount[1]);
    }

    [Fact]
    public void Trigger_RefusedWhileShownDuringCooldownOrUnknown()
    {
        ev(1);
        world.system.eventCDTime = 3600;
        Assert.False(mgr.triggerEvent(2, player));
        Assert.True(mgr.triggerEvent(1, player));
        Assert.False(mgr.triggerEvent(1, player));          // one on screen
        closeCaption();
        mgr.update(3599);
        Assert.False(mgr.triggerEvent(1, player));          // cooling down
        mgr.update(1);
        Assert.True(mgr.triggerEvent(1, player));
        Assert.Equal(2, player.flagData.eventCount[1]);     // refusals do not count
        Assert.False(player.flagData.eventCount.ContainsKey(2));
    }
}
