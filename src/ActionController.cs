/*
 * Runs a character's current action and one queued next action through the ready, start, end,
 * interrupt and cancel steps, and raises events to registered listeners along the way. The base
 * class supplies no character, no timings and no cost limits; subclasses override the virtual
 * properties and hooks. The usual path is for a subclass to fill m_nextAct. readyAction then moves
 * it to current and checks readiness, gold, energy and seat entry, and startAction runs it. When
 * it ends, _onActionEnded stops it and chains straight into the next action if both use the same
 * part. passiveAction skips the queue and forcibly replaces whatever is current.
 */
using UnityEngine;
using GAF.Core;
using System;

public class ActionController
{
    /// <summary>
    /// The reason passed to interrupted listeners: cancels default to Compel, and readyAction picks
    /// NoMoney, NoEnergy or NoSeat for its failures.
    /// </summary>
    public enum InterruptType
    {
        NoInterrupt,
        Compel,
        NoPermission,
        NoMoney,
        NoEnergy,
        NoSeat,
    }

    /* 
        Action start event is to notify the begining of the action.
        trigged without delay.
     */
    public delegate void onActionStartDelegate(Action act);
    /* 
        Action ended event is to notify the end of the action. 
     */
    public delegate void onActionEndedDelegate(Action act);

    /// <summary>
    /// Raised after a queued action on the same part is started directly from the end of the
    /// previous one.
    /// </summary>
    public delegate void onActionSupplementDelegate(Action act);

    public delegate void onActionInterruptedDelegate(Action act, InterruptType type);
    public delegate void onNextActionCanceledDelegate(Action act);
    public delegate void onPassiveActionStartDelegate(Action act);

    /// <summary>
    /// Listeners are added and removed through the register and release pairs below; every raise
    /// checks for null because an event with no listeners is null.
    /// </summary>
    protected event onActionStartDelegate _onActionStartEvent;
    protected event onActionEndedDelegate _onActionEndedEvent;
    protected event onActionSupplementDelegate _onActionSupplementEvent;

    protected event onActionInterruptedDelegate _onActionInterruptedEvent;
    protected event onNextActionCanceledDelegate _onNextActionCanceledEvent;
    protected event onPassiveActionStartDelegate _onPassiveActionStartEvent;

    #region register and release action events

    public void registerActionStartEvent(onActionStartDelegate del)
    {
        _onActionStartEvent += del;
    }
    public void releaseActionStartEvent(onActionStartDelegate del)
    {
        _onActionStartEvent -= del;

    }

    public void registerActionEndedEvent(onActionEndedDelegate del)
    {
        _onActionEndedEvent += del;
    }

    public void releaseActionEndedEvent(onActionEndedDelegate del)
    {
        _onActionEndedEvent -= del;
    }

    public void registerActionSupplementEvent(onActionSupplementDelegate del)
    {
        _onActionSupplementEvent += del;
    }

    public void releaseActionSupplementEvent(onActionSupplementDelegate del)
    {
        _onActionSupplementEvent -= del;

    }

    public void registerActionInterruptedEvent(onActionInterruptedDelegate del)
    {
        _onActionInterruptedEvent += del;
    }
    public void releaseActionInterruptedEvent(onActionInterruptedDelegate del)
    {
        _onActionInterruptedEvent -= del;

    }

    public void registerNextActionCanceledEvent(onNextActionCanceledDelegate del)
    {
        _onNextActionCanceledEvent += del;
    }

    public void releaseNextActionCanceledEvent(onNextActionCanceledDelegate del)
    {
        _onNextActionCanceledEvent -= del;
    }

    public void registerPassiveActionStartEvent(onPassiveActionStartDelegate del)
    {
        _onPassiveActionStartEvent += del;
    }

    public void releasePassiveActionStartEvent(onPassiveActionStartDelegate del)
    {
        _onPassiveActionStartEvent -= del;
    }

    #endregion

    public Action currentAct
    {
        get
        {
            return m_currentAct;
        }
    }

