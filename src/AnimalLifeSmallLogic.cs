/*
 * A small ambient creature whose only initializer here sets it up as a bird, run as a state
 * machine from FixedUpdate. Each tick advances _wait_time, runs the current StateFn, applies
 * gravity, moves through Mover2 while _use_mover2 holds, and periodically runs DetectFn. Every
 * state change goes through _FreeBird_GoToState, which resets the timer and picks the animation
 * id, velocity and next StateFn. Spotting danger, an alert event or a hit sets the bird fleeing or
 * kills it, writing its object code to the save file.
 */
using UnityEngine;
using System;


public class AnimalLifeSmallLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface
{
	////////////////////////////////////////////////////////////////////////////////
	// immutable
	enum FREE_BIRD_STATE
	{
		IDLE,
		HOP,
		PECK,
		EAT_WORM,
		FLEE
	};

	enum PROFILE
	{
		P1_BIRD,
		P1_LIZARD,
		P1_MOUSE,
		P1_JELLYROID,
	};

	////////////////////////////////////////////////////////////////////////////////
	// references
	PROFILE					_type = PROFILE.P1_BIRD;
	Transform				_transform;
	Transform				_gale_transform;
	BoxCollider2D			_platbox;
	Hurtbox					_hurtbox;
	SpriteRenderer			_sprite;
	Animator				_anim;
	Mover2					_mover2;

	////////////////////////////////////////////////////////////////////////////////
	// variables
	float					_gravity;
	float					_terminal_vy;
	Vector3					_velocity;
	Vector3					_field_leftside;
	Vector3					_field_rightside;

	// main function callback
	Action StateFn;

	// instructions
	string					_object_code;		// this is the value that we write onto the PocketSaveSlot byte array
												// when the player destroys it. Or at least, this is the name of
												// the relevant property in PocketSaveSlot.
	string					_GIS_cmd;			// store this because we might allow for drops, such as eggs from
												// birds who know egg laying (yay walnuts!)

	float					_wait_time;
	bool					_fleeing;		// dont flee until frightened
	int						_anim_id;
	bool					_use_mover2;

	// function magic
	Action DetectFn;
	/// <summary>
	/// Shared by all instances and cycled 0 to 9 at each initialization, so neighbouring birds
	/// start their detection countdowns at different values and do not all scan on the same tick.
	/// </summary>
	static int DETECT_COUNT_INIT = 0;
	int _detect_count;
	void Awake() {
		_transform = transform;
		_platbox = GetComponent<BoxCollider2D>();
		_sprite = GetComponentInChildren<SpriteRenderer>();
		_anim = _sprite.GetComponent<Animator>();
		_hurtbox = GetComponentInChildren<Hurtbox>();
		_mover2 = GetComponent<Mover2>();
		_sprite.GetComponent<SpriteEventScript>().client = this;
	}

////////////////////////////////////////////////////////////////////////////////
//# FREE_BIRD
////////////////////////////////////////////////////////////////////////////////

	public void InitializeFreeBird(string move_range_instructions, string extra_gis_cmd, string object_code)
	{
		_type = PROFILE.P1_BIRD;
		_object_code = object_code;		// sets the name of the property in PocketSaveSlot used for object state saving
		_GIS_cmd = extra_gis_cmd;
		_fleeing = false;

		_terminal_vy = -13;
		_gravity = -30;
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
		tag = GL.tag_enemy_ghost;
		_use_mover2 = true;

		_platbox.size = new Vector2(0.25f, 0.25f);
		_platbox.offset = Vector2.zero;
		_hurtbox.SetColliderSize(new Vector2(0.375f, 0.375f), new Vector2(0, 0.0625f));
		_hurtbox.poise = 0.5f;

		_transform.eulerAngles = Vector3.zero;
		// Flipped x means facing right here, matching the rightward hop in _FreeBird_GoToState.
		_transform.localScale = UnityEngine.Random.value < 0.5f ? GL.flipped_x : Vector3.one;

		_FreeBird_GoToState(FREE_BIRD_STATE.IDLE);
		// Overrides the wait set by the IDLE entry; since idle lasts until _wait_time reaches 2,
		// the first idle lasts between 0 and 2 seconds.
		_wait_time = 2 * UnityEngine.Random.value;

		_gale_transform = PT2.gale_script.GetTransform();

		// Without instructions the bird roams 2 units either side of its spawn; otherwise the
		// first two comma-separated tokens give the left and right bounds, of which only x is
		// used.
		if(move_range_instructions == null)
		{
			_field_leftside = new Vector3(_transform.position.x - 2, 0, 0);
			_field_rightside = new Vector3(_transform.position.x + 2, 0, 0);
		}
		else
		{
			string[] tokens = move_range_instructions.Split(',');

			_field_leftside = PT2.GIS_ParseVec(tokens[0]);
			_field_rightside = PT2.GIS_ParseVec(tokens[1]);
		}

		DetectFn = _P1Bird_DetectDanger;
		DETECT_COUNT_INIT = (DETECT_COUNT_INIT + 1) % 10;
		_detect_count = DETECT_COUNT_INIT;
	}

