using Xunit;

// Jobs 6 and 8 through the game as the example joins it: a console buff gets its button and tip,
// and the button goes when the buff expires; the season caption names the flagged buffs and
// holds the clock until it ends; the hour turns the indoor light and the night music on.
[Collection("Host")]
public class BuffJobTests : NewGameTest
{
    string time => world.worldData.hour + ":" + world.worldData.minute;

    [Fact]
    public void ConsoleBuff_ShowsItsButtonAndTip_TillItExpires()
    {
        shell.exec("type uiCommand buff 1");
        Assert.Contains("button 蛀牙", shell.exec("screen"));
        shell.exec("hold 蛀牙");
        string tip = shell.exec("screen");
        Assert.Contains("text BuffName \"蛀牙\"", tip);
        Assert.Contains("text BuffDesc \"零食吃多了,牙齿有点疼。\"", tip);
        shell.exec("release 蛀牙");
        Assert.DoesNotContain("BuffName", shell.exec("screen"));

        // 吃饱了 lasts 120 minutes: its button goes with it
        shell.exec("type uiCommand buff 2");
        Assert.Contains("button 吃饱了", shell.exec("screen"));
        shell.exec("type uiCommand speed 10");
        shell.exec("wait 12.5");
        Assert.DoesNotContain("button 吃饱了", shell.exec("screen"));
    }

    [Fact]
    public void SeasonCaptionHoldsTheClock_AndHourNineteenLightsTheHouse()
    {
        shell.exec("type uiCommand buff 1");
        shell.exec("type uiCommand season 1");
        string caption = shell.exec("screen");
        Assert.Contains("text Text0 \"夏\"", caption);
        Assert.Contains("text Text1 \"蛀牙\"", caption);
        string held = time;
        shell.exec("wait 1");
        Assert.Equal(held, time);
        until(() => world.gameAsideCount == 0);
        Assert.DoesNotContain("Text0", shell.exec("screen"));
        shell.exec("wait 1");
        Assert.NotEqual(held, time);

        shell.exec("type uiCommand hour 12");
        string noon = shell.exec("screen");
        Assert.Contains("light IndoorLight 0\n", noon);
        Assert.Contains("audio MainGame music_day", noon);
        shell.exec("type uiCommand hour 19");
        string evening = shell.exec("screen");
        Assert.DoesNotContain("light IndoorLight 0\n", evening);
        Assert.Contains("audio IndoorLight switch", evening);
        Assert.Contains("audio MainGame music_night", evening);
    }
}
