using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Events through the game: one from the console line, one at an action's half-way point; the
// clock holds while either shows.
[Collection("Host")]
public class EventJobTests : NewGameTest
{
    [Fact]
    public void Job_EventFromTheConsoleAndFromAnActionsHalfWay()
    {
        // event 1 at Wisdom 50: its second ending, Happiness -200 and the crying line
        shell.exec("type uiCommand event 1");
        string s = shell.exec("screen");
        Assert.Contains("text Text0 \"积木倒了\"", s);
        Assert.Contains("slider Happiness 9800", s);
        int t = minutes();
        var shown = new List<string>();
        while (world.eventManager.onEvent)
        {
            string text = Object.FindObjectOfType<GameAside>().uiTexts[0].text;
            if (shown.Count == 0 || shown[shown.Count - 1] != text)
                shown.Add(text);
            shell.steps(1);
        }
        Assert.Equal(new[] { "积木倒了", "积木塔搭到一半,哗啦一声倒了。", "智力判定失败", "你坐在地上哭了起来。", "快乐-200" }, shown);
        Assert.Equal(t, minutes());
        shell.exec("wait 1");
        Assert.NotEqual(t, minutes());

        // past the hour's cooldown, blocks: their rows name event list 1 (events 1 and 2)
        shell.exec("type uiCommand speed 60");
        shell.exec("wait 1");
        shell.exec("click 玩具");
        shell.exec("click 玩积木");
        until(() => world.eventManager.onEvent);
        Assert.Matches("text Text0 \"(积木倒了|搭出城堡)\"", shell.exec("screen"));
        t = minutes();
        shell.exec("wait 3");
        Assert.Equal(t, minutes());
        Assert.NotNull(player.actController.currentAct);
    }
}
