/*
 * An enemy that lies frozen until the player comes near, then stirs awake and keeps choosing
 * between charging along the ground and jumping toward the player. Update adds the frame time to
 * _wait_time, runs the current state delegate StateFn, then applies gravity, clamps falling speed
 * and moves through Mover2. _GoToState resets the shared timer and counter, sets the animator
 * integer and swaps StateFn. Each state function polls timers or collision flags to choose its
 * next state. Hits arrive through ReceiveAttackResult, which spends hp and a super armor pool.
 * Initialize must run before the first state change, because _GoToState uses the looping audio
 * object that Initialize requests.
 */
using UnityEngine;
using System;

public class RockMimicLogic : MonoBehaviour, IGaleJumpable, IOwnHurtbox, IOwnHitbox
{
	/// <summary>
	/// Added to _velocity.y every second except while sleeping or waking; at 60 fps that is about
	/// 0.63 per frame.
	/// </summary>
	private const float _hog_gravity = -38.0f;
	/// <summary>
	/// Floor on vertical speed: a jump starting at 15 reaches -15 after (15 + 15) / 38 ≈ 0.79 s and
	/// falls no faster after that.
	/// </summary>
	private const float _hog_terminal_vy = -15.0f;

	/// <summary>
	/// Contact hitbox, active only during CHARGE; Awake does not look it up, so it must already be
	/// assigned before Awake runs.
	/// </summary>
	public Hitbox _body_hitbox;
	private Hurtbox _hurtbox;

	private int hp;
	private int max_hp;
	/// <summary>
	/// Damage soaked before a hit forces HURT; starts at 10 and refills to 6 after each stagger.
	/// </summary>
	private int _super_armor;

	private BoxCollider2D _platbox;

	/// <summary>
	/// Run once per Update, and also compared against state methods to tell which state is current.
	/// </summary>
	private Action StateFn;

	private Mover2 _mover2;

	private Animator _anim;
	private SpriteRenderer _sprite;
	private Transform _transform;
	private Transform _target;

	private LoopingAudioLogic _my_looping_audio;

	private bool _going_right;

	/// <summary>
	/// Seconds since the last _GoToState; WakingUp also subtracts from it to count fixed steps.
	/// </summary>
	private float _wait_time;
	/// <summary>
	/// Per-state counter: CHARGE counts wall-hit frames, WAKING_UP counts 0.1 s ticks.
	/// </summary>
	private int _misc_state_counter;

	//for record-keeping purposes
	private string _object_code;
	private string _defeated_GIS;

	private Vector3 _velocity;

	private void Awake()
	{
		tag = GL.tag_enemy_wall;

		_platbox = GetComponent<BoxCollider2D>();

		_transform = transform;
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();

		_mover2 = GetComponent<Mover2>();
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);

		_hurtbox = GetComponentInChildren<Hurtbox>();

		_body_hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.ENEMY;

