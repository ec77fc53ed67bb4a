/*
 * Drives a pooled slime enemy through a delegate state machine. An initializer sets the variant,
 * tint and starting state. Each FixedUpdate advances a shared timer, runs the current state
 * function, then applies gravity and moves through Mover2. States change only through _GoToState,
 * which resets the timer, tick counter and horizontal speed and resizes the colliders through
 * _SetSizeProfile. Animation events arriving in InformEvent start drops, whip strikes and
 * wake-ups. ReceiveAttackResult always runs the full death sequence: effects, loot and, for the
 * poison variant, acid projectiles before the object is recycled.
 */
using System;
using UnityEngine;

/// <summary>
/// Implements ReceiveAttackResult and InformAttackResult for its hurtbox and hitbox. It registers
/// itself in Awake as client of the child SpriteEventScript, whose events arrive in InformEvent and
/// InformStringEvent.
/// </summary>
public class SlimeLogic : MonoBehaviour
    ,
    IOwnHurtbox
    ,
    IOwnHitbox
    ,
    IMessageInterface
{
    //CONSTANTS
    const float _gravity = -38f;
    /// <summary>
    /// Vertical speed is clamped to this every tick. With gravity -38 and Unity's default 0.02 s
    /// fixed step, a fall from rest reaches it in about 20 steps (15 / 0.76).
    /// </summary>
    const float _terminal_vy = -15f;

    //colliders, cached for program sanity.
    BoxCollider2D _platbox;
    Hitbox _hitbox;
    Hurtbox _hurtbox;

    //state
    System.Action StateFn;

    //NON-SERIALIZED
    enum P1_SLIME_STATE
    {
        /// <summary>
        /// These values are only keys in _GoToState; the running behaviour is whichever method
        /// StateFn holds.
        /// </summary>
        HANGING = 0,
        DROPPING_1,
        DROPPING_2,

        PUDDLE,
        RISING,
        IDLE,
        LOOK_CONFUSED,
        SHRINK,
        APPROACH_PLAYER,
        WHIP_ATTACKING,
    }

    /// <summary>
    /// Seconds since the last state change, advanced in FixedUpdate and reset to 0 by _GoToState. A
    /// negative value, set by SHRINK or a landed whip, lengthens the next wait.
    /// </summary>
    float _wait_time;
    //counter of how frames performed an expensive operation
    int _misc_counter;
    /// <summary>
    /// Passed with _defeated_GIS to PT2.save_file.OC_WriteAndDoGisCmd when the slime is defeated.
    /// </summary>
    string _object_code;
    string _defeated_GIS;
    bool _is_poison_type;
    /// <summary>
    /// Hex colour string used both for the sprite tint and for the liquid particles on landing and
    /// death.
    /// </summary>
    string _slime_color;

    //collision
    Mover2 _mover2;

    /// <summary>
    /// _GoToState zeroes only x, so the vertical component carries over state changes and a fall
    /// keeps its speed.
    /// </summary>
    Vector3 _velocity;

    //other components cached for quick reference
    Animator _anim;
    SpriteRenderer _sprite;
    Transform _transform;

    /// <summary>
    /// Expects a child Animator with a SpriteRenderer on the same object, plus a SpriteEventScript,
    /// Hurtbox and Hitbox among the children, and Mover2 and BoxCollider2D on this object.
    /// </summary>
    void Awake()
    {
        _velocity = Vector3.zero;

        _transform = transform;

        _platbox = GetComponent<BoxCollider2D>();

        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();

        //Cache events on each reference
        var parent_sprite_script = GetComponentInChildren<SpriteEventScript>();
        // Without this hookup, animation events 2, 3 and 347 never reach InformEvent.
        parent_sprite_script.client = (IMessageInterface)this;

        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
    }

    //called by enemy generator
    public void InitializeP1Slime(string object_code, string defeated_GIS, string instruction, int variant = 0)
    {
        // Reinitializes a pooled instance. Variant 0 gives the normal slime and any other value
        // the poison slime. A null instruction starts it as a puddle, "hang" on a ceiling and
        // "dropping" mid-fall; anything else throws.
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;

        _transform.localScale = (UnityEngine.Random.value > 0.5f) ? Vector3.one : GL.flipped_x;

        _platbox.enabled = true;

        //change to high collision layer and mover collision
        gameObject.tag = GL.tag_enemy_ghost;
        // Switches both the tag and the Mover2 rule to the enemy-ghost team.
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

        _transform.localScale = Vector3.one;
        // Clears sprite scale and rotation that death wobbles may have left on this pooled object.
        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.eulerAngles = Vector3.zero;

        //start hurtboxe
        _hurtbox.Activate();

        //apply attack stats
        if (variant == 0)
        {
            _is_poison_type = false;

            _slime_color = "4fccff";
            // Later code changes multi_directional_knock and knock_back_angle on the attack_stats
            // object assigned here from DB.AT_map.
            _hitbox.attack_stats = DB.AT_map["p1_slime"];
        }
        else
        {
            _is_poison_type = true;

            _slime_color = "49ff11";
            _hitbox.attack_stats = DB.AT_map["p1_poison_slime"];
        }

        _sprite.color = GL.C_HexToColor(_slime_color);

        if (instruction == null)
        {
            _GoToState(P1_SLIME_STATE.PUDDLE);
        }
        else if (instruction == "hang")
        {
            // Raises the slime 0.1564 units before it takes the hanging size profile.
            _transform.position = new Vector3(_transform.position.x, _transform.position.y + 0.1564f);

            _GoToState(P1_SLIME_STATE.HANGING);
        }
        else if (instruction == "dropping")
        {
            _GoToState(P1_SLIME_STATE.DROPPING_2);
            // Forces the drop animation to start at normalized time 0.25, so a slime spawned
            // mid-fall skips the start of it.
            _anim.SetInteger(GL.anim, 4);
            _anim.ForceStateNormalizedTime(0.25f);

            // Passes false for GL.mask_OWP to the Mover2 collision rule for this spawn.
            _mover2.ModifyCollisionRule(GL.mask_OWP, false);
        }
        else
        {
            throw (new System.Exception("P1_SLIME enemy received an unrecognized instruction : " + instruction));
        }
    }

    /// <summary>
    /// Starts a normal slime already falling, with an empty object code and a null _defeated_GIS,
    /// then moves it to the position parsed from args[2]. args therefore needs at least three
    /// entries.
    /// </summary>
    public void GIS_InitializeP1Slime(string[] args)
    {
        InitializeP1Slime(
            object_code: string.Empty,
            defeated_GIS: null,
            instruction: "dropping",
            variant: 0
        );

        _transform.position = PT2.GIS_ParseVec(args[2]);
    }


///////////////////////////////////////////////// SIZE SIMULATIONS /////////////////////////////////////////////////
    //the p1 slime jumps from flat sheet states in the air to condensed states on the ground
    //the trick to this is to ajust the feet position of the sprite atop a fixed collider, manipulated by this procedure
    void _SetSizeProfile(int size_profile)
    {
        // Sets hurtbox, platform box and hitbox for one of four profiles; any other value changes
        // nothing. Sizes are pixel counts scaled by GL.BTU_pix unless given in units. Example: the
        // dropping platform box is 72 by 12 pixels raised 16 pixels, while standing uses 72 by 44
        // centred.
        switch (size_profile)
        {
            case (0):   //dropping profile
                _hitbox.Deactivate();

                _hurtbox.SetColliderSize(
                    new Vector2(72f*GL.BTU_pix,  12f*GL.BTU_pix),
                    new Vector2( 0f * GL.BTU_pix, 16f * GL.BTU_pix)
                );

                _platbox.size = new Vector2(72f * GL.BTU_pix, 12f * GL.BTU_pix);
                _platbox.offset = new Vector2(0f * GL.BTU_pix, 16f * GL.BTU_pix);
                break;
            case (1):   //bouncing profile
                // The bouncing profile, used while falling in DROPPING_2, is the only one that
                // arms the hitbox, so the falling slime hurts on contact.
                _hitbox.SetColliderSize(
                    true,
                    1f,
                    1.1f,
                    new Vector2(-0.06f, -0.17f)
                );
                // The whip event sets this back to false, so each user sets it before its own
                // attack.
                _hitbox.attack_stats.multi_directional_knock = true;
                _hitbox.Activate(5f);

                _hurtbox.SetColliderSize(
                    new Vector2(1f, 1.1f),
                    new Vector2(-0.06f, -0.17f)
                );

                _platbox.size = new Vector2(72f * GL.BTU_pix, 48f * GL.BTU_pix);
                _platbox.offset = new Vector2(0f * GL.BTU_pix, 0f * GL.BTU_pix);
                break;
            case (2):   //puddle profile
                _hitbox.Deactivate();

                // The puddle hurtbox is wider (1.42 units) and lowered 0.3 units to sit along the
                // floor.
                _hurtbox.SetColliderSize(
                    new Vector2(1.42f,   12f*GL.BTU_pix),
                    new Vector2(0f * GL.BTU_pix,                    -0.3f)
                );

                _platbox.size = new Vector2(72f * GL.BTU_pix, 12f * GL.BTU_pix);
                _platbox.offset = new Vector2(0f * GL.BTU_pix, -0.25f);
                break;
            case (3):   //standing profile
                _hitbox.Deactivate();

                _hurtbox.SetColliderSize(
                    new Vector2(72f * GL.BTU_pix, 48f * GL.BTU_pix),
                    new Vector2(0f * GL.BTU_pix, 0f * GL.BTU_pix)
                );

                _platbox.size = new Vector2(72f * GL.BTU_pix, 44f * GL.BTU_pix);
                _platbox.offset = new Vector2(0f * GL.BTU_pix, 0f * GL.BTU_pix);
                break;
        }
    }

///////////////////////////////////////////////// STATE MACHINE /////////////////////////////////////////////////
    void _GoToState(P1_SLIME_STATE new_state)
    {
        // Every state's timeouts and every-10th-tick checks count from this reset; vertical
        // velocity is left alone.
        _wait_time = 0f;
        _misc_counter = 0;
        _velocity.x = 0f;

        switch (new_state)
        {
            case (P1_SLIME_STATE.PUDDLE):
                _SetSizeProfile(2);

                _anim.SetInteger(GL.anim, 7);
                _sprite.transform.eulerAngles = Vector3.zero;

                StateFn = _STATE_Puddle;
                break;
            case (P1_SLIME_STATE.RISING):
                _SetSizeProfile(3);

                _anim.SetInteger(GL.anim, 1);

                PT2.sound_g.PlayUncommonSfx("p1_slime_rise", _transform.position, 1f, 0.7f, 1.1f);

                StateFn = _STATE_Rising;
                break;
            case (P1_SLIME_STATE.IDLE):
                _SetSizeProfile(3);

                _anim.SetInteger(GL.anim, 0);

                StateFn = _STATE_Idle;
                break;
            case (P1_SLIME_STATE.LOOK_CONFUSED):
                _SetSizeProfile(3);

                _anim.SetInteger(GL.anim, 0);

                // Snaps the scale to exactly one or flipped, keeping the current facing.
                _transform.localScale = (_transform.localScale.x > 0f) ? Vector3.one : GL.flipped_x;

                StateFn = _STATE_LookConfused;
                break;
            case (P1_SLIME_STATE.SHRINK):
                _SetSizeProfile(2);

                _anim.SetInteger(GL.anim, 2);

                // SHRINK reuses the puddle function, so starting at -0.5 makes the puddle wait 2.0
                // s instead of 1.5 s. Comparisons against _STATE_Puddle also treat a shrinking
                // slime as a puddle.
                _wait_time = -0.5f;

                PT2.sound_g.PlayUncommonSfx("p1_slime_rise", _transform.position, 1f, 0.7f, 0.9f);

                StateFn = _STATE_Puddle;
                break;
            case (P1_SLIME_STATE.APPROACH_PLAYER):
                _SetSizeProfile(3);

                _anim.SetInteger(GL.anim, 3);

                // Faces and moves at 5 units per second toward the player's x at the moment of
                // entry; speed is not updated while approaching.
                if (PT2.gale_script.GetTransform().position.x > _transform.position.x)
                {
                    _transform.localScale = Vector3.one;

                    _velocity.x = 5f;
                }
                else
                {
                    _transform.localScale = GL.flipped_x;

                    _velocity.x = -5f;
                }

                StateFn = _STATE_ApproachPlayer;
                break;
            case (P1_SLIME_STATE.WHIP_ATTACKING):
                _SetSizeProfile(3);

                _anim.SetInteger(GL.anim, 5);

                PT2.sound_g.PlayUncommonSfx("p1_slime_prepare_atk", _transform.position, 1f, 0.7f, 1f);
                StateFn = _STATE_WhipAttacking;
                break;
            case (P1_SLIME_STATE.HANGING):
                _SetSizeProfile(0);
                _anim.SetInteger(GL.anim, 6);

                StateFn = _STATE_Hanging;
                break;
            case (P1_SLIME_STATE.DROPPING_1):
                // No size profile change here, so the slime keeps the hanging colliders during the
                // drop wind-up.
                _anim.SetInteger(GL.anim, 4);

                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.55f, 0.2f, 2);
                PT2.sound_g.PlayUncommonSfx("p1_slime_drop_prepare", _transform.position, 1f, 0.7f, 0.9f);

                StateFn = _STATE_Dropping1;
                break;
            case (P1_SLIME_STATE.DROPPING_2):
                // Reached from DROPPING_1, from animation event 2, or directly through the
                // "dropping" instruction.
                _SetSizeProfile(1);

                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.2f, 2);

                StateFn = _STATE_Dropping2;

                break;
        }
    }

    void _STATE_Puddle()
    {
        // Waits 1.5 s (2.0 s after SHRINK). It then scans a 7 by 2 box on both sides every 10th
        // tick, about every 0.2 s at the default fixed step.
        if (_wait_time < 1.5f)
        {
            return;
        }

        _misc_counter++;
        if (_misc_counter % 10 == 0)
        {
            //check if player is in front with no walls close
            if (GL.E_SightBox(_transform.position, new Vector2(7f, 2f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) != null)
            {
                _GoToState(P1_SLIME_STATE.RISING);
            }
        }
    }

    void _STATE_Rising()
    {
        // Rising lasts just over 0.375 s, then the slime stands idle.
        if (_wait_time > 0.375f)
        {
            _GoToState(P1_SLIME_STATE.IDLE);
        }
    }

    void _STATE_Idle()
    {
        // After 0.4 s, checks both sides every 10th tick, and seeing the player takes priority
        // over the timeout. Because the 3 s timeout is checked only on those ticks, it fires on
        // the first 10th tick past 3 s.
        if (_wait_time < 0.4f)
        {
            return;
        }

        _misc_counter++;
        if (_misc_counter % 10 != 0)
        {
            return;
        }

        if (GL.E_SightBox(_transform.position, new Vector2(7f, 2f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) != null)
        {
            _GoToState(P1_SLIME_STATE.APPROACH_PLAYER);
            return;
        }

        if (_wait_time > 3f)
        {
            _GoToState(P1_SLIME_STATE.LOOK_CONFUSED);
        }
    }
    void _STATE_LookConfused()
    {
        _misc_counter++;
        // The flip comes before the scan, so a scan on a flip tick looks the new way, and each
        // facing gets up to four scans.
        if (_misc_counter % 40 == 0)
        {
            //look forward or backward
            _transform.localScale = (_transform.localScale.x > 0f) ? GL.flipped_x : Vector3.one;
        }
        if (_misc_counter % 10 == 0)
        {
            // Scans only the faced side, with a taller 7 by 3 box than the idle scan.
            DIRECTION dir = (_transform.localScale.x > 0f) ? DIRECTION.RIGHT : DIRECTION.LEFT;

            //check if player is in front with no walls close
            if (GL.E_SightBox(_transform.position, new Vector2(7f, 3f), dir, GL.mask_PLAYER) != null)
            {
                _GoToState(P1_SLIME_STATE.APPROACH_PLAYER);
            }
        }

        // After 3 s it shrinks back to a puddle. If a scan above already changed state this tick,
        // the reset timer keeps this from firing.
        if (_wait_time > 3f)
        {
            _GoToState(P1_SLIME_STATE.SHRINK);
        }
    }

    void _STATE_ApproachPlayer()
    {
        _misc_counter++;
        if (_misc_counter % 10 != 0)
        {
            return;
        }

        // On every 10th tick, the whip starts if the player is behind relative to travel or within
        // 1.5 units horizontally; otherwise the slime returns to idle after 1.5 s. Example: moving
        // at +5 from x 0 with the player at x 3, it whips at the first check after its x passes
        // 1.5.
        float player_x = PT2.gale_script.GetTransform().position.x;

        //if overshoot player then stop
        if (
            ((_velocity.x < 0f) && (player_x > _transform.position.x)) ||   //left overshoot
            ((_velocity.x > 0f) && (player_x < _transform.position.x))      //right overshoot
        )
        {
            _GoToState(P1_SLIME_STATE.WHIP_ATTACKING);
            return;
        }

        //if close to player then stop
        float player_distance = Mathf.Abs(player_x - _transform.position.x);
        if (player_distance < 1.5f)
        {
            _GoToState(P1_SLIME_STATE.WHIP_ATTACKING);
            return;
        }

        //if doesnt see player anymore then stop
        if (_wait_time > 1.5f)
        {
            _GoToState(P1_SLIME_STATE.IDLE);
        }
    }

    void _STATE_WhipAttacking()
    {
        // The whip lasts 0.667 s, or 1.667 s from a landed hit, because InformAttackResult drops
        // the timer to -1.
        if (_wait_time > 0.667f)
        {
            _GoToState(P1_SLIME_STATE.IDLE);
        }
    }

    void _STATE_Hanging()
    {
        // Polls every 0.15 s by restarting the timer, scanning a 4.5 by 6 box below for the
        // player.
        if (_wait_time > 0.15f)
        {
            _wait_time = 0f;

            if (GL.E_SightBox(_transform.position, new Vector2(4.5f, 6f), DIRECTION.DOWN, GL.mask_PLAYER) != null)
            {
                _GoToState(P1_SLIME_STATE.DROPPING_1);   
            }
        }
    }

    void _STATE_Dropping1()
    {
        // A 0.5 s wobbling wind-up. FixedUpdate skips gravity in this state and in HANGING, so the
        // slime stays in place.
        if (_wait_time > 0.5f)
        {
            _GoToState(P1_SLIME_STATE.DROPPING_2);
        }
    }

    void _STATE_Dropping2()
    {
        // Lands only after at least 0.3 s of falling plus a floor contact from Mover2. It then
        // plays a splat, four small liquid particles in the slime colour and a wobble before
        // becoming a puddle.
        if (_wait_time > 0.3f && _mover2.collision_info.below)
        {
            PT2.sound_g.PlayCommonSfx(
                144,
                _transform.position,
                1f, 0.4f,
                GL.M_RandomPitch(1f, 0.05f)
            );

            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.LIQUID_SMALL,
                _transform.position,
                4,
                0.5f * Vector2.one,
                DIRECTION.NONE,
                _slime_color,
                false
            );

            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.3f, 0.3f, 1);

            // Poison slimes also burst into acid projectiles on landing.
            if (_is_poison_type)
            {
                PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0.4f);
                _CreatePoisonOozes();
            }

            _GoToState(P1_SLIME_STATE.PUDDLE);
        }
    }

    /// <summary>
    /// With the default argument, spawns three gravity-thrown acid projectiles at (-5, 5), (0, 7)
    /// and (5, 5), all with gravity -20. Knock angle is 70 for a positive x velocity and 110
    /// otherwise, so the upward one uses 110.
    /// </summary>
    void _CreatePoisonOozes(bool create_three=true)
    {
        float vx = 5f;

        //create 3 projectiles
        for (int i = 0; i < 3; i++)
        {
            ProjectileLogic proj = PT2.item_gen.SummonProjectile(_transform.position);

            proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT);

            Vector2 v;
            if (i == 0)             //create 1 pointing left
            {
                v = new Vector2(-vx, 5f);
            }
            else if (create_three && i == 1)   //create 2 pointing middle
            {
                v = new Vector2(0f, 7f);
            }
            else             //create 1 pointing right
            {
                v = new Vector2(+vx, 5f);
            }

            proj.SetMovement(
                ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                v,
                knock_angle: v.x > 0f ? 70f : 110f,
                proj_euler_angle: 0f,
                gravity: -20f
            );
        }
    }

