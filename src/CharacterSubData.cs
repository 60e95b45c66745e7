using System;
using System.Collections.Generic;

/// <summary>
/// 角色的附属数据 (saved with XmlSerializer inside the player element)
/// </summary>
[Serializable]
public class CharacterSubData
{
    public int homeId;
    public int schoolId;
    public int companyId;
    public int schoolLevel;
    public int salary;
    // 允许进入的场景ID
    public List<int> sceneList = new List<int>();
}
