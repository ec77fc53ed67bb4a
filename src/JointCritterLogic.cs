/*
 * Drives a hanging spider that waits at the top of a web, drops when a player enters a sight box
 * below it, and then climbs back up. FixedUpdate runs a state delegate, StateFn, that cycles
 * through ambush wait, descent, bottom wait and ascent. Each state sets or resets the shared
 * _wait_time before handing over. Descent and ascent move the transform directly while the
 * rigidbody is kinematic. A hit switches on the DistanceJoint2D and physics so the body swings on
 * its web, and Update stretches the web sprite from the joint anchor to the body.
 */
using UnityEngine;

public class JointCritterLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface
{
	private enum CRITTER_TYPE
	{
		P1_SPIDER,
		SPIKE_BALL_TRAP
	}

	// ATTRIBUTES
	private CRITTER_TYPE _type;

	// COMPONENTS
	private Rigidbody2D _rb;
	private DistanceJoint2D _joint;
	private Transform _transform;
	/// <summary>
	/// Current per-tick behaviour; every state change in this class is an assignment to this
	/// delegate.
	/// </summary>
	private System.Action StateFn;
	private Animator _anim;
	private SpriteRenderer _sprite;
	private SpriteRenderer _string_sprite;
	private Transform _string_transform;
	private Hurtbox _hurtbox;
	private Hitbox _hitbox;

	// STATS
	private int hp;
	private int max_hp;

	// MOTION
	private Vector3 _destination;
	private Vector2 _velocity;

	// COUNTERS
	private float _wait_time;
	private int _misc_state_counter;

	// RUNTIME
	private string _instruction;
	private string _object_code;
	private string _defeated_GIS;
	private float _chain_length;
	
	
	/// <summary>
	/// Finds its parts by child name. A child that is missing leaves its field null, and
	/// Initialize_P1Spider then dereferences the hurtbox, hitbox, sprite and string transform.
	/// </summary>
	private void Awake()
	{
		tag = GL.tag_enemy_ghost;
		
		_rb = GetComponent<Rigidbody2D>();
		_joint = GetComponent<DistanceJoint2D>();
		_transform = transform;
		
		foreach (Transform child in _transform)
		{
			if (child.name == "Hurtbox")
				_hurtbox = child.GetComponent<Hurtbox>();
			else if (child.name == "Hitbox")
				_hitbox = child.GetComponent<Hitbox>();
			
			else if (child.name == "AnimObject")
			{
				// Registering as the SpriteEventScript client routes this animator's events to
				// InformEvent.
				_anim = child.GetComponent<Animator>();
				(_anim.GetComponent<SpriteEventScript>()).client = this;
				_sprite = _anim.GetComponent<SpriteRenderer>();
			}
			else if (child.name == "StringGraphic")
			{
				_string_transform = child;
				_string_sprite = child.GetComponent<SpriteRenderer>();
			}
		}
	}

	// === INITS =============================================================
	// =======================================================================
	public void Initialize_P1Spider(string object_code, float web_length)
	{
		// Must run before the spider does anything: until StateFn is set here, FixedUpdate only
		// advances the timer.
		max_hp = hp = 15;
		
		_object_code = object_code;
		_type = CRITTER_TYPE.P1_SPIDER;
		
		// A random start offset below 0.25 s staggers the first sight checks of spiders spawned
		// together; an offset of 0.1 makes the first check come after 0.1 s instead of 0.2 s.
		_wait_time = 0.25f * Random.value;
		
		_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
		_hurtbox.SetColliderSize(new Vector2(0.5f, 0.5f), Vector2.zero);
		
		_hitbox.SetColliderSize(false, 0.5f, 0.5f, Vector2.zero);
		_hitbox.attack_stats = DB.AT_map["p1_spider"];
		
		_sprite.transform.localEulerAngles = Vector3.zero;
		
		
		_chain_length = web_length;
		// Short web at rest. _P1Spider_MaintainWeb skips the ambush state, so this scale stays
		// until the spider drops.
		_string_transform.localScale = new Vector3(1f, 0.1f, 1f);
		_string_transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		
		// The spawn position becomes the top of the web: the drop length, the bottom check, the
		// end of the climb and the web graphic are all measured from connectedAnchor.
		_joint.connectedAnchor = _transform.position;
		_joint.distance = 0f;
		// With maxDistanceOnly the joint acts like a rope, limiting only how far the body can get
		// from the anchor; the real distance is set in _P1Spider_EnableFreeFall.
		_joint.maxDistanceOnly = true;
		
		_rb.mass = 1;
		_rb.drag = 0.5f;
		_rb.gravityScale = 4f;
		
		// Starts kinematic with the joint off, so the scripted drop and climb move the transform
		// without gravity pulling on it.
		_P1Spider_EnableFreeFall(false);
		_hitbox.Deactivate();
		
		_anim.SetInteger(GL.anim, 0);
		_anim.speed = 0.1f;
		StateFn = _P1Spider_AmbushWait;
	}
	
	
	// === BEHAVIOR ==========================================================
	// =======================================================================
	private void FixedUpdate()
	{
		// Time.deltaTime inside FixedUpdate gives the fixed step, so _wait_time counts physics
		// seconds.
		_wait_time += Time.deltaTime;
		
		if (StateFn != null)
			StateFn();
	}
	
