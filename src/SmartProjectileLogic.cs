/*
 * Runs a pooled projectile whose behaviour is chosen by an integer type; only type 0, a rocket
 * fist, has behaviour. Set launches it sideways at 25 units per second, it brakes after 0.6 s,
 * then sinks slowly while a rotation wobble telegraphs. The wobble's completion callback sends it
 * homing to its master transform, where it reports event 10 to the master's PeaceKeeperLogic and
 * recycles itself. A hit that is not purely light knocks it off course with a decaying knockback
 * and disarms its hitbox for the rest of the flight.
 */
using System;
using UnityEngine;

public class SmartProjectileLogic : MonoBehaviour
    ,
    IOwnHurtbox
    ,
    IOwnHitbox
    ,
    IGaleJumpable
    ,
    IMessageInterface
{
    //collider that owns child hurtbox and hitbox to force children to inform
    Hurtbox _main_hurtbox;
    /// <summary>
    /// Collider sizes for both boxes are set per projectile type in Set.
    /// </summary>
    Hitbox _main_hitbox;
    BoxCollider2D _hurtbox_collider;
    BoxCollider2D _hitbox_collider;

    //entity stats
    int hp;
    int max_hp;

    //state
    System.Action StateFn;

    //other components cached for quick reference
    Animator _anim;
    SpriteRenderer _sprite;
    Transform _transform;

    //used to cache when the animation loops through all its frames 
    LoopingAudioLogic _my_looping_audio;

    ///////////////// NON-SERIALIZED /////////////////
    int _smart_projectile_type;

    /// <summary>
    /// Seconds since Set, or since homing began; drives both braking and homing speed.
    /// </summary>
    float _wait_time;
    int _wait_counter;
    //used to deactivate hitbox when hit by a shield effect
    bool _active_hitbox;

    /// <summary>
    /// The target the rocket returns to; it must be non-null with a PeaceKeeperLogic component once
    /// homing starts.
    /// </summary>
    Transform _master;

    //velocity vectors for motion
    Vector3 _velocity;
    DIRECTION _dir;

    /// <summary>
    /// Added at 2.5 times its value to every move and decayed each tick by _DegradeKnockback.
    /// </summary>
    Vector3 _knockback_velocity;

    void Awake()
    {
        _velocity = Vector3.zero;

        _transform = transform;

        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();

        // Gives FixedUpdate, which calls StateFn without a null check, a target before Set runs.
        StateFn = _STATE_RoboRocket1;

        //Cache events on each reference
        var parent_sprite_scr = GetComponentInChildren<SpriteEventScript>();
        parent_sprite_scr.client = (IMessageInterface)this;

        _main_hitbox = GetComponentInChildren<Hitbox>();
        _main_hurtbox = GetComponentInChildren<Hurtbox>();

        _hitbox_collider = _main_hitbox.GetComponent<BoxCollider2D>();
        _hurtbox_collider = _main_hurtbox.GetComponent<BoxCollider2D>();
    }

    //called by enemy generator
    public void Set(int projectile_type, Vector3 position, Vector3 velocity, DIRECTION dir, Transform master)
    {
        // Reinitializes a pooled instance; any type other than 0 only resets the fields set above
        // the switch.
        _smart_projectile_type = projectile_type;
        _transform.position = position;
        _master = master;
        _wait_counter = 0;
        _wait_time = 0f;

        _active_hitbox = true;
        _knockback_velocity = Vector2.zero;

        _sprite.color = Color.white;
        _sprite.transform.eulerAngles = Vector3.zero;

        switch (_smart_projectile_type)
        {
            //ROBO ROCKET
            case (0):
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, position, 0, Vector2.right, DIRECTION.UP, "ffff00");

                _main_hitbox.attack_stats = DB.AT_map["peace_keeper_rocket_punch"];
                _hitbox_collider.size = new Vector2(1.1f, 48f * GL.BTU_pix);
                // The hurtbox is 10% larger than the hitbox, 1.21 units by 52.8 pixels.
                _hurtbox_collider.size = 1.1f * _hitbox_collider.size;

                _anim.SetInteger(GL.anim, 0);
                // Passes 9999 to Activate for the outgoing flight; braking deactivates it.
                _main_hitbox.Activate(9999f);

                _dir = dir;

                // Any direction other than RIGHT launches left.
                if (dir == DIRECTION.RIGHT)
                {
                    _main_hitbox.attack_stats.knock_back_angle = 0f;
                    _velocity = 25f * Vector3.right;
                    _transform.localScale = Vector3.one;
                }
                else    //negative
                {
                    _main_hitbox.attack_stats.knock_back_angle = 180f;
                    _velocity = -25f * Vector3.right;
                    _transform.localScale = GL.flipped_x;
                }

                StateFn = _STATE_RoboRocket1;
                break;
                default:
                break;
        }
    }

    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;

        StateFn();
    }

