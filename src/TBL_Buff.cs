/// <summary>
/// Buff row keyed by BuffId, its first field: a stack limit, a total duration and a cycle period
/// each with its own time type, three effect ids plus three per-cycle ones, and removal settings.
/// </summary>
public struct TBL_Buff
{
    public int BuffId;
    public string Name;
    public string Desc;
    public int ClassId;
    public int Level;
    public int MaxCount;
    public int TotalTimeType;
    public int TotalTime;
    public int Effect1;
    public int Effect2;
    public int Effect3;
    public int CycleTimeType;
    public int CycleTime;
    public int CycleEffect1;
    public int CycleEffect2;
    public int CycleEffect3;
    public int RemoveTimeType;
    public int RemoveCondition;
    public int State;
    public int Flag;
}
