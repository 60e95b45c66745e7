/*
 * Parses a binary table and maps its rows onto structs. load checks a four-byte header, then reads
 * one type byte and one name per column. It fills a row-major grid of Field cells, using one
 * loader per column as a factory that reads each cell from the stream. loadRow then copies one row
 * into a struct by reflection, matching public fields to columns by position and name.
 */
using GAF;
using System;
using System.Reflection;
using UnityEngine;


public class Table
{
    /// <summary>
    /// Base cell type: each typed accessor throws InvalidType unless a subclass overrides it, so
    /// reading a cell as the wrong kind throws instead of returning a default.
    /// </summary>
    public class Field
    {
        public class InvalidType : Exception { }
        public virtual bool IsNull { get { return false; } }
        public virtual int Int { get { throw new InvalidType(); } }
        public virtual float Float { get { throw new InvalidType(); } }
        public virtual string String { get { throw new InvalidType(); } }
        public virtual int[] IntArray { get { throw new InvalidType(); } }
        public virtual float[] FloatArray { get { throw new InvalidType(); } }
        public virtual string[] StringArray { get { throw new InvalidType(); } }
    }

    private string[] _field_name;
    private Field[][] _row;
    public string[] FieldName { get { return _field_name; } }
    public Field[][] Data { get { return _row; } }

    public bool load(TableReader reader)
    {
        // The stream must start with the bytes 'T', 'B', 'L', 0; anything else returns false
        // before any state changes.
        var sID = reader.Read(4);
        if (sID[0] != (byte)'T' ||
            sID[1] != (byte)'B' ||
            sID[2] != (byte)'L' ||
            sID[3] != 0)
        {
            return false;
        }
        var fieldCount = reader.ReadCompressedULong();
        _field_name = new string[fieldCount];
        var fieldLoaders = new FieldLoader[fieldCount];
        // The layout is all type bytes first, then one int that is read and ignored, then the
        // column names in order; for example, two columns are stored as 2 type bytes, 4 skipped
        // bytes, then 2 names.
        var typeInfo = reader.Read((int)fieldCount);
        reader.ReadInt();
        for (var i = 0; i < typeInfo.Length; ++i)
        {
            // Bit 64 marks an array column, and the low six bits give the kind (1 int, 2 float, 3
            // string); for example, type byte 66 is a float array.
            var isArray = (typeInfo[i] & 64) == 64;
            switch (typeInfo[i] & 63)
            {
                case 1:
                    fieldLoaders[i] = isArray ? (FieldLoader)new FieldIntArray() : (FieldLoader)new FieldInt();
                    break;
                case 2:
                    fieldLoaders[i] = isArray ? (FieldLoader)new FieldFloatArray() : (FieldLoader)new FieldFloat();
                    break;
                case 3:
                    fieldLoaders[i] = isArray ? (FieldLoader)new FieldStringArray() : (FieldLoader)new FieldString();
                    break;
            }
            _field_name[i] = reader.ReadString();
        }
        var rowCount = reader.ReadCompressedULong();
        _row = new Field[rowCount][];
        // Cells follow row by row, one per column in column order, so the stream must hold
        // rowCount times fieldCount cells in that order.
        for (ulong i = 0; i < rowCount; ++i)
        {
            _row[i] = new Field[fieldCount];
            for (var j = 0; j < _field_name.Length; ++j)
            {
                _row[i][j] = fieldLoaders[j].load(reader);
            }
        }
        return true;
    }

