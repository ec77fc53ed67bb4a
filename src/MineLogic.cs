/*
 * Drives a pooled mine enemy; only the flying variant has behaviour here. Initialize_P1Flyer sets
 * up one instance and picks its first state. GoToState then swaps the StateFn delegate, which
 * FixedUpdate calls once per physics tick. The flyer goes idle, opens, builds speed, homes in and
 * finally explodes. Hits and bounces alter the shared _velocity, _momentum and _gravity fields
 * that FixedUpdate integrates into movement. Every state change resets _wait_time and
 * _misc_counter, so each state counts time and ticks from its own entry.
 */
using UnityEngine;

public class MineLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IGaleJumpable, IMessageInterface {
	private enum MINE_TYPE {
		P1_FLYER_MINE,
		P1_ROLLER_MINE
	}
	/// <summary>
	/// Chooses which attack handler ReceiveAttackResult uses and whether gravity acts on _momentum
	/// or on _velocity.
	/// </summary>
	private MINE_TYPE _type;
	// STATES ==============================================
	private enum FLYER_STATE {
		IDLE,
		OPENING,
		BUILD_SPEED,
		HOMING,
		ABOUT_TO_EXPLODE,
		LAUNCH
	}
	private enum ROLLER {
		SCANNING,
		MOVING
	}
	
	
	/// <summary>
	/// Per-tick behaviour of the current state; FixedUpdate skips it while it is null.
	/// </summary>
	private System.Action StateFn;
	
	
	// COMPONENTS ==========================================
	private Mover2 _mover2;
	private BoxCollider2D _platbox;
	private Hurtbox _hurtbox;
	
	private Animator _anim;
	private SpriteRenderer _sprite;
	private Transform _transform, _target;
	private LoopingAudioLogic _my_looping_audio;

	// MOVEMENT ============================================
	private Vector3 _velocity, _momentum;
	
	// COMBAT ==============================================
	private int hp, max_hp;
	
	// MISC ================================================
	private float _wait_time;
	private int _misc_counter;
	private bool _misc_bool;
	private string _instruction;
	private string _object_code, _defeated_GIS;
	private float _gravity, _terminal_vy;
	
	
	
	// METHODS =============================================
	void Awake () {
		_velocity = Vector3.zero;		
		_transform = transform;
		_platbox = GetComponent<BoxCollider2D>();
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_mover2 = GetComponent<Mover2>();
		// Routes animation events from the child sprite into InformEvent and InformStringEvent.
		GetComponentInChildren<SpriteEventScript>().client = this;
		_hurtbox = GetComponentInChildren<Hurtbox>();
	}
	
	
	
	
	/// <summary>
	/// Must run after Awake on every reuse from the pool, because it overwrites every field that
	/// the last life changed: hp, sprite colour and rotation, collider sizes, gravity and momentum.
	/// </summary>
	public void Initialize_P1Flyer(string object_code, string defeated_GIS, string instruction) {
		_type = MINE_TYPE.P1_FLYER_MINE;
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		_instruction = instruction;
		_target = PT2.gale_script.GetTransform();
		
		gameObject.tag = GL.tag_enemy_ghost;
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_ONLY);

		_sprite.color = Color.white;
		_sprite.transform.localEulerAngles = Vector3.zero;
		_platbox.size = new Vector2(1.0f, 1.0f);
		_platbox.offset = Vector2.zero;
		max_hp = hp = 20;
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
		_hurtbox.SetColliderSize(new Vector2(1.0f, 1.0f), Vector2.zero);
		_hurtbox.poise = 1.0f;
		_hurtbox.defense = 2;
		
