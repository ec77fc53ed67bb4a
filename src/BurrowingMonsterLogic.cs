/*
 * Runs a burrowing drake enemy as a timed state machine. Initialize_P1Drake sets its stats,
 * collider sizes and attack, then starts it underground. Each FixedUpdate advances _wait_time,
 * runs the state function held in StateFn, then applies gravity and moves through Mover2.
 * _P1Drake_GoToState is the single place that resets the timer, picks a collider setup and
 * animation, and swaps StateFn. Numbered events through InformEvent also change state or spit
 * rocks. Hits arrive through ReceiveAttackResult, which either knocks the drake into recovery or,
 * once hp reaches zero, records the defeat and recycles the object.
 */
using UnityEngine;

public class BurrowingMonsterLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IMessageInterface
{
	enum MONSTER_TYPE
	{
		P1_DRAKE
	}
	enum P1_DRAKE_STATE
	{
		UNDERGROUND_IDLE,
		EMERGING,
		ABOVEGROUND_IDLE,
		SPITTING,
		ROLLING,
		ABOVEGROUND_IDLE_RECOVER,
		SUBMERGING
	}

	MONSTER_TYPE _type;

	BoxCollider2D _platbox;
	Hitbox _hitbox;
	Hurtbox _hurtbox;
	/// <summary>
	/// Per-tick function of the current state; it stays null until Initialize_P1Drake, and
	/// FixedUpdate then skips it but still applies gravity.
	/// </summary>
	System.Action StateFn;

	Mover2 _mover2;
	Animator _anim;
	SpriteRenderer _sprite;
	Transform _transform;

	// mechanics
	float _gravity = -38f;
	float _terminal_vy = -15f;

	Vector3 _velocity;

	int hp;
	int max_hp;
	/// <summary>
	/// Seconds since the last state change; every state compares against it, and a negative value
	/// lengthens the next wait.
	/// </summary>
	float _wait_time;

	/// <summary>
	/// Tick counter used by the spitting state to re-face the player every fourth tick.
	/// </summary>
	int _misc_counter;
	/// <summary>
	/// Comma-separated burrow_locations text, read in pairs of vector strings by
	/// _P1Drake_RandomizeLocation.
	/// </summary>
	string _instruction;
	string _object_code;
	string _defeated_GIS;

	void Awake()
	{
		_velocity = Vector3.zero;
		_transform = transform;
		_platbox = GetComponent<BoxCollider2D>();
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_mover2 = GetComponent<Mover2>();
		// Registers this object as the sprite-event client so it can receive InformEvent calls.
		GetComponentInChildren<SpriteEventScript>().client = this;

		_hurtbox = GetComponentInChildren<Hurtbox>();
		_hitbox = GetComponentInChildren<Hitbox>();
	}

	public void Initialize_P1Drake(string object_code, string defeated_GIS, string burrow_locations)
	{
		gameObject.tag = GL.tag_enemy_ghost;
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);

		_type = MONSTER_TYPE.P1_DRAKE;
		_object_code = object_code;
		_defeated_GIS = defeated_GIS;
		_instruction = burrow_locations;

		max_hp = hp = 30;
		_wait_time = -1f + 0.25f * Random.value;

		// The rolling state writes knock_back_angle on this attack_stats object each time it
		// starts a roll.
		_hitbox.attack_stats = DB.AT_map["p1_sand_drake_roll"];

		_gravity = -38f;
		_terminal_vy = -15f;
		_hitbox.SetColliderSize(true, 0.8f, 0.8f, new Vector2(0f, -0.2f));
		_platbox.size = new Vector2(1f, 0.6f);
		_platbox.offset = new Vector2(0f, -0.325f);

		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;