	void _FreeBird_GoToState(FREE_BIRD_STATE new_state)
	{
		// Once frightened, every requested transition becomes FLEE, including the return to idle
		// after an interrupted worm-eating animation.
		if(_fleeing) new_state = FREE_BIRD_STATE.FLEE;
		_wait_time = 0;
		float f = UnityEngine.Random.value;

		switch(new_state)
		{
			case FREE_BIRD_STATE.IDLE:
			{
				// Poses 2, 4 and 5 pass through pose 7 before returning to the plain idle pose 0.
				if(_anim_id == 4 || _anim_id == 2 || _anim_id == 5)
				{
					_anim_id = 7;	// to get back up
				}
				else _anim_id = 0;
				_velocity.x = 0;
				StateFn = _STATE_BirdIdle;
				// States end when _wait_time reaches 2, so starting at a random value up to 1
				// gives an idle of 1 to 2 seconds.
				_wait_time = UnityEngine.Random.value;
				break;
			}
			case FREE_BIRD_STATE.HOP:
			{
				if(UnityEngine.Random.value < 0.67f) _anim_id = 1;
				else _anim_id = 2;

				// The same roll f decides direction, but leaving the range forces it: a bird right
				// of the right bound gets f = 1 and hops left.
				if(_transform.position.x > _field_rightside.x)
				{
					f = 1;
				}
				else if(_transform.position.x < _field_leftside.x)
				{
					f = 0;
				}

				if(f < 0.5f)
				{
					_velocity.x = 1;
					_transform.localScale = GL.flipped_x;
				}
				else
				{
					_velocity.x = -1;
					_transform.localScale = Vector3.one;
				}

				if(_anim_id == 1)
				{
					StateFn = _STATE_BirdAction;

					PT2.sound_g.PlayUncommonSfx("bird_chirp" + UnityEngine.Random.Range(1, 4), _transform.position, 1, 0.7f, GL.M_RandomPitch(1), 0);
				}
				else
				{
					// The side hop stays still until the sprite's jump event (InformEvent 1) sets
					// its takeoff velocity.
					_velocity.x *= 2.5f;
					StateFn = _STATE_BirdSideHop;
				}

				_wait_time = 1.5f * UnityEngine.Random.value;
				break;
			}
			case FREE_BIRD_STATE.PECK:
			{
				_velocity.x = 0;
				_anim_id = (f < 0.5f) ? 3 : 4;
				_wait_time = 1.5f * UnityEngine.Random.value;
				StateFn = _STATE_BirdAction;
				break;
			}
			case FREE_BIRD_STATE.EAT_WORM:
			{
				_anim_id = 5;
				_velocity.x = 0;
				// Fixed start of 0.6 makes the worm-eating action last 1.4 seconds.
				_wait_time = 0.6f;
				StateFn = _STATE_BirdAction;
				break;
			}
			case FREE_BIRD_STATE.FLEE:
			{
				// Flight skips Mover2 collision and gravity; _STATE_BirdFlee moves the transform
				// directly, away from the player at 5 to 7 units horizontally and 4 to 5 upward.
				_use_mover2 = false;

				_anim_id = 6;
				if(_gale_transform.position.x > _transform.position.x)
				{
					_velocity.x = -5f;
					_transform.localScale = Vector3.one;
				}
				else
				{
					_velocity.x = 5f;
					_transform.localScale = GL.flipped_x;
				}
				_gravity = 0;
				_velocity.x *= (1 + 0.4f * UnityEngine.Random.value);
				_velocity.y = 4f + UnityEngine.Random.value;

				PT2.sound_g.PlayUncommonSfx("bird_fly", _transform.position, 1, 0.4f, GL.M_RandomPitch(1), 0.35f * UnityEngine.Random.value);

				StateFn = _STATE_BirdFlee;

				// Event 911 is handled as a flee request by other birds, so one scared bird sets
				// off the others within the box.
				GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(10, 10));

				break;
			}
		}
		_anim.SetInteger(GL.anim, _anim_id);
	}



	////////////////////////////////////////////////////////////////////////////////
	// STATES #[GS]
	void _STATE_BirdIdle()
	{
		if(_wait_time < 2) return;

		float new_state_roll = UnityEngine.Random.value;
		if(new_state_roll < 0.5f)
		{
			_FreeBird_GoToState(FREE_BIRD_STATE.HOP);
		}
		else if(new_state_roll < 0.95f)
		{
			_FreeBird_GoToState(FREE_BIRD_STATE.PECK);
		}
		else _FreeBird_GoToState(FREE_BIRD_STATE.EAT_WORM);
	}

	void _STATE_BirdSideHop()
	{
		if(!_mover2.collision_info.below) return;
		_velocity.x = 0;

		if(_wait_time < 2) return;
		_FreeBird_GoToState(FREE_BIRD_STATE.IDLE);
	}

	void _STATE_BirdAction()
	{
		if(_wait_time < 2) return;
		_FreeBird_GoToState(FREE_BIRD_STATE.IDLE);
	}

	void _STATE_BirdFlee()
	{
		_transform.position += _velocity * UnityEngine.Time.deltaTime;

		// Tilts at most 1 degree per tick toward 18 degrees on the side it is flying.
		float chg_angle = UnityEngine.Mathf.MoveTowardsAngle(_transform.eulerAngles.z, (_velocity.x < 0) ? -18 : 18, 1);
		_transform.eulerAngles = new Vector3(0, 0, chg_angle);

		if(_wait_time < 10) return;
		// _wait_time was reset on entering FLEE, so the bird is recycled after 10 seconds of
		// flight.
		gameObject.Recycle();
	}


	void _P1Bird_DetectDanger()
	{
		if(_fleeing) return;
		// A player within the 10 by 5 box, or a gale bomb within the 6 by 4 box, scares the bird.
		Collider2D col = GL.E_SightBox(_transform.position, new Vector2(10, 5), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER);
		if(col && col.gameObject.layer == GL.num_layer_PLAYER)
		{
			_P1Bird_Flee();
			return;
		}

		col = GL.E_SightBox(_transform.position, new Vector2(6, 4), DIRECTION.LEFT_N_RIGHT, GL.mask_LIFTABLE);
		if(col && col.gameObject.layer == GL.num_layer_LIFTABLE && col.GetComponent<BoxLogic>()._what == BoxLogic.WHAT.P1_GALE_BOMB)
		{
			_P1Bird_Flee();
			return;
		}
	}



	////////////////////////////////////////////////////////////////////////////////
	// comm
	void _P1Bird_Flee()
	{
		// Detection and alerts can both call this repeatedly; once already flying it does nothing.
		if(StateFn == _STATE_BirdFlee) return;

		_fleeing = true;

		// While eating a worm only _fleeing is set, so the flight starts at the next transition
		// when the animation ends.
		if(_anim_id != 5)	// lets not ruin the nice eat_worm animation
		{
			_FreeBird_GoToState(FREE_BIRD_STATE.FLEE);
		}

		// Records the object code without the extra command; only the death path passes _GIS_cmd.
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);



	}

	/// <summary>
	/// Always reports the hit as accepted after recycling the bird.
	/// </summary>
	bool _P1Bird_AttackResult(Hurtbox.AttackResult attack_result)
	{
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS_cmd, _transform.position);
		PT2.save_file.POC_Write(_object_code);
		PT2.sound_g.PlayUncommonSfx("bird_die", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1), 0.25f);

		if(attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) ||
		   attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME))
		{
			// Bomb or flame kills drop the roasted carcass type, other kills the plain one.
			PT2.item_gen.CreateCarcass(-51, _transform.position, attack_result.knock_back, false, false, "P1_ROAST_BIRD");
		}
		else PT2.item_gen.CreateCarcass(-50, _transform.position, attack_result.knock_back, false, false, "P1_WILD_BIRD");

		// Alerts over a 20 by 20 box, twice the range used when a bird takes flight.
		GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(20, 20));		// this is here to scare away nearby birds so
																					// they don't immediately eat the corpse

		gameObject.Recycle();

		return true;
	}


	////////////////////////////////////////////////////////////////////////////////
	// interface

	public void InformStringEvent(string message)
	{
	}

	public void InformEvent(int event_id)
	{
		switch(event_id)
		{
			case 1:	// BIRD JUMP
			{
				// Takeoff goes the way the bird faces: scale x above zero faces left, so x
				// velocity is -2.5.
				_velocity.y = 3;
				_velocity.x = _transform.localScale.x > 0 ? -2.5f : 2.5f;
				// Clearing the ground flag keeps _STATE_BirdSideHop from zeroing this velocity
				// until Mover2 reports landing again.
				_mover2.collision_info.below = false;
				break;
			}
			case 910:	// FLEE
			case 911:
			case 912:
			{
				if(_type == PROFILE.P1_BIRD)
				{
					_P1Bird_Flee();
				}
				break;
			}
		}
	}

	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		if(_type == PROFILE.P1_BIRD)
		{
			return _P1Bird_AttackResult(attack_result);
		}

		return true;
	}

////////////////////////////////////////////////////////////////////////////////
//# #[MONO]
////////////////////////////////////////////////////////////////////////////////

	void FixedUpdate()
	{
		// Counted before the state runs, so a state sees the time including this tick.
		_wait_time += UnityEngine.Time.deltaTime;
		if(StateFn != null) StateFn();

		// apply gravity #[GR]
		_velocity.y += _gravity * UnityEngine.Time.deltaTime;
		if(_velocity.y < _terminal_vy) _velocity.y = _terminal_vy;

		if(_use_mover2)
		{
			_mover2.Move(_velocity * UnityEngine.Time.deltaTime);
			// Zeroing y on floor or ceiling contact stops gravity from building up while resting.
			if(_mover2.collision_info.above || _mover2.collision_info.below) _velocity.y = 0;
		}

		if(DetectFn != null)
		{
			++_detect_count;
			// The counter rises to 11 before firing and resets to 0, so detection runs every 11
			// ticks after the staggered first run.
			if(_detect_count > 10)
			{
				_detect_count = 0;
				DetectFn();
			}
		}
	}
}
