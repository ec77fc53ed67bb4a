/*
 * A boss enemy run as a state machine: FixedUpdate advances _wait_time, calls the current StateFn,
 * then applies gravity and moves through Mover2. _GoToState resets the per-state timer and
 * counter, picks animation, sound and effects, and assigns the next StateFn, and each state polls
 * _wait_time to decide when to move on. The boss waits as a puddle until the player enters a sight
 * box, rises, then draws attacks from a shuffled pool, approaching the player until in range, or
 * shrinking back to a puddle after repeated failures to reach. Animation events arrive through
 * InformEvent to fire hitboxes, projectiles and sounds, while ReceiveAttackResult subtracts damage
 * and starts DYING, which writes save state and recycles the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SlimeBossLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
    /// <summary>
    /// Some values own a StateFn, while WHIP_1, SPIKE_1 and SHOOT_1 only record the pending attack
    /// in _current_action and redirect to APPROACH_PLAYER.
    /// </summary>
    enum SLIME_STATE { PUDDLE,
        RISING_1, RISING_2,
        IDLE,
        APPROACH_PLAYER,
        WHIP_1, WHIP_2, WHIP_3,
        SPIKE_1, SPIKE_2,
        SHOOT_1, SHOOT_2,
        SPIKE_COMBO,
        SHRINK_1, SHRINK_2,
        DYING
    };

    /// <summary>
    /// Added to _velocity.y every physics tick in units per second squared; from rest the fall
    /// speed reaches the -15 clamp after about 0.39 s (15 / 38).
    /// </summary>
    const float _gravity = -38.0f;
    const float _terminal_vy = -15.0f;

    BoxCollider2D _platbox;
    Hitbox _hitbox;
    Hurtbox _hurtbox;
    Mover2 _mover2;
    Animator _anim;
    SpriteRenderer _sprite;
    Transform _transform;

    /// <summary>
    /// Per-tick behaviour of the current state, called from FixedUpdate; when null, state logic
    /// stops but gravity and movement still run.
    /// </summary>
    Action StateFn;
    /// <summary>
    /// Attack or sequence in progress, read by _STATE_Idle, _DoAttackOrMoveAgain and
    /// InformAttackResult; _GoToState does not reset it, so it survives the approach and idle
    /// states in between.
    /// </summary>
    SLIME_STATE _current_action;
    /// <summary>
    /// Consecutive attack decisions made while the player was out of range; cleared on RISING_1 and
    /// on any in-range decision, and above 2 it forces a shrink.
    /// </summary>
    int _cant_reach_counter;
    /// <summary>
    /// Approach steps taken toward the current attack; reset when an attack is chosen and capped at
    /// 10 before the attack goes ahead regardless of range.
    /// </summary>
    int _move_counter;
    /// <summary>
    /// Seconds since the last state change; attack states start it negative so _STATE_Attacking
    /// waits for it to climb back to zero.
    /// </summary>
    float _wait_time;
    float _last_grunt_time;
    /// <summary>
    /// Tick counter reset on every state change, used to run effects only every Nth physics tick.
    /// </summary>
    int _misc_counter;
    string _object_code;
    string _defeated_GIS;

    int hp;
    bool _is_poison_type;

    /// <summary>
    /// Hex colour string without a leading marker, used to tint the sprite, the particles and the
    /// hit flash.
    /// </summary>
    string _slime_color;

    Vector3 _velocity;

    /// <summary>
    /// Caches components and registers this object with SpriteEventScript so animation events reach
    /// InformEvent; move_pool is created here so _ChooseNextAttack never indexes a null list.
    /// </summary>
    void Awake()
    {
        _velocity = Vector3.zero;
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D>();
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();
        GetComponentInChildren<SpriteEventScript>().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
        move_pool = new List<SLIME_STATE>();
    }

    /// <summary>
    /// Any variant other than 0 takes the stronger branch, and only a null instruction is accepted;
    /// any other value throws.
    /// </summary>
    public void InitializeP1SlimeBoss(string object_code, string defeated_GIS, string instruction, int variant)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _transform.localScale = UnityEngine.Random.value > 0.5f ? Vector3.one : GL.flipped_x;

        //set physics checks
        gameObject.tag = GL.tag_enemy_ghost;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_OWP_ONLY);

        //set sprite position
        _transform.localScale = Vector3.one;
        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.eulerAngles = Vector3.zero;

        //set hurtbox
        _hurtbox.Activate(true, 0.0f, 0.0f);

        // Variant 0 starts with 150 hp and defense 2, the poison variant with 300 hp and defense
        // 4, and each gets its own whip attack stats.
        if (variant == 0)
        {
            hp = 150;
            _is_poison_type = false;
            _slime_color = "4fccff";
            _hurtbox.defense = 2;
            _hitbox.attack_stats = DB.AT_map["p1_slime_boss_whip1"];
        }
        else //should be == 1
        {
            hp = 300;
            _is_poison_type = true;
            _slime_color = "49ff11";
            _hurtbox.defense = 4;
            _hitbox.attack_stats = DB.AT_map["p1_slime_boss_whip2"];
        }
        _sprite.color = GL.C_HexToColor(_slime_color);

        //figure out init state
        if (instruction == null)
        {
            // Every boss begins as a puddle, with its hurtbox off, waiting for the player.
            _GoToState(SLIME_STATE.PUDDLE);
        }
        else
        {
            throw new Exception("P1_SLIME enemy received an unrecognized instruction : " + instruction);
        }
    }

    //items summoned this way can not have an object_code or defeated_GIS statement!
    public void GIS_InitializeP1SlimeBoss(string[] args)
    {
        // Passes an empty object code and a null defeated_GIS, so on death loot is dropped; args
        // needs at least three entries, the third being a parsed position.
        InitializeP1SlimeBoss(string.Empty, null, null, 0);
        _transform.position = PT2.GIS_ParseVec(args[2]);
    }

    /// <summary>
    /// Turns the hitbox off in both cases; the puddle form also turns the hurtbox off so it cannot
    /// be damaged.
    /// </summary>
    void _SetSizeProfile(bool is_puddle)
    {
        _hitbox.Deactivate(0.0f);
        if (is_puddle)
        {
            _hurtbox.Activate(false, 0.0f, 0.0f);
        }
        else
        {
            _hurtbox.Activate(true, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Each transition zeroes horizontal velocity, so a slide started by APPROACH_PLAYER lasts only
    /// until the next state change.
    /// </summary>
    void _GoToState(SLIME_STATE new_state)
    {
        _wait_time = 0.0f;
        _misc_counter = 0;
        _velocity.x = 0.0f;

        Transform player_transform = PT2.gale_script.GetTransform();
        bool enemy_facing_left = (_transform.localScale.x < 0.0f);

        //
        // > grunt softly every once and while
        //
        if (Time.time - _last_grunt_time > 2.0f
            && new_state != SLIME_STATE.PUDDLE
            && new_state != SLIME_STATE.RISING_1
            && new_state != SLIME_STATE.RISING_2
            && new_state != SLIME_STATE.DYING)
        {
            // Grunts at most once every 2 seconds and never on puddle, rising or dying
            // transitions; the integer Random.Range excludes its upper bound, so the clip suffix
            // is 1 or 2.
            _last_grunt_time = Time.time;
            PT2.sound_g.PlayUncommonSfx(
                "slime_boss_grunt" + UnityEngine.Random.Range(1, 3), _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f));
        }

        switch (new_state)
        {
            case SLIME_STATE.PUDDLE:
                _SetSizeProfile(true);
                _anim.SetInteger(GL.anim, 8);
                StateFn = _STATE_Puddle;
                break;
            // Plays the idle animation and reuses _STATE_Idle, which after 1 s sees SHRINK_1 and
            // moves on to SHRINK_2.
            case SLIME_STATE.SHRINK_1:
                _current_action = SLIME_STATE.SHRINK_1;
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
                break;
            // Recording SHRINK_2 means the next IDLE after rising picks a fresh attack;
            // _STATE_Shrink returns to PUDDLE after 1 s.
            case SLIME_STATE.SHRINK_2:
                _current_action = SLIME_STATE.SHRINK_2;
                _SetSizeProfile(true); //puddle
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.0f, 0.25f, 2, 1);
                PT2.sound_g.PlayUncommonSfx("slime_boss_shrink", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f));
                _anim.SetInteger(GL.anim, 9);
                StateFn = _STATE_Shrink;
                break;
            case SLIME_STATE.RISING_1:
                _cant_reach_counter = 0;
                // Resetting the grunt time here keeps the first grunt at least 2 s after the boss
                // starts rising.
                _last_grunt_time = Time.time;
                PT2.sound_g.PlayUncommonSfx("slime_boss_rise", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f));
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1.5f, 1.0f / 32.0f, 1);
                StateFn = _STATE_Rising1;
                break;
            case SLIME_STATE.RISING_2:
                _last_grunt_time = Time.time;
                _SetSizeProfile(false); //bounding sphere
                _anim.SetInteger(GL.anim, 6);
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.5f, 0.25f, 3, 1);
                StateFn = _STATE_Rising2;
                break;
            case SLIME_STATE.IDLE:
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
                break;
            // Velocity and a new scale are set only when localScale must be reassigned to face the
            // player (animation 1, slide at 4 units per second); otherwise animation 2 plays and
            // the slime stays put.
            case SLIME_STATE.APPROACH_PLAYER:
                if (player_transform.position.x > _transform.position.x)
                {
                    if (enemy_facing_left == true)
                    {
                        _anim.SetInteger(GL.anim, 1);
                        _transform.localScale = GL.flipped_x;
                        _velocity.x = 4.0f;
                    }
                    else
                    {
                        _anim.SetInteger(GL.anim, 2);
                    }
                }
                else //player is to the left
                {
                    if (enemy_facing_left == false)
                    {
                        _anim.SetInteger(GL.anim, 1);
                        _transform.localScale = Vector3.one;
                        _velocity.x = -4.0f;
                    }
                    else
                    {
                        _anim.SetInteger(GL.anim, 2);
                    }
                }
                StateFn = _STATE_ApproachingOrTurning;
                break;
            // SHOOT_1, WHIP_1 and SPIKE_1 share this pattern: remember the action, restart the
            // step count and let the approach loop decide when to attack.
            case SLIME_STATE.SHOOT_1:
                _current_action = SLIME_STATE.SHOOT_1;
                _move_counter = 0;
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
                break;
            case SLIME_STATE.SHOOT_2:
                _anim.SetInteger(GL.anim, 5);
                PT2.sound_g.PlayUncommonSfx("slime_boss_shoot", _transform.position, 1.0f, 0.4f, 1.0f);
                StateFn = _STATE_Attacking;
                // Starting at -2.834 makes _STATE_Attacking return to IDLE about 2.834 s later,
                // the length of the shoot sequence.
                _wait_time = -2.834f;
                break;
            case SLIME_STATE.WHIP_1:
                _current_action = SLIME_STATE.WHIP_1;
                _move_counter = 0;
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
                break;
            // WHIP_2 leaves _current_action at WHIP_1, which lets InformAttackResult recognise a
            // landed whip.
            case SLIME_STATE.WHIP_2:
                _anim.SetInteger(GL.anim, 3);
                PT2.sound_g.PlayUncommonSfx("slime_boss_prepare_atk", _transform.position, 1.0f, 0.4f, 1.15f);
                StateFn = _STATE_Attacking;
                _wait_time = -2.0f;
                break;
            // Entered when a whip lands; idles 1 s and then _STATE_Idle chains straight into
            // SPIKE_2.
            case SLIME_STATE.SPIKE_COMBO:
                _current_action = SLIME_STATE.SPIKE_COMBO;
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
                break;
            case SLIME_STATE.SPIKE_1:
                _current_action = SLIME_STATE.SPIKE_1;
                _move_counter = 0;
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
                break;
            case SLIME_STATE.SPIKE_2:
                // Overwriting SPIKE_COMBO here ends the combo, so the following IDLE picks a new
                // attack instead of spiking again.
                _current_action = SLIME_STATE.SPIKE_2;
                _anim.SetInteger(GL.anim, 4);
                PT2.sound_g.PlayUncommonSfx("slime_boss_prepare_atk", _transform.position, 1.0f, 0.4f, 1.15f);
                StateFn = _STATE_Attacking;
                _wait_time = -2.0f;
                break;
            case SLIME_STATE.DYING:
                PT2.sound_g.PlayUncommonSfx("slime_boss_death", _transform.position, 1.0f, 0.25f, 1.0f);
                _anim.SetInteger(GL.anim, 7);
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.5f, 0.15f, 3, 1);
                StateFn = _STATE_Dying;
                break;
        }
    }

    void _STATE_Shrink()
    {
        if (_wait_time > 1.0f)
        {
            _GoToState(SLIME_STATE.PUDDLE);
        }
    }

    /// <summary>
    /// Ignores the player for the first 1.5 s, then checks a 14 by 2 sight box on both sides every
    /// tenth tick.
    /// </summary>
    void _STATE_Puddle()
    {
        if (_wait_time < 1.5f) return;

        _misc_counter++;
        if (_misc_counter % 10 == 0)
        {
            Collider2D player_obj = GL.E_SightBox(_transform.position, new Vector2(14.0f, 2.0f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER);
            if (player_obj != null)
            {
                _GoToState(SLIME_STATE.RISING_1);
            }
        }
    }

    /// <summary>
    /// Every seventh tick drops one droplet at a random x within 1.5 units of the centre, 0.75
    /// below it; after 1.5 s moves to RISING_2.
    /// </summary>
    void _STATE_Rising1()
    {
        _misc_counter++;
        if (_misc_counter % 7 == 0)
        {
            Vector3 tiny_pos = new Vector3(
                _transform.position.x - 1.5f + 3.0f * UnityEngine.Random.value,
                _transform.position.y - 0.75f, 0.0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, tiny_pos, 1, Vector2.zero, DIRECTION.NONE, _slime_color);
        }

        if (_wait_time > 1.5f)
        {
            _GoToState(SLIME_STATE.RISING_2);
        }
    }

    /// <summary>
    /// Same droplet effect with spread; after 0.8333 s switches to IDLE and bursts six droplets 1.5
    /// units above the centre.
    /// </summary>
    void _STATE_Rising2()
    {
        _misc_counter++;
        if (_misc_counter % 7 == 0)
        {
            Vector3 tiny_pos = new Vector3(
                _transform.position.x - 1.5f + 3.0f * UnityEngine.Random.value,
                _transform.position.y - 0.75f, 0.0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, tiny_pos, 1, 2.0f * Vector2.one, DIRECTION.NONE, _slime_color);
        }

        //transition into IDLE state
        if (_wait_time > 0.8333f)
        {
            _GoToState(SLIME_STATE.IDLE);
            Vector3 little_pos = new Vector3(_transform.position.x, _transform.position.y + 1.5f, 0.0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, little_pos, 6, 2.0f * Vector2.one, DIRECTION.NONE, _slime_color);
        }
    }

    /// <summary>
    /// Waits 1 s, then finishes a shrink or spike combo if one is pending, and otherwise draws the
    /// next attack.
    /// </summary>
    void _STATE_Idle()
    {
        if (_wait_time < 1.0f)
        {
            return;
        }

        if (_current_action == SLIME_STATE.SHRINK_1)
        {
            _GoToState(SLIME_STATE.SHRINK_2);
            return;
        }
        else if (_current_action == SLIME_STATE.SPIKE_COMBO)
        {
            _GoToState(SLIME_STATE.SPIKE_2);
            return;
        }

        _ChooseNextAttack();
    }

    /// <summary>
    /// Called after each approach step, from _STATE_ApproachingOrTurning or animation event 2, with
    /// the counter advanced first.
    /// </summary>
    void _DoAttackOrMoveAgain()
    {
        _move_counter++;

        Transform player_transform = PT2.gale_script.GetTransform();
        float y_dist = Mathf.Abs(player_transform.position.y - _transform.position.y);
        float x_dist = Mathf.Abs(player_transform.position.x - _transform.position.x);
        // The three checks are separate ifs, but none of the states reached here sets SPIKE_1 or
        // SHOOT_1, so at most one block acts per call.
        if (_current_action == SLIME_STATE.WHIP_1)
        {
            // A player closer than 1.5 units counts as out of whip range; for example x_dist 2 is
            // in range and then gives a 75% chance of spiking instead.
            bool attack_in_range = x_dist > 1.5f && x_dist < 13.0f && y_dist < 3.0f;
            if (!attack_in_range && _move_counter < 10)
            {
                // A random extra step makes the slime give up approaching after between 5 and 10
                // steps rather than always 10.
                if (UnityEngine.Random.value > 0.5f)
                {
                    _move_counter++;
                }
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
            }
            else
            {
                // Reached when in range or when the step cap is hit; in the latter case this
                // counts a failure and may shrink instead of attacking.
                if (_IsItTimeToShrink(attack_in_range)) return;

                if (x_dist < 3.5f && UnityEngine.Random.value < 0.75f)
                {
                    _GoToState(SLIME_STATE.SPIKE_2);
                }
                else
                {
                    _GoToState(SLIME_STATE.WHIP_2);
                }
            }
        }
        if (_current_action == SLIME_STATE.SPIKE_1)
        {
            bool attack_in_range = x_dist < 3.5f && y_dist < 4.0f;
            if (!attack_in_range && _move_counter < 10)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    _move_counter++;
                }
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
            }
            else
            {
                if (_IsItTimeToShrink(attack_in_range)) return;

                _GoToState(SLIME_STATE.SPIKE_2);
            }
        }
        if (_current_action == SLIME_STATE.SHOOT_1)
        {
            bool attack_in_range = x_dist < 20.0f && y_dist < 6.0f;
            if (!attack_in_range && _move_counter < 10)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    _move_counter++;
                }
                _GoToState(SLIME_STATE.APPROACH_PLAYER);
            }
            else
            {
                if (_IsItTimeToShrink(attack_in_range)) return;

                _GoToState(SLIME_STATE.SHOOT_2);
            }
        }
    }

    /// <summary>
    /// Example: three forced attacks in a row with the player out of range raise the counter to 3,
    /// which exceeds 2 and sends the slime to SHRINK_1.
    /// </summary>
    bool _IsItTimeToShrink(bool attack_in_range)
    {
        if (attack_in_range)
        {
            _cant_reach_counter = 0;
            return false;
        }

        _cant_reach_counter++;
        if (_cant_reach_counter > 2)
        {
            _GoToState(SLIME_STATE.SHRINK_1);
            return true;
        }
        return false;
    }

    List<SLIME_STATE> move_pool;
    /// <summary>
    /// The pool holds three of each attack and is reshuffled only when empty, so every nine draws
    /// contain exactly three of each type.
    /// </summary>
    void _ChooseNextAttack()
    {
        if (move_pool.Count == 0)
        {
            //three moves for each attack type
            for (int i = 0; i < 3; i++)
            {
                move_pool.Add(SLIME_STATE.WHIP_1);
                move_pool.Add(SLIME_STATE.SPIKE_1);
                move_pool.Add(SLIME_STATE.SHOOT_1);
            }

            //shuffle
            for (int i = 0; i < move_pool.Count; i++)
            {
                SLIME_STATE temp = move_pool[i];
                int randomIndex = UnityEngine.Random.Range(0, move_pool.Count);
                move_pool[i] = move_pool[randomIndex];
                move_pool[randomIndex] = temp;
            }
        }

        SLIME_STATE next_action = move_pool[0];
        move_pool.RemoveAt(0);

        _GoToState(next_action);
    }

    void _STATE_ApproachingOrTurning()
    {
        if (_wait_time > 1.0f)
        {
            _DoAttackOrMoveAgain();
        }
    }

    /// <summary>
    /// Ends an attack once the negative start value set by the attack state climbs past zero.
    /// </summary>
    void _STATE_Attacking()
    {
        if (_wait_time > 0.0f)
        {
            _GoToState(SLIME_STATE.IDLE);
        }
    }

    /// <summary>
    /// Fires five acid spits from 1.5 units above the centre: velocities (-12,3), (-5,5), (0,7),
    /// (5,5) and (12,3), a symmetric fan.
    /// </summary>
    void _CreatePoisonOozes()
    {
        Vector3 ooze_send_pos = new Vector3(
            _transform.position.x, _transform.position.y + 1.5f, 0.0f);

        for (int i = 0; i < 5; i++)
        {
            ProjectileLogic new_ooze_proj = PT2.item_gen.SummonProjectile(ooze_send_pos);
            new_ooze_proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT);

            Vector2 vel;
            if (i == 2)
            {
                vel = new Vector2(0.0f, 7.0f);
            }
            else
            {
                if (i % 2 == 1)
                {
                    vel = new Vector2(-10.0f + (i * 5.0f), 5.0f);
                }
                else
                {
                    vel = new Vector2(-12.0f + (i * 6.0f), 3.0f);
                }
            }
            // The third argument is 70 for rightward spits and 110 otherwise, so the straight-up
            // spit gets 110.
            new_ooze_proj.SetMovement(
                ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                vel,
                vel.x > 0.0f ? 70.0f : 110.0f,
                0.0f,
                -20.0f,
                true,
                0.0f,
                0.0f);
        }
    }

    /// <summary>
    /// A whip connecting with a hurtbox interrupts the whip flow and queues a spike follow-up.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (_current_action == SLIME_STATE.WHIP_1 &&
            attack_result.collided_layer_mask == GL.mask_HURTBOX)
        {
            _GoToState(SLIME_STATE.SPIKE_COMBO);
        }
    }

    public void InformStringEvent(string message)
    {
    }

    /// <summary>
    /// Event ids come from animation clips via SpriteEventScript, so timing of hits, sounds and
    /// decisions follows the animations.
    /// </summary>
    public void InformEvent(int event_id)
    {
        switch (event_id)
        {
            case -2:
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1.5f, 1.0f / 16.0f, 0);
                PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, GL.C_HexToColor(_slime_color), 1.5f, 4);
                break;
            case -1:
                _GoToState(SLIME_STATE.IDLE);
                break;
            case 0:
                _anim.SetInteger(GL.anim, 0);
                break;
            case 1:
                if (_transform.localScale.x > 0.0f)
                {
                    _transform.localScale = GL.flipped_x;
                }
                else
                {
                    _transform.localScale = Vector3.one;
                }
                break;
            case 2:
                _DoAttackOrMoveAgain();
                break;
            // Knock-back angle is 155 or 25 depending on the scale's sign; the sweep checks four
            // points at quarter steps toward a spot 13 units away, for example 3.25, 6.5, 9.75 and
            // 13 units along.
            case 3: //p1 slime attack
                PT2.sound_g.PlayUncommonSfx("p1_slime_attack", _transform.position, 1.0f, 0.7f, 1.0f);
                _hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0.0f ? 155.0f : 25.0f;
                _hitbox.attack_stats.multi_directional_knock = false;
                _hitbox.Activate(0.1f, 0.0f);
                Vector3 sweep_end_pos = new Vector3(
                    _transform.position.x + (_transform.localScale.x < 0.0f ? 13.0f : -13.0f),
                    _transform.position.y - 0.5f, 0.0f);

                for (int i = 1; i <= 4; i++)
                {
                    Vector3 new_sweep_pos = Vector3.Lerp(_transform.position, sweep_end_pos, i / 4.0f);
                    // A cloud puff appears only at points where no water splash was generated.
                    if (!GL.E_GenerateWaterSplash(new_sweep_pos, 1, true, 141, 1.0f, 0.4f))
                    {
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new_sweep_pos, 1, Vector2.one, DIRECTION.UP);
                    }
                }
                break;
            case 4: //light shake
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 1.0f / 32.0f, 0, true);
                break;
            case 5: //face player
                _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? GL.flipped_x : Vector3.one;
                break;
            case 6: //spikes hitbox
                // A 3.56-unit square centred on the slime lasting 0.1 s, using spike stats chosen
                // by variant.
                PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position, new Vector2(3.56f, 3.56f),
                    DB.AT_map["p1_slime_boss_spike" + (_is_poison_type ? "2" : "1")]);
                break;
            case 7: //spike sfx
                PT2.sound_g.PlayUncommonSfx("slime_boss_spike", _transform.position, 1.0f, 0.35f, GL.M_RandomPitch(1.0f, 0.1f));
                break;
            case 8: //whip sfx
                PT2.sound_g.PlayUncommonSfx("slime_boss_whip", _transform.position, 1.0f, 0.35f, GL.M_RandomPitch(1.0f, 0.1f));
                break;
            case 9: //move sfx
                PT2.sound_g.PlayUncommonSfx("slime_boss_move", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f));
                break;
            case 10: //boss jump light shake
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.7f, 1.0f / 32.0f, 0, false);
                break;
            // Spits three projectiles from 1 unit ahead and 1 above the centre, with horizontal
            // speeds 6, 12 and 18 and upward speeds 5, 6 and 7.
            case 11: //fire projectiles
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 1.0f, 0.17f, 2, 1);
                Vector3 send_pos = new Vector3(
                    _transform.position.x + (_transform.localScale.x < 0.0f ? 1.0f : -1.0f),
                    _transform.position.y + 1.0f, 0.0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, send_pos, 6, Vector2.one * 0.3f, DIRECTION.NONE, _slime_color);

                PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1.0f, 0.4f, 1.0f);

                bool firing_left = _transform.localScale.x < 0.0f;
                for (int i = 0; i < 3; i++)
                {
                    ProjectileLogic new_projectile = PT2.item_gen.SummonProjectile(send_pos);
                    new_projectile.SetProjectileType((_is_poison_type) ?
                        ProjectileLogic.PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_2 : ProjectileLogic.PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_1);

                    // Direction follows firing_left; for i = 2 this gives (18, 7) or (-18, 7).
                    Vector2 vel = new Vector2(firing_left ? 6.0f * (i + 1) : (-6.0f) * (i + 1), 5.0f + i);

                    new_projectile.SetMovement(
                        ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN,
                        vel,
                        vel.x > 0.0f ? 70.0f : 110.0f,
                        360.0f * UnityEngine.Random.value,
                        -20.0f,
                        firing_left,
                        firing_left ? -(12 + (i * 6)) : 12 + (i * 6));
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows the damage number and subtracts it from hp; returns true only when hp reaches 0 or
    /// below, for example 150 minus 40 leaves 110 and returns false.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        //slam out the number regardless of whether or not the enemy has iframes
        //  - an attack that deals 0 damage can still transfer knockback and stun!!
        PT2.item_gen.DisplayNumber(_transform.position,
            attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 6, 0.5f * Vector2.one, DIRECTION.NONE, _slime_color);

        hp -= attack_result.final_damage_transferred;
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, 0.12f);
        if (hp > 0) return false;

        // Both boxes are shut off before dying so no further hits land or are dealt.
        _hitbox.Deactivate(0.0f);
        _hurtbox.Activate(false, 0.0f, 0.0f);

        _GoToState(SLIME_STATE.DYING);
        return true;
    }

    /// <summary>
    /// Drips a droplet every seventh tick and finishes after 2.3 s.
    /// </summary>
    void _STATE_Dying()
    {
        _misc_counter++;
        if (_misc_counter % 7 == 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 1, Vector2.one, DIRECTION.NONE, _slime_color);
        }

        if (_wait_time < 2.3f) return;

        if (_is_poison_type)
        {
            //visible poison splash
            PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1.0f, 0.4f, 1.0f);
            _CreatePoisonOozes();
        }

        // Loot drops only when no defeated_GIS command was supplied.
        if (_defeated_GIS == null)
        {
            //give reward
            PT2.item_gen.DropLoot(_transform.position, "P1_SLIME_BOSS", true);
        }

        //write overworld state
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

        Vector3 po = new Vector3(_transform.position.x, _transform.position.y + 3.0f, 0.0f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, po, 12, 2.0f * Vector2.one, DIRECTION.NONE, _slime_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, po, 8, 2.0f * Vector2.one, DIRECTION.NONE, _slime_color);
        PT2.camera_control.ActionShake(0.25f, 1.0f / 16.0f, 2);

        // Clearing StateFn makes the finish run once; the object is recycled 1 s later.
        StateFn = null;
        LeanTween.delayedCall(1.0f, _Exit);
    }

    void _Exit()
    {
        gameObject.Recycle();
    }

    /// <summary>
    /// Order matters: timer, then state logic, then gravity, then movement, so a state's velocity
    /// change takes effect on the same tick.
    /// </summary>
    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;

        if (StateFn != null)
        {
            StateFn();
        }

        _velocity.y += _gravity * Time.deltaTime;
        if (_velocity.y < _terminal_vy)
        {
            _velocity.y = _terminal_vy;
        }

        _mover2.Move(_velocity * Time.deltaTime);

        // Vertical speed is zeroed on floor or ceiling contact so gravity does not build up while
        // the slime rests on the ground.
        if (_mover2.collision_info.above || _mover2.collision_info.below)
        {
            _velocity.y = 0.0f;
        }
    }
}
