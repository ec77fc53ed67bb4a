/*
 * Drives two kinds of passive animal from one MonoBehaviour. InitializePerro or InitializePuki
 * picks the profile, sizes the colliders, sets movement constants, reads saved flags and enters a
 * first state. Each state is a method stored in StateFn. FixedUpdate adds the step time to
 * _wait_time, calls StateFn, then applies gravity and moves through Mover2. The _GoToState methods
 * reset the shared timer and step counter and set velocity, facing, animation and the next
 * StateFn, so each state method measures time since it was entered. Hits raise _hurt_lvl, and
 * higher levels are written to the save file and make the animal flee, fly or charge at the
 * transform cached as _gale_transform.
 */
using System;
using UnityEngine;

//Custom behavior for the "life" state of a "Perro" and "Puki" animal.
public class AnimalLifeLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IGaleJumpable, IMessageInterface
{
    //Puki State
    private enum PUKI_STATE
    {
        IDLE,
        GRAZE,   //not impelmented
        WANDER,
        HURT,
        FRIGHTENED_IDLE,
        FRIGHTENED_RUN,
        ANGERED_IDLE,
        ANGER_CHARGE,
        TACKLE_PREP,
        TACKLE
    }

    /// <summary>
    /// States for the Perro profile; StateFn is only pointed at a Perro state method from inside
    /// _Perro_GoToState.
    /// </summary>
    private enum PERRO_STATE
    {
        NESTING,
        IDLE,
        WALK,
        GRAZE,   //not implemented
        HURT,
        FRIGHTENED_RUN,
        FRIGHTENED_IDLE,
        FLY
    }

    /// <summary>
    /// Selects where ReceiveAttackResult and ReceiveGalesJump route. It holds P1_PUKI, the first
    /// value, until an Initialize method sets it.
    /// </summary>
    private enum PROFILE
    {
        P1_PUKI,
        P1_PERRO
    }

    private PROFILE _type;

    private Transform _transform;
    /// <summary>
    /// Cached once at initialization from PT2.gale_script. Every distance, flee and charge decision
    /// is measured against this transform's position.
    /// </summary>
    private Transform _gale_transform;
    /// <summary>
    /// Serves both as the movement box for Mover2 and as the source of the corners that
    /// _ScanForJump casts from. Each profile resizes it.
    /// </summary>
    private BoxCollider2D _platbox;
    private Hurtbox _hurtbox;
    private Hitbox _hitbox;
    private SpriteRenderer _sprite;
    private Animator _anim;
    private Mover2 _mover2;
    /// <summary>
    /// Added to _velocity.y on each FixedUpdate step. It is -30 normally, set to 0 on entering FLY,
    /// and restored once the flight's first 2 s are over.
    /// </summary>
    private float _gravity;
    /// <summary>
    /// Lower clamp on falling speed, -13 units per second for both profiles.
    /// </summary>
    private float _terminal_vy;
    /// <summary>
    /// Persistent velocity in units per second. State methods change it, and FixedUpdate scales it
    /// by the step time before moving.
    /// </summary>
    private Vector3 _velocity;
    /// <summary>
    /// Patrol bounds. Only their x values are read, when WALK or WANDER decide whether to turn
    /// back.
    /// </summary>
    private Vector3 _field_leftside;
    private Vector3 _field_rightside;

    //general-purpose function pointer for AI state
    private Action StateFn;

    /// <summary>
    /// Prefix for saved keys; the suffixes escape, scared and angry are appended for OC_Write and
    /// OC_Exists, so a reinitialized animal resumes its hurt level.
    /// </summary>
    private string _object_code;
    /// <summary>
    /// Instruction string that runs once when the hurt level passes 3, then is set to null so later
    /// hits do not run it again.
    /// </summary>
    private string _gis_cmd;
    /// <summary>
    /// Seconds since the last state change, because each _GoToState sets it to 0. Some transitions
    /// preset it to shorten or lengthen the state.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Step counter, reset on every state change. It spaces checks, jumps and particles by
    /// FixedUpdate calls rather than by seconds.
    /// </summary>
    private int _misc_count;
    /// <summary>
    /// Hits taken, or a level restored from saved flags. Levels 0–1 are calm, 2–3 are frightened,
    /// and 4 or more are escaped for a Perro and angry for a Puki.
    /// </summary>
    private int _hurt_lvl;
    /// <summary>
    /// For a Perro, this counts droppings while flying, capped at 3, and counts one-second checks
    /// while running away.
    /// </summary>
    private int _poo_count;

    /// <summary>
    /// Caches components. The Animator is taken from the object holding the child SpriteRenderer,
    /// so both must sit on the same object.
    /// </summary>
    private void Awake()
    {
        _transform = transform;
        _platbox = GetComponent<BoxCollider2D>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _anim = _sprite.GetComponent<Animator>();
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
        _mover2 = GetComponent<Mover2>();
    }

