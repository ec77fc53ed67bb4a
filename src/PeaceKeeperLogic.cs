/*
 * Runs a boss robot as a state machine. _GoToState resets the timers, sets the animator, velocity
 * and sounds, and stores a per-state method in StateFn; FixedUpdate calls StateFn each physics
 * step, then applies gravity and moves through Mover2. The robot sleeps, wakes when Gale comes
 * near, and follows Gale while happy; it turns angry either through a rocket-dash entrance or
 * after losing enough hp, then walks in and attacks. Animation events reach InformEvent and hits
 * reach ReceiveAttackResult, and both can switch state. At zero hp a death sequence and a
 * self-destruct countdown run, after which the wreck follows or waits for Gale.
 */
using UnityEngine;

public class PeaceKeeperLogic : MonoBehaviour, IOwnHurtbox, IGaleJumpable, IMessageInterface {

	/// <summary>
	/// The numeric values are used only as switch keys in _GoToState. They are separate from the
	/// integers sent to the animator.
	/// </summary>
	private enum STATE {
		/// <summary>
		/// Selects _STATE_DeathSequence2, the countdown and self-destruct. It is entered from
		/// _STATE_DeathSequence or from a strong hit during the rocket dash.
		/// </summary>
		DEFEATED_DEBUG = -5,
		DEFEATED = -4,
		SLEEPING = -3,
		WAKING_UP = -2,
		HAPPY_HEAD_BONK = -1,
		HAPPY_IDLE = 0,
		HAPPY_TURN = 1,
		TRANSITION = 2,
		ANGRY_IDLE = 3,
		ANGRY_WALK = 4,
		ANGRY_TURN = 5,
		PUNCH = 6,
		PUNCHING_BLITZ = 8,
		ROCKET_FIST_CHARGE = 9,
		ROCKET_FIST_FIRE = 10,
		ROCKET_FIST_BACK = 11,
		DEFEATED_FOLLOW_TURN = 13,
		DEFEATED_FOLLOW_LOOP = 14,
		DEFEATED_WAIT = 15,
		TORNADO = 16,
		ROCKET_DASH_LEFT = 40,
		ENTRANCE_TO_FIRST_ENCOUNTER = 41,
	}

	Hurtbox _main_hurtbox;
	Hitbox _rocket_charge_hitbox;
	int hp;
	int max_hp;
	BoxCollider2D _platbox;

	/// <summary>
	/// This is the current per-tick state method. Other code identifies the current state by
	/// comparing this delegate with a state method, as in ReceiveGalesJump, ReceiveAttackResult and
	/// the defeated cases of _GoToState.
	/// </summary>
	System.Action StateFn;

	/// <summary>
	/// Base walk speed in units per second. _AdjustMovementSpeedToCloseInOnPlayer scales it by a
	/// multiplier.
	/// </summary>
	private const float _robot_speed_x = 2f;
	/// <summary>
	/// Gravity is added to _velocity.y each step, and the fall speed is clamped at the terminal
	/// value below.
	/// </summary>
	private const float _robot_gravity = -38f;
	private const float _robot_terminal_vy = -15f;

	Mover2 _mover2;
	Animator _anim;
	SpriteRenderer _sprite;
	Transform _transform;
	LoopingAudioLogic _my_looping_audio;

	EnemyHealthHudLogic _my_health_bar;

	/// <summary>
	/// Seconds added by FixedUpdate and reset to 0 by every _GoToState. Interval states reset it or
	/// subtract from it. Callers set it after a transition to change the first wait: a negative
	/// value lengthens the wait and a positive value shortens it.
	/// </summary>
	float _wait_time;
	/// <summary>
	/// Counts the 0.1 s intervals that have passed in the current state, for the scripted
	/// sequences.
	/// </summary>
	int _wait_counter;

	/// <summary>
	/// Both strings are only passed to the save file when the robot is defeated.
	/// </summary>
	string _object_code;
	string _defeated_GIS;

	//physics
	Vector3 _velocity;
	/// <summary>
	/// Extra velocity added to _velocity only while its x component is nonzero. It decays in
	/// FixedUpdate.
	/// </summary>
	Vector3 _knockback_velocity;

	bool _is_angry;
	/// <summary>
	/// False means the robot is a defeated wreck, not that hp is zero. The death sequences run with
	/// this still true.
	/// </summary>
	bool _is_alive;
	bool _last_punch_left;
	int attack_counter;

	private void Awake () {
		tag = GL.tag_enemy_wall;

		_velocity = Vector3.zero;

		_transform = transform;
		_platbox = GetComponent<BoxCollider2D>();
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_mover2 = GetComponent<Mover2>();
		// Gives FixedUpdate a valid state before Initialize runs.
		StateFn = _STATE_Sleeping;

		// Registers this object so sprite animation events arrive in InformEvent.
		GetComponentInChildren<SpriteEventScript>().client = this;

		_rocket_charge_hitbox = GetComponentInChildren<Hitbox>();
		_main_hurtbox = GetComponentInChildren<Hurtbox>();

		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
	}

	public void Initialize (string object_code, string defeated_GIS, bool face_right) {
		// Both hp and max_hp start at 150. The 90% anger threshold in ReceiveAttackResult is
		// therefore 135.
		max_hp = hp = 150;
		_is_alive = true;
		_is_angry = false;
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		// Throughout this class the sign of localScale.x is the facing: positive faces right, and
		// flipped_x faces left.
		_transform.localScale = face_right ? Vector3.one : GL.flipped_x;

		// The looping movement sound is requested here. The follow logic and several states play
		// or stop it, so Initialize must run before the robot wakes.
		_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		_my_looping_audio.Follow(_transform);
		_my_looping_audio.SetUp(false, 0, "robo_movement", true, 0.25f, 0.95f, 1f, 40f, true);
		_last_punch_left = false;

		// These body-slam stats belong to the child hitbox that the rocket dash activates.
		_rocket_charge_hitbox.attack_stats = DB.AT_map["peace_keeper_body_slam"];

		_GoToState(STATE.SLEEPING);
	}

