/*
 * Exercises BuffController and CharacterOntimeUpdater on a bare Player and checks the results
 * through the player's CharacterData fields, read by index. Field initializers run before the
 * constructor, so each table type starts with one empty dictionary that the test fills afterwards.
 * The constructor then builds the player in asset mode, sets the private buff controller by
 * reflection and hooks a counter on buff changes. Tests drive stacks with create and removeBuff
 * and drive time with the minute, day and update calls. Dispose empties the table lists and resets
 * Host so the next test in the "Host" collection starts bare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;

// Buff rules and timed rules through the player's own AttributeRevise / CheckCondition.
// Tables are registered straight into TableDataManager<T>._dicts and cleared after each test.
[Collection("Host")]
public class BuffTests : IDisposable
{
    const int Money = 2, Sleep = 20, Hunger = 19;   // CharacterData field indexes

    readonly Player player;
    readonly BuffController bc;
    /// <summary>
    /// Each dictionary is the only one registered for its row type, so rows a test writes here
    /// later are the rows the controller reads.
    /// </summary>
    readonly Dictionary<int, TBL_Buff> buffTbl = table<TBL_Buff>();
    readonly Dictionary<int, TBL_AttributeFunction> attrTbl = table<TBL_AttributeFunction>();
    readonly Dictionary<int, TBL_ConditionFunction> conTbl = table<TBL_ConditionFunction>();
    readonly Dictionary<int, TBL_HumanRealTimeUpdater> ruleTbl = table<TBL_HumanRealTimeUpdater>();
    /// <summary>
    /// Counts the callback given to registerBuffEvent; the stacking test expects 4 after two
    /// successful creates and two successful removals, with the two refused creates not counted.
    /// </summary>
    int buffUpdates;

    /// <summary>
    /// The rows are structs, so a row fetched from a dictionary is a copy and must be stored back
    /// after editing.
    /// </summary>
    static Dictionary<int, T> table<T>() where T : struct
    {
        var d = new Dictionary<int, T>();
        TableDataManager<T>.instance._dicts.Clear();
        TableDataManager<T>.instance._dicts.Add(d);
        return d;
    }

    public BuffTests()
    {
        Host.Reset();
        // An asset gets no Awake, so the player's scene parts are not needed; only the buff
        // controller that Player.init would create is set.
        Host.assetMode = true;
        player = new GameObject("Player").AddComponent<Player>();
        Host.assetMode = false;
        // A fresh CharacterData starts every field at zero, which the expected values below
        // assume.
        player.info = new CharacterData();
        bc = new BuffController(player);
        // Player.init does not run here, so the private field is set directly; if the name does
        // not match, GetField returns null and SetValue throws.
        typeof(Player).GetField("m_buffController", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, bc);
        player.registerBuffEvent(() => buffUpdates++);

        attr(1, Hunger, 10);
        attr(2, Sleep, 1);
        // The bounds are packed as min * 10000 + max, so 200000 splits into min 20 and max 0.
        attr(3, Hunger, -25, 20 * 10000);   // clamped at minimum 20
        attr(4, Money, 5);
        // Condition 1 is reused: it is buff 10's removal condition in one test and the failing
        // condition of timed rule 2 in another.
        conTbl[1] = new TBL_ConditionFunction { Id = 1, MainCon1 = 1, SubCon1 = Sleep, MinValue1 = 50, MaxValue1 = 100 };
    }

    public void Dispose()
    {
        TableDataManager<TBL_Buff>.instance._dicts.Clear();
        TableDataManager<TBL_AttributeFunction>.instance._dicts.Clear();
        TableDataManager<TBL_ConditionFunction>.instance._dicts.Clear();
        TableDataManager<TBL_HumanRealTimeUpdater>.instance._dicts.Clear();
        Host.Reset();
    }

    /// <summary>
    /// Every row here uses MainType1 = 1, with the CharacterData field index in SubType1, the
    /// amount added in Value1_2 and the packed bounds in Value1_3.
    /// </summary>
    void attr(int id, int field, float add, float minMax = 0)
    {
        attrTbl[id] = new TBL_AttributeFunction { Id = id, MainType1 = 1, SubType1 = field, Value1_2 = add, Value1_3 = minMax };
    }

    /// <summary>
    /// Defaults are class 1, level 1, at most three stacks, and effect 1 (Hunger +10 per stack).
    /// </summary>
    TBL_Buff buff(int id, int classId = 1, int level = 1, int maxCount = 3, int effect = 1)
    {
        return buffTbl[id] = new TBL_Buff { BuffId = id, Name = "b" + id, ClassId = classId, Level = level, MaxCount = maxCount, Effect1 = effect };
    }

    float get(int field) => player.info.getFieldValue<float>(field);

    [Fact]
    public void StacksAreCappedAtMaxCountAndUndoneOneByOne()
    {
        buff(10);
        // Two stacks go on; the next create asks for 5 but reaches the cap of 3, and it still
        // returns true.
        Assert.True(bc.create(10, 2));
        Assert.True(bc.create(10, 5));                  // only one more fits
        Assert.False(bc.create(10, 1));
        Assert.False(bc.create(99, 1));                 // unknown id
        Assert.Equal(3, bc.getBuffCount(10));
        // Three stacks of +10 Hunger make 30.
        Assert.Equal(30, get(Hunger));

        // The second argument is a level ceiling, high enough here to let any buff go; the third
        // is the stack count, and -1 takes every remaining stack.
        Assert.True(bc.removeBuff(10, 999999, 1));
        Assert.Equal(2, bc.getBuffCount(10));
        Assert.Equal(20, get(Hunger));
        Assert.True(bc.removeBuff(10, 999999, -1));
        Assert.Equal(0, get(Hunger));
        Assert.Empty(bc.buffs);
        Assert.Empty(bc.buffClassDict);
        Assert.Equal(4, buffUpdates);
    }

    [Fact]
    public void RemovalStopsAtLevelAndWorksByClass()
    {
        buff(10, classId: 5, level: 1);
        buff(11, classId: 5, level: 3);
        buff(12, classId: 6, level: 1);
        bc.create(10, 1); bc.create(11, 1); bc.create(12, 1);

        // Buff 11 has level 3, above the ceiling of 2, so nothing is removed.
        Assert.False(bc.removeBuff(11, 2, -1));
        // Of class 5 only buff 10 (level 1) is under the ceiling, so buff 11 stays.
        Assert.True(bc.removeBuffWithClass(5, 2, -1));
        Assert.Equal(new[] { 11, 12 }, bc.buffs.ConvertAll(b => b.data.BuffId));
        Assert.True(player.removeBuffsWithClass(5));
        Assert.False(bc.buffClassDict.ContainsKey(5));
        Assert.Equal(10, get(Hunger));                  // only buff 12's effect is left
    }

    [Fact]
    public void CyclesApplyPerStackAndTheBuffExpires()
    {
        TBL_Buff b = buff(10, maxCount: 2);
        b.CycleTimeType = 1; b.CycleTime = 30; b.CycleEffect1 = 2;      // minutes
        b.TotalTimeType = 2; b.TotalTime = 2;                           // days
        // Stored back because buff returned a copy of the row.
        buffTbl[10] = b;
        bc.create(10, 2);

        bc.onMinuteUpdate(75);                          // two cycles, two stacks each
        bc.update(100000);                              // game seconds: not this buff's type
        // One day of the two-day total has passed, so both stacks remain.
        bc.onDayUpdate(1);
        Assert.Equal(4, get(Sleep));
        Assert.Equal(2, bc.getBuffCount(10));
        bc.onDayUpdate(1);
        Assert.Equal(0, bc.getBuffCount(10));
        Assert.Equal(0, get(Hunger));                   // add effects undone, cycle effects kept
        Assert.Equal(4, get(Sleep));
    }

    [Fact]
    public void RemoveConditionUndoesAClampedEffect()
    {
        TBL_Buff b = buff(10, effect: 3);
        b.RemoveTimeType = 1; b.RemoveCondition = 1;    // checked each minute: Sleep 50..100
        buffTbl[10] = b;
        player.info.Hunger = 30;
        bc.create(10, 1);
        // Hunger 30 minus 25 would be 5, so only 10 is taken.
        Assert.Equal(20, get(Hunger));                  // -25 stopped at the minimum

        // Sleep is still 0, outside 50..100, so the buff stays.
        bc.onMinuteUpdate(1);
        player.info.Sleep = 60;
        // The condition now passes, but the removal check runs on minute updates, not day updates.
        bc.onDayUpdate(1);
        Assert.Equal(1, bc.getBuffCount(10));
        bc.onMinuteUpdate(1);
        Assert.Equal(0, bc.getBuffCount(10));
        // The undo gives back the 10 that was taken, not the 25 the table names.
        Assert.Equal(30, get(Hunger));
    }

    [Fact]
    public void SaveThenLoadRestoresBuffsAndTheirUndo()
    {
        TBL_Buff b = buff(10);
        b.CycleTimeType = 1; b.CycleTime = 30;
        buffTbl[10] = b;
        buff(11, classId: 2);
        bc.create(10, 2);
        bc.create(11, 1);
        bc.onMinuteUpdate(10);

        var sw = new StringWriter();
        var w = new XmlTextWriter(sw);
        w.WriteStartElement("GameData");
        w.WriteStartElement("Player");
        w.WriteStartElement("flag");
        w.WriteEndElement();
        bc.xml_save(w);
        w.WriteEndElement();
        w.WriteStartElement("Npc");
        w.Close();

        var loaded = new BuffController(player);
        var r = new XmlTextReader(new StringReader(sw.ToString()));
        // The reader stops on the flag element, where the buff data begins.
        while (r.Read() && r.Name != "flag") { }
        loaded.xml_load(r);
        do { r.Read(); } while (r.NodeType != XmlNodeType.Element);
        Assert.Equal("Npc", r.Name);                    // every buff element was read

        Assert.Equal(2, loaded.getBuffCount(10));
        // Ten minutes count toward the 30-minute cycle without completing it, and the timer is
        // restored as it was.
        Assert.Equal(10, loaded.buffs[0].cycleTimer);
        Assert.Equal(new[] { 1, 2 }, loaded.buffClassDict.Keys);
        Assert.Equal(30, get(Hunger));                  // loading applies nothing again
        loaded.removeBuff(10, 999999, -1);
        // Removing both loaded stacks takes back 20, so the loaded stacks still carry their undo
        // amounts.
        Assert.Equal(10, get(Hunger));
    }

    [Fact]
    public void TimedRuleRunsOncePerUnitOfItsFrequency()
    {
        buff(10);
        // Rule 1 has no condition; each run adds one stack of buff 10 and applies effect 4, Money
        // +5.
        ruleTbl[1] = new TBL_HumanRealTimeUpdater { Id = 1, CheckFrequency = 3, BuffId = 10, BuffCount = 1, Effect = 4 };
        ruleTbl[2] = new TBL_HumanRealTimeUpdater { Id = 2, CheckFrequency = 3, ConId = 1, Effect = 4 };   // Sleep is 0: fails
        var updater = new CharacterOntimeUpdater(player);

        updater.onMinuteUpdate(60);
        updater.onHourUpdate(24);
        updater.onSeasonUpdate(1);
        Assert.Equal(0, get(Money));
        // Only the day update runs these rules: two days run rule 1 twice, giving Money 2 × 5 = 10
        // and two stacks.
        updater.onDayUpdate(2);
        Assert.Equal(10, get(Money));
        Assert.Equal(2, bc.getBuffCount(10));

        player.info.Happiness = 20000;                  // the game-time update keeps values in bounds
        updater.update(1);
        // 20000 is above the cap, so one update brings Happiness down to Player.MaxHappiness.
        Assert.Equal(Player.MaxHappiness, player.info.Happiness);
    }
}