    public bool loadRow<T>(int row, out T res)
    {
        // res starts as default, so every false return hands back an all-default struct. Only a
        // null grid or null row returns false here; an out-of-range row index throws.
        res = default(T);
        if (_row == null || _row[row] == null)
            return false;
        var rt = typeof(T);
        var infos = rt.GetFields();
        // T's fields must line up one-to-one with the columns, checked by count here and by name
        // at each index below, in the order GetFields returns them.
        if (_field_name.Length != infos.Length)
            return false;
        // The struct is boxed once so SetValue writes into the box. Setting fields on res directly
        // would change a temporary copy, so the box is unboxed back into res at the end.
        object o = res;
        for (var i = 0; i < infos.Length; ++i)
        {
            var fieldInfo = infos[i];
            if (fieldInfo.Name != _field_name[i])
                return false;
            var f = _row[row][i];
            // The cell's runtime class picks the accessor, and the field's declared type must
            // accept that value or SetValue throws. IsNull is not consulted, so a null-flagged
            // number still yields its stored value.
            if (f is FieldInt)
                fieldInfo.SetValue(o, f.Int);
            else if (f is FieldFloat)
                fieldInfo.SetValue(o, f.Float);
            else if (f is FieldString)
                fieldInfo.SetValue(o, f.String);
            else if (f is FieldIntArray)
                fieldInfo.SetValue(o, f.IntArray);
            else if (f is FieldFloatArray)
                fieldInfo.SetValue(o, f.FloatArray);
            else if (f is FieldStringArray)
                fieldInfo.SetValue(o, f.StringArray);
            else
                return false;
        }
        res = (T)o;
        return true;
    }
    /// <summary>
    /// Each loader is both a per-column prototype and the cell type it produces: load reads one
    /// cell and returns a new instance.
    /// </summary>
    private abstract class FieldLoader : Field
    {
        public abstract Field load(TableReader reader);
    }
    private class FieldInt : FieldLoader
    {
        private int _value;
        private bool _null = true;
        public override bool IsNull { get { return _null; } }
        public override int Int { get { return _value; } }
        public override Field load(TableReader reader)
        {
            // An int cell is a flag byte, stored as IsNull, followed by four value bytes; both are
            // always read, so every int cell is five bytes.
            return new FieldInt() { _null = reader.ReadBool(), _value = reader.ReadInt() };
        }
    }
    private class FieldFloat : FieldLoader
    {
        private float _value;
        private bool _null = true;
        public override bool IsNull { get { return _null; } }
        public override float Float { get { return _value; } }
        public override Field load(TableReader reader)
        {
            return new FieldFloat() { _null = reader.ReadBool(), _value = reader.ReadFloat() };
        }
    }
    private class FieldString : FieldLoader
    {
        /// <summary>
        /// String cells carry no null flag, so IsNull stays false.
        /// </summary>
        private string _value;
        public override string String { get { return _value; } }
        public override Field load(TableReader reader)
        {
            return new FieldString() { _value = reader.ReadString() };
        }
    }
    private class FieldIntArray : FieldLoader
    {
        private int[] _value;
        public override int[] IntArray { get { return _value; } }
        public override Field load(TableReader reader)
        {
            FieldIntArray ret = new FieldIntArray();
            var len = reader.ReadCompressedULong();
            // A zero length leaves the array null rather than empty, so callers get null for an
            // empty array cell.
            if (len != 0ul)
            {
                ret._value = new int[len];
                for (var i = 0; i < ret._value.Length; ++i)
                {
                    ret._value[i] = reader.ReadInt();
                }
            }
            return ret;
        }
    }
    private class FieldFloatArray : FieldLoader
    {
        private float[] _value;
        public override float[] FloatArray { get { return _value; } }
        public override Field load(TableReader reader)
        {
            FieldFloatArray ret = new FieldFloatArray();
            var len = reader.ReadCompressedULong();
            if (len != 0ul)
            {
                ret._value = new float[len];
                for (var i = 0; i < ret._value.Length; ++i)
                {
                    ret._value[i] = reader.ReadFloat();
                }
            }
            return ret;
        }
    }
    private class FieldStringArray : FieldLoader
    {
        private string[] _value;
        public override string[] StringArray { get { return _value; } }
        public override Field load(TableReader reader)
        {
            FieldStringArray ret = new FieldStringArray();
            var len = reader.ReadCompressedULong();
            if (len != 0ul)
            {
                ret._value = new string[len];
                for (var i = 0; i < ret._value.Length; ++i)
                {
                    ret._value[i] = reader.ReadString();
                }
            }
            return ret;
        }
    }
}
