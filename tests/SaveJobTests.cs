/*
 * Each test starts from a running new game, changes state through shell commands or directly on
 * player and NPC fields, then goes through the save file and checks what comes back, both on
 * screen and in the objects.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Save, continue and the game's end as the example joins them: Save writes save.xml and Continue
// restores it; a save the loader refuses starts a new game; each ending deletes the save.
[Collection("Host")]
public class SaveJobTests : NewGameTest
{
    /// <summary>
    /// The file an ending deletes and the refusal test edits by hand.
    /// </summary>
    string savePath { get { return DataPathManager.saveData + "save.xml"; } }

    [Fact]
    public void SaveThenContinue_RestoresTimeMoneyBuffSceneNpcAndFlags()
    {
        shell.exec("click 餐桌");
        shell.exec("click 收拾碗筷");              // Money +10
        shell.exec("wait 30");
        Assert.Equal(10, player.info.Money);
        // Permits scene 2001 before the scene command asks for it.
        player.subInfo.sceneList.Add(2001);
        shell.exec("type uiCommand scene 2001");
        shell.exec("wait 5");
        Assert.Equal(2001, world.sceneManager.currentScene.sceneID);
        shell.exec("type uiCommand buff 1");
        player.flagData.eventCount[5] = 2;
        player.flagData.canNotChangeScene = 1;
        Npc mom = world.characterManager.npcDict[2];
        mom.info.EI = 7;
        string before = shell.exec("screen");
        Vector3 pos = player.transform.position;

        shell.exec("click Save");
        Assert.Contains("button Continue", shell.exec("screen"));
        shell.exec("click Continue");
        string after = shell.exec("screen");

        Assert.True(MainGame.instance.isLoadSaveData);
        // The clock is compared as screen text, so the restored hour and minute must print the
        // same.
        Assert.Equal(line(before, "text Time"), line(after, "text Time"));
        Assert.Equal("text Money \"10\"", line(after, "text Money"));
        Assert.Contains("button 蛀牙", after);
        Assert.Equal(1, player.buffController.getBuffCount(1));
        Assert.Equal(2001, world.sceneManager.currentScene.sceneID);
        Assert.Equal(pos, player.transform.position);           // the saved spot, not the gateway
        Assert.Equal(2, player.flagData.eventCount[5]);
        Assert.Equal(1, player.flagData.canNotChangeScene);
        Assert.Contains(2001, player.subInfo.sceneList);
        Assert.Equal(7, world.characterManager.npcDict[2].info.EI);
    }

    [Fact]
    public void SaveWithAnElementTheLoaderDoesNotKnow_IsRefusedAndANewGameStarts()
    {
        player.info.Money = 55;
        // Exit leaves a save behind, as the Continue button shows, with the money of 55 in it.
        shell.exec("type uiCommand exit");
        Assert.Contains("button Continue", shell.exec("screen"));
        File.WriteAllText(savePath, File.ReadAllText(savePath).Replace("</GameData>", "<Pet />\n</GameData>"));

        shell.run("game");
        shell.exec("click Continue");

        Assert.False(MainGame.instance.isLoadSaveData);
        // Money back at 0 shows the save's 55 was never loaded.
        Assert.Equal(0, player.info.Money);
        Assert.True(world.gameAsideCount > 0);                  // the new game's intro caption
    }

    [Theory]
    [InlineData(false, "你6岁了, 要上小学啦!")]
    [InlineData(true, "你没能照顾好自己……")]
    public void EachEnding_ShowsItsCaptionAndDeletesTheSave(bool dead, string caption)
    {
        shell.exec("click Save");
        shell.exec("click Continue");
        Assert.True(File.Exists(savePath));

        // Three more years take the player from the opening age of 3 to 6; Survival 0 leads to the
        // other ending.
        if (dead)
            player.info.Survival = 0;
        else
            shell.exec("type uiCommand year 3");
        // Half a second lets the ending run before the screen is read.
        shell.exec("wait 0.5");

        string screen = shell.exec("screen");
        Assert.Contains(caption, screen);
        Assert.Contains("button New Game", screen);
        Assert.DoesNotContain("button Continue", screen);
        Assert.False(File.Exists(savePath));
    }
}
