using System;

/// <summary>
/// NPC数据 (set on the NPC prefab; saved with XmlSerializer)
/// </summary>
[Serializable]
public class NpcData
{
    public float Age;
    // 性格 (sign picks the side of each axis)
    public float EI;
    public float SN;
    public float FT;
    public float PJ;
    public int homeId;
    public int schoolId;
    public int companyId;

    public NpcData clone()
    {
        return (NpcData)MemberwiseClone();
    }
}
