using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 13 through SceneEditor and its stages as the example joins them, on a temp copy of the data
// folder: a loaded scene's part is dragged, the map follows, the scene is saved under a new name and
// loads back with the part where it was dropped; the recycle bin takes a part but not a character.
[Collection("Host")]
public class EditorJobTests : HostTest
{
    public EditorJobTests() : base("Tbls", "Scenes")
    {
        shell.run("editor");
    }

    void exec(params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.Equal(string.Empty, shell.exec(line));
        }
    }

    // Load, the scene chosen from the listed files, OK
    void load(string sceneName)
    {
        exec("click Load");
        int i = Shell.findUI("SceneList").GetComponent<Dropdown>().options.FindIndex(o => o.text == sceneName);
        Assert.True(i >= 0, sceneName + " not listed");
        exec("select SceneList " + i, "click LoadOK");
    }

    [Fact]
    public void Editor_DraggedPartIsSavedUnderANewNameAndLoadsWhereDropped()
    {
        load("Scene1_home_day");
        Assert.Contains("part Toys GOODS (-10, 0)", shell.exec("screen"));
        // the toys up to the second floor; the stair two to the left, and the path lines follow it
        exec("click ShowPath", "drag -10 0.3 -1 5.3", "drag 4 2.5 2 2.5");
        string screen = shell.exec("screen");
        Assert.Contains("part Toys GOODS (-1, 5)", screen);
        Assert.Contains("path (2, 0)-(2, 5)", screen);
        Assert.DoesNotContain("path (4, 5)-(4, 0)", screen);

        exec("click Save", "type SceneName MyHome", "click SaveOK");
        Assert.True(File.Exists(Path.Combine(dir, "Scenes", "MyHome.scene")));
        load("MyHome");
        Assert.Equal("MyHome", SceneEditor.instance.sceneName);
        screen = shell.exec("screen");
        Assert.Contains("part Toys GOODS (-1, 5)", screen);
        Assert.Contains("part Stair STAIR (2, 2.5)", screen);
        Assert.Single(SceneEditor.instance.parts.FindAll(p => p.name == "Toys"));
    }

    [Fact]
    public void Editor_LoadOkOnAnEmptyListKeepsTheScene_AndATouchTakesTheTopSortingLayer()
    {
        load("Scene1_home_day");
        foreach (string f in Directory.GetFiles(Path.Combine(dir, "Scenes")))
            File.Delete(f);
        exec("click Load", "click LoadOK", "click LoadBack");

        // the toys on a layer drawn over the background's; unique ids are not the order
        SortingLayer.layers.Clear();
        SortingLayer.layers.AddRange(new[] { 3, 0, -5 });
        SceneEditor.instance.parts.Find(p => p.name == "Background").GetComponent<SpriteRenderer>().sortingLayerID = 3;
        SceneEditor.instance.parts.Find(p => p.name == "Toys").GetComponent<SpriteRenderer>().sortingLayerID = -5;
        exec("drag -10 0.3 -8 0.3");
        Assert.Contains("part Toys GOODS (-8, 0)", shell.exec("screen"));
    }

    [Fact]
    public void Editor_RecycleBinRemovesAPartButNotACharacter()
    {
        load("Scene1_home_day");
        // a character among the edited parts (GameScene.addPart); entering the stage again
        // registers its handlers. The test stage walks the player upstairs by tap.
        Player player = SceneEditor.instance.player;
        SceneEditor.instance.parts[0].transform.parent.GetComponent<GameScene>().addPart(player);
        exec("click Test", "tap -2 6", "wait 5");
        Assert.Equal(new Vector2(-2, 5), (Vector2)player.transform.position);
        exec("click Back");

        Vector3 bin = Camera.main.ScreenToWorldPoint(EditorLayout.binPos);
        exec(string.Format("drag -2 6 {0} {1}", bin.x, bin.y));
        Assert.Equal(1.2f, Shell.findUI("RecycleBin").transform.localScale.x);
        // dragged there by the grab point, a unit above its feet, and still there
        Assert.True(((Vector2)player.transform.position - new Vector2(bin.x, bin.y - 1)).magnitude < 0.01f);
        Assert.Contains(player, SceneEditor.instance.parts);

        Part bed = SceneEditor.instance.parts.Find(p => p.name == "Bed");
        exec(string.Format("drag -8 5.3 {0} {1}", bin.x, bin.y));
        Assert.True(bed == null);
        Assert.DoesNotContain(bed, SceneEditor.instance.parts);
        Assert.DoesNotContain("part Bed", shell.exec("screen"));
    }
}
