/*
 * Runs a boss toad enemy as a state machine. _GoToState sets the animation, effects and StateFn
 * delegate for each new state; FixedUpdate calls StateFn every physics tick after advancing
 * _wait_time, then applies gravity and moves the body through Mover2. A jump session is four aimed
 * jumps, then a super jump to the field centre that drops hazards, then a suction phase that pulls
 * the player and objects into a five-slot gullet, followed by devouring, spitting or a pause
 * before the next session. Hits are queued by ReceiveAttackResult and resolved a few ticks later
 * by _ApplyDamage, and animation frames call InformEvent for sounds, hitboxes and collider
 * changes. Awake must run before Initialize_BossToad, which sets the field bounds and health and
 * enters SLEEP; once hp reaches zero, the next state change diverts into an escape sequence that
 * ends by recycling the object.
 */
using UnityEngine;
using System;

/// <summary>
/// Serves as owner of its hurtboxes, as a surface the player can jump on (ReceiveGalesJump) and as
/// the receiver of the sprite's animation events (InformEvent); hp, the state delegate and the
/// gullet slots are private to this component.
/// </summary>
public class P1BossToadLogic : MonoBehaviour, IOwnHurtbox, IGaleJumpable, IMessageInterface {
    #region Private/Protected Variables
    /// <summary>
    /// Body colliders. _platbox_floor and _platbox_top_rect are the first and second BoxCollider2D
    /// on this object, so Awake depends on component order; the top rect and circle are resized by
    /// _AdjustPlatbox, and the floor and rect are switched off briefly on each suction tick.
    /// </summary>
    BoxCollider2D _platbox_floor;
    CircleCollider2D _platbox_top_circle;
    BoxCollider2D _platbox_top_rect;

    /// <summary>
    /// Stomp hitboxes for each side, armed during the falling phase of a jump, and a wind hitbox
    /// pulsed for 0.1 on landing and by animation event 2.
    /// </summary>
    Hitbox _hitbox_front;
    Hitbox _hitbox_back;
    Hitbox _hitbox_wind_all;

    /// <summary>
    /// Hurtboxes whose material and limb number are set together by _AdjustHurtboxes; the front one
    /// is also switched off during the three suction states.
    /// </summary>
    Hurtbox _hurtbox_front;
    Hurtbox _hurtbox_scar;
    Hurtbox _hurtbox_back1;
    Hurtbox _hurtbox_back2;

    /// <summary>
    /// Per-tick behaviour of the current state, called from FixedUpdate; null means no state runs,
    /// which _ApplyDamage treats as defeated. The code compares it against the _STATE_ methods to
    /// test which state is active.
    /// </summary>
    Action StateFn;
    Mover2 _mover2;
    Animator _anim;
    SpriteRenderer _sprite;
    Transform _transform;
    LoopingAudioLogic _my_looping_audio;

    Vector3 _velocity;
    /// <summary>
    /// Field edges set by Initialize_BossToad. Their x values give the super jump landing centre,
    /// and _field_leftside.y is the floor height used for warning symbols and falling hazards.
    /// </summary>
    Vector3 _field_leftside;
    Vector3 _field_rightside;
    EnemyHealthHudLogic _my_health_bar;

    int hp;
    int max_hp;
    /// <summary>
    /// Count of swallowed enemies held for spitting, kept from 0 to 5. Devouring adds one at a time
    /// up to 5, SPIT_SINGLE removes 1, and SPIT_DOUBLE removes 2; _STATE_SpitState picks
    /// SPIT_DOUBLE only when at least 2 remain.
    /// </summary>
    int _fruits_in_gullet;
    /// <summary>
    /// Landings in the current jump session. START_NEW_JUMP_SESSION resets it and JUMP_4 raises it,
    /// so a super jump comes once it exceeds 3, after the fourth normal landing.
    /// </summary>
    int _num_times_jumped;
    /// <summary>
    /// Set only when entering JUMP_1 or SUPER_JUMP_1, so it stays true through the suction, spit
    /// and devour states that follow a super jump; it selects the faster terminal fall speed and
    /// the slower breath sound.
    /// </summary>
    bool _super_jumping_to_center;
    /// <summary>
    /// Lets only the first hit during CONFUSED_3 play the pain animation and sound; it is cleared
    /// when that state is entered.
    /// </summary>
    bool _hit_while_confused;
    /// <summary>
    /// Number of _DropThingsOnField rounds run since the last super jump landing; it also widens
    /// each round's drop positions.
    /// </summary>
    int _num_dropped_things;

    /// <summary>
    /// Seconds since the last _GoToState, advanced in FixedUpdate; most states time their exits
    /// with it.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Per-state tick counter, reset on every state change; used for scripted tick timings and for
    /// throttling effects.
    /// </summary>
    int _misc_counter;

    /// <summary>
    /// Buffer for up to 5 hits gathered in one damage window. _attack_result_index is the number of
    /// slots filled, and _time_to_dmg is the ticks left before _ApplyDamage resolves them.
    /// </summary>
    Hurtbox.AttackResult[] _atk_results_to_apply;
    int _attack_result_index;
    bool _have_damage_to_apply;
    int _time_to_dmg;

    /// <summary>
    /// Running counters that choose what _SpawnFallingHazard creates; they are never reset, so the
    /// pattern continues across super jumps.
    /// </summary>
    int _item_type_to_spawn;
    int _item_type_to_spawn2;
    float _debug_jump_duration;

    // Devour Vars
    Transform[] _items_for_gullet;
    #endregion
    #region Mathy Stuff
    /// <summary>
    /// States set by _GoToState. START_NEW_JUMP_SESSION has no state function of its own and passes
    /// straight on to JUMP_1.
    /// </summary>
    enum BOSS_TOAD_STATE {
        NOTHING,
        SLEEP,
        WAKEUP_ROAR,
        IDLE,
        TURN,
        DELAY_BEFORE_NEW_JUMP_SESSION,
        START_NEW_JUMP_SESSION,
        // Jump
        SUPER_JUMP_1,
        SUPER_JUMP_2,
        SUPER_JUMP_3,
        SUPER_JUMP_4,
        JUMP_1,
        JUMP_2,
        JUMP_3,
        JUMP_4,
        // Devour
        SUCTION_1,
        SUCTION_2,
        SUCTION_3,
        DEVOUR_1,
        DEVOUR_2,
        DEVOUR_3,
        DEVOUR_4,
        SPIT_PREPARE,
        SPIT_SINGLE,
        SPIT_DOUBLE,
        // Pain
        CONFUSED_1,
        CONFUSED_2,
        CONFUSED_3,
        PAIN,
        // Defeat
        DEFEAT_PETRIFICATION,
        DEFEAT_ESCAPE_1,
        DEFEAT_ESCAPE_2,
    }

    /// <summary>
    /// _scalar is the size multiplier from Initialize_BossToad, applied to localScale and to most
    /// offsets. Gravity is in units per second squared and the two terminal speeds clamp falling
    /// velocity in FixedUpdate; _gravity is set to 0 during DEFEAT_ESCAPE_2.
    /// </summary>
    float _scalar = 1f;
    float _gravity = -38f;
    float _terminal_vy = -15f;
    float _super_jump_terminal_vy = -50f;
    #endregion
    #region Constructor, Initalize
    /// <summary>
    /// Caches components and finds the child hitboxes and hurtboxes by exact object name. Each of
    /// the seven named children must exist: the hitboxes are dereferenced right after the loop and
    /// the hurtboxes later. Also registers this component as the receiver of animation events,
    /// which arrive in InformEvent.
    /// </summary>
    void Awake() {
        tag = GL.tag_enemy_wall;

        _velocity = Vector3.zero;
        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();

        GetComponentInChildren<SpriteEventScript>().client = this;

        // GetComponents returns the box colliders in component order, so the floor box must come
        // before the top rect on the object.
        var temp = GetComponents<BoxCollider2D>();
        _platbox_floor = temp[0];
        _platbox_top_rect = temp[1];
        _platbox_top_circle = GetComponent<CircleCollider2D>();
        foreach (Transform child in _transform) {
            if (child.name == "HitboxFront") {
                _hitbox_front = child.GetComponent<Hitbox>();
            } else if (child.name == "HitboxBack") {
                _hitbox_back = child.GetComponent<Hitbox>();
            } else if (child.name == "HitboxWindAll") {
                _hitbox_wind_all = child.GetComponent<Hitbox>();
            } else if (child.name == "HurtboxFront") {
                _hurtbox_front = child.GetComponent<Hurtbox>();
            } else if (child.name == "HurtboxScar") {
                _hurtbox_scar = child.GetComponent<Hurtbox>();
            } else if (child.name == "HurtboxBack1") {
                _hurtbox_back1 = child.GetComponent<Hurtbox>();
            } else if (child.name == "HurtboxBack2") {
                _hurtbox_back2 = child.GetComponent<Hurtbox>();
            }
        }

        // Default stomp and wind stats; JUMP_3 switches the stomp boxes to the super stomp stats
        // for a super jump and back for a normal one.
        _hitbox_front.attack_stats = DB.AT_map["p1_boss_toad_stomp"];
        _hitbox_back.attack_stats = DB.AT_map["p1_boss_toad_stomp"];
        _hitbox_wind_all.attack_stats = DB.AT_map["p1_boss_toad_wind"];
        // Both arrays have a fixed size of 5, so hits beyond 5 in one damage window and suctioned
        // items beyond 5 are not stored.
        _atk_results_to_apply = new Hurtbox.AttackResult[5];
        _items_for_gullet = new Transform[5];
    }

