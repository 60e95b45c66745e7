/*
 * Loads table files into id dictionaries, with one lazily created instance per struct type T. Each
 * successful load parses a file with Table, converts every row to T, and appends a dictionary
 * keyed by T's first field. Repeated loads therefore stack up as indices 0, 1, 2.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableDataManager<T> where T : struct
{
    private static TableDataManager<T> m_instance;
    public static TableDataManager<T> instance
    {
        get
        {
            if (m_instance == null)
                m_instance = new TableDataManager<T>();
            return m_instance;
        }
    }

    public List<Dictionary<int, T>> _dicts = new List<Dictionary<int, T>>();

    public Dictionary<int, T> tbls
    {
        get
        {
            if (_dicts.Count == 0)
                return null;

            return _dicts[0];
        }
    }

    public Dictionary<int, T> getTbls(int idx)
    {
        if (_dicts.Count <= idx)
            return null;

        return _dicts[idx];
    }

    public bool load(string path, string filename)
    {
        var reader = new TableReader();
        if (!reader.open(path + filename))
        {
            Debug.Log("Not found " + filename + "! :" + path);
            return false;
        }
        var t = new Table();
        if (!t.load(reader))
        {
            reader.close();
            Debug.Log("Load " + filename + "failed!");
            return false;
        }
        var len0 = t.Data.GetLength(0);
        var dic = new Dictionary<int, T>();
        for (var j = 0; j < len0; j++)
        {
            T data;
            if (!t.loadRow(j, out data))
            {
                Debug.LogError("tbl Data Format is Wrong! :" + filename + "/row " + j);
                reader.close();
                return false;
            }
            var infos = typeof(T).GetFields();
            // The first public field of T must be an int and is the key; rows with key 0 are
            // skipped, and a repeated key keeps the later row.
            var id = (int)infos[0].GetValue(data);
            if (id != 0)
            {
                dic[id] = data;
            }
        }
        // A file whose rows all have key 0 is not appended, so getTbls indices count only
        // non-empty loads.
        if (dic.Count > 0)
        {
            _dicts.Add(dic);
        }
        reader.close();

        Debug.LogFormat("Load " + filename + " Ok. [{0}]", dic.Count);
        return true;
    }
}
