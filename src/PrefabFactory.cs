/*
 * Creates instances of prefabs kept under Resources and loads each prefab only once. The lazily
 * made singleton holds two maps. load() fills the part index from every Part under Prefabs/Parts/,
 * keyed by partId to its folder and prefab name, and createPart and getPartInfo look ids up there,
 * so they find parts only after load() has run. Loaded prefabs are cached by name alone, with the
 * cache shared between createUI and the part methods, until releaseAssets empties it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabFactory
{
    private static PrefabFactory m_instance;
    private Dictionary<int, string[]> m_partNameList = new Dictionary<int, string[]>();
    private Dictionary<string, GameObject> m_gameObjList = new Dictionary<string, GameObject>();

    private string m_exUIPath = "Prefabs/UI/";
    private string m_exPartPath = "Prefabs/Parts/";
    private string m_baseResPath = Application.dataPath + "/Resources/";

    /// <summary>
    /// 私有构造
    /// </summary>
    private PrefabFactory()
    {
    }
    /// <summary>
	/// 获取实例
	/// </summary>
	public static PrefabFactory instance
    {
        get
        {
            if ( m_instance == null )
            {
                m_instance = new PrefabFactory();
            }
            return m_instance;
        }
    }
    /// <summary>
	/// 加载
	/// </summary>
	public void load()
    {
        //加载零件名称列表
        _loadPartNameList( m_exPartPath );

        // Frees assets left unreferenced after LoadAll, since the index keeps only strings.
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// 释放资源
    /// </summary>
    public void releaseAssets()
    {
        // Only the cached prefab references are dropped; instances already created stay.
        m_gameObjList.Clear();

        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// UI工程
    /// </summary>
    public GameObject createUI( string prefabName )
    {
        if ( !m_gameObjList.ContainsKey( prefabName ) )
        {
            // The first call for a name loads the prefab, and later calls reuse it.
            m_gameObjList[prefabName] = _loadAsset( m_exUIPath, prefabName ) as GameObject;
        }

        return GameObject.Instantiate( m_gameObjList[prefabName] );
    }
    /// <summary>
    /// 零件工程
    /// </summary>
    public Part createPart( int partId )
    {
        string[] partInfo;

        //创建信息中是否有该编号的零件
        if ( !m_partNameList.TryGetValue( partId, out partInfo ) )
        {
            // An unknown id gives null.
            return null;
        }
        //创建该零件资源
        if ( !m_gameObjList.ContainsKey( partInfo[1] ) )
        {
            m_gameObjList[partInfo[1]] = _loadAsset( partInfo[0], partInfo[1] ) as GameObject;
        }

        // Gives null if the instance has no Part component.
        return GameObject.Instantiate( m_gameObjList[partInfo[1]] ).GetComponent<Part>();
    }
    /// <summary>
    /// 获取零件信息数据类型
    /// </summary>
    public void getPartInfo( int partId, out string name, out System.Type tempDataType )
    {
        //默认值
        name = string.Empty;
        tempDataType = null;

        string[] partInfo;

        //创建信息中是否有该编号的零件
        if ( !m_partNameList.TryGetValue( partId, out partInfo ) )
        {
            // An unknown id leaves name empty and tempDataType null.
            return;
        }
        //创建该零件资源
        if ( !m_gameObjList.ContainsKey( partInfo[1] ) )
        {
            m_gameObjList[partInfo[1]] = _loadAsset( partInfo[0], partInfo[1] ) as GameObject;
        }

        // Reads from the cached prefab itself without making an instance.
        Part part = m_gameObjList[partInfo[1]].GetComponent<Part>();

        name = part.name;
        tempDataType = part.tempDataType;        
    }
    /// <summary>
    /// 资源工程
    /// </summary>
    public T create<T>( string resFilename ) where T : Object
    {
        // 从 Resources 中获取预制资源..
        T resource = Resources.Load<T>( resFilename ) ;

        // 如果有错误的话就报错..
        if ( resource == null )
        {
            // create<T> does not use the cache, so every call loads and instantiates again; a
            // missing resource is logged and null is returned.
            Debug.LogError( "Create Prefab failed! :" + resFilename );

            return  null ;	
        }
        return  Object.Instantiate<T>(resource);
    }
    private void _loadPartNameList( string exResPath )
    {
        Part[] parts = Resources.LoadAll<Part>( exResPath );

        foreach ( var part in parts )
        {
            // A later part with the same partId overwrites the earlier entry.
            m_partNameList[part.partId] = new string[]{ exResPath, part.name };
        }

        Debug.LogFormat( "Load [{0}] parts.", m_partNameList.Count );
    }
    private Object _loadAsset( string path, string name )
    {
        // Path and name are joined directly, so path must end with a slash.
        return Resources.Load( path + name );
    }
}
