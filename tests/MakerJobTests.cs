using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 14 through GameSceneMaker as the example joins it: the maker writes each shipped scene file
// from its layout, the file loads back with the same parts, and a tap walks the player over the
// stair to the upper floor.
[Collection("Host")]
public class MakerJobTests : HostTest
{
    public MakerJobTests() : base("Tbls") { }

    static string at(Component c)
    {
        return ((Vector2)c.transform.position).ToString();
    }

    static string[] describe(GameScene gs)
    {
        return new[] { gs.name + " " + gs.sceneID + " " + gs.sceneName + " " + gs.size + gs.offset + " gateway " + at(gs.gateway) + gs.gateway.isRight }
            .Concat(gs.parts.Select(p => p.partId + " " + p.name + " " + p.transform.position + p.transform.localScale)).ToArray();
    }

    [Fact]
    public void Maker_WritesTheShippedScenesAndATapWalksOverTheStair()
    {
        foreach (string name in new[] { "Scene2_park", "Scene1_home_day" })
        {
            shell.run("maker", name);
            string file = Path.Combine(dir, "Scenes", name + ".scene");
            Assert.Equal(File.ReadAllBytes(Path.Combine(Shell.root(), "src", "StreamingAssets", "Scenes", name + ".scene")), File.ReadAllBytes(file));

            GameScene made = UnityEngine.Object.FindObjectOfType<GameSceneMaker>().GetComponent<GameScene>();
            GameScene loaded = UnityEngine.Object.Instantiate(Resources.Load<GameScene>("Prefabs/Scenes/BaseGameScene"));
            Assert.True(loaded.loadConfigData(file));
            Assert.True(loaded.buildScene());
            Assert.Equal(describe(made), describe(loaded));
            UnityEngine.Object.DestroyImmediate(loaded.gameObject);
        }

        // the home runs on: the player stands at the gateway and climbs the stair at x 4
        Player player = UnityEngine.Object.FindObjectOfType<Player>();
        Assert.Equal("(11.0, 0.0)", at(player));
        shell.exec("tap -2 6");
        bool onStair = false;
        for (int i = 0; i < 150; i++)
        {
            shell.steps(1);
            Vector3 p = player.transform.position;
            onStair |= Mathf.Abs(p.x - 4) < 0.01f && p.y > 1 && p.y < 4;
        }
        Assert.True(onStair);
        Assert.Equal("(-2.0, 5.0)", at(player));
    }
}
