/*
 * Drives a scripted, non-attacking cohort character in a boss encounter; only the "baine" setup is
 * handled. Initialize sizes the colliders, records the home x position and enters IDLE.
 * FixedUpdate advances a per-state timer, runs the current StateFn, then applies gravity and moves
 * through Mover2. Transitions come from three sources: InformStringEvent (scripted messages, most
 * of them ignored unless idle), ReceiveAttackResult (hits lead to the HURT, RETREAT,
 * IDLE_B4_RETURN, RETURN, IDLE chain) and the state functions themselves. Dialogue is queued
 * through PT2.GIS_ProcessInstructions as line indices offset from csv_line_start.
 */
using UnityEngine;
using System;

public class P1CohortLogic : MonoBehaviour, IOwnHurtbox, IScriptActionMoveable, IMessageInterface
{
    BoxCollider2D _platbox;
    Hurtbox _hurtbox;

    enum BAINE_STATE
    {
        IDLE,
        HURT,
        RETREAT,
        IDLE_B4_RETURN,
        RETURN,
        TOSS_FOOD,
        TOSS_AXE,
        ESCAPE_1,
        ESCAPE_2
    }
    Action StateFn;

    Mover2 _mover2;
    Animator _anim;
    SpriteRenderer _sprite;
    Transform _transform;
    Vector3 _velocity;
    float _gravity = -38f;
    float _terminal_vy = -15f;

    /// <summary>
    /// Seconds since the current state was entered; _GoToState resets it to zero.
    /// </summary>
    float _wait_time;
    int _misc_counter;
    /// <summary>
    /// In RETURN, holds the last measured distance to _original_x_position so an overshoot can be
    /// detected.
    /// </summary>
    float _misc_float;
    int csv_line_start;
    float _original_x_position;
    bool _threw_food_already;
    int msg_offset; // for message strings that have 3 variations

    private void Awake()
    {
        tag = GL.tag_enemy_ghost;
        _velocity = Vector3.zero;
        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();
        _platbox = GetComponent<BoxCollider2D>();
        _hurtbox = GetComponentInChildren<Hurtbox>();

        // Routes sprite animation events back to this object.
        GetComponentInChildren<SpriteEventScript>().client = this;
    }

    public void Initialize(string cohort_name, bool face_right)
    {
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;

        // Any other name leaves StateFn null, so FixedUpdate still applies gravity and movement
        // but runs no state logic.
        switch (cohort_name)
        {
            case "baine":
                {
                    csv_line_start = DB.GetLine("BIRDS_LINES"); // also used for drake scripts
                    _original_x_position = _transform.position.x;

                    _platbox.size = new Vector2(1f, 2f);
                    _platbox.offset = new Vector2(0f, 0.065f);

                    _hurtbox.SetColliderSize(new Vector2(1.125f, 2f), new Vector2(0f, 0.065f));
                    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
                    _hurtbox.immune_tag = "baine_axe";

                    _GoToState(BAINE_STATE.IDLE);
                }
                break;
        }

    }

