/// <summary>
/// Periodic check row keyed by Id: a check frequency, a condition id, a buff id and count, an
/// effect, and five chance and five certain event ids.
/// </summary>
public struct TBL_HumanRealTimeUpdater
{
    public int Id;
    public string Desc;
    public int CheckFrequency;
    public int ConId;
    public int BuffId;
    public int BuffCount;
    public int Effect;
    public int EventChance;
    public int ChanceEvent1;
    public int ChanceEvent2;
    public int ChanceEvent3;
    public int ChanceEvent4;
    public int ChanceEvent5;
    public int CertainEvent1;
    public int CertainEvent2;
    public int CertainEvent3;
    public int CertainEvent4;
    public int CertainEvent5;
}
