public struct TBL_AttributeFunction
{
    public enum FlagMask
    {
        /// <summary>
        /// Flag bits are tested with a bitwise AND, so several behaviours can be set together.
        /// </summary>
        UseEnergyRate = 1 << 0, //使用与体力相关的功能效果比例
        BreakNowAction = 1 << 1, //打断当前行动
    }
    public int Id;
    public string Name;
    public int MainType1; //< 功能效果1 自身 0：角色属性 1：角色心情 2：角色状态 3：行动时间 4：当前环境 5：设备物品 6：商店物品 7：时间 9 其他 目标 20：角色属性 21：角色心情 22：角色状态 23：行动时间 24：当前环境 25：设备物品 26：商店物品 27：时间
    public int SubType1;
    public float Value1_1;
    public float Value1_2;
    public float Value1_3;
    public float Value1_4;
    public float Value1_5;
    public float Value1_6;
    public string Text1_1;
    public int Flag1;
    public int Chance1;
    public int MainType2; //< 功能效果2
    public int SubType2;
    public float Value2_1;
    public float Value2_2;
    public float Value2_3;
    public float Value2_4;
    public float Value2_5;
    public float Value2_6;
    public string Text2_1;
    public int Flag2;
    public int Chance2;
    public int MainType3; //< 功能效果3
    public int SubType3;
    public float Value3_1;
    public float Value3_2;
    public float Value3_3;
    public float Value3_4;
    public float Value3_5;
    public float Value3_6;
    public string Text3_1;
    public int Flag3;
    public int Chance3;
}
