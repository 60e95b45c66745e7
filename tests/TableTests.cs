using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

// The .tbl reader (Table, TableReader, TableDataManager) against files written by TblWriter, and
// the shipped tables against their sources.
public class TableTests : IDisposable
{
    public struct Row
    {
        public int Id;
        public float F;
        public string S;
        public int[] A;
        public float[] B;
        public string[] C;
    }

    public struct IdRow
    {
        public int Id;
        public string Name;
    }

    static readonly string[] rowNames = { "Id", "F", "S", "A", "B", "C" };
    static readonly Type[] rowTypes = { typeof(int), typeof(float), typeof(string), typeof(int[]), typeof(float[]), typeof(string[]) };

    readonly string dir = Path.Combine(Path.GetTempPath(), "tabletests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    string file(string name, byte[] bytes)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, name), bytes);
        return Path.Combine(dir, name);
    }

    static Table open(string path)
    {
        var reader = new TableReader();
        Assert.True(reader.open(path));
        var t = new Table();
        bool ok = t.load(reader);
        reader.close();
        return ok ? t : null;
    }

    // The repository is the folder above this source file's (the build output may lie elsewhere).
    static string repo([CallerFilePath] string self = "")
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(self));
    }

    // WRITE_TABLES=1 rewrites the shipped tables from tests/Tables/*.tsv instead of comparing.
    [Fact]
    public void ShippedTablesMatchTheirSources()
    {
        var tbls = Path.Combine(repo(), "src", "StreamingAssets", "Tbls");
        foreach (var src in TblWriter.Sources)
        {
            var bytes = TblWriter.FromTsv(src.Value, File.ReadAllText(Path.Combine(repo(), "tests", "Tables", src.Key + ".tsv")));
            var path = Path.Combine(tbls, src.Key + ".tbl");
            if (Environment.GetEnvironmentVariable("WRITE_TABLES") == "1")
            {
                Directory.CreateDirectory(tbls);
                File.WriteAllBytes(path, bytes);
            }
            Assert.True(File.Exists(path) && bytes.SequenceEqual(File.ReadAllBytes(path)),
                src.Key + ".tbl differs from tests/Tables/" + src.Key + ".tsv");
        }
    }

    [Fact]
    public void CompressedNumbersTakeOneToNineBytes()
    {
        // The reader's own example first: 0x85 0x02 is 5 | 2 << 6.
        var reader = new TableReader();
        reader.open(file("example.bin", new byte[] { 0x85, 0x02 }));
        Assert.Equal(133ul, reader.ReadCompressedULong());
        reader.close();

        ulong[] values = { 0, 127, 128, 16383, 16384, (1ul << 21) - 1, 1ul << 21, 1ul << 28, 1ul << 35, 1ul << 42,
            (1ul << 49) - 1, 1ul << 49, (1ul << 56) - 1, 1ul << 56, ulong.MaxValue };
        int[] sizes = { 1, 1, 2, 2, 3, 3, 4, 5, 6, 7, 7, 8, 8, 9, 9 };
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        var ends = values.Select(v => { TblWriter.WriteCompressed(w, v); return (int)ms.Length; }).ToArray();
        Assert.Equal(sizes, ends.Select((e, i) => e - (i == 0 ? 0 : ends[i - 1])));
        reader = new TableReader();
        reader.open(file("numbers.bin", ms.ToArray()));
        Assert.Equal(values, values.Select(v => reader.ReadCompressedULong()));
        reader.close();
    }

    [Fact]
    public void EveryFieldTypeAndLengthIsRead()
    {
        var longs = new[] { 127, 128, 16383, 16384 }.Select(n => new string('a', n)).ToArray();
        var items = Enumerable.Range(1, 200).ToArray();
        var rows = longs.Select((s, i) => new object[] { i + 1, 0.5f * i, s, items.Take(127 + i).ToArray(),
            new float[0], new[] { "树", s } }).ToList();
        rows.Add(new object[] { 5, null, "", null, new[] { -1.5f }, null });
        var t = open(file("types.tbl", TblWriter.Write(rowNames, rowTypes, rows)));

        Assert.Equal(rowNames, t.FieldName);
        for (var i = 0; i < longs.Length; ++i)
        {
            Row r;
            Assert.True(t.loadRow(i, out r));
            Assert.Equal((i + 1, 0.5f * i, longs[i], 127 + i), (r.Id, r.F, r.S, r.A.Length));
            Assert.Equal(items.Take(127 + i), r.A);
            Assert.Null(r.B); // an empty array reads as null
            Assert.Equal(new[] { "树", longs[i] }, r.C);
        }
        Row last;
        Assert.True(t.loadRow(4, out last));
        Assert.Equal((5, 0f, "", (int[])null, -1.5f, (string[])null), (last.Id, last.F, last.S, last.A, last.B[0], last.C));
        Assert.True(t.Data[4][1].IsNull); // the flag byte of an empty cell
    }

    [Fact]
    public void BadHeaderOrMissingFileFailsTheLoad()
    {
        var good = TblWriter.Write(rowNames, rowTypes, new[] { new object[] { 1, 1f, "x", null, null, null } });
        var bad = (byte[])good.Clone();
        bad[3] = (byte)'X';
        Assert.NotNull(open(file("good.tbl", good)));
        Assert.Null(open(file("bad.tbl", bad)));
        Assert.False(TableDataManager<Row>.instance.load(dir + "/", "bad.tbl"));
        Assert.False(TableDataManager<Row>.instance.load(dir + "/", "none.tbl"));
    }

    [Fact]
    public void RowsMustMatchTheStructByCountOrderAndName()
    {
        var row = new object[] { 1, 1f, "x", null, null, null };
        var renamed = rowNames.Select(n => n == "S" ? "Text" : n).ToArray();
        Row r;
        Assert.False(open(file("renamed.tbl", TblWriter.Write(renamed, rowTypes, new[] { row }))).loadRow(0, out r));
        Assert.False(open(file("short.tbl", TblWriter.Write(rowNames.Take(5).ToArray(), rowTypes.Take(5).ToArray(),
            new[] { row.Take(5).ToArray() }))).loadRow(0, out r));
        Assert.Equal(default(Row).Id, r.Id);

        var before = TableDataManager<Row>.instance._dicts.Count;
        Assert.False(TableDataManager<Row>.instance.load(dir + "/", "renamed.tbl"));
        Assert.Equal(before, TableDataManager<Row>.instance._dicts.Count);
    }

    [Fact]
    public void IdZeroRowsAreSkippedAndALaterIdWins()
    {
        string[] names = { "Id", "Name" };
        Type[] types = { typeof(int), typeof(string) };
        file("ids.tbl", TblWriter.Write(names, types, new[] { new object[] { 0, "零" }, new object[] { 7, "先" }, new object[] { 7, "后" } }));
        file("zeros.tbl", TblWriter.Write(names, types, new[] { new object[] { 0, "零" } }));
        var m = TableDataManager<IdRow>.instance;

        Assert.True(m.load(dir + "/", "zeros.tbl"));
        Assert.Null(m.tbls); // a file of id 0 rows adds no dictionary
        Assert.True(m.load(dir + "/", "ids.tbl"));
        Assert.Equal(new[] { 7 }, m.tbls.Keys);
        Assert.Equal("后", m.tbls[7].Name);
    }
}
