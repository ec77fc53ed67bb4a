/*
 * Drives several kinds of ground enemy from one component: blue and red bandits, a larger ARCISH
 * bandit, three zombot variants and a kobold, picked by whichever Initialize_ method is called
 * after Awake has cached the components. Each kind is a state machine in which a _X_GoToState
 * method resets the shared timers, sets the animation and collision shapes, and stores one of the
 * _STATE_ methods in StateFn. FixedUpdate calls that method every physics tick, then applies
 * gravity and momentum and moves through Mover2. States share _velocity, _wait_time and
 * _misc_counter, so what _misc_counter means lasts only until the next transition. Numbered events
 * reach InformEvent to fire hitboxes and projectiles, AI zone triggers steer pacing and jumps, and
 * hits arrive through ReceiveAttackResult, which hands off to per-kind damage, stagger and death
 * handling.
 */
using UnityEngine;
using System;

public class P1WarriorLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IGaleJumpable, IMessageInterface {
  /// <summary>
  /// Selects which behaviour family every shared method follows; only the Initialize_ methods
  /// assign it.
  /// </summary>
  private WARRIOR_TYPE _type;

   // --- Colliders
  private BoxCollider2D         _platbox;
  private Hitbox                _hitbox;
  private Hurtbox               _hurtbox;

   // --- Logic components
	private Action StateFn;
	private Mover2 _mover2;
 
   // --- Renderers
  private Animator              _anim;
  private SpriteRenderer        _sprite;
  private Transform             _transform;

  /// <summary>
  /// Walk loop used by zombots only; it is requested in Initialize_Zombot, so the zombot states
  /// that call Play rely on that initializer having run.
  /// </summary>
  private LoopingAudioLogic _my_looping_audio;

  /// <summary>
  /// Self-driven velocity in units per second. States write x directly, while y gains gravity every
  /// tick in FixedUpdate and is zeroed on hitting a ceiling or floor.
  /// </summary>
  private Vector3               _velocity;
  /// <summary>
  /// Extra horizontal speed from knockback, added on top of _velocity.x and decayed in FixedUpdate,
  /// so a state that overwrites _velocity.x does not cancel a knockback.
  /// </summary>
  private float                 _momentum_x;

   // --- AI Stuff
  private AIZone.AI_COMMAND     _last_ai_command;
  /// <summary>
  /// For zombots, the number of attack endings still allowed to chain into another attack; for the
  /// kobold, the index of the current warp point in _instruction.
  /// </summary>
  private int                   _aggro_count;
  /// <summary>
  /// Set once a bandit enters any state other than SLEEPING, IDLE or PACE_FORWARD, and only the
  /// initializers clear it for bandits; for red zombots it marks an active attack chain counted by
  /// _aggro_count.
  /// </summary>
  private bool                  _aggroed;

   // --- Stagger
  private int                   stagger_resistance;

   // --- Life management
  private int                   hp;
  private int                   max_hp;

   // --- Misc 
  private float                 _wait_time;
  /// <summary>
  /// Per-state scratch counter that every transition zeroes: usually a tick count used with modulo
  /// for periodic checks, but also the throw-style flag written by event 2 and the revival
  /// countdown of a red zombot.
  /// </summary>
  private int                   _misc_counter;
  /// <summary>
  /// Keep-away flag, true once the bandit has made its single close-range dodge decision during the
  /// current AGGRO_KEEPAWAY entry.
  /// </summary>
  private bool                  _misc_bool;
  /// <summary>
  /// Null or sleep for bandits and zombots; for the kobold, a comma-separated list of positions
  /// that PT2.GIS_ParseVec turns into warp points.
  /// </summary>
  private string                _instruction;
  /// <summary>
  /// _object_code and _defeated_GIS are read only on defeat, when they are passed to
  /// PT2.save_file.OC_WriteAndDoGisCmd.
  /// </summary>
  private string                _object_code;
  private string                _defeated_GIS;

  /// <summary>
  /// Downward acceleration in units per second squared. With the terminal speed of -15, a warrior
  /// falling from rest hits the cap after 15 / 38, about 0.39 s.
  /// </summary>
  private float                 _gravity;
  private float                 _terminal_vy;


  private enum WARRIOR_TYPE {
    BLUE_BANDIT,
    RED_BANDIT,
    ARCISH,
    ZOMBOT_WHITE,
    ZOMBOT_RED,
    ZOMBOT_BROKEN,
    ARCHER,
    SOLDIER,
    KOBOLD
  }

  /// <summary>
  /// SLEEPING, IDLE and PACE_FORWARD are the passive states; entering any other one aggroes the
  /// bandit and schedules an ally alert.
  /// </summary>
  private enum BANDIT_STATE {
    HURTING,
    SLEEPING,
    IDLE,
    PACE_FORWARD,
    ALERTED,
    AGGRO_IDLE,
    READ_ATK_1,
    READ_ATK_2,
    CHARGE_ATK_1,
    CHARGE_ATK_2,
    CHARGE_ATK_3,
    THROW_ATTACK,
    AGGRO_KEEPAWAY
  }

  /// <summary>
  /// JUMP_ATK1 to JUMP_ATK3 form a wind-up, a spinning leap and a landing recovery.
  /// </summary>
  private enum ZOMBOT_STATE {
    SLEEPING,
    RISING,
    IDLE,
    PACE_FORWARD,
    HEAD_TURN,
    HEAD_TURN_ATK,
    WALKUP_ATK1,
    SLASHING,
    SPIT_ATK,
    RUNUP_ATK1,
    JUMP_ATK1,
    JUMP_ATK2,
    JUMP_ATK3
  }

  /// <summary>
  /// IDLE watches the player, SHOOTING waits out the shot, HURT recovers from knockback and WARPING
  /// teleports to the next point in _instruction.
  /// </summary>
  private enum KOBOLD_STATE {
    IDLE,
    SHOOTING,
    HURT,
    WARPING
  }

  /// <summary>
  /// Only caches components. No state logic runs until an Initialize_ method sets _type and a first
  /// state, although FixedUpdate still applies gravity in the meantime.
  /// </summary>
  void Awake() {
    _velocity = Vector3.zero;

    _transform = this.transform;
    _platbox   = this.GetComponent<BoxCollider2D>();

    _anim      = this.GetComponentInChildren<Animator>();
    // The sprite renderer must sit on the same child as the Animator; colours, shakes and spin
    // tweens are applied to it.
    _sprite    = _anim.GetComponent<SpriteRenderer>(); 

    _mover2    = this.GetComponent<Mover2>();
    
    // Makes this component the event script's client, so the sprite's events can be forwarded
    // here.
    this.GetComponentInChildren<SpriteEventScript>().client = this;

    _hurtbox = this.GetComponentInChildren<Hurtbox>();
    _hitbox = this.GetComponentInChildren<Hitbox>();
  }

  /// <summary>
  /// Sets up a kobold with 40 hp and defense 1. instruction must be a comma-separated list of warp
  /// positions, because _STATE_KoboldWarping splits and parses it. The ghost tag and collision rule
  /// match those of the bandits.
  /// </summary>
  public void Initialize_Kobold(string object_code, string defeated_GIS, string instruction) {
    _type                  = WARRIOR_TYPE.KOBOLD;
    this.gameObject.tag    = GL.tag_enemy_ghost;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
    _object_code           = object_code;
    _defeated_GIS          = defeated_GIS;

    _instruction           = instruction; 

    this.stagger_resistance    = 0;
    this.hp = this.max_hp = 40;
    _hurtbox.defense           = 1;
    _last_ai_command           = AIZone.AI_COMMAND.IGNORE;
    _aggroed                   = false;
    _wait_time                 = -1.0f + 0.25f * UnityEngine.Random.value;

    _gravity = -38.0f; 
    _terminal_vy = -15.0f;
    _momentum_x  = 0.0f;

    // The kobold body is 0.75 wide and 2 tall, centred; its hurtbox is slightly wider at 1 by 2.
    _platbox.size = new Vector2(0.75f, 2.0f);
    _platbox.offset = Vector2.zero;



    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
    _hurtbox.SetColliderSize(new Vector2(1.0f, 2.0f), Vector2.zero);
    _hurtbox.poise   = 1.0f;


    _transform.localScale = Vector3.one;
    this._Kobold_GoToState(KOBOLD_STATE.IDLE); 
  }

  /// <summary>
  /// zombot_type 0 is white, 1 is red and any other value is broken. extra_directions may only be
  /// null (start idle) or sleep (start lying down); any other value throws before the walk audio is
  /// set up.
  /// </summary>
  public void Initialize_Zombot(int zombot_type, string object_code, string defeated_GIS, string extra_directions, bool face_right) {
    if ( zombot_type == 0 ) _type = WARRIOR_TYPE.ZOMBOT_WHITE;
    else if ( zombot_type == 1 ) _type = WARRIOR_TYPE.ZOMBOT_RED;
    else _type = WARRIOR_TYPE.ZOMBOT_BROKEN;

    // The wall tag makes zombots solid to other walkers. They start with the rule that ignores
    // liftables, and _Zombot_GoToState switches to the full enemy rule once a zombot leaves
    // RISING.
    this.gameObject.tag    = GL.tag_enemy_wall;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE);
    _object_code           = object_code;
    _defeated_GIS          = defeated_GIS;
    _instruction           = extra_directions;
    _aggro_count           = 0;

    _aggroed               = false;

    this.max_hp = this.hp = 25;
    _last_ai_command = AIZone.AI_COMMAND.IGNORE;
    _wait_time       = -1.0f + 0.25f * UnityEngine.Random.value;

    _gravity = -38.0f; 
    _terminal_vy = -15.0f;
    _momentum_x  = 0.0f;

    // Tougher than bandits: defense 4 against their 1, and a metallic hurtbox. Hp is only 25, but
    // the red kind revives instead of dying.
    _hurtbox.defense = 4;
    _hurtbox.poise   = 2.5f;
    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;

    if ( _type == WARRIOR_TYPE.ZOMBOT_BROKEN ) _sprite.color = GL.C_HexToColor("ca8847"); // <-- Brownish mustard
    else if ( _type == WARRIOR_TYPE.ZOMBOT_WHITE ) _sprite.color = Color.white;
                                            else   _sprite.color = GL.C_HexToColor("ff384a"); // <-- Reddish

    _hitbox.SetColliderSize(true, 1.5f, 1.5f, new Vector2(1.1f, 0f));

    // Only facing is set here. Body and hurtbox sizes are set inside _Zombot_GoToState, so the
    // state chosen below also sizes the zombot for standing or lying.
    _transform.localScale = face_right ? Vector3.one : GL.flipped_x;

    // --- Choose the state from the given instruction
    if ( extra_directions == null ) {
      _Zombot_GoToState(ZOMBOT_STATE.IDLE);     
    } else if ( extra_directions == "sleep" ) {
      _Zombot_GoToState(ZOMBOT_STATE.SLEEPING); 
    } else throw new Exception("Unrecognized 'extra' instruction requested of Zombot!"); 

