/// <summary>
/// Row record for an NPC's scheduled action, keyed by Id: start and end hour and minute, scene and
/// action ids, and four condition and reaction id pairs.
/// </summary>
public struct TBL_AutoMotion
{

    public int Id;
    public string Name;
    public int NpcId;
    public int MotionIndex;
    public int StartHour;
    public int StartMinute;
    public int EndHour;
    public int EndMinute;
    public int SceneId;
    public int ActionId;
    public int ConId1;
    public int ReAction1;
    public int ConId2;
    public int ReAction2;
    public int ConId3;
    public int ReAction3;
    public int ConId4;
    public int ReAction4;
}
