/*
 * A script action that waits a given number of seconds and then finishes. Update runs StateFn,
 * which counts the timer down. When the timer runs out, it marks the action FINISHED, clears
 * StateFn and alerts the director for non-blocking actions.
 */
using System;

public class SA_SystemLogic : UnityEngine.MonoBehaviour, IScriptAction
{
    private ScriptActionStatus _sa_status;

    private bool _non_blocked_action;

    private System.Action StateFn;

    private float _wait_timer;

    public void InitializeWaitTimer(bool non_block, float time_to_wait)
    {
        this.StateFn = new System.Action(this._WaitTimerFn);
        this._non_blocked_action = non_block;
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        // A zero or negative wait finishes on the first Update.
        this._wait_timer = time_to_wait;
    }

    public ScriptActionStatus GetStatus()
    {
        return this._sa_status;
    }

    public void ExecuteLastInstruction()
    {
    }

    public void RecycleMe()
    {
        ObjectPoolExtensions.Recycle(base.gameObject);
    }

    public UnityEngine.GameObject Get_SA_GameObject()
    {
        return base.gameObject;
    }

    public IScriptActionMoveable Get_SA_Subject()
    {
        return null;
    }

    private void Update()
    {
        if (this.StateFn != null)
        {
            this.StateFn();
        }
    }

    private void _WaitTimerFn()
    {
        this._wait_timer -= UnityEngine.Time.deltaTime;
        if (this._wait_timer <= 0f)
        {
            this._sa_status = ScriptActionStatus.FINISHED;
            // Clearing StateFn stops Update from calling the countdown again, so the director is
            // alerted only once.
            this.StateFn = null;
            if (this._non_blocked_action)
            {
                PT2.director.AlertNonBlockingActionFinished();
            }
        }
    }
}
