using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// 增益管理: the player's buffs. Adding a stack applies Effect1..3 through Player.AttributeRevise and
/// keeps what they changed; removing the stack undoes it with AttributeRevise(AttributeData).
/// Every change of the buff list or of a stack count calls Player.onBuffUpdate.
/// Time type codes of TotalTimeType, CycleTimeType and RemoveTimeType (one per hook
/// the player calls): 0 = game seconds (update), 1 = minutes, 2 = days, 3 = years.
/// TotalTime 0 never expires, CycleTime 0 never cycles, RemoveCondition 0 is never checked.
/// </summary>
public class BuffController
{
    private Player m_player;
    private List<Buff> m_buffs = new List<Buff>();
    private Dictionary<int, List<Buff>> m_buffClassDict = new Dictionary<int, List<Buff>>();

    public BuffController(Player player)
    {
        m_player = player;
    }

    public List<Buff> buffs
    {
        get { return m_buffs; }
    }

    // ClassId -> 该类的增益
    public Dictionary<int, List<Buff>> buffClassDict
    {
        get { return m_buffClassDict; }
    }

    public int getBuffCount(int buffId)
    {
        Buff buff = _find(buffId);
        return buff == null ? 0 : buff.count;
    }

    /// <summary>
    /// Adds count stacks, capped at MaxCount. A new stack restarts the buff's total time.
    /// False for an unknown id or when no stack could be added.
    /// </summary>
    public bool create(int buffId, int count)
    {
        TBL_Buff tbl;
        if (!TableDataManager<TBL_Buff>.instance.tbls.TryGetValue(buffId, out tbl))
        {
            return false;
        }
        Buff buff = _find(buffId);
        int n = Mathf.Min(count, tbl.MaxCount - (buff == null ? 0 : buff.count));
        if (n <= 0)
        {
            return false;
        }
        if (buff == null)
        {
            buff = new Buff(tbl);
            _add(buff);
        }
        buff.totalTimer = 0;
        for (int i = 0; i < n; i++)
        {
            buff.stacks.Add(new Player.AttributeData[] {
                m_player.AttributeRevise(tbl.Effect1),
                m_player.AttributeRevise(tbl.Effect2),
                m_player.AttributeRevise(tbl.Effect3) });
        }
        m_player.onBuffUpdate();
        return true;
    }

    /// <summary>
    /// Removes count stacks (negative: all) of the buff when its Level is at most level.
    /// </summary>
    public bool removeBuff(int buffId, int level, int count)
    {
        Buff buff = _find(buffId);
        if (buff == null || buff.data.Level > level || !_remove(buff, count))
        {
            return false;
        }
        m_player.onBuffUpdate();
        return true;
    }

    /// <summary>
    /// Removes count stacks (negative: all) from each buff of the class whose Level is at most level.
    /// </summary>
    public bool removeBuffWithClass(int classId, int level, int count)
    {
        List<Buff> lst;
        if (!m_buffClassDict.TryGetValue(classId, out lst))
        {
            return false;
        }
        bool removed = false;
        foreach (Buff buff in lst.ToArray())
        {
            if (buff.data.Level <= level)
            {
                removed |= _remove(buff, count);
            }
        }
        if (removed)
        {
            m_player.onBuffUpdate();
        }
        return removed;
    }

    /// <summary>
    /// Drops every buff without undoing its effects: the player's reset replaces the whole
    /// CharacterData first.
    /// </summary>
    public void clear()
    {
        m_buffs.Clear();
        m_buffClassDict.Clear();
        m_player.onBuffUpdate();
    }

    public void update(float gameDeltaTime)
    {
        _onTime(0, gameDeltaTime);
    }

    public void onMinuteUpdate(int addMinute)
    {
        _onTime(1, addMinute);
    }

    public void onDayUpdate(int addDay)
    {
        _onTime(2, addDay);
    }

    public void onYearUpdate(int addYear)
    {
        _onTime(3, addYear);
    }

    /// <summary>
    /// Advances the timers kept in this time type. Each whole CycleTime passed applies
    /// CycleEffect1..3 once, scaled by the stack count; then a buff whose TotalTime is reached, or
    /// whose RemoveCondition passes, goes with all its stacks. A copy of the list is walked because
    /// effects may add or remove buffs.
    /// </summary>
    private void _onTime(int timeType, float value)
    {
        bool removed = false;
        foreach (Buff buff in m_buffs.ToArray())
        {
            TBL_Buff tbl = buff.data;
            if (buff.count == 0)
            {
                continue;
            }
            if (tbl.CycleTimeType == timeType && tbl.CycleTime > 0)
            {
                buff.cycleTimer += value;
                while (buff.cycleTimer >= tbl.CycleTime)
                {
                    buff.cycleTimer -= tbl.CycleTime;
                    m_player.AttributeRevise(tbl.CycleEffect1, buff.count);
                    m_player.AttributeRevise(tbl.CycleEffect2, buff.count);
                    m_player.AttributeRevise(tbl.CycleEffect3, buff.count);
                }
            }
            if (tbl.TotalTimeType == timeType && tbl.TotalTime > 0 && (buff.totalTimer += value) >= tbl.TotalTime)
            {
                removed |= _remove(buff, -1);
            }
            else if (tbl.RemoveTimeType == timeType && tbl.RemoveCondition != 0 && m_player.CheckCondition(tbl.RemoveCondition))
            {
                removed |= _remove(buff, -1);
            }
        }
        if (removed)
        {
            m_player.onBuffUpdate();
        }
    }

