using System.Collections.Generic;
using Xunit;

// The tests share the stand-in's static scene and the game's singletons: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The world clock: WorldData's units read off one timer, setting a unit advances it, and a large
// step reports every smaller unit crossed to the change events.
public class WorldClockTests
{
    [Fact]
    public void Units_ReadOffTheTimer_AndSettingOneAdvancesIt()
    {
        var clock = new GameWorldManager.WorldData();
        clock.setDayToSeasonRatio(3);
        clock.reset(22320);
        Assert.Equal(new[] { 6, 12, 0 }, new[] { clock.hour, clock.minute, clock.second });
        var minutes = new List<int>();
        var hours = new List<int>();
        clock.registerMinuteChangedEvent(m => minutes.Add(m));
        clock.registerHourChangedEvent(h => hours.Add(h));
        clock.hour = 8;
        Assert.Equal(new[] { 8, 12 }, new[] { clock.hour, clock.minute });
        Assert.Equal(new[] { 120 }, minutes);
        Assert.Equal(new[] { 2 }, hours);
        clock.day = 2;
        Assert.Equal(new[] { 2, 0, 0 }, new[] { clock.day, clock.season, clock.year });
    }

    [Fact]
    public void LargeStep_CascadesEveryUnitCrossed()
    {
        var clock = new GameWorldManager.WorldData();
        clock.setDayToSeasonRatio(3);
        clock.reset(23 * 3600 + 50 * 60);
        int day = 0, hour = 0, minute = 0;
        clock.registerDayChangedEvent(d => day += d);
        clock.registerHourChangedEvent(h => hour += h);
        clock.registerMinuteChangedEvent(m => minute += m);
        // 23:50 on day 0, plus one day and 20 minutes: 00:10 two days on.
        clock.update(86400 + 20 * 60);
        Assert.Equal(new[] { 2, 0, 10 }, new[] { clock.day, clock.hour, clock.minute });
        Assert.Equal(2, day);
        Assert.Equal(25, hour);
        Assert.Equal(24 * 60 + 20, minute);
    }
}
