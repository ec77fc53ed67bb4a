/*
 * A script action that moves a subject under director control in one of three modes. It can walk
 * the subject linearly in x over a time, jump it one or more times along an arc, or let it fall
 * under gravity until it is on the ground. Each Initialize method takes control with
 * SA_SubmitToDirectorControl(true), records the start state and sets StateFn. FixedUpdate adds the
 * step time to _wait_time and calls StateFn. On finishing, the action releases control and sets
 * the subject's speed, broadcasts to pending blocking actions when synced with an animate action,
 * and alerts the director if it is non-blocking.
 */
using System;

public class SA_MoveNpcLogic : UnityEngine.MonoBehaviour, IScriptAction
{
    private ScriptActionStatus _sa_status;

    private bool _non_blocked_action;

    private IScriptActionMoveable _sa_moveable;

    private UnityEngine.Transform _sa_moveable_transform;

    private System.Action StateFn;

    private UnityEngine.Vector3 _velocity;

    private UnityEngine.Vector2 _starting_position;

    private UnityEngine.Vector2 _ending_position;

    private bool _sync_with_animate;

    private int _num_jumps;

    private float _wait_time;

    private float _time_to_take;

    /// <summary>
    /// In ground mode this holds gravity; in jump mode it holds the previous step's y velocity,
    /// which is handed to SA_SetSpeed when the jump ends.
    /// </summary>
    private float _misc_float_1;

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
        return this._sa_moveable;
    }

    public void Initialize_SimpleWalk(bool non_block, IScriptActionMoveable sa_moveable, float destination_x, float move_x_speed, float time_to_take, bool sync_with_sa_animate)
    {
        this._wait_time = 0f;
        this._sync_with_animate = sync_with_sa_animate;
        this._non_blocked_action = non_block;
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        this._sa_moveable = sa_moveable;
        this._sa_moveable_transform = this._sa_moveable.SA_GetTransform();
        this._sa_moveable.SA_SubmitToDirectorControl(true);
        this._ending_position.x = destination_x;
        this._starting_position.x = this._sa_moveable_transform.position.x;
        // A negative time_to_take means the duration is derived from speed: e.g. start x 2,
        // destination 8, speed 3 gives 6/3 = 2 seconds.
        if (time_to_take >= 0f)
        {
            this._time_to_take = time_to_take;
        }
        else
        {
            float distance_x = UnityEngine.Mathf.Abs(this._ending_position.x - this._starting_position.x);
            this._time_to_take = distance_x / move_x_speed;
        }
        // The y velocity stays -6 for the whole walk, so each step also moves the subject down by
        // 6 times the step time; y has no target.
        this._velocity.y = -6f;
        this.StateFn = new System.Action(this._STATE_SimpleWalk);
    }

    public void Initialize_JumpNpc(bool non_block, IScriptActionMoveable sa_moveable, float destination_x, float apex_of_jump_y, float relative_rise_in_y, float move_x_speed, float time_to_take, int num_jumps, bool sync_with_sa_animate)
    {
        this._wait_time = 0f;
        this._sync_with_animate = sync_with_sa_animate;
        this._non_blocked_action = non_block;
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        this._sa_moveable = sa_moveable;
        this._sa_moveable_transform = this._sa_moveable.SA_GetTransform();
        this._sa_moveable.SA_SubmitToDirectorControl(true);
        this._starting_position = this._sa_moveable_transform.position;
        this._ending_position.x = destination_x;
        // A nonzero relative rise puts the apex relative to the start; otherwise apex_of_jump_y is
        // converted to world space as 127 - y. _ending_position.y is the apex, and the arc lands
        // back at the start y.
        if (relative_rise_in_y != 0f)
        {
            this._ending_position.y = this._starting_position.y + relative_rise_in_y;
        }
        else
        {
            this._ending_position.y = 127.5f - apex_of_jump_y - 0.5f;
        }
        if (time_to_take >= 0f)
        {
            this._time_to_take = time_to_take;
        }
        else
        {
            float distance_x = UnityEngine.Mathf.Abs(this._ending_position.x - this._starting_position.x);
            this._time_to_take = distance_x / move_x_speed;
        }
        this._num_jumps = num_jumps;
        DebugTexter.Inform("JUMP NPC # jumps = " + num_jumps, "ffffff", false, false, -1f, 0);
        this.StateFn = new System.Action(this._STATE_JumpNpc);
    }

    public void Initialize_GroundNpc(bool non_block, IScriptActionMoveable sa_moveable, float gravity, float terminal_vy, bool sync_with_sa_animate)
    {
        this._wait_time = 0f;
        this._non_blocked_action = non_block;
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        this._sync_with_animate = sync_with_sa_animate;
        this._sa_moveable = sa_moveable;
        this._sa_moveable_transform = this._sa_moveable.SA_GetTransform();
        this._sa_moveable.SA_SubmitToDirectorControl(true);
        // The current velocity is kept, but any upward component is cleared so the fall starts
        // from rest or downward.
        this._velocity = this._sa_moveable.SA_GetSpeed();
        if (this._velocity.y > 0f)
        {
            this._velocity.y = 0f;
        }
        this._misc_float_1 = gravity;
        this.StateFn = new System.Action(this._STATE_GroundNpc);
    }

    private void _STATE_GroundNpc()
    {
        this._velocity.y = this._velocity.y + this._misc_float_1 * UnityEngine.Time.deltaTime;
        // Horizontal speed halves every step, so drift dies out quickly: 4, 2, 1, and so on.
        this._velocity.x = this._velocity.x * 0.5f;
        this._sa_moveable.SA_Move(this._velocity * UnityEngine.Time.deltaTime);
        if (this._sa_moveable.SA_Query(ScriptActionQuery.IS_ON_GROUND))
        {
            this._sa_status = ScriptActionStatus.FINISHED;
            if (this._sync_with_animate)
            {
                // Syncing lets pending blocking actions on this subject know the move has ended.
                PT2.director.BroadcastToPendingBlockingActions(this._sa_moveable);
            }
            this._sa_moveable.SA_SubmitToDirectorControl(false);
            this._sa_moveable.SA_SetSpeed(true, true, 0f, 0f);
            if (this._non_blocked_action)
            {
                PT2.director.AlertNonBlockingActionFinished();
            }
        }
    }

    private void _STATE_JumpNpc()
    {
        // x eases in and out across the whole jump. y eases out up to the apex in the first half,
        // then eases in back down to the start y; e.g. t 0.25 becomes 0.5 of the rise and t 0.75
        // becomes 0.5 of the fall.
        float t = this._wait_time / this._time_to_take;
        float goal_x = UnityEngine.Mathf.Lerp(this._starting_position.x, this._ending_position.x, GL.EQ_EaseInOutQuad(t, 0f, 1f, 1f));
        float step_x = goal_x - this._sa_moveable_transform.position.x;
        // The velocity is the gap to the goal divided by the step time, and SA_Move multiplies it
        // back, so each step covers exactly the gap while the velocity is kept for the handoff.
        this._velocity.x = step_x / UnityEngine.Time.deltaTime;
        float goal_y;
        if (t <= 0.5f)
        {
            t *= 2f;
            goal_y = UnityEngine.Mathf.Lerp(this._starting_position.y, this._ending_position.y, GL.EQ_EaseOutQuad(t, 0f, 1f, 1f));
        }
        else
        {
            t = (t - 0.5f) * 2f;
            goal_y = UnityEngine.Mathf.Lerp(this._ending_position.y, this._starting_position.y, GL.EQ_EaseInQuad(t, 0f, 1f, 1f));
        }
        float step_y = goal_y - this._sa_moveable_transform.position.y;
        this._velocity.y = step_y / UnityEngine.Time.deltaTime;
        this._sa_moveable.SA_Move(this._velocity * UnityEngine.Time.deltaTime);
        if (this._wait_time >= this._time_to_take)
        {
            // Each repeat resets only the timer and reuses the same start and end positions.
            this._num_jumps--;
            if (this._num_jumps > 0)
            {
                this._wait_time = 0f;
                return;
            }
            this._sa_status = ScriptActionStatus.FINISHED;
            if (this._sync_with_animate)
            {
                PT2.director.BroadcastToPendingBlockingActions(this._sa_moveable);
            }
            this._sa_moveable.SA_SubmitToDirectorControl(false);
            // _misc_float_1 still holds the previous step's y velocity here, because it is only
            // updated below.
            this._sa_moveable.SA_SetSpeed(false, true, 0f, this._misc_float_1);
            if (this._non_blocked_action)
            {
                PT2.director.AlertNonBlockingActionFinished();
            }
        }
        // This runs on every step, including the one that finishes the jump.
        this._misc_float_1 = this._velocity.y;
    }

    private void _STATE_SimpleWalk()
    {
        float t = this._wait_time / this._time_to_take;
        // Mathf.Lerp clamps t to [0,1], so overshooting the duration still targets the destination
        // exactly.
        float goal_x = UnityEngine.Mathf.Lerp(this._starting_position.x, this._ending_position.x, t);
        float step_x = goal_x - this._sa_moveable_transform.position.x;
        this._velocity.x = step_x / UnityEngine.Time.deltaTime;
        this._sa_moveable.SA_Move(this._velocity * UnityEngine.Time.deltaTime);
        if (this._wait_time >= this._time_to_take)
        {
            this._sa_status = ScriptActionStatus.FINISHED;
            if (this._sync_with_animate)
            {
                PT2.director.BroadcastToPendingBlockingActions(this._sa_moveable);
            }
            this._sa_moveable.SA_SetSpeed(true, false, 0f, 0f);
            this._sa_moveable.SA_SubmitToDirectorControl(false);
            // Once control is released, x is snapped exactly to the destination.
            this._sa_moveable_transform.position = new UnityEngine.Vector3(this._ending_position.x, this._sa_moveable_transform.position.y, this._sa_moveable_transform.position.z);
            if (this._non_blocked_action)
            {
                PT2.director.AlertNonBlockingActionFinished();
            }
        }
    }

    private void FixedUpdate()
    {
        // The timer is advanced before the state runs, so the first step already uses t = dt /
        // duration.
        this._wait_time += UnityEngine.Time.deltaTime;
        if (this._sa_status == ScriptActionStatus.FINISHED)
        {
            return;
        }
        this.StateFn();
    }
}
