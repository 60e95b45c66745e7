using System;
using System.IO;
using System.Linq;
using Xunit;

// A program of the example host on a temp per-user folder; given names of shipped data folders
// (src/StreamingAssets/NAME), on temp copies of those too, as the editor and the maker write there.
public abstract class HostTest : IDisposable
{
    protected readonly string dir = Path.Combine(Path.GetTempPath(), "hosttests-" + Guid.NewGuid().ToString("N"));
    protected readonly Shell shell = new Shell();

    protected HostTest(params string[] dataFolders)
    {
        Shell.persistentPath = dir;
        foreach (string sub in dataFolders)
        {
            Directory.CreateDirectory(Path.Combine(dir, sub));
            foreach (string f in Directory.GetFiles(Path.Combine(Shell.root(), "src", "StreamingAssets", sub)))
                File.Copy(f, Path.Combine(dir, sub, Path.GetFileName(f)));
            Shell.streamingAssetsPath = dir;
        }
    }

    public virtual void Dispose()
    {
        Shell.streamingAssetsPath = Shell.persistentPath = null;
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    // the screen line that starts so (null: none)
    protected static string line(string screen, string start) => screen.Split('\n').FirstOrDefault(l => l.StartsWith(start));
}

// A new game, the opening captions over. Rows a test adds to the loaded tables go with the tables
// when it ends (the next game loads them again).
public abstract class NewGameTest : HostTest
{
    protected GameWorldManager world => GameWorldManager.instance;
    protected Player player => world.player;

    protected NewGameTest()
    {
        shell.run("game");
        shell.exec("click New Game");
        until(() => world.gameAsideCount == 0);
    }

    public override void Dispose()
    {
        base.Dispose();
        TableDataManager<TBL_AttributeFunction>.instance._dicts.Clear();
        TableDataManager<TBL_ConditionFunction>.instance._dicts.Clear();
    }

    protected void until(Func<bool> done)
    {
        for (int i = 0; i < 3000 && !done(); i++)
            shell.steps(1);
        Assert.True(done());
    }

    protected int minutes() => world.worldData.hour * 60 + world.worldData.minute;

    protected string screenPlayer() => line(shell.exec("screen"), "character Player ");
}
