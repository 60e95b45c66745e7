/*
 * Action controller for Npc that replaces running actions at once instead of letting them finish.
 */
using UnityEngine;

public class NpcActionController : ActionController
{
    private Npc m_character;

    public NpcActionController(Npc character)
    {
        m_character = character;
    }

    protected override Character character
    {
        get { return m_character; }
    }
    
    public void endAct()
    {
        if (m_currentAct != null)
        {
            _onActionEnded();
        }
    }
    public void immediatelyAction(Action act)
    {
        endAct();
        m_currentAct = act;
        m_nextAct = null;
        m_isReady = true;
        // Runs act directly, so nothing is queued behind it.
        startAction();
    }


    /// <summary>
    /// The new action waits in m_nextAct while the running one is ended, and the push always
    /// reports success.
    /// </summary>
    protected override bool _onPushAction(Action act)
    {
        m_nextAct = act;
        endAct();
        return true;
    }
}