///////////////////////////////////////////////// Interactions/////////////////////////////////////////////////
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        // StateFn compares by target and method, so this holds whenever the whip state runs. Only
        // a non-poison slime's whip that reaches a hurtbox extends the attack.
        if (StateFn == _STATE_WhipAttacking && attack_result.collided_layer_mask == GL.mask_HURTBOX && !_is_poison_type)
        {
            _wait_time = -1f;
        }

        return;
    }
    
    public void InformStringEvent(string message)
    {
        return;
    }
    public void InformEvent(int event_id)
    {
        switch (event_id)
        {
            // Event 2 starts the fall directly, bypassing the hanging sight check.
            case (2):
                _GoToState(P1_SLIME_STATE.DROPPING_2);
                break;
            case (3):
                // Event 3 is the whip strike. It aims knockback at 10 degrees facing right or 170
                // facing left, places the hitbox at offset (0.98, 0.44), turns off the
                // multi-directional knock left by the bouncing profile and activates it with 0.1.
                PT2.sound_g.PlayUncommonSfx("p1_slime_attack", _transform.position, 1f, 0.7f);

                //set attack origin from local scale sign
                _hitbox.attack_stats.knock_back_angle = (_transform.localScale.x > 0f) ? 10f : 170f;
                _hitbox.SetColliderSize(
                    true,
                    1.5f,
                    0.4f,
                    new Vector2(0.98f, 0.44f)
                );

                _hitbox.attack_stats.multi_directional_knock = false;

                _hitbox.Activate(0.1f);

                break;
            
            case (347):
                // Event 347 wakes only a puddle, a shrinking one included, straight into IDLE
                // without the rise.
                if (StateFn == _STATE_Puddle)
                {
                    _GoToState(P1_SLIME_STATE.IDLE);
                }
                break;
        }
    }

    /// <summary>
    /// Uses the same particles, pop, collider shutdown and fade as a normal defeat. It skips the
    /// damage number, save write, sticky release, loot and poison spit.
    /// </summary>
    public void KilledByBoss()
    {
        PT2.p_g.GenerateCustomParticles(
            ParticleGenerator.C_PART.LIQUID_SMALL,
            _transform.position,
            6,
            0.5f * Vector2.one,
            DIRECTION.NONE,
            _slime_color,
            false
        );

        PT2.p_g.GenerateCustomParticles(
            ParticleGenerator.C_PART.LIQUID_BIG,
            _transform.position,
            4,
            0.5f * Vector2.one,
            DIRECTION.NONE,
            _slime_color,
            false
        );

        PT2.sound_g.PlayUncommonSfx(
            "p1_slime_pop",
            _transform.position,
            1f, 0.5f,
            GL.M_RandomPitch(1f, 0.1f)
        );

        _hitbox.Deactivate();
        _hurtbox.Activate(false);

        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.3f, 1.5f);

        // The 0.2 s fade calls _Exit on completion, which recycles the object.
        LeanTween.alpha(_sprite.gameObject, 0f, 0.2f).setOnComplete(_Exit);
    }
    /// <summary>
    /// Every received hit is fatal: the death sequence runs unconditionally and the method returns
    /// true.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        //take damage and add hits to combo
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);

        // Records the defeat with the object code and _defeated_GIS given at initialization.
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

        GL.C_DisownStickies(_transform, 3, attack_result.knock_back);

        PT2.p_g.GenerateCustomParticles(
            ParticleGenerator.C_PART.LIQUID_SMALL,
            _transform.position,
            6,
            0.5f * Vector2.one,
            DIRECTION.NONE,
            _slime_color,
            false
        );

        PT2.p_g.GenerateCustomParticles(
            ParticleGenerator.C_PART.LIQUID_BIG,
            _transform.position,
            4,
            0.5f * Vector2.one,
            DIRECTION.NONE,
            _slime_color,
            false
        );

        PT2.sound_g.PlayUncommonSfx(
            "p1_slime_pop",
            _transform.position,
            1f, 0.5f,
            GL.M_RandomPitch(1f, 0.1f)
        );

        PT2.item_gen.DropLoot(_transform.position, "P1_SLIME");

        _hitbox.Deactivate();
        _hurtbox.Activate(false);

        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.3f, 1.5f);

        LeanTween.alpha(_sprite.gameObject, 0f, 0.2f).setOnComplete(_Exit);

        //hacky inverse particles
        if (_is_poison_type)
        {
            // Delays the acid spit by 0.11 s, into the fade; _SpitPoisonOnDeath skips the
            // projectiles for a slime still hanging.
            LeanTween.delayedCall(0.11f, _SpitPoisonOnDeath);
        }

        return true;
    }

    void _SpitPoisonOnDeath()
    {
        PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1f, 0.4f);
        if (StateFn != _STATE_Hanging)
        {
            _CreatePoisonOozes();
        }
    }

///////////////////////////////////////////////// Universal Behaviors/////////////////////////////////////////////////
    void _Exit()
    {
        // Hands the object back to its pool; an initializer must run before reuse to reset state.
        this.gameObject.Recycle<GameObject>();
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime is the fixed step, so timers count simulated seconds.
        _wait_time += Time.deltaTime;

        if (StateFn != null)
        {
            // The state function runs first, so a state change on this tick already decides
            // whether gravity applies below.
            StateFn();
        }

        //gravity stuff
        if (StateFn == _STATE_Hanging || StateFn == _STATE_Dropping1)
        {
            //droping in place
        }
        else
        {
            // Adds 0.76 to downward speed per step at the default 0.02 s step.
            _velocity.y += _gravity * Time.deltaTime;
        }

        if (_velocity.y < _terminal_vy)
        {
            _velocity.y = _terminal_vy;
        }

        _mover2.Move(_velocity * Time.deltaTime);

        if (_mover2.collision_info.above || _mover2.collision_info.below)
        {
            // Ceiling or floor contact cancels vertical speed so gravity does not build up while
            // standing.
            _velocity.y = 0f;
        }
    }
}
