/*
 * Reads a table file's primitives in sequence from one open stream: fixed-width booleans, ints and
 * floats, a variable-length unsigned integer, and length-prefixed UTF-8 strings. open must succeed
 * before any read, and close releases the stream so that open can run again.
 */
using System;
using System.IO;
using System.Text;

public class TableReader
{
    private FileStream _fs;
    private BinaryReader _br;

    public bool open(string filename)
    {
        // A reader already holding a stream refuses to open another until close is called.
        if (_fs != null)
            return false;
        if (!File.Exists(filename))
            return false;
        _fs = File.OpenRead(filename);
        _br = new BinaryReader(_fs);
        return true;
    }
    public void close()
    {
        if (_br != null)
        {
            _br.Close();
            _br = null;
        }
        if (_fs != null)
        {
            _fs.Close();
            _fs.Dispose();
            _fs = null;
        }
    }
    public byte[] Read(int size)
    {
        if (_br != null)
        {
            // ReadBytes returns a shorter array at the end of the stream, and the fixed-size
            // readers below then throw rather than return partial values.
            return _br.ReadBytes(size);
        }
        // Without an open stream this returns null, and every typed reader below then throws on
        // it.
        return null;
    }
    public bool ReadBool()
    {
        return Read(1)[0] != 0;
    }
    public int ReadInt()
    {
        // The bytes are decoded in the platform's byte order by BitConverter.
        return BitConverter.ToInt32(Read(4), 0);
    }
    public float ReadFloat()
    {
        return BitConverter.ToSingle(Read(4), 0);
    }
    public ulong ReadCompressedULong()
    {
        var first = Read(1)[0];
        // The number of leading 1 bits in the first byte gives how many extra bytes follow.
        // Inverting the byte lets each test look for the first 0 bit from the top, so a first byte
        // below 128 is the whole value.
        var b = (byte)~first;
        if ((b & 128) != 0)
        {
            return first;
        }
        else if ((b & 64) != 0)
        {
            // For example, bytes 0x85 0x02 give 0x85 & 63 = 5 plus 2 << 6 = 128, which makes 133;
            // the two-byte form covers values up to 2^14 - 1.
            var second = Read(1);
            var ret = (ulong)(first & 63);
            ret |= (ulong)second[0] << 6;
            return ret;
        }
        else if ((b & 32) != 0)
        {
            var second = Read(2);
            var ret = (ulong)(first & 31);
            ret |= (ulong)second[0] << 5;
            ret |= (ulong)second[1] << 13;
            return ret;
        }
        else if ((b & 16) != 0)
        {
            var second = Read(3);
            var ret = (ulong)(first & 15);
            ret |= (ulong)second[0] << 4;
            ret |= (ulong)second[1] << 12;
            ret |= (ulong)second[2] << 20;
            return ret;
        }
        else if ((b & 8) != 0)
        {
            var second = Read(4);
            var ret = (ulong)(first & 7);
            ret |= (ulong)second[0] << 3;
            ret |= (ulong)second[1] << 11;
            ret |= (ulong)second[2] << 19;
            ret |= (ulong)second[3] << 27;
            return ret;
        }
        else if ((b & 4) != 0)
        {
            var second = Read(5);
            var ret = (ulong)(first & 3);
            ret |= (ulong)second[0] << 2;
            ret |= (ulong)second[1] << 10;
            ret |= (ulong)second[2] << 18;
            ret |= (ulong)second[3] << 26;
            ret |= (ulong)second[4] << 34;
            return ret;
        }
        else if ((b & 2) != 0)
        {
            var second = Read(6);
            var ret = (ulong)(first & 1);
            ret |= (ulong)second[0] << 1;
            ret |= (ulong)second[1] << 9;
            ret |= (ulong)second[2] << 17;
            ret |= (ulong)second[3] << 25;
            ret |= (ulong)second[4] << 33;
            ret |= (ulong)second[5] << 41;
            return ret;
        }
        else if ((b & 1) != 0)
        {
            // After seven 1 bits the first byte carries no value bits, and the next seven bytes
            // are the value, least significant first; a first byte of 0xFF is followed by eight
            // bytes read through BitConverter.
            var second = Read(7);
            var ret = (ulong)second[0];
            ret |= (ulong)second[1] << 8;
            ret |= (ulong)second[2] << 16;
            ret |= (ulong)second[3] << 24;
            ret |= (ulong)second[4] << 32;
            ret |= (ulong)second[5] << 40;
            ret |= (ulong)second[6] << 48;
            return ret;
        }
        else
            return BitConverter.ToUInt64(Read(8), 0);
    }
    public string ReadString()
    {
        var len = ReadCompressedULong();
        // A string is a compressed byte length followed by UTF-8 data; length 0 returns an empty
        // string without reading further.
        if (len == 0)
            return string.Empty;
        else
            return Encoding.UTF8.GetString(Read((int)len));
    }
}