    // Each zombot owns one looping walk sound that follows its transform; it only sounds when the
    // pacing, walk-up and run-up states call Play.
    _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj(); 
    _my_looping_audio.Follow(_transform);
    if ( _type == WARRIOR_TYPE.ZOMBOT_RED ) _my_looping_audio.SetUp(false, 0, "p1_zombot_walk", false, 1.0f, 0.55f, 1.1f, 30f, true);
                                      else _my_looping_audio.SetUp(false, 0, "p1_zombot_walk", false, 1.0f, 0.75f, 1.0f, 30f, true);
  }


  /// <summary>
  /// warrior_type 0 is blue, 1 is red and any other value is ARCISH, which gets 80 hp, defense 3,
  /// stagger resistance 20 and a 1.2 scale. A null extra_directions starts the bandit standing
  /// idle; sleep gives blue and red the lying pose and ARCISH the thawing sequence; anything else
  /// throws.
  /// </summary>
  public void Initialize_Bandit(int warrior_type, string object_code, string defeated_GIS, bool face_right, string extra_directions) {
    if ( warrior_type == 0 ) _type = WARRIOR_TYPE.BLUE_BANDIT;
    else if ( warrior_type == 1 ) _type = WARRIOR_TYPE.RED_BANDIT;
    else _type = WARRIOR_TYPE.ARCISH;

    this.gameObject.tag    = GL.tag_enemy_ghost;
    _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
    _object_code           = object_code;
    _defeated_GIS          = defeated_GIS;

    _instruction           = extra_directions; 

    if ( _type == WARRIOR_TYPE.ARCISH ) {
      this.stagger_resistance    = 20;
      this.hp = this.max_hp = 80;
      _hurtbox.defense           = 3;
    } else {
      this.stagger_resistance    = 0;
      this.hp = this.max_hp = 40;
      _hurtbox.defense           = 1;
    }

    _last_ai_command           = AIZone.AI_COMMAND.IGNORE;
    _aggroed                   = false;
    _wait_time                 = -1.0f + 0.25f * UnityEngine.Random.value;

    _gravity = -38.0f; 
    _terminal_vy = -15.0f;
    _momentum_x  = 0.0f;

    _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
    _hurtbox.poise   = 2.5f;
    _platbox.size = new Vector2(0.875f, 1.875f);
    _platbox.offset = Vector2.zero;

    // The sign of scale x encodes facing. For ARCISH, every reset to a unit scale has to be
    // followed by the 1.2 multiply, and the same pattern is repeated wherever a bandit turns.
    _transform.localScale = face_right ? Vector3.one : GL.flipped_x;
    if ( _type == WARRIOR_TYPE.ARCISH ) {
      _transform.localScale *= 1.2f; 
    }


    if ( extra_directions == null ) {
      _hurtbox.SetColliderSize(new Vector2(1.0f, 1.875f), new Vector2(0.06f,0f));
      _Bandit_GoToState(BANDIT_STATE.IDLE);
    } else if ( extra_directions == "sleep" ) {
      // Sleeping blue and red bandits lie down, so their hurtbox is wide and low;
      // _Bandit_GoToState restores the upright box when they leave SLEEPING. ARCISH stays upright
      // while thawing.
      if ( _type == WARRIOR_TYPE.ARCISH ) _hurtbox.SetColliderSize(new Vector2(1.0f, 1.875f), new Vector2(0.06f,0f));
      else _hurtbox.SetColliderSize(new Vector2(1.875f, 1.0f), new Vector2(0.06f,-0.5f));
      _Bandit_GoToState(BANDIT_STATE.SLEEPING); 
    } else throw new Exception("Unrecognized 'instruction' paramter was passed to P1Warrior 'blue_bandit' definition"); 

  }


  public void InformStringEvent(string message) {}
  /// <summary>
  /// Handles numbered events. 1 swings the bandit axe hitbox, 2 picks the throw style, 3 throws, 10
  /// shakes the sprite, 11 fires the zombot slash with dust, 12 plays the head-turn sound, 13 spits
  /// acid, 20 fires kobold shots, and 911 is the ally alert broadcast by _SendOutAlerts. Other ids
  /// do nothing.
  /// </summary>
  public void InformEvent(int event_id) {
    if ( event_id == 1 ) {
      if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) { 
        PT2.sound_g.PlayUncommonSfx("p1_bandit_axe_swing", _transform.position, 1.0f, 0.5f, 1.1f);
      } else if ( _type == WARRIOR_TYPE.ARCISH ) {
        PT2.sound_g.PlayUncommonSfx("p1_bandit_axe_swing", _transform.position, 1.0f, 0.5f, 0.9f);
      }
      // Knockback is launched up and away on the facing side: 45 degrees when facing right and 135
      // when facing left. The hitbox's attack stats were set when the attack state was entered.
      _hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0 ? 45 : 135;
      _hitbox.Activate();
    } else if ( event_id == 2 ) {
      // The sign of _misc_counter carries the choice to event 3. In 60% of cases it becomes
      // positive, with a warning shake, which selects the arcing throw; otherwise it becomes
      // negative, which selects the flat throw. The magnitude of 2000 keeps the sign intact while
      // _STATE_BanditThrowAtk increments the counter every tick.
      if ( UnityEngine.Random.value < 0.6f ) {
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
        _misc_counter = 2000;
      } else {
        _misc_counter = -2000;
      }
    } else if ( event_id == 3 ) {
        _ThrowAxe(); 
    } else if ( event_id == 10 ) {
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
    } else if ( event_id == 11 ) {
      PT2.sound_g.PlayUncommonSfx("p1_zombot_scream", _transform.position, 1.0f, 0.5f, 1.1f);
      _hitbox.attack_stats.knock_back_angle = _transform.localScale.x > 0 ? 45 : 135;
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.5f, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.5f, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");
      // A third dust cloud goes 1.5 units out on the facing side, where the slash lands.
      if ( _transform.localScale.x < 0 ) PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 1.5f, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
                                    else PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 1.5f, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");
      _hitbox.Activate();
    } else if ( event_id == 12 ) {
      PT2.sound_g.PlayUncommonSfx("p1_zombot_headturn", _transform.position, 1.0f, 0.5f, 1.1f);
    } else if ( event_id == 13 ) {
      _SpitAcids();
    } else if ( event_id == 20 ) {
      _ShootLasers();
    }

    // --- Events tailored for the Bandit 
    else if ( event_id == 911 ) { // <---- This is an alert message; means an ally is near
      // Only blue and red bandits answer, and only while still unaggroed. The ALERTED transition
      // then aggroes them and schedules their own alert, so the warning spreads from bandit to
      // bandit.
      if ( _type == WARRIOR_TYPE.BLUE_BANDIT || _type == WARRIOR_TYPE.RED_BANDIT ) {
        if ( _aggroed ) return;
        _Bandit_GoToState(BANDIT_STATE.ALERTED);
      }
    }
  }

  /// <summary>
  /// Fires a fan of three bullets from half a unit in front. Each moves at 13 units per second
  /// horizontally in the facing direction, with vertical speeds of 0, 5 and -5.
  /// </summary>
  private void _ShootLasers() {
    PT2.sound_g.PlayUncommonSfx("p1_kobold_shoot", _transform.position, 1.0f, 0.4f, 0.67f);
    var speed = 13.0f;
    var spawnpos = new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? 0.5f : -0.5f), _transform.position.y, 0);
    ProjectileLogic tmp = PT2.item_gen.SummonProjectile(spawnpos);
    tmp.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_BULLET);

    Vector3 V_velocity = new Vector3(_transform.localScale.x > 0 ? speed : -speed, 0.0f, 0.0f);
    float angle = _transform.localScale.x > 0 ? 45.0f : 135.0f;
    tmp.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, V_velocity, angle, 0f, 0f, true);

    var tmp1 = PT2.item_gen.SummonProjectile(spawnpos);
    tmp1.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_BULLET);
    V_velocity = new Vector3(_transform.localScale.x > 0 ? speed : -speed, 5.0f, 0.0f);
    tmp1.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, V_velocity, angle, 0f, 0f, true);

    var tmp2 = PT2.item_gen.SummonProjectile(spawnpos);
    tmp2.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_BULLET);
    V_velocity = new Vector3(_transform.localScale.x > 0 ? speed : -speed, -5.0f, 0.0f);
    tmp2.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, V_velocity, angle, 0f, 0f, true);
  }

  /// <summary>
  /// Launches three gravity-affected globs in the facing direction. For i = 0, 1 and 2 the
  /// velocities are (6, 5), (12, 6) and (18, 7), mirrored in x when facing left, so the globs land
  /// at staggered distances.
  /// </summary>
  private void _SpitAcids() {
    PT2.sound_g.PlayUncommonSfx("p1_zombot_spit", _transform.position, 1.0f, 0.4f, 1f);
    bool dir_right = _transform.localScale.x > 0;

    for ( int i = 0; i < 3; i++ ) {
      ProjectileLogic tmp = PT2.item_gen.SummonProjectile(_transform.position);
      tmp.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ACID_SPIT);
      
      Vector2 velocity = new Vector2(dir_right ? 6f * (i + 1) : -6f * (i + 1), 5f + i);
      tmp.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, velocity, velocity.x > 0 ? 70f : 110f, 0, -20f, true);
    }
  }

  /// <summary>
  /// Spawns the projectile for this bandit kind, then reads the sign of _misc_counter set by event
  /// 2. A positive value throws an arc aimed at the player's current position through
  /// GL.M_CalculateProjectileArcVelocity; any other value throws flat at 8 units per second.
  /// </summary>
  private void _ThrowAxe() {
    var tmp = PT2.item_gen.SummonProjectile(_transform.position);

    if ( _type == WARRIOR_TYPE.ARCISH ) {
      tmp.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_ARC_AXE);
      PT2.sound_g.PlayUncommonSfx("p1_arc_throw", _transform.position, 1.0f, 0.4f, 1f);
    } else {
      tmp.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BANDIT_AXE);
      PT2.sound_g.PlayUncommonSfx("p1_bandit_throw", _transform.position, 1.0f, 0.4f, 1f);
    }

    Vector2 V_velocity;
    if ( _misc_counter > 0 ) {
            PT2.sound_g.PlayUncommonSfx("p1_axe_throw", _transform.position, 1.0f, 0.4f, 1.1f);
        var vel_y = -15.0f;
        V_velocity = GL.M_CalculateProjectileArcVelocity(_transform.position, PT2.gale_script.GetTransform().position, 8.0f, vel_y);
        tmp.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, V_velocity, V_velocity.x > 0 ? 70f : 110f, 0f, vel_y, V_velocity.x > 0);
        return;
    } else {
            PT2.sound_g.PlayUncommonSfx("p1_axe_throw", _transform.position, 1.0f, 0.4f, 0.9f);
        // The flat throw ignores facing and height and takes its sign only from which side of the
        // bandit the player stands on.
        V_velocity = new Vector2(PT2.gale_script.GetTransform().position.x > _transform.position.x ? 8.0f : -8.0f, 0.0f);
        tmp.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, V_velocity, V_velocity.x > 0 ? 70f : 110f, 0f, 0f, V_velocity.x > 0);
    }
  }

  /// <summary>
  /// Broadcasts id 911 to allies within a 20 by 20 area. ARCISH neither sends nor answers this
  /// alert.
  /// </summary>
  private void _SendOutAlerts() {
    if ( _type == WARRIOR_TYPE.BLUE_BANDIT || _type == WARRIOR_TYPE.RED_BANDIT ) {
      GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20,20));
    }
  }

  /// <summary>
  /// Looks for the player in a box view_distance long and 3 tall on the facing side, or behind when
  /// reverse_direction is set. When line of sight is required, a linecast from one unit above the
  /// warrior to the found collider must not touch ground or liftables; a blocked view counts as not
  /// seeing.
  /// </summary>
  private bool _SpotPlayer(float view_distance = 10.0f, bool reverse_direction = false, bool require_line_of_sight = true) {
    bool dir_right = _transform.localScale.x > 0;
    if ( reverse_direction ) dir_right = !dir_right;
    Collider2D col = GL.E_SightBox(_transform.position, new Vector2(view_distance, 3.0f), dir_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER);
    if ( col != null ) {
      if ( !require_line_of_sight ) return true;
      var hit = Physics2D.Linecast(_transform.position + Vector3.up, col.transform.position, GL.mask_GROUND_LIFTABLE);
      if ( hit ) return false;

      return true;
    } else return false;
  }

  /// <summary>
  /// Picks the next attack by kind. ARCISH recurses into the blue pattern 60% of the time and the
  /// red pattern otherwise. Blue splits evenly between the read attack and the charge. Red throws
  /// when the player is more than 10 units away horizontally and backs off otherwise; for example,
  /// a gap of 12 gives THROW_ATTACK and a gap of 6 gives AGGRO_KEEPAWAY.
  /// </summary>
  private void _ArcBandit_ChooseAttackState(WARRIOR_TYPE warrior_type) {
    if ( warrior_type == WARRIOR_TYPE.ARCISH ) {
      if ( UnityEngine.Random.value < 0.6f ) _ArcBandit_ChooseAttackState(WARRIOR_TYPE.BLUE_BANDIT);
                                       else  _ArcBandit_ChooseAttackState(WARRIOR_TYPE.RED_BANDIT);
      return;
    }

    if ( warrior_type == WARRIOR_TYPE.BLUE_BANDIT ) {
      if ( UnityEngine.Random.value > 0.5f ) {
        _Bandit_GoToState(BANDIT_STATE.READ_ATK_1);
      } else {
        _Bandit_GoToState(BANDIT_STATE.CHARGE_ATK_1); 
      }
      return;
    }

    if ( warrior_type == WARRIOR_TYPE.RED_BANDIT ) {
      if ( Mathf.Abs(PT2.gale_script.GetTransform().position.x - _transform.position.x) > 10 ) {
        _Bandit_GoToState(BANDIT_STATE.THROW_ATTACK);
      } else {
        _Bandit_GoToState(BANDIT_STATE.AGGRO_KEEPAWAY);
      }
      return;
    }
  }

  /// <summary>
  /// Every transition first zeroes _wait_time (seconds in the current state, advanced in
  /// FixedUpdate) and the scratch counter, and resets the animation speed. Any value a caller wants
  /// to keep, such as a negative timer that lengthens a state, must be written after this call.
  /// </summary>
  private void _Bandit_GoToState(BANDIT_STATE new_state) {
       // ==================================
       // ----- Pre-State Initializers -----
       // ==================================
    _wait_time = 0;
    _misc_counter = 0;
    _anim.speed   = 1.0f; 

    // This runs before StateFn is replaced below, because it has to read the state being left.
    if ( new_state != BANDIT_STATE.SLEEPING && StateFn == _STATE_BanditSleeping ) { // <--- Transition out of sleep state
      _hurtbox.SetColliderSize(new Vector2(1.0f, 1.875f), new Vector2(0.06f,0f));
    }


    // Entering any active state aggroes the bandit, and the alert follows one second later through
    // LeanTween. Only the initializers reset _aggroed, so each bandit alerts at most once per
    // initialization.
    if ( !_aggroed && ( new_state != BANDIT_STATE.SLEEPING && new_state != BANDIT_STATE.IDLE && new_state != BANDIT_STATE.PACE_FORWARD ) ) {
      _aggroed = true;
      LeanTween.delayedCall(1.0f, _SendOutAlerts);
    }

    // Computed before the switch; among these states only CHARGE_ATK_1 uses it, to turn toward the
    // player.
    bool player_on_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;

       // =================================
       // ----- Apply new state logic -----
       // =================================
    switch(new_state) {
      // Sets no velocity of its own: _Bandit_AttackResult writes the knockback velocity before
      // this call and the negative timer after it.
      case BANDIT_STATE.HURTING:
        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 6); 
        } else if ( _type == WARRIOR_TYPE.RED_BANDIT ) {
          _anim.SetInteger(GL.anim, 14); 
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 27); 
        }
        StateFn = _STATE_BanditHurt;
      break;

      case BANDIT_STATE.SLEEPING:
        _velocity.x = 0;
        if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 26); 
          StateFn = _STATE_ArcDethawing;
        } else {
          if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
            _anim.SetInteger(GL.anim, 5); 
          } else {
            _anim.SetInteger(GL.anim, 13); 
          }
          StateFn = _STATE_BanditSleeping;
        }
      break;

      case BANDIT_STATE.IDLE:
        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 0); 
        } else if ( _type == WARRIOR_TYPE.RED_BANDIT ) {
          _anim.SetInteger(GL.anim, 10); 
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 20); 
        }
        _velocity.x = 0;
        StateFn = _STATE_BanditIdle;
      break;

      case BANDIT_STATE.PACE_FORWARD:
        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 1); 
        } else if ( _type == WARRIOR_TYPE.RED_BANDIT ) {
          _anim.SetInteger(GL.anim, 11); 
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 21); 
        }
        bool dir_right = _transform.localScale.x > 0;
        // A one-unit box ahead that touches ground or liftables counts as a wall, so the bandit
        // turns round and paces the other way at 3 units per second.
        if ( GL.E_SightBox(_transform.position, Vector2.one, dir_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_GROUND_LIFTABLE) ) {
          _transform.localScale = dir_right ? GL.flipped_x : Vector3.one;
          if ( _type == WARRIOR_TYPE.ARCISH ) _transform.localScale *= 1.2f;
          _velocity.x = dir_right ? -3 : 3;
        } else {
          _velocity.x = dir_right ? 3 : -3;
        }
        // A random start from 0 to 9 spreads the every-tenth-tick sight checks of different
        // bandits over different ticks.
        _misc_counter = UnityEngine.Random.Range(0,10);
        StateFn = _STATE_BanditPace;

        // Switching the body box off and on makes the physics engine treat current overlaps as
        // new, so an AI zone the bandit already stands in can fire OnTriggerEnter2D again for this
        // moving state. The same toggle follows the other moving states.
        _platbox.enabled = false;
        _platbox.enabled = true;
      break;

      case BANDIT_STATE.ALERTED:
        PT2.item_gen.DisplaySymbol(_transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED);

        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 0); 
        } else if ( _type == WARRIOR_TYPE.RED_BANDIT ) {
          _anim.SetInteger(GL.anim, 10); 
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 20); 
        }

        _velocity.x = 0;
        // A small upward hop of 5 goes with the exclamation mark; the aggro idle logic then waits
        // half a second before attacking.
        _velocity.y = 5.0f;

        PT2.sound_g.PlayUncommonSfx("p1_alert", _transform.position, 1.0f, 0.5f, 1.0f);
        StateFn = _STATE_BanditAggroIdle;
      break;

      case BANDIT_STATE.AGGRO_IDLE:
        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 0); 
        } else if ( _type == WARRIOR_TYPE.RED_BANDIT ) {
          _anim.SetInteger(GL.anim, 10); 
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 20); 
        }
        _velocity.x = 0;
        StateFn = _STATE_BanditAggroIdle;
      break;

      case BANDIT_STATE.READ_ATK_1:
        // Starting at 9 makes the first tick of _STATE_BanditReadAtk1 land on a multiple of 10, so
        // the bandit aims at the player at once.
        _misc_counter = 9;
        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 1); 
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 21); 
        }

        StateFn = _STATE_BanditReadAtk1;
        _platbox.enabled = false;
        _platbox.enabled = true;
      break;

      case BANDIT_STATE.READ_ATK_2:
        _velocity.x = 0;
        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 2); 
          // Attack stats are looked up in DB.AT_map by key. Red bandits never reach this state
          // through _ArcBandit_ChooseAttackState, so only blue and ARCISH are handled.
          _hitbox.attack_stats = DB.AT_map["p1_blue_bandit_swing"];
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 22); 
          _hitbox.attack_stats = DB.AT_map["p1_arc_swing"];
        }
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
        _hitbox.SetColliderSize(true, 1.8f, 1.7f, new Vector2(0.98f, 0f));
        StateFn = _STATE_BanditReadAtk2;
      break;

      case BANDIT_STATE.CHARGE_ATK_1:
        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 3); 
          PT2.sound_g.PlayUncommonSfx("p1_bandit_charge", _transform.position, 1.0f, 0.5f, 1f);
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 24); 
          PT2.sound_g.PlayUncommonSfx("p1_bandit_charge", _transform.position, 1.0f, 0.5f, 0.9f);
        }
        // The wind-up turns to face the player once; CHARGE_ATK_2 then takes its direction from
        // this facing.
        _transform.localScale = player_on_right ? Vector3.one : GL.flipped_x;
        if ( _type == WARRIOR_TYPE.ARCISH ) {
          _transform.localScale *= 1.2f;
        }
        _velocity.x = 0;
        StateFn = _STATE_BanditChargeAtk1;
      break;

      case BANDIT_STATE.CHARGE_ATK_2:
        // The animation value set by CHARGE_ATK_1 is left in place while the bandit rushes at 10
        // units per second. _STATE_BanditChargeAtk2 re-enters this case after turning, which also
        // restarts the one-second charge limit.
        _velocity.x = _transform.localScale.x > 0 ? 10 : -10;
        StateFn = _STATE_BanditChargeAtk2;
        _platbox.enabled = false;
        _platbox.enabled = true;
      break;

      case BANDIT_STATE.CHARGE_ATK_3:
        if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
          _anim.SetInteger(GL.anim, 4); 
          PT2.sound_g.PlayUncommonSfx("p1_bandit_charge_swing", _transform.position, 1.0f, 0.5f, 1.05f);
          _hitbox.attack_stats = DB.AT_map["p1_blue_bandit_charge"];
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 25); 
          PT2.sound_g.PlayUncommonSfx("p1_arc_charge_swing", _transform.position, 1.0f, 0.5f, 1.05f);
          _hitbox.attack_stats = DB.AT_map["p1_arc_charge"];
        }

        _hitbox.SetColliderSize(true, 1.8f, 1.7f, new Vector2(0.98f, 0f));
        StateFn = _STATE_BanditChargeAtk3;
      break;

      case BANDIT_STATE.THROW_ATTACK:
        _velocity.x = 0;
        if ( _type == WARRIOR_TYPE.RED_BANDIT ) {
          _anim.SetInteger(GL.anim, 12); 
        } else if ( _type == WARRIOR_TYPE.ARCISH ) {
          _anim.SetInteger(GL.anim, 23); 
        }

        StateFn = _STATE_BanditThrowAtk;
      break;

      case BANDIT_STATE.AGGRO_KEEPAWAY:
        // Clears the one-time dodge flag for this keep-away entry.
        _misc_bool = false;
        StateFn = _STATE_BanditKeepAway;
        _platbox.enabled = false;
        _platbox.enabled = true;
      break;
    }
  }

  /// <summary>
  /// Follows the bandit transition's pattern: timer, counter and animation speed are cleared before
  /// the state is applied. There is no collider or aggro bookkeeping here.
  /// </summary>
  private void _Kobold_GoToState(KOBOLD_STATE new_state) {
       // ==================================
       // ----- Pre-State Initializers -----
       // ==================================
    _wait_time = 0;
    _misc_counter = 0;
    _anim.speed   = 1.0f; 

    bool player_on_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;

       // =================================
       // ----- Apply new state logic -----
       // ================================= 
    switch(new_state) {
      case KOBOLD_STATE.HURT:
        _anim.SetInteger(GL.anim, 53); 
        StateFn = _STATE_KoboldHurt;
      break;

      case KOBOLD_STATE.IDLE:
        _anim.SetInteger(GL.anim, 50);
        StateFn = _STATE_KoboldIdle;
      break; 

      case KOBOLD_STATE.WARPING:
        _anim.SetInteger(GL.anim, 52);  
        PT2.sound_g.PlayUncommonSfx("p1_kobold_warp1", _transform.position, 1.0f, 0.5f, 1.0f);
        StateFn = _STATE_KoboldWarping;
      break; 

      case KOBOLD_STATE.SHOOTING:
        _anim.SetInteger(GL.anim, 51);
        PT2.sound_g.PlayUncommonSfx("p1_kobold_draw", _transform.position, 1.0f, 0.5f, 1.0f);
        StateFn = _STATE_KoboldShooting;
      break; 
    }
  }

  /// <summary>
  /// Red zombots always start with a run-up, which then picks between slash and jump by itself.
  /// White ones walk up to slash 65% of the time and spit otherwise. Broken ones slash or spit, and
  /// their slash chance rises from 50% to 70% when the player is within 2 units.
  /// </summary>
  private void _Zombot_ChooseAttack() {
    if ( _type == WARRIOR_TYPE.ZOMBOT_RED ) {
      _Zombot_GoToState(ZOMBOT_STATE.RUNUP_ATK1);
      return;
    }

    if ( _type == WARRIOR_TYPE.ZOMBOT_WHITE ) {
      if ( UnityEngine.Random.value < 0.65f ) _Zombot_GoToState(ZOMBOT_STATE.WALKUP_ATK1);
                                       else _Zombot_GoToState(ZOMBOT_STATE.SPIT_ATK);
      return;
    } else {
      float b = 0.5f;
      if ( Vector2.Distance(_transform.position, PT2.gale_script.GetTransform().position) < 2.0f ) b = 0.7f;
      if ( UnityEngine.Random.value < b ) {
        _Zombot_GoToState(ZOMBOT_STATE.SLASHING);
        // Facing is set after the transition, because _Zombot_GoToState does not turn the zombot
        // for SLASHING.
        _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
      } else _Zombot_GoToState(ZOMBOT_STATE.SPIT_ATK);
      return;
    }
  }

  /// <summary>
  /// Besides the usual reset, this switches collision rules, undoes the spinning jump, and finally
  /// resizes body and hurtbox for lying or standing.
  /// </summary>
  private void _Zombot_GoToState(ZOMBOT_STATE new_state) {
       // ==================================
       // ----- Pre-State Initializers -----
       // ==================================
    _wait_time = 0;
    _misc_counter = 0;
    _anim.speed   = 1.0f; 

    // Sleeping zombots ignore liftables; restore the normal collision rule once they have risen
    if ( new_state == ZOMBOT_STATE.SLEEPING ) {
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE);
    } else if ( StateFn == _STATE_ZombotRising ) {
      _mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
    }

    // The spin tween and active hitbox started by JUMP_ATK2 are undone whatever the next state is,
    // including the SLEEPING drop after a defeat.
    if ( StateFn == _STATE_ZombotJumpAtk2 ) { // <---- we are leaving this state
      LeanTween.cancel(_sprite.gameObject);
      _sprite.transform.eulerAngles = Vector3.zero;
      _hitbox.Deactivate();
    }


    bool collider_is_shrunk = false;
    bool player_on_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;
    switch(new_state) {
      case ZOMBOT_STATE.SLEEPING:
        collider_is_shrunk = true;
        // One of two sleeping poses is picked at random. Only SLEEPING sets the shrunk-collider
        // flag.
        _anim.SetInteger(GL.anim, UnityEngine.Random.value > 0.5f ? 42 : 43); 
        StateFn = _STATE_ZombotSleep;
      break;

      case ZOMBOT_STATE.RISING:
        PT2.sound_g.PlayUncommonSfx("p1_zombot_getup", _transform.position, 1.0f, 0.5f, 1f);
        _anim.SetInteger(GL.anim, 34);
        StateFn = _STATE_ZombotRising;
      break;

      case ZOMBOT_STATE.IDLE:
        _anim.SetInteger(GL.anim, 30); 
        StateFn = _STATE_ZombotIdle;
      break;

      case ZOMBOT_STATE.PACE_FORWARD:
        if ( UnityEngine.Random.value < 0.5f ) {
          _velocity.x = 3f;
          _transform.localScale = Vector3.one;
        } else {
          _velocity.x = -3f;
          _transform.localScale = GL.flipped_x;
        }
        _anim.SetInteger(GL.anim, 31);
        _my_looping_audio.Play();
        StateFn = _STATE_ZombotPace;

        _platbox.enabled = false;
        _platbox.enabled = true;
      break; 

      case ZOMBOT_STATE.WALKUP_ATK1: // <---- Zombot version of a leap attack
        _anim.SetInteger(GL.anim, 31);
        StateFn = _STATE_ZombotWalkupAtk1;
        // Starting at 29 puts the first tick on a multiple of 30, so the walk-up turns toward the
        // player at once instead of 30 ticks later.
        _misc_counter = 29;

        _platbox.enabled = false;
        _platbox.enabled = true;
      break;

      case ZOMBOT_STATE.SLASHING:
DebugTexter.Inform("Slash Attack!");
        _hitbox.attack_stats = DB.AT_map["p1_zombot_slash"];
        _anim.SetInteger(GL.anim, 33); 
        StateFn = _STATE_ZombotSlashing;
      break;

      case ZOMBOT_STATE.HEAD_TURN:
        _anim.SetInteger(GL.anim, 35); 
        PT2.sound_g.PlayUncommonSfx("p1_zombot_headturn", _transform.position, 1.0f, 0.5f, 1.1f);
        StateFn = _STATE_ZombotHeadTurn;
      break;

      case ZOMBOT_STATE.HEAD_TURN_ATK:
        _anim.SetInteger(GL.anim, 36); 
        PT2.sound_g.PlayUncommonSfx("p1_zombot_headturn", _transform.position, 1.0f, 0.5f, 1.1f);
        StateFn = _STATE_ZombotHeadTurnAtk;
      break;

      case ZOMBOT_STATE.SPIT_ATK:
        _anim.SetInteger(GL.anim, 41); 
        PT2.sound_g.PlayUncommonSfx("p1_zombot_gargle", _transform.position, 1.0f, 0.5f, 1.1f);
        StateFn = _STATE_ZombotSpitAtk;
      break;

      case ZOMBOT_STATE.RUNUP_ATK1:
        _anim.SetInteger(GL.anim, 32); 
        StateFn = _STATE_ZombotRunupAtk1;
        // Starting at 14 makes the first tick reach 15, which aims the run at the player
        // immediately.
        _misc_counter = 14;

        _platbox.enabled = false;
        _platbox.enabled = true;
      break;

      case ZOMBOT_STATE.JUMP_ATK1:
        _anim.SetInteger(GL.anim, 44); 
        StateFn = _STATE_ZombotJumpAtk1;
      break;

      case ZOMBOT_STATE.JUMP_ATK2:
        _anim.SetInteger(GL.anim, 45);
        // A leap of 5 sideways toward the player and 20 upward. The sprite spins 2160 degrees, six
        // full turns, over one second while the somersault hitbox is active.
        _velocity.x = player_on_right ? 5 : -5;
        _velocity.y = 20;
        PT2.sound_g.PlayUncommonSfx("p1_axe_throw", _transform.position, 1.0f, 0.4f, 0.75f);
        PT2.sound_g.PlayUncommonSfx("p1_zombot_scream", _transform.position, 1.0f, 0.5f, 0.8f);
        _hitbox.attack_stats = DB.AT_map["p1_zombot_somersault"];
        _hitbox.SetColliderSize(true, 2.2f, 2.25f, Vector2.zero);
        _hitbox.Activate(2f);
        PT2.juicer.J_RotateTween(_sprite.transform, 2160, Vector3.zero, 1.0f, LeanTweenType.linear);
        StateFn = _STATE_ZombotJumpAtk2;
      break; 

      case ZOMBOT_STATE.JUMP_ATK3:
        _anim.SetInteger(GL.anim, 44); 
        StateFn = _STATE_ZombotJumpAtk3;
      break;
    }



    // Body heights are 0.25 lying and 1.5 standing for broken zombots, and 1.13 lying and 2.125
    // standing for the others. Comparing the current body height with the target skips the resize
    // when the posture has not changed, for example from IDLE to PACE_FORWARD.
    if ( collider_is_shrunk ) {
      if ( _type == WARRIOR_TYPE.ZOMBOT_BROKEN ) {
        if ( _platbox.size.y == 0.25f ) return;
        _hurtbox.SetColliderSize(new Vector2(1.125f, 0.25f), new Vector2(-0.06f,-0.275f));
        _platbox.size = new Vector2(1f, 0.25f);
        _platbox.offset = new Vector2(-0.03f, -0.275f);
        return;
      } else {
        if ( _platbox.size.y == 1.13f ) return;
        _hurtbox.SetColliderSize(new Vector2(1.125f, 1.13f), new Vector2(-0.06f,-0.5f));
        _platbox.size = new Vector2(1f, 1.13f);
        _platbox.offset = new Vector2(-0.03f, -0.5f);
        return;
      }
    } else {
      if ( _type == WARRIOR_TYPE.ZOMBOT_BROKEN ) {
        if ( _platbox.size.y == 1.5f ) return;
        _hurtbox.SetColliderSize(new Vector2(1.125f, 1.5f), new Vector2(-0.06f,0.35f));
        _platbox.size = new Vector2(1f, 1.5f);
        _platbox.offset = new Vector2(-0.03f, 0.35f);
        return;
      } else {
        if ( _platbox.size.y == 2.125f ) return;
        _hurtbox.SetColliderSize(new Vector2(1.125f, 2.125f), new Vector2(-0.06f,0f));
        _platbox.size = new Vector2(1f, 2.125f);
        _platbox.offset = new Vector2(-0.03f, 0f);
        return;
      }
    }
  }

  /// <summary>
  /// Reacts only to colliders on the AI zone layer. Bandits use zone commands to stop while passive
  /// and to jump while moving; white and red zombots jump on any zone while walking or running;
  /// other kinds ignore zones.
  /// </summary>
  void OnTriggerEnter2D(Collider2D collider) {
    if ( collider.gameObject.layer != GL.num_layer_AIZone ) return;

    AIZone.AI_COMMAND command = collider.GetComponent<AIZone>().GetAIZCommand();
    switch(_type) {
      case WARRIOR_TYPE.BLUE_BANDIT:
      case WARRIOR_TYPE.RED_BANDIT:
      case WARRIOR_TYPE.ARCISH:
        if ( !_aggroed ) {
          // A passive bandit walking into a zone that points the other way stops, and the command
          // is stored in _last_ai_command so that IDLE later turns it to match. Aggroed bandits
          // skip this and keep chasing.
          if ( ( command == AIZone.AI_COMMAND.GO_LEFT && _velocity.x > 0 ) || ( command == AIZone.AI_COMMAND.GO_RIGHT && _velocity.x < 0 ) ) {
            _last_ai_command = command; 
            _Bandit_GoToState(BANDIT_STATE.IDLE);
            return;
          }
        }

        // A jump needs ground contact and a moving state. ARCISH jumps at 13 and the others at 10,
        // and subtracting 0.5 from _wait_time lengthens the current state by half a second to
        // cover the jump.
        if ( _mover2.collision_info.below ) {
          bool on_turn_sensitive_state = ( StateFn == _STATE_BanditPace || StateFn == _STATE_BanditReadAtk1 || StateFn == _STATE_BanditChargeAtk2 || StateFn == _STATE_BanditKeepAway );
          if ( on_turn_sensitive_state ) {
            if ( command == AIZone.AI_COMMAND.JUMP_RIGHT || command == AIZone.AI_COMMAND.JUMP_LEFT ) {
              if ( _type == WARRIOR_TYPE.ARCISH ) {
                _velocity.y = 13.0f;
              } else {
                _velocity.y = 10.0f;
              }
              _wait_time -= 0.5f;
            }
          }
        }

      break;

      case WARRIOR_TYPE.ZOMBOT_WHITE:
      case WARRIOR_TYPE.ZOMBOT_RED:
        // The command itself is not read: any zone entered while pacing, running up or walking up
        // makes a grounded zombot jump at 13 and adds half a second to the state.
        bool on_ahead_sensitive_state = (StateFn == _STATE_ZombotPace || StateFn == _STATE_ZombotRunupAtk1 || StateFn == _STATE_ZombotWalkupAtk1);
        if ( on_ahead_sensitive_state ) {
          if ( !_mover2.collision_info.below ) return;
          _velocity.y = 13.0f;
          _wait_time -= 0.5f;
        }
      break;
    }
  }


   // =========================
   // --- ZOMBOT STATE LOGIC ---
   // =========================
  private void _STATE_ZombotSleep() {
    // Ground friction: each grounded tick keeps 85% of the horizontal speed, so a knocked-down
    // zombot slides to a stop.
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

       // --- RATTLE COUNTDOWN
    if ( _type == WARRIOR_TYPE.ZOMBOT_RED ) {
      // Only a red zombot knocked out by _Zombot_AttackResult starts this state with a counter of
      // -400, so these ticks fall about 250, 300, 350 and 375 ticks into its downtime. A zombot
      // that starts asleep begins at 0 and never reaches them.
      if ( _misc_counter == -150 ) {
        PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 1);
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.3f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
      }
      if ( _misc_counter == -100 ) {
        PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 1.05f);
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.3f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
      }
      if ( _misc_counter == -50 ) {
        PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 1.1f);
        PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1.0f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
      }
      if ( _misc_counter == -25 ) {
        PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 1.1f);
      }
    }
    _misc_counter++;


       // --- Spot player
    if ( _misc_counter > 10 ) {
      // The check runs once the counter passes 10, so every 11 ticks, and a box 15 wide and 10
      // tall on both sides wakes the zombot. From a -400 start the first check comes 411 ticks
      // after the knockout.
      _misc_counter = 0;
      if ( GL.E_SightBox(_transform.position, new Vector2(15f, 10f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) ) {
        _Zombot_GoToState(ZOMBOT_STATE.RISING);
      }
    }
  }
  /// <summary>
  /// Standing up takes 0.7 s. Leaving this state through _Zombot_GoToState also restores the full
  /// enemy collision rule.
  /// </summary>
  private void _STATE_ZombotRising() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    if ( _wait_time > 0.7f ) {
      _Zombot_GoToState(ZOMBOT_STATE.IDLE);
    }
  }
  private void _STATE_ZombotIdle() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }


       // --- LOOK FOR PLAYER, PREPARE TO FIGHT!
    _misc_counter += 1;
    // Every 10th tick looks 10 units ahead without needing line of sight. A sighting starts an
    // attack, and a red zombot also starts a chain of three follow-up attacks.
    if ( _misc_counter % 10 == 0 ) {
      if ( _SpotPlayer(10f, false, false) ) {
        _Zombot_ChooseAttack();

        if ( _type == WARRIOR_TYPE.ZOMBOT_RED ) {
          _aggro_count = 3; 
          _aggroed = true;
        }

        return;
      }
    }


       // --- PACE AROUND OR RUN TOWARDS PLAYER
    if ( _wait_time > 1.5f ) {
      // After 1.5 s idle, broken zombots never pace: they turn their head 35% of the time, or
      // otherwise re-enter IDLE, which resets the timer for another 1.5 s. The others head-turn
      // 35% of the time and pace otherwise.
      if ( _type == WARRIOR_TYPE.ZOMBOT_BROKEN ) {
        float rand = UnityEngine.Random.value;
        if ( rand < 0.35f ) {
          _Zombot_GoToState(ZOMBOT_STATE.HEAD_TURN);
        } else {
          _Zombot_GoToState(ZOMBOT_STATE.IDLE);
          if ( rand > 0.8f ) { // <---- Only flip the sprite 20% of the time
            _transform.localScale = _transform.localScale.x > 0 ? GL.flipped_x : Vector3.one;
          }
        }
      } else {
        if ( UnityEngine.Random.value < 0.35f ) {
          _Zombot_GoToState(ZOMBOT_STATE.HEAD_TURN);
        } else {
          _Zombot_GoToState(ZOMBOT_STATE.PACE_FORWARD);
        }
      }
    }
  }
  private void _STATE_ZombotPace() {
    _misc_counter += 1;
    if ( _misc_counter % 10 == 0 ) {
      if ( _SpotPlayer(10f, false, false) ) {
        _Zombot_ChooseAttack();

        if ( _type == WARRIOR_TYPE.ZOMBOT_RED ) {
          _aggro_count = 3; 
          _aggroed = true;
        }
        return;
      }

      // When no player was seen, a liftable within the 2.3 by 1.6 box ahead gets slashed.
      if ( GL.E_SightBox(_transform.position, new Vector2(2.3f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_LIFTABLE) ) {
        _Zombot_GoToState(ZOMBOT_STATE.SLASHING);
        return;
      }
    }
    // Restarts the walk loop every 20 ticks while moving.
    if ( _misc_counter % 20 == 0 ) _my_looping_audio.Play();

       // --- KEEP PACING, THEN BREAK
    if ( _wait_time > 2.0f ) {
      _Zombot_GoToState(ZOMBOT_STATE.IDLE);
    }
  }
  /// <summary>
  /// For up to 4 s the zombot re-aims at the player every 30 ticks at 3 units per second. After the
  /// first 0.25 s it also checks every 10 ticks for a player or liftable within 2.3 by 1.6 ahead
  /// and slashes on a hit. The velocity holds between re-aims, so it can walk past the player until
  /// the next turn.
  /// </summary>
  private void _STATE_ZombotWalkupAtk1() {
    _misc_counter += 1;
    if ( _misc_counter % 10 == 0 ) {
      if ( _wait_time > 0.25f ) {
        if ( GL.E_SightBox(_transform.position, new Vector2(2.3f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER_LIFTABLE) ) {
          _Zombot_GoToState(ZOMBOT_STATE.SLASHING);
          return;
        }
      }
    }
    if ( _misc_counter % 20 == 0 ) _my_looping_audio.Play();

       // --- Turn and walk towards the player
    if ( _misc_counter % 30 == 0 ) {
      bool player_on_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;

      if ( player_on_right ) {
        _velocity.x = 3f;
        _transform.localScale = Vector3.one;
      } else {
        _velocity.x = -3f;
        _transform.localScale = GL.flipped_x;
      }
    }

       // --- KEEP WALKING, THEN BREAK
    if ( _wait_time > 4.0f ) {
      _Zombot_GoToState(ZOMBOT_STATE.IDLE);
      return;
    }
  }

  /// <summary>
  /// Charges at 12 units per second, re-aiming every 15 ticks, with dust and the walk sound every
  /// 7. After 0.25 s it checks every 10 ticks ahead and above: a player overhead within 7 by 6
  /// together with something ahead gives a 50/50 jump or slash, overhead alone gives a jump, and
  /// ahead alone gives a slash.
  /// </summary>
  private void _STATE_ZombotRunupAtk1() {
    _misc_counter += 1;
    if ( _wait_time > 0.25f && _misc_counter % 10 == 0 ) {
      bool forward_enemy = GL.E_SightBox(_transform.position, new Vector2(2.3f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER_LIFTABLE) != null;
      bool found_high   = GL.E_SightBox(_transform.position + Vector3.up, new Vector2(7f, 6f), DIRECTION.UP, GL.mask_PLAYER) != null;

           // On the ahead-only slash, animation speed 2 is applied after the transition, because
           // the transition resets speed to 1.
           if ( forward_enemy && found_high ) _Zombot_GoToState(UnityEngine.Random.value < 0.5f ? ZOMBOT_STATE.JUMP_ATK1 : ZOMBOT_STATE.SLASHING);
      else if ( found_high )                  _Zombot_GoToState(ZOMBOT_STATE.JUMP_ATK1);
      else if ( forward_enemy )               { _Zombot_GoToState(ZOMBOT_STATE.SLASHING); _anim.speed = 2.0f; }
      // After any transition this tick's work stops, so the run logic below cannot overwrite the
      // new state's velocity or facing.
      if ( forward_enemy || found_high ) return;
    }

    if ( _misc_counter % 7 == 0 ) {
      _my_looping_audio.Play();
      if ( _transform.localScale.x > 0 ) PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
                                   else PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");

    }

    if ( _misc_counter % 15 == 0 ) {
      bool player_on_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;

      if ( player_on_right ) {
        _velocity.x = 12f;
        _transform.localScale = Vector3.one;
      } else {
        _velocity.x = -12f;
        _transform.localScale = GL.flipped_x;
      }
    }

    // Aggro chain: each finished attack of an aggroed zombot uses up one count and picks the next
    // attack. With a count of 3, the first three endings chain again, the third also clears
    // _aggroed, and the fourth ending returns to IDLE.
    if ( _wait_time > 2.0f ) {
      if ( _aggroed ) {
        _aggro_count -= 1;
        if ( _aggro_count <= 0 ) _aggroed = false;
        
        _Zombot_ChooseAttack(); 
      } else {
        _Zombot_GoToState(ZOMBOT_STATE.IDLE);
      }
      return;
    }
  }

  /// <summary>
  /// A 0.3 s wind-up before the leap.
  /// </summary>
  private void _STATE_ZombotJumpAtk1() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    if ( _wait_time > 0.3f ) {
      _Zombot_GoToState(ZOMBOT_STATE.JUMP_ATK2);
    }
  }

  /// <summary>
  /// A landing only counts after 0.3 s, so ground contact reported around takeoff is not taken as
  /// one. The landing throws dust and debris, shakes the camera and moves on to JUMP_ATK3.
  /// </summary>
  private void _STATE_ZombotJumpAtk2() {
    if ( _wait_time > 0.3f && _mover2.collision_info.below ) {
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.3f, _transform.position.y - 0.85f, 0f), -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff");
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.3f, _transform.position.y - 0.85f, 0f), -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff");
      PT2.camera_control.ActionShake(0.125f, 0.0625f);

      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f, -0.5f, 0.0f), 4, Vector2.zero, DIRECTION.UP, "8c6239");
      PT2.sound_g.PlayUncommonSfx("robo_reconnect", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1.0f, 0.05f));

      _Zombot_GoToState(ZOMBOT_STATE.JUMP_ATK3);
      return;
    }
  }

  private void _STATE_ZombotJumpAtk3() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    if ( _wait_time > 0.3f ) {
      // Same aggro chain bookkeeping as at the end of the run-up.
      if ( _aggroed ) {
        _aggro_count -= 1;
        if ( _aggro_count <= 0 ) _aggroed = false;
        
        _Zombot_ChooseAttack(); 
      } else {
        _Zombot_GoToState(ZOMBOT_STATE.IDLE);
      }
    }
  }

  private void _STATE_ZombotSlashing() {
    // Red zombots keep 95% of their speed per grounded tick and so slide into the slash from the
    // run-up; the others brake at 85%.
    if ( _type == WARRIOR_TYPE.ZOMBOT_RED ) {
      if ( _mover2.collision_info.below ) {
        _velocity.x *= 0.95f;
      }
    } else {
      if ( _mover2.collision_info.below ) {
        _velocity.x *= 0.85f;
      }
    }

    if ( _wait_time > 1.2f ) {
      // Same aggro chain bookkeeping as at the end of the run-up.
      if ( _aggroed ) {
        _aggro_count -= 1;
        if ( _aggro_count <= 0 ) _aggroed = false;
        
        _Zombot_ChooseAttack(); 
      } else {
        _Zombot_GoToState(ZOMBOT_STATE.IDLE);
      }
    }

  }

  private void _STATE_ZombotHeadTurn() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    // The head turn lasts 2 s. Only between 0.5 and 1.5 s does it look behind every 10 ticks, and
    // a sighting there launches HEAD_TURN_ATK.
    if ( _wait_time > 2f ) {
      _Zombot_GoToState(ZOMBOT_STATE.IDLE);
    }
    if ( _wait_time < 0.5f ) return;
    if ( _wait_time > 1.5f ) return;

    _misc_counter += 1;
    if ( _misc_counter % 10 == 0 ) {
      if ( _SpotPlayer(10.0f, true, false) ) {
        _Zombot_GoToState(ZOMBOT_STATE.HEAD_TURN_ATK);
        if ( _type == WARRIOR_TYPE.ZOMBOT_RED ) {
          _aggro_count = 3; 
          _aggroed = true;
        }
        return;
      }
    }
  }

  /// <summary>
  /// After 0.4 s the zombot picks an attack through _Zombot_ChooseAttack.
  /// </summary>
  private void _STATE_ZombotHeadTurnAtk() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    if ( _wait_time > 0.4f ) {
      _Zombot_ChooseAttack();
    }
  }

  private void _STATE_ZombotSpitAtk() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    // Acid is only launched by event 13. For the first 1.5 s the zombot drips particles every 5
    // ticks and turns to the player every 10, then it idles at 2.5 s.
    if ( _wait_time < 1.5f ) {
      _misc_counter++;
      if ( _misc_counter % 5 == 0 ) PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 1, Vector2.zero, DIRECTION.DOWN, GL.green_color);
      if ( _misc_counter % 10 == 0 ) {
        _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
      }
    }

    if ( _wait_time > 2.5f ) {
      _Zombot_GoToState(ZOMBOT_STATE.IDLE);
    }
  }

   // =====================
   // --- BANDIT LOGIC ---
   // =====================


  private void _STATE_BanditHurt() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    // Recovery needs both 0.5 s and ground contact. Hits set _wait_time to -0.5 right after
    // entering this state, so a flinch lasts at least one second.
    if ( _wait_time > 0.5f && _mover2.collision_info.below ) {
      _Bandit_GoToState(BANDIT_STATE.AGGRO_IDLE);
    }
  }

  private void _STATE_BanditSleeping() {
    _misc_counter += 1;
    // The check runs every 6th tick, since the counter is reset once it exceeds 5. It uses a small
    // 1.6 by 1 box below the centre on both sides, so only a player right next to the sleeper
    // wakes it.
    if ( _misc_counter > 5 ) {
      _misc_counter = 0;

       // --- Spot player
      bool found_player = GL.E_SightBox(new Vector3(_transform.position.x, _transform.position.y - 0.5f, 0f), new Vector2(1.6f,1f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) != null;

      if ( found_player ) {
        // The aggro idle logic waits for more than 0.5 s, so the -0.5 written after this
        // transition puts the first attack one second after waking.
        _Bandit_GoToState(BANDIT_STATE.ALERTED);
        _wait_time = -0.5f; // <---- delay hurting so that the player can progress a bit after the alert before being attacked
      }
    }
  }

  /// <summary>
  /// Thaws a sleeping ARCISH: rattles with growing shakes and particles at ticks 50, 100, 150 and
  /// 190, then after 4 s stands up idle with a small hop. It wakes on the timer alone and does not
  /// look for the player.
  /// </summary>
  private void _STATE_ArcDethawing() {
    _misc_counter += 1;

    if ( _misc_counter == 50 ) {
      PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 1.1f);
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.3f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.UP, "6dcff6");
    }
    if ( _misc_counter == 100 ) {
      PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 1.05f);
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.4f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + Vector3.up, 0, Vector2.one, DIRECTION.UP, "6dcff6");
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + Vector3.down, 0, Vector2.one, DIRECTION.UP, "6dcff6");
    }
    if ( _misc_counter == 150 ) {
      PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 1f);
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 1.0f, 0.03125f, 0, true, LeanTweenType.linear, null, 0.0f, true);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP, "6dcff6");
    }
    if ( _misc_counter == 190 ) {
      PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 0.9f);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + Vector3.up, 2, Vector2.one, DIRECTION.UP, "6dcff6");
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + Vector3.down, 2, Vector2.one, DIRECTION.UP, "6dcff6");
    }

    if ( _wait_time > 4.0f ) {
      PT2.sound_g.PlayUncommonSfx("p1_rattle", _transform.position, 1.0f, 0.5f, 0.9f);
      _Bandit_GoToState(BANDIT_STATE.IDLE); 
      _velocity.y = 5.0f;
    }
  }

  private void _STATE_BanditIdle() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    _misc_counter += 1;
    // Every 10th tick looks 10 units ahead with line of sight required, so walls or liftables in
    // between hide the player.
    if ( _misc_counter % 10 == 0  ) {
      if ( _SpotPlayer(10.0f, false, true) ) {
        _Bandit_GoToState(BANDIT_STATE.ALERTED);
      return;
      }
    }

    // After 2 s idle, a remembered zone command sets the facing and is then cleared, so it applies
    // once. PACE_FORWARD additionally turns around at walls.
    if ( _wait_time > 2.0f ) {
      if ( _last_ai_command != AIZone.AI_COMMAND.IGNORE ) {
        if ( _last_ai_command == AIZone.AI_COMMAND.GO_LEFT ) {
          _transform.localScale = GL.flipped_x;
          _last_ai_command = AIZone.AI_COMMAND.IGNORE;
        } else if ( _last_ai_command == AIZone.AI_COMMAND.GO_RIGHT ) {
          _transform.localScale = Vector3.one;
          _last_ai_command = AIZone.AI_COMMAND.IGNORE;
        }
        if ( _type == WARRIOR_TYPE.ARCISH) {
          _transform.localScale *= 1.2f;
        }
      }
      _Bandit_GoToState(BANDIT_STATE.PACE_FORWARD); 
    }
  }

  /// <summary>
  /// Waits half a second, then lets _ArcBandit_ChooseAttackState pick an attack for this kind.
  /// Every bandit attack and flinch leads back here or into another attack, so an aggroed bandit
  /// never returns to idling or pacing.
  /// </summary>
  private void _STATE_BanditAggroIdle() {
    if ( _wait_time > 0.5f ) {
      _ArcBandit_ChooseAttackState(_type);
    }
  }
  private void _STATE_BanditPace() {
       // --- Once alerted, start attacking
    _misc_counter += 1;
    // Checks every 10th tick with line of sight, on the tick offset randomized on entry. Pacing
    // lasts 2 s and then gives way to IDLE, which resumes pacing 2 s later.
    if ( _misc_counter % 10 == 0  ) {
      if ( _misc_counter % 10 == 0 ) {
        if ( _SpotPlayer(10.0f, false, true) ) {
          _Bandit_GoToState(BANDIT_STATE.ALERTED);
          return;
        }
      }
    }


    if ( _wait_time > 2.0f ) {
      _Bandit_GoToState(BANDIT_STATE.IDLE); 
    }
  }

  private void _STATE_BanditReadAtk1() {
       // --- Move towards player and listen for line
    
    _misc_counter += 1;

    // Every 10th tick turns toward the player and walks at 4 units per second. After 0.25 s it
    // swings when the 2.3 by 1.6 box ahead holds the player, ground or a liftable, and after 3 s
    // it swings regardless.
    if ( _misc_counter % 10 == 0 ) {
      bool player_on_right = PT2.gale_script.GetTransform().position.x > _transform.position.x;

      if ( player_on_right ) {
        _velocity.x = 4f;
        _transform.localScale = Vector3.one;
      } else {
        _velocity.x = -4f;
        _transform.localScale = GL.flipped_x;
      }
      if ( _type == WARRIOR_TYPE.ARCISH ) _transform.localScale *= 1.2f;

      if ( _wait_time > 0.25f ) {


        bool e_sight = GL.E_SightBox(_transform.position, new Vector2(2.3f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER_GROUND_LIFTABLE);
        if ( e_sight ) {
          _Bandit_GoToState(BANDIT_STATE.READ_ATK_2);
          return;
        }
      }
    }

    if ( _wait_time > 3.0f ) {
      _Bandit_GoToState(BANDIT_STATE.READ_ATK_2); 
      return;
    }
  }
  /// <summary>
  /// The swing hitbox is switched on by event 1; this state just waits 1 s.
  /// </summary>
  private void _STATE_BanditReadAtk2() {
       // --- Let attack pass; go idle afterwards

    if ( _wait_time > 1.0f ) {
      _Bandit_GoToState(BANDIT_STATE.AGGRO_IDLE); 
    }
  }
  private void _STATE_BanditChargeAtk1() {
       // --- Get ready until ready or player moves away

    if ( _misc_counter % 4 == 0 ) {
      // Dust is thrown behind the bandit, opposite its facing.
      DIRECTION dir = _transform.localScale.x > 0 ? DIRECTION.LEFT : DIRECTION.RIGHT;
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, dir, "ffffff");
    }

    // A 0.3 s wind-up before the rush.
    if ( _wait_time > 0.3f ) {
      _Bandit_GoToState(BANDIT_STATE.CHARGE_ATK_2);
    }
  }
  private void _STATE_BanditChargeAtk2() {
       // --- Charge until player is close

    _misc_counter += 1;

    if ( _misc_counter % 10 == 0 ) {
      // Dust trails behind the direction of travel.
      DIRECTION dir = _velocity.x > 0 ? DIRECTION.LEFT : DIRECTION.RIGHT;
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - 0.75f, 0f), -1, 0.7f * Vector2.one, dir, "ffffff");

      // --- Take turns if the player is not on your direction
      if ( _transform.localScale.x > 0 ) {
        // Turning re-enters CHARGE_ATK_2, which sets the velocity for the new facing and restarts
        // the 1 s limit, so a player who keeps getting behind the bandit keeps the charge going.
        if ( PT2.gale_script.GetTransform().position.x < _transform.position.x ) {
          _transform.localScale = GL.flipped_x;
          if ( _type == WARRIOR_TYPE.ARCISH ) _transform.localScale *= 1.2f;
          _Bandit_GoToState(BANDIT_STATE.CHARGE_ATK_2);
        }
      } else {
        if ( PT2.gale_script.GetTransform().position.x > _transform.position.x ) {
          _transform.localScale = Vector3.one;
          if ( _type == WARRIOR_TYPE.ARCISH ) _transform.localScale *= 1.2f;
          _Bandit_GoToState(BANDIT_STATE.CHARGE_ATK_2);
        }
      }
    }

    // Checked every tick: a player, ground or liftable within 2.5 by 1.6 ahead ends the rush in
    // the swing, and so does the 1 s limit.
    bool e_sight = GL.E_SightBox(_transform.position, new Vector2(2.5f, 1.6f), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER_GROUND_LIFTABLE);
    if ( e_sight ) {
      _Bandit_GoToState(BANDIT_STATE.CHARGE_ATK_3);
    }


    if ( _wait_time > 1.0f ) {
      _Bandit_GoToState(BANDIT_STATE.CHARGE_ATK_3);
    }
  }
  private void _STATE_BanditChargeAtk3() {
       // --- let attack pass 

    if ( _mover2.collision_info.below ) {
      // Braking at 90% per grounded tick lets the swing slide forward on the charge's speed.
      _velocity.x *= 0.9f;
    }

    if ( _wait_time > 0.5f ) {
      _Bandit_GoToState(BANDIT_STATE.AGGRO_IDLE);
    }
  }
  private void _STATE_BanditThrowAtk() {
       // --- let attack pass 

    _misc_counter += 1;
    // Turns toward the player every 5 ticks while events 2 and 3 prepare and release the throw.
    // Event 2 overwrites this same counter with plus or minus 2000.
    if ( _misc_counter % 5 == 0 ) {
      bool player_on_right = PT2.gale_script.GetTransform().position.x > _transform.position.x; 
      _transform.localScale = player_on_right ? Vector3.one : GL.flipped_x;
      if ( _type == WARRIOR_TYPE.ARCISH ) _transform.localScale *= 1.2f;
    }

    // After 1.5 s ARCISH picks a fresh attack pattern, while red bandits go back to keeping away,
    // so red bandits alternate between throwing and retreating.
    if ( _wait_time > 1.5f ) {
      if ( _type == WARRIOR_TYPE.ARCISH ) {
        _ArcBandit_ChooseAttackState(WARRIOR_TYPE.ARCISH); 
      } else {
        _Bandit_GoToState(BANDIT_STATE.AGGRO_KEEPAWAY); 
      }
    }
  }

  private void _STATE_BanditKeepAway() {
       // --- Try to stay equidistant from player

    _misc_counter += 1;
    // Every 15 ticks: within 10 units horizontally the bandit runs away at 6 with doubled
    // animation speed; further away it faces the player, stands still and adds 0.15 s to its
    // timer.
    if ( _misc_counter % 15 == 0 ) {
      float distance_from_player = PT2.gale_script.GetTransform().position.x - _transform.position.x;
      if ( Mathf.Abs(distance_from_player) < 10.0f ) {
        _anim.speed = 2.0f;
             if ( _type == WARRIOR_TYPE.RED_BANDIT ) _anim.SetInteger(GL.anim, 11);
        else if ( _type == WARRIOR_TYPE.ARCISH ) _anim.SetInteger(GL.anim, 21);
        if ( distance_from_player > 0 ) {
          _velocity.x = -6.0f;
          _transform.localScale = GL.flipped_x;
        } else {
          _velocity.x = 6.0f;
          _transform.localScale = Vector3.one;
        }

        // Once per entry, when the player is within 2 units, a wall in the flight direction makes
        // the bandit turn and run past the player instead of pinning itself against the wall.
        if ( !_misc_bool && Mathf.Abs(distance_from_player) < 2.0f ) {
          bool dir_right = _transform.localScale.x > 0;
          if ( GL.E_SightBox(_transform.position, Vector2.one, dir_right ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_GROUND_LIFTABLE) ) {
            _transform.localScale = dir_right ? GL.flipped_x : Vector3.one;
            _velocity.x = dir_right ? -6.0f : 6.0f; // <---- invert it back to what it was before
          } else {
            _velocity.x = dir_right ? 6.0f : -6.0f; // <---- invert it back to what it was before
          }
          _misc_bool = true;
        }
      } else {
        _transform.localScale = distance_from_player > 0 ? Vector3.one : GL.flipped_x;
        if ( _type == WARRIOR_TYPE.RED_BANDIT ) _anim.SetInteger(GL.anim, 10);
        if ( _type == WARRIOR_TYPE.ARCISH ) _anim.SetInteger(GL.anim, 20);
        _anim.speed = 1.0f;
        _velocity.x = 0;
        _wait_time += 0.15f;
      }
      // Reapplies the ARCISH size after whichever facing was set above.
      if ( _type == WARRIOR_TYPE.ARCISH) _transform.localScale *= 1.2f;
    }

    // A bandit kept out of range gains real time plus 0.15 s every 15 ticks, so its next throw
    // comes sooner than after 2 s of running.
    if ( _wait_time > 2.0f ) {
      _Bandit_GoToState(BANDIT_STATE.THROW_ATTACK); 
    }
  }


  private void _STATE_KoboldIdle() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    _misc_counter += 1;
    // Everything below runs on every 10th tick only.
    if ( _misc_counter % 10 != 0  ) return;

    // Always turns to face the player. Closer than 5 units it warps away instead of fighting;
    // otherwise, after 0.5 s, a player in the 10 by 8 box ahead triggers a shot.
    _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;

    if ( Vector2.Distance(PT2.gale_script.GetTransform().position, _transform.position) < 5 ) {
      _Kobold_GoToState(KOBOLD_STATE.WARPING);
    return;
    }

    if ( _wait_time > 0.5f ) {
      if ( GL.E_SightBox(_transform.position, new Vector2(10, 8), _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT, GL.mask_PLAYER) ) {
        _Kobold_GoToState(KOBOLD_STATE.SHOOTING);
        return;
      }
    }
  }

  private void _STATE_KoboldWarping() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }
    _misc_counter += 1;
    // A flash at tick 25 warns of the warp, which happens once 0.65 s have passed.
    if ( _misc_counter == 25 ) { 
      PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("a863db", 188), Color.white, 0.5f, 3, LeanTweenType.linear, null);
    }

    if ( _wait_time > 0.65f ) {
       // --- DO THE WARPING
      _aggro_count += 1;
      // Advances to the next warp point and wraps back to the first. With three points the index
      // runs 1, 2, 0, 1 and so on, so starting from a counter of 0 the first warp lands on the
      // second point. Each point is raised by half a unit.
      var arr = _instruction.Split(',');
      if ( _aggro_count >= arr.Length ) {
        _aggro_count = 0; 
      }
      var oldpos = _transform.position;
      _transform.position = PT2.GIS_ParseVec(arr[_aggro_count]) + new Vector3(0,0.5f,0);
      PT2.sound_g.PlayUncommonSfx("p1_kobold_warp2", _transform.position, 1.0f, 0.5f, 1.0f);

      // The transition comes before turning, since IDLE does not set facing. The trail then marks
      // the path from the old position with eight particles spaced an eighth of the way apart.
      _Kobold_GoToState(KOBOLD_STATE.IDLE); 
      _transform.localScale = PT2.gale_script.GetTransform().position.x > _transform.position.x ? Vector3.one : GL.flipped_x;
      PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, oldpos, _transform.position);
      for ( int i = 0; i < 8; i++ ) {
        var pos = Vector3.Lerp(oldpos, _transform.position, (float)i / 8.0f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, pos, 0, Vector2.one, DIRECTION.UP, "a863db");
      }
    } 
  }

  /// <summary>
  /// Bullets come from event 20; this state only waits 1.4 s.
  /// </summary>
  private void _STATE_KoboldShooting() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }

    if ( _wait_time > 1.4f ) _Kobold_GoToState(KOBOLD_STATE.IDLE);
  }

  private void _STATE_KoboldHurt() {
    if ( _mover2.collision_info.below ) {
      _velocity.x *= 0.85f;
    }
    
    // Setting the timer to 0.9 after returning to IDLE makes the next shot check, which needs more
    // than 0.5 s, eligible at once.
    if ( _wait_time > 0.2f && _mover2.collision_info.below ) { 
      _Kobold_GoToState(KOBOLD_STATE.IDLE); 
      _wait_time = 0.9f;
    }
  }




  /// <summary>
  /// Repels the jumper instead of letting it stand on this warrior: its velocity becomes 4 units
  /// per second horizontally away from this warrior and 7 upward.
  /// </summary>
  public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity) {
    PT2.sound_g.PlayGlobalCommonSfx(148, 0.4f, GL.M_RandomPitch(1f, 0.1f));

    // -- Bounce Code!
    velocity.x = bouncer_transform.position.x > _transform.position.x ? 4f : -4f;
    velocity.y = 7f;
    return GALE_JUMP_RXN.BOUNCE_REPELLED;
    
  }

  public void InformAttackResult(Hurtbox.AttackResult attack_result) {}
  /// <summary>
  /// Hands a hit to the handler for this kind. The handlers return true when the hit brought hp to
  /// zero or below and false otherwise.
  /// </summary>
  public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
       // --- BANDIT & ARCISH RESPONSE
    if ( _type == WARRIOR_TYPE.BLUE_BANDIT || _type == WARRIOR_TYPE.RED_BANDIT || _type == WARRIOR_TYPE.ARCISH ) {
      return _Bandit_AttackResult(attack_result);
    }

       // --- ZOMBOT ATTACK RESPONSE
    if ( _type == WARRIOR_TYPE.ZOMBOT_WHITE || _type == WARRIOR_TYPE.ZOMBOT_RED || _type == WARRIOR_TYPE.ZOMBOT_BROKEN ) {
      return _Zombot_AttackResult(attack_result);
    }

    if ( _type == WARRIOR_TYPE.KOBOLD ) {
      return _Kobold_AttackResult(attack_result);
    }

    return false;
  }

  /// <summary>
  /// Scatters the zombot as carcass pieces: four, or six when is_half_a_zombot is false. One piece
  /// gets a random sideways speed between -5 and 5. Two pieces fly at right angles to the
  /// knockback, one on each side, at 2.5 times its length, so a knockback of length 4 gives 10. The
  /// rest use scaled copies of the knockback, and the last two of a full zombot are thrown in
  /// opposite directions at 1.5 times.
  /// </summary>
  private void _Zombot_BreakIntoPieces(bool is_half_a_zombot, Vector2 killing_knockback, string carcass_color) {
    PT2.sound_g.PlayUncommonSfx("p1_metal_sweetener", _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.05f, 0.05f));
    var knock_angle = GL.M_Vector2ToAngle(killing_knockback); 
    var knock_speed = 2.5f * killing_knockback.magnitude;
    

    var pos = _transform.position + new Vector3(0, 1.0f, 0.0f);
    var vel = new Vector2(-5f + 10f * UnityEngine.Random.value, 2.5f * killing_knockback.y + 5.0f * UnityEngine.Random.value);
    PT2.item_gen.CreateCarcass(-11, pos, vel, true, killing_knockback.x > 0, null, carcass_color);

    var pos2 = _transform.position;
    var vel2 = 2.5f * killing_knockback;
    PT2.item_gen.CreateCarcass(-14, pos2, vel2, true, false, null, carcass_color);

    var pos3 = _transform.position + new Vector3(0.5f, 0.5f, 0.0f);
    var vel3 = knock_speed * GL.M_AngleToVector2(knock_angle + 90.0f);
    PT2.item_gen.CreateCarcass(UnityEngine.Random.value > 0.5f ? -12 : -13, pos3, vel3, true, true, null, carcass_color);

    var pos4 = _transform.position + new Vector3(-0.5f, 0.5f, 0.0f);
    var vel4 = knock_speed * GL.M_AngleToVector2(knock_angle - 90.0f);
    PT2.item_gen.CreateCarcass(UnityEngine.Random.value > 0.5f ? -12 : -13, pos4, vel4, true, false, null, carcass_color);

    if ( !is_half_a_zombot ) {
      var pos5 = _transform.position + new Vector3(0.5f, -0.5f, 0.0f);
      var vel5 = 1.5f * killing_knockback;
      PT2.item_gen.CreateCarcass(-15, pos5, vel5, true, false, null, carcass_color);

      var pos6 = _transform.position + new Vector3(-0.5f, -0.5f, 0.0f);
      var vel6 = -1.5f * killing_knockback;
      PT2.item_gen.CreateCarcass(-15, pos6, vel6, true, true, null, carcass_color);
    }
  }

  private bool _Zombot_AttackResult(Hurtbox.AttackResult attack_result) {
    bool attack_is_bomb = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB);


    // A red zombot lying down takes no damage. It is pushed by the knockback, shows a zero, and
    // stands up only when its revival countdown in _misc_counter has reached 0; one that started
    // asleep wakes on the first hit.
    if ( _type == WARRIOR_TYPE.ZOMBOT_RED && StateFn == _STATE_ZombotSleep ) {
      _velocity.y = attack_result.knock_back.y;
      _momentum_x = attack_result.knock_back.x;
      PT2.item_gen.DisplayNumber(_transform.position, 0, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_GRAY);
      if ( _misc_counter >= 0 ) _Zombot_GoToState(ZOMBOT_STATE.RISING);
      return false;
    }

       // --- Take damage
    if ( attack_is_bomb ) {
      // Bombs deal double damage to zombots, so 6 becomes 12, and the doubled value is both shown
      // and subtracted.
      attack_result.final_damage_transferred *= 2;
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED);
    } else {
      PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
    }

    hp -= attack_result.final_damage_transferred;

       // --- Die; write to memory; produce items and effects
    if ( hp <= 0 ) {
      // On defeat, the object code and the defeat command go to the save file before the effects
      // and loot.
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position); 
      PT2.camera_control.ActionShake(0.1f, 0.0625f, 2);
      GL.C_DisownStickies(_transform, 3, attack_result.knock_back);

      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260");

      string color = null;
      if ( _type == WARRIOR_TYPE.ZOMBOT_WHITE ) {
        PT2.item_gen.DropLoot(_transform.position, "P1_ZOMBOT_WHITE");
      } else if ( _type == WARRIOR_TYPE.ZOMBOT_RED ) {
        color = "ff384a";
        PT2.item_gen.DropLoot(_transform.position, "P1_ZOMBOT_RED");
      } else if ( _type == WARRIOR_TYPE.ZOMBOT_BROKEN ) {
        color = "ca8847";
        PT2.item_gen.DropLoot(_transform.position, "P1_ZOMBOT_BROKEN");
      }
      PT2.sound_g.PlayUncommonSfx("p1_zombot_shutoff", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP);

      // White zombots shatter when the knockback is at least 7 long or the hit was a bomb, whose
      // knockback is doubled first; weaker finishing blows leave one whole carcass.
      if ( _type == WARRIOR_TYPE.ZOMBOT_WHITE ) {
        if ( attack_result.knock_back.magnitude >= 7.0f || attack_is_bomb ) {
          if ( attack_is_bomb ) {
            attack_result.knock_back *= 2;
          }
          _Zombot_BreakIntoPieces(false, attack_result.knock_back, color);
        } else {
          PT2.item_gen.CreateCarcass(-16, _transform.position, 1.5f * attack_result.knock_back, true, attack_result.knock_back.x > 0, null, color);
        }
        this.gameObject.Recycle();
        return true;

      } else if ( _type == WARRIOR_TYPE.ZOMBOT_BROKEN ) {
        if ( attack_is_bomb ) {
          attack_result.knock_back *= 2;
        }
        _Zombot_BreakIntoPieces(true, attack_result.knock_back, color);
        this.gameObject.Recycle();
        return true;

      } else {
        // Red zombots are not removed. They drop back to SLEEPING with hp set to 40, and the -400
        // countdown is written after the transition because the transition zeroes the counter. The
        // knockback becomes vertical velocity plus double horizontal momentum.
        _aggro_count = 0;
        _aggroed = false;

        _velocity.y = attack_result.knock_back.y;
        _momentum_x = 2 * attack_result.knock_back.x;

        _Zombot_GoToState(ZOMBOT_STATE.SLEEPING);
        hp = 40;

        _misc_counter = -400;
        return true;
      }
    }


       // --- If the zombot is a broken one, this behavior is different
    if ( _type != WARRIOR_TYPE.ZOMBOT_BROKEN ) {
      // Broken zombots are not knocked back by hits they survive; the others get the knockback
      // with doubled horizontal momentum.
      _velocity.y = attack_result.knock_back.y;
      _momentum_x = 2 * attack_result.knock_back.x;
    }

       // --- Hurt pop and shake
    if ( attack_result.final_damage_transferred > 3 ) {
      // Only hits above 3 damage reach this shake and particle spill.
      PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.125f, 0.0625f, 0, false, LeanTweenType.linear, null, 0.0f, true);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260");
    }



       // -- If being hit from behind, then switch direction and look forward (if standing)
    if ( _type == WARRIOR_TYPE.ZOMBOT_BROKEN || _type == WARRIOR_TYPE.ZOMBOT_WHITE ) {
      // A knockback pointing the same way the zombot faces means the blow came from behind. An
      // idle or pacing white or broken zombot then turns its head, which looks backward for the
      // attacker.
      bool hit_from_behind = ( attack_result.knock_back.x > 0 && _transform.localScale.x > 0 ) || ( attack_result.knock_back.x < 0 && _transform.localScale.x < 0 );

      if ( hit_from_behind ) {
        if ( StateFn == _STATE_ZombotPace || StateFn == _STATE_ZombotIdle ) {
          _Zombot_GoToState(ZOMBOT_STATE.HEAD_TURN);
        }
      }

         // -- Apply aggro and move into the slashing attack state
    } else if ( StateFn == _STATE_ZombotIdle || StateFn == _STATE_ZombotPace || StateFn == _STATE_ZombotHeadTurn || StateFn == _STATE_ZombotHeadTurnAtk ) {
      // Red zombots hit while not already attacking start a run-up with a chain of three
      // follow-ups.
      _aggroed = true;
      _aggro_count = 3;
      _Zombot_GoToState(ZOMBOT_STATE.RUNUP_ATK1);
    }

    return false;
  }

  private bool _Kobold_AttackResult(Hurtbox.AttackResult attack_result) {
    PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
       // --- Take damage and die
    hp -= attack_result.final_damage_transferred;
    if ( hp <= 0 ) {
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position); 
      PT2.camera_control.ActionShake(0.1f, 0.0625f, 2);
      GL.C_DisownStickies(_transform, 3, attack_result.knock_back);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "6dcff6");
      PT2.sound_g.PlayUncommonSfx("p1_kobold_defeat", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1f, 0.1f));

      PT2.item_gen.CreateCarcass(-17, _transform.position, 1.2f * attack_result.knock_back );
      PT2.item_gen.DropLoot(_transform.position, "P1_KOBOLD");

      this.gameObject.Recycle();
      return true;
    }


       // --- Hurt pop and shake
    PT2.sound_g.PlayUncommonSfx("p1_kobold_pain", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, DIRECTION.UP, "6dcff6");

    // The kobold is thrown by the full knockback and turns against it, toward where the blow came
    // from.
    _velocity = new Vector3(attack_result.knock_back.x, attack_result.knock_back.y, 0);
    _transform.localScale = _velocity.x > 0 ? GL.flipped_x : Vector3.one;
    _Kobold_GoToState(KOBOLD_STATE.HURT);
    return false;
  }

  private bool _Bandit_AttackResult(Hurtbox.AttackResult attack_result) {
    PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
       // --- Take damage and die
    hp -= attack_result.final_damage_transferred;
    // Every hit also drains stagger_resistance. For ARCISH starting at 20, hits of 8 leave 12 and
    // then 4 without a flinch, and the third brings it to -4, which causes a flinch and a refill
    // to 20. Blue and red start at 0 and flinch on every hit.
    stagger_resistance -= attack_result.final_damage_transferred;
    if ( hp <= 0 ) {
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position); 
      PT2.camera_control.ActionShake(0.1f, 0.0625f, 2);
      GL.C_DisownStickies(_transform, 3, attack_result.knock_back);
      PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "6dcff6");
      if ( _type == WARRIOR_TYPE.BLUE_BANDIT ) {
        PT2.sound_g.PlayUncommonSfx("p1_bandit_defeat", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        PT2.item_gen.CreateCarcass(-6, _transform.position, 2.4f * attack_result.knock_back, true, attack_result.knock_back.x > 0);
        PT2.item_gen.DropLoot(_transform.position, "P1_BANDIT_BLUE");
      } else if ( _type == WARRIOR_TYPE.RED_BANDIT ) {
        PT2.sound_g.PlayUncommonSfx("p1_bandit_defeat", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        PT2.item_gen.CreateCarcass(-7, _transform.position, 2.4f * attack_result.knock_back, true, attack_result.knock_back.x > 0);
        PT2.item_gen.DropLoot(_transform.position, "P1_BANDIT_RED");
      } else if ( _type == WARRIOR_TYPE.ARCISH ) {
        PT2.sound_g.PlayUncommonSfx("p1_arc_defeat", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        PT2.item_gen.CreateCarcass(-9, _transform.position, 2.4f * attack_result.knock_back, true, attack_result.knock_back.x > 0);
        PT2.item_gen.DropLoot(_transform.position, "P1_ARC");
      }

      this.gameObject.Recycle();
      return true;
    }

    // --- Character-specific hurt velocities and pitch effects and stuff
    if ( _type == WARRIOR_TYPE.ARCISH ) {
      PT2.sound_g.PlayUncommonSfx("p1_arc_hurt", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
    } else {
      PT2.sound_g.PlayUncommonSfx("p1_bandit_hurt", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1f, 0.05f));
    }
    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2);
    PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, DIRECTION.UP, "6dcff6");

    if ( _type == WARRIOR_TYPE.ARCISH ) {
      // A hit that does not stagger still aggroes a passive ARCISH through AGGRO_IDLE; an aggroed
      // one just carries on.
      if ( stagger_resistance > 0 ) {
        if ( !_aggroed ) _Bandit_GoToState(BANDIT_STATE.AGGRO_IDLE);
        return false;
      }
      // Flinch knockback doubles the vertical part, so (3, 4) becomes (3, 8).
      _velocity = new Vector3(attack_result.knock_back.x, 2.0f * attack_result.knock_back.y, 0);
      _Bandit_GoToState(BANDIT_STATE.HURTING); 
      // The refill and the negative timer are written after the transition, which would otherwise
      // zero the timer.
      stagger_resistance = 20;
      _wait_time = -0.5f; // <---- delay hurting so that the player can progress a bit after the alert before being attacked
      return false;
    }

    _velocity = new Vector3(attack_result.knock_back.x, 2.0f * attack_result.knock_back.y, 0);
    _Bandit_GoToState(BANDIT_STATE.HURTING); 
    _wait_time = -0.5f; // <---- delay hurting so that the player can progress a bit after the alert before being attacked
    return false;
  }

  /// <summary>
  /// Each physics tick advances the state timer, runs the state, then applies gravity clamped to
  /// the terminal speed and moves through Mover2. StateFn is compared by identity elsewhere to find
  /// the current state, so it is assigned only in the GoToState methods. Time.deltaTime inside
  /// FixedUpdate gives the fixed step.
  /// </summary>
  void FixedUpdate() {
    _wait_time += Time.deltaTime;
    if ( StateFn != null ) {
      StateFn();
    }

    _velocity.y += _gravity * Time.deltaTime;
    if ( _velocity.y < _terminal_vy ) _velocity.y = _terminal_vy;

                 // --- Momentum is unaffected by movement in the x axis, and PEDESTALS
    if ( _momentum_x != 0.0f ) {
      // Momentum is added to the state's own x speed and loses 10% per tick. A momentum of 10
      // drops below 0.01 after 66 ticks and is then zeroed, which hands movement back to the plain
      // branch.
      _mover2.Move(new Vector3(Time.deltaTime * ( _velocity.x + _momentum_x ), Time.deltaTime * _velocity.y, 0.0f));
      _momentum_x *= 0.9f;
      if ( Mathf.Abs(_momentum_x) < .01f ) _momentum_x = 0.0f;

      // --- Everything else works normally
    } else {
      _mover2.Move(_velocity * Time.deltaTime);
    }
    // Hitting a ceiling or landing cancels vertical speed, so gravity does not build up while the
    // warrior stands on the ground.
    if ( _mover2.collision_info.above || _mover2.collision_info.below ) _velocity.y = 0;
  }

}
