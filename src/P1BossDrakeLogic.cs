/*
 * Drives a boss enemy as a state machine that runs once per physics step. FixedUpdate advances a
 * seconds timer, calls the current StateFn delegate, then applies gravity and moves through
 * Mover2. _GoToState is the single place that resets the shared timer and scratch counters, swaps
 * StateFn and runs each state's entry work. The state methods chain into each other through it,
 * from the entrance through roll, quake, chomp, lava breath and tail whip phases. InformEvent and
 * InformStringEvent let callers reshape hurtboxes, fire attacks and force transitions.
 * ReceiveAttackResult buffers hits, and _ApplyDamage applies them a few steps later and can end
 * the fight.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Positive x scale is the left-facing pose throughout. Initialize_BossDrake uses GL.flipped_x for
/// face_right, and rolls move at -10 whenever localScale.x is positive.
/// </summary>
public class P1BossDrakeLogic: MonoBehaviour, IOwnHurtbox, IMessageInterface
{	
	/// <summary>
	/// Each value picks a StateFn and its entry setup in _GoToState. NOTHING has no case there, so
	/// passing it only resets the timers, the roll hitbox and the hurtbox material.
	/// </summary>
	private enum BOSS_DRAKE_STATE
	{
		NOTHING = 0,
		ENTRANCE_A1,
		ENTRANCE_A2,
		ENTRANCE_B1,
		ENTRANCE_B2,
		ENTRANCE_B3,
		ENTRANCE_B4,
		ROLL_STRAIGHT_1,
		ROLL_STRAIGHT_2,
		ROLL_STRAIGHT_3,
		ROLL_BOUNCE_1,
		ROLL_BOUNCE_2,
		BURROW_TO_QUAKE_ATK,
		QUAKE,
		WAIT_B4_CHOMP,
		CHOMP_1,
		CHOMP_2,
		CHOMP_3,
		RISE_FOR_LAVA_BREATH,
		LAVA_BREATH,
		TAIL_WHIP_1,
		TAIL_WHIP_2,
		DIZZY_1,
		DIZZY_2,
		DEFEAT_A,
		DEFEAT_B
	}

	/// <summary>
	/// Each value picks a platbox and hurtbox layout in _AdjustCollisionBoxes. UNDERGROUND and
	/// DIZZY turn the platbox off, which also stops gravity in FixedUpdate.
	/// </summary>
	private enum COLLISION_SHAPE
	{
		UNDERGROUND = 0,
		DEFAULT,
		ROLLING,
		DIZZY,
		ROARING,
		DIVING_1,
		DIVING_2,
		DIVING_3
	}

	/// <summary>
	/// Uniform scale set in Initialize_BossDrake. localScale is always this times a plain or
	/// flipped unit vector, and most world offsets in the file multiply it so they keep step with
	/// the sprite size.
	/// </summary>
	private float _scalar = 1.0f;
	/// <summary>
	/// Gravity is added to vertical speed each step in units per second squared. _terminal_vy caps
	/// the fall speed at 15 units per second.
	/// </summary>
	private float _gravity = -38.0f;
	private float _terminal_vy = -15.0f;
	/// <summary>
	/// Seconds of ROLL_STRAIGHT_3 before bouncing starts. It is also the seconds of ROLL_BOUNCE_2
	/// before the boss burrows.
	/// </summary>
	private float _roll_attack_duration = 10.0f;
	
	/// <summary>
	/// The body collider. Its enabled flag also decides whether gravity acts, because FixedUpdate
	/// zeroes vertical speed while it is off.
	/// </summary>
	private BoxCollider2D _platbox;
	private Hurtbox _hurtbox_front;
	private Hurtbox _hurtbox_back;
	private Hurtbox _hurtbox_circ;
	
	private Hitbox _hitbox_circ;
	private Hitbox _hitbox_tail;
	
	/// <summary>
	/// The current per-step behaviour. Only _GoToState sets it, and other methods compare it by
	/// reference to tell which state is running.
	/// </summary>
	private System.Action StateFn;
	
	private Mover2 _mover2;
	
	private Animator _anim;
	private SpriteRenderer _sprite;
	
	private Transform _sprite_transform;

	private Transform _transform;
	
	private LoopingAudioLogic _my_looping_audio;
	
	private Vector3 _velocity;
	/// <summary>
	/// Corners of the arena, parsed and widened in Initialize_BossDrake. They bound the loot
	/// searches, rock drops, the dizzy teleport and the lava breath start points.
	/// </summary>
	private Vector3 _field_left;
	private Vector3 _field_right;
	
	private EnemyHealthHudLogic _my_health_bar;
	
	private int hp;
	private int max_hp;
	
	/// <summary>
	/// Seconds since the last _GoToState. Some transitions save and restore it so that one timeout
	/// spans several states.
	/// </summary>
	private float _wait_time;
	
	/// <summary>
	/// Scratch counters and a scratch float whose meaning depends on the running state. _GoToState
	/// zeroes all three on every transition.
	/// </summary>
	private int _misc_counter;
	private int _misc_counter2;
	
	private float _misc_float;
	
	private int _num_rocks_to_drop;
	
	private bool _shook_ground;
	private bool _hit_by_axe;
	
	private string _dust_color;
	
	/// <summary>
	/// Up to five transforms grabbed by a chomp. _AddNewEnsnaredObjectToArray fills the slots;
	/// _SwallowOrBiteTargets, _MoveThingsIntoGullet and CHOMP_3 entry empty them.
	/// </summary>
	private Transform[] _ensnared_objects;
	
	/// <summary>
	/// Chomps since the last burrow. BURROW_TO_QUAKE_ATK resets it and CHOMP_3 entry increments it,
	/// so the third chomp leads to lava breath.
	/// </summary>
	private int _num_chomp_attacks;
	
	/// <summary>
	/// Set when a swallowed object is not on the loot layer. The end of CHOMP_3 reads it to send
	/// the boss into DIZZY_1.
	/// </summary>
	private bool _swallowed_bomb;
		
	/// <summary>
	/// Buffer of up to five hits from one burst. _attack_result_index counts the stored entries,
	/// and _time_to_dmg counts the FixedUpdate steps left before _ApplyDamage runs.
	/// </summary>
	private Hurtbox.AttackResult[] _atk_results_to_apply;
	private int _attack_result_index;
	private bool _have_damage_to_apply;
	private int _time_to_dmg;
		
	/// <summary>
	/// Caches components before Initialize_BossDrake runs and registers this object as the client
	/// of the child SpriteEventScript. Child hitboxes and hurtboxes are matched by exact child
	/// name, so a child whose name doesn't match leaves its field null.
	/// </summary>
	void Awake()
	{
		tag = GL.tag_enemy_ghost;
		
		_velocity = Vector3.zero;
		
		_transform = transform;
		
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_sprite_transform = _sprite.transform;
		
		_mover2 = GetComponent<Mover2>();
		
		GetComponentInChildren<SpriteEventScript>().client = this;

		_platbox = GetComponent<BoxCollider2D>();
		
		foreach(Transform t in _transform)
		{
			if ( t.name == "HitboxCirc" ) _hitbox_circ = t.GetComponent<Hitbox>();
			else if ( t.name == "HitboxTail" ) _hitbox_tail = t.GetComponent<Hitbox>();
			else if ( t.name == "HurtboxFront" ) _hurtbox_front = t.GetComponent<Hurtbox>();
			else if ( t.name == "HurtboxBack" ) _hurtbox_back = t.GetComponent<Hurtbox>();
			else if ( t.name == "HurtboxCirc" ) _hurtbox_circ = t.GetComponent<Hurtbox>();
		}
		
		_atk_results_to_apply = new Hurtbox.AttackResult[5];
		
		_ensnared_objects = new Transform[5];
	}
	
	/// <summary>
	/// Sets up the fight and enters ENTRANCE_A1. move_range_instructions must hold at least two
	/// comma-separated points for PT2.GIS_ParseVec, or the array access throws. The first point is
	/// pushed 0.4 left and 0.5 down and the second 0.4 right and 0.5 up, which widens the arena
	/// box. object_code and defeated_GIS are not read here.
	/// </summary>
	public void Initialize_BossDrake(string object_code, string defeated_GIS, float scale, bool face_right, string move_range_instructions)
	{
		_scalar = scale;
		_transform.localScale = face_right ? _scalar * GL.flipped_x : _scalar * Vector3.one;
		
		_mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_ONLY);
		
		// hp and max_hp both start at 300. The health bar and the quake rock count use the ratio
		// hp/max_hp.
		max_hp = hp = 300;
		
		string[] field_points = move_range_instructions.Split(',');
		
		_field_left = PT2.GIS_ParseVec(field_points[0]) + new Vector3(-0.4f, -0.5f, 0.0f);
		_field_right = PT2.GIS_ParseVec(field_points[1]) + new Vector3(0.4f, 0.5f, 0.0f);
		
		_hitbox_circ.attack_stats = DB.AT_map["p1_boss_drake_roll"];
		_hitbox_tail.attack_stats = DB.AT_map["p1_boss_drake_tail"];
		
		_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		_my_looping_audio.Follow(_transform);
		// The looping sound is set up once here. Later, the roll, burrow and lava states only
		// change its volume and pitch properties, and the defeat states stop it.
		_my_looping_audio.SetUp(false, 0, "p1_boss_drake_roll", true, 1f, 0.5f, 1f, 50f, true);
		
		_dust_color = "d5b75e";
		
		_GoToState(BOSS_DRAKE_STATE.ENTRANCE_A1);
	}
	
	/// <summary>
	/// Compares x positions only. With the player to the right, the boss takes the flipped scale,
	/// which is its right-facing pose; face_away inverts the choice.
	/// </summary>
	private void _FacePlayer(bool face_away = false)
	{
		if ( face_away )
		{
			_transform.localScale = ((PT2.gale_script.GetTransform().position.x > _transform.position.x) ? _scalar * Vector3.one : _scalar * GL.flipped_x);
		}
		else
		{
			_transform.localScale = ((PT2.gale_script.GetTransform().position.x > _transform.position.x) ? _scalar * GL.flipped_x : _scalar * Vector3.one);
		}
	}
	
	/// <summary>
	/// Every transition first resets _wait_time and the scratch counters and float, turns off the
	/// roll hitbox and restores TOUGH_HIDE, so each case only sets what differs. Callers that need
	/// to keep _wait_time copy it before the call and restore it after.
	/// </summary>
	private void _GoToState(BOSS_DRAKE_STATE new_state)
	{
		_wait_time = 0.0f;
		_misc_counter = 0;
		_misc_counter2 = 0;
		_misc_float = 0.0f;
		
		// ROLL_STRAIGHT_3 keeps the sprite's spin angle so the roll carries on smoothly from
		// ROLL_STRAIGHT_2. Every other state starts upright.
		if ( new_state != BOSS_DRAKE_STATE.ROLL_STRAIGHT_3 ) _sprite_transform.localEulerAngles = Vector3.zero;
		
		_hitbox_circ.Deactivate();
		
		_hurtbox_circ.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
		
		switch ( new_state )
		{
			case BOSS_DRAKE_STATE.DIZZY_1:
			StateFn = _STATE_Dizzy1;
			break;
			
			case BOSS_DRAKE_STATE.DIZZY_2:
			_SendBaineMessage("drake_is_dizzy");
			// DIZZY_2 is the only state that softens the hurtbox material; the next transition
			// restores TOUGH_HIDE.
			_hurtbox_circ.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.WEAK_HIDE;
			_anim.SetInteger(GL.anim, 11);
			_transform.localScale = (Random.value > 0.5f) ? _scalar * Vector3.one : _scalar * GL.flipped_x;
			StateFn = _STATE_Dizzy2;
			break;
			
			case BOSS_DRAKE_STATE.ENTRANCE_A1:
			_AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
			_anim.SetInteger(GL.anim, -1);
			StateFn = _STATE_EntranceA1;
			break;
			
			case BOSS_DRAKE_STATE.ENTRANCE_A2:
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_chomp", _transform.position, 1f, 0.5f, 1f);
			_anim.SetInteger(GL.anim, 5);
			StateFn = _STATE_EntranceA2;
			break;
			
			case BOSS_DRAKE_STATE.ENTRANCE_B1:
			_AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
			_anim.SetInteger(GL.anim, -1);
			StateFn = _STATE_EntranceB1;
			break;
			
			case BOSS_DRAKE_STATE.ENTRANCE_B2:
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_growl", _transform.position, 1f, 0.5f, 1f);
			StateFn = _STATE_EntranceB2;
			break;
			
			case BOSS_DRAKE_STATE.ENTRANCE_B3:
			_anim.SetInteger(GL.anim, 2);
			PT2.camera_control.ActionShake(0.75f, 1f/16f, 2, 0);
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", _transform.position, 1f, 0.3f, 0.6f);
			StateFn = _STATE_EntranceB3;
			break;
			
			case BOSS_DRAKE_STATE.ENTRANCE_B4:
			_anim.SetInteger(GL.anim, 7);
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_wakeup_roar", _transform.position, 1f, 0.5f, 1f);
			StateFn = _STATE_EntranceB4;
			break;
			
			case BOSS_DRAKE_STATE.QUAKE:
			_SendBaineMessage("do_quake");
			_AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
			_anim.SetInteger(GL.anim, -1);
			StateFn = _STATE_Quake;
			break;
			
			case BOSS_DRAKE_STATE.TAIL_WHIP_1:
			_anim.SetInteger(GL.anim, 0);
			StateFn = _STATE_TailWhip1;
			break;
			
			case BOSS_DRAKE_STATE.TAIL_WHIP_2:
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_tail_prepare", _transform.position, 1f, 0.5f, 1f);
			_anim.SetInteger(GL.anim, 6);
			StateFn = _STATE_TailWhip2;
			break;
			
			case BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH:
			_SendBaineMessage("do_lava_breath");
			
			// Lava breath starts 2 scaled units in from one end of the arena, chosen at random,
			// facing inward. At the left edge the boss takes the flipped (right-facing) scale, and
			// at the right edge the plain one.
			if ( Random.value < 0.5f )
			{
				_transform.position = new Vector3(_field_left.x + 2.0f*_scalar, _transform.position.y, 0.0f);
				_transform.localScale = _scalar * GL.flipped_x;
			}
			else
			{
				_transform.position = new Vector3(_field_right.x - 2.0f*_scalar, _transform.position.y, 0.0f);
				_transform.localScale = _scalar * Vector3.one;
			}
			
			_anim.SetInteger(GL.anim, 2);
			PT2.camera_control.ActionShake(0.75f, 1f/16f, 2, 0);
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", _transform.position, 1f, 0.3f, 0.6f);
			// Fades the looping sound toward silence while the boss rises.
			_my_looping_audio.AdjustVolumeGradually(0f, 0.05f);
			StateFn = _STATE_RiseForLavaBreathAtk;
			break;
			
			case BOSS_DRAKE_STATE.LAVA_BREATH:
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_lava_breath", _transform.position, 1f, 0.5f, 1f);
			_anim.SetInteger(GL.anim, 8);
			StateFn = _STATE_LavaBreath;
			break;
			
			case BOSS_DRAKE_STATE.WAIT_B4_CHOMP:
			_AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
			_anim.SetInteger(GL.anim, -1);
			StateFn = _STATE_WaitB4Chomp;
			break;
			
			case BOSS_DRAKE_STATE.CHOMP_1:
			_AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
			_anim.SetInteger(GL.anim, -1);
			_transform.localScale = (Random.value < 0.5f) ? _scalar * Vector3.one : _scalar * GL.flipped_x;
			StateFn = _STATE_Chomp1;
			break;
			
			case BOSS_DRAKE_STATE.CHOMP_2:
			StateFn = _STATE_Chomp2;
			break;
			
			// Each chomp counts toward the three that end the chomp phase. Entry also clears the
			// bomb flag and empties the ensnare slots, so only objects grabbed during this bite
			// are held.
			case BOSS_DRAKE_STATE.CHOMP_3:
			_SendBaineMessage("food_reset");
			_num_chomp_attacks++;
			_swallowed_bomb = false;
			
			for ( int i = 0; i < _ensnared_objects.Length; i++ ) _ensnared_objects[i] = null;

			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_chomp", _transform.position, 1f, 0.5f, 1f);
			_anim.SetInteger(GL.anim, 5);
			StateFn = _STATE_Chomp3;
			break;
			
			case BOSS_DRAKE_STATE.ROLL_STRAIGHT_1:
			_SendBaineMessage("do_rolls");
			
			_anim.SetInteger(GL.anim, 9);
			StateFn = _STATE_RollStraight_1;
			break;
			
			case BOSS_DRAKE_STATE.ROLL_STRAIGHT_2:
			_FacePlayer();

			_anim.SetInteger(GL.anim, 3);
			// A hop of 10 units per second upward. With gravity at -38 it peaks after about 0.26
			// s, roughly 1.3 units up.
			_velocity.y = 10.0f;
			_AdjustCollisionBoxes(COLLISION_SHAPE.ROLLING);
			
			PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.5f, 0.1f, 1, 0);
			
			_shook_ground = false;
			StateFn = _STATE_RollStraight_2;
			
			_my_looping_audio.ChangeAudioProperties(0f, 0.5f, 1f);
			_my_looping_audio.AdjustVolumeGradually(1f, 0.02f);
			
			break;
			
			case BOSS_DRAKE_STATE.ROLL_STRAIGHT_3:
			_FacePlayer();
			// Rolls toward the player at 10 units per second; positive scale is the left-facing
			// pose, so it gets -10.
			_velocity.x = (_transform.localScale.x > 0f) ? -10f : 10f;
			_hitbox_circ.Activate();
			StateFn = _STATE_RollStraight_3;
			break;
			
			case BOSS_DRAKE_STATE.ROLL_BOUNCE_1:
			// Stops horizontal motion but turns the roll hitbox back on, so the boss still hurts
			// while it spins in place.
			_velocity.x = 0f;
			PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.3f, 0.15f);
			_ImpactDustFX(DIRECTION.DOWN);
			
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", _transform.position, 1f, 0.4f, 1.4f);			
			
			_hitbox_circ.Activate();
			StateFn = _STATE_RollBounce1;
			break;
			
			case BOSS_DRAKE_STATE.ROLL_BOUNCE_2:
			_velocity.x = (_transform.localScale.x > 0f) ? -10f : 10f;
			// Each bounce launches at 13 units per second upward. With gravity at -38 a hop on
			// level ground lasts about 0.68 s and rises about 2.2 units, never reaching the -15
			// cap.
			_velocity.y = 13f;
			_hitbox_circ.Activate();
			StateFn = _STATE_RollBounce2;
			break;
			
			case BOSS_DRAKE_STATE.BURROW_TO_QUAKE_ATK:
			// Burrowing starts a new cycle, so the chomp count restarts here.
			_num_chomp_attacks = 0;
			_my_looping_audio.ChangeAudioProperties(0f, 0.5f, 0.8f);
			_my_looping_audio.AdjustVolumeGradually(1f, 0.05f);
			PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1f, 0.5f, 1f);
			_anim.SetInteger(GL.anim, 10);
			StateFn = _STATE_BurrowToQuakeAtk;
			break;
			
			// Both defeat states share this teardown. They differ only in the animation value and
			// the head start on _wait_time.
			case BOSS_DRAKE_STATE.DEFEAT_A:
			case BOSS_DRAKE_STATE.DEFEAT_B:
			
			if ( _my_health_bar != null )
			{
				_my_health_bar.Exit();
				_my_health_bar = null;
			}
			
			PT2.sound_g.AdjustMusicVolume("temp_battle_mario", 0f, 0.5f, false);
			_my_looping_audio.Stop();
			PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 1f, 4, LeanTweenType.easeOutExpo);
			
			PT2.sound_g.PlayGlobalUncommonSfx("p1_boss_defeat", 1f, 1f, 2);
			
			PT2.juicer.J_ShakeAdvanced(_sprite.transform, Vector3.zero, 0.5f, 1f/32f, 0, false, LeanTweenType.linear);
						
			if ( new_state == BOSS_DRAKE_STATE.DEFEAT_A ) 
			{
				_anim.SetInteger(GL.anim, 12);
				// Starting the timer at 1 instead of 0 makes DEFEAT_A recycle about 4 s after
				// entry. DEFEAT_B takes 5 s, because _STATE_Defeated waits for _wait_time > 5.
				_wait_time++;
			}
			else _anim.SetInteger(GL.anim, 13);
			StateFn = _STATE_Defeated;
			break;
		}
	}
	
	/// <summary>
	/// Wraps the message in a "send_message,baine,..." instruction and runs it through
	/// PT2.GIS_ProcessInstructions.
	/// </summary>
	private void _SendBaineMessage(string message)
	{
		PT2.GIS_ProcessInstructions("send_message,baine,"+message);
	}
	
	/// <summary>
	/// Sets the platbox and all three hurtboxes for one pose. Shapes that turn a hurtbox off don't
	/// resize it, so it keeps its last size until a shape that resizes it runs again.
	/// </summary>
	private void _AdjustCollisionBoxes(COLLISION_SHAPE collision_shape)
	{
		switch ( collision_shape )
		{
			case COLLISION_SHAPE.DEFAULT:
			_platbox.enabled = true;
			
			_hurtbox_back.SetColliderSize(new Vector2(1.36f, 0.72f), new Vector2(1.83f, -0.52f));
			_hurtbox_back.Activate();
			
			_hurtbox_front.SetColliderSize(new Vector2(2.75f, 1.5f), new Vector2(-0.17f, -0.12f));
			_hurtbox_front.Activate();
			
			_hurtbox_circ.SetColliderSize(new Vector2(0.6f, 0.6f), new Vector2(-1.7f, -0.2f));
			_hurtbox_circ.Activate();
			break;
			
			case COLLISION_SHAPE.ROLLING:
			_platbox.enabled = true;
			
			_hurtbox_front.Activate(false);
			_hurtbox_back.Activate(false);
			
			_hurtbox_circ.Activate();
			_hurtbox_circ.SetColliderSize(new Vector2(1.2f, 1.2f), new Vector2(0.0f, 0.0f));
			break;
			
			case COLLISION_SHAPE.UNDERGROUND:
			// Turns off the platbox and every hurtbox, so the boss can't be hit and FixedUpdate
			// holds its height.
			_platbox.enabled = false;
			
			_hurtbox_front.Activate(false);
			_hurtbox_back.Activate(false);
			
			_hurtbox_circ.Activate(false);
			break;
			
			case COLLISION_SHAPE.ROARING:
			_platbox.enabled = true;
			
			_hurtbox_circ.SetColliderSize(new Vector2(0.7f, 0.7f), new Vector2(-1.27f, 0.59f));
			_hurtbox_circ.Activate();
			
			_hurtbox_front.SetColliderSize(new Vector2(2.11f, 1.68f), new Vector2(0.22f, -0.02f));
			_hurtbox_front.Activate();
			
			_hurtbox_back.SetColliderSize(new Vector2(1.36f, 0.72f), new Vector2(1.83f, -0.52f));
			_hurtbox_back.Activate();
			break;
			
			case COLLISION_SHAPE.DIZZY:
			_platbox.enabled = false;
			
			_hurtbox_front.Activate(false);
			_hurtbox_back.Activate(false);
			
			_hurtbox_circ.SetColliderSize(new Vector2(0.7f, 0.7f), new Vector2(-0.08f, -0.3f));
			_hurtbox_circ.Activate();
			break;
			
			case COLLISION_SHAPE.DIVING_1:
			_platbox.enabled = true;
			
			_hurtbox_front.SetColliderSize(new Vector2(2.75f, 1.5f), new Vector2(-0.2f, 1.44f));
			_hurtbox_front.Activate();
			
			_hurtbox_back.SetColliderSize(new Vector2(0.73f, 1.27f), new Vector2(1.42f, 0.6f));
			_hurtbox_back.Activate();
			
			_hurtbox_circ.SetColliderSize(new Vector2(0.6f, 0.6f), new Vector2(-1.19f, 1.21f));
			_hurtbox_circ.Activate();
			break;
			
			case COLLISION_SHAPE.DIVING_2:
			_platbox.enabled = true;
			
			_hurtbox_front.SetColliderSize(new Vector2(2.1f, 1.5f), new Vector2(-0.62f, -0.12f));
			_hurtbox_front.Activate();
			
			_hurtbox_back.SetColliderSize(new Vector2(1.48f, 0.92f), new Vector2(-0.2f, 1.11f));
			_hurtbox_back.Activate();
			
			_hurtbox_circ.SetColliderSize(new Vector2(0.33f, 0.33f), new Vector2(0.85f, 1.81f));
			_hurtbox_circ.Activate();
			break;
			
			case COLLISION_SHAPE.DIVING_3:
			_platbox.enabled = true;
			
			_hurtbox_front.Activate(false);
			_hurtbox_back.Activate(false);
			
			_hurtbox_circ.SetColliderSize(new Vector2(0.72f, 0.72f), new Vector2(-0.78f, -0.38f));
			_hurtbox_circ.Activate();
			break;
		}
	}
	
	/// <summary>
	/// Fires one lava rock from a mouth point 1.9 scaled units ahead and 0.6 up, along with a 1.1 s
	/// fire hitbox, ground puffs and a red flash. Later shots go faster and higher: bullet_num 0
	/// launches at 6 across and 5 up, and bullet_num 3 at 24 across and 8 up, with the horizontal
	/// sign set by facing.
	/// </summary>
	private void _ShootLavaBullet(int bullet_num)
	{
		Vector3 pos = new Vector3(_transform.position.x + ( (_transform.localScale.x > 0f) ? -1.9f*_scalar : 1.9f*_scalar ), _transform.position.y + 0.6f*_scalar, 0.0f);
		
		if ( _transform.localScale.x > 0.0f ) PT2.item_gen.BorrowHitbox(1.1f, true, _transform.position + new Vector3(0.5f, -0.5f, 0.0f), new Vector2(6f, 2f), DB.AT_map["p1_boss_drake_fire_scale"], _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
		else PT2.item_gen.BorrowHitbox(1.1f, true, _transform.position + new Vector3(-0.5f, -0.5f, 0.0f), new Vector2(6f, 2f), DB.AT_map["p1_boss_drake_fire_scale"], _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
		
		if ( _transform.localScale.x < 0f )
		{
			// Four puffs step 1 scaled unit across and 0.5 up each. With scale 1 and a negative x
			// scale they sit at x offsets -2, -1, 0 and 1, at heights 0, 0.5, 1 and 1.5.
			for ( int i = 0; i < 4; i++ ) PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, transform.position + new Vector3((-2f + (float)i*1f) * _scalar, 0.5f*(float)i * _scalar, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, GL.red_color, false);
		}
		else
		{
			for ( int i = 0; i < 4; i++ ) PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, transform.position + new Vector3((2f - (float)i*1f) * _scalar, 0.5f*(float)i * _scalar, 0f), -1, 0.7f * Vector2.one, DIRECTION.UP, GL.red_color, false);
		}
		
		
		PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.red, Color.white, 0.1f, 2, LeanTweenType.easeOutExpo);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, pos, 4, Vector2.zero, DIRECTION.NONE, GL.orange_color, false);
		
		PT2.sound_g.PlayUncommonSfx("p1_boss_drake_lava_launch", pos, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
		
		ProjectileLogic p = PT2.item_gen.SummonProjectile(pos);
		
		p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_LAVA_ROCK);
		
		bool face_left = _transform.localScale.x < 0f;
		
		// face_left is true when the x scale is negative, which gives a positive horizontal speed.
		Vector2 end_vel = new Vector2((face_left ? (6f * ((float)bullet_num+1)) :  (-6f * ((float)bullet_num+1))), 5f + (float)bullet_num);
		
		p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, end_vel, (end_vel.x > 0f) ? 70f : 110f, 0f, -20.0f, true, 10f);
	}

	/// <summary>
	/// Each call advances _misc_counter2 and cycles through three puffs at the boss's feet: left,
	/// centre, then right, each drifting outward. Callers that also use _misc_counter2 as a timer
	/// see it advance one extra count per call.
	/// </summary>
	private void _KickUpGroundDust()
	{
		_misc_counter2++;
		
		if ( _misc_counter2%3 == 0 ) PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x - 0.5f*_scalar, _transform.position.y - _scalar, 0f), -2, Vector2.one, DIRECTION.LEFT, _dust_color, false);
		else if ( _misc_counter2%3 == 1 ) PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y - _scalar, 0f), -2, Vector2.one, DIRECTION.UP, _dust_color, false);
		else PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x + 0.5f*_scalar, _transform.position.y - _scalar, 0f), -2, Vector2.one, DIRECTION.RIGHT, _dust_color, false);
	}
	
	/// <summary>
	/// Always shakes the camera. DOWN puffs three clouds under the body; LEFT or RIGHT adds the
	/// crash sound, a wobble and three clouds on that side. Any other direction gets the sound and
	/// wobble with no clouds.
	/// </summary>
	private void _ImpactDustFX(DIRECTION dir)
	{
		PT2.camera_control.ActionShake(0.35f, 1f/8f, 2, 0);

		
		
		if ( dir == DIRECTION.DOWN )
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(0.85f*_scalar, -0.5f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(0f*_scalar, -0.5f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(-0.85f*_scalar, -0.5f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
		}
		else
		{
			PT2.juicer.J_ScaleSineWobble(_sprite_transform, 0.3f, 0.15f);
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_crash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
			
			if ( dir == DIRECTION.LEFT )
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(-1.4f*_scalar, 0.2f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(-1.4f*_scalar, -0.45f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(-1.4f*_scalar, 0.85f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
			}
			else if ( dir == DIRECTION.RIGHT )
			{
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(1.4f*_scalar, 0.2f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(1.4f*_scalar, -0.65f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position + new Vector3(1.4f*_scalar, 0.85f*_scalar, 0f), 1, Vector2.one, DIRECTION.UP, _dust_color, false);
			}
		}
	}
	
	/// <summary>
	/// Polls on every fifth step for a loot collider anywhere in the arena. The boss, still
	/// underground, moves to that x and surfaces through ENTRANCE_A2.
	/// </summary>
	private void _STATE_EntranceA1()
	{
		_misc_counter++;
		
		if ( _misc_counter < 5 ) return;

		_misc_counter = 0;
		
		// OverlapArea yields a single collider, so with several loot items any one of them may be
		// the one chosen.
		Collider2D c = Physics2D.OverlapArea(_field_left, _field_right, GL.mask_LOOT);
		
		if ( c != null )
		{
			_transform.position = new Vector3(c.transform.position.x, _transform.position.y, 0f);
			_GoToState(BOSS_DRAKE_STATE.ENTRANCE_A2);
		}
	}
	
	private void _STATE_EntranceA2()
	{
		if ( _wait_time > 3.15f )
		{
			_GoToState(BOSS_DRAKE_STATE.ENTRANCE_B3);
		}
	}
	
	/// <summary>
	/// Polls on every fifth step for the player in a 5 by 5 sight box on either side before
	/// growling.
	/// </summary>
	private void _STATE_EntranceB1()
	{
		_misc_counter++;
		
		if ( _misc_counter < 5 ) return;

		_misc_counter = 0;
		
		if ( GL.E_SightBox(_transform.position, new Vector2(5f, 5f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) != null )
		{
			_GoToState(BOSS_DRAKE_STATE.ENTRANCE_B2);
		}
	}
	
	private void _STATE_EntranceB2()
	{
		if ( _wait_time > 5f )
		{
			_GoToState(BOSS_DRAKE_STATE.ENTRANCE_B3);
		}
	}
	
	private void _STATE_EntranceB3()
	{
		if ( _wait_time > 3f )
		{
			_GoToState(BOSS_DRAKE_STATE.ENTRANCE_B4);
		}
	}
	
	/// <summary>
	/// Music comes back at the 40th step. After 3 s the health bar appears with the current ratio,
	/// which can be below full because hits in B3 and B4 still deal a third of their damage.
	/// </summary>
	private void _STATE_EntranceB4()
	{
		_misc_counter++;
		
		if ( _misc_counter == 40 )
		{
			PT2.sound_g.AdjustMusicVolume("temp_battle_mario", 1f, 1f, true);
		}
		
		if ( _wait_time > 3f )
		{
			_my_health_bar = PT2.item_gen.GetEnemyHealthBar(0, "ff0000", ((float)hp / (float)max_hp));
			
			_GoToState(BOSS_DRAKE_STATE.ROLL_STRAIGHT_1);
		}
	}
	
	/// <summary>
	/// The rock count is picked each step from the hp ratio: for example, 140 of 300 gives 0.47 and
	/// so 7 rocks, while 50 of 300 gives 0.17 and so 9. Volleys come at steps 75, 175 and 275, and
	/// the quake ends at step 335.
	/// </summary>
	private void _STATE_Quake()
	{
		_misc_counter++;
		
		int num_rocks_to_drop = 5;
		
		float hp_ratio = (float)hp / (float)max_hp;
		
		if ( hp_ratio < 0.5f ) num_rocks_to_drop = 7;
		if ( hp_ratio < 0.2f ) num_rocks_to_drop = 9;
		
		if ( _misc_counter == 75 ) _QuakeAttackSummonRocks(num_rocks_to_drop, true);
		if ( _misc_counter == 175 ) _QuakeAttackSummonRocks(num_rocks_to_drop, true);
		if ( _misc_counter == 275 ) _QuakeAttackSummonRocks(num_rocks_to_drop, true);
		
		if ( _misc_counter >= 335 )
		{
			_SendBaineMessage("food_reset");
			_GoToState(BOSS_DRAKE_STATE.CHOMP_1);
		}
	}
	
	/// <summary>
	/// really_shake_screen gates the sounds and the camera rotation; every call in this file passes
	/// true.
	/// </summary>
	private void _QuakeAttackSummonRocks(int num_rocks_to_drop, bool really_shake_screen)
	{
		if ( really_shake_screen )
		{
			PT2.sound_g.PlayUncommonSfx("p1_boss_jump", _transform.position, 1f, 0.5f, 0.5f);
			PT2.sound_g.PlayUncommonSfx("p1_boss_stomp", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
			
					
			PT2.camera_control.ActionRotate(0.4f, 5.5f, 2f);
		}
		
		// Shared count that _DropRock's chain of delayed calls uses up one at a time.
		_num_rocks_to_drop = num_rocks_to_drop;
		
		_DropRock();
	}
	
	/// <summary>
	/// Drops one rock and, while the count is still positive, schedules itself again 0.175 s later.
	/// A count of 5 gives five rocks spread over 0.7 s. The x is drawn uniformly with 0.75 scaled
	/// units of margin on each side: with a left edge of 0, a right edge of 10 and scale 1, x lies
	/// between 0.75 and 9.25. A warning symbol marks x at floor height while the rock starts 14
	/// units above.
	/// </summary>
	private void _DropRock()
	{
		_num_rocks_to_drop--;
		
		if ( _num_rocks_to_drop > 0 ) LeanTween.delayedCall(0.175f, _DropRock);
		
		PT2.sound_g.PlayGlobalUncommonSfx("p1_cartoon_drop", 0.5f, 1f, 2);
		
		float x = _field_left.x + 0.75f*_scalar + (Random.value * (_field_right.x - _field_left.x- 1.5f*_scalar));
		
		Vector3 pos = new Vector3(x, _field_left.y + 14.0f, 0.0f);
		
		PT2.item_gen.DisplaySymbol(new Vector3(x, _field_left.y, 0f), DamageNumberLogic.SYMBOL.WARNING_TRIANGLE, DamageNumberLogic.DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED).MOD_SetGoalScaleSize(1f);
		
		ProjectileLogic p = PT2.item_gen.SummonProjectile(pos);
		
		p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_FELL_ROCK);
		
		Vector2 end_vel = new Vector2(0f, -1f);
		
		p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, end_vel, 270f, -20.0f, -15.0f, true, 5f).OuterMod_SpriteAngle(360f*Random.value);
	}
	
	/// <summary>
	/// Checks on every third step. The 9 s limit covers the whole whip phase because TAIL_WHIP_2
	/// and event 13 carry _wait_time across transitions. Each burst of damage in this phase adds
	/// 0.75 s in _ApplyDamage, which ends the phase sooner.
	/// </summary>
	private void _STATE_TailWhip1()
	{
		_misc_counter++;
		
		if ( _misc_counter < 3 ) return;

		_misc_counter = 0;
		
		if ( _wait_time > 9f )
		{
			_GoToState(BOSS_DRAKE_STATE.ROLL_STRAIGHT_1);
			return;
		}
		
		// Whips when the player is inside a 9.25 by 4 box on either side.
		if ( GL.E_SightBox(_transform.position, new Vector2(9.25f, 4f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER) != null )
		{
			float wait_time = _wait_time;
			_GoToState(BOSS_DRAKE_STATE.TAIL_WHIP_2);
			_wait_time = wait_time;
		}

	}
	
	/// <summary>
	/// _misc_float times this state on its own, because _wait_time was restored and keeps counting
	/// the whole phase. After 2 s it returns to TAIL_WHIP_1, unless event 13 has already done so.
	/// </summary>
	private void _STATE_TailWhip2()
	{
		_misc_float += Time.deltaTime;
		
		if ( _misc_float > 2f )
		{
			float wait_time = _wait_time;
			_GoToState(BOSS_DRAKE_STATE.TAIL_WHIP_1);
			_wait_time = wait_time;
		}
	}
	
	private void _STATE_RiseForLavaBreathAtk()
	{
		if ( _wait_time > 1.4f )
		{
			_GoToState(BOSS_DRAKE_STATE.LAVA_BREATH);
		}
	}
	
	/// <summary>
	/// Ends at 5.5 s and clears _hit_by_axe so the next BOSS_MOVE hit reacts again, then moves on
	/// to tail whip. Between 0.6 and 3.3 s a puff leaves the mouth every fifth step, and the four
	/// shots fire 20 steps apart, at steps 70 to 130.
	/// </summary>
	private void _STATE_LavaBreath()
	{
		if ( _wait_time > 5.5f )
		{
			_hit_by_axe = false;
			_SendBaineMessage("throw_axe");
			_GoToState(BOSS_DRAKE_STATE.TAIL_WHIP_1);
			return;
		}
		
		if ( _wait_time > 0.6f && _wait_time < 3.3f )
		{
			_misc_counter2++;
			
			if ( _misc_counter2 > 4 )
			{
				_misc_counter2 = 0;
				
				Vector3 pos = new Vector3(_transform.position.x + ( (_transform.localScale.x > 0f) ? -1.9f*_scalar : 1.9f*_scalar ), _transform.position.y + 0.6f*_scalar, 0.0f);
				
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, pos + GL.M_GetRandomVec3(0.35f), -2, (0.7f + 0.6f*Random.value)*Vector2.one, (_transform.localScale.x > 0f) ? DIRECTION.LEFT : DIRECTION.RIGHT, (Random.value > 0.7f) ? GL.red_color : GL.orange_color);
			}			
		}
		
		_misc_counter++;
		
		if ( _misc_counter == 70 ) _ShootLavaBullet(0);
		else if ( _misc_counter == 90 ) _ShootLavaBullet(1);
		else if ( _misc_counter == 110 ) _ShootLavaBullet(2);
		else if ( _misc_counter == 130 ) _ShootLavaBullet(3);
	}
	
	private void _STATE_WaitB4Chomp()
	{
		if ( _wait_time > 2f )
		{
			_GoToState(BOSS_DRAKE_STATE.CHOMP_1);
		}
	}
	
	/// <summary>
	/// Runs on every fifth step. The boss asks Baine for food only during the first 6 s, keeps
	/// searching afterwards, and gives up for lava breath after 9 s with no loot found.
	/// </summary>
	private void _STATE_Chomp1()
	{
		_misc_counter++;
		
		if ( _misc_counter < 5 ) return;

		_misc_counter = 0;
		
		if ( _wait_time <= 6.0f ) _SendBaineMessage("request_food");
				
		PT2.camera_control.ActionShake(0.1f, 1f/32f, 2, 0);
		
		Collider2D[] c = Physics2D.OverlapAreaAll(_field_left, _field_right, GL.mask_LOOT);
		
		if ( c.Length > 0 )
		{
			// With integer bounds, Random.Range excludes the maximum, so the index is always valid
			// for a non-empty array.
			int index = UnityEngine.Random.Range(0, c.Length);
			_transform.position = new Vector3(c[index].transform.position.x, _transform.position.y, 0f);
			_GoToState(BOSS_DRAKE_STATE.CHOMP_2);
		}
		else if ( _wait_time > 9f )
		{
			_GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH);
		}
	}
	
	/// <summary>
	/// After 1.5 s the boss moves to a freshly picked random loot item and bites. If none remain,
	/// it bites where it stands.
	/// </summary>
	private void _STATE_Chomp2()
	{
		if ( _wait_time > 1.5f )
		{
			Collider2D[] c = Physics2D.OverlapAreaAll(_field_left, _field_right, GL.mask_LOOT);
			
			if ( c.Length > 0 )
			{
				int index = UnityEngine.Random.Range(0, c.Length);
				_transform.position = new Vector3(c[index].transform.position.x, _transform.position.y, 0f);
			}
			
			_GoToState(BOSS_DRAKE_STATE.CHOMP_3);
		}
	}
	
	/// <summary>
	/// Each step pulls held objects toward the mouth. After 3 s, a swallowed non-loot object leads
	/// to DIZZY_1, the third chomp since the last burrow leads to lava breath, and otherwise
	/// another CHOMP_1 follows.
	/// </summary>
	private void _STATE_Chomp3()
	{
		_MoveThingsIntoGullet();

		if ( _wait_time > 3f )
		{
			if ( _swallowed_bomb ) _GoToState(BOSS_DRAKE_STATE.DIZZY_1);
			else if ( _num_chomp_attacks >= 3 ) _GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH);
			else _GoToState(BOSS_DRAKE_STATE.CHOMP_1);
		}
	}
	
	private void _STATE_RollStraight_1()
	{
		if ( _wait_time > 0.25f ) _GoToState(BOSS_DRAKE_STATE.ROLL_STRAIGHT_2);
	}
	
	/// <summary>
	/// Camera shake happens once, on the first grounded step after 0.3 s. Dust kicks up on every
	/// fourth grounded step.
	/// </summary>
	private void _STATE_RollStraight_2()
	{	
		if ( _mover2.collision_info.below )
		{
			if ( !_shook_ground && _wait_time > 0.3f && _mover2.collision_info.below )
			{
				_shook_ground = true;
				PT2.camera_control.ActionShake(0.25f, 1f/16f, 2, 0);
			}
			
			_misc_counter++;
			
			if ( _misc_counter > 3 )
			{
				_misc_counter = 0;
				_KickUpGroundDust();
			}
		}
		
		// Spin speed ramps by 0.2 degrees per step and reaches about 9, the fixed rate of
		// ROLL_STRAIGHT_3, after roughly 45 steps.
		if ( _misc_float < 9f ) _misc_float += 0.2f;
		
		_sprite_transform.localEulerAngles = new Vector3(0f, 0f, _sprite_transform.localEulerAngles.z + _misc_float);
		
		if ( _wait_time > 2f ) _GoToState(BOSS_DRAKE_STATE.ROLL_STRAIGHT_3);
	}
	
	/// <summary>
	/// Rolls for _roll_attack_duration seconds, reversing at walls and kicking dust with a small
	/// shake every fourth step. It also tosses a dug rock up and behind itself, at 4 across and 5
	/// up.
	/// </summary>
	private void _STATE_RollStraight_3()
	{	
		if ( _wait_time > _roll_attack_duration )
		{
			_GoToState(BOSS_DRAKE_STATE.ROLL_BOUNCE_1);
			return;
		}
		
		_misc_counter++;
		
		if ( _misc_counter > 3 )
		{
			_misc_counter = 0;
			_KickUpGroundDust();
			PT2.camera_control.ActionShake(0.06f, 1f/32f, 2, 0);
		}
		
		// This timer shares _misc_counter2 with _KickUpGroundDust, which adds one more count every
		// fourth step. It therefore passes 40 after about 33 steps instead of 41.
		_misc_counter2++;
		
		if ( _misc_counter2 > 40 )
		{
			_misc_counter2 = 0;
			
			ProjectileLogic p = PT2.item_gen.SummonProjectile(_transform.position + new Vector3(0f, -0.5f*_scalar, 0f));
			
			p.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_DUG_ROCK);
			
			Vector2 end_vel = new Vector2((_transform.localScale.x > 0f) ? 4f : -4f, 5f);
			
			p.SetMovement(ProjectileLogic.PROJECTILE_MOVE.GRAVITY_THROWN, end_vel, 270f, -20.0f, -15.0f, true, 5f);
		}
		
		_sprite_transform.localEulerAngles = new Vector3(0f, 0f, _sprite_transform.localEulerAngles.z + 9f);
		
		_WallCheckAndReverse();
	}
	
	/// <summary>
	/// Spins in place at 11 degrees per step for 1.2 s, with dust and a shake every fourth step.
	/// </summary>
	private void _STATE_RollBounce1()
	{
		_sprite_transform.localEulerAngles = new Vector3(0f, 0f, _sprite_transform.localEulerAngles.z + 11f);
		
		_misc_counter++;
		
		if ( _misc_counter > 3 )
		{
			_misc_counter = 0;
			
			_KickUpGroundDust();

			PT2.camera_control.ActionShake(0.06f, 1f/32f, 2, 0);
		}	
		
		if ( _wait_time > 1.2f ) _GoToState(BOSS_DRAKE_STATE.ROLL_BOUNCE_2);
	}
	
	/// <summary>
	/// Bounces across the arena, reversing at walls. A contact only counts as a landing 0.2 s after
	/// launch, and each landing relaunches at 13 until the roll duration has passed, after which
	/// the boss burrows.
	/// </summary>
	private void _STATE_RollBounce2()
	{
		_sprite_transform.localEulerAngles = new Vector3(0f, 0f, _sprite_transform.localEulerAngles.z + 11f);
		
		_WallCheckAndReverse();
		
		_misc_float += Time.deltaTime;
		
		if ( _misc_float > 0.2f && _mover2.collision_info.below )
		{
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_crash", _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
			_ImpactDustFX(DIRECTION.DOWN);
			if ( _wait_time > _roll_attack_duration  ) _GoToState(BOSS_DRAKE_STATE.BURROW_TO_QUAKE_ATK);
			else
			{
				_misc_float = 0f;
				_velocity.y = 13f;
			}
		}
	}
	
	/// <summary>
	/// Casts four rays 0.2 units ahead of the platbox's leading side against ground. On a hit the
	/// boss reverses speed and facing, with impact effects on the struck side. Forward comes from
	/// the sign of x speed, so a speed of zero checks the left.
	/// </summary>
	private void _WallCheckAndReverse()
	{
		bool forwards = _velocity.x > 0.0f;
		
		Vector2 start = GL.C_GetBoxCorner(_platbox, forwards, true, 0f, 0f);
		Vector2 end = GL.C_GetBoxCorner(_platbox, forwards, false, 0f, 0.25f);
		
		RaycastHit2D hit = GL.C_CastMultiRays(start, end, new Vector2((forwards) ? 0.2f : -0.2f, 0f), GL.mask_GROUND, 4);
		
		if ( hit )
		{
			_ImpactDustFX(forwards ? DIRECTION.RIGHT : DIRECTION.LEFT);
			_velocity.x *= -1f;
			_transform.localScale = (_transform.localScale.x > 0f) ? _scalar * GL.flipped_x : _scalar * Vector3.one;
		}
	}
	
	private void _STATE_BurrowToQuakeAtk()
	{
		// Speed decays 8 percent per step: 10 units per second falls below 1 after about 28 steps.
		_velocity.x *= 0.92f;
		
		if ( _wait_time > 3f ) _GoToState(BOSS_DRAKE_STATE.QUAKE);
	}
	
	/// <summary>
	/// At step 35 the boss erupts at a random x inside the same margins _DropRock uses, taking 20
	/// damage that shows as a number and on the health bar. Sounds play at steps 60 and 75, and
	/// DIZZY_2 follows after 1.75 s.
	/// </summary>
	private void _STATE_Dizzy1()
	{
		_misc_counter++;
		
		
		if ( _misc_counter == 35 )
		{
			PT2.camera_control.ActionShake(0.3f, 1f/16f, 2, 0);
			PT2.sound_g.PlayUncommonSfx("p1_gut_explosion", transform.position, 1f, 0f, 1f);
			_my_looping_audio.Stop();
			
			float x = _field_left.x + 0.75f*_scalar + (Random.value * (_field_right.x - _field_left.x- 1.5f*_scalar));
			
			transform.position = new Vector3(x, transform.position.y, 0f);
			
			Vector3 p = transform.position - new Vector3(0f, _scalar, 0f);
			
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, p, -2, Vector2.one, DIRECTION.UP, _dust_color, false);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, p, 5, new Vector2(3f, 1f), DIRECTION.UP, _dust_color, false);
			
			int damage_amt = 20;
			hp -= damage_amt;
			PT2.item_gen.DisplayNumber(p, damage_amt, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED);
			
			if ( _my_health_bar != null ) _my_health_bar.UpdateHealth(hp, max_hp, true);
		}
		
		if ( _misc_counter == 60 ) PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", transform.position, 1f, 0.3f, 0.9f);
		if ( _misc_counter == 75 ) PT2.sound_g.PlayUncommonSfx("p1_boss_drake_wakeup_roar", transform.position, 1f, 0.2f, 1.4f);
		
		if ( _wait_time > 1.75f ) _GoToState(BOSS_DRAKE_STATE.DIZZY_2);
	}
	
	/// <summary>
	/// DIZZY_2 lasts 6 s, the window where hits meet WEAK_HIDE and get the +5 bonus in
	/// _ApplyDamage.
	/// </summary>
	private void _STATE_Dizzy2()
	{
		if ( _wait_time > 6 ) _GoToState(BOSS_DRAKE_STATE.RISE_FOR_LAVA_BREATH);
	}
	
	/// <summary>
	/// "food_stolen" counts only during CHOMP_1 or CHOMP_2: the boss snaps under the player and
	/// bites at once. "quick_start" jumps to ENTRANCE_B2 from any state. Other messages are
	/// ignored.
	/// </summary>
	public void InformStringEvent(string message)
	{
		if ( message == "food_stolen" )
		{
			if ( StateFn == _STATE_Chomp1 || StateFn == _STATE_Chomp2 )
			{
				_transform.position = new Vector3(PT2.gale_script.GetTransform().position.x, _transform.position.y, 0.0f);
				_GoToState(BOSS_DRAKE_STATE.CHOMP_3);
			}
		}
		else if ( message == "quick_start" )
		{
			_GoToState(BOSS_DRAKE_STATE.ENTRANCE_B2);
		}
	}
	
	/// <summary>
	/// Codes -26 to -20 only pick a collision shape, and -1 also resets the animation value to 0.
	/// Positive codes shake, spawn dust, whip, ensnare, swallow or blow wind. Codes not listed do
	/// nothing.
	/// </summary>
	public void InformEvent(int event_id)
	{
		if ( event_id == -26 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.DIVING_3);
		}
		else if ( event_id == -25 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.DIVING_2);
		}
		else if ( event_id == -24 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.DIVING_1);
		}
		else if ( event_id == -23 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.ROARING);
		}
		else if ( event_id == -22 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
		}
		else if ( event_id == -21 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.DIZZY);
		}
		else if ( event_id == -20 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.DEFAULT);
		}
		else if ( event_id == -1 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.DEFAULT);
			_anim.SetInteger(GL.anim, 0);
		}
		else if ( event_id == 2 )
		{
			PT2.camera_control.ActionShake(0.5f, 1f/16f, 2, 0);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, transform.position, 12, new Vector2(3f, 1f), DIRECTION.UP, _dust_color, false);
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_burrow", transform.position, 1f, 0.3f, 0.6f);
		}
		else if ( event_id == 3 )
		{
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, transform.position, 12, new Vector2(3f, 1f), DIRECTION.UP, _dust_color, false);
		}
		else if ( event_id == 4 )
		{
			PT2.camera_control.ActionShake(1f, 1f/32f, 2, 0);
		}
		else if( event_id == 11 )
		{
			PT2.juicer.J_ShakeAdvanced(_sprite_transform, Vector3.zero, 0.4f, 1f/32f, 0, false, LeanTweenType.linear);
		}
		else if ( event_id == 12 )
		{
			// The boss flips first, then knockback is aimed by the new facing: 20 when the x scale
			// is positive, 160 otherwise.
			_transform.localScale = ( _transform.localScale.x > 0f ) ? _scalar * GL.flipped_x : _scalar * Vector3.one;
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_tail_whip", transform.position, 1f, 0.3f, 1f);
			
			if ( _transform.localScale.x > 0f ) _hitbox_tail.attack_stats.knock_back_angle = 20f;
			else _hitbox_tail.attack_stats.knock_back_angle = 160f;
			
			_hitbox_tail.Activate(0.1f);
			
			BoxCollider2D hitbox = _hitbox_tail.GetComponent<BoxCollider2D>();
			
			Vector3 start = (Vector2) GL.C_GetBoxCorner(hitbox, false, false, 0f, 0f);
			Vector3 end = (Vector2) GL.C_GetBoxCorner(hitbox, true, false, 0f, 0f);
			
			PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.P1_WARP_EFFECT, start, end);
			for ( int i = 0; i < 6; i++ )
			{
				// Six puffs sit evenly between two corners of the tail hitbox's box, at progress
				// 0, 0.2, 0.4, 0.6, 0.8 and 1.
				float progress = (float)i/5f;
				Vector3 cur = Vector3.Lerp(start, end, progress);
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, cur, -2, Vector2.one, DIRECTION.UP, _dust_color, false);
			}
		}
		else if ( event_id == 13 )
		{
			// Returns to TAIL_WHIP_1 but keeps _wait_time, so the 9 s phase limit carries on.
			float wait = _wait_time;
			_GoToState(BOSS_DRAKE_STATE.TAIL_WHIP_1);
			_wait_time = wait;
		}
		else if ( event_id == 20 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.DIZZY);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, transform.position, 10, new Vector2(3f, 1f), DIRECTION.UP, _dust_color, false);
			_EnsnareTargets();
		}
		else if ( event_id == 21 )
		{
			_SwallowOrBiteTargets();
		}
		else if ( event_id == 22 )
		{
			_AdjustCollisionBoxes(COLLISION_SHAPE.UNDERGROUND);
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, transform.position, 10, new Vector2(3f, 1f), DIRECTION.UP, _dust_color, false);
			
			// The looping sound is raised on burrowing, except in ENTRANCE_A2.
			if ( StateFn != _STATE_EntranceA2 )
			{
				_my_looping_audio.ChangeAudioProperties(0f, 0.5f, 0.8f);
				_my_looping_audio.AdjustVolumeGradually(1f, 0.05f);
			}
		}
		else if ( event_id == 30 ) //Great Wind
		{
			Hitbox.AttackStat atk_stat = DB.AT_map["p1_boss_drake_great_wind"];
			
			// Knockback points away from the boss: 10 when the player is to its right, 170
			// otherwise. The hitbox sits 1 unit in front and 2 units below.
			if ( PT2.gale_script.GetTransform().position.x > _transform.position.x ) atk_stat.knock_back_angle = 10f;
			else atk_stat.knock_back_angle = 170f;
			
			PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position + new Vector3((_transform.localScale.x > 0) ? -1f : 1f, -2f, 0f), new Vector2(3f, 3f), atk_stat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
		}
	}
	
	/// <summary>
	/// Grabs player-liftable and loot objects in a 2 by 3 box on both sides. Two short hitboxes
	/// either side of the mouth then push outward at angles 20 and 160.
	/// </summary>
	private void _EnsnareTargets()
	{
		Collider2D[] detected = GL.E_SightBoxAll(_transform.position, new Vector2(2f, 3f), DIRECTION.LEFT_N_RIGHT, GL.mask_PLAYER_LIFTABLE | GL.mask_LOOT);
		
		for ( int i = 0; i < detected.Length; i++ ) _AddNewEnsnaredObjectToArray(detected[i].gameObject.transform);
		
		Hitbox.AttackStat atk_stat = DB.AT_map["p1_boss_drake_chomp_push"];
		
		atk_stat.knock_back_angle = 20;
		PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(1.15f*_scalar, -0.65f*_scalar, 0f), new Vector2(1.5f, 0.75f), atk_stat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
		
		atk_stat.knock_back_angle = 160;
		PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(-1.15f*_scalar, -0.65f*_scalar, 0f), new Vector2(1.5f, 0.75f), atk_stat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
	}
	
	/// <summary>
	/// Ignores a transform that is already held and turns off the collider of any non-player
	/// object. It then stores the object in the first empty slot; with all five slots full, nothing
	/// is stored.
	/// </summary>
	private void _AddNewEnsnaredObjectToArray(Transform ensnared_obj)
	{
		for ( int i = 0; i < _ensnared_objects.Length; i++ )
		{
			if ( _ensnared_objects[i] == ensnared_obj ) return; //don't add duplicates
		}
		
		if ( ensnared_obj.gameObject.layer != GL.num_layer_PLAYER )
		{
			ensnared_obj.GetComponent<Collider2D>().enabled = false;
		}
		for ( int i = 0; i < _ensnared_objects.Length; i++ )
		{
			if ( _ensnared_objects[i] == null )
			{
				_ensnared_objects[i] = ensnared_obj;
				return;
			}
		}
	}

	/// <summary>
	/// For each held object that is still active and isn't the player, loot heals 20 up to max_hp
	/// (290 becomes 300), and any other layer sets _swallowed_bomb. Those objects are recycled,
	/// every slot including the player's is cleared, and a bite hitbox always follows.
	/// </summary>
	private void _SwallowOrBiteTargets()
	{
		bool did_swallow = false;
		
		Transform gale_t = PT2.gale_script.GetTransform();
		
		for ( int i = 0; i < _ensnared_objects.Length; i++ )
		{
			
			if ( _ensnared_objects[i] != null )
			{
				if ( _ensnared_objects[i] != gale_t && _ensnared_objects[i].gameObject.activeInHierarchy )
				{
					if ( _ensnared_objects[i].gameObject.layer == GL.num_layer_LOOT )
					{
						int dmg = 20;
						hp += dmg;
						
						if ( hp > max_hp ) hp = max_hp;
						
						if ( _my_health_bar != null ) _my_health_bar.UpdateHealth(hp, max_hp, false);
						
						PT2.item_gen.DisplayNumber(_transform.position + new Vector3(-1f + 2f*Random.value, -2f + Random.value, 0f), dmg, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN).MOD_AddDuration(0.5f).MOD_SetGoalScaleSize(1f);
						PT2.sound_g.PlayGlobalCommonSfx(161, 1f, 1f, 2);
					}
					else
					{
						_swallowed_bomb = true;
					}
					
					_ensnared_objects[i].Recycle();
					did_swallow = true;
				}
				
				_ensnared_objects[i] = null;
			}
			
		}
		
		if ( did_swallow ) PT2.sound_g.PlayUncommonSfx("p1_boss_swallow", _transform.position, 1f, 0.5f, 1f);
		
		Hitbox.AttackStat atk_stat = DB.AT_map["p1_boss_drake_chomp_bite"];
		PT2.item_gen.BorrowHitbox(0.1f, true, _transform.position + new Vector3(0f, 0.5f*_scalar, 0f), new Vector2(1.8f, 1.5f), atk_stat, _transform, Hitbox.TEAM_ORIENTATION.ENEMY);
	}
	
	/// <summary>
	/// Runs each CHOMP_3 step. It drops slots whose object went inactive and eases the rest toward
	/// one scaled unit above the boss, keeping non-player colliders off. devour_all_things_in_array
	/// is not read.
	/// </summary>
	private void _MoveThingsIntoGullet(bool devour_all_things_in_array = false)
	{
		for ( int i = 0; i < _ensnared_objects.Length; i++ )
		{
			if ( _ensnared_objects[i] == null ) continue;

			if ( ! _ensnared_objects[i].gameObject.activeInHierarchy ) _ensnared_objects[i] = null;
			else
			{
				GL.C_ElasticMoveTransform(_ensnared_objects[i], _transform.position + new Vector3(0f, _scalar, 0f), 0.3f);
				if ( _ensnared_objects[i].gameObject.layer != GL.num_layer_PLAYER ) _ensnared_objects[i].GetComponent<Collider2D>().enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Hits are ignored once defeated. Each hit restarts the three-step delay, so a burst is
	/// applied once after its last hit; beyond five stored results the rest are dropped but still
	/// restart the delay. A BOSS_MOVE hit reacts only once per lava breath cycle. Returns false on
	/// every path.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		if ( StateFn == _STATE_Defeated ) return false;
		
		if ( attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOSS_MOVE) && !_hit_by_axe )
		{
			_hit_by_axe = true;

			_SendBaineMessage("you_hit_me");
			
			PT2.sound_g.PlayUncommonSfx("p1_boss_drake_wakeup_roar", _transform.position, 1f, 0.2f, 1.4f);
		}
		
		_have_damage_to_apply = true;
		_time_to_dmg = 3;
		
		if ( _attack_result_index >= _atk_results_to_apply.Length ) return false;

		_atk_results_to_apply[_attack_result_index] = attack_result;
		_attack_result_index++;
		
		return false;
	}
	
	/// <summary>
	/// Only the largest buffered hit counts, so hits of 10, 25 and 15 apply 25. In DIZZY_2 that
	/// becomes 30. In ENTRANCE_B3 or B4 it becomes 8 (integer division by 3) with no number shown.
	/// </summary>
	private void _ApplyDamage()
	{
		if ( StateFn == _STATE_Defeated ) return;
		if ( StateFn == null ) return;
		
		int orig_hp = hp;
		int index = 0;
		
		int greatest_dmg = _atk_results_to_apply[0].final_damage_transferred;
		
		for ( int i = 1; i < _attack_result_index; i++ )
		{
			if ( _atk_results_to_apply[i].final_damage_transferred > greatest_dmg )
			{
				index = i;
				greatest_dmg = _atk_results_to_apply[i].final_damage_transferred;
			}
		}
		
		_have_damage_to_apply = false;
		_attack_result_index = 0;
		
		if ( StateFn == _STATE_TailWhip1 || StateFn == _STATE_TailWhip2 ) _wait_time += 0.75f;
		if ( StateFn == _STATE_Dizzy2 )
		{
			int  bonus_damage = 5;
			hp -= _atk_results_to_apply[index].final_damage_transferred + bonus_damage;
			PT2.item_gen.DisplayNumber(transform.position, _atk_results_to_apply[index].final_damage_transferred + bonus_damage, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED);
		}
		else if ( StateFn == _STATE_EntranceB3 || StateFn == _STATE_EntranceB4 )
		{
			hp -= _atk_results_to_apply[index].final_damage_transferred / 3;
		}
		else
		{
			hp -= _atk_results_to_apply[index].final_damage_transferred;
			PT2.item_gen.DisplayNumber(transform.position, _atk_results_to_apply[index].final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
		}
		
		if ( hp <= 0 )
		{
			// Defeat while dizzy or in CHOMP_1 or CHOMP_2 uses DEFEAT_B; any other state uses
			// DEFEAT_A.
			if ( StateFn == _STATE_Dizzy1 || StateFn == _STATE_Dizzy2 || StateFn == _STATE_Chomp1 || StateFn == _STATE_Chomp2 ) _GoToState(BOSS_DRAKE_STATE.DEFEAT_B);
			else _GoToState(BOSS_DRAKE_STATE.DEFEAT_A);
			return;
		}
		else
		{
			// Wobble and flash play only when this burst took more than 3 hp.
			if ( orig_hp - hp > 3 )
			{
				PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, Vector3.one, 0.125f, 0.1f, 2, 1);
				
				if ( hp > 0 ) PT2.juicer.J_BCFlashAdvanced(_sprite, false, GL.C_HexToColor("bb00f4"), Color.white, 0.1f, 2, LeanTweenType.easeOutExpo);
			}
		}
		if ( _my_health_bar != null ) _my_health_bar.UpdateHealth(hp, max_hp, true);
	}
	
	/// <summary>
	/// Slides to a stop, losing 5 percent of its speed per step, and tells Baine "defeat" at step
	/// 125. After 5 s it queues the fanfare instruction and recycles itself.
	/// </summary>
	private void _STATE_Defeated()
	{
		_velocity.x *= 0.95f;
		
		_misc_counter++;
		
		if ( _misc_counter == 125 )
		{
			_SendBaineMessage("defeat");
		}
		
		if ( _wait_time > 5f )
		{
			PT2.GIS_ProcessInstructions("DELAY,3.5|uncommon_sfx,victory_fanfare,pan$0,vol$1", _transform.position);
			
			gameObject.Recycle();
		}
	}

	private void FixedUpdate()
	{	
		// Each step runs the pending damage countdown, then the timer, then the state logic, then
		// physics, so velocity set by a state moves the boss in the same step. A _time_to_dmg of 3
		// applies damage on the fourth step after the last hit.
		if ( _have_damage_to_apply )
		{
			if ( _time_to_dmg <= 0 ) _ApplyDamage();
			else _time_to_dmg--;
		}

		_wait_time += Time.deltaTime;
		
		if ( StateFn != null ) StateFn();
		
		_velocity.y += _gravity * Time.deltaTime;
		
		// While the platbox is off, vertical speed is held at zero and the boss keeps its height.
		if ( !_platbox.enabled ) _velocity.y = 0f;
		
		if ( _velocity.y < _terminal_vy ) _velocity.y = _terminal_vy;
		
		_mover2.Move(_velocity * Time.deltaTime);
		// Touching the floor or ceiling zeroes vertical speed, so gravity builds again from rest.
		if ( _mover2.collision_info.above || _mover2.collision_info.below ) _velocity.y = 0.0f;
	}
}