	/// <summary>
	/// Profile 0 is the tall angry body, set by TRANSITION, and profile 1 is the sleeping or happy
	/// body. Any other value selects the small wreck box. The hurtbox is then resized to match the
	/// platform collider.
	/// </summary>
	private void _SetHitbox (int size_profile = 0) {
		if (size_profile == 0) {
			_platbox.offset = new Vector3(0f, 0.6875f, 0f);
			_platbox.size = new Vector2(2.0625f, 3.8125f);
		}
		else if (size_profile == 1) {
			_platbox.offset = Vector3.zero;
			_platbox.size = new Vector2(2.0625f, 2.4375f);
		}
		else {
			_platbox.offset = new Vector2(0f, -0.44f);
			_platbox.size = new Vector2(1.4f, 1.55f);
		}

		_main_hurtbox.SetColliderSize(_platbox.size, _platbox.offset);
	}

	/// <summary>
	/// The timers are reset before the switch, so a case can override them (DEFEATED_DEBUG sets a
	/// counter of 40), and callers can override them again after this returns. StateFn is still the
	/// old value during the switch, which lets the defeated-follow cases check where they came
	/// from.
	/// </summary>
	private void _GoToState (STATE new_state) {
		_wait_time = 0f;
		_wait_counter = 0;

		// The follow logic, DEFEATED_WAIT and the rocket dash change the animator speed, so each
		// new state starts again at normal speed.
		if (_anim.speed != 1f) {
			_anim.speed = 1f;
		}

		switch (new_state) {
			case STATE.DEFEATED_DEBUG:
				_velocity.x = 0f;
				StateFn = _STATE_DeathSequence2;
				// With the counter at 40, the first counted tick of _STATE_DeathSequence2 reaches
				// 41. That starts the warning beeps, and the explosion follows at 50.
				_wait_counter = 40;
				break;
			case STATE.DEFEATED:
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 17);
				PT2.sound_g.PlayUncommonSfx("robo_wail", _transform.position, 1f, 0f);
				StateFn = _STATE_DeathSequence;
				break;
			case STATE.SLEEPING:
				_SetHitbox(1);
				_velocity = Vector3.zero;
				_anim.SetInteger(GL.anim, 3);
				StateFn = _STATE_Sleeping;
				break;
			case STATE.WAKING_UP:
				_anim.SetInteger(GL.anim, 4);
				StateFn = _STATE_WakingUp;
				PT2.sound_g.PlayUncommonSfx("peace_robo_wakeup", _transform.position, 1f, 0.35f);
				// Starts the wait at -0.5, so _STATE_WakingUp's 4 s threshold takes 4.5 s unless
				// animation event 2 ends waking first.
				_wait_time = -0.5f;
				break;
			case STATE.HAPPY_HEAD_BONK:
				_anim.ForceStateNormalizedTime(0f);
				_anim.SetInteger(GL.anim, 1);
				StateFn = _STATE_HappyHeadBonked;
				break;
			case STATE.HAPPY_IDLE:
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 0);
				StateFn = _STATE_HappyFollowPlayer;
				break;
			case STATE.HAPPY_TURN:
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 1);
				StateFn = _STATE_Turning;
				break;
			// The robot becomes angry here, and StateFn goes straight to _STATE_AngryIdle. Callers
			// set _wait_time to 2, so the 3 s idle lasts about 1 s.
			case STATE.TRANSITION:
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 5);
				_is_angry = true;
				PT2.sound_g.PlayUncommonSfx("peace_robo_transform", _transform.position, 1f, 0.35f);
				_SetHitbox(0);
				StateFn = _STATE_AngryIdle;
				break;
			case STATE.ANGRY_IDLE:
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 6);
				StateFn = _STATE_AngryIdle;
				break;
			case STATE.ANGRY_WALK:
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 7);
				StateFn = _STATE_GetCloseToPunch;
				break;
			case STATE.ANGRY_TURN:
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 8);
				StateFn = _STATE_Turning;
				break;
			case STATE.PUNCH:
				_velocity.x = 0f;
				_PuffSteam();
				// Alternates between punch animations 9 and 10 on each punch.
				_anim.SetInteger(GL.anim, _last_punch_left ? 9 : 10);
				_last_punch_left = !_last_punch_left;
				StateFn = _STATE_Punching;
				break;
			case STATE.PUNCHING_BLITZ:
				_PuffSteam();
				_anim.SetInteger(GL.anim, 14);
				// The blitz advances in the facing direction at the base walk speed.
				_velocity.x = _transform.localScale.x > 0f ? _robot_speed_x : -_robot_speed_x;
				StateFn = _STATE_PunchingBlitz;
				break;
			case STATE.ROCKET_FIST_CHARGE:
				_velocity.x = 0f;
				_PuffSteam(2, 0.7f);
				PT2.sound_g.PlayUncommonSfx("robo_warning", _transform.position, 1f, 0.5f, 1.15f);
				_anim.SetInteger(GL.anim, 11);
				StateFn = _STATE_RocketFist1;
				break;
			case STATE.ROCKET_FIST_FIRE:
				_anim.SetInteger(GL.anim, 15);
				StateFn = _STATE_RocketFist2;
				break;
			case STATE.ROCKET_FIST_BACK:
				PT2.sound_g.PlayUncommonSfx("robo_reconnect", _transform.position, 1f, 0.35f);
				_anim.SetInteger(GL.anim, 16);
				StateFn = _STATE_RocketFist3;
				break;
			case STATE.DEFEATED_FOLLOW_TURN: {
					// The warning sound and sprite shake play only when the wreck wakes from
					// _STATE_DefeatedWait, not when it arrives here from a turn.
					if (StateFn == _STATE_DefeatedWait) {
						PT2.sound_g.PlayUncommonSfx("robo_warning", _transform.position, 1f, 0.5f, 1.15f);
						PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.125f, 1f / 32f, 2, false, LeanTweenType.linear);
					}

					_anim.SetInteger(GL.anim, 12);
					_is_alive = false;
					_SetHitbox(2);
					StateFn = _STATE_DefeatedFollowPlayer;
				}
				break;
			case STATE.DEFEATED_FOLLOW_LOOP: {
					if (StateFn == _STATE_DefeatedWait) {
						PT2.sound_g.PlayUncommonSfx("robo_warning", _transform.position, 1f, 0.5f, 1.15f);
						PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.125f, 1f / 32f, 2, false, LeanTweenType.linear);
					}

					_anim.SetInteger(GL.anim, 13);
					_is_alive = false;
					// Reuses _STATE_Turning. Because _is_alive is false, the turn ends in
					// DEFEATED_FOLLOW_TURN.
					StateFn = _STATE_Turning;
				}
				break;
			case STATE.DEFEATED_WAIT:
				_anim.SetInteger(GL.anim, 12); //the turning one, to stop
				// A speed of 0 freezes the animator on the turning clip, and the movement loop
				// stops.
				_anim.speed = 0f;
				_is_alive = false;
				_velocity.x = 0f;
				_my_looping_audio.Stop();
				StateFn = _STATE_DefeatedWait;
				break;
			case STATE.TORNADO:
				_anim.SetInteger(GL.anim, 19);
				_velocity.x = _transform.localScale.x > 0f ? 3f : -3f;
				StateFn = _STATE_Tornado;
				break;
			case STATE.ROCKET_DASH_LEFT:
				_my_looping_audio.Stop();

				// The dash always moves left at 25 units per second and faces left. It turns the
				// body hitbox on and plays the animator at five times normal speed.
				_rocket_charge_hitbox.attack_stats.knock_back_angle = 75f;
				_rocket_charge_hitbox.Activate(15f);
				_velocity.x = -25f;
				_anim.SetInteger(GL.anim, 2);
				_anim.speed = 5f;
				_transform.localScale = GL.flipped_x;

				PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor("ff4949"), 0.5f);
				PT2.sound_g.PlayUncommonSfx("robo_rocket", _transform.position, 1f, 0.2f);
				PT2.sound_g.PlayCommonSfx(7, _transform.position, 1f, 0.6f, GL.M_RandomPitch());

				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position + Vector3.right, 0, Vector2.one, DIRECTION.RIGHT);

				StateFn = _STATE_RocketLeft;
				break;
			case STATE.ENTRANCE_TO_FIRST_ENCOUNTER: {
					_anim.SetInteger(GL.anim, 0);
					StateFn = _STATE_EntranceToFirstEncounter;
					break;
				}
		}
	}

	private void _STATE_WakingUp () {
		if (_wait_time > 4f) {
			_GoToState(STATE.HAPPY_IDLE);
		}
	}

	private void _STATE_Sleeping () {
		// A 0.25 s grace period runs after entering sleep; after that the robot wakes when Gale is
		// within 5 units horizontally.
		if (_wait_time < 0.25f) {
			return;
		}

		float dx = PT2.gale_script.GetTransform().position.x - _transform.position.x;
		if (Mathf.Abs(dx) < 5f) {
			_GoToState(STATE.WAKING_UP);
		}
	}

	private void _STATE_HappyHeadBonked () {
		if (_wait_time > 0.45f) {
			_GoToState(STATE.HAPPY_IDLE);
		}
	}

	private void _STATE_Turning () {
		// After 0.3 s the facing flips. The next state depends on the robot being defeated, angry
		// or happy, in that order.
		if (_wait_time > 0.3f) {
			if (_transform.localScale.x > 0f) {
				_transform.localScale = GL.flipped_x;
			}
			else {
				_transform.localScale = Vector3.one;
			}

			if (!_is_alive) {
				_GoToState(STATE.DEFEATED_FOLLOW_TURN);
			}
			else if (_is_angry) {
				_GoToState(STATE.ANGRY_WALK);
			}
			else {
				_GoToState(STATE.HAPPY_IDLE);
			}
		}
	}

	private void _STATE_HappyFollowPlayer () {
		// The state re-aims every 0.25 s. Resetting _wait_time keeps it on that interval. It uses
		// a top speed multiplier of 7 and stops within 3 units.
		if (_wait_time < 0.25f) {
			return;
		}

		_wait_time = 0f;
		_AdjustMovementSpeedToCloseInOnPlayer(7f, 3.0f);
	}

	/// <summary>
	/// First, if Gale is behind the facing, it switches to a turn state and returns without
	/// touching velocity; when dx is exactly 0 no turn happens. Otherwise it stops inside
	/// ideal_dx_to_player, or walks toward Gale at a speed set by distance.
	/// </summary>
	private void _AdjustMovementSpeedToCloseInOnPlayer (float max_speed_multiplier, float ideal_dx_to_player) {
		float dx = PT2.gale_script.GetTransform().position.x - _transform.position.x;
		if (dx > 0f && _transform.localScale.x < 0f || dx < 0f && _transform.localScale.x > 0f) {
			if (_is_alive) {
				_GoToState(_is_angry ? STATE.ANGRY_TURN : STATE.HAPPY_TURN);
			}
			else {
				_GoToState(STATE.DEFEATED_FOLLOW_LOOP);
			}
			return;
		}

		float adx = Mathf.Abs(dx);
		if (adx < ideal_dx_to_player) {
			if (_is_alive) {
				_anim.SetInteger(GL.anim, _is_angry ? 6 : 0);
			}
			else {
				// A wreck keeps its current clip and only freezes it, instead of switching to an
				// idle animation.
				_anim.speed = 0f;
			}
			_my_looping_audio.Stop();
			_velocity.x = 0f;
		}
		else {
			if (_is_alive) {
				_anim.SetInteger(GL.anim, _is_angry ? 7 : 2);
			}

			// The multiplier is distance / 2.5, clamped to between 0.5 and the maximum. For
			// example, Gale 10 units ahead with a maximum of 7 gives 4, so the velocity is 8 and
			// the animator speed is 2. At 3.5 units the multiplier is 1.4 and the velocity is 2.8.
			float speed_multiplier = adx / 2.5f;
			if (speed_multiplier < 0.5f) {
				speed_multiplier = 0.5f;
			}
			if (speed_multiplier > max_speed_multiplier) {
				speed_multiplier = max_speed_multiplier;
			}
			_anim.speed = speed_multiplier / 2f;
			_my_looping_audio.Play();
			if (dx > 0f) {
				_transform.localScale = Vector3.one;
				_velocity.x = _robot_speed_x * speed_multiplier;
			}
			else {
				_transform.localScale = GL.flipped_x;
				_velocity.x = -_robot_speed_x * speed_multiplier;
			}
		}
	}

	private void _STATE_AngryIdle () {
		DebugTexter.Inform("IN ANGRY IDLE: " + _wait_time);

		//last frame of transform, goes into angry idle - during which time he chooses what to do next?
		if (_wait_time > 3f) {
			_GoToState(STATE.ANGRY_WALK);
		}
	}


	private void _STATE_GetCloseToPunch () {
		// The state re-aims every 0.1 s with a top multiplier of 3.5. If the follow step already
		// chose a turn, the checks below either leave that turn in place or choose it again.
		if (_wait_time < 0.1f) {
			return;
		}

		_wait_time = 0f;
		_AdjustMovementSpeedToCloseInOnPlayer(3.5f, 3f);

		float dx = PT2.gale_script.GetTransform().position.x - _transform.position.x;
		if (Mathf.Abs(dx) > 4f) {
			return;
		}

		//around this distance - either turn around or attack
		if (!_GaleInFront()) {
			_GoToState(STATE.ANGRY_TURN);
			return;
		}

		_GoToState(STATE.TORNADO);
	}

	/// <summary>
	/// Both comparisons are strict, so when Gale has the same x as the robot this returns false.
	/// </summary>
	private bool _GaleInFront () {
		if (_transform.localScale.x > 0f) {
			if (PT2.gale_script.GetTransform().position.x > _transform.position.x) {
				return true;
			}
		}
		if (_transform.localScale.x < 0f) {
			if (PT2.gale_script.GetTransform().position.x < _transform.position.x) {
				return true;
			}
		}
		return false;
	}

	private void _PuffSteam (int num_particles = 1, float steam_pitch = 1f) {
		// Spawns num_particles steam particles above the robot, followed by one steam sound.
		while (num_particles > 0) {
			--num_particles;
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ON_FIRE, _transform.position + new Vector3(0f, 2f, 0f), 0, Vector2.zero, DIRECTION.UP, "b6ffff");
		}

		PT2.sound_g.PlayUncommonSfx("robo_steam", _transform.position);
	}

	private void _STATE_Punching () {
		if (_wait_time < 1.3f) {
			return;
		}

		float dx = PT2.gale_script.GetTransform().position.x - _transform.position.x;
		// After 1.3 s there is a 50% chance to chain another punch, but only when Gale is within 3
		// units and in front.
		if (Mathf.Abs(dx) < 3f && Random.value > 0.5f && _GaleInFront()) {
			_GoToState(STATE.PUNCH);
		}
		else {
			_GoToState(STATE.ANGRY_WALK);
		}
	}

	private void _STATE_PunchingBlitz () {
		if (_wait_time < 0.1f) {
			return;
		}

		_wait_time = 0f;
		++_wait_counter;
		// Steam puffs on the first three 0.1 s ticks only. After 33 ticks, about 3.3 s, the robot
		// goes back to walking.
		if (_wait_counter == 1 || _wait_counter == 2 || _wait_counter == 3) {
			_PuffSteam();
		}

		if (_wait_counter >= 33) {
			_GoToState(STATE.ANGRY_WALK);
		}
	}

	private void _STATE_RocketFist1 () {
		if (_wait_time < 0.7f) {
			return;
		}

		// Fires after a 0.7 s charge.
		_GoToState(STATE.ROCKET_FIST_FIRE);
	}

	/// <summary>
	/// Firing has no timer of its own. The state ends when animation event 10 arrives in
	/// InformEvent.
	/// </summary>
	private void _STATE_RocketFist2 () { }
	private void _STATE_RocketFist3 () {
		if (_wait_time < 0.571f) {
			return;
		}

		_GoToState(STATE.ANGRY_WALK);
	}

	private void _STATE_Tornado () {
		if (_wait_time > 4f) {
			_GoToState(STATE.ANGRY_WALK);
		}
	}

	private void _STATE_RocketLeft () {
		// Subtracting 0.03 instead of resetting keeps the leftover time. Once the total passes
		// 0.04, one trail particle is spawned in each step while it stays over 0.04.
		if (_wait_time > 0.04f) {
			_wait_time -= 0.03f;

			Vector3 spawn_pos = new Vector3(_transform.position.x - 1f + (2f * Random.value), _transform.position.y - 1f + (2f * Random.value), _transform.position.z);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ON_FIRE, spawn_pos, 0, Vector2.one, DIRECTION.UP, "ed1c24");
		}

		// Casts four rays 0.25 units leftward between two corners of the platform box, against
		// ground. A hit ends the dash: the robot bounces right with knockback (30, 5) and begins
		// the entrance sequence.
		RaycastHit2D hit = GL.C_CastMultiRays(GL.C_GetBoxCorner(_platbox, false, true, 0f, 0.25f), GL.C_GetBoxCorner(_platbox, false, false, 0f, 0.25f), new Vector2(-0.25f, 0f), GL.mask_GROUND, 4);
		if (hit) {
			_velocity.x = 0f;
			PT2.camera_control.ActionShake(0.5f, 1f / 16f, 2, 0);
			_knockback_velocity = new Vector3(30f, 5f, 0f);
			PT2.sound_g.PlayUncommonSfx("heavy_stomp", _transform.position);
			_GoToState(STATE.ENTRANCE_TO_FIRST_ENCOUNTER);
		}
	}

	private void _STATE_EntranceToFirstEncounter () {
		// Particles spawn every physics step for the first 30 counts. Counts 0 to 9 always spawn
		// one, counts 10 to 19 spawn one with a 70% chance in either tint, and counts 20 to 29
		// spawn one with a 50% chance.
		if (_wait_counter < 30) {
			Vector3 spawn_pos = new Vector3(_transform.position.x - 1f + (2f * Random.value), _transform.position.y - 1f + (2f * Random.value), _transform.position.z);
			if (_wait_counter < 10) {
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ON_FIRE, spawn_pos, 0, Vector2.one, DIRECTION.UP, "ed1c24");
			}
			else if (_wait_counter < 20) {
				if (Random.value > 0.3f) {
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ON_FIRE, spawn_pos, 0, Vector2.one, DIRECTION.UP, Random.value > 0.5f ? "b6ffff" : "ed1c24");
				}
			}
			else if (Random.value > 0.5f) {
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ON_FIRE, spawn_pos, 0, Vector2.one, DIRECTION.UP, "b6ffff");
			}
		}

		if (_wait_time < 0.1f) {
			return;
		}

		// Subtracting 0.1 keeps the leftover time, so counts stay on a steady 0.1 s rhythm. From
		// 0, reaching 75 takes about 7.5 s.
		_wait_time -= 0.1f;
		++_wait_counter;

		if (_wait_counter == 10) {
			_rocket_charge_hitbox.Deactivate();
			PT2.sound_g.PlayUncommonSfx("robo_cooldown", _transform.position);
			PT2.juicer.J_ColorLerp(_sprite, false, _sprite.color, Color.white, 1.5f);
		}

		if (_wait_counter == 30) {
			PT2.director.StartCommand(220, _transform);
		}

		if (_wait_counter == 60) {
			PT2.sound_g.PlayUncommonSfx("robo_steam", _transform.position);
		}

		if (_wait_counter == 63) {
			PT2.sound_g.PlayUncommonSfx("robo_steam", _transform.position, 1f, 0.2f, 0.9f);
		}

		if (_wait_counter == 67) {
			PT2.sound_g.PlayUncommonSfx("robo_steam", _transform.position, 1f, 0.2f, 0.75f);
		}

		// The health bar is created with the current hp fraction, for example 130 of 150 gives
		// about 0.867. The robot then enters TRANSITION with _wait_time set to 2.
		if (_wait_counter >= 75) {
			_my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", ((float)hp) / ((float)max_hp));
			PT2.sound_g.AdjustMusicVolume("temp Ranma It All Comes Down To This", 1f, 1f, false, false);
			_GoToState(STATE.TRANSITION);
			_wait_time = 2f;
			return;
		}
	}

	private void _STATE_DeathSequence () {
		// Ticks every 0.1 s. The sprite shakes at 15 and 24, and at 20 and 28 the robot recoils in
		// opposite directions with scrap bursts. At 41, about 4.1 s, it moves to DEFEATED_DEBUG.
		if (_wait_time < 0.1f) {
			return;
		}

		_wait_time = 0f;
		++_wait_counter;
		if (_wait_counter == 15) {
			//shake apart
			PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 1f / 16f);
		}
		if (_wait_counter == 20) {
			//hit back
			_knockback_velocity.x = (_transform.localScale.x > 0f ? -5f : 5f);
			_anim.SetInteger(GL.anim, 18);
			PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.5f, 10f);
			PT2.camera_control.ActionShake(0.25f, 1f / 16f, 2, 0);
			PT2.sound_g.PlayCommonSfx(7, _transform.position, 1f, 0.3f, 1f);
			PT2.sound_g.PlayUncommonSfx("metal_sweetener_1", _transform.position, 1f, 0.7f, 1f);

			Vector3 p_spawn_pos = new Vector3(_transform.localScale.x > 0f ? 1.2f : -1.2f, 1f, 0f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position + p_spawn_pos, 1, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position + p_spawn_pos, 0, Vector2.one, DIRECTION.RIGHT);
		}
		if (_wait_counter == 24) {
			//shake apart
			PT2.juicer.J_ShakeZero(_sprite.transform, 0.4f, 1f / 16f);
		}
		if (_wait_counter == 28) {
			//hit back
			_knockback_velocity.x = (_transform.localScale.x > 0f ? 5f : -5f);
			PT2.camera_control.ActionShake(0.25f, 1f / 16f, 2, 0);
			PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.5f, 10f, 1, true);
			PT2.sound_g.PlayCommonSfx(7, _transform.position, 1f, 0.3f, 1.1f);
			PT2.sound_g.PlayUncommonSfx("metal_sweetener_1", _transform.position, 1f, 0.7f, 1.1f);

			Vector3 p_spawn_pos = new Vector3(_transform.localScale.x > 0f ? -1.2f : 1.2f, 1f, 0f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position + p_spawn_pos, 1, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position + p_spawn_pos, 0, Vector2.one, DIRECTION.RIGHT);
		}

		if (_wait_counter > 40) {
			_GoToState(STATE.DEFEATED_DEBUG);
		}
	}

	private void _STATE_DeathSequence2 () {
		if (_wait_time < 0.1f) {
			return;
		}

		_wait_time = 0f;

		// While dialogue is running, counting pauses; _wait_time is still reset each time.
		if (PT2.director.DialoguersAreInOperation()) {
			return;
		}

		++_wait_counter;

		if (_wait_counter == 1) {
			PT2.director.StartCommand(223, _transform);
		}
		if (_wait_counter == 10) {
			PT2.director.StartCommand(224, _transform);
		}
		if (_wait_counter == 20) {
			// At steps 20, 30 and 40, if Gale is more than 8 units away, command 225 plays and the
			// counter rewinds 9 steps. For example 20 goes back to 11, so the same check repeats
			// about 0.9 s later until Gale comes close.
			if (Mathf.Abs(_transform.position.x - PT2.gale_script.GetTransform().position.x) > 8f ) {
				PT2.director.StartCommand(225, _transform);
				_wait_counter = 11;
			}
			else {
				PT2.director.StartCommand(226, _transform);
			}
		}
		if (_wait_counter == 30) {
			if (Mathf.Abs(_transform.position.x - PT2.gale_script.GetTransform().position.x) > 8f ) {
				PT2.director.StartCommand(225, _transform);
				_wait_counter = 21;
			}
			else {
				PT2.director.StartCommand(227, _transform);
			}
		}
		if (_wait_counter == 40) {
			if (Mathf.Abs(_transform.position.x - PT2.gale_script.GetTransform().position.x) > 8f ) {
				PT2.director.StartCommand(225, _transform);
				_wait_counter = 31;
			}
			else {
				PT2.director.StartCommand(228, _transform);
			}
		}

		if (_wait_counter == 41) {
			PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 1f / 16f);
			PT2.sound_g.PlayUncommonSfx("robo_cooldown", _transform.position);
			PT2.sound_g.PlayUncommonSfx("robo_warning", _transform.position, 1f, 0.5f, 1f);
		}
		// The warning beeps at 41, 43, 45 and 47 rise in pitch from 1 to 1.15.
		if (_wait_counter == 43) {
			PT2.sound_g.PlayUncommonSfx("robo_warning", _transform.position, 1f, 0.5f, 1.05f);
		}
		if (_wait_counter == 45) {
			PT2.sound_g.PlayUncommonSfx("robo_warning", _transform.position, 1f, 0.5f, 1.1f);
		}
		if (_wait_counter == 47) {
			PT2.sound_g.PlayUncommonSfx("robo_warning", _transform.position, 1f, 0.5f, 1.15f);
		}
		if (_wait_counter == 50) {
			_SetHitbox(2);

			PT2.sound_g.PlayUncommonSfx("big_explosion", _transform.position, 1f, 0.5f, 1.15f);
			PT2.camera_control.ActionShake(1f, 0.03f * 4f, 2, 0);
			PT2.camera_control.ActionRotate(0.5f, 10f, 2f);

			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 5, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 8, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 11, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position + new Vector3(-1f, 1f, 0f), 1, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position + new Vector3(1f, 1f, 0f), 1, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position + new Vector3(0f, 2f, 0f), 1, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.UP, GL.red_color);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 1, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position, 0, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position + (2f * Vector3.right), 0, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position - (2f * Vector3.right), 0, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position + (2f * Vector3.up), 0, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position + (4f * Vector3.right), 0, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position - (4f * Vector3.right), 0, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position + new Vector3(3f, 2f, 0f), 0, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position + new Vector3(-3f, 2f, 0f), 0, Vector2.one, DIRECTION.RIGHT);

			//util. attack projectiles
			Hitbox.AttackStat atk_stat = DB.AT_map["peace_keeper_self_destruct"];
			// The knockback angle points toward Gale's side: 20 when Gale is to the right, 160
			// when Gale is to the left.
			if (PT2.gale_script.GetTransform().position.x > _transform.position.x) {
				atk_stat.knock_back_angle = 20f;
			}
			else {
				atk_stat.knock_back_angle = 160f;
			}
			// The inner 4.9-unit hitbox uses the self-destruct stats. The outer 10-unit hitbox
			// gets stats whose damage_amount is set to 0.
			PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position, new Vector2(4.9f, 4.9f), atk_stat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
			DB.t_temp_attack_stat = atk_stat;
			DB.t_temp_attack_stat.damage_amount = 0;
			PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position, new Vector2(10f, 10f), DB.t_temp_attack_stat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);


			PT2.juicer.J_BurnEffect(_transform, 2f, Vector2.one, 10, null);
			PT2.juicer.J_BurnEffect(_transform, 3f, Vector2.one, 5, "000000");
			PT2.juicer.J_BurnEffect(_transform, 4f, Vector2.one, 5, "000000");
			PT2.juicer.J_ColorLerp(_sprite, false, Color.red, Color.white, 4f);

			_GoToState(STATE.DEFEATED_WAIT);
			// Setting -5 here makes _STATE_DefeatedWait hold for about 5.1 s before its first
			// distance check.
			_wait_time = -5f;
			return;
		}
		if (_wait_counter > 50) {
			_GoToState(STATE.DEFEATED_WAIT);
			_wait_time = -5f;
			return;
		}
	}

	/// <summary>
	/// Runs every step, with no interval. Past 12 units it stops and waits. _STATE_DefeatedWait
	/// resumes following only within 8 units, so the robot cannot flicker between the two states.
	/// </summary>
	private void _STATE_DefeatedFollowPlayer () {
		_AdjustMovementSpeedToCloseInOnPlayer(3.5f, 3f);
		float dx = PT2.gale_script.GetTransform().position.x - _transform.position.x;
		if (Mathf.Abs(dx) > 12f) {
			_GoToState(STATE.DEFEATED_WAIT);
		}
	}

	private void _STATE_DefeatedWait () {
		if (_wait_time < 0.1f) {
			return;
		}

		_wait_time = 0f;
		float dx = PT2.gale_script.GetTransform().position.x - _transform.position.x;
		if (Mathf.Abs(dx) < 8f) {
			_GoToState(STATE.DEFEATED_FOLLOW_TURN);
		}
	}

	private void FixedUpdate () {
		// Inside FixedUpdate, Time.deltaTime returns the fixed timestep. Timers advance before the
		// state runs, and the state sets velocity before gravity and movement are applied.
		_wait_time += Time.deltaTime;

		StateFn();

		_velocity.y += (_robot_gravity * Time.deltaTime);

		if (_velocity.y < _robot_terminal_vy) {
			_velocity.y = _robot_terminal_vy;
		}

		// Only knockback x decides whether knockback applies, so a knockback with zero x is
		// ignored. It decays by 0.96 per step; a rebound of 30 drops below 0.01 after about 196
		// steps and is then zeroed.
		if (_knockback_velocity.x != 0f) {
			_mover2.Move((_velocity + _knockback_velocity) * Time.deltaTime);
			_knockback_velocity *= 0.96f;
			if (Mathf.Abs(_knockback_velocity.x) < 0.01f) {
				_knockback_velocity = Vector3.zero;
			}
		}
		else {
			_mover2.Move(_velocity * Time.deltaTime);
		}

		// Vertical speed is cleared on hitting a ceiling or floor, so gravity does not build up
		// while the robot stands.
		if (_mover2.collision_info.above || _mover2.collision_info.below) {
			_velocity.y = 0f;
		}
	}

	public GALE_JUMP_RXN ReceiveGalesJump (Transform bouncer_transform, ref Vector3 velocity) {
		// A wreck gives no bounce.
		if (!_is_alive) {
			return GALE_JUMP_RXN.NOTHING;
		}


		if (!_is_angry) {
			// While happy, a bounce during follow, sleep or an earlier bonk starts the head-bonk
			// reaction. From sleep this reaches HAPPY_IDLE without the waking animation.
			if (StateFn == _STATE_HappyFollowPlayer || StateFn == _STATE_Sleeping || StateFn == _STATE_HappyHeadBonked) {
				_GoToState(STATE.HAPPY_HEAD_BONK);
			}
		}

		// Any living robot launches the jumper upward at 13.
		velocity.y = 13f;
		return GALE_JUMP_RXN.BOUNCE_FREE_LIMITED;
	}

	/// <returns><c>true</c>, if attack result was received, <c>false</c> otherwise.</returns>
	/// <param name="attack_result">Attack result.</param>
	public bool ReceiveAttackResult (Hurtbox.AttackResult attack_result) {
		// Attacks whose only effect is LIGHT are ignored: no wobble, no knockback, no damage.
		if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT)) {
			return false;
		}

		PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, _is_angry ? (1f / 40f) : (1f / 10f), 2);
		_knockback_velocity = attack_result.knock_back;

		int damage = attack_result.final_damage_transferred + GL.M_RngDamage(attack_result.final_damage_transferred);
		if (!_is_angry) {
			// While happy, damage is cut to 40% and floored, so 20 becomes 8.
			damage = Mathf.FloorToInt(0.4f * damage);

			// A hit of more than 5 reduced damage (for example 15 raw gives 6) during the rocket
			// dash skips straight to self-destruct. The counter of 49 means the next tick reaches
			// 50. No hp is taken.
			if (StateFn == _STATE_RocketLeft && damage > 5) {
				PT2.sound_g.PlayUncommonSfx("robo_wail", _transform.position, 1f, 0f);
				_GoToState(STATE.DEFEATED_DEBUG);
				_wait_counter = 49;
				_rocket_charge_hitbox.Deactivate();
				return false;
			}
		}



		hp -= damage;
		// Hits on a wreck only push it and pause it for about 1 s before it checks Gale's distance
		// again.
		if (!_is_alive) {
			PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, _is_angry ? (1f / 40f) : (1f / 10f), 2);
			_knockback_velocity = attack_result.knock_back;
			_GoToState(STATE.DEFEATED_WAIT);
			_wait_time = -0.9f;
			return false;
		}

		PT2.item_gen.DisplayNumber(_transform.position, damage, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
		if (_my_health_bar != null) {
			_my_health_bar.UpdateHealth(hp, max_hp);
		}

		//check the angry remarks here:
		if (!_is_angry) {
			// Hits that leave hp above 135 only start a remark. Once hp reaches 135 or below, the
			// robot turns angry and joins the entrance sequence at count 29, so its next tick
			// fires command 220.
			if (hp > 0.9f * max_hp) {
				if (!PT2.director.DialoguersAreInOperation()) {
					PT2.director.StartCommand(221, _transform);
				}
			}
			else {
				ObjectPoolExtensions.RecycleAll(PT2.level_builder.trigger_prefab);
				_is_angry = true;
				_GoToState(STATE.ENTRANCE_TO_FIRST_ENCOUNTER);
				_wait_counter = 29;
			}
		}

		// The kill runs once. Later hits during either death sequence still subtract hp but do not
		// restart it. This is the only path that returns true.
		if (hp <= 0 && StateFn != _STATE_DeathSequence && StateFn != _STATE_DeathSequence2) {
			//projectiles that are already out - vanish?
			ObjectPoolExtensions.RecycleAll(LevelBuildLogic.prefabs_in_memory["SmartProjectile"]);

			if (_my_health_bar != null) {
				_my_health_bar.Exit();
				_my_health_bar = null;
			}

			_my_looping_audio.Stop();

			_knockback_velocity = attack_result.knock_back * 2.7f;
			// The robot faces against the knockback, so a push to the right leaves it facing left.
			_transform.localScale = _knockback_velocity.x > 0f ? GL.flipped_x : Vector3.one;

			PT2.camera_control.ActionShake(0.2f, 1f / 16f, 2, 0);
			PT2.director.ActionPause(0.2f);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position + new Vector3(-1f, 1f, 0f), 1, Vector2.zero, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _transform.position, 1, Vector2.one, DIRECTION.RIGHT);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_BURST, _transform.position, 1, Vector2.one, DIRECTION.RIGHT);

			PT2.juicer.J_ColorFlash(_sprite, false, 0.5f);
			PT2.sound_g.PlayUncommonSfx("metal_sweetener_1", _transform.position, 1f, 0.7f, 1f);
			PT2.sound_g.AdjustMusicVolume("temp Ranma It All Comes Down To This", 1f, 1f, false, false);
			_GoToState(STATE.DEFEATED);
			// Writes the defeat to the save file using the strings given to Initialize.
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
			GL.C_DisownStickies(_transform, 2, attack_result.knock_back);
			return true;
		}

		return false;
	}

	public void InformStringEvent (string message) { }

	/// <summary>
	/// Handles animation events from the sprite: 5 and 6 are punch hits, 9 launches the rocket
	/// fist, 10 recalls it, and 40 starts the rocket dash. The others change state or play sounds.
	/// </summary>
	public void InformEvent (int event_id) {
		DebugTexter.Inform("ANIM EVENT!" + event_id);
		switch (event_id) {
			case 1:
				_GoToState(STATE.TRANSITION);
				_wait_time = 2f;
				break;
			case 2:
				PT2.director.StartCommand(216, _transform);
				_GoToState(STATE.HAPPY_IDLE);
				break;
			case 4:
				_GoToState(STATE.ANGRY_WALK);
				break;
			case 5:
				Hitbox.AttackStat atk_stat = DB.AT_map["peace_keeper_punch"];
				// The punch knockback angle points forward: 10 when facing right, 170 when facing
				// left. Events 5 and 6 differ only in hitbox offset.
				atk_stat.knock_back_angle = _transform.localScale.x > 0f ? 10f : 170f;
				PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position + new Vector3(_transform.localScale.x > 0f ? 2.66f : -2.66f, -0.52f, 0f), new Vector2(1.3f, 1.3f), atk_stat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
				break;
			case 6:
				atk_stat = DB.AT_map["peace_keeper_punch"];
				atk_stat.knock_back_angle = _transform.localScale.x > 0f ? 10f : 170f;
				PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position + new Vector3(_transform.localScale.x > 0f ? 2.15f : -2.15f, -0.76f, 0f), new Vector2(1.3f, 1.3f), atk_stat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
				break;
			case 7:
				PT2.sound_g.PlayUncommonSfx("robo_punch", _transform.position, 1f, 0.5f);
				break;
			case 8:
				_velocity.x = 0f;
				break;
			case 9:
				PT2.sound_g.PlayUncommonSfx("robo_rocket_fist_launch", _transform.position, 1f, 0.5f);
				DIRECTION dir;
				Vector3 spawn_pos;
				// The fist spawns 1 unit ahead and 0.5 units up, moving in the facing direction,
				// with this transform passed as its owner.
				if (_transform.localScale.x > 0f) {
					spawn_pos = new Vector3(_transform.position.x + 1f, _transform.position.y + 0.5f, _transform.position.z);
					dir = DIRECTION.RIGHT;
				}
				else {
					spawn_pos = new Vector3(_transform.position.x - 1f, _transform.position.y + 0.5f, _transform.position.z);
					dir = DIRECTION.LEFT;
				}

				GameObject new_object = PT2.level_builder._SpawnGameObjectAndPoolDuringRuntime("SmartProjectile", spawn_pos);
				new_object.GetComponent<SmartProjectileLogic>().Set(0, spawn_pos, Vector3.zero, dir, _transform);
				break;
			case 10:
				// The fist is recalled only while hp is above 0.
				if (hp > 0) {
					_GoToState(STATE.ROCKET_FIST_BACK);
				}
				break;
			case 40:
				_GoToState(STATE.ROCKET_DASH_LEFT);
				break;

		}
	}
}
