/*
 * Drives a new game through shell commands (click, wait, tap, type, screen) and direct calls on
 * the player, checking actions on furniture: their money and energy costs, per-minute and end
 * effects, queueing, cancelling and interruption. It also checks the attribute-revise and
 * condition tables those actions rest on. The constructor records every interrupt type the action
 * controller reports, so each test can assert the exact sequence. Several tests write temporary
 * rows at ids 900 to 902 into the shared table instances, then call AttributeRevise or
 * CheckCondition on them. Assertions read the screen as text lines and the player's latest line
 * through screenPlayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using IT = ActionController.InterruptType;

// Actions on goods: the job through host lines, then the rules it rests on.
[Collection("Host")]
public class ActionJobTests : NewGameTest
{
    /// <summary>
    /// The rows below use these as SubType, SubCon and Value1_4 to pick which player field they
    /// read or change.
    /// </summary>
    const int Money = 2, Wisdom = 16, Hunger = 19, Amusement = 24;   // CharacterData field indexes

    /// <summary>
    /// Filled in report order by the constructor's listener; the tests compare it with whole
    /// sequences, so each test starts with it empty.
    /// </summary>
    readonly List<IT> interrupts = new List<IT>();

    public ActionJobTests()
    {
        player.actController.registerActionInterruptedEvent((a, t) => interrupts.Add(t));
    }

    /// <summary>
    /// The action now running, or null between actions; tests wait on it to see an action start or
    /// end.
    /// </summary>
    Action current => player.actController.currentAct;

    [Fact]
    public void Job_ClassButtonListsActionsAndOneRunsToItsEnd()
    {
        shell.exec("click 餐桌");
        Assert.Contains("button 收拾碗筷 \"收拾碗筷\\n<color=red>20分</color>\"", shell.exec("screen"));
        shell.exec("click 吃零食");                          // costs 5, a new player has 0
        // The failed purchase reports an interrupt instead of starting, and the player says the
        // no-money line.
        until(() => interrupts.Count > 0);
        Assert.EndsWith("says \"并木有钱\"", screenPlayer());

        shell.exec("click 收拾碗筷");                        // Money +10 at the end
        shell.exec("wait 0.5");
        // At 20 game minutes over 5 real seconds, one second adds about 4 minutes; the range 3..5
        // leaves one minute either side for frame edges.
        int t = minutes();
        shell.exec("wait 1");
        Assert.InRange(minutes() - t, 3, 5);               // 20 minutes in 5 s, not 1 a second
        string s = shell.exec("screen");
        // After 1.5 s about 6 of the 20 minutes have passed, so roughly 14 remain, which the 1\d
        // pattern accepts.
        Assert.Matches("text CurrentAct \"收拾碗筷 \\[1\\d分\\]\"", s);
        Assert.Contains("image ActTimerBar", s);
        Assert.EndsWith("thinks tidy", screenPlayer());
        // Five more seconds pass the 20-minute mark, so the end effect has applied and no action
        // is shown.
        shell.exec("wait 5");
        s = shell.exec("screen");
        Assert.Contains("text Money \"10\"", s);
        Assert.Contains("text CurrentAct \"--------\"", s);

        shell.exec("type uiCommand say 你好");
        Assert.EndsWith("says \"你好\"", screenPlayer());
    }

    [Fact]
    public void AttributeRevise_RatesBoundsAndChance()
    {
        var attrs = TableDataManager<TBL_AttributeFunction>.instance.tbls;
        CharacterData info = player.info;
        // (Wisdom × 10% + 5) × the Money/100 rate kept within 50..150% × the energy rate (flag 1), twice
        attrs[900] = new TBL_AttributeFunction { MainType1 = 1, SubType1 = Wisdom, Value1_1 = 10, Value1_2 = 5, Value1_4 = Money, Value1_5 = 100, Value1_6 = 50 * 10000 + 150, Flag1 = 1 };
        // Wisdom 200 gives 200 × 10% + 5 = 25, and Money 300 gives a 300% rate that the packed
        // 50*10000+150 bounds cut to 150%.
        info.Wisdom = 200;
        info.Money = 300;
        info.NowEnergyRate = 50;
        Player.AttributeData d = player.AttributeRevise(900, 2);
        Assert.Equal(237.5f, info.Wisdom);                 // 25 × 1.5 × 0.5 × 2
        // Passing the returned data back reverses the applied change exactly, restoring 200.
        player.AttributeRevise(d);
        Assert.Equal(200f, info.Wisdom);

        // bounds: a change stops at the bound; a value already past it is left
        attrs[901] = new TBL_AttributeFunction { MainType1 = 1, SubType1 = Wisdom, Value1_2 = 100, Value1_3 = 250, MainType2 = 1, SubType2 = Hunger, Value2_2 = -100, Value2_3 = 20 * 10000 };
        info.Hunger = 10;
        d = player.AttributeRevise(901);
        // Wisdom 200 + 100 stops at the bound 250, so the recorded change is 50; Hunger 10 is
        // already under its lower bound 20, packed as 20*10000, so it stays and the change
        // recorded is 0.
        Assert.Equal(new[] { 250f, 50f, 10f, 0f }, new[] { info.Wisdom, d.value1, info.Hunger, d.value2 });
        info.Wisdom = 260;
        // 260 is already past the upper bound 250, so the +100 is dropped and the value is not
        // pulled back down to 250.
        player.AttributeRevise(901);
        Assert.Equal(260f, info.Wisdom);

        attrs[902] = new TBL_AttributeFunction { MainType1 = 1, SubType1 = Amusement, Value1_2 = 1, Chance1 = 50 };
        info.Amusement = 0;
        // Chance1 = 50 gives each call an even chance of +1, so 200 calls land strictly between 0
        // and 200 except with negligible odds.
        for (int i = 0; i < 200; i++)
            player.AttributeRevise(902);
        Assert.InRange(info.Amusement, 1, 199);
    }

    [Fact]
    public void SceneActionsBuiltAgain_AndAnActionAddedToAPartInReach()
    {
        GameScene scene = world.sceneManager.currentScene;
        // Total of all action lists; building again must give the same total, not doubled lists.
        int count = scene.actionDict.Values.Sum(l => l.Count);
        scene.buildActions();
        Assert.Equal(count, scene.actionDict.Values.Sum(l => l.Count));

        Part table = scene.actionDict.Keys.First(p => p.name == "DiningTable");
        scene.actionDict[table].Add(new Action(new TBL_Action { ActionId = 299, Name = "擦桌子" }, table));
        shell.steps(1);                                    // the stage updates the player's lists
        // Finding it with and without the part gives the same instance, so the player's lists took
        // up the change.
        Assert.Same(player.getAction(299, table), player.getAction(299));
        Assert.NotNull(player.getAction(299));
    }

    [Fact]
    public void OneShotAnimationEnd_ReachesItsListeners()
    {
        AnimState ended = null;
        AnimState sit = player.sitDown(true, true);
        // The second argument is called with the state when the one-shot clip ends; the test
        // expects that within one game second.
        sit.registerEvent(null, a => ended = a);
        shell.exec("wait 1");
        Assert.Same(sit, ended);
    }

    [Fact]
    public void BreakFlagAndBreakConditionStopTheRunningAction()
    {
        shell.exec("click 电视");
        shell.exec("click 看电视");
        until(() => current != null);
        // Flag1 = 2 makes applying the row stop the running action, as the next assert checks.
        TableDataManager<TBL_AttributeFunction>.instance.tbls[900] = new TBL_AttributeFunction { MainType1 = 1, SubType1 = Money, Value1_2 = 1, Flag1 = 2 };
        player.AttributeRevise(900);
        Assert.Null(current);
        Assert.Equal(1f, player.info.Money);               // the effect still applies

        // sleep breaks at its first minute when Hunger <= 100, with its line
        player.info.Hunger = 50;
        shell.exec("click 床");
        shell.exec("click 睡觉");
        until(() => current != null);
        until(() => current == null);
        Assert.EndsWith("says \"肚子好饿,睡不着了...\"", screenPlayer());
        // The flag and the failing sleep condition each report Compel, in that order.
        Assert.Equal(new[] { IT.Compel, IT.Compel }, interrupts);
    }

    [Fact]
    public void CheckCondition_AndOrFlagsEachTypeAndUnknownId()
    {
        var cons = TableDataManager<TBL_ConditionFunction>.instance.tbls;
        // Each check stores the row at id 900 and evaluates it, so one row can be edited and tried
        // again.
        Func<TBL_ConditionFunction, bool> check = c => { cons[900] = c; return player.CheckCondition(900); };
        player.info.Money = 15;
        player.addBuff(2);
        // an attribute, a buff count, the hour (07:xx), the season (spring), the home id, the scene now
        var all = new TBL_ConditionFunction
        {
            MainCon1 = 1, SubCon1 = Money, MinValue1 = 10, MaxValue1 = 20,
            MainCon2 = 2, SubCon2 = 2, MinValue2 = 1, MaxValue2 = 1,
            MainCon3 = 3, SubCon3 = 0, MinValue3 = 22, MaxValue3 = 8,
            MainCon4 = 3, SubCon4 = 1, MinValue4 = 0, MaxValue4 = 0,
            MainCon5 = 4, SubCon5 = 2, MinValue5 = 1001, MaxValue5 = 1001,
            MainCon6 = 5, SubCon6 = 0, MinValue6 = 2001, MaxValue6 = 1001,
        };
        // With Money 15, buff 2 added, the hour 7 inside the wrapping range 22..8 and season 0,
        // every clause holds.
        Assert.True(check(all));
        // The asserts below only pass if TBL_ConditionFunction is a struct: Repeat yields the
        // value six times and the array holds six separate copies, so each edit breaks just one
        // clause.
        var f = Enumerable.Repeat(all, 6).ToArray();
        // Money 15 is above 12; the next edits break in turn the buff count (1 < 2), the hour
        // (9..18 leaves out 7), the season (1..3 leaves out 0), the home id (max 1000) and the
        // scene clause.
        f[0].MaxValue1 = 12;
        f[1].MinValue2 = 2;
        f[2].MinValue3 = 9;
        f[2].MaxValue3 = 18;
        f[3].MinValue4 = 1;
        f[3].MaxValue4 = 3;
        f[4].MaxValue5 = 1000;
        f[5].MaxValue6 = 2002;
        foreach (var c in f)
            Assert.False(check(c));
        f[5].SubCon6 = 1;                                  // at home counts
        Assert.True(check(f[5]));

        // or: one passing is enough; none set fails, where and passes
        var or = new TBL_ConditionFunction { MainCon1 = 1, SubCon1 = Money, MaxValue1 = 1, Flag = 1 };
        // Money 15 is over MaxValue1 1 and no other clause is set, so or fails.
        Assert.False(check(or));
        or.MainCon2 = 9;                                   // an unknown type passes
        Assert.True(check(or));
        Assert.False(check(new TBL_ConditionFunction { Flag = 1 }));
        Assert.True(check(new TBL_ConditionFunction()));
        f[2].SubCon3 = 2;                                  // an unknown time type fails
        f[2].MinValue3 = 0;
        Assert.False(check(f[2]));

        // An id with no row fails, while id 0 passes.
        Assert.False(player.CheckCondition(999));
        Assert.True(player.CheckCondition(0));
        Assert.True(player.CheckCondition(1));             // 19..8 o'clock
        Assert.False(player.CheckCondition(1, 1));         // the event table: Wisdom >= 60
    }

    [Fact]
    public void GoldAndEnergyAreTakenOrTheActionIsInterrupted()
    {
        player.info.Money = 7;
        shell.exec("click 餐桌");
        shell.exec("click 吃零食");
        until(() => current != null);
        // The snack's 5 is taken when the action starts: 7 becomes 2.
        Assert.Equal(2f, player.info.Money);
        until(() => current == null);
        player.info.Energy = 3;                            // tidying costs 5 a minute
        shell.exec("click 收拾碗筷");
        until(() => interrupts.Count == 1);
        // Energy stays 3: a cost that cannot be paid is not taken, and the attempt ends in one
        // interrupt.
        Assert.Equal(3f, player.info.Energy);

        player.info.Energy = 120;                          // rope: 50 at the start and each minute
        shell.steps(1);                                    // the toys' actions list again
        shell.exec("click 玩具");
        shell.exec("click 跳绳");
        until(() => current != null);
        until(() => current == null);
        // 120 − 50 at the start − 50 at the first minute leaves 20; the next 50 cannot be paid, so
        // the rope stops with NoEnergy.
        Assert.Equal(20f, player.info.Energy);
        Assert.EndsWith("says \"好累啊,还是不做了\"", screenPlayer());
        Assert.Equal(new[] { IT.NoEnergy, IT.NoEnergy }, interrupts);
    }

    [Fact]
    public void SeveralCyclesAndQueuedOrCancelledActions()
    {
        // a tap while walking to a queued action cancels it
        shell.exec("click 电视");
        shell.exec("click 看电视");
        // While the player walks there the action is only queued; its 60 minutes show as 01时 00分.
        Assert.Contains("text NextAct \"看电视 [01时 00分]\"", shell.exec("screen"));
        shell.exec("tap 9 1");
        Assert.Null(player.actController.nextAct);

        // TV: Amusement +2 each minute for 60 minutes, Wisdom +1 at the end; only the first
        // action queued meanwhile is kept, and it follows
        player.info.Amusement = 0;
        shell.exec("click 看电视");
        until(() => current != null);
        shell.exec("click 餐桌");
        shell.exec("click 吃饭");
        shell.exec("click 收拾碗筷");
        // Of the two actions clicked during TV, only eating is kept, shown with its 30 minutes.
        Assert.Contains("text NextAct \"吃饭 [30分]\"", shell.exec("screen"));
        // Waits until the queued action, id 201, is the current one, which means TV has ended.
        until(() => current != null && current.data.ActionId == 201);
        // 0 + 2 × 60 = 120; Wisdom 51 is the new player's value plus the end bonus of 1.
        Assert.Equal(120f, player.info.Amusement);
        Assert.Equal(51f, player.info.Wisdom);

        player.actController.cancelCurrentAction();
        shell.steps(1);
        // Cancelling and one frame clear the current act, the player's thought and any change to
        // rate_gameTime; cancelling reports a single Compel.
        Assert.Contains("text CurrentAct \"--------\"", shell.exec("screen"));
        Assert.DoesNotContain("thinks", screenPlayer());
        Assert.Equal(1f, world.system.rate_gameTime);
        Assert.Equal(new[] { IT.Compel }, interrupts);
    }
}
