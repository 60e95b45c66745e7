/*
 * Holds a single catalog of Part prefabs. load lists the .prefab files in the directory given by
 * DataPathManager.prefabPartsData and loads each one by file name from Resources under
 * Prefabs/Parts/. Each prefab is indexed by partId in m_parts and, according to its Type, in a
 * per-type dictionary or the single gateway slot. createPart instantiates a copy of a prefab by
 * id, and save writes nothing and returns true.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class PartLibrary
{
    //for table file search
    private Gateway m_gateway = null;

    //for extra parts load
    private List<Part> m_extraList = new List<Part>();

    //for id string name search
    private SortedDictionary<int, Part> m_parts = new SortedDictionary<int, Part>();

    //for script search who is has not a common base
    private SortedDictionary<int, Background> m_backgrounds = new SortedDictionary<int, Background>();
    private SortedDictionary<int, Goods> m_goods = new SortedDictionary<int, Goods>();
    private SortedDictionary<int, Road> m_roads = new SortedDictionary<int, Road>();
    private SortedDictionary<int, Door> m_doors = new SortedDictionary<int, Door>();
    private SortedDictionary<int, Place> m_places = new SortedDictionary<int, Place>();
    private SortedDictionary<int, Stair> m_stairs = new SortedDictionary<int, Stair>();
    private SortedDictionary<int, Gate> m_gates = new SortedDictionary<int, Gate>();
    /// <summary>
    /// CHARACTER parts are cast to Player before being stored here.
    /// </summary>
    private SortedDictionary<int, Player> m_characters = new SortedDictionary<int, Player>();

    private string m_basePath = "Prefabs/Parts/";
    

    private static PartLibrary m_instance = null;
    /// <summary>
    /// Created lazily on first access through the private constructor.
    /// </summary>
    public static PartLibrary instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new PartLibrary();
            }
            return m_instance;
        }
    }

    private PartLibrary()
    {
    }

    /// <summary>
    /// Returns null for an unknown id; otherwise each call returns a fresh clone and leaves the
    /// stored prefab unchanged.
    /// </summary>
    public Part createPart(int partId)
    {
        if (m_parts.ContainsKey(partId))
        {
            return MonoBehaviour.Instantiate(m_parts[partId]);
        }

        return null;
    }

    public void load()
    {
        _loadAssets(DataPathManager.prefabPartsData);
    }

    public bool save()
    {
        return true;
    }

    //--------------- inner ---------------
    private void _loadAssets(string path)
    {
        //Find prefab files
        DirectoryInfo Root = new DirectoryInfo(path);
        // Lists only the top-level files of a file-system path, while _loadAsset loads through
        // Resources, so each file name found must also exist under a Resources Prefabs/Parts
        // folder.
        foreach (FileInfo i_file in Root.GetFiles())
        {
            if (i_file.Extension == ".prefab")
            {
                // Cuts at the last dot: "door01.prefab" becomes "door01" and "a.b.prefab" becomes
                // "a.b".
                string t_filename = i_file.Name.Substring(0, i_file.Name.LastIndexOf('.'));
                _loadAsset(t_filename);
            }
        }
    }

    private void _loadAsset(string name)
    {
        GameObject t_asset = Resources.Load(m_basePath + name) as GameObject;
        if (t_asset == null)
        {
            Debug.LogError("Load asset failed! :" + m_basePath + name);
            return;
        }

        Part t_part = t_asset.GetComponent<Part>();
        if (t_part == null)
        {
            Debug.LogError("Not a Part! :" + m_basePath + name);
            return;
        }

        m_parts[t_part.partId] = t_part;

        // Types without a case here are kept in m_parts only.
        switch (t_part.type)
        {
            case Part.Type.BACKGROUND:
                Background bg = t_part as Background;
                m_backgrounds[bg.partId] = bg;
                break;
            case Part.Type.CHARACTER:
                Player pl = t_part as Player;
                m_characters[pl.partId] = pl;
                break;
            case Part.Type.DOOR:
                Door dr = t_part as Door;
                m_doors[dr.partId] = dr;
                break;
            case Part.Type.GOODS:
                Goods gd = t_part as Goods;
                m_goods[gd.partId] = gd;
                break;
            case Part.Type.PLACE:
                Place pc = t_part as Place;
                m_places[pc.partId] = pc;
                break;
            case Part.Type.ROAD:
                Road rd = t_part as Road;
                m_roads[rd.partId] = rd;
                break;
            case Part.Type.STAIR:
                Stair sr = t_part as Stair;
                m_stairs[sr.partId] = sr;
                break;
            case Part.Type.GATE:
                Gate g = t_part as Gate;
                m_gates[g.partId] = g;
                break;
            case Part.Type.GATEWAY:
                Gateway gw = t_part as Gateway;
                m_gateway = gw;
                break;
            default:
                break;
        }
    }
}
