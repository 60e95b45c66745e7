/*
 * Each test writes its own bytes with TblWriter into a per-instance temp folder, which Dispose
 * deletes, and reads them back either through TableReader and Table via open() or through the
 * per-type TableDataManager singleton. Row and IdRow are the structs that loaded rows are matched
 * against; rowNames and rowTypes describe Row's fields in declared order, so a table written from
 * them fits Row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder.
    /// </summary>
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

    /// <summary>
    /// The reader must open; a failed Table.load returns null instead, and the reader is closed in
    /// both cases.
    /// </summary>
    static Table open(string path)
    {
        var reader = new TableReader();
        Assert.True(reader.open(path));
        var t = new Table();
        bool ok = t.load(reader);
        reader.close();
        return ok ? t : null;
    }

    // WRITE_TABLES=1 rewrites the shipped tables from tests/Tables/*.tsv instead of comparing.
    [Fact]
    public void ShippedTablesMatchTheirSources()
    {
        var tbls = Path.Combine(Shell.root(), "src", "StreamingAssets", "Tbls");
        foreach (var src in TblWriter.Sources)
        {
            var bytes = TblWriter.FromTsv(src.Value, File.ReadAllText(Path.Combine(Shell.root(), "tests", "Tables", src.Key + ".tsv")));
            var path = Path.Combine(tbls, src.Key + ".tbl");
            // The assert still runs after writing, so each rewrite is checked by comparing the
            // file just written.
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
    public void CompressedNumbersOfOneToNineBytesAreRead()
    {
        // The reader's own example first: 0x85 0x02 is 5 | 2 << 6.
        var reader = new TableReader();
        reader.open(file("example.bin", new byte[] { 0x85, 0x02 }));
        Assert.Equal(133ul, reader.ReadCompressedULong());
        reader.close();

        // the largest number of each size, every bit set
        var values = Enumerable.Range(0, 8).Select(n => (1ul << (7 + 7 * n)) - 1).Append(ulong.MaxValue).ToArray();
        // The values are 127, 16383 and so on up to 2^56 - 1, the largest that fit one to eight
        // bytes, then ulong.MaxValue, which takes the 0xFF byte plus eight more, nine bytes in
        // all.
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        foreach (var v in values)
            TblWriter.WriteCompressed(w, v);
        reader = new TableReader();
        reader.open(file("numbers.bin", ms.ToArray()));
        // One reader is read in sequence, so each value must consume exactly its own bytes or
        // every later one comes out wrong.
        Assert.Equal(values, values.Select(v => reader.ReadCompressedULong()));
        reader.close();
    }

    [Fact]
    public void EveryFieldTypeIsRead()
    {
        var rows = new List<object[]>
        {
            new object[] { 1, 0.5f, "树", new[] { 1, 2 }, new float[0], new[] { "a", "树" } },
            new object[] { 5, null, "", null, new[] { -1.5f }, null },
        };
        var t = open(file("types.tbl", TblWriter.Write(rowNames, rowTypes, rows)));

        Assert.Equal(rowNames, t.FieldName);
        Row r;
        Assert.True(t.loadRow(0, out r));
        Assert.Equal((1, 0.5f, "树", (float[])null), (r.Id, r.F, r.S, r.B)); // an empty array reads as null
        Assert.Equal(new[] { 1, 2 }, r.A);
        Assert.Equal(new[] { "a", "树" }, r.C);
        Assert.True(t.loadRow(1, out r));
        // In the second row the null float reads as 0, and the null int and string arrays, written
        // as empty arrays, read back as null.
        Assert.Equal((5, 0f, "", (int[])null, -1.5f, (string[])null), (r.Id, r.F, r.S, r.A, r.B[0], r.C));
        Assert.True(t.Data[1][1].IsNull); // the flag byte of an empty cell
    }

    [Fact]
    public void BadHeaderOrMissingFileFailsTheLoad()
    {
        var good = TblWriter.Write(rowNames, rowTypes, new[] { new object[] { 1, 1f, "x", null, null, null } });
        var bad = (byte[])good.Clone();
        // Byte 3 is the zero after "TBL"; the reader still opens the file, and Table.load rejects
        // the header.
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
        // A table missing Row's last field fails as well, and the failed call leaves r at its
        // default values.
        Assert.False(open(file("short.tbl", TblWriter.Write(rowNames.Take(5).ToArray(), rowTypes.Take(5).ToArray(),
            new[] { row.Take(5).ToArray() }))).loadRow(0, out r));
        Assert.Equal(default(Row).Id, r.Id);

        // The manager is a shared singleton, so the test compares counts rather than expecting
        // none; a refused file adds nothing.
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

        // Loading still reports success; the null check holds because no other test here loads
        // IdRow first.
        Assert.True(m.load(dir + "/", "zeros.tbl"));
        Assert.Null(m.tbls); // a file of id 0 rows adds no dictionary
        Assert.True(m.load(dir + "/", "ids.tbl"));
        // Id 0 is skipped, and the second row with id 7 replaces the first.
        Assert.Equal(new[] { 7 }, m.tbls.Keys);
        Assert.Equal("后", m.tbls[7].Name);
    }
}
