/*
 * A script action that either plays a start animation (and optionally an end animation) on a
 * moveable subject, or runs a timed sequence of left/right facing changes. The Initialize method
 * that is chosen stores the matching state function in StateFn. FixedUpdate calls StateFn each
 * step until the status is FINISHED. GetStatus and ExecuteLastInstruction tell the two modes apart
 * by comparing StateFn with freshly built delegates. Non-blocking actions notify the director when
 * they finish.
 */
using System;

public class SA_AnimateLogic : UnityEngine.MonoBehaviour, IScriptAction
{
    private ScriptActionStatus _sa_status;

    private bool _non_blocked_action;

    private IScriptActionMoveable _sa_moveable;

    private UnityEngine.Transform _sa_moveable_transform;

    private System.Action StateFn;

    private UnityEngine.Vector3 _last_location;

    private string _instruction;

    private FACING_BEHAVIOR _facing_behavior;

    private string _start_animation;

    private string _end_animation;

    private float _wait_time;

    public ScriptActionStatus GetStatus()
    {
        // Delegate equality compares target and method, so a newly created delegate matches the
        // stored one; before either Initialize runs, StateFn is null and the result is
        // NOT_FINISHED.
        if (this.StateFn == new System.Action(this._STATE_FlipAnimationSA))
        {
            return this._sa_status;
        }
        if (this.StateFn == new System.Action(this._STATE_OneTwoStepAnimation))
        {
            if (this._non_blocked_action)
            {
                return this._sa_status;
            }
            // Blocking one-two-step actions report at once, without waiting for the 0.1s state:
            // LAST_ACTION when an end animation exists, so the caller will invoke
            // ExecuteLastInstruction, otherwise FINISHED.
            return ((!(this._end_animation == null)) ? ScriptActionStatus.LAST_ACTION : ScriptActionStatus.FINISHED);
        }
        return ScriptActionStatus.NOT_FINISHED;
    }

    public void ExecuteLastInstruction()
    {
        if (this.StateFn == new System.Action(this._STATE_OneTwoStepAnimation))
        {
            if (this._end_animation == null)
            {
                return;
            }
            // Only the one-two-step mode with an end animation plays anything here, passing -1 as
            // the speed.
            this._sa_moveable.SA_Animate(this._end_animation, -1f);
        }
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

    public void Initialize_OneTwoStepAnimationSA(bool non_block, IScriptActionMoveable sa_moveable, string start_animation, string end_animation, FACING_BEHAVIOR facing_behavior, float anim_speed)
    {
        this._non_blocked_action = non_block;
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        this._sa_moveable = sa_moveable;
        this._sa_moveable_transform = this._sa_moveable.SA_GetTransform();
        // The start position is kept so that AUTO facing can compare against it once 0.1s has
        // passed.
        this._last_location = this._sa_moveable_transform.position;
        this._wait_time = 0f;
        this._start_animation = start_animation;
        this._end_animation = end_animation;
        // This throws after the fields are assigned but before any facing change or animation.
        if (non_block && this._end_animation != null)
        {
            throw new System.Exception("Non-blocked OneTwoStep animations can only send 1 animation instruction!");
        }
        this._facing_behavior = facing_behavior;
        // AUTO and any other value leave facing unchanged here; AUTO is resolved in the state
        // function from the subject's movement.
        if (this._facing_behavior == FACING_BEHAVIOR.FACE_LEFT)
        {
            this._sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_LEFT);
        }
        else if (this._facing_behavior == FACING_BEHAVIOR.FACE_RIGHT)
        {
            this._sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_RIGHT);
        }
        this._sa_moveable.SA_Animate(start_animation, anim_speed);
        this.StateFn = new System.Action(this._STATE_OneTwoStepAnimation);
    }

    public void Initialize_FlipAnimationSA(bool non_block, IScriptActionMoveable sa_moveable, string flip_instructions)
    {
        this._non_blocked_action = non_block;
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        this._sa_moveable = sa_moveable;
        this._instruction = flip_instructions;
        // Strings of five characters or fewer are a single immediate facing: "left" or "right",
        // while any other short string just finishes. Longer strings are a sequence such as
        // "left=0.5,right=1".
        if (this._instruction.Length <= 5)
        {
            if (this._instruction == "left")
            {
                this._sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_LEFT);
            }
            else if (this._instruction == "right")
            {
                this._sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_RIGHT);
            }
            this._instruction = null;
            this._sa_status = ScriptActionStatus.FINISHED;
            if (this._non_blocked_action)
            {
                PT2.director.AlertNonBlockingActionFinished();
            }
        }
        else
        {
            this._ProcessNextFlipInstruction();
        }
        // StateFn is set even when the action has already finished; FixedUpdate will not call it
        // in that case.
        this.StateFn = new System.Action(this._STATE_FlipAnimationSA);
    }

    private void _STATE_FlipAnimationSA()
    {
        // This counts down the wait set by the previous instruction and processes the next one
        // once it reaches zero.
        this._wait_time -= UnityEngine.Time.deltaTime;
        if (this._wait_time <= 0f)
        {
            this._ProcessNextFlipInstruction();
        }
    }

    private void _ProcessNextFlipInstruction()
    {
        string[] flips = this._instruction.Split(new char[]
        {
            ','
        });
        // An empty head means the sequence is used up. For "left=0.5,right=1": face left and wait
        // 0.5, leaving "right=1"; then face right and wait 1, leaving "" because Join of zero
        // entries is empty; then finish.
        if (flips[0] == string.Empty || flips[0] == null)
        {
            this._instruction = null;
            this._sa_status = ScriptActionStatus.FINISHED;
            if (this._non_blocked_action)
            {
                PT2.director.AlertNonBlockingActionFinished();
            }
        }
        else
        {
            string[] facing_and_time = flips[0].Split(new char[]
            {
                '='
            });
            // Any facing word other than "left" faces right; an entry without '=' throws on the
            // index below.
            if (facing_and_time[0] == "left")
            {
                this._sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_LEFT);
            }
            else
            {
                this._sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_RIGHT);
            }
            this._wait_time = float.Parse(facing_and_time[1], System.Globalization.CultureInfo.InvariantCulture);
            // The remaining entries are rejoined so that the next call parses them the same way.
            this._instruction = string.Join(",", flips, 1, flips.Length - 1);
        }
    }

    private void _STATE_OneTwoStepAnimation()
    {
        this._wait_time += UnityEngine.Time.deltaTime;
        // The action waits 0.1s so the subject has time to move before its position is compared
        // for AUTO facing.
        if (this._wait_time < 0.1f)
        {
            return;
        }
        this._sa_status = ScriptActionStatus.FINISHED;
        if (this._non_blocked_action)
        {
            PT2.director.AlertNonBlockingActionFinished();
        }
        if (this._facing_behavior == FACING_BEHAVIOR.AUTO)
        {
            // If x is unchanged, facing stays as it was.
            if (this._sa_moveable_transform.position.x > this._last_location.x)
            {
                this._sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_RIGHT);
            }
            else if (this._sa_moveable_transform.position.x < this._last_location.x)
            {
                this._sa_moveable.SA_SetFacing(FACING_BEHAVIOR.FACE_LEFT);
            }
        }
    }

    private void FixedUpdate()
    {
        // One of the Initialize methods must have set StateFn before this runs with an unfinished
        // status.
        if (this._sa_status == ScriptActionStatus.FINISHED)
        {
            return;
        }
        this.StateFn();
    }
}
