using System.Collections.Generic;

/// <summary>
/// 增益: one TBL_Buff row on the player, its stacks and its timers. BuffController owns the rules.
/// </summary>
public class Buff
{
    private TBL_Buff m_data;

    /// <summary>
    /// One entry per stack: what AttributeRevise returned for Effect1..3 when the stack was added,
    /// so that AttributeRevise(AttributeData) undoes exactly that stack.
    /// </summary>
    public List<Player.AttributeData[]> stacks = new List<Player.AttributeData[]>();

    public float totalTimer = 0;    // 持续计时, in TotalTimeType units
    public float cycleTimer = 0;    // 循环计时, in CycleTimeType units

    public Buff(TBL_Buff data)
    {
        m_data = data;
    }

    public TBL_Buff data
    {
        get { return m_data; }
    }

    public int count
    {
        get { return stacks.Count; }
    }
}
