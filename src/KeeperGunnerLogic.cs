/*
 * Runs a ground enemy that patrols or stands guard, spots a target in a sight box ahead of it, and
 * then shoots, runs or dashes depending on how far away the target is. Each state is an int
 * constant paired with a method. _GoToState resets the three counters, sets the animator and swaps
 * StateFn. FixedUpdate calls StateFn on every physics step before applying gravity and moving
 * through Mover2. _DecideCourseOfAction is the hub that most combat states return to, and it reads
 * _target, so a target must be known before any state reaches it. Animation events delivered to
 * InformEvent start and end the dash.
 */
using UnityEngine;

public class KeeperGunnerLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IGaleJumpable, IMessageInterface
{
	/// <summary>
	/// Horizontal speed that _DecideCourseOfAction gives when running toward or away from a target.
	/// </summary>
	private const float stats_kgunner_run_spd = 8f;
	
	public Sprite[] gunner_still_frames;
	/// <summary>
	/// Offset from the body origin used as the eye for line-of-sight checks; aiming and shooting
	/// use a separate height of 0.625 instead.
	/// </summary>
	private Vector3 _eye_offset = new Vector3(0.25f, 1.15f, 0f);





	// COMPONENTS
	private Hurtbox _main_hurtbox;
	private int hp;
	private int max_hp;
	private Hitbox _body_dash_hitbox;
	
	private System.Action StateFn;
	private Mover2 _mover2;
	private Animator _anim;
	private SpriteRenderer _sprite;
	private Transform _transform;
	private Transform _target;
	private BoxCollider2D _platbox;
	
	// COUNTERS
	private float _wait_time;
	/// <summary>
	/// Second timer, used as a throttle for periodic scans and aim-frame updates while _wait_time
	/// measures time spent in the current state.
	/// </summary>
	private float _wait_time_alt;
	/// <summary>
	/// Counts repeats inside a state: shots fired while aiming, or facing flips while confused.
	/// </summary>
	private int _state_counter;
	
	// RUNTIME
	private string _object_code;
	private string _defeated_GIS;
	
	// MOTION
	private Vector3 _velocity;
	/// <summary>
	/// Gravity in units per second squared, added to _velocity.y each step.
	/// </summary>
	private const float FREEFALL_DECEL = -38f;
	
	// BEHAVIORAL
	private bool _is_friendly;
	private char _my_ai_tag;
	private AIZone.AI_COMMAND _received_ai_instruction;
	

	// === INITS =============================================================
	// =======================================================================
	private void Awake()
	{
		tag = GL.tag_enemy_wall;
		
		_transform = transform;
		_platbox = GetComponent<BoxCollider2D>();
		_sprite = GetComponentInChildren<SpriteRenderer>();
		// The Animator and SpriteEventScript must sit on the first SpriteRenderer's object;
		// registering as client routes their animation events into InformEvent.
		_anim = _sprite.GetComponent<Animator>();
		(_anim.GetComponent<SpriteEventScript>()).client = this;

		_mover2 = GetComponent<Mover2>();
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);

