/*
 * Runs the player character as a state machine. `StateFn` holds the per-physics-step behaviour of
 * the current state, and only `_GoToState` sets it. That method also resets the shared per-state
 * timers and counters, sets the animator's integer parameter, and runs each state's entry effects.
 * `Update` turns button presses from the `ControlAdapter` into transitions, normally one action
 * per frame. `FixedUpdate` advances `_wait_time`, runs `StateFn`, then applies gravity, clamps,
 * combines `velocity` and `momentum`, and moves through `Mover2`; after that it regenerates
 * stamina, decays momentum, retries pending hitbox growth and restores the injury tag. Other
 * systems steer the character through `SendGaleCommand`, `InformGaleOfJumpRxn`,
 * `ReceiveAttackResult`, `TIDAL_PerformAction`, animation events in `InformEvent` and the `SA_`
 * script-action methods. `Awake` registers the instance in `PT2` and loads game data, and the
 * attack table it loads is read by `Start`.
 */
using UnityEngine;
using System.Collections;

using System;
using System.Collections.Generic;



/// <summary>
/// Unity refuses a second copy of this component on the same GameObject, and `Awake` stores this
/// instance in the static `PT2.gale_script` slot.
/// </summary>
[DisallowMultipleComponent]
public class GaleLogicOne : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IMessageInterface, IGaleScript
{
    /// <summary>
    /// Minimum stamina needed before any gated action. `_EnoughStamina` checks only this threshold,
    /// not the action's cost. `_LoadStats` starts stamina at exactly this value, so the first gated
    /// action after loading is allowed.
    /// </summary>
    private const float STAMINA_ACTION_LIMIT = 25f;
    /// <summary>
    /// Base cost of a ground swing. Other actions are multiples: aerial attacks cost 1.2x (21), a
    /// charged release 1.5x (26.25) and a bomb 5x (87.5).
    /// </summary>
    private const float STAMINA_ATTACK_COST = 17.5f;
    /// <summary>
    /// Only water jumps (2x = 14) and sprint leaps (1.5x = 10.5) charge this cost; an ordinary
    /// ground or ladder jump spends no stamina.
    /// </summary>
    private const float STAMINA_JUMP_COST = 7f;
    /// <summary>
    /// Charged every physics step while sprinting. Each charge also sets `stamina_stun` back to 1,
    /// so stamina does not regenerate during a sprint or for one second after it.
    /// </summary>
    private const float STAMINA_SPRINT_COST = 0.5f;

    public int DEBUG_INT;
    Transform _transform; // The Player
    /// <summary>
    /// Enabled while an object is grabbed or carried. `_GoToState` breaks its connection on any
    /// transition to a state outside the carry-related list, and `FixedUpdate` pushes it along with
    /// upward motion.
    /// </summary>
    LiftableMover _liftable_mover;
    /// <summary>
    /// `collision_info.below` on this mover is the on-ground test used by nearly every state. It is
    /// refreshed only by the `Move` call in `FixedUpdate`, or by the two places that force it to
    /// true.
    /// </summary>
    public Mover2 _mover2; // Movement

    private ControlAdapter _control;
    BoxCollider2D _platbox; // The player's physical hitbox
    /// <summary>
    /// Kept equal in size and offset to `_platbox` by `_SetHitboxConfiguration`, so the interaction
    /// area follows stand, duck and crawl shapes.
    /// </summary>
    BoxCollider2D _interacter_box;
    public Hurtbox _hurtbox;
    /// <summary>
    /// First-in-first-out list of attack immunity tags. Each tag is removed two seconds after it
    /// was added, and dequeuing in order matches because every delay is the same 2 seconds.
    /// </summary>
    Queue<string> _immune_tags_queue;

    /// <summary>
    /// The four attack hitboxes are found by child name in `Start` and get their attack stats in
    /// `_LoadStats`. Their `knock_back_angle` is rewritten on each swing to match facing.
    /// </summary>
    Hitbox _hitbox_front;
    Hitbox _hitbox_head;
    Hitbox _hitbox_air;
    Hitbox _hitbox_charged;

    Transform _sprite_transform;
    SpriteRenderer _sprite;
    Animator _anim; // The player's animator
    SpriteRenderer _item_sprite;
    DPSpritePalette _sprite_palette;
    public Texture2D original_texture;
    /// <summary>
    /// Writable copy of `original_texture` that `ChangePalette` recolours pixel by pixel, so the
    /// source asset is never modified.
    /// </summary>
    Texture2D _copy_texture;
    GaleSpriteScript _gale_sprite_script;

    /// <summary>
    /// The current state's per-step method. States are tested by comparing this delegate (for
    /// example `StateFn == _STATE_Default`), so one method can serve several `GALE_STATE` values.
    /// </summary>
    System.Action StateFn;
    int _prev_anim_id; 
    /// <summary>
    /// The last value passed to `_GoToState`. It tells apart states that share a method: attack
    /// one, two or charged; eating or drinking; comboed.
    /// </summary>
    GALE_STATE _curr_state_enum;
    /// <summary>
    /// Combo-chain flags. Animation event 101 opens the chain window, an early attack press queues
    /// the next swing, and every state change clears both.
    /// </summary>
    bool _can_now_do_next_atk;
    bool _queued_up_next_atk_early;
    /// <summary>
    /// Hash of the animator's "anim" integer parameter, computed in `Start`. Other code uses
    /// `GL.anim` for the same kind of call.
    /// </summary>
    int anim_state;
    /// <summary>
    /// Seconds spent in the current state. `FixedUpdate` adds the frame time before `StateFn` runs.
    /// `_GoToState` can seed a start value, even a negative one: `HURT` lasts until it climbs above
    /// 0, and `LANDING_LAG` starts at 1 - lag so `_STATE_Recovery` ends after exactly the lag.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Second per-state timer, cleared on each transition. It is used for slip detection, sling
    /// animation delay, drowning splash cadence and hurt rest time. `InformGaleOfJumpRxn` restores
    /// it after its transitions, so repelled-bounce time adds up across bounces.
    /// </summary>
    float _wait_time_alt;
    float _misc_state_timer;
    /// <summary>
    /// Per-state counter whose meaning depends on the state: charge steps, remaining eat or drink
    /// steps, wall contacts during a roll, steps since a hurt bounce, or drowning splashes.
    /// </summary>
    int _misc_count;
    /// <summary>
    /// Set when a landing became a roll because sprint was pressed in the last 5 input frames; such
    /// a roll ends in a duck instead of landing lag.
    /// </summary>
    bool _teched_landing;
    /// <summary>
    /// Time since the last dust puff in sprint, skid and roll. A negative start delays the first
    /// puff.
    /// </summary>
    float _dust_timer;
    bool _is_sprinting;
    /// <summary>
    /// Seconds of downward velocity in the current fall. It drives landing lag, impact effects and
    /// dive splash size, and it is cleared in water, on ladders and in map mode.
    /// </summary>
    float _fall_time;
    /// <summary>
    /// `Time.time` of the last ground-impact dust; used to allow at most one burst every 0.1 s.
    /// </summary>
    float _prev_impact_dust_time;
    /// <summary>
    /// Upward acceleration after a dive, set in `WATER_JUST_DIVED` as 16 + 44 * (1 - fall time): 16
    /// after a one-second fall, 60 after no fall.
    /// </summary>
    float _water_rise_rate;
    /// <summary>
    /// `Time.time` of the last jump off a ladder. `Update` will not re-attach to a ladder within
    /// 0.15 s of it, so the jump is not cancelled on the next frame.
    /// </summary>
    float _prev_ladder_jump_time;
    float _gale_half_width;
    float _gale_half_height;
    /// <summary>
    /// One-shot vertical velocity applied after `StateFn` and gravity in the next physics step,
    /// then cleared. A zero value means "none", so a requested vertical speed of exactly 0 is not
    /// applied.
    /// </summary>
    float _override_gale_vy;
    /// <summary>
    /// Pending platbox shape. Growing is retried every physics step until `_platbox.size` equals
    /// `_goal_hitbox_size`.
    /// </summary>
    bool _need_to_change_hitbox;
    Vector2 _goal_hitbox_size;
    Vector2 _goal_hitbox_offset;
    /// <summary>
    /// Injury-tag recovery state: `__RestoreTagFromInjury` counts time since the hit and clean,
    /// enemy-free physics steps.
    /// </summary>
    bool _restore_tag_from_injury;
    int _restore_tag_counter;
    float _injury_timer;
    float time_to_lift;
    /// <summary>
    /// Remaining bounces in the `HURT` state, set from the knockback strength when the state is
    /// entered.
    /// </summary>
    int _hurt_bounces_left;
    /// <summary>
    /// Duration of the knocked-out state, supplied by the `KO_CUTSCENE_FLOOR_INVINCIBLE` command.
    /// </summary>
    float _KOed_time;
    /// <summary>
    /// Mode restored by the `RESET` command: normal, map, swimming or tiny.
    /// </summary>
    GALE_MODE _gale_state_on_level_load;

    // UI Stuff
    SpriteRenderer _aim_reticule1_sprite;
    /// <summary>
    /// Aim reticle for the slingshot. It is shown only while aiming and hidden on firing, jumping,
    /// ducking or taking a hit.
    /// </summary>
    Transform _aim_reticule_trans;
    /// <summary>
    /// Lamp objects. `LateUpdate` keeps the parent on the player at z = -3, and the sprite scale
    /// and light range follow `_lamp_brightness`.
    /// </summary>
    public Transform _lamp_parent_transform;
    public Transform _lamp_sprite_transform;
    public Light _lamp_bulblight;
    public Transform _lamp_spotlight_transform;
    /// <summary>
    /// Seconds of full brightness left before the lamp starts fading. `float.MaxValue` while the
    /// lamp is off stops depletion.
    /// </summary>
    float _lamp_timer;
    /// <summary>
    /// Lamp brightness from 0 to 1. Cranking adds 0.12 and depletion removes 0.1 per second.
    /// </summary>
    float _lamp_brightness;
    public MakeShiftOWPLogic my_javelin_prefab;
    MakeShiftOWPLogic[] _my_javelins; // one for current held jav; one for the javelin's new pos
    int _my_javelin_index;
    /// <summary>
    /// Start and end colours for the 0.15 s bulb colour tween run by `_CrankLamp`.
    /// </summary>
    Color _color1;
    Color _color2;

    // Interact Stuff
    MovingLadderLogic my_ladder;
    /// <summary>
    /// The most recently thrown javelin projectile. `JAVELIN_DETONATE` explodes it if it is still
    /// active and then clears the field.
    /// </summary>
    ProjectileLogic _my_javelin_projectile;

    // Stats
    public float stamina_stun;
    /// <summary>
    /// Fraction of the body under water, from 0 to 1, set by the `TOUCH_WATER` and `EXITED_WATER`
    /// commands; above 0 it switches dust effects to splashes.
    /// </summary>
    float _percent_submersed_in_water;

    // Movements
    float max_vx_run = 7.25f;
    float max_vx_sprint = 10.875f;
    /// <summary>
    /// Added directly to `velocity.x` on each `_MovementVx` call, so it is per physics step, not
    /// per second.
    /// </summary>
    float acceleration_x = 2f;
    /// <summary>
    /// Set in `Start` from `jump_height` and `time_to_jump_apex`, and added every physics step
    /// outside water and no-gravity states.
    /// </summary>
    float gale_gravity;
    public float jump_height = 3.5f;
    float jump_power = 13f;
    /// <summary>
    /// Launch speed that reaches `jump_height` in `time_to_jump_apex` under `gale_gravity`: 17.5
    /// for the default 3.5 and 0.4.
    /// </summary>
    float jump_velocity;
    public float time_to_jump_apex = .4f;
    /// <summary>
    /// Landing-lag range in seconds used by `_GetLandingLagAmt`.
    /// </summary>
    float SHORTEST_LAG = .1f;
    float LONGEST_LAG = .5f;
    /// <summary>
    /// Limits both the fall speed and, mirrored, the combined upward speed, to 15 units per second.
    /// </summary>
    float terminal_velocity_y = -15f;
    float _reticule_distance = 5f;
    /// <summary>
    /// Ladder climb speed, also the base speed of map walking (4.5 when sprint is held).
    /// </summary>
    float _ladder_speed = 3f;
    float _recticule2_fract = .5f;
    float _recticule3_fract = .75f;
    /// <summary>
    /// Slingshot sweep state. The angle moves 1.8 degrees per physics step between -50 and 70,
    /// reversing at each end; a speed of 0 means the aim is locked.
    /// </summary>
    bool _sling_angle_climbing = true;
    float _sling_angle = -50f;
    float _sling_upper_limit = 70f;
    float _sling_lower_limit = -50f;
    float _gun_angle = 180f;
    float _sling_reticule_speed = 1.8f;
    /// <summary>
    /// `velocity` is what the states steer. `momentum` is an extra impulse (recoil, dashes, leap
    /// carry-over) that decays every step. Both are summed before moving.
    /// </summary>
    Vector3 velocity;
    Vector3 momentum;
    /// <summary>
    /// Displacement returned by the last `Mover2.Move` call.
    /// </summary>
    Vector3 old_effective_velocity;
    Vector3 _true_reticule_pos = new Vector3(0, 0, 0);
    /// <summary>
    /// Launch offset for sling rocks and thrown mines, 0.1 above the character's origin.
    /// </summary>
    Vector3 _bullet_origin = new Vector3(0, 0.1f, 0);
    /// <summary>
    /// Counters for `__SharpSpikeCheck`: physics steps with an unchanged height, and the height
    /// seen last step.
    /// </summary>
    int same_y_in_air_frames;
    float y_last_frame;

    // Water Effects
    float LAMP_MAX_TIME_LIMIT = 5f;
    /// <summary>
    /// Target fraction under water while floating; `_STATE_FloatOnWater` pushes toward
    /// half-submerged.
    /// </summary>
    float _ideal_submersion_lvl = .50f;
    /// <summary>
    /// 1 minus the submersion. Jumping out of water needs more than 0.2 above the surface, and
    /// below 0.2 stamina drains each step.
    /// </summary>
    float _percent_above_water = 1f;

    // Speak with NPC Technical
    float _position_x_to_speak_with_npc;

    // Combo Detection
    float _last_time_struck_1;
    float _last_time_struck_2;
    float _last_time_struck_3;
    float _last_time_struck_4;

    /// <summary>
    /// Details of the item in use, as passed to `TIDAL_PerformAction`.
    /// </summary>
    string _curr_item_properties;
    string _curr_item_effects;
    int _tool_level;
    /// <summary>
    /// Time of the last finished eat or drink. A new eat or drink request within 0.3 s of it is
    /// ignored.
    /// </summary>
    float _last_item_consumed_time;

    /// <summary>
    /// Runs before any `Start`. It registers the instance and its interacter in `PT2` before
    /// `PT2.Initialize` and `DB.LoadGameData`; `_LoadStats` in `Start` later reads `DB.AT_map` from
    /// the loaded data.
    /// </summary>
    void Awake()
    {
        Debug.Log("***** Initialized GALE *****");
        _transform = transform;

        PT2.IS_PHO_2 = false;
        PT2.gale_script = this;
        PT2.gale_interacter = GetComponentInChildren<GaleInteracter>();
        PT2.Initialize();
        DB.LoadGameData(false);

        // Must exist before any hit arrives, because `ReceiveAttackResult` enqueues tags into it.
        _immune_tags_queue = new Queue<string>();

        // Two javelin platform objects are spawned once and reused. `GetGaleObject` alternates
        // between them, and detonation triggers both.
        _my_javelin_index = 0;
        _my_javelins = new MakeShiftOWPLogic[2];
        for (int i = 0; i < 2; i++)
        {
            _my_javelins[i] = my_javelin_prefab.Spawn();
            _my_javelins[i].InitializeJavelinOWP();
        }
    }

    /// <summary>
    /// Derives jump physics and caches components. Child objects are matched by exact name, and any
    /// child whose name does not match leaves its field null.
    /// </summary>
    void Start()
    {
        // With `jump_height` 3.5 and `time_to_jump_apex` 0.4: gravity = -(2*3.5)/0.16 = -43.75,
        // and `jump_velocity` = 43.75*0.4 = 17.5.
        gale_gravity = -(2 * jump_height) / Mathf.Pow(time_to_jump_apex, 2);
        jump_velocity = Mathf.Abs(gale_gravity) * time_to_jump_apex;

        // Set first so `FixedUpdate` always has a state to call.
        StateFn = _STATE_Default;

        anim_state = Animator.StringToHash("anim");
        _mover2 = GetComponent<Mover2>();
        _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_FRIENDLY);
        // All input reads go through the director's shared control adapter.
        _control = PT2.director.control;

        _platbox = GetComponent<BoxCollider2D>();
        _liftable_mover = GetComponent<LiftableMover>();
        _lamp_spotlight_transform.gameObject.SetActive(false);
        // Lamp sprite gets frame 5 of the tool sprite set at 20% opacity.
        SpriteRenderer ls_sr = _lamp_sprite_transform.GetComponent<SpriteRenderer>();
        ls_sr.sprite = PT2.sprite_lib.gale_tool_frames[5];
        ls_sr.color = new Color(1, 1, 1, .2f);

        // Half-extents taken from the platbox as set in the scene, before any
        // `_SetHitboxConfiguration` call resizes it.
        _gale_half_width = _platbox.size.x / 2f;
        _gale_half_height = _platbox.size.y / 2f;

