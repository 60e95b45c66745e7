/// <summary>
/// Condition row keyed by Id with six numbered slots, each a main type, a sub type and a MinValue
/// to MaxValue range. Per the enum's note, the OnlyOneTrue bit of Flag chooses between firing every
/// true condition and only the highest-priority one.
/// </summary>
public struct TBL_ConditionFunction
{
    public enum FlagMask
    {
        OnlyOneTrue = 1 << 0,   //  相同类型的条件列表中，发生条件的限制，0为发生所有判定正确的条件，1为发生优先级最高的条件
    }
    public int Id;
    public string Name;
    public int MainCon1; //< 条件功能1 大类型
    public int SubCon1; //< 条件功能1 细分
    public float MinValue1;
    public float MaxValue1;
    public int MainCon2; //< 条件功能2
    public int SubCon2;
    public float MinValue2;
    public float MaxValue2;
    public int MainCon3; //< 条件功能3
    public int SubCon3;
    public float MinValue3;
    public float MaxValue3;
    public int MainCon4; //< 条件功能4
    public int SubCon4;
    public float MinValue4;
    public float MaxValue4;
    public int MainCon5; //< 条件功能5
    public int SubCon5;
    public float MinValue5;
    public float MaxValue5;
    public int MainCon6; //< 条件功能6
    public int SubCon6;
    public float MinValue6;
    public float MaxValue6;
    public int Flag;
}