		// The first Hitbox among the children becomes the dash hitbox.
		_body_dash_hitbox = GetComponentInChildren<Hitbox>();
	}
	
	
	/// <summary>
	/// Must be called before the first FixedUpdate, which invokes StateFn without a null check. Any
	/// initial_behavior other than "stand_guard" or "patrol" throws.
	/// </summary>
	public void Initialize( string object_code, string defeated_GIS, bool face_right, string initial_behavior, char ai_tag)
	{
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		
		// AI and movement
		_my_ai_tag = ai_tag;
		_target = null;
		
		// Facing is read back elsewhere in this class from the sign of localScale.x.
		_transform.localScale = face_right ? Vector3.one : GL.flipped_x;
		
		_body_dash_hitbox.attack_stats = DB.AT_map["keeper_gunner_dash"];
		
		if (initial_behavior == "stand_guard")
			_GoToState(STATE_STAND_GUARD);
		else if (initial_behavior == "patrol")
			_GoToState(STATE_WALK);
		else
			throw new System.Exception("Unrecognized 'initial_behavior' for KeeperGunner! value = " + initial_behavior);
		
		max_hp = hp = 40;
	}

	// === EVENT RECEIVERS ===================================================
	private void _GoToState( int new_state )
	{
		// Every transition restarts both timers and the counter, so each state measures its own
		// time from zero.
		_wait_time = 0f;
		_wait_time_alt = 0f;
		_state_counter = 0;
		
		// Aiming sets sprite frames by hand, so the animator is switched off there and switched
		// back on by any later transition.
		if (new_state != STATE_AIMING && !_anim.enabled)
			_anim.enabled = true;
		
		switch (new_state)
		{
		case STATE_BOUNCED:
			_anim.ForceStateNormalizedTime(0f);
			_anim.SetInteger(GL.anim, 1);
			StateFn = _STATE_Bounced;
			break;
		case STATE_HURT:
			_anim.ForceStateNormalizedTime(0f);
			_anim.SetInteger(GL.anim, 3);
			
			// Faces against the knockback: a hit knocking it right (positive x) turns it to face
			// left. ReceiveAttackResult stores the knockback in _velocity before coming here.
			if (_velocity.x > 0f)
				_transform.localScale = GL.flipped_x;
			else
				_transform.localScale = Vector3.one;
			
			StateFn = _STATE_Hurt;
			break;
		case STATE_STAND_GUARD:
			_anim.SetInteger(GL.anim, 0);
			StateFn = _STATE_StandGuard;
			break;
		case STATE_WALK:
			// Patrol speed is 3.5 in the facing direction; _STATE_Walk does not damp it, so the
			// speed holds while walking.
			if (_transform.localScale.x > 0f)
				_velocity.x = 3.5f;
			else
				_velocity.x = -3.5f;

			_anim.SetInteger(GL.anim, 2);
			StateFn = _STATE_Walk;
			break;
		case STATE_STOP_THEN_MOVE:
			_velocity.x = 0f;

			_anim.SetInteger(GL.anim, 0);
			StateFn = _STATE_StopThenMove;
			break;
		case STATE_ALERTED:
			_anim.SetInteger(GL.anim, 4);
			StateFn = _STATE_Alerted;
			break;
		case STATE_AIMING:
			// Left unflipped because the aim frame picked in _UpdateAimingGraphic is chosen from
			// the full angle to the target.
			_transform.localScale = Vector3.one;
			_anim.enabled = false;
			StateFn = _STATE_Aiming;
			// Set after the reset so the first tick already exceeds the 0.2 threshold and draws an
			// aim frame at once.
			_wait_time_alt = 0.25f;
			break;
		case STATE_RUNNING:
			_anim.SetInteger(GL.anim, 5);
			StateFn = _STATE_Running;
			break;
		case STATE_CONFUSED:
			_anim.SetInteger(GL.anim, 0);
			StateFn = _STATE_Confused;
			break;
		case STATE_DASH:
			_anim.ForceStateNormalizedTime(0f);
			_anim.SetInteger(GL.anim, 6);
			_velocity.x = 0f;
			StateFn = _STATE_Dash;
			break;
		case STATE_DASH_ATK_COOLDOWN:
			StateFn = _STATE_DashAtkCooldown;
			break;
		case STATE_SEARCHING: break;
		}
	}
	
	public void InformStringEvent( string message )
	{
	}

	public void InformEvent( int event_id )
	{
		switch (event_id)
		{
		case SpriteEventScript.ANIM_START_ATTACK:
			// Launches toward the target's side at DASH_SPEED, with a knockback angle of 135 for a
			// dash to the right and 45 for one to the left. This reads _target, so it relies on
			// the target chosen before STATE_DASH began.
			if (_target.position.x > _transform.position.x)
			{
				_transform.localScale = Vector3.one;
				
				_velocity.x = DASH_SPEED;
				_body_dash_hitbox.attack_stats.knock_back_angle = 135f;
			}
			else
			{
				_transform.localScale = GL.flipped_x;
				
				_velocity.x = -DASH_SPEED;
				_body_dash_hitbox.attack_stats.knock_back_angle = 45f;
			}
			
			_body_dash_hitbox.Activate(2f);
			break;
			
		case SpriteEventScript.ANIM_END_ATTACK:
			_body_dash_hitbox.Deactivate();
			
			// Go back to running
			_GoToState(STATE_DASH_ATK_COOLDOWN);
			break;
		}
	}
	
	
	
	// === BEHAVIOR ==========================================================
	// G.states ------------------------------------------
	const int STATE_BOUNCED = -2;
	private void _STATE_Bounced()
	{
		// Loses 10% of its horizontal speed per step for half a second after a gale bounce, then
		// stands guard if a target is known and otherwise acts confused.
		_velocity.x *= 0.90f;
		
		if (_wait_time < 0.5f)
			return;
		
		if (_target == null)
			_GoToState(STATE_CONFUSED);
		else
			_GoToState(STATE_STAND_GUARD);
	}
	
	
	const int STATE_HURT = -1;
	private void _STATE_Hurt()
	{
		// Friction applies only on the ground, so knockback keeps its horizontal speed in the air;
		// recovery waits for both 1 s and a landing.
		if (_mover2.collision_info.below)
			_velocity.x *= 0.87f;
		
		if (_wait_time > 1.0f && _mover2.collision_info.below)
		{
			if (_target != null)
				_DecideCourseOfAction();
			else
				_GoToState(STATE_CONFUSED);
		}
	}
	
	
	const int STATE_STAND_GUARD = 0;
	private void _STATE_StandGuard()
	{
		// Guard never moves on its own; it bleeds off leftover speed and scans every 0.2 s.
		_velocity.x *= 0.9f;
		
		// CHECK: Found someone to attack! 
		if (_EnterAlertStateSituation())
			return;
	}
	
	
	const int STATE_WALK = 1;
	private void _STATE_StopThenMove()
	{
		// After 3 s stopped, it faces the way the last AI instruction says (unchanged for any
		// other command) and resumes walking.
		if (_wait_time > 3.0f)
		{
			if (_received_ai_instruction == AIZone.AI_COMMAND.GO_LEFT)
				_transform.localScale = GL.flipped_x;
			
			else if (_received_ai_instruction == AIZone.AI_COMMAND.GO_RIGHT)
				_transform.localScale = Vector3.one;
			
			_GoToState(STATE_WALK);
		}

		// CHECK: Found someone to attack! 
		if (_EnterAlertStateSituation())
			return;
	}
	
	
	const int STATE_STOP_THEN_MOVE = 2;
	private void _STATE_Walk()
	{
		// Scans every 0.2 s while walking; a find switches to STATE_ALERTED with _target set.
		if (_wait_time > 0.2f)
		{
			_wait_time = 0f;
			
			// CHECK: Found someone to attack! 
			_target = _ScanForTargetToAttack();
			if (_target != null) { _GoToState(STATE_ALERTED); return; }
		}
	}
	
	
	private Transform _ScanForTargetToAttack()
	{
		DIRECTION facing = _transform.localScale.x > 0 ? DIRECTION.RIGHT : DIRECTION.LEFT;
		// Friendly gunners look for enemies and others look for the player, inside a 5 by 2 sight
		// box in the facing direction.
		int mask = _is_friendly ? GL.mask_ENEMY : GL.mask_PLAYER;
		Collider2D[] colliders = GL.E_SightBoxAll(_transform.position, new Vector2(5f,2f), facing, mask);

		if (colliders.Length == 0) // ----<<
			return null;

		// No obstacle blocking view of each intersecting object?
		foreach (Collider2D collider in colliders)
		{
			// Returns the first collider, in the order GL.E_SightBoxAll gave them, with no ground
			// between the eye and that collider's transform position; returns null if every one is
			// blocked.
			if (GL.E_ObstacleBlockingSight(_transform.position + _eye_offset,
										   collider.transform.position,
										   GL.mask_GROUND) == false)
				return collider.transform; // ---------------<<
		}

		return null;
	}

	
	// === ACTION and INTELLIGENCE ==========================================
	// G.states ------------------------------------------
	const int STATE_ALERTED = 3;
	private void _STATE_Alerted()
	{
		// Slows for 0.5 s and then chooses an action, using the _target set by the scan that led
		// here.
		_velocity.x *= 0.9f;
		
		// PERIOD: Half a second to observe, then...
		if (_wait_time > 0.5f)
		{
			_DecideCourseOfAction(); // -----------------<<
		}
	}
	
	
	// === RUNNING TO GET NEAR ANIM ==========================================
	// G.states ------------------------------------------
	const int STATE_RUNNING = 5;
	private void _STATE_Running()
	{
		// CHECK: Ready to halt and transit to aim
		if (_wait_time < 0.5f) // NOTE: At least stay visible for some time to observe
			return;
		
		// Both timers start at 0 on entry, so once _wait_time passes 0.5 this test is already
		// true. A run therefore lasts about 0.5 s before the next decision, carried by the speed
		// _DecideCourseOfAction set.
		if (_wait_time_alt > 0.2f)
		{
			DebugTexter.Inform("EnteredAttackStateSituation", "ffffff", false, false, -1f, 0);
			_DecideCourseOfAction();
		}
	}
	
	
	// === AIMING BEHAVIOR ===================================================
	// G.states ------------------------------------------
	const int STATE_AIMING = 4;
	private void _STATE_Aiming()
	{
		_velocity.x *= 0.85f;
		
		// Refreshes the aim frame every 0.2 s as the target moves.
		if (_wait_time_alt > 0.2f)
		{
			_wait_time_alt = 0f;
			_UpdateAimingGraphic();
		}
		
		// TIMING 1: 1.25 seconds after starting to aim, shoot the bullet
		if (_wait_time > 1.25f && _state_counter == 0)
		{
			// _state_counter limits this to one shot per aiming cycle. Re-entering STATE_AIMING
			// from the decision resets the counter and starts a new 1.25 s wind-up.
			_UpdateAimingGraphic();
			_ShootStunBullet();
			
			_state_counter++;
		}
		
		// TIMING 2: Regroup after 1.5 seconds
		if (_wait_time > 1.5f)
		{
			_DecideCourseOfAction(); // -----------------<<
		}
	}
	
	
	const int STATE_DASH = 7;
	private void _STATE_Dash()
	{
		// Fallback in case the attack animation's end event has not moved it on within 2 s. The
		// dash velocity is not damped in this state.
		if (_wait_time > 2.0f)
			_DecideCourseOfAction();
	}
	
	
	const int STATE_DASH_ATK_COOLDOWN = 8;
	private void _STATE_DashAtkCooldown()
	{
		// Coasts after the dash, losing 10% of its speed per step for 0.5 s, then decides again.
		_velocity.x *= 0.9f;
		
		if (_wait_time > 0.5f)
			_DecideCourseOfAction(); // ----<<
	}
	
	
	const int STATE_SEARCHING = 10;
	
	
	// === COSMETIC EFFECTS =================================================
	private void _UpdateAimingGraphic()
	{
		// The eye sits 0.625 above the origin. The direction to the target falls into one of 8
		// sectors, and the sector indexes the aim sprite table.
		Vector3 eye = new Vector3(_transform.position.x, _transform.position.y + 0.625f, 0f);
		float angle = GL.M_Vector2ToAngle(_target.position - eye);
		int quadrant = GL.M_AngleToQuadrant(angle, 8);
		
		_sprite.sprite = PT2.sprite_lib.enemy_gunner_frames[quadrant];
	}
	
	
	private void _ShootStunBullet()
	{
		Vector3 eye = new Vector3(_transform.position.x, _transform.position.y + 0.625f, 0f);
		float angle = GL.M_Vector2ToAngle(_target.position - eye);
		// Normalised to 0..360 so the left-facing test is a single range, with angles between 90
		// and 270 counting as left.
		if (angle < 0f) angle += 360f;
		
		bool facing_left = angle > 90f && angle < 270f;
		
		PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.25f, 6f, 1, facing_left, LeanTweenType.linear);
		
		// Set motion
		Vector2 norm_dir = GL.M_AngleToVector2(angle);
		
		// Spawn a bullet
		ProjectileLogic proj = PT2.item_gen.SummonProjectile(eye);
		PT2.sound_g.PlayCommonSfx(7, _transform.position, 1f, 0.95f, GL.M_RandomPitch(GL.M_RandomPitch(1f, 0.1f), 0.1f));
		proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.RED_LASER_BEAM);
		// The laser moves at 31 units per second along the unit aim direction.
		proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 31f * norm_dir, angle, angle);
		proj.SimulateForward(0, true, 2f);
	}
	
	
	// === ACTION PROC =======================================================
	// G.states ------------------------------------------
	private bool _EnterAlertStateSituation()
	{
		// CHECK: Found someone to attack! 
		if (_wait_time_alt > 0.2f) // NOTE: Increase if enemy isn't reacting often enoough
		{
			// Shared by the guard, stop and confused states. It scans at most every 0.2 s using
			// _wait_time_alt, and on a find it goes alert and returns true so the caller stops.
			_wait_time_alt = 0f;
			
			_target = _ScanForTargetToAttack();
			if (_target != null)
			{
				_GoToState(STATE_ALERTED);
				return true; // -----------------<<
			}
		}
		
		return false;
	}
	
	
	private const float DASH_SPEED = 12f;
	private void _DecideCourseOfAction()
	{
		// Requires _target to be non-null. A target 10 away leads to aiming and one 20 away to
		// running toward it. At 6 away it runs off if there is more than 3 units of room behind,
		// or aims if there is not. At 3 away with a wall behind it dashes.
		float dist = Vector2.Distance(_transform.position, _target.position);
		bool target_to_right = _target.position.x > _transform.position.x;
		
		// CASE 1: Target WITHIN shooting range?
		if (dist >= 8f && dist <= 16f)
		{
			_GoToState(STATE_AIMING); // -----------------<<
		}
		
		// CASE 2: Target TOO FAR?
		else if (dist > 16f)
		{
			_transform.localScale = target_to_right ? Vector3.one : GL.flipped_x;
			_velocity.x = target_to_right ? stats_kgunner_run_spd : -stats_kgunner_run_spd;
			
			_GoToState(STATE_RUNNING); // -----------------<<
		}
		
		// CASE 3: Target TOO CLOSE?
		else
		{
			// Room to retreat is measured on the side opposite the target.
			float avail_dist = GL.E_GetAvailableDistance2(_platbox, target_to_right ? DIRECTION.LEFT : DIRECTION.RIGHT, GL.mask_GROUND, 5f, 12f, 1.5f, 46f);
			
			if (avail_dist > 3f)
			{
				// Turns away from the target and runs. The velocity is set before _GoToState,
				// which leaves it untouched for STATE_RUNNING.
				_transform.localScale = target_to_right ? GL.flipped_x : Vector3.one;
				_velocity.x = target_to_right ? -stats_kgunner_run_spd : stats_kgunner_run_spd;
				_GoToState(STATE_RUNNING);
			}
			else if (dist < 4f)
				_GoToState(STATE_DASH);
			else
				_GoToState(STATE_AIMING);
		}
	}
	
	// G.states ------------------------------------------
	const int STATE_CONFUSED = 6;
	private void _STATE_Confused()
	{
		_velocity.x *= 0.9f;
		
		// CHECK: Found someone to attack! 
		if (_EnterAlertStateSituation())
			return;
		
		// NO TARGET: Lost track, so still confused, but facing the random wrong direction
		if (_wait_time > 0.7f)
		{
			_wait_time = 0f;
			
			// Turns around every 0.7 s; the fourth turn, about 2.8 s in, ends the confusion and it
			// walks the way it now faces.
			_transform.localScale = _transform.localScale.x > 0f ? GL.flipped_x : Vector3.one;

			// After confusion being done for some times, return to walk life
			_state_counter++;
			if (_state_counter > 3)
				_GoToState(STATE_WALK);
		}
	}
	
	
	private void FixedUpdate()
	{
		// Time.deltaTime here is the fixed step, and both timers advance before the state runs.
		_wait_time += Time.deltaTime;
		_wait_time_alt += Time.deltaTime;
		// State logic runs before gravity and movement, so any velocity it sets is used in this
		// same step.
		StateFn();
		
		// Gravity
		_velocity.y += FREEFALL_DECEL * Time.deltaTime;
		// Fall speed is capped at 15; from rest, gravity of 38 per second squared reaches the cap
		// in about 0.4 s.
		if (_velocity.y < -15f) _velocity.y = -15f;
		
		// Do movement and ground check
		_mover2.Move(_velocity * Time.deltaTime);
		// Head bump
		if (_mover2.collision_info.above || _mover2.collision_info.below)
			_velocity.y = 0f;
	}
	
	
	// === HURTBOX INTERFACE =================================================
	public bool ReceiveAttackResult( Hurtbox.AttackResult attack_result )
	{
		DebugTexter.Inform("Gunner received damage=" + attack_result.final_damage_transferred + " / knockback=" + attack_result.knock_back + " / LIMB=" + attack_result.dmg_to_limb, "ffffff", false, false, -1f, 0);
		
		// From 40 HP, four 10-damage hits kill.
		hp -= attack_result.final_damage_transferred;
		
		if (hp <= 0)
		{
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
			
			PT2.camera_control.ActionShake(0.1f, 0.0625f);
			GL.C_DisownStickies(_transform, 4, attack_result.knock_back);
			// Gives the carcass at least 2 units of upward knockback so it pops up even from a
			// flat or downward hit; it then flies at 1.2 times that knockback.
			if (attack_result.knock_back.y <= 2f)
				attack_result.knock_back.y = 2f;
			
			PT2.item_gen.CreateCarcass(4, _transform.position, 1.2f * attack_result.knock_back, false, false);
			gameObject.Recycle();
			return true;
		}
		else
		{
			PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.125f, 0.2f, 2, LeanTweenType.linear);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260", false);
			
			// The knockback becomes the velocity before entering STATE_HURT, which reads its sign
			// to choose the facing.
			_velocity = attack_result.knock_back;
			_GoToState(STATE_HURT);
		}
			
		return false;
	}


	public GALE_JUMP_RXN ReceiveGalesJump( Transform bouncer_transform, ref Vector3 velocity )
	{
		_GoToState(STATE_BOUNCED);
		// Pushes the bouncer away horizontally: a bouncer to the right of the gunner gets +2,
		// otherwise -2, plus 7 upward.
		velocity.x = bouncer_transform.position.x > _transform.position.x ? 2f : -2f;
		velocity.y = 7f;
		
		return GALE_JUMP_RXN.BOUNCE_REPELLED;
	}

	public void InformAttackResult( Hurtbox.AttackResult attack_result )
	{
	}
	
	
	private void OnTriggerEnter2D( Collider2D other )
	{
		if (other.gameObject.layer != GL.num_layer_AIZone)
			return;
	}
}