    /// <summary>
    /// Sets up the boss after Awake: facing, field bounds, collision rules, health, the looping
    /// inhale sound and the starting SLEEP state. move_range_instructions must hold at least two
    /// comma-separated positions readable by PT2.GIS_ParseVec; the first is the left edge and the
    /// second the right.
    /// </summary>
    public void Initialize_BossToad(string object_code, string defeated_GIS, float scale, bool face_right, string move_range_instructions) {
        _scalar = scale;
        // Facing right uses GL.flipped_x; throughout this class a positive localScale.x means
        // facing left and a negative one means facing right.
        _transform.localScale = face_right ? _scalar * GL.flipped_x : _scalar * Vector3.one;

        // MOVE RANGE INSTRUCTIONS
        var range_instructions = move_range_instructions.Split(new char[] { ',' });
        // Hardwalls can go on either side of everything, so make them usable
        _field_leftside = PT2.GIS_ParseVec(range_instructions[0]) + new Vector3(0.4f, 0, 0);
        // Each edge is pulled 0.4 inward. For example, edges at x 10 and x 40 become 10.4 and
        // 39.6, which puts the super jump centre at 25.
        _field_rightside = PT2.GIS_ParseVec(range_instructions[1]) + new Vector3(-0.4f, 0, 0);

        // Uses the enemy collision rule with the OWP and LIFTABLE masks switched off in it;
        // airborne jump phases swap to the ghost rule and back.
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
        _mover2.ModifyCollisionRule(GL.mask_OWP | GL.mask_LIFTABLE, false);
        _AdjustPlatbox(1);

        _fruits_in_gullet = 0;
        // Health starts full at 200; the health bar is created later, during the wake-up roar,
        // from the hp ratio at that moment.
        max_hp = hp = 200;
        // The inhale loop follows the boss. It starts in SUCTION_1 and is stopped on DEVOUR_2, on
        // internal bomb damage and during the escape.
        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(
            use_common_sfx: false, common_sfx_id: 0,
            uncommon_sfx_name: "p1_boss_inhale",
            max_vol: 1f, pitch_level: 0.3f, pan_level: 1f, max_distance: 50f);

        _AdjustHurtboxes(false);
        _ClearSuctionedThings();

        _velocity = Vector2.zero;
        _GoToState(BOSS_TOAD_STATE.SLEEP);
    }

