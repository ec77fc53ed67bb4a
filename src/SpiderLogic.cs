/*
 * Runs a crawling spider enemy as a state machine. FixedUpdate advances _wait_time and calls
 * whatever method StateFn holds, and _GoToState is the one switch that picks the next state by
 * number while resetting timers, animation speed, tint and the crawl loop. The spider idles near a
 * home point and turns toward the player from PT2.gale_script when close. It then charges inside
 * the AI zone and bites through an animation event, and it walks back home after idling too long
 * away from it. Initialize must run after Awake, because it uses the cached sprite and transform,
 * and it claims the looping audio object that is released on death.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class SpiderLogic : MonoBehaviour, IOwnHurtbox, IGaleJumpable, IMessageInterface
{
    private Transform _transform;
    private CircleCollider2D _cc;
    private Rigidbody2D _rb;
    /// <summary>
    /// Current state method, called once per FixedUpdate; only Awake, Initialize and _GoToState
    /// assign it.
    /// </summary>
    private Action StateFn;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private LoopingAudioLogic _my_looping_audio;
    /// <summary>
    /// Spawn position from Initialize, or 10.5 units below it for the tutorial variant.
    /// </summary>
    private Vector3 _home_position;
    private Hurtbox _my_hurtbox;

    /// <summary>
    /// Seconds since the last state change or poll; each state compares it to its own threshold,
    /// and polling states reset it to 0 to repeat at fixed intervals.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Counts one-second idle polls made while the player is out of range.
    /// </summary>
    private float _state_counter;

    /// <summary>
    /// Makes FaceTarget and ApproachTarget aim at _home_position instead of the player; only states
    /// 5 and 6 set it, and every other transition clears it.
    /// </summary>
    private bool _going_home;

    private int hp;
    private int max_hp;

    private string _object_code;
    private string _defeated_GIS;

    private void Awake()
    {
        tag = GL.tag_enemy_wall;
        _transform = transform;
        _cc = GetComponent<CircleCollider2D>();
        _rb = GetComponent<Rigidbody2D>();
        _anim = GetComponentInChildren<Animator>();
        // Registers this object as the sprite's SpriteEventScript client; InformEvent handles
        // event 1 (spawn the bite hitbox) and event 0 (return to idle).
        _anim.GetComponent<SpriteEventScript>().client = this;
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _my_hurtbox = GetComponentInChildren<Hurtbox>();

        StateFn = _STATE_Idle;
    }

    public void Initialize(string object_code, string defeated_GIS, string special_instructions = null)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;

        _sprite.color = Color.white;

        // A random start between 0 and 1 staggers the first idle poll, so spiders spawned together
        // don't act in lockstep.
        _wait_time = UnityEngine.Random.value;
        max_hp = hp = 5;
        _home_position = _transform.position;
        _transform.eulerAngles = new Vector3(0f, 0f, 270f);

        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        // The crawl loop is set up here but plays only in state 3, and _GoToState stops it on
        // every transition.
        _my_looping_audio.SetUp(false, 0, "spider_crawling", true, 1f, 0.95f, 1f, 40f, true);

        // In the tutorial the home point is 10.5 units below, and the spider waits in
        // _STATE_Tutorial1 until the player comes near, then crawls down to that point.
        if (special_instructions == "tutorial_go_down")
        {
            _home_position = new Vector3(_transform.position.x, (_transform.position.y - 10.5f), 0f);
            StateFn = _STATE_Tutorial1;
        }
        else
        {
            StateFn = _STATE_Idle;
        }
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so _wait_time counts
        // simulated seconds.
        _wait_time += Time.deltaTime;

        if (StateFn != null) { StateFn.Invoke(); }
    }

    private void _State_Stunned() /* CAN BE INTERRUPTED */
    {
        if (_wait_time > 2.5f)
        {
            _GoToState(0);
        }
    }

    private void _STATE_Tutorial1()
    {
        if (_wait_time > 0.2f)
        {
            _wait_time = 0f;

            // Only horizontal distance counts, so a player directly above or below triggers this
            // at any height.
            if (Mathf.Abs(PT2.gale_script.GetTransform().position.x - _transform.position.x) < 10f)
            {
                _GoToState(5);
                // Overrides the 0.75 speed that state 5 sets, so the tutorial turn plays at full
                // speed.
                _anim.speed = 1f;
            }
        }
    }

    private void _STATE_Idle()
    {
        if (_wait_time > 1f)
        {
            // About one poll in ten replays animation 1 from its first frame without changing
            // state.
            if (UnityEngine.Random.value < 0.1f)
            {
                _anim.ForceStateNormalizedTime(0f);
                _anim.SetInteger(GL.anim, 1);
            }

            _wait_time = 0f;

            if (Vector2.Distance(_transform.position, PT2.gale_script.GetTransform().position) < 10f)
            {
                _GoToState(1);
            }
            else
            {
                // After six polls without the player (counter 6 > 5), a spider more than 2 units
                // from home heads home; otherwise the count restarts.
                ++_state_counter;

                if (_state_counter > 5f)
                {
                    if (Vector2.Distance(_home_position, _transform.position) > 2f)
                    {
                        _GoToState(5);
                    }
                    else { _state_counter = 0f; }
                }
            }
        }
    }

    /// <summary>
    /// Resets shared state first, so each case sets only what differs. Ids: -1 stunned, 0 idle, 1
    /// face player, 2 pause before charge, 3 charge, 4 bite, 5 face home, 6 walk home.
    /// </summary>
    private void _GoToState(int new_state)
    {
        _wait_time = 0f;
        _state_counter = 0f;
        _going_home = false;
        _anim.speed = 1f;
        _my_looping_audio.Stop();

        // Stun keeps its blue tint, and every other state restores white, which is how the stun
        // tint clears.
        if (new_state != -1)
        {
            if (_sprite.color != Color.white) { _sprite.color = Color.white; }
        }

        switch (new_state)
        {
            case -1: //stunned
                // Stops any LeanTween on this object before the animation is frozen at speed 0.
                LeanTween.cancel(gameObject);
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.0625f);
                _sprite.color = GL.C_HexToColor("8989f9");
                StateFn = _State_Stunned;
                _anim.speed = 0f;
                break;
            case 0: //idle
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
                break;
            case 1: //Face target
                _anim.speed = 0.75f;
                _anim.SetInteger(GL.anim, 2);
                StateFn = _STATE_FaceTarget;
                break;
            case 2: //Prepare charge
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_PrepareCharge;
                break;
            case 3: //apprach target
                _my_looping_audio.Play();
                _anim.SetInteger(GL.anim, 2);
                StateFn = _STATE_ApproachTarget;
                break;
            case 4: //Chomp
                PT2.sound_g.PlayUncommonSfx("spider_attack", _transform.position, 1f, 0.7f, 1f, 0f);
                _anim.SetInteger(GL.anim, 3);
                StateFn = _STATE_ChompAttack;
                break;
            case 5: //Face Home
                _going_home = true;
                _anim.speed = 0.75f;
                _anim.SetInteger(GL.anim, 2);
                StateFn = _STATE_FaceTarget;
                break;
            case 6://return home
                _going_home = true;
                _anim.speed = 0.70f;
                _anim.SetInteger(GL.anim, 2);
                StateFn = _STATE_ApproachTarget;
                break;
        }
    }

    private void _STATE_FaceTarget()
    {
        float angle_to_target;
        if (_going_home) { angle_to_target = GL.M_Vector2ToAngle(_home_position - _transform.position); }
        else { angle_to_target = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position); }
        // Turns at most 2 degrees per fixed step, twice the turn rate used while moving.
        float angle = Mathf.MoveTowardsAngle(_transform.eulerAngles.z, angle_to_target, 2f);
        _transform.eulerAngles = new Vector3(0f, 0f, angle);

        // Rotation runs every step, but the alignment check runs only every 0.2 seconds.
        if (_wait_time < 0.2f) { return; }
        _wait_time = 0f;

        // The positive mod folds a gap of exactly 360 to 0: a target of -90 against a Z of 270
        // gives 360 mod 360 = 0 and passes the 5 degree test.
        float diff = GL.M_PositiveFloatMod(Mathf.Abs(angle_to_target - _transform.eulerAngles.z), 360f);
        if (diff < 5f)
        {
            if (_going_home) { _GoToState(6); }
            else { _GoToState(2); }
        }
    }

    private void _STATE_PrepareCharge()
    {
        // A 0.25 second wind-up before the charge starts.
        if(_wait_time > 0.25f) { _GoToState(3); }
    }

    private void _STATE_ApproachTarget()
    {
        // A charge or trip home that lasts over 10 seconds is abandoned for idle.
        if (_wait_time > 10f)
        {
            _GoToState(0);
            return;
        }

        float angle_to_target;
        if (_going_home) { angle_to_target = GL.M_Vector2ToAngle(_home_position - _transform.position); }
        else { angle_to_target = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position); }
        float angle = Mathf.MoveTowardsAngle(_transform.eulerAngles.z, angle_to_target, 1f);
        _transform.eulerAngles = new Vector3(0f, 0f, angle);

        // Moves 0.11 units per fixed step along the current facing rather than straight at the
        // target, so the path curves while the 1 degree per step turn catches up.
        Vector2 displacement = 0.11f * GL.M_AngleToVector2(_transform.eulerAngles.z);

        // The step is taken only when the corner check of the shifted bounds against the AI-zone
        // mask returns 15; any other result stops the spider here.
        if (GL.E_CornersResideInMaskCheck(_cc.bounds, displacement, GL.mask_AIZone) == 15)
        {
            _rb.MovePosition(_rb.position + displacement);
        }
        else
        {
            Vector2 pos = new Vector2(_transform.position.x, _transform.position.y) + 0.3f * GL.M_AngleToVector2(_transform.eulerAngles.z);
            // Probes a 0.6 radius circle 0.3 units ahead: a player there turns the blocked stop
            // into a bite, otherwise the spider shakes and drops to idle.
            Collider2D cc = Physics2D.OverlapCircle(pos, 0.6f, GL.mask_PLAYER);

            if (cc != null) { _GoToState(4); }
            else
            {
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.2f, 0.03125f);
                _GoToState(0);
                return;
            }
        }

        if (_going_home)
        {
            // Arriving within 0.25 units of home ends the trip.
            if (Vector2.Distance(_home_position, _transform.position) < 0.25f) { _GoToState(0); }
        }
        else
        {
            Vector2 pos = new Vector2(_transform.position.x, _transform.position.y) + 0.3f * GL.M_AngleToVector2(_transform.eulerAngles.z);
            Collider2D cc = Physics2D.OverlapCircle(pos, 0.6f, GL.mask_PLAYER);
            if (cc != null) { _GoToState(4); }
        }
    }

    private void _STATE_ChompAttack()
    {
        // Falls back to idle after 2 seconds; animation event 0 can end the chomp sooner.
        if (_wait_time > 2f) { _GoToState(0); }
    }

    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        // Pushes the jumper away: a bouncer right of the spider gets +2, one left of it gets -2,
        // both with 7 upward, and the spider is stunned.
        velocity.x = bouncer_transform.position.x > _transform.position.x ? 2f : -2f;
        velocity.y = 7f;
        _GoToState(-1);

        return GALE_JUMP_RXN.BOUNCE_REPELLED;
    }

    public void InformStringEvent(string message)
    {

    }

    public void InformEvent(int event_id)
    {
        switch (event_id)
        {
            case 0:
                _GoToState(0);
                break;
            case 1:
                // The bite hitbox appears 0.3 units ahead along the facing, and its knock-back
                // angle is the spider's current Z rotation.
                Vector3 pos = _transform.position + 0.3f * GL.M_Vec2ToVec3(GL.M_AngleToVector2(_transform.eulerAngles.z));
                Hitbox.AttackStat attack = DB.AT_map["spider_bite"];
                attack.knock_back_angle = _transform.eulerAngles.z;
                PT2.item_gen.BorrowHitbox(0.1f, false, pos, Vector2.one, attack, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
                break;
        }
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // An attack whose only effect is LIGHT stuns for 2.5 seconds and deals no damage.
        if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT))
        {
            _GoToState(-1);
            return false;
        }

        hp -= attack_result.final_damage_transferred;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260");

        // A surviving spider flashes, shakes and returns to idle, which cancels any charge or bite
        // in progress.
        if (hp > 0)
        {
            PT2.juicer.J_ColorFlash(_sprite, false, 0.5f);
            PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.0625f);
            _GoToState(0);
            return false;
        }
        else
        {
            // Hands back the looping audio object claimed in Initialize before the object is
            // recycled.
            _my_looping_audio.Release();
            _my_looping_audio = null;

            // Records the defeat under the object code and runs the defeat GIS command passed to
            // Initialize.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
            GL.C_DisownStickies(_transform, (int)DIRECTION.UP, attack_result.knock_back);
            PT2.item_gen.CreateCarcass(3, _transform.position, 1.5f * attack_result.knock_back);
            PT2.sound_g.PlayUncommonSfx("spider_hit", _transform.position, 1f, 0.65f, GL.M_RandomPitch(1f, 0.5f));

            gameObject.Recycle();
            // Returns true only on this death path.
            return true;
        }
    }
}