    public Action nextAct
    {
        get
        {
            return m_nextAct;
        }
    }

    /// <summary>
    /// The base returns null, so parts receive a null user unless a subclass supplies the
    /// character.
    /// </summary>
    protected virtual Character character
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// All timing properties report zero here; only subclasses give real values.
    /// </summary>
    public virtual float currentActTime
    {
        get
        {
            return 0.0f;
        }
    }

    public virtual float currentActTimer
    {
        get
        {
            return 0.0f;
        }
    }

    public virtual float nextActTime
    {
        get
        {
            return 0f;
        }
    }

    public virtual float currentActTimeRate
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Forwards game time to _onUpdate, which does nothing in the base, so any timing that ends an
    /// action lives in subclasses.
    /// </summary>
    public void update(float gameDeltaTime)
    {
        this._onUpdate(gameDeltaTime);
    }

    #region action oprations

    /// <summary>
    /// Builds a TBL_Action from the name and time alone. If something is running, the new action
    /// takes over its part and the old one is cancelled; otherwise it has no part, and starting it
    /// notifies no part. The queued next action is left alone. When a cost check fails, it returns
    /// false after the current action has already been cancelled.
    /// </summary>
    public bool passiveAction(string actName, int time, int animType=0)
    {
        Action passiveAct = new Action(new TBL_Action() {Name = actName, CostTime = time });
        passiveAct.animType = animType;

        if (m_currentAct != null)
        {
            passiveAct.bind(m_currentAct.part);
            // leave is false, so the character stays on the part the passive action now uses.
            this.cancelCurrentAction(InterruptType.Compel, false);
        }
        if (checkGoldCost(passiveAct) && checkEnergyCost(passiveAct))
        {
            m_isReady = true;
            m_currentAct = passiveAct;
            this._onPassiveAction(m_currentAct);
            if (this._onPassiveActionStartEvent != null)
            {
                this._onPassiveActionStartEvent(this.m_currentAct);
            }

            return startAction();
        }
        return false;
    }

    /// <summary>
    /// Null is rejected; otherwise the subclass decides, and the base accepts without storing
    /// anything.
    /// </summary>
    public bool pushAction(Action act)
    {
        if (act == null)
        {
            return false;
        }
        return this._onPushAction(act);
    }

    public void cancelCurrentAction(InterruptType interruptType = InterruptType.Compel, bool leave = true)
    {
        // The cancel hook runs even when there was no current action to interrupt.
        this._interruptCurrentAct(interruptType, leave);
        this._onCancelCurrentAction();
    }

    private void _interruptCurrentAct(InterruptType interruptType = InterruptType.Compel, bool leave = true)
    {
        if (m_currentAct == null)
        {
            return;
        }
        // Listeners are notified before the field is cleared, because _onActionInterrupted passes
        // m_currentAct rather than its argument.
        m_currentAct.stop(this.character, leave);

        this._onActionInterrupted(m_currentAct, interruptType);
        m_currentAct = null;

    }

    public void cancelNextAction()
    {
        if (m_nextAct == null)
        {
            return;
        }
        // Listeners run first because they read m_nextAct. The seat booking is then released,
        // which expects the queued action to have a bound part.
        this._onNextActionCanceled(m_nextAct);
        m_nextAct.part.cancelBookSeat(character);
        m_nextAct = null;
        this._onCancelNextAction();
    }

    // check and bind the current action with the chair
    public bool readyAction()
    {
        // The flag is set before _onReady because the base _onReady just returns it, so readiness
        // passes unless a subclass objects. Expects m_nextAct to be set and bound to a part.
        m_isReady = true;
        m_currentAct = m_nextAct;
        m_nextAct = null;
        if (!this._onReady())
        {
            m_currentAct = null;
            return m_isReady = false;
        }


        // Each failure releases the seat booking and interrupts with its own reason; the interrupt
        // stops the action and clears m_currentAct.
        if (!checkGoldCost(m_currentAct))
        {
            m_currentAct.part.cancelBookSeat(character);
            this._interruptCurrentAct(InterruptType.NoMoney);
            return m_isReady = false;
        }
        if (!checkEnergyCost(m_currentAct))
        {
            m_currentAct.part.cancelBookSeat(character);
            this._interruptCurrentAct(InterruptType.NoEnergy);
            m_currentAct = null;
            return m_isReady = false;
        }
        
        
        // On success m_isReady stays true and is returned; the caller must then call startAction.
        if (!this.m_currentAct.part.enter(character, this.m_currentAct.animType, false))//anim type
        {
            m_currentAct.part.cancelBookSeat(character);
            this._interruptCurrentAct(InterruptType.NoSeat);
            m_currentAct = null;
            return m_isReady = false;
        }

        return m_isReady;

    }

