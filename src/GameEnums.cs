// The game's shared enums. Values follow declaration order, except where the code uses their numbers.

public enum DIRECTION { NONE, UP, DOWN, LEFT, RIGHT, LEFT_N_RIGHT }

/// <summary>
/// Implicit values count up from RESET = 0 in declaration order, so inserting a member renumbers
/// every later one; add new commands at the end.
/// </summary>
public enum GALE_CMD
{
    RESET, TWEEN_SHAKE_ZERO, MOVE_TO_SPEAK_WITH_NPC, KO_CUTSCENE_FLOOR_INVINCIBLE, SLOW_DESCENT,
    LIFT_BOX_HIGH_ENUF, LIFT_CARRY_SUCCESSFUL, LIFT_CONNECTION_BROKE, LIFT_DROPPING_PT1, LIFT_DROPPING_PT2,
    COMBOED_EATENED, UNCOMBOED_SPAT_OUT, UNSTICK_ENEMY_COLLISIONS, TOUCH_WATER, EXITED_WATER,
    OPEN_REMOTE_CONTROLS_NO_GRAV, EXIT_REMOTE_CONTROLS, EXIT_REMOTE_CONTROLS_WITH_JUMP,
    EXTINGUISH_LIGHT, SET_LIGHT_MAX_LVL, DISPLAY_ITEM, STOP_DISPLAY_ITEM,
}

public enum PUZZLE_MSG { NONE, ACTIVATE, ON, FLIP_ON, FLIP_OFF }
/// <summary>
/// NOTHING is 0, so default(GALE_JUMP_RXN) means no reaction.
/// </summary>
public enum GALE_JUMP_RXN { NOTHING, BOUNCE_FREE, BOUNCE_FREE_LIMITED, BOUNCE_REPELLED, RECEIVE_INJURY }
public enum ScriptActionStatus { NOT_FINISHED, FINISHED, LAST_ACTION }
public enum ScriptActionQuery { IS_ON_GROUND }
public enum FACING_BEHAVIOR { NONE, AUTO, FACE_LEFT, FACE_RIGHT }
public enum GALE_OBJ_REQ { GAME_OBJ, HURTBOX_GAME_OBJ, P1_JAVELIN_TOOL }
public enum GALE_QUERY_STATUS { ON_GROUND, IN_WATER, IN_PAIN, STANDING_ON_OWP, COMBO_DEVOURED, CAN_SHOW_INTERACT_SIGNS }
public enum GALE_QUERY_FLOAT { VX, VY, STANDING_HEIGHT }
/// <summary>
/// PLATFORMER = NORMAL gives both the value 0, so MAP_MODE is 1, SWIMMING 2 and TINY 3, and one
/// switch cannot list both as case labels.
/// </summary>
public enum GALE_MODE { NORMAL, PLATFORMER = NORMAL, MAP_MODE, SWIMMING, TINY }  // PLATFORMER: GaleLogic's name for NORMAL
public enum GALE_PALETTE_PART { HAIR }
public enum COLLISION_TYPE { BOX, CIRCLE, POLYGON, LINE }

// Sound ids of GaleLogic (P2): indexes into SoundGenerator.LoadAllCommonSfx's P2 table.
public enum COMMON_SFX
{
    /// <summary>
    /// Every value is set by hand, so reordering members is harmless, but changing a number plays a
    /// different table entry.
    /// </summary>
    STUN_GUN_SHOT_1_SFX = 1,            // tool_electric_shot
    CLOUDBANKS_1 = 3,                   // gale_roll
    LEDGE_DROPPING_SFX = 4,             // gale_ledge_drop
    GALE_AIMING_SFX = 6,                // tool_gun_draw
    LIGHT_ON_OFF = 14,                  // flashlight_switch
    FLASHLIGHT_HAND_CONTROL_SFX = 15,   // flashlight_adjust
    ACTIVATE_LIGHT_SFX = 16,            // flashlight_charge
    PRIME_JOLT_BURST_SFX = 17,          // flashlight_burst
    GALE_JUMP_SFX = 18,                 // gale_jump
    JUMP_SFX = 19,                      // gale_leap
    GALE_ATTACK_1_SFX = 22, GALE_ATTACK_2_SFX = 23, GALE_ATTACK_3_SFX = 24,    // gale_atk_01..03
    GALE_ATTACK_4_SFX = 25, GALE_ATTACK_5_SFX = 26,                             // gale_atk_air_01..02
    GALE_ATTACK_6_SFX = 27, GALE_ATTACK_7_SFX = 28,                             // gale_atk_down_01, gale_atk_up_01
    OUT_OF_BATTERY_SFX = 114,           // tool_gun_empty
    DRINKING_SOUND_CLIP = 130, EATING_SOUND_CLIP = 131, CONSUMED_ONE_SPL = 132, // gale_gulp, gale_chomp, gale_swallow
    GALE_ENTER_WATER = 140,             // p1_water_wade
    /// <summary>
    /// Two names with one value: both play entry 141.
    /// </summary>
    GALE_WADING_WATER_SFX = 141, GALE_WATER_IMPACT = 141,                       // p1_splash_in1
    GALE_BIG_WATER_IMPACT = 142,        // p1_splash_in2
    GALE_SWIM_UP_SFX = 143,             // p1_splash_out
    GALE_WADING_WATER_HIGH_SPD_SFX = 144,   // p1_splash_multi
    GALE_JUMP_IMPACT = 145,             // gale_hard_landing
    SLIDE_MODE_SFX = 156,               // gale_slide
    SPRINT_CANCEL_SFX = 158,            // gale_skid
    GALE_TAKE_DAMAGE_SFX = 180,         // p1_gale_hurt1
    // only given to StopGlobalSfx(src_index): the global source (0) their sound plays on
    GALE_ATTACK_5_END_SFX = 0, FLASHLIGHT_TURN_ON_LG_SFX = 0,
}

public enum TWEEN_KIND
{
    ALPHA_TILE_TWEEN, ALPHA_COLOR_TWEEN, ALPHA_COLOR_TILE_SPRITE_TWEEN, XY_SCALE_SHIFT_TWEEN, SCALE_BURST_TWEEN,
    SCALE_SINE_TWEEN, ROTATE_BACK_FORTH_TWEEN, ROTATE_TWEEN, SHAKE_TWEEN, COLOR_FLASH_TWEEN, BURST_LIGHT_TWEEN,
    SPARK_LIGHT_TWEEN, BURN_EFFECT, AT_play_in_order, AT_resume, AT_stop, GIS_DELAY,
}

// P1BossKoboldLogic: its Animator states and its SpriteEventScript event ids.
public enum eBossAnim
{
    /// <summary>
    /// Declaration order gives the numbers, so STARTUP_1 is 0 and SHIP_P_1 is 14; inserting a
    /// member shifts every later one.
    /// </summary>
    STARTUP_1, STARTUP_2, IDLE, HURT, RUN, SPIN_JUMP_P_1, SPIN_JUMP_P_2, SPIN_JUMP_P_3, MISSILE_P,
    KILL_DASH_P_1, KILL_DASH_2, SLASH_1_2, SLASH_2, SLASH_X, SHIP_P_1,
}
/// <summary>
/// END is 0 and FIRE is 6, by declaration order.
/// </summary>
public enum eSpriteEvent { END, FOOTSTEPS, SHOOT, ACTIVATE_HITBOX, ACTIVATE_SLASH_HITBOX, KATASH, FIRE }