    /// <summary>
    /// Must run after Awake, because it uses the cached components. The instructions string is
    /// either "nesting,&lt;id&gt;" or two comma-separated vectors for GIS_ParseVec that give the
    /// patrol bounds.
    /// </summary>
    public void InitializePerro(string instructions, string gis_cmd, string object_code)
    {
        _type = PROFILE.P1_PERRO;
        _object_code = object_code;
        _gis_cmd = gis_cmd;
        _gale_transform = PT2.gale_script.GetTransform();
        _terminal_vy = -13.0f;
        _gravity = -30.0f;
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        gameObject.tag = GL.tag_enemy_ghost;
        _platbox.size = new Vector2(0.625f, 15.0f / 16.0f);
        _platbox.offset = Vector2.zero;
        _hurtbox.SetColliderSize(new Vector2(0.8f, 1.0f), Vector2.zero);
        _hurtbox.poise = 1.0f;
        // The escape flag is checked before scared, so an animal that carries both flags resumes
        // at level 4.
        if (PT2.save_file.OC_Exists(_object_code + "escape") == true)
        {
            //they have been "freed"
            _hurt_lvl = 4;
            _Perro_GoToState(PERRO_STATE.FRIGHTENED_IDLE);
        }
        else if (PT2.save_file.OC_Exists(_object_code + "scared") == true)
        {
            //frightened for life
            _hurt_lvl = 2;
            _Perro_GoToState(PERRO_STATE.FRIGHTENED_IDLE);
        }
        else
        {
            _hurt_lvl = 0;
            _Perro_GoToState(PERRO_STATE.IDLE);
        }
        // Set after the state change because _Perro_GoToState zeroes _wait_time. A head start of
        // up to 2 s makes the first idle end sooner, so animals placed together do not act in
        // step. A nesting Perro has it reset again by its state change below.
        _wait_time = 2.0f * UnityEngine.Random.value; //put them out of sync

        if (instructions.StartsWith("nesting") == true)
        {
            //[nesting,0]
            int nest_id = int.Parse(instructions.Split(',')[1]);
            bool show_loot = true;
            if( show_loot == true )
            {
                _Perro_GoToState(PERRO_STATE.NESTING);
            }
            // A nesting Perro gets a fixed range of 3 units either side of its spawn point instead
            // of parsed bounds; for example, a spawn at x 10 gives 7 and 13.
            _field_leftside = new Vector3(_transform.position.x - 3.0f, _transform.position.y, 0.0f);
            _field_rightside = new Vector3(_transform.position.x + 3.0f, _transform.position.y, 0.0f);
        }
        else
        {
            string[] range_ins = instructions.Split(',');
            // The parsed bounds are pulled 0.4 units inward, so vectors at x 2 and 12 give turn
            // points at 2.4 and 11.6.
            _field_leftside = PT2.GIS_ParseVec(range_ins[0]) + new Vector3(0.4f, 0.0f, 0.0f);
            _field_rightside = PT2.GIS_ParseVec(range_ins[1]) + new Vector3(-0.4f, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Every Perro transition passes through here. The timer and step counter are cleared first,
    /// then the chosen case sets motion, animation and StateFn.
    /// </summary>
    private void _Perro_GoToState(PERRO_STATE new_state)
    {
        _wait_time = 0.0f;
        _misc_count = 0;
        switch (new_state)
        {
            case PERRO_STATE.HURT:
                _anim.SetInteger(GL.anim, 15);
                ++_hurt_lvl;
                // StateFn still holds the previous state at this point, so loot drops only when
                // the hit lands while the Perro is nesting.
                if (StateFn == _STATE_PerroNesting)
                {
                    PT2.item_gen.DropLoot(_transform.position, "P1_PERRO", true);
                }
                // Starting from 0, hits one to four give levels 1 to 4. The second hit writes
                // scared and the fourth writes escape.
                if (_hurt_lvl > 3)
                {
                    PT2.save_file.OC_Write(_object_code + "escape");
                    // Presetting the timer shortens recovery in _STATE_PerroHurt, which waits for
                    // 1.5 s. Recovery takes 0.5 s here, 0.75 s when scared, and the full 1.5 s at
                    // level 1.
                    _wait_time = 1.0f;

                    //also unlock B
                    if (string.IsNullOrEmpty(_gis_cmd) == false)
                    {
                        PT2.GIS_ProcessInstructions(_gis_cmd, _transform.position);
                        _gis_cmd = null;
                    }
                }
                else if (_hurt_lvl > 1)
                {
                    PT2.save_file.OC_Write(_object_code + "scared");
                    _wait_time = 0.75f;
                }

                StateFn = _STATE_PerroHurt;
                break;
            case PERRO_STATE.NESTING:
                _velocity.x = 0.0f;
                _anim.SetInteger(GL.anim, 10);
                StateFn = _STATE_PerroNesting;
                break;
            case PERRO_STATE.IDLE:
                _velocity.x = 0.0f;
                _anim.SetInteger(GL.anim, 10);
                if (UnityEngine.Random.value < 0.5f)
                {
                    PT2.sound_g.PlayUncommonSfx(UnityEngine.Random.value < 0.5f ? "p1_perro_chatter1" : "p1_perro_chatter2",
                                               _transform.position,
                                               1.0f,
                                               0.7f,
                                               GL.M_RandomPitch(1.0f, 0.1f),
                                               0.35f * UnityEngine.Random.value);
                }
                StateFn = _STATE_PerroIdle;
                break;
            case PERRO_STATE.WALK:
                // The direction is random unless the Perro is outside the patrol bounds, where it
                // is sent back inward. For example, at x 14 with a right bound of 13 it walks left
                // at 2.5.
                bool flip = UnityEngine.Random.value < 0.5f;
                if (_transform.position.x > _field_rightside.x)
                {
                    flip = false;
                }
                else if (_transform.position.x < _field_leftside.x)
                {
                    flip = true;
                }
                if (flip == true)
                {
                    // Movement code pairs Vector3.one with a positive _velocity.x and GL.flipped_x
                    // with a negative one.
                    _transform.localScale = Vector3.one;
                    _velocity.x = 2.5f;
                }
                else
                {
                    _transform.localScale = GL.flipped_x;
                    _velocity.x = -2.5f;
                }
                _anim.SetInteger(GL.anim, 11);
                StateFn = _STATE_PerroWalk;
                break;
            case PERRO_STATE.FRIGHTENED_IDLE:
                _velocity.x = 0.0f;
                _anim.SetInteger(GL.anim, 10);
                StateFn = _STATE_PerroFrightIdle;
                break;
            case PERRO_STATE.FRIGHTENED_RUN:
                // Runs away from _gale_transform at 6 units per second. _poo_count is reset
                // because _STATE_PerroFrightRun reuses it to count its checks.
                if (_gale_transform.position.x > _transform.position.x)
                {
                    _velocity.x = -6.0f;
                    _transform.localScale = GL.flipped_x;
                }
                else
                {
                    _velocity.x = 6.0f;
                    _transform.localScale = Vector3.one;
                }
                _anim.SetInteger(GL.anim, 12);
                _poo_count = 0;
                PT2.sound_g.PlayUncommonSfx("p1_perro_fly", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.3f, 0.1f), 0.35f* UnityEngine.Random.value);
                StateFn = _STATE_PerroFrightRun;
                break;
            case PERRO_STATE.FLY:
                if (UnityEngine.Random.value < 0.5f)
                {
                    _velocity.x = 6.0f;
                    _transform.localScale = Vector3.one;
                }
                else
                {
                    _velocity.x = -6.0f;
                    _transform.localScale = GL.flipped_x;
                }
                // Gravity is switched off, and _STATE_PerroFly holds the upward speed at 4 for the
                // first 2 s of the flight.
                _gravity = 0.0f;
                _velocity.y = 4.0f;
                _anim.SetInteger(GL.anim, 13);
                PT2.sound_g.PlayUncommonSfx("p1_perro_fly", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f), 0.35f * UnityEngine.Random.value);
                _poo_count = 0;
                StateFn = _STATE_PerroFly;
                break;  
        }
    }

    //returns true if we should start fleeing
    private bool _Perro_HostilesNearby()
    {
        //are enemies nearby?
        if (_hurt_lvl > 3)
        {
            // At level 4 and above, the trigger distance is 8 units and the response is FLY. At
            // levels 2–3, it is 5 units and FRIGHTENED_RUN. Levels 0–1 never react.
            if (Vector2.Distance(_gale_transform.position, _transform.position) < 8.0f)
            {
                // The transition happens here, so callers change state themselves only when this
                // returns false; otherwise they would overwrite the flee state.
                _Perro_GoToState( PERRO_STATE.FLY);
                return true;
            }
        }
        else if (_hurt_lvl > 1)
        {
            if (Vector2.Distance(_gale_transform.position, _transform.position) < 5.0f)
            {
                _Perro_GoToState(PERRO_STATE.FRIGHTENED_RUN);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Nothing happens while airborne. Once grounded, horizontal knock-back is scaled by 0.85 each
    /// step, and the state ends at the first grounded step after _wait_time passes 1.5.
    /// </summary>
    private void _STATE_PerroHurt()
    {
        if (_mover2.collision_info.below == true)
        {
            _velocity.x *= 0.85f;
            if (_wait_time > 1.5f)
            {
                //the choice is to remain in fear or overcome with anger
                if (_hurt_lvl > 3)
                {
                    _Perro_GoToState(PERRO_STATE.FLY);
                }
                else if (_hurt_lvl > 1)
                {
                    _Perro_GoToState(PERRO_STATE.FRIGHTENED_RUN);
                }
                else
                {
                    _Perro_GoToState(PERRO_STATE.IDLE);
                }
            }
        }
    }
    /// <summary>
    /// Nesting never ends by itself; only a hit moves it on, through _Perro_AttackResult. Every 4 s
    /// it may chatter, and it resets the timer directly without changing state.
    /// </summary>
    private void _STATE_PerroNesting()
    {
        if (_wait_time > 4.0f)
        {
            _wait_time = 0.0f;
            if(UnityEngine.Random.value < 0.5f)
            {
                PT2.sound_g.PlayUncommonSfx(UnityEngine.Random.value < 0.5f ? "p1_perro_chatter1" : "p1_perro_chatter2",
                                           _transform.position,
                                           1.0f,
                                           0.7f,
                                           GL.M_RandomPitch(1.0f, 0.1f),
                                           0.35f * UnityEngine.Random.value);
            }
        }
    }
    /// <summary>
    /// After 2 s of idling, a Perro walks unless _Perro_HostilesNearby has already switched it to a
    /// flee state.
    /// </summary>
    private void _STATE_PerroIdle()
    {
        if(_wait_time > 2.0f )
        {
            if (_Perro_HostilesNearby() == false)
            {
                _Perro_GoToState(PERRO_STATE.WALK);
            }
        }
    }
    /// <summary>
    /// Walking and idling alternate every 2 s. In between, every 11th step (when the counter passes
    /// 10) rechecks for threats and, if there are none, calls _ScanForJump.
    /// </summary>
    private void _STATE_PerroWalk()
    {
        if (_wait_time > 2.0f)
        {
            if (_Perro_HostilesNearby() == false)
            {
                _Perro_GoToState(PERRO_STATE.IDLE);
            }
            return;
        }
        ++_misc_count;
        if (_misc_count > 10)
        {
            if (_Perro_HostilesNearby() == false)
            {
                _ScanForJump();
            }
            _misc_count = 0;
        }
    }
    /// <summary>
    /// Every 20 steps this emits a particle and runs again if _gale_transform is within 5 units. At
    /// level 4 and above, half of those escapes become FLY. After 5 s undisturbed it returns to
    /// IDLE, whose own check can start it fleeing again.
    /// </summary>
    private void _STATE_PerroFrightIdle()
    {
        ++_misc_count;
        if (_misc_count >= 20)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                                                        _transform.position,
                                                        1,
                                                        Vector2.zero,
                                                        DIRECTION.NONE,
                                                        "00aeef");
            if (Vector2.Distance(_transform.position, _gale_transform.position) < 5.0f)
            {
                //run away again
                if ((_hurt_lvl > 3) && (UnityEngine.Random.value < 0.5f))
                {
                    _Perro_GoToState(PERRO_STATE.FLY);
                }
                else
                {
                    _Perro_GoToState(PERRO_STATE.FRIGHTENED_RUN);
                }
                return;
            }
        }

        if (_wait_time > 5.0f)
        {
            _Perro_GoToState(PERRO_STATE.IDLE);
        }
    }
    /// <summary>
    /// The timer is reset to 1.0 rather than 0, so after the first check at 2 s the later checks
    /// come every 1 s. The fifth check, about 6 s in, switches to FLY unless being more than 10
    /// units away has already ended the run.
    /// </summary>
    private void _STATE_PerroFrightRun()
    {
        if (_wait_time > 2.0f)
        {
            _wait_time = 1.0f;
            ++_poo_count;
            if (_poo_count > 4)
            {
                _Perro_GoToState(PERRO_STATE.FLY);
                return;
            }
            else if (Vector2.Distance(_gale_transform.position, _transform.position) > 10.0f)
            {
                _Perro_GoToState(PERRO_STATE.FRIGHTENED_IDLE);
                return;
            }
        }
        ++_misc_count;
        // On the 9th step of each 12-step cycle, if _gale_transform is within 2 units, a coin flip
        // reverses the direction of the run.
        if (_misc_count == 9)
        {
            if ((UnityEngine.Random.value > 0.5f) && Vector2.Distance(_transform.position, _gale_transform.position) < 2.0f)
            {
                if (_transform.localScale.x > 0.0f)
                {
                    _velocity.x = -6.0f;
                    _transform.localScale = GL.flipped_x;
                }
                else
                {
                    _velocity.x = 6.0f;
                    _transform.localScale = Vector3.one;
                }
            }
        }
        // Jump scans run on steps 6 and 12. The counter is then reset, giving one particle every
        // 12 steps.
        if (_misc_count == 6 || _misc_count == 12)
        {
            _ScanForJump();
        }
        if (_misc_count >= 12)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                                                        _transform.position,
                                                        1,
                                                        Vector2.zero,
                                                        DIRECTION.NONE,
                                                        "00aeef");
        }
    }
    /// <summary>
    /// For the first 2 s the upward speed is held at 4, and gravity is 0 so FixedUpdate leaves it
    /// unchanged. After that gravity returns, and landing ends the flight in FRIGHTENED_IDLE.
    /// </summary>
    private void _STATE_PerroFly()
    {
        if (_wait_time > 2.0f)
        {
            _gravity = -30.0f;
 
            if (_mover2.collision_info.below == true)
            {
                _Perro_GoToState( PERRO_STATE.FRIGHTENED_IDLE);
            }
        }
        else
        {
            _velocity.y = 4.0f;
        }

        // A dropping needs 0.4 s of flight, fewer than 3 already dropped, and a counter divisible
        // by 6; since the counter wraps at 12, that means values 0 and 6. A 2 by 10 sight box
        // below must also find something on the player mask.
        if (_wait_time > 0.4f && _poo_count < 3 && _misc_count % 6 == 0)
        {
            if (GL.E_SightBox(_transform.position, new Vector2(2.0f, 10.0f), DIRECTION.DOWN, GL.mask_PLAYER) != null)
            {
                ++_poo_count;
                PT2.sound_g.PlayUncommonSfx("p1_cartoon_drop",
                                            _transform.position,
                                            1.0f,
                                            0.5f,
                                            1.1f,
                                            0.0f);
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, 0.25f, 1, LeanTweenType.linear, null);
                // The projectile spawns 0.4 units below the body, falls under its own settings,
                // and is given a random sprite angle.
                ProjectileLogic new_poo = PT2.item_gen.SummonProjectile(new Vector3(_transform.position.x, _transform.position.y - 0.4f, 0.0f));
                new_poo.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_PERRO_POO);
                new_poo.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, new Vector2(0.0f, -1.0f), 270.0f, 0.0f, -15.0f, true, 0.0f, 0.0f).OuterMod_SpriteAngle(360.0f * UnityEngine.Random.value);
            }
        }

        ++_misc_count;
        if (_misc_count >= 12)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                                                        _transform.position,
                                                        1,
                                                        Vector2.zero,
                                                        DIRECTION.NONE,
                                                        "00aeef");
        }
    }
    /// <summary>
    /// A flying Perro still shakes and plays the hurt sound, but it keeps its velocity and state,
    /// so hits do not raise its hurt level mid-flight.
    /// </summary>
    private bool _Perro_AttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear, null);
        PT2.sound_g.PlayUncommonSfx("p1_perro_hurt", _transform.position, 1.0f, 0.5f, 1.0f, 0.0f);
        if (StateFn != _STATE_PerroFly)
        {
            // Knock-back replaces the whole velocity, including y. The Perro's scale is set
            // against the push, so a push with positive x gives it GL.flipped_x.
            _velocity = attack_result.knock_back;
            if (attack_result.knock_back.x > 0.0f)
            {
                _transform.localScale = GL.flipped_x;
            }
            else
            {
                _transform.localScale = Vector3.one;
            }
            _Perro_GoToState(PERRO_STATE.HURT);
        }
        return false;
    }

    /// <summary>
    /// Works like InitializePerro but always expects two comma-separated vectors, with the same
    /// 0.4-unit inset; fewer than two fields makes the array index throw. It also sizes the hitbox
    /// used when charging and tackling.
    /// </summary>
    public void InitializePuki(string move_range_instructions, string gis_cmd, string object_code)
    {
        _type = PROFILE.P1_PUKI;
        _gis_cmd = gis_cmd;
        _object_code = object_code;
        _gale_transform = PT2.gale_script.GetTransform();
        _terminal_vy = -13.0f;
        _gravity = -30.0f;

        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
        tag = GL.tag_enemy_pass;
        string[] range_ins = move_range_instructions.Split(',');
        _field_leftside = PT2.GIS_ParseVec(range_ins[0]) + new Vector3(0.4f, 0.0f, 0.0f);
        _field_rightside = PT2.GIS_ParseVec(range_ins[1]) + new Vector3(-0.4f, 0.0f, 0.0f);

        _platbox.size = Vector2.one;
        _platbox.offset = new Vector2(0.0f, 0.0625f);

        // The hurtbox copies the movement box's 1 by 1 size and 0.0625 offset.
        _hurtbox.SetColliderSize(_platbox.size, _platbox.offset);
        _hitbox.SetColliderSize(true, 1.0f, 0.8f, new Vector2(0.1f, 0.0625f));
        _hurtbox.poise = 2.0f;

        // A saved angry flag restores level 4 and starts the Puki in ANGERED_IDLE; it is checked
        // ahead of the scared flag.
        if (PT2.save_file.OC_Exists(_object_code + "angry") == true)
        {
            _hurt_lvl = 4;
            _Puki_GoToState( PUKI_STATE.ANGERED_IDLE);
        }
        else if (PT2.save_file.OC_Exists(_object_code + "scared") == true)
        {
            _hurt_lvl = 2;
            _Puki_GoToState(PUKI_STATE.FRIGHTENED_IDLE);
        }
        else
        {
            _hurt_lvl = 0;
            _wait_time = 2.0f * UnityEngine.Random.value; //put them out of sync
            _Puki_GoToState(PUKI_STATE.IDLE);
        }
    }

    /// <summary>
    /// Clears the tint and disables the hitbox on every entry except ANGER_CHARGE and TACKLE_PREP,
    /// so a charge's active hitbox stays on through the wind-up into the tackle.
    /// </summary>
    private void _Puki_GoToState(PUKI_STATE new_state)
    {
        _wait_time = 0.0f;
        _misc_count = 0;
        if ((new_state != PUKI_STATE.ANGER_CHARGE)
        && (new_state != PUKI_STATE.TACKLE_PREP))
        {
            _sprite.color = Color.white;
            _hitbox.Deactivate();
        }

        switch (new_state)
        {
            case PUKI_STATE.HURT:
                _anim.SetInteger(GL.anim, 5);
                ++_hurt_lvl;
                // Counts the same way as the Perro: the second hit writes scared and the fourth
                // writes angry. Both branches preset 0.75 s, so recovery takes 0.75 s instead of
                // 1.5 s.
                if (_hurt_lvl > 3)
                {
                    PT2.save_file.OC_Write(_object_code + "angry");
                    _wait_time = 0.75f;

                    if (string.IsNullOrEmpty(_gis_cmd) == false)
                    {
                        PT2.GIS_ProcessInstructions(_gis_cmd, _transform.position);
                        _gis_cmd = null;
                    }
                }
                else if (_hurt_lvl > 1)
                {
                    PT2.save_file.OC_Write(_object_code + "scared");
                    _wait_time = 0.75f;
                }
                StateFn = _STATE_PukiHurt;
                break;
            case PUKI_STATE.IDLE:
                _velocity.x = 0.0f;
                if (UnityEngine.Random.value < 0.4f)
                {
                    // Random.Range with int arguments excludes the upper bound, so the clip suffix
                    // is 1 or 2.
                    PT2.sound_g.PlayUncommonSfx("p1_puki_bleat" + UnityEngine.Random.Range(1, 3), _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.2f), 0.0f);
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.5f, 0.15f, 1, 2, true, LeanTweenType.linear, null);
                }
                // Only a calm Puki, below level 2, can take this 30% branch. The -2 s preset makes
                // this idle last 4 s before _STATE_PukiIdle moves on.
                if (_hurt_lvl < 2 && UnityEngine.Random.value < 0.3f)
                {
                    //ghost
                    _anim.SetInteger(GL.anim, 6);
                    _wait_time = -2.0f;
                }
                else
                {
                    _anim.SetInteger(GL.anim, 0);
                }
                StateFn = _STATE_PukiIdle;
                break;
            case PUKI_STATE.GRAZE:
                break;
            case PUKI_STATE.WANDER:
                // The Puki keeps its current facing unless it is past the bound in that direction.
                // Its speed then follows the facing: 3 for a positive x scale, -3 otherwise.
                if (_transform.localScale.x > 0.0f)
                {
                    if (_transform.position.x > _field_rightside.x)
                    {
                        _transform.localScale = GL.flipped_x;
                    }
                }
                else
                {
                    if (_transform.position.x < _field_leftside.x)
                    {
                        _transform.localScale = Vector3.one;
                    }
                }
                _velocity.x = _transform.localScale.x > 0.0f ? 3.0f : -3.0f;
                _anim.SetInteger(GL.anim, 1);
                StateFn = _STATE_PukiWander;
                break;
            case PUKI_STATE.FRIGHTENED_IDLE:
                _velocity.x = 0.0f;
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_PukiFrightIdle;
                break;
            case PUKI_STATE.FRIGHTENED_RUN:
                // Runs at 8 units per second away from _gale_transform.
                if (_gale_transform.position.x > _transform.position.x)
                {
                    _velocity.x = -8.0f;
                    _transform.localScale = GL.flipped_x;
                }
                else
                {
                    _velocity.x = 8.0f;
                    _transform.localScale = Vector3.one;
                }
                _anim.SetInteger(GL.anim, 2);
                StateFn = _STATE_PukiFrightRun;
                break;
            case PUKI_STATE.ANGERED_IDLE:
                _anim.SetInteger(GL.anim, 0);
                _velocity.x = 0.0f;
                StateFn = _STATE_PukiAngeredIdle;
                break;
            case PUKI_STATE.ANGER_CHARGE:
                // Charges toward _gale_transform at 9 units per second, with the body slam stats
                // and a tint. The hitbox stays on until a later state change other than
                // TACKLE_PREP turns it off.
                if (_gale_transform.position.x > _transform.position.x)
                {
                    _velocity.x = 9.0f;
                    _transform.localScale = Vector3.one;
                }
                else
                {
                    _velocity.x = -9.0f;
                    _transform.localScale = GL.flipped_x;
                }
                _anim.SetInteger(GL.anim, 3);
                StateFn = _STATE_PukiAngeredRun;
                _hitbox.attack_stats = DB.AT_map["p1_puki_body_slam"];
                _sprite.color = GL.C_HexToColor("ff9292");
                _hitbox.Activate( 5.0f);
                break;
            case PUKI_STATE.TACKLE_PREP:
                _anim.SetInteger(GL.anim, 7);
                PT2.sound_g.PlayUncommonSfx("slide", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f), 0.0f);
                StateFn = _STATE_PukiTacklePrep;
                break;
            case PUKI_STATE.TACKLE:
                _anim.SetInteger(GL.anim, 4);
                _hitbox.attack_stats = DB.AT_map["p1_puki_tackle"];
                // Launches toward _gale_transform at 18 across and 8.5 up. The knock-back angle is
                // mirrored by side: 30 degrees to the right, 150 (180 minus 30) to the left.
                if (_gale_transform.position.x > _transform.position.x)
                {
                    _velocity.x = 18.0f;
                    _transform.localScale = Vector3.one;
                    _hitbox.attack_stats.knock_back_angle = 30.0f;
                }
                else
                {
                    _velocity.x = -18.0f;
                    _transform.localScale = GL.flipped_x;
                    _hitbox.attack_stats.knock_back_angle = 150.0f;
                }
                _velocity.y = 8.5f;
                StateFn = _STATE_PukiTackle;
                _sprite.color = GL.C_HexToColor("ff9292");
                PT2.sound_g.PlayCommonSfx(107, _transform.position, 1.0f, 0.3f, 0.8f);
                _hitbox.Activate( 5.0f);
                break;
        }
    }

    /// <summary>
    /// Uses the same grounded recovery as the Perro, but level 4 and above turns to ANGER_CHARGE
    /// instead of flight.
    /// </summary>
    private void _STATE_PukiHurt()
    {
        if (_mover2.collision_info.below == true)
        {
            _velocity.x *= 0.85f;
            if (_wait_time > 1.5f)
            {
                //the choice is to remain in fear or overcome with anger
                if (_hurt_lvl > 3)
                {
                    _Puki_GoToState(PUKI_STATE.ANGER_CHARGE);
                }
                else if (_hurt_lvl > 1)
                {
                    _Puki_GoToState(PUKI_STATE.FRIGHTENED_RUN);
                }
                else
                {
                    _Puki_GoToState( PUKI_STATE.IDLE);
                }
            }
        }
    }
    /// <summary>
    /// After 2 s of idling (4 s after the -2 preset), a Puki wanders unless a threat check has
    /// already changed its state.
    /// </summary>
    private void _STATE_PukiIdle()
    {
        if (_wait_time > 2.0f)
        {
            if (_Puki_HostilesNearby() == false)
            {
                _Puki_GoToState(PUKI_STATE.WANDER);
            }
        }
    }
    /// <summary>
    /// Follows the same pattern as the Perro's frightened idle, without the flight option.
    /// </summary>
    private void _STATE_PukiFrightIdle()
    {
        ++_misc_count;
        if (_misc_count >= 20)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                                                        _transform.position,
                                                        1,
                                                        Vector2.zero,
                                                        DIRECTION.NONE,
                                                        "00aeef");
            if (Vector2.Distance(_transform.position, _gale_transform.position) < 5.0f)
            {
                //run away again
                _Puki_GoToState(PUKI_STATE.FRIGHTENED_RUN);
                return;
            }
        }

        if (_wait_time > 5.0f)
        {
            _Puki_GoToState(PUKI_STATE.IDLE);
        }
    }
    /// <summary>
    /// Unlike the Perro's run, this never escalates. It ends only when _gale_transform is more than
    /// 10 units away, checked every 1 s after the first 2 s.
    /// </summary>
    private void _STATE_PukiFrightRun()
    {
        if (_wait_time > 2.0f)
        {
            _wait_time = 1.0f;
            if (Vector2.Distance(_gale_transform.position, _transform.position) > 10.0f)
            {
                _Puki_GoToState( PUKI_STATE.FRIGHTENED_IDLE);
                return;
            }
        }
        ++_misc_count;
        if (_misc_count == 9)
        {
            if ((UnityEngine.Random.value > 0.5f) && Vector2.Distance(_transform.position, _gale_transform.position) < 2.0f)
            {
                if (_transform.localScale.x > 0.0f)
                {
                    _velocity.x = -8.0f;
                    _transform.localScale = GL.flipped_x;
                }
                else
                {
                    _velocity.x = 8.0f;
                    _transform.localScale = Vector3.one;
                }
            }
        }
        // Steps 6 and 12 scan for jumps. The reset and particle sit inside this block, so the
        // counter still wraps at 12.
        if (_misc_count == 6 || _misc_count == 12)
        {
            _ScanForJump();
            if (_misc_count >= 12)
            {
                _misc_count = 0;
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                                                            _transform.position,
                                                            1,
                                                            Vector2.zero,
                                                            DIRECTION.NONE,
                                                            "00aeef");
            }
        }
    }
    /// <summary>
    /// Slides toward a stop, losing 10% of horizontal speed per step, for 0.6 s before the tackle.
    /// </summary>
    private void _STATE_PukiTacklePrep()
    {
        _velocity.x *= 0.9f;
        if (_wait_time > 0.6f)
        {
            //tackle
            _Puki_GoToState(PUKI_STATE.TACKLE);
        }
    }
    /// <summary>
    /// The hitbox and tint end once horizontal speed falls below 10. Starting from 18, six grounded
    /// steps of 0.9 friction leave about 9.57.
    /// </summary>
    private void _STATE_PukiTackle()
    {
        if (_hitbox.isActiveAndEnabled == true && Mathf.Abs(_velocity.x) < 10.0f)
        {
            _hitbox.Deactivate();
            _sprite.color = Color.white;
        }
        if (_mover2.collision_info.below == true)
        {
            _velocity.x *= 0.9f; //friction
        }

        // The state ends only when both conditions hold: 1 s has passed and horizontal speed is
        // below 1.
        if (_wait_time > 1.0f)
        {
            if (Mathf.Abs(_velocity.x) < 1.0f)
            {
                //if shot from cannon, carry on
                _Puki_GoToState(PUKI_STATE.ANGERED_IDLE);
            }
        }
    }
    /// <summary>
    /// A charge lasts at most 2 s. Every 13th step (when the counter passes 12) it puffs particles
    /// and growls, then tackles if a 6 by 2 sight box ahead finds the player mask. Otherwise it
    /// tries a jump and, if still grounded, re-aims at _gale_transform at 9.
    /// </summary>
    private void _STATE_PukiAngeredRun()
    {
        if (_wait_time > 2.0f)
        {
            _Puki_GoToState(PUKI_STATE.ANGERED_IDLE);
            return;
        }

        ++_misc_count;
        if (_misc_count > 12)
        {
            _misc_count = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                        _transform.position,
                                                        -1,
                                                        0.5f * Vector2.one,
                                                        DIRECTION.UP,
                                                        "ff0000");
            PT2.sound_g.PlayUncommonSfx("p1_puki_mad",
                                        _transform.position,
                                        1.0f,
                                        0.4f,
                                        1.0f,
                                        0.0f);

            if (GL.E_SightBox(_transform.position,
                                                    new Vector2(6.0f, 2.0f),
                                                    _transform.localScale.x > 0.0f ? DIRECTION.RIGHT : DIRECTION.LEFT,
                                                    GL.mask_PLAYER) != null)
            {
                _Puki_GoToState(PUKI_STATE.TACKLE_PREP);
                return;
            }

            _ScanForJump();
            // _ScanForJump clears collision_info.below when it jumps, so a Puki that has just
            // jumped keeps its direction for this step.
            if (_mover2.collision_info.below == true)
            {
                //turn around
                if (_gale_transform.position.x > _transform.position.x)
                {
                    _velocity.x = 9.0f;
                    _transform.localScale = Vector3.one;
                }
                else
                {
                    _velocity.x = -9.0f;
                    _transform.localScale = GL.flipped_x;
                }
            }
        }
    }
    /// <summary>
    /// Returns to IDLE after 5 s; _hurt_lvl stays at 4, so later threat checks can still start
    /// charges. Every 30 steps it calls _Puki_HostilesNearby, ignoring the result; the call may
    /// itself switch to ANGER_CHARGE.
    /// </summary>
    private void _STATE_PukiAngeredIdle()
    {
        if (_wait_time > 5.0f)
        {
            _Puki_GoToState( PUKI_STATE.IDLE);
        }
        ++_misc_count;
        if (_misc_count > 29)
        {
            _misc_count = 0;
            _Puki_HostilesNearby();
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                                        _transform.position,
                                                        -1,
                                                        0.5f * Vector2.one,
                                                        DIRECTION.UP,
                                                        "ff0000");
        }
    }
    /// <summary>
    /// Mirrors _STATE_PerroWalk: wandering and idling alternate every 2 s, with threat checks and
    /// jump scans every 11 steps.
    /// </summary>
    private void _STATE_PukiWander()
    {
        if (_wait_time > 2.0f)
        {
            if (_Puki_HostilesNearby() == false)
            {
                _Puki_GoToState(PUKI_STATE.IDLE);
            }
            return;
        }
        ++_misc_count;
        if (_misc_count > 10)
        {
            if (_Puki_HostilesNearby() == false)
            {
                _ScanForJump();
            }
            _misc_count = 0;
        }
    }


    /// <summary>
    /// Only a grounded animal jumps. Rays are cast from two corners of the movement box on the side
    /// given by the sign of _velocity.x, reaching 0.3 units ahead against GL.mask_GROUND_LIFTABLE.
    /// A zero velocity casts to the left.
    /// </summary>
    private void _ScanForJump()
    {
        if (_mover2.collision_info.below == false)
        {
            return;
        }

        RaycastHit2D jump_indicator;
        if (_velocity.x > 0.0f)
        {
            jump_indicator = GL.C_CastMultiRays(GL.C_GetBoxCorner(_platbox, true, true, 0.0f, 0.1f),
                                                GL.C_GetBoxCorner(_platbox, true, false, 0.0f, 0.1f),
                                                new Vector2(0.3f, 0.0f),
                                                GL.mask_GROUND_LIFTABLE,
                                                4);
        }
        else
        {
            jump_indicator = GL.C_CastMultiRays(GL.C_GetBoxCorner(_platbox, false, true, 0.0f, 0.1f),
                                                GL.C_GetBoxCorner(_platbox, false, false, 0.0f, 0.1f),
                                                new Vector2(-0.3f, 0.0f),
                                                GL.mask_GROUND_LIFTABLE,
                                                4);
        }

        // A RaycastHit2D converts to true when it has hit a collider. The jump sets an upward
        // speed of 10 and clears below, so later checks in the same step treat the animal as
        // airborne.
        if (jump_indicator == true)
        {
            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.3f, 0.25f, 1, 0, true, LeanTweenType.linear, null);
            _velocity.y = 10.0f;
            _mover2.collision_info.below = false;
        }
    }

    //returns true if we should start tracking Gale
    private bool _Puki_HostilesNearby()
    {
        // An angry Puki charges when within 8 units. If _gale_transform is also more than 3.5
        // units higher, it jumps at 16 with its charge speed halved, from 9 to 4.5. A frightened
        // Puki, at levels 2–3, runs away within 5 units.
        if (_hurt_lvl > 3)
        {
            if (Vector2.Distance(_gale_transform.position, _transform.position) < 8.0f)
            {
                _Puki_GoToState(PUKI_STATE.ANGER_CHARGE);
                if (_gale_transform.position.y - _transform.position.y > 3.5f)
                {
                    //uh oh, try and jump
                    _velocity.y = 16.0f;
                    _velocity.x *= 0.5f;
                }
                return true;
            }
        }
        else if (_hurt_lvl > 1)
        {
            if (Vector2.Distance(_gale_transform.position, _transform.position) < 5.0f)
            {
                _Puki_GoToState(PUKI_STATE.FRIGHTENED_RUN);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hits during TACKLE_PREP and TACKLE only shake the Puki and play a sound. Otherwise,
    /// knock-back replaces velocity, the scale is set against the push, and the hurt state raises
    /// _hurt_lvl.
    /// </summary>
    private bool _P1Puki_AttackResult(Hurtbox.AttackResult attack_result)
    {
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear, null);
        PT2.sound_g.PlayUncommonSfx("p1_puki_angry", _transform.position, 1.0f, 0.5f, 1.0f, 0.0f);
        if (StateFn != _STATE_PukiTacklePrep && StateFn != _STATE_PukiTackle)
        {
            _velocity = attack_result.knock_back;
            if (attack_result.knock_back.x > 0.0f)
            {
                _transform.localScale = GL.flipped_x;
            }
            else
            {
                _transform.localScale = Vector3.one;
            }
            _Puki_GoToState( PUKI_STATE.HURT);
        }
        return false;
    }

    //interface utilization

    public void InformStringEvent(string message)
    {
    }
    public void InformEvent(int event_id)
    {
    }
    /// <summary>
    /// Dispatches on _type. Both profile handlers return false, so true is returned only for a
    /// profile with no handler.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (_type == PROFILE.P1_PUKI)
        {
            return _P1Puki_AttackResult(attack_result);
        }
        else if (_type == PROFILE.P1_PERRO)
        {
            return _Perro_AttackResult(attack_result);
        }
        return true;
    }

    /// <summary>
    /// Only a Puki reacts to being jumped on, with a wobble, a sound and BOUNCE_FREE; a Perro
    /// returns NOTHING.
    /// </summary>
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        if (_type == PROFILE.P1_PUKI)
        {
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.2f, 1, LeanTweenType.linear, null);
            PT2.sound_g.PlayUncommonSfx("p1_puki_bounce", _transform.position, 1.0f, 0.5f, 1.0f, 0.0f);
            return GALE_JUMP_RXN.BOUNCE_FREE;
        }
        return GALE_JUMP_RXN.NOTHING;
    }

    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Outside the tackle, this report is ignored. During a tackle, contact with anything whose
        // mask is not GL.mask_GROUND plays a sound and reverses the Puki at half speed, so 18
        // becomes -9.
        if (StateFn == _STATE_PukiTackle)
        {
            //only OnTriggerEnter2D maintains sol, but for the animal AI, this collision can be reserved for the attacking animal.
            if (attack_result.collided_layer_mask != GL.mask_GROUND)
            {
                PT2.sound_g.PlayGlobalCommonSfx(112, 1.0f, GL.M_RandomPitch(1.0f, 0.1f));
                _velocity.x *= -0.5f;
            }
        }
    }

    /// <summary>
    /// Until an Initialize method runs, StateFn is null and both _gravity and _velocity are zero,
    /// so Move covers no distance. The state method runs before gravity and movement, so any
    /// velocity it sets is applied in the same step.
    /// </summary>
    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so timers advance in fixed
        // increments.
        _wait_time += Time.deltaTime;
        if (StateFn != null)
        {
            StateFn();
        }

        // For example, at a 0.02 s step, gravity of -30 removes 0.6 per step, so a fall from rest
        // reaches the -13 clamp after about 22 steps.
        _velocity.y += _gravity * Time.deltaTime;
        if (_velocity.y < _terminal_vy)
        {
            _velocity.y = _terminal_vy;
        }

        _mover2.Move(_velocity * Time.deltaTime);
        // Vertical speed is cleared after touching a ceiling or floor, so gravity does not build
        // up while the animal is standing.
        if (_mover2.collision_info.above == true || _mover2.collision_info.below == true)
        {
            _velocity.y = 0.0f;
        }
    }
}