    /// <summary>
    /// Resizes the front hurtbox and the top colliders for three poses. Profile 0 comes from
    /// animation event 0; profile 1 is used at initialization and at the start of every jump fall;
    /// any other value (2, from landing event 10) gives a lower shape, with the rect 1.6 tall and
    /// the front hurtbox offset down to -0.35. Profile 1 differs from 0 only in a taller rect and a
    /// circle centred at height 0.
    /// </summary>
    void _AdjustPlatbox(int profile) {
        // Profile 0 is for standing walk
        // Profile 1 is for the TallRect spinning around
        if (profile == 0) {
            _hurtbox_front.SetColliderSize(new Vector2(2.75f, 2.5f), new Vector2(-0.905f, 0.1f));

            _platbox_top_rect.size = new Vector2(2.7f, 2f);
            _platbox_top_rect.offset = new Vector2(-0.94f, 0.1f);
            _platbox_top_circle.radius = 1f;
            _platbox_top_circle.offset = new Vector2(0.8f, -0.18f);
        } else if (profile == 1) {
            _hurtbox_front.SetColliderSize(new Vector2(2.75f, 2.5f), new Vector2(-0.905f, 0.1f));

            _platbox_top_rect.size = new Vector2(2.7f, 2.5f);
            _platbox_top_rect.offset = new Vector2(-0.94f, 0.1f);
            _platbox_top_circle.radius = 1f;
            _platbox_top_circle.offset = new Vector2(0.8f, 0f);
        } else {
            _hurtbox_front.SetColliderSize(new Vector2(2.75f, 2.5f), new Vector2(-0.905f, -0.35f));

            _platbox_top_rect.size = new Vector2(2.7f, 1.6f);
            _platbox_top_rect.offset = new Vector2(-0.94f, 0f);
            _platbox_top_circle.radius = 1f;
            _platbox_top_circle.offset = new Vector2(0.8f, -0.18f);
        }
    }
    #endregion State handling section
    #region
    /// <summary>
    /// Every transition passes through here. It resets the two timers, toggles the front hurtbox,
    /// diverts to the escape sequence when health is gone, then runs the new state's entry actions
    /// and sets StateFn. Defeat is checked only here, so hp reaching zero takes effect at the next
    /// state change of whatever state is running.
    /// </summary>
    void _GoToState(BOSS_TOAD_STATE new_state) {
        // Reset before the entry actions, so a state entered recursively (START_NEW_JUMP_SESSION
        // into JUMP_1) also starts at zero.
        _wait_time = 0f;
        _misc_counter = 0;

        // The front hurtbox is off only while the boss is sucking; every other state switches it
        // back on.
        var turn_off_frontbox =
            new_state == BOSS_TOAD_STATE.SUCTION_1 ||
            new_state == BOSS_TOAD_STATE.SUCTION_2 ||
            new_state == BOSS_TOAD_STATE.SUCTION_3;
        _hurtbox_front.Activate(!turn_off_frontbox, 0f, 0f);


        // Any target other than the three defeat states, including NOTHING, becomes
        // DEFEAT_ESCAPE_1. A devoured player is spat out and the gullet slots are cleared first.
        if (hp <= 0) {
            _SpitOutGale();
            _ClearSuctionedThings();

            if (new_state != BOSS_TOAD_STATE.DEFEAT_ESCAPE_1 &&
                new_state != BOSS_TOAD_STATE.DEFEAT_ESCAPE_2 &&
                new_state != BOSS_TOAD_STATE.DEFEAT_PETRIFICATION) {
                new_state = BOSS_TOAD_STATE.DEFEAT_ESCAPE_1;
            }
        }

        // StateFn still holds the state being left, so this dims the fruit light whenever
        // DELAY_BEFORE_NEW_JUMP_SESSION ends; that state's entry raised it to 1.3.
        if (StateFn == _STATE_DelayBeforeJumpSession) {
            PT2.GIS_ProcessInstructions("light_change,fruit_light,intensity$0,time$1", _transform.position);
        }


        // Measured once before the switch, so JUMP_2 faces the player's position at takeoff.
        var is_g_right_of_boss = PT2.gale_script.GetTransform().position.x > _transform.position.x;
        switch (new_state) {
            case BOSS_TOAD_STATE.NOTHING:
                StateFn = null;

                break;
            case BOSS_TOAD_STATE.SLEEP:
                _anim.SetInteger(GL.anim, 17);
                StateFn = _STATE_Sleep;
                break;
            case BOSS_TOAD_STATE.WAKEUP_ROAR:
                _anim.SetInteger(GL.anim, 18);

                PT2.sound_g.PlayUncommonSfx("p1_boss_sniff", _transform.position, 1f, 0f, 1f, 0f);
                PT2.GIS_ProcessInstructions("GIS_PAK,1", _transform.position);

                StateFn = _STATE_WakeupRoar;
                break;
            case BOSS_TOAD_STATE.IDLE:
                _anim.SetInteger(GL.anim, 0);
                StateFn = _STATE_Idle;
                break;
            case BOSS_TOAD_STATE.TURN:
                _anim.SetInteger(GL.anim, 5);
                StateFn = _STATE_Turn;
                break;
            case BOSS_TOAD_STATE.DELAY_BEFORE_NEW_JUMP_SESSION:
                _anim.SetInteger(GL.anim, 18);

                PT2.sound_g.PlayUncommonSfx("p1_boss_sniff", _transform.position, 1f, 0f, 1f, 0f);
                PT2.GIS_ProcessInstructions("light_change,fruit_light,intensity$1.3,time$1", _transform.position);
                PT2.sound_g.PlayGlobalUncommonSfx("hint_bell", 1f, 1f);

                StateFn = _STATE_DelayBeforeJumpSession;
                break;
            case BOSS_TOAD_STATE.START_NEW_JUMP_SESSION:
                // The recursive call resets _wait_time and _misc_counter again and leaves StateFn
                // at _STATE_JumpAtk1.
                _num_times_jumped = 0;
                _GoToState(BOSS_TOAD_STATE.JUMP_1);
                break;

            case BOSS_TOAD_STATE.SUPER_JUMP_1:
            case BOSS_TOAD_STATE.JUMP_1:
                // Shared entry for both crouches; this flag then steers every later jump phase and
                // the fall speed clamp.
                _super_jumping_to_center = new_state == BOSS_TOAD_STATE.SUPER_JUMP_1;

                _anim.SetInteger(GL.anim, 1);
                StateFn = _STATE_JumpAtk1;
                break;
            case BOSS_TOAD_STATE.SUPER_JUMP_2:
            case BOSS_TOAD_STATE.JUMP_2:
                if (new_state == BOSS_TOAD_STATE.SUPER_JUMP_2) {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1f, 0.1f, 0.5f);
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, time: 0.5f, amplitude: 0.2f);
                    // Straight up at 40 with no drift; at gravity -38 the rise lasts about 40 / 38
                    // ≈ 1.05 s before JUMP_3 moves the boss.
                    _velocity.y = 40f;
                    _velocity.x = 0f;
                } else {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1f, 0.3f, 1f);
                    PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, time: 0.5f, amplitude: 0.15f);

                    // Rises for 22 / 38 ≈ 0.58 s before vertical speed reaches zero and JUMP_3
                    // begins.
                    _velocity.y = 22f;

                    var dist_x = PT2.gale_script.GetTransform().position.x - _transform.position.x;

                    // Horizontal speed that covers the gap to the player in 1.18 s, clamped to
                    // ±17.5. A gap of 10 gives 8.47; a gap of -30 gives -25.4, which is clamped to
                    // -17.5.
                    _velocity.x = dist_x / 1.18f;
                    var termx_vx_abs = 17.5f;
                    if (_velocity.x > termx_vx_abs) {
                        _velocity.x = termx_vx_abs;
                    } else if (_velocity.x < -termx_vx_abs) {
                        _velocity.x = -termx_vx_abs;
                    }

                    _transform.localScale = is_g_right_of_boss ? _scalar * GL.flipped_x : _scalar * Vector3.one;
                }
                _debug_jump_duration = 0;

                _anim.SetInteger(GL.anim, 2);
                // Ghost collision while airborne; the TEAM_ENEMY rule is restored on landing in
                // JUMP_4.
                _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
                _mover2.ModifyCollisionRule(GL.mask_OWP | GL.mask_LIFTABLE, false);
                StateFn = _STATE_JumpAtk2;
                break;
            case BOSS_TOAD_STATE.SUPER_JUMP_3:
            case BOSS_TOAD_STATE.JUMP_3:
                if (new_state == BOSS_TOAD_STATE.SUPER_JUMP_3) {
                    // At the apex the boss is moved to the midpoint of the field edges and 50
                    // units higher, then falls from -17 and speeds up toward the -50 terminal
                    // speed. For example, edges at 10.4 and 39.6 give x 25.
                    _transform.position = new Vector3(
                        x: _field_leftside.x + (_field_rightside.x - _field_leftside.x) / 2f,
                        y: _transform.position.y + 50f,
                        z: 0f);
                    if (PT2.gale_script.GetTransform().position.x > _transform.position.x) {
                        _transform.localScale = _scalar * GL.flipped_x;
                    } else {
                        _transform.localScale = _scalar * Vector3.one;
                    }

                    _velocity.y = -17f;

                    PT2.sound_g.PlayGlobalUncommonSfx("p1_warning_beep", 0.6f, 1f);
                    // Five warning triangles at the floor height, spaced 2.75 apart from 5.5 left
                    // to 5.5 right of the landing x.
                    for (int ii = 0; ii < 5; ii++) {
                        PT2.item_gen.DisplaySymbol(
                            new Vector3(
                                _transform.position.x - 5.5f + ii * 2.75f,
                                _field_leftside.y,
                                0f),
                            symbol: DamageNumberLogic.SYMBOL.WARNING_TRIANGLE,
                            display_style: DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED,
                            callback: null)
                        .MOD_SetGoalScaleSize(1.1f)
                        .MOD_AddDuration(0.5f);
                    }

                    _hitbox_front.attack_stats = DB.AT_map["p1_boss_toad_super_stomp"];
                    _hitbox_back.attack_stats = DB.AT_map["p1_boss_toad_super_stomp"];
                } else {
                    _hitbox_front.attack_stats = DB.AT_map["p1_boss_toad_stomp"];
                    _hitbox_back.attack_stats = DB.AT_map["p1_boss_toad_stomp"];
                }

                _AdjustPlatbox(1);
                // Knockback points outward on both sides. With a positive scale (facing left) the
                // front box uses 170 degrees and the back 10; facing right reverses them.
                if (_transform.localScale.x > 0) {
                    _hitbox_front.attack_stats.knock_back_angle = 170;
                    _hitbox_back.attack_stats.knock_back_angle = 10;
                } else {
                    _hitbox_front.attack_stats.knock_back_angle = 10;
                    _hitbox_back.attack_stats.knock_back_angle = 170;
                }
                // Both stomp boxes are armed with a time_active of 10 and deactivated on landing
                // in JUMP_4.
                _hitbox_front.Activate(time_active: 10);
                _hitbox_back.Activate(time_active: 10);

                _anim.SetInteger(GL.anim, 3);
                StateFn = _STATE_JumpAtk3;
                break;
            case BOSS_TOAD_STATE.SUPER_JUMP_4:
            case BOSS_TOAD_STATE.JUMP_4:
                _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
                _mover2.ModifyCollisionRule(GL.mask_OWP | GL.mask_LIFTABLE, false);

                _velocity.x = 0f;

                _hitbox_front.Deactivate();
                _hitbox_back.Deactivate();
                // The player is unstuck from enemy collisions before the wind burst at landing.
                PT2.gale_script.SendGaleCommand(GALE_CMD.UNSTICK_ENEMY_COLLISIONS);
                _hitbox_wind_all.Activate(0.1f);

                if (new_state == BOSS_TOAD_STATE.SUPER_JUMP_4) {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position, 1f, 0.2f, 0.65f);

                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST,
                        position: _transform.position,
                        intensity: 4,
                        deviation: Vector2.zero,
                        dir: DIRECTION.RIGHT);
                    _PuffSmoke(0);
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.075f, 2);

                    PT2.camera_control.ActionRotate(0.4f, 8.5f, 2f, false);
                    PT2.camera_control.ActionShake(1.2f, 0.12f);

                    _anim.SetInteger(GL.anim, 4);

                    // The great wind pushes the player away from the boss: 20 degrees when the
                    // player is on the right, 160 on the left. Its circle hitbox, 5.9 across, sits
                    // 2 units below the boss centre.
                    var slam0 = DB.AT_map["p1_boss_toad_great_wind"];
                    if (PT2.gale_script.GetTransform().position.x > _transform.position.x) {
                        slam0.knock_back_angle = 20f;
                    } else {
                        slam0.knock_back_angle = 160f;
                    }
                    PT2.item_gen.BorrowHitbox(
                       hitbox_duration: 0.1f,
                       use_box_collider: false,
                       centroid: _transform.position + new Vector3(0, -2f * 1f, 0),
                       size: new Vector2(5.9f, 5.9f),
                       attack_stats: slam0,
                       owner: _transform,
                       owner_team: Hitbox.TEAM_ORIENTATION.ENEMY);

                    // Every pooled slime and puzzle fruit still spawned is told it was killed by
                    // the boss before the new hazards drop.
                    var slimes = ObjectPoolExtensions.GetSpawned(LevelBuildLogic.prefabs_in_memory["EnemySlime"]);
                    for (int i = 0; i < slimes.Count; i++) {
                        var slime_logic = slimes[i].GetComponent<SlimeLogic>();
                        slime_logic.KilledByBoss();
                    }
                    var fruits = ObjectPoolExtensions.GetSpawned(LevelBuildLogic.prefabs_in_memory["PuzzleFruit"]);
                    for (int i = 0; i < fruits.Count; i++) {
                        var fruit_logic = fruits[i].GetComponent<FruitLogic>();
                        fruit_logic.KilledByBoss();
                    }

                    // _DropThingsOnField reschedules itself, so resetting the count here gives six
                    // rounds, the first 0.1 s after landing.
                    _num_dropped_things = 0;
                    LeanTween.delayedCall(0.1f, _DropThingsOnField);
                    _SpawnSpecialFruit();

                    StateFn = _STATE_SuperJump4;
                } else {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position, 1f, 0.3f, 1f);
                    _PuffSmoke(0);
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.5f, 0.075f, 2);

                    PT2.camera_control.ActionShake(0.25f, 0.0625f);

                    _anim.SetInteger(GL.anim, 4);

                    // Counts this landing toward the super jump that follows the fourth.
                    _num_times_jumped += 1;
                    StateFn = _STATE_JumpAtk4;
                }

                break;
            case BOSS_TOAD_STATE.SUCTION_1:
                // Starts the looping inhale sound for the pull.
                _my_looping_audio.Play();
                PT2.camera_control.ActionShake(0.25f, 0.0625f);

                _anim.SetInteger(GL.anim, 6);
                StateFn = _STATE_SuctionAtk1;
                break;
            case BOSS_TOAD_STATE.SUCTION_2:
                _anim.SetInteger(GL.anim, 8);
                StateFn = _STATE_SuctionAtk2;
                break;
            case BOSS_TOAD_STATE.SUCTION_3:
                PT2.camera_control.ActionShake(0.25f, 0.0625f);

                _anim.SetInteger(GL.anim, 7);
                StateFn = _STATE_SuctionAtk3;
                break;

            // No entry actions here; _STATE_DevourAtk1 pulls the player in before DEVOUR_2 starts
            // the swallow animation.
            case BOSS_TOAD_STATE.DEVOUR_1:
                StateFn = _STATE_DevourAtk1;
                break;
            case BOSS_TOAD_STATE.DEVOUR_2:
                _anim.SetInteger(GL.anim, 7);

                _my_looping_audio.Stop();

                PT2.sound_g.PlayUncommonSfx("p1_boss_swallow", _transform.position, 1f, 0.3f, 1f);

                StateFn = _STATE_DevourAtk2;
                break;
            case BOSS_TOAD_STATE.DEVOUR_3:
                _anim.SetInteger(GL.anim, 10);

                StateFn = _STATE_DevourAtk3;
                break;
            case BOSS_TOAD_STATE.DEVOUR_4:
                _anim.SetInteger(GL.anim, 11);

                PT2.sound_g.PlayUncommonSfx("p1_boss_gargle", _transform.position, 1f, 0.5f, 1f);

                StateFn = _STATE_DevourAtk4;
                break;
            case BOSS_TOAD_STATE.SPIT_PREPARE:
                _anim.SetInteger(GL.anim, 14);

                PT2.sound_g.PlayUncommonSfx("p1_boss_gargle", _transform.position, 1f, 0.5f, 1f);

                StateFn = _STATE_SpitState;
                break;
            case BOSS_TOAD_STATE.SPIT_SINGLE:
                // The spit states reuse _STATE_SpitState, which keeps choosing single or double
                // spits until the count reaches zero.
                _fruits_in_gullet -= 1;
                _anim.SetInteger(GL.anim, 15);

                StateFn = _STATE_SpitState;
                break;
            case BOSS_TOAD_STATE.SPIT_DOUBLE:
                _fruits_in_gullet -= 2;
                _anim.SetInteger(GL.anim, 16);

                StateFn = _STATE_SpitState;
                break;

            case BOSS_TOAD_STATE.CONFUSED_1:
                // A devoured player is released before the confusion sequence; CONFUSED_1 sets no
                // animation of its own.
                _SpitOutGale();
                PT2.sound_g.PlayUncommonSfx("p1_boss_pain", _transform.position, 1f, 0.7f, 1f, 0.25f);

                PT2.item_gen.DisplaySymbol(
                    callback: null,
                    start_position: new Vector3(
                        _transform.position.x + (_transform.localScale.x > 0f ? -1.5f * _scalar : 1.5f * _scalar),
                        _transform.position.y + 2.5f * _scalar,
                        0f),
                    display_style: DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED,
                    symbol: DamageNumberLogic.SYMBOL.EXCLAMATION
                    ).MOD_SetGoalScaleSize(1f)
                    .MOD_AddDuration(0.5f);
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2);

                StateFn = _STATE_Confused1;
                break;
            case BOSS_TOAD_STATE.CONFUSED_2:
                _anim.SetInteger(GL.anim, 5);
                StateFn = _STATE_Confused2;
                break;
            case BOSS_TOAD_STATE.CONFUSED_3:
                PT2.item_gen.DisplaySymbol(
                    callback: null,
                    start_position: new Vector3(
                        _transform.position.x + (_transform.localScale.x > 0f ? -1.5f * _scalar : 1.5f * _scalar),
                        _transform.position.y + 2.5f * _scalar,
                        0f),
                    display_style: DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED,
                    symbol: DamageNumberLogic.SYMBOL.QUESTION
                    ).MOD_SetGoalScaleSize(1.5f)
                    .MOD_AddDuration(0.5f);
                // Armed so the first hit during CONFUSED_3 plays a pain reaction in _ApplyDamage.
                _hit_while_confused = false;

                _anim.SetInteger(GL.anim, 18);

                PT2.sound_g.PlayUncommonSfx("p1_boss_sniff", _transform.position, 1f, 0f, 1f, 0f);

                StateFn = _STATE_Confused3;
                break;
            case BOSS_TOAD_STATE.PAIN:
                _SpitOutGale();

                _anim.SetInteger(GL.anim, 9);
                StateFn = _STATE_Pain;
                break;
            case BOSS_TOAD_STATE.DEFEAT_PETRIFICATION:
                _anim.SetInteger(GL.anim, 12);

                PT2.sound_g.PlayGlobalUncommonSfx("p1_boss_defeat", 1f, 1f);
                PT2.sound_g.PlayUncommonSfx("p1_boss_petrify", _transform.position, 1f, 0.5f);

                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, time: 0.5f, speed: 0.03125f);

                StateFn = _STATE_DefeatPetrify;
                break;
            case BOSS_TOAD_STATE.DEFEAT_ESCAPE_1:
                PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 1f, 4);

                _anim.SetInteger(GL.anim, 13);

                PT2.sound_g.PlayGlobalUncommonSfx("p1_boss_defeat", 1f, 1f);

                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, time: 0.5f, speed: 0.03125f);

                StateFn = _STATE_DefeatEscape1;
                break;
            case BOSS_TOAD_STATE.DEFEAT_ESCAPE_2:
                // Fades the battle music to 0 over 0.5 s. Gravity is switched off, so the boss
                // rises steadily at 30 with ghost collision.
                PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 0f, 0.5f, restart_song: false, adjust_all_songs: false);
                _velocity.x = 0;
                _gravity = 0f;
                _velocity.y = 30f;
                _anim.SetInteger(GL.anim, 2);
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, time: 0.5f, amplitude: 0.15f);

                _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

                PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1f, 0.2f, 1f);

                StateFn = _STATE_DefeatEscape2;
                break;
        }
    }

    /// <summary>
    /// Spawns cloud particles. Type 0 puts five white clouds in a row 1 scaled unit below the
    /// centre, at scaled x offsets -2.5, -1.3, 0, 1.3 and 2.5. Types 1 and 2 put five on an arc of
    /// radius 2.5 around the same point, at 20, 55, 90, 125 and 160; type 1 is white and type 2
    /// red. Any other value spawns nothing.
    /// </summary>
    void _PuffSmoke(int smoke_type) {
        if (smoke_type == 0) {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                position: _transform.position + new Vector3(0f, -1f * _scalar, 0f),
                intensity: 1,
                deviation: Vector3.one,
                dir: DIRECTION.UP,
                color: "ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                position: _transform.position + new Vector3(-1.3f * _scalar, -1f * _scalar, 0f),
                intensity: 1,
                deviation: Vector2.one,
                dir: DIRECTION.UP,
                color: "ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                position: _transform.position + new Vector3(1.3f * _scalar, -1f * _scalar, 0f),
                intensity: 1,
                deviation: Vector2.one,
                dir: DIRECTION.UP,
                color: "ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                position: _transform.position + new Vector3(-2.5f * _scalar, -1f * _scalar, 0f),
                intensity: 1,
                deviation: Vector2.one,
                dir: DIRECTION.UP,
                color: "ffffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                position: _transform.position + new Vector3(2.5f * _scalar, -1f * _scalar, 0f),
                intensity: 1,
                deviation: Vector2.one,
                dir: DIRECTION.UP,
                color: "ffffff");
        } else if (smoke_type == 1 || smoke_type == 2) {
            var color_cloud = smoke_type == 1 ? "ffffff" : GL.red_color;
            // Blurp circle
            for (int ii = 0; ii < 5; ii++) {
                var pos = GL.M_GetPointOnCircle(_transform.position + new Vector3(0, -1f * _scalar, 0f), 2.5f * _scalar, 20f + ii * 35f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                    position: pos,
                    intensity: -1,
                    deviation: 0.7f * Vector2.one,
                    dir: DIRECTION.UP, color: color_cloud);
            }
        }
    }

    /// <summary>
    /// Runs six rounds in total through LeanTween delayed calls 0.175 s apart, with the count going
    /// from 1 to 6. Each round warns and drops one hazard on each side, 16 units above the floor
    /// height, at 2.5 scaled units plus 3 per round from the boss. With scale 1, round 1 is at ±5.5
    /// and round 6 at ±20.5, giving twelve hazards in all.
    /// </summary>
    void _DropThingsOnField() {
        _num_dropped_things += 1;
        // The next round is scheduled before this one spawns; scheduling stops once the count
        // reaches 6.
        if (_num_dropped_things < 6) {
            LeanTween.delayedCall(0.175f, _DropThingsOnField);
        }

        PT2.sound_g.PlayGlobalUncommonSfx("p1_cartoon_drop", 0.5f, 1f);
        var left_p = _transform.position.x - 2.5f * _scalar - _num_dropped_things * 3f;
        var right_p = _transform.position.x + 2.5f * _scalar + _num_dropped_things * 3f;

        PT2.item_gen.DisplaySymbol(
            start_position: new Vector3(
                left_p,
                _field_leftside.y,
                0f),
            symbol: DamageNumberLogic.SYMBOL.WARNING_TRIANGLE,
            display_style: DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED,
            callback: null
            ).MOD_SetGoalScaleSize();
        _SpawnFallingHazard(new Vector3(left_p, _field_leftside.y + 16, 0f));

        PT2.item_gen.DisplaySymbol(
            start_position: new Vector3(
                right_p,
                _field_leftside.y,
                0f),
            symbol: DamageNumberLogic.SYMBOL.WARNING_TRIANGLE,
            display_style: DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED,
            callback: null
            ).MOD_SetGoalScaleSize();
        _SpawnFallingHazard(new Vector3(right_p, _field_leftside.y + 16, 0f));
    }

    /// <summary>
    /// Chooses the hazard from two running counters. The first sends counts whose remainder mod 4
    /// is 0 or 1 to the slime-or-rock branch, and 2 or 3 to a falling fruit; inside that branch the
    /// second counter picks a slime for remainders 0 or 1 and a rock otherwise. Starting from zero,
    /// the first counter goes 1, 2, 3, 4, 5, giving branch, fruit, fruit, branch, branch, and
    /// successive branch visits give slime, rock, rock, slime.
    /// </summary>
    void _SpawnFallingHazard(Vector3 location) {
        _item_type_to_spawn += 1;
        if (_item_type_to_spawn % 4 < 2) {
            _item_type_to_spawn2 += 1;
            if (_item_type_to_spawn2 % 4 < 2) {
                var slime = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SLIME, location, DIRECTION.NONE);
                slime.GetComponent<SlimeLogic>().InitializeP1Slime("", null, "dropping");
            } else {
                var rock = PT2.item_gen.SummonProjectile(location);
                rock.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BOSS_TOAD_ROCK);
                var style = new Vector2(0f, -2f);
                // A thrown rock with a random sprite angle.
                rock.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, style, 270f, -20f, -23f, true, 5f, 0f)
                    .OuterMod_SpriteAngle(360f * UnityEngine.Random.value);
            }
        } else {
            var fruit = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_DURI_FRUIT, location, DIRECTION.NONE);
            fruit.GetComponent<FruitLogic>().Initialize(0, "drop");
        }
    }

    /// <summary>
    /// Creates two boss fruits at fixed map positions parsed by PT2.GIS_ParseVec and tweens each to
    /// a second parsed position with easeInQuad, over 1.3 s and 1.6 s; each sprite wobble lasts as
    /// long as its tween.
    /// </summary>
    void _SpawnSpecialFruit() {
        var special_fruit_location_left = PT2.GIS_ParseVec("tmx(54.75/28)");
        var temp = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_DURI_FRUIT, special_fruit_location_left, DIRECTION.NONE);
        LeanTween.move(temp, PT2.GIS_ParseVec("tmx(54.75/45)"), 1.3f).setEase(LeanTweenType.easeInQuad);
        PT2.juicer.J_ScaleSineWobble(temp.GetComponentInChildren<SpriteRenderer>().transform, 0.25f, 0.22f, 1, LeanTweenType.linear, null, 1.3f);
        temp.GetComponent<FruitLogic>().Initialize(0, "boss_fruit");

        var special_fruit_location_right = PT2.GIS_ParseVec("tmx(56.25/28)");
        temp = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_DURI_FRUIT, special_fruit_location_right, DIRECTION.NONE);
        LeanTween.move(temp, PT2.GIS_ParseVec("tmx(56.25/45)"), 1.6f).setEase(LeanTweenType.easeInQuad);
        PT2.juicer.J_ScaleSineWobble(temp.GetComponentInChildren<SpriteRenderer>().transform, 0.25f, 0.22f, 1, LeanTweenType.linear, null, 1.6f);
        temp.GetComponent<FruitLogic>().Initialize(0, "boss_fruit");
    }
    #endregion
    #region Interface Methods
    /// <summary>
    /// Pushes a player landing on the boss away from its centre at horizontal speed 4 with upward
    /// speed 7, and reports no special reaction.
    /// </summary>
    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity) {
        velocity.x = bouncer_transform.position.x > _transform.position.x ? 4f : -4f;
        velocity.y = 7f;
        return GALE_JUMP_RXN.NOTHING;
    }

    /// <summary>
    /// Super-effective hits do damage at once and confuse the boss if it is sucking, waiting before
    /// a jump session or standing on the ground. All other hits are only queued, and each one
    /// restarts a three-tick window after which FixedUpdate calls _ApplyDamage. Returns false in
    /// every case.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.SUPER_EFFECTIVE)) {
            hp -= attack_result.final_damage_transferred;
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED);
            if (_my_health_bar != null) {
                _my_health_bar.UpdateHealth(hp, max_hp, true);
            }
            if (StateFn == _STATE_SuctionAtk1 || StateFn == _STATE_SuctionAtk2 || StateFn == _STATE_SuctionAtk3 ||
                StateFn == _STATE_DelayBeforeJumpSession || _mover2.collision_info.below) { // Being stomped
                _GoToState(BOSS_TOAD_STATE.CONFUSED_1);
            }
            return false;
        }

        _have_damage_to_apply = true;
        _time_to_dmg = 3;
        // A sixth hit in one window is dropped, but it still restarts the window.
        if (_attack_result_index >= _atk_results_to_apply.Length) {
            return false;
        } else {
            _atk_results_to_apply[_attack_result_index] = attack_result;
            _attack_result_index += 1;
        }
        return false;
    }
    /// <summary>
    /// Resolves a damage window by applying only its largest hit; for example, queued hits of 4, 12
    /// and 7 subtract 12. The call comes on the fourth FixedUpdate after the last queued hit (3, 2,
    /// 1, 0, then apply), so rapid multi-hits count as a single blow.
    /// </summary>
    void _ApplyDamage() {
        // Once StateFn is null, queued hits are left unapplied.
        if (StateFn == null) { // Defeated
            return;
        }

        var before_hp = hp;

        // Find the largest attack
        int index = 0;
        // Slot 0 is filled whenever a window is pending, because the index restarts at 0 after
        // each resolve.
        int temp_max = _atk_results_to_apply[0].final_damage_transferred;
        for (int ii = 1; ii < _attack_result_index; ii++) {
            if (_atk_results_to_apply[ii].final_damage_transferred > temp_max) {
                index = ii;
                temp_max = _atk_results_to_apply[ii].final_damage_transferred;
            }
        }
        _have_damage_to_apply = false;
        _attack_result_index = 0;

        // Zero limb damage shows a gray 0 and applies nothing.
        if (_atk_results_to_apply[index].dmg_to_limb == 0) {
            PT2.item_gen.DisplayNumber(_transform.position, 0, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_GRAY);
            return;
        } else {
            if (StateFn == _STATE_Confused3 && !_hit_while_confused) {
                _hit_while_confused = true;
                _anim.SetInteger(GL.anim, 9);

                PT2.sound_g.PlayUncommonSfx("p1_boss_pain", _transform.position, 1f, 0.7f, 1f, 0.25f);
            }
            // During the wake-up roar damage is cut to a third by integer division and no number
            // is shown; for example, 14 becomes 4.
            if (StateFn == _STATE_WakeupRoar) {
                hp -= _atk_results_to_apply[index].final_damage_transferred / 3;
            } else {
                hp -= _atk_results_to_apply[index].final_damage_transferred;
                PT2.item_gen.DisplayNumber(_transform.position, _atk_results_to_apply[index].final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
            }
        }

        // Feedback appears only for losses above 3; the red flash is skipped when the hit empties
        // health.
        if (before_hp - hp > 3) {
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.125f, 0.1f, 2);
            if (hp > 0) {
                PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 0.1f, 2);
            }
        }
        if (_my_health_bar != null) {
            _my_health_bar.UpdateHealth(hp, max_hp, true);
        }
    }

    /// <summary>
    /// Sets material and limb number on all four hurtboxes. Normally the front is rock on limb 0,
    /// the scar hide on limb 1, and the back boxes tough hide on limbs 2 and 3; petrified makes all
    /// four rock on limb 0. Called unpetrified at initialization and petrified from animation event
    /// 12.
    /// </summary>
    void _AdjustHurtboxes(bool boss_is_petrified) {
        if (boss_is_petrified) {
            _hurtbox_front.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
            _hurtbox_back1.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
            _hurtbox_back2.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
            _hurtbox_scar.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;

            _hurtbox_front.limb_number = 0;
            _hurtbox_scar.limb_number = 0;
            _hurtbox_back1.limb_number = 0;
            _hurtbox_back2.limb_number = 0;
        } else {
            _hurtbox_front.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
            _hurtbox_back1.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
            _hurtbox_back2.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
            _hurtbox_scar.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;

            _hurtbox_front.limb_number = 0;
            _hurtbox_scar.limb_number = 1;
            _hurtbox_back1.limb_number = 2;
            _hurtbox_back2.limb_number = 3;
        }
    }



    public void InformStringEvent(string message) {

    }

    /// <summary>
    /// Receives integer events from the sprite's animation frames; ids not listed do nothing.
    /// </summary>
    public void InformEvent(int event_id) {
        switch (event_id) {
            case -1:
                PT2.sound_g.PlayUncommonSfx("p1_boss_snore", _transform.position, 1f, 0.6f, 1f);
                break;
            case 0: // Change to platbox down, used for the 5 standing frames
                _AdjustPlatbox(0);
                break;
            case 1: // PuffSmallJumpClouds
                if (_super_jumping_to_center) {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_breath", _transform.position, 1f, 0.3f, 0.6f);
                } else {
                    PT2.sound_g.PlayUncommonSfx("p1_boss_breath", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1.1f, 0.05f));
                }
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, time: 0.5f, speed: 0.03125f);
                break;
            case 2: // Activate hitbox_all, unstick
                PT2.gale_script.SendGaleCommand(GALE_CMD.UNSTICK_ENEMY_COLLISIONS);
                _hitbox_wind_all.Activate(0.1f);

                _PuffSmoke(1);
                break;
            case 3: // Changes the direction after jump_3 while in the air
                if (_transform.localScale.x > 0) {
                    _transform.localScale = _scalar * GL.flipped_x;
                } else {
                    _transform.localScale = _scalar * Vector3.one;
                }
                // After the mid-air flip, repeats event 2's unstick, wind burst and smoke.
                InformEvent(2);
                break;
            case 4: // Eating hitbox
                // A 1x1 chew hitbox placed directly on the player's current position.
                PT2.item_gen.BorrowHitbox(
                   hitbox_duration: 0.1f,
                   use_box_collider: true,
                   centroid: PT2.gale_script.GetTransform().position,
                   size: Vector2.one,
                   attack_stats: DB.AT_map["p1_boss_toad_chew"],
                   owner: _transform,
                   owner_team: Hitbox.TEAM_ORIENTATION.ENEMY);
                break;
            case 5: // Pain Shake
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, time: 1f, speed: 0.03125f);
                break;
            case 6: // Spit out Gale
                _SpitOutGale();
                break;
            case 7: // Spitting liquid
                PT2.sound_g.PlayUncommonSfx("p1_boss_spit", _transform.position, 1f, 0.3f, 1.2f);

                // The bullet spawns 2.55 scaled units ahead on the facing side and 0.5 below the
                // centre, moving straight at speed 10 toward the facing side.
                var flipped_x = _transform.localScale.x < 0f;
                var around_mouth = _transform.position + new Vector3(flipped_x ? 2.55f * _scalar : -2.55f * _scalar,
                                                                     -0.5f * _scalar, 0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, around_mouth, 6, 0.5f * Vector2.one, DIRECTION.NONE, "6dcff6");

                var q = PT2.item_gen.SummonProjectile(around_mouth);
                q.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_DURI_FRUIT_BULLET);
                var vel = new Vector3(flipped_x ? 10f : -10f, 0f, 0f);
                q.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, vel, vel.x > 0 ? 45 : 135, 0f, 0f, true, vel.x > 0 ? -10f : 10f, 0f);
                break;
            case 10: // Land on the ground
                PT2.sound_g.PlayCommonSfx(139, _transform.position, 1f, 0.3f, 0.6f);
                PT2.camera_control.ActionShake(0.25f, 0.0625f);

                // Landing switches the colliders to the lowered profile 2.
                _AdjustPlatbox(2);
                break;
            case 11: // All Fruits shake against their walls
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, time: 2.5f, speed: 0.03125f);
                break;
            case 12: // Petrified
                _AdjustHurtboxes(boss_is_petrified: true);
                break;
            case 14: // Panting shake
                PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, time: 0.5f, speed: 0.0625f);
                break;
        }
    }
    #endregion
    #region Defeat Related
    /// <summary>
    /// Emits grey cloud particles at random points in a 4 by 2.4 scaled box around the boss: one
    /// every 6 ticks for the first 2 s and after 5 s, and one every 2 ticks in between. After 6 s
    /// it asks for NOTHING, which _GoToState turns into DEFEAT_ESCAPE_1 if hp is at or below zero.
    /// </summary>
    void _STATE_DefeatPetrify() {
        // Just like the damaged-hurtbox smoke, but with the grey color for petrification
        int petrification_speed;
        if (_wait_time < 2f) {
            petrification_speed = 6;
        } else if (_wait_time < 5f) {
            petrification_speed = 2;
        } else {
            petrification_speed = 6;
        }
        _misc_counter += 1;
        if (_misc_counter > petrification_speed) {
            // Subtracting rather than zeroing keeps the leftover tick. With speed 2 the counter
            // goes 1, 2, 3, emits and drops back to 1, so every second tick emits.
            _misc_counter -= petrification_speed;
            var pos = new Vector3(
                _transform.position.x - 2f * _scalar + 4f * _scalar * UnityEngine.Random.value,
                _transform.position.y - 1.2f * _scalar + 2.4f * _scalar * UnityEngine.Random.value,
                0f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                position: pos,
                intensity: -1,
                deviation: 0.7f * Vector2.one,
                dir: DIRECTION.UP, color: "898989");
        }
        if (_wait_time > 6f) {
            _GoToState(BOSS_TOAD_STATE.NOTHING);
        }
    }

    /// <summary>
    /// Slows horizontal drift by 5% per tick for 2 s, then starts the rise.
    /// </summary>
    void _STATE_DefeatEscape1() {
        _velocity.x *= 0.95f;
        if (_wait_time > 2f) {
            _GoToState(BOSS_TOAD_STATE.DEFEAT_ESCAPE_2);
        }
    }

    /// <summary>
    /// Scripted by tick count with vertical speed held at 30. At tick 70 come the roof-break shake,
    /// two boulder hitboxes, and removal of the health bar, inhale sound and gullet contents.
    /// Boulders drop every 15 ticks from 80 to 155 at six fixed positions. At 155 a delayed fanfare
    /// is queued, the defeat flag is saved and the boss object is recycled.
    /// </summary>
    void _STATE_DefeatEscape2() {
        _velocity.y = 30f;

        _misc_counter += 1;
        // Each equality check fires on a single tick, because the counter only increases.
        if (_misc_counter == 70) {
            PT2.camera_control.ActionShake(0.5f, 0.0625f);
            PT2.camera_control.ActionRotate(0.4f, 8.5f);

            PT2.sound_g.PlayUncommonSfx("p1_boss_roof_break", _transform.position, 1f, 0.3f, 1f);

            PT2.item_gen.BorrowHitbox(0.1f, true, PT2.GIS_ParseVec("tmx(31.5/37)"), Vector2.one, DB.AT_map["p1_boss_toad_boulder"], null, Hitbox.TEAM_ORIENTATION.ENEMY);
            PT2.item_gen.BorrowHitbox(0.1f, true, PT2.GIS_ParseVec("tmx(79.5/37)"), Vector2.one, DB.AT_map["p1_boss_toad_boulder"], null, Hitbox.TEAM_ORIENTATION.ENEMY);

            if (_my_health_bar != null) {
                _my_health_bar.Exit();
                _my_health_bar = null;
            }
            _my_looping_audio.Stop();
            _ClearSuctionedThings();
        }
        if (_misc_counter == 80) {
            _DropBoulder(PT2.GIS_ParseVec("tmx(42/31)"));
        }
        if (_misc_counter == 95) {
            _DropBoulder(PT2.GIS_ParseVec("tmx(62/31)"));
        }
        if (_misc_counter == 110) {
            _DropBoulder(PT2.GIS_ParseVec("tmx(51/31)"));
        }
        if (_misc_counter == 125) {
            _DropBoulder(PT2.GIS_ParseVec("tmx(69/31)"));
        }
        if (_misc_counter == 140) {
            _DropBoulder(PT2.GIS_ParseVec("tmx(32/31)"));
        }
        if (_misc_counter == 155) {
            _DropBoulder(PT2.GIS_ParseVec("tmx(79/31)"));

            PT2.GIS_ProcessInstructions("DELAY,2.5|uncommon_sfx,victory_fanfare,pan$0,vol$1", _transform.position);
            PT2.save_file.MarkBool(PT2.save_file.TranslateSaveIndex("BOSS_TOAD_DEFEATED"), true);
            _transform.gameObject.Recycle();
        }
    }

    /// <summary>
    /// Warns 1 unit above the ground below the spawn point, found by a raycast of up to 100 units
    /// straight down on the ground mask; the boulder projectile is spawned whether or not ground
    /// was found.
    /// </summary>
    void _DropBoulder(Vector3 rock_location) {
        PT2.sound_g.PlayGlobalUncommonSfx("p1_warning_beep", 0.6f, 1f);
        RaycastHit2D hit = Physics2D.Raycast(rock_location, -Vector2.up, 100f, GL.mask_GROUND);
        if (hit) {
            PT2.item_gen.DisplaySymbol(hit.centroid + new Vector2(0f, 1f), DamageNumberLogic.SYMBOL.WARNING_TRIANGLE, DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED).MOD_SetGoalScaleSize();
        }
        var rock = PT2.item_gen.SummonProjectile(rock_location);
        rock.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BOSS_TOAD_BOULDER);
        var style = new Vector2(0f, -1f);
        rock.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, style, 270f, -20f, -15f, true, 5f, 0f)
            .OuterMod_SpriteAngle(360f * UnityEngine.Random.value);
    }
    #endregion
    #region State Functions
    /// <summary>
    /// Wakes when something on the player mask is inside a 20 by 5 sight box looking both left and
    /// right from the boss.
    /// </summary>
    void _STATE_Sleep() {
        if (GL.E_SightBox(_transform.position, new Vector2(20, 5), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER)) {
            _GoToState(BOSS_TOAD_STATE.WAKEUP_ROAR);
        }
    }

    /// <summary>
    /// Intro timeline in ticks. At 100: the roar, the health bar built from the current hp ratio,
    /// and five lights set to zero. At 125: battle music restarts, the camera focuses on the boss,
    /// and each makeshift one-way platform breaks, 0.1 s apart by index. At 230: an animation
    /// change. From 250: the camera config switches and the first jump session starts.
    /// </summary>
    void _STATE_WakeupRoar() {
        _misc_counter += 1;
        if (_misc_counter == 100) {
            PT2.sound_g.PlayUncommonSfx("p1_boss_roar", _transform.position, 1f, 0.3f, 1f, 0f);
            _anim.SetInteger(GL.anim, 6);
            _my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", (float)hp / (float)max_hp, is_growing: true, show_all_health_bars_at_once: true);
            PT2.GIS_ProcessInstructions("light_change,light1,intensity$0,time$1|light_change,light2,intensity$0,time$1|light_change,light3,intensity$0,time$1|light_change,light4,intensity$0,time$1|light_change,light5,intensity$0,time$1", _transform.position);
        }
        if (_misc_counter == 125) {
            PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 1f, 4f, restart_song: true, adjust_all_songs: false);

            _anim.SetInteger(GL.anim, 8);
            PT2.camera_control.ActionStealFocus(_transform, 0.75f);
            var owps = ObjectPoolExtensions.GetSpawned(LevelBuildLogic.prefabs_in_memory["PuzzleMakeShiftOWP"]);
            for (int i = 0; i < owps.Count; i++) {
                var mswp = owps[i].GetComponent<MakeShiftOWPLogic>();
                mswp.OutsideBreak(i * 0.1f);
            }
        }
        if (_misc_counter == 230) {
            _anim.SetInteger(GL.anim, 7);
        }
        if (_misc_counter >= 250) {
            PT2.camera_control.SwitchCameraConfig(1, 1, false);
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }

    /// <summary>
    /// A pause with the fruit light raised. At tick 175 a second sniff and hint bell play with a
    /// green exclamation over a fixed spot; after 7 s a new jump session begins.
    /// </summary>
    void _STATE_DelayBeforeJumpSession() {
        _misc_counter += 1;
        if (_misc_counter == 175) {
            PT2.sound_g.PlayUncommonSfx("p1_boss_sniff", _transform.position, 1f, 0f, 1f, 0f);
            PT2.sound_g.PlayGlobalUncommonSfx("hint_bell", 1f, 1f);
            PT2.item_gen.DisplaySymbol(PT2.GIS_ParseVec("tmx(55.5/45)"), DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN);
        }
        if (_wait_time > 7f) {
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }

    /// <summary>
    /// Waits 1 s, then jumps again, or super jumps once more than three landings have happened in
    /// this session.
    /// </summary>
    void _STATE_Idle() {
        if (_wait_time > 1f) {
            if (_num_times_jumped > 3) {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_1);
            } else {
                _GoToState(BOSS_TOAD_STATE.JUMP_1);
            }
        }
    }
    /// <summary>
    /// Same timing and choice as _STATE_Idle; only the animation set on entry differs.
    /// </summary>
    void _STATE_Turn() {
        if (_wait_time > 1f) {
            if (_num_times_jumped > 3) {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_1);
            } else {
                _GoToState(BOSS_TOAD_STATE.JUMP_1);
            }
        }
    }

    /// <summary>
    /// A crouch of at least 1 s that also waits until the boss is grounded, then launches the
    /// normal or super jump.
    /// </summary>
    void _STATE_JumpAtk1() {
        if (_wait_time > 1f && _mover2.collision_info.below) {
            if (_super_jumping_to_center) {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_2);
            } else {
                _GoToState(BOSS_TOAD_STATE.JUMP_2);
            }
        }
    }

    /// <summary>
    /// Rising phase. It ends at the apex, once the velocity left by the previous tick is zero or
    /// below, because gravity is applied after the state runs.
    /// </summary>
    void _STATE_JumpAtk2() {
        _debug_jump_duration += Time.deltaTime;

        if (_velocity.y <= 0f) {
            if (_super_jumping_to_center) {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_3);
            } else {
                _GoToState(BOSS_TOAD_STATE.JUMP_3);
            }
        }
    }

    /// <summary>
    /// Falling phase, lasting until Mover2 reports ground below. During a super jump the boss turns
    /// to face the player every 10 ticks while dropping.
    /// </summary>
    void _STATE_JumpAtk3() {
        _debug_jump_duration += Time.deltaTime;

        if (_super_jumping_to_center) {
            _misc_counter += 1;
            if (_misc_counter % 10 == 0) {
                var is_g_right_of_boss = PT2.gale_script.GetTransform().position.x > _transform.position.x;
                _transform.localScale = is_g_right_of_boss ? _scalar * GL.flipped_x : _scalar * Vector3.one;
            }
        }
        if (_mover2.collision_info.below) {
            if (_super_jumping_to_center) {
                _GoToState(BOSS_TOAD_STATE.SUPER_JUMP_4);
            } else {
                _GoToState(BOSS_TOAD_STATE.JUMP_4);
            }
        }
    }

    /// <summary>
    /// Holds for 3 s after the slam, then begins suction.
    /// </summary>
    void _STATE_SuperJump4() {
        if (_wait_time > 3f) {
            _GoToState(BOSS_TOAD_STATE.SUCTION_1);
        }
    }

    /// <summary>
    /// After at least 0.5 s and once grounded, the boss turns if the player is on the side it does
    /// not face; otherwise it idles. Both states then lead to the next jump.
    /// </summary>
    void _STATE_JumpAtk4() {
        if (_wait_time > 0.5f && _mover2.collision_info.below) {
            var is_g_right_of_boss = PT2.gale_script.GetTransform().position.x > _transform.position.x;
            // A negative scale means the boss faces right.
            bool is_scale_right = _transform.localScale.x < 0;

            var needs_to_turn = !(is_g_right_of_boss == is_scale_right);

            if (needs_to_turn) {
                _GoToState(BOSS_TOAD_STATE.TURN);
            } else {
                _GoToState(BOSS_TOAD_STATE.IDLE);
            }
        }
    }

    /// <summary>
    /// Empties all five gullet slots without touching the objects they held.
    /// </summary>
    void _ClearSuctionedThings() {
        for (int ii = 0; ii < _items_for_gullet.Length; ii++) {
            _items_for_gullet[ii] = null;
        }
    }

    /// <summary>
    /// After 0.75 s: if the player is behind the boss, a new jump session begins; if in front, the
    /// boss spits held enemies, or pauses before the next session when it holds none.
    /// </summary>
    void _STATE_SuctionAtk3() {
        if (_wait_time > 0.75f) {
            var is_g_right_of_boss = PT2.gale_script.GetTransform().position.x > _transform.position.x;
            bool is_scale_right = _transform.localScale.x < 0;

            if ((is_g_right_of_boss && !is_scale_right) || (!is_g_right_of_boss && is_scale_right)) {
                _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
            } else {
                if (_fruits_in_gullet > 0) {
                    _GoToState(BOSS_TOAD_STATE.SPIT_PREPARE);
                } else {
                    _GoToState(BOSS_TOAD_STATE.DELAY_BEFORE_NEW_JUMP_SESSION);
                }
            }
        }
    }

    /// <summary>
    /// Two seconds of pain after an internal bomb, then a new jump session.
    /// </summary>
    void _STATE_Pain() {
        if (_wait_time > 2f) {
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }

    /// <summary>
    /// Confusion runs 1 s, 1 s and then 3 s across its three states before a new jump session; only
    /// CONFUSED_3 plays the sniff and the first-hit pain reaction.
    /// </summary>
    void _STATE_Confused1() {
        if (_wait_time > 1f) {
            _GoToState(BOSS_TOAD_STATE.CONFUSED_2);
        }
    }
    void _STATE_Confused2() {
        if (_wait_time > 1f) {
            _GoToState(BOSS_TOAD_STATE.CONFUSED_3);
        }
    }
    void _STATE_Confused3() {
        if (_wait_time > 3f) {
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }
    #endregion
    #region Devour State Functions
    /// <summary>
    /// Stores a transform in the first empty slot of five and disables its collider. An item
    /// already held is ignored; when all slots are full, the item is not stored and its collider is
    /// left as it was.
    /// </summary>
    void _AddNewItemDestinedForGullet(Transform new_gullet_item) {
        // Check if it's already in the list
        for (int ii = 0; ii < _items_for_gullet.Length; ii++) {
            if (new_gullet_item == _items_for_gullet[ii]) {
                return;
            }
        }

        // Add it
        for (int ii = 0; ii < _items_for_gullet.Length; ii++) {
            if (_items_for_gullet[ii] == null) {
                new_gullet_item.GetComponent<Collider2D>().enabled = false;
                _items_for_gullet[ii] = new_gullet_item;
                return;
            }
        }
    }

    /// <summary>
    /// Each call pulls every held item elastically toward the boss centre and swallows those within
    /// 1 unit, or all of them when devour_all_things_in_array is set. A swallowed bomb
    /// (SpecialLiftableLogic) schedules 25 internal damage 2 s later. An enemy-layer item tagged
    /// enemy ghost heals 10 up to max_hp, so 195 becomes 200; any other enemy-layer item adds a
    /// stored enemy, up to 5. Every swallowed item is recycled and its slot cleared.
    /// </summary>
    void _MoveThingsIntoGullet(bool devour_all_things_in_array = false) {
        for (int ii = 0; ii < _items_for_gullet.Length; ii++) {
            if (_items_for_gullet[ii] == null) { continue; }
            // An item that is no longer active in the hierarchy frees its slot.
            if (!_items_for_gullet[ii].gameObject.activeInHierarchy) {
                _items_for_gullet[ii] = null;
                continue;
            }
            GL.C_ElasticMoveTransform(_items_for_gullet[ii], _transform.position, 0.3f, false);
            _items_for_gullet[ii].GetComponent<Collider2D>().enabled = false;
            if (devour_all_things_in_array || Vector2.Distance(_items_for_gullet[ii].position, _transform.position) < 1f) {
                var bomb = _items_for_gullet[ii].GetComponent<SpecialLiftableLogic>();
                if (bomb != null) {
                    // The bomb's damage arrives 2 s later through _ReceiveInternalBombDamage,
                    // which also forces PAIN.
                    LeanTween.delayedCall(gameObject, 2f, _ReceiveInternalBombDamage);
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.05f, 2, LeanTweenType.linear, null, 0);
                } else if (_items_for_gullet[ii].gameObject.layer == GL.num_layer_ENEMY) {
                    if (_items_for_gullet[ii].tag == GL.tag_enemy_ghost) {
                        hp += 10;
                        if (hp > max_hp) {
                            hp = max_hp;
                        }
                        if (_my_health_bar != null) {
                            _my_health_bar.UpdateHealth(hp, max_hp);
                        }
                        PT2.item_gen.DisplayNumber(_transform.position + new Vector3(-1f + 2f * UnityEngine.Random.value, _scalar + UnityEngine.Random.value, 0f), 10, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN)
                            .MOD_AddDuration(0.5f)
                            .MOD_SetGoalScaleSize();
                        PT2.sound_g.PlayGlobalCommonSfx(161);
                    } else {
                        if (_fruits_in_gullet < 5) {
                            _fruits_in_gullet += 1; // Maximum of 5 (roof size
                        }
                    }
                }
                PT2.sound_g.PlayUncommonSfx("p1_boss_swallow", _transform.position, 1f, 0.5f, 1f);
                _items_for_gullet[ii].Recycle();
                _items_for_gullet[ii] = null;
            }
        }
    }

    /// <summary>
    /// Acts only while the player is combo-devoured. Releases the player 2.5 scaled units in front
    /// of the boss at centre height, sprays liquid there, and places a 0.1-duration spit hitbox
    /// whose knockback points away from the boss: 170 degrees when facing left and 10 when facing
    /// right.
    /// </summary>
    void _SpitOutGale() {
        if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.COMBO_DEVOURED)) {
            return;
        }

        var g = PT2.gale_script.GetTransform();
        PT2.gale_script.SendGaleCommand(GALE_CMD.UNCOMBOED_SPAT_OUT);
        PT2.sound_g.PlayUncommonSfx("p1_boss_spit", _transform.position, 1f, 0.3f, 1.2f);

        var atkStats = DB.AT_map["p1_boss_toad_spit"];
        if (_transform.localScale.x > 0) {
            g.position = new Vector3(_transform.position.x - 2.5f * _scalar, _transform.position.y, 0f);
            PT2.camera_control.RefindGale();
            atkStats.knock_back_angle = 170;
        } else {
            g.position = new Vector3(_transform.position.x + 2.5f * _scalar, _transform.position.y, 0f);
            atkStats.knock_back_angle = 10;
        }

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, g.position, 6, 0.5f * Vector2.one, DIRECTION.NONE, "6dcff6");
        PT2.item_gen.BorrowHitbox(0.1f, true, g.position, Vector2.one, atkStats, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
    }

    /// <summary>
    /// Plays effects, stops the inhale loop and puffs red smoke, then enters PAIN before
    /// subtracting the fixed 25 damage. If this hit empties health, the diversion to the escape
    /// sequence therefore happens when PAIN ends, not now.
    /// </summary>
    void _ReceiveInternalBombDamage() {
        PT2.sound_g.PlayCommonSfx(27, _transform.position, 0.2f, 0f, 0.75f);
        PT2.sound_g.PlayUncommonSfx("p1_boss_pain", _transform.position, 1f, 0.7f, 1f, 0.25f);
        PT2.sound_g.PlayUncommonSfx("p1_gut_explosion", _transform.position, 1f, 0f, 1f);

        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.75f, 0.1f, 3);
        PT2.camera_control.ActionShake(0.5f, 0.0625f);
        PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("ffb2b2"), Color.white, 0.2f, 2);

        _my_looping_audio.Stop();
        _PuffSmoke(2);

        _GoToState(BOSS_TOAD_STATE.PAIN);

        var dmg = 25;
        hp -= dmg;
        PT2.item_gen.DisplayNumber(_transform.position, dmg, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED);
        if (_my_health_bar != null) {
            _my_health_bar.UpdateHealth(hp, max_hp, true);
        }
    }

    /// <summary>
    /// Acts after 1 s when enemies are stored. With two or more, a coin flip chooses one or two;
    /// with exactly one, a flip either spits it or retries on the next tick without resetting the
    /// timer, so the spit follows within a few ticks. Each spit re-enters this state, so spits come
    /// a second apart until the count is zero, and then the boss pauses before the next jump
    /// session.
    /// </summary>
    void _STATE_SpitState() {
        if (_wait_time > 1f) {
            if (_fruits_in_gullet > 0) {
                if (_fruits_in_gullet > 1) {
                    if (UnityEngine.Random.value > 0.5f) {
                        _GoToState(BOSS_TOAD_STATE.SPIT_SINGLE);
                    } else {
                        _GoToState(BOSS_TOAD_STATE.SPIT_DOUBLE);
                    }
                } else {
                    if (UnityEngine.Random.value > 0.5f) {
                        _GoToState(BOSS_TOAD_STATE.SPIT_SINGLE);
                    }
                }
            } else {
                _GoToState(BOSS_TOAD_STATE.DELAY_BEFORE_NEW_JUMP_SESSION);
            }
        }
    }

    /// <summary>
    /// A 0.67 s wind-up before the pull.
    /// </summary>
    void _STATE_SuctionAtk1() {
        if (_wait_time > 0.67f) {
            _GoToState(BOSS_TOAD_STATE.SUCTION_2);
        }
    }

    /// <summary>
    /// The main 5 s pull. Every second tick spawns drift particles on the facing side. Each tick
    /// pushes everything on the player, enemy and liftable masks inside a box 30 units wide in
    /// front of the mouth toward the boss, then checks a narrow box at the mouth: the player there
    /// is eaten and DEVOUR_1 starts, while other things join the gullet and are pulled in.
    /// </summary>
    void _STATE_SuctionAtk2() {
        var suction_length = 5.0f;
        var suction_width = 30f;

        _misc_counter += 1;
        if (_misc_counter % 2 == 0) {
            var make_emoji_behind_boss = _transform.localScale;
            if (make_emoji_behind_boss.x > 0) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
                    position: _transform.position - new Vector3(suction_width / 2f + 2f * _scalar, 0, 0),
                    intensity: 1,
                    deviation: new Vector2(suction_width / 2f, 2f),
                    dir: DIRECTION.RIGHT, color: "ffffff");
            } else {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
                    position: _transform.position + new Vector3(suction_width / 2f + 2f * _scalar, 0, 0),
                    intensity: 1,
                    deviation: new Vector2(suction_width / 2f, 2f),
                    dir: DIRECTION.LEFT, color: "ffffff");
            }
        }

        // Turn off platbox, so that boss isnt' blocking the suction
        _platbox_floor.enabled = _platbox_top_rect.enabled = false;

        // Create the boxcast on the left or right side, depending on which way the frog is facing
        float ratio;
        // The push fades over the last second. ratio is 1 until 4 s and then 5 - t; at 4.5 s it is
        // 0.5, which gives 5 units per second instead of 10.
        if (_wait_time > suction_length - 1f) {
            ratio = suction_length - _wait_time;
        } else {
            ratio = 1f;
        }
        Vector2 centroid;
        if (_transform.localScale.x > 0) {
            // Facing left, the box spans from 2 scaled units plus 30 left of the centre to 1
            // scaled unit left of it, and from 1 scaled unit above to 1.2 below.
            centroid = new Vector2(_transform.position.x - 2f * _scalar - suction_width, _transform.position.y + 1 * _scalar);
            var p2 = new Vector2(_transform.position.x - 1 * _scalar, _transform.position.y - 1.2f * _scalar);
            GL.E_MassMoveObjects(centroid, p2, GL.mask_PLAYER_ENEMY_LIFTABLE, new Vector2(10f * ratio * Time.deltaTime, 0f));
        } else {
            centroid = new Vector2(_transform.position.x + 2 * _scalar, _transform.position.y + _scalar);
            var p2 = new Vector2(_transform.position.x + 2f * _scalar + suction_width, _transform.position.y - 1.2f * _scalar);
            GL.E_MassMoveObjects(centroid, p2, GL.mask_PLAYER_ENEMY_LIFTABLE, new Vector2(-10f * ratio * Time.deltaTime, .0f));
        }

        // Find things in front of the mouth, that are close, and add them to the bomb list
        Collider2D[] touched_items;
        if (_transform.localScale.x > 0) {
            touched_items = GL.E_SightBoxAll(new Vector3(_transform.position.x - 2.2f * _scalar, _transform.position.y, 0), new Vector2(0.5f, 2.5f * _scalar), DIRECTION.LEFT, GL.mask_PLAYER_ENEMY_LIFTABLE);
        } else {
            touched_items = GL.E_SightBoxAll(new Vector3(_transform.position.x + 2.2f * _scalar, _transform.position.y, 0), new Vector2(0.5f, 2.5f * _scalar), DIRECTION.RIGHT, GL.mask_PLAYER_ENEMY_LIFTABLE);
        }

        // Re-enabled once both queries are done, so the boss's own colliders are absent only
        // during this tick's push and mouth check.
        _platbox_floor.enabled = _platbox_top_rect.enabled = true;

        bool something_was_devoured = false;
        for (int ii = 0; ii < touched_items.Length; ii++) {
            if (touched_items[ii].gameObject.layer == GL.num_layer_PLAYER) {
                PT2.sound_g.PlayCommonSfx(155, _transform.position, 1f, 0.3f, 1f);

                PT2.gale_script.SendGaleCommand(GALE_CMD.COMBOED_EATENED);
                _GoToState(BOSS_TOAD_STATE.DEVOUR_1);
                something_was_devoured = true;
            } else {
                if (touched_items[ii].gameObject.layer == GL.num_layer_ENEMY) {
                    var enemy = touched_items[ii].GetComponent<SlimeLogic>();
                    if (enemy != null) {
                        // Slimes caught at the mouth receive event 347 before joining the gullet.
                        enemy.InformEvent(347);
                    }
                }
                _AddNewItemDestinedForGullet(touched_items[ii].transform);
            }
        }
        _MoveThingsIntoGullet();

        // Skips the timeout so that the DEVOUR_1 set this tick is not replaced by SUCTION_3.
        if (something_was_devoured) {
            return;
        }
        if (_wait_time > suction_length) {
            _GoToState(BOSS_TOAD_STATE.SUCTION_3);
        }
    }

    /// <summary>
    /// Drags the player elastically toward the boss centre while other held items keep moving in.
    /// Within 1.5 units, everything left in the gullet is swallowed at once and DEVOUR_2 begins.
    /// </summary>
    void _STATE_DevourAtk1() {
        var g = PT2.gale_script.GetTransform();

        GL.C_ElasticMoveTransform(g, _transform.position, 0.1f, false);

        _MoveThingsIntoGullet();

        if (Vector2.Distance(g.position, _transform.position) < 1.5f) {
            _MoveThingsIntoGullet(devour_all_things_in_array: true);
            _GoToState(BOSS_TOAD_STATE.DEVOUR_2);
        }
    }

    /// <summary>
    /// The swallow lasts 0.34 s.
    /// </summary>
    void _STATE_DevourAtk2() {
        if (_wait_time > 0.34f) {
            _GoToState(BOSS_TOAD_STATE.DEVOUR_3);
        }
    }

    /// <summary>
    /// Chewing lasts 4 s of _wait_time; attack presses in Update advance that timer.
    /// </summary>
    void _STATE_DevourAtk3() {
        if (_wait_time >= 4f) {
            _GoToState(BOSS_TOAD_STATE.DEVOUR_4);
        }
    }

    /// <summary>
    /// After 2 s the player is spat out and a new jump session starts.
    /// </summary>
    void _STATE_DevourAtk4() {
        if (_wait_time > 2f) {
            _SpitOutGale();
            _GoToState(BOSS_TOAD_STATE.START_NEW_JUMP_SESSION);
        }
    }
    #endregion
    #region Externally Activated Ticks
    /// <summary>
    /// Physics tick in a fixed order: resolve or count down the damage window, advance _wait_time,
    /// run the state, apply gravity and clamp to the current terminal speed, then move. Because the
    /// state runs before gravity, a velocity set on entry, such as a jump's 22, is used in the same
    /// tick.
    /// </summary>
    void FixedUpdate() {
        if (_have_damage_to_apply) {
            if (_time_to_dmg <= 0) {
                _ApplyDamage();
            } else {
                _time_to_dmg -= 1;
            }
        }

        _wait_time += Time.deltaTime;

        // Execute
        if (StateFn != null) {
            StateFn();
        }

        // Fall to a terminal speed
        _velocity.y += _gravity * Time.deltaTime;
        // The clamp is -50 for a super jump and -15 otherwise. After the super jump's jump to -17,
        // the fall keeps accelerating, while a normal fall never goes faster than 15.
        if (_super_jumping_to_center) {
            if (_velocity.y < _super_jump_terminal_vy) {
                _velocity.y = _super_jump_terminal_vy;
            }
        } else {
            if (_velocity.y < _terminal_vy) {
                _velocity.y = _terminal_vy;
            }
        }

        // No movement at all, not even from gravity, while the pull runs.
        if (StateFn == _STATE_SuctionAtk2) {
            _velocity = Vector2.zero;
        }

        _mover2.Move(_velocity * Time.deltaTime);

        // Vertical speed is cleared on touching a floor or ceiling, so gravity does not build up
        // while the boss stands.
        if (_mover2.collision_info.above || _mover2.collision_info.below) {
            _velocity.y = 0;
        }
    }

    /// <summary>
    /// Per-frame input during the chewing states. While the player is still devoured, each attack
    /// press makes a burst, a camera kick and a hit sound. In DEVOUR_3 each press adds 0.5 s to
    /// _wait_time, so the 4 s chew ends sooner; four presses cut 2 s. In DEVOUR_4 presses only play
    /// sound and effects.
    /// </summary>
    void Update() {
        if (StateFn == _STATE_DevourAtk3 || StateFn == _STATE_DevourAtk4) {
            if (PT2.director.control.ATTACK_PRESSED && PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.COMBO_DEVOURED)) {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST,
                    position: _transform.position + GL.M_Vec2ToVec3(GL.M_GetRandomVec2(UnityEngine.Random.value)),
                    intensity: 0,
                    deviation: Vector2.one,
                    dir: DIRECTION.UP);

                PT2.camera_control.ActionKick(GL.M_GetRandomVec2(0.3f), 0.75f);

                if (StateFn == _STATE_DevourAtk3) {
                    // Common sound ids 21 to 23, because Random.Range with integer arguments
                    // excludes its upper bound.
                    PT2.sound_g.PlayCommonSfx(21 + UnityEngine.Random.Range(0, 3), _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
                    _wait_time += 0.5f; // Pause the animation for longer
                } else {
                    PT2.sound_g.PlayCommonSfx(21 + UnityEngine.Random.Range(0, 3), _transform.position, 1f, 0.3f, GL.M_RandomPitch(1.3f, 0.05f));
                }
            }
        }
    }
    #endregion
}