    /// <summary>
    /// Clears the ready flag, and fires the start hook and event before Action.start notifies the
    /// part. Always returns true and expects a current action.
    /// </summary>
    public bool startAction()
    {
        m_isReady = false;
        this._onActionStart(m_currentAct);
        this.m_currentAct.start(this.character);
        this._onStart();
        return true;
    }

    public virtual bool checkAttribute(Action act)
    {
        return true;
    }

    /// <summary>
    /// The base allows every cost; a subclass returns false to block readyAction with NoMoney or
    /// NoEnergy, or passiveAction with a plain false.
    /// </summary>
    public virtual bool checkGoldCost(Action act)
    {
        return true;
    }

    public virtual bool checkEnergyCost(Action act)
    {
        return true;
    }
    #endregion

    protected virtual void _onUpdate(float deltaTime)
    {

    }

    protected virtual bool _onPushAction(Action act)
    {
        return true;
    }

    protected virtual void _onCancelNextAction()
    {
        
    }

    protected virtual void _onCancelCurrentAction()
    {
        
    }
    // check current action is useable or not
    protected virtual bool _onReady()
    {
        return m_isReady;
    }

    protected virtual void _onStart()
    {

    }
    protected virtual void _onEnd()
    {

    }

    protected virtual void _onPassiveAction(Action act)
    {

    }

    protected virtual void _onActionStart(Action act)
    {
        if (_onActionStartEvent != null)
        {
            _onActionStartEvent(act);
        }

    }
    protected virtual void _onActionEnded()
    {
        this._onEnd();
        // Example: current and next both on part P gives next true. The current action stops
        // without leaving P, the ended event fires, and readyAction moves the next action in, so
        // it starts and raises the supplement event. With a different part, or no next action, the
        // character leaves and the queued action waits for the subclass.
        bool next = m_nextAct != null && this.m_currentAct.part == m_nextAct.part;
        this.m_currentAct.stop(this.character, !next);

        if (_onActionEndedEvent != null)
        {
            this._onActionEndedEvent(this.m_currentAct);
        }
        this.m_currentAct = null;
        // If readyAction fails here, nothing is left current.
        if (next && this.readyAction())
        {
            this.startAction();
            this._onActionSupplement(m_currentAct);
        }
            
    }

    protected virtual void _onNextActionCanceled(Action act)
    {
        if (_onNextActionCanceledEvent != null)
        {
            // Passes m_nextAct, which cancelNextAction has not yet cleared, so it is the same
            // object as act.
            _onNextActionCanceledEvent(m_nextAct);
        }
    }

    protected virtual void _onActionInterrupted(Action act, InterruptType type)
    {

        if (_onActionInterruptedEvent != null)
        {
            _onActionInterruptedEvent(this.m_currentAct, type);
        }
    }

    protected virtual void _onActionSupplement(Action act)
    {
        if (_onActionSupplementEvent != null)
        {
            _onActionSupplementEvent(m_currentAct);
        }
    }

    public bool locked = false;

    /// <summary>
    /// At most one running action and one queued action at a time.
    /// </summary>
    protected Action m_currentAct;
    protected Action m_nextAct;

    /// <summary>
    /// True between a successful readyAction or passiveAction and startAction.
    /// </summary>
    protected bool m_isReady = false;

    public float reactFrequency = 60.0f;

}