		_transform.localScale = Vector3.one;
		// Each instance gets its own looping spin sound; _P1Flyer_Explode releases it when the
		// mine explodes.
		_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		_my_looping_audio.Follow(_transform);
		_my_looping_audio.SetUp(false, 0, "p1_flying_mine_spin", true, 1.0f, 0.5f, 1.0f, 40f, true);
		
		
		_gravity = 0.0f;
		_terminal_vy = -15.0f;
		_velocity = (Vector3)Vector2.zero;
		
		
		// A launched mine starts with 12 units/s of downward momentum that FixedUpdate damps, and
		// it skips IDLE so it never waits to see the player.
		if(instruction == "launching") {
			_momentum = 12.0f * Vector3.down;
			PT2.juicer.J_RotateTween(_sprite.transform, 360.0f, Vector3.zero, 1.0f, LeanTweenType.easeOutCirc, null);
			_P1Flyer_GoToState(FLYER_STATE.OPENING);
		}
		else {
			_momentum = Vector3.zero;
			_P1Flyer_GoToState(FLYER_STATE.IDLE);
		}
	}
	
	
	
	/// <summary>
	/// Resetting the timer, the counter and the animator speed here means state functions can treat
	/// them as zero at entry; IDLE then overrides the counter.
	/// </summary>
	private void _P1Flyer_GoToState(FLYER_STATE new_state) {
		_wait_time = 0.0f;
		_misc_counter = 0;
		_anim.speed = 1.0f;
		switch(new_state) {
			case FLYER_STATE.IDLE : {
				_anim.SetInteger(GL.anim, 0);
				// A random start from 0 to 9 staggers the first sight check, so mines spawned
				// together don't all check on the same tick.
				_misc_counter = UnityEngine.Random.Range(0, 10);
				StateFn = this._STATE_P1FlyerIdle;
			} break;
			
			
			
			case FLYER_STATE.OPENING : {
				PT2.sound_g.PlayUncommonSfx("p1_flying_mine_open", _transform.position, 1.0f, 0.5f, 1.0f, 0.0f);
				_anim.SetInteger(GL.anim, 1);
				StateFn = this._STATE_P1FlyerOpen;
			} break;
			
			
			
			case FLYER_STATE.BUILD_SPEED : {
				// Starts the spin animation slow; _STATE_P1FlyerBuildSpeed raises it back to full
				// speed.
				_anim.speed = 0.1f;
				_anim.SetInteger(GL.anim, 2);
				_my_looping_audio.AdjustVolumeGradually(1.0f, 0.04f);
				StateFn = this._STATE_P1FlyerBuildSpeed;
			} break;
			
			
			
			
			case FLYER_STATE.HOMING : {
				_anim.SetInteger(GL.anim, 2);
				StateFn = this._STATE_P1FlyerHoming;
			} break;
			
			
			
			
			case FLYER_STATE.ABOUT_TO_EXPLODE : {
				// Turns gravity on for the fall before the blast, the same value a hit sets.
				_gravity = -15.0f;
				_my_looping_audio.Stop();
				
				PT2.sound_g.PlayUncommonSfx("p1_flying_mine_fail", _transform.position, 1.0f, 0.5f, GL.M_RandomPitch(1.0f, 0.1f), 0.0f);
				PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.cyan, Color.white, 1.0f, 4, LeanTweenType.linear, null);
				PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.6f, 27.0f, 2, false, LeanTweenType.linear, null, 0.0f);
				StateFn = this._STATE_P1FlyerAboutToExplode;
			} break;
		}
	}
	
	
	
	
	
	/// <summary>
	/// Runs the sight check only on every fourth tick. From a counter of 7 the first tick reaches 8
	/// and checks at once; after that the counter resets and counts 1, 2, 3 before the next check.
	/// </summary>
	private void _STATE_P1FlyerIdle() {
		_misc_counter++;
		if(_misc_counter < 4)
			return;
		_misc_counter = 0;
		
		if(GL.E_SightBox(_transform.position, new Vector2(10.0f, 8.0f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) ) {
			_P1Flyer_GoToState(FLYER_STATE.OPENING);
		}
	}
	
	
	
	
	private void _STATE_P1FlyerOpen() {
		// Waiting for animation to end
		if(_wait_time > 0.8f) {
			_P1Flyer_GoToState(FLYER_STATE.BUILD_SPEED);
		}
	}
	
	
	
	
	/// <summary>
	/// Speed rises 0.025 per tick from 0.1, so it reaches 1.0 after 36 ticks, but the state leaves
	/// at 0.7 seconds whatever the speed is.
	/// </summary>
	private void _STATE_P1FlyerBuildSpeed() {
		if(_anim.speed < 1.0f) {
			_anim.speed += 0.025f;
		}
		
		if(_wait_time > 0.7f) {
			_P1Flyer_GoToState(FLYER_STATE.HOMING);
		}
	}
	
	
	
	
	
	/// <summary>
	/// The timer starts when homing begins, so the mine explodes by itself 9 seconds after entering
	/// this state if it never gets within 0.65 units of the target.
	/// </summary>
	private void _STATE_P1FlyerHoming() {
		// Explode if near target
		if( Vector2.Distance(_target.position, _transform.position) < 0.65f ) {
			_P1Flyer_Explode();
			return;
		}
		
		
		// Decays gravity left over from a hit. For example, -15 becomes about -2 after 50 ticks.
		_gravity *= 0.96f;
		_misc_counter++;
		Vector3 dif = _target.position - _transform.position;
		Vector3 new_vel = 10.0f * GL.M_Vector3MakeSum1(dif);
		// Steering updates only every tenth tick, which gives the flight a lagging, swooping path.
		if(_misc_counter % 10 == 0) {
			_velocity = GL.M_Vec2VelocityChange(_velocity, new_vel, 0.5f);
		}
		
		
		// Angle towards target
		float angle = _sprite.transform.localEulerAngles.z;
		// Tilts the sprite by at most 1 degree per tick toward 10 degrees either side of level,
		// depending on where the target is horizontally.
		if(Mathf.Abs(new_vel.x) < 3.0f) {// Level out
			angle = Mathf.MoveTowardsAngle(angle, 0.0f, 0.5f);
		}
		else if(new_vel.x > 0.0f) {// Angle down
			angle = Mathf.MoveTowardsAngle(angle, 350.0f, 1f);
		}
		else {// Angle up
			angle = angle = Mathf.MoveTowardsAngle(angle, 10.0f, 1f);
		}
		_sprite.transform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
		
		
		
		
		
		
		// The warning speeds up in stages: a beep every 20 ticks after 3 seconds, a beep with a
		// red flash every 10 ticks after 6, and every 5 ticks after 8.
		if(_wait_time > 9.0f) {
			_P1Flyer_Explode();
		}
		else if(_wait_time > 8.0f) {
			if(_misc_counter % 5  == 0) {
				PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1.0f, 1.0f, 2);
				_sprite.color = _sprite.color == Color.white ? GL.C_HexToColor("ff6060", 255) : Color.white;
			}
		}
		else if(_wait_time > 6.0f) {
			if(_misc_counter % 10 == 0) {
				PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1.0f, 1.0f, 2);
				_sprite.color = _sprite.color == Color.white ? GL.C_HexToColor("ff6060", 255) : Color.white;
			}
		}
		else if(_wait_time > 3.0f) {
			if(_misc_counter % 20  == 0) {
				PT2.sound_g.PlayGlobalUncommonSfx("p1_beep", 1.0f, 1.0f, 2);
				
			}
		}
	}
	
	
	
	
	
	/// <summary>
	/// Falls under gravity while re-aiming at 4 units/s toward the target on every tenth tick, then
	/// blows up after one second.
	/// </summary>
	private void _STATE_P1FlyerAboutToExplode() {
		_misc_counter++;
		if(_misc_counter % 10 == 0) {
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, 
											_transform.position, 
											-1, 
											0.7f * Vector2.one, 
											DIRECTION.NONE, 
											GL.black_color, 
											false
			);
			
			Vector3 dif = _target.position - _transform.position;
			_velocity = 4.0f * GL.M_Vector3MakeSum1(dif);
		}
		
		if(_wait_time > 1.0f) {
			_P1Flyer_Explode();
		}
	}
	
	
	
	
	
	
	/// <summary>
	/// Writes the defeat to the save file before the explosion, so this object is recorded whether
	/// the player killed it or its timer ran out.
	/// </summary>
	private void _P1Flyer_Explode() {
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
		
		PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, _transform.position, false);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 4, Vector2.zero, DIRECTION.NONE, "8393ca", false);
		_my_looping_audio.Release();
		_my_looping_audio = null;
		ObjectPoolExtensions.Recycle(gameObject);
		
		// The sound still uses _transform.position after Recycle.
		PT2.sound_g.PlayCommonSfx(149, _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(0.9f, 0.1f), 0.0f);
	}
	
	
	
	
	
	
	
	
	
	public void InformStringEvent(string message) {
		
	}
	
	public void InformEvent(int event_id) {
		switch(event_id) {
			case 0 : {
				
			} break;
		}
	}
	
	/// <summary>
	/// Pushes the jumper 4 units/s horizontally away from the mine's centre and 7 units/s up. The
	/// mine itself does not move.
	/// </summary>
	public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity) {
		PT2.sound_g.PlayGlobalCommonSfx(148, 0.4f, GL.M_RandomPitch(1.0f, 0.1f), 0);
		velocity.x = bouncer_transform.position.x > _transform.position.x ? 4.0f : -4.0f;
		velocity.y = 7.0f;
		return GALE_JUMP_RXN.BOUNCE_REPELLED;
	}
	
	
	
	
	public void InformAttackResult(Hurtbox.AttackResult attack_result) {
		
	}
	
	
	
	
	/// <summary>
	/// Returns true only when the hit brings a flyer to zero hp; the roller handler always returns
	/// false.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result) {
		if(_type == MINE_TYPE.P1_FLYER_MINE)
			return _P1Flyer_AttackResult(attack_result);
		else if(_type == MINE_TYPE.P1_ROLLER_MINE)
			return _P1Roller_AttackResult(attack_result);
		
		return false;
	}
	
	
	
	
	
	/// <summary>
	/// A bomb or flame hit costs four times the damage in total but shows the triple part in the
	/// popup. With 5 damage, hp drops by 20, the whole max_hp, so a fresh mine starts to explode.
	/// </summary>
	private bool _P1Flyer_AttackResult(Hurtbox.AttackResult attack_result) {
		hp -= attack_result.final_damage_transferred;
		
		if(attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) || 
			attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME) ) {
			
			hp -= 3 * attack_result.final_damage_transferred;
			PT2.item_gen.DisplayNumber(_transform.position, 3 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED, null);
		}
		else
			PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL, null);
		
		
		// A hit cancels homing velocity, turns on gravity and sends the mine along the knockback,
		// with horizontal knockback tripled.
		_velocity = (Vector3)Vector2.zero;
		_gravity = -15.0f;
		_momentum.x = 3.0f * attack_result.knock_back.x;
		_momentum.y = attack_result.knock_back.y;
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 2, Vector2.zero, DIRECTION.NONE, "8393ca", false);
		PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null, 0.0f);
		
		
		if(hp <= 0) {
			// The guard keeps later hits from restarting the one-second fuse.
			if(StateFn != this._STATE_P1FlyerAboutToExplode) {
				_P1Flyer_GoToState(FLYER_STATE.ABOUT_TO_EXPLODE);
			}
			
			return true;
		}
		else if(StateFn == this._STATE_P1FlyerIdle) {
			_P1Flyer_GoToState(FLYER_STATE.OPENING);
		}
		
		return false;
	}
	
	
	
	
	
	
	
	private bool _P1Roller_AttackResult(Hurtbox.AttackResult attack_result) {
		return false;
	}
	
	
	
	
	
	
	
	void FixedUpdate() {
		// Inside FixedUpdate, Time.deltaTime gives the fixed step, so _wait_time counts physics
		// time.
		_wait_time += Time.deltaTime;
		
		if(StateFn != null) {
			StateFn();
		}
		
		// A flyer's gravity goes into _momentum so that homing, which overwrites _velocity, cannot
		// cancel the fall; the clamp keeps the fall at -15 units/s or slower.
		if(_type == MINE_TYPE.P1_FLYER_MINE) {
			_momentum.y += _gravity * Time.deltaTime;
			if(_momentum.y < _terminal_vy) {
				_momentum.y = _terminal_vy;
			}
		}
		else {
			_velocity.y += _gravity * Time.deltaTime;
			if(_velocity.y < _terminal_vy) {
				_velocity.y = _terminal_vy;
			}
		}
		
		
		
		_mover2.Move(Time.deltaTime * (_velocity + _momentum) );
		// Momentum decays by 5% per tick, so knockback and launch speed fade while _velocity stays
		// as set.
		_momentum *= 0.95f;
	}
}
