using UnityEngine;
using System.IO;

/// <summary>
/// 数据路径管理 (folders end with '/')
/// Tables and scenes are under streamingAssetsPath, saves under persistentDataPath, prefab
/// folders under dataPath/Resources/Prefabs/, Resources prefix "Prefabs/".
/// </summary>
public static class DataPathManager
{
    private static string m_tbls;
    private static string m_sceneData;
    private static string m_saveData;
    private static string m_prefabPartsData;
    private static string m_prefabScenesData;

    public static string tbls { get { return m_tbls; } }
    public static string sceneData { get { return m_sceneData; } }
    public static string saveData { get { return m_saveData; } }
    public static string prefabPartsData { get { return m_prefabPartsData; } }
    public static string prefabScenesData { get { return m_prefabScenesData; } }
    // Resources.Load 的前缀
    public static string resPrefabLoadPath { get { return "Prefabs/"; } }

    // 设置路径, 创建缺少的数据目录 (the prefab folders are read-only sources and are not made)
    public static void init()
    {
        m_tbls = Application.streamingAssetsPath + "/Tbls/";
        m_sceneData = Application.streamingAssetsPath + "/Scenes/";
        m_saveData = Application.persistentDataPath + "/Save/";
        m_prefabPartsData = Application.dataPath + "/Resources/Prefabs/Parts/";
        m_prefabScenesData = Application.dataPath + "/Resources/Prefabs/Scenes/";

        foreach (string path in new string[] { m_tbls, m_sceneData, m_saveData })
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