		// Gives Update a non-null state before Initialize runs.
		StateFn = _STATE_Idle;
	}

	/// <summary>
	/// Any initial_behavior other than "idle" or "sleeping" throws; neither IDLE nor SLUMBER reads
	/// _target, so assigning it after the state change is enough.
	/// </summary>
	public void Initialize(string object_code, string defeated_GIS, string initial_behavior, bool face_right)
	{
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;

		_target = null;

		if (face_right == true)
		{
			_transform.localScale = GL.flipped_x;
		}
		else
		{
			_transform.localScale = Vector3.one;
		}

		_body_hitbox.attack_stats = DB.AT_map["rockeater_charge"];

		_super_armor = 10;
		// With 20 hp and 10 armor, hits of 4 leave hp at 16, 12, 8 and armor at 6, 2, -2, so the
		// third hit staggers.
		max_hp = hp = 20;

		_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		_my_looping_audio.Follow(_transform);
		_my_looping_audio.SetUp(false, 0, "rockmimic_charge", true, 1.0f, 0.95f, 1.0f, 40.0f, true);

		if (initial_behavior == "idle")
		{
			_GoToState((int)STATE.IDLE);
		}
		else if (initial_behavior == "sleeping")
		{
			_GoToState((int)STATE.SLUMBER);
		}
		else
		{
			throw new System.Exception("Unrecognized 'initial_behavior' for RockMimic! value = " + initial_behavior);
		}

		_target = PT2.gale_script.GetTransform();
	}

	public enum STATE { DEFEATED = -2, HURT = -1, IDLE = 0, PREPARE_CHARGE, CHARGE, PREPARE_TO_JUMP, JUMPING, LANDING, REBOUND, SLUMBER, WAKING_UP }
	/// <summary>
	/// Every transition clears the timer, the counter and the contact hitbox and restores animation
	/// speed. The STATE value doubles as the animator integer. Only CHARGE keeps the looping charge
	/// sound playing.
	/// </summary>
	private void _GoToState(int new_state)
	{
		_wait_time = 0.0f;
		_misc_state_counter = 0;

		_body_hitbox.Deactivate(0.0f);
		_anim.speed = 1.0f;
		if (new_state != (int)STATE.CHARGE)
		{
			_my_looping_audio.Stop();
		}

		switch (new_state)
		{
			case (int)STATE.DEFEATED:
				PT2.sound_g.PlayUncommonSfx("rockmimic_hurt", _transform.position, 1.0f, 0.7f, 1.0f);
				PT2.sound_g.PlayUncommonSfx("rockmimic_death", _transform.position, 1.0f, 0.7f, 1.0f);
				PT2.sound_g.PlayGlobalUncommonSfx("rockmimic_death", 1.0f, 1.0f, 0);
				_anim.SetInteger(GL.anim, (int)STATE.DEFEATED);
				StateFn = _STATE_Defeated;
				break;

			case (int)STATE.HURT:
				PT2.sound_g.PlayUncommonSfx("rockmimic_hurt", _transform.position, 1.0f, 0.7f, 1.0f);
				_anim.SetInteger(GL.anim, (int)STATE.HURT);
				StateFn = _STATE_Hurt;
				break;

			case (int)STATE.IDLE:
				_anim.SetInteger(GL.anim, (int)STATE.IDLE);
				StateFn = _STATE_Idle;
				break;

			case (int)STATE.PREPARE_CHARGE:
				PT2.sound_g.PlayUncommonSfx("rockmimic_prepare_charge", _transform.position, 1.0f, 0.7f, 1.0f);
				_anim.SetInteger(GL.anim, (int)STATE.PREPARE_CHARGE);

				// Faces the target once, at the start of the wind-up; the charge keeps this
				// direction even if the player moves.
				_going_right = (_target.position.x > _transform.position.x);
				_transform.localScale = (_going_right == true) ? GL.flipped_x : Vector3.one;

				StateFn = _STATE_PrepareCharge;
				break;

			case (int)STATE.CHARGE:
				_my_looping_audio.Play();
				_anim.SetInteger(GL.anim, (int)STATE.CHARGE);
				
				_body_hitbox.Activate(50.0f, 0.0f);
				StateFn = _STATE_Charge;
				break;

			case (int)STATE.PREPARE_TO_JUMP:
				_anim.SetInteger(GL.anim, (int)STATE.PREPARE_TO_JUMP);

				_going_right = (_target.position.x > _transform.position.x);
				_transform.localScale = (_going_right == true) ? GL.flipped_x : Vector3.one;

				StateFn = _STATE_PrepareToJump;
				break;

			case (int)STATE.JUMPING:
				PT2.sound_g.PlayUncommonSfx("heavy_jump", _transform.position, 1.0f, 0.8f, 1.0f);
				_anim.SetInteger(GL.anim, (int)STATE.JUMPING);

				// Leaves at 10 sideways and 15 up; with gravity of -38 the apex comes after about
				// 0.39 s.
				_velocity.x = (_going_right == true) ? 10.0f : -10.0f;
				_velocity.y = 15.0f;

				StateFn = _STATE_Jumping;
				break;

			case (int)STATE.LANDING:
				PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.SMOKE_LASER, new Vector3(_transform.position.x - 1.45f, _transform.position.y - 0.5f, 0.0f));
				PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.SMOKE_LASER, new Vector3(_transform.position.x + 1.45f, _transform.position.y - 0.5f, 0.0f));

				PT2.sound_g.PlayUncommonSfx("heavy_stomp", _transform.position, 1.0f, 0.6f, 1.0f);

				Hitbox.AttackStat atkstat = DB.AT_map["rockeater_stomp_cloud"];

				// The same stats are sent to two short-lived hitboxes, with the angle changed
				// between the calls: the left one knocks up-left at 135 degrees, the right one
				// up-right at 45.
				atkstat.knock_back_angle = 135.0f;
				PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(_transform.position.x - 1.25f, _transform.position.y - 0.5f, 0.0f), new Vector2(1.0f, 0.5f),
				atkstat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);

				atkstat.knock_back_angle = 45.0f;
				PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(_transform.position.x + 1.25f, _transform.position.y - 0.5f, 0.0f), new Vector2(1.0f, 0.5f),
				atkstat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);

				_anim.SetInteger(GL.anim, (int)STATE.LANDING);
				PT2.camera_control.ActionShake(0.25f, 0.03125f, 2);

				StateFn = _STATE_Landing;
				break;
			case (int)STATE.REBOUND:
				PT2.sound_g.PlayUncommonSfx("rockmimic_rebound", _transform.position, 1.0f, 0.6f, 1.0f);
				// The smoke appears on the side the mimic was moving toward, which is the wall it
				// struck.
				PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.SMOKE_SMALL, _transform.position + new Vector3((_velocity.x > 0) ? 1.0f : -1.0f, 0.0f, 0.0f));
				PT2.camera_control.ActionShake(0.125f, 0.03125f, 2);

				// Bounces back at a slower speed: charging right at +10 becomes -4.
				_velocity.x = (_velocity.x > 0.0f) ? -4.0f : 4.0f;
				_anim.SetInteger(GL.anim, (int)STATE.REBOUND);
				StateFn = _STATE_Rebound;
				break;

			case (int)STATE.SLUMBER:
				_anim.SetInteger(GL.anim, (int)STATE.SLUMBER);
				// While asleep the platform collider and hurtbox are off and the animation is
				// frozen; Update also skips gravity in this state.
				_platbox.enabled = false;
				_hurtbox.Activate(false, 0.0f, 0.0f);
				_anim.speed = 0.0f;

				StateFn = _STATE_Slumber;
				break;

			case (int)STATE.WAKING_UP:
				// No animator integer is set, so the frozen sleeping pose stays until tick 45 of
				// WakingUp.
				_anim.speed = 0.0f;
				StateFn = _STATE_WakingUp;
				break;
		}
	}

	private void _STATE_Idle()
	{
		// After one second of idling, a coin flip picks a charge or a jump.
		if (_wait_time > 1.0f)
		{
			if (UnityEngine.Random.value > 0.5f)
			{
				_GoToState((int)STATE.PREPARE_CHARGE);
			}
			else
			{
				_GoToState((int)STATE.PREPARE_TO_JUMP);
			}
		}
	}

	private void _STATE_PrepareCharge()
	{
		// Per-frame damping, so the slowdown depends on frame rate.
		_velocity.x *= 0.88f;

		if (_wait_time > 2.0f)
		{
			_GoToState((int)STATE.CHARGE);
		}
	}

	private void _STATE_Charge()
	{
		// Speed is set again every frame so that knockback or slowdown cannot stall the charge.
		_velocity.x = (_going_right == true) ? 10.0f : -10.0f;

		_body_hitbox.attack_stats.knock_back_angle = (_going_right == true) ? 45.0f : 135.0f;

		Vector2 bottom_back = GL.C_GetBoxCorner(_platbox, _going_right, true, 0.0f, 0.25f);
		Vector2 top_front = GL.C_GetBoxCorner(_platbox, _going_right, false, 0.0f, 0.25f);

		// Four rays between the back-bottom and front-top corners of the platform box reach 0.2
		// units ahead to detect walls or liftable objects.
		RaycastHit2D rhit = GL.C_CastMultiRays(bottom_back, top_front, new Vector2((_going_right == true ? 1 : -1) * 0.2f, 0.0f), GL.mask_GROUND_LIFTABLE, 4);

		if (rhit)
		{
			int layer = rhit.collider.gameObject.layer;

			if (layer == GL.num_layer_GROUND)
			{
				// Ground within 46 degrees of upright counts as floor or slope, for example a 30
				// degree ramp, and is not treated as a wall.
				float normal_angle = Vector2.Angle(rhit.normal, Vector2.up);
				if (normal_angle < 46)
				{
					return;
				}
			}

			// Frames without a hit do not reset this, so the sixth counted frame, consecutive or
			// not, triggers REBOUND.
			_misc_state_counter++;
			//Take 6 frames to determine if we really hit a wall.
			if (_misc_state_counter > 5)
			{
				_GoToState((int)STATE.REBOUND);
			}
		}
	}

	private void _STATE_Rebound()
	{
		_velocity.x *= 0.9f;

		if (_wait_time > 2.0f)
		{
			_GoToState((int)STATE.IDLE);
		}
	}

	private void _STATE_Hurt()
	{
		// Friction applies only on the ground, and HURT ends only once the mimic has landed after
		// one second.
		if (_mover2.collision_info.below == true)
		{
			_velocity.x *= 0.87f;
		}

		if (_wait_time > 1.0f && _mover2.collision_info.below == true)
		{
			_GoToState((int)STATE.IDLE);
		}
	}

	private void _STATE_PrepareToJump()
	{
		_velocity.x *= 0.88f;

		if (_wait_time > 0.5f)
		{
			_GoToState((int)STATE.JUMPING);
		}
	}

	private void _STATE_Jumping()
	{
		// The 0.2 s delay stops the takeoff frame, when below may still be true, from counting as
		// a landing.
		if (_wait_time > 0.2f && _mover2.collision_info.below == true)
		{
			_GoToState((int)STATE.LANDING);
		}
	}

	private void _STATE_Landing()
	{
		_velocity.x *= 0.88f;

		if (_wait_time > 0.6f)
		{
			_GoToState((int)STATE.IDLE);
		}
	}

	private void _STATE_Slumber()
	{
		// Wakes when the player enters a 2 by 2 sight box checked to both left and right.
		if (GL.E_SightBox(_transform.position, new Vector2(2.0f, 2.0f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER))
		{
			_GoToState((int)STATE.WAKING_UP);
		}
	}

	private void _STATE_WakingUp()
	{
		// Advances one tick per 0.1 s and keeps the remainder (0.13 leaves 0.03), with at most one
		// tick per frame: ticks 10, 25 and 45 come at about 1.0, 2.5 and 4.5 s, and the state ends
		// at about 6.3 s.
		if (_wait_time < 0.1f)
		{
			return;
		}
		else
		{
			_wait_time -= 0.1f;
		}

		_misc_state_counter++;

		if (_misc_state_counter == 10)
		{
			PT2.sound_g.PlayUncommonSfx("rockmimic_stirring", _transform.position, 1.0f, 0.7f, 1.0f);

			PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.125f, 0.03125f, 1);

			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f, -0.5f, 0.0f), 5, Vector2.zero, DIRECTION.UP, "7f5c44");
		}

		if (_misc_state_counter == 25)
		{
			PT2.sound_g.PlayUncommonSfx("rockmimic_stirring", _transform.position, 1.0f, 0.5f, 1.0f);

			PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.25f, 0.0625f, 1);

			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f, -0.5f, 0.0f), 9, Vector2.zero, DIRECTION.UP, "7f5c44");
		}

		if (_misc_state_counter == 45)
		{
			PT2.sound_g.PlayUncommonSfx("rockmimic_stirring", _transform.position, 1.0f, 0.25f, 1.0f);
			PT2.sound_g.PlayUncommonSfx("rockmimic_awaken", _transform.position, 1.0f, 0.4f, 1.0f);

			PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.4f, 0.0625f, 1);

			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position + new Vector3(0.4f, -0.5f, 0.0f), 5, Vector2.zero, DIRECTION.UP, "7f5c44");

			_anim.speed = 1.0f;
			// Restoring speed with the SLUMBER integer plays the wake animation from the frozen
			// pose; collision and the hurtbox return at the same moment.
			_anim.SetInteger(GL.anim, (int)STATE.SLUMBER);
			_platbox.enabled = true;
			_hurtbox.Activate(true, 0.0f, 0.0f);
		}

		if (_misc_state_counter == 49)
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 20, Vector2.one, DIRECTION.UP, "7f5c44", false);

			PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.SMOKE_SMALL, _transform.position + new Vector3(-0.75f, -0.5f, 0.0f));
			PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.SMOKE_SMALL, _transform.position + new Vector3(0.75f, -0.5f, 0.0f));
		}

		//End State
		if (_misc_state_counter >= 63)
		{
			_GoToState((int)STATE.IDLE);
		}
	}

	private void _STATE_Defeated()
	{
		if (_mover2.collision_info.below == true)
		{
			_velocity.x *= 0.92f;
		}

		// After 1.7 s it records the defeat, drops any attached stickies, releases the audio,
		// leaves a carcass and recycles the object.
		if (_wait_time > 1.7f)
		{
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
			GL.C_DisownStickies(_transform, 3, new Vector2(0.0f, 4.0f));

			_my_looping_audio.Release();
			_my_looping_audio = null;

			PT2.item_gen.CreateCarcass(5, _transform.position, _velocity, true, _transform.localScale.x > 0.0f);
			gameObject.Recycle();
		}
	}

	private void Update()
	{
		// The timer advances before the state runs, so thresholds are checked against the time
		// including this frame.
		_wait_time += Time.deltaTime;
		StateFn();

		//Gravity 
		if (StateFn != _STATE_Slumber && StateFn != _STATE_WakingUp)
		{
			// The terminal clamp below still runs in every state.
			_velocity.y += _hog_gravity * Time.deltaTime; ;
		}
		//Regulate terminal Y velocity.
		if (_velocity.y < _hog_terminal_vy)
		{
			_velocity.y = _hog_terminal_vy;
		}

		//Move
		_mover2.Move(_velocity * Time.deltaTime);
		//Check if we hit any builds
		if (_mover2.collision_info.above == true || _mover2.collision_info.below == true)
		{
			// Zeroing y on floor or ceiling contact stops gravity from building up speed while
			// grounded.
			_velocity.y = 0.0f;
		}
	}

	/// <summary>
	/// Sends the bouncer 2 units away sideways and 7 up, and reports that the bouncer is injured.
	/// </summary>
	public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
	{
		velocity.x = (bouncer_transform.position.x > _transform.position.x) ? 2.0f : -2.0f;
		velocity.y = 7.0f;
		return GALE_JUMP_RXN.RECEIVE_INJURY;
	}

	/// <summary>
	/// Returns true only for the killing hit. Light-only attacks and hits while asleep, waking or
	/// defeated do nothing.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		//Light-only attacks don't hurt us
		if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT) == true)
		{
			return false;
		}

		//Ignore hits while asleep, waking up or defeated.
		if (StateFn == _STATE_Slumber || StateFn == _STATE_WakingUp || StateFn == _STATE_Defeated)
		{
			return false;
		}

		//Health management
		hp -= attack_result.final_damage_transferred;

		if (hp <= 0)
		{
			// The death state slides and brakes from 1.5 times the knockback.
			_velocity = attack_result.knock_back * 1.5f;
			_body_hitbox.Deactivate(0.0f);
			PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f);

			PT2.camera_control.ActionShake(0.1f, 0.0625f, 2);
			_GoToState((int)STATE.DEFEATED);

			return true;
		}

		//Juicing
		PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2);

		//Super armor simulation
		_super_armor -= attack_result.final_damage_transferred;
		// A stagger sets velocity to the full knockback and interrupts any charge or jump.
		if (_super_armor <= 0.0f)
		{
			_super_armor = 6;
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260");
			_velocity = attack_result.knock_back;
			_GoToState((int)STATE.HURT);

		}

		return false;
	}

	/// <summary>
	/// A charge that lands on a hurtbox whose poise is at least 1, such as another mimic, bounces
	/// back as if it had hit a wall.
	/// </summary>
	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
		//Rebound from another mimic
		if (StateFn == _STATE_Charge && attack_result.atk_status == Hitbox.ATK_STATUS.ATK_SUCCESS && attack_result.collided_layer_mask == GL.mask_HURTBOX &&
							attack_result.damaged_party != null && attack_result.damaged_party.poise >= 1.0f)
		{

			_GoToState((int)STATE.REBOUND);
			return;
		}
	}
}
