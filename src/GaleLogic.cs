/*
 * Runs the player character as a finite state machine driven by Unity's callbacks. Update reads
 * button presses once per frame and switches states through _GoToState. _GoToState resets the
 * per-state timers, sets the animator integer and stores the matching _STATE_ method in StateFn.
 * FixedUpdate calls StateFn each physics step, adds gravity and decaying momentum, and hands the
 * summed, clamped velocity to Mover2. Other scripts steer the character through SendGaleCommand,
 * InformGaleOfJumpRxn, ReceiveAttackResult and the SA_ methods, and animation events (_Event
 * methods) end attacks, open combo windows and spawn hitboxes or mines. Stamina and battery are
 * kept in PT2.gale_interacter.stats, spent here and refilled every physics step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unity refuses a second copy on the same GameObject; Awake writes this component into the single
/// static PT2.gale_script slot, so only one copy can be registered.
/// </summary>
[DisallowMultipleComponent]
public class GaleLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IScriptActionMoveable, IGaleScript
{
    /// <summary>
    /// Minimum stamina needed to start any stamina-gated action: _EnoughStamina refuses below it.
    /// _LoadStats starts the stat exactly at this value, so one action is possible at load. The
    /// same value also sets the length and width factor of the flashlight burst hitbox in
    /// _STATE_TurningLightOnOff.
    /// </summary>
    private const float STAMINA_ACTION_LIMIT = 25F;
    /// <summary>
    /// Cost of one ground swing. Aerial and leap attacks add STAMINA_JUMP_COST (22 in total), the
    /// ground stab takes 0.67 of it (10.05), and the aimed mine throw uses the same value as its
    /// launch speed.
    /// </summary>
    private const float STAMINA_ATTACK_COST = 15f;
    /// <summary>
    /// Base jump cost: a sprint jump takes 1.5 times it (10.5) and a swim jump twice it (14); a
    /// plain ground jump costs nothing.
    /// </summary>
    private const float STAMINA_JUMP_COST = 7f;

    /// <summary>
    /// Drain per physics step while sprinting; _STATE_Sprinting subtracts the same 20/40 = 0.5 as a
    /// literal, which at 40 steps a second is 20 stamina per second.
    /// </summary>
    private const float STAMINA_SPRINT_COST =  20f/40f; // 20 * (1/fixedUpdateRate)

    // Complete references
    private Transform _transform;
    /// <summary>
    /// Moves a grabbed or carried liftable; the state machine reads its enabled flag to know
    /// whether something is currently held.
    /// </summary>
    private LiftableMover _liftable_mover;
    /// <summary>
    /// Performs the collision-checked movement and exposes collision_info (below, above, slope
    /// angle, standing_on_liftable), which nearly every state reads to decide on landing or
    /// falling.
    /// </summary>
    public Mover2 _mover2;

    /// <summary>
    /// Input snapshot shared with the director; some methods here write its flags back
    /// (ATTACK_PRESSED, UP_PRESSED, SPRINT_HELD, JUMP_HELD) to consume a press or hold a button on
    /// the player's behalf.
    /// </summary>
    private ControlAdapter _control;
    /// <summary>
    /// The body's physics box. _SetHitboxConfiguration swaps its size, FixedUpdate retries growth
    /// that was blocked, and _interacter_box copies its size.
    /// </summary>
    private BoxCollider2D _platbox;
    private BoxCollider2D _interacter_box;
    /// <summary>
    /// Damage receiver; it is resized with the body box and switched off during remote control and
    /// knockouts.
    /// </summary>
    public Hurtbox _hurtbox;

    /// <summary>
    /// Immunity tags waiting to expire, in arrival order; each tag gets a 2 second delayed call
    /// that removes the oldest entry.
    /// </summary>
    private Queue<string> _immune_tags_queue;

    /// <summary>
    /// Attack hitboxes found by child name in Start. _LoadStats fills their attack_stats from
    /// DB.AT_map, and _EventActivateAttackHitbox picks one by number.
    /// </summary>
    private Hitbox _hitbox_front_1;
    private Hitbox _hitbox_front_2;
    private Hitbox _hitbox_front_3;
    private Hitbox _hitbox_air_1;
    private Hitbox _hitbox_air_2;
    private Hitbox _hitbox_up;
    private Hitbox _hitbox_down;

    /// <summary>
    /// Child that carries the sprite. While aiming, the left/right flip moves from the root onto
    /// this holder so reticule positions stay unmirrored.
    /// </summary>
    private Transform _graphic_holder;
    private Transform _sprite_transform;
    private SpriteRenderer _sprite;

    // sprite animation components
    private Animator _anim;
    /// <summary>
    /// Food or drink sprite, a child of the main sprite, shown and scaled while eating or drinking.
    /// </summary>
    private SpriteRenderer _item_sprite;

    // shader components
    private DPSpritePalette _sprite_palette;
    /// <summary>
    /// Palette texture set in the inspector; Start copies it into _copy_texture, and ChangePalette
    /// writes pixels only on that copy.
    /// </summary>
    public Texture2D original_texture;
    private Texture2D _copy_texture;
    
    /// <summary>
    /// Sprite-side script that Start gives a back reference to this component.
    /// </summary>
    private GaleSpriteScript _gale_sprite_script;

    private int _current_hitbox_config;

    /// <summary>
    /// Assigned only by _GoToState (and once in Start), so comparing StateFn with a _STATE_ method
    /// is how the code asks which state is active.
    /// </summary>
    private System.Action StateFn; // The current function to be executed at each update point

    /// <summary>
    /// Top horizontal speeds: 7.25 for walking and running, 10.875 (1.5 times) for sprinting.
    /// FixedUpdate also clamps the summed x velocity to plus or minus 10.875.
    /// </summary>
    private float max_vx_run = 7.25f;
    private float max_vx_sprint = 10.875f;
    /// <summary>
    /// Added to velocity.x each physics step while the stick is held; see _MovementVx for how stick
    /// strength scales the result.
    /// </summary>
    private float acceleration_x = 2f;
    private float jump_power = 13f;
    /// <summary>
    /// Shape of the jump arc; Start turns these two values into gale_gravity and jump_velocity.
    /// </summary>
    public float jump_height = 3.5f;
    public float time_to_jump_apex = 0.4f;

	/// <summary>
	/// Lowest allowed falling speed; FixedUpdate clamps velocity.y to it and also clamps the summed
	/// vertical speed to plus or minus 15.
	/// </summary>
	private float terminal_velocity_y = -15f;

    private int anim_state; // The Animator state integer that is being communicated to by the FSM
    /// <summary>
    /// Remembers whether the flashlight hold last used the airborne pose 90, so that on landing the
    /// state shows pose 92 instead of 89.
    /// </summary>
    private int _prev_anim_id;
    /// <summary>
    /// Enum of the state last entered. Several states share one StateFn (the four forward attacks,
    /// eating and drinking, the two stabs), so this field tells them apart.
    /// </summary>
    private GaleLogic.GALE_STATE _curr_state_enum;
    /// <summary>
    /// Seconds spent in the current state. FixedUpdate adds the step time, and _GoToState resets it
    /// to its new_wait_time argument, so a state that ends past 1 second is shortened by starting
    /// it above zero.
    /// </summary>
    private float _wait_time;
    /// <summary>
    /// Second timer that _GoToState clears. It serves as the slope-slip delay, the running total of
    /// repelled bounces and a one-shot latch while eating; some callers save and restore it around
    /// _GoToState.
    /// </summary>
    private float _wait_time_alt;
    /// <summary>
    /// Countdown in the eating state that spaces the chewing sounds 0.3 seconds apart.
    /// </summary>
    private float _misc_state_timer;
    /// <summary>
    /// Set when a landing became a tech roll; the roll then ends in a crouch with a wobble instead
    /// of roll recovery.
    /// </summary>
    private bool _teched_landing;
    /// <summary>
    /// Counter reused by states: the frames left to eat or drink, or the consecutive steps a roll
    /// or slide has pressed against a wall.
    /// </summary>
    private int _misc_count;
    /// <summary>
    /// Time since the last dust puff in the sprint, skid, roll and slide states; each state empties
    /// it at its own interval.
    /// </summary>
    private float _dust_timer;

    /// <summary>
    /// Half extents of the body box as it was in Start, before any reconfiguration.
    /// </summary>
    private float _gale_half_width;
    private float _gale_half_height;

    /// <summary>
    /// Moving ladder Gale is attached to, if the ladder has MovingLadderLogic; _GoToState detaches
    /// him whenever a state other than ON_LADDER is entered.
    /// </summary>
    private MovingLadderLogic my_ladder;

    /// <summary>
    /// Seconds of downward movement since last grounded or in water; drives landing lag, landing
    /// effects and the dive depth.
    /// </summary>
    private float _fall_time;

    private float time_to_lift;

    /// <summary>
    /// Time of the last ground dust puff; _GroundImpactDust allows one puff per 0.1 seconds.
    /// </summary>
    private float _prev_impact_dust_time;

    /// <summary>
    /// Vertical speed forced by a bounce. FixedUpdate applies it after gravity on the next step and
    /// sets it back to zero, so zero means no override.
    /// </summary>
    private float _override_gale_vy;
		
    /// <summary>
    /// Upward braking applied while sinking after a dive, set from _fall_time when the dive starts.
    /// </summary>
    private float _water_rise_rate;

    /// <summary>
    /// Pending body box. When growing is blocked, FixedUpdate retries each step until the platbox
    /// size equals _goal_hitbox_size.
    /// </summary>
    private bool _need_to_change_hitbox;
    private Vector2 _goal_hitbox_size;
    private Vector2 _goal_hitbox_offset;

    /// <summary>
    /// While _restore_tag_from_injury is set, __RestoreTagFromInjury counts time and enemy-free
    /// steps before the normal player tag comes back.
    /// </summary>
    private bool _restore_tag_from_injury;
    private int _restore_tag_counter;
    private float _injury_timer;

    /// <summary>
    /// Combo buffer: the animation event sets _can_now_do_next_atk, and a press before that point
    /// is stored in _queued_up_next_atk_early and played as soon as the window opens.
    /// </summary>
    private bool _can_now_do_next_atk;
    private bool _queued_up_next_atk_early;

    /// <summary>
    /// Length of the knockout in seconds, given by the KO_CUTSCENE_FLOOR_INVINCIBLE command.
    /// </summary>
    private float _KOed_time;
    /// <summary>
    /// Time of the last jump off a ladder; Update waits 0.15 seconds after it before a ladder can
    /// be grabbed again.
    /// </summary>
    private float _prev_ladder_jump_time;
    /// <summary>
    /// State to return to on RESET: default platforming or map walking.
    /// </summary>
    private GALE_MODE _gale_state_on_level_load;

    // Pistol shooting variables
    private SpriteRenderer _aim_reticule1_sprite;
    /// <summary>
    /// Reticule markers 1 to 3. The first sits at the aim point; the other two are placed at 0.5
    /// and 0.75 of the way from the bullet origin to it.
    /// </summary>
    private Transform _aim_reticule_trans1;
    private Transform _aim_reticule_trans2;
    private Transform _aim_reticule_trans3;
    /// <summary>
    /// Flashlight parts: LateUpdate moves the parent onto Gale, and the sprite and spotlight are
    /// rotated to _flashlight_angle.
    /// </summary>
    public Transform _flashlight_parent_transform;
    public Transform _flashlight_sprite_transform;
    public Transform _flashlight_spotlight_transform;
    public Light _flashlight_spotlight_light;

    /// <summary>
    /// Bounds of landing lag in seconds; _GetLandingLagAmt maps fall time or attack progress into
    /// 0.1 to 0.5.
    /// </summary>
    private float SHORTEST_LAG = 0.1f; 
    private float LONGEST_LAG = 0.5f;
    /// <summary>
    /// Distance from the bullet origin to the main reticule: set to 5 for the pistol and 3 for mine
    /// aiming when aiming starts.
    /// </summary>
    private float _reticule_distance = 5F;
    /// <summary>
    /// Fractions of the origin-to-reticule line where reticules 2 and 3 are placed.
    /// </summary>
    private float _recticule2_fract = 0.5f;
    private float _recticule3_fract = 0.75f;
    /// <summary>
    /// Aim angle in degrees, stored as the stick's atan2 angle plus 180, so 180 means aiming right,
    /// 270 up, 90 down and 0 or 360 left.
    /// </summary>
    private float _gun_angle = 180F;
    /// <summary>
    /// Target local position for reticule 1; the marker eases toward it with C_ElasticMoveTransform
    /// instead of jumping there.
    /// </summary>
    private Vector3 _true_reticule_pos = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Local offset from Gale's pivot where bullets and aimed mines spawn, a quarter unit up.
    /// </summary>
    private Vector3 _bullet_origin = new Vector3(0F, 0.25F, 0F);

    /// <summary>
    /// Flashlight direction in degrees, in the same plus-180 convention as _gun_angle; LateUpdate
    /// places the spotlight at radius 3.5 on it.
    /// </summary>
    private float _flashlight_angle = 180F;
    /// <summary>
    /// Angle at the last adjust click; another click plays once the angle has moved more than 12
    /// degrees from it.
    /// </summary>
    private float _old_flashlight_angle;

    // Stamina
    public float stamina_stun;

    // Water physics
    private float _ideal_submersion_lvl = 0.7f;
    /// <summary>
    /// Water levels reported by the TOUCH_WATER command: the fraction of the body under water and
    /// its complement. Floating pulls submersion toward _ideal_submersion_lvl, 0.7.
    /// </summary>
    private float _percent_submersed_in_water;
    private float _percent_above_water = 1f;


    /// <summary>
    /// Derived in Start from jump_height and time_to_jump_apex; both stay fixed afterwards.
    /// </summary>
    private float gale_gravity;
    private float jump_velocity;
    /// <summary>
    /// velocity is what the states steer. momentum is an extra push (sprint carry-over, swim dash,
    /// swim jump) that FixedUpdate adds on top and decays by 0.9 each step.
    /// </summary>
    private Vector3 velocity;
    private Vector3 momentum;

    /// <summary>
    /// Vertical speed from Mover2 kept while airborne, so the mine air-throw landing can tell how
    /// hard it hit.
    /// </summary>
    private float _vy_last_frame;

    /// <summary>
    /// Displacement returned by the last Mover2.Move call.
    /// </summary>
    private Vector3 old_effective_velocity;
    /// <summary>
    /// Used by __SharpSpikeCheck to notice an airborne body whose height stays exactly the same.
    /// </summary>
    private int same_y_in_air_frames;
    private float y_last_frame;

    // Movement Component helpers
    private float gale_atk_speed = 1f;
    /// <summary>
    /// Ladder climbing speed, and the base speed for map walking.
    /// </summary>
    private float _ladder_speed = 3f;


    // Grappling mechanics variables
    private Vector3 _grapple_point;
    private float _grapple_length;
    /// <summary>
    /// Deviation limit in degrees for the swing speed limiter in _STATE_SwingWithGrappleState.
    /// </summary>
    private float LMX = 60F;

    /// <summary>
    /// Gain for both the pull toward the anchor and the stick steering during a swing.
    /// </summary>
    public float GRAPPLE_X_FACTOR = 0.25F;
    public float GRAPPLE_Y_FACTOR = 0.75F;

    /// <summary>
    /// Horizontal speed cap while swinging.
    /// </summary>
    private float top_speed = 15F;
    private bool _grappling_on;

    // Dialog Moveable interest_pt helpers
    private float _position_x_to_speak_with_npc;

    // GaleHealth component owned variables
    private float _last_time_struck_1;
    private float _last_time_struck_2;
    private float _last_time_struck_3;
    private float _last_time_struck_4;

    /// <summary>
    /// State identifiers given to _GoToState. Several share one StateFn and are told apart with
    /// _curr_state_enum.
    /// </summary>
    private enum GALE_STATE
    {
        BUMPED_ROLL_RECOVERY,
        LANDING_LAG,
        BOUNCE_FREE_LIMITED,
        BOUNCE_REPELLED,
        ROLL_RECOVERY,
        HURT,
        DEFAULT,
        IN_AIR,
        GO_TO_DUCK,
        ROLLING,
        ON_LADDER,
        FREEZE_B4_BOUNCE_FREE,
        IN_AIR_CARRY,
        DUCK_STATE,
        UNCROUCH,
        THROWING,
        GRAB,
        LIFTING,
        TRANSITION_GRAB_TO_CARRY,
        CARRY_STATE_1,
        CARRY_STATE_2,
        IN_AIR_LEAPING,
        SET_LIFTABLE_DOWN_pt1,
        SET_LIFTABLE_DOWN_pt2,
        SPRINT_STATE,
        SKID_STATE,
        SLIDING,
        EATING_STATE,
        DRINK_STATE,
        TOOL_PISTOL_AIM,
        TOOL_PISTOL_JUST_SHOT,
        TOOL_MINE_AIMING,
        TOOL_MINE_JUST_THREW,
        TOOL_MINE_PLANT_ON_GROUND,
        TOOL_MINE_AIR_THROW,
        TOOL_FLASHLIGHT_ADJUST,
        IN_AIR_LEAPING_FROM_AIR,
        TOOL_FLASHLIGHT_TURNOFF,
        TOOL_FLASHLIGHT_TURNON,

        ATTACK_HOLD_CHARGE,
        ATTACK_ONE,
        ATTACK_TWO,
        ATTACK_THREE,
        ATTACK_FOUR,
        ATTACK_GROUND_STAB,
        FROM_GROUND_ATK_TO_CROUCH,
        ATTACK_FAIR,
        ATTACK_BAIR,
        ATTACK_UP_STAB,
        ATTACK_JOGGING_FORWARD,
        ATTACK_LEAPING_FAIR,
        ATTACK_LEAPING_BAIR,

        TOOL_GRAPPLE_AIM,
        TOOL_GRAPPLE_SWING,
        SLIP_ON_SLOPE,
        WATER_JUST_DIVED,
        WATER_FLOATING,
        BUSY_WAIT,
        REMOTE_CONTROLLED_NO_GRAV,
        EXIT_REMOTE_CONTROLS,
        MOVE_TO_SPEAK_WITH_NPC,
        REMOTE_CONTROLLED_FACING,

        COMBOED_EATENED,
        UNCOMBOED_SPATOUT,
        KNOCKED_OUT_ON_FLOOR,
        MAP_MODE

    }

    /// <summary>
    /// Tweens _ItemSpriteOperations can apply to the held item; DISPLAY_OVER_HEAD has no case there
    /// and does nothing.
    /// </summary>
    private enum ITEM_SPRITE_OP
    {
        TAKE_OUT_TO_CONSUME,
        DISAPPEAR,
        DISAPPEAR_QUICKLY,
        DISPLAY_OVER_HEAD
    }

    /*
    ------------------------------
        UNITY's update functions
    ------------------------------
    */

    void Awake()
	{
        // Awake runs before any Start, so the PT2 registration and data load below are in place
        // when Start and the other scripts' Start methods need them.
        Debug.Log("***** Initialized GALE *****");
        // Cached once; the rest of the class uses _transform.
        this._transform = this.transform;

        // Registers this component and the child interacter in the PT2 statics before
        // PT2.Initialize runs.
        PT2.IS_PHO_2 = true;
        PT2.gale_script = this;
        PT2.gale_interacter = this.GetComponentInChildren<GaleInteracter>();

        PT2.Initialize();

        // Runs in Awake, ahead of this component's Start, whose _LoadStats reads DB.AT_map.
        DB.LoadGameData(true);

        // Created before any hit can arrive, since ReceiveAttackResult enqueues into it.
        this._immune_tags_queue = new Queue<string>();
        
	}

    /// <summary>
    /// Start needs Awake's registrations, PT2.director and the child objects, and it sets up the
    /// physics constants, the child references, the stats and a palette texture copy.
    /// </summary>
    void Start()
	{
        // Constant-acceleration jump: gravity = -2h / t squared. With h = 3.5 and t = 0.4 that is
        // -7 / 0.16 = -43.75 units per second squared.
        this.gale_gravity = -(2f * this.jump_height) / Mathf.Pow(this.time_to_jump_apex, 2f);
        // Launch speed that reaches the apex in time t: 43.75 × 0.4 = 17.5 units per second.
        this.jump_velocity = Mathf.Abs( this.gale_gravity ) * this.time_to_jump_apex;

        // Starts in the default state directly, without the resets that _GoToState would do.
        this.StateFn = _STATE_Default;

        // Hash of the animator integer parameter every state writes its pose number to.
        this.anim_state = Animator.StringToHash( "anim_state" );

        this._mover2 = this.GetComponent<Mover2>();
        this._mover2.SetCollisionRule( Mover2.MOVER_COLLISION_RULE.TEAM_FRIENDLY );
        // The control adapter belongs to the director, so PT2.director must exist by now.
        this._control = PT2.director.control;
        this._platbox = this.GetComponent<BoxCollider2D>();
        this._liftable_mover = this.GetComponent<LiftableMover>();

        // Gives the flashlight its sprite and white color and a 75 degree spotlight cone; the
        // flashlight itself is switched off further down.
        SpriteRenderer spr = _flashlight_sprite_transform.GetComponent<SpriteRenderer>();
        spr.sprite = PT2.sprite_lib.gale_tool_frames[6];
        spr.color = Color.white;

        this._flashlight_spotlight_light.spotAngle = 75F;

		// Half extents of the body box as placed in the scene.
		this._gale_half_width = this._platbox.size.x / 2F;
		this._gale_half_height = this._platbox.size.y / 2F;

		// Finds children by exact name; a child with another name is not picked up and its field
		// stays null.
		foreach (Transform child in _transform) 
		{
			if (child.name == "Interacter")
				this._interacter_box = child.GetComponent<BoxCollider2D>();

			else if (child.name == "GraphicHolder")
			{
				this._graphic_holder = child;
				// The first SpriteRenderer under the holder is Gale's sprite; the interacter gets
				// the same reference.
				this._sprite = _graphic_holder.GetComponentInChildren<SpriteRenderer>();
                PT2.gale_interacter.gale_sprite = this._sprite;
				this._sprite_transform = _sprite.transform;
				this._sprite_palette = _sprite.GetComponent<DPSpritePalette>();
                this._anim = _graphic_holder.GetComponentInChildren<Animator>();
                this._gale_sprite_script = _graphic_holder.GetComponentInChildren<GaleSpriteScript>();
                this._gale_sprite_script.gale_logic = this;


				// The item sprite is searched one level below the main sprite, not under the
				// holder.
				foreach (Transform transform in _sprite.transform)
					if (transform.name == "ItemSprite")
						this._item_sprite = transform.GetComponent<SpriteRenderer>();

			}
            else if (child.name == "AimReticule1")
            {
                this._aim_reticule_trans1 = child;
                // Reticules start hidden; aiming shows them and leaving the aim hides them again.
                this._aim_reticule_trans1.gameObject.SetActive(false);
                this._aim_reticule1_sprite = this._aim_reticule_trans1.GetComponent<SpriteRenderer>();
            }
            else if (child.name == "AimReticule2")
            {
                this._aim_reticule_trans2 = child;
                this._aim_reticule_trans2.gameObject.SetActive(false);
            }
            else if (child.name == "AimReticule3")
            {
                this._aim_reticule_trans3 = child;
                this._aim_reticule_trans3.gameObject.SetActive(false);
            }
            else if (child.name == "Hitbox_front_1")
            {
                this._hitbox_front_1 = child.GetComponent<Hitbox>();

            }
            else if (child.name == "Hitbox_front_2")
            {
                this._hitbox_front_2 = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_front_3")
            {
                this._hitbox_front_3 = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_air_1")
            {
                this._hitbox_air_1 = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_air_2")
            {
                this._hitbox_air_2 = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_up")
            {
                this._hitbox_up = child.GetComponent<Hitbox>();
            }
            else if (child.name == "Hitbox_down")
            {
                this._hitbox_down = child.GetComponent<Hitbox>();
            }
		}

        // Puts Gale on the game objects sorting layer at order 50; EXIT_REMOTE_CONTROLS restores
        // the same pair.
        Renderer spr_rend = this._sprite.GetComponent<Renderer>();

        spr_rend.sortingLayerID = GL.sort_layer_game_objects;
        spr_rend.sortingOrder = 50;


        // Starts with the light off, which also puts the adaptive material on the sprite and plays
        // the switch sound.
        this._EnableFlashlight(false);

        // Must come after the child loop, because it fills the attack_stats of the hitboxes found
        // there.
        this._LoadStats();

        // Copy of the palette with the same size and format and no mipmaps. Point filtering stops
        // neighbouring palette texels from blending, and ChangePalette edits this copy.
        this._copy_texture = new Texture2D
        (
            this.original_texture.width,
            this.original_texture.height,
            this.original_texture.format,
            false
        );
        
        this._copy_texture.filterMode = FilterMode.Point;
        this._copy_texture.SetPixels32( this.original_texture.GetPixels32() );
        this._copy_texture.Apply();

        // just for testing
        PT2.save_file.AddItemToolOrStatusIdToInventory(30, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(31, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(32, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(33, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(45, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(46, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(45, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(65, 1, true);
        PT2.save_file.AddItemToolOrStatusIdToInventory(47, 1, true);

        // Recounts used inventory slots after the additions above.
        PT2.save_file._CountSlotsUsed();
        
	}

    /// <summary>
    /// Sets starting stats and HUDs. With 5 tanks the maximum battery is 500 while supply starts at
    /// 200; max stamina is 100 but stamina starts at 25, just enough for one action.
    /// </summary>
    private void _LoadStats()
    {

        // * HP STAT
        PT2.gale_interacter.stats.hp = 100;
        PT2.gale_interacter.stats.max_hp = 100;

        // * BATTERY HUD

        int num_tanks = 5;


        PT2.gale_interacter.stats.max_battery_supply = num_tanks * 100F;
        PT2.gale_interacter.stats.battery_supply = 200;

        PT2.hud_battery.J_InitializeBatteryHud(num_tanks, PT2.gale_interacter.stats.battery_supply);

        // * STAMINA HUD

        PT2.gale_interacter.stats.max_stamina = 100F;

        // Starting at the limit means the first action is allowed, after which regeneration must
        // refill stamina before the next.
        PT2.gale_interacter.stats.stamina = STAMINA_ACTION_LIMIT;


        PT2.hud_stamina.J_InitializeStaminaHud(
            PT2.gale_interacter.stats.max_stamina);

        // * LIFT POWER
        PT2.gale_interacter.stats.lift_power = 4F;

        // * ATTACK POWER
        PT2.gale_interacter.stats.atk_power = 10;
        // Damage stats kept on the shared stats object; the hitboxes below take their own stats
        // from the database.
        PT2.gale_interacter.stats.stun_gun_atk_power = 7;


        // These attack stats are loaded from the database
        this._hitbox_front_1.attack_stats = DB.AT_map["gale_atk_1"];
        this._hitbox_front_2.attack_stats = DB.AT_map["gale_atk_2"];
        this._hitbox_front_3.attack_stats = DB.AT_map["gale_atk_3"];
        this._hitbox_air_1.attack_stats = DB.AT_map["gale_fair"];
        this._hitbox_air_2.attack_stats = DB.AT_map["gale_bair"];
        this._hitbox_up.attack_stats = DB.AT_map["gale_up_atk"];
        this._hitbox_down.attack_stats = DB.AT_map["gale_down_atk"];


    }

    /// <summary>
    /// Subtracts with no floor, so stamina can sink below zero during long drains such as sprint
    /// coasting or deep water.
    /// </summary>
    private void _UseUpStamina(float amount)
    {
        PT2.gale_interacter.stats.stamina -= amount;
        // Each spend restarts a 1 second pause during which FixedUpdate does not regenerate
        // stamina.
        this.stamina_stun = 1F;
    }

    /// <summary>
    /// Returns false below 25 and gives feedback: the HUD bar flashes and the sprite tints toward
    /// grey for half a second. Example: stamina 24.5 fails, 25 passes.
    /// </summary>
    private bool _EnoughStamina()
    {
        if (PT2.gale_interacter.stats.stamina < STAMINA_ACTION_LIMIT)
        {
            PT2.hud_stamina.J_FlashStaminaBar();
            PT2.juicer.J_ColorLerp(
                this._sprite,
                true,
                Color.white,
                GL.C_HexToColor("b7b6b6"),
                0.5F,
                0F,
                LeanTweenType.linear,
                null,
                true,
                2F
            );

            return false;
        }

        return true;
    }

    /// <summary>
    /// Raises ceilings only: stamina by 20 up to 300 (290 becomes 310 and is clamped to 300),
    /// battery by one 100-unit tank up to 12 tanks, 1200. A health upgrade changes nothing here.
    /// </summary>
    public void ApplyGaleUpgrade(GaleInteracter.STAT_UPGRADE upgrade_type)
    {
        switch(upgrade_type)
        {
            case GaleInteracter.STAT_UPGRADE.HEALTH_UPGRADE:
                break;
            case GaleInteracter.STAT_UPGRADE.STAMINA_UPGRADE:
                PT2.gale_interacter.stats.max_stamina += 20F;

                if (PT2.gale_interacter.stats.max_stamina >= 300F)
                {
                    PT2.gale_interacter.stats.max_stamina = 300F;
                }

                PT2.hud_stamina.J_UpgradeFX();
                break;
            case GaleInteracter.STAT_UPGRADE.BATTERY_UPGRADE:
                PT2.gale_interacter.stats.max_battery_supply += 100F;

                if (PT2.gale_interacter.stats.max_battery_supply >= 12 * 100F)
                {
                    PT2.gale_interacter.stats.max_battery_supply = 12 * 100F;
                }

                PT2.hud_battery.J_ApplyBatteryUpgradeToHud();

                break;
        }
    }

    /*
    -------------------------------
        GALE's finite state machine
    -------------------------------
    */



    /*
    --------------------
        state machine
    --------------------
    */

    private void _GoToState(GaleLogic.GALE_STATE new_state, float new_wait_time = 0F)
    {

        // Every transition starts the new state's clock at new_wait_time and clears the shared
        // timers and combo buffer; callers that need _wait_time_alt must save it before this call
        // and restore it after.
        this._wait_time = new_wait_time;
        this._wait_time_alt = 0F;
        this._misc_state_timer = 0F;
        this._teched_landing = false;
        this._dust_timer = 0F;
        this._queued_up_next_atk_early = false;
        this._can_now_do_next_atk = false;

        // Ladder and map idling switch the animator off; turning it back on lets the new state's
        // pose play.
        if (!this._anim.enabled)
        {
            this._anim.enabled = true;
        }

        // release object if climbing moving ladder
        if (new_state != GaleLogic.GALE_STATE.ON_LADDER && this.my_ladder != null)
        {
            // Entering any state other than ON_LADDER tells a moving ladder to stop carrying Gale.
            this.my_ladder.DetachFromLadder( this.transform );
        }

        // Any state outside the grab, lift, carry and throw family drops the held liftable with
        // zero velocity. LANDING_LAG and FREEZE_B4_BOUNCE_FREE are listed too because they also
        // occur while carrying.
        if
        (
            this._liftable_mover.enabled &&
            new_state != GaleLogic.GALE_STATE.IN_AIR_CARRY &&
            new_state != GaleLogic.GALE_STATE.THROWING &&
            new_state != GaleLogic.GALE_STATE.GRAB &&
            new_state != GaleLogic.GALE_STATE.LIFTING &&
            new_state != GaleLogic.GALE_STATE.TRANSITION_GRAB_TO_CARRY &&
            new_state != GaleLogic.GALE_STATE.CARRY_STATE_1 &&
            new_state != GaleLogic.GALE_STATE.CARRY_STATE_2 &&
            new_state != GaleLogic.GALE_STATE.SET_LIFTABLE_DOWN_pt1 &&
            new_state != GaleLogic.GALE_STATE.SET_LIFTABLE_DOWN_pt2 &&
            new_state != GaleLogic.GALE_STATE.FREEZE_B4_BOUNCE_FREE &&
            new_state != GaleLogic.GALE_STATE.LANDING_LAG
        )
        {
            this._liftable_mover.BreakConnection( default( Vector2 ), false );
        }

        // Restore animation playback to normal speed
        if (this._anim.speed!=1F)
        {
            // Several states change animator speed; each new state starts at normal speed unless
            // it sets its own below.
            this._anim.speed = 1F;
        }

        // The aiming states moved the facing flip from the root onto the graphic holder.
        if
        (
            this.StateFn == this._STATE_Pistol1 ||
            this.StateFn == this._STATE_Pistol2 ||
            this.StateFn == this._STATE_AimingThrow
        )
        {
            // Going from pistol aiming to the shot state keeps the flip and reticules, since the
            // shot state keeps showing the aim pose; every other exit from the three aiming states
            // restores the flip and hides the reticules.
            bool intention_to_shoot = ( this.StateFn == this._STATE_Pistol1  &&  new_state == GaleLogic.GALE_STATE.TOOL_PISTOL_JUST_SHOT );

            if (!intention_to_shoot)
            {
                // flip back the graphic_holder to default position (to fix changing states)

                this._transform.localScale = this._graphic_holder.transform.localScale;
                this._graphic_holder.transform.localScale = Vector3.one;

                this._aim_reticule_trans1.gameObject.SetActive(false);
                this._aim_reticule_trans2.gameObject.SetActive(false);
                this._aim_reticule_trans3.gameObject.SetActive(false);
            }
        }

        // Leaving default hides the interaction prompts; the DEFAULT case below rescans for them.
        if (new_state != GaleLogic.GALE_STATE.DEFAULT)
        {
            PT2.gale_interacter.NoInteractionsCurrently();
        }

        switch(new_state)
        {
            
            /*
            -------------------------
                BUMPED_ROLL_RECOVERY
            -------------------------
            */

            case GaleLogic.GALE_STATE.BUMPED_ROLL_RECOVERY:

                // Dust puffs go behind the direction faced, one sideways at the feet and one
                // upward a little behind.
                if (this._transform.localScale.x > 0F)
                {
                    this._EmitDustOrWaterParticle(
                        ParticleGenerator.C_PART.CLOUD,
                        new Vector3(this._transform.position.x, this._transform.position.y - 0.75F, 0F),
                        -1,
                        0.7F * Vector2.one,
                        DIRECTION.LEFT,
                        -1,
                        0F
                    );

                    this._EmitDustOrWaterParticle(
                        ParticleGenerator.C_PART.CLOUD,
                        new Vector3(this._transform.position.x + 0.3F, this._transform.position.y - 0.5F, 0F),
                        -1,
                        0.7F * Vector2.one,
                        DIRECTION.UP,
                        water_splash_intensity: 0
                    );
                }
                else
                {
                    this._EmitDustOrWaterParticle(
                        ParticleGenerator.C_PART.CLOUD,
                        new Vector3(this._transform.position.x, this._transform.position.y - 0.75F, 0F),
                        -1,
                        0.7F * Vector2.one,
                        DIRECTION.RIGHT,
                        -1,
                        0F
                    );

                    this._EmitDustOrWaterParticle(
                        ParticleGenerator.C_PART.CLOUD,
                        new Vector3(this._transform.position.x - 0.3F, this._transform.position.y - 0.5F, 0F),
                        -1,
                        0.7F * Vector2.one,
                        DIRECTION.UP,
                        water_splash_intensity: 0
                    );
                }

                // The bump uses the damage sound and a short camera shake even though no damage is
                // dealt.
                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_TAKE_DAMAGE_SFX,
                    1F, 1F, 2
                );
                PT2.camera_control.ActionShake(0.25F, 0.03125F, 2, 0);

                // Recovery uses the same pose and state function as ROLL_RECOVERY; only the timer
                // and effects differ.
                this._anim.SetInteger(anim_state, 16);
                this.StateFn = this._STATE_RollRecovery;
                // Set after the reset at the top: _STATE_RollRecovery ends past 1 second, so
                // starting at 0.65 leaves 0.35 seconds of recovery.
                this._wait_time = 0.65F;
                break;

            /*
            --------------
                LANDING
            --------------
            */
            case GaleLogic.GALE_STATE.LANDING_LAG:
                // _GroundImpactDust throttles itself, so this call and the one in
                // _CheckForFallImpact on the same landing still give one puff.
                this._GroundImpactDust();

                // A sprint press within the last 5 input frames turns the landing into a tech
                // roll. The nested call sets ROLLING with 0.5 seconds left of its 1 second, and
                // the return skips the _curr_state_enum assignment at the end, which stays
                // ROLLING.
                if( this._control.num_frames_since_last_SPRINT_PRESSED < 5)
                {
                    this._GoToState(GaleLogic.GALE_STATE.ROLLING, 0.5F);
                    // Starting the dust timer at -0.15 delays the first roll puff to 0.24 seconds,
                    // since rolling puffs once the timer passes 0.09.
                    this._dust_timer = -0.15F;
                    this._teched_landing = true;

                    return;
                }
                // A landing while carrying keeps the carry pose and adds a squash wobble.
                if (this._liftable_mover.enabled)
                {

                    this._anim.SetInteger(anim_state, 8);

                    PT2.juicer.J_ScaleSineWobble(
                        this._sprite_transform,
                        0.25F,
                        0.15F,
                        2,
                        LeanTweenType.linear
                    );

                }
                else
                {
                    this._anim.SetInteger(anim_state, 19);
                }

                // _STATE_LandingLag ends once _wait_time passes 1, so the caller's new_wait_time
                // of 1 minus the lag sets the lag length.
                this.StateFn = this._STATE_LandingLag;
                break;

            /*
            -----------------------
                BOUNCE_FREE_LIMITED
            -----------------------
            */

            case GaleLogic.GALE_STATE.BOUNCE_FREE_LIMITED:
                this._anim.SetInteger(anim_state, 3);
                // Runs the normal air logic with jump held, so the bounce height is not cut.
                this.StateFn = this._STATE_BounceFreeLimited;

                break;

            /*
            --------------
                BOUNCE_REPELLED
            --------------
            */

            case GaleLogic.GALE_STATE.BOUNCE_REPELLED:
                this._anim.SetInteger(anim_state, 3);

                // The repelled bounce wobbles the sprite's rotation as feedback.
                PT2.juicer.J_RotateSineWobble(

                    this._sprite_transform,

                    0.7F,
                    8F,
                    2,
                    false,
                    LeanTweenType.linear

                );

                this.StateFn = this._STATE_BounceRepelled;
                break;

            /*
            -----------------
                ROLL RECOVERY
            -----------------
            */
            case GaleLogic.GALE_STATE.ROLL_RECOVERY:
                this._anim.SetInteger(anim_state, 16);
                this.StateFn = this._STATE_RollRecovery;

                break;

            case GaleLogic.GALE_STATE.HURT:
                // _STATE_Hurt ends after 1 second of state time; ReceiveAttackResult may raise the
                // start to 0.5 afterwards.
                this._anim.SetInteger(anim_state, 36);
                this.StateFn = this._STATE_Hurt;

                break;

            /*
            -----------
                default
            -----------
            */
            case GaleLogic.GALE_STATE.DEFAULT:
                // Back to the standing body box (configuration 0).
                this._SetHitboxConfiguration(0);
                this.StateFn = this._STATE_Default;

                // Default is the only state that shows interaction prompts, so it scans for them
                // on entry.
                PT2.gale_interacter.ScanForInteractSigns(null);
                break;

            case GaleLogic.GALE_STATE.IN_AIR:
                // Rising with jump still pressed picks the jump pose, otherwise the fall pose;
                // _STATE_InAir switches to the fall pose once speed turns downward.
                if(this.velocity.y > 0F && this._control.JUMP_PRESSED )
                {
                    this._anim.SetInteger(anim_state, 2);
                }
                else
                {
                    this._anim.SetInteger(anim_state, 3);
                }

                this.StateFn = this._STATE_InAir;

                break;

            case GaleLogic.GALE_STATE.GO_TO_DUCK:
                // Crouch body box: same width, height 1, bottom edge unchanged.
                this._SetHitboxConfiguration(1);
                this._anim.SetInteger(anim_state, 4);

                this.StateFn = this._STATE_Ducking;

                break;

            case GaleLogic.GALE_STATE.ROLLING:
                // Roll and slide share the low body box (configuration 2).
                this._SetHitboxConfiguration(2);
                this._anim.SetInteger(anim_state, 5);
                // Roll speed is the run speed in the facing direction times 1.3, 7.25 × 1.3 =
                // 9.425. The check is localScale.x == -1, so any other scale counts as facing
                // right.
                this.velocity.x = this._transform.localScale.x == -1F ? -max_vx_run : max_vx_run;

                // The splash is only wanted in water; on dry ground _EmitDustOrWaterParticle would
                // have drawn a dust cloud.
                if (this._percent_submersed_in_water > 0F)
                {
                    this._EmitDustOrWaterParticle(
                        ParticleGenerator.C_PART.CLOUD, 
                        new Vector3(this._transform.position.x, this._transform.position.y-1f, 0f),
                        0, Vector2.zero,
                        (this._transform.localScale.x > 0 ? DIRECTION.LEFT : DIRECTION.RIGHT),
                        water_splash_intensity: 4
                    );
                }

                this.velocity.x *= 1.3F;

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.CLOUDBANKS_1,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                // The roll's length comes from new_wait_time: 0 gives a full 1 second roll, 0.55
                // from a crouch gives 0.45 seconds.
                this.StateFn = this._STATE_Rolling;

                break;

            case GaleLogic.GALE_STATE.ON_LADDER:
                this._anim.SetInteger( anim_state, 6 );
                // Ladder movement is fully driven by _STATE_ClimbingLadder, so both pushes are
                // cleared; FixedUpdate adds no gravity there.
                this.velocity = this.momentum = Vector3.zero;
                this.StateFn = this._STATE_ClimbingLadder;
                break;

            case GaleLogic.GALE_STATE.FREEZE_B4_BOUNCE_FREE:
                // The freeze state also zeroes both every step until it launches the bounce.
                this.velocity = this.momentum = Vector3.zero;
                this.StateFn = this._STATE_FreezeB4BounceFree;
                break;


            case GaleLogic.GALE_STATE.IN_AIR_CARRY:

                // Same pose choice as IN_AIR, with the carrying poses.
                if(this.velocity.y > 0F && this._control.JUMP_PRESSED)
                {
                    this._anim.SetInteger(anim_state, 10);
                }
                else
                {
                    this._anim.SetInteger(anim_state, 11);
                }
                
                this.StateFn = this._STATE_InAirCarry;
                break;

            case GaleLogic.GALE_STATE.DUCK_STATE:
                // DUCK_STATE uses the crouch box but a different entry pose than GO_TO_DUCK; both
                // run _STATE_Ducking.
                this._SetHitboxConfiguration(1);
                this._anim.SetInteger(anim_state, 16);
                this.StateFn = this._STATE_Ducking;
                break;

            case GaleLogic.GALE_STATE.UNCROUCH:
                this._SetHitboxConfiguration(1);
                this._anim.SetInteger(anim_state, 17);
                this.StateFn = this._STATE_UnCrouching;

                break;

            case GaleLogic.GALE_STATE.THROWING:

                DebugTexter.Inform("ENTERED THROW STATE! " + this._anim.speed, "ffffff", false);
                this._anim.SetInteger(anim_state, 20);
                this.StateFn = this._STATE_Throwing;
                break;

            case GaleLogic.GALE_STATE.GRAB:

                // A quick squash as the item is grabbed.
                PT2.juicer.J_ScaleSineWobbleAdvanced(

                    this._sprite.transform, Vector3.one,

                    0.25F,
                    0.15F,
                    1,
                    0,
                    true,

                    LeanTweenType.linear
                );

                this._anim.SetInteger(anim_state, 12);
                // Reset on each grab.
                this.time_to_lift = 0F;
                this.StateFn = this._STATE_Grab;
                break;

            case GaleLogic.GALE_STATE.LIFTING:

                this._anim.SetInteger(anim_state, 80);
                // LIFTING, the grab-to-carry transition and both set-down parts run the same
                // waiting state; the LiftableMover moves the item and reports progress through
                // SendGaleCommand.
                this._liftable_mover.SetBehavior( LiftableMover.MOVE_BEHAVIOR.RISE_ABOVE_GALE );
                this.StateFn = this._STATE_MovingLiftable;
                break;

            case GaleLogic.GALE_STATE.TRANSITION_GRAB_TO_CARRY:

                this._anim.SetInteger(anim_state, 82);
                this._liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.GET_OVER_GALE_HEAD);
                this.StateFn = this._STATE_MovingLiftable;
                break;

            case GaleLogic.GALE_STATE.CARRY_STATE_1:
                this._anim.SetInteger(anim_state, 8);
                // Only CARRY_STATE_1 tells the mover to switch to carried behavior; CARRY_STATE_2,
                // entered after an airborne carry lands, keeps the current behavior.
                this._liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.CARRIED_BY_GALE);
                this.StateFn = this._STATE_Carrying;

                break;

            case GaleLogic.GALE_STATE.CARRY_STATE_2:
                this._anim.SetInteger(anim_state, 8);
                this.StateFn = this._STATE_Carrying;

                break;

            case GaleLogic.GALE_STATE.IN_AIR_LEAPING:
                // A leap starts at full sprint speed in the facing direction, plus or minus
                // 10.875, and _STATE_Leap does not steer it.
                this.velocity.x = this._transform.localScale.x > 0F ? this.max_vx_sprint : -this.max_vx_sprint;
                this._anim.SetInteger(anim_state, 2);
                // Resets the height tracker that __SharpSpikeCheck compares against.
                this.y_last_frame = 0F;
                this.StateFn = this._STATE_Leap;

                break;

            case GaleLogic.GALE_STATE.IN_AIR_LEAPING_FROM_AIR:
                // A leap from the air keeps the current speed instead of setting it.
                this._anim.SetInteger(anim_state, 2);
                this.StateFn = this._STATE_Leap;

                break;

            case GaleLogic.GALE_STATE.SET_LIFTABLE_DOWN_pt1:
                this._anim.SetInteger(anim_state, 84);
                this._liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.GET_AWAY_FROM_GALE);
                this.StateFn = this._STATE_MovingLiftable;
                break;

            case GaleLogic.GALE_STATE.SET_LIFTABLE_DOWN_pt2:
                this._anim.SetInteger(anim_state, 83);
                this._liftable_mover.SetBehavior(LiftableMover.MOVE_BEHAVIOR.DROPPED_BY_GALE);
                this.StateFn = this._STATE_MovingLiftable;
                break;

            /*
            --------------------
                running states
            --------------------
            */

            case GaleLogic.GALE_STATE.SPRINT_STATE:

                // Sprint starts with a dust cloud behind, or a level-4 splash in water.
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x, this._transform.position.y-1f, 0f),
                    0,
                    Vector2.zero,
                    this._transform.localScale.x > 0 ? DIRECTION.LEFT : DIRECTION.RIGHT,
                    water_splash_intensity: 4
                );

                // Sprint starts at full sprint speed instead of accelerating from the walk.
                this.velocity.x = this._transform.localScale.x > 0F
                    ? this.max_vx_sprint : -this.max_vx_sprint;

                this._anim.SetInteger(anim_state, 18);
                this.StateFn = this._STATE_Sprinting;

                break;

            case GaleLogic.GALE_STATE.SKID_STATE:

                // In water the skid throws a splash 0.8 ahead in the facing direction and plays a
                // wading sound.
                if (this._percent_submersed_in_water > 0F)
                {
                    this._EmitDustOrWaterParticle(
                        ParticleGenerator.C_PART.CLOUD, 
                        new Vector3(this._transform.position.x, this._transform.position.y-1f, 0f),
                        0,
                        Vector2.zero,
                        (this._transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT),
                        water_splash_intensity: 4,
                        water_offset_x: (this._transform.localScale.x > 0 ? 0.8F : -0.8F)
                    );

                    PT2.sound_g.PlayCommonSfx(
                        (int)COMMON_SFX.GALE_WADING_WATER_SFX,
                        this._transform.position,
                        1F, 0.4F,
                        GL.M_RandomPitch(1F, 0.1F),
                        0F
                    );
                }

                // The cancel sound plays whether or not Gale is in water.
                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.SPRINT_CANCEL_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                this._anim.SetInteger(anim_state, 96);
                this.StateFn = this._STATE_Skidding;

                break;

            case GaleLogic.GALE_STATE.SLIDING:
                // The slide starts with a cloud or splash behind.
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD, 
                    new Vector3(this._transform.position.x, this._transform.position.y-1f, 0f),
                    0,
                    Vector2.zero,
                    (this._transform.localScale.x > 0 ? DIRECTION.LEFT : DIRECTION.RIGHT),
                    water_splash_intensity: 4
                );

                // Slides use the low body box, like the roll.
                this._SetHitboxConfiguration(2);
                this._anim.SetInteger(anim_state, 97);

                // Slide speed is 7.25 × 1.4 = 10.15 in the facing direction.
                this.velocity.x = this._transform.localScale.x == -1F ? -this.max_vx_run : this.max_vx_run;
                this.velocity.x *= 1.4F;
                // The injured tag makes body-box growth ignore enemy layers;
                // __RestoreTagFromInjury puts the normal tag back once the slide no longer
                // overlaps enemies.
                base.tag = GL.tag_player_injured;
                this._restore_tag_from_injury = true;
                this._injury_timer = 0F;
                this._restore_tag_counter = 0;

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.SLIDE_MODE_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                this.StateFn = this._STATE_Sliding;
                break;

            /*
            ---------------------------
                eating / drinking state
            ---------------------------
            */

            case GaleLogic.GALE_STATE.EATING_STATE:
            // Eating and drinking share one state function, which tells food from drink with
            // _curr_state_enum.
            case GaleLogic.GALE_STATE.DRINK_STATE:
                this._anim.SetInteger(anim_state, 32);
                // Brings the item sprite in at full color and scale.
                this._ItemSpriteOperations( GaleLogic.ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME );

                this.StateFn = this._STATE_EatOrDrink;
                break;

            /*
            ---------------------------
                gun action!
            ---------------------------
            */
            case GaleLogic.GALE_STATE.TOOL_PISTOL_AIM:
                // Pistol reticule distance; TOOL_MINE_AIMING sets it to 3.
                this._reticule_distance = 5f;

                // With the stick idle the aim starts straight ahead: facing right gives angle 180
                // and reticule (5, 0.25), facing left angle 0 and (-5, 0.25). A tilted stick keeps
                // the previous aim for _STATE_Pistol1 to update.
                if (this._control.IsControlStickDeadZone(0.2F, true, false))
                {
                    // gale is facing right
                    if (this._transform.localScale.x > 0F)
                    {
                        this._gun_angle = 180F;
                        this._aim_reticule_trans1.localPosition =
                            this._true_reticule_pos = new Vector3(this._reticule_distance, this._bullet_origin.y, 0F);
                    }
                    else
                    {
                        this._gun_angle = 0F;
                        this._aim_reticule_trans1.localPosition =
                            this._true_reticule_pos = new Vector3(-this._reticule_distance, this._bullet_origin.y, 0F);
                    }

                    // Reticules 2 and 3 sit at half and three quarters of the way: with dx = 5 and
                    // dy = 0 they land at x = 2.5 and 3.75.
                    float dx = this._true_reticule_pos.x - this._bullet_origin.x;
                    float dy = this._true_reticule_pos.y - this._bullet_origin.y;

                    this._aim_reticule_trans2.localPosition =
                        new Vector3(this._bullet_origin.x + (dx * this._recticule2_fract), this._bullet_origin.y + (dy * this._recticule2_fract), 0F);

                    this._aim_reticule_trans3.localPosition =
                        new Vector3(this._bullet_origin.x + (dx * this._recticule3_fract), this._bullet_origin.y + (dy * this._recticule3_fract), 0F);

                    // Ground aim pose 23, air pose 28; the air poses sit 5 higher, like
                    // in_air_frames in __SetGunAnimation.
                    this._anim.SetInteger( anim_state, 23 + (this._mover2.collision_info.below ? 0 : 5) );
                }

                // Moves the facing flip to the graphic holder and unflips the root, so reticule
                // local positions are not mirrored; _GoToState undoes this when aiming ends.
                this._graphic_holder.transform.localScale = this._transform.localScale;
                this._transform.localScale = Vector3.one;


                // The pistol reticule graphic; mine aiming uses a different one.
                this._aim_reticule1_sprite.sprite = PT2.sprite_lib.hud_sprites[2];
                this._aim_reticule_trans1.gameObject.SetActive(true);
                this._aim_reticule_trans2.gameObject.SetActive(true);
                this._aim_reticule_trans3.gameObject.SetActive(true);

                // start aiming the pistol
                if
                (
                    this._curr_state_enum != GaleLogic.GALE_STATE.TOOL_PISTOL_AIM  &&
                    this._curr_state_enum != GaleLogic.GALE_STATE.TOOL_PISTOL_JUST_SHOT
                )
                {
                    // Checked against the previous state, since _curr_state_enum is updated only
                    // after this switch: the sound marks the start of aiming, not a return from a
                    // shot.
                    PT2.sound_g.PlayCommonSfx(
                        (int)COMMON_SFX.GALE_AIMING_SFX,
                        this._transform.position,
                        0.3F, 0F, 1F, 0F
                    );
                }

                // The flashlight follows the aim angle.
                this.__SetFlashlightAngle(this._gun_angle);
                this.StateFn = this._STATE_Pistol1;

                break;

            case GaleLogic.GALE_STATE.TOOL_PISTOL_JUST_SHOT:
                // The shot state holds the aim pose for 0.5 seconds; the flip is kept by the check
                // at the top.
                this.StateFn = this._STATE_Pistol2;
                break;

            /*
            ---------------------------
                mine action!
            ---------------------------
            */
            case GaleLogic.GALE_STATE.TOOL_MINE_AIMING:

                // The mine reticule sits nearer; with the stick idle it starts at a fixed point
                // ahead of Gale and 1.1 up, and the default angle points up and forward.
                this._reticule_distance = 3F;

                if (this._control.IsControlStickDeadZone(0.2F, true, false))
                {
                    // gale is facing right
                    if (this._transform.localScale.x > 0F)
                    {
                        _gun_angle = 210F;
                        this._aim_reticule_trans1.localPosition =
                            this._true_reticule_pos = new Vector3(2.876884F, 1.1F, 0F);
                    }
                    else
                    {
                        _gun_angle = 330F;
                        this._aim_reticule_trans1.localPosition =
                            this._true_reticule_pos = new Vector3(-2.876884F, 1.1F, 0F);
                    }
                }

                // Same flip transfer as the pistol, undone by _GoToState when aiming ends.
                this._graphic_holder.transform.localScale = this._transform.localScale;
                this._transform.localScale = Vector3.one;

                // Only the main reticule is shown for mines.
                this._aim_reticule1_sprite.sprite = PT2.sprite_lib.hud_sprites[3];
                this._aim_reticule_trans1.gameObject.SetActive(true);

                this._anim.SetInteger(anim_state, 86);
                this.StateFn = this._STATE_AimingThrow;

                break;

            // what the intro frames of animation should be
            case GaleLogic.GALE_STATE.TOOL_MINE_JUST_THREW:
                
                // Only a ground throw sets the throw pose; in the air the current pose continues.
                if(this._mover2.collision_info.below)
                {
                    this._anim.SetInteger(anim_state, 85);
                }

                // The throw recovery ends after 0.25 seconds of state time.
                this.StateFn = this._STATE_JustThrewAMine;
                break;

            case GaleLogic.GALE_STATE.TOOL_MINE_PLANT_ON_GROUND:

                // The mine itself is created by animation event 20 in _EventAttackFinished.
                this._anim.SetInteger(anim_state, 87);
                this.StateFn = this._STATE_PlantingMine;
                break;
            
            case GaleLogic.GALE_STATE.TOOL_MINE_AIR_THROW:
                // The air mine comes from animation event 21.
                this._anim.SetInteger(anim_state, 88);
                this.StateFn = this._STATE_AirThrowingMine;
                break;

            /*
            ---------------------------
                flashlight action!
            ---------------------------
            */

            case GaleLogic.GALE_STATE.TOOL_FLASHLIGHT_ADJUST:

                // Adjusting has no pose of its own here; _STATE_LightChangeAngle picks ground or
                // air poses.
                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.FLASHLIGHT_HAND_CONTROL_SFX,
                    1F, 0.7F, 0
                );

                this.StateFn = this._STATE_LightChangeAngle;
                break;
            
            case GaleLogic.GALE_STATE.TOOL_FLASHLIGHT_TURNOFF:
                this._anim.SetInteger(anim_state, 91);
                // Set after the reset, so the shared _STATE_JustThrewAMine, which ends past 0.25
                // seconds, ends after 0.125.
                this._wait_time = 0.125F;
                this.StateFn = this._STATE_JustThrewAMine;
                break;

            case GaleLogic.GALE_STATE.TOOL_FLASHLIGHT_TURNON:

                // The click sound plays only if the light is currently off.
                if (!_flashlight_parent_transform.gameObject.activeInHierarchy)
                {
                    PT2.sound_g.PlayGlobalCommonSfx(
                        (int)COMMON_SFX.ACTIVATE_LIGHT_SFX,
                        0.3F, 1F, 0
                    );
                }

                // The toggle happens on button release in _STATE_TurningLightOnOff, not here.
                this.StateFn = this._STATE_TurningLightOnOff;

                break;

            /*
            ---------------------------
                attacking!
            ---------------------------
            */

            

            case GaleLogic.GALE_STATE.ATTACK_HOLD_CHARGE:
                // The charge waits for release; stamina is checked and paid then.
                this._anim.SetInteger(anim_state, 51);
                this.StateFn = this._STATE_HoldAttackCharge;

                break;

            case GaleLogic.GALE_STATE.ATTACK_ONE:
                // Each combo hit plays its own swing sound; ATTACK_FOUR reuses the second hit's
                // sound and pose.
                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_1_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                this._anim.SetInteger(anim_state, 52);
                // Attack animations play at gale_atk_speed, which the debug commands change.
                this._SetAttackSpeed();
                this.StateFn = this._STATE_AttackForward;

                break;

            case GaleLogic.GALE_STATE.ATTACK_TWO:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_2_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                this._anim.SetInteger(anim_state, 53);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_AttackForward;

                break;

            case GaleLogic.GALE_STATE.ATTACK_THREE:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_3_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                this._anim.SetInteger(anim_state, 54);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_AttackForward;

                break;

            case GaleLogic.GALE_STATE.ATTACK_FOUR:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_2_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                // The fourth hit reuses pose 53; _DoSuccessiveAtk moves from it to ATTACK_ONE.
                this._anim.SetInteger(anim_state, 53);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_AttackForward;
                break;

            case GaleLogic.GALE_STATE.ATTACK_GROUND_STAB:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_6_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                // Both stabs share _STATE_AttackUpOrDown, which uses _curr_state_enum to choose
                // where to finish.
                this._anim.SetInteger(anim_state, 56);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_AttackUpOrDown;
                break;

            case GaleLogic.GALE_STATE.FROM_GROUND_ATK_TO_CROUCH:
                // After the ground stab the crouch is entered through this pose, running the
                // normal crouch logic.
                this._anim.SetInteger(anim_state, 57);
                this.StateFn = this._STATE_Ducking;

                break;

            case GaleLogic.GALE_STATE.ATTACK_FAIR:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_4_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                // Forward and back air attacks share _STATE_AerialAttack; the leaping versions use
                // the same poses with the leap logic.
                this._anim.SetInteger(anim_state, 58);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_AerialAttack;
                break;

            case GaleLogic.GALE_STATE.ATTACK_BAIR:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_5_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                this._anim.SetInteger(anim_state, 59);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_AerialAttack;
                break;

            case GaleLogic.GALE_STATE.ATTACK_UP_STAB:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_7_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                this._anim.SetInteger(anim_state, 60);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_AttackUpOrDown;
                break;

            case GaleLogic.GALE_STATE.ATTACK_JOGGING_FORWARD:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_1_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                // The jogging attack does not call _SetAttackSpeed, so it plays at the reset speed
                // of 1.
                this._anim.SetInteger(anim_state, 55);
                this.StateFn = this._STATE_AttackForward;

                break;

            case GaleLogic.GALE_STATE.ATTACK_LEAPING_FAIR:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_4_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );

                this._anim.SetInteger(anim_state, 58);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_LeapAerialAttack;
                break;

            case GaleLogic.GALE_STATE.ATTACK_LEAPING_BAIR:

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_ATTACK_5_SFX,
                    pitch: GL.M_RandomPitch(1F, 0.1F)
                );
                this._anim.SetInteger(anim_state, 59);
                this._SetAttackSpeed();
                this.StateFn = this._STATE_LeapAerialAttack;
                break;

            // Grapple Tool aim has no animation

            case GaleLogic.GALE_STATE.TOOL_GRAPPLE_AIM:
                // _STATE_ShootingGrappleState casts once on its first step and moves on at once.
                this.StateFn = this._STATE_ShootingGrappleState;

                break;
            case GaleLogic.GALE_STATE.TOOL_GRAPPLE_SWING:
                this.StateFn = this._STATE_SwingWithGrappleState;
                break;

            case GaleLogic.GALE_STATE.SLIP_ON_SLOPE:

                // Slipping uses the hurt pose.
                this._anim.SetInteger(anim_state, 36);

                // The larger of the two scanned slope angles decides facing: a larger x reading
                // faces right, otherwise left.
                Vector2 angles = this._mover2.GaleScanSlopeAngles();
                
                

                if (angles.x > angles.y)
                {
                    this._transform.localScale = Vector3.one;  // faces right

                }
                else
                {
                    this._transform.localScale = GL.flipped_x; // faces left
                }

                this.StateFn = this._STATE_SlippingDownSlope;
                break;

            case GaleLogic.GALE_STATE.WATER_JUST_DIVED:

                // The splash wobble grows with the fall time, before the value is capped below.
                PT2.juicer.J_ScaleSineWobble(
                        this._sprite_transform, 0.4F, 0.175F * this._fall_time, 2, LeanTweenType.linear
                );

                this._anim.SetInteger(anim_state, 75);

                // Fall time is reduced by 0.04 and capped at 1. The rise rate below is 16 + 44 ×
                // (1 - t): t = 1 gives 16, t = 0.5 gives 38, and a drop near 0 gives about 60, so
                // short drops are braked sooner and long falls sink deeper.
                this._fall_time -= 0.04f;

                if (this._fall_time > 1F)
                {
                    this._fall_time = 1F;
                }

                // Checked before StateFn changes, so the impact sound plays only when diving in
                // from outside the water states; above 0.7 of fall time it is the big impact.
                if (!this._InWaterState())
                {
                    PT2.sound_g.PlayGlobalCommonSfx(
                        (int)(this._fall_time > 0.7 ? COMMON_SFX.GALE_BIG_WATER_IMPACT : COMMON_SFX.GALE_WATER_IMPACT),
                        1F, 1F, 0
                    );
                }

                this._water_rise_rate = 16f + 44f*(1f-this._fall_time);
                // Swimming uses the standing body box.
                this._SetHitboxConfiguration(0);

                this.StateFn = this._STATE_DivedIntoWater;

                break;

            case GaleLogic.GALE_STATE.WATER_FLOATING:
                // Floating shares the dive pose.
                this._anim.SetInteger(anim_state, 75);
                this._SetHitboxConfiguration(0);

                this.StateFn = this._STATE_FloatOnWater; 


                break;

            case GaleLogic.GALE_STATE.MOVE_TO_SPEAK_WITH_NPC:
                // Walks at 2.5 toward the target x, facing it; _STATE_MoveToSpeakWithNpc stops at
                // the target.
                if(this.transform.position.x < this._position_x_to_speak_with_npc)
                {
                    this._transform.localScale = Vector3.one;
                    this.velocity.x = 2.5F;
                }
                else
                {
                    this._transform.localScale = GL.flipped_x;
                    this.velocity.x = -2.5F;
                }

                // Walking pose for the approach.
                this._anim.SetInteger(anim_state, 1);

                this.StateFn = this._STATE_MoveToSpeakWithNpc;
                break;

            case GaleLogic.GALE_STATE.REMOTE_CONTROLLED_NO_GRAV:
                // No body box or hurtbox while remote controlled; EXIT_REMOTE_CONTROLS turns both
                // back on.
                this.velocity = this.momentum = Vector2.zero;
                this._platbox.enabled = false;
                this._hurtbox.Activate(false, 0F, 0F);

                this.StateFn = this._STATE_RC_MovementNoGravity;
                break;

            case GaleLogic.GALE_STATE.EXIT_REMOTE_CONTROLS:

                // Marks ground contact straight away instead of waiting for the next Mover2 check.
                this._mover2.collision_info.below = true;
                this._platbox.enabled = true;
                this._hurtbox.Activate(true, 0F, 0F);
                this._anim.SetInteger(anim_state, 0);

                // Restores the sorting layer and order set in Start.
                GL.ResolveSpriteRenderOrder(
                    this._sprite,
                    "game_objects,50"
                );

                this.StateFn = this._STATE_Default;

                PT2.gale_interacter.ScanForInteractSigns(null);
                break;

            case GaleLogic.GALE_STATE.COMBOED_EATENED:

                // Being devoured uses the hurt pose and holds Gale in place; gravity is off in
                // this state.
                this._anim.SetInteger(anim_state, 36);
                this.velocity = this.momentum = Vector2.zero;
                this.StateFn = this._STATE_ComboedDevoured;

                break;

            case GaleLogic.GALE_STATE.UNCOMBOED_SPATOUT:

                // Being spat out reuses the hurt state, which ends after 1 second.
                this._anim.SetInteger(anim_state, 36);
                this.StateFn = this._STATE_Hurt;

                break;

            case GaleLogic.GALE_STATE.KNOCKED_OUT_ON_FLOOR:

                // The knockout lasts _KOed_time seconds, set by the KO command before calling
                // this.
                this._anim.SetInteger(anim_state, 36);
                this.StateFn = this._STATE_KnockedOutOnFloor;

                break;

            case GaleLogic.GALE_STATE.MAP_MODE:
                // Map mode uses the 0.5 × 0.875 box and no pushes.
                this._anim.SetInteger(anim_state, 93);
                this._SetHitboxConfiguration(10);
                this.velocity = this.momentum = Vector3.zero;
                this.StateFn = this._STATE_MapWalking;
                break;
        }

        // Recorded last, so code inside the switch still sees the previous state in
        // _curr_state_enum, as the aim sound check above needs.
        this._curr_state_enum = new_state;

    }

    /// <summary>
    /// Runs after the frame's movement, so the light uses the final position.
    /// </summary>
    private void LateUpdate()
    {
        // The flashlight follows Gale's x and y at z = -3.
        this._flashlight_parent_transform.position =
            new Vector3(
                this._transform.position.x,
                this._transform.position.y,
                -3F
            );

        // The spotlight sits on a circle of radius 3.5 at the flashlight angle around its parent.
        this._flashlight_spotlight_transform.localPosition =
            GL.M_GetPointOnCircle(
                Vector3.zero,
                3.5F,
                this._flashlight_angle
            );
    }

    /// <summary>
    /// Turns button presses into state changes once per frame; the states themselves run in
    /// FixedUpdate. The checks are ordered and most branches return, so one frame starts at most
    /// one action.
    /// </summary>
    void Update()
    {
        // During cutscenes the director owns input and no press is read here.
        if (PT2.director.is_directing) return;

        // Zoom works in every state except the director's.
        if (this._control.ZL_PRESSED)
        {
            PT2.camera_control.ZoomSimple();
        }

        /*
        ----------------------------
            no input handled states
        ----------------------------
        */

        if (this.StateFn == this._STATE_MapWalking)
        {
            // Map mode reads only the attack button, to enter a location, and ignores every other
            // input.
            if (this._control.ATTACK_PRESSED)
            {
                PT2.gale_interacter.AttemptEnterMapLocation();
            }

            return;
        }

        // Set certain Input states

        if
        (
            this._control.UP_PRESSED &&
            !this._mover2.collision_info.standing_on_liftable &&
            this.StateFn == this._STATE_Default &&
            PT2.gale_interacter._up_interact_object != null
        )
        {
            // Up on a door or pipe in the default state, not while standing on a liftable. The
            // frame ends here even when the tag is neither of the two.
            if(PT2.gale_interacter._up_interact_object.tag == "door")
            {
                this._InteractFunnelStart();
            }
            else if(PT2.gale_interacter._up_interact_object.tag == "pipe_UP")
            {
                this._InteractPipeNode(true);
            }

            // Ends the frame whenever an up-interact object exists, even with an unmatched tag.
            return;
        }

        if
        (
            this._control.UP_DOWN_AXIS == 1F &&

            (
                this.StateFn == this._STATE_Default ||
                this.StateFn == this._STATE_InAir ||
                this.StateFn == this._STATE_Sprinting ||
                this.StateFn == this._STATE_Leap
            ) &&

            Time.time - this._prev_ladder_jump_time > 0.15F
        )
        {
            // Ladder grab: stick fully up, in a free-moving state, and at least 0.15 seconds after
            // the last ladder jump.
            int _ccrmc = GL.E_CornersResideInMaskCheck(
                this._platbox.bounds,
                Vector2.zero,
                GL.mask_LADDER, 0F
            );

            // 15 is all four corner bits set, meaning every corner of the body box is on a ladder.
            if (_ccrmc == 15) // all corners must touch ladder
            { 
                // Also needs a ladder collider under the pivot; a MovingLadderLogic on it is
                // attached so the ladder can carry Gale.
                Collider2D _check_box = Physics2D.OverlapPoint(
                    this._transform.position,
                    GL.mask_LADDER
                );

                if (_check_box)
                {
                    this.my_ladder = _check_box.gameObject.GetComponent<MovingLadderLogic>();
                    
                    if( this.my_ladder != null )
                    {
                        this.my_ladder.AttachToLadder( this.transform );
                    }


                    // The ladder state zeroes velocity and momentum on entry.
                    this._GoToState(GaleLogic.GALE_STATE.ON_LADDER);
                    return;
                }
            }
        }

        if (this._control.JUMP_PRESSED)
        {
            // Each branch below only decides whether a jump is allowed; the jump itself is shared
            // code after them.
            bool can_jump = false;

            if
            (
                this.StateFn == this._STATE_Default ||
                this.StateFn == this._STATE_Sprinting
            )
            {
                if (this._mover2.collision_info.below)
                {
                    // Ground jumps need contact and a slope under 50 degrees, both by Mover2's
                    // current slope angle and by the scanned angles on either side.
                    Vector2 angles = this._mover2.GaleScanSlopeAngles();

                    bool standing_on_steep_slope = ( angles.x > 50F || angles.y > 50F );


                    if (this._mover2.collision_info.slope_angle < 50F && !standing_on_steep_slope )
                    {
                        can_jump = true;
                    }
                }
            }

            else if (this.StateFn == this._STATE_ClimbingLadder)
            {
                // A ladder jump records its time for the 0.15 second regrab delay.
                this._prev_ladder_jump_time = Time.time;

                can_jump = true;

            }

            else if (this._InWaterState())
            {
                // Swimming up needs more than 20% of the body above water and at least 25 stamina;
                // without stamina the frame ends with the failure feedback.
                if (this._percent_above_water > 0.2f)
                {
                    if (!this._EnoughStamina())
                    {
                        return;
                    }

                    can_jump = true;

                    DebugTexter.Inform("JOFWT: " + this._wait_time, "ffffff", false);
                }
            }

            if (can_jump)
            {
                // All jumps launch at jump_velocity, 17.5.
                this.velocity.y = this.jump_velocity;

                // Swim jump: costs 14 stamina and goes to IN_AIR with momentum.y = -4.5, which
                // FixedUpdate adds to velocity, so the effective launch is 17.5 - 4.5 = 13,
                // recovering as momentum decays.
                if (this._InWaterState())
                {
                    this._UseUpStamina(STAMINA_JUMP_COST * 2F);

                    PT2.sound_g.PlayGlobalCommonSfx(
                        (int)COMMON_SFX.GALE_SWIM_UP_SFX,
                        pitch: GL.M_RandomPitch(1.1F, 0.1F)
                    );

                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
                    this.momentum.y = -4.5f;
                }
                else if (this.StateFn == this._STATE_Sprinting)
                {
                    // A sprint jump costs 10.5 stamina and becomes a leap at full sprint speed.
                    this._UseUpStamina(STAMINA_JUMP_COST * 1.5F);

                    PT2.sound_g.PlayGlobalCommonSfx(
                        (int)COMMON_SFX.JUMP_SFX,
                        pitch: GL.M_RandomPitch(1F, 0.1F)
                    );

                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR_LEAPING );
                }
                else
                {

                    // A plain ground or ladder jump costs no stamina.
                    PT2.sound_g.PlayGlobalCommonSfx(
                        (int)COMMON_SFX.GALE_JUMP_SFX,
                        pitch: GL.M_RandomPitch(1.1F, 0.1F)
                    );

                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR );
                }

                return;
            }

            // Carrying: down plus jump drops through the ledge if possible, otherwise a carrying
            // jump.
            if(this.StateFn == this._STATE_Carrying)
            {

                if(this._control.UP_DOWN_AXIS == -1F)
                {
                    if(this._mover2.PerformLedgeDrop(0.1F))
                    {
                        PT2.sound_g.PlayGlobalCommonSfx(
                            (int)COMMON_SFX.LEDGE_DROPPING_SFX,
                            pitch: GL.M_RandomPitch(1F, 0.1F)
                        );
                    }
                }
                else
                {
                    // The carrying jump costs no stamina.
                    this.velocity.y = this.jump_velocity;
                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR_CARRY);
                }

                return;
            }

            // Ducking plus jump tries a ledge drop; it plays a sound only when the drop happens.
            if(this.StateFn == this._STATE_Ducking)
            {
                if(this._mover2.PerformLedgeDrop(0.1F))
                {
                    PT2.sound_g.PlayGlobalCommonSfx(
                        (int)COMMON_SFX.LEDGE_DROPPING_SFX,
                        pitch: GL.M_RandomPitch(1F, 0.1F)
                    );
                } 
            }
        }


        // Grab & carry functionality

        if (this._control.GRAB_PRESSED)
        {
            // Grab while carrying starts setting the item down.
            if(this.StateFn == this._STATE_Carrying)
            {
                this._GoToState(GaleLogic.GALE_STATE.SET_LIFTABLE_DOWN_pt1);
                return;
            }

            if(this.StateFn == this._STATE_Default)
            {
                // In default, grab looks for a liftable in front and only enters GRAB if it
                // snapped one.
                bool valid_stun_ball = this._PerformGrab();
                
                if(valid_stun_ball)
                {
                    this._GoToState(GaleLogic.GALE_STATE.GRAB);
                    return;
                }
            }
        }


        if (this._control.TOOL_PRESSED)
        {
            // Tool while eating speeds it up: 4 frames fewer and the next chew sound 3 steps
            // sooner, with sparks and a shake.
            if(this.StateFn == this._STATE_EatOrDrink)
            {
                PT2.p_g.GenerateCustomParticles(
                    ParticleGenerator.C_PART.SPARK_DROPS,
                    this._item_sprite.transform.position,
                    0, Vector2.zero, DIRECTION.UP,
                    "00ffff"
                );

                PT2.juicer.J_ShakeAdvanced(
                    this._sprite_transform, Vector3.zero, 0.05F, 0.03125F, 2, false,
                    LeanTweenType.linear
                );

                this._misc_count -= 4;
                this._misc_state_timer -= 3f * Time.fixedDeltaTime;
            }
            else
            {
                // Otherwise the tool button runs the selected item action, which reaches
                // TIDAL_PerformAction.
                PT2.thing_wheel.TIDAL_ParseAndPerformCommand(
                    is_y_button: true,
                    item_sprite: this._item_sprite
                );
            }

            return;
        }

        else if (this._control.ALT_TOOL_PRESSED)
        {
            float rnd=UnityEngine.Random.value;
            // Every alt-tool press sets the hair palette to configuration 2 before anything else.
            this.ChangePalette(GALE_PALETTE_PART.HAIR, 2);

            // Alt tool while eating cancels the meal without using up the item.
            if (this.StateFn == this._STATE_EatOrDrink)
            {
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            }
            else
            {
                // Otherwise the alt action of the selected item runs.
                PT2.thing_wheel.TIDAL_ParseAndPerformCommand(
                    is_y_button: false,
                    item_sprite: this._item_sprite
                );
            }

            return;
        }

        // Sprinting
        if (this._control.SPRINT_PRESSED)
        {
            // Sprint from default needs no wall ahead and at least 25 stamina; the sprint then
            // drains 0.5 each step.
            if (this.StateFn == this._STATE_Default && !this._WallInFrontOfGale() )
            {
                if (this._EnoughStamina())
                {
                    
                    this._GoToState(GaleLogic.GALE_STATE.SPRINT_STATE);

                    this.old_effective_velocity = Vector3.one;
                }

                return;
            }
            else if(this.StateFn == this._STATE_Ducking)
            {
                // From a crouch, sprint rolls; starting at 0.55 makes the roll last 0.45 seconds.
                // It costs no stamina.
                this._GoToState(GaleLogic.GALE_STATE.ROLLING, 0.55F);
                return;
            }
            else if(this._InWaterState())
            {
                // In water, sprint is a dash: 20 stamina for a horizontal momentum of plus or
                // minus 10, which decays by 0.9 each step.
                if( this._EnoughStamina())
                {
                    this._UseUpStamina(20F);

                    this.momentum.x = this._transform.localScale.x > 0F ? 10F : -10F;
                }


            }
        }

    

        /*
        ----------------------------------
            ATTACKING!!! (TEST on this)
        ----------------------------------
        */

        if (this._control.ATTACK_PRESSED)
        {
            // check if e_pressed has an ENTITY we can interact with
            if(PT2.gale_interacter._a_interact_object != null)
            {
                // An interact object in range takes the attack button before any attack or throw.
                if( PT2.gale_interacter._a_interact_object.tag == "npc" )
                {
                    this._InteractWithNpcOrInterestPt();
                }
                else if( PT2.gale_interacter._a_interact_object.tag == "interest_pt" )
                {
                    this._InteractWithNpcOrInterestPt();
                }
                else if(PT2.gale_interacter._a_interact_object.tag == "pipe_A" )
                {
                    this._InteractPipeNode(false);
                }          
            }

            // maybe throw a liftable
            else if
            (
                this.StateFn == this._STATE_Carrying ||
                this.StateFn == this._STATE_InAirCarry
            )
            {
                // Attack while carrying, on the ground or in the air, throws.
                this._GoToState(GaleLogic.GALE_STATE.THROWING);
                return;
            }

            // attack!
            else if
            (
                this.StateFn == this._STATE_Default ||
                this.StateFn == this._STATE_InAir ||
                this.StateFn == this._STATE_Ducking ||
                this.StateFn == this._STATE_Leap ||

                this.StateFn == this._STATE_AttackForward ||
                this.StateFn == this._STATE_AttackUpOrDown
            )
            {
                // SUCCESSIVE ATTACK!
                if (this.StateFn == this._STATE_AttackForward)
                {
                    // Inside a forward combo, chain now if the window is open, otherwise buffer
                    // the press.
                    if (this._can_now_do_next_atk)
                    {
                        this._DoSuccessiveAtk();
                    }
                    else
                    {
                        this._queued_up_next_atk_early = true;
                    }

                    return;
                }

                // A stab repeats only with the same direction held: up stab with up, ground stab
                // with down; otherwise the press falls through to choose a new attack.
                if(this.StateFn == this._STATE_AttackUpOrDown)
                {

                    if((this._curr_state_enum == GaleLogic.GALE_STATE.ATTACK_UP_STAB && this._control.UP_DOWN_AXIS == 1F) ||
                        (this._curr_state_enum == GaleLogic.GALE_STATE.ATTACK_GROUND_STAB && this._control.UP_DOWN_AXIS == -1F)
                    )
                    {
                        if (this._can_now_do_next_atk)
                        {
                            this._DoSuccessiveAtk();
                        }
                        else
                        {
                            this._queued_up_next_atk_early = true;
                        }

                        return;
                    }
                }
                
                // DETERMINE WHICH TYPE OF ATTACK TO DO
                if(this.StateFn == this._STATE_Leap)
                {
                    // Leap attack: 22 stamina; a back attack when the stick points more than 0.6
                    // against facing, otherwise forward.
                    if (!this._EnoughStamina())
                    {
                        return;
                    }

                    this._UseUpStamina(STAMINA_ATTACK_COST + STAMINA_JUMP_COST);

                    if(this._transform.localScale.x > 0F && this._control.LEFT_RIGHT_AXIS < -0.6F ||
                        this._transform.localScale.x < 0F && this._control.LEFT_RIGHT_AXIS > 0.6F)
                    {
                        this._GoToState(GaleLogic.GALE_STATE.ATTACK_LEAPING_BAIR);
                    }
                    else    
                    {
                        this._GoToState(GaleLogic.GALE_STATE.ATTACK_LEAPING_FAIR);
                    }
                }
                else if (this.StateFn == this._STATE_InAir)
                {
                    // Air attack: 22 stamina; a back attack when horizontal velocity points
                    // against facing, otherwise forward.
                    float shared_wait_time = this._wait_time_alt;

                    if (!this._EnoughStamina())
                    {
                        return;
                    }

                    this._UseUpStamina(STAMINA_ATTACK_COST + STAMINA_JUMP_COST);

                    if (this._transform.localScale.x > 0F && this.velocity.x < 0F ||
                        this._transform.localScale.x < 0F && this.velocity.x > 0f)
                    {
                        this._GoToState(GaleLogic.GALE_STATE.ATTACK_BAIR);
                    }
                    else
                    {
                        this._GoToState(GaleLogic.GALE_STATE.ATTACK_FAIR);
                    }

                    this._wait_time_alt = shared_wait_time; // prevents bounce off enemy from resetting this timer!
                }

                else if (this.StateFn == this._STATE_Ducking)
                {
                    if (!this._EnoughStamina())
                    {
                        return;
                    }

                    // Ground stab from a crouch costs 15 × 0.67 = 10.05.
                    this._UseUpStamina( STAMINA_ATTACK_COST * 0.67F);

                    this._GoToState(GaleLogic.GALE_STATE.ATTACK_GROUND_STAB);
                }
                else 
                {
                    // SPRINT_ABILITY IF HELD
                    if (this._control.SPRINT_HELD)
                    {
                        // Attacking with sprint held goes straight to the fourth combo hit, with
                        // no stamina check or cost.
                        this._GoToState(GaleLogic.GALE_STATE.ATTACK_FOUR);
                    }
                    else
                    {
                        // Stick fully up gives an up stab for 15 stamina.
                        if (this._control.UP_DOWN_AXIS == 1F)
                        {
                            if (!this._EnoughStamina())
                            {
                                return;
                            }


                            this._UseUpStamina(STAMINA_ATTACK_COST);

                            this._GoToState(GaleLogic.GALE_STATE.ATTACK_UP_STAB);
                        }
                        else if (this._mover2.collision_info.below)
                        {
                            // A grounded attack starts a charge; its stamina is checked and paid
                            // on release in _STATE_HoldAttackCharge. In the air without a state
                            // match nothing happens.
                            this._GoToState(GaleLogic.GALE_STATE.ATTACK_HOLD_CHARGE);

                        }

                    }
                }

            }
        }

    }



    /// <summary>
    /// Runs the current state, then gravity, movement and collision, then stat regeneration,
    /// momentum decay, pending hitbox growth and injury tag recovery. The movement part is skipped
    /// while the director controls Gale, except in the remote-control and walk-to-NPC states.
    /// </summary>
    void FixedUpdate()
    {
        // Inside FixedUpdate Time.deltaTime is the fixed step, so _wait_time counts physics time
        // in seconds, and it keeps counting during cutscenes.
        this._wait_time += Time.deltaTime;

        // if directed, All the movement and movement science is handled elsewhere
        if
        (
            !PT2.director.is_directing ||
            this.StateFn == this._STATE_RC_MovementNoGravity ||
            this.StateFn == this._STATE_MoveToSpeakWithNpc
        )
        {
            // The state acts first; _CheckForFallImpact then sees the velocity the state left, and
            // gravity comes after.
            this.StateFn();
            this._CheckForFallImpact();
        
            // Gravity physics - if Gale is not on a ladder
            if( this._InWaterState() )
            {
                // Deep under water (less than 20% above) drains 0.25 stamina per step; water
                // states get no gravity, since their own functions supply vertical motion.
                if (this._percent_above_water < 0.2f)
                {
                    this._UseUpStamina(0.25F);
                }
            }
            else if ( !this._InNonGravityState() )
            {
                // Example at a 0.02 second step: gravity adds -43.75 × 0.02 = -0.875 to
                // velocity.y.
                this.velocity.y += this.gale_gravity * Time.deltaTime;
            }

			// clamp to terminal velocity
			if(velocity.y < this.terminal_velocity_y)
			{
				velocity.y = this.terminal_velocity_y;
			}


            // this liftable logic needs to be checked BEFORE movement
            if
            (
                this._liftable_mover.enabled &&
                velocity.y >= 0
            )
            {
                // Moves the held liftable by Gale's own displacement before Gale moves, and only
                // when he is not falling.
                this._liftable_mover.Move(
                    (this.velocity * Time.deltaTime),
                    GL.mask_GROUND_LIFTABLE,
                    false
                );
            }

            // after all physics, if gale's velocity was overridden, do it now
            if (this._override_gale_vy != 0F)
            {
                // A bounce override replaces the gravity-adjusted speed for this step and is then
                // consumed.
                this.velocity.y = this._override_gale_vy;
                this._override_gale_vy = 0F;
            }

            // final velocity / position update
            Vector3 effective_velocity = new Vector3(
                Mathf.Clamp(this.velocity.x + this.momentum.x, -max_vx_sprint, max_vx_sprint),
                Mathf.Clamp(this.momentum.y + this.velocity.y, this.terminal_velocity_y, -terminal_velocity_y),
                0F
            );

            // Velocity and momentum are summed and clamped: x within plus or minus 10.875, y
            // within plus or minus 15. Example: sprint speed 10.875 plus momentum 5 still moves at
            // 10.875.
            this.old_effective_velocity = this._mover2.Move(
                effective_velocity * Time.deltaTime
            );


            // A ceiling or floor hit cancels vertical speed, so gravity builds from zero again;
            // this zero is also what _CheckForFallImpact reads as landed on the next step.
            if(this._mover2.collision_info.above || this._mover2.collision_info.below)
            {
                this.velocity.y = 0F;
            }
        }

        // restore battery supply & stamina

        PT2.gale_interacter.stats.battery_supply += 1F;

        // Battery refills by 1 per step up to its maximum, during cutscenes too.
        if (PT2.gale_interacter.stats.battery_supply > PT2.gale_interacter.stats.max_battery_supply)
        {
            PT2.gale_interacter.stats.battery_supply = PT2.gale_interacter.stats.max_battery_supply;
        }

        PT2.hud_battery.J_SetCurrentBatterySupply(
            PT2.gale_interacter.stats.battery_supply
        );

        // Stamina refills by 1 per step only after the 1 second pause from the last spend has run
        // out; sprinting spends every step, so no refill happens while sprinting.
        if (this.stamina_stun > 0F)
        {
            this.stamina_stun -= Time.deltaTime;
        }
        else
        {
            PT2.gale_interacter.stats.stamina += 1F;
        }

        if(
            PT2.gale_interacter.stats.stamina >
            PT2.gale_interacter.stats.max_stamina
        )
        {
            // Capped at the maximum, which upgrades can raise to 300.
            PT2.gale_interacter.stats.stamina = PT2.gale_interacter.stats.max_stamina;
        }

        PT2.hud_stamina.J_SetCurrentStamina(
            PT2.gale_interacter.stats.stamina
        );

        

        // update Flashlight angle
        if(this._flashlight_parent_transform.gameObject.activeInHierarchy)
        {
            // Keeps the light on the side Gale faces while it is on.
            this._OrientFlashlight();
        }


        // Dampened horizontal momentum after calculations
        // clear out momentum if on the ground
        if(this._mover2.collision_info.below)
        {
            // On ground momentum is cut by 0.6 and then by 0.9, 0.54 per step: 10 becomes 5.4,
            // then 2.9. In the air only the 0.9 applies.
            this.momentum.x *= 0.6F;
        }

        if (this.momentum.x != 0F || this.momentum.y != 0F)
        {
            this.momentum *= 0.9F;

            // Tiny remainders snap to zero so the decay ends.
            if (Mathf.Abs(this.momentum.x) < 0.01F)
            {
                this.momentum.x = 0F;
            }

            if (Mathf.Abs(this.momentum.y) < 0.01F)
            {
                this.momentum.y = 0F;
            }
        }

        // update hitbox size if necessary
        if (this._need_to_change_hitbox)
        {
            // hitbox size is fully set already
            if (this._goal_hitbox_size == this._platbox.size)
            {
                this._need_to_change_hitbox = false;
            }
            else
            {
                /*
                    we can only safely scale up the gale hitbox if
                    it would not collide with any wall/floor surface

                    we can always scale down the gale hitbox safely
                */

                if (this.tag == GL.tag_player_injured)
                {
                    // Growing is retried every step until it fits. The injured tag uses masks
                    // without the enemy layers, so enemies do not block the body box from growing.
                    GL.C_SetHitbox(
                        this._platbox,
                        this._goal_hitbox_size,
                        this._goal_hitbox_offset,
                        GL.mask_GROUND_LIFTABLE,
                        GL.mask_GROUND_LIFTABLE_OWP,
                        GL.mask_GROUND_LIFTABLE

                    );
                    
                }
                else
                {
                    GL.C_SetHitbox(
                        this._platbox,
                        this._goal_hitbox_size,
                        this._goal_hitbox_offset,

                        GL.mask_GROUND_LIFTABLE_ENEMY,
                        GL.mask_GROUND_LIFTABLE_OWP_ENEMY,
                        GL.mask_GROUND_LIFTABLE_ENEMY
                    );
                }

            }
        }

        // check if gale can be immune from damage again
        if (this._restore_tag_from_injury)
        {
            this.__RestoreTagFromInjury();
        }
    }


    /// <summary>
    /// Puts the normal player tag back after an injury: it waits at least 0.2 seconds, then needs
    /// three steps in a row with the body box clear of enemy colliders. Any overlap restarts the
    /// count.
    /// </summary>
    private void __RestoreTagFromInjury()
    {
        this._injury_timer += Time.deltaTime;

        if (this._injury_timer < 0.2F)
        {
            return;
        }

        // check if gale overlaps tag_ENEMY or tag_ENEMY_BODY object
        Collider2D _check_box = Physics2D.OverlapArea(
            GL.C_GetBoxCorner( this._platbox, false, false ),
            GL.C_GetBoxCorner( this._platbox, true, true ),
            GL.mask_ENEMY
        );


        // An overlap during the wait restarts the three-step count from zero.
        if(_check_box)
        {
            this._restore_tag_counter = 0;
        }
        else
        {
            this._restore_tag_counter += 1;

            // Counter values 1, 2, 3: the tag returns on the third clear step.
            if(this._restore_tag_counter > 2)
            {
                this.tag = GL.tag_player;
                this._restore_tag_from_injury = false;
            }
        }
    }

    /// <summary>
    /// States where FixedUpdate adds no gravity: ladder, map walking, the devoured state and remote
    /// control.
    /// </summary>
    private bool _InNonGravityState()
    {
        return
        (
            this.StateFn == this._STATE_ClimbingLadder ||
            this.StateFn == this._STATE_MapWalking ||
            this.StateFn == this._STATE_ComboedDevoured ||
            this.StateFn == this._STATE_RC_MovementNoGravity
        );
    }

    /// <summary>
    /// The two swimming states; used for gravity, jump rules, the sprint dash, fall tracking and
    /// the TOUCH_WATER exits.
    /// </summary>
    private bool _InWaterState()
    {
        return
        (
            this.StateFn == this._STATE_FloatOnWater ||
            this.StateFn == this._STATE_DivedIntoWater
        );
    }

    /// <summary>
    /// Times each fall and, on the first step with non-negative vertical speed while grounded,
    /// plays landing effects scaled by that time. Any non-negative speed ends the timing, grounded
    /// or not, and water keeps it at zero.
    /// </summary>
    private void _CheckForFallImpact()
    {
        if( this._InWaterState() )
        {
            this._fall_time = 0F;
        }
        else if (this.velocity.y < 0f)
        {
           // Falling steps add the step time.
           this._fall_time += Time.deltaTime;
        }
        else
        {

            // The landing step itself ends with velocity.y set to zero, so the effects play on the
            // step after, after the state function has already read _fall_time.
            if (this._mover2.collision_info.below)
            {
                // performs an impact w/ screenshake
                if(this._fall_time > 0.55F)
                {

                    // ground impact dust particle generator
                    this._GroundImpactDust();

                    // ensure fall intensity is between 0F and 1F;
                    float fall_intensity = (this._fall_time - 0.55F) / 0.45F;

                    // Intensity rises from 0 at 0.55 seconds of fall to 1 at 1.0 and stays at 1.
                    // Example: 0.775 seconds gives (0.775 - 0.55) / 0.45 = 0.5, so pitch 0.85,
                    // volume 0.725 and a shake of 0.25 seconds at 0.0390625.
                    fall_intensity = fall_intensity > 1F ? 1F : fall_intensity;

                    DebugTexter.Inform("FALL INTENSITY: " + fall_intensity, "ffffff", false);

                    float pitch = 1.1F - 0.5F * fall_intensity;
                    float volume = 0.45F + 0.55F * fall_intensity;

                    PT2.sound_g.PlayGlobalCommonSfx(
                        (int)COMMON_SFX.GALE_JUMP_IMPACT,
                        volume,
                        pitch
                    );



                    GL.E_PlayFootstepSfx(
                        GL.M_FootstepFinder(this._platbox.bounds, 3, 2F, 0.015f),
                        volume, pitch,
                        global_audio_index: 1,
                        mute_if_enemy_present: true
                    );

                    PT2.camera_control.ActionShake(
                        0.125F + 0.25F * fall_intensity,
                        0.015625F + 0.046875F * fall_intensity,
                        2,
                        0
                    );

                    PT2.juicer.J_ScaleSineWobble(
                        this._sprite_transform, 0.4F, 0.175F * fall_intensity, 2, LeanTweenType.linear
                    );
                }
                else if( this._fall_time > 0.1F)
                {
                    // Falls between 0.1 and 0.55 seconds only make a quiet footstep; shorter ones
                    // make none.
                    GL.E_PlayFootstepSfx(
                        GL.M_FootstepFinder(this._platbox.bounds, 3, 2F, 0.015F),
                        0.45F, 1.1F,
                        global_audio_index: 1,
                        mute_if_enemy_present: true
                    );
                }
            }

            // Cleared on any non-falling step, landed or not.
            this._fall_time = 0F;
        }
    }

    /// <summary>
    /// Puffs dust to both sides of the feet, at most once per 0.1 seconds, even when both the
    /// landing state and the fall check ask for it.
    /// </summary>
    private void _GroundImpactDust()
    {

        float now = Time.time;

        if (now - this._prev_impact_dust_time < 0.1F)
        {
            return;
        }

        this._prev_impact_dust_time = now;

        // An intensity of -1 and no splash level, so nothing appears while Gale is in water.
        this._EmitDustOrWaterParticle(
            ParticleGenerator.C_PART.CLOUD,
            new Vector3(this._transform.position.x - 0.3F,this._transform.position.y - 0.75F, 0F),
            -1,
            Vector2.one, 
            DIRECTION.LEFT,
            -1
        );

        this._EmitDustOrWaterParticle(
            ParticleGenerator.C_PART.CLOUD,
            new Vector3(this._transform.position.x  + 0.3F,this._transform.position.y - 0.75F, 0F),
            -1,
            Vector2.one, 
            DIRECTION.RIGHT,
            -1
        );
    }

    /// <summary>
    /// Dry, it emits the requested particle. Partly submerged, it emits a splash on the water
    /// surface instead, or nothing when water_splash_intensity is left at -1. The surface is found
    /// by a 4 unit downward ray from 2 units above Gale; with the surface 1.5 units below the ray
    /// start, the splash spawns at Gale's y + 0.5.
    /// </summary>
    private void _EmitDustOrWaterParticle(
        ParticleGenerator.C_PART part_type,
        Vector3 position,
        int intensity,
        Vector2 deviation,
        DIRECTION dir,
        int water_splash_intensity = -1,
        float water_offset_x = 0F
    )
    {
        if(this._percent_submersed_in_water <= 0F)
        {
            PT2.p_g.GenerateCustomParticles(
                part_type,
                position,
                intensity,
                deviation,
                dir,
                "ffffff"
            );
        }
        else
        {
            // Callers pass -1 when the effect has no water version.
            if (water_splash_intensity == -1)
            {
                return;
            }

            RaycastHit2D _water = Physics2D.Raycast(
                new Vector2(
                    this._transform.position.x + water_offset_x,
                    this._transform.position.y + 2F
                ),

                -Vector2.up,
                4F,

                GL.mask_WATER
            );

            // No water surface under the ray means no splash.
            if (!_water)
            {
                return;
            }

            // hardwire
            string hexed_water_color = _water.collider.gameObject.GetComponent<WaterLogic>()._water_splash_color_string;

            Vector3 spawn_position = new Vector3(
                this._transform.position.x + water_offset_x,
                this._transform.position.y + 2F - _water.distance,
                0F
            );
            

            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.ANIM_WATER_SPLASH,
                spawn_position,
                water_splash_intensity,
                Vector2.zero,
                dir,
                hexed_water_color
            );

            // Splashes above level 2 also throw small colored bits upward.
            if (water_splash_intensity > 2)
            {
                PT2.p_g.GenerateCustomParticles(
                    ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
                    spawn_position,
                    1,
                    Vector2.zero,
                    DIRECTION.UP,
                    hexed_water_color
                );
            }
        }
    }

    // Slippery floor mechanic
    private void _STATE_SlippingDownSlope()
    {

        // inspect the slope angles Gale is standing on
        Vector2 angles = this._mover2.GaleScanSlopeAngles();

        // Slides down the slope at speed 10 until the ground is no longer steep.
        bool standing_on_steep_slope = (angles.x > 50F || angles.y > 50F);

        // maintain state
        if (standing_on_steep_slope)
        {
            // While steep the timer is held at 0, so leaving takes 0.25 seconds on flatter ground.
            this._wait_time = 0F;

            // when moving tangent to slope, this is the actual angle we are moving

            float displacement_angle;
            // Follows the steeper side: an x angle of 60 gives 360 - 60 = 300 degrees, a y angle
            // of 60 gives 180 + 60 = 240 degrees, mirror images about the vertical.
            if (angles.x > angles.y)
            {
                displacement_angle = 360F - angles.x;
            }
            else
            {
                displacement_angle = 180F + angles.y;
            }

            this.velocity = 10F * GL.M_AngleToVector2(displacement_angle);
        }
        else if (this._wait_time > 0.25F)
        {
            // Gale can finally move after some brief slidin
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }

    }

    /// <summary>
    /// Reports a slip after more than 0.1 seconds on a slope steeper than 50 degrees. A zero
    /// reading on either side counts as not steep, and leaving steep ground resets the delay.
    /// </summary>
    private bool _CheckForSlippage()
    {
        // inspect the slope angles Gale is standing on
        Vector2 angles = this._mover2.GaleScanSlopeAngles();

        bool standing_on_steep_slope = (angles.x > 50F || angles.y > 50F);

        if(angles.x == 0F || angles.y == 0F)
        {
            standing_on_steep_slope = false;
        }

        // maintain state
        if (standing_on_steep_slope)
        {
            this._wait_time_alt += Time.deltaTime;

            if(this._wait_time_alt > 0.1F)
            {
                return true;
            }
        }
        else
        {
            this._wait_time_alt = 0F;
        }

        return false;
    }

    /// <summary>
    /// Ground walking: checks for slipping, walks or stalls at walls, sets the walk pose from stick
    /// strength, and goes to duck or air.
    /// </summary>
    private void _STATE_Default()
    {
        if (this._CheckForSlippage())
        {
            this._GoToState(GaleLogic.GALE_STATE.SLIP_ON_SLOPE);
            return;
        }

        // Wall contact is checked before moving, so pushing into a wall loses speed instead of
        // gaining it.
        bool wall_in_front = this._WallInFrontOfGale();
        float mag_lr_ctrl_movement = Mathf.Abs(this._control.LEFT_RIGHT_AXIS);

        // Horizontal movement
        if (wall_in_front)
        {
            // Against a wall speed halves each step.
            this.velocity.x *= 0.5f;
        }
        else
        {
            this._MovementVx( this.max_vx_run, this.acceleration_x );
        }

        // while directing while still moving the movement sprite
        if ( !this._control.IsControlStickDeadZoneAxis( 0.05F ) )
        {
            // Animation speed may have been slowed last step, so it is reset before choosing the
            // pose.
            this._anim.speed = 1F;

            if (wall_in_front)
            {
                this._anim.SetInteger(anim_state, 0);
            }
            else if(mag_lr_ctrl_movement > 0.85F)
            {
                // Above 0.85 stick the run pose plays; below it, the walk pose plays at stick +
                // 0.1 speed, for example 0.5 becomes 0.6.
                this._anim.SetInteger(anim_state, 1);
            }
            else
            {
                this._anim.SetInteger(anim_state, 15);
                this._anim.speed = mag_lr_ctrl_movement + 0.1F;
            }

            // Facing follows the stick's sign; this block runs only outside the dead zone, so a
            // zero stick never flips him.
            this._transform.localScale = new Vector3(
                this._control.LEFT_RIGHT_AXIS > 0F ? 1F : -1F,
                1F, 1F
            );
        }

        // while not moving
        else
        {
            this._anim.SetInteger(anim_state, 0);
            this._anim.speed = 1F;
        }

        
        /*
        ------------------------------------------
            state transitions (ducking & falling)
        ------------------------------------------
        */

        if(this._control.UP_DOWN_AXIS == -1F)
        {
            // Full down on the stick crouches.
            this._GoToState(GaleLogic.GALE_STATE.GO_TO_DUCK);
            return;
        }

        // Losing ground only counts when the ground is more than 0.5 below, so small steps and
        // downslopes do not cause a fall state.
        if
        (
            !this._mover2.collision_info.below &&
            this._mover2.DistanceToGround(2F) > 0.5F
        )
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            return; 
        }

    }

    /// <summary>
    /// Casts 4 rays 0.2 units ahead between the leading top corner and a point 0.2 above the
    /// leading bottom corner. A hit whose normal is more than 46 degrees from up counts as a wall,
    /// so slopes up to 46 degrees do not.
    /// </summary>
    private bool _WallInFrontOfGale()
    {
        Vector2 top_corner, bottom_corner, scan_dir;

        if (this._transform.localScale.x > 0F)
        {
            scan_dir = new Vector2(0.2F, 0F);
            top_corner = this._mover2.raycast_origins.top_right;
            bottom_corner = new Vector2(
                this._mover2.raycast_origins.bottom_right.x,
                this._mover2.raycast_origins.bottom_right.y + 0.2F
            );
        }
        else
        {
            scan_dir = new Vector2(-0.2F, 0F);
            top_corner = this._mover2.raycast_origins.top_left;
            bottom_corner = new Vector2(
                this._mover2.raycast_origins.bottom_left.x,
                this._mover2.raycast_origins.bottom_left.y + 0.2F
            );
        }

        // The raised bottom start keeps the lowest ray off the floor under the feet.
        HashSet<RaycastHit2D> obstacles_found = GL.C_CastMultiRaysAll_RaycastHit2D(
            top_corner, bottom_corner, scan_dir,
            GL.mask_GROUND_LIFTABLE, 4, GL.white_color
        );

        if(obstacles_found.Count == 0)
        {
            return false;
        }

        foreach(RaycastHit2D cast_hit in obstacles_found)
        {
            float face_angle = Vector2.Angle(cast_hit.normal, Vector2.up);

            if(face_angle > 46F)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Swimming version of the walk: 0.75 of run speed, 5.4375, and one swim pose for every case.
    /// </summary>
    private void _HorizontalMovementInWater()
    {
        bool wall_in_front = this._WallInFrontOfGale();
        float mag_lr_ctrl_movement = Mathf.Abs(this._control.LEFT_RIGHT_AXIS);

        // Horizontal movement
        if (wall_in_front)
        {
            this.velocity.x *= 0.5f;
        }
        else
        {
            this._MovementVx( 0.75F * this.max_vx_run, this.acceleration_x );
        }

        // while directing while still moving the movement sprite
        if ( !this._control.IsControlStickDeadZone( 0.05F, true, false ) )
        {
            this._anim.speed = 1F;

            if (wall_in_front)
            {
                this._anim.SetInteger(anim_state, 75);
            }
            else if(mag_lr_ctrl_movement > 0.85F)
            {
                this._anim.SetInteger(anim_state, 75);
            }
            else
            {
                this._anim.SetInteger(anim_state, 75);
                // The swim pose slows with a light stick, like the walk.
                this._anim.speed = mag_lr_ctrl_movement + 0.1F;
            }

            this._transform.localScale = new Vector3(
                this._control.LEFT_RIGHT_AXIS > 0F ? 1F : -1F,
                1F, 1F
            );
        }

        // while not moving
        else
        {
            this._anim.SetInteger(anim_state, 75);
        }
    }

    /// <summary>
    /// Dive: while sinking, an upward acceleration of _water_rise_rate brakes the descent. Once
    /// rising, speed grows by 20 per second up to 4, and once more than 20% is above water, the
    /// speed is halved and Gale floats.
    /// </summary>
    private void _STATE_DivedIntoWater()
    {
        this._HorizontalMovementInWater();

        if (this.velocity.y < 0F)
        {
            this.velocity.y += this._water_rise_rate * Time.deltaTime;
        }
        else
        {
            this.velocity.y += 20F * Time.deltaTime;

            if (this.velocity.y > 4F)
            {
                this.velocity.y = 4F;
            }

            if (this._percent_above_water > 0.2f)
            {
                this.velocity.y *= 0.5f;
                this._GoToState(GaleLogic.GALE_STATE.WATER_FLOATING);
            }
        }
    }

    /// <summary>
    /// Floats toward 70% submersion: speed damps by 0.9 each step and gets a push of the gap times
    /// 10 per second. Example: at 90% submerged the gap is 0.2, giving +2 per second upward.
    /// </summary>
    private void _STATE_FloatOnWater()
    {
        this._HorizontalMovementInWater();

        // dampen the water wave movement
        this.velocity.y *= 0.9f;

        // A positive gap means too deep, so the push is upward.
        float gap_to_ideal = this._percent_submersed_in_water - this._ideal_submersion_lvl;

        this.velocity.y += ( gap_to_ideal ) * 10F * Time.deltaTime;
    }

    /// <summary>
    /// Sprint step: dust, stamina drain, then the exits (slip, slide, wall, fall, skid) and speed
    /// control.
    /// </summary>
    private void _STATE_Sprinting()
    {
        // Puffs or splashes every 0.15 seconds behind the runner.
        this._dust_timer += Time.deltaTime;

        if (this._dust_timer > 0.15F)
        {
            this._dust_timer = 0F;

            if(this._transform.localScale.x > 0F)
            {
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x, this._transform.position.y-0.9f, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.LEFT,
                    water_splash_intensity: 3
                );
            }
            else
            {
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x, this._transform.position.y-0.9f, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.RIGHT,
                    water_splash_intensity: 3
                );
            }
        }

        // Drains 0.5 every step, also while coasting after release.
        this._UseUpStamina(20F/40F);

        // At 5 or less the held sprint is released for the player, starting the coast-down.
        if( PT2.gale_interacter.stats.stamina <=5F)
        {
            this._control.SPRINT_HELD = false;
        }

        // scan for steep slopes
        if (this._CheckForSlippage())
        {
            this._GoToState(GaleLogic.GALE_STATE.SLIP_ON_SLOPE);
            return;
        }

        // neccesary transitions
        if(this._control.UP_DOWN_AXIS == -1F)
        {
            // Down while sprinting slides.
            this._GoToState(GaleLogic.GALE_STATE.SLIDING);
            return;
        }

        // A wall ends the sprint at once.
        if(this._WallInFrontOfGale())
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            return;
        }

        // movement within sprinting state
        if (!this._control.SPRINT_HELD)
        {
            // Coasting loses 1.5% speed per step; from 10.875 it takes about 27 steps to fall
            // under the run speed of 7.25 and return to default.
            this.velocity.x *= 0.985f;

            // Animator speed is the squared speed ratio: 8.7 / 10.875 = 0.8 gives 0.64.
            this._anim.speed = Mathf.Abs( velocity.x / max_vx_sprint );
            this._anim.speed *= this._anim.speed;

            if (Mathf.Abs(this.velocity.x) < this.max_vx_run)
            {
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                return;
            }
        }
        else
        {
            this._anim.speed = 1F;
            // Holding gains 2% per step, capped at 10.875 with the sign kept.
            this.velocity.x *= 1.02F;

            float abs_velocity_x = Mathf.Abs(this.velocity.x);

            if (abs_velocity_x > this.max_vx_sprint)
            {
                this.velocity.x *= this.max_vx_sprint / abs_velocity_x;
            }
        }

        // out of sprinting state transitions triggered by:
        // - FREEFALL
        if (
            !this._mover2.collision_info.below &&
            this._mover2.DistanceToGround(2F) > 0.5F
        )
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            // Set after _GoToState, which does not touch momentum, so the sprint speed carries
            // into the fall.
            this.momentum.x = this.velocity.x;
            return;
        }

        // - SKIDDING MANUEVER TO THE OPPOSITE X DIRECTION
        if (this._transform.localScale.x > 0F)
        {
            // A hard reverse on the stick, past 0.85, starts a skid.
            if (this._control.LEFT_RIGHT_AXIS < -0.85F)
            {
                this._GoToState(GaleLogic.GALE_STATE.SKID_STATE);
            }
        }
        else if (this._control.LEFT_RIGHT_AXIS > 0.85F)
        {
            this._GoToState(GaleLogic.GALE_STATE.SKID_STATE);
        }

    }

    /// <summary>
    /// Skid: dust ahead every 0.1 seconds and 11% speed loss per step; from 10.875 the speed drops
    /// under 1 after 21 steps and Gale returns to default.
    /// </summary>
    private void _STATE_Skidding()
    {
        this._dust_timer += Time.deltaTime;

        if (this._dust_timer > 0.1F)
        {
            this._dust_timer = 0F;

            if (this._transform.localScale.x > 0F)
            {
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x + 0.5F, this._transform.position.y-0.9f, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.RIGHT
                );
            }
            else
            {
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x - 0.5F, this._transform.position.y-0.9f, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.LEFT
                );
            }
        }

        this.velocity.x *= 0.89F;

        if (Mathf.Abs(this.velocity.x) < 1F)
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            return;
        }

        // - FREEFALL
        if (
            !this._mover2.collision_info.below &&
            this._mover2.DistanceToGround(2F) > 0.5F
        )
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            return;
        }

    }

    /// <summary>
    /// Called by animation events at the end of an action: 0 and 3 return to default, 1 to the
    /// after-stab crouch, 2 to air, 20 drops a mine at the feet, 21 throws one from the bullet
    /// origin. Other numbers do nothing.
    /// </summary>
    public void _EventAttackFinished(int attack_type)
    {

        switch (attack_type)
        {
            // fall back to state1 if finished
            case 0:
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                break;

            // fall back to crouch state if finished
            case 1:
                this._GoToState(GaleLogic.GALE_STATE.FROM_GROUND_ATK_TO_CROUCH);
                break;
                
            // fall back to in air state
            case 2:
                this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
                break;

            // fall back to default state
            case 3:
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                break;

            // mine throw (on ground)
            case 20:
                // Ground mine: 0.75 in front at foot level, falling at 2.
                if (this._transform.localScale.x > 0f)
                {
                    PT2.item_gen.CreateGaleMine(0, this._transform.position + new Vector3(0.75f, -0.9f, 0F), new Vector2(0f, -2f));
                }
                else
                {
                    PT2.item_gen.CreateGaleMine(0, this._transform.position + new Vector3(-0.75f, -0.9f, 0F), new Vector2(0f, -2f));
                }
                break;

            // mine throw (in air)
            case 21:
                // Air mine: 18 forward when moving faster than 10, otherwise 12, both 5 downward.
                if (Mathf.Abs(this.velocity.x) > 10F)
                {
                    PT2.item_gen.CreateGaleMine(0, this._transform.position + this._bullet_origin, new Vector2(this._transform.localScale.x > 0f ? 18f : -18f, -5f));
                }
                else
                {
                    PT2.item_gen.CreateGaleMine(0, this._transform.position + this._bullet_origin, new Vector2(this._transform.localScale.x > 0f ? 12f : -12f, -5f));
                }
                break;
        }
    }

    /// <summary>
    /// Animation event that opens the combo window; a press buffered before it chains at once.
    /// </summary>
    public void _EventEarlyComboOpportunity()
    {
        this._can_now_do_next_atk = true;

        if (this._queued_up_next_atk_early)
        {
            this._DoSuccessiveAtk();
        }
    }

    /// <summary>
    /// Applied by each attack entry; _GoToState resets speed to 1 first.
    /// </summary>
    private void _SetAttackSpeed()
    {
        this._anim.speed = this.gale_atk_speed;
    }

    /// <summary>
    /// Chains the next hit: 1 to 2 to 3 to 4 to 1, the jogging attack to 2, and each stab repeats
    /// itself, each for 15 stamina (the ground stab 10.05). With too little stamina the combo ends,
    /// in a crouch after a ground stab and in default otherwise.
    /// </summary>
    public void _DoSuccessiveAtk()
    {
        if (!this._EnoughStamina())
        {
            if (this._curr_state_enum == GALE_STATE.ATTACK_GROUND_STAB)
            {
                this._GoToState(GALE_STATE.DUCK_STATE);
            }
            else
            {
                this._GoToState(GALE_STATE.DEFAULT);
            }

            return;
        }

        // State enums other than those listed leave the state unchanged.
        if (this._curr_state_enum == GALE_STATE.ATTACK_ONE)
        {
            this._UseUpStamina(STAMINA_ATTACK_COST);

            this._GoToState(GaleLogic.GALE_STATE.ATTACK_TWO);
        }
        else if (this._curr_state_enum == GALE_STATE.ATTACK_TWO)
        {
            this._UseUpStamina(STAMINA_ATTACK_COST);

            this._GoToState(GaleLogic.GALE_STATE.ATTACK_THREE);
        }
        else if (this._curr_state_enum == GALE_STATE.ATTACK_THREE)
        {
            this._UseUpStamina(STAMINA_ATTACK_COST);

            this._GoToState(GaleLogic.GALE_STATE.ATTACK_FOUR);
        }
        else if (this._curr_state_enum == GALE_STATE.ATTACK_FOUR)
        {
            this._UseUpStamina(STAMINA_ATTACK_COST);

            this._GoToState(GaleLogic.GALE_STATE.ATTACK_ONE);

            // From the fourth hit, attack one is asked to start at normalized time 0.08.
            this._anim.ForceStateNormalizedTime(0.08F);
        }
        else if(this._curr_state_enum == GALE_STATE.ATTACK_JOGGING_FORWARD)
        {
            this._UseUpStamina(STAMINA_ATTACK_COST);

            this._GoToState(GaleLogic.GALE_STATE.ATTACK_TWO);
        }
        else if (this._curr_state_enum == GALE_STATE.ATTACK_UP_STAB)
        {
            this._UseUpStamina(STAMINA_ATTACK_COST);

            this._GoToState(GaleLogic.GALE_STATE.ATTACK_UP_STAB);
            // A repeated stab restarts its animation from 0.
            this._anim.ForceStateNormalizedTime(0F);
        }
        else if (this._curr_state_enum == GALE_STATE.ATTACK_GROUND_STAB)
        {
            this._UseUpStamina(STAMINA_ATTACK_COST * 0.67F);

            this._GoToState(GaleLogic.GALE_STATE.ATTACK_GROUND_STAB);
            this._anim.ForceStateNormalizedTime(0F);
        }

    }

    /// <summary>
    /// Animation event that turns on hitbox 1 to 7 for 0.1 seconds. The forward and air hitboxes
    /// first set their knock-back by facing, mirrored left to right: 45/135, 0/180, 225/315.
    /// </summary>
    public void _EventActivateAttackHitbox(int hitbox_type)
    {
        switch (hitbox_type)
        {
            case 1:
                if (this._transform.localScale.x > 0F)
                {
                    this._hitbox_front_1.attack_stats.knock_back_angle = 45F;
                }
                else
                {
                    this._hitbox_front_1.attack_stats.knock_back_angle = 135F;
                }

                this._hitbox_front_1.Activate(0.1F);

                break;

            case 2:
                if (this._transform.localScale.x > 0F)
                {
                    this._hitbox_front_2.attack_stats.knock_back_angle = 45F;
                }
                else
                {
                    this._hitbox_front_2.attack_stats.knock_back_angle = 135F;
                }

                this._hitbox_front_2.Activate(0.1F);
                break;

            case 3:
                if (this._transform.localScale.x > 0F)
                {
                    this._hitbox_front_3.attack_stats.knock_back_angle = 45F;
                }
                else
                {
                    this._hitbox_front_3.attack_stats.knock_back_angle = 135F;
                }

                this._hitbox_front_3.Activate(0.1F);

                break;

            case 4:
                if (this._transform.localScale.x > 0F)
                {
                    this._hitbox_air_1.attack_stats.knock_back_angle = 0F;
                }
                else
                {
                    this._hitbox_air_1.attack_stats.knock_back_angle = 180F;
                }

                this._hitbox_air_1.Activate(0.1F);
                break;

            case 5:
                if (this._transform.localScale.x > 0F)
                {
                    this._hitbox_air_2.attack_stats.knock_back_angle = 225F;
                }
                else
                {
                    this._hitbox_air_2.attack_stats.knock_back_angle = 315F;
                }

                this._hitbox_air_2.Activate(0.1F);
                break;

            case 6:
                // The down and up hitboxes keep the knock-back angle they were loaded with.
                this._hitbox_down.Activate(0.1F);
                break;

            case 7:
                this._hitbox_up.Activate(0.1F);
                break;
        }
    }



    /// <summary>
    /// Leap attack without steering. On landing after 0.05 seconds, the larger of fall lag and
    /// attack lag sets the landing lag; after 10 seconds in the air it returns to the air state.
    /// </summary>
    private void _STATE_LeapAerialAttack()
    {
        if (this._wait_time > 0.05F && this._mover2.collision_info.below)
        {
            if (this._curr_state_enum == GALE_STATE.ATTACK_LEAPING_BAIR)
            {
                PT2.sound_g.StopGlobalSfx(
                    (int)COMMON_SFX.GALE_ATTACK_5_END_SFX
                );
            }

            // Fall lag from the time spent falling; attack lag from how far the attack animation
            // has played.
            float landing_lag_amt = this._GetLandingLagAmt(false, this._fall_time);
            float aerial_lag_amt = this._GetLandingLagAmt(true, 0f);

            // exit to state1
            if (landing_lag_amt == 0F && aerial_lag_amt == 0F)
            {
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            }
            else if (aerial_lag_amt > landing_lag_amt)
            {
                // The lag becomes the landing state's start time: lag 0.34 starts it at 0.66, so
                // it ends after 0.34 seconds.
                this._GoToState(GaleLogic.GALE_STATE.LANDING_LAG, 1F - aerial_lag_amt);
            }
            else
            {
                this._GoToState(GaleLogic.GALE_STATE.LANDING_LAG, 1F - landing_lag_amt);
            }

            return;
        }

        if (this._wait_time > 10F)
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            return;
        }

    }

    /// <summary>
    /// Air attack with weak control (a quarter of acceleration, no quick reversal) and jump-cut;
    /// lands like the leap attack.
    /// </summary>
    private void _STATE_AerialAttack()
    {

        this.__NormalJumpConditions();
        // Rest drag 0.6 and stick-scaled speed, but a reversing stick must work against the
        // current speed.
        this._MovementVx( this.max_vx_run, this.acceleration_x / 4, 0.6F, true, false );

        if (this._wait_time > 0.05F && this._mover2.collision_info.below)
        {
            if (this._curr_state_enum == GALE_STATE.ATTACK_BAIR)
            {
                PT2.sound_g.StopGlobalSfx(
                    (int)COMMON_SFX.GALE_ATTACK_5_END_SFX
                );
            }

            float landing_lag_amt = this._GetLandingLagAmt(false, this._fall_time);
            float aerial_lag_amt = this._GetLandingLagAmt(true,0f);

            // exit to state1
            if (landing_lag_amt == 0F && aerial_lag_amt == 0F)
            {
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            }
            else if (aerial_lag_amt > landing_lag_amt)
            {
                this._GoToState(GaleLogic.GALE_STATE.LANDING_LAG, 1F - aerial_lag_amt);
            }
            else
            {
                this._GoToState(GaleLogic.GALE_STATE.LANDING_LAG, 1F - landing_lag_amt);
            }

            return;
        }

        if (this._wait_time > 10F)
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
        }
    }

    /// <summary>
    /// Up or ground stab: slows to a stop and ends after 1 second if no animation event ended it
    /// first.
    /// </summary>
    private void _STATE_AttackUpOrDown()
    {
        this.velocity.x *= 0.9F;

        if (Mathf.Abs(this.velocity.x) < 0.01F)
        {
            this.velocity.x = 0F;
        }

        // Fallback exit; the ground stab goes to the crouch and the up stab to default.
        if (this._wait_time > 1F)
        {
            if (this._curr_state_enum == GALE_STATE.ATTACK_GROUND_STAB)
            {
                this._EventAttackFinished(1);
            }
            else
            {
                this._EventAttackFinished(3);
            }

        }
    }

    /// <summary>
    /// Forward attacks slow on ground only and return to default after 0.75 seconds, unless a combo
    /// or event changes state first.
    /// </summary>
    private void _STATE_AttackForward()
    {
        // diminish momentum
        if (this._mover2.collision_info.below)
        {
            this.velocity.x *= 0.9F;

            if (Mathf.Abs(this.velocity.x) < 0.01F)
            {
                this.velocity.x = 0F;
            }
        }

        // default
        if (this._wait_time > 0.75F)
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Charge: slows faster (0.85 per step) while attack is held; on release it pays 15 stamina and
    /// does a jogging attack above speed 2, or the first combo hit otherwise.
    /// </summary>
    private void _STATE_HoldAttackCharge()
    {

        // diminish momentum
        if (this._mover2.collision_info.below) {
            this.velocity.x *= 0.85f;

            if (Mathf.Abs(this.velocity.x) < 0.01f)
            {
                this.velocity.x = 0f;
            }
                
        }

        if (!this._control.ATTACK_HELD)
        {
            // Too little stamina on release cancels to default without attacking.
            if(!this._EnoughStamina())
            {
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                return;
            }

            this._UseUpStamina(STAMINA_ATTACK_COST);

            if (Mathf.Abs(this.velocity.x) > 2F)
            {
                this._GoToState(GaleLogic.GALE_STATE.ATTACK_JOGGING_FORWARD);
            }
            else
            {
                this._GoToState(GaleLogic.GALE_STATE.ATTACK_ONE);
            }
        }
    }

    /// <summary>
    /// Variable jump height: while rising without jump held, vertical speed shrinks 15% per step.
    /// </summary>
    private void __NormalJumpConditions()
    {
        if (this.velocity.y > 0F && !this._control.JUMP_HELD)
        {
            this.velocity.y *= 0.85f;
        }
    }

    /// <summary>
    /// Normal airborne state; on landing after 0.05 seconds it goes to landing lag if the fall was
    /// long enough, otherwise default.
    /// </summary>
    private void _STATE_InAir()
    {
        this.__NormalJumpConditions();


        if (this.velocity.y < 0f)
        {
            // Switches to the fall pose once speed turns downward.
            this._anim.SetInteger(anim_state, 3);
        }

        this._MovementVx(this.max_vx_run, this.acceleration_x);

        // The 0.05 second guard keeps the ground contact of the jump's first step from counting as
        // a landing.
        if (this._wait_time > 0.05F && this._mover2.collision_info.below)
        {
            float landing_lag_amt = this._GetLandingLagAmt(false, this._fall_time);

            if (landing_lag_amt > 0F)
            {
                this._GoToState(GaleLogic.GALE_STATE.LANDING_LAG, 1F - landing_lag_amt );
            }
            else{
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT );
            }

        }
        else
        {
            // Kept only while airborne, so the value is the speed just before touching down.
            this._vy_last_frame = this._mover2.collision_info.velocity_old.y;
        }

        
    }

    /// <summary>
    /// Leap: no steering and no jump-cut, so the full arc plays at sprint speed; landing works like
    /// _STATE_InAir.
    /// </summary>
    private void _STATE_Leap()
    {
        if (this.velocity.y < 0F)
        {
            this._anim.SetInteger(anim_state, 3);
        }

        if (this._wait_time > 0.05F && this._mover2.collision_info.below)
        {
            float landing_lag_amt = this._GetLandingLagAmt(false, this._fall_time);

            if (landing_lag_amt > 0F)
            {
                this._GoToState(GaleLogic.GALE_STATE.LANDING_LAG, 1F - landing_lag_amt );
            }
            else{
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT );
            }
        }
    }

    /// <summary>
    /// Counts steps on which Gale's y is exactly the previous step's y; past five such steps the
    /// air throw ends in default.
    /// </summary>
    private void __SharpSpikeCheck()
    {
        if (this.y_last_frame == this._transform.position.y)
        {
            this.same_y_in_air_frames += 1;

            if (this.same_y_in_air_frames > 5)
            {
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            }
        }

        this.y_last_frame = this._transform.position.y;
    }

    /// <summary>
    /// Steers velocity.x from the stick and returns -1, 0 or 1 for the stick direction. Under 0.1
    /// stick, speed shrinks by rest_drag per step. Otherwise acceleration is added toward the
    /// stick, speed is clamped to max_state_speed and then scaled by stick strength if
    /// vary_ctrl_spd. Example: stick 0.9, acceleration 2, max 7.25 settles at 7.25 × 0.9 = 6.525;
    /// stick 0.5 settles at 2, where (2 + 2) × 0.5 = 2.
    /// </summary>
    private int _MovementVx(float max_state_speed, float acceleration, float rest_drag = 0.6F, bool vary_ctrl_spd = true, bool allow_quick_reversal = true)
    {
        int direction = 0;

        float mag_lr_ctrl_movement = Mathf.Abs( this._control.LEFT_RIGHT_AXIS );

        if (mag_lr_ctrl_movement < 0.1F)
        {
            this.velocity.x *= rest_drag;

            if (Mathf.Abs(this.velocity.x) < 0.01F)
            {
                this.velocity.x = 0F;
            }
        }
        else
        {
            if (this._control.LEFT_RIGHT_AXIS > 0F)
            {
                this.velocity.x += acceleration;

                // Quick reversal: speed against the stick first drops to 0, so turning around
                // starts from a standstill instead of decelerating.
                if (allow_quick_reversal)
                {
                    this.velocity.x = this.velocity.x < 0 ? 0F : this.velocity.x;
                }

                direction = 1;
            }
            else
            {
                this.velocity.x -= acceleration;

                if (allow_quick_reversal)
                {
                    this.velocity.x = this.velocity.x > 0 ? 0F : this.velocity.x;
                }

                direction = -1;
            }

            this.velocity.x =
                this.velocity.x > max_state_speed ? max_state_speed :
                this.velocity.x < -max_state_speed ? -max_state_speed : this.velocity.x;

            // Scaling after the clamp makes a half stick give about half speed at most.
            if (vary_ctrl_spd)
            {
                this.velocity.x *= mag_lr_ctrl_movement;
            }
        }

        return direction;
    }

    /// <summary>
    /// Hurt: slides to a halt on ground and returns to default after 1 second of state time, or 0.5
    /// seconds when ReceiveAttackResult starts the clock at 0.5 for weaker knock-back.
    /// </summary>
    private void _STATE_Hurt()
    {
        if (this._mover2.collision_info.below)
        {
            this.velocity.x *= 0.9F;
        }

        if (this._wait_time > 1F)
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Knocked out for _KOed_time seconds, then the hurtbox turns back on.
    /// </summary>
    private void _STATE_KnockedOutOnFloor()
    {
        if (this._mover2.collision_info.below)
        {
            this.velocity.x *= 0.9F;
        }

        if (this._wait_time > this._KOed_time)
        {
            this._hurtbox.Activate();
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Recovery after a roll or bump: slows, falls if ground is lost, and crouches after 1 second
    /// of state time.
    /// </summary>
    private void _STATE_RollRecovery()
    {
        // diminish momentum
        this.velocity.x *= 0.85f;

        if (!this._mover2.collision_info.below)
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
        }
        else if (this._wait_time > 1F)
        {
            this._GoToState(GaleLogic.GALE_STATE.DUCK_STATE);
        }
    }

    /// <summary>
    /// Landing lag ends at 1 second of state time, so its length is 1 minus the start value. Losing
    /// ground cancels into an air state, and the carry flag decides which air and ground states
    /// follow.
    /// </summary>
    private void _STATE_LandingLag()
    {
        // diminish momentum
        this.velocity.x *= 0.85f;

		if (!this._mover2.collision_info.below)
		{
            if (this._liftable_mover.enabled)
            {
                this._GoToState(GaleLogic.GALE_STATE.IN_AIR_CARRY);
            }
            else
            {
                this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            }
		}
		else if (this._wait_time > 1F)
		{
            if (this._liftable_mover.enabled)
            {
                this._GoToState(GaleLogic.GALE_STATE.CARRY_STATE_1);
            }
            else
            {
                this._GoToState(GaleLogic.GALE_STATE.DUCK_STATE);
            }
		}
    }

    /// <summary>
    /// Returns the lag in seconds, 0 for none.
    /// </summary>
    private float _GetLandingLagAmt(bool from_aerial_atk, float time_spent_falling)
    {
        // exit to Landing_lag or state1
        float landing_lag_amt = 0F;

        if (from_aerial_atk)
        {
            AnimatorStateInfo atkinfo = this._anim.GetCurrentAnimatorStateInfo(0);
            // Aerial: phase is normalized attack time / 0.25; after a quarter of the animation
            // there is no lag, before it 0.5 - 0.4 × phase, so 0.1 gives phase 0.4 and lag 0.34.
            float hf_anim_transition_phase = atkinfo.normalizedTime / 0.25F;

            if (hf_anim_transition_phase > 1F)
            {
                return 0F;
            }
            else
            {
                landing_lag_amt = LONGEST_LAG - (LONGEST_LAG - SHORTEST_LAG) * hf_anim_transition_phase;
            }

        }
        else
        {
            // As in: both Gale's feet have touched the ground
            if (time_spent_falling > 0.5F)
            {

                // ensure the fall_intensity is NEVER larger than 1F
                float fall_intensity = time_spent_falling - 0.5F;

                if (fall_intensity > 1F)
                {
                    fall_intensity = 1F;
                }

                // Fall: above 0.5 seconds, 0.1 + 0.4 × min(t - 0.5, 1); 0.75 seconds gives 0.2,
                // and lag reaches 0.5 at 1.5 seconds.
                landing_lag_amt = SHORTEST_LAG + (LONGEST_LAG - SHORTEST_LAG) * fall_intensity;
            }
        }

        return landing_lag_amt;
    }

    /// <summary>
    /// Throws after 0.5 seconds if the animation event has not already, then returns to air or
    /// default.
    /// </summary>
    private void _STATE_Throwing()
    {
        if (this._wait_time > 0.5F)
        {
            this._EventThrow();
            this._EventBackToDefault();
        }
    }

    /// <summary>
    /// Releases the liftable with velocity (14, 6) in the facing direction.
    /// </summary>
    public void _EventThrow()
    {
        this._liftable_mover.BreakConnection(
            new Vector2(this.transform.localScale.x > 0F ? 14F : -14F, 6F),
            true
        );
    }

    /// <summary>
    /// Chooses air or default by ground contact; used by animation events and the throw and
    /// uncrouch states.
    /// </summary>
    public void _EventBackToDefault()
    {
        if (!this._mover2.collision_info.below)
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
        }
        else
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }

    }

    /// <summary>
    /// Stands up over 1 second; it can drop back to ducking, turn around or fall during that time.
    /// </summary>
    private void _STATE_UnCrouching()
    {
        this.velocity.x *= 0.9F;

        if (Mathf.Abs(this.velocity.x) < 0.01f)
        {
            this.velocity.x = 0F;
        }

        // Down again returns to the crouch; the rest of this step still runs on the new state.
        if (this._control.UP_DOWN_AXIS == -1F)
        {
            this._GoToState(GaleLogic.GALE_STATE.GO_TO_DUCK);
        }

        if (this._control.LEFT_RIGHT_AXIS != 0F)
        {
            this._transform.localScale = new Vector3(
                this._control.LEFT_RIGHT_AXIS > 0F ? 1F : -1F,
                1F, 1F
            );
        }

		if (!this._mover2.collision_info.below)
		{
			this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
		}

        // out of uncrouch state
        if (this._wait_time > 1F)
        {
            this._EventBackToDefault();
        }
    }

    /// <summary>
    /// Crouch: slows to a stop, turns with the stick, and stands only when down is released and a
    /// standing box (0.625 × 1.875) fits at the current position.
    /// </summary>
    private void _STATE_Ducking()
    {
        this.velocity.x *= 0.9F;



        // Tiny speeds snap to zero so the crouch comes to rest.
        if (Mathf.Abs(this.velocity.x) < 0.01f)
        {
            this.velocity.x = 0F;
        }

        // transition to uncrouch only if there is nothing overhead
        if
        (

            this._control.UP_DOWN_AXIS != -1F &&

            GL.C_PlatboxWillNotCollide(
                this._transform.position,
                new Vector2(0.625F, 1.875F),
                Vector2.zero,
                GL.mask_GROUND_LIFTABLE_ENEMY,
                0.015F,
                GL.overhead_collisions_to_ignore
            )
        )
        {
            this._GoToState(GaleLogic.GALE_STATE.UNCROUCH);
            return;
        }

        if (this._control.LEFT_RIGHT_AXIS != 0F)
        {
            this._transform.localScale = new Vector3(
                this._control.LEFT_RIGHT_AXIS > 0F ? 1F : -1F,
                1F, 1F
            );
        }

        if (!this._mover2.collision_info.below)
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
        }
    }

    /// <summary>
    /// Ladder climbing. Idle stick stops and freezes the animation. The larger stick axis picks
    /// horizontal or vertical movement, and each move is probed 0.15 units ahead: if all corners
    /// stay on the ladder the move is straight at speed 3, otherwise the ladder's bend is read with
    /// a ray and followed diagonally.
    /// </summary>
    private void _STATE_ClimbingLadder()
    {
        // check if all corners are touching ladder

        int _ccrmc = GL.E_CornersResideInMaskCheck(
            this._platbox.bounds,
            Vector2.zero,
            GL.mask_LADDER, 0F
        );


        // exit state
        if (_ccrmc != 15)
        {
            
            // Any corner off the ladder ends climbing.
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            return;
        }

        // stand still on the ladder while the stick is idle
        if ( this._control.IsControlStickDeadZone( 0.2F, true, false) )
        {
            // Idle stick: no movement and the animation is frozen until the stick moves.
            this.velocity = Vector3.zero;
            this._anim.enabled = false;
            return;
        }

        // variables 
        bool diagonalize = true;


        // cardinal transforms
        if (Mathf.Abs(this._control.LEFT_RIGHT_AXIS) >= Mathf.Abs(this._control.UP_DOWN_AXIS) )
        {
            // Ties between the axes go horizontal.
            this.velocity.y = 0F;
            
            if (!this._anim.enabled)
            {
                this._anim.enabled = true;
            }

            // 0.15 ahead in the move direction must keep all four bits set for straight movement.
            Vector2 move_vec = new Vector2(0.15F, 0F);

            // moving right
            if ( this._control.LEFT_RIGHT_AXIS > 0F )
            {
                _ccrmc = GL.E_CornersResideInMaskCheck(
                    this._platbox.bounds,
                    move_vec,
                    GL.mask_LADDER, 0F
                );

                // true cardinal movement
                if(_ccrmc == 15)
                {
                    this._transform.localScale = Vector3.one;

                    this._anim.SetInteger( anim_state, 700 );
                    this.velocity.x = this._ladder_speed;
                }

                // going diagonal
                else
                {
                    // Only one of the leading corners stays on the ladder; the ray reads the
                    // surface normal and the climb follows that angle, if a 0.1 step along it
                    // keeps all corners on.
                    bool bottom_right_cast = (_ccrmc & 2) == 2;
                    bool top_right_cast = (_ccrmc & 8) == 8;

                    // going down (turn around vec)
                    if ( bottom_right_cast && !top_right_cast  )
                    {

                        // do a scan from the top right corner to determine what direction it is leaning to
                        Vector2 diagonal_vecTR = this._GetDiagonalLadderVec(
                            new Vector2(this._platbox.bounds.max.x, this._platbox.bounds.min.y) + move_vec,
                            new Vector2(-1F, 0F)
                        );

                        // Mirrors the direction for the right-hand side before the fit test.
                        diagonal_vecTR.x *= -1F;

                        if(
                            GL.E_CornersResideInMaskCheck(
                                this._platbox.bounds,
                                0.1F * diagonal_vecTR,
                                GL.mask_LADDER, 0F
                            ) == 15
                        )
                        {
                            this.velocity = this._ladder_speed * diagonal_vecTR;
                            diagonalize = false;
                        }
                    }

                    // going up (forward vec)
                    else if (!bottom_right_cast && top_right_cast)
                    {
                        // do a scan from the bottom right corner to determine what direction it is leaning to
                        Vector2 diagonal_vecBR = this._GetDiagonalLadderVec(
                            new Vector2(this._platbox.bounds.max.x, this._platbox.bounds.max.y) + move_vec,
                            new Vector2(-1F, 0F)
                        );

                        diagonal_vecBR.x *= -1F;

                        if(
                            GL.E_CornersResideInMaskCheck(
                                this._platbox.bounds,
                                0.1F * diagonal_vecBR,
                                GL.mask_LADDER, 0F
                            ) == 15
                        )
                        {
                            this.velocity = this._ladder_speed * -diagonal_vecBR;
                            diagonalize = false;
                        }
                    }

                    // anomalous case of coming up off a diagonal
                    if (diagonalize)
                    {
                        // No valid direction: horizontal speed stops and the animation freezes.
                        this.velocity.x = 0F;
                        this._anim.enabled = false;
                    }

                }
            }

            // moving left
            else
            {
                _ccrmc = GL.E_CornersResideInMaskCheck(
                    this._platbox.bounds,
                    -move_vec,
                    GL.mask_LADDER, 0F
                );

                // true cardinal movement
                if (_ccrmc == 15)
                {
                    this._transform.localScale = GL.flipped_x;

                    this._anim.SetInteger(anim_state, 7);
                    this.velocity.x = -this._ladder_speed;
                }
                // going diagonal
                else
                {
                    // Leftward uses bits 1 and 4, named bottom_left and top_left here.
                    bool bottom_left_cast = (_ccrmc & 1) == 1;
                    bool top_left_cast = (_ccrmc & 4) == 4;

                    // going up (reverse vec)
                    if (bottom_left_cast && !top_left_cast)
                    {

                        // do a scan from the top right corner to determine what direction it is leaning to
                        Vector2 diagonal_vecTL = this._GetDiagonalLadderVec(
                            new Vector2(this._platbox.bounds.min.x, this._platbox.bounds.min.y) - move_vec,
                            new Vector2(1F, 0F)
                        );

                        if(
                            GL.E_CornersResideInMaskCheck(
                                this._platbox.bounds,
                                0.1F * diagonal_vecTL,
                                GL.mask_LADDER, 0F
                            ) == 15
                        )
                        {
                            this.velocity = this._ladder_speed * diagonal_vecTL;
                            diagonalize = false;
                        }
                    }

                    // going down (forward vec)
                    else if (!bottom_left_cast && top_left_cast)
                    {
                        // do a scan from the bottom right corner to determine what direction it is leaning to
                        Vector2 diagonal_vecBL = this._GetDiagonalLadderVec(
                            new Vector2(this._platbox.bounds.min.x, this._platbox.bounds.max.y) - move_vec,
                            new Vector2(1F, 0F)
                        );

                        if(
                            GL.E_CornersResideInMaskCheck(
                                this._platbox.bounds,
                                0.1F * diagonal_vecBL,
                                GL.mask_LADDER, 0F
                            ) == 15
                        )
                        {
                            this.velocity = this._ladder_speed * -diagonal_vecBL;
                            diagonalize = false;
                        }
                    }

                    // anomalous case of coming up off a diagonal
                    if (diagonalize)
                    {
                        this.velocity.x = 0F;
                        this._anim.enabled = false;
                    }

                }
            }
        }

        // vertical transforms
        else
        {
            // reset
            this._anim.SetInteger(anim_state, 6);
            // Vertical climbing always uses the flipped pose and no horizontal speed.
            this._anim.enabled = true;
            this.velocity.x = 0F;
            this._transform.localScale = GL.flipped_x;

            Vector2 move_vec = new Vector2(0F, 0.15F);

            // climbing UPWARD
            if ( this._control.UP_DOWN_AXIS > 0F )
            {
                _ccrmc = GL.E_CornersResideInMaskCheck(
                    this._platbox.bounds,
                    move_vec,
                    GL.mask_LADDER, 0F
                );

                // true cardinal movement
                if (_ccrmc == 15)
                {
                    this.velocity.y = this._ladder_speed;
                }

                // going diagonal
                else
                {
                    // Upward uses bits 1 and 2, named top_left and top_right here.
                    bool top_left_cast = (_ccrmc & 1) == 1;
                    bool top_right_cast = (_ccrmc & 2) == 2;

                    // going up and to the right (forward vec)
                    if (top_left_cast && !top_right_cast)
                    {

                        // do a scan from the top right corner to determine what direction it is leaning to
                        Vector2 diagonal_vecTR = this._GetDiagonalLadderVec(
                            new Vector2(this._platbox.bounds.max.x, this._platbox.bounds.max.y) + move_vec,
                            new Vector2(0F, -1F)
                        );

                        diagonal_vecTR.x *= -1F;

                        if(
                            GL.E_CornersResideInMaskCheck(
                                this._platbox.bounds,
                                0.1F * diagonal_vecTR,
                                GL.mask_LADDER, 0F
                            ) == 15
                        )
                        {
                            this.velocity = this._ladder_speed * diagonal_vecTR;
                            diagonalize = false;
                        }

                    }

                    // going up and to the left (reverse vec)
                    else if (!top_left_cast && top_right_cast)
                    {
                        Vector2 diagonal_vecTL = this._GetDiagonalLadderVec(
                            new Vector2(this._platbox.bounds.min.x, this._platbox.bounds.max.y) + move_vec,
                            new Vector2(0F, -1F)
                        );

                        if(
                            GL.E_CornersResideInMaskCheck(
                                this._platbox.bounds,
                                0.1F * diagonal_vecTL,
                                GL.mask_LADDER, 0F
                            ) == 15
                        )
                        {
                            this.velocity = this._ladder_speed * diagonal_vecTL;
                            diagonalize = false;
                        }


                    }

                    // anomalous case of coming top off a diagonal
                    if (diagonalize)
                    {
                        // No valid direction upward: vertical speed stops and the animation
                        // freezes.
                        this.velocity.y = 0F;
                        this._anim.enabled = false;
                    }

                }



            }

            // falling DOWNWARD
            else
            {
                _ccrmc = GL.E_CornersResideInMaskCheck(
                    this._platbox.bounds,
                    -move_vec,
                    GL.mask_LADDER, 0F
                );

                // true cardinal movement
                if (_ccrmc == 15)
                {
                    this.velocity.y = -this._ladder_speed;
                }

                // going diagonal
                else
                {
                    // Downward uses bits 4 and 8, named bottom_left and bottom_right here.
                    bool bottom_left_cast = (_ccrmc & 4) == 4;
                    bool bottom_right_cast = (_ccrmc & 8) == 8;

                    // going down and to the right (reverse vec)
                    if (bottom_left_cast && !bottom_right_cast)
                    {

                        // do a scan from the top right corner to determine what direction it is leaning to
                        Vector2 diagonal_vecBR = this._GetDiagonalLadderVec(
                            new Vector2(this._platbox.bounds.max.x, this._platbox.bounds.min.y) - move_vec,
                            new Vector2(0F, 1F)
                        );

                        // Mirrors the vertical part of the direction for this side.
                        diagonal_vecBR.y *= -1F;

                        if(
                            GL.E_CornersResideInMaskCheck(
                                this._platbox.bounds,
                                0.1F * diagonal_vecBR,
                                GL.mask_LADDER, 0F
                            ) == 15
                        )
                        {
                            this.velocity = this._ladder_speed * diagonal_vecBR;
                            diagonalize = false;
                        }
                    }

                    // going down and to the left (forward vec)
                    else if (!bottom_left_cast && bottom_right_cast)
                    {
                        Vector2 diagonal_vecBL = this._GetDiagonalLadderVec(
                            new Vector2(this._platbox.bounds.min.x, this._platbox.bounds.min.y) - move_vec,
                            new Vector2(0F, 1F)
                        );

                        if(
                            GL.E_CornersResideInMaskCheck(
                                this._platbox.bounds,
                                0.1F * diagonal_vecBL,
                                GL.mask_LADDER, 0F
                            ) == 15
                        )
                        {
                            this.velocity = this._ladder_speed * -diagonal_vecBL;
                            diagonalize = false;
                        }

                    }

                    // anomalous case of coming bottom off a diagonal
                    if (diagonalize)
                    {
                        this.velocity.y = 0F;
                        this._anim.enabled = false;
                    }

                }

            }
        }

    }

    /// <summary>
    /// Casts 1 unit at the ladder and turns the angle between the hit normal and up (0 to 180
    /// degrees) into a direction vector; callers mirror or negate it for each side.
    /// </summary>
    private Vector2 _GetDiagonalLadderVec(Vector2 scan_origin, Vector2 dir)
    {
        RaycastHit2D normal_scan = Physics2D.Raycast(
            scan_origin,
            dir,
            1F,
            GL.mask_LADDER
        );


        float face_angle = Vector2.Angle(normal_scan.normal, Vector2.up);

        return GL.M_AngleToVector2(face_angle);
    }

    /// <summary>
    /// Map movement: stick times 3, or 4.5 with sprint held (animation at double speed), with no
    /// gravity; an idle stick freezes the animation. The larger axis picks side or up and down
    /// poses.
    /// </summary>
    private void _STATE_MapWalking()
    {
        // Map walking never counts as falling.
        this._fall_time = 0F;

        // stand still while the stick is idle
        if (this._control.IsControlStickDeadZone(0.2F, true, false))
        {
            this.velocity = Vector3.zero;
            this._anim.enabled = false;
            return;
        }

        float _my_speed = 1F;

        if (this._control.SPRINT_HELD)
        {
            _my_speed = 1.5F;
            this._anim.speed = 2F;
        }
        else
        {
            this._anim.speed = 1F;
        }

        this.velocity.x = this._control.LEFT_RIGHT_AXIS * this._ladder_speed * _my_speed;
        this.velocity.y = this._control.UP_DOWN_AXIS * this._ladder_speed * _my_speed;

        this._anim.enabled = true;

        // cardinal transforms
        if (Mathf.Abs(this._control.LEFT_RIGHT_AXIS) >= Mathf.Abs(this._control.UP_DOWN_AXIS) )
        {

            if ( this._control.LEFT_RIGHT_AXIS > 0F )
            {
                this._transform.localScale = Vector3.one;
                this._anim.SetInteger(anim_state, 95);
            }
            else
            {
                this._transform.localScale = GL.flipped_x;
                this._anim.SetInteger(anim_state, 95);
            }
        }
        else
        {
            // Up and down poses always face right.
            this._transform.localScale = Vector3.one;

            if ( this._control.UP_DOWN_AXIS > 0F )
            {
                this._anim.SetInteger(anim_state, 94);
            }
            else
            {
                this._anim.SetInteger(anim_state, 93);
            }
        }
    }

    /// <summary>
    /// Roll: dust every 0.09 seconds; a wall for two steps in a row bumps into recovery; ground
    /// more than 0.5 below sends it to the air with its speed as momentum; after 1 second of state
    /// time it ends in a crouch (tech roll) or roll recovery.
    /// </summary>
    private void _STATE_Rolling()
    {
        this._dust_timer += Time.deltaTime;

        if (this._dust_timer > 0.09F)
        {
            this._dust_timer = 0F;

            if (this._transform.localScale.x > 0F)
            {
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x, this._transform.position.y-0.8f, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.LEFT,
                    water_splash_intensity: 3
                );
            }
            else
            {
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x, this._transform.position.y-0.8f, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.RIGHT,
                    water_splash_intensity: 3
                );
            }

            // water sound
            if (this._percent_submersed_in_water > 0F)
            {
                PT2.sound_g.PlayCommonSfx(
                    (int)COMMON_SFX.GALE_WADING_WATER_HIGH_SPD_SFX,
                    this._transform.position,
                    1F, 0.4F,
                    GL.M_RandomPitch(1F, 0.1F),
                    0F
                );
            }

        }

        if (this._WallInFrontOfGale())
        {
            // One wall step is forgiven; a second one in a row bumps.
            this._misc_count++;

            if(this._misc_count > 1)
            {
                this._GoToState(GaleLogic.GALE_STATE.BUMPED_ROLL_RECOVERY);
                return;
            }
        }
        else
        {
            this._misc_count = 0;
        }

        // - FREEFALL
        if (
            !this._mover2.collision_info.below &&
            this._mover2.DistanceToGround(2F) > 0.5F
        )
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            // Set after _GoToState so the roll speed carries into the fall.
            this.momentum.x = this.velocity.x;
            return;
        }

        if (this._wait_time > 1F)
        {
            if ( this._teched_landing )
            {
                PT2.juicer.J_ScaleSineWobble(
                    this._sprite_transform, 0.25F, 0.1F, 2, LeanTweenType.linear
                );

                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x, this._transform.position.y - 0.75F, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.UP
                );

                this._GoToState(GaleLogic.GALE_STATE.DUCK_STATE);
            }
            else
            {
                // Starting recovery at 0.65 makes it last 0.35 seconds.
                this._GoToState(GaleLogic.GALE_STATE.ROLL_RECOVERY, 0.65F);
            }

            return;
        }
    }

    /// <summary>
    /// Slide: like the roll, with dust every 0.065 seconds, and ends in roll recovery after 0.5
    /// seconds of state time.
    /// </summary>
    private void _STATE_Sliding()
    {
        this._dust_timer += Time.deltaTime;

        if (this._dust_timer > 0.065F)
        {
            this._dust_timer = 0F;

            if (this._transform.localScale.x > 0F)
            {
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x, this._transform.position.y-0.9f, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.LEFT,
                    water_splash_intensity: 4
                );
            }
            else
            {
                this._EmitDustOrWaterParticle(
                    ParticleGenerator.C_PART.CLOUD,
                    new Vector3(this._transform.position.x, this._transform.position.y-0.9f, 0F),
                    -1,
                    0.7F * Vector2.one,
                    DIRECTION.RIGHT,
                    water_splash_intensity: 4
                );
            }

            // water sound
            if (this._percent_submersed_in_water > 0F)
            {
                PT2.sound_g.PlayCommonSfx(
                    (int)COMMON_SFX.GALE_WADING_WATER_HIGH_SPD_SFX,
                    this._transform.position,
                    1F, 0.4F,
                    GL.M_RandomPitch(1F, 0.1F),
                    0F
                );
            }
        }

        if (this._WallInFrontOfGale())
        {
            this._misc_count++;

            if (this._misc_count > 1)
            {
                this._GoToState(GaleLogic.GALE_STATE.BUMPED_ROLL_RECOVERY);
                return;
            }
        }
        else
        {
            this._misc_count = 0;
        }

        // - FREEFALL
        if (
            !this._mover2.collision_info.below &&
            this._mover2.DistanceToGround(2F) > 0.5F
        )
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            // The slide speed carries into the fall as momentum.
            this.momentum.x = this.velocity.x;
        }
        else if (this._wait_time > 0.5F)
        {
            this._GoToState(GaleLogic.GALE_STATE.ROLL_RECOVERY, 0.65F);
        }
    }

    /// <summary>
    /// Chooses a body box: 0 standing 0.625 × 1.875, 1 crouch, 2 roll and slide, 4 and 10 small
    /// centered boxes; other numbers keep the previous goal. Shrinking applies at once, while
    /// growing goes through GL.C_SetHitbox and stays pending for FixedUpdate.
    /// </summary>
    private void _SetHitboxConfiguration(int configuration)
    {

        this._need_to_change_hitbox = true;

        switch (configuration)
        {
            case 0:
                this._goal_hitbox_size = new Vector2(0.625F, 1.875F);
                this._goal_hitbox_offset = Vector2.zero;
                break;

            case 1:
                // The offsets keep the bottom edge at -0.9375: crouch -0.4375 - 0.5, roll -0.5375
                // - 0.4, standing 0 - 0.9375, so the feet stay where they were.
                this._goal_hitbox_size = new Vector2(0.625F, 1F);
                this._goal_hitbox_offset = new Vector2(0F, -0.4375F);
                break;

            case 2:
                this._goal_hitbox_size = new Vector2(0.625F, 0.8F);
                this._goal_hitbox_offset = new Vector2(0F, -0.5375F);
                break;

            case 4:
                this._goal_hitbox_size = new Vector2(0.25F, 0.875F);
                this._goal_hitbox_offset = new Vector2(0F, 0F);
                break;
            case 10:
                this._goal_hitbox_size = new Vector2(0.5F, 0.875F);
                this._goal_hitbox_offset = new Vector2(0F, 0F);
                break;
        }

        // The hurtbox gets the goal size at once, even when the body box must wait.
        this._hurtbox.SetColliderSize(this._goal_hitbox_size, this._goal_hitbox_offset);
        this._hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;


        // Both dimensions no larger than now means pure shrinking, which cannot push into walls,
        // so it is applied directly.
        if(
            this._goal_hitbox_size.y <= this._platbox.size.y &&
            this._goal_hitbox_size.x <= this._platbox.size.x
        )
        {
            this._need_to_change_hitbox = false;
            this._platbox.size = this._goal_hitbox_size;
            this._platbox.offset = this._goal_hitbox_offset;
        }
        else if (this.tag == GL.tag_player_injured)
        {
            // The injured tag leaves enemies out of the growth masks.
            GL.C_SetHitbox(
                this._platbox,
                this._goal_hitbox_size,
                this._goal_hitbox_offset,
                GL.mask_GROUND_LIFTABLE,
                GL.mask_GROUND_LIFTABLE_OWP,
                GL.mask_GROUND_LIFTABLE
            );

            this._mover2.collision_info.below = true;
        }
        else
        {
            GL.C_SetHitbox(
                this._platbox,
                this._goal_hitbox_size,
                this._goal_hitbox_offset,
                GL.mask_GROUND_LIFTABLE_ENEMY,
                GL.mask_GROUND_LIFTABLE_OWP_ENEMY,
                GL.mask_GROUND_LIFTABLE_ENEMY
            );

            this._mover2.collision_info.below = true;
        }

        // hardwire
        this._interacter_box.size = this._platbox.size;
        this._interacter_box.offset = this._platbox.offset;
    }

    /// <summary>
    /// Holding a grabbed liftable: up lifts it, releasing grab or falling lets go, otherwise Gale
    /// walks at up to 3.5 with a pose for forward, backward or still.
    /// </summary>
    private void _STATE_Grab()
    {
        if (this._control.UP_DOWN_AXIS == 1F)
        {
            this._GoToState(GaleLogic.GALE_STATE.LIFTING);
        }
        else if( !this._control.GRAB_HELD ||
            (
            !this._mover2.collision_info.below &&
            this._mover2.DistanceToGround(2F) > 0.5F
            )
        )
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }
        else
        {
            int movement_state = this._MovementVx(3.5F, this.acceleration_x);

            // correct for sprite renderer flipping
            if(this.transform.localScale.x == -1F)
            {
                // Converts the stick direction to one relative to facing: 1 is forward, -1
                // backward.
                movement_state *= -1;
            }

            if(movement_state == 1)
            {
                this._anim.SetInteger(anim_state, 14);
            }
            else if(movement_state == -1)
            {
                this._anim.SetInteger(anim_state, 13);
            }
            else
            {
                this._anim.SetInteger(anim_state, 12);
            }
        }
    }

	/// <summary>
	/// Stands still while the LiftableMover moves the item; its GALE_CMD messages move the state
	/// on, and losing ground or 1.5 seconds returns to default.
	/// </summary>
	private void _STATE_MovingLiftable()
	{
        this.velocity.x = 0F;

        if ( !this._mover2.collision_info.below || this._wait_time > 1.5F )
        {
            DebugTexter.Inform("Broke from the GALE END", "ffffff");
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            return;
        }
	}

    /// <summary>
    /// Carrying walk: slips, stops when the item is gone, sets down with grab plus down, walks like
    /// default, and falls into IN_AIR_CARRY.
    /// </summary>
    private void _STATE_Carrying()
    {
        if( this._CheckForSlippage() )
        {
            this._GoToState(GaleLogic.GALE_STATE.SLIP_ON_SLOPE);
            return;
        }

        // the lifted liftable is no longer active
        if( !this._liftable_mover._liftable_transform.gameObject.activeInHierarchy )
        {
            // The item was deactivated elsewhere, so there is nothing left to carry.
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            return;
        }

		// if down is pressed
		if (this._control.GRAB_HELD && this._control.UP_DOWN_AXIS == -1F)
		{
            this._GoToState(GaleLogic.GALE_STATE.SET_LIFTABLE_DOWN_pt1);
            return;
		}

        bool wall_in_front = this._WallInFrontOfGale();
        float mag_lr_ctrl_movement = Mathf.Abs(this._control.LEFT_RIGHT_AXIS);

		// Horizontal movement
		if (wall_in_front)
		{
			this.velocity.x *= 0.5f;
		}
		else
		{
			this._MovementVx( this.max_vx_run, this.acceleration_x );
		}

		// while directing while still moving the movement sprite
		if ( !this._control.IsControlStickDeadZoneAxis( 0.05F ) )
		{
			// Animation speed follows the stick, capped at 1.
			this._anim.speed = mag_lr_ctrl_movement + 0.1F;

            if (this._anim.speed > 1F)
            {
                this._anim.speed = 1F;
            }

            // while the carried liftable is against a wall
            if (wall_in_front)
            {
                this._anim.SetInteger(anim_state, 8);
            }

            else
            {
                this._anim.SetInteger(anim_state, 9);
            }

			this._transform.localScale = new Vector3(
				this._control.LEFT_RIGHT_AXIS > 0F ? 1F : -1F,
				1F, 1F
			);
		}

		// while not moving, regardless of whether the carried liftable is against a wall
		else
		{
			this._anim.speed = 1F;
			this._anim.SetInteger( anim_state, 8 );
		}

		/*
        ---------------------------
            state transitions (falling)
        ---------------------------
        */

		if (!this._mover2.collision_info.below && this._mover2.DistanceToGround(2F) > 0.5F)
		{
			this._GoToState(GaleLogic.GALE_STATE.IN_AIR_CARRY);
		}
    }

    /// <summary>
    /// Holds completely still for 0.05 seconds, then jumps at 17.5, carrying or not.
    /// </summary>
    private void _STATE_FreezeB4BounceFree()
    {
        this.velocity = this.momentum = Vector3.zero;

        if(this._wait_time > 0.05F)
        {
            this.velocity.y = this.jump_velocity;

            if (this._liftable_mover.enabled)
            {

                PT2.sound_g.PlayGlobalCommonSfx(
                    (int)COMMON_SFX.GALE_JUMP_SFX,
                    pitch: GL.M_RandomPitch(1.4F, 0.05F)
                );

                this._GoToState(GaleLogic.GALE_STATE.IN_AIR_CARRY);
                // Set after _GoToState, so it replaces the pose chosen there.
                this._anim.SetInteger(anim_state, 10);
            }
            else
            {
                this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
                this._anim.SetInteger(anim_state, 2);
            }
        }
    }

	/// <summary>
	/// Air carry: like _STATE_InAir, but falls back to IN_AIR if the item disappears and lands into
	/// carry state 2.
	/// </summary>
	private void _STATE_InAirCarry()
	{
		if (!this._liftable_mover._liftable_transform.gameObject.activeInHierarchy)
		{
			this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            return;
		}

        this.__NormalJumpConditions();

        if (this.velocity.y < 0f)
        {
            this._anim.SetInteger(anim_state, 11);
        }

        this._MovementVx(this.max_vx_run, this.acceleration_x);

        if (this._wait_time > 0.05F && this._mover2.collision_info.below)
        {
            float landing_lag_amt = this._GetLandingLagAmt(false, this._fall_time);

            if (landing_lag_amt > 0F)
            {
                this._GoToState(GaleLogic.GALE_STATE.LANDING_LAG, 1F - landing_lag_amt);
            }
            else
            {
                this._GoToState(GaleLogic.GALE_STATE.CARRY_STATE_2);
            }

            return;
        }
	}

    /// <summary>
    /// Tween callbacks with no body; RESET also calls the finish one.
    /// </summary>
    private void _TweenFlashBangLight(float time_in_tween)
    {
    }

    private void _TweenFlashBangFinish()
    {
    }

    /// <summary>
    /// While the tool is held, shows a hold pose and slows on ground. On release it toggles the
    /// light, fires a burst if that turned it on after at least 1 second of holding, and leaves
    /// through the turnoff pose, a leap or the air state.
    /// </summary>
    private void _STATE_TurningLightOnOff()
    {
        if (!this._control.TOOL_HELD)
        {
            PT2.sound_g.StopGlobalSfx(
                (int)COMMON_SFX.FLASHLIGHT_TURN_ON_LG_SFX
            );

            // The toggle happens on release, so a short tap switches the light on or off.
            this._EnableFlashlight(!this._flashlight_parent_transform.gameObject.activeInHierarchy);

            if (this._flashlight_parent_transform.gameObject.activeInHierarchy && this._wait_time >= 1F)
            {
                PT2.sound_g.PlayGlobalCommonSfx((int)COMMON_SFX.PRIME_JOLT_BURST_SFX, 1F, 1F, 0);

                this._OrientFlashlight();

                // hitbox of the snap of light
                Vector3 rotational_offset = STAMINA_ACTION_LIMIT * GL.M_AngleToVector2(this._flashlight_angle + 180f);
                // The burst line runs 25 units from the flashlight toward angle + 180.
                Vector3 bullet_pos1 = this._flashlight_parent_transform.position;
                Vector3 bullet_pos2 = rotational_offset + this._flashlight_parent_transform.position;
                // The hitbox is centered halfway along the 25 unit line, sized 25 × 2 and turned
                // by the flashlight angle.
                Vector3 hitbox_pos = 0.5f * (bullet_pos1 + bullet_pos2);

                DebugTexter.Inform("LIGHT BURST! " + this._flashlight_angle, "ffffff");

                PT2.item_gen.BorrowHitbox(
                    0.1F,
                    true,
                    hitbox_pos,
                    new Vector2(
                        STAMINA_ACTION_LIMIT, 2F
                    ),
                    DB.AT_map["gale_flashbang"],
                    this._transform,
                    Hitbox.TEAM_ORIENTATION.FRIENDLY,
                    this._flashlight_angle
                );

                PT2.p_g.GenerateClineParticles(
                    ParticleGenerator.CLINE_PART.LIGHTNING,
                    bullet_pos1,
                    bullet_pos2
                );

                PT2.camera_control.ActionRotate(0.35F, 2F, 4F, false);

                LeanTween.value(
                    this.gameObject, this._TweenFlashBangLight, 0F, 1F, 0.5F
                )
                .setOnComplete(this._TweenFlashBangFinish)
                .setEase(LeanTweenType.easeShake);


            }

            if (this._mover2.collision_info.below)
            {
                this._GoToState(GaleLogic.GALE_STATE.TOOL_FLASHLIGHT_TURNOFF);
            }
            else
            {
                // Faster than 10 in the air keeps the speed as a leap.
                if(Mathf.Abs(this.velocity.x) > 10F)
                {
                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR_LEAPING_FROM_AIR);
                }
                else
                {
                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
                }
                
            }
        }
        else
        {

            if (this._mover2.collision_info.below)
            {
                // On ground after an airborne hold, pose 92 is kept instead of 89.
                if(this._prev_anim_id == 90 || this._prev_anim_id == 92)
                {
                    this._anim.SetInteger(anim_state, 92);
                    this._prev_anim_id = 92;
                }
                else
                {
                    this._anim.SetInteger(anim_state, 89);
                }

                this.velocity.x *= 0.85f;

                if (Mathf.Abs(this.velocity.x) < 0.01f)
                {
                    this.velocity.x = 0f;
                }
            }
            else
            {
                this._prev_anim_id = 90;
                this._anim.SetInteger(anim_state, 90);
            }
        }
    }

    /// <summary>
    /// Runs once: a 7 unit ray diagonally up and forward against ground. A hit sets the anchor and
    /// rope length and starts swinging; a miss returns to default.
    /// </summary>
    private void _STATE_ShootingGrappleState()
    {
        Vector2 ray_dir = this._transform.localScale.x > 0F ? Vector2.one : new Vector2(-1F, 1F);

        RaycastHit2D ray = Physics2D.Raycast(
            this._transform.position,
            ray_dir,
            7f,
            GL.mask_GROUND
        );

        if (ray)
        {
            this._grapple_point = ray.point;
            this._grapple_length = Vector2.Distance(this._transform.position, this._grapple_point);
            this._grappling_on = true;
            this._GoToState(GaleLogic.GALE_STATE.TOOL_GRAPPLE_SWING);
        }
        else
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Swing, each step: tool lengthens and alt tool shortens the rope by 0.025, within 2 to 7;
    /// horizontal speed is pulled toward the anchor, steered by the stick, capped and limited by
    /// the swing angle; jump lets go.
    /// </summary>
    private void _STATE_SwingWithGrappleState()
    {
        //cosin = (distance between gale and grapple point along x-axis) / (distance between gale and grapple point) 
        //angle = inverse cosin of cosin
        Debug.DrawLine(this._transform.position, this._grapple_point);

        if (this._control.TOOL_HELD)
        {
            this._grapple_length += 0.025f;
        }

        if (this._control.ALT_TOOL_HELD)
        {
            this._grapple_length -= 0.025f;
        }

        if (this._control.ALT_TOOL_HELD || this._control.TOOL_HELD)
        {
            DebugTexter.Inform("coord length = " + this._grapple_length, "ffffff" );
        }

        if(this._grapple_length > 7f)
        {
            this._grapple_length = 7f;
        }

        if(this._grapple_length < 2f)
        {
            this._grapple_length = 2f;
        }

        // The pull grows with horizontal distance: 4 units from the anchor adds 4 × 0.25 = 1 per
        // step.
        float gale_to_grapple_vec_x = Mathf.Abs(this._grapple_point.x - this._transform.position.x);

        if (this._grapple_point.x > this._transform.position.x)
        {
            this.velocity.x += gale_to_grapple_vec_x * GRAPPLE_X_FACTOR;
        }
        else
        {
            this.velocity.x -= gale_to_grapple_vec_x * GRAPPLE_X_FACTOR;
        }

        if(this._control.IsControlStickDeadZone(0.2F, true, false))
        {
            this.velocity.x *= 0.98F;
        }
        else
        {
            // Steering is stick × 0.125 × (length / 5, at most 1) squared: rope 3.5 gives 0.49, so
            // a full stick adds about 0.061 per step.
            float percent_grapple_length = this._grapple_length/5f;

            if (percent_grapple_length > 1F)
            {
                percent_grapple_length = 1F;
            }

            this.velocity.x += this._control.LEFT_RIGHT_AXIS * GRAPPLE_X_FACTOR * 0.5f * percent_grapple_length * percent_grapple_length;


            if (Mathf.Abs(this.velocity.x) > this.top_speed)
            {
                this.velocity.x = this.velocity.x > 0F ? this.top_speed : -this.top_speed;
            }
        }

        // calculate angle of movement
        gale_to_grapple_vec_x = this._grapple_point.x - this._transform.position.x;

        // Angle from the anchor's x offset over the rope length; 90 degrees means directly under
        // or over the anchor.
        float angle_gale_to_grapple = Mathf.Acos( gale_to_grapple_vec_x/ this._grapple_length);

        float d_angle_gale_to_grapple = angle_gale_to_grapple * (180f/Mathf.PI);
        float diff_vs_valley_top = Mathf.Abs(90f - d_angle_gale_to_grapple);
        // The limiter 60 / |90 - angle| only damps beyond 60 degrees from the vertical: 75 degrees
        // gives 0.8.
        float limiter = this.LMX/diff_vs_valley_top;

        if (limiter > 1F)
        {
            limiter = 1F;
        }

        this.velocity.x *= limiter;

        // When the x offset exceeds the rope length, Acos returns NaN, the limiter makes the speed
        // NaN, and this block replaces it with 1 toward the anchor.
        if (float.IsNaN(angle_gale_to_grapple))
        {
            DebugTexter.Inform("GALE angle = NAN", "ffffff" );

            if (this._transform.position.x < _grapple_point.x)
            {
                angle_gale_to_grapple = 1F * (Mathf.PI/180f);


                this.velocity.x = 1F;
            }
            else
            {
                angle_gale_to_grapple = 179F * (Mathf.PI/180f);

                this.velocity.x = -1F;
            }
        }

        // Jump releases the rope; the swing speed carries into the air state.
        if (this._control.JUMP_HELD)
        {
            this._grappling_on = false;
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
        }
    }

    /// <summary>
    /// Alt tool held: aims the light by stick and keeps it on the side faced. Releasing leaves
    /// through the turnoff pose, a leap or the air state.
    /// </summary>
    private void _STATE_LightChangeAngle()
    {
        if (!this._control.ALT_TOOL_HELD)
        {
            if (this._mover2.collision_info.below)
            {
                this._GoToState(GaleLogic.GALE_STATE.TOOL_FLASHLIGHT_TURNOFF);
            }
            else
            {
                if(Mathf.Abs(this.velocity.x) > 10F)
                {
                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR_LEAPING_FROM_AIR);
                }
                else
                {
                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
                }
            }

            return;
        }
        else
        {
            if (this._mover2.collision_info.below)
            {
                if(this._prev_anim_id == 90 || this._prev_anim_id == 92)
                {
                    this._anim.SetInteger(anim_state, 92);
                    this._prev_anim_id = 92;
                }
                else
                {
                    this._anim.SetInteger(anim_state, 89);
                }

                this.velocity.x *= 0.85f;

                if (Mathf.Abs(this.velocity.x) < 0.01f)
                {
                    this.velocity.x = 0f;
                }
            }
            else
            {
                this._prev_anim_id = 90;
                this._anim.SetInteger(anim_state, 90);
            }
        }

        float _return_angle;

        // Idle stick keeps the current angle.
        if (this._control.IsControlStickDeadZone(0.2F, true, false))
        {
            _return_angle = this._flashlight_angle * Mathf.Deg2Rad;
        }
        else
        {
            _return_angle = Mathf.Atan2(
                this._control.UP_DOWN_AXIS,
                this._control.LEFT_RIGHT_AXIS
            );

            this._flashlight_angle = _return_angle * Mathf.Rad2Deg + 180f;

            // when directed at a certain extreme, rotate a full
            // 180 degrees for simplicity's sake
            if(this._transform.localScale.x > 0F)
            {
                // Facing right the angle is kept within 90 to 270 (stick right is 180, up 270,
                // down 90), so pointing left clamps to straight up or down.
                if (this._flashlight_angle >= 270F)
                {
                    this._flashlight_angle = 270F;
                }
                else if (this._flashlight_angle <= 90F)
                {
                    this._flashlight_angle = 90F;
                }
            }
            else
            {
                // Facing left, the right-pointing range 90 to 270 is pushed out to 90 or 270.
                if (this._flashlight_angle < 270F && this._flashlight_angle >= 180F)
                {
                    this._flashlight_angle = 270F;
                }
                else if (this._flashlight_angle > 90F && this._flashlight_angle < 180F)
                {
                    this._flashlight_angle = 90F;
                }
            }
        }

        this._flashlight_spotlight_transform.eulerAngles = new Vector3(
            this._flashlight_angle, 270F, 0F
        );

        this._flashlight_sprite_transform.eulerAngles = new Vector3(
            0F, 0F, this._flashlight_angle + 180F
        );

        // A click for each 12 degree change.
        if (Mathf.Abs(this._old_flashlight_angle - this._flashlight_angle) > 12F)
        {
            this._old_flashlight_angle = this._flashlight_angle;

            PT2.sound_g.PlayGlobalCommonSfx(
                (int)COMMON_SFX.FLASHLIGHT_HAND_CONTROL_SFX,
                1F, 1F, 2
            );
        }
    }

    /// <summary>
    /// Points the spotlight (x Euler angle, 270 yaw) and the sprite (z angle + 180) at new_angle.
    /// </summary>
    private void __SetFlashlightAngle(float new_angle)
    {
        this._flashlight_angle = new_angle;

        this._flashlight_spotlight_transform.eulerAngles = new Vector3(
            new_angle, 270F, 0F
        );

        this._flashlight_sprite_transform.eulerAngles =

            new Vector3(
                0F, 0F, new_angle + 180F
            );
    }

    /// <summary>
    /// Pistol aim: releasing the tool shoots and moves to the shot state. Otherwise slows on
    /// ground, updates the angle from the stick, eases reticule 1 toward distance 5 along the
    /// stick, and places reticules 2 and 3 on the line to where reticule 1 is now.
    /// </summary>
    private void _STATE_Pistol1()
    {

        if (!this._control.TOOL_HELD)
        {
            this._ShootStunBullet();



            this._GoToState(GaleLogic.GALE_STATE.TOOL_PISTOL_JUST_SHOT);
            return;
        }

        // 5 adds to the pose number for the airborne aim poses.
        int in_air_frames = 0;

        if (this._mover2.collision_info.below)
        {
            this.velocity.x *= 0.85f;

            if (Mathf.Abs(this.velocity.x) < 0.01f)
            {
                this.velocity.x = 0f;
            }
        }
        else
        {
            in_air_frames = 5;
        }

        float _return_angle;

        // Idle stick keeps the last angle and target.
        if (this._control.IsControlStickDeadZone(0.2F, true, false))
        {
            _return_angle = this._gun_angle * Mathf.Deg2Rad;
        }
        else
        {
            _return_angle = Mathf.Atan2(
                this._control.UP_DOWN_AXIS,
                this._control.LEFT_RIGHT_AXIS
            );

            this._gun_angle = _return_angle * Mathf.Rad2Deg + 180f;

            this.__SetFlashlightAngle(this._gun_angle);
                

            // The target uses the stick's own angle in radians, before the plus-180 shift.
            this._true_reticule_pos = new Vector3(
                this._bullet_origin.x + this._reticule_distance * Mathf.Cos(_return_angle),
                this._bullet_origin.y + this._reticule_distance * Mathf.Sin(_return_angle),
                0F
            );
        }

        GL.C_ElasticMoveTransform(
            this._aim_reticule_trans1,
            this._true_reticule_pos,
            0.75F,
            true
        );

        // Reticules 2 and 3 follow the easing reticule 1, not the final target.
        float dx = this._aim_reticule_trans1.localPosition.x - this._bullet_origin.x;
        float dy = this._aim_reticule_trans1.localPosition.y - this._bullet_origin.y;

        this._aim_reticule_trans2.localPosition =
        new Vector3(
            this._bullet_origin.x + (dx * this._recticule2_fract),
            this._bullet_origin.y + (dy * this._recticule2_fract),
            0F
        );

        this._aim_reticule_trans3.localPosition =
        new Vector3(
            this._bullet_origin.x + (dx * this._recticule3_fract),
            this._bullet_origin.y + (dy * this._recticule3_fract),
            0F
        );

        this.__SetGunAnimation(in_air_frames);
    }

    /// <summary>
    /// Costs 100 battery; with less, only a failure sound and sparks. Otherwise it kicks the camera
    /// by 0.35 × aim direction, spawns a laser at the bullet origin moving at 31 × direction, steps
    /// it forward and adds sparks.
    /// </summary>
    private void _ShootStunBullet()
    {

        if (PT2.gale_interacter.stats.battery_supply < 100F)
        {
            PT2.sound_g.PlayGlobalCommonSfx(
                (int)COMMON_SFX.OUT_OF_BATTERY_SFX,
                pitch: GL.M_RandomPitch(1f, 0.05f),
                src_index: 0
            );

            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.SPARK_DROPS,
                this._transform.position +
                this._bullet_origin -
                GL.M_Vec2ToVec3( GL.M_AngleToVector2(this._gun_angle) ),
                0, Vector2.zero, DIRECTION.UP,
                "00ffff"

            );

            return;
        }

        // One shot uses one whole tank; FixedUpdate refills 1 per step.
        PT2.gale_interacter.stats.battery_supply -= 100F;

        // Kick back
        Vector2 kick_back_dir = GL.M_Vector2MakeSum1(
            this._true_reticule_pos - this._bullet_origin
        );

        PT2.camera_control.ActionKick(
            0.35F * kick_back_dir,
            0.75F
        );

        ProjectileLogic bullet_clone = PT2.item_gen.SummonProjectile(
            this._transform.position + this._bullet_origin
        );

        PT2.sound_g.PlayCommonSfx(
            (int)COMMON_SFX.STUN_GUN_SHOT_1_SFX,
            this._transform.position,
            1F, 0.95F,
            GL.M_RandomPitch( GL.M_RandomPitch(1F, 0.1F), 0.1F ),
            0F
        );

        bullet_clone.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.BLUE_LASER_BEAM);

        bullet_clone.SetMovement(

            ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,
            31F * kick_back_dir,
            this._gun_angle + 180F,
            this._gun_angle + 180F,
            0F,
            true

        );

        // Advances the new bullet before its first frame.
        bullet_clone.SimulateForward(0, true, 2F);

        PT2.p_g.GenerateCustomParticles(
            ParticleGenerator.C_PART.SPARK_RAYS,
            bullet_clone.transform.position,
            0,
            kick_back_dir,
            DIRECTION.UP,
            "00ffff"
        );
    }

    /// <summary>
    /// Picks the aim pose from eight 45 degree sectors, air poses 5 higher. Near 0 (aiming left)
    /// the holder is flipped and near 180 it faces right; straight up and down keep the current
    /// flip. Example: stick up and right gives 45 + 180 = 225, in 202.5 to 247.5, pose 22 facing
    /// right.
    /// </summary>
    private void __SetGunAnimation(int in_air_frames)
    {
        if (this._gun_angle >= 337.5F || this._gun_angle <= 22.5F)
        {
            this._anim.SetInteger(anim_state, 23 + in_air_frames);
            this._graphic_holder.transform.localScale = GL.flipped_x;
        }
        else if (this._gun_angle <= 67.5F)
        {
            this._anim.SetInteger(anim_state, 24 + in_air_frames);
            this._graphic_holder.transform.localScale = GL.flipped_x;
        }

        else if (this._gun_angle <= 112.5F)
        {
            this._anim.SetInteger(anim_state, 25 + in_air_frames);
        }

        else if (this._gun_angle <= 157.5F)
        {
            this._anim.SetInteger(anim_state, 24 + in_air_frames);
            this._graphic_holder.transform.localScale = Vector3.one;
        }

        else if (this._gun_angle <= 202.5F)
        {
            this._anim.SetInteger(anim_state, 23 + in_air_frames);
            this._graphic_holder.transform.localScale = Vector3.one;
        }

        else if (this._gun_angle <= 247.5F)
        {
            this._anim.SetInteger(anim_state, 22 + in_air_frames);
            this._graphic_holder.transform.localScale = Vector3.one;
        }

        else if (this._gun_angle <= 292.5F)
        {
            this._anim.SetInteger(anim_state, 21 + in_air_frames);
        }

        else
        {
            this._anim.SetInteger(anim_state, 22 + in_air_frames);
            this._graphic_holder.transform.localScale = GL.flipped_x;
        }
    }


    /// <summary>
    /// After a shot, holds the aim pose for 0.5 seconds, then goes to default, a leap or the air
    /// state.
    /// </summary>
    private void _STATE_Pistol2()
    {
        if (this._wait_time > 0.5F)
        {
            if (this._mover2.collision_info.below)
            {
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            }
            else
            {
                if(Mathf.Abs(this.velocity.x) > 10F)
                {
                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR_LEAPING_FROM_AIR);
                }
                else
                {
                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
                }
            }

            return;
        }

        int in_air_frames = 0;

        if (this._mover2.collision_info.below)
        {
            this.velocity.x *= 0.85f;

            if (Mathf.Abs(this.velocity.x) < 0.01f)
            {
                this.velocity.x = 0f;
            }
        }
        else
        {
            in_air_frames = 5;
        }

        this.__SetGunAnimation(in_air_frames);
    }

    /// <summary>
    /// Mine aim: slows on ground, aims within an arc in front, eases reticule 1, and throws a mine
    /// on release.
    /// </summary>
    private void _STATE_AimingThrow()
    {
        if (this._mover2.collision_info.below)
        {
            this.velocity.x *= 0.85f;

            if (Mathf.Abs(this.velocity.x) < 0.01f)
            {
                this.velocity.x = 0f;
            }
        }

        float _return_angle;

        if (this._control.IsControlStickDeadZone(0.2F, true, false))
        {
            _return_angle = this._gun_angle * Mathf.Deg2Rad;
        }
        else
        {
            _return_angle = Mathf.Atan2(
                this._control.UP_DOWN_AXIS,
                this._control.LEFT_RIGHT_AXIS
            );

            this._gun_angle = _return_angle * Mathf.Rad2Deg + 180f;

            // keep the throw within the arc in front of gale
            if(this._graphic_holder.transform.localScale.x > 0F)
            {
                // The holder's flip is the facing here. Facing right the angle stays in 170 to 250
                // (stick from 10 below to 70 above horizontal); facing left in 290 to 360 or 0 to
                // 10.
                if (this._gun_angle <= 250F && this._gun_angle >= 170F)
                {
                    // already inside the arc
                }
                else if (this._gun_angle > 250F && this._gun_angle < 360F)
                {
                    this._gun_angle = 250F;
                }
                else
                {
                    this._gun_angle = 170F;
                }
            }
            else
            {
                if ((this._gun_angle <= 360F && this._gun_angle >= 290F) || (this._gun_angle <= 10F && this._gun_angle >= 0F))
                {
                    // already inside the arc
                }
                else if (this._gun_angle > 180F && this._gun_angle < 290F)
                {
                    this._gun_angle = 290F;
                }
                else
                {
                    this._gun_angle = 10F;
                }

            }

            // Back to the stick's own angle in radians; stick up and right gives 225 - 180 = 45, a
            // reticule about 2.12 right and 2.12 above the origin.
            _return_angle = (this._gun_angle - 180F) * Mathf.Deg2Rad;

            this._true_reticule_pos = new Vector3(
                this._bullet_origin.x + this._reticule_distance * Mathf.Cos(_return_angle),
                this._bullet_origin.y + this._reticule_distance * Mathf.Sin(_return_angle),
                0F
            );
        }

        GL.C_ElasticMoveTransform(
            this._aim_reticule_trans1,
            this._true_reticule_pos,
            0.75F,
            true
        );

        float dx = this._aim_reticule_trans1.localPosition.x - this._bullet_origin.x;
        float dy = this._aim_reticule_trans1.localPosition.y - this._bullet_origin.y;

        this._aim_reticule_trans2.localPosition =
        new Vector3(
            this._bullet_origin.x + (dx * this._recticule2_fract),
            this._bullet_origin.y + (dy * this._recticule2_fract),
            0F
        );

        this._aim_reticule_trans3.localPosition =
        new Vector3(
            this._bullet_origin.x + (dx * this._recticule3_fract),
            this._bullet_origin.y + (dy * this._recticule3_fract),
            0F
        );

        // throw a mine
        if (!this._control.TOOL_HELD)
        {
            Vector2 kick_back_dir = GL.M_Vector2MakeSum1(
                this._true_reticule_pos - this._bullet_origin
            );

            // The mine flies at 15 × aim direction; the battery was paid in TIDAL_PerformAction.
            PT2.item_gen.CreateGaleMine(0, this._transform.position + this._bullet_origin, STAMINA_ATTACK_COST * kick_back_dir);
            this._GoToState(GaleLogic.GALE_STATE.TOOL_MINE_JUST_THREW);
        }
    }

    /// <summary>
    /// Short recovery after a throw, 0.25 seconds, slowing on ground.
    /// </summary>
    private void _STATE_JustThrewAMine()
    {
        if (this._wait_time > 0.25F)
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
            return;
        }

        if (this._mover2.collision_info.below)
        {
            this.velocity.x *= 0.85f;

            if (Mathf.Abs(this.velocity.x) < 0.01f)
            {
                this.velocity.x = 0f;
            }
        }
    }

    /// <summary>
    /// The air throw lasts 0.45 seconds. Above 10 horizontal speed that speed is kept without
    /// steering or jump-cut, and the exit is a leap. Landing early returns to default with a wobble
    /// if the speed before landing was above 12.
    /// </summary>
    private void _STATE_AirThrowingMine()
    {
        bool vx_overflow = Mathf.Abs(this.velocity.x) > 10F;

        if (this._wait_time > 0.45F)
        {
            if(vx_overflow)
            {
                this._GoToState(GaleLogic.GALE_STATE.IN_AIR_LEAPING_FROM_AIR);
            }
            else
            {
                this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
            }

            return;
        }

        if(!vx_overflow)
        {
            this.__NormalJumpConditions();
            this._MovementVx( this.max_vx_run, this.acceleration_x );
        }

        // performs an impact w/ screenshake
        if (this._wait_time > 0.05F && this._mover2.collision_info.below)
        {

            if (Mathf.Abs(this._vy_last_frame) > 12F)
            {
                PT2.juicer.J_ScaleSineWobble(
                    this._sprite_transform, 0.25F, 0.05F, 1, LeanTweenType.linear
                );
            }

            this._vy_last_frame = 0f;
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }

        this.__SharpSpikeCheck();
    }

    /// <summary>
    /// Plants a mine for 0.735 seconds, then crouches; the mine comes from animation event 20.
    /// </summary>
    private void _STATE_PlantingMine()
    {
        if (this._mover2.collision_info.below)
        {
            this.velocity.x *= 0.85f;

            if (Mathf.Abs(this.velocity.x) < 0.01f)
            {
                this.velocity.x = 0f;
            }
        }

        if (this._wait_time > 0.735F)
        {
            this._GoToState(GaleLogic.GALE_STATE.DUCK_STATE);
        }
    }

    /// <summary>
    /// Eating: _misc_count counts down one per step from the frames set in TIDAL_PerformAction. The
    /// item is used up once the count reaches 13, and the state ends at 0.
    /// </summary>
    private void _STATE_EatOrDrink()
    {
        // At certain quotas, the item consumed will disappear

        this.velocity.x *= 0.85F;
        this._misc_count--;

        bool is_food = this._curr_state_enum == GALE_STATE.EATING_STATE;

        this._misc_state_timer -= Time.deltaTime;

        // A chew sound and shake every 0.3 seconds.
        if (this._misc_state_timer <= 0F)
        {
            PT2.juicer.J_ShakeAdvanced(
                this._sprite_transform, Vector3.zero, 0.05F, 0.03125F, 1, false,
                LeanTweenType.linear
            );


            PT2.sound_g.PlayGlobalCommonSfx(
                is_food ?
                    (int)COMMON_SFX.EATING_SOUND_CLIP :
                    (int)COMMON_SFX.DRINKING_SOUND_CLIP,
                pitch: GL.M_RandomPitch(1F, 0.1F)
            );

            this._misc_state_timer += 0.3f;
        }

        // Food shrinks to 0.5 + 0.5 × count / 50 while the count is between 13 and 50: 30 gives
        // 0.8.
        if (is_food && this._misc_count < 50F && this._misc_count > 13F)
        {
            float new_scale = 0.5F + 0.5F * ( (float)this._misc_count / 50F);

            this._item_sprite.transform.localScale = new_scale * Vector3.one;
        }

        // _wait_time_alt becomes 10 as a latch, so the use-up below runs once per meal.
        if (this._misc_count <= 13F && this._wait_time_alt < 1F)
        {
            this._wait_time_alt = 10f;

            PT2.sound_g.PlayGlobalCommonSfx(
                (int)COMMON_SFX.CONSUMED_ONE_SPL,
                pitch: GL.M_RandomPitch(1F, 0.1F)
            );

            this._ItemSpriteOperations(
                is_food ?
                    GaleLogic.ITEM_SPRITE_OP.DISAPPEAR
                    : GaleLogic.ITEM_SPRITE_OP.DISAPPEAR_QUICKLY
            );

            // Starts the 0.3 second cooldown that TIDAL_PerformAction checks.
            this._last_item_consumed_time = Time.time;

            PT2.save_file.UsedUpItem();


        }
        
        if(this._misc_count <= 0)
        {
            DebugTexter.Inform("Time spent eating: " + this._wait_time, "ffffff");
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }
    }

    /// <summary>
    /// Show: full color and a scale-up to 1 over 0.1 seconds. Food scales away and drinks fade out.
    /// </summary>
    private void _ItemSpriteOperations(GaleLogic.ITEM_SPRITE_OP item_sprite_operation)
    {
        switch (item_sprite_operation)
        {
            case GaleLogic.ITEM_SPRITE_OP.TAKE_OUT_TO_CONSUME:

                this._item_sprite.color = Color.white;

                PT2.juicer.J_ScaleShift(
                    this._item_sprite.transform,
                    Vector3.one,
                    0.1F,
                    tween_type: LeanTweenType.linear
                );

                break;

            case GaleLogic.ITEM_SPRITE_OP.DISAPPEAR:
                
                PT2.juicer.J_ScaleShift(
                    this._item_sprite.transform,
                    Vector3.zero,
                    0.1F,
                    tween_type: LeanTweenType.linear
                );

                break;

            case GaleLogic.ITEM_SPRITE_OP.DISAPPEAR_QUICKLY:
                PT2.juicer.J_AlphaFade(
                    this._item_sprite,
                    false,
                    0F, 1F, 0.1F,
                    tween_type: LeanTweenType.linear
                );

                break;
        }
    }

    /// <summary>
    /// Lines from the center to two points 1.3 ahead, 0.25 above and 0.6 below, look for a
    /// liftable, and the upper one wins. A hit snaps the item to Gale and makes it follow.
    /// </summary>
    private bool _PerformGrab()
    {
        Vector3 world_scan_up, world_scan_down;

        // World space locations of the front corners
        if (this._transform.localScale.x > 0F)
        {
            world_scan_up = this._transform.position + new Vector3(1.3F, 0.25F);
            world_scan_down = this._transform.position + new Vector3(1.3F, -0.6F);
        }
        else
        {
            world_scan_up = this._transform.position + new Vector3(-1.3F, 0.25F);
            world_scan_down = this._transform.position + new Vector3(-1.3F, -0.6F);
        }


        RaycastHit2D liftable_cast;

        liftable_cast = Physics2D.Linecast(this._transform.position, world_scan_up, GL.mask_LIFTABLE);

        if (!liftable_cast)
        {
            liftable_cast = Physics2D.Linecast(this._transform.position, world_scan_down, GL.mask_LIFTABLE);
        }

        if (liftable_cast)
        {
            this._liftable_mover.SnapObject(
                liftable_cast.collider.gameObject,
                this._transform
            );

            this._liftable_mover.SetBehavior( LiftableMover.MOVE_BEHAVIOR.FOLLOW_GALE );

            return true;
        }

        return false;
    }

    /// <summary>
    /// Walks toward the stored x until it is reached or passed, then stands facing opposite to the
    /// walk. After 2 seconds the target becomes the current x, so the walk ends on that step. If
    /// the director stops directing, Gale stops and returns to default.
    /// </summary>
    private void _STATE_MoveToSpeakWithNpc()
    {
        if (!PT2.director.is_directing)
        {
            // safe exit to default
            this.velocity = Vector3.zero;
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }

        // we can still adjust our destiny while we are animating
        if (this._wait_time > 2F)
        {
            this._position_x_to_speak_with_npc = this._transform.position.x;
        }

        if (this.velocity.x > 0F)
        {
            if (this._transform.position.x >= this._position_x_to_speak_with_npc)
            {
                this.velocity = Vector3.zero;
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                this._anim.SetInteger(anim_state, 0);
                this._transform.localScale = GL.flipped_x;
            }
        }
        else
        {
            if (this._transform.position.x <= this._position_x_to_speak_with_npc)
            {
                this.velocity = Vector3.zero;
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                this._anim.SetInteger(anim_state, 0);
                this._transform.localScale = Vector3.one;
            }
        }
    }

    private void _STATE_RC_MovementNoGravity()
    {
        // actually just wait until we receive an EXIT_REMOTE_CONTROLS

    }

    /// <summary>
    /// Held in place; this is also a no-gravity state.
    /// </summary>
    private void _STATE_ComboedDevoured()
    {
        this.velocity = Vector2.zero;
        this.momentum = Vector2.zero;
    }

    /// <summary>
    /// Shows or hides the light and swaps the sprite material. When switching on, the range grows
    /// from 0 to the level's maximum over 0.1 seconds.
    /// </summary>
    private void _EnableFlashlight(bool on)
    {
        this._flashlight_parent_transform.gameObject.SetActive(on);

        if (on)
        {
            this._sprite.material = PT2.light_eng.palette_swap_always_bright;

            this._flashlight_spotlight_light.range = 0F;

            LeanTween.value(gameObject, this._FlashlightTurningOnTween, 0F, 1F, 0.1F);
        }
        else
        {
            this._sprite.material = PT2.light_eng.palette_swap_adaptive_group;
            this._sprite_palette.color = Color.white;
        }

        PT2.sound_g.PlayGlobalCommonSfx(
            (int)COMMON_SFX.LIGHT_ON_OFF,
            1F, on ? 1F : 0.7F
        );
    }

    private void _FlashlightTurningOnTween(float time_in_tween)
    {
        this._flashlight_spotlight_light.range = Mathf.Lerp(
            0F, LevelBuildLogic.gales_max_light_intensity, time_in_tween
        );
    }

    /// <summary>
    /// Mirrors the light angle when its side no longer matches the facing. Right means both the
    /// root and the holder scale are positive and the angle is in 90 to 270.
    /// </summary>
    private void _OrientFlashlight()
    {

        // Prevents automatic gale flip
        if(this.StateFn == this._STATE_Pistol1 || this.StateFn == this._STATE_Pistol2)
        {
            // Pistol aiming sets the flip itself.
            return;
        }

        bool on_right_side = this._flashlight_angle <= 270F &&
        this._flashlight_angle >= 90F;
        bool graphic_holder_right_side = this._graphic_holder.localScale.x > 0F && this._transform.localScale.x > 0F;

        if(graphic_holder_right_side == on_right_side)
        {
            return;
        }

        // The direction gale is facing is flipped, so mirror the angle around the x axis
        this._flashlight_angle = GL.M_MirrorAngle_X_axis( this._flashlight_angle );
        
        this._flashlight_spotlight_transform.eulerAngles = new Vector3(
            this._flashlight_angle, 270F, 0F
        );
        
        this._flashlight_sprite_transform.eulerAngles = new Vector3(
            0F, 0F, this._flashlight_angle + 180F
        );
    }

    /*
    --------------------------------------
        IScriptActionMoveable interface
    --------------------------------------
    */

    // Input state control
    private void _InteractWithNpcOrInterestPt()
    {
        // Uses the NpcLogic on the interact object, for NPCs and interest points alike, and
        // consumes the attack press.
        NpcLogic npc_logic = PT2.gale_interacter._a_interact_object.GetComponent<NpcLogic>();

        npc_logic.NpcInteract();

        this._control.ATTACK_PRESSED = false;
    }

    private void _InteractPipeNode(bool up_pressed)
    {
        // Up uses the up-interact object and attack the attack one; both presses are consumed.
        PipeNodeLogic pipe_logic = up_pressed ?
            PT2.gale_interacter._up_interact_object.GetComponent<PipeNodeLogic>() : PT2.gale_interacter._a_interact_object.GetComponent<PipeNodeLogic>();

        pipe_logic.EntranceInteract();

        this._control.ATTACK_PRESSED = false;
        this._control.UP_PRESSED = false;
    }

    private void _InteractFunnelStart()
    {
        // Doors are started through their FunnelStart component.
        FunnelStart fs = PT2.gale_interacter._up_interact_object.GetComponent<FunnelStart>();
        fs.Interact();
    }

    public void InformCarriedBoxVsEnemyCollision(BoxLogic box_logic)
    {

    }

    /// <summary>
    /// Stored for RESET, which picks platforming or map mode from it.
    /// </summary>
    public void SetGaleModeOnLevelLoad(GALE_MODE gale_mode)
    {
        this._gale_state_on_level_load = gale_mode;
    }

    /// <summary>
    /// Commands from other scripts; the optional level carries a number for the commands that need
    /// one.
    /// </summary>
    public void SendGaleCommand(GALE_CMD gale_cmd, float level = 0F)
    {
        switch (gale_cmd)
        {
            case GALE_CMD.TWEEN_SHAKE_ZERO:
                PT2.juicer.J_ShakeZero(
                    this._sprite_transform,
                    0.25F,
                    0.0625F
                );
                break;

            // gives Gale control again over his state machine and returns indicator to director
            case GALE_CMD.RESET:
                // RESET stops Gale's tweens, turns the body back on, tells the director it is done
                // and picks platforming or map mode by the load mode.
                LeanTween.cancel(this.gameObject);

                this._TweenFlashBangFinish();
                this._platbox.enabled = true;

                PT2.director.InformDirectorOfFinishedOperation(true);
                this._mover2.ModifyCollisionRule( GL.mask_LIFTABLE , true );


                if (this._gale_state_on_level_load == GALE_MODE.PLATFORMER)
                {
                    this._hurtbox.Activate(true, 0F, 0F);
                    this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                }
                else if(this._gale_state_on_level_load == GALE_MODE.MAP_MODE)
                {
                    this._GoToState(GaleLogic.GALE_STATE.MAP_MODE);
                }

                break;

            case GALE_CMD.SLOW_DESCENT:

                // SLOW_DESCENT divides falling speed on each call: by 1.5 unless the stick points
                // down, where a full down stick divides by 1.5 - 0.4 = 1.1 and falls faster.
                // Animation slows to 0.3, or more with down held.
                float divisor = 1.5F;
                float min_divisor = 1.1f;

                if (this.velocity.y >= 0F)
                {
                    return;
                }

                if (this._control.UP_DOWN_AXIS >= 0f)
                {
                    this.velocity.y /= divisor;

                    if(this.StateFn != this._STATE_Throwing)
                    {
                        this._anim.speed = 0.3F;
                    }
                }
                else
                {
                    float vec_mag = Mathf.Abs(this._control.UP_DOWN_AXIS) * (divisor-min_divisor);
                    this.velocity.y = this.velocity.y / (divisor - vec_mag);

                    if(this.StateFn != this._STATE_Throwing)
                    {
                        this._anim.speed = 0.3F + (0.7F) * Mathf.Abs(this._control.UP_DOWN_AXIS);
                    }
                }

                // Moving against the facing keeps a third of the horizontal speed.
                if (this._transform.localScale.x > 0F && this.velocity.x < 0F
                    || this._transform.localScale.x < 0F && this.velocity.x > 0F)
                {
                    this.velocity.x /= 3F;
                }

                break;

            // The LiftableMover reports its progress through the next five commands, moving the
            // grab, lift and set-down states along.
            case GALE_CMD.LIFT_CONNECTION_BROKE:
                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                break;

            case GALE_CMD.LIFT_BOX_HIGH_ENUF:
                this._GoToState(GaleLogic.GALE_STATE.TRANSITION_GRAB_TO_CARRY);
                break;

            case GALE_CMD.LIFT_CARRY_SUCCESSFUL:
                this._GoToState(GaleLogic.GALE_STATE.CARRY_STATE_1);
                break;

            case GALE_CMD.LIFT_DROPPING_PT1:
                this._GoToState(GaleLogic.GALE_STATE.SET_LIFTABLE_DOWN_pt2);

                break;

            case GALE_CMD.LIFT_DROPPING_PT2:

                PT2.juicer.J_ScaleSineWobbleAdvanced(

                    this._sprite.transform, Vector3.one,

                    0.25F,
                    0.0625F,
                    1,
                    0,
                    true,

                    LeanTweenType.linear
                );

                this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                break;

            // cmd from the water_logic script to gale
            case GALE_CMD.TOUCH_WATER:
                // The level is the submerged fraction. In water, more than 45% above leaves to the
                // air; out of water, 70% or more starts a dive.
                this._percent_submersed_in_water = level;
                this._percent_above_water = 1F - level;

                if(this._InWaterState())
                {
                    if (this._percent_above_water > 0.45f)
                    {
                        this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
                    }
                }
                else if(this._percent_submersed_in_water >= 0.7F)
                {
                    this._GoToState(GaleLogic.GALE_STATE.WATER_JUST_DIVED);
                }
  
                break;

            case GALE_CMD.EXITED_WATER:
                this._percent_submersed_in_water = 0F;

                // Leaves the water state only once the body box no longer touches water.
                if
                (
                    this._InWaterState() &&
                    GL.C_PlatboxWillNotCollide(
                        this._transform.position,
                        this._platbox.size,
                        this._platbox.offset,
                        GL.mask_WATER,
                        0.015F
                    )
                )
                {
                    this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
                }

                break;

            case GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV:
                this._GoToState(GaleLogic.GALE_STATE.REMOTE_CONTROLLED_NO_GRAV);
                break;

            case GALE_CMD.EXIT_REMOTE_CONTROLS:
                this._GoToState(GaleLogic.GALE_STATE.EXIT_REMOTE_CONTROLS);
                break;

            case GALE_CMD.EXIT_REMOTE_CONTROLS_WITH_JUMP:
                this._GoToState(GaleLogic.GALE_STATE.EXIT_REMOTE_CONTROLS);
                // Set after _GoToState: the exit jump starts at 10.
                this.velocity.y = 10F;
                break;

            case GALE_CMD.MOVE_TO_SPEAK_WITH_NPC:

                this._position_x_to_speak_with_npc = level;

                // Already at the target x: stops at once and faces the interact object, if there
                // is one.
                if (this._position_x_to_speak_with_npc == this.transform.position.x)
                {
                    this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                    this._anim.SetInteger(GL.anim, 0);
                    this.velocity.x = 0F;
                    this.momentum.x = 0F;

                    if (PT2.gale_interacter._a_interact_object != null)
                    {
                        this._transform.localScale =
                        (
                            PT2.gale_interacter._a_interact_object.transform.position.x > this._transform.position.x ?
                            Vector3.one : GL.flipped_x
                        );
                    }
                }
                else
                {
                    this._GoToState(GaleLogic.GALE_STATE.MOVE_TO_SPEAK_WITH_NPC);
                }

                break;

            case GALE_CMD.COMBOED_EATENED:
                PT2.juicer.J_RotateTween(
                    this._sprite.transform, 360F, Vector3.zero, 0.35F, LeanTweenType.easeOutCirc
                );

                this._GoToState(GaleLogic.GALE_STATE.COMBOED_EATENED);
                break;

            case GALE_CMD.UNCOMBOED_SPAT_OUT:

                PT2.juicer.J_RotateTween(
                    this._sprite.transform, 360F, Vector3.zero, 0.35F, LeanTweenType.easeOutCirc
                );

                this._GoToState(GaleLogic.GALE_STATE.UNCOMBOED_SPATOUT);
                break;

            case GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE:
                // Knockout for level seconds with no hurtbox and a red flash for the same time.
                this._KOed_time = level;
                this._hurtbox.Activate(false, 0F, 0F);

                PT2.juicer.J_BCFlashAdvanced(
                    this._sprite, true, Color.red, Color.white, this._KOed_time,
                    4,
                    LeanTweenType.linear
                );

                this._GoToState(GaleLogic.GALE_STATE.KNOCKED_OUT_ON_FLOOR);
                break;

            case GALE_CMD.SET_LIGHT_MAX_LVL:
                // Sets the spotlight range directly.
                this._flashlight_spotlight_light.range = level;
                break;

            case GALE_CMD.EXTINGUISH_LIGHT:
                this._EnableFlashlight(false);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Lands to default after 0.05 seconds or returns to the air after 2; _wait_time_alt adds up
    /// time spent repelled across chained repels.
    /// </summary>
    private void _STATE_BounceRepelled()
    {
        this._wait_time_alt += Time.deltaTime;

        if (this._wait_time > 0.05F && this._mover2.collision_info.below)
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }

        if(this._wait_time > 2F)
        {
            this._GoToState(GaleLogic.GALE_STATE.IN_AIR);
        }
    }

    /// <summary>
    /// Artificial press keyboard callback
    /// </summary>
    private void _STATE_BounceFreeLimited()
    {
        // Holds jump every step, so __NormalJumpConditions never cuts the bounce.
        this._control.JUMP_HELD = true;
        this._STATE_InAir();
    }

	/// <summary>
	/// Reacts to bounces from other objects. _wait_time_alt is saved and restored around every
	/// _GoToState here.
	/// </summary>
	public void InformGaleOfJumpRxn(GALE_JUMP_RXN rxn, Vector3 gales_bounce_velocity)
	{
        // RXN to set gale's velocity to jump_velocity
        float preserved_wait_time_alt = this._wait_time_alt;

		switch (rxn)
		{
            case GALE_JUMP_RXN.NOTHING:
                break;

			case GALE_JUMP_RXN.BOUNCE_FREE:

                // Re-entering the freeze would restart its 0.05 second wait.
                if (this.StateFn != this._STATE_FreezeB4BounceFree)
                {
                    this._GoToState(GaleLogic.GALE_STATE.FREEZE_B4_BOUNCE_FREE);
                }
                
                break;

            // set Gale's x & y
            case GALE_JUMP_RXN.BOUNCE_FREE_LIMITED:

                // Vertical bounce speed applied by FixedUpdate after gravity.
                this._override_gale_vy = gales_bounce_velocity.y;

                this._GoToState(GaleLogic.GALE_STATE.BOUNCE_FREE_LIMITED);
                this._anim.SetInteger(anim_state, 2);

                break;

            // set Gale's y (consistency)
			case GALE_JUMP_RXN.BOUNCE_REPELLED:

                // A repel after more than 1.5 seconds of chained repelling becomes a free bounce.
                if (this._wait_time_alt > 1.5f)
                {
                    this.InformGaleOfJumpRxn(
                        GALE_JUMP_RXN.BOUNCE_FREE,
                        gales_bounce_velocity
                    );

                    return;
                }

                this._override_gale_vy = gales_bounce_velocity.y;
                this.velocity.x = gales_bounce_velocity.x;

                this._GoToState(GaleLogic.GALE_STATE.BOUNCE_REPELLED);
				break;

            // transfers injury force to Gale;
            // sets Gale's velocity to the known value gales_bounce_velocity_y.

            case GALE_JUMP_RXN.RECEIVE_INJURY:
                // Injury from a bounce: 5 damage through the normal damage path, then the bounce
                // speed.
                Hurtbox.AttackResult atk_result = new Hurtbox.AttackResult();
                atk_result.atk_status = Hitbox.ATK_STATUS.HURT_RECEIVED;
                atk_result.final_damage_transferred = 5;

                this.ReceiveAttackResult( atk_result );

                this._override_gale_vy = gales_bounce_velocity.y;
                this.velocity.x = gales_bounce_velocity.x;
                break;
		}

        this._wait_time_alt = preserved_wait_time_alt;
	}

	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
		DebugTexter.Inform(("Gale received AtkResult! " + attack_result.atk_status), GL.green_color);
	}

    /// <summary>
    /// Each tag gets its own 2 second timer; equal delays keep the queue order matching expiry
    /// order, so Dequeue removes the right tag.
    /// </summary>
    private void _ScheduleImmunityRemoval(string new_immune_tag)
    {
        this._immune_tags_queue.Enqueue(new_immune_tag);
        LeanTween.delayedCall(2f, this._ImmuneTagExpiration);
    }

    private void _ImmuneTagExpiration()
    {
        this._hurtbox.IMMUNE_TAG_remove(this._immune_tags_queue.Dequeue());
    }

    /// <summary>
    /// Shifts the four hit times, dropping the oldest.
    /// </summary>
    private void _RecordDamageTime()
    {
        this._last_time_struck_4 = this._last_time_struck_3;
        this._last_time_struck_3 = this._last_time_struck_2;
        this._last_time_struck_2 = this._last_time_struck_1;
        this._last_time_struck_1 = Time.time;
    }

    /// <summary>
    /// Returns true, without recording the hit, when the fourth-last hit was under 2 seconds ago.
    /// Example: hits at 1.0, 1.4, 1.8 and 2.2 seconds; one at 2.6 is ignored, since 2.6 - 1.0 =
    /// 1.6. So at most four hits deal damage within any 2 seconds.
    /// </summary>
    private bool _GettingComboed()
    {
        DebugTexter.Inform("Got struck: " + this._last_time_struck_4 + " / "+ this._last_time_struck_3 + " / " + this._last_time_struck_2 + " / " + this._last_time_struck_1, "ffffff");

        if(this._last_time_struck_4 > 0F && Time.time - this._last_time_struck_4 < 2F)
        {
            return true;
        }
        else
        {
            this._RecordDamageTime();
            return false;
        }
    }

    /// <summary>
    /// Takes a hit and returns false in every path. Map mode and cutscenes ignore it; a pure wind
    /// push repels without damage; otherwise damage, immunity, feedback and the hurt state apply.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if(this.StateFn == this._STATE_MapWalking)
        {
            return false;
        }

        if (PT2.director.is_directing)
        {
            return false;
        }
        else if
        (
            attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.WIND_PUSH)
        )
        {
            this._GoToState(GaleLogic.GALE_STATE.BOUNCE_REPELLED);
        }
        else
        {
            // NOTE: This is also the first thing processed after gale exits director.. so yeah
            if(this._GettingComboed())
            {
                // A blocked combo hit also skips the knock-back and effects below.
                return false;
            }

            PT2.gale_interacter.stats.hp -= attack_result.final_damage_transferred;

            // Health stops at 0.
            if (PT2.gale_interacter.stats.hp < 0)
            {
                PT2.gale_interacter.stats.hp = 0;
            }

            PT2.hud_heart.J_UpdateHealth(
                PT2.gale_interacter.stats.hp, PT2.gale_interacter.stats.max_hp, false
            );

            // apply immunity tag if any
            if (!string.IsNullOrEmpty(attack_result.atk_immune_tag))
            {
                this._hurtbox.IMMUNE_TAG_add(attack_result.atk_immune_tag);
                this._ScheduleImmunityRemoval(attack_result.atk_immune_tag);
            }

            PT2.gale_interacter.DisplayNumAboveHead(
                attack_result.final_damage_transferred,
                DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE
            );

            PT2.juicer.J_BCFlashAdvanced(
                this._sprite, true, Color.red, Color.white, 0.5F, 4, LeanTweenType.linear
            );

            // Gale can only exit to hurt state from non-interest states
            if (this._curr_state_enum != GALE_STATE.COMBOED_EATENED) 
            {
                // While devoured, damage is taken but the state stays.
                this._GoToState(GaleLogic.GALE_STATE.HURT);

            }
        }

        // ATTACK EFFECTS

        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
        {
            PT2.juicer.J_BurnEffect(this._transform, 10F, Vector2.zero, 20F);

            PT2.juicer.J_ColorLerp(
                this._sprite, true, Color.red, Color.white, 10F, 0F, LeanTweenType.linear, null, false, 1F
             );
        }

        // Velocity overridden by attack
        this.velocity = attack_result.knock_back;


        // For testing purposes, assume here that a certain knock_back magnitude results in a pause on gale_logic
        if (this.velocity.magnitude < 11F)
        {
            // Knock-back replaces velocity; under 11, the hurt state starts at 0.5 and lasts half
            // a second.
            this._wait_time = 0.5f;
        }

        PT2.camera_control.ActionShake(0.5F, 0.12F, 2, 0);
        PT2.director.ActionPause(0.05f);
        GL.D_PrintAttackResult(attack_result);

        if( attack_result.atk_class == Hitbox.ATK_CLASS.BODY )
        {
            // Body attacks give the injured tag, so body-box growth ignores enemies until
            // __RestoreTagFromInjury clears it.
            this.tag = GL.tag_player_injured;
            this._restore_tag_from_injury = true;
            this._injury_timer = 0F;
            this._restore_tag_counter = 0;
        }

        return false;
    }

    /// <summary>
    /// Animation event footstep volume: 0 gives 0.35, 2 gives 0.9, anything else 0.6.
    /// </summary>
    public void _EventFootStep(int footstep_intensity)
    {
        float volume = 0.6F;

        if (footstep_intensity == 2)
        {
            volume = 0.9F;
        }
        else if(footstep_intensity==0)
        {
            volume = 0.35F;
        }

        GL.E_PlayFootstepSfx(
            GL.M_FootstepFinder(
                this._platbox.bounds,
                3, 2F, 0.015F
            ),

            volume,
            GL.M_RandomPitch(1F, 0.15F),

            global_audio_index: 0,
            mute_if_enemy_present: false,
            scan_distance: 2
        );
    }

    public void _EventWaterWade()
    {
        PT2.sound_g.PlayCommonSfx(
            (int)COMMON_SFX.GALE_ENTER_WATER,
            this._transform.position,
            max_vol: 0.7F
        );
    }

    // ScriptActionMoveable methods
    public void SA_Move(Vector3 displacement)
    {
        this._mover2.Move(displacement);
    }

    /// <summary>
    /// A vy of 0 also clears momentum and _wait_time_alt, even when change_y is false.
    /// </summary>
    public void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy)
    {
        if (change_x)
        {
            this.velocity.x = vx;
        }

        if (change_y)
        {
            this.velocity.y = vy;
        }

        if(vy == 0F)
        {
            this._wait_time_alt = 0F;
            this.momentum = Vector3.zero;
        }
    }

    // Director will always call this function AFTER any SA_Move if any
    public void SA_SubmitToDirectorControl(bool submitting)
    {
        // only triggered by CutsceneCommand script
        if(submitting && this.StateFn == this._STATE_MoveToSpeakWithNpc)
        {
            this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
        }
    }

    public Transform SA_GetTransform()
    {
        return this._transform;
    }


    public GameObject GetGaleObject(GALE_OBJ_REQ gale_obj_request)
    {
        switch(gale_obj_request)
        {
            case GALE_OBJ_REQ.GAME_OBJ:
                return this.gameObject;
            case GALE_OBJ_REQ.HURTBOX_GAME_OBJ:
                return this._hurtbox.gameObject;
            default:
                return null;
        }
    }

    // Can be called by director script if SA_Move is absent, to handle the timing with the internal gravity mechanics
    public Vector3 SA_GetSpeed()
    {
        return this.velocity;
    }


    /// <summary>
    /// A passthrough method for Gale to perform his special queries
    /// </summary>
    public bool SA_Query(ScriptActionQuery query)
    {
        switch (query)
        {
            case ScriptActionQuery.IS_ON_GROUND:
                return this._mover2.collision_info.below;
            default:
                return false;
        }
    }

    /// <summary>
    /// Resets the holder flip so only the root sets facing.
    /// </summary>
    public void SA_SetFacing(FACING_BEHAVIOR facing)
    {
        this._graphic_holder.localScale = Vector3.one;
        if (facing == FACING_BEHAVIOR.FACE_RIGHT)
        {
            this._transform.localScale = Vector3.one;
        }
        else // default FACE_LEFT
        {
            this._transform.localScale = GL.flipped_x;
        }
    }

    /// <summary>
    /// Maps a name to an animator value. A negative speed keeps the current speed, and an unknown
    /// name throws.
    /// </summary>
    public void SA_Animate(string anim_string, float anim_speed)
    {
        int anim_state = 0;

        switch(anim_string)
        {
            case "idle":
                anim_state = 0;
                break;
            case "jump":
                anim_state = 2;
                break;
            case "run":
            case "walk":
                anim_state = 1;
                break;
            case "run_back":
                anim_state = 31;
                break;
            case "run_front":
                anim_state = 32;
                break;
            case "run_side":
                anim_state = 33;
                break;
            case "fall":
                anim_state = 3;
                break;

            case "map_walk_down":
                anim_state = 93;
                break;

            default:
                throw new System.Exception("SA_Animate: anim_string requested of Gale did not exist! Culprit: " + anim_string);
        }

        if(anim_speed >= 0F)
        {
            this._anim.speed = anim_speed;
        }

        // The local anim_state hides the field, so the hash is read as this.anim_state.
        this._anim.SetInteger(this.anim_state, anim_state);
    }

    /*
    --------------------------------
        IGaleScript interface
    --------------------------------
    */

    public Transform GetTransform()
    {
        return this._transform;
    }

    public LiftableMover GetLiftableMover()
    {
        return this._liftable_mover;
    }

    /// <summary>
    /// Unlisted queries throw.
    /// </summary>
    public bool QueryStatus(GALE_QUERY_STATUS query)
    {
        switch(query)
        {
            case GALE_QUERY_STATUS.ON_GROUND:
                return this._mover2.collision_info.below;

            case GALE_QUERY_STATUS.IN_PAIN:
                return this.StateFn == this._STATE_Hurt;

            case GALE_QUERY_STATUS.COMBO_DEVOURED:
                return this.StateFn == this._STATE_ComboedDevoured;

            case GALE_QUERY_STATUS.IN_WATER:
                return this._InWaterState();

            case GALE_QUERY_STATUS.STANDING_ON_OWP:
                return
                    this._mover2.PerformLedgeDrop(0.1f, true);

            case GALE_QUERY_STATUS.CAN_SHOW_INTERACT_SIGNS:
                return this.StateFn == this._STATE_Default && !this._mover2.collision_info.standing_on_liftable;

            default:
                throw new System.Exception("Unimplemented Gale Query for GaleLogic!");
        }
    }

    /// <summary>
    /// Unlisted queries throw.
    /// </summary>
    public float QueryFloat(GALE_QUERY_FLOAT query)
    {
        switch(query)
        {
            case GALE_QUERY_FLOAT.STANDING_HEIGHT:
                return 1.85F;

            case GALE_QUERY_FLOAT.VX:
                return this.velocity.x;

            case GALE_QUERY_FLOAT.VY:
                return this.velocity.y;

            default:
                throw new System.Exception("Unimplemented Gale Query for GaleLogic!");
        }
    }

    /// <summary>
    /// Writes two palette pixels at x = 1, rows 1 and 2, on the texture copy, uploads it and
    /// selects palette index 1. Only HAIR with configuration 0 to 3 is handled; any other
    /// configuration throws.
    /// </summary>
    public void ChangePalette(GALE_PALETTE_PART palette_part, int configuration)
    {
        int row_1, row_2;

        GALE_PALETTE_PART _ppp = palette_part;
        
        switch(_ppp)
        {
            case GALE_PALETTE_PART.HAIR:
                row_1 = 1;
                row_2 = 2;

                if (configuration == 0)
                {
                    this._copy_texture.SetPixel(1, row_1, GL.C_HexToColor("f773bd"));
                    this._copy_texture.SetPixel(1, row_2, GL.C_HexToColor("de4a84"));
                }

                else if (configuration == 1)
                {
                    this._copy_texture.SetPixel(1, row_1, GL.C_HexToColor(GL.black_color));
                    this._copy_texture.SetPixel(1, row_2, GL.C_HexToColor(GL.black_color));
                }

                else if (configuration == 2)
                {
                    this._copy_texture.SetPixel(1, row_1, GL.C_HexToColor("f1de34"));
                    this._copy_texture.SetPixel(1, row_2, GL.C_HexToColor("f3a617"));
                }
                else if (configuration == 3)
                {
                    this._copy_texture.SetPixel(1, row_1, GL.C_HexToColor("d7704b"));
                    this._copy_texture.SetPixel(1, row_2, GL.C_HexToColor("b35457"));
                }

                else
                {
                    throw new System.Exception("That Palette Operation is not supported!");
                }

                break;
        }

        // Apply uploads the edited pixels; without it the shader would not see the change.
        this._copy_texture.Apply();

        this._sprite_palette.SetPalette( this._copy_texture, true );
        this._sprite_palette.SetPaletteIndex( 1 );
    }


    /*
    --------------------------------
        ItemToolScript interface
    --------------------------------
    */

    private int _tool_level;
    /// <summary>
    /// Time an item was last used up; TIDAL_PerformAction ignores eat and drink requests within 0.3
    /// seconds of it.
    /// </summary>
    private float _last_item_consumed_time;
    private string _curr_item_properties;
    private string _curr_item_effects;

    /// <summary>
    /// Command access to Gale-implemented item actions known to the ItemToolScript Interface.
    /// Interprets the ID and Data value of an item to act upon those options.
    /// </summary>
    public void TIDAL_PerformAction( int item_tool_id, int data_index, string action, int tool_level ,
        int item_graphic_index, float time_to_perform, string item_properties, string item_effects)
    {
        // Records which item is in use and its data for other scripts.
        PT2.save_file.gales_using_item_ID = item_tool_id;
        PT2.save_file.gales_using_item_DI = data_index;
        this._tool_level = tool_level;
        this._curr_item_properties = item_properties;
        this._curr_item_effects = item_effects;

        // Duration in physics steps: 1.5 seconds at a 0.02 step is 75.
        int frames_to_perform = Mathf.RoundToInt(time_to_perform / Time.fixedDeltaTime);

        switch(action)
        {
            case "CANCEL":
                break;
            case "EAT":

                // custom load case for consumption
                this._item_sprite.sprite = PT2.sprite_lib.all_item_sprites[item_graphic_index];

                // default state does not matter for eating state
                // it is a busy wait state
                if( Time.time - this._last_item_consumed_time < 0.3F )
                {
                    // A second use within 0.3 seconds of finishing an item is ignored; the sprite
                    // was already swapped above.
                    return;
                }

                if(this.StateFn == this._STATE_Default)
                {
                    this._GoToState(GaleLogic.GALE_STATE.EATING_STATE);
                }

                // Set after the state change, whose reset does not touch it; the eating state
                // counts it down.
                this._misc_count = frames_to_perform;
                break;

            case "DRINK":
                this._item_sprite.sprite = PT2.sprite_lib.all_item_sprites[item_graphic_index];

                if( Time.time - this._last_item_consumed_time < 0.3F )
                {
                    return;
                }

                if(this.StateFn == this._STATE_Default)
                {
                    this._GoToState(GaleLogic.GALE_STATE.DRINK_STATE);

                }
                this._misc_count = frames_to_perform;


                break;

            // FRAME CONVENTION OF this._graphic_holder is typically facing right

            case "JOLT_SHOT":

                // Starts aiming unless already aiming.
                if(this.StateFn != this._STATE_Pistol1)
                {
                    this._GoToState(GaleLogic.GALE_STATE.TOOL_PISTOL_AIM);
                }

                break;
            case "JOLT_CANCEL":

                if(this.StateFn == this._STATE_Pistol1)
                {
                     this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                }

                break;

            case "MINE_THROW":

                // Mines cost 200 battery, taken before choosing the throw: planted from a crouch,
                // aimed from default, thrown from the air or a leap.
                if (PT2.gale_interacter.stats.battery_supply < 200F)
                {
                    PT2.sound_g.PlayGlobalCommonSfx(
                        (int)COMMON_SFX.OUT_OF_BATTERY_SFX,
                        pitch: GL.M_RandomPitch(1f, 0.05f),
                        src_index: 0
                    );

                    PT2.p_g.GenerateCustomParticles(
                        ParticleGenerator.C_PART.SPARK_DROPS,
                        this._transform.position +
                        this._bullet_origin -
                        GL.M_Vec2ToVec3( GL.M_AngleToVector2(this._gun_angle) ),
                        0, Vector2.zero, DIRECTION.UP,
                        "00ffff"

                    );

                    return;
                }

                PT2.gale_interacter.stats.battery_supply -= 200F;

                if (this.StateFn == this._STATE_Ducking)
                {
                    this._GoToState(GaleLogic.GALE_STATE.TOOL_MINE_PLANT_ON_GROUND);
                }
                else if (this.StateFn == this._STATE_Default)
                {
                    this._GoToState(GaleLogic.GALE_STATE.TOOL_MINE_AIMING);
                }
                else if(this.StateFn == _STATE_InAir || this.StateFn == this._STATE_Leap)
                {
                    this._GoToState(GaleLogic.GALE_STATE.TOOL_MINE_AIR_THROW);
                }
                break;

            case "MINE_ALT":

                // Alt cancels mine aiming; otherwise it detonates placed mines.
                if(this.StateFn == this._STATE_AimingThrow)
                {
                    this._GoToState(GaleLogic.GALE_STATE.DEFAULT);
                    return;
                }

                PT2.item_gen.DetonateGaleMine(false);
                break;

            case "LIGHT_TOGGLE":


                // The light tools start only from default, air, sprint or leap.
                if (
                this.StateFn == this._STATE_Default
                || this.StateFn == this._STATE_InAir
                || this.StateFn == this._STATE_Sprinting
                || this.StateFn == this._STATE_Leap)
                {
                    this._GoToState(GaleLogic.GALE_STATE.TOOL_FLASHLIGHT_TURNON);
                }

                break;

            case "LIGHT_ADJUST":

                if
                (
                    this.StateFn == this._STATE_Default
                    || this.StateFn == this._STATE_InAir
                    || this.StateFn == this._STATE_Sprinting
                    || this.StateFn == this._STATE_Leap
                )
                {
                    this._GoToState(GaleLogic.GALE_STATE.TOOL_FLASHLIGHT_ADJUST);
                }

                break;

            case "GRAPPLE":
                // Grappling starts only from default or the air.
                if(this.StateFn == this._STATE_Default || this.StateFn == this._STATE_InAir)
                {
                    this._GoToState(GaleLogic.GALE_STATE.TOOL_GRAPPLE_AIM);
                }

                break;
        }
    }

    /*
    ------------------
        DebugMethod
    ------------------
    */

    public void DebugCommand(int debug_cmd)
    {
        // Debug switches: materials, map mode, printing the state, checking sorting layer IDs,
        // lift power, a small hitbox and attack speed.
        switch (debug_cmd)
        {
            case 0: // material default
                this._sprite.material = PT2.light_eng.palette_swap_adaptive_group;
                break;

            case 1: // material bright as possible
                this._sprite.material = PT2.light_eng.palette_swap_always_bright;
                break;

            case 2: // set map mode
                this._GoToState(GaleLogic.GALE_STATE.MAP_MODE);
                break;

            case 3: // print state function
                DebugTexter.Inform("Gale StateFn : " + this.StateFn.Method.Name, GL.green_color);
                break;
            case 4: // find render layer indices
                // Sets each named layer and logs whether its ID matches GL's cached ID, then
                // restores the game objects layer.
                this._sprite.sortingLayerName = "fg_tiles";
                DebugTexter.Inform("Number checked for " +  this._sprite.sortingLayerName + " = " + (this._sprite.sortingLayerID == GL.sort_layer_fg_tiles), "ffffff");
                this._sprite.sortingLayerName = "bg_tiles";
                DebugTexter.Inform("Number checked for " +   this._sprite.sortingLayerName + " = " + (this._sprite.sortingLayerID == GL.sort_layer_bg_tiles), "ffffff");
                this._sprite.sortingLayerName = "game_objects";
                DebugTexter.Inform("Number checked for " +   this._sprite.sortingLayerName + " = " + (this._sprite.sortingLayerID == GL.sort_layer_game_objects), "ffffff");
                this._sprite.sortingLayerName = "back_parallax";
                DebugTexter.Inform("Number checked for " +   this._sprite.sortingLayerName + " = " + (this._sprite.sortingLayerID == GL.sort_layer_back_parallax), "ffffff");
                this._sprite.sortingLayerName = "fg_effects";
                DebugTexter.Inform("Number checked for " +   this._sprite.sortingLayerName + " = " + (this._sprite.sortingLayerID == GL.sort_layer_fg_effects), "ffffff");
                this._sprite.sortingLayerName = "front_parallax";
                DebugTexter.Inform("Number checked for " +   this._sprite.sortingLayerName + " = " + (this._sprite.sortingLayerID == GL.sort_layer_front_parallax), "ffffff");
                this._sprite.sortingLayerName = "ui_elements";
                DebugTexter.Inform("Number checked for " +   this._sprite.sortingLayerName + " = " + (this._sprite.sortingLayerID == GL.sort_layer_ui_elements), "ffffff");
                this._sprite.sortingLayerName = "text";
                DebugTexter.Inform("Number checked for " +   this._sprite.sortingLayerName + " = " + (this._sprite.sortingLayerID == GL.sort_layer_text), "ffffff");
                this._sprite.sortingLayerID = GL.sort_layer_game_objects;

                break;

            case 5: // reduce lift power
                PT2.gale_interacter.stats.lift_power = 4F;
                break;

            case 6: // increase lift power
                PT2.gale_interacter.stats.lift_power = 7F;
                break;

            case 7: // hurting hitbox
                this._SetHitboxConfiguration(4);
                break;

            case 8:
                this.gale_atk_speed = 0.85F; // slower
                break;

            case 9:
                this.gale_atk_speed = 1F;  // the standard
                break;

            case 10:
                this.gale_atk_speed = 1.15F; // faster
                break;

        }

    }
}