    /// <summary>
    /// Clears the timer and scratch values first, so each state's thresholds count from its own
    /// entry.
    /// </summary>
    void _GoToState(BAINE_STATE new_state)
    {
        _wait_time = 0f;
        _misc_counter = 0;
        _misc_float = 0f;
        switch (new_state)
        {
            case BAINE_STATE.IDLE:
                _velocity.x = 0f;
                _transform.localScale = GL.flipped_x;
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
                break;
            case BAINE_STATE.HURT:
                _velocity.x = 0f;
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear);
                PT2.sound_g.PlayUncommonSfx("p1_bandit_hurt", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
                _anim.SetInteger(GL.anim, 2);
                // Open dialogue is closed before the hurt line is queued.
                PT2.director.CloseAllDialoguers();
                // Random.Range with int arguments excludes the maximum, so this picks offset 12,
                // 13 or 14. Every three-variant line group works this way.
                int line1 = csv_line_start + 12 + UnityEngine.Random.Range(0, 3);
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + line1, Vector3.zero);
                StateFn = _STATE_Hurt;
                break;
            case BAINE_STATE.RETREAT:
                _transform.localScale = Vector3.one;
                _velocity.x = 5f;
                _anim.SetInteger(GL.anim, 3);
                StateFn = _STATE_Retreat;
                break;
            case BAINE_STATE.TOSS_FOOD:
                int line2 = csv_line_start + 9 + UnityEngine.Random.Range(0, 3);
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + line2, Vector3.zero);
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_TossFood;
                break;
            case BAINE_STATE.TOSS_AXE:
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_TossAxe;
                break;
            case BAINE_STATE.IDLE_B4_RETURN:
                _velocity.x = 0f;
                _anim.SetInteger(GL.anim, 0);
                _transform.localScale = GL.flipped_x;
                StateFn = _STATE_IdleBeforeReturn;
                break;
            case BAINE_STATE.RETURN:
                _anim.SetInteger(GL.anim, 3);
                // Seeds the overshoot check with the starting distance.
                _misc_float = Mathf.Abs(_original_x_position - _transform.position.x);
                StateFn = _STATE_Return;
                break;
            case BAINE_STATE.ESCAPE_1:
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Escape1;
                break;
            case BAINE_STATE.ESCAPE_2:
                _transform.localScale = Vector3.one;
                _velocity.x = 5f;
                _anim.SetInteger(GL.anim, 3);
                StateFn = _STATE_Escape2;
                break;
        }

    }

    void _STATE_Idle()
    {

    }
    void _STATE_Hurt()
    {
        // The full hit chain: 0.5 s here, then 1 s retreating right at 5 units/s, then 1.5 s
        // facing left, then walking home.
        if (_wait_time > 0.5f) // a beat after the dialogue
        {
            _GoToState(BAINE_STATE.RETREAT);
        }
    }
    void _STATE_Retreat()
    {
        if (_wait_time > 1f)
        {
            _GoToState(BAINE_STATE.IDLE_B4_RETURN);
        }
    }
    void _STATE_IdleBeforeReturn()
    {
        if (_wait_time > 1.5f)
        {
            _GoToState(BAINE_STATE.RETURN);
        }
    }
    /// <summary>
    /// Walks toward the home x at 3 units/s and stops once the distance grows between ticks.
    /// Example: home 50, current 51.5, so it heads left. The distance shrinks each tick until a
    /// step carries it past 50. The next reading is larger than _misc_float, so it goes to IDLE.
    /// The stop point can land up to one step past home.
    /// </summary>
    void _STATE_Return()
    {
        bool should_go_right = _original_x_position > _transform.position.x;
        if (should_go_right)
        {
            _velocity.x = 3f;
            _transform.localScale = Vector3.one;
        }
        else
        {
            _velocity.x = -3f;
            _transform.localScale = GL.flipped_x;
        }
        float dist = Mathf.Abs(_original_x_position - _transform.position.x);
        if (dist > _misc_float)
        {
            _GoToState(BAINE_STATE.IDLE);
        }
        else
        {
            _misc_float = dist; // once x distance reads a larger number, it's gone too far
        }
    }

    void _STATE_TossFood()
    {
        if (_wait_time > 2f)
        {
            _ThrowFood();
            _GoToState(BAINE_STATE.IDLE);
        }
    }

    /// <summary>
    /// Counts FixedUpdate ticks rather than seconds. It throws at ticks 100, 150 and 200, then
    /// returns to idle at 220.
    /// </summary>
    void _STATE_TossAxe()
    {
        _misc_counter++;
        if (_misc_counter == 100)
        {
            _ThrowAxe();
        }
        if (_misc_counter == 150)
        {
            _ThrowAxe();
        }
        if (_misc_counter == 200)
        {
            _ThrowAxe();
        }
        if (_misc_counter >= 220)
        {
            _GoToState(BAINE_STATE.IDLE);
        }
    }

    void _ThrowAxe()
    {
        ProjectileLogic p = PT2.item_gen.SummonProjectile(_transform.position);
        p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BANDIT_AXE);

        PT2.sound_g.PlayUncommonSfx("p1_bandit_throw", _transform.position, 1f, 0.4f, 1f);
        PT2.sound_g.PlayUncommonSfx("p1_axe_throw", _transform.position, 1f, 0.4f, 1.1f);

        // Passed both to the arc calculation and to the projectile, so the throw follows the
        // computed arc.
        float axe_gravity = -15f;
        Vector2 xy_velocity = GL.M_CalculateProjectileArcVelocity(_transform.position, PT2.gale_script.GetTransform().position, 8f, axe_gravity);
        // The angle argument and the final flag both depend on whether the axe travels right.
        p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, xy_velocity, xy_velocity.x > 0f ? 70f : 110f, 0f, axe_gravity, xy_velocity.x > 0f);
        // "baine_axe" is the same tag Initialize sets as the hurtbox's immune_tag.
        p.OuterMod_TeamOrientation(Hitbox.TEAM_ORIENTATION.NEUTRAL).OuterMod_ImmuneTag("baine_axe").OuterMod_AttackEffect(Hitbox.ATK_EFFECT.BOSS_MOVE, true);

        // A small upward hop. Gravity brings it back down, in about 5/38 s to reach the peak.
        _velocity.y = 5f;
    }

    void _STATE_Escape1()
    {
        if (_wait_time > 3f)
        {
            _GoToState(BAINE_STATE.ESCAPE_2);
        }
    }
    void _STATE_Escape2()
    {
        
    }

    /*
     * 
     * MESSAGE INTERFACE IMPLEMENTATION (SCRIPT ACTIONS)
     * 
     */
    public void SA_Move(Vector3 displacement)
    {
        _mover2.Move(displacement);
    }
    public void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy)
    {
        if (change_x) _velocity.x = vx;
        if (change_y) _velocity.y = vy;
    }
    public void SA_SubmitToDirectorControl(bool submitting)
    {

    }
    public bool SA_Query(ScriptActionQuery query)
    {
        switch (query)
        {
            case ScriptActionQuery.IS_ON_GROUND: return _mover2.collision_info.below;
            default: return false;
        }
    }
    public Transform SA_GetTransform()
    {
        return _transform;
    }
    public Vector3 SA_GetSpeed()
    {
        return _velocity;
    }
    public void SA_Animate(string anim_string, float anim_speed)
    {
        if (anim_speed >= 0f)
        {
            _anim.speed = anim_speed;
        }

        // Unknown names leave the animation unchanged. The HURT state uses value 2, which has no
        // name here.
        if (anim_string == "idle") _anim.SetInteger(GL.anim, 0);
        else if (anim_string == "walk") _anim.SetInteger(GL.anim, 3);
        else if (anim_string == "flute") _anim.SetInteger(GL.anim, 1);
    }
    public void SA_SetFacing(FACING_BEHAVIOR facing)
    {
        // Any value other than FACE_RIGHT faces left.
        if (facing == FACING_BEHAVIOR.FACE_RIGHT) _transform.localScale = Vector3.one;
        else _transform.localScale = GL.flipped_x;
    }

    // GIS to BOSS (BIRD) logic
    public void InformStringEvent(string message)
    {
        // Rerolled on every message, so each line group picks one of its three variants
        // independently.
        msg_offset = UnityEngine.Random.Range(0, 3);
        switch (message)
        {
            // Skips straight to walking home, from whatever state is current.
            case "quick_start": _GoToState(BAINE_STATE.RETURN); break;

            case "do_quake":
                if (StateFn == _STATE_Idle) PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 3 + msg_offset), Vector3.zero);
                break;
            case "do_lava_breath":
                if (StateFn == _STATE_Idle) PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 6 + msg_offset), Vector3.zero);
                break;
            case "do_rolls":
                if (StateFn == _STATE_Idle) PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + msg_offset), Vector3.zero);
                break;
            case "food_stolen":
                int line1 = csv_line_start + 15 + UnityEngine.Random.Range(0, 3);
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + line1, Vector3.zero);
                break;
            case "you_hit_me":
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 24 + msg_offset), Vector3.zero);
                break;
            case "request_food":
                // Only one toss is allowed until "food_reset" clears the flag that _ThrowFood
                // sets.
                if (!_threw_food_already && StateFn == _STATE_Idle)
                {
                    _GoToState(BAINE_STATE.TOSS_FOOD);
                }
                break;
            case "drake_is_dizzy":
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 18 + msg_offset), Vector3.zero);
                break;
            case "food_reset":
                _threw_food_already = false;
                break;
            case "throw_axe":
                if (StateFn == _STATE_Idle)
                {
                    PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 21 + msg_offset), Vector3.zero);
                    _GoToState(BAINE_STATE.TOSS_AXE);
                }
                break;
            case "defeat":
                // The defeat line has a single variant. ESCAPE_1 waits 3 s, then ESCAPE_2 runs
                // right at 5 units/s.
                PT2.GIS_ProcessInstructions("cutscene,take_control$false,line$" + (csv_line_start + 27), Vector3.zero);
                _GoToState(BAINE_STATE.ESCAPE_1);
                break;
        }
    }
    public void InformEvent(int event_id)
    {

    }

    /// <summary>
    /// Returns false on both paths. Hits are ignored entirely while the director is running a
    /// dialogue.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (PT2.director.is_directing) return false; // can't get bashed out of dialogues

        // display damage number
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
        // Only the vertical knockback is used; HURT zeroes horizontal speed.
        _velocity.y = attack_result.knock_back.y;

        _GoToState(BAINE_STATE.HURT);
        return false;
    }

    void _ThrowFood()
    {
        float edge_left = 42f;
        float edge_right = 71f;
        // Maps the gale's x from the span 42 to 71 onto 0 to 1, then the next line reverses it.
        // Example: gale at x 49.25 gives (49.25 - 42) / 29 = 0.25, which becomes 0.75.
        float position = (PT2.gale_script.GetTransform().position.x - edge_left) / (edge_right - edge_left);
        position = 1f - position; // final "percentage" of how far towards the left of the gale is staring (fixed reversed number line)

        float random_position = UnityEngine.Random.value;
        // Rerolls at most twice when the random point falls within 0.25 of the gale's point. The
        // third value is kept even if it is still close.
        if (Mathf.Abs(position - random_position) < 0.25f) random_position = UnityEngine.Random.value;
        if (Mathf.Abs(position - random_position) < 0.25f) random_position = UnityEngine.Random.value;

        // Maps the random value 0 to 1 onto a horizontal velocity from -2 to -30. Example: 0.5
        // gives -2 - 28 * 0.5 = -16.
        float velocity_multiplier = -2f - (12f + 16f) * random_position;
        // The invariant culture keeps the decimal separator a period, so the instruction string
        // reads the same under any locale.
        PT2.GIS_ProcessInstructions("SPAWN_loot,45,loot_GIS_PACK$1,pos$name(baine),velocity$vec3(" + velocity_multiplier.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/12/0)", Vector3.zero);

        _velocity.y = 5f;
        _threw_food_already = true;
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer and the physics
        // advance once per physics tick.
        _wait_time += Time.deltaTime;
        // The state runs before gravity and movement, so velocities it sets take effect in the
        // same tick.
        if (StateFn != null) StateFn(); // do state

        _velocity.y += _gravity * Time.deltaTime;
        // Caps falling speed at 15 units/s.
        if (_velocity.y < _terminal_vy)
        {
            _velocity.y = _terminal_vy;
        }

        _mover2.Move(_velocity * Time.deltaTime);
        // Vertical speed is cleared on floor or ceiling contact, so gravity does not build up
        // while standing.
        if (_mover2.collision_info.above || _mover2.collision_info.below) _velocity.y = 0f;
    }
}