        // Only direct children are scanned; `ItemSprite` is searched one level deeper, under
        // `Graphic`.
        foreach (Transform child in _transform)
        {
            if (child.name == "Interacter")
            {
                _interacter_box = child.GetComponent<BoxCollider2D>();
            }
            else if (child.name == "Graphic")
            {
                _sprite = child.GetComponent<SpriteRenderer>();
                PT2.gale_interacter.gale_sprite = _sprite;
                _sprite_transform = _sprite.transform;
                _anim = child.GetComponent<Animator>();
                _sprite_palette = _sprite.GetComponent<DPSpritePalette>();
                foreach (Transform grand_child in child)
                {
                    if (grand_child.name == "ItemSprite")
                    {
                        _item_sprite = grand_child.GetComponent<SpriteRenderer>();
                    }
                }
            }
            else if (child.name == "AimReticule")
            {
                _aim_reticule_trans = child;
                _aim_reticule_trans.gameObject.SetActive(false);
                _aim_reticule1_sprite = _aim_reticule_trans.GetComponent<SpriteRenderer>();
            }
            else if (child.name == "Hitbox_front")
            {
                _hitbox_front = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_air")
            {
                _hitbox_air = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_charged")
            {
                _hitbox_charged = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_head")
            {
                _hitbox_head = child.GetComponent<Hitbox>();
            }
        }

        // Registers this instance as the client of the `SpriteEventScript` on the Graphic child.
        _anim.GetComponent<SpriteEventScript>().client = this;
        _sprite.GetComponent<Renderer>().sortingLayerID = GL.sort_layer_game_objects; //game_objects
        // Draws the sprite at order 50 on the game-object layer, the same setting
        // `EXIT_REMOTE_CONTROLS` restores.
        _sprite.sortingOrder = 50;

        // Must follow the child scan, because `_LoadStats` assigns attack stats to the hitboxes
        // found there.
        _LoadStats();

        // Same size and format as the source, no mipmaps, point filtering so palette pixels are
        // not blended. Pixels are copied and uploaded with `Apply`.
        _copy_texture = new Texture2D(original_texture.width, original_texture.height, original_texture.format, false);
        _copy_texture.filterMode = FilterMode.Point;
        _copy_texture.SetPixels32(original_texture.GetPixels32());
        _copy_texture.Apply();

        // Index 0 shows the original palette. `ChangePalette` installs the edited copy and
        // switches to index 1.
        _sprite_palette.SetPaletteIndex(0);

        // Adds inventory ids 46 and 47, one each, every time `Start` runs.
        PT2.save_file.AddItemToolOrStatusIdToInventory(46, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(47, 1, true);

        // Turning the lamp off here also sets `_lamp_timer` to `float.MaxValue`, so depletion
        // stays idle until a crank turns it on.
        _EnableLampLight(false);
    }

    /// <summary>
    /// Writes fixed base stats (30 HP, 100 max stamina, lift power 4, attack 10, stun gun 7) into
    /// the shared stats and refreshes the HUD. It assigns each hitbox its attack record from
    /// `DB.AT_map` by key.
    /// </summary>
    void _LoadStats()
    {
        PT2.gale_interacter.stats.hp = 30;
        PT2.gale_interacter.stats.max_hp = 30;
        PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false);

        PT2.gale_interacter.stats.max_stamina = 100f;
        // Starts at the action threshold (25), not the maximum, so regeneration fills the bar from
        // there.
        PT2.gale_interacter.stats.stamina = STAMINA_ACTION_LIMIT;
        PT2.hud_stamina.J_InitializeStaminaHud(PT2.gale_interacter.stats.max_stamina);

        PT2.gale_interacter.stats.lift_power = 4f;

        PT2.gale_interacter.stats.atk_power = 10;
        PT2.gale_interacter.stats.stun_gun_atk_power = 7;

        _hitbox_front.attack_stats = DB.AT_map["p1_gale_atk"];
        _hitbox_air.attack_stats = DB.AT_map["p1_gale_air_atk"];
        _hitbox_charged.attack_stats = DB.AT_map["p1_gale_charge_atk"];
        _hitbox_head.attack_stats = DB.AT_map["p1_gale_headbutt"];
    }

    /// <summary>
    /// Subtracts without a lower bound, so stamina can go negative. For example, a bomb at 30
    /// stamina leaves -57.5. It always restarts the one-second regeneration delay, even for tiny
    /// per-step drains.
    /// </summary>
    void _UseUpStamina(float amount)
    {
        PT2.gale_interacter.stats.stamina -= amount;
        stamina_stun = 1f;
    }

    /// <summary>
    /// Passes whenever stamina is at least 25, whatever the action costs. On failure it flashes the
    /// stamina bar and tints the sprite between white and grey for 0.5 s.
    /// </summary>
    bool _EnoughStamina()
    {
        if (PT2.gale_interacter.stats.stamina < STAMINA_ACTION_LIMIT)
        {
            PT2.hud_stamina.J_FlashStaminaBar();
            PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f, 0f, LeanTweenType.linear, null, true);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Health adds 5 to both max and current HP with no cap. Stamina adds 20 to the maximum, capped
    /// at 300: 290 becomes 300, not 310. Battery adds 100, capped at 1200.
    /// </summary>
    public void ApplyGaleUpgrade(GaleInteracter.STAT_UPGRADE upgrade_type)
    {
        switch (upgrade_type)
        {
            case GaleInteracter.STAT_UPGRADE.HEALTH_UPGRADE:

                PT2.gale_interacter.stats.max_hp += 5;
                PT2.gale_interacter.stats.hp += 5;
                PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false);
                PT2.hud_heart.J_UpgradeFX();
                break;

            case GaleInteracter.STAT_UPGRADE.STAMINA_UPGRADE:
                PT2.gale_interacter.stats.max_stamina += 20f;
                if (PT2.gale_interacter.stats.max_stamina >= 300f)
                {
                    PT2.gale_interacter.stats.max_stamina = 300f;
                }
                PT2.hud_stamina.J_UpgradeFX();
                break;

            case GaleInteracter.STAT_UPGRADE.BATTERY_UPGRADE:
                PT2.gale_interacter.stats.max_battery_supply += 100;
                if (PT2.gale_interacter.stats.max_battery_supply >= 1200)
                {
                    PT2.gale_interacter.stats.max_battery_supply = 1200;
                }
                PT2.hud_battery.J_ApplyBatteryUpgradeToHud();
                break;
        }
    }

    /// <summary>
    /// The only place `StateFn` changes. It resets every per-state counter and flag, makes sure the
    /// animator is enabled at speed 1, detaches from a ladder, and breaks the lift connection
    /// unless the target is carry-related. Then it runs the state's entry code and records the enum
    /// last.
    /// </summary>
    void _GoToState(GALE_STATE new_state, float new_wait_time = 0)
    {
        // Caller-supplied start for the state timer. Negative or partial values shorten or
        // lengthen the state.
        _wait_time = new_wait_time;
        _wait_time_alt = 0;
        _misc_state_timer = 0;
        _misc_count = 0;
        _teched_landing = false;
        _dust_timer = 0;

        _queued_up_next_atk_early = false;
        _can_now_do_next_atk = false;

        // Ladder, map and lamp states disable or slow the animator to hold a frame; every new
        // state starts with it running normally.
        if (!_anim.enabled)
        {
            _anim.enabled = true;
        }

        if (new_state != GALE_STATE.ON_LADDER && my_ladder != null)
        {
            my_ladder.DetachFromLadder(transform);
        }
        if (_liftable_mover.enabled)
        {
            // States in which a grabbed or carried object stays attached. Any other transition
            // drops it with zero velocity.
            if (new_state != GALE_STATE.IN_AIR_CARRY
                && new_state != GALE_STATE.THROWING
                && new_state != GALE_STATE.GRAB
                && new_state != GALE_STATE.LIFTING
                && new_state != GALE_STATE.TRANSITION_GRAB_TO_CARRY
                && new_state != GALE_STATE.CARRY_STATE_1
                && new_state != GALE_STATE.CARRY_STATE_2
                && new_state != GALE_STATE.SET_LIFTABLE_DOWN_pt1
                && new_state != GALE_STATE.SET_LIFTABLE_DOWN_pt2
                && new_state != GALE_STATE.FREEZE_B4_BOUNCE_FREE
                && new_state != GALE_STATE.LANDING_LAG)
            {
                _liftable_mover.BreakConnection(Vector2.zero, false);
            }
        }

        if (_anim.speed != 1f)
        {
            _anim.speed = 1f;
        }

        // Interaction prompts are cleared on every transition except into a limited bounce.
        if (new_state != GALE_STATE.BOUNCE_FREE_LIMITED)
        {
            PT2.gale_interacter.NoInteractionsCurrently();
        }

        switch (new_state)
        {
            case GALE_STATE.BOUNCE_FREE_LIMITED:
                _anim.SetInteger(anim_state, 3);
                StateFn = _STATE_BounceFreeLimited;
                break;

            case GALE_STATE.BOUNCE_REPELLED:
                _anim.SetInteger(anim_state, 3);
                PT2.juicer.J_RotateSineWobble(_sprite_transform, 0.7f, 8f, 2, false);
                StateFn = _STATE_BounceRepelled;
                break;

            // A landing becomes a tech roll if sprint was pressed within the last 5 input frames.
            // The roll starts its timer at 0.55, and a dust timer of -0.15 delays its first puff.
            // The early return skips the last line of this method, so `_curr_state_enum` keeps
            // `ROLLING` from the inner call.
            case GALE_STATE.LANDING_LAG:
                _GroundImpactDust();
                if (_control.num_frames_since_last_SPRINT_PRESSED < 5)
                {
                    _GoToState(GALE_STATE.ROLLING, 0.55f);
                    _dust_timer = -0.15f;
                    _teched_landing = true;
                    return;
                }
                if (_liftable_mover.enabled)
                {
                    _anim.SetInteger(anim_state, 23);
                    PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.25f, 0.15f, 2);
                }
                else
                {
                    _anim.SetInteger(anim_state, 4);
                }
                // `_STATE_Recovery` leaves once `_wait_time` passes 1. This state is entered with
                // 1 - lag, so a lag of 0.3 gives 0.3 s of recovery.
                StateFn = _STATE_Recovery;
                break;

            case GALE_STATE.HURT:
                _anim.SetInteger(anim_state, 35);
                // The negative start time encodes knockback strength. At full strength it is -4.0,
                // giving |(-4.0) + 0.9| = 3.1, so 3 bounces; at minimum it is -0.4, giving 0.5, so
                // 0 bounces.
                _hurt_bounces_left = (int)Mathf.Abs(_wait_time + .9f);
                StateFn = _STATE_Hurt;
                DebugTexter.Inform("HURT :: wait_time: " + _wait_time + "/ num bounces: " + _hurt_bounces_left, GL.red_color);
                break;

            // Restores the standing platbox and hurtbox (configuration 0) and rescans for
            // interaction signs.
            case GALE_STATE.DEFAULT:
                _SetHitboxConfiguration(0);
                StateFn = _STATE_Default;
                PT2.gale_interacter.ScanForInteractSigns(null);
                break;

            case GALE_STATE.IN_AIR:
                // The rising-jump animation plays only while moving up with jump held; otherwise
                // the fall animation plays.
                if (velocity.y > 0 && _control.JUMP_PRESSED)
                {
                    _anim.SetInteger(anim_state, 2);
                }
                else
                {
                    _anim.SetInteger(anim_state, 3);
                }
                StateFn = _STATE_InAir;
                break;

            case GALE_STATE.GO_TO_DUCK:
                _SetHitboxConfiguration(1);
                _anim.SetInteger(anim_state, 4);
                StateFn = _STATE_Ducking;
                break;

            case GALE_STATE.ROLLING:
                _SetHitboxConfiguration(2);
                _anim.SetInteger(anim_state, 5);
                // Only an exact -1 scale rolls left; any other value rolls right at sprint speed.
                float final_vx = (_transform.localScale.x == -1 ? -max_vx_sprint : max_vx_sprint);
                velocity.x = final_vx;

                // The splash intensity 4 is used only when submerged; on dry ground a dust cloud
                // is emitted toward the back.
                _EmitDustOrWaterParticle(0f, -0.75f, _transform.localScale.x > 0 ? DIRECTION.LEFT : DIRECTION.RIGHT, 4);
                PT2.sound_g.PlayGlobalCommonSfx(107, 1f, GL.M_RandomPitch(1, .1f), 1);

                StateFn = _STATE_Rolling;
                break;

            case GALE_STATE.ON_LADDER:
                _anim.SetInteger(anim_state, 6);
                // Gravity is skipped for the ladder state by `_InNonGravityState`, so zeroing here
                // makes the character hang still.
                velocity = momentum = Vector3.zero;

                StateFn = _STATE_ClimbingLadder;
                break;

            case GALE_STATE.FREEZE_B4_BOUNCE_FREE:
                velocity = momentum = Vector3.zero;
                StateFn = _STATE_FreezeB4BounceFree;
                break;

            case GALE_STATE.IN_AIR_CARRY:
                if (velocity.y > 0)
                {
                    _anim.SetInteger(anim_state, 24);
                }
                else
                {
                    _anim.SetInteger(anim_state, 25);
                }

                // Must run before `StateFn` is replaced, since it records whether the jump started
                // from a sprint leap; a leaping carry then keeps its speed and ignores steering.
                _is_sprinting = (StateFn == _STATE_Leap);

                StateFn = _STATE_InAirCarry;
                break;

            case GALE_STATE.DUCK_STATE:
                // Same as `GO_TO_DUCK` but keeps the current animation, used after landing
                // recovery.
                _SetHitboxConfiguration(1);
                StateFn = _STATE_Ducking;
                break;

            case GALE_STATE.THROWING:
                _anim.SetInteger(anim_state, 26);
                StateFn = _STATE_Throwing;
                break;

            case GALE_STATE.GRAB:
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.25f, 0.15f, 1, 0);
                _anim.SetInteger(anim_state, 46);
                time_to_lift = 0;
                StateFn = _STATE_Grab;
                break;

            case GALE_STATE.LIFTING:
                _anim.SetInteger(anim_state, 40);
                _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.RISE_ABOVE_GALE);
                StateFn = _STATE_MovingLiftable;
                break;

            case GALE_STATE.TRANSITION_GRAB_TO_CARRY:
                _anim.SetInteger(anim_state, 41);
                _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.GET_OVER_GALE_HEAD);
                StateFn = _STATE_MovingLiftable;
                break;