	private void Update()
	{
		_P1Spider_MaintainWeb();
	}
	
	
	private void _P1Spider_AmbushWait()
	{
		if (_wait_time < 0.2f)
			return;
		
		// Scans at most every 0.2 s. The box is 4 wide and one unit taller than the web and points
		// down, so a player anywhere within reach of the drop triggers it.
		_wait_time = 0f;
		// == P1 SPIDER ================================================================= //
		if (GL.E_SightBox( _transform.position, new Vector2(4f, _chain_length + 1.0f), DIRECTION.DOWN, GL.mask_PLAYER) != null)
		{
			_hitbox.Activate(50f);
			
			StateFn = _P1Spider_Descending;
			PT2.sound_g.PlayUncommonSfx("p1_spider_drop", _transform.position);
			
			_anim.speed = 2f;
		}
	}
	
	private void _P1Spider_Descending()
	{
		// Falls at 12 units per second, so a 6-unit web takes about 0.5 s; nothing clamps the last
		// step, so it can end slightly past the web length.
		_transform.position += new Vector3(0f, -12f * Time.deltaTime, 0f);
		
		float dist = Vector2.Distance(_transform.position, _joint.connectedAnchor);
		if (dist >= _chain_length)
		{
			// Starting at 2.0 against the 4.0 threshold in _P1Spider_BottomWait gives about two
			// seconds at the bottom before climbing.
			_wait_time = 2.0f;
			StateFn = _P1Spider_BottomWait;
		}
	}
	
	private void _P1Spider_BottomWait()
	{
		// Keep looking at X point touching joint
		float angle = GL.M_Vector2ToAngle( new Vector2(_transform.position.x - _joint.connectedAnchor.x,
									                   _transform.position.y - _joint.connectedAnchor.y));
		// Turns the body so it points along the web toward the anchor while it swings.
		_sprite.transform.localEulerAngles = new Vector3(0f, 0f, angle + 90f);
		
		// CHECK: Up again? Only after some time passed
		if (_wait_time > 4.0f)
		{
			// Climbs only once the body hangs within 0.1 units of straight below the anchor. A
			// spider still swinging after a hit keeps waiting and re-checks every tick once past 4
			// s.
			float x_diff = Mathf.Abs(_joint.connectedAnchor.x - _transform.position.x);
			if (x_diff < 0.1f)
			{
				_wait_time = 0f;
			
			// Reset position directly underneath
			_rb.velocity = Vector2.zero;
			_transform.position = new Vector3( _joint.connectedAnchor.x,
										      _transform.position.y,
											  _transform.position.z);
			
				_P1Spider_EnableFreeFall(false);
			
				PT2.sound_g.PlayUncommonSfx("p1_spider_rewind", _transform.position);
				
				_sprite.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			
				StateFn = _P1Spider_Ascending;
			}
		}
	}
	
