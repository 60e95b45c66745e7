/// <summary>
/// Named list row keyed by MainId that groups up to ten event ids in slots EventId0 through
/// EventId9; its FlagMask repeats the bits defined in TBL_Event.
/// </summary>
public struct TBL_EventList
{
    public enum FlagMask
    {
        RandomTriggerEvent = 1 << 0,         // 该事件是否要进行随机抽取 0：必发事件 1 概率性事件
        RandomConditionTrueResult = 1 << 1, // 当有多个结局条件满足时，采取的随机性内容 0：按照声明顺序发生，优先度最高 1：随机选取其中一条
    }
    public int MainId;
    public string Name;
    public int EventId0;
    public int EventId1;
    public int EventId2;
    public int EventId3;
    public int EventId4;
    public int EventId5;
    public int EventId6;
    public int EventId7;
    public int EventId8;
    public int EventId9;
}
