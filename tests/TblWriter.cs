using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Writes the binary tables (.tbl) that src/Table.cs and src/TableReader.cs read. A test-side tool,
/// not part of the game.
///
/// Layout: "TBL" and a zero byte; the field count; one type byte per field (1 int, 2 float,
/// 3 string, plus 64 for an array of that type); an int the reader skips (written as 0); each field
/// name; the row count; then the cells row by row, field by field:
///   int, float  a null flag byte (1 for an empty source cell, value 0; else 0) and 4 bytes
///   string      length and UTF-8 bytes
///   array       item count, then the items as above but without flag bytes
/// Counts and lengths are compressed numbers as TableReader.ReadCompressedULong reads them: the
/// count n of leading one bits in the first byte says n more bytes follow (n = 0..7), the rest of
/// the first byte holds the low bits and the next bytes the higher ones, least significant first;
/// 0xFF is followed by the whole 8-byte value. Values below 128 take one byte, below 16384 two.
///
/// Sources: tests/Tables/NAME.tsv, one per shipped table src/StreamingAssets/Tbls/NAME.tbl, whose
/// row struct is listed in Sources. UTF-8 text; first line: the struct's public field names in
/// order, tab-separated; then one row per line, one tab-separated cell per field. Numbers in
/// invariant format; an empty int or float cell is written as null. Array items are separated by
/// '|' (an empty cell is an empty array). Texts hold no tabs or line breaks.
///
/// To change a table, edit its .tsv and rewrite the shipped files:
///   WRITE_TABLES=1 dotnet test tests/Tests.csproj --filter TableTests
/// Without WRITE_TABLES, TableTests.ShippedTablesMatchTheirSources fails for any .tbl that differs
/// from its source.
/// </summary>
public static class TblWriter
{
    /// <summary>
    /// Shipped table name to row struct: MainGame._onInit loads all but HumanRealTimeUpdater, which
    /// CharacterOntimeUpdater loads. ConditionFunctionEvent is the second condition table (index 1).
    /// </summary>
    public static readonly Dictionary<string, Type> Sources = new Dictionary<string, Type>
    {
        { "Action", typeof(TBL_Action) },
        { "AttributeFunction", typeof(TBL_AttributeFunction) },
        { "ConditionFunction", typeof(TBL_ConditionFunction) },
        { "ConditionFunctionEvent", typeof(TBL_ConditionFunction) },
        { "HumanAgeRate", typeof(TBL_HumanAgeRate) },
        { "Event", typeof(TBL_Event) },
        { "EventList", typeof(TBL_EventList) },
        { "ReAction", typeof(TBL_Reaction) },
        { "Buff", typeof(TBL_Buff) },
        { "NpcAi", typeof(TBL_AutoMotion) },
        { "HumanRealTimeUpdater", typeof(TBL_HumanRealTimeUpdater) },
    };

    /// <summary>
    /// A .tsv source read against its row struct; a header that is not the struct's field list or
    /// a row with another cell count throws.
    /// </summary>
    public static byte[] FromTsv(Type rowType, string tsv)
    {
        var fields = rowType.GetFields();
        var lines = tsv.Replace("\r", "").Split('\n').Where(l => l.Length > 0).ToArray();
        var names = fields.Select(f => f.Name).ToArray();
        if (lines.Length == 0 || lines[0] != string.Join("\t", names))
            throw new InvalidDataException(rowType.Name + ": the header is not " + string.Join(" ", names));
        var rows = new List<object[]>();
        for (var i = 1; i < lines.Length; ++i)
        {
            var cells = lines[i].Split('\t');
            if (cells.Length != fields.Length)
                throw new InvalidDataException(rowType.Name + " line " + (i + 1) + ": " + cells.Length + " cells");
            rows.Add(fields.Select((f, j) => parse(f.FieldType, cells[j])).ToArray());
        }
        return Write(names, fields.Select(f => f.FieldType).ToArray(), rows);
    }

    static object parse(Type t, string cell)
    {
        if (t.IsArray)
        {
            var items = cell.Length == 0 ? new string[0] : cell.Split('|');
            var arr = Array.CreateInstance(t.GetElementType(), items.Length);
            for (var i = 0; i < items.Length; ++i)
                arr.SetValue(parse(t.GetElementType(), items[i]), i);
            return arr;
        }
        if (t == typeof(string))
            return cell;
        if (cell.Length == 0)
            return null;
        return t == typeof(int) ? (object)int.Parse(cell, CultureInfo.InvariantCulture) : float.Parse(cell, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// types: int, float, string or an array of one of them; a null int or float cell is written
    /// with its null flag.
    /// </summary>
    public static byte[] Write(string[] names, Type[] types, IList<object[]> rows)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(new byte[] { (byte)'T', (byte)'B', (byte)'L', 0 });
        WriteCompressed(w, (ulong)names.Length);
        foreach (var t in types)
            w.Write((byte)(typeCode(t.IsArray ? t.GetElementType() : t) | (t.IsArray ? 64 : 0)));
        w.Write(0);
        foreach (var n in names)
            writeString(w, n);
        WriteCompressed(w, (ulong)rows.Count);
        foreach (var row in rows)
        {
            for (var j = 0; j < types.Length; ++j)
            {
                if (types[j].IsArray)
                {
                    var arr = (Array)row[j] ?? Array.CreateInstance(types[j].GetElementType(), 0);
                    WriteCompressed(w, (ulong)arr.Length);
                    foreach (var item in arr)
                        writeItem(w, item);
                }
                else if (types[j] == typeof(string))
                    writeString(w, (string)row[j] ?? "");
                else
                {
                    w.Write(row[j] == null);
                    writeItem(w, row[j] ?? (types[j] == typeof(int) ? (object)0 : 0f));
                }
            }
        }
        return ms.ToArray();
    }

    static int typeCode(Type t)
    {
        if (t == typeof(int)) return 1;
        if (t == typeof(float)) return 2;
        if (t == typeof(string)) return 3;
        throw new ArgumentException("no table type for " + t);
    }

    static void writeItem(BinaryWriter w, object v)
    {
        if (v is int i) w.Write(i);
        else if (v is float f) w.Write(f);
        else writeString(w, (string)v);
    }

    static void writeString(BinaryWriter w, string s)
    {
        var bytes = Encoding.UTF8.GetBytes(s);
        WriteCompressed(w, (ulong)bytes.Length);
        w.Write(bytes);
    }

    public static void WriteCompressed(BinaryWriter w, ulong v)
    {
        // n more bytes carry 7 + 7n bits; the first byte has n leading ones, a zero, then 7 - n low
        // bits.
        var n = 0;
        while (n < 8 && v >= 1UL << (7 + 7 * n))
            ++n;
        if (n == 8)
        {
            w.Write((byte)0xFF);
            w.Write(v);
            return;
        }
        var low = 7 - n;
        w.Write((byte)(((0xFF00 >> n) & 0xFF) | (int)(v & ((1UL << low) - 1))));
        v >>= low;
        for (var i = 0; i < n; ++i, v >>= 8)
            w.Write((byte)v);
    }
}