    private Buff _find(int buffId)
    {
        return m_buffs.Find(b => b.data.BuffId == buffId);
    }

    private void _add(Buff buff)
    {
        m_buffs.Add(buff);
        List<Buff> lst;
        if (!m_buffClassDict.TryGetValue(buff.data.ClassId, out lst))
        {
            lst = m_buffClassDict[buff.data.ClassId] = new List<Buff>();
        }
        lst.Add(buff);
    }

    // Undoes the newest stacks first; a buff left with no stack leaves the lists.
    private bool _remove(Buff buff, int count)
    {
        int n = count < 0 ? buff.count : Mathf.Min(count, buff.count);
        for (int i = 0; i < n; i++)
        {
            foreach (Player.AttributeData data in buff.stacks[buff.count - 1])
            {
                m_player.AttributeRevise(data);
            }
            buff.stacks.RemoveAt(buff.count - 1);
        }
        if (buff.count == 0 && m_buffs.Remove(buff))
        {
            List<Buff> lst = m_buffClassDict[buff.data.ClassId];
            lst.Remove(buff);
            if (lst.Count == 0)
            {
                m_buffClassDict.Remove(buff.data.ClassId);
            }
        }
        return n > 0;
    }

    #region Load and Save

    /// <summary>
    /// &lt;buffs num&gt; holds one &lt;buff id totalTimer cycleTimer count&gt; per buff, each holding three
    /// &lt;effect&gt; per stack (the undo data of Effect1..3), so that removal after loading still undoes.
    /// </summary>
    public void xml_save(XmlTextWriter xWriter)
    {
        xWriter.WriteStartElement("buffs");
        xWriter.WriteAttributeString("num", m_buffs.Count.ToString());
        foreach (Buff buff in m_buffs)
        {
            xWriter.WriteStartElement("buff");
            xWriter.WriteAttributeString("id", buff.data.BuffId.ToString());
            xWriter.WriteAttributeString("totalTimer", buff.totalTimer.ToString());
            xWriter.WriteAttributeString("cycleTimer", buff.cycleTimer.ToString());
            xWriter.WriteAttributeString("count", buff.count.ToString());
            foreach (Player.AttributeData[] stack in buff.stacks)
            {
                foreach (Player.AttributeData data in stack)
                {
                    xWriter.WriteStartElement("effect");
                    xWriter.WriteAttributeString("index1", data.index1.ToString());
                    xWriter.WriteAttributeString("value1", data.value1.ToString());
                    xWriter.WriteAttributeString("index2", data.index2.ToString());
                    xWriter.WriteAttributeString("value2", data.value2.ToString());
                    xWriter.WriteAttributeString("index3", data.index3.ToString());
                    xWriter.WriteAttributeString("value3", data.value3.ToString());
                    xWriter.WriteEndElement();
                }
            }
            xWriter.WriteEndElement();
        }
        xWriter.WriteEndElement();
    }

    /// <summary>
    /// Reads every element xml_save wrote, leaving the reader on the last one, so MainGame's loader
    /// meets no buff element. The loaded CharacterData already holds the effects: nothing is
    /// applied again. An id missing from Buff.tbl throws, which fails the load.
    /// </summary>
    public void xml_load(XmlReader xReader)
    {
        m_buffs.Clear();
        m_buffClassDict.Clear();
        _readElement(xReader);
        int n = Convert.ToInt32(xReader.GetAttribute("num"));
        for (int i = 0; i < n; i++)
        {
            _readElement(xReader);
            Buff buff = new Buff(TableDataManager<TBL_Buff>.instance.tbls[Convert.ToInt32(xReader.GetAttribute("id"))]);
            buff.totalTimer = Convert.ToSingle(xReader.GetAttribute("totalTimer"));
            buff.cycleTimer = Convert.ToSingle(xReader.GetAttribute("cycleTimer"));
            int count = Convert.ToInt32(xReader.GetAttribute("count"));
            for (int s = 0; s < count; s++)
            {
                Player.AttributeData[] stack = new Player.AttributeData[3];
                for (int k = 0; k < stack.Length; k++)
                {
                    _readElement(xReader);
                    stack[k] = new Player.AttributeData();
                    stack[k].index1 = Convert.ToInt32(xReader.GetAttribute("index1"));
                    stack[k].value1 = Convert.ToSingle(xReader.GetAttribute("value1"));
                    stack[k].index2 = Convert.ToInt32(xReader.GetAttribute("index2"));
                    stack[k].value2 = Convert.ToSingle(xReader.GetAttribute("value2"));
                    stack[k].index3 = Convert.ToInt32(xReader.GetAttribute("index3"));
                    stack[k].value3 = Convert.ToSingle(xReader.GetAttribute("value3"));
                }
                buff.stacks.Add(stack);
            }
            _add(buff);
        }
        m_player.onBuffUpdate();
    }

    // 跳到下一个元素
    private void _readElement(XmlReader xReader)
    {
        do
        {
            xReader.Read();
        } while (xReader.NodeType != XmlNodeType.Element);
    }

    #endregion
}
