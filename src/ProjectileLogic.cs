/*
 * Runs pooled 2D projectiles from setup to removal. SetProjectileType resets per-use state and,
 * per projectile kind, picks the collider shape, graphic, optional light, team, attack stats,
 * lifetime and bounce budget; SetMovement then picks the per-step movement delegate, starting
 * velocity, facing and spin. FixedUpdate counts down the lifetime, ends projectiles that sit
 * inside ground, and otherwise runs the movement delegate, the optional graphic effect delegate
 * and the sprite spin. Hit outcomes arrive through InformAttackResult, which dispatches on the
 * stored type to a handler that plays effects and usually returns the object to the pool through
 * _CleanUp. The setup and OuterMod calls return this for chaining, and SetProjectileType must run
 * before SetMovement because SetMovement reads the scale multiplier that SetProjectileType resets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake expects a Rigidbody2D, Hitbox, BoxCollider2D and CircleCollider2D on this object and a
/// SpriteRenderer and Animator in its children; later code uses these references without null
/// checks, and because the object is recycled, every per-use field has to be reset by the setup
/// calls.
/// </summary>
public class ProjectileLogic : MonoBehaviour, IOwnHitbox
{
    /* == GOAL
     *
     * Projectiles are graphics and attack results combined with specific movement behavior.
     * They are provided with 
     *      velocity
     *      movement multiplier (allows for constant acceleration and decceleration)
     *      initial spawn info
     *      bounces
     *      durations
     *      attack inflictor
     * */

    public enum PROJECTILE_MOVE
    {
        /// <summary>
        /// Moves at a constant velocity with no per-step change.
        /// </summary>
        STRAIGHT,
        /// <summary>
        /// Adds _gravity to the vertical velocity each second before moving, which gives an arc; a
        /// negative _gravity pulls downward.
        /// </summary>
        GRAVITY_THROWN,
        /// <summary>
        /// Starts at 1% of the requested velocity and multiplies it by _gravity each step until it
        /// reaches the requested speed.
        /// </summary>
        STRAIGHT_BUILDUP
    }

    public enum PROJECTILE_TYPE
    {
        /// <summary>
        /// Uses the "none" attack with a 0.1 second life, and InformAttackResult ignores every
        /// result for it.
        /// </summary>
        NONE,
        VOLT_ORB,
        BLUE_LASER_BEAM,
        VOLT_BALL,
        RED_LASER_BEAM,
        P1_SLING_ROCK,
        P1_JAVELIN,
        P1_JAVELIN_CHARGED,
        P1_WHELP_ROCK,
        P1_BLOW_DART,
        P1_PLATE_ARROW,
        P1_BANDIT_AXE,
        P1_ARC_AXE,
        P1_SLIME_BOSS_SPIT_1,
        P1_SLIME_BOSS_SPIT_2,
        P1_ACID_SPIT,
        P1_LAVA_ROCK,
        P1_DURI_FRUIT_BULLET,
        P1_FELL_ROCK,
        P1_BOSS_TOAD_BOULDER,
        P1_BOSS_TOAD_ROCK,
        P1_DUG_ROCK,
        P1_PERRO_POO,
        P1_KOBOLD_BULLET,
        P1_KATASH_BULLET,
        P1_KOBOLD_MISSILE,
        P1_GALE_BULLET,
        P1_GALE_MISSILE,
        P1_PLATE_LASER
    }

    /// <summary>
    /// Messages accepted by SendOuterMessage; the only value is acted on, and only by a charged
    /// javelin.
    /// </summary>
    public enum PROJ_OUTER_MSG
    {
        P1_JAV_EXPLODE
    }

    /// <summary>
    /// Selects the setup branch in SetProjectileType, the reaction handler in InformAttackResult
    /// and the expiry behavior in _ProjLifeTimeExpired, so a new type needs a case in all three
    /// places.
    /// </summary>
    PROJECTILE_TYPE projectile_type;
    /// <summary>
    /// Invoked once per FixedUpdate while the projectile is alive; Awake defaults it to straight
    /// movement, so a projectile that never gets SetMovement still moves with whatever _velocity
    /// holds.
    /// </summary>
    System.Action MovementFn;
    /// <summary>
    /// Null unless the type assigns one; SetProjectileType clears it first so a reused object
    /// doesn't keep the trail effect of its previous type.
    /// </summary>
    System.Action GraphicEffectFn;

    SpriteRenderer _sprite;
    Transform _sprite_transform;
    Animator _anim;
    Hitbox _hitbox;
    Transform _transform;
    Rigidbody2D _rb;
    BoxCollider2D _bc;
    CircleCollider2D _cc;

    /// <summary>
    /// Borrowed from the light engine by GetLight; it must be handed back through _CleanLight
    /// before the projectile is recycled or reconfigured.
    /// </summary>
    Light proj_light;

    /// <summary>
    /// Spent by _ReflectProjectile, which ends the projectile when the count reaches 0;
    /// SetAttackerAttrs overwrites this default for every configured type.
    /// </summary>
    int _allowed_number_of_bounces = 99;
    /// <summary>
    /// Reset to 1 for each type and applied by SetMovement on top of the facing scale; only the arc
    /// axe raises it, to 1.2.
    /// </summary>
    float _scale_multiplier;
    /// <summary>
    /// Degrees added to the sprite's z rotation every physics step; 0 turns spinning off.
    /// </summary>
    float _rotate_each_frame;
    /// <summary>
    /// Seconds remaining; FixedUpdate subtracts Time.deltaTime, which equals the fixed step inside
    /// FixedUpdate.
    /// </summary>
    float _life_duration;
    /// <summary>
    /// Units per second; the movement delegates multiply it by Time.deltaTime for each step.
    /// </summary>
    Vector2 _velocity;
    /// <summary>
    /// Target velocity, used only by the buildup movement, which snaps _velocity to it once the
    /// speed is reached.
    /// </summary>
    Vector2 _goal_velocity;
    /// <summary>
    /// Has two meanings: an acceleration in units per second squared for parabolic movement, and a
    /// per-step speed multiplier for buildup movement.
    /// </summary>
    float _gravity;
    /// <summary>
    /// Position after the last completed movement step; _ReflectProjectile rebuilds the direction
    /// of travel from it and the current position.
    /// </summary>
    Vector3 _previous_position;
    /// <summary>
    /// Step counter shared by the graphic effect functions, which fire on every fourth step.
    /// </summary>
    int _misc_graphic_counter;
    /// <summary>
    /// Number of consecutive steps in which the center lies inside ground; FixedUpdate resets it as
    /// soon as a step is clear.
    /// </summary>
    int _frames_clipping_thru_ground;

    /// <summary>
    /// Static, so every instance shares the same PROJ_END result; each Awake replaces it with a
    /// fresh one, and it carries no damaged party.
    /// </summary>
    static Hurtbox.AttackResult _lifetime_expired_result;

    /* == Initialization Functions
     *
     * 
     * */
    void Awake()
    {
        this.gameObject.SetActive(true);
        _transform = this.transform;
        _rb = GetComponent<Rigidbody2D>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _sprite_transform = _sprite.transform;
        _anim = GetComponentInChildren<Animator>();
        _anim.SetInteger(GL.anim, 1);
        _hitbox = GetComponent<Hitbox>();
        _bc = GetComponent<BoxCollider2D>();
        _cc = GetComponent<CircleCollider2D>();
        MovementFn = _MoveFn_Straight;
        _hitbox._cleanup_method = Hitbox.CLEANUP_METHOD.PROJECTILE;

        // The lifetime result is built once here so expiry doesn't allocate a result each time a
        // projectile times out.
        _lifetime_expired_result = new Hurtbox.AttackResult();
        _lifetime_expired_result.atk_status = Hitbox.ATK_STATUS.PROJ_END;
    }

    /// <summary>
    /// Prepares a recycled object for a new projectile kind and returns this for chaining. The
    /// transform should already be at the spawn point, because the current position becomes the
    /// baseline that the first reflection measures travel from.
    /// </summary>
    public ProjectileLogic SetProjectileType(PROJECTILE_TYPE p_type)
    {
        _previous_position = _transform.position;
        projectile_type = p_type;
        _hitbox.attack_stats.atk_class = Hitbox.ATK_CLASS.PROJECTILE;

        // Releases any light left from a previous use before a type below possibly requests a new
        // one.
        _CleanLight();
        _scale_multiplier = 1f;
        GraphicEffectFn = null;

        // Default tag is untagged, but projectiles that destroy themselves from within overlaps hide behind the 'ignore' collider tag
        tag = GL.tag_untagged;

        // Each case sets the collider shape and size, makes the body kinematic so that only
        // MovePosition moves it, and then sets the graphic, the attack stats, lifetime and
        // bounces, and any light or trail; an unlisted type throws.
        switch (p_type)
        {
        case PROJECTILE_TYPE.BLUE_LASER_BEAM:
        {
            // With a bounce budget of 3 the beam reflects twice: the handler checks the budget is
            // still above 1, then _ReflectProjectile lowers it 3→2 and 2→1, and the third
            // reflected hit finds 1 and ends it.
            _UseSquareCollider(true);
            _bc.size = new Vector2(1f, 0.1875f);
            _bc.offset = Vector2.zero;
            _rb.gravityScale = 0f;
            _rb.isKinematic = true;
            _SetGraphic(true, 1);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["gale_jolt_bullet"], 4f, 3);
            GetLight(GL.C_HexToColor("00ffff"), 3f, 1f, -2f, LightType.Point);
            break;
        }
        case PROJECTILE_TYPE.VOLT_ORB:
        {
            break;
        }
        case PROJECTILE_TYPE.VOLT_BALL:
        {
            // Its budget of 1 means the first reflection lowers it to 0 inside _ReflectProjectile
            // and ends the ball through a synthesized PROJ_END.
            _UseSquareCollider(false);
            _cc.radius = 0.35f;
            _cc.offset = Vector2.zero;
            _SetGraphic(true, 2);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["flysentry_volt_ball"], 3f, 1);
            GetLight(GL.C_HexToColor("ffff00"), 3f, 1f, -2f, LightType.Point);
            break;
        }
        case PROJECTILE_TYPE.RED_LASER_BEAM:
        {
            // Its budget of 2 gives one reflection (2→1); the next reflection lowers it to 0 and
            // ends the beam.
            _UseSquareCollider(true);
            _bc.size = new Vector2(1f, 0.1875f);
            _bc.offset = Vector2.zero;
            _rb.gravityScale = 0f;
            _rb.isKinematic = true;
            _SetGraphic(true, 3);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["keeper_red_laser_beam"], 3f, 2);
            GetLight(Color.red, 3f, 1f, -2f, LightType.Point);
            break;
        }
        case PROJECTILE_TYPE.P1_SLING_ROCK:
        {
            // The gravity scale is written but the body is kinematic, so any fall comes from the
            // parabolic movement delegate rather than from Unity gravity.
            _UseSquareCollider(false);
            _cc.radius = 0.15f;
            _cc.offset = Vector2.zero;
            _rb.gravityScale = 1.5f;
            _rb.isKinematic = true;
            _SetGraphic(true, 4);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["gale_sling_rock"], 4f, 3);
            break;
        }
        case PROJECTILE_TYPE.P1_JAVELIN:
        case PROJECTILE_TYPE.P1_JAVELIN_CHARGED:
        {
            // The box is offset 0.75 forward, so hits register near the tip rather than at the
            // transform's center; with 0 bounces, any reflection is handled by the javelin's own
            // ground scan.
            _UseSquareCollider(true);
            _bc.size = new Vector2(0.5f, 0.125f);
            _bc.offset = new Vector2(0.75f, 0f);
            _rb.isKinematic = true;
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["p1_javelin_normal"], 10f, 0);
            // The charged variant uses animated state 11 and a trail of lingering particles ahead
            // of the tip, while the plain one uses state 10 and no trail.
            if (p_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED)
            {
                _SetGraphic(true, 11);
                _fx_color = "00ffff";
                _fx_dir = DIRECTION.NONE;
                GraphicEffectFn = _GraphicEffect_AirSplitter;
            }
            else
            {
                _SetGraphic(true, 10);
            }
            break;
        }
        case PROJECTILE_TYPE.P1_WHELP_ROCK:
        {
            _UseSquareCollider(false);
            _cc.radius = 0.25f;
            _cc.offset = Vector2.zero;
            _rb.gravityScale = 1.5f;
            _rb.isKinematic = true;
            _SetGraphic(true, 5);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_sand_drake_rock"], 2f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_BLOW_DART:
        {
            // The last argument delays hitbox activation by 0.025 seconds after spawning.
            tag = GL.tag_ignore;
            _UseSquareCollider(true);
            _bc.size = new Vector2(0.4375f, 0.1875f);
            _bc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(false, 4);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_blow_dart"], 3f, 0, 0.025f);
            break;
        }
        case PROJECTILE_TYPE.P1_PLATE_ARROW:
        {
            tag = GL.tag_ignore;
            _UseSquareCollider(true);
            _bc.size = new Vector2(0.8125f, 0.1875f);
            _bc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(false, 5);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_plate_arrow"], 3f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_PLATE_LASER:
        {
            _UseSquareCollider(true);
            _bc.size = new Vector2(1f, 0.1875f);
            _bc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(true, 3);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_plate_laser"], 3f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_BANDIT_AXE:
        {
            _UseSquareCollider(false);
            _cc.radius = 0.4f;
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(true, 6);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_bandit_thrown_axe"], 5f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_ARC_AXE:
        {
            _UseSquareCollider(false);
            _cc.radius = 0.4f;
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(true, 7);
            // The 1.2 factor is applied by SetMovement on top of the left or right facing scale.
            _scale_multiplier = 1.2f;
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_arc_thrown_axe"], 5f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_ACID_SPIT:
        {
            _UseSquareCollider(false);
            _cc.radius = 0.3f;
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(true, 8);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_acid_air"], 20f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_LAVA_ROCK:
        {
            /* Much like the adult toad, where a single shot travels in an arch, this lava rock is a projectile.
             * While travelling, it creates smoke particles behind it. */
            _UseSquareCollider(false);
            _cc.radius = 0.5f;
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            // Special Graphic Effects attached
            _SetGraphic(false, 0);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_lava_rock"], 20f, 0);
            // The smoke color and direction are read by _GraphicEffect_Smoke on every fourth step
            // while the rock flies.
            _fx_color = GL.red_color;
            _fx_dir = DIRECTION.UP;
            GraphicEffectFn = _GraphicEffect_Smoke;
            break;
        }
        case PROJECTILE_TYPE.P1_DUG_ROCK:
        {
            _UseSquareCollider(false);
            _cc.radius = 0.5f;
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(false, 2);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_dug_rock"], 20f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_PERRO_POO:
        {
            _UseSquareCollider(true);
            _bc.size = new Vector2(0.125f, 0.1875f);
            _bc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(false, 6);
            
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_perro_poo"], 10f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_1:
        case PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_2:
        {
            _UseSquareCollider(false);
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _cc.radius = 0.5f;
            if (p_type == PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_1)
            {
                // Special Graphic Effects attached
                _SetGraphic(false, 9, "4fccff");
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_slime_boss_spit1"], 20f, 0);
            }
            else
            {
                // Special Graphic Effects attached
                _SetGraphic(false, 9, "49ff11");
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_slime_boss_spit2"], 20f, 0);
            }
            // Starts at a quarter of full size, and the juicer scales the root transform up to
            // full size over 0.5 seconds.
            _transform.localScale = .25f * Vector3.one;
            PT2.juicer.J_ScaleShift(_transform, Vector3.one, 0.5f);
            break;
        }
        case PROJECTILE_TYPE.P1_FELL_ROCK:
        {
            _UseSquareCollider(false);
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            // 0.75 − 0.28125 gives a radius of 0.46875, about 0.94 across.
            _cc.radius = 0.75f - 0.28125f; // Massive Enough to potentially kill the Racko, which is about 1 tile tall
            _SetGraphic(false, 0);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_fell_rock"], 20f, 0);
            break;
        }
        case PROJECTILE_TYPE.P1_BOSS_TOAD_BOULDER:
        case PROJECTILE_TYPE.P1_BOSS_TOAD_ROCK:
        {
            _UseSquareCollider(false);
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            // Attacked from within boss_toad_logic under the same name projectiles
            if (p_type == PROJECTILE_TYPE.P1_BOSS_TOAD_ROCK)
            {
                _cc.radius = 0.625f;
                // Special Graphic Effects attached
                _SetGraphic(false, 8);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_boss_toad_rock"], 20f, 0);
            }
            else
            {
                _cc.radius = 1f; // Needs to reach player on the ground with its bounds / head.
                // Special Graphic Effects attached
                _SetGraphic(false, 7);
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_boss_toad_boulder"], 20f, 0);
            }
            break;
        }
        case PROJECTILE_TYPE.P1_KOBOLD_BULLET:
        case PROJECTILE_TYPE.P1_KATASH_BULLET:
        case PROJECTILE_TYPE.P1_GALE_BULLET:
        {
            // All three bullet kinds share the collider and animated state 9 and differ only in
            // team and attack entry.
            _UseSquareCollider(false);
            _cc.radius = 0.21875f;
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(true, 9);
            if (p_type == PROJECTILE_TYPE.P1_GALE_BULLET)
            {
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["p1_gale_bullet"], 5f, 0);
            }
            else if (p_type == PROJECTILE_TYPE.P1_KATASH_BULLET)
            {
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_katash_bullet"], 5f, 0);
            }
            else
            {
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.ENEMY, DB.AT_map["p1_kobold_bullet"], 5f, 0);
            }
            break;
        }
        case PROJECTILE_TYPE.P1_DURI_FRUIT_BULLET:
        {
            _UseSquareCollider(false);
            _cc.radius = 0.4f;
            _cc.offset = Vector2.zero;
            _rb.isKinematic = true;
            _SetGraphic(false, 1);
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_boss_duri_bullet"], 5f, 0);
            // The wobble goes on the sprite child, so the collider and the root scale stay
            // unchanged.
            PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.4f, 0.25f, 2);
            break;
        }
        case PROJECTILE_TYPE.P1_KOBOLD_MISSILE:
        case PROJECTILE_TYPE.P1_GALE_MISSILE:
        {
            // Both missiles carry a smoke trail with no set direction; the gale missile is
            // friendly and the kobold missile neutral.
            _UseSquareCollider(true);
            _bc.size = new Vector2(0.75f, 0.75f);
            _bc.offset = Vector2.zero;
            _rb.gravityScale = 0f;
            _rb.isKinematic = true;
            _SetGraphic(true, 12);
            if (p_type == PROJECTILE_TYPE.P1_GALE_MISSILE)
            {
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["p1_gale_missile"], 5f, 0);
            }
            else
            {
                SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.NEUTRAL, DB.AT_map["p1_kobold_missile"], 5f, 0);
            }
            _fx_color = GL.red_color;
            _fx_dir = DIRECTION.NONE;
            GraphicEffectFn = _GraphicEffect_Smoke;
            break;
        }
        case PROJECTILE_TYPE.NONE:
        {
            // Gives an inert projectile that lives 0.1 seconds and whose results
            // InformAttackResult ignores.
            SetAttackerAttrs(Hitbox.TEAM_ORIENTATION.FRIENDLY, DB.AT_map["none"], 0.1f, 0);
            break;
        }
        default:
            // Any enum value without a case here, including one added later, fails at spawn time
            // rather than behaving silently.
            throw new Exception("SetProjectileType doesn't recognize requested enum PROJECTILE_TYPE");
        }

        return this;
    }

    /// <summary>
    /// Animated graphics select an Animator integer state; static graphics turn the Animator off so
    /// it can't overwrite the sprite, then index the sprite library. The tint resets to white when
    /// no hex is given, so a previous tint doesn't carry over.
    /// </summary>
    void _SetGraphic(bool is_animated, int anim_sprite_id, string string_color = null)
    {
        _sprite.color = (string_color == null) ? Color.white : GL.C_HexToColor(string_color);
        if (is_animated)
        {
            _anim.enabled = true;
            _anim.SetInteger(GL.anim, anim_sprite_id);
        }
        else
        {
            _anim.enabled = false;
            _sprite.sprite = PT2.sprite_lib.projectile_sprites[anim_sprite_id];
        }
    }

    /// <summary>
    /// Keeps exactly one of the two colliders enabled, so bounds reads such as the one in
    /// OnTriggerEnter2D pick the shape in use.
    /// </summary>
    void _UseSquareCollider(bool use_square)
    {
        _bc.enabled = use_square;
        _cc.enabled = !use_square;
    }

    /// <summary>
    /// Parenting the borrowed light to the projectile makes it follow without per-frame updates;
    /// z_val sets its local depth, -2 by default. Returns this for chaining.
    /// </summary>
    public ProjectileLogic GetLight(Color32 color, float range = 5f, float intensity = 1.5f, float z_val = -2f, LightType light_type = LightType.Point)
    // Used by the special projectiles that glow, to give off their respective color as alternate light source
    {
        proj_light = PT2.light_eng.RequestBulbLight(color, range, intensity);
        proj_light.type = light_type;
        proj_light.transform.parent = _transform;
        proj_light.transform.localPosition = new Vector3(0f, 0f, z_val);

        return this;
    }

    /// <summary>
    /// Replaces the whole attack stat set, so per-projectile tweaks such as the knock angle, immune
    /// tag or effects must be applied after this call. The hitbox stays active 0.1 seconds longer
    /// than the lifetime, so the projectile's own timer runs out first.
    /// </summary>
    public ProjectileLogic SetAttackerAttrs(Hitbox.TEAM_ORIENTATION team_orientation, Hitbox.AttackStat attack_stat, float duration_of_projectile, int allowed_num_bounces, float initial_delay = 0f)
    {
        _hitbox.team_orientation = team_orientation;
        _hitbox.attack_stats = attack_stat;
        _allowed_number_of_bounces = allowed_num_bounces;
        _life_duration = duration_of_projectile;
        // Clears the ground-clipping count so a reused object doesn't start with clip steps
        // already counted.
        _frames_clipping_thru_ground = 0;
        _hitbox.Activate(duration_of_projectile+0.1f, initial_delay);

        return this;
    }

    /// <summary>
    /// Writes the knock angle into the attack stats set by SetProjectileType, so it must follow
    /// that call. It also resets sprite rotation and applies the scale; for example, an arc axe
    /// facing left gets GL.flipped_x scaled by 1.2. Returns this.
    /// </summary>
    public ProjectileLogic SetMovement(PROJECTILE_MOVE movement_type, Vector2 velocity, float knock_angle = 0f, float proj_euler_angle = 0f, float gravity = 0f, bool face_right=true, float rotate_each_frame = 0f, float knock_angle_variance = 0f)
    {
        _hitbox.attack_stats.knock_back_angle = knock_angle;
        _hitbox.attack_stats.knock_back_angle_variance = knock_angle_variance;
        _gravity = gravity;
        _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
        if (_scale_multiplier != 1f)
        {
            _transform.localScale *= _scale_multiplier;
        }
        // Clears any spin angle left from the previous use before the new per-step rotation starts
        // to accumulate.
        _sprite_transform.eulerAngles = Vector3.zero;
        _rotate_each_frame = rotate_each_frame;

        switch (movement_type)
        {
        case PROJECTILE_MOVE.STRAIGHT:
        {
            MovementFn = _MoveFn_Straight;
            _velocity = velocity;
            _transform.eulerAngles = new Vector3(0f, 0f, proj_euler_angle);
            break;
        }
        case PROJECTILE_MOVE.GRAVITY_THROWN:
        {
            MovementFn = _MoveFn_Parabolic;
            _velocity = velocity;
            _transform.eulerAngles = new Vector3(0f, 0f, proj_euler_angle);
            break;
        }
        case PROJECTILE_MOVE.STRAIGHT_BUILDUP:
        {
            MovementFn = _MoveFn_StraightBuildup;
            _goal_velocity = velocity;
            // For example, a requested velocity of (10, 0) starts at (0.1, 0); with _gravity 1.5
            // the speed is 8.65 after 11 steps and 12.97 after 12, so it snaps to (10, 0) on the
            // twelfth step. A _gravity of 1 or less never grows the speed.
            _velocity = 0.01f * velocity;
            _transform.eulerAngles = new Vector3(0f, 0f, proj_euler_angle);
            break;
        }
        default:
            // Rejects any movement value without a case, so a new PROJECTILE_MOVE needs a branch
            // here.
            throw new Exception("Unsupported PROJECTILE_MOVEMENT requested! Make sure you're using the right projectile SetMovement function!");
        }

        return this;
    }

    /// <summary>
    /// Advances a projectile as if steps had already passed. Straight movement shifts the transform
    /// directly by count × velocity × fixedDeltaTime; for example, velocity (8, 0), a fixed step of
    /// 0.02 and 3 updates give 0.48 along x. Other modes call the delegate once per count, which
    /// also applies their velocity changes.
    /// </summary>
    public void SimulateForward(int num_updates, bool use_float_value=false, float float_num_updates=1f)
    {
        // Delegate equality compares the target method and instance, so this detects the straight
        // mover that SetMovement or Awake assigned.
        if (MovementFn == _MoveFn_Straight)
        {
            // The float path allows a fractional number of steps, which the integer count can't
            // express.
            if (use_float_value)
            {
                _transform.position += new Vector3(float_num_updates * _velocity.x * Time.fixedDeltaTime,
                                                   float_num_updates * _velocity.y * Time.fixedDeltaTime,
                                                   0f);
            }   
            else
            {
                _transform.position += new Vector3(num_updates * _velocity.x * Time.fixedDeltaTime,
                                                   num_updates * _velocity.y * Time.fixedDeltaTime,
                                                   0f);
            }
        }
        else
        {
            if (MovementFn != null)
            {
                while (num_updates > 0)
                {
                    MovementFn();
                    num_updates--;
                }
            }
        }
    }

    /* Movement Function - Parabolic
     * 
     * */
    void _MoveFn_Parabolic()
    {
        // Velocity is updated before the move. For example, vy 5 with _gravity -20 and a 0.02 step
        // becomes 4.6, and the body rises by 0.092 in that step.
        _velocity.y += _gravity * Time.deltaTime;
        _rb.MovePosition(_rb.position + new Vector2(_velocity.x * Time.deltaTime, _velocity.y * Time.deltaTime));
    }

    /* Movement Function - Straight Forward
     * 
     * */
    void _MoveFn_Straight()
    {
        _rb.MovePosition(_rb.position + new Vector2(_velocity.x * Time.deltaTime, _velocity.y*Time.deltaTime));
    }

    void _MoveFn_StraightBuildup()
    {
        // The velocity is scaled uniformly, so its direction stays that of the goal and only the
        // speed needs comparing.
        var goal_speed = _goal_velocity.magnitude;
        if (_velocity.magnitude < goal_speed)
        {
            _velocity *= _gravity;
            // Snapping to the goal stops the last multiplication from overshooting the requested
            // speed.
            if (_velocity.magnitude >= goal_speed)
            {
                _velocity = _goal_velocity;
            }
        }
        _rb.MovePosition(_rb.position + new Vector2(_velocity.x * Time.deltaTime, _velocity.y * Time.deltaTime));
    }

    void _MoveFn_StraightScan()
    {
        // Casts from one unit ahead of the center in the direction of x travel, as far as this
        // step's x movement, against ground and hurtboxes.
        float overall_x_movement = Mathf.Abs(_velocity.x * Time.deltaTime);
        RaycastHit2D hit;
        if (_velocity.x < 0f)
        {
            hit = Physics2D.Raycast((Vector2)(_transform.position + new Vector3(-1f,0f,0f)), _velocity, overall_x_movement, GL.mask_GROUND | GL.mask_HURTBOX);
        }
        else
        {
            hit = Physics2D.Raycast((Vector2)(_transform.position + new Vector3(1f,0f,0f)), _velocity, overall_x_movement, GL.mask_GROUND | GL.mask_HURTBOX);
        }
        if (hit)
        {
            // On a hit only the x move is shortened: a 0.1 distance out of a 0.4 step gives 25%,
            // so the body stops at the surface in x while y still moves its full step.
            float percentage_till_arrival = hit.distance / overall_x_movement;
            DebugTexter.Inform("Percentage of travel: " + percentage_till_arrival, GL.blue_color, false, false, -1f, 0);
            _rb.MovePosition(_rb.position + new Vector2(_velocity.x * (Time.deltaTime * percentage_till_arrival), 
                                                        _velocity.y * Time.deltaTime));
        }
        else
        {
            _rb.MovePosition(_rb.position + new Vector2(_velocity.x * Time.deltaTime, _velocity.y * Time.deltaTime));
        }
    }

    /* Graphical Effects Functions
     * 
     * */
    string _fx_color;
    DIRECTION _fx_dir;

    void _GraphicEffect_Smoke()
    {
        // The counter runs 1, 2, 3, 4; on reaching 4 it resets to 0 and emits, so one cloud
        // appears every fourth physics step.
        _misc_graphic_counter++;
        if (_misc_graphic_counter > 3)
        {
            _misc_graphic_counter = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                                            _transform.position,
                                            -1,
                                            0.5f * Vector2.one,
                                            _fx_dir,
                                            _fx_color);
        }
    }

    void _GraphicEffect_AirSplitter()
    {
        _misc_graphic_counter++;
        if (_misc_graphic_counter > 3)
        {
            _misc_graphic_counter = 0;
            // Places the particles 1.5 units ahead on the side the projectile faces, read from the
            // sign of the x scale that SetMovement set.
            var move_the_graphic_to = new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 1.5f : -1.5f),
                                                  _transform.position.y,
                                                  0f);
            // Emits a pair of lingering particles, one pushed up and one pushed down, from the
            // same point.
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
                                            move_the_graphic_to,
                                            2,
                                            Vector2.up,
                                            _fx_dir,
                                            _fx_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
                                            move_the_graphic_to,
                                            2,
                                            -Vector2.up,
                                            _fx_dir,
                                            _fx_color);
        }
    }

    // Any Projectile that has its own light must free that light up when it despawns
    void _CleanLight()
    {
        if (proj_light != null)
        {
            // Only an active light is detached and recycled; detaching first stops it from staying
            // under the projectile when the projectile is pooled. In both branches the reference
            // is cleared, so a later cleanup won't touch it again.
            if (proj_light.gameObject.activeInHierarchy)
            {
                proj_light.transform.parent = null;
                proj_light.Recycle();
                proj_light = null;
            }
            else
            {
                proj_light = null;
            }
        }
    }

    /* Update Loop
     * 
     * Remove Projectile from Memory upon some condition
     * */
    void FixedUpdate()
    {
        // The order of steps each physics step is: lifetime countdown, ground-clip check, then
        // either expiry or movement and effects.
        _life_duration -= Time.deltaTime;

        // If the projectile does not react to the ground and is instead destroyed here, we still need
        // to clean it from memory so the hurtbox's attack results don't conflict with various projectiles
        // doing the exact same thing.
        if (_hitbox.attack_stats.proj_rxn_to_ground != Hitbox.PROJ_RXN_TO_GROUND.NO_RXN_PASS_THRU)
        {
            // The projectile ends on the third consecutive step with its center inside ground
            // (count > 2); a single clear step resets the count.
            if (Physics2D.OverlapPoint(_transform.position, GL.mask_GROUND))
            {
                _frames_clipping_thru_ground++;
            }
            else
            {
                _frames_clipping_thru_ground = 0;
            }
            if (_frames_clipping_thru_ground > 2)
            {
                // Kill this projectile because it is breaking reality
                _ForceProjectileToEnd();
            }
        }
        
        // An expired projectile gets its type's expiry behavior instead of moving again in this
        // step.
        if (_life_duration <= 0f)
        {
            _ProjLifeTimeExpired();
        }
        else
        {
            MovementFn();
            if (GraphicEffectFn != null) GraphicEffectFn();

            // Graphical Spinning
            if (_rotate_each_frame != 0f)
            {
                // Spinning rotates only the sprite child, so the collider and the direction of
                // travel stay unchanged.
                _sprite.transform.eulerAngles = new Vector3(0f, 0f, _sprite.transform.eulerAngles.z + _rotate_each_frame);
            }
            // Recorded after movement so that _ReflectProjectile can take current minus previous
            // as the direction of travel.
            _previous_position = _transform.position;
        }
    }

    // Defaults to handling projectiles gracefully, but some projectiles seem to become attached to the ground
    void _ProjLifeTimeExpired()
    {
        switch (projectile_type)
        {
        case PROJECTILE_TYPE.P1_WHELP_ROCK:
        {
            _HandleP1DrakeRockRxn(_lifetime_expired_result);
            break;
        }
        default:
        {
            _CleanUp();
            break;
        }
        }
    }

    /* Projectile Behavior - Specialized for each possible type of attack result, but lots of material overlap.
     * Just means each projectile has its own 'animation' (timed particles and effects) that can happen
     * */
    public void InformAttackResult(Hurtbox.AttackResult attack_result)
    {
        switch (projectile_type)
        {
        case PROJECTILE_TYPE.NONE: break;
        case PROJECTILE_TYPE.BLUE_LASER_BEAM:
        {
            _HandleBlueLaserRxn(attack_result);
            break;
        }
        case PROJECTILE_TYPE.VOLT_BALL:
        {
            _HandleVoltBallRxn(attack_result);
            break;
        }
        case PROJECTILE_TYPE.RED_LASER_BEAM:
        {
            _HandleRedLaserRxn(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_SLING_ROCK:
        {
            _HandleSlingRockRxn(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_JAVELIN:
        case PROJECTILE_TYPE.P1_JAVELIN_CHARGED:
        {
            _HandleJavelinRxn(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_WHELP_ROCK:
        {
            _HandleP1DrakeRockRxn(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_BLOW_DART:
        case PROJECTILE_TYPE.P1_PLATE_ARROW:
        {
            _HandleP1ArrowRxn(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_BANDIT_AXE:
        {
            _HandleP1ThrownAxe(attack_result, false);
            break;
        }
        case PROJECTILE_TYPE.P1_ARC_AXE:
        {
            _HandleP1ThrownAxe(attack_result, true);
            break;
        }
        case PROJECTILE_TYPE.P1_ACID_SPIT:
        {
            _HandleP1Acid(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_1:
        {
            _HandleP1SlimeBossSpit(attack_result, false);
            break;
        }
        case PROJECTILE_TYPE.P1_SLIME_BOSS_SPIT_2:
        {
            _HandleP1SlimeBossSpit(attack_result, true);
            break;
        }
        case PROJECTILE_TYPE.P1_LAVA_ROCK:
        {
            _HandleP1LavaRock(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_FELL_ROCK:
        {
            _HandleP1FellDugRock(attack_result, false);
            break;
        }
        case PROJECTILE_TYPE.P1_BOSS_TOAD_BOULDER:
        {
            _HandleP1BossToadRock(attack_result, false);
            break;
        }
        case PROJECTILE_TYPE.P1_BOSS_TOAD_ROCK:
        {
            _HandleP1BossToadRock(attack_result, true);
            break;
        }
        case PROJECTILE_TYPE.P1_DUG_ROCK:
        {
            _HandleP1FellDugRock(attack_result, true);
            break;
        }
        case PROJECTILE_TYPE.P1_PERRO_POO:
        {
            _HandleP1PerroPoo(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_KOBOLD_BULLET:
        case PROJECTILE_TYPE.P1_KATASH_BULLET:
        case PROJECTILE_TYPE.P1_GALE_BULLET:
        case PROJECTILE_TYPE.P1_PLATE_LASER:
        {
            _HandleP1KoboldBullet(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_DURI_FRUIT_BULLET:
        {
            _HandleP1DuriFruitBullet(attack_result);
            break;
        }
        case PROJECTILE_TYPE.P1_KOBOLD_MISSILE:
        case PROJECTILE_TYPE.P1_GALE_MISSILE:
        {
            _HandleP1KoboldMissile(attack_result);
            break;
        }
        default:
            throw new Exception("Unimplemented RXN function for projectile!");
        }
    }

    /// <summary>
    /// Spends one bounce and ends the projectile once none remain, re-entering InformAttackResult
    /// with a synthesized end so that the type's end effects play. Otherwise it traces back along
    /// the last step to find the surface normal and mirrors the travel direction.
    /// </summary>
    void _ReflectProjectile(Hurtbox.AttackResult attack_result)
    {
        _allowed_number_of_bounces--;
        if (_allowed_number_of_bounces <= 0)
        {
            _ForceProjectileToEnd();
            return;
        }

        // velocity_multiplier is the ratio of _velocity to GL.M_Vector2MakeSum1 of it on one axis,
        // x unless x is zero; it is reapplied after the reflection to carry over the size of the
        // velocity.
        var directionalized_velocity = GL.M_Vector2MakeSum1(_velocity);
        float velocity_multiplier = _velocity.x != 0f ? Mathf.Abs(_velocity.x/directionalized_velocity.x) : Mathf.Abs(_velocity.y/directionalized_velocity.y);
        var old_direction = _transform.position - _previous_position;
        // Casts from the previous position along the last step, up to 4 units, against only the
        // layer that was collided with; if the ray misses, the velocity is left unchanged even
        // though the bounce was spent.
        RaycastHit2D hit = Physics2D.Raycast(_previous_position, old_direction, 4f, attack_result.collided_layer_mask);
        
        if (hit)
        {
            _velocity = GL.M_Vector2MakeSum1(Vector3.Reflect(old_direction, hit.normal)) * velocity_multiplier;
            float proj_euler_angle = GL.M_Vector2ToAngle(_velocity);
            _transform.eulerAngles = new Vector3(0f, 0f, proj_euler_angle);
            _hitbox.attack_stats.knock_back_angle = proj_euler_angle; // Updates wherever the hitbox is going for the hurtbox results to use as 'STRAIGHT'
        }
    }

    /// <summary>
    /// Builds a fresh PROJ_END result with no damaged party and routes it through the type's
    /// handler, so forced ends play the same effects as natural ones.
    /// </summary>
    void _ForceProjectileToEnd()
    {
        var attack_result = new Hurtbox.AttackResult();
        attack_result.atk_status = Hitbox.ATK_STATUS.PROJ_END;
        InformAttackResult(attack_result);
    }

    /// <summary>
    /// A reflection with more than one bounce left mirrors the rock and then sets its knock angle
    /// to 70° when moving right or 110° otherwise, replacing the angle that _ReflectProjectile
    /// wrote. With one bounce left, a short 0.1 second hitbox borrowed on the collider still lands
    /// the hit before the rock breaks.
    /// </summary>
    void _HandleSlingRockRxn(Hurtbox.AttackResult attack_result)
    {
        // Slings are purely physical attacks, so they make the gale blink gasp
        GL.E_AlertNearbyAllies(910, _transform.position, new Vector2(7f,5f));
        bool project_ditched = false;
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END)
        {
            project_ditched = true;
        }
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED)
        {
            if (_allowed_number_of_bounces <= 1)
            {
                PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f, _hitbox.attack_stats, null, _hitbox.team_orientation);
                project_ditched = true;
            }
            else
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 1, Vector2.zero, DIRECTION.UP, "c2c2c2");
                PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
                _ReflectProjectile(attack_result);
                _hitbox.attack_stats.knock_back_angle = (_velocity.x > 0f) ? 70f : 110f;
            }
        }
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE)
        {}
        if (project_ditched)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "c2c2c2");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP);
            // A null damaged party means nothing was hit, so the impact sound plays only on misses
            // such as ground or timeout.
            if (attack_result.damaged_party == null)
            {
                PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.5f, 0.9f);
            }
            _CleanUp();
        }
    }

    /// <summary>
    /// Every result, whatever its status, ends the arrow or dart with the same debris, cloud and
    /// hit sound.
    /// </summary>
    void _HandleP1ArrowRxn(Hurtbox.AttackResult attack_result)
    {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "c2c2c2");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.NONE);
        PT2.sound_g.PlayUncommonSfx("p1_dart_hit", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        _CleanUp();
    }

    /// <summary>
    /// Casts 1.5 units along the velocity against ground and hurtboxes. If the first hit is a
    /// hurtbox flagged ipeas_only, that hurtbox is briefly deactivated so a second cast can see
    /// past it, then reactivated with the flag set back to true.
    /// </summary>
    RaycastHit2D _SpecialJavelinScan(Vector3 javelin_scan_start)
    {
        RaycastHit2D scan_result = Physics2D.Raycast(javelin_scan_start, _velocity, 1.5f, GL.mask_GROUND | GL.mask_HURTBOX);
        if (scan_result && scan_result.collider.gameObject.layer == GL.num_layer_HURTBOX)
        {
            Hurtbox temporary_hurtbox_ref = scan_result.collider.GetComponent<Hurtbox>();
            if (temporary_hurtbox_ref.ipeas_only)
            {
                temporary_hurtbox_ref.Activate(false, 0f, 0f);
                scan_result = Physics2D.Raycast(javelin_scan_start, _velocity, 1.5f, GL.mask_GROUND | GL.mask_HURTBOX);
                temporary_hurtbox_ref.Activate(true, 0f, 0f);
                temporary_hurtbox_ref.ipeas_only = true;
            }
        }
        return scan_result;
    }

    /// <summary>
    /// Every result plays the alert and the hit sound and then recycles the javelin. A reflected
    /// javelin that finds ground becomes a pickup; otherwise it lands a final 0.1 second friendly
    /// hit. A charged javelin explodes unless it stuck into ground.
    /// </summary>
    void _HandleJavelinRxn(Hurtbox.AttackResult attack_result)
    {
        // The scan point which determines where we get killed up against (surface it hits or boxcollider)
        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(7f,5f));
        PT2.sound_g.PlayCommonSfx(102, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        // The box center is used because the collider sits 0.75 forward of the transform, near the
        // tip.
        var hit_location = _hitbox._bc.bounds.center;
        bool was_javelin_charged = false;
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED)
        {
            // First Scan to check any collision forward (scan across the tip of the arrow)
            var javelin_scan = _SpecialJavelinScan(hit_location);
            // The retries shift the scan origin 0.0625 up and then 0.0625 down, so a surface just
            // above or below the center line is still found.
            if (!javelin_scan)
            {
                // Scan up and then down as our second and final tries to find a reactive surface area in front of the javelin
                javelin_scan = _SpecialJavelinScan(hit_location + new Vector3(0f, 0.0625f, 0f));
            }
            if (!javelin_scan)
            {
                javelin_scan = _SpecialJavelinScan(hit_location + new Vector3(0f, -0.0625f, 0f));
            }
            // When the javelin sticks, the charge flag goes to the pickup instead of setting
            // was_javelin_charged, so no explosion happens here.
            if (javelin_scan && javelin_scan.collider.gameObject.layer == GL.num_layer_GROUND)
            {
                // If we've found ground, we send this dude to MakeShift to be treated as a pickup yo
                GameObject javelin_tool = PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.P1_JAVELIN_TOOL);
                MakeShiftOWPLogic makeshift = javelin_tool.GetComponent<MakeShiftOWPLogic>();
                makeshift.DisableJavelinOWP(true);
                javelin_tool.transform.position = _transform.position;
                makeshift.SetJavelinOWP(_velocity, javelin_scan, (projectile_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED));
            }
            else
            {
                // Reflected because someone still had their guard up, and leftover forward momentum (forward relative to the stuck up javelin).
                PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f,
                                                  _hitbox.attack_stats,
                                                  null,
                                                  Hitbox.TEAM_ORIENTATION.FRIENDLY);
                if (projectile_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED)
                {
                    was_javelin_charged = true;
                }
            }
        }
        // If our javelin hits a passer by / our storage does end naturally
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END || attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE)
        {
            // A charged javelin explodes both when its life ends and when it passes through a
            // target.
            if (projectile_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED)
            {
                was_javelin_charged = true;
            }
        }

        if (was_javelin_charged)
        {
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_JAVELIN_EXPLOSION, hit_location);
        }
        else
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, hit_location, 0, Vector2.zero, DIRECTION.UP, GL.orange_color);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, hit_location, -1, Vector2.one, (_velocity.x > 0f) ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.white_color);
        }
        _CleanUp();
    }

    /// <summary>
    /// Plays debris and cloud on any result and adds the impact sound only when nothing was
    /// damaged.
    /// </summary>
    void _HandleP1DrakeRockRxn(Hurtbox.AttackResult attack_result)
    {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.zero, DIRECTION.UP, "c2c2c2");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP);
        if (attack_result.damaged_party == null)
        {
            PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.5f, 0.9f);
        }
        _CleanUp();
    }

    void _HandleP1ThrownAxe(Hurtbox.AttackResult attack_result, bool is_arc_thrown_axe)
    {
        // Is only an anomaly, in that if it reflects off a roar, it should keep going.
        bool project_continues = attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE;
        // A continue status keeps the axe flying unless it damaged an enemy-team party; every
        // other outcome breaks it.
        bool hit_porky = attack_result.damaged_party != null && attack_result.damaged_party.team_orientation == Hitbox.TEAM_ORIENTATION.ENEMY;
        if (project_continues && !hit_porky)
        {
            return;
        }

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, GL.orange_color);
        PT2.sound_g.PlayUncommonSfx("p1_axe_hit", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        // The thrown-off carcass gets a random x speed from -9 to 9 and a y speed from 7.5 to 15,
        // and faces the knock-back direction.
        var carcass_bounce = new Vector2(-9f + 18f * UnityEngine.Random.value, 7.5f + 7.5f * UnityEngine.Random.value);
        PT2.item_gen.CreateCarcass(is_arc_thrown_axe ? -10 : -8, _transform.position, carcass_bounce, true, (attack_result.knock_back.x > 0f));
        _CleanUp();
    }

    void _HandleP1Acid(Hurtbox.AttackResult attack_result)
    {
        PT2.sound_g.PlayUncommonSfx("p1_poison_creep", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, "00ff00");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260");

        // Exact equality with the ground mask means a puddle forms only when the collided layer
        // mask is exactly that mask.
        if (attack_result.collided_layer_mask == GL.mask_GROUND)
        {
            var puddle_of_goo = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.CREEP, _transform.position);
            puddle_of_goo.GetComponent<CreepLogic>().SetCreep(CreepLogic.CREEP_TYPE.P1_POISON_OOZE, _velocity);
        }

        _CleanUp();
    }

    void _HandleP1SlimeBossSpit(Hurtbox.AttackResult attack_result, bool is_poison_type)
    {
        // Spit creates liquid graphic
        if (is_poison_type)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 6, 0.3f * Vector2.one, DIRECTION.NONE, "49ff11");
        }
        else
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 6, 0.3f * Vector2.one, DIRECTION.NONE, "4fccff");
        }

        // If feasible, spit spawns a live slime, unless too many slimes are already spawned
        bool unfeasible_slime = true;
        // Spawning is blocked only when more than 10 slimes exist, so 10 still allows one more and
        // 11 does not; if the slime prefab isn't in memory, there is no limit.
        if (LevelBuildLogic.prefabs_in_memory.ContainsKey("EnemySlime"))
        {
            var amount_of_slimes = LevelBuildLogic.prefabs_in_memory["EnemySlime"].CountSpawned();
            unfeasible_slime = amount_of_slimes > 10;
        }
        else
        {
            unfeasible_slime = false;
        }

        var the_surface = GL.C_ScanXY_ForSurface(_transform.position, _velocity, GL.mask_GROUND_LIFTABLE, 5f);
        // A slime appears only when the spit is falling and the scanned surface offset is within 1
        // in y and beyond 0.75 in x; otherwise the spit pops.
        bool feasible_slime = (_velocity.y < 0f) && (Mathf.Abs(the_surface.y) < 1f) && (Mathf.Abs(the_surface.x) > 0.75f);

        if (!unfeasible_slime && feasible_slime)
        {
            var new_slime = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_SLIME, _transform.position);
            new_slime.GetComponent<SlimeLogic>().InitializeP1Slime(null, null, null, is_poison_type ? 1 : 0);
            PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.05f));
        }
        else
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 0, Vector2.one, DIRECTION.NONE);
            PT2.sound_g.PlayUncommonSfx("p1_slime_pop", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        }
        _CleanUp();
    }

    void _HandleP1LavaRock(Hurtbox.AttackResult attack_result)
    {
        //  Lava Rocks are large, and spawn a lava pool when they hit the ground.
        //      They also spawn a cloud of smoke! They must play camera shake!
        PT2.camera_control.ActionShake(0.125f, 0.0625f, 2);
        PT2.sound_g.PlayCommonSfx(27, _transform.position, 1f, 0.5f, 1.1f);
        PT2.sound_g.PlayUncommonSfx("p1_poison_creep", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 4, 0.9f * Vector2.one, DIRECTION.UP, "f68e56");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BLASTS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "ed1c24");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f,-0.5f,0f), 5, Vector2.zero, DIRECTION.UP, "d5b75e");

        // A lava puddle forms only when the collided layer mask equals the ground mask exactly;
        // other hits leave only the effects.
        if (attack_result.collided_layer_mask == GL.mask_GROUND)
        {
            var puddle_of_lava = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.CREEP, _transform.position);
            puddle_of_lava.GetComponent<CreepLogic>().SetCreep(CreepLogic.CREEP_TYPE.P1_LAVA_PUDDLE, _velocity);
        }
        _CleanUp();
    }

    void _HandleP1PerroPoo(Hurtbox.AttackResult attack_result)
    {
        // Ends on any result with a burst and small debris, passing false as the last particle
        // argument.
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 0, Vector2.zero, DIRECTION.RIGHT, null, false);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.UP, "714d29", false);
        _CleanUp();
    }

    void _HandleP1FellDugRock(Hurtbox.AttackResult attack_result, bool is_dug_rock)
    {
        // A dug rock that hits ground becomes a runtime object that keeps the sprite's current
        // spin angle; any other collision breaks it apart.
        if (is_dug_rock)
        {
            // Either creates an object to an OWP of the same rock, or just deletes itself when it collides with something
            if (attack_result.collided_layer_mask == GL.mask_GROUND)
            {
                GameObject dug_rock = PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_DUG_ROCK, _transform.position);
                dug_rock.GetComponent<MakeShiftOWPLogic>().SetDugRock(_sprite_transform.eulerAngles.z);
            }
            else
            {
                // Sound fx / particle fx for rock destruction
                PT2.sound_g.PlayCommonSfx(153, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, "c2c2c2");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP);
            }
        }
        else
        {
            // Sound and particle effects after striking the ground / colliding
            if (attack_result.collided_layer_mask == GL.mask_GROUND || attack_result.collided_layer_mask == GL.mask_HURTBOX)
            {
                PT2.camera_control.ActionShake(0.125f, 0.0625f, 2);
                PT2.sound_g.PlayUncommonSfx("p1_fall_rock", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f,-0.5f,0f), 5, Vector2.zero, DIRECTION.UP, "d5b75e");
            }
            else
            {
                PT2.sound_g.PlayCommonSfx(153, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
            }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 4, 0.9f * Vector2.one, DIRECTION.UP, "f68e56");
        }
        _CleanUp();
    }

    // This function handles rock and boulder, which are both large area of effects that affects all allies
    void _HandleP1BossToadRock(Hurtbox.AttackResult attack_result, bool is_rock)
    {
        PT2.camera_control.ActionShake(0.125f, 0.0625f, 2);
        PT2.sound_g.PlayUncommonSfx("p1_fall_rock", _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f));
        // The rock and the boulder share the shake and sound and differ only in particle counts,
        // the boulder spawning more.
        if (is_rock)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f,-0.5f,0f), 3, Vector2.zero, DIRECTION.UP, "d5b75e");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL, _transform.position, 2, GL.M_GetRandomVec2(20f), DIRECTION.NONE, "d5b75e");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
        }
        else
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f,-0.5f,0f), 5, Vector2.zero, DIRECTION.UP, "d5b75e");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL, _transform.position, 3, GL.M_GetRandomVec2(20f), DIRECTION.NONE, "d5b75e");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP);
        }
        _CleanUp();
    }

    /// <summary>
    /// Shared end for bullets and the plate laser: every result alerts nearby allies, plays sparks
    /// and smoke, and recycles.
    /// </summary>
    void _HandleP1KoboldBullet(Hurtbox.AttackResult attack_result)
    {
        GL.E_AlertNearbyAllies(910, _transform.position, new Vector2(7f,5f));
        PT2.sound_g.PlayCommonSfx(117, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, GL.white_color);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "ff0000");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
        _CleanUp();
    }

    void _HandleP1KoboldMissile(Hurtbox.AttackResult attack_result)
    {
        // The missile ends on any result by spawning a bomb explosion at its position.
        PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_KOBOLD_BOMB, _transform.position, false);
        _CleanUp();
    }

    /// <summary>
    /// Ends on any result with a smash sound and pulp, juice and seed particles.
    /// </summary>
    void _HandleP1DuriFruitBullet(Hurtbox.AttackResult attack_result)
    {
        PT2.sound_g.PlayUncommonSfx("p1_duri_smash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
        // Duri Pulp and Seed insides pop out the sides
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 0, Vector2.zero, DIRECTION.NONE);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 0.5f * Vector2.one, DIRECTION.NONE, "f9ad81");
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position + new Vector3(0.4f,-0.5f,0f), 5, Vector2.zero, DIRECTION.UP, "b9cd5e");
        _CleanUp();
    }

    /// <summary>
    /// Same end-or-reflect pattern as the sling rock, including the borrowed final hitbox at one
    /// bounce left, but without the knock angle override after reflecting.
    /// </summary>
    void _HandleBlueLaserRxn(Hurtbox.AttackResult attack_result)
    {
        GL.E_AlertNearbyAllies(910, _transform.position, new Vector2(7f,5f));
        bool project_ditched = false;
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END)
        {
            project_ditched = true;
        }
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED)
        {
            if (_allowed_number_of_bounces <= 1)
            {
                PT2.item_gen.BorrowHitboxUsingRef(_hitbox._bc, 0.1f, _hitbox.attack_stats, null, _hitbox.team_orientation);
                project_ditched = true;
            }
            else
            {
                // Randomly picks one of two common sounds with equal chance for each reflection.
                PT2.sound_g.PlayCommonSfx(UnityEngine.Random.value > 0.5f ? 107 : 108, _transform.position, 1f, 0.65f, GL.M_RandomPitch(1f, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.UP, "00ffff");
                _ReflectProjectile(attack_result);
            }
        }
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE)
        {}
        if (project_ditched)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _transform.position, 1, Vector2.zero, DIRECTION.UP, "00ffff");
            PT2.juicer.J_SparkLight(GL.C_HexToColor("00ffff"), _transform.position);
            PT2.sound_g.PlayCommonSfx(2, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.CLOUD, _transform.position, -1, 0.7f * Vector2.one, DIRECTION.UP, GL.black_color);
            _CleanUp();
        }
    }
    void _HandleRedLaserRxn(Hurtbox.AttackResult attack_result)
    {
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END)
        {
            PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.SMOKE_LASER, _transform.position);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.RIGHT);
            PT2.juicer.J_SparkLight(Color.red, _transform.position);
            PT2.sound_g.PlayCommonSfx(2, transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.02f));
            _CleanUp();
        }
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED)
        {
            // No bounce check here; _ReflectProjectile itself ends the beam once its budget
            // reaches 0.
            _ReflectProjectile(attack_result);
        }
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE)
        {}
    }
    /// <summary>
    /// With the one bounce SetProjectileType gives it, the first reflection ends the ball through a
    /// forced end that comes back into the PROJ_END branch.
    /// </summary>
    void _HandleVoltBallRxn(Hurtbox.AttackResult attack_result)
    {
        if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_END)
        {
            PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.SMOKE_LASER, _transform.position);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 0, Vector2.zero, DIRECTION.RIGHT);
            PT2.juicer.J_SparkLight(GL.C_HexToColor("ffff00"), _transform.position);
            PT2.sound_g.PlayCommonSfx(2, transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.02f));
            _CleanUp();
        }
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_REFLECTED)
        {
            _ReflectProjectile(attack_result);
        }
        else if (attack_result.atk_status == Hitbox.ATK_STATUS.PROJ_CONTINUE)
        {}
    }

    /// <summary>
    /// The light is returned before the object is recycled, so a pooled projectile doesn't keep a
    /// light attached.
    /// </summary>
    void _CleanUp()
    {
        _CleanLight();
        this.gameObject.Recycle();
    }

    /// <summary>
    /// Entering a water-layer trigger always ends the projectile with a splash sized by collider
    /// height: 2 or more gives splash 2, 1 or more gives 1, and less gives 0. For example, a circle
    /// of radius 0.35 at unit scale is 0.7 tall and gives splash 0.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        var trigger_hit_layer = other.gameObject.layer;
        if (trigger_hit_layer != GL.num_layer_WATER) return;

        var water_splash_color = WaterLogic.default_water_splash_color;
        var boxcollider_used = _bc.enabled ? _bc.bounds : _cc.bounds;
        // The splash color is passed by ref so that the surface search can replace the default
        // with that water's color.
        var water_surface = GL.E_FindWaterSurface(_transform.position, boxcollider_used.size.y, ref water_splash_color);
        PT2.sound_g.PlayCommonSfx(141, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, water_splash_color);
        int splash_graphic_num = boxcollider_used.size.y >= 2f ? 2 : boxcollider_used.size.y >= 1f ? 1 : 0;
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, water_surface, splash_graphic_num, Vector2.zero, DIRECTION.UP, water_splash_color);
        _CleanUp();
    }

    /// <summary>
    /// Ignored unless this is a charged javelin, which explodes one unit ahead on the side it faces
    /// and is then recycled.
    /// </summary>
    public void SendOuterMessage(PROJ_OUTER_MSG projectile_outer_msg)
    {
        if ((projectile_outer_msg == PROJ_OUTER_MSG.P1_JAV_EXPLODE) &&
             projectile_type == PROJECTILE_TYPE.P1_JAVELIN_CHARGED)
        {
            // The OWP is sent because a pickup was standing on it and acts a base for it being an active project
            // OWP may also tell the javelin to end before physics are even involved into its scans (but then any results happening during the scan could give an odd explosion)
            // Only P1 jav is currently set up for this type of mason mod
            PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_JAVELIN_EXPLOSION,
                                         new Vector3(_transform.position.x + (_transform.localScale.x > 0f ? 1f : -1f), _transform.position.y, 0f));

            _CleanUp();
        }
    }

    /// <summary>
    /// Overrides the team chosen by SetProjectileType; call after it, since that call sets the team
    /// again.
    /// </summary>
    public ProjectileLogic OuterMod_TeamOrientation(Hitbox.TEAM_ORIENTATION new_team_orientation)
    {
        _hitbox.team_orientation = new_team_orientation;
        return this;
    }

    /// <summary>
    /// Writes into the current attack stats, so it must follow SetProjectileType, which replaces
    /// them.
    /// </summary>
    public ProjectileLogic OuterMod_ImmuneTag(string new_immune_tag)
    {
        _hitbox.attack_stats.atk_immune_tag = new_immune_tag;
        return this;
    }

    /// <summary>
    /// Writes one of the two attack effect slots, the first by default, in the current attack
    /// stats, so it also must follow SetProjectileType.
    /// </summary>
    public ProjectileLogic OuterMod_AttackEffect(Hitbox.ATK_EFFECT new_atk_effect, bool mod_slot_1 = true)
    {
        if (mod_slot_1)
        {
            _hitbox.attack_stats.atk_effect1 = new_atk_effect;
        }
        else
        {
            _hitbox.attack_stats.atk_effect2 = new_atk_effect;
        }
        return this;
    }

    /// <summary>
    /// SetMovement zeroes the sprite angle, so this only holds when called after it.
    /// </summary>
    public ProjectileLogic OuterMod_SpriteAngle(float angle)
    {
        _sprite.transform.eulerAngles = new Vector3(0f, 0f, angle);
        return this;
    }
}