            case GALE_STATE.CARRY_STATE_1:
                _anim.SetInteger(anim_state, 23);
                _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.CARRIED_BY_GALE);
                StateFn = _STATE_Carrying;
                break;

            case GALE_STATE.CARRY_STATE_2:
                _anim.SetInteger(anim_state, 23);
                StateFn = _STATE_Carrying;
                break;

            case GALE_STATE.IN_AIR_LEAPING_STATE:
                float actual_vx = (_transform.localScale.x > 0f ? max_vx_sprint : -max_vx_sprint);
                velocity.x = actual_vx;
                _anim.SetInteger(anim_state, 2);
                // Resets the height sample used by `__SharpSpikeCheck`.
                y_last_frame = 0;
                StateFn = _STATE_Leap;
                break;

            case GALE_STATE.SET_LIFTABLE_DOWN_pt1:
                _anim.SetInteger(anim_state, 42);
                _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.GET_AWAY_FROM_GALE);
                StateFn = _STATE_MovingLiftable;
                break;

            case GALE_STATE.SET_LIFTABLE_DOWN_pt2:
                _anim.SetInteger(anim_state, 43);
                _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.DROPPED_BY_GALE);
                StateFn = _STATE_MovingLiftable;
                break;

            case GALE_STATE.SPRINT_STATE:
                if (_transform.localScale.x > 0f)
                {
                    // Dust is thrown behind the facing direction before the speed jumps straight
                    // to the sprint maximum.
                    _EmitDustOrWaterParticle(-0.3f, -0.75f, DIRECTION.LEFT, -1);
                }
                else
                {
                    _EmitDustOrWaterParticle(0.3f, -0.75f, DIRECTION.RIGHT, -1);
                }

                float prime_vx = (_transform.localScale.x > 0f ? max_vx_sprint : -max_vx_sprint);
                velocity.x = prime_vx;

                _anim.SetInteger(anim_state, 21);
                StateFn = _STATE_Sprinting;

                // Must follow the `StateFn` assignment: the glow loop checks for the sprint state
                // and stops as soon as it is left.
                _FX_SprintGlowing();
                break;

            case GALE_STATE.SKID_STATE:
                // In water a skid throws a splash (intensity 4, offset 0.8 forward) and a splash
                // sound instead of dust.
                if (_percent_submersed_in_water > 0)
                {
                    if (_transform.localScale.x > 0f)
                    {
                        _EmitDustOrWaterParticle(-0.3f, -0.75f, DIRECTION.RIGHT, 4, 0.8f);
                    }
                    else
                    {
                        _EmitDustOrWaterParticle(0.3f, -0.75f, DIRECTION.LEFT, 4, -0.8f);
                    }

                    PT2.sound_g.PlayCommonSfx(141, this.transform.position, 1, 0.4f, GL.M_RandomPitch(1f, .1f));

                }
                else
                {
                    if (_transform.localScale.x > 0f)
                    {
                        _EmitDustOrWaterParticle(-0.3f, -0.75f, DIRECTION.LEFT, -1);
                    }
                    else
                    {
                        _EmitDustOrWaterParticle(0.3f, -0.75f, DIRECTION.RIGHT, -1);
                    }
                }

                PT2.sound_g.PlayGlobalCommonSfx(174, 1f, GL.M_RandomPitch(1f, .1f), 1);
                _anim.SetInteger(anim_state, 58);
                StateFn = _STATE_Skidding;
                break;

            case GALE_STATE.SLINGSHOT_AIMING:
                PT2.sound_g.PlayGlobalCommonSfx(1, .25f, 1f, 2);

                _aim_reticule1_sprite.color = Color.white;
                _anim.SetInteger(anim_state, 8);

                // Aim starts at the top limit (70) when the stick is pushed up past 0.75,
                // otherwise at the bottom (-50). The reticle sits 10 units along that angle,
                // clamped to 4 units; aiming later clamps it to 3.
                if (_control.UP_DOWN_AXIS > 0.75f)
                {
                    _sling_angle = _sling_upper_limit;
                }
                else
                {
                    _sling_angle = _sling_lower_limit;
                }
                _aim_reticule_trans.localPosition = Vector2.ClampMagnitude(10f * GL.M_AngleToVector2(_sling_angle), 4f);

                _aim_reticule_trans.gameObject.SetActive(true);

                // Each aim starts sweeping upward at 1.8 degrees per step, clearing any lock from
                // the last aim.
                _sling_reticule_speed = 1.8f;
                _sling_angle_climbing = true;
                StateFn = _STATE_SlingshotAiming;
                break;

            case GALE_STATE.SLINGSHOT_JUST_FIRED:
                _anim.SetInteger(anim_state, 9);
                StateFn = _STATE_SlingshotFired;
                break;

            case GALE_STATE.JAVELIN_GET:
                _anim.SetInteger(anim_state, 13);
                _is_sprinting = false;
                StateFn = _STATE_JavelinGetAndHold;
                break;

            case GALE_STATE.JAVELIN_GET_LEAP:
                _anim.SetInteger(anim_state, 13);
                _is_sprinting = true;
                StateFn = _STATE_JavelinGetAndHold;
                break;

            case GALE_STATE.LAMP_CRANK:
            case GALE_STATE.LAMP_CRANK_LEAP:
                PT2.sound_g.PlayGlobalCommonSfx(172, 1f, 1f, 2);
                _anim.SetInteger(anim_state, 55);
                // Cranking in mid-leap keeps the leap flag, so putting the lamp away returns to
                // the leap state.
                _is_sprinting = (new_state == GALE_STATE.LAMP_CRANK_LEAP);
                StateFn = _STATE_LampCranking;
                break;

            case GALE_STATE.LAMP_PUTAWAY:
                PT2.sound_g.PlayGlobalCommonSfx(173, 1f, 1f, 2);
                _anim.SetInteger(anim_state, 56);
                StateFn = _STATE_PutToolAway;
                _wait_time = 0;
                break;

            case GALE_STATE.KOBOLD_MISSILE_DRAW:
                _anim.SetInteger(anim_state, 47);
                _is_sprinting = false;
                StateFn = _STATE_KoboldMissileDraw;
                break;

            case GALE_STATE.KOBOLD_MISSILE_DRAW_LEAP:
                _anim.SetInteger(anim_state, 47);
                _is_sprinting = true;
                StateFn = _STATE_KoboldMissileDraw;
                break;
            case GALE_STATE.KOBOLD_BULLET_DRAW:
                _anim.SetInteger(anim_state, 48);
                _is_sprinting = false;
                StateFn = _STATE_KoboldBulletDraw;
                break;

            case GALE_STATE.KOBOLD_BULLET_DRAW_LEAP:
                _anim.SetInteger(anim_state, 48);
                _is_sprinting = true;
                StateFn = _STATE_KoboldBulletDraw;
                break;

            case GALE_STATE.KOBOLD_BULLET_PUTAWAY:
                _anim.SetInteger(anim_state, 49);
                StateFn = _STATE_PutToolAway;
                // Starting at 0.05 makes this put-away last 0.25 s instead of the usual 0.3.
                _wait_time = .05f;
                break;

            case GALE_STATE.JAVELIN_THROW:
                _anim.SetInteger(anim_state, 15);
                // The throw pose reuses the put-away state; the javelin itself was launched just
                // before this transition.
                StateFn = _STATE_PutToolAway;
                break;

            case GALE_STATE.EATING_STATE:
                _anim.SetInteger(anim_state, 32);
                // The item sprite (already chosen by `TIDAL_PerformAction`) is brought back to the
                // hand and scaled up over 0.1 s.
                _ItemSpriteOperations(ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME);
                StateFn = _STATE_EatOrDrink;
                break;

            case GALE_STATE.DRINKING_STATE:
                _anim.SetInteger(anim_state, 33);
                _ItemSpriteOperations(ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME);
                StateFn = _STATE_EatOrDrink;
                break;

            case GALE_STATE.ATK_HOLD_CHARGE:
                // Stamina is not spent here; `_STATE_HoldAttackCharge` charges it when the button
                // is released.
                _anim.SetInteger(anim_state, 28);
                StateFn = _STATE_HoldAttackCharge;
                break;

            case GALE_STATE.ATK_ONE:
                PT2.sound_g.PlayGlobalCommonSfx(3, 1f, GL.M_RandomPitch(1f, .1f), 1);
                _anim.SetInteger(anim_state, 17);
                StateFn = _STATE_AttackForward;
                break;

            case GALE_STATE.ATK_TWO:
                PT2.sound_g.PlayGlobalCommonSfx(3, 1f, GL.M_RandomPitch(1f, .1f), 1);
                _anim.SetInteger(anim_state, 18);
                StateFn = _STATE_AttackForward;
                break;

            case GALE_STATE.ATK_CHARGED:
                PT2.sound_g.PlayGlobalCommonSfx(3, 1f, GL.M_RandomPitch(1.5f, .1f), 1);
                PT2.sound_g.PlayGlobalCommonSfx(165, 1f, 1f, 2);
                _anim.SetInteger(anim_state, 27);
                StateFn = _STATE_AttackForward;
                break;

            case GALE_STATE.ATK_FAIR:
                PT2.sound_g.PlayGlobalCommonSfx(178, 1f, GL.M_RandomPitch(1f, .1f), 1);
                _anim.SetInteger(anim_state, 19);
                _is_sprinting = false;
                StateFn = _STATE_AerialAttack;
                break;

            case GALE_STATE.ATK_LEAP_FAIR:
                PT2.sound_g.PlayGlobalCommonSfx(178, 1f, GL.M_RandomPitch(1f, .1f), 1);
                _anim.SetInteger(anim_state, 19);
                _is_sprinting = true;
                StateFn = _STATE_LeapAerialAttack;
                break;

            case GALE_STATE.ATK_HEADBUTT:
                _anim.SetInteger(anim_state, 39);

                // Launches at 1.3 times sprint speed (14.1375) in the facing direction; only an
                // exact -1 scale counts as facing left.
                float final_vx2 = (_transform.localScale.x == -1f ? -max_vx_sprint : max_vx_sprint);
                velocity.x = final_vx2;
                velocity.x *= 1.3f;

                if (_transform.localScale.x > 0)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false);
                }
                else
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false);
                }

                PT2.sound_g.PlayGlobalCommonSfx(107, 1f, GL.M_RandomPitch(.7f, .1f), 1);
                PT2.sound_g.PlayGlobalCommonSfx(111, 1f, 1f, 2);

                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.25f, 0.2f, 1, 1);

                // Knockback of 30 degrees when facing right and 150 when facing left. The hitbox
                // stays active 0.5 s, as long as the state itself.
                _hitbox_head.attack_stats.knock_back_angle = (_transform.localScale.x > 0 ? 30f : 150f);
                _hitbox_head.Activate(.5f, 0f);

                StateFn = _STATE_Headbutt;
                break;

            case GALE_STATE.SLIP_ON_SLOPE:
                _anim.SetInteger(anim_state, 36);
                // Faces right when the x component of the scan exceeds y, otherwise left.
                Vector2 horiz_slip_angles = _mover2.GaleScanSlopeAngles();
                if (horiz_slip_angles.x > horiz_slip_angles.y)
                {
                    _transform.localScale = Vector3.one;
                }
                else
                {
                    _transform.localScale = GL.flipped_x;
                }
                StateFn = _STATE_SlippingDownSlope;
                break;

            case GALE_STATE.WATER_JUST_DIVED:

                bool span_out = false;
                // The wobble scales with the fall time before it is reduced by 0.02 and clamped to
                // at most 1.
                PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.15f * _fall_time, 2);
                _fall_time -= .02f;
                if (_fall_time > 1f)
                {
                    _fall_time = 1f;
                }

                // Tested before `StateFn` changes, so this reflects the previous state: no splash
                // when already in water. Falls shorter than 0.7 s give the small splash (intensity
                // 1), longer ones the large splash (intensity 2).
                if (!_InWaterState())
                {
                    string sprite_hex = "ffffff";
                    Vector3 water_surface = GL.E_FindWaterSurface(_transform.position, 2f, ref sprite_hex);
                    if (_fall_time < 0.7f)
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(141, 1f, 1f, 2);
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, water_surface, 1, Vector2.zero, DIRECTION.UP, sprite_hex, false);
                    }
                    else
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(142, 1f, 1f, 2);
                        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, water_surface, 2, Vector2.zero, DIRECTION.UP, sprite_hex, false);
                    }
                }


                // A long fall rises slowly: with fall time 1 the rate is 16, and with 0.5 it is 16
                // + 22 = 38.
                _water_rise_rate = 16f + (44f * (1 - _fall_time));

                // Uses the standing shape, so a dive from a roll or duck gets its full height
                // back.
                _SetHitboxConfiguration(0);

                if (!span_out)
                {
                    _anim.SetInteger(anim_state, 61);
                    PT2.sound_g.PlayGlobalCommonSfx(167, 1f, 1f, 2);
                    StateFn = _STATE_Drowning;
                }
                else
                {
                    _anim.SetInteger(anim_state, 38);
                    StateFn = _STATE_DivedIntoWater;
                }
                break;

            case GALE_STATE.WATER_FLOATING:
                _SetHitboxConfiguration(0);
                _anim.SetInteger(anim_state, 36);
                StateFn = _STATE_FloatOnWater;
                break;

            case GALE_STATE.MOVE_TO_SPEAK_WITH_NPC:
                // Walks at 2.5 units per second toward the target x, facing it.
                if (_transform.position.x < _position_x_to_speak_with_npc)
                {
                    _transform.localScale = Vector3.one;
                    velocity.x = 2.5f;
                }
                else
                {
                    _transform.localScale = GL.flipped_x;
                    velocity.x = -2.5f;
                }
                _anim.SetInteger(anim_state, 1);
                StateFn = _STATE_MoveToSpeakWithNpc;
                break;

            case GALE_STATE.REMOTE_CONTROLLED_NO_GRAV:
                // Gravity, collisions and damage are all switched off; movement then comes only
                // from `SA_Move` and `SA_SetSpeed`.
                velocity = momentum = Vector2.zero;
                _platbox.enabled = false;
                _hurtbox.Activate(false, 0, 0);
                StateFn = _STATE_RC_MovementNoGravity;
                break;

            case GALE_STATE.EXIT_REMOTE_CONTROLS:
                // Forced grounded so the first steps after control returns do not count as
                // airborne before `Mover2` updates.
                _mover2.collision_info.below = true;
                _platbox.enabled = true;
                _hurtbox.Activate(true, 0, 0);
                _anim.SetInteger(anim_state, 0);
                GL.ResolveSpriteRenderOrder(_sprite, "game_objects,50");
                StateFn = _STATE_Default;
                PT2.gale_interacter.ScanForInteractSigns(null);
                break;

            case GALE_STATE.COMBOED_EATENED:
                _anim.SetInteger(anim_state, 35);
                // The devoured state also zeroes both velocity and momentum every step, so the
                // character stays put.
                velocity = Vector2.zero;
                momentum = Vector2.zero;
                StateFn = _STATE_ComboedDevoured;
                break;

            case GALE_STATE.UNCOMBOED_SPATOUT:
                _anim.SetInteger(anim_state, 35);
                StateFn = _STATE_Hurt;
                break;

            case GALE_STATE.KNOCKED_OUT_ON_FLOOR:
                _anim.SetInteger(anim_state, 35);
                StateFn = _STATE_KnockedOutOnFloor;
                break;

            case GALE_STATE.DYING:
                _anim.SetInteger(anim_state, 35);
                // Collision and damage are switched off and the frozen devoured behaviour is
                // reused while the last checkpoint loads.
                _hurtbox.Activate(false, 0f, 0f);
                _platbox.enabled = false;
                StateFn = _STATE_ComboedDevoured;
                PT2.save_file.LoadLastCheckpoint();
                break;

            case GALE_STATE.MAP_MODE:
                _anim.SetInteger(anim_state, 29);
                // Map mode uses the small 0.3 x 0.3 configuration 10, and zeroing both velocities
                // stops all drift.
                _SetHitboxConfiguration(10);
                velocity = momentum = Vector2.zero;
                StateFn = _STATE_MapWalking;
                break;
        }

        // Recorded last, so a nested `_GoToState` call that returns early leaves the inner state's
        // value in place.
        _curr_state_enum = new_state;
    }

    /// <summary>
    /// Runs after movement each frame so the lamp follows the final position; z = -3 places it in
    /// front.
    /// </summary>
    void LateUpdate()
    {
        _lamp_parent_transform.position = new Vector3(_transform.position.x, _transform.position.y, -3f);
    }

    /// <summary>
    /// Reads input once per frame and mostly returns after the first action taken, so the order of
    /// checks sets their priority: map, up-interaction, ladder, jump, grab, tool, alt tool, sprint,
    /// attack. Nothing runs during director sequences or while a menu is open.
    /// </summary>
    void Update()
    {
        if (PT2.director.is_directing) { return; }
        if (PT2.menu.is_active) { return; }

        if (_control.ZL_PRESSED)
        {
            // Zoom does not return, so it can combine with another action in the same frame.
            PT2.camera_control.ZoomSimple();
        }

        // In map mode the only input handled is attack, which tries to enter the location at the
        // current spot.
        if (StateFn == _STATE_MapWalking)
        {
            if(_control.ATTACK_PRESSED)
            {
                PT2.gale_interacter.AttemptEnterMapLocation();
            }
            return;
        }

        // Door and pipe interactions with up work only in the default state and not while standing
        // on a liftable. A tag other than those two still consumes the press.
        if (_control.UP_PRESSED && !_mover2.collision_info.standing_on_liftable && StateFn == _STATE_Default)
        {
            if (PT2.gale_interacter._up_interact_object != null)
            {
                if (PT2.gale_interacter._up_interact_object.tag == "door")
                {
                    _InteractFunnelStart();
                }
                else if (PT2.gale_interacter._up_interact_object.tag == "pipe_UP")
                {
                    _InteractPipeNode(true);
                }
                return;
            }
        }

        // Needs the stick fully up. The corner mask must equal 15, meaning all four platbox
        // corners are inside ladder colliders (bits 1, 2, 4 and 8).
        if (_control.UP_DOWN_AXIS == 1)
        {
            if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting || StateFn == _STATE_Leap)
            {
                if (Time.time - _prev_ladder_jump_time > 0.15f)
                {
                    int ladder_num = GL.E_CornersResideInMaskCheck(_platbox.bounds, Vector2.zero, GL.mask_LADDER);
                    if (ladder_num == 15)
                    {
                        // The ladder collider is read from the character's centre point. Entering
                        // the climb does not depend on it having a `MovingLadderLogic`.
                        Collider2D potential_ladder = Physics2D.OverlapPoint(_transform.position, GL.mask_LADDER);
                        if (potential_ladder)
                        {
                            my_ladder = potential_ladder.gameObject.GetComponent<MovingLadderLogic>();
                            if (my_ladder != null)
                            {
                                my_ladder.AttachToLadder(transform);
                            }
                            _GoToState(GALE_STATE.ON_LADDER);
                            return;
                        }
                    }
                }

            }
        }

        if (_control.JUMP_PRESSED)
        {
            // Despite its name, this flag marks a permitted jump. Ground and ladder jumps set it
            // without any stamina check.
            bool enough_stam = false;

            if (StateFn == _STATE_Default || StateFn == _STATE_Sprinting || StateFn == _STATE_SlingshotAiming)
            {
                if (_mover2.collision_info.below)
                {
                    if (StateFn == _STATE_SlingshotAiming)
                    {
                        _aim_reticule_trans.gameObject.SetActive(false);
                    }
                    // Jumping from the ground is refused on slopes of 50 degrees or more, or when
                    // either side scan reads above 50, which is the same steepness that triggers
                    // slipping.
                    Vector2 prejump_angles = _mover2.GaleScanSlopeAngles();
                    bool prejump_horiz_angles = (prejump_angles.x > 50f || prejump_angles.y > 50f);
                    if (_mover2.collision_info.slope_angle < 50f && !prejump_horiz_angles)
                    {
                        enough_stam = true;
                    }
                }
            }
            else if (StateFn == _STATE_ClimbingLadder)
            {
                // Stamps the jump time so the ladder is not re-grabbed during the next 0.15 s.
                _prev_ladder_jump_time = Time.time;
                enough_stam = true;
            }
            else if (_InWaterState() && _percent_above_water > .2f)
            {
                if (StateFn == _STATE_Drowning)
                {
                    return;
                }

                if(!_EnoughStamina())
                {
                    return;
                }

                enough_stam = true;
            }


            if (enough_stam)
            {
                velocity.y = jump_velocity;

                // A water jump costs 14. The state switches to `IN_AIR` after `velocity.y` was
                // set, so the rising animation can show. Then -4.5 momentum and -1 velocity trim
                // the launch to an effective 17.5 - 1 - 4.5 = 12 that eases back as momentum
                // decays.
                if (_InWaterState())
                {
                    _UseUpStamina(STAMINA_JUMP_COST * 2f);
                    PT2.sound_g.PlayGlobalCommonSfx(143, 1f, GL.M_RandomPitch(1.1f, .1f), 1);
                    _GoToState(GALE_STATE.IN_AIR);
                    momentum.y = -4.5f;
                    velocity.y -= 1;
                }
                else if (StateFn == _STATE_Sprinting)
                {
                    // A sprint leap costs 10.5 and keeps sprint speed through
                    // `IN_AIR_LEAPING_STATE`, which does no air steering.
                    _UseUpStamina(STAMINA_JUMP_COST * 1.5f);
                    
                    _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.DOWN, 1);
                    _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.LEFT, -1);
                    _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.RIGHT, -1);
                    PT2.sound_g.PlayGlobalCommonSfx(18, 1f, GL.M_RandomPitch(1, .1f), 1);
                    PT2.sound_g.PlayCommonSfx(166, _transform.position, 1, 0, GL.M_RandomPitch(1f, .05f));
                    _GoToState(GALE_STATE.IN_AIR_LEAPING_STATE);
                }
                else
                {
                    PT2.sound_g.PlayGlobalCommonSfx(18, 1f, GL.M_RandomPitch(1.4f, .05f), 1);
                    _GoToState(GALE_STATE.IN_AIR);
                }
                return;
            }

            if (StateFn == _STATE_Carrying)
            {
                // While carrying, down plus jump drops through a one-way platform if one is
                // underfoot; otherwise the jump goes into the carrying air state.
                if (_control.UP_DOWN_AXIS == -1)
                {
                    if (_mover2.PerformLedgeDrop(0.1f, false))
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(19, 1f, GL.M_RandomPitch(1f, .1f), 1);
                    }
                }
                else
                {
                    velocity.y = jump_velocity;

                    PT2.sound_g.PlayGlobalCommonSfx(18, 1f, GL.M_RandomPitch(1.4f, .05f), 1);
                    _GoToState(GALE_STATE.IN_AIR_CARRY);
                }
                return;
            }

            if (StateFn == _STATE_LampCranking)
            {
                _GoToState(GALE_STATE.LAMP_PUTAWAY);
                return;
            }

            // In a duck, jump drops through a one-way platform when standing on one; otherwise the
            // press does nothing.
            if (StateFn == _STATE_Ducking)
            {
                if (_mover2.PerformLedgeDrop(0.1f, false))
                {
                    PT2.sound_g.PlayGlobalCommonSfx(19, 1f, GL.M_RandomPitch(1f, .1f), 1);
                }
            }
        }

        if (_control.GRAB_PRESSED)
        {
            // Grab sets down a carried object, or tries to grab a liftable in front when idle. A
            // failed grab falls through to the later checks.
            if (StateFn == _STATE_Carrying)
            {
                _GoToState(GALE_STATE.SET_LIFTABLE_DOWN_pt1);
                return;
            }
            else if(StateFn == _STATE_Default)
            {
                bool grab_success = _PerformGrab();
                if (grab_success)
                {
                    _GoToState(GALE_STATE.GRAB);
                    return;
                }
            }
        }

        if (_control.TOOL_PRESSED)
        {
            if (StateFn == _STATE_SlingshotAiming)
            {
                // Firing costs 35 without a threshold check here; `TIDAL_PerformAction` checked
                // stamina when aiming began.
                _UseUpStamina(35f);
                _ShootSlingRock();
                _GoToState(GALE_STATE.SLINGSHOT_JUST_FIRED);
            }
            else if (StateFn == _STATE_EatOrDrink)
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _item_sprite.transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff", false);
                PT2.juicer.J_ShakeAdvanced(_sprite_transform, Vector3.zero, 0.05f, 0.03125f, 2, false, LeanTweenType.linear, null, 0f, true);
                // Each extra tap while eating or drinking removes 4 steps from the countdown and
                // brings the next chew sound 3 physics steps closer.
                _misc_count -= 4;
                _misc_state_timer -= (Time.fixedDeltaTime * 3f);
            }
            else if (StateFn == _STATE_LampCranking)
            {
                _CrankLamp();
            }
            else
            {
                // Any other tool press goes to the item wheel, which calls back into
                // `TIDAL_PerformAction`.
                PT2.thing_wheel.TIDAL_ParseAndPerformCommand(true, _item_sprite);
            }
            return;
        }

        if (_control.ALT_TOOL_PRESSED)
        {
            DEBUG_INT = (DEBUG_INT + 1) % 3;
            // The alternate tool cancels eating or drinking mid-way; otherwise it goes to the
            // wheel and applies hair palette configuration 2 through an instruction string.
            if (StateFn == _STATE_EatOrDrink)
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
            else
            {
                PT2.thing_wheel.TIDAL_ParseAndPerformCommand(false, _item_sprite);

                PT2.GIS_ProcessInstructions("change_gale_palette,HAIR,2");
            }
            return;
        }

        if (_control.SPRINT_PRESSED)
        {
            if (StateFn == _STATE_Default)
            {
                // Sprinting needs no wall within 0.2 units ahead and at least 25 stamina. With no
                // wall ahead the press is consumed even if stamina fails, and the sprint itself is
                // paid per step.
                if (!_WallInGalesWay(_transform.localScale.x > 0f))
                {
                    if (_EnoughStamina())
                    {
                        _GoToState(GALE_STATE.SPRINT_STATE);
                        PT2.sound_g.PlayGlobalCommonSfx(179, 1f, GL.M_RandomPitch(1f, .1f),0);
                        old_effective_velocity = Vector3.one;
                    }
                    return;
                }
            }

            if (StateFn == _STATE_Ducking)
            {
                // Sprint while ducked starts a roll, whose timer starts at 0.55.
                _GoToState(GALE_STATE.ROLLING, 0.55f);
                return;
            }

            if (_InWaterState())
            {
                // An underwater dash costs 20 and adds a 10-unit momentum push in the facing
                // direction, which then decays.
                if (_EnoughStamina())
                {
                    _UseUpStamina(20f);
                    momentum.x = _transform.localScale.x > 0 ? 10f : -10f;
                }
            }
        }

        if (_control.ATTACK_PRESSED)
        {
            // An interaction target in range takes the attack press before any attack, and the
            // press is consumed even if the tag matches nothing.
            if (PT2.gale_interacter._a_interact_object != null)
            {
                if (PT2.gale_interacter._a_interact_object.tag == "npc")
                {
                    _InteractWithNpcOrInterestPt();
                }
                else if (PT2.gale_interacter._a_interact_object.tag == "interest_pt")
                {
                    _InteractWithNpcOrInterestPt();
                }
                else if (PT2.gale_interacter._a_interact_object.tag == "pipe_A")
                {
                    _InteractPipeNode(false);
                }
                return;
            }

            if (StateFn == _STATE_Carrying || StateFn == _STATE_InAirCarry || StateFn == _FloatingCarryState)
            {
                _GoToState(GALE_STATE.THROWING);
                return;
            }
            else if (StateFn == _STATE_LampCranking)
            {
                _CrankLamp();
                return;
            }
            else if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Leap || StateFn == _STATE_AttackForward || StateFn == _STATE_Sprinting)
            {
                // Combo buffering: a press after animation event 101 chains at once; an earlier
                // press is queued and chained when that event fires.
                if (StateFn == _STATE_AttackForward)
                {
                    if (_can_now_do_next_atk)
                    {
                        _DoSuccessiveAtk();
                    }
                    else
                    {
                        _queued_up_next_atk_early = true;
                    }
                }
                else if (StateFn == _STATE_Leap)
                {
                    if (!_EnoughStamina())
                    {
                        return;
                    }
                    // An aerial attack costs 21 and keeps some air steering; from a leap it keeps
                    // the leap speed instead.
                    _UseUpStamina(STAMINA_ATTACK_COST * 1.2f);
                    _GoToState(GALE_STATE.ATK_LEAP_FAIR);
                }
                else if (StateFn == _STATE_InAir)
                {
                    if(!_EnoughStamina())
                    {
                        return;
                    }
                    _UseUpStamina(STAMINA_ATTACK_COST * 1.2f);
                    _GoToState(GALE_STATE.ATK_FAIR);
                }
                else if (StateFn == _STATE_Sprinting)
                {
                    // Attack while sprinting rolls. It needs the 25 threshold but spends nothing.
                    if(!_EnoughStamina())
                    {
                        return;
                    }
                    _GoToState(GALE_STATE.ROLLING, 0.55f);
                    return;
                }
                else if (_mover2.collision_info.below)
                {
                    _GoToState(GALE_STATE.ATK_HOLD_CHARGE);
                }
            }
        }
    }

    /// <summary>
    /// Physics step. `StateFn` runs first, then fall impact, gravity or water drain, clamps, lift
    /// push, any override, the combined move and contact zeroing. After that come stamina
    /// regeneration, lamp fade, momentum decay, pending hitbox growth, injury-tag restore and
    /// unsticking. Only the timer and the steps after movement run during director sequences,
    /// unless remote-controlled or walking to an NPC.
    /// </summary>
    void FixedUpdate()
    {
        // In `FixedUpdate`, `Time.deltaTime` is the fixed step, so every state timer advances in
        // physics time.
        _wait_time += Time.deltaTime;

        if (!PT2.director.is_directing || StateFn == _STATE_RC_MovementNoGravity || StateFn == _STATE_MoveToSpeakWithNpc)
        {
            StateFn();

            _CheckForFallImpact();

            if (_InWaterState())
            {
                // With less than 20% above water, each step costs 0.25 stamina. That keeps
                // `stamina_stun` at 1, so stamina does not regenerate while mostly submerged.
                if (_percent_above_water < .2f)
                {
                    _UseUpStamina(0.25f);
                }
            }
            else if (!_InNonGravityState())
            {
                velocity.y += gale_gravity * Time.deltaTime;
            }

            // Caps the fall speed at 15 units per second before the combined clamp below.
            if (velocity.y < terminal_velocity_y)
            {
                velocity.y = terminal_velocity_y;
            }

            // Only the carried object's upward movement is pushed here; downward and sideways
            // movement is left to the lift mover's own behaviour.
            if (_liftable_mover.enabled) //doesn't work with _mover2.collision_info.below, because that variable is only updated when the Mover's move() method is called
            {
                if (velocity.y >= 0f)
                {
                    _liftable_mover.Move(velocity * Time.deltaTime, GL.mask_GROUND_LIFTABLE);
                }
            }

            if (_override_gale_vy != 0f)
            {
                // Applied after gravity, so the override sets the exact vertical speed for this
                // move.
                velocity.y = _override_gale_vy;
                _override_gale_vy = 0f;
            }

            // Horizontal speed is clamped to ±10.875 and vertical to ±15. For example, a velocity
            // of 10 plus momentum of 5 moves at 10.875, not 15.
            Vector3 final_velocity = new Vector3(Mathf.Clamp(velocity.x + momentum.x, -max_vx_sprint, max_vx_sprint), Mathf.Clamp(momentum.y + velocity.y, terminal_velocity_y, -terminal_velocity_y));
            old_effective_velocity = _mover2.Move(final_velocity * Time.deltaTime);

            if (_mover2.collision_info.above || _mover2.collision_info.below)
            {
                // The hurt state keeps its vertical speed on contact, so `_STATE_Hurt` can see the
                // impact speed and bounce.
                if (StateFn != _STATE_Hurt)
                {
                    velocity.y = 0f;
                }
            }


        }

        if (stamina_stun > 0f)
        {
            stamina_stun = stamina_stun - Time.deltaTime;
        }
        else
        {
            // Regenerates 1 stamina per physics step once the delay ends; the clamp to the maximum
            // comes after the lamp update.
            PT2.gale_interacter.stats.stamina += 1;
        }

        _LampDepletionPerFrame();

        if (PT2.gale_interacter.stats.stamina > PT2.gale_interacter.stats.max_stamina)
        {
            PT2.gale_interacter.stats.stamina = PT2.gale_interacter.stats.max_stamina;
        }
        PT2.hud_stamina.J_SetCurrentStamina(PT2.gale_interacter.stats.stamina);

        if (_mover2.collision_info.below)
        {
            // On the ground momentum is first cut to 60%, so together with the 0.9 below it keeps
            // 54% per step: 10 becomes 5.4, then 2.92.
            momentum.x *= 0.6f;
        }

        if (momentum.x != 0f || momentum.y != 0f)
        {
            momentum *= 0.9f;

            // Small leftovers are snapped to zero so the decay branch stops running.
            if (Mathf.Abs(momentum.x) < 0.01f)
            {
                momentum.x = 0f;
            }
            if (Mathf.Abs(momentum.y) < 0.01f)
            {
                momentum.y = 0f;
            }
        }

        if (_need_to_change_hitbox)
        {
            if (_goal_hitbox_size == _platbox.size)
            {
                _need_to_change_hitbox = false;
            }
            else
            {
                // An injured character grows its platbox with masks that leave out the enemy
                // layer, so it can grow while overlapping an enemy.
                if (tag == GL.tag_player_injured)
                {
                    GL.C_SetHitbox(_platbox, _goal_hitbox_size, _goal_hitbox_offset, GL.mask_GROUND_LIFTABLE, GL.mask_GROUND_LIFTABLE_OWP, GL.mask_GROUND_LIFTABLE);
                }
                else
                {
                    GL.C_SetHitbox(_platbox, _goal_hitbox_size, _goal_hitbox_offset, GL.mask_GROUND_LIFTABLE_ENEMY, GL.mask_GROUND_LIFTABLE_OWP_ENEMY, GL.mask_GROUND_LIFTABLE_ENEMY);
                }
            }
        }

        if (_restore_tag_from_injury)
        {
            __RestoreTagFromInjury();
        }

        GL.C_UnstickPlatbox(_platbox, GL.mask_GROUND);
    }

    /// <summary>
    /// Waits 0.2 s after the hit, then needs three physics steps in a row with no enemy overlapping
    /// the platbox; any overlap restarts that count. Then the normal player tag is restored and
    /// checking stops.
    /// </summary>
    void __RestoreTagFromInjury()
    {
        _injury_timer += Time.deltaTime;
        if (_injury_timer < 0.2f)
        {
            return;
        }
        Collider2D enemy_overlapping = Physics2D.OverlapArea(GL.C_GetBoxCorner(_platbox, false, false),
            GL.C_GetBoxCorner(_platbox, true, true), GL.mask_ENEMY);
        if (enemy_overlapping)
        {
            _restore_tag_counter = 0;
        }
        else
        {
            _restore_tag_counter += 1;
            if (_restore_tag_counter > 2)
            {
                tag = (GL.tag_player);
                _restore_tag_from_injury = false;
            }
        }
    }

    /// <summary>
    /// States in which `FixedUpdate` adds no gravity; water states are handled separately.
    /// </summary>
    bool _InNonGravityState()
    {
        return (StateFn == _STATE_ClimbingLadder || StateFn == _STATE_MapWalking || StateFn == _STATE_ComboedDevoured || StateFn == _STATE_RC_MovementNoGravity);
    }

    /// <summary>
    /// The three swim states. Gravity is replaced by each state's own buoyancy code, and the fall
    /// timer is cleared in them.
    /// </summary>
    bool _InWaterState()
    {
        return (StateFn == _STATE_FloatOnWater || StateFn == _STATE_DivedIntoWater || StateFn == _STATE_Drowning);
    }

    /// <summary>
    /// Accumulates time while moving down and resolves it on the first step with non-negative
    /// vertical speed. The timer is reset there whether or not the character is grounded, so the
    /// apex of a jump also clears it.
    /// </summary>
    void _CheckForFallImpact()
    {
        if (_InWaterState())
        {
            _fall_time = 0;
            return;
        }

        if (velocity.y < 0)
        {
            _fall_time += Time.deltaTime;
        }
        else
        {
            if (_mover2.collision_info.below)
            {
                if (_fall_time > 0.55f)
                {
                    _GroundImpactDust();
                    // Falls longer than 0.55 s scale impact effects by (fall - 0.55) / 0.45,
                    // capped at 1. A 0.775 s fall gives 0.5: pitch 1.1 - 0.25 = 0.85 and volume
                    // 0.45 + 0.275 = 0.725.
                    float ratio_squished = (_fall_time - 0.55f) / 0.45f;
                    ratio_squished = (ratio_squished > 1f ? 1f : ratio_squished);
                    DebugTexter.Inform("FALL INTENSITY: " + ratio_squished);
                    float pitch = 1.1f - 0.5f * ratio_squished;
                    float volume = 0.45f + 0.55f * ratio_squished;
                    PT2.sound_g.PlayGlobalCommonSfx(108, volume, pitch, 1);
                    GL.E_PlayFootstepSfx(GL.M_FootstepFinder(_platbox.bounds, 3), volume, pitch,0f,true,1,true);
                    PT2.camera_control.ActionShake(0.125f + (0.25f * ratio_squished), (1f / 64f) + ((3f / 64f) * ratio_squished), 2, 0);
                    PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.15f * ratio_squished, 2);
                }
                else if (_fall_time > 0.1f)
                {
                    GL.E_PlayFootstepSfx(GL.M_FootstepFinder(_platbox.bounds, 3), 0.45f, 1.1f,0f,true,1,true);
                }
            }
            _fall_time = 0;
        }
    }

    /// <summary>
    /// Emits dust to both sides, at most once every 0.1 s, so a landing that triggers it from two
    /// places shows one burst.
    /// </summary>
    void _GroundImpactDust()
    {
        float current_time = Time.time;
        if (current_time - _prev_impact_dust_time < 0.1f)
        {
            return;
        }

        _prev_impact_dust_time = current_time;
        _EmitDustOrWaterParticle(-0.3f, -0.75f, DIRECTION.LEFT, -1);
        _EmitDustOrWaterParticle(0.3f, -0.75f, DIRECTION.RIGHT, -1);
    }

    /// <summary>
    /// On dry ground it emits a white cloud at the offset. When submerged it emits a splash only
    /// for intensities other than -1, placed on the water surface found by a 4-unit downward ray
    /// from 2 units above. The colour comes from that water's `WaterLogic`. Intensities above 2 add
    /// small coloured bits, `num_h20_parts_4_dash` of them.
    /// </summary>
    void _EmitDustOrWaterParticle(float offset_x, float offset_y, DIRECTION dir, int water_splash_intensity = -1, float water_offset_x = 0, int num_h20_parts_4_dash = 1)
    {
        if (_percent_submersed_in_water <= 0)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + offset_x, _transform.position.y + offset_y, 0), -1, new Vector2(0.7f, 0.7f), dir, "ffffff", false);
        }
        else
        {
            if (water_splash_intensity == -1)
            {
                return;
            }

            RaycastHit2D hit = Physics2D.Raycast(new Vector2(_transform.position.x + water_offset_x, _transform.position.y + 2f), -Vector2.up, 4f, GL.mask_WATER);
            if (!hit)
            {
                return;
            }
            else
            {
                string sprite_hex = hit.collider.gameObject.GetComponent<WaterLogic>()._water_splash_color_string;
                Vector3 last_drop_loc = new Vector3(_transform.position.x + water_offset_x, _transform.position.y + 2f - hit.distance, 0f);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, last_drop_loc, water_splash_intensity, Vector2.zero, dir, sprite_hex, false);
                if (water_splash_intensity > 2)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, last_drop_loc, num_h20_parts_4_dash, Vector2.zero, DIRECTION.UP, sprite_hex, false);
                }
            }
        }
    }

    /// <summary>
    /// While either side reads steeper than 50 degrees it keeps the timer at 0 and slides at speed
    /// 10. The angle is 360 - x when x is larger (x = 60 gives 300), otherwise 180 + y. After 0.25
    /// s without steepness it returns to default.
    /// </summary>
    void _STATE_SlippingDownSlope()
    {
        Vector2 horiz_slip_angles = _mover2.GaleScanSlopeAngles();
        bool prejump_horiz_angles = (horiz_slip_angles.x > 50f || horiz_slip_angles.y > 50f);
        if (prejump_horiz_angles)
        {
            _wait_time = 0;
            float actual_angle;
            if (horiz_slip_angles.x > horiz_slip_angles.y)
            {
                actual_angle = 360f - horiz_slip_angles.x;
            }
            else
            {
                actual_angle = 180f + horiz_slip_angles.y;
            }
            velocity = (10f * GL.M_AngleToVector2(actual_angle));
        }
        else if (_wait_time > 0.25f)
        {
            _GoToState(GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Reports a slip only after both side angles are non-zero and one exceeds 50 degrees for more
    /// than 0.1 s in a row. Any step that fails the test clears the count.
    /// </summary>
    bool _CheckForSlippage()
    {
        Vector2 horiz_slip_angles = _mover2.GaleScanSlopeAngles();
        bool prejump_horiz_angles = (horiz_slip_angles.x > 50f || horiz_slip_angles.y > 50f);
        if (horiz_slip_angles.x == 0f || horiz_slip_angles.y == 0f)
        {
            prejump_horiz_angles = false;
        }
        if (prejump_horiz_angles)
        {
            _wait_time_alt += Time.deltaTime;
            if (_wait_time_alt > 0.1f)
            {
                return true;
            }
        }
        else
        {
            _wait_time_alt = 0;
        }
        return false;
    }

    /// <summary>
    /// Ground walking. It checks slipping first, then movement, animation, duck and falling, in
    /// that order.
    /// </summary>
    void _STATE_Default()
    {
        if (_CheckForSlippage())
        {
            _GoToState(GALE_STATE.SLIP_ON_SLOPE, 0);
            return;
        }

        bool wall = _WallInGalesWay(_transform.localScale.x > 0f);
        float lr_axis = Mathf.Abs(_control.LEFT_RIGHT_AXIS);
        if (wall)
        {
            // Against a wall, speed halves each step instead of accelerating, so the character
            // never pushes into it.
            velocity.x *= 0.5f;
        }
        else
        {
            _MovementVx(max_vx_run, acceleration_x);
        }

        if (!_control.IsControlStickDeadZoneAxis())
        {
            _anim.speed = 1f;

            if (wall)
            {
                _anim.SetInteger(anim_state, 0);
            }
            else if (lr_axis > 0.85f)
            {
                // Above 0.85 stick tilt the run animation plays. Below it the walk animation plays
                // at tilt + 0.1 speed: a tilt of 0.5 animates at 0.6.
                _anim.SetInteger(anim_state, 1);
            }
            else
            {
                _anim.SetInteger(anim_state, 59);
                _anim.speed = lr_axis + .1f;
            }
            // Facing follows the sign of the stick.
            _transform.localScale = new Vector3(_control.LEFT_RIGHT_AXIS > 0 ? 1 : -1, 1, 1);
        }
        else
        {
            _anim.SetInteger(anim_state, 0);
            _anim.speed = 1f;
        }

        if (_control.UP_DOWN_AXIS == -1)
        {
            _GoToState(GALE_STATE.GO_TO_DUCK);
            return;
        }

        // Falling starts only when not grounded and more than 0.5 units above ground, so small
        // drops and downhill steps keep the walking state.
        if (!_mover2.collision_info.below && _mover2.DistanceToGround() > 0.5f)
        {
            _GoToState(GALE_STATE.IN_AIR);
        }
    }

    /// <summary>
    /// True when `_WallInGalesWay_Helper` finds a steep contact on the given side.
    /// </summary>
    bool _WallInGalesWay(bool scan_right)
    {
        RaycastHit2D hit = _WallInGalesWay_Helper(scan_right);
        
        if (hit)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Casts four 0.2-unit rays spread from the top corner down to 0.2 above the bottom corner on
    /// the scanned side, against ground and liftables. The raised bottom lets low bumps pass. A hit
    /// counts only if its normal is more than 46 degrees from up, so slopes up to 46 degrees are
    /// not walls. With no wall it returns a default hit, which tests as false.
    /// </summary>
    RaycastHit2D _WallInGalesWay_Helper(bool scan_right)
    {
        Vector2 start, stop, vec;
        if (scan_right)
        {
            vec = new Vector2(0.2f, 0f);
            start = _mover2.raycast_origins.top_right;
            stop = new Vector2(_mover2.raycast_origins.bottom_right.x, _mover2.raycast_origins.bottom_right.y + 0.2f);
        }
        else
        {
            vec = new Vector2(-0.2f, 0f);
            start = _mover2.raycast_origins.top_left;
            stop = new Vector2(_mover2.raycast_origins.bottom_left.x, _mover2.raycast_origins.bottom_left.y + 0.2f);
        }

        HashSet<RaycastHit2D> hashset_of_rays = GL.C_CastMultiRaysAll_RaycastHit2D(start, stop, vec, GL.mask_GROUND_LIFTABLE, 4, GL.white_color, false);

        if (hashset_of_rays.Count == 0)
        {
            return new RaycastHit2D();
        }
        else
        {
            foreach (RaycastHit2D hit in hashset_of_rays)
            {
                float angle_of_contact = Vector2.Angle(hit.normal, Vector2.up);
                if (angle_of_contact > 46f)
                {
                    return hit;
                }
            }
            return new RaycastHit2D();
        }
    }

    /// <summary>
    /// Swimming movement: 75% of run speed, the same wall handling and facing as walking, and a
    /// single swim animation.
    /// </summary>
    void _HorizontalMovementInWater()
    {
        bool wall = _WallInGalesWay(_transform.localScale.x > 0f);
        float lr_axis = Mathf.Abs(_control.LEFT_RIGHT_AXIS);
        if (wall)
        {
            velocity.x *= 0.5f;
        }
        else
        {
            _MovementVx(max_vx_run * 0.75f, acceleration_x);
        }

        if (!_control.IsControlStickDeadZone())
        {
            _anim.speed = 1f;

            if (wall)
            {
                _anim.SetInteger(anim_state, 75);
            }
            else if (lr_axis > 0.85f)
            {
                _anim.SetInteger(anim_state, 75);
            }
            else
            {
                _anim.SetInteger(anim_state, 75);
                _anim.speed = lr_axis + .1f;
            }
            _transform.localScale = new Vector3(_control.LEFT_RIGHT_AXIS > 0 ? 1 : -1, 1, 1);
        }
        else
        {
            _anim.SetInteger(anim_state, 75);
        }
    }

    /// <summary>
    /// Rises at `_water_rise_rate` until vertical speed turns positive, then at 20 per second up to
    /// 4. Once more than 30% is above water it holds still and splashes on alternating sides every
    /// 0.2 s. After 3 s in this state it returns to the checkpoint and deals drowning damage.
    /// </summary>
    void _STATE_Drowning()
    {
        _wait_time_alt += Time.deltaTime;

        velocity.x *= 0.95f;
        if (velocity.y < 0)
        {
            velocity.y += _water_rise_rate * Time.deltaTime;
        }
        else
        {
            velocity.y += 20 * Time.deltaTime;

            if (velocity.y > 4)
            {
                velocity.y = 4;
            }

            if (_percent_above_water > .3f)
            {
                velocity.y = 0;
                if (_wait_time_alt > 0.2f)
                {
                    _wait_time_alt = 0;
                    _misc_count += 1;
                    if (_misc_count % 2 == 0)
                    {
                        _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.RIGHT, 4, -0.2f, 3);
                    }
                    else
                    {
                        _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.LEFT, 4, 0.2f, 3);
                    }
                }
            }
        }

        if (_wait_time > 3f)
        {
            GL.E_GenerateWaterSplash(_transform.position, 1, true, 141, 1f, 0.4f);
            PT2.camera_control.ActionStealFocus(_transform, 0.1f);
            PT2.gale_interacter.ReturnToCheckpoint();
            PT2.juicer.J_BlinkFlash(_sprite, true, 2f, LeanTweenType.linear);
            // The state switches to default before the drowning hitbox is made;
            // `ReceiveAttackResult` ignores hits while `StateFn` is `_STATE_Drowning`.
            _GoToState(GALE_STATE.DEFAULT);
            PT2.item_gen.BorrowHitbox(.1f, true, _transform.position, new Vector2(0.25f, 0.25f), DB.AT_map["drowning"], null, Hitbox.TEAM_ORIENTATION.ENEMY);
        }
    }

    /// <summary>
    /// Sinks, then rises as in drowning but with swimming control, and switches to floating once
    /// more than 20% is above water, halving the rise.
    /// </summary>
    void _STATE_DivedIntoWater()
    {
        _HorizontalMovementInWater();

        if (velocity.y < 0)
        {
            velocity.y += _water_rise_rate * Time.deltaTime;
        }
        else
        {
            _anim.SetInteger(GL.anim, 37);

            velocity.y += 20 * Time.deltaTime;
            if (velocity.y > 4)
            {
                velocity.y = 4;
            }
            if (_percent_above_water > .2f)
            {
                velocity.y *= 0.5f;
                _GoToState(GALE_STATE.WATER_FLOATING);
            }
        }
    }

    /// <summary>
    /// Damped buoyancy. Vertical speed keeps 90% each step and gains (submersion - 0.5) * 10 per
    /// second, so 70% submerged pushes up by 2 per second and 30% pulls down by 2.
    /// </summary>
    void _STATE_FloatOnWater()
    {
        _HorizontalMovementInWater();

        velocity.y *= 0.9f;

        float submersion_dif = _percent_submersed_in_water - _ideal_submersion_lvl;
        velocity.y += submersion_dif * 10 * Time.deltaTime;
    }

    /// <summary>
    /// Starts a 0.5 s tint and passes itself as the completion callback, so it repeats until the
    /// state stops being sprint.
    /// </summary>
    void _FX_SprintGlowing()
    {
        if (StateFn == _STATE_Sprinting)
        {
            PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.5f, 0f, LeanTweenType.linear, _FX_SprintGlowing, true, 1f);
        }
    }

    /// <summary>
    /// Sprinting: dust every 0.15 s and a drain every step. At 5 stamina or less it forces sprint
    /// released, which starts the coast-down below.
    /// </summary>
    void _STATE_Sprinting()
    {
        _dust_timer += Time.deltaTime;

        if (_dust_timer > 0.15f)
        {
            _dust_timer = 0;
            _EmitDustOrWaterParticle(0f, -0.75f, (_transform.localScale.x > 0 ? DIRECTION.LEFT : DIRECTION.RIGHT), 3);
        }

        _UseUpStamina(STAMINA_SPRINT_COST);

        if (PT2.gale_interacter.stats.stamina <= 5.0f)
        {
            _control.SPRINT_HELD = false;
        }

        if (_CheckForSlippage())
        {
            _GoToState(GALE_STATE.SLIP_ON_SLOPE, 0);
            return;
        }

        if (_control.UP_DOWN_AXIS == -1)
        {
            _GoToState(GALE_STATE.ROLLING, 0.55f);
            return;
        }

        if (_WallInGalesWay(_transform.localScale.x > 0f))
        {
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }

        if (!_control.SPRINT_HELD)
        {
            // Coasting keeps 98.5% per step, with animation speed equal to the squared speed
            // ratio: at 9 units it is (9/10.875)^2 ≈ 0.68. From 10.875 it takes about 27 steps to
            // fall below run speed 7.25 and return to default.
            velocity.x *= 0.985f;
            _anim.speed = Mathf.Abs(velocity.x / max_vx_sprint);
            _anim.speed = _anim.speed * _anim.speed;
            if (Mathf.Abs(velocity.x) < max_vx_run)
            {
                _GoToState(GALE_STATE.DEFAULT);
                return;
            }
        }
        else
        {
            _anim.speed = 1f;
            // Holding sprint grows speed 2% per step and rescales it back to exactly 10.875 when
            // exceeded.
            velocity.x *= 1.02f;
            float speed_check = Mathf.Abs(velocity.x);

            if (speed_check > max_vx_sprint)
            {
                velocity.x *= (max_vx_sprint / speed_check);
            }
        }

        if (!_mover2.collision_info.below && _mover2.DistanceToGround() > 0.5f)
        {
            _GoToState(GALE_STATE.IN_AIR);
            // Sprint speed is carried into `momentum` so the fall keeps it while `IN_AIR` steering
            // starts from the copied velocity.
            momentum.x = velocity.x;
            return;
        }

        // Pushing the stick past 0.85 against the running direction turns the sprint into a skid.
        if (_transform.localScale.x > 0)
        {
            if (_control.LEFT_RIGHT_AXIS < -0.85f)
            {
                _GoToState(GALE_STATE.SKID_STATE);
                return;
            }
        }
        else
        {
            if (_control.LEFT_RIGHT_AXIS > 0.85f)
            {
                _GoToState(GALE_STATE.SKID_STATE);
                return;
            }
        }
    }

    /// <summary>
    /// Skidding keeps 89% of speed per step, so 10.875 drops below 1 in about 21 steps and returns
    /// to default. Dust is thrown every 0.1 s, toward the direction of travel.
    /// </summary>
    void _STATE_Skidding()
    {
        _dust_timer += Time.deltaTime;

        if (_dust_timer > 0.1f)
        {
            _dust_timer = 0;
            _EmitDustOrWaterParticle(velocity.x > 0 ? 0.5f : -0.5f, -0.75f, (_transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT), -1);
        }

        velocity.x *= 0.89f;

        if (Mathf.Abs(velocity.x) < 1f)
        {
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }

        if (!_mover2.collision_info.below && _mover2.DistanceToGround() > 0.5f)
        {
            _GoToState(GALE_STATE.IN_AIR);
            return;
        }
    }

    /// <summary>
    /// Handles attack-end codes: 0 returns to default, 2 to air, 20 drops a mine at the feet 0.75
    /// ahead, 21 throws a mine from the launch offset. The thrown mine goes forward at 18 when
    /// moving faster than 10, otherwise at 12, with -5 vertical.
    /// </summary>
    public void _EventAttackFinished(int attack_type)
    {
        switch (attack_type)
        {
            case 0:
                _GoToState(GALE_STATE.DEFAULT,0f);
                break;

            case 2:
                _GoToState(GALE_STATE.IN_AIR);
                break;

            case 20:
                if (_transform.localScale.x > 0f)
                {
                    PT2.item_gen.CreateGaleMine(0, _transform.position + new Vector3(0.75f, -0.9f, 0), new Vector2(0, -2));
                }
                else
                {
                    PT2.item_gen.CreateGaleMine(0, _transform.position + new Vector3(-0.75f, -0.9f, 0), new Vector2(0, -2));
                }
                break;

            case 21:
                if (Mathf.Abs(velocity.x) > 10f)
                {
                    PT2.item_gen.CreateGaleMine(0, _transform.position + _bullet_origin, new Vector2(_transform.localScale.x > 0 ? + 18 : - 18, -5f));
                }
                else
                {
                    PT2.item_gen.CreateGaleMine(0, _transform.position + _bullet_origin, new Vector2(_transform.localScale.x > 0 ? +12 : -12, -5f));
                }
                break;
        }
    }

    /// <summary>
    /// Alternates attack one and two; a charged swing continues into attack one. Each chained swing
    /// costs 17.5 and needs the 25 threshold, otherwise the character returns to default. Any other
    /// current state is left unchanged.
    /// </summary>
    public void _DoSuccessiveAtk()
    {
        if(!_EnoughStamina())
        {
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }

        if (_curr_state_enum == GALE_STATE.ATK_ONE)
        {
            _UseUpStamina(STAMINA_ATTACK_COST);
            _GoToState(GALE_STATE.ATK_TWO);
        }
        else if (_curr_state_enum == GALE_STATE.ATK_TWO)
        {
            _UseUpStamina(STAMINA_ATTACK_COST);
            _GoToState(GALE_STATE.ATK_ONE);
        }
        else if (_curr_state_enum == GALE_STATE.ATK_CHARGED)
        {
            _UseUpStamina(STAMINA_ATTACK_COST);
            _GoToState(GALE_STATE.ATK_ONE);
        }
        return;
    }

    /// <summary>
    /// A leap attack has no steering; its landing lag depends on how far the swing animation had
    /// run. The 10-second branch only matters if the character never lands.
    /// </summary>
    void _STATE_LeapAerialAttack()
    {
        if (_wait_time > 0.05f && _mover2.collision_info.below)
        {
            float landing_lag_amt = _GetLandingLagAmt(true, 0f);
            if (landing_lag_amt > 0f)
            {
                _GoToState(GALE_STATE.LANDING_LAG, 1f - landing_lag_amt);
            }
            else
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
        }
        else if (_wait_time > 10f)
        {
            _GoToState(GALE_STATE.IN_AIR);
        }
    }

    void _STATE_AerialAttack()
    {
        __NormalJumpConditions();

        // Air attacks steer with a quarter of the normal acceleration, without quick reversal, so
        // direction changes are sluggish.
        _MovementVx(max_vx_run, acceleration_x / 4f, .6f, true, false);

        if (_wait_time > 0.05f && _mover2.collision_info.below)
        {
            float landing_lag_amt = _GetLandingLagAmt(true, 0f);
            if (landing_lag_amt > 0f)
            {
                _GoToState(GALE_STATE.LANDING_LAG, 1f - landing_lag_amt);
            }
            else
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
        }
        else if (_wait_time > 10f)
        {
            _GoToState(GALE_STATE.IN_AIR);
        }
    }

    /// <summary>
    /// Ground swings brake to 90% per step. The 0.75 s exit covers the case where the end-of-swing
    /// animation event does not arrive first.
    /// </summary>
    void _STATE_AttackForward()
    {
        if (_mover2.collision_info.below)
        {
            velocity.x *= 0.9f;
            if (Mathf.Abs(velocity.x) < 0.01f)
            {
                velocity.x = 0f;
            }
        }

        if (_wait_time > .75f)
        {
            _GoToState(GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Counts physics steps while the button is held; at step 40 the charged pose and sound start.
    /// On release with enough stamina: 40 or more steps give the charged swing for 26.25, fewer
    /// give attack one for 17.5. Too little stamina returns to default.
    /// </summary>
    void _STATE_HoldAttackCharge()
    {
        _misc_count += 1;
        if (_misc_count == 40)
        {
            _anim.SetInteger(anim_state, 20);
            PT2.sound_g.PlayGlobalCommonSfx(29, 1f, 1f, 2);
        }

        if (_mover2.collision_info.below)
        {
            velocity.x *= 0.85f;
            if (Mathf.Abs(velocity.x) < 0.01f)
            {
                velocity.x = 0f;
            }
        }

        if (!_control.ATTACK_HELD)
        {
            if (_EnoughStamina())
            {
                if (_misc_count >= 40)
                {
                    _UseUpStamina(STAMINA_ATTACK_COST * 1.5f);
                    _GoToState(GALE_STATE.ATK_CHARGED);
                }
                else
                {
                    _UseUpStamina(STAMINA_ATTACK_COST);
                    _GoToState(GALE_STATE.ATK_ONE);
                }
            }
            else
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
            
        }
    }

    /// <summary>
    /// Variable jump height: while rising with jump released, upward speed keeps 85% per step, so
    /// early releases give shorter jumps.
    /// </summary>
    void __NormalJumpConditions()
    {
        if (velocity.y > 0f && !_control.JUMP_HELD)
        {
            velocity.y *= 0.85f;
        }
    }

    void _STATE_InAir()
    {
        __NormalJumpConditions();

        if (velocity.y < 0)
        {
            _anim.SetInteger(anim_state, 3);
        }

        _MovementVx(max_vx_run, acceleration_x);

        // The wall test uses the direction of travel, not facing, and stops sideways speed against
        // it.
        bool hit_side_of_block = _WallInGalesWay(velocity.x > 0f);
        if (hit_side_of_block)
        {
            velocity.x = 0;
        }
        
        // Landing is checked only after 0.05 s, so the take-off step, still grounded, does not
        // count as landing.
        if (_wait_time > 0.05f && _mover2.collision_info.below)
        {
            float landing_lag_amt = _GetLandingLagAmt(false, _fall_time);
            if (landing_lag_amt > 0f)
            {
                _GoToState(GALE_STATE.LANDING_LAG, 1f - landing_lag_amt);
            }
            else
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
        }
    }

    /// <summary>
    /// For aerial attacks: lag = 0.5 - 0.4 * (`normalizedTime` / clip length), so a ratio of 0.5
    /// gives 0.3 s, and ratios above 1.25 go negative, which callers treat as none. For plain falls
    /// over 0.5 s: lag = 0.1 + 0.4 * min(fall - 0.5, 1), so 0.75 s gives 0.2 s. Shorter falls give
    /// 0.
    /// </summary>
    float _GetLandingLagAmt(bool from_aerial_atk, float time_spent_falling)
    {
        float lag_amt = 0f;
        if (from_aerial_atk)
        {
            AnimatorStateInfo asi = _anim.GetCurrentAnimatorStateInfo(0);
            float percent_animation_complete = asi.normalizedTime / asi.length;
            lag_amt = LONGEST_LAG - ((LONGEST_LAG - SHORTEST_LAG) * percent_animation_complete);
        }
        else if (time_spent_falling > 0.5f)
        {
            float ratio_squished = time_spent_falling - 0.5f;
            if (ratio_squished > 1f)
            {
                ratio_squished = 1f;
            }
            lag_amt = SHORTEST_LAG + ((LONGEST_LAG - SHORTEST_LAG) * ratio_squished);
        }
        return lag_amt;
    }


    /// <summary>
    /// A sprint leap keeps its speed with no steering; only the fall animation and the landing are
    /// handled.
    /// </summary>
    void _STATE_Leap()
    {
        if (velocity.y < 0)
        {
            _anim.SetInteger(anim_state, 3);
        }

        if (_wait_time > 0.05f && _mover2.collision_info.below)
        {
            float landing_lag_amt = _GetLandingLagAmt(false, _fall_time);
            if (landing_lag_amt > 0f)
            {
                _GoToState(GALE_STATE.LANDING_LAG, 1f - landing_lag_amt);
            }
            else
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
        }
    }

    /// <summary>
    /// Counts steps whose height equals last step's exactly and forces default after more than 5
    /// such steps.
    /// </summary>
    void __SharpSpikeCheck()
    {
        if (y_last_frame == _transform.position.y)
        {
            same_y_in_air_frames += 1;
            if (same_y_in_air_frames > 5)
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
        }
        y_last_frame = _transform.position.y;
    }

    /// <summary>
    /// A stick tilt under 0.1 multiplies speed by `rest_drag`. Otherwise it adds `acceleration`
    /// toward the stick, optionally zeroing speed in the opposite direction, clamps to the maximum,
    /// then scales by tilt. Because of that scaling, speed settles where v = (v + a) * tilt: with a
    /// = 2, tilt 0.5 settles at 2, and tilt 0.9 settles at 7.25 * 0.9 = 6.525. It returns the
    /// stick's sign, or 0 in the dead zone.
    /// </summary>
    int _MovementVx(float max_state_speed, float acceleration, float rest_drag = 0.6f, bool vary_ctrl_spd = true, bool allow_quick_reversal = true)
    {
        int velocity_ref = 0;
        float lr_axis = Mathf.Abs(_control.LEFT_RIGHT_AXIS);

        if (lr_axis < 0.1f)
        {
            velocity.x *= rest_drag;
            if (Mathf.Abs(velocity.x) < 0.01f)
            {
                velocity.x = 0f;
            }
        }
        else
        {
            if (_control.LEFT_RIGHT_AXIS > 0)
            {
                velocity.x += acceleration;
                if (allow_quick_reversal)
                {
                    velocity.x = (velocity.x < 0 ? 0 : velocity.x);
                }
                velocity_ref = 1;
            }
            else
            {
                velocity.x -= acceleration;
                if (allow_quick_reversal)
                {
                    velocity.x = (velocity.x > 0 ? 0 : velocity.x);
                }
                velocity_ref = -1;
            }

            velocity.x = velocity.x > max_state_speed ? max_state_speed : velocity.x < -max_state_speed ? -max_state_speed : velocity.x;

            if (vary_ctrl_spd)
            {
                velocity.x *= lr_axis;
            }
        }

        return velocity_ref;
    }

    /// <summary>
    /// The state timer starts negative and the state ends once it passes 0. While resting on the
    /// ground or against a wall, the growing `_wait_time_alt` is added to it each step, so the end
    /// comes faster the longer the character lies still.
    /// </summary>
    void _STATE_Hurt()
    {
        if (_wait_time > 0f)
        {
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }
        // The tumbling animation (60) plays only while speed is at least 9 and bounces remain.
        _anim.SetInteger(GL.anim, (velocity.magnitude < 9f || _hurt_bounces_left <= 0 ? 35 : 60));
        // A strong stick tilt nudges the knockback by 0.2 per step.
        if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.75f)
        {
            if (_control.LEFT_RIGHT_AXIS > 0)
            {
                velocity.x += .2f;
            }
            else
            {
                velocity.x -= .2f;
            }
        }
        _misc_count++;
        // The first three steps after entering the state or bouncing skip contact checks, so the
        // launch is not caught by the surface it starts from.
        if (_misc_count < 4)
        {
            return;
        }
        bool bounce_performed = false;
        if (_mover2.collision_info.below)
        {
            // Hitting the floor faster than 6 with bounces left rebounds at 75%: 12 down becomes 9
            // up.
            if (Mathf.Abs(velocity.y) > 6f && _hurt_bounces_left > 0)
            {
                velocity.y = 0.75f * Mathf.Abs(velocity.y);
                bounce_performed = true;
            }
            else
            {
                velocity.y = 0f;
                velocity.x *= 0.9f;
                _wait_time_alt += Time.deltaTime;
                _wait_time += _wait_time_alt;
            }
        }

        if (_WallInGalesWay(velocity.x > 0))
        {
            if (_hurt_bounces_left > 0)
            {
                bounce_performed = true;
                // A wall bounce reverses at 90% and flips facing.
                velocity.x *= -0.9f;
                
                _transform.localScale = (_transform.localScale.x > 0 ? GL.flipped_x : Vector3.one);
                
            }
            else
            {
                _wait_time_alt += Time.deltaTime;
                _wait_time += _wait_time_alt;
            }
        }

        if (bounce_performed)
        {
            _misc_count = 0;
            _hurt_bounces_left -= 1;

            // A sprint press within 5 frames of a bounce techs it. It stops dead and enters
            // landing lag at 0.65 (0.35 s), and the press counter is set to 100 so the same press
            // cannot tech again.
            if (_control.num_frames_since_last_SPRINT_PRESSED < 5)
            {
                _control.num_frames_since_last_SPRINT_PRESSED = 100;
                velocity = Vector3.zero;
                _GoToState(GALE_STATE.LANDING_LAG, 0.65f);
                PT2.juicer.J_ColorLerp(_sprite, true, Color.white, GL.C_HexToColor("b7b6b6"), 0.75f, 0f, LeanTweenType.linear, null, true);
                PT2.sound_g.PlayGlobalCommonSfx(179, 1f, GL.M_RandomPitch(1f, .1f), 0);
            }
            else
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, null, false);
                PT2.camera_control.ActionShake(0.125f, (4f / 64f), 2, 0);
                PT2.sound_g.PlayGlobalCommonSfx(139, 1f, GL.M_RandomPitch(1f, .1f), 0);
            }
        }
    }

    /// <summary>
    /// Holds on the floor with ground friction until the duration from the KO command passes, then
    /// restores the hurtbox.
    /// </summary>
    void _STATE_KnockedOutOnFloor()
    {
        if (_mover2.collision_info.below)
        {
            velocity.x *= 0.9f;
        }

        if (_wait_time > _KOed_time)
        {
            _hurtbox.Activate(true, 0, 0);
            _GoToState(GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Landing recovery. Leaving the ground goes to the matching air state. After the lag it goes
    /// to carrying or to a duck, and the duck stands up when the stick is not held down.
    /// </summary>
    void _STATE_Recovery()
    {
        velocity.x *= 0.85f;

        if (!_mover2.collision_info.below)
        {
            if (_liftable_mover.enabled)
            {
                _GoToState(GALE_STATE.IN_AIR_CARRY);
            }
            else
            {
                _GoToState(GALE_STATE.IN_AIR);
            }
        }
        else if (_wait_time > 1)
        {
            if (_liftable_mover.enabled)
            {
                _GoToState(GALE_STATE.CARRY_STATE_1);
            }
            else
            {
                _GoToState(GALE_STATE.DUCK_STATE);
            }
        }
    }

    /// <summary>
    /// Brakes on the ground and steers in a normal air throw. After 0.5 s it releases the object at
    /// 14 forward and 6 up, then picks air or default through event 0.
    /// </summary>
    void _STATE_Throwing()
    {
        if (_mover2.collision_info.below)
        {
            velocity.x *= 0.85f;
            if (Mathf.Abs(velocity.x) < 0.01f)
            {
                velocity.x = 0f;
            }
        }
        else if(!_is_sprinting)
        {
            __NormalJumpConditions();
            _MovementVx(max_vx_run, acceleration_x);
        }

        if (_wait_time > 0.5f)
        {
            _liftable_mover.BreakConnection(new Vector2((base.transform.localScale.x > 0 ? 14f : -14f), 6f), true);
            InformEvent(0);
        }
    }

    void _STATE_Ducking()
    {
        velocity.x *= 0.9f;
        if (Mathf.Abs(velocity.x) < 0.01f)
        {
            velocity.x = 0f;
        }

        if (_control.UP_DOWN_AXIS != -1f)
        {
            // Stands only if a standing-size box (0.5625 x 1.4375, configuration 0) fits at the
            // current spot, so the character stays ducked under low ceilings.
            bool can_stand = GL.C_PlatboxWillNotCollide(this.transform.position, new Vector2(0.5625f, 1.4375f), Vector2.zero, GL.mask_GROUND_LIFTABLE_ENEMY, 0.02f, GL.overhead_collisions_to_ignore);
            if (can_stand)
            {
                _GoToState(GALE_STATE.DEFAULT);
                return;
            }
        }

        if (!_mover2.collision_info.below)
        {
            _GoToState(GALE_STATE.IN_AIR);
            return;
        }

        if (_control.LEFT_RIGHT_AXIS != 0f)
        {
            _transform.localScale = new Vector3(_control.LEFT_RIGHT_AXIS > 0 ? 1 : -1, 1, 1);
        }

        // After 0.5 s crawling is allowed at half run speed. Tilt over 0.4 switches to the lower
        // crawl hitbox (configuration 2) and crawl animation 5; the platbox does not grow back
        // when tilt drops.
        if (_wait_time > 0.5f)
        {
            _MovementVx(max_vx_run * 0.5f, acceleration_x);

            if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) > 0.4f)
            {
                _SetHitboxConfiguration(2);
                float lr_axis = Mathf.Abs(_control.LEFT_RIGHT_AXIS);
                if (lr_axis > 0.85f)
                {
                    _anim.speed = 1f;
                }
                else
                {
                    _anim.speed = lr_axis + .1f;
                }
                _anim.SetInteger(anim_state, 5);
            }
            else
            {
                _anim.speed = 1;
                _anim.SetInteger(anim_state, 4);
            }
        }
    }

    /// <summary>
    /// Corner mask bits: 1 top-left, 2 top-right, 4 bottom-left, 8 bottom-right, read as inside
    /// ladder colliders; 15 is all four. The climb ends when any corner leaves. The dominant stick
    /// axis picks horizontal or vertical movement.
    /// </summary>
    void _STATE_ClimbingLadder()
    {
        _fall_time = 0f;
        int ladder_num = GL.E_CornersResideInMaskCheck(_platbox.bounds, Vector2.zero, GL.mask_LADDER);
        if (ladder_num != 15)
        {
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }

        //Vertical AND horizontal (potentially diagonal) movement on ladder.
        if (_control.IsControlStickDeadZone(.2f, true, false))
        {
            velocity = Vector3.zero;
            _anim.enabled = false;
            return;
        }

        bool valid_ladder_input = true;

        if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) >= Mathf.Abs(_control.UP_DOWN_AXIS))
        {


            velocity.y = 0;
            if (!_anim.enabled)
            {
                _anim.enabled = true;
            }

            Vector2 peek_horizontal = new Vector2(0.15f, 0f);
            if (_control.LEFT_RIGHT_AXIS > 0)
            {
                ladder_num = GL.E_CornersResideInMaskCheck(_platbox.bounds, peek_horizontal, GL.mask_LADDER);
                if (ladder_num == 15)
                {
                    _transform.localScale = Vector3.one;
                    _anim.SetInteger(anim_state, 7);
                    velocity.x = _ladder_speed;
                }
                else
                {
                    // Peeking 0.15 ahead showed only one corner on that side still inside, meaning
                    // the ladder bends. For example, moving right with mask 7 (1 + 2 + 4), the
                    // top-right corner is in and the bottom-right is out.
                    bool top_right = ((ladder_num & 2) == 2);
                    bool bot_right = ((ladder_num & 8) == 8);

                    if (top_right && !bot_right)
                    {
                        // The ladder edge's slope gives a diagonal path. It is used only if a 0.1
                        // step along it keeps all four corners inside, and then the flag is
                        // cleared so the stop below is skipped.
                        Vector2 diag_ladder_path = _GetDiagonalLadderVec(new Vector2(_platbox.bounds.max.x, _platbox.bounds.min.y) + peek_horizontal, new Vector2(-1f, 0f));
                        diag_ladder_path.x *= -1f;

                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * diag_ladder_path, GL.mask_LADDER) == 15)
                        {
                            velocity = diag_ladder_path * _ladder_speed;
                            valid_ladder_input = false;
                        }
                    }
                    else if (!top_right && bot_right)
                    {
                        Vector2 diag_ladder_path = _GetDiagonalLadderVec(new Vector2(_platbox.bounds.max.x, _platbox.bounds.max.y) + peek_horizontal, new Vector2(-1f, 0f));
                        diag_ladder_path.x *= -1f;

                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * diag_ladder_path, GL.mask_LADDER) == 15)
                        {
                            velocity = diag_ladder_path * -_ladder_speed;
                            valid_ladder_input = false;
                        }
                    }

                    // No straight or diagonal path was found, so the character stops at the ladder
                    // edge with the animation frozen.
                    if (valid_ladder_input)
                    {
                        velocity.x = 0;
                        _anim.enabled = false;
                    }
                }
            }
            else
            {
                ladder_num = GL.E_CornersResideInMaskCheck(_platbox.bounds, -peek_horizontal, GL.mask_LADDER);
                if (ladder_num == 15)
                {
                    _transform.localScale = GL.flipped_x;
                    _anim.SetInteger(anim_state, 7);
                    velocity.x = -_ladder_speed;
                }
                else
                {
                    bool top_left = ((ladder_num & 1) == 1);
                    bool bot_left = ((ladder_num & 4) == 4);

                    if (top_left && !bot_left)
                    {
                        Vector2 diag_ladder_path = _GetDiagonalLadderVec(new Vector2(_platbox.bounds.min.x, _platbox.bounds.min.y) - peek_horizontal, new Vector2(1f, 0f));
                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * diag_ladder_path, GL.mask_LADDER) == 15)
                        {
                            velocity = diag_ladder_path * _ladder_speed;
                            valid_ladder_input = false;
                        }
                    }
                    else if (!top_left && bot_left)
                    {
                        Vector2 diag_ladder_path = _GetDiagonalLadderVec(new Vector2(_platbox.bounds.min.x, _platbox.bounds.max.y) - peek_horizontal, new Vector2(1f, 0f));
                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * diag_ladder_path, GL.mask_LADDER) == 15)
                        {
                            velocity = diag_ladder_path * -_ladder_speed;
                            valid_ladder_input = false;
                        }
                    }

                    if (valid_ladder_input)
                    {
                        velocity.x = 0;
                        _anim.enabled = false;
                    }
                }
            }
        }
        else
        {
            _anim.SetInteger(anim_state, 6);
            _anim.enabled = true;
            velocity.x = 0;

            Vector2 peek_vertical = new Vector2(0f, 0.15f);

            // Vertical climbing always faces left, using the flipped scale.
            _transform.localScale = GL.flipped_x;

            if (_control.UP_DOWN_AXIS > 0)
            {
                ladder_num = GL.E_CornersResideInMaskCheck(_platbox.bounds, peek_vertical, GL.mask_LADDER);
                if (ladder_num == 15)
                {
                    velocity.y = _ladder_speed;
                }
                else
                {
                    bool top_left = ((ladder_num & 1) == 1);
                    bool top_right = ((ladder_num & 2) == 2);

                    if (top_left && !top_right)
                    {
                        Vector2 diag_ladder_path = _GetDiagonalLadderVec(new Vector2(_platbox.bounds.max.x, _platbox.bounds.max.y) + peek_vertical, new Vector2(0f, -1f));
                        diag_ladder_path.x *= -1f;
                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * diag_ladder_path, GL.mask_LADDER) == 15)
                        {
                            velocity = diag_ladder_path * _ladder_speed;
                            valid_ladder_input = false;
                        }
                    }
                    else if (!top_left && top_right)
                    {
                        Vector2 diag_ladder_path = _GetDiagonalLadderVec(new Vector2(_platbox.bounds.min.x, _platbox.bounds.max.y) + peek_vertical, new Vector2(0f, -1f));
                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * diag_ladder_path, GL.mask_LADDER) == 15)
                        {
                            velocity = diag_ladder_path * _ladder_speed;
                            valid_ladder_input = false;
                        }
                    }

                    if (valid_ladder_input)
                    {
                        velocity.y = 0;
                        _anim.enabled = false;
                    }
                }
            }
            else
            {
                ladder_num = GL.E_CornersResideInMaskCheck(_platbox.bounds, -peek_vertical, GL.mask_LADDER);
                if (ladder_num == 15)
                {
                    velocity.y = -_ladder_speed;
                }
                else
                {
                    bool bot_left = ((ladder_num & 4) == 4);
                    bool bot_right = ((ladder_num & 8) == 8);

                    if (bot_left && !bot_right)
                    {
                        Vector2 diag_ladder_path = _GetDiagonalLadderVec(new Vector2(_platbox.bounds.max.x, _platbox.bounds.min.y) - peek_vertical, new Vector2(0f, 1f));
                        diag_ladder_path.y *= -1f;
                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * diag_ladder_path, GL.mask_LADDER) == 15)
                        {
                            velocity = diag_ladder_path * _ladder_speed;
                            valid_ladder_input = false;
                        }
                    }
                    else if (!bot_left && bot_right)
                    {
                        Vector2 diag_ladder_path = _GetDiagonalLadderVec(new Vector2(_platbox.bounds.min.x, _platbox.bounds.min.y) - peek_vertical, new Vector2(0f, 1f));
                        if (GL.E_CornersResideInMaskCheck(_platbox.bounds, 0.1f * diag_ladder_path, GL.mask_LADDER) == 15)
                        {
                            velocity = diag_ladder_path * -_ladder_speed;
                            valid_ladder_input = false;
                        }
                    }
                    if (valid_ladder_input)
                    {
                        velocity.y = 0;
                        _anim.enabled = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Casts 1 unit toward the ladder edge and turns the angle between the hit normal and up into a
    /// direction vector. Callers flip its sign and components to match the climb direction.
    /// </summary>
    Vector2 _GetDiagonalLadderVec(Vector2 scan_origin, Vector2 dir)
    {
        RaycastHit2D hit = Physics2D.Raycast(scan_origin, dir, 1f, GL.mask_LADDER);
        float angle = Vector2.Angle(hit.normal, Vector2.up);
        return GL.M_AngleToVector2(angle);
    }

    /// <summary>
    /// Top-down map movement with no gravity: the stick maps directly to speed, 3 per axis or 4.5
    /// with sprint held (animation at double speed). Animation 30 is used for sideways, 31 for up
    /// and 29 for down.
    /// </summary>
    void _STATE_MapWalking()
    {
        _fall_time = 0f;
        if (_control.IsControlStickDeadZone(.2f, true, false))
        {
            velocity = Vector3.zero;
            _anim.enabled = false;
            return;
        }

        float speed_multiplier = 1f;
        if (_control.SPRINT_HELD)
        {
            speed_multiplier = 1.5f;
            _anim.speed = 2f;
        }
        else
        {
            _anim.speed = 1f;
        }
        velocity.x = (_control.LEFT_RIGHT_AXIS) * _ladder_speed * speed_multiplier;
        velocity.y = (_control.UP_DOWN_AXIS) * _ladder_speed * speed_multiplier;
        _anim.enabled = true;
        if (Mathf.Abs(_control.LEFT_RIGHT_AXIS) >= Mathf.Abs(_control.UP_DOWN_AXIS))
        {
            if (_control.LEFT_RIGHT_AXIS > 0)
            {
                _transform.localScale = Vector3.one;
                _anim.SetInteger(anim_state, 30);
            }
            else
            {
                _transform.localScale = GL.flipped_x;
                _anim.SetInteger(anim_state, 30);
            }
        }
        else
        {
            _transform.localScale = Vector3.one;
            if (_control.UP_DOWN_AXIS > 0)
            {
                _anim.SetInteger(anim_state, 31);
            }
            else
            {
                _anim.SetInteger(anim_state, 29);
            }
        }
    }

    /// <summary>
    /// After the 0.5 s lunge it flows straight into sprinting.
    /// </summary>
    void _STATE_Headbutt()
    {
        if (_wait_time > .5f)
        {
            PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.25f, 0.1f, 2);
            _GoToState(GALE_STATE.SPRINT_STATE);
        }
    }

    /// <summary>
    /// Dust every 0.1 s, with a splash sound in water. A wall must be touched for two consecutive
    /// steps before the roll stops. Without a wall the roll ends when the timer passes 1, which
    /// takes about 0.45 s from the usual 0.55 start.
    /// </summary>
    void _STATE_Rolling()
    {
        _dust_timer += Time.deltaTime;
        if (_dust_timer > 0.1f)
        {
            _dust_timer = 0;
            _EmitDustOrWaterParticle(0f, -0.6f, (_transform.localScale.x > 0 ? DIRECTION.LEFT : DIRECTION.RIGHT), 3);

            if (_percent_submersed_in_water > 0f)
            {
                DebugTexter.Inform("percent above water " + _percent_above_water);
                PT2.sound_g.PlayCommonSfx(144, _transform.position, 1, 0.4f, GL.M_RandomPitch(1f, .1f));
            }
        }

        RaycastHit2D side_hit = _WallInGalesWay_Helper(_transform.localScale.x > 0f);
        if (side_hit)
        {
            _misc_count += 1;
            if (_misc_count > 1)
            {
                if (_transform.localScale.x > 0f)
                {
                    _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.LEFT, -1);
                    _EmitDustOrWaterParticle(0.3f, -0.5f, DIRECTION.UP, 0);
                }
                else
                {
                    _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.RIGHT, -1);
                    _EmitDustOrWaterParticle(-0.3f, -0.5f, DIRECTION.UP, 0);
                }

                PT2.camera_control.ActionShake(0.25f, 0.03125f, 2, 0);

                PT2.sound_g.PlayGlobalCommonSfx(28, 1, 1, 2);
                velocity.x *= 0f;

                // Rolling into a liftable creates a 0.1 s friendly roll-attack hitbox half a unit
                // ahead, knocking the object at 45 or 135 degrees.
                if (side_hit.collider.gameObject.layer == GL.num_layer_LIFTABLE)
                {
                    Hitbox.AttackStat temp_atkstat = DB.AT_map["p1_gale_roll_atk"];
                    if (_transform.localScale.x > 0f)
                    {
                        temp_atkstat.knock_back_angle = 45;
                        PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(0.5f, _platbox.offset.y, 0f), _platbox.size, temp_atkstat, _transform, Hitbox.TEAM_ORIENTATION.FRIENDLY);
                    }
                    else
                    {
                        temp_atkstat.knock_back_angle = 135;
                        PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(-0.5f, _platbox.offset.y, 0f), _platbox.size, temp_atkstat, _transform, Hitbox.TEAM_ORIENTATION.FRIENDLY);
                    }
                }

                // Sets the sprint counter to 100 so this landing lag cannot be teched into another
                // roll.
                _control.num_frames_since_last_SPRINT_PRESSED = 100;
                _GoToState(GALE_STATE.LANDING_LAG, 0.65f);
                return;
            }
        }
        else
        {
            _misc_count = 0;
        }
        
        if (!_mover2.collision_info.below && _mover2.DistanceToGround() > 0.5f)
        {
            _GoToState(GALE_STATE.IN_AIR);
            momentum.x = velocity.x;
        }
        else if (_wait_time > 1f)
        {
            // A tech roll ends in a duck; an ordinary roll ends in 0.35 s of landing lag.
            if (_teched_landing)
            {
                PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.25f, 0.1f, 2);
                _EmitDustOrWaterParticle(0f, -0.75f, DIRECTION.UP, -1);
                _GoToState(GALE_STATE.GO_TO_DUCK);
            }
            else
            {
                _GoToState(GALE_STATE.LANDING_LAG, 0.65f);
            }
        }
    }

    /// <summary>
    /// Configurations are sprite sizes divided by 1.6. 0 is standing (0.5625 x 1.4375), 1 ducking
    /// (1.125 tall, lowered 0.1563), 2 crawling (0.875 tall, lowered 0.28), 4 narrow (0.25 wide),
    /// 10 map (0.3 x 0.3). Unlisted numbers reuse the previous goal. The hurtbox takes the goal
    /// shape at once. Shrinking the platbox applies directly; growing goes through
    /// `GL.C_SetHitbox`, marks the character grounded and stays pending so `FixedUpdate` retries.
    /// </summary>
    void _SetHitboxConfiguration(int configuration)
    {
        _need_to_change_hitbox = true;
        switch (configuration)
        {
            case 0:
                _goal_hitbox_size = new Vector2(0.9f / 1.6f, 2.3f / 1.6f);
                _goal_hitbox_offset = Vector2.zero;
                break;

            case 1:
                _goal_hitbox_size = new Vector2(0.9f / 1.6f, 1.8f / 1.6f);
                _goal_hitbox_offset = new Vector2(0, -0.1563f);
                break;

            case 2:
                _goal_hitbox_size = new Vector2(0.9f / 1.6f, 1.4f / 1.6f);
                _goal_hitbox_offset = new Vector2(0, -0.28f);
                break;

            case 4:
                _goal_hitbox_size = new Vector2(0.4f / 1.6f, 1.4f / 1.6f);
                _goal_hitbox_offset = new Vector2(0, 0);
                break;

            case 10:
                _goal_hitbox_size = new Vector2(0.3f, 0.3f);
                _goal_hitbox_offset = new Vector2(0, -0.35f);
                break;
        }

        _hurtbox.SetColliderSize(_goal_hitbox_size, _goal_hitbox_offset);
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
        if (_goal_hitbox_size.y <= _platbox.size.y && _goal_hitbox_size.x <= _platbox.size.x)
        {
            _need_to_change_hitbox = false;
            _platbox.size = _goal_hitbox_size;
            _platbox.offset = _goal_hitbox_offset;
        }
        else
        {
            if (tag == GL.tag_player_injured)
            {
                GL.C_SetHitbox(_platbox, _goal_hitbox_size, _goal_hitbox_offset, GL.mask_GROUND_LIFTABLE, GL.mask_GROUND_LIFTABLE_OWP, GL.mask_GROUND_LIFTABLE);
            }
            else
            {
                GL.C_SetHitbox(_platbox, _goal_hitbox_size, _goal_hitbox_offset, GL.mask_GROUND_LIFTABLE_ENEMY, GL.mask_GROUND_LIFTABLE_OWP_ENEMY, GL.mask_GROUND_LIFTABLE_ENEMY);
            }
            _mover2.collision_info.below = true;
        }

        // The interaction box copies whatever size the platbox actually has, which may still be
        // the old one while growth is pending.
        _interacter_box.size = _platbox.size;
        _interacter_box.offset = _platbox.offset;


    }

    /// <summary>
    /// Up lifts the object. Releasing grab or leaving the ground lets go. Otherwise the character
    /// pushes or pulls at up to 3.5.
    /// </summary>
    void _STATE_Grab()
    {
        if (_control.UP_DOWN_AXIS == 1)
        {
            _GoToState(GALE_STATE.LIFTING);
            return;
        }

        if (!(_control.GRAB_HELD) || (!_mover2.collision_info.below && _mover2.DistanceToGround() > 0.5f))
        {
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }

        int velocity_ref = _MovementVx(3.5f, acceleration_x);
        // The stick sign is mirrored when facing left, so 1 always means forward (push, animation
        // 44) and -1 backward (pull, 45).
        if (base.transform.localScale.x == -1)
        {
            velocity_ref = velocity_ref * -1;
        }
        if (velocity_ref == 1)
        {
            _anim.SetInteger(anim_state, 44);
        }
        else if (velocity_ref == -1)
        {
            _anim.SetInteger(anim_state, 45);
        }
        else
        {
            _anim.SetInteger(anim_state, 46);
        }
    }

    /// <summary>
    /// Stands still while the lift mover moves the object. Normal exits arrive through the lift
    /// commands in `SendGaleCommand`; losing the ground or waiting 1.5 s returns to default.
    /// </summary>
    void _STATE_MovingLiftable()
    {
        velocity.x = 0;
        if (!_mover2.collision_info.below || _wait_time > 1.5f)
        {
            DebugTexter.Inform("Broke from the GALE END");
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }
    }

    void _STATE_Carrying()
    {
        if (_CheckForSlippage())
        {
            _GoToState(GALE_STATE.SLIP_ON_SLOPE, 0);
            return;
        }

        // If the carried object was deactivated, for example destroyed, carrying ends.
        if (!_liftable_mover._liftable_transform.gameObject.activeInHierarchy)
        {
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }
        if (_control.GRAB_HELD && _control.UP_DOWN_AXIS == -1)
        {
            _GoToState(GALE_STATE.SET_LIFTABLE_DOWN_pt1);
            return;
        }

        bool wall = _WallInGalesWay(_transform.localScale.x > 0f);
        float lr_axis = Mathf.Abs(_control.LEFT_RIGHT_AXIS);
        if (wall)
        {
            velocity.x *= 0.5f;
        }
        else
        {
            _MovementVx(max_vx_run, acceleration_x);
        }

        if (!_control.IsControlStickDeadZoneAxis())
        {
            // Animation speed follows tilt + 0.1, capped at 1.
            _anim.speed = lr_axis + .1f;
            if (_anim.speed > 1f)
            {
                _anim.speed = 1f;
            }

            if (wall)
            {
                _anim.SetInteger(anim_state, 23);
            }
            else
            {
                _anim.SetInteger(anim_state, 22);
            }
            _transform.localScale = new Vector3(_control.LEFT_RIGHT_AXIS > 0 ? 1 : -1, 1, 1);
        }
        else
        {
            _anim.speed = 1f;
            _anim.SetInteger(anim_state, 23);
        }

        if (!_mover2.collision_info.below && _mover2.DistanceToGround() > 0.5f)
        {
            _GoToState(GALE_STATE.IN_AIR_CARRY);
            return;
        }
    }

    /// <summary>
    /// Holds completely still until 0.05 s have passed, then launches at full jump speed. The
    /// animation is set after the transition because the air states choose their own from the jump
    /// button.
    /// </summary>
    void _STATE_FreezeB4BounceFree()
    {
        velocity = momentum = Vector3.zero;
        if (_wait_time > 0.05f)
        {
            velocity.y = jump_velocity;
            if (_liftable_mover.enabled)
            {
                PT2.sound_g.PlayGlobalCommonSfx(18, 1f, GL.M_RandomPitch(1.4f, .05f), 1);
                _GoToState(GALE_STATE.IN_AIR_CARRY);
                _anim.SetInteger(anim_state, 24);
            }
            else
            {
                _GoToState(GALE_STATE.IN_AIR);
                _anim.SetInteger(anim_state, 2);
            }
        }
    }

    /// <summary>
    /// Falls back to the plain air state if the carried object disappears. Steering and the jump
    /// cut apply only when the jump did not come from a sprint leap.
    /// </summary>
    void _STATE_InAirCarry()
    {
        if (!_liftable_mover._liftable_transform.gameObject.activeInHierarchy)
        {
            _GoToState(GALE_STATE.IN_AIR);
            return;
        }

        if (velocity.y < 0)
        {
            _anim.SetInteger(anim_state, 25);
        }

        if (!_is_sprinting)
        {
            __NormalJumpConditions();
            _MovementVx(max_vx_run, acceleration_x);
        }

        if (_wait_time > 0.05f && _mover2.collision_info.below)
        {
            float landing_lag_amt = _GetLandingLagAmt(false, _fall_time);
            if (landing_lag_amt > 0f)
            {
                _GoToState(GALE_STATE.LANDING_LAG, 1f - landing_lag_amt);
            }
            else
            {
                _GoToState(GALE_STATE.CARRY_STATE_2);
            }
        }
    }

    /// <summary>
    /// Floating carry: drifts with a fifth of the acceleration and a rest drag of 0.99, so sideways
    /// speed lingers; landing returns to carrying.
    /// </summary>
    void _FloatingCarryState()
    {
        __NormalJumpConditions();
        if (_control.UP_DOWN_AXIS < -0.7f)
        {
            _anim.SetInteger(anim_state, 11);
        }
        else if (velocity.y < 0)
        {
            _anim.SetInteger(anim_state, 11);
        }

        if (_control.LEFT_RIGHT_AXIS != 0f)
        {
            _transform.localScale = new Vector3(_control.LEFT_RIGHT_AXIS > 0 ? 1 : -1, 1, 1);
        }

        _MovementVx(max_vx_run, acceleration_x / 5f, 0.99f, true, false);

        if (_wait_time > 0.05f && _mover2.collision_info.below)
        {
            _GoToState(GALE_STATE.CARRY_STATE_2);
            return;
        }
    }

    /// <summary>
    /// Down cancels aiming into a duck.
    /// </summary>
    void _STATE_SlingshotAiming()
    {
        if (_control.UP_DOWN_AXIS == -1)
        {
            _aim_reticule_trans.gameObject.SetActive(false);
            _GoToState(GALE_STATE.GO_TO_DUCK);
            return;
        }
        velocity.x *= 0.85f;
        if (_sling_angle_climbing)
        {
            // A full sweep from -50 to 70 takes about 67 physics steps at 1.8 degrees per step.
            _sling_angle += _sling_reticule_speed;
            if (_sling_angle >= _sling_upper_limit)
            {
                _sling_angle = _sling_upper_limit;
                _sling_angle_climbing = false;
            }
        }
        else
        {
            _sling_angle -= _sling_reticule_speed;
            if (_sling_angle <= _sling_lower_limit)
            {
                _sling_angle = _sling_lower_limit;
                _sling_angle_climbing = true;
            }
        }
        _aim_reticule_trans.localPosition = Vector2.ClampMagnitude(10f * GL.M_AngleToVector2(_sling_angle), 3f);
        // Every 0.15 s the reticle toggles between white and red and ticks, unless locked.
        // Subtracting 0.15 keeps the cadence without drift.
        if (_wait_time > 0.15f)
        {
            _wait_time -= 0.15f;
            _aim_reticule1_sprite.color = (_aim_reticule1_sprite.color == Color.white ? GL.C_HexToColor("df5656") : Color.white);
            if (_sling_reticule_speed != 0f)
            {
                PT2.sound_g.PlayGlobalCommonSfx(1, 0.25f, 1f, 2);
            }
        }

        _wait_time_alt += Time.deltaTime;
        // After 0.625 s the aiming pose follows the angle: below 0 uses 10, below 35 uses 11,
        // otherwise 12.
        if (_wait_time_alt > 0.625f)
        {
            if (_sling_angle < 0f)
            {
                _anim.SetInteger(anim_state, 10);
            }
            else if (_sling_angle < 35f)
            {
                _anim.SetInteger(anim_state, 11);
            }
            else
            {
                _anim.SetInteger(anim_state, 12);
            }
        }
    }

    /// <summary>
    /// Converts the aim angle into a direction with `GL.M_Vector2MakeSum1`, mirrors x when facing
    /// left and throws a gravity-affected rock at 18 times that direction from the launch offset.
    /// </summary>
    void _ShootSlingRock()
    {
        _aim_reticule_trans.gameObject.SetActive(false);
        Vector2 bullet_velocity = GL.M_Vector2MakeSum1(GL.M_AngleToVector2(_sling_angle));

        if (_transform.localScale.x < 0)
        {
            bullet_velocity.x = -bullet_velocity.x;
        }

        ProjectileLogic pl = PT2.item_gen.SummonProjectile(_transform.position + _bullet_origin);
        PT2.sound_g.PlayGlobalCommonSfx(6, 1f, GL.M_RandomPitch(1.1f, .1f), 0);

        pl.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_SLING_ROCK);
        pl.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, 18f * bullet_velocity, bullet_velocity.x > 0 ? 70 : 110, 0f, -10, true);
    }

    /// <summary>
    /// Holds the firing pose for 0.25 s, or switches to air at once if not grounded.
    /// </summary>
    void _STATE_SlingshotFired()
    {
        if (_wait_time > 0.25f)
        {
            _GoToState(GALE_STATE.DEFAULT);
            return;
        }
        if (!_mover2.collision_info.below)
        {
            _GoToState(GALE_STATE.IN_AIR);
        }
    }

    /// <summary>
    /// The missile is fired by animation event 150; the state only holds the pose for 0.9 s.
    /// </summary>
    void _STATE_KoboldMissileDraw()
    {
        _JavelinOrGunMovement();

        if (_wait_time > 0.9f)
        {
            _GoToState(GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Holds the gun for 0.45 s. A further `KOBOLD_BLAST_2` request fires and resets this timer, so
    /// repeated presses keep the gun out.
    /// </summary>
    void _STATE_KoboldBulletDraw()
    {
        _JavelinOrGunMovement();

        if (_wait_time >= 0.45f)
        {
            _GoToState(GALE_STATE.KOBOLD_BULLET_PUTAWAY);
        }
    }

    /// <summary>
    /// Once the full-brightness time has run out, brightness falls 0.1 per second, so a full lamp
    /// goes dark in 10 s.
    /// </summary>
    void _LampDepletionPerFrame()
    {
        _lamp_timer -= Time.deltaTime;
        if (_lamp_timer > 0f)
        {
            return;
        }

        _lamp_brightness -= (0.1f * Time.deltaTime);
        if (_lamp_brightness < 0f)
        {
            _lamp_brightness = 0f;
        }
        _SetLampBrightness();
    }

    /// <summary>
    /// Each crank speeds the crank animation by 0.5 (at most 2), refills the full-brightness time
    /// and adds 0.12 brightness up to 1. From the 0.6 start, four cranks reach full. The bulb
    /// colour tweens over 0.15 s only when it differs from the target.
    /// </summary>
    void _CrankLamp()
    {
        float anim_speed = _anim.speed;
        anim_speed += 0.5f;
        if (anim_speed > 2)
        {
            anim_speed = 2f;
        }
        _anim.speed = anim_speed;

        
        // Tool id 43 uses an alternate bulb colour.
        if (PT2.save_file.tool_hud_ID == 43)
        {
            _lamp_timer = 60.0f * 60.0f; //Lasts for a long, long, long time.
            _color2 = GL.C_HexToColor("ffcdff");
        }
        else
        {
            _lamp_timer = LAMP_MAX_TIME_LIMIT;
            _color2 = Color.white;
        }

        _lamp_brightness += 0.12f;
        if (_lamp_brightness > 1f)
        {
            _lamp_brightness = 1f;
        }
        _SetLampBrightness();

        PT2.sound_g.PlayGlobalCommonSfx(158, 1f, 1f, 2);

        if (_lamp_bulblight.color != _color2)
        {
            _color1 = _lamp_bulblight.color;
            LeanTween.value(_lamp_bulblight.gameObject, _LampColorTween, 0f, 1f, .15f);
        }
    }

    void _LampColorTween(float time_in_tween)
    {
        _lamp_bulblight.color = Color.Lerp(_color1, _color2, time_in_tween);
    }

    /// <summary>
    /// Sprite scale is twice the brightness, and the light range goes from 4 at brightness 0 up to
    /// the level's maximum at 1.
    /// </summary>
    void _SetLampBrightness()
    {
        float lamp_scale = 2f * _lamp_brightness;
        _lamp_sprite_transform.localScale = new Vector3(lamp_scale, lamp_scale, 1f);
        _lamp_bulblight.range = Mathf.Lerp(4f, LevelBuildLogic.gales_max_light_intensity, _lamp_brightness);
    }

    /// <summary>
    /// Turning on switches to the always-bright material, starts at 0.6 brightness with 1 s before
    /// fading, and grows the light range from 0 over 0.2 s with a scale wobble. Turning off stops
    /// depletion and restores the adaptive material.
    /// </summary>
    void _EnableLampLight(bool on)
    {
        _lamp_parent_transform.gameObject.SetActive(on);
        PT2.sound_g.PlayGlobalCommonSfx(159, 1f, (on ? 1.2f : 0.8f), 1);
        if (on)
        {
            _sprite.material = PT2.light_eng.palette_swap_always_bright;

            _lamp_brightness = .6f;
            _lamp_timer = 1f;

            _lamp_bulblight.range = 0f;
            LeanTween.value(this.gameObject, _LamplightTurningOnTween, 0f, 1f, 0.2f);
            _lamp_sprite_transform.localScale = new Vector3(2f * _lamp_brightness, 2f * _lamp_brightness, 1f);
            PT2.juicer.J_ScaleSineWobbleAdvanced(_lamp_sprite_transform, _lamp_sprite_transform.localScale, .2f, .9f, 1, 0);
            if (PT2.save_file.tool_hud_ID == 43)
            {
                _lamp_bulblight.color = GL.C_HexToColor("ffcdff");
            }
            else
            {
                _lamp_bulblight.color = Color.white;
            }
        }
        else
        {
            _lamp_timer = float.MaxValue;
            _sprite.material = PT2.light_eng.palette_swap_adaptive_group;
            _sprite_palette.color = Color.white;
        }
    }

    /// <summary>
    /// Scales the range from 0 to the value `_SetLampBrightness` would give, across the tween from
    /// 0 to 1.
    /// </summary>
    void _LamplightTurningOnTween(float time_in_tween)
    {
        _lamp_bulblight.range = Mathf.Lerp(0f, Mathf.Lerp(4f, LevelBuildLogic.gales_max_light_intensity, _lamp_brightness), time_in_tween);
    }

    /// <summary>
    /// The crank animation loses 0.025 speed per step between cranks. Below 0.2 it drops to 0.02,
    /// so the handle almost stops. Down puts the lamp away.
    /// </summary>
    void _STATE_LampCranking()
    {
        _JavelinOrGunMovement();

        float anim_speed = _anim.speed;
        anim_speed -= 0.025f;
        if (anim_speed < 0.2f)
        {
            anim_speed = 0.02f;
        }
        _anim.speed = anim_speed;

        if (_control.UP_DOWN_AXIS == -1)
        {
            _GoToState(GALE_STATE.LAMP_PUTAWAY);
        }
    }

    void _STATE_JavelinGetAndHold()
    {
        _JavelinOrGunMovement();

        // Holding 30 physics steps charges the spear, with a pose and a sound. A release after at
        // least 0.2 s throws.
        _misc_count += 1;
        if (_misc_count == 30)
        {
            _anim.SetInteger(anim_state, 14);
            PT2.sound_g.PlayGlobalCommonSfx(29, 1, 1, 2);
        }

        if (_wait_time > .2f)
        {
            if (!_control.TOOL_HELD)
            {
                _ThrowJavelin(_misc_count >= 30 ? true : false);
                _GoToState(GALE_STATE.JAVELIN_THROW);
            }
        }
    }

    /// <summary>
    /// Spawns 0.3 ahead at chest height. If ground lies within 1 unit ahead, the spawn moves 0.5
    /// back so the spear does not start inside a wall. A charged spear flies at 20, a normal one at
    /// 16.
    /// </summary>
    void _ThrowJavelin(bool super_charged_spear)
    {
        Vector3 proj_spawn = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? 0.3f : -0.3f), _transform.position.y + 0.2188f, 0f);

        RaycastHit2D central_world_block = Physics2D.Raycast(proj_spawn, (_transform.localScale.x > 0 ? Vector2.right : -Vector2.right), 1f, GL.mask_GROUND);
        if (central_world_block)
        {
            proj_spawn = new Vector3(proj_spawn.x + (_transform.localScale.x > 0 ? -0.5f : 0.5f), proj_spawn.y, 0f);
        }

        _my_javelin_projectile = PT2.item_gen.SummonProjectile(proj_spawn);

        Vector2 projectile_velocity;
        if (super_charged_spear)
        {
            _my_javelin_projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_JAVELIN_CHARGED);
            projectile_velocity = new Vector2((_transform.localScale.x > 0 ? 20 : -20), 0);
        }
        else
        {
            _my_javelin_projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_JAVELIN);
            projectile_velocity = new Vector2((_transform.localScale.x > 0 ? 16 : -16), 0);
        }

        _my_javelin_projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, projectile_velocity, (projectile_velocity.x > 0 ? 30 : 150), 0f, 0f, (projectile_velocity.x > 0));
        PT2.sound_g.PlayGlobalCommonSfx(103, 1, GL.M_RandomPitch(1, 0.1f), 0);
    }

    /// <summary>
    /// Spawns 1.2 ahead. A missile flies at 30 with build-up, with its angle taken from the spawn
    /// back toward the body; it kicks the camera and recoils the character with -15 or +15 in both
    /// velocity and momentum. A bullet flies at 13 with a black smoke puff and a small rotate
    /// wobble.
    /// </summary>
    void _ShootKoboldGun(bool shoot_missile)
    {
        Vector3 proj_spawn = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? 1.2f : -1.2f), _transform.position.y + 0.025f, 0f);
        if (shoot_missile)
        {
            PT2.sound_g.PlayGlobalCommonSfx(116, 1f, GL.M_RandomPitch(0.9f, 0.1f), 1);
            float angle = GL.M_Vector2ToAngle(_transform.position - proj_spawn);
            
            Vector2 projectile_velocity = new Vector2((_transform.localScale.x > 0 ? 30 : -30), 0);
            
            ProjectileLogic missile = PT2.item_gen.SummonProjectile(proj_spawn);
            missile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_GALE_MISSILE);
            missile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT_BUILDUP, projectile_velocity, angle, 0, 1.25f, (projectile_velocity.x > 0), -15f);

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, missile.transform.position, 0, projectile_velocity, DIRECTION.UP, "ff0000", false);

            if (projectile_velocity.x > 0)
            {
                PT2.camera_control.ActionKick(-0.35f * Vector2.right, 0.75f);
                momentum.x = -15f;
                velocity.x = -15f;
            }
            else
            {
                PT2.camera_control.ActionKick(0.35f * Vector2.right, 0.75f);
                momentum.x = 15f;
                velocity.x = 15f;
            }
        }
        else
        {
            PT2.sound_g.PlayGlobalCommonSfx(113, 1f, GL.M_RandomPitch(0.9f, 0.1f), 1);
            ProjectileLogic bullet = PT2.item_gen.SummonProjectile(proj_spawn);
            bullet.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_GALE_BULLET);
            Vector3 projectile_velocity = new Vector3((_transform.localScale.x > 0 ? 13 : -13), 0f, 0f);

            bullet.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, projectile_velocity, (_transform.localScale.x > 0 ? 45f : 135f), 0f, 0f, true);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, proj_spawn, -1, 0.7f * Vector2.one, (projectile_velocity.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT), GL.black_color);

            PT2.juicer.J_RotateSineWobble(_sprite_transform, 0.15f, 8f, 1);
        }
    }

    /// <summary>
    /// After 0.3 s it returns to default on the ground, or to the leap or plain air state in the
    /// air.
    /// </summary>
    void _STATE_PutToolAway()
    {
        _JavelinOrGunMovement();

        if (_wait_time > 0.3f)
        {
            if (_mover2.collision_info.below)
            {
                _GoToState(GALE_STATE.DEFAULT);
            }
            else
            {
                if (_is_sprinting)
                {
                    _GoToState(GALE_STATE.IN_AIR_LEAPING_STATE);
                }
                else
                {
                    _GoToState(GALE_STATE.IN_AIR);
                }
            }
        }
    }

    /// <summary>
    /// Shared movement while holding tools. A sprint-held tool brakes only on the ground and keeps
    /// air speed. Otherwise the character brakes on the ground and steers weakly in the air.
    /// </summary>
    void _JavelinOrGunMovement()
    {
        if (_is_sprinting)
        {
            if (_mover2.collision_info.below)
            {
                velocity.x *= 0.85f;
            }
        }
        else if (_mover2.collision_info.below)
        {
            velocity.x *= 0.85f;
            if (Mathf.Abs(velocity.x) < 0.01f)
            {
                velocity.x = 0f;
            }
        }
        else
        {
            __NormalJumpConditions();
            _MovementVx(max_vx_run, acceleration_x / 4f, .6f, true, false);
        }
    }

    /// <summary>
    /// `_misc_count` counts down one per physics step from the request's step count, and the chew
    /// sound plays every 0.3 s. While eating with between 13 and 50 steps left, the item shrinks to
    /// 0.5 + 0.5 * count / 50 (40 steps gives 0.9). At 13 the item is consumed once, and at 0 the
    /// character returns to default.
    /// </summary>
    void _STATE_EatOrDrink()
    {
        velocity.x *= 0.85f;
        _misc_count -= 1;
        _misc_state_timer -= Time.deltaTime;
        bool eating = _curr_state_enum == GALE_STATE.EATING_STATE;
        if (_misc_state_timer <= 0f)
        {
            PT2.juicer.J_ShakeAdvanced(_sprite_transform, Vector3.zero, 0.05f, 0.03125f, 1, false, LeanTweenType.linear, null, 0f, true);
            PT2.sound_g.PlayGlobalCommonSfx((eating ? 131 : 130), 1f, GL.M_RandomPitch(1, 0.1f), 1);
            _misc_state_timer += 0.3f;
        }

        if (eating)
        {
            if (_misc_count < 50 && _misc_count > 13)
            {
                float b_scale = 0.5f + 0.5f * (_misc_count / 50f);
                _item_sprite.transform.localScale = b_scale * Vector3.one;
            }
        }

        if (_misc_count <= 13 && _wait_time_alt < 1f)
        {
            // Setting the timer to 10 makes the consume step run only once per state.
            _wait_time_alt = 10f;
            PT2.sound_g.PlayGlobalCommonSfx(132, 1, GL.M_RandomPitch(1, 0.1f), 1);
            _ItemSpriteOperations((eating ? ITEM_SPRITE_OP.DISAPPEAR_SHRINK : ITEM_SPRITE_OP.DISAPPEAR_FADE));
            _last_item_consumed_time = Time.time;
            PT2.save_file.UsedUpItem();
        }

        if (_misc_count <= 0)
        {
            DebugTexter.Inform("Time spent eating: " + _wait_time);
            _GoToState(GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Shows, raises or hides the held item sprite: scale in over 0.1 s at the hand or 22/16 above
    /// the head, or shrink or fade out over 0.1 s.
    /// </summary>
    void _ItemSpriteOperations(ITEM_SPRITE_OP item_sprite_operation)
    {
        switch (item_sprite_operation)
        {
            case ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME:
                _item_sprite.transform.localPosition = Vector3.zero;
                _item_sprite.color = Color.white;
                PT2.juicer.J_ScaleShift(_item_sprite.transform, Vector3.one, 0.1f, 0f, LeanTweenType.linear, null);
                break;

            case ITEM_SPRITE_OP.DISPLAY_OVER_HEAD:
                _item_sprite.transform.localPosition = new Vector3(0, 22f / 16f, 0);
                _item_sprite.color = Color.white;
                PT2.juicer.J_ScaleShift(_item_sprite.transform, Vector3.one, 0.1f, 0f, LeanTweenType.linear, null);
                break;

            case ITEM_SPRITE_OP.DISAPPEAR_SHRINK:
                PT2.juicer.J_ScaleShift(_item_sprite.transform, Vector3.zero, 0.1f, 0f, LeanTweenType.linear, null);
                break;

            case ITEM_SPRITE_OP.DISAPPEAR_FADE:
                PT2.juicer.J_AlphaFade(_item_sprite, false, 0f, 1f, 0.1f, 0f, LeanTweenType.linear, null);
                break;
        }
    }

    /// <summary>
    /// Linecasts 1.3 units forward at +0.25, then at -0.6 if the first misses, against liftables. A
    /// hit snaps that object to the character and makes it follow.
    /// </summary>
    bool _PerformGrab()
    {
        Vector3 check_1;
        Vector3 check_2;
        if (_transform.localScale.x > 0)
        {
            check_1 = _transform.position + new Vector3(1.3f, 0.25f, 0);
            check_2 = _transform.position + new Vector3(1.3f, -0.6f, 0);
        }
        else
        {
            check_1 = _transform.position + new Vector3(-1.3f, 0.25f, 0);
            check_2 = _transform.position + new Vector3(-1.3f, -0.6f, 0);
        }

        RaycastHit2D top_line = Physics2D.Linecast(_transform.position, check_1, GL.mask_LIFTABLE);
        if(!top_line)
        {
            top_line = Physics2D.Linecast(_transform.position, check_2, GL.mask_LIFTABLE);
        }

        if (top_line)
        {
            float offset_x, offset_y;
            if ((top_line.collider as BoxCollider2D) != null)
            {
                BoxCollider2D bc = (top_line.collider as BoxCollider2D);
                offset_x = _platbox.size.x / 2f + bc.size.x / 2f + 0.2f;
                offset_y = ((top_line.collider as BoxCollider2D).size.y / 2f) - (_platbox.size.y / 2f) + _platbox.offset.y;
            }
            else
            {
                CircleCollider2D cc = (top_line.collider as CircleCollider2D);
                offset_x = _platbox.size.x / 2f + cc.radius + 0.2f;
                offset_y = ((top_line.collider as CircleCollider2D).radius) - (_platbox.size.y / 2f) + _platbox.offset.y;
            }

            if (base.transform.position.x > top_line.transform.position.x)
            {
                offset_x *= -1;
            }
            _liftable_mover.SnapObject(top_line.collider.gameObject, _transform);
            _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.FOLLOW_GALE);
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Walks toward the stored x and stops on reaching or passing it, then turns to face back.
    /// After 2 s the target becomes the current position, which ends the walk on the spot. If
    /// direction ends, it returns to default at once.
    /// </summary>
    void _STATE_MoveToSpeakWithNpc()
    {
        if (!PT2.director.is_directing)
        {
            velocity = Vector3.zero;
            _GoToState(GALE_STATE.DEFAULT);
        }

        if (_wait_time > 2f)
        {
            _position_x_to_speak_with_npc = _transform.position.x;
        }

        if (velocity.x > 0)
        {
            if (_transform.position.x >= _position_x_to_speak_with_npc)
            {
                velocity = Vector3.zero;
                _GoToState(GALE_STATE.DEFAULT);
                _anim.SetInteger(anim_state, 0);
                _transform.localScale = GL.flipped_x;
            }
        }
        else
        {
            if (_transform.position.x <= _position_x_to_speak_with_npc)
            {
                velocity = Vector3.zero;
                _GoToState(GALE_STATE.DEFAULT);
                _anim.SetInteger(anim_state, 0);
                _transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Intentionally empty: position changes come from `SA_Move` and `SA_SetSpeed` while gravity is
    /// off.
    /// </summary>
    void _STATE_RC_MovementNoGravity()
    {

    }

    /// <summary>
    /// Keeps the character pinned in place every step.
    /// </summary>
    void _STATE_ComboedDevoured()
    {
        velocity = Vector2.zero;
        momentum = Vector2.zero;
    }

    void _InteractWithNpcOrInterestPt()
    {
        NpcLogic nl = PT2.gale_interacter._a_interact_object.GetComponent<NpcLogic>();
        nl.NpcInteract();
        // Clearing the press keeps later checks from also treating it as an attack.
        _control.ATTACK_PRESSED = false;
    }

    void _InteractPipeNode(bool up_pressed)
    {
        PipeNodeLogic pnl;
        if (up_pressed)
        {
            pnl = PT2.gale_interacter._up_interact_object.GetComponent<PipeNodeLogic>();
        }
        else
        {
            pnl = PT2.gale_interacter._a_interact_object.GetComponent<PipeNodeLogic>();
        }
        pnl.EntranceInteract();
        _control.ATTACK_PRESSED = false;
        _control.UP_PRESSED = false;
    }

    /// <summary>
    /// Starts the door or funnel interaction and clears the interaction signs.
    /// </summary>
    void _InteractFunnelStart()
    {
        FunnelStart fs = PT2.gale_interacter._up_interact_object.GetComponent<FunnelStart>();
        fs.Interact();
        PT2.gale_interacter.ScanForInteractSigns(null);
    }

    public void InformCarriedBoxVsEnemyCollision(BoxLogic box_logic)
    {
    }

    public void SetGaleModeOnLevelLoad(GALE_MODE gale_mode)
    {
        _gale_state_on_level_load = gale_mode;
    }

    /// <summary>
    /// Entry point for other systems. Most commands map to a state change; `level` carries a value
    /// whose meaning depends on the command.
    /// </summary>
    public void SendGaleCommand(GALE_CMD gale_cmd, float level = 0f)
    {
        switch (gale_cmd)
        {
            case GALE_CMD.TWEEN_SHAKE_ZERO:
                PT2.juicer.J_ShakeZero(_sprite_transform, 0.25f, (1f / 16f));
                break;

            case GALE_CMD.RESET:
                // `RESET` cancels tweens on this object, restores collisions and liftable
                // collisions, clears submersion and re-enters the mode saved by
                // `SetGaleModeOnLevelLoad`.
                LeanTween.cancel(this.gameObject);
                _platbox.enabled = true;
                PT2.director.InformDirectorOfFinishedOperation(true);
                _mover2.ModifyCollisionRule(GL.mask_LIFTABLE, true);
                _percent_submersed_in_water = 0;

                switch (_gale_state_on_level_load)
                {
                    case GALE_MODE.NORMAL:
                        _hurtbox.Activate(true, 0f, 0f);
                        _GoToState(GALE_STATE.DEFAULT);
                        break;

                    case GALE_MODE.MAP_MODE:
                        _GoToState(GALE_STATE.MAP_MODE);
                        break;

                    case GALE_MODE.SWIMMING:
                        _hurtbox.Activate(true, 0f, 0f);
                        _percent_submersed_in_water = 1;
                        _GoToState(GALE_STATE.WATER_FLOATING);
                        break;

                    case GALE_MODE.TINY:
                        _GoToState(GALE_STATE.DEFAULT);
                        break;
                }
                break;

            case GALE_CMD.LIFT_CONNECTION_BROKE:
                _GoToState(GALE_STATE.DEFAULT);
                break;

            case GALE_CMD.LIFT_BOX_HIGH_ENUF:
                _GoToState(GALE_STATE.TRANSITION_GRAB_TO_CARRY);
                break;

            case GALE_CMD.LIFT_CARRY_SUCCESSFUL:
                _GoToState(GALE_STATE.CARRY_STATE_1);
                break;

            case GALE_CMD.LIFT_DROPPING_PT1:
                _GoToState(GALE_STATE.SET_LIFTABLE_DOWN_pt2);
                break;

            case GALE_CMD.LIFT_DROPPING_PT2:
                PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite_transform, Vector3.one, 0.25f, (1f / 16f), 1, 0);
                _GoToState(GALE_STATE.DEFAULT);
                break;

            case GALE_CMD.TOUCH_WATER:
                // `level` is the submerged fraction. In water the character leaves once more than
                // 0.65 is above the surface, and outside water it dives at 0.7 or more submerged.
                // The gap between those two values keeps it from flickering between states.
                _percent_submersed_in_water = level;
                _percent_above_water = 1f - level;
                if (_InWaterState())
                {
                    if (_percent_above_water > 0.65f)
                    {
                        _GoToState(GALE_STATE.IN_AIR);
                    }
                }
                else
                {
                    if (_percent_submersed_in_water >= 0.7f)
                    {
                        _GoToState(GALE_STATE.WATER_JUST_DIVED);
                    }
                }
                break;

            case GALE_CMD.EXITED_WATER:
                _percent_submersed_in_water = 0f;
                // Leaving water counts only if the platbox would not overlap any water collider
                // within 0.015.
                if (_InWaterState() && GL.C_PlatboxWillNotCollide(_transform.position, _platbox.size, _platbox.offset, GL.mask_WATER, 0.015f))
                {
                    _GoToState(GALE_STATE.IN_AIR);
                }
                break;

            case GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV:
                _GoToState(GALE_STATE.REMOTE_CONTROLLED_NO_GRAV);
                break;

            case GALE_CMD.EXIT_REMOTE_CONTROLS:
                _GoToState(GALE_STATE.EXIT_REMOTE_CONTROLS);
                break;

            case GALE_CMD.EXIT_REMOTE_CONTROLS_WITH_JUMP:
                _GoToState(GALE_STATE.EXIT_REMOTE_CONTROLS);
                // Set after the transition, since entering a state does not clear vertical speed.
                velocity.y = 10f;
                break;

            case GALE_CMD.MOVE_TO_SPEAK_WITH_NPC:
                _position_x_to_speak_with_npc = level;
                // An exact match stops at once and turns to face the interaction target, if there
                // is one.
                if (_position_x_to_speak_with_npc == _transform.position.x)
                {
                    _GoToState(GALE_STATE.DEFAULT);
                    _anim.SetInteger(GL.anim, 0);
                    velocity.x = 0;
                    momentum.x = 0;
                    if (PT2.gale_interacter._a_interact_object != null)
                    {
                        _transform.localScale = (PT2.gale_interacter._a_interact_object.transform.position.x > _transform.position.x ? Vector3.one : GL.flipped_x);
                    }
                }
                else
                {
                    _GoToState(GALE_STATE.MOVE_TO_SPEAK_WITH_NPC);
                }
                
                break;
            case GALE_CMD.COMBOED_EATENED:
                PT2.juicer.J_RotateTween(_sprite.transform, 360f, Vector3.zero, 0.35f, LeanTweenType.easeOutCirc, null);
                _GoToState(GALE_STATE.COMBOED_EATENED);
                break;
            case GALE_CMD.UNCOMBOED_SPAT_OUT:
                PT2.juicer.J_RotateTween(_sprite.transform, 360f, Vector3.zero, 0.35f, LeanTweenType.easeOutCirc, null);
                _GoToState(GALE_STATE.UNCOMBOED_SPATOUT);
                break;
            case GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE:
                // `level` is the knockout duration; the hurtbox stays off and the sprite flashes
                // for that long.
                _KOed_time = level;
                _hurtbox.Activate(false, 0f, 0f);
                PT2.juicer.J_BCFlashAdvanced(_sprite, true, Color.red, Color.white, _KOed_time, 4);
                _GoToState(GALE_STATE.KNOCKED_OUT_ON_FLOOR);
                break;
            case GALE_CMD.SET_LIGHT_MAX_LVL:
                _SetLampBrightness();
                break;
            case GALE_CMD.EXTINGUISH_LIGHT:
                _EnableLampLight(false);
                break;
            case GALE_CMD.DISPLAY_ITEM:
                // `level` is cast to an index into the item sprite list.
                _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[(int)level];
                _ItemSpriteOperations(ITEM_SPRITE_OP.DISPLAY_OVER_HEAD);
                break;
            case GALE_CMD.STOP_DISPLAY_ITEM:
                _ItemSpriteOperations(ITEM_SPRITE_OP.DISAPPEAR_SHRINK);
                break;
            case GALE_CMD.UNSTICK_ENEMY_COLLISIONS:
                // Skipped at zero HP, when the dying state has already disabled the platbox.
                if (PT2.gale_interacter.stats.hp > 0)
                {
                    GL.C_UnstickPlatbox(_platbox, GL.mask_GROUND_LIFTABLE_ENEMY);
                }
                break;
        }
    }

    /// <summary>
    /// Counts repelled time across bounces in `_wait_time_alt`. It lands to default, or falls to
    /// the plain air state after 2 s.
    /// </summary>
    void _STATE_BounceRepelled()
    {
        _wait_time_alt += Time.deltaTime;
        if (_wait_time > 0.05f && _mover2.collision_info.below)
        {
            _GoToState(GALE_STATE.DEFAULT);
        }

        if (_wait_time > 2f)
        {
            _GoToState(GALE_STATE.IN_AIR);
        }
    }

    void _STATE_BounceFreeLimited()
    {
        // Forces jump held every step so the jump cut never shortens this bounce.
        _control.JUMP_HELD = true;

        _STATE_InAir();
    }

    /// <summary>
    /// Reacts to landing on another object. A repel after more than 1.5 s of accumulated repelled
    /// time becomes a free bounce. Injury deals a fixed 5 damage and applies the bounce velocity
    /// after the damage. `_wait_time_alt` is saved and restored because transitions clear it.
    /// </summary>
    public void InformGaleOfJumpRxn(GALE_JUMP_RXN rxn, Vector3 gales_bounce_velocity)
    {
        float store_wait_time_alt = _wait_time_alt;
        switch (rxn)
        {
            case GALE_JUMP_RXN.NOTHING:
                {
                    break;
                }
                    
            case GALE_JUMP_RXN.BOUNCE_FREE:
                if (StateFn != _STATE_FreezeB4BounceFree)
                {
                    _GoToState(GALE_STATE.FREEZE_B4_BOUNCE_FREE);
                }
                break;

            case GALE_JUMP_RXN.BOUNCE_FREE_LIMITED:
                _override_gale_vy = gales_bounce_velocity.y;
                _GoToState(GALE_STATE.BOUNCE_FREE_LIMITED);
                _anim.SetInteger(anim_state, 2);
                break;

            case GALE_JUMP_RXN.BOUNCE_REPELLED:
                if (_wait_time_alt > 1.5f)
                {
                    InformGaleOfJumpRxn(GALE_JUMP_RXN.BOUNCE_FREE, gales_bounce_velocity);
                }
                else
                {
                    _override_gale_vy = gales_bounce_velocity.y;
                    velocity.x = gales_bounce_velocity.x;
                    _GoToState(GALE_STATE.BOUNCE_REPELLED);
                }
                break;

            case GALE_JUMP_RXN.RECEIVE_INJURY:
                Hurtbox.AttackResult ar = new Hurtbox.AttackResult();
                ar.atk_status = Hitbox.ATK_STATUS.HURT_RECEIVED;
                ar.final_damage_transferred = 5;
                ReceiveAttackResult(ar);
                _override_gale_vy = gales_bounce_velocity.y;
                velocity.x = gales_bounce_velocity.x;
                break;
        }
        _wait_time_alt = store_wait_time_alt;
    }

    /// <summary>
    /// A headbutt that connects creates a 0.1 s enemy-team rebound hitbox at the character's own
    /// position, angled back at 150 or 30 degrees, plus a burst at the impact point.
    /// </summary>
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (StateFn == _STATE_Headbutt)
        {
            Hitbox.AttackStat rebound_atk = DB.AT_map["p1_gale_headbutt_rebound"];
            rebound_atk.knock_back_angle = _transform.localScale.x > 0.0f ? 150f : 30f;
            PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position, 0.5f * Vector2.one, rebound_atk, null, Hitbox.TEAM_ORIENTATION.ENEMY);

            Vector3 collide_point = new Vector3(_transform.position.x + (_transform.localScale.x > 0f? 0.75f : -0.75f), _transform.position.y, 0);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, collide_point, 0, Vector2.zero, DIRECTION.RIGHT, null, false);
            PT2.sound_g.PlayGlobalCommonSfx(112, 1f, GL.M_RandomPitch(1f, 0.1f), 1);
        }
    }

    /// <summary>
    /// Schedules removal of this tag 2 s later; the queue order matches the delay order.
    /// </summary>
    void _ScheduleImmunityRemoval(string new_immune_tag)
    {
        _immune_tags_queue.Enqueue(new_immune_tag);
        LeanTween.delayedCall(2.0f, _ImmuneTagExpiration);
    }

    void _ImmuneTagExpiration()
    {
        _hurtbox.IMMUNE_TAG_remove(_immune_tags_queue.Dequeue());
    }

    /// <summary>
    /// Shifts in the current time and reports a combo when the last four hits fall within 2 s. For
    /// example, hits at 10.0, 10.5, 11.0 and 11.8 give 1.8, so the fourth is ignored. Ignored hits
    /// are still recorded.
    /// </summary>
    bool _GettingComboed()
    {
        _last_time_struck_4 = _last_time_struck_3;
        _last_time_struck_3 = _last_time_struck_2;
        _last_time_struck_2 = _last_time_struck_1;
        _last_time_struck_1 = Time.time;

        if ((_last_time_struck_1 - _last_time_struck_4) < 2f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ignores hits at zero HP, in map mode, while drowning and during director sequences. A pure
    /// wind push only knocks back. Combo hits are ignored. Otherwise it subtracts damage (floored
    /// at 0), updates the HUD and dies at zero. It then applies immunity tags, flashes, shake and
    /// sound, hurt knockback and the injured tag. It returns true only when the hit was fatal.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (PT2.gale_interacter.stats.hp == 0)
        {
            return false;
        }

        if (StateFn == _STATE_MapWalking || StateFn == _STATE_Drowning)
        {
            return false;
        }

        if (PT2.director.is_directing)
        {
            return false;
        }

        _hitbox_head.Deactivate();
        
        _aim_reticule_trans.gameObject.SetActive(false);
        // Knockback strength is normalised against 20: a 10-unit knockback gives 0.5, which gives
        // a hurt start time of -(0.4 + 1.8) = -2.2.
        float gale_hurt_fract = Mathf.Clamp(attack_result.knock_back.magnitude / 20f, 0f, 1f);

        if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH))
        {
            if (attack_result.knock_back != Vector2.zero)
            {
                _GoToState(GALE_STATE.HURT, -1f * (0.4f + (3.6f * gale_hurt_fract)));
                velocity = attack_result.knock_back;
            }
            return false;
        }
        
        if (_GettingComboed())
        {
            return false;
        }

        PT2.gale_interacter.stats.hp -= attack_result.final_damage_transferred;
        if (PT2.gale_interacter.stats.hp < 0)
        {
            PT2.gale_interacter.stats.hp = 0;
        }
        PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false);
        PT2.gale_interacter.DisplayNumAboveHead(attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE);
        if (PT2.gale_interacter.stats.hp == 0)
        {
            PT2.sound_g.PlayGlobalCommonSfx(169, 1f, 1f, 2);
            _GoToState(GALE_STATE.DYING);
            return true;
        }


        if (!string.IsNullOrEmpty(attack_result.atk_immune_tag))
        {
            _hurtbox.IMMUNE_TAG_add(attack_result.atk_immune_tag);
            _ScheduleImmunityRemoval(attack_result.atk_immune_tag);
        }

        if (attack_result.final_damage_transferred > 0)
        {
            PT2.director.ActionPause(0.05f);
            // Flicker lasts 0.2 s plus up to 1.8 s for damage between 5 and 30: 10 damage gives
            // 0.2 + 1.8 * 5/25 = 0.56 s.
            float flicker_time = 0.2f + 1.8f * Mathf.Clamp(attack_result.final_damage_transferred - 5, 0, 25) / 25f;
            PT2.juicer.J_BCFlashAdvanced(_sprite, true, Color.red, Color.white, flicker_time, 4);
            if (attack_result.final_damage_transferred > 1)
            {
                // The red screen haze scales with damage / 28, capped at 1, giving its strength
                // and fade times.
                float flash_fract = ((float)attack_result.final_damage_transferred / 28);
                if (flash_fract > 1f)
                {
                    flash_fract = 1f;
                }
                float flash_intensity = 0.2f + 0.8f * flash_fract;
                float flash_time_in = 0.15f + 0.2f * flash_fract;
                float flash_time_out = 0.05f + 0.4f * flash_fract;
                PT2.screen_covers.HazeScreen("ff0000", flash_intensity, flash_time_in, flash_time_out);
            }
        }

        if (attack_result.knock_back != Vector2.zero)
        {
            PT2.camera_control.ActionShake(0.1f + 0.4f * gale_hurt_fract, 0.05f + 0.2f * gale_hurt_fract, 2, 0);
        }

        if (_curr_state_enum != GALE_STATE.COMBOED_EATENED)
        {
            if (attack_result.atk_immune_tag == "headbutt")
            {
                PT2.sound_g.PlayCommonSfx(168, this.transform.position, 0.85f, 0f, GL.M_RandomPitch(1f, 0.05f), 0.25f);
            }
            else
            {
                // Picks sound 180, 181 or 182 for damage up to 5, above 5, or above 15.
                int player_hit_sfx = 180 + ((attack_result.final_damage_transferred > 5) ? 1 : 0) + ((attack_result.final_damage_transferred > 15) ? 1 : 0);
                PT2.sound_g.PlayCommonSfx(player_hit_sfx, this.transform.position, 0.85f, 0f, GL.M_RandomPitch(1f, 0.05f));
            }
        }

        if (attack_result.knock_back != Vector2.zero && _curr_state_enum != GALE_STATE.COMBOED_EATENED)
        {
            _GoToState(GALE_STATE.HURT, -1f * (0.4f + 3.6f * gale_hurt_fract));
            velocity = attack_result.knock_back;
        }

        // Body hits switch to the injured tag, whose masks leave out enemies, until
        // `__RestoreTagFromInjury` finds the character clear of enemies.
        if (attack_result.atk_class == Hitbox.ATK_CLASS.BODY)
        {
            tag = GL.tag_player_injured;
            _restore_tag_from_injury = true;
            _injury_timer = 0;
            _restore_tag_counter = 0;
        }

        return false;
    }

    /// <summary>
    /// Casts 1 unit down from the feet. On the ground layer the ground object's z position shifts
    /// the sound id from 30, giving per-surface footsteps. Intensity 0 is quiet, 2 loud and
    /// anything else medium.
    /// </summary>
    public void _EventFootStep(int footstep_intensity)
    {
        Vector2 end_of_left_leg = new Vector2(_transform.position.x, _mover2.raycast_origins.bottom_right.y);
        RaycastHit2D hit = Physics2D.Raycast(end_of_left_leg, -Vector2.up, 1f, GL.mask_GROUND_LIFTABLE_OWP);
        if (!hit)
        {
            return;
        }
        int sfx_offset = 0;
        int layer = hit.collider.gameObject.layer;
        if (layer == GL.num_layer_GROUND)
        {
            sfx_offset = (int)hit.collider.transform.position.z;
        }
        float vol = 0.6f;
        if (footstep_intensity == 2)
        {
            vol = 0.9f;
        }

        if (footstep_intensity == 0)
        {
            vol = 0.35f;
        }
        PT2.sound_g.PlayGlobalCommonSfx(30 + sfx_offset, vol, GL.M_RandomPitch(1f, 0.15f), 0);
    }

    public void SA_Move(Vector3 displacement)
    {
        _mover2.Move(displacement);
    }

    /// <summary>
    /// Setting a vertical speed of 0 also clears momentum, the fall timer and the second state
    /// timer, so a script that stops the character leaves no leftover drift or landing impact.
    /// </summary>
    public void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy)
    {
        if (change_x)
        {
            velocity.x = vx;
        }
        if (change_y)
        {
            velocity.y = vy;
        }
        if (vy == 0f)
        {
            _wait_time_alt = 0f;
            momentum = Vector3.zero;
            _fall_time = 0f;
        }
    }

    public void SA_SubmitToDirectorControl(bool submitting)
    {
        if (submitting && StateFn == _STATE_MoveToSpeakWithNpc)
        {
            _GoToState(GALE_STATE.DEFAULT);
        }
    }

    public Transform SA_GetTransform()
    {
        return _transform;
    }

    //IGaleScript Implementation
    public GameObject GetGaleObject(GALE_OBJ_REQ gale_obj_request)
    {
        switch (gale_obj_request)
        {
            case GALE_OBJ_REQ.GAME_OBJ:
                return this.gameObject;
            case GALE_OBJ_REQ.HURTBOX_GAME_OBJ:
                return _hurtbox.gameObject;
            case GALE_OBJ_REQ.P1_JAVELIN_TOOL:
                // Advances before returning, so requests alternate between the two javelins,
                // starting with index 1.
                _my_javelin_index = (_my_javelin_index + 1) % _my_javelins.Length;
                return _my_javelins[_my_javelin_index].gameObject;
            default:
                return null;
        }
    }

    public Vector3 SA_GetSpeed()
    {
        return velocity;
    }

    public bool SA_Query(ScriptActionQuery query)
    {
        switch (query)
        {
            case ScriptActionQuery.IS_ON_GROUND:
                return _mover2.collision_info.below;
            default:
                break;
        }
        return false;
    }

    public void SA_SetFacing(FACING_BEHAVIOR facing)
    {
        if (facing == FACING_BEHAVIOR.FACE_RIGHT)
        {
            _transform.localScale = Vector3.one;
        }
        else
        {
            _transform.localScale = GL.flipped_x;
        }
    }

    /// <summary>
    /// Maps script animation names to animator integers and throws on an unknown name. A negative
    /// speed leaves the current animation speed unchanged, and "idle" also clears the fall timer.
    /// </summary>
    public void SA_Animate(string anim_string, float anim_speed)
    {
        int anim_id = 0;
        switch (anim_string)
        {
            case "idle":
                {
                    _fall_time = 0;
                    anim_id = 0;
                    break;
                }
                
            case "jump":
                {
                    anim_id = 2;
                    break;
                }
                
            case "run":
            case "walk":
                {
                    anim_id = 1;
                    break;
                }
                
            case "run_back":
                anim_id = 52;
                break;
            case "run_front":
                anim_id = 51;
                break;
            case "fall":
                {
                    anim_id = 3;
                    break;
                }
                
            case "map_walk_down":
                anim_id = 29;
                break;
            case "head_carress":
                anim_id = 54;
                break;
            case "presenting":
                anim_id = 62;
                break;
            default:
                throw new System.Exception("SA_Animate: anim_string requested of Gale did not exist! Culprit: " + anim_string);
        }

        if (anim_speed >= 0f)
        {
            _anim.speed = anim_speed;
        }

        _anim.SetInteger(anim_state, anim_id);
    }

    public Transform GetTransform()
    {
        return _transform;
    }

    public LiftableMover GetLiftableMover()
    {
        return _liftable_mover;
    }

    public bool QueryStatus(GALE_QUERY_STATUS query)
    {
        switch (query)
        {
            case GALE_QUERY_STATUS.ON_GROUND:
                return _mover2.collision_info.below;
            case GALE_QUERY_STATUS.IN_PAIN:
                return StateFn == _STATE_Hurt;
            case GALE_QUERY_STATUS.COMBO_DEVOURED:
                return StateFn == _STATE_ComboedDevoured;
            case GALE_QUERY_STATUS.IN_WATER:
                return _InWaterState();
            case GALE_QUERY_STATUS.STANDING_ON_OWP:
                // Asks `PerformLedgeDrop` in query mode whether a one-way platform is underfoot.
                return _mover2.PerformLedgeDrop(0.1f, true);
            case GALE_QUERY_STATUS.CAN_SHOW_INTERACT_SIGNS:
                return (StateFn == _STATE_Default && !_mover2.collision_info.standing_on_liftable);
            default:
                throw new System.Exception("Unimplemented Gale Query for GaleLogicOne!");
        }
    }

    public float QueryFloat(GALE_QUERY_FLOAT query)
    {
        switch (query)
        {
            // 23/16 = 1.4375, the standing platbox height of configuration 0.
            case GALE_QUERY_FLOAT.STANDING_HEIGHT: return (23f / 16f);
            case GALE_QUERY_FLOAT.VX:
                return velocity.x;
            case GALE_QUERY_FLOAT.VY: return velocity.y;
            default:
                throw new System.Exception("Unimplemented Gale Query for GaleLogicOne!");
        }
    }

    /// <summary>
    /// Writes one hair colour into pixel (1, 11) of the texture copy for configurations 0 to 3,
    /// throws for other values, uploads the change and switches the palette to index 1.
    /// </summary>
    public void ChangePalette(GALE_PALETTE_PART palette_part, int configuration)
    {
        int palette_y_index;
        switch (palette_part)
        {
            case GALE_PALETTE_PART.HAIR:
            {
                palette_y_index = 11;
                if (configuration == 0)
                {
                    _copy_texture.SetPixel(1, palette_y_index, GL.C_HexToColor("f49ac2"));
                }
                else if (configuration == 1)
                {
                    _copy_texture.SetPixel(1, palette_y_index, GL.C_HexToColor(GL.black_color));
                }
                else if (configuration == 2)
                {
                    _copy_texture.SetPixel(1, palette_y_index, GL.C_HexToColor("fff799"));
                }
                else if (configuration == 3)
                {
                    _copy_texture.SetPixel(1, palette_y_index, GL.C_HexToColor("00bff3"));
                }
                else
                {
                    throw new System.Exception("That Palette Operation is not supported!");
                }
                break;
            }
        }
        _copy_texture.Apply();
        _sprite_palette.SetPalette(_copy_texture, true);
        _sprite_palette.SetPaletteIndex(1);
    }

    /// <summary>
    /// Runs an item or tool action chosen on the item wheel and records which item is in use.
    /// `native_cnt` converts `time_to_perform` into physics steps: 1.5 s at a 0.02 s step gives 75.
    /// </summary>
    public void TIDAL_PerformAction(int item_tool_id, int data_index, string action, int tool_level, int item_graphic_index, float time_to_perform, string item_properties, string item_effects)
    {
        PT2.save_file.gales_using_item_ID = item_tool_id;
        PT2.save_file.gales_using_item_DI = data_index;

        _tool_level = tool_level;
        _curr_item_properties = item_properties;
        _curr_item_effects = item_effects;

        int native_cnt = Mathf.RoundToInt(time_to_perform / Time.fixedDeltaTime);

        switch (action)
        {
            case "CANCEL":
                break;
            case "EAT":
                // The item sprite is set before the 0.3 s cooldown check, so a request blocked by
                // the cooldown still changes the shown item.
                _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[item_graphic_index];
                if (Time.time - _last_item_consumed_time < 0.3f)
                {
                    return;
                }
                
                if (StateFn == _STATE_Default)
                {
                    _GoToState(GALE_STATE.EATING_STATE);
                }
                // Set after the transition because `_GoToState` zeroes `_misc_count`; it is also
                // set when already eating, which restarts the countdown.
                _misc_count = native_cnt;
                break;

            case "DRINK":
                _item_sprite.sprite = PT2.sprite_lib.all_item_sprites[item_graphic_index];
                if (Time.time - _last_item_consumed_time < 0.3f)
                {
                    return;
                }

                if (StateFn == _STATE_Default)
                {
                    _GoToState(GALE_STATE.DRINKING_STATE);
                }

                _misc_count = native_cnt;
                break;

            case "SLING_SHOT":
                if (StateFn == _STATE_Default)
                {
                    // Without stamina the slingshot skips aiming and only plays the 0.25 s firing
                    // pose.
                    if (!_EnoughStamina())
                    {
                        _GoToState(GALE_STATE.SLINGSHOT_JUST_FIRED);
                        return;
                    }
                    _GoToState(GALE_STATE.SLINGSHOT_AIMING);
                }
                break;
            case "SLING_LOCK":
                if (StateFn == _STATE_SlingshotAiming)
                {
                    // Toggles the aim lock between stopped and the normal sweep speed.
                    _sling_reticule_speed = (_sling_reticule_speed == 0 ? 1.8f : 0);
                    PT2.juicer.J_ScaleSineWobble(_aim_reticule1_sprite.transform, 0.25f, 0.25f, 2);
                    PT2.sound_g.PlayGlobalCommonSfx(2, 1f, 1f, 2);
                }
                break;

            case "BOMB":
                if (StateFn == _STATE_Default || StateFn == _STATE_Sprinting || StateFn == _STATE_InAir || StateFn == _STATE_Leap)
                {
                    if(!_EnoughStamina())
                    {
                        return;
                    }
                    
                    // A bomb needs a clear 0.562 x 0.55 space one unit above the head and costs
                    // 87.5. It spawns there and is carried at a distance of 1.0875, grounded or in
                    // the air.
                    Collider2D mine_check = GL.E_SightBox(new Vector3(_transform.position.x, _transform.position.y + 1f, 0), new Vector2(0.562f, 0.55f), DIRECTION.LEFT_N_RIGHT, GL.mask_GROUND_LIFTABLE_ENEMY);
                    if (mine_check == null)
                    {
                        _UseUpStamina(STAMINA_ATTACK_COST * 5f);
                        PT2.sound_g.PlayGlobalCommonSfx(109, 1f, 1f, 2);
                        GameObject spawned_bomb = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_GALE_BOMB, _transform.position + 1f * Vector3.up, DIRECTION.NONE);
                        _liftable_mover.SnapObject(spawned_bomb, _transform);
                        _liftable_mover._ideal_distance = 1.0875f;
                        _liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.CARRIED_BY_GALE);
                        if (StateFn == _STATE_Default || StateFn == _STATE_Sprinting)
                        {
                            _GoToState(GALE_STATE.CARRY_STATE_1);
                        }
                        else
                        {
                            _GoToState(GALE_STATE.IN_AIR_CARRY);
                        }
                    }
                    else
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(20, 1f, 1f, 2);
                    }
                }
                break;

            case "JAVELIN_THROW":
                if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting)
                {
                    _GoToState(GALE_STATE.JAVELIN_GET);
                }
                else if (StateFn == _STATE_Leap)
                {
                    _GoToState(GALE_STATE.JAVELIN_GET_LEAP);
                }
                break;

            case "JAVELIN_DETONATE":
                PT2.sound_g.PlayGlobalCommonSfx(106, 1f, 1f, 0);
                // Explodes the thrown javelin if it is still active, then detonates both reusable
                // javelin platforms.
                if (_my_javelin_projectile != null && _my_javelin_projectile.gameObject.activeInHierarchy)
                {
                    _my_javelin_projectile.SendOuterMessage(ProjectileLogic.PROJ_OUTER_MSG.P1_JAV_EXPLODE);
                    _my_javelin_projectile = null;
                }

                _my_javelins[0].DetonateJavelinOwp();
                _my_javelins[1].DetonateJavelinOwp();
                break;

            case "KOBOLD_BLAST_2":
                // While the gun is drawn, each request fires a bullet and restarts the hold timer.
                if (StateFn == _STATE_KoboldBulletDraw)
                {
                    _ShootKoboldGun(false);
                    _wait_time = 0;
                    return;
                }

                if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting)
                {
                    _GoToState(GALE_STATE.KOBOLD_BULLET_DRAW);
                }
                else if (StateFn == _STATE_Leap)
                {
                    _GoToState(GALE_STATE.KOBOLD_BULLET_DRAW_LEAP);
                }
                break;

            case "KOBOLD_BLAST_1":
                if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting)
                {
                    _GoToState(GALE_STATE.KOBOLD_MISSILE_DRAW);
                }
                else if (StateFn == _STATE_Leap)
                {
                    _GoToState(GALE_STATE.KOBOLD_MISSILE_DRAW_LEAP);
                }
                break;

            case "LAMP_CRANK":
                if (StateFn == _STATE_Default || StateFn == _STATE_InAir || StateFn == _STATE_Sprinting)
                {
                    if (!_lamp_parent_transform.gameObject.activeInHierarchy)
                    {
                        _EnableLampLight(true);
                    }
                    _GoToState(GALE_STATE.LAMP_CRANK);
                }
                else if (StateFn == _STATE_Leap)
                {
                    if (!_lamp_parent_transform.gameObject.activeInHierarchy)
                    {
                        _EnableLampLight(true);
                    }
                    _GoToState(GALE_STATE.LAMP_CRANK_LEAP);
                }
                break;

            case "LAMP_CANCEL":
                if (StateFn == _STATE_Default)
                {
                    _EnableLampLight(false);
                }
                else if (StateFn == _STATE_LampCranking)
                {
                    _GoToState(GALE_STATE.LAMP_PUTAWAY);
                }
                break;
        }
    }

    /// <summary>
    /// Plays the footstep for the surface under the platbox at the given volume and pitch.
    /// </summary>
    void _PerformFootstep(float volume, float pitch)
    {
        GL.E_PlayFootstepSfx(GL.M_FootstepFinder(_platbox.bounds, 3), volume, pitch, 0f, true, 0, false);
    }

    public void InformStringEvent(string message)
    {

    }

    //IAnimationEventCollector Implementation 1.0
    public void InformEvent(int event_id)
    {
        switch (event_id)
        {
            case 0:
                if (!_mover2.collision_info.below)
                {
                    if (_is_sprinting)
                    {
                        _GoToState(GALE_STATE.IN_AIR_LEAPING_STATE);
                    }
                    else
                    {
                        _GoToState(GALE_STATE.IN_AIR);
                    }
                }
                else
                {
                    _GoToState(GALE_STATE.DEFAULT);
                }
                break;
            case 1:
                _PerformFootstep(0.5f, GL.M_RandomPitch(1, 0.15f));
                break;
            case 2:
                _PerformFootstep(0.9f, GL.M_RandomPitch(1, 0.15f));
                break;
            case 3:
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.UP, "ffffff", false);
                if (_transform.localScale.x > 0)
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false);
                }
                else
                {
                    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false);
                }
                _PerformFootstep(1f, GL.M_RandomPitch(1.1f, .05f));
                break;

            case 4:
                if (_control.UP_DOWN_AXIS > 0)
                {
                    PT2.sound_g.PlayGlobalCommonSfx(110, 1, GL.M_RandomPitch(1.2f, 0.075f), 0);
                }
                else
                {
                    PT2.sound_g.PlayGlobalCommonSfx(110, 1, GL.M_RandomPitch(0.8f, 0.075f), 0);
                }
                break;
                
            case 5:
                PT2.sound_g.PlayGlobalCommonSfx(110, 1, GL.M_RandomPitch(.6f, 0.075f), 0);
                break;

            case 6:
                _anim.SetInteger(GL.anim, 50);
                break;
            case 7:
                _anim.SetInteger(GL.anim, 57);
                break;
            case 8:
                _liftable_mover.BreakConnection(new Vector2((base.transform.localScale.x > 0 ? 14f : -14f), 6f), true);
                break;
            case 100:
                // Each swing re-aims its knockback at 45 degrees when facing right or 135 when
                // facing left before activating for 0.1 s.
                if (_transform.localScale.x > 0f)
                {
                    _hitbox_front.attack_stats.knock_back_angle = 45;
                }
                else
                {
                    _hitbox_front.attack_stats.knock_back_angle = 135;
                }
                _hitbox_front.Activate(0.1f, 0);
                break;
            case 101:
                // Opens the chain window and fires any swing queued by an earlier press.
                _can_now_do_next_atk = true;
                if (_queued_up_next_atk_early)
                {
                    _DoSuccessiveAtk();
                }
                break;

            case 102:
                // At the end of a swing a queued press still chains; otherwise the character
                // returns to default.
                if (_queued_up_next_atk_early)
                {
                    _DoSuccessiveAtk();
                }
                else
                {
                    _GoToState(GALE_STATE.DEFAULT);
                }
                break;

            case 103:
                if (_transform.localScale.x > 0f)
                {
                    _hitbox_air.attack_stats.knock_back_angle = 45;
                }
                else
                {
                    _hitbox_air.attack_stats.knock_back_angle = 135;
                }
                PT2.sound_g.PlayGlobalCommonSfx(4, 1f, GL.M_RandomPitch(1.3f, .1f), 1);
                _hitbox_air.Activate(0.1f, 0);
                break;

            case 104:
                if (_is_sprinting)
                {
                    _GoToState(GALE_STATE.IN_AIR_LEAPING_STATE);
                }
                else
                {
                    _GoToState(GALE_STATE.IN_AIR);
                }
                break;

            case 105:
                if (_transform.localScale.x > 0f)
                {
                    _hitbox_charged.attack_stats.knock_back_angle = 45;
                }
                else
                {
                    _hitbox_charged.attack_stats.knock_back_angle = 135;
                }
                _hitbox_charged.Activate(0.1f, 0);
                break;


            case 150:
                _ShootKoboldGun(true);
                break;
            case 151:
                _ShootKoboldGun(false);
                break;
        }
    }

    /// <summary>
    /// Developer commands: switch materials, enter map mode, print the current state method, check
    /// sorting layer ids, set lift power, or use the narrow hitbox.
    /// </summary>
    public void DebugCommand(int debug_cmd)
    {
        switch (debug_cmd)
        {
            case 0:
                _sprite.material = PT2.light_eng.palette_swap_adaptive_group;
                break;
            case 1:
                _sprite.material = PT2.light_eng.palette_swap_always_bright;
                break;
            case 2:
                _GoToState(GALE_STATE.MAP_MODE);
                break;
            case 3:
                DebugTexter.Inform("Gale StateFn : " + StateFn.Method.Name, GL.green_color);
                break;

            // Sets each named sorting layer in turn, reports whether its id matches the stored
            // constant, and finally restores the game-object layer.
            case 4:
                _sprite.sortingLayerName = "fg_tiles";
                DebugTexter.Inform("Number checked for " + _sprite.sortingLayerName + " = " + (_sprite.sortingLayerID == GL.sort_layer_fg_tiles));
                
                _sprite.sortingLayerName = "bg_tiles";
                DebugTexter.Inform("Number checked for " + _sprite.sortingLayerName + " = " + (_sprite.sortingLayerID == GL.sort_layer_bg_tiles));

                _sprite.sortingLayerName = "game_objects";
                DebugTexter.Inform("Number checked for " + _sprite.sortingLayerName + " = " + (_sprite.sortingLayerID == GL.sort_layer_game_objects));

                _sprite.sortingLayerName = "back_parallax";
                DebugTexter.Inform("Number checked for " + _sprite.sortingLayerName + " = " + (_sprite.sortingLayerID == GL.sort_layer_back_parallax));

                _sprite.sortingLayerName = "fg_effects";
                DebugTexter.Inform("Number checked for " + _sprite.sortingLayerName + " = " + (_sprite.sortingLayerID == GL.sort_layer_fg_effects));

                _sprite.sortingLayerName = "front_parallax";
                DebugTexter.Inform("Number checked for " + _sprite.sortingLayerName + " = " + (_sprite.sortingLayerID == GL.sort_layer_front_parallax));

                _sprite.sortingLayerName = "ui_elements";
                DebugTexter.Inform("Number checked for " + _sprite.sortingLayerName + " = " + (_sprite.sortingLayerID == GL.sort_layer_ui_elements));

                _sprite.sortingLayerName = "text";
                DebugTexter.Inform("Number checked for " + _sprite.sortingLayerName + " = " + (_sprite.sortingLayerID == GL.sort_layer_text));

                _sprite.sortingLayerID = GL.sort_layer_game_objects;
                break;

            case 5:
                PT2.gale_interacter.stats.lift_power = 4f;
                break;
            case 6:
                PT2.gale_interacter.stats.lift_power = 7f;
                break;

            case 7:
                _SetHitboxConfiguration(4);
                break;
        }
    }

    /// <summary>
    /// All states `_GoToState` understands. Several values share a state method and are told apart
    /// through `_curr_state_enum`.
    /// </summary>
    enum GALE_STATE : int
    {
        BOUNCE_FREE_LIMITED,
        BOUNCE_REPELLED,
        LANDING_LAG,
        HURT,
        DEFAULT,
        IN_AIR,
        FREEZE_B4_BOUNCE_FREE,
        GO_TO_DUCK, 
        ROLLING,
        ON_LADDER,
        IN_AIR_CARRY,
        DUCK_STATE,
        THROWING,
        GRAB,
        LIFTING,
        TRANSITION_GRAB_TO_CARRY,
        CARRY_STATE_1,
        CARRY_STATE_2,
        IN_AIR_LEAPING_STATE,
        SET_LIFTABLE_DOWN_pt1,
        SET_LIFTABLE_DOWN_pt2,
        SPRINT_STATE,
        SKID_STATE,
        SLINGSHOT_AIMING,
        SLINGSHOT_JUST_FIRED,
        JAVELIN_GET,
        JAVELIN_THROW,
        JAVELIN_GET_LEAP,
        LAMP_CRANK,
        LAMP_CRANK_LEAP,
        LAMP_PUTAWAY,
        KOBOLD_MISSILE_DRAW,
        KOBOLD_MISSILE_DRAW_LEAP,
        KOBOLD_BULLET_DRAW,
        KOBOLD_BULLET_DRAW_LEAP,
        KOBOLD_BULLET_PUTAWAY,
        EATING_STATE,
        DRINKING_STATE,
        ATK_HOLD_CHARGE,
        ATK_ONE,
        ATK_TWO,
        ATK_CHARGED,
        ATK_FAIR,
        ATK_LEAP_FAIR,
        ATK_HEADBUTT,
        SLIP_ON_SLOPE,
        WATER_JUST_DIVED,
        WATER_FLOATING,
        REMOTE_CONTROLLED_NO_GRAV,
        EXIT_REMOTE_CONTROLS,
        MOVE_TO_SPEAK_WITH_NPC,
        REMOTE_CONTROLLED_FACING,
        COMBOED_EATENED,
        UNCOMBOED_SPATOUT,
        KNOCKED_OUT_ON_FLOOR,
        DYING,
        MAP_MODE,
    }

    /// <summary>
    /// Operations `_ItemSpriteOperations` applies to the held item sprite.
    /// </summary>
    enum ITEM_SPRITE_OP : int
    {
        TAKE_OUT_TO_CONSUME,
        DISAPPEAR_SHRINK,
        DISAPPEAR_FADE,
        DISPLAY_OVER_HEAD,
    }
}
