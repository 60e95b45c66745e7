using UnityEngine;
using Xunit;

// The game as the example joins it: the menu shows without Continue, New Game opens the home with
// the player at its gateway, and once the opening captions are over a tap walks the player.
[Collection("Host")]
public class GameStartTests : HostTest
{
    [Fact]
    public void NewGame_OpensTheHomeAndATapWalksThePlayer()
    {
        shell.run("game");
        string menu = shell.exec("screen");
        Assert.Contains("button New Game", menu);
        Assert.DoesNotContain("button Continue", menu);

        shell.exec("click New Game");
        GameWorldManager world = GameWorldManager.instance;
        Assert.Equal(1001, world.sceneManager.currentScene.sceneID);
        Assert.Equal("(11.0, 0.0)", ((Vector2)world.player.transform.position).ToString());
        Assert.Contains("text Age \"3岁\"", shell.exec("screen"));

        // the captions hold the clock, and the player with it
        for (int i = 0; i < 900 && world.gameAsideCount > 0; i++)
        {
            shell.steps(1);
        }
        shell.exec("tap -2 6");
        shell.exec("wait 5");
        Assert.Equal("(-2.0, 5.0)", ((Vector2)world.player.transform.position).ToString());
    }
}
