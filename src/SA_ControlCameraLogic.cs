/*
 * A script action that drives the camera. It either tweens the camera to a point over a set time,
 * or switches the camera to follow an NPC and finishes after a short delay. FixedUpdate advances
 * the shared _wait_time and then runs the state function chosen by the Initialize method until the
 * status is FINISHED.
 */
using System;

public class SA_ControlCameraLogic : UnityEngine.MonoBehaviour, IScriptAction
{
    private ScriptActionStatus _sa_status;

    private UnityEngine.Vector3 _start_pos;

    private UnityEngine.Vector3 _end_pos;

    private float _wait_time;

    private float _time_to_take;

    private int _tween_type;

    private bool _non_blocked_action;

    private System.Action StateFn;

    public void Initialize_MoveToPoint(float x_destination, float y_destination, float time_to_take, int tween_type = 1, bool non_blocking_action = false)
    {
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        this._start_pos = PT2.camera_control._transform.position;
        // The y value is converted to world space as 127.5 - y - 0.5, i.e. 127 - y; e.g. y 10
        // gives 117. The camera keeps its current z.
        this._end_pos = new UnityEngine.Vector3(x_destination, 127.5f - y_destination - 0.5f, this._start_pos.z);
        this._time_to_take = time_to_take;
        this._wait_time = 0f;
        this._tween_type = tween_type;
        this._non_blocked_action = non_blocking_action;
        this.StateFn = new System.Action(this._STATE_FocusPoint);
        // FOCUS_POINT is given no target, so the camera position comes from this action's lerp.
        PT2.camera_control.ChangeCameraBehavior(CameraLogic.CAMERA_BEHAVIOR.FOCUS_POINT, null);
    }

    public void Initialize_FollowNpc(UnityEngine.Transform npc_to_follow, bool non_blocking_action = false)
    {
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        this._non_blocked_action = non_blocking_action;
        this._wait_time = 0f;
        this.StateFn = new System.Action(this._STATE_WaitThenFinished);
        PT2.camera_control.ChangeCameraBehavior(CameraLogic.CAMERA_BEHAVIOR.FOLLOW_NPC, npc_to_follow);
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

    private void _STATE_FocusPoint()
    {
        if (this._wait_time >= this._time_to_take)
        {
            this._sa_status = ScriptActionStatus.FINISHED;
            if (this._non_blocked_action)
            {
                PT2.director.AlertNonBlockingActionFinished();
            }
            // Tween type 3 is left at its last lerped position instead of being snapped to the
            // destination.
            if (this._tween_type != 3)
            {
                PT2.camera_control._transform.position = this._end_pos;
            }
        }
        else
        {
            float t;
            // Type 1 is ease-out quad, 2 is ease-in-out circ, 3 is the sine back-and-forth curve,
            // and any other value is linear time/duration.
            if (this._tween_type == 1)
            {
                t = GL.EQ_EaseOutQuad(this._wait_time, 0f, 1f, this._time_to_take);
            }
            else if (this._tween_type == 2)
            {
                t = GL.EQ_EaseInOutCirc(this._wait_time, 0f, 1f, this._time_to_take);
            }
            else if (this._tween_type == 3)
            {
                t = GL.EQ_SineBackAndForth(this._wait_time, this._time_to_take);
            }
            else
            {
                t = this._wait_time / this._time_to_take;
            }
            PT2.camera_control._transform.position = UnityEngine.Vector3.Lerp(this._start_pos, this._end_pos, t);
        }
    }

    private void _STATE_WaitThenFinished()
    {
        // The follow switch already happened in Initialize_FollowNpc; this only waits just over
        // 0.1s before reporting FINISHED.
        if (this._wait_time > 0.1f)
        {
            this._sa_status = ScriptActionStatus.FINISHED;
            if (this._non_blocked_action)
            {
                PT2.director.AlertNonBlockingActionFinished();
            }
        }
    }

    private void FixedUpdate()
    {
        // The timer is advanced before the state runs, so the first state call already sees one
        // step of elapsed time.
        this._wait_time += UnityEngine.Time.deltaTime;
        if (this._sa_status == ScriptActionStatus.FINISHED)
        {
            return;
        }
        if (this.StateFn != null)
        {
            this.StateFn();
        }
    }
}
