using System;
using UnityEngine;

[DisallowMultipleComponent]
public class GreenToadLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IGaleJumpable, IMessageInterface
{
	/// <summary>
	/// Gravity in units per second squared, added to _velocity.y each FixedUpdate except while
	/// swimming. From rest the toad reaches the -15 cap of the next constant after about 0.39 s.
	/// </summary>
	private const float _frog_gravity = -38f;
	private const float _frog_terminal_vy = -15f;

	/// <summary>
	/// Defaults to P1_TOAD, the first enum value, until an Initialize method runs. It selects the
	/// state enum, the damage handler and whether water triggers are handled.
	/// </summary>
	private GreenToadLogic.TOAD_TYPE _type;

	private BoxCollider2D _platbox;

	private Hitbox _hitbox;

	private Hurtbox _hurtbox;

	/// <summary>
	/// Delegate equality compares target method and instance, so comparisons like StateFn == new
	/// Action(this._P2_ToadState_Stunned) are how the code asks which state is current.
	/// </summary>
	private Action StateFn;

	private Mover2 _mover2;

	private Animator _anim;

	private SpriteRenderer _sprite;

	private Transform _transform;


	/// <summary>
	/// Null means no known target. P2 states branch on it to choose between AGGRO_IDLE and
	/// SEARCHING.
	/// </summary>
	private Transform _target;

	private int hp;

	private int max_hp;

	/// <summary>
	/// Fraction of the platbox inside water, written only by OnTriggerStay2D for P1 toads and read
	/// by the swimming buoyancy.
	/// </summary>
	private float _percent_submersed_in_water;

	/// <summary>
	/// Time.time of the last jump out of water. The -1 set at init lets the 0.5 s re-entry guard in
	/// OnTriggerStay2D pass at once.
	/// </summary>
	private float _last_time_out_of_water;

	/// <summary>
	/// Seconds since the last state change. FixedUpdate adds to it, every transition zeroes it, and
	/// some states also reset it to poll on an interval.
	/// </summary>
	private float _wait_time;

	/// <summary>
	/// Counts consecutive failed sight checks. AGGRO_IDLE gives up after more than 5, SEARCHING
	/// after more than 3.
	/// </summary>
	private int _last_hostile_sighting_count;

	/// <summary>
	/// For P1 it picks the jump shape (true is tall, false is long). For P2 it records whether the
	/// JUMP_PREP_HIGH shake has already started.
	/// </summary>
	private bool _is_shaking;

	private string _object_code;

	private string _defeated_GIS;

	/// <summary>
	/// Units per second. FixedUpdate multiplies it by Time.deltaTime before handing it to
	/// Mover2.Move.
	/// </summary>
	private Vector3 _velocity;

	private bool _is_friendly;

	private float _seeing_range;

	/// <summary>
	/// Target platbox size and offset. When a resize attempt leaves the collider short of them,
	/// _need_to_resize_platbox keeps FixedUpdate retrying until both match exactly.
	/// </summary>
	private Vector2 _goal_platbox_size;

	private Vector2 _goal_platbox_offset;

	private bool _need_to_resize_platbox;
        
	/// <summary>
	/// Caches components. It expects the Animator's object to carry the SpriteRenderer, and it sets
	/// StateFn to the P2 idle tick so FixedUpdate has a valid delegate before any Initialize call.
	/// </summary>
	private void Awake()
	{
		this._velocity = Vector3.zero;
		this._transform = base.transform;
		this._platbox = base.GetComponent<BoxCollider2D>();
		this._anim = base.GetComponentInChildren<Animator>();
		this._sprite = this._anim.GetComponent<SpriteRenderer>();
		this._mover2 = base.GetComponent<Mover2>();
		base.GetComponentInChildren<SpriteEventScript>().client = this;
		this.StateFn = new Action(this._P2_ToadState_Idle);
		this._hurtbox = base.GetComponentInChildren<Hurtbox>();
		this._hitbox = base.GetComponentInChildren<Hitbox>();
	}

