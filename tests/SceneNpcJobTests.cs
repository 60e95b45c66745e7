using UnityEngine;
using Xunit;

// Scene change through gateways and the NPC (妈妈, cId 2) on her NpcAi rows: home 06:00-08:59 at
// the dining table, park 09:00-16:59 on the bench, home 17:00-05:59 at the TV.
[Collection("Host")]
public class SceneNpcJobTests : NewGameTest
{
    Npc mom => world.characterManager.npcDict[2];
    int sceneId => world.sceneManager.currentScene.sceneID;

    string momLine() => line(shell.exec("screen"), "character Mom ");

    void time(int hour, int minute)
    {
        shell.exec("type uiCommand minute " + minute);
        shell.exec("type uiCommand hour " + hour);
    }

    void scene(int id)
    {
        shell.exec("type uiCommand scene " + id);
        until(() => sceneId == id);
    }

    [Fact]
    public void Job_ParkPermittedInPlay_GatewayOpensIt_MomKeepsHerSchedule()
    {
        Assert.DoesNotContain("button 出口", shell.exec("screen"));
        shell.exec("click 电视");
        shell.exec("click 说想去公园");                      // grants scene 2001
        until(() => player.subInfo.sceneList.Contains(2001) && player.actController.currentAct == null);
        shell.exec("tap 11 0");
        shell.exec("wait 2");
        shell.exec("click 出口");
        Assert.Contains("button 公园 \"公园\\n<color=red>30分</color>\"", shell.exec("screen"));

        int t = minutes();
        shell.exec("click 公园");
        until(() => shell.exec("screen").Contains("image SceneCurtain"));
        until(() => sceneId == 2001);
        Assert.InRange(minutes() - t, 30, 32);
        Assert.StartsWith("character Player (9, 0)", screenPlayer());     // the park's gateway
        Assert.Null(momLine());                                            // she is at home till 9

        scene(1001);
        Assert.StartsWith("character Player (11, 0)", screenPlayer());
        Assert.StartsWith("character Mom (-2, 0) right Idle_Back", momLine());
        Assert.Equal(201, mom.actController.currentAct.data.ActionId);    // eating at the table
        shell.exec("tap -1 0");
        until(() => momLine().Contains("says \"宝贝,早上好!\""));
    }

    [Fact]
    public void MomLeavesByTheGateway_AndTheParkOpensWithHerOnTheBench()
    {
        player.subInfo.sceneList.Add(2001);
        time(8, 59);
        float x = 0;
        until(() =>
        {
            if (mom.gameObject.activeSelf)
                x = mom.transform.position.x;
            return !mom.gameObject.activeSelf;
        });
        Assert.InRange(x, 9.5f, 11f);                                      // hidden at the gateway
        Assert.Equal(2001, mom.locatedScene.sceneID);

        scene(2001);                                // the park opens with her already on the bench
        Assert.StartsWith("character Mom (3, 0)", momLine());
        Assert.Equal(601, mom.actController.currentAct.data.ActionId);
    }

    [Fact]
    public void ScheduleBringsMomIn_ByTheGatewayToHerGoods()
    {
        player.subInfo.sceneList.Add(2001);
        scene(2001);
        shell.exec("tap 0 0");                              // out of talk reach of the bench too
        time(8, 59);
        until(() => mom.gameObject.activeSelf);
        Assert.Equal(9f, mom.transform.position.x, 1);                     // the park's gateway
        until(() => mom.actController.currentAct != null);
        Assert.Equal(601, mom.actController.currentAct.data.ActionId);
        Assert.StartsWith("character Mom (3, 0)", momLine());
    }

    [Fact]
    public void NewGameAfterAYear_MomIsHerOwnAgeAgain()
    {
        shell.exec("type uiCommand year 1");
        Assert.Equal(31f, mom.info.Age);
        shell.exec("click Save");
        shell.exec("click New Game");
        until(() => world.gameAsideCount == 0);
        Assert.Equal(30f, mom.info.Age);
    }

    [Fact]
    public void Reaction_OncePerScheduleRow_ConditionedSlotFirst()
    {
        shell.exec("tap -1 0");
        until(() => momLine().Contains("says \"宝贝,早上好!\""));
        until(() => !momLine().Contains("says"));
        shell.exec("wait 10");                                             // near her, same row
        Assert.DoesNotContain("says", momLine());

        player.info.Hunger = 0;                     // slot 1 (Hunger<=300) is still unused in this row
        until(() => momLine().Contains("says \"饿了吧?快来吃饭。\""));
        until(() => !momLine().Contains("says"));
        shell.exec("wait 5");
        Assert.DoesNotContain("says", momLine());

        time(17, 0);                                // the evening row: she goes to the TV
        shell.exec("tap 6 0");
        until(() => momLine().Contains("says \"看完电视就该睡觉啦。\""));
    }
}
