public struct TBL_Action
{
    /// <summary>
    /// The first field is the dictionary key, and a row whose id is 0 is dropped on load.
    /// </summary>
    public int ActionId;            // 非玩家选项行动 Id
    public string Name;             // 行动名称
    public string Icon;             // 行动图标 （ * . png ） 、 位置： Sprites/ActionIcon/ *
    public int CostTime;            // 执行行动时长
    public int CostGold;            // 执行行动花费钱数
    public float CostEnergy;        // 执行行动消耗能量
    public int ConId;               // 行动可执行条件ID， 条件相关见 Table_condition
    public int BreakConId1;         // 当前行动可打断条件ID 1 ， 条件相关见 Table_condition
    public int BreakConId2;         // 当前行动可打断条件ID 2 ， 条件相关见 Table_condition
    public int CycleEffect1;        // 循环状态下,连续播放的循环动画
    public int CycleEffect2;        // 循环状态下,每隔30帧触发一次动画
    public int EndEffect1;          // 行动行动结束后要立即播放的动画
    public int EndEffect2;          // 行动行动结束后要过45帧播放的动画
    public int BreakReAction1;      // 中断行动1 对应的“非玩家行动或对话”ID ， 注 ：可为0（表示无行动或对话）， 内容见 Table_reaction
    public int BreakReAction2;      // 中断行动2 对应的“非玩家行动或对话”ID ， 注 ：可为0（表示无行动或对话）， 内容见 Table_reaction
    public int StartReAction;       // 行动开始时 对应的“非玩家行动或对话”ID ， 注 ：可为0（表示无行动或对话）， 内容见 Table_reaction
    public int HalfReAction;        // 行动循环到一半 对应的“非玩家行动或对话”ID ， 注 ：可为0（表示无行动或对话）， 内容见 Table_reaction
    public int EndReAction;         // 行动完成 对应的“非玩家行动或对话”ID ， 注 ：可为0（表示无行动或对话）， 内容见 Table_reaction
    public int EventChance;         // 概率随机抽取几个事件
    public int ChanceEvent1;        // 玩家可执行概率性触发事件ID, 内容见 Table_event
    public int ChanceEvent2;        // 玩家可执行概率性触发事件ID, 内容见 Table_event
    public int ChanceEvent3;        // 玩家可执行概率性触发事件ID, 内容见 Table_event
    public int ChanceEvent4;        // 玩家可执行概率性触发事件ID, 内容见 Table_event
    public int ChanceEvent5;        // 玩家可执行概率性触发事件ID, 内容见 Table_event
    public int CertainEvent1;       // 必发事件ID - 1（结算时检测）, 内容见 Table_event
    public int CertainEvent2;       // 必发事件ID - 2（结算时检测）, 内容见 Table_event
    public int CertainEvent3;       // 必发事件ID - 3（结算时检测）, 内容见 Table_event
    public int CertainEvent4;       // 必发事件ID - 4（结算时检测）, 内容见 Table_event
    public int CertainEvent5;       // 必发事件ID - 5（结算时检测）, 内容见 Table_event
}
