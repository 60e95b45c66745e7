/*
 * Pairs a TBL_Action data row with the Part it is bound to and an animation type, and forwards
 * start and stop to that Part for a Character. start reaches the part only when one is bound, and
 * records that it did. stop reports the stop to the part only after such a start, and can also
 * make the user leave the part.
 */
using UnityEngine;


public class Action
{
    /// <summary>
    /// Copies data, part and animType but not m_start, so a clone begins as not started.
    /// </summary>
    public Action(Action other)
    {
        this.m_data = other.m_data;
        this.m_part = other.m_part;
        this.animType = other.animType;
    }

    public Action(TBL_Action actData)
    {
        this.m_data = actData;
    }

    public Action(TBL_Action actData, Part part)
    {
        this.m_data = actData;
        this.m_part = part;
    }

	public Action clone()
	{
		return new Action (this);
	}

    public TBL_Action data
    {
        get
        {
            return m_data;
        }
    }

    public Part part
    {
        get
        {
            return m_part;
        }
    }

    public void bind(Part p)
    {
        m_part = p;
    }

    public void start(Character user)
    {
        if (part != null)
        {
            m_start = true;
            part.onActionStart(this, user);
        }

    }

    public void stop(Character user, bool leave = true)
    {
        if (part != null)
        {
            if (m_start)
            {
                part.onActionStop(this, user);
            }
            if (leave)
            {
                part.leave(user);
            }
        }
  
    }

    private TBL_Action m_data;

    private Part m_part;

    public int animType;

    private bool m_start;
}