		// Entering the first state resets _wait_time to zero, which replaces the random value set
		// above.
		_P1Drake_GoToState(P1_DRAKE_STATE.UNDERGROUND_IDLE);
	}

	public void InformStringEvent(string message)
	{

	}

	/// <summary>
	/// Event 1 enables the above-ground hurtbox, 2 ends emerging, 3 fires a rock and 4 starts
	/// recovery; any other id is ignored.
	/// </summary>
	public void InformEvent(int event_id)
	{
		switch(event_id)
		{
			case 1:
				_P1Drake_SetColliderBoxes(0);
				break;
			case 2:
				_P1Drake_GoToState(P1_DRAKE_STATE.ABOVEGROUND_IDLE);
				break;
			case 3:
				_P1Drake_SpitRock();
				break;
			case 4:
				_P1Drake_GoToState(P1_DRAKE_STATE.ABOVEGROUND_IDLE_RECOVER);
				break;
		}
	}

	/// <summary>
	/// Config 0 is above ground with a wide 1.6 by 0.6 hurtbox and no hitbox; 1 is buried with both
	/// boxes off; 2 is rolling with a 0.8 by 0.8 hurtbox matching the hitbox, which is active. Any
	/// other value changes nothing.
	/// </summary>
	void _P1Drake_SetColliderBoxes(int config)
	{
		if(config == 0)
		{
			_hurtbox.Activate();
			_hurtbox.SetColliderSize(new Vector2(1.6f, 0.6f), new Vector2(0f, -0.325f));

			_hitbox.Deactivate();
		}
		else if(config == 1)
		{
			_hurtbox.Activate(false);

			_hitbox.Deactivate();
		}
		else if (config == 2)
		{
			_hurtbox.Activate();
			_hurtbox.SetColliderSize(new Vector2(0.8f, 0.8f), new Vector2(0f, -0.2f));

			_hitbox.Activate(10f, 0f);
		}
	}

	/// <summary>
	/// Entries pair up as the ends of segments, so "a,b,c,d" gives two segments; rand 1 uses str[2]
	/// and str[3], and the drake lands at a random point between them. An odd trailing entry is
	/// dropped by the division, and the text needs at least one pair.
	/// </summary>
	void _P1Drake_RandomizeLocation()
	{
		string[] str = _instruction.Split(',');
		int location_count = str.Length / 2;
		int rand = Random.Range(0, location_count);

		Vector3 p1 = PT2.GIS_ParseVec(str[2*rand]);
		Vector3 p2 = PT2.GIS_ParseVec(str[2*rand + 1]);
		
		_transform.position = Vector3.Lerp(p1, p2, Random.value);
	}

	void _P1Drake_SpitRock()
	{
		PT2.sound_g.PlayUncommonSfx("p1_spit", _transform.position);
		ProjectileLogic new_proj = PT2.item_gen.SummonProjectile(_transform.position);
		new_proj.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_WHELP_ROCK);

		// The same -15 vertical value is passed to both the arc calculation and SetMovement; the
		// angle is 70 when the throw goes right and 110 otherwise.
		float _arc_initial_vy = -15f;
		Vector2 calculatedvelocity = GL.M_CalculateProjectileArcVelocity(_transform.position,
										PT2.gale_script.GetTransform().position, 13f, _arc_initial_vy);
		new_proj.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, calculatedvelocity,
			calculatedvelocity.x > 0f ? 70f : 110f, 0f, _arc_initial_vy);
	}

	void _P1Drake_GoToState(P1_DRAKE_STATE drake_state)
	{
		// Resetting here gives every state a zero start, so callers that need another start, such
		// as the damage handler, must set it after this call.
		_wait_time = 0f;
		switch(drake_state)
		{
			case P1_DRAKE_STATE.UNDERGROUND_IDLE:
				_P1Drake_SetColliderBoxes(1);
				_anim.SetInteger(GL.anim, -1);
				StateFn = _STATE_P1Drake_UndergroundIdle;
				break;
			case P1_DRAKE_STATE.EMERGING:
				PT2.sound_g.PlayUncommonSfx("p1_burrowing", _transform.position);
				_P1Drake_SetColliderBoxes(1);
				_anim.SetInteger(GL.anim, 0);
				StateFn = _STATE_P1Drake_Emerging;
				break;
			case P1_DRAKE_STATE.ABOVEGROUND_IDLE:
				_P1Drake_SetColliderBoxes(0);
				_anim.SetInteger(GL.anim, 1);
				StateFn = _STATE_P1Drake_AboveGroundIdle;
				break;
			case P1_DRAKE_STATE.ROLLING:
				_P1Drake_SetColliderBoxes(2);
				_anim.SetInteger(GL.anim, 4);
				// The drake rolls toward the player at 10 units per second, flips its sprite and
				// tilts the knockback to 110 when moving right or 80 when moving left.
				if(PT2.gale_script.GetTransform().position.x > _transform.position.x)
				{
					_transform.localScale = GL.flipped_x;
					_hitbox.attack_stats.knock_back_angle = 110f;
					_velocity.x = 10f;
				}
				else
				{
					_transform.localScale = Vector3.one;
					_hitbox.attack_stats.knock_back_angle = 80f;
					_velocity.x = -10f;
				}
				PT2.sound_g.PlayUncommonSfx("p1_drake_squeak", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.01f));
				StateFn = _STATE_P1Drake_Rolling;
				break;
			case P1_DRAKE_STATE.SPITTING:
				_P1Drake_SetColliderBoxes(0);
				_misc_counter = 0;
				_anim.SetInteger(GL.anim, 3);
				StateFn = _STATE_P1Drake_Spitting;
				break;
			case P1_DRAKE_STATE.ABOVEGROUND_IDLE_RECOVER:
				_P1Drake_SetColliderBoxes(0);
				_anim.SetInteger(GL.anim, 1);
				StateFn = _STATE_P1Drake_IdleRecover;
				break;
			case P1_DRAKE_STATE.SUBMERGING:
				_P1Drake_SetColliderBoxes(1);
				PT2.sound_g.PlayUncommonSfx("p1_burrowing", _transform.position);
				_velocity.x = 0f;
				_anim.SetInteger(GL.anim, 5);
				StateFn = _STATE_P1Drake_Submerging;
				break;
		}
	}

	void _STATE_P1Drake_IdleRecover()
	{
		// Friction applies only on the ground, so knockback decays per tick, for example 10, then
		// 9, then 8.1.
		if(_mover2.collision_info.below) _velocity.x *= 0.9f;

		if(_wait_time > 0.5f && _mover2.collision_info.below)
		{
			// After 0.5 s on the ground, a one-unit box touching the AI-zone mask sends the drake
			// underground; otherwise it returns to the above-ground idle state.
			if(GL.E_SightBox(_transform.position, Vector2.one, DIRECTION.LEFT_N_RIGHT, GL.mask_AIZone))
			{
				_P1Drake_GoToState(P1_DRAKE_STATE.SUBMERGING);
			}
			else
			{
				_P1Drake_GoToState(P1_DRAKE_STATE.ABOVEGROUND_IDLE);
			}
		}
	}

	void _STATE_P1Drake_Spitting()
	{
		_misc_counter++;
		// The counter passes 3 on the fourth increment, so facing is refreshed every fourth tick;
		// the rock itself is fired by event 3.
		if(_misc_counter > 3)
		{
			_misc_counter = 0;
			_transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ?
										GL.flipped_x : Vector3.one;
		}

		if(_wait_time > 0.6f)
		{
			_P1Drake_GoToState(P1_DRAKE_STATE.ABOVEGROUND_IDLE_RECOVER);
		}
	}

	void _STATE_P1Drake_Rolling()
	{
		// At 10 units per second, a 0.5 s roll covers about 5 units before recovery starts.
		if(_wait_time > 0.5f)
		{
			_P1Drake_GoToState(P1_DRAKE_STATE.ABOVEGROUND_IDLE_RECOVER);
		}
	}

	void _STATE_P1Drake_AboveGroundIdle()
	{
		if(_wait_time > 1f)
		{
			bool facing_gale = GL.E_SightBox(_transform.position, new Vector2(10f, 5f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) != null;

			// When the player is inside the 10 by 5 box, the drake rolls 90% of the time; when the
			// player is outside it, the drake always spits.
			if(facing_gale && Random.value < 0.9f)
			{
				_P1Drake_GoToState(P1_DRAKE_STATE.ROLLING);
			}
			else
			{
				_P1Drake_GoToState(P1_DRAKE_STATE.SPITTING);
			}
		}
	}

	void _STATE_P1Drake_UndergroundIdle()
	{
		if(_mover2.collision_info.below) _velocity.x *= 0.9f;

		// After 0.5 s, the drake emerges once the player enters a 20 by 10 box around it.
		if(_wait_time > 0.5f && GL.E_SightBox(_transform.position, new Vector2(20f, 10f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER))
		{
			_P1Drake_GoToState(P1_DRAKE_STATE.EMERGING);
		}
	}

	void _STATE_P1Drake_Emerging()
	{
		// Falls back to idle after 1.5 s if event 2 has not already moved it there.
		if(_wait_time > 1.5f)
		{
			_P1Drake_GoToState(P1_DRAKE_STATE.ABOVEGROUND_IDLE);
		}
	}

	void _STATE_P1Drake_Submerging()
	{
		_velocity.x = 0f;

		if(_wait_time > 2f)
		{
			// Relocation happens while buried, after the 2 s submerge, so the jump is not visible.
			_P1Drake_RandomizeLocation();

			_P1Drake_GoToState(P1_DRAKE_STATE.UNDERGROUND_IDLE);
		}
	}

	// attacks
	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{

	}

	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Only the drake type is handled; the result is true only when the hit killed it.
		if(_type == MONSTER_TYPE.P1_DRAKE)
		{
			return _P1Drake_AttackResult(attack_result);
		}

		return false;
	}

	bool _P1Drake_AttackResult(Hurtbox.AttackResult attack_result)
	{
		PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred);
		hp -= attack_result.final_damage_transferred;

		if(hp <= 0)
		{
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
			PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0);
			GL.C_DisownStickies(_transform, 3, attack_result.knock_back);
			PT2.sound_g.PlayUncommonSfx("p1_drake_death", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.01f));
			PT2.item_gen.CreateCarcass(-5, _transform.position, 1.4f * attack_result.knock_back,
							true, attack_result.knock_back.x < 0f, "P1_DRAKE");

			gameObject.Recycle();
			return true;
		}

		PT2.sound_g.PlayUncommonSfx("p1_drake_pain", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
		PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position,
							4, Vector2.one, DIRECTION.NONE, "4dd260");

		// GoToState sets animation 1 and a zero timer, so animation 2 and -0.5 s are applied after
		// it; recovery then lasts at least 1 s, because the check fires only once _wait_time
		// exceeds 0.5.
		_velocity = attack_result.knock_back;
		_P1Drake_GoToState(P1_DRAKE_STATE.ABOVEGROUND_IDLE_RECOVER);
		_anim.SetInteger(GL.anim, 2);

		_wait_time = -0.5f;

		return false;
	}

	void FixedUpdate()
	{
		// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step; at 0.02 s, vy falls
		// by 0.76 per tick and hits the -15 cap after about 20 ticks.
		_wait_time += Time.deltaTime;

		StateFn?.Invoke();
		_velocity.y += _gravity * Time.deltaTime;
		if(_velocity.y < _terminal_vy) _velocity.y = _terminal_vy;

		_mover2.Move(_velocity * Time.deltaTime);
		// A floor or ceiling contact after the move cancels vertical speed so gravity does not
		// build up.
		if(_mover2.collision_info.above || _mover2.collision_info.below) _velocity.y = 0f;
	}
}
