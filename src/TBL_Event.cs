public struct TBL_Event
{
    /// <summary>
    /// Both bits live in Flag, so one event can be random and also pick its ending at random.
    /// </summary>
    public enum FlagMask
    {
        RandomTriggerEvent = 1 << 0,         // 该事件是否要进行随机抽取 0：必发事件 1 概率性事件
        RandomConditionTrueResult = 1 << 1, // 当有多个结局条件满足时，采取的随机性内容 0：按照声明顺序发生，优先度最高 1：随机选取其中一条
    }
    /// <summary>
    /// The key field comes first. The order and names of all fields must match the table columns
    /// exactly, or loadRow fails.
    /// </summary>
    public int EventId;
    public string Name;
    public string Icon;
    public int ConId;           // 事件触发的条件， 内容见 table_condition
    public int Flag;            // 标志位，是否是随机事件等
    public int TriggerTime;     // 触发时间
    public int Proportion;      // 权重, 用于配合priority确定优先级. 只在不确定概率触发的事件中有用.
    public int Priority;        // 默认优先级, 用于处理需要发生特定事件, 但恰巧有多个事件按帧进入发生队列的情况, 可以保证特定事件先发生
    public string ImageName;    // 该事件的出现动画名
    public string MainText;     // 事件的主段描述文本
    public int EndCon1;         // 该事件的结局条件1， 内容见table_condition
    public string JudgeText1;   // 该事件的结局判定文本
    public string EndText1;     // 该事件的结局主段描述文本
    public string FunctionText1;
    public int EndEffect1;      // 该事件的结局需要触发的特效
    public int EndReAction1;    // 该事件的结局需要触发的对话动作
    public int EndCon2;         // 该事件的结局条件2， 内容见table_condition
    public string JudgeText2;   // 该事件的结局判定文本
    public string EndText2;     // 该事件的结局主段描述文本
    public string FunctionText2;
    public int EndEffect2;      // 该事件的结局需要触发的特效
    public int EndReAction2;    // 该事件的结局需要触发的对话动作
    public int EndCon3;         // 该事件的结局条件3， 内容见table_condition
    public string JudgeText3;   // 该事件的结局判定文本
    public string EndText3;     // 该事件的结局主段描述文本
    public string FunctionText3;
    public int EndEffect3;      // 该事件的结局需要触发的特效
    public int EndReAction3;    // 该事件的结局需要触发的对话动作
}
