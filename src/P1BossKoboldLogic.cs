/*
 * Runs a boss enemy as a state machine driven by FixedUpdate. Initialize_Kobold sets its stats and
 * enters the entrance state. _GoToState swaps the StateFn delegate and resets the shared timers,
 * and each FixedUpdate tick advances the clock, calls StateFn, then applies gravity, movement and
 * the poison tick. When a move or a hurt state ends, _GoToNextMove draws the next move from a
 * shuffled pool. Sprite events routed to InformEvent fire missiles, the slash hitbox and ship
 * messages; InformAttackResult turns a landed dash slash into a food theft, and
 * ReceiveAttackResult applies damage, stagger and defeat.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class P1BossKoboldLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
	/// <summary>
	/// States are grouped by move. The numbered steps of a move are entered in ascending order from
	/// the state functions, with two exceptions: KILL_DASH_3 loops back to KILL_DASH_2, and
	/// FAR_SNIPE_2 re-enters itself.
	/// </summary>
	private enum STATE {
		ENTRANCE_1,
		ENTRANCE_2,
		IDLE,
		HURT,

		SPIN_JUMP_FIRE_1,
		SPIN_JUMP_FIRE_2,
		SPIN_JUMP_FIRE_3,
		SPIN_JUMP_FIRE_4,

		FAR_SNIPE_1,
		FAR_SNIPE_2,

		KILL_DASH_1,
		KILL_DASH_2,
		KILL_DASH_3,
		KILL_DASH_X,

		STEAL_EAT_1,
		STEAL_EAT_2,
		STEAL_EAT_3,

		SHIP_BEAM_X,
		SHIP_DROP_X,
		SHIP_CRASH_X,
		BUSY_WAIT_IDLE,
		BUSY_WAIT_SWIPE,
	};
	/// <summary>
	/// Holds the ship variant most recently started. _STATE_Hurt reads it to return to busy
	/// waiting, and the FIRE sprite event reads it to pick its message. It is set to IDLE when the
	/// busy wait runs out, and until a ship move starts it holds the enum default, ENTRANCE_1.
	/// </summary>
	private STATE _ship_state;


	/// <summary>
	/// Warp points for _PerformCornerWarp. Indices 0 and 1 share the lower y and indices 2 and 3
	/// share the higher y, so a top-only warp looks at indices 2 and 3.
	/// </summary>
	private readonly static Vector3[] _corner_locations = new Vector3[] {
		new Vector3(51.5f, 61.4f),
		new Vector3(75.5f, 61.4f),
		new Vector3(51.5f, 69.4f),
		new Vector3(75.5f, 69.4f),
	};

	/// <summary>
	/// Source order for the move pool. _GoToNextMove copies only the first N entries, where N is
	/// _GetMoveListAccessLevel, so the position of a move here decides when it becomes available.
	/// </summary>
	private readonly static STATE[] move_list = new STATE[] {
		STATE.SPIN_JUMP_FIRE_1,
		STATE.KILL_DASH_1,
		STATE.FAR_SNIPE_1,
		STATE.SHIP_BEAM_X,
		STATE.SHIP_DROP_X,
	};

	/// <summary>
	/// Factor applied in every localScale assignment. The sign of localScale.x encodes facing:
	/// throughout this class a positive x goes with leftward motion and a flipped x with rightward
	/// motion.
	/// </summary>
	private float _SCALAR = 1.1f;
	/// <summary>
	/// Horizontal speed for the spin-jump run and for the jump itself.
	/// </summary>
	private float _WOLF_SPD = 8f;
	/// <summary>
	/// Extra seconds added to the end-of-move waits in _STATE_SpinJumpFire4 and _STATE_FarSnipe2.
	/// </summary>
	private float _WOLF_RECOVERY_LAG = 1.0f;

	/// <summary>
	/// Platform collider. It is unstuck from ground after teleports and supplies the ray origins in
	/// _WallCheckAndReverse.
	/// </summary>
	private BoxCollider2D    _platbox;
	private Hitbox           _hitbox;
	private Hurtbox          _hurtbox;

	/// <summary>
	/// Per-tick handler for the current state. It is assigned only in _GoToState, and the attack
	/// callbacks compare it by identity to tell which state is active.
	/// </summary>
	private Action StateFn;

	private Mover2        _mover2;
	private Animator      _anim;
	private SpriteRenderer _sprite;
	private Transform     _transform;

	private EnemyHealthHudLogic _my_health_bar;

	/// <summary>
	/// _velocity is the motion set by states. _momentum is a knockback nudge added on top in
	/// FixedUpdate and multiplied by 0.9 each tick.
	/// </summary>
	private Vector3 _velocity;
	private Vector3 _momentum;
	private int     hp;
	private int     max_hp;
	private float   _prev_dmg_time;
	/// <summary>
	/// Damage the boss absorbs before it is knocked into HURT. It is reset to 20 at every new move
	/// and lowered by each hit.
	/// </summary>
	private int     _stagger_resistance;

	/// <summary>
	/// Seconds since the last _GoToState; _misc_counter holds FixedUpdate ticks since then.
	/// _GoToState resets both, so each state function measures its own duration from zero.
	/// </summary>
	private float   _wait_time;
	private int     _misc_counter;
	/// <summary>
	/// Seconds left in a ship move's busy wait. It is set when a ship state is entered and counted
	/// down only in the two busy-wait states.
	/// </summary>
	private float   _ship_move_timer;
	private int     _stolen_item_id;
	/// <summary>
	/// Counts bad meals until poison sets in at 2. Once _is_poisoned is true, FixedUpdate reuses
	/// this counter as the poison tick counter.
	/// </summary>
	private int     _bad_food_counter;
	private bool    _is_poisoned;

	private string   _object_code;
	private string   _defeated_GIS;

	private float   _gravity;
	private float   _terminal_vy;

	private float _spin_fire_angle;
	private float _spin_fire_offset;

	/// <summary>
	/// Base dialogue line for _Speak. Steal lines use offsets 0 to 2, bad food uses 3 plus
	/// _bad_food_counter, and good food uses offsets 5 to 7.
	/// </summary>
	private int    csv_line_start = 499;

	/// <summary>
	/// Per-move hit tally: missiles fired during FAR_SNIPE and dashes made during KILL_DASH.
	/// _GoToNextMove zeroes it, and a landed dash slash adds 10.
	/// </summary>
	private int    _attack_count;

	/// <summary>
	/// Side of the target the previous dash started from. When both sides are open, the next dash
	/// alternates from it.
	/// </summary>
	private bool   _kill_dashed_right;
	private bool   _played_kill_dash_sfx;

	/// <summary>
	/// Set by the crash FIRE event. Until it is true, _GoToState turns every beam or drop request
	/// into SHIP_CRASH_X.
	/// </summary>
	private bool _crashed_cieling;





	/// <summary>
	/// Moves left in the current shuffled round. It is refilled only when empty.
	/// </summary>
	private List<STATE> move_pool;





	/// <summary>
	/// Caches components on this object and its children. Setting the SpriteEventScript client is
	/// what routes animation events to InformEvent.
	/// </summary>
	void Awake()
	{
		_velocity  = Vector3.zero;
		_transform = transform;
		_platbox   = GetComponent<BoxCollider2D>();
		_anim      = GetComponentInChildren<Animator>();
		_sprite    = _anim.GetComponent<SpriteRenderer>();
		_mover2    = GetComponent<Mover2>();

		GetComponentInChildren<SpriteEventScript>().client = this;
		_hurtbox = GetComponentInChildren<Hurtbox>();
		_hitbox  = GetComponentInChildren<Hitbox>();

		move_pool = new List<STATE>();
	}

	/// <summary>
	/// Requires Awake to have run, since it uses the cached mover, hurtbox, hitbox and transform.
	/// It sets the team and collision rule, 400 hp, defense 2 and the physics values, clears the
	/// poison and crash flags, and starts in ENTRANCE_1. The code and GIS strings are stored and
	/// used only on defeat.
	/// </summary>
	public void Initialize_Kobold(string object_code, string defeated_GIS)
	{
		gameObject.tag = GL.tag_enemy_ghost;
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

		_object_code   = object_code;
		_defeated_GIS  = defeated_GIS;
		_stagger_resistance = 0;

		max_hp         = hp = 400;
		_hurtbox.defense = 2;

		_wait_time = 0f;

		// Default fall acceleration and capped fall speed. Every _GoToState restores the -38, and
		// only the kill-dash states lower it.
		_gravity      = -38f;
		_terminal_vy  = -15f;
		_momentum     = Vector3.zero;

		_crashed_cieling  = false;

		_bad_food_counter = 0;
		_is_poisoned      = false;

		// The swipe stats used by the child hitbox. The slash sprite event later rewrites their
		// knockback angle to match facing.
		_hitbox.attack_stats = DB.AT_map["p1_kobold_boss_swipe"];

		_transform.localScale = (_SCALAR * Vector3.one);

		_GoToState(STATE.ENTRANCE_1);
		PT2.GIS_ProcessInstructions("alpha_fade,0,duration$0", Vector3.zero);
	}

	/// <summary>
	/// Central transition. It resets both timers and gravity and re-enables one-way platform
	/// collision before the switch, so a state that changes these keeps the change only until the
	/// next transition. Each case sets the animation and StateFn, and some cases also move, aim or
	/// launch the boss.
	/// </summary>
	private void _GoToState(STATE new_state)
	{
		_wait_time    = 0f;
		_misc_counter = 0;

		_gravity = -38f;

		// Target position from PT2.gale_script, captured before any case moves the boss.
		// old_position is not read in this method.
		Vector3 target_point = PT2.gale_script.GetTransform().position;
		Vector3 old_position = _transform.position;

		_mover2.ModifyCollisionRule(GL.mask_OWP, true);

		// The ceiling must be crashed first. For example, if the pool yields SHIP_DROP_X before
		// any crash, SHIP_CRASH_X runs instead.
		if (!_crashed_cieling) {
			if (new_state == STATE.SHIP_BEAM_X || new_state == STATE.SHIP_DROP_X) {
				new_state = STATE.SHIP_CRASH_X;
			}
		}

		switch (new_state)
		{
			case STATE.ENTRANCE_1:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.STARTUP_1);
				StateFn = _STATE_Entrance1;
			}
			break;
			case STATE.ENTRANCE_2:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.STARTUP_2);
				StateFn = _STATE_Entrance2;
			}
			break;
			case STATE.IDLE:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.IDLE);
				StateFn = _STATE_Idle;
			}
			break;
			case STATE.HURT:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.HURT);
				StateFn = _STATE_Hurt;
			}
			break;


			case STATE.SPIN_JUMP_FIRE_1:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.RUN);

				// Picks a random run direction, pairing the flipped scale with positive speed and
				// the plain scale with negative speed.
				if (UnityEngine.Random.value > 0.5f) {
					_transform.localScale = (_SCALAR * GL.flipped_x);
					_velocity.x = _WOLF_SPD;
				} else {
					_transform.localScale = (_SCALAR * Vector3.one);
					_velocity.x = -_WOLF_SPD;
				}

				StateFn = _STATE_SpinJumpFire1;
			}
			break;
			case STATE.SPIN_JUMP_FIRE_2:
			{
				_velocity = Vector3.zero;
				_anim.SetInteger(GL.anim, (int) eBossAnim.SPIN_JUMP_P_1);

				StateFn = _STATE_SpinJumpFire2;
			}
			break;
			case STATE.SPIN_JUMP_FIRE_3:
			{
				PT2.sound_g.PlayUncommonSfx("p1_axe_throw",
											_transform.position,
											1f,
											0.4f,
											1.6f,
											0f);
				// Jumps in the facing direction with an upward speed of 25. Collision with the
				// GL.mask_OWP layer is switched off for the airborne phase, and the next
				// _GoToState switches it back on.
				_velocity.x =  (_transform.localScale.x > 0) ? -_WOLF_SPD : _WOLF_SPD;
				_velocity.y = 25f;
				_anim.SetInteger(GL.anim, (int) eBossAnim.SPIN_JUMP_P_2);

				_mover2.ModifyCollisionRule(GL.mask_OWP, false);
				StateFn = _STATE_SpinJumpFire3;
			}
			break;
			case STATE.SPIN_JUMP_FIRE_4:
			{
				PT2.sound_g.PlayCommonSfx( 108, _transform.position,
										   1f,
										   0f,
										   0.7f,
										   0f );
				// Landing feedback: a camera shake and dust clouds on both sides of the boss's
				// feet.
				PT2.camera_control.ActionShake( 0.125f, 0.5f/ 32f, 2, 0 );
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD,
				                                 new Vector3(_transform.position.x - 0.4f, _transform.position.y - 0.75f, 0f),
				                                 -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false );
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD,
				                                 new Vector3(_transform.position.x + 0.4f, _transform.position.y - 0.75f, 0f),
				                                 -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false );

				_velocity.x = 0;
				_anim.SetInteger(GL.anim, (int) eBossAnim.SPIN_JUMP_P_3);
				StateFn = _STATE_SpinJumpFire4;
			}
			break;


			case STATE.FAR_SNIPE_1:
			{
				// Warps to whichever of all four corners is farthest from the target, then idles
				// for a second before sniping.
				_PerformCornerWarp( false );
				_anim.SetInteger(GL.anim, (int) eBossAnim.IDLE);
				StateFn = _STATE_FarSnipe1;
			}
			break;


			case STATE.SHIP_BEAM_X:
			case STATE.SHIP_DROP_X:
			case STATE.SHIP_CRASH_X:
			{
				_ship_state   = new_state;

				// Busy-wait length per variant: 6.5 s for beam, 5 s for drop and 5.5 s for crash.
				// The countdown starts only after _STATE_ProgramShip hands off to BUSY_WAIT_IDLE.
				if (_ship_state == STATE.SHIP_BEAM_X) {
					_ship_move_timer = 6.5f;
				} else if (_ship_state == STATE.SHIP_DROP_X) {
					_ship_move_timer = 5f;
				} else {
					_ship_move_timer = 5.5f;
				}

				// The beam variant chooses only between the two higher corners; drop and crash may
				// use any corner.
				if (new_state == STATE.SHIP_BEAM_X) {
					_PerformCornerWarp( true );
				} else {
					_PerformCornerWarp( false );
				}

				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep",
											_transform.position,
											1f,
											0.4f,
											1.2f,
											0f);
				_anim.SetInteger( GL.anim, (int) eBossAnim.SHIP_P_1 );
				StateFn = _STATE_ProgramShip;
			}
			break;
			case STATE.BUSY_WAIT_IDLE:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.IDLE);
				StateFn = _STATE_BusyWaitIdle;
			}
			break;
			case STATE.BUSY_WAIT_SWIPE:
			{
				// Warning cue of a symbol and two sounds before the SLASH_X animation. Its sprite
				// events play the actual swipe.
				PT2.item_gen.DisplaySymbol( _transform.position + Vector3.up, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_RED, null );
				PT2.sound_g.PlayUncommonSfx("p1_alert",
											_transform.position,
											1f,
											0.5f,
											1f,
											0f);
				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep",
											_transform.position,
											1f,
											0.4f,
											1.2f,
											0f);
				_anim.SetInteger( GL.anim, (int) eBossAnim.SLASH_X );
				StateFn = _STATE_BusyWaitSwipe;
			}
			break;


			case STATE.FAR_SNIPE_2:
			{
				// Faces the target and restarts the missile animation from time 0. Re-entering
				// this state from _STATE_FarSnipe2 therefore replays the shot, and the SHOOT
				// sprite event does the firing.
				_transform.localScale = (target_point.x > _transform.position.x) ? (_SCALAR * GL.flipped_x) : (_SCALAR * Vector3.one);
				_velocity.x = 0;
				_anim.SetInteger(GL.anim, (int) eBossAnim.MISSILE_P);
				_anim.ForceStateNormalizedTime(0f);
				StateFn = _STATE_FarSnipe2;
			}
			break;


			case STATE.KILL_DASH_1:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.KILL_DASH_P_1);

				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep",
											_transform.position,
											1f,
											0.4f,
											1.2f,
											0f);
				StateFn = _STATE_KillDash1;
			}
			break;
			case STATE.KILL_DASH_2:
			{
				// Teleports beside the target. If ground blocks both sides, the dash is dropped
				// and the next move starts; the return keeps the rest of this case from
				// overwriting that move's StateFn.
				bool res = _ChooseKillDashLocation( STATE.KILL_DASH_2 );
				if (!res) {
					_GoToNextMove();
					return;
				}

				_velocity.y = 0;
				// Low gravity keeps the boss close to the target's height during the wind-up.
				_gravity    = -3f;
				_anim.SetInteger(GL.anim, (int) eBossAnim.KILL_DASH_2);
				_anim.ForceStateNormalizedTime(0f);

				PT2.juicer.J_ShakeZero( _sprite.transform, 0.5f, 1f/16, LeanTweenType.linear );
				PT2.juicer.J_BCFlashAdvanced( _sprite, false, GL.C_HexToColor("f21cff", 255), Color.white, 0.5f, 4, LeanTweenType.linear );
				// Cleared here so _STATE_KillDash2 plays the slash sound once per dash.
				_played_kill_dash_sfx = false;

				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_unsheathe",
											_transform.position,
											1f,
											0.5f,
											1f,
											0f);
				StateFn = _STATE_KillDash2;
			}
			break;
			case STATE.KILL_DASH_3:
			{
				// The dash covers up to 10 units in the facing direction, shortened to stop 1 unit
				// before any ground hit in that range. For example, ground 4 units to the left
				// with a positive scale gives dist = -(4 - 1) = -3.
				float dist;

				if (_transform.localScale.x > 0)
				{
					_velocity.x = -8f;
					dist = -10f;

					// Backup last
					RaycastHit2D left_hit = Physics2D.Raycast(_transform.position,
					                                          -Vector2.right,
					                                          -dist,
					                                          GL.mask_GROUND);
					if (left_hit) {
						dist = -1f * (left_hit.distance - 1f);
					}

				}
				else
				{
					_velocity.x = 8f;
					dist = 10f;

					// Backup last
					RaycastHit2D left_hit = Physics2D.Raycast(_transform.position,
					                                          Vector2.right,
					                                          dist,
					                                          GL.mask_GROUND);
					if (left_hit) {
						dist = left_hit.distance - 1f;
					}
				}

				_transform.position = new Vector3(_transform.position.x + dist,
				                                  _transform.position.y,
				                                  0f);

				// The hitbox spans from the start point to 2 units past the landing spot. For
				// example, starting at x 60 and dashing right the full 10 to x 70 gives
				// new_position 72 and a 12 by 1.5 box centred at x 66, lasting 0.1.
				Vector3 new_position = new Vector3( _transform.position.x +(_transform.localScale.x > 0 ? -2f : 2f),
				                                    _transform.position.y,
				                                    0f );

				// The teleport can end inside ground, so the collider is unstuck before the trail
				// is drawn.
				GL.C_UnstickPlatbox( _platbox, GL.mask_GROUND );
				_ShowWarpEffects( old_position, true );

				float distance = Mathf.Abs(new_position.x - old_position.x);
				PT2.item_gen.BorrowHitbox( 0.1f,
				                           true,
				                           Vector3.Lerp(old_position, new_position, 0.5f),
				                           new Vector2(distance, 1.5f),
				                           DB.AT_map["p1_kobold_boss_slash"],
				                           _transform,
				                           Hitbox.TEAM_ORIENTATION.ENEMY,
				                           0f );

				_velocity.y = 0;
				_gravity = -3f;
				_anim.SetInteger(GL.anim, (int) eBossAnim.SLASH_1_2);

				PT2.juicer.J_BCFlashAdvanced( _sprite, false, GL.C_HexToColor("f21cff", 255), Color.white, 0.5f, 4, LeanTweenType.linear );

				// Each dash counts once, and _STATE_KillDash3 loops back to KILL_DASH_2 until
				// three have been made.
				_attack_count ++;
				StateFn = _STATE_KillDash3;
			}
			break;


			case STATE.KILL_DASH_X:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.IDLE);
				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh",
											_transform.position,
											1f,
											0.4f,
											1f,
											0f);
				// Reuses the post-meal wait: after 2 s it re-enables the hurtbox that
				// InformAttackResult turned off, then starts the next move.
				StateFn = _STATE_StealEat3;
			}
			break;


			case STATE.STEAL_EAT_1:
			{
				_anim.SetInteger(GL.anim, (int) eBossAnim.IDLE);
				_Speak("steal_success");

				// Moves the stolen item sprite to the target, so _STATE_StealEat1 can pull it from
				// there to the boss.
				PT2.director.name_transform_map["stolen_item"].position = target_point;

				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh",
											_transform.position,
											1f,
											0.4f,
											1f,
											0f);
				StateFn = _STATE_StealEat1;
			}
			break;
			case STATE.STEAL_EAT_2:
			{
				_velocity.x = 0;
				StateFn = _STATE_StealEat2;
			}
			break;
			case STATE.STEAL_EAT_3:
			{
				// Splits the item's effect string on commas and takes the entry after the first
				// "hp" as the change; with no such entry the change stays 5. For example, "hp,-10"
				// gives -10 and takes the bad-food branch.
				ItemGridLogic.ItemOrToolDef stats = DB.ITEM_DEFS[_stolen_item_id];

				int hp_change_amt = 5;

				var str = stats.Get_EFFECTs();
				string[] effects = str.Split(new char[] { ',' });

				for (int i = 0; i < effects.Length; i += 1)
				{
					if (effects[i] == "hp")
					{
						hp_change_amt = int.Parse(effects[i+1]);
						break;
					}
				}

				// A zero or negative change counts as bad food.
				if (hp_change_amt > 0)
				{
					_anim.SetInteger(GL.anim, (int) eBossAnim.IDLE);

					_Speak("good_food");
					PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_good_food",
												_transform.position,
												1f,
												0.4f,
												1f,
												0f);

					// Healing is capped at max_hp before the health bar and the green number are
					// updated.
					hp += hp_change_amt;
					if (hp > max_hp) {
						hp = max_hp;
					}

					if (_my_health_bar != null) {
						_my_health_bar.UpdateHealth( hp, max_hp, false );
					}

					PT2.item_gen.DisplayNumber( _transform.position, hp_change_amt, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN, null )
						.MOD_AddDuration( 0.5f ).MOD_SetGoalScaleSize( 1f );
					PT2.sound_g.PlayGlobalCommonSfx( 161 );
				}
				else
				{
					hp += hp_change_amt;
					if (_my_health_bar != null) {
						_my_health_bar.UpdateHealth( hp, max_hp, true );
					}

					PT2.item_gen.DisplayNumber( _transform.position, -hp_change_amt, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED, null );
					_anim.SetInteger(GL.anim, (int) eBossAnim.HURT);

					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, 0.1f * Vector2.one, DIRECTION.UP, "00a651", false);
					_Speak("bad_food");

					PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_bad_food",
												_transform.position,
												1f,
												0.4f,
												1f,
												0f);

					// The second bad meal poisons the boss. From then on, FixedUpdate takes over
					// the counter for the poison tick.
					if (!_is_poisoned)
					{
						_bad_food_counter ++;
						if (_bad_food_counter >= 2) {
							_is_poisoned = true;
						}
					}
				}

				StateFn = _STATE_StealEat3;
			}
			break;
		}
	}

	/// <summary>
	/// Slides to a stop on the ground. After 1 s and once grounded, it either resumes the ship
	/// wait, if a ship move was in progress, or draws the next move.
	/// </summary>
	private void _STATE_Hurt()
	{
		if (_mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}

		if (_wait_time > 1f && _mover2.collision_info.below)
		{
			GL.C_UnstickPlatbox( _platbox, GL.mask_GROUND );

			if (_ship_state == STATE.SHIP_BEAM_X || _ship_state == STATE.SHIP_CRASH_X || _ship_state == STATE.SHIP_DROP_X) {
				_GoToState( STATE.BUSY_WAIT_IDLE );
				// Beam returns to a top corner and the other ship variants to any corner.
				// _ship_move_timer is not reset, so the wait continues from where the hit
				// interrupted it.
				_PerformCornerWarp( _ship_state == STATE.SHIP_BEAM_X );
			} else {
				_GoToNextMove();
			}
		}
	}


	// ================================= MOVES =================================
	private void _STATE_Entrance1()
	{
		// Waits until an 8 by 8 sight box on either side finds something on the player mask.
		Collider2D result = GL.E_SightBox( _transform.position, new Vector2(8f, 8f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER );
		if (result != null) {
			_GoToState( STATE.ENTRANCE_2 );
		}
	}

	private void _STATE_Entrance2()
	{
		// Tick-timed intro: the music comes up at tick 25, the health bar appears at tick 35
		// showing the current fill, and the laugh plays at tick 50. The first move starts after
		// 1.85 s.
		_misc_counter ++;
		if (_misc_counter == 25) {
			PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 1f, 1f, true);
		}
		if (_misc_counter == 35) {
			_my_health_bar = PT2.item_gen.GetEnemyHealthBar( 0, "ff0000", hp / (float)max_hp, true, true );
		}
		if (_misc_counter == 50) {
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_laugh",
										_transform.position,
										1f,
										0.4f,
										1f,
										0f);
		}
		if (_wait_time > 1.85f) {
			_GoToNextMove();
		}
	}

	private void _STATE_Idle()
	{
		if (_mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		}

		if (_wait_time > 1f) {
			_GoToNextMove();
		}
	}


	private void _STATE_SpinJumpFire1()
	{
		// Turns around at walls while running.
		_WallCheckAndReverse();


		// Fires on every 21st tick, because the counter passes 20 and resets to 0. The angle is
		// 180 when the scale is positive and 0 otherwise.
		_misc_counter ++;
		if (_misc_counter > 20)
		{
			_misc_counter = 0;
			_ShootBeam( _transform.localScale.x > 0 ? 180f : 0f, 2f );
		}

		if (_wait_time > 3f) {
			_GoToState( STATE.SPIN_JUMP_FIRE_2 );
		}
	}

	private void _STATE_SpinJumpFire2()
	{
		if (_wait_time > 0.3f) {
			_GoToState( STATE.SPIN_JUMP_FIRE_3 );
		}
	}

	private void _STATE_SpinJumpFire3()
	{
		_WallCheckAndReverse();

		_misc_counter ++;
		// Fan of shots. At tick 11 the start angle and step are fixed by facing; after 0.25 s,
		// every 4th tick fires and turns by the step. For example, a positive scale gives 180,
		// 200, 220 and so on.
		if (_misc_counter == 11)
		{
			if (_transform.localScale.x > 0) {
				_spin_fire_angle = 180f;
				_spin_fire_offset = 20f;
			} else {
				_spin_fire_angle = 360f;
				_spin_fire_offset = -20f;
			}
		}

		if (_wait_time > 0.25f && _misc_counter % 4 == 0)
		{
			_ShootBeam( _spin_fire_angle, 1.5f );
			_spin_fire_angle += _spin_fire_offset;
		}

		// Landing is not checked during the first 0.2 s of the jump.
		if (_wait_time > 0.2f && _mover2.collision_info.below) {
			_GoToState( STATE.SPIN_JUMP_FIRE_4 );
		}
	}

	private void _STATE_SpinJumpFire4()
	{
		if (_wait_time > (0.3f + _WOLF_RECOVERY_LAG)) {
			_GoToNextMove();
		}
	}


	private void _STATE_FarSnipe1()
	{
		if (_wait_time > 1f) {
			_GoToState( STATE.FAR_SNIPE_2 );
		}
	}

	private void _STATE_FarSnipe2()
	{
		// Waits 1.6 s per shot and re-enters FAR_SNIPE_2 until _ShootMissile has counted four
		// missiles.
		if (_wait_time > (0.6f + _WOLF_RECOVERY_LAG))
		{
			if (_attack_count >= 4) {
				_GoToNextMove();
			} else {
				_GoToState( STATE.FAR_SNIPE_2 );
			}
		}
	}


	private void _STATE_ProgramShip()
	{
		// Three-second programming phase. The KATASH and FIRE sprite events handled in InformEvent
		// belong to the ship animation.
		if (_wait_time > 3f) {
			_GoToState( STATE.BUSY_WAIT_IDLE );
		}
	}

	private void _STATE_BusyWaitIdle()
	{
		// When the wait expires, the ship move ends and _ship_state becomes IDLE, so a later hurt
		// no longer returns here.
		_ship_move_timer -= Time.deltaTime;
		if (_ship_move_timer <= 0) {
			_ship_state = STATE.IDLE;
			_GoToNextMove();
			return;
		} else {
			_velocity.x *= 0.85f;
		}

		_misc_counter ++;
		// Every 10 ticks, checks a 4.5 by 1 box on either side for the player and answers with a
		// swipe.
		if (_misc_counter % 10 == 0)
		{
			Collider2D result = GL.E_SightBox( _transform.position, new Vector2(4.5f, 1f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER );
			if (result != null) {
				_GoToState( STATE.BUSY_WAIT_SWIPE );
			}
		}
	}

	private void _STATE_BusyWaitSwipe()
	{
		// The ship timer keeps running through the swipe, but expiry is checked only back in
		// _STATE_BusyWaitIdle.
		_ship_move_timer -= Time.deltaTime;
		_misc_counter ++;
		// At tick 15 the boss turns to face the target, mid-swipe.
		if (_misc_counter == 15) {
			_transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? (_SCALAR * GL.flipped_x) : (_SCALAR * Vector3.one);
		}

		if (_wait_time > 2f) {
			_GoToState( STATE.BUSY_WAIT_IDLE );
		}
	}


	private void _STATE_KillDash1()
	{
		// Friction is 0.85 per tick on the ground and 0.96 in the air during the 0.7 s prep.
		if (_mover2.collision_info.below) {
			_velocity.x *= 0.85f;
		} else {
			_velocity.x *= 0.96f;
		}

		if (_wait_time > 0.7f) {
			_GoToState( STATE.KILL_DASH_2 );
		}
	}

	private void _STATE_KillDash2()
	{
		float wind_up_time = 0.5f;

		// The sound leads the dash by 0.2 s: with a 0.5 s wind-up it plays once _wait_time passes
		// 0.3 s.
		if (!_played_kill_dash_sfx && _wait_time > (wind_up_time - 0.2f))
		{
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash",
										_transform.position,
										1f,
										0.5f,
										GL.M_RandomPitch(1f, 0.1f),
										0f);
			_played_kill_dash_sfx = true;
		}

		if (_wait_time > wind_up_time) {
			_GoToState( STATE.KILL_DASH_3 );
		}
	}

	private void _STATE_KillDash3()
	{
		_velocity.x *= 0.9f;

		_misc_counter ++;
		// While grounded, puffs dust behind the boss every 4th tick up to tick 20.
		if (_misc_counter < 21 && _misc_counter % 4 == 0 && _mover2.collision_info.below)
		{
			if (_transform.localScale.x < 0) {
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD,
				                                 new Vector3(_transform.position.x - 0.3f, _transform.position.y - 0.6f, 0f),
				                                 -1, 0.7f * Vector2.one, DIRECTION.LEFT, "000000", false );
			} else {
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD,
				                                 new Vector3(_transform.position.x + 0.3f, _transform.position.y - 0.6f, 0f),
				                                 -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "000000", false );
			}
		}

		// While fewer than three dashes are done, the boss returns to KILL_DASH_2 after 0.6 s.
		// After the third it waits until 2 s and then starts the next move.
		if (_wait_time > 0.6f && _attack_count < 3) {
			_GoToState( STATE.KILL_DASH_2 );
		}
		else if (_wait_time > 2f) {
			_GoToNextMove();
		}
	}


	private void _STATE_StealEat1()
	{
		_velocity.x *= 0.9f;

		Transform target_trans = PT2.director.name_transform_map["stolen_item"].transform;
		// The item follows elastically toward 1 unit above the boss. The lerp amount is _wait_time
		// / 2 capped at 1, so 0.5 at 1 s and 1 from 2 s on.
		float lerp_amt = _wait_time / 2f;
		if (lerp_amt > 1f) {
			lerp_amt = 1f;
		}

		GL.C_ElasticMoveTransform( target_trans, new Vector3(_transform.position.x, _transform.position.y + 1f, 0f), lerp_amt, false );


		if (_wait_time > 2f) {
			_GoToState( STATE.STEAL_EAT_2 );
		}
	}

	private void _STATE_StealEat2()
	{
		// Pulls the item into the boss for 24 ticks. On tick 25 it plays the chomp, sprays sparks
		// and parks the item at the origin.
		_misc_counter ++;
		if (_misc_counter < 25)
		{
			Transform target_trans = PT2.director.name_transform_map["stolen_item"].transform;
			GL.C_ElasticMoveTransform( target_trans, _transform.position, 0.1f, false );
		}

		if (_misc_counter == 25)
		{
			PT2.sound_g.PlayGlobalUncommonSfx("p1_chomp");

			Transform target_trans = PT2.director.name_transform_map["stolen_item"].transform;
			for (int i = 0; i < 4; i += 1)
			{
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.SPARK_DROPS,
				                                 target_trans.position,
				                                 0, Vector2.zero, DIRECTION.UP, "00ffff" );
			}
			target_trans.position = Vector3.zero;
		}

		if (_wait_time > 1f) {
			_GoToState( STATE.STEAL_EAT_3 );
		}
	}

	private void _STATE_StealEat3()
	{
		_velocity.x *= 0.9f;

		if (_wait_time > 2f) {
			// Restores the hurtbox that was disabled when the slash connected.
			_hurtbox.Activate( true, 0f, 0f );
			_GoToNextMove();
		}
	}






	/// <summary>
	/// Takes one random edible item from the inventory, preferring healing ones, and returns false
	/// when nothing edible is held. The filter results are indices into the list from FetchData,
	/// which is how selected_i becomes an item id.
	/// </summary>
	private bool _StealFood()
	{
		int[] results = PT2.save_file.FilterInventoryString( "ACT1,EAT", null );
		if (results.Length == 0) {
			return false;
		}

		int[] healing_results = PT2.save_file.FilterInventoryEnum( SaveFile.ITEM_FILTER_TYPE.HEALING, results );

		int selected_i;
		if (healing_results.Length > 0)
		{
			selected_i = healing_results[ UnityEngine.Random.Range(0, healing_results.Length) ];
		}
		else
		{
			selected_i = results[ UnityEngine.Random.Range(0, results.Length) ];
		}

		_stolen_item_id = PT2.save_file.FetchData( MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, true )[selected_i];
		PT2.save_file.RemoveItemToolOrStatusIdFromInventory( _stolen_item_id, 1 );

		// Shows the stolen item's own sprite on the shared "stolen_item" transform.
		PT2.director.name_transform_map["stolen_item"].GetComponent<SpriteRenderer>().sprite = PT2.sprite_lib.all_item_sprites[DB.ITEM_DEFS[_stolen_item_id].graphic_id];
		PT2.sound_g.PlayCommonSfx(157, _transform.position, 1f, 0f, 1f, 0.5f);

		// The translated message is a format string, and the stolen item's name fills its
		// placeholder.
		string dialogue = DB.TRANSLATE_map["ITEM_STOLEN"];
		dialogue = string.Format( dialogue, DB.ITEM_DEFS[_stolen_item_id].item_name );
		PT2.display_messages.DisplayMessage( dialogue, DisplayMessagesLogic.MSG_TYPE.GALE_MINUS_STATUS );

		return true;
	}

	/// <summary>
	/// Maps an action to a dialogue line. Steal gives 499 to 501, bad food gives 502 plus
	/// _bad_food_counter, and good food gives 504 to 506; any other action throws. Random.Range on
	/// ints excludes its upper bound, so each Range(0, 3) yields 0 to 2.
	/// </summary>
	private void _Speak(string action)
	{
		int line_number = 0;

		if (action == "steal_success") {
			line_number = csv_line_start + UnityEngine.Random.Range(0, 3);
		}
		else
		if (action == "good_food") {
			line_number = (csv_line_start + 5) + UnityEngine.Random.Range(0, 3);
		}
		else
		if (action == "bad_food") {
			line_number = (csv_line_start + 3) + _bad_food_counter;
		}
		else {
			throw new Exception("Unrecognized 'Speak' action request! Culprit : " + action);
		}

		// Closes any open dialogue first, so the new line replaces it.
		PT2.director.CloseAllDialoguers();
		PT2.director.StartCommand( line_number, _transform, false );
	}


	/// <summary>
	/// Handles only KILL_DASH_2; any other request throws. It checks for ground within 5 units on
	/// each side of the target, picks an open side and alternates when both are open, then moves
	/// the boss 5 units to that side at the target's height. It returns false and leaves the boss
	/// in place when both sides are blocked.
	/// </summary>
	private bool _ChooseKillDashLocation(STATE function)
	{
		Vector3 target_point  = PT2.gale_script.GetTransform().position;
		Vector3 old_position  = _transform.position;

		switch (function)
		{
			case STATE.KILL_DASH_2:
			{
				bool check_r = true;
				bool check_l = true;
				RaycastHit2D result;

				result = Physics2D.Raycast( target_point,
				                            Vector2.right, 5f,
				                            GL.mask_GROUND );
				if (result) {
					check_r = false;
				}

				result = Physics2D.Raycast( PT2.gale_script.GetTransform().position,
				                            -Vector2.right, 5f,
				                            GL.mask_GROUND );
				if (result) {
					check_l = false;
				}

				if (!check_l && !check_r) {
					return false;
				}

				bool destination_is_right = false;
				if (check_l && check_r) {
					destination_is_right = !_kill_dashed_right;
				} else if (check_r) {
					destination_is_right = true;
				}

				_kill_dashed_right = destination_is_right;
				_transform.position = new Vector3(target_point.x + (destination_is_right ? 5f : -5f),
				                                  target_point.y,
				                                  0f);
			}
			break;

			default:
				throw new Exception("Unimplemented FUNCTION was requested of 'ChooseNewLocation'! Culprit: " + function);
		}

		GL.C_UnstickPlatbox( _platbox, GL.mask_GROUND );
		_ShowWarpEffects( old_position, false );
		return true;
	}


	/// <summary>
	/// Teleports to the corner farthest from the target, scanning all four corners or only indices
	/// 2 and 3; a tie keeps the earlier corner. For example, a target at (55, 62) gives distances
	/// of about 3.6, 20.5, 8.2 and 21.8, so corner 3 wins in both modes. The boss then faces the
	/// target and stops horizontally.
	/// </summary>
	private void _PerformCornerWarp( bool top_corners_only )
	{
		Vector3 old_position = _transform.position;

		Vector3 target_point = PT2.gale_script.GetTransform().position;
		int destination_id = (top_corners_only) ? 2 : 0;
		float distance = Vector2.Distance(_corner_locations[destination_id], target_point);

		for (int i = (top_corners_only ? 3 : 1); i < _corner_locations.Length; i += 1)
		{
			float curr_distance = Vector2.Distance(_corner_locations[i], target_point);
			if (curr_distance > distance) {
				destination_id = i;
				distance = curr_distance;
			}
		}

		_transform.position = _corner_locations[destination_id];
		_ShowWarpEffects( old_position, false );

		_transform.localScale = (target_point.x > _transform.position.x) ? (_SCALAR * GL.flipped_x) : (_SCALAR * Vector3.one);
		_velocity.x = 0;
	}


	/// <summary>
	/// Draws the teleport trail. The slash variant always draws a line, eight lingering particles
	/// and three after-images between the two points. The plain variant does nothing for moves
	/// shorter than 0.25; otherwise it adds an after-image and the warp sound, turns the boss
	/// toward the target and draws the line twice.
	/// </summary>
	private void _ShowWarpEffects( Vector3 old_position, bool using_warp_slash )
	{
		if (using_warp_slash)
		{
			PT2.p_g.GenerateClineParticles( ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, 
			                                old_position, _transform.position );

			for (int i = 0; i < 8; i += 1) {
				Vector3 lerp_pos = Vector3.Lerp(old_position, _transform.position, (float)i/8f);
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.LINGERING_PARTICLE, lerp_pos, 0, Vector2.one, DIRECTION.UP, "a863db" );
			}

			DIRECTION dir = (_transform.localScale.x > 0) ? DIRECTION.LEFT : DIRECTION.RIGHT;
			for (int i = 0; i < 3; i += 1) {
				Vector3 lerp_pos = Vector3.Lerp(old_position, _transform.position, (float)i/3f);
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.AFTER_IMAGE, lerp_pos, 0, Vector2.zero, dir, "f21cff" );
			}
		}
		else
		{
			if (Vector2.Distance(old_position, _transform.position) < 0.25f) {
				return;
			}

			DIRECTION old_dir = (_transform.localScale.x > 0) ? DIRECTION.LEFT : DIRECTION.RIGHT;
			PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.AFTER_IMAGE,
			                                 old_position, 1, Vector2.zero,
			                                 old_dir, "a863db" );

			PT2.sound_g.PlayUncommonSfx("p1_kobold_warp2",
										_transform.position,
										1f,
										0.5f,
										1f,
										0f);

			_transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? (_SCALAR * GL.flipped_x) : (_SCALAR * Vector3.one);
			PT2.p_g.GenerateClineParticles( ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, old_position, _transform.position );
			PT2.p_g.GenerateClineParticles( ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, old_position, _transform.position );

			for (int i = 0; i < 8; i += 1) {
				Vector3 lerp_pos = Vector3.Lerp(old_position, _transform.position, (float)i/8f);
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.LINGERING_PARTICLE, lerp_pos, 0, Vector2.one, DIRECTION.UP, "a863db" );
			}
		}
	}


	/// <summary>
	/// Fires one missile aimed at the target from 1.5 units away and counts it in _attack_count,
	/// which _STATE_FarSnipe2 checks to end the move after four.
	/// </summary>
	private void _ShootMissile()
	{

		_attack_count ++;

		PT2.sound_g.PlayCommonSfx( 116, _transform.position,
								   1f,
								   0.2f,
								   GL.M_RandomPitch(0.9f, 0.1f),
								   0f );

		// The aim is recomputed from positions at the moment of the SHOOT event, not when the
		// state began.
		float   gun_angle   = GL.M_Vector2ToAngle(PT2.gale_script.GetTransform().position - _transform.position);
		Vector3 target_pos  = GL.M_GetPointOnCircle(_transform.position, 1.5f, gun_angle);
		Vector2 dir_vector2 = GL.M_AngleToVector2( gun_angle );

		ProjectileLogic cast = PT2.item_gen.SummonProjectile(target_pos);
		cast.SetProjectileType( ProjectileLogic.PROJECTILE_TYPE.P1_KOBOLD_MISSILE );
		cast.SetMovement( ProjectileLogic.PROJECTILE_MOVE.STRAIGHT_BUILDUP,
		                  30f * dir_vector2,
		                  gun_angle, 0f, 1.25f,
		                  dir_vector2.x > 0,
		                  -15f, 0f );
		// Advances the new missile before it is shown, and the spark particles are placed at the
		// advanced position.
		cast.SimulateForward( 0, true, 2f );

		PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.SPARK_RAYS,
		                                 cast.transform.position,
		                                 0, dir_vector2, DIRECTION.UP, GL.red_color );

		PT2.juicer.J_RotateSineWobble( _sprite.transform, 0.25f, 6f, 1, _transform.localScale.x > 0, LeanTweenType.linear );
	}


	/// <summary>
	/// Spawns a straight bullet bullet_displacement units out along gun_angle, with a velocity of
	/// 20 times that angle's direction vector.
	/// </summary>
	private void _ShootBeam( float gun_angle, float bullet_displacement = 1.5f )
	{
		Vector3 target_pos  = GL.M_GetPointOnCircle(_transform.position, bullet_displacement, gun_angle);

		PT2.sound_g.PlayCommonSfx( 113, _transform.position,
								   1f,
								   0.2f,
								   GL.M_RandomPitch(0.9f, 0.1f),
								   0f );

		Vector2 dir_vector2 = GL.M_AngleToVector2( gun_angle );
		PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.SINGLE_SPARK_RAY, target_pos, 0, dir_vector2, DIRECTION.NONE, GL.red_color, false );

		ProjectileLogic cast = PT2.item_gen.SummonProjectile(target_pos);
		cast.SetProjectileType( ProjectileLogic.PROJECTILE_TYPE.P1_KATASH_BULLET );
		cast.SetMovement( ProjectileLogic.PROJECTILE_MOVE.STRAIGHT,
		                  20f * dir_vector2,
		                  gun_angle, 0f, 0f,
		                  true, 0f, 0f );
	}


	/// <summary>
	/// Casts 4 rays 0.2 units ahead, spread between two front corners of the platbox, against
	/// ground. On a hit it reverses the horizontal speed and flips the facing.
	/// </summary>
	private void _WallCheckAndReverse()
	{
		bool goes_right = _velocity.x > 0;
		Vector2 origin_pos = GL.C_GetBoxCorner(_platbox, goes_right, true, 0f, 0f);
		Vector2 origin_pos_top = GL.C_GetBoxCorner(_platbox, goes_right, false, 0f, 0.25f);

		RaycastHit2D result = GL.C_CastMultiRays( origin_pos, origin_pos_top,
		                                          new Vector2((goes_right ? 0.2f : -0.2f), 0f),
		                                          GL.mask_GROUND, 4 );
		if (result) {
			_velocity.x *= -1f;
			_transform.localScale = (_transform.localScale.x > 0) ? (_SCALAR * GL.flipped_x) : (_SCALAR * Vector3.one);
		}
	}


	
	// ============================= EVENT HANDLERS ============================
	public void InformStringEvent(string message)
	{

	}

	/// <summary>
	/// Animation events set the timing of attacks, so the missile, slash and ship messages happen
	/// at fixed frames of each animation.
	/// </summary>
	public void InformEvent(int event_id)
	{
		switch (event_id)
		{
			case (int) eSpriteEvent.END:
				_anim.SetInteger(GL.anim, (int) eBossAnim.IDLE);
				break;

			case (int) eSpriteEvent.FOOTSTEPS:
				GL.E_PlayFootstepSfx( _transform.position, 1f,
				                      GL.M_RandomPitch(1f, 0.1f),
				                      0.5f, false, 0, false, 2f );
				break;

			case (int) eSpriteEvent.SHOOT:
				_ShootMissile();
				break;

			case (int) eSpriteEvent.ACTIVATE_HITBOX:
				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash_prep",
											_transform.position,
											1f,
											0f,
											0.7f,
											0f);
				_anim.SetInteger(GL.anim, (int) eBossAnim.SLASH_2);
				break;

			case (int) eSpriteEvent.ACTIVATE_SLASH_HITBOX:
			{
				PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_slash",
											_transform.position,
											1f,
											0.5f,
											1.5f,
											0f);
				// The knockback angle follows facing: 135 when the scale is positive and 45
				// otherwise. It is set on the hitbox's attack stats just before the 0.1
				// activation.
				_hitbox.attack_stats.knock_back_angle = (_transform.localScale.x > 0) ? 135f : 45f;

				if (_transform.localScale.x > 0) {
					PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD,
					                                 new Vector3(_transform.position.x - 0.3f, _transform.position.y - 0.75f, 0f),
					                                 -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false );
					PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD,
					                                 new Vector3(_transform.position.x - 1.3f, _transform.position.y - 0.75f, 0f),
					                                 -1, 0.7f * Vector2.one, DIRECTION.LEFT, "ffffff", false );
				} else {
					PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD,
					                                 new Vector3(_transform.position.x + 0.3f, _transform.position.y - 0.75f, 0f),
					                                 -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false );
					PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.P1_CLOUD,
					                                 new Vector3(_transform.position.x + 1.3f, _transform.position.y - 0.75f, 0f),
					                                 -1, 0.7f * Vector2.one, DIRECTION.RIGHT, "ffffff", false );
				}

				_hitbox.Activate( 0.1f, 0f );
			}
			break;

			case (int) eSpriteEvent.KATASH:
			{
				PT2.sound_g.PlayUncommonSfx("p1_katash_programming",
											_transform.position,
											1f,
											0f,
											1f,
											0f);
			}
			break;

			case (int) eSpriteEvent.FIRE:
			{
				string msg;
				// Any ship state other than beam or drop counts as the crash and sets the flag
				// that lets beam and drop run.
				if (_ship_state == STATE.SHIP_BEAM_X) {
					msg = "laser_beam";
				} else
				if (_ship_state == STATE.SHIP_DROP_X) {
					msg = "deploy_mines";
				} else {
					msg = "crash_cieling";
					_crashed_cieling = true;
				}

				// Sends the chosen action as a message to the object named k_ride.
				PT2.GIS_ProcessInstructions("send_message,name$k_ride,msg$" + msg, Vector3.zero);
			}
			break;
		}
	}

	/// <summary>
	/// Acts only during the dash states, and only when the hit lands on the hurtbox layer. It
	/// pauses play, adds 10 to _attack_count so the dash loop stops, makes the boss untouchable and
	/// steals food. Eating needs an item and no poison; otherwise any item is still taken and the
	/// boss only laughs.
	/// </summary>
	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
		if (StateFn == _STATE_KillDash2 || StateFn == _STATE_KillDash3)
		{
			if (attack_result.collided_layer_mask == GL.mask_HURTBOX)
			{
				PT2.sound_g.PlayGlobalUncommonSfx("p1_kobold_boss_sword_hit");
				PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.SPARK_RAYS,
				                                 attack_result.damaged_party.transform.position,
				                                 2, Vector2.zero, DIRECTION.UP, "ee1c24" );
				PT2.director.ActionPause( 0.25f );
				_attack_count += 10;
				_hurtbox.Activate( false, 0f, 0f );
			
				bool got_food = _StealFood();
				if (got_food && !_is_poisoned) {
					PT2.gale_script.SendGaleCommand( GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE, 5f );
					_GoToState( STATE.STEAL_EAT_1 );
				} else {
					PT2.gale_script.SendGaleCommand( GALE_CMD.KO_CUTSCENE_FLOOR_INVINCIBLE, 2f );
					_GoToState( STATE.KILL_DASH_X );
				}
			}
		}
	}

	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Hits during the stealing and eating states are ignored entirely.
		if (StateFn == _STATE_StealEat1 || StateFn == _STATE_StealEat2 || StateFn == _STATE_StealEat3) {
			return false;
		}

		// Special Attack for additional stagger get
		if ( attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.SUPER_EFFECTIVE) )
		{
			// A super-effective hit deals a fixed 50 damage and stagger, but only once per second;
			// another one inside that window is dropped without effect.
			if (Time.time - _prev_dmg_time < 1f) {
				return false;
			}
			_prev_dmg_time = Time.time;

			hp -= 50;
			_stagger_resistance -= 50;
			PT2.item_gen.DisplayNumber( _transform.position, 50, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED, null );
		}
		else
		{
			hp -= attack_result.final_damage_transferred;
			_stagger_resistance -= attack_result.final_damage_transferred;
			PT2.item_gen.DisplayNumber( _transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL, null );
		}

		if (_my_health_bar != null) {
			_my_health_bar.UpdateHealth( hp, max_hp, true );
		}

		// Defeat disables the hurtbox, clears the poison and runs OC_WriteAndDoGisCmd with the
		// stored code and GIS string. It then spawns a carcass and loot, fades the music, recycles
		// the object and returns true, skipping the hurt handling below.
		if (hp <= 0)
		{
			_hurtbox.Activate( false, 0f, 0f );
			_is_poisoned = false;
			_sprite.color = Color.white;

			PT2.save_file.OC_WriteAndDoGisCmd( _object_code, _defeated_GIS, _transform.position );

			PT2.camera_control.ActionShake( 0.1f, 2f/ 32f, 2, 0 );
			GL.C_DisownStickies( _transform, 3, attack_result.knock_back );

			PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.one, DIRECTION.UP, "6dcff6" );
			PT2.sound_g.PlayUncommonSfx("p1_kobold_defeat",
										_transform.position,
										1f,
										0.5f,
										GL.M_RandomPitch(1f, 0.1f),
										0f);

			PT2.item_gen.CreateCarcass( -17, _transform.position, 1.2f * attack_result.knock_back, false, false, null );

			PT2.item_gen.DropLoot( _transform.position, "P1_KOBOLD", true );
			PT2.sound_g.AdjustMusicVolume("p1_boss_battle", 0f, 1f, false);

			gameObject.Recycle();
			return true;
		}

		PT2.juicer.J_ScaleSineWobble( _sprite.transform, 0.175f, 0.3f, 2, LeanTweenType.linear );
		PT2.p_g.GenerateCustomParticles( ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.one, DIRECTION.UP, "6dcff6" );

		// Stagger check. After a new move resistance is 20, so hits of 8 and 8 only push the boss
		// by half the knockback through _momentum; a third 8 takes it to -4, which applies full
		// knockback and enters HURT.
		if (_stagger_resistance > 0) {
			// Audio
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt1",
										_transform.position,
										1f,
										0.5f,
										GL.M_RandomPitch(1f, 0.1f),
										0f);
			_momentum = 0.5f * attack_result.knock_back;
		} else {
			// Audio
			PT2.sound_g.PlayUncommonSfx("p1_kobold_boss_hurt2",
										_transform.position,
										1f,
										0.5f,
										GL.M_RandomPitch(1f, 0.1f),
										0f);

			_velocity = attack_result.knock_back;
			// Facing is taken from the knockback direction: a leftward push gives the flipped
			// scale.
			_transform.localScale = (_velocity.x < 0) ? (_SCALAR * GL.flipped_x) : (_SCALAR * Vector3.one);
			_GoToState( STATE.HURT );
		}
		return false;
	}
	// =========================================================================







	private void _GoToNextMove()
	{
		// Starts the next move. It resets stagger resistance to 20 and _attack_count to 0, then
		// takes the first entry of the pool and removes it.
		_stagger_resistance = 20;
		// Refills the pool from the first access-level entries of move_list and shuffles it by
		// swapping each slot with a random slot. With the level at 1, each round holds only
		// SPIN_JUMP_FIRE_1.
		if (move_pool.Count == 0)
		{
			int access_level = _GetMoveListAccessLevel();
			for (int i = 0; i < access_level; i += 1) {
				move_pool.Add(move_list[i]);
			}

			for (int i = 0; i < move_pool.Count; i += 1)
			{
				var swap_num = move_pool[i];
				int random_index = UnityEngine.Random.Range(0, move_pool.Count);
				move_pool[i] = move_pool[random_index];
				move_pool[random_index] = swap_num;
			}
		}

		_attack_count = 0;
		STATE next_move = move_pool[0];
		move_pool.RemoveAt(0);
		_GoToState( next_move );
	}


	private int _GetMoveListAccessLevel()
	{
		// Sets how many move_list entries each round draws from.
		return 1;
	}



	/// <summary>
	/// Runs the state logic before the physics, so a velocity set by StateFn or a transition is
	/// applied in the same tick. Gravity is then capped at the terminal speed, velocity and
	/// momentum move the boss together, and momentum decays.
	/// </summary>
	void FixedUpdate()
	{
		// Time.deltaTime inside FixedUpdate is the fixed step, so _wait_time advances once per
		// physics tick.
		_wait_time += Time.deltaTime;

		if (StateFn != null) {
			StateFn();
		}


		_velocity.y += _gravity * Time.deltaTime;
		if (_velocity.y < _terminal_vy) {
			_velocity.y = _terminal_vy;
		}
		_mover2.Move( Time.deltaTime *
		              (_velocity + _momentum) );
		_momentum *= 0.9f;

		// Zeroing the vertical speed on floor or ceiling contact keeps gravity from piling up
		// while the boss stands or presses against a ceiling.
		if (_mover2.collision_info.above || _mover2.collision_info.below) {
			_velocity.y = 0;
		}


		// While poisoned, the boss loses 2 hp every 51 ticks; the sprite turns green at tick 42
		// and back to white at the drain.
		if (_is_poisoned)
		{
			_bad_food_counter ++;

			if (_bad_food_counter == 42) {
				_sprite.color = Color.green;
			}

			if (_bad_food_counter > 50) {
				_sprite.color = Color.white;
				_bad_food_counter = 0;

				hp -= 2;
				if (_my_health_bar != null) {
					_my_health_bar.UpdateHealth( hp, max_hp, true );
				}
			}
		}
	}
}