	private void _P1Spider_Ascending()
	{
		// Climbs at 4 units per second until level with the anchor, so a 6-unit web takes 1.5 s.
		_transform.position += new Vector3(0f, 4f * Time.deltaTime, 0f);
		
		if (_transform.position.y >= _joint.connectedAnchor.y)
		{
			// A value of -0.25 puts the next sight check 0.45 s after reaching the top instead of
			// 0.2 s.
			_wait_time = -0.25f;
			_hitbox.Deactivate();
			
			_anim.speed = 0.1f;
			StateFn = _P1Spider_AmbushWait;
		}
	}
	
	
	private void _P1Spider_EnableFreeFall( bool enabled )
	{
		if (enabled)
		{
			_rb.isKinematic = false;
			_joint.enabled = true;
			
			// DEAL WITH EGDE-CASE ONLY: No enough slack for critter to thrust properly
			DistanceJoint2D joint = _joint;
			// The rope length is the current distance but at least 3, so a spider hit near the top
			// still has room to fall and swing. A spider hit 1 unit below the anchor can drop 2
			// more before the rope goes taut.
			float dist = Vector2.Distance(joint.connectedAnchor, _transform.position);
			if (dist < 3f) dist = 3f;
			joint.distance = dist;
		}
		else
		{
			_rb.isKinematic = true;
			_joint.enabled = false;
		}
	}
	
	private void _P1Spider_MaintainWeb()
	{
		// Bypass when not needed at all
		if (StateFn == _P1Spider_AmbushWait)
			return;
		
		// String
		float angle = GL.M_Vector2ToAngle( new Vector2(_joint.connectedAnchor.x - _transform.position.x,
									                   _joint.connectedAnchor.y - _transform.position.y));
		// The web sprite's Y scale equals the body-to-anchor distance, and its rotation is the
		// angle toward the anchor minus 90 degrees.
		float dist = Vector2.Distance(_transform.position, _joint.connectedAnchor);
		
		_string_transform.localScale = new Vector3(1f, dist, 1f);
		_string_transform.localEulerAngles = new Vector3(0f, 0f, angle - 90f);
	}


	public void InformStringEvent( string message )
	{
	}
	
	// === EVENT RECEIVERS ===================================================
	public void InformEvent( int event_id )
	{
		switch (event_id)
		{
		case SpriteEventScript.ANIM_START_ATTACK:
			break;
		case SpriteEventScript.ANIM_ACTIVE_ATTACK:
			break;
		}
	}
	
	// === HURTBOX INTERFACE =================================================
	// =======================================================================

	public bool ReceiveAttackResult( Hurtbox.AttackResult attack_result )
	{
		// Only the spider type reacts to damage; any other type returns true without losing HP.
		if (_type == CRITTER_TYPE.P1_SPIDER)
		{
			return _P1_SpiderAttackResult(attack_result);
		}
		
		return true;
	}


	// === TYPE-SPECIFIC RXN ENGINES =========================================
	// =======================================================================
	private bool _P1_SpiderAttackResult( Hurtbox.AttackResult attack_result )
	{
		PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred,
		                           DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
		
		// From 15 max HP, a 10-damage hit leaves 5 and takes the survive branch; a second such hit
		// kills.
		hp -= attack_result.final_damage_transferred;
		
		if (hp <= 0)
		{
			// On death it records the object code with the save file, spawns particles, a sound
			// and a carcass thrown at 1.5 times the knockback, then calls Recycle on the object.
			PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);
			
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260", false);
			PT2.sound_g.PlayUncommonSfx("p1_spider_death", _transform.position);
			PT2.item_gen.CreateCarcass(-3, _transform.position, 1.5f * attack_result.knock_back, false, false, "P1_SPIDER");
			
			gameObject.Recycle();
			return true;
		}
		else
		{
			// A surviving spider gets physics and the rope switched on and is knocked away. It
			// then reuses the bottom-wait state with its timer at 0, so it swings for at least 4 s
			// and climbs only after settling under the anchor.
			_P1Spider_EnableFreeFall(true);
			_hitbox.Activate(50f);
			
			_wait_time = 0f;
			StateFn = _P1Spider_BottomWait;
			
			PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.175f, 0.3f, 2, LeanTweenType.linear);
			_rb.velocity = 1.5f * attack_result.knock_back;
		}
		
		return false;
	}
}
