/// <summary>
/// Reaction row keyed by ReActionId with four slots, each an MBTI value, an effect id and player
/// text; FlagMask gives one bit to each of eight letters.
/// </summary>
public struct TBL_Reaction
{
    public enum FlagMask
    {
        E = 1 << 0,
        I = 1 << 1,
        S = 1 << 2,
        N = 1 << 3,
        F = 1 << 4,
        T = 1 << 5,
        P = 1 << 6,
        J = 1 << 7
    }
    public int ReActionId;
    public string Name;
    public int MBTI1;
    public int Effect1;
    public string PlayerText1;
    public int MBTI2;
    public int Effect2;
    public string PlayerText2;
    public int MBTI3;
    public int Effect3;
    public string PlayerText3;
    public int MBTI4;
    public int Effect4;
    public string PlayerText4;
}