	/// <summary>
	/// Sets up a P1 toad with 24 hp, always hostile and always on the non-jumpable ghost rule. With
	/// spawns_hostile it targets the player transform at once and skips straight to jump prep
	/// instead of idling.
	/// </summary>
	public void InitializeP1Toad(string object_code, string defeated_GIS, bool face_right, bool spawns_hostile = false)
	{
		this._type = GreenToadLogic.TOAD_TYPE.P1_TOAD;
		this._object_code = object_code;
		this._defeated_GIS = defeated_GIS;
		this._target = null;
		// Facing is read elsewhere from the sign of localScale.x, so this flip is what makes sight
		// checks and the tongue attack point the right way.
		this._transform.localScale = ((!face_right) ? GL.flipped_x : Vector3.one);
		this._platbox.size = new Vector2(1.3125f, 1f);
		this._platbox.offset = Vector2.zero;
		this._hitbox.attack_stats = DB.AT_map["p1_toad_body_slam"];
		this._hitbox.SetColliderSize(true, 1.3125f, 0.85f, Vector2.zero);
		// The hurtbox copies the platbox size just set, 1.3125 by 1.
		this._hurtbox.SetColliderSize(this._platbox.size, Vector2.zero);
		if (spawns_hostile)
		{
			this._target = PT2.gale_script.GetTransform();
			this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.JUMP_PREP);
		}
		else
		{
			this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.IDLE);
		}
		this._seeing_range = 8f;
		this._last_time_out_of_water = -1f;
		// The chained assignment sets hp and max_hp to 24.
		this.max_hp = (this.hp = 24);
		this._is_friendly = false;
		// Passing false for is_jumpable selects the TEAM_ENEMY_GHOST collision rule and ghost tag.
		this._SetAllegiance(this._is_friendly, false);
	}

	/// <summary>
	/// Sets up a P2 toad with 40 hp. Any non-null special_instruction only widens the sight box
	/// from 8 to 12; its content is not read. The tag set next is overwritten by _SetAllegiance.
	/// </summary>
	public void InitializeP2Toad(string object_code, string defeated_GIS, bool face_right, bool is_friendly = false, string special_instruction = null)
	{
		this._type = GreenToadLogic.TOAD_TYPE.P2_TOAD;
		base.gameObject.tag = GL.tag_enemy_wall;
		this._object_code = object_code;
		this._defeated_GIS = defeated_GIS;
		this._target = null;
		this._transform.localScale = ((!face_right) ? GL.flipped_x : Vector3.one);
		this._hitbox.attack_stats = DB.AT_map["p2_toad_body_slam"];
		this._hitbox.SetColliderSize(true, 1.2f, 0.85f, new Vector2(0f, -0.14f));
		this._hurtbox.SetColliderSize(new Vector2(1.25f, 1f), new Vector2(0f, 0.094f));
		// Entering IDLE also applies platbox configuration 0, which is where the P2 platbox gets
		// its size.
		this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.IDLE);
		if (special_instruction == null)
		{
			this._seeing_range = 8f;
		}
		else
		{
			this._seeing_range = 12f;
		}
		this._last_time_out_of_water = -1f;
		this.max_hp = (this.hp = 40);
		this._is_friendly = is_friendly;
		this._SetAllegiance(this._is_friendly, true);
	}

	/// <summary>
	/// Friendly puts the toad on the player layer, tag and team and tints the sprite. Otherwise it
	/// is on the enemy layer and team with a white sprite, and is_jumpable picks between the
	/// wall-tagged TEAM_ENEMY rule and the ghost rule.
	/// </summary>
	private void _SetAllegiance(bool is_friendly, bool is_jumpable)
	{
		if (is_friendly)
		{
			base.gameObject.layer = GL.num_layer_PLAYER;
			base.gameObject.tag = GL.tag_player;
			this._hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.FRIENDLY;
			this._mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_FRIENDLY);
			this._hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.FRIENDLY;
			this._sprite.color = GL.C_HexToColor("f49ac1", byte.MaxValue);
		}
		else
		{
			base.gameObject.layer = GL.num_layer_ENEMY;
			this._hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.ENEMY;
			this._hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.ENEMY;
			this._sprite.color = Color.white;
			if (is_jumpable)
			{
				this._mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY);
				base.gameObject.tag = GL.tag_enemy_wall;
			}
			else
			{
				this._mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST);
				base.gameObject.tag = GL.tag_enemy_ghost;
			}
		}
	}

	/// <summary>
	/// Configuration 0 is the standing shape. Configuration 1 is wider and lower (1.36 by 0.75) for
	/// flattened and stunned states. The hurtbox changes at once, while the platbox gets one
	/// attempt here and further retries in FixedUpdate. Any other value keeps the previous goal but
	/// still raises the retry flag.
	/// </summary>
	private void _SetP2ToadPlatboxConfig(int configuration)
	{
		this._need_to_resize_platbox = true;
		switch (configuration)
		{
		case 0:
			this._hurtbox.SetColliderSize(new Vector2(1.125f, 1f), new Vector2(0f, 0.094f));
			this._goal_platbox_size = new Vector2(1.125f, 1f);
			this._goal_platbox_offset = Vector2.zero;
			break;
		case 1:
			this._hurtbox.SetColliderSize(new Vector2(1.45f, 0.75f), new Vector2(0f, 0.05f));
			this._goal_platbox_size = new Vector2(1.36f, 0.75f);
			this._goal_platbox_offset = Vector2.zero;
			break;
		}
		GL.C_SetHitbox(this._platbox, this._goal_platbox_size, this._goal_platbox_offset, GL.mask_GROUND_LIFTABLE_PLAYER, GL.mask_GROUND_LIFTABLE_OWP_PLAYER, GL.mask_GROUND_LIFTABLE_PLAYER, 0.2f, 0.015f, 0.01f, false);
		// Clears the flag only on an exact match of both size and offset; otherwise FixedUpdate
		// keeps trying.
		if (this._platbox.size == this._goal_platbox_size && this._platbox.offset == this._goal_platbox_offset)
		{
			this._need_to_resize_platbox = false;
		}
	}
        
	/// <summary>
	/// Every transition zeroes the timer. The hitbox is switched off except when entering
	/// JUMP_PREP, and JUMPING switches it back on.
	/// </summary>
	private void _GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE new_state)
	{
		this._wait_time = 0f;
		if (new_state != GreenToadLogic.P1_TOAD_STATE.JUMP_PREP)
		{
			this._hitbox.Deactivate(0.05f);
		}
		// Leaving a stunned state cancels all tweens on this object.
		if (this.StateFn == new Action(this._P2_ToadState_Stunned))
		{
			LeanTween.cancel(base.gameObject);
		}
		switch (new_state)
		{
		case GreenToadLogic.P1_TOAD_STATE.IDLE:
			this._anim.SetInteger(GL.anim_state, 10);
			this.StateFn = new Action(this._P1_ToadState_Idle);
			break;
		case GreenToadLogic.P1_TOAD_STATE.JUMP_PREP:
			this._anim.SetInteger(GL.anim_state, 11);
                // A coin flip here decides the later jump. A shaking toad jumps tall and short, a
                // still one long and low.
                if (UnityEngine.Random.value > 0.5f)
                {
                    this._is_shaking = true;
                    PT2.juicer.J_ShakeAdvanced(this._sprite.transform, Vector3.zero, 1f, 0.03125f, 0, true, LeanTweenType.linear, null, 0f, true);
                }
                else
                {
                    this._is_shaking = false;
                }
			this.StateFn = new Action(this._P1_ToadState_Aggro);
			break;
		case GreenToadLogic.P1_TOAD_STATE.JUMPING:
			// Reads _target, so it needs a target to be set. Knockback points up and away in the
			// jump direction: 45 degrees when going right, 135 when going left.
			if (this._target.position.x > this._transform.position.x)
			{
				this._velocity.x = 1f;
				this._transform.localScale = Vector3.one;
				this._hitbox.attack_stats.knock_back_angle = 45f;
			}
			else
			{
				this._velocity.x = -1f;
				this._transform.localScale = GL.flipped_x;
				this._hitbox.attack_stats.knock_back_angle = 135f;
			}
			this._hitbox.Activate(50f, 0f);
			if (this._is_shaking)
			{
				// With the target to the right: shaking gives velocity (4, 14.5), not shaking
				// gives (9, 8).
				this._velocity.x = this._velocity.x * 4f;
				this._velocity.y = 14.5f;
			}
			else
			{
				this._velocity.x = this._velocity.x * 9f;
				this._velocity.y = 8f;
			}
			this._anim.SetInteger(GL.anim_state, 12);
			PT2.sound_g.PlayUncommonSfx("frog_croak", this._transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.01f), 0f);
			this.StateFn = new Action(this._P1_ToadState_Jumping);
			break;
		case GreenToadLogic.P1_TOAD_STATE.SWIMMING:
			// Entering water halves horizontal speed so the landing momentum carries less into
			// swimming.
			this._velocity.x *= 0.5f;
			this._anim.SetInteger(GL.anim_state, 15);
			this.StateFn = new Action(this._P1_ToadState_Swimming);
			break;
		case GreenToadLogic.P1_TOAD_STATE.HURT:
			this._anim.SetInteger(GL.anim_state, 14);
			this.StateFn = new Action(this._P1_ToadState_Hurting);
			break;
		}
	}
        
	/// <summary>
	/// Works like the P1 version. The platbox returns to standing configuration 0 except for
	/// FLATTENED_BY_PLAYER and STUNNED_BY_ELECTRIC, which set configuration 1 themselves.
	/// DIZZY_FROM_FLASH gets 0 here and then 1 in its case.
	/// </summary>
	private void _GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE new_state)
	{
		this._wait_time = 0f;
		if (new_state != GreenToadLogic.P2_TOAD_STATE.JUMP_ATK)
		{
			this._hitbox.Deactivate(0.05f);
		}
		if (this.StateFn == new Action(this._P2_ToadState_Stunned))
		{
			LeanTween.cancel(base.gameObject);
		}
		if (new_state != GreenToadLogic.P2_TOAD_STATE.FLATTENED_BY_PLAYER && new_state != GreenToadLogic.P2_TOAD_STATE.STUNNED_BY_ELECTRIC)
		{
			this._SetP2ToadPlatboxConfig(0);
		}
		switch (new_state)
		{
		case GreenToadLogic.P2_TOAD_STATE.IDLE:
			this._anim.SetInteger(GL.anim_state, 0);
			this.StateFn = new Action(this._P2_ToadState_Idle);
			break;
		case GreenToadLogic.P2_TOAD_STATE.AGGRO_IDLE:
			this._anim.SetInteger(GL.anim_state, 0);
			this.StateFn = new Action(this._P2_ToadState_Aggro);
			break;
		case GreenToadLogic.P2_TOAD_STATE.JUMP_ATK:
			PT2.sound_g.PlayUncommonSfx("frog_croak", this._transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.01f), 0f);
			this._anim.SetInteger(GL.anim_state, 1);
			if (this._target.position.x > this._transform.position.x)
			{
				this._velocity.x = 1f;
				this._transform.localScale = Vector3.one;
				this._hitbox.attack_stats.knock_back_angle = 45f;
			}
			else
			{
				this._velocity.x = -1f;
				this._transform.localScale = GL.flipped_x;
				this._hitbox.attack_stats.knock_back_angle = 135f;
			}
			this._hitbox.Activate(50f, 0f);
			// This must run before StateFn is replaced below, because the state being left chooses
			// the arc. Coming from JUMP_PREP_LONG gives (±9, 9). Coming from any other state,
			// including JUMP_PREP_HIGH, gives (±5, 16).
			if (this.StateFn == new Action(this._P2_ToadState_PrepareAtk))
			{
				this._velocity.x = this._velocity.x * 9f;
				this._velocity.y = 9f;
			}
			else
			{
				this._velocity.x = this._velocity.x * 5f;
				this._velocity.y = 16f;
			}
			this.StateFn = new Action(this._P2_ToadState_Jumping);
			break;
		case GreenToadLogic.P2_TOAD_STATE.HURT:
			this._anim.SetInteger(GL.anim_state, 4);
			this.StateFn = new Action(this._P2_ToadState_Hurting);
			break;
		case GreenToadLogic.P2_TOAD_STATE.DIZZY_FROM_FLASH:
			this._anim.SetInteger(GL.anim_state, 3);
			PT2.juicer.J_ShakeZero(this._sprite.transform, 0.25f, 0.0625f, LeanTweenType.linear, null);
			this._SetP2ToadPlatboxConfig(1);
			this.StateFn = new Action(this._P2_ToadState_Stunned);
			break;
		case GreenToadLogic.P2_TOAD_STATE.FLATTENED_BY_PLAYER:
			PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.25f, 0.3f, 1, LeanTweenType.linear, null, 0f);
			this._anim.SetInteger(GL.anim_state, 5);
			this._SetP2ToadPlatboxConfig(1);
			this.StateFn = new Action(this._P2_ToadState_Flattened);
			break;
		case GreenToadLogic.P2_TOAD_STATE.STUNNED_BY_ELECTRIC:
			this._anim.SetInteger(GL.anim_state, 7);
			PT2.juicer.J_ShakeAdvanced(this._sprite.transform, Vector3.zero, 1f, 0.03125f, 0, true, LeanTweenType.linear, null, 0f, true);
			this._SetP2ToadPlatboxConfig(1);
			this.StateFn = new Action(this._P2_ToadState_Stunned);
			break;
		case GreenToadLogic.P2_TOAD_STATE.JUMP_PREP_LONG:
			this._anim.SetInteger(GL.anim_state, 8);
			this.StateFn = new Action(this._P2_ToadState_PrepareAtk);
			break;
		case GreenToadLogic.P2_TOAD_STATE.JUMP_PREP_HIGH:
			// Reset so _P2_ToadState_PrepareAtk2 starts its shake exactly once.
			this._is_shaking = false;
			this._anim.SetInteger(GL.anim_state, 8);
			this.StateFn = new Action(this._P2_ToadState_PrepareAtk2);
			break;
		case GreenToadLogic.P2_TOAD_STATE.TONGUE_ATK:
			// Turns toward the target before the tongue animation so the hitbox spawned in
			// InformEvent lands on the target's side.
			if (this._transform.position.x > this._target.position.x)
			{
				this._transform.localScale = GL.flipped_x;
			}
			else
			{
				this._transform.localScale = Vector3.one;
			}
			this._anim.SetInteger(GL.anim_state, 9);
			this.StateFn = new Action(this._P2_ToadState_TognueAtk);
			break;
		case GreenToadLogic.P2_TOAD_STATE.SEARCHING:
			// Searching starts by turning around, then keeps flipping on each failed scan. The
			// sighting counter is reset so the search runs its full count.
			if (this._transform.localScale.x > 0f)
			{
				this._transform.localScale = GL.flipped_x;
			}
			else
			{
				this._transform.localScale = Vector3.one;
			}
			this._anim.SetInteger(GL.anim_state, 0);
			this._last_hostile_sighting_count = 0;
			this.StateFn = new Action(this._P2_ToadState_Searching);
			break;
		}
	}

	public void InformStringEvent(string message)
	{
	}

	/// <summary>
	/// Event 0 spawns the tongue hitbox on the facing side. Events 911 and 912, and any other id,
	/// do nothing.
	/// </summary>
	public void InformEvent(int event_id)
	{
		switch (event_id)
		{
		case 0:
		{
			float x;
			Hitbox.AttackStat attack_stat = DB.AT_map["p2_toad_tongue_atk"];
			if (this._transform.localScale.x > 0f)
			{
				// Facing right places the hitbox center 1.6875 ahead with knockback at 0 degrees.
				// Facing left mirrors it to -1.6875 and 180 degrees.
				x = 1.6875f;
				attack_stat.knock_back_angle = 0f;
			}
			else
			{
				x = -1.6875f;
				attack_stat.knock_back_angle = 180f;
			}
			// The hitbox is 1.95 by 0.4, its team follows _is_friendly, and the toad's transform
			// is passed with it.
			PT2.item_gen.BorrowHitbox(0.1f, true, new Vector3(this._transform.position.x + x, this._transform.position.y, 0f), new Vector2(1.95f, 0.4f), attack_stat, this._transform, (!this._is_friendly) ? Hitbox.TEAM_ORIENTATION.ENEMY : Hitbox.TEAM_ORIENTATION.FRIENDLY, 0f);
			break;
		}
		case 911:
		case 912:
			break;
		}
	}

	/// <summary>
	/// Reads _target, so it only runs from AGGRO_IDLE, which is entered only with a target set.
	/// </summary>
	private bool TargetInTongueAtkRange()
	{
		return GL.M_InRange(this._transform.position.x, 3f, this._target.position.x) && GL.M_InRange(this._transform.position.y, 1f, this._target.position.y);
	}

	/// <summary>
	/// Looks in the facing direction with a box of _seeing_range by 2 on the opposing team's layer.
	/// It returns true only if the current _target is among the hits; unlike the scan, it does no
	/// ground check.
	/// </summary>
	private bool CanStillSeeTarget()
	{
		DIRECTION dirFromIntToggle = (this._transform.localScale.x <= 0f) ? DIRECTION.LEFT : DIRECTION.RIGHT;
		int layerMask = (!this._is_friendly) ? GL.mask_PLAYER : GL.mask_ENEMY;
		Collider2D[] sighted = GL.E_SightBoxAll(this._transform.position, new Vector2(this._seeing_range, 2f), dirFromIntToggle, layerMask);
		if (sighted.Length != 0)
		{
			foreach (Collider2D other in sighted)
			{
				if (other.transform == this._target)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Only hits with no ground between toad and collider count. The loop does not break, so each
	/// clear hit re-runs the transition and the last one becomes _target.
	/// </summary>
	private void _ScanForTargetToAttack()
	{
		DIRECTION dirFromIntToggle = (this._transform.localScale.x <= 0f) ? DIRECTION.LEFT : DIRECTION.RIGHT;
		int layerMask = (!this._is_friendly) ? GL.mask_PLAYER : GL.mask_ENEMY;
		Collider2D[] sighted = GL.E_SightBoxAll(this._transform.position, new Vector2(this._seeing_range, 2f), dirFromIntToggle, layerMask);
		if (sighted.Length != 0)
		{
			foreach (Collider2D collider2D in sighted)
			{
				if (!GL.E_ObstacleBlockingSight(this._transform.position, collider2D.transform.position, GL.mask_GROUND))
				{
					this._target = collider2D.transform;
					this._last_hostile_sighting_count = 0;
					if (this._type == GreenToadLogic.TOAD_TYPE.P1_TOAD)
					{
						this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.JUMP_PREP);
					}
					else
					{
						this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.AGGRO_IDLE);
						// Setting the timer to 1 after the transition already exceeds AGGRO_IDLE's
						// 0.5 s wait, so it acts on the very next tick.
						this._wait_time = 1f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Steers toward the target at 4 units/s² with speed capped at ±4. Vertical speed is damped by
	/// 0.9 per tick plus buoyancy: fully submerged gives +5/s² upward, 30 percent gives -2/s², so
	/// the toad settles near half submersion.
	/// </summary>
	private void _P1_ToadState_Swimming()
	{
		if (this._target == null)
		{
			this._target = PT2.gale_script.GetTransform();
		}
		if (this._target.transform.position.x > this._transform.position.x)
		{
			this._transform.localScale = Vector3.one;
			this._velocity.x += 4f * Time.deltaTime;
			if (this._velocity.x > 4f)
			{
				this._velocity.x = 4f;
			}
		}
		else
		{
			this._velocity.x -= 4f * Time.deltaTime;
			this._transform.localScale = GL.flipped_x;
			if (this._velocity.x < -4f)
			{
				this._velocity.x = -4f;
			}
		}
		this._velocity.y *= 0.9f;
		float buoyancy = this._percent_submersed_in_water - 0.5f;
		this._velocity.y += buoyancy * 10f * Time.deltaTime;
		// After 4 s the toad leaps out, unless it is 90 percent or more under water; then the
		// timer is set to 3.5 so the check repeats 0.5 s later.
		if (this._wait_time > 4f)
		{
			if (this._percent_submersed_in_water >= 0.9f)
			{
				this._wait_time = 3.5f;
				return;
			}
			// Forcing the tall jump arc (14.5 upward) gives the best chance of clearing the water.
			// Recording the exit time stops OnTriggerStay2D from pulling the toad back into
			// swimming for 0.5 s.
			this._is_shaking = true;
			this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.JUMPING);
			GL.E_GenerateWaterSplashViaBounds(this._transform.position, this._platbox.bounds, false, 144, 1f, 0.4f);
			this._last_time_out_of_water = Time.time;
		}
	}

	private void _P2_ToadState_TognueAtk()
	{
		if (this._wait_time > 2f)
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.AGGRO_IDLE);
		}
	}

	/// <summary>
	/// Switches to the falling animation once past the apex.
	/// </summary>
	private void _P1_ToadState_Jumping()
	{
		if (this._velocity.y < 0f)
		{
			this._anim.SetInteger(GL.anim_state, 13);
		}
		// StateFn runs before Move, so on the takeoff tick collision_info.below still holds from
		// standing ground. The 0.2 s guard stops that from ending the jump at once.
		if (this._wait_time > 0.2f && this._mover2.collision_info.below)
		{
			this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.IDLE);
		}
	}

	private void _P2_ToadState_Jumping()
	{
		if (this._velocity.y < 0f)
		{
			this._anim.SetInteger(GL.anim_state, 2);
		}
		if (this._wait_time > 0.2f && this._mover2.collision_info.below)
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.AGGRO_IDLE);
		}
	}

	/// <summary>
	/// This is the JUMP_PREP state: the toad holds still for 0.5 s, then jumps.
	/// </summary>
	private void _P1_ToadState_Aggro()
	{
		this._velocity.x = 0f;
		if (this._wait_time < 0.5f)
		{
			return;
		}
		this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.JUMPING);
	}

	/// <summary>
	/// The timer is not reset here and every branch below transitions, so each visit lasts 0.5 s
	/// and performs one sight check.
	/// </summary>
	private void _P2_ToadState_Aggro()
	{
		this._velocity.x = 0f;
		if (this._wait_time < 0.5f)
		{
			return;
		}
		if (this.CanStillSeeTarget())
		{
			this._last_hostile_sighting_count = 0;
		}
		else
		{
			this._last_hostile_sighting_count++;
		}
		// Six visits in a row without sight drop the target. HURT then leads to SEARCHING because
		// _target is null.
		if (this._last_hostile_sighting_count > 5)
		{
			this._target = null;
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.HURT);
			return;
		}
		// In range the odds are 80 percent tongue, 10 percent long jump and 10 percent high jump.
		// Out of range the two jumps are 50/50.
		if (this.TargetInTongueAtkRange() && UnityEngine.Random.value < 0.8f)
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.TONGUE_ATK);
		}
		else if (UnityEngine.Random.value < 0.5f)
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.JUMP_PREP_LONG);
		}
		else
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.JUMP_PREP_HIGH);
		}
	}

	/// <summary>
	/// Once a second it either scans for a target or, if one is already known, starts jump prep.
	/// </summary>
	private void _P1_ToadState_Idle()
	{
		this._velocity.x = 0f;
		if (this._wait_time < 1f)
		{
			return;
		}
		this._wait_time = 0f;
		if (this._target == null)
		{
			this._ScanForTargetToAttack();
		}
		else
		{
			this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.JUMP_PREP);
		}
	}

	private void _P2_ToadState_Idle()
	{
		this._velocity.x = 0f;
		if (this._wait_time < 1f)
		{
			return;
		}
		this._wait_time = 0f;
		this._ScanForTargetToAttack();
	}

	/// <summary>
	/// Scans every 0.7 s. If the scan found something it has already switched state; otherwise the
	/// toad turns around. After the fourth empty scan it goes to HURT, which leads back to
	/// SEARCHING while the target stays null.
	/// </summary>
	private void _P2_ToadState_Searching()
	{
		this._velocity.x = 0f;
		if (this._wait_time < 0.7f)
		{
			return;
		}
		this._wait_time = 0f;
		this._ScanForTargetToAttack();
		if (this._target == null)
		{
			if (this._transform.localScale.x > 0f)
			{
				this._transform.localScale = GL.flipped_x;
			}
			else
			{
				this._transform.localScale = Vector3.one;
			}
			this._last_hostile_sighting_count++;
			if (this._last_hostile_sighting_count > 3)
			{
				this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.HURT);
			}
		}
	}

	private void _P2_ToadState_PrepareAtk()
	{
		if (this._wait_time > 0.8f)
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.JUMP_ATK);
		}
	}

	/// <summary>
	/// The sprite shakes from 0.4 s as a tell, and the jump follows at 0.8 s. The same 0.8 s prep
	/// with no shake leads to the long jump instead.
	/// </summary>
	private void _P2_ToadState_PrepareAtk2()
	{
		if (!this._is_shaking && this._wait_time > 0.4f)
		{
			this._is_shaking = true;
			PT2.juicer.J_ShakeZero(this._sprite.transform, 0.4f, 1f / 32f, LeanTweenType.linear, null);
		}
		if (this._wait_time > 0.8f)
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.JUMP_ATK);
		}
	}

	/// <summary>
	/// Polls every 0.25 s and stays flattened while the platbox check still reports the player
	/// above. It then resumes attacking or searching depending on whether a target is set.
	/// </summary>
	private void _P2_ToadState_Flattened()
	{
		if (this._wait_time < 0.25f)
		{
			return;
		}
		this._wait_time = 0f;
		if (!GL.E_GaleIsAbove(this._platbox, 4))
		{
			if (this._target != null)
			{
				this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.AGGRO_IDLE);
			}
			else
			{
				this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.SEARCHING);
			}
		}
	}

	/// <summary>
	/// Applies ground friction of 0.9 per tick, so horizontal knockback fades. Recovery to HURT
	/// comes after 4 s.
	/// </summary>
	private void _P2_ToadState_Stunned()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x *= 0.9f;
		}
		if (this._wait_time < 4f)
		{
			return;
		}
		this._wait_time = 0f;
		this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.HURT);
	}

	/// <summary>
	/// Ground friction of 0.87 per tick. The toad must have been hurt for over 1 s and be grounded
	/// before it recovers.
	/// </summary>
	private void _P1_ToadState_Hurting()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x *= 0.87f;
		}
		if (this._wait_time > 1f && this._mover2.collision_info.below)
		{
			this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.IDLE);
		}
	}

	private void _P2_ToadState_Hurting()
	{
		if (this._mover2.collision_info.below)
		{
			this._velocity.x *= 0.87f;
		}
		if (this._wait_time > 1f && this._mover2.collision_info.below)
		{
			if (this._target != null)
			{
				this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.AGGRO_IDLE);
			}
			else
			{
				this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.SEARCHING);
			}
		}
	}

	/// <summary>
	/// Only P1 toads react to water. Entering swimming needs more than 60 percent submersion and
	/// more than 0.5 s since the last leap out, and the state check keeps it from re-entering while
	/// already swimming.
	/// </summary>
	private void OnTriggerStay2D(Collider2D other)
	{
		if (this._type == GreenToadLogic.TOAD_TYPE.P1_TOAD && other.gameObject.layer == GL.num_layer_WATER)
		{
			this._percent_submersed_in_water = GL.C_GetWaterSubmersionPercent(this._platbox.bounds, other.bounds);
			if (this._percent_submersed_in_water > 0.6f && Time.time - this._last_time_out_of_water > 0.5f)
			{
				if (this.StateFn == new Action(this._P1_ToadState_Swimming))
				{
					return;
				}
				this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.SWIMMING);
				// Skips the splash in the first 0.5 s after level load, when a toad placed in
				// water would otherwise splash on spawn.
				if (Time.time - LevelBuildLogic.time_level_loaded > 0.5f)
				{
					GL.E_GenerateWaterSplashViaBounds(this._transform.position, this._platbox.bounds, false, 141, 1f, 0.4f);
				}
			}
		}
	}

	private bool _InWaterState()
	{
		return this.StateFn == new Action(this._P1_ToadState_Swimming);
	}

	/// <summary>
	/// The order matters: timer, state logic, gravity (skipped while swimming), fall-speed clamp,
	/// move, then vertical speed zeroed on floor or ceiling contact. Inside FixedUpdate,
	/// Time.deltaTime is the fixed step; at 0.02 s gravity adds -0.76 per tick.
	/// </summary>
	private void FixedUpdate()
	{
		this._wait_time += Time.deltaTime;
		this.StateFn();
		if (!this._InWaterState())
		{
			this._velocity.y += GreenToadLogic._frog_gravity * Time.deltaTime;
		}
		if (this._velocity.y < GreenToadLogic._frog_terminal_vy)
		{
			this._velocity.y = GreenToadLogic._frog_terminal_vy;
		}
		this._mover2.Move(this._velocity * Time.deltaTime);
		if (this._mover2.collision_info.above || this._mover2.collision_info.below)
		{
			this._velocity.y = 0f;
		}
		// Retries a platbox resize that could not complete when requested, until it matches the
		// goal.
		if (this._need_to_resize_platbox)
		{
			GL.C_SetHitbox(this._platbox, this._goal_platbox_size, this._goal_platbox_offset, GL.mask_GROUND_LIFTABLE_PLAYER, GL.mask_GROUND_LIFTABLE_OWP_PLAYER, GL.mask_GROUND_LIFTABLE_PLAYER, 0.2f, 0.015f, 0.01f, false);
			if (this._platbox.size == this._goal_platbox_size && this._platbox.offset == this._goal_platbox_offset)
			{
				this._need_to_resize_platbox = false;
			}
		}
	}

	/// <summary>
	/// Returns true only when the hit killed the toad and the object was recycled; otherwise it
	/// returns false.
	/// </summary>
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		if (this._type == GreenToadLogic.TOAD_TYPE.P1_TOAD)
		{
			return this._P1Toad_AttackResult(attack_result);
		}
		if (this._type == GreenToadLogic.TOAD_TYPE.P2_TOAD)
		{
			return this._P2Toad_AttackResult(attack_result);
		}
		return true;
	}

	private bool _P1Toad_AttackResult(Hurtbox.AttackResult attack_result)
	{
		// Damage is shown and subtracted. At 0 hp the defeat is written to the save file with its
		// command, followed by effects, carcass, loot and recycling.
		PT2.item_gen.DisplayNumber(this._transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL, null);
		this.hp -= attack_result.final_damage_transferred;
		if (this.hp <= 0)
		{
			PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._defeated_GIS, this._transform.position);
			PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0);
			GL.C_DisownStickies(this._transform, 3, attack_result.knock_back);
			PT2.sound_g.PlayUncommonSfx("frog_die", this._transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.01f), 0f);
			PT2.item_gen.CreateCarcass(-4, this._transform.position, 1.4f * attack_result.knock_back, false, false, null, null);
			PT2.item_gen.DropLoot(this._transform.position, "P1_TOAD", true);
			base.gameObject.Recycle();
			return true;
		}
		PT2.juicer.J_ShakeZero(this._sprite.transform, 0.5f, 0.0625f, LeanTweenType.linear, null);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, this._transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260", false);
		// Survivors take the knockback as their new velocity. A P1 toad hit without a target
		// starts targeting the player.
		this._velocity = attack_result.knock_back;
		this._GoToP1ToadState(GreenToadLogic.P1_TOAD_STATE.HURT);
		if (this._target == null)
		{
			this._target = PT2.gale_script.GetTransform();
		}
		return false;
	}

	private bool _P2Toad_AttackResult(Hurtbox.AttackResult attack_result)
	{
		// An attack whose only effect is LIGHT stuns the toad without dealing damage.
		if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT))
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.STUNNED_BY_ELECTRIC);
			return false;
		}
		PT2.item_gen.DisplayNumber(this._transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL, null);
		this.hp -= attack_result.final_damage_transferred;
		if (this.hp <= 0)
		{
			PT2.save_file.OC_WriteAndDoGisCmd(this._object_code, this._defeated_GIS, this._transform.position);
			PT2.camera_control.ActionShake(0.1f, 0.0625f, 2, 0);
			GL.C_DisownStickies(this._transform, 3, attack_result.knock_back);
			PT2.sound_g.PlayUncommonSfx("frog_die", this._transform.position, 1f, 0.7f, GL.M_RandomPitch(1f, 0.01f), 0f);
			PT2.item_gen.CreateCarcass(0, this._transform.position, 1.2f * attack_result.knock_back, false, false, null, null);
			PT2.item_gen.DropLoot(this._transform.position, "TOAD", true);
			base.gameObject.Recycle();
			return true;
		}
		PT2.juicer.J_ScaleSineWobble(this._sprite.transform, 0.175f, 0.3f, 2, LeanTweenType.linear, null, 0f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, this._transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260", false);
		this._velocity = attack_result.knock_back;
		// Surviving an ELECTRIC hit stuns the toad for 4 s instead of the 1 s HURT.
		if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.ELECTRIC))
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.STUNNED_BY_ELECTRIC);
		}
		else
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.HURT);
		}
		return false;
	}

	/// <summary>
	/// Any jump onto the toad flattens it unless it is already flattened. The bounce reaction
	/// returned is always NOTHING.
	/// </summary>
	public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
	{
		if (this.StateFn != new Action(this._P2_ToadState_Flattened))
		{
			this._GoToP2ToadState(GreenToadLogic.P2_TOAD_STATE.FLATTENED_BY_PLAYER);
		}
		return GALE_JUMP_RXN.NOTHING;
	}

	public void InformAttackResult(Hurtbox.AttackResult attack_result)
	{
	}

	private enum P1_TOAD_STATE
	{
		IDLE,
		HURT,
		JUMP_PREP,
		JUMPING,
		SWIMMING
	}

	private enum P2_TOAD_STATE
	{
		HURT,
		IDLE,
		AGGRO_IDLE,
		SEARCHING,
		JUMP_PREP_LONG,
		JUMP_PREP_HIGH,
		JUMP_ATK,
		TONGUE_ATK,
		FLATTENED_BY_PLAYER,
		STUNNED_BY_ELECTRIC,
		DIZZY_FROM_FLASH
	}

	private enum TOAD_TYPE
	{
		P1_TOAD,
		P2_TOAD
	}
}