//state loops
    //linear accelleration followed by airbraking then downward pause before turning
    void _STATE_RoboRocket1()
    {
        _transform.position +=  (_velocity + 2.5f*_knockback_velocity) * Time.deltaTime;

        _DegradeKnockback();

        //air brake speed
        if (_wait_time > 0.6f)
        {
            _velocity *= 0.5f;
        }

        if (Mathf.Abs(_velocity.x) < 0.01f)
        {
            PT2.sound_g.PlayUncommonSfx("robo_warning", _transform.position, 1f, 0.5f, 1.15f);

            _main_hitbox.Deactivate();

            // The wobble's complete_callback, _Callback_RoboRocket, is what moves the rocket out
            // of RoboRocket2.
            PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.35f, 30f, 2, false, complete_callback: _Callback_RoboRocket);

            StateFn = _STATE_RoboRocket2;
        }
    }

    //hover in place while telegraphing
    void _STATE_RoboRocket2()
    {
        //accounts for overshoot
        _velocity.y = -2f;
        _transform.position +=  (_velocity + 2.5f*_knockback_velocity) * Time.deltaTime;
    }

    void _Callback_RoboRocket()
    {
        // Restarts the timer so homing speed ramps up from 16.
        _wait_time = 0f;
        StateFn = _STATE_RoboRocket3;

        _anim.SetInteger(GL.anim, 0);
        PT2.sound_g.PlayUncommonSfx("robo_rocket_fist_launch", _transform.position, 1f, 0.5f, 1.15f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.right, DIRECTION.UP, "ffff00");

        // A rocket disarmed by a hit during this flight stays harmless on the way back.
        if (_active_hitbox)
        {
            _main_hitbox.Activate(10f);
        }

        // Reverses the launch facing and knockback angle.
        if (_dir == DIRECTION.RIGHT)
        {
            _transform.localScale = GL.flipped_x;
            _main_hitbox.attack_stats.knock_back_angle = 180f;
        }
        else
        {
            _transform.localScale = Vector3.one;
            _main_hitbox.attack_stats.knock_back_angle = 0f;
        }
    }

    void _STATE_RoboRocket3()
    {
        //follow master X y Position, ignoring overshoot
        Vector3 v = GL.M_Vector3MakeSum1(_master.position - _transform.position);

        // Speed grows by 16 units per second of homing and reaches the 25 cap at 0.5625 s.
        float speed = (1f + _wait_time) * 16f;

        if (speed > 25f)    //cap speed so that it cant travel too quickly
        {
            speed = 25f;
        }

        _velocity = speed * v;

        _DegradeKnockback();

        _transform.position +=  (_velocity + 2.5f*_knockback_velocity) * Time.deltaTime;

        //When it actually makes contact then telegraph and explode
        if (Vector3.Distance(_master.position, _transform.position) < 1.5f )
        {
            // Within 1.5 units of the master, it spawns a burst, sends event 10 to the master's
            // PeaceKeeperLogic and returns itself to the pool.
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position + Vector3.up, 1, Vector2.zero, DIRECTION.RIGHT);

            _master.GetComponent<PeaceKeeperLogic>().InformEvent(10);
            gameObject.Recycle<GameObject>();
        }
    }

////////////////// BEHAVIORS //////////////////
    void _DegradeKnockback(float degrade_rate = 0.97f, float zero_threshold = 0.01f)
    {
        // Shrinks knockback by 3% per call. Only x is tested, so knockback whose x is under 0.01
        // is cleared in full, y included. An x of 10 takes about 227 ticks to clear.
        _knockback_velocity *= degrade_rate;

        if (Mathf.Abs(_knockback_velocity.x) < zero_threshold)
        {
            _knockback_velocity = Vector3.zero;
        }
    }
    void _PointInDirectionOfVelocity(bool account_for_knockback=true)
    {
        _transform.eulerAngles = new Vector3(0f, 0f, GL.M_Vector2ToAngle(_velocity + _knockback_velocity));
    }

////////////////// DAMAGE FUNCTIONS //////////////////
    bool _RocketHandDmgFn(Hurtbox.AttackResult attack_result)
    {
        //negate light attacks
        if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT))
        {
            return false;
        }

        PT2.juicer.J_RotateTween(
            _sprite.transform,
            720f,
            Vector3.one,
            0.7f,
            LeanTweenType.easeOutCirc
        );

        _active_hitbox = false;

        _main_hitbox.Deactivate();
        PT2.juicer.J_BlinkFlash(_sprite);
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, 0.1f, 2);

        _knockback_velocity = attack_result.knock_back;

        return false;
    }

//IGaleJumpable
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        // Any jump onto the projectile repels the jumper.
        return GALE_JUMP_RXN.BOUNCE_REPELLED;
    }

//IOwnHurtbox and IOwnHitbox interfaces
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        return;
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Dispatches on projectile type; types without a damage function return false.
        return _dmg_fn_sc();

        bool _dmg_fn_sc()
        {
            switch (_smart_projectile_type)
            {
                case (0):
                    return _RocketHandDmgFn(attack_result);
                default:
                    return false;
            }
        }
    }

//IMessageInterface interface
    public void InformStringEvent(string message)
    {
        return;
    }
    public void InformEvent(int event_id)
    {
        switch (event_id)
        {
            // Event 0 from the sprite sets the animator value to 1.
            case (0):
                _anim.SetInteger(GL.anim, 1);
                break;
        }
    }
}
