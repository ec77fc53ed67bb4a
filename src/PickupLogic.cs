/*
 * Two pooled 2D objects live here: currency pickups and sticky mines. A pickup gets its value,
 * sprite and collider size from SetPickup, plays a bounce sound on its early collisions, and
 * blinks ever faster until its lifetime runs out and it recycles itself. A mine runs a small state
 * machine through two delegates, one for movement and one for arming, both called every physics
 * step. The mine flies until an overlap check finds a surface, sticks to it, lights, and becomes
 * ready. Outside calls or hits then start a countdown that ends in Explode, or a recall wobble
 * that recycles it. Mine order comes from PT2.item_gen.gale_mines, whose first element is treated
 * as the next mine to go off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class PickupLogic : MonoBehaviour
{
	/// <summary>
	/// SetPickup maps each value to a PICKUP_CLASS, an amount, a sprite index and a collider size.
	/// </summary>
	public enum PICKUP_TYPE
	{
		P1_1_rai,
		P1_3_rai,
		P1_5_rai,
		P2_1_krebits,
		P2_2_krebits,
		P2_4_krebits,
		P2_8_krebits,
	}
	public enum PICKUP_CLASS
	{
		NONE,
		HEALTH_UP,
		STAMINA_UP,
		BATTERY_UP,
		P1_RAI,
		P2_KREBIT,
		P2_FEATHERS,
		P2_CREDITS,
	}
	private Transform _transform;
	private SpriteRenderer _sprite;
	private BoxCollider2D _bc;
	private Rigidbody2D _rb;
	private float _life_time;
	private int _blink_counter;
	private int _num_bounces;
	private float _time_spawned;
    /// <summary>
    /// Shared by every pickup and null until LoadPickupClassDefinitions runs. Both flag values give
    /// the same two entries: P1_RAI to 10 and P2_KREBIT to 11.
    /// </summary>
    public static Dictionary<PICKUP_CLASS, int> PICKUP_to_INTEGER_INDEX_map = null;
	public PICKUP_CLASS pickup_effect;
	public int amount;
    private void Awake()
    {
        _transform = transform;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _bc = GetComponent<BoxCollider2D>();
        _rb = GetComponent<Rigidbody2D>();
    }
    /// <summary>
    /// Reuses the existing dictionary and clears it before refilling, so keys from an earlier call
    /// do not survive.
    /// </summary>
    public static void LoadPickupClassDefinitions(bool load_pho2_data)
    {
        if(PICKUP_to_INTEGER_INDEX_map == null)
        {
            PICKUP_to_INTEGER_INDEX_map = new Dictionary<PICKUP_CLASS, int>();
        }
        if (PICKUP_to_INTEGER_INDEX_map.Count > 0)
        {
            PICKUP_to_INTEGER_INDEX_map.Clear();
        }
        if (load_pho2_data)
        {
            PICKUP_to_INTEGER_INDEX_map[PICKUP_CLASS.P1_RAI] = 10;
            PICKUP_to_INTEGER_INDEX_map[PICKUP_CLASS.P2_KREBIT] = 11;
        }
        else
        {
            PICKUP_to_INTEGER_INDEX_map[PICKUP_CLASS.P1_RAI] = 10;
            PICKUP_to_INTEGER_INDEX_map[PICKUP_CLASS.P2_KREBIT] = 11;
        }
    }
	/// <summary>
	/// Pooled objects are reused, so every per-spawn field is reset here and not in Awake.
	/// </summary>
	public void SetPickup(PICKUP_TYPE pickup_type, Vector2 velocity, int sort_order_num = 80)
	{
        // Lifetime is 14 to 16 seconds, e.g. Random.value 0.5 gives 15. The random start of the
        // blink counter (0 to 15 steps) keeps pickups spawned together from blinking in step.
        _life_time = 14f + 2f * UnityEngine.Random.value;
		_blink_counter = UnityEngine.Random.Range(0, 16);
		_num_bounces = 0;
		_time_spawned = Time.time;
		_rb.velocity = velocity;
		_sprite.enabled = true;
		_sprite.sortingOrder = sort_order_num;
		switch (pickup_type)
		{
		case PICKUP_TYPE.P1_1_rai:
			_bc.size = new Vector2(0.34f, 0.4f);
            _sprite.sprite = PT2.sprite_lib.pickup_sprites[1];
            pickup_effect = PICKUP_CLASS.P1_RAI;
			amount = 1;
			break;
		case PICKUP_TYPE.P1_3_rai:
			_bc.size = new Vector2(0.43f, 0.43f);
            _sprite.sprite = PT2.sprite_lib.pickup_sprites[2];
            pickup_effect = PICKUP_CLASS.P1_RAI;
			amount = 3;
			break;
		case PICKUP_TYPE.P1_5_rai:
			_bc.size = new Vector2(0.4f, 0.6f);
			pickup_effect = PICKUP_CLASS.P1_RAI;
            _sprite.sprite = PT2.sprite_lib.pickup_sprites[3];
            amount = 5;
			break;
		case PICKUP_TYPE.P2_1_krebits:
			_bc.size = new Vector2(0.3f, 0.3f);
			pickup_effect = PICKUP_CLASS.P2_KREBIT;
            _sprite.sprite = PT2.sprite_lib.pickup_sprites[5];
            amount = 1;
			break;
		case PICKUP_TYPE.P2_2_krebits:
			_bc.size = new Vector2(0.3f, 0.3f);
			pickup_effect = PICKUP_CLASS.P2_KREBIT;
            _sprite.sprite = PT2.sprite_lib.pickup_sprites[6];
            amount = 2;
			break;
		case PICKUP_TYPE.P2_4_krebits:
			_bc.size = new Vector2(0.3f, 0.3f);
            _sprite.sprite = PT2.sprite_lib.pickup_sprites[7];
            pickup_effect = PICKUP_CLASS.P2_KREBIT;
			amount = 4;
			break;
		case PICKUP_TYPE.P2_8_krebits:
			_bc.size = new Vector2(0.3f, 0.3f);
            _sprite.sprite = PT2.sprite_lib.pickup_sprites[8];
            pickup_effect = PICKUP_CLASS.P2_KREBIT;
			amount = 8;
			break;
		default:
			// Only reachable with a value cast to PICKUP_TYPE outside the declared members.
			throw new Exception("Unimplemented currency pickup type");
		}
	}
	private void OnCollisionEnter2D(Collision2D other)
	{
		// Sound plays on at most two collisions (bounce counts 0 and 1), and only once 0.15
		// seconds have passed since spawn.
		if (_num_bounces <= 1 && Time.time - _time_spawned >= 0.15f)
		{
			float pitch = 1f + 0.1f * (float)_num_bounces;
			_num_bounces++;
			// Every branch plays the same common sound effect with a randomized pitch.
			switch (pickup_effect)
			{
			case PICKUP_CLASS.P1_RAI:
                PT2.sound_g.PlayCommonSfx(136, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.10f));
				break;
            case PICKUP_CLASS.P2_KREBIT:
                PT2.sound_g.PlayCommonSfx(136, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.10f));
                break;
			default:
                PT2.sound_g.PlayCommonSfx(136, _transform.position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.10f));
                break;
			}
		}
	}
	/// <summary>
	/// Blinking starts once under 6.5 seconds remain, and the counter counts physics steps. From
	/// 6.5 down to 3 the sprite shows 9 steps and hides 7. From 3 down to 1 it shows 6 and hides 4.
	/// Below 1 it toggles every 2. A counter of 0 at that point drops to -1 and toggles at once.
	/// </summary>
	private void FixedUpdate()
	{
		_life_time -= Time.deltaTime;
		if (_life_time < 6.5f)
		{
			if (_life_time <= 0f)
			{
                gameObject.Recycle();
			}
			else
			{
				_blink_counter--;
				if (_blink_counter <= 0)
				{
					_sprite.enabled = !_sprite.enabled;
					if (_life_time < 1f)
					{
						_blink_counter = 2;
					}
					else if (_life_time < 3f)
					{
						_blink_counter = ((!_sprite.enabled) ? 4 : 6);
					}
					else
					{
                        _blink_counter = ((!_sprite.enabled) ? 7 : 9);
					}
				}
			}
		}
	}
}

/// <summary>
/// A thrown mine that sticks to surfaces, arms over time, and explodes or fizzles. Its state lives
/// in which method ArmFn and MoveFn point to, and it is tested by delegate equality against the
/// method groups.
/// </summary>
public class GaleMineLogic : MonoBehaviour, IOwnHurtbox
{
    private SpriteRenderer _sprite;
    private Rigidbody2D _rb;
    private Transform _transform;
    private CircleCollider2D _cc;

    private Action MoveFn;
    private Action ArmFn;

    /// <summary>
    /// Seconds and physics steps since the last reset. Each state resets them where it needs a
    /// fresh clock.
    /// </summary>
    private float _wait_time;
    private float _wait_frame;
    /// <summary>
    /// Flips on each blink so the sprite alternates between two frames.
    /// </summary>
    private bool _misc_bool;

    private int _mine_type;

    private static float _time_to_ready = 1.5f;
    private static float _time_to_detonate = 1.2f;

    void Awake()
    {
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _rb = GetComponent<Rigidbody2D>();
        _cc = GetComponent<CircleCollider2D>();
        _transform = transform;

        // Defaults so FixedUpdate has valid delegates before SetMine runs.
        MoveFn      = _MOVE_InAir;
        ArmFn       = _ARM_UnLit;
    }

    /// <summary>
    /// Only type 0 is configured; any other value just gets the velocity. When reset_armed_status
    /// is false, the lit or ready state survives a relaunch.
    /// </summary>
    public void SetMine(int mine_type, Vector2 initial_velocity, bool reset_armed_status = true)
    {
        _mine_type = mine_type;
        switch (mine_type)
        {
            case 0:
                tag = "gale_mine";

                _transform.localScale = Vector3.one;
                _rb.gravityScale = 1f;
                _rb.isKinematic = false;
                _rb.angularVelocity = 0f;

                //spin by a randomized amount, according to the direction of travel
                if (initial_velocity.x > 0)
                    _rb.angularVelocity = -500f - 300f*UnityEngine.Random.value;
                else
                    _rb.angularVelocity = 500f + 300f*UnityEngine.Random.value;

                MoveFn = _MOVE_InAir;
                _wait_time = 0f;
                _wait_frame = 0f;

                if(reset_armed_status)
                {
                    _sprite.sprite = PT2.sprite_lib.gale_tool_frames[0];
                    ArmFn = _ARM_UnLit;
                }
                break;
        }

        _rb.velocity = initial_velocity;
    }

    /// <summary>
    /// Any collider in the mask stops the mine. Only the liftable and enemy layers also parent it
    /// and make it kinematic. Other surfaces freeze it through zero velocity and gravity.
    /// </summary>
    private void _MOVE_InAir()
    {
        //Check to see if there's a surface to stick to:
        Collider2D col = Physics2D.OverlapCircle(_transform.position, 0.15f, GL.mask_GALE_MINE);
        
        if (col == null)
            return;

        int col_int = col.gameObject.layer;
        if (col_int == GL.num_layer_LIFTABLE || col_int == GL.num_layer_ENEMY)
        {
            //Make our new parent the object we attacked! (be it the lifted object or the enemy, we're going to snap/catch one!)
            if (col_int == GL.num_layer_ENEMY)
            {
                //Adjust our position so it animates as a snap to the enemy
                float path_x = col.transform.position.x - _transform.position.x;
                float path_y = col.transform.position.y - _transform.position.y;
                _transform.position = new Vector3(_transform.position.x + (path_x * 0.25f), _transform.position.y + (path_y * 0.25f), 0f);

                _transform.parent = col.gameObject.transform;
            }
            else
                _transform.parent = col.GetComponentInChildren<SpriteRenderer>().transform;
            // The parent setter keeps world scale by changing localScale, so it is reset to one to
            // follow the new parent's scale.
            _transform.localScale = Vector3.one;
            _rb.isKinematic = true;
        }

        _rb.velocity = Vector2.zero;
        _rb.gravityScale = 0f;
        _rb.angularVelocity = 0f;
        MoveFn = _MOVE_Stickied;
        DebugTexter.Inform("In Air Time: " + _wait_time);

        // Only an unlit mine lights on landing. Zeroing the clock makes _ARM_Lit time from the
        // landing, not from the launch.
        if(ArmFn == _ARM_UnLit)
        {
            _wait_time = 0f;
            _sprite.sprite = PT2.sprite_lib.gale_tool_frames[1];
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.3f, 1, LeanTweenType.linear);
            PT2.sound_g.PlayCommonSfx(9, _transform.position, 1f, 0.75f, 1f);
            ArmFn = _ARM_Lit;
        }
    }

    private void _MOVE_Stickied()
    {

    }

    /// <summary>
    /// A mine that never lands for over 5 seconds, and is first in the list, asks item_gen to
    /// detonate and recalls itself as a dud. Later mines jump to 3 seconds, so they check again 2
    /// seconds later.
    /// </summary>
    private void _ARM_UnLit()
    {
        if (_wait_time > 5f)
        {
            if (this == PT2.item_gen.gale_mines[0])
            {
                PT2.item_gen.DetonateGaleMine(true);
                RecallMine();
                ArmFn = _ARM_Dud;
            }
            else
                _wait_time = 3f; //it's ok to reset this to a higher number, because we know that this Mine is NOT first
        }
    }

    /// <summary>
    /// Ready 1.5 seconds after landing. The first mine in the list shows frame 3, and the others
    /// show frame 2.
    /// </summary>
    private void _ARM_Lit()
    {
        if(_wait_time > _time_to_ready)
        {
            PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.3f, 1, LeanTweenType.linear);
            
            if (this == PT2.item_gen.gale_mines[0])
                _sprite.sprite = PT2.sprite_lib.gale_tool_frames[3];
            else
                _sprite.sprite = PT2.sprite_lib.gale_tool_frames[2];
            PT2.sound_g.PlayCommonSfx(8, _transform.position, 1f, 0.6f, 1f);
            ArmFn = _ARM_Ready;
        }
    }

    /// <summary>
    /// Gives a ready mine that has just become first in the list the front-of-list frame.
    /// </summary>
    public void YouAreNext()
    {
        if(ArmFn == _ARM_Ready)
        {
            _sprite.sprite = PT2.sprite_lib.gale_tool_frames[3];
        }
    }

    /// <summary>
    /// A resting state that waits for StartDetonateProcess or ReceiveAttackResult.
    /// </summary>
    private void _ARM_Ready()
    {
    }

    private void _ARM_Dud()
    {
    }

    /// <summary>
    /// Begins with _wait_frame at -1, so FixedUpdate's increment makes the first call see 0. Frames
    /// alternate at steps 0, 8 … 40, and the mine recalls after 1.8 seconds.
    /// </summary>
    private void _ARM_DudDisappear()
    {
        if (_wait_frame < 41f && _wait_frame % 8f == 0f)
        {
            if (_misc_bool)
                _sprite.sprite = PT2.sprite_lib.gale_tool_frames[3];
            else
                _sprite.sprite = PT2.sprite_lib.gale_tool_frames[4];
            _misc_bool = !_misc_bool;
        }

        if(_wait_time >= _time_to_detonate*1.5f)
        {
            RecallMine();
            // Switching to _ARM_Dud stops RecallMine from starting again on each step while the
            // wobble runs.
            ArmFn = _ARM_Dud;
        }
    }

    /// <summary>
    /// Alternates frames every 4 steps, shakes once at step 28, and explodes 1.2 seconds after the
    /// countdown began.
    /// </summary>
    private void _ARM_BlowingUpSoon()
    {
        if (_wait_frame % 4f == 0f)
        {
            if (_misc_bool)
            {
                _sprite.sprite = PT2.sprite_lib.gale_tool_frames[3];
            }
            else
            {
                _sprite.sprite = PT2.sprite_lib.gale_tool_frames[2];
            }
            _misc_bool = !_misc_bool;
            if (_wait_frame == 28f)
            {
                PT2.juicer.J_ShakeZero(_sprite.transform, 0.58f, 0.03125f);
            }
        }
        if (_wait_time >= _time_to_detonate)
        {
            Explode();
        }
    }

    /// <summary>
    /// Unparenting first puts the hitbox at the mine's world position. The hitbox is on the neutral
    /// team.
    /// </summary>
    public void Explode()
    {
        PT2.camera_control.ActionShake(0.25f, 0.25f / 4f, 2);
        PT2.sound_g.PlayCommonSfx(7, _transform.position, 1f, 0.6f, GL.M_RandomPitch(1f, 0.15f));
        PT2.juicer.J_BurstLight(GL.color_orange, _transform.position, 16f, 5.0f, 4f, -2f, 35f, LeanTweenType.easeOutQuad);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, _transform.position, 0, Vector2.zero, DIRECTION.RIGHT);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, _transform.position, 1, Vector2.zero, DIRECTION.RIGHT);

        _transform.parent = null;
        PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position, new Vector2(1.5f, 1.5f), DB.AT_map["gale_mine"], _transform, Hitbox.TEAM_ORIENTATION.NEUTRAL);

        GL.C_DisownStickies(_transform);
        gameObject.Recycle();
    }

    /// <summary>
    /// Counters rise before ArmFn runs, and arming is handled before movement within the same step.
    /// </summary>
    private void FixedUpdate()
    {
        _wait_frame++;
        _wait_time += Time.fixedDeltaTime;
        ArmFn();
        MoveFn();
    }

    /// <summary>
    /// An inactive mine is cleaned up at once. A ready mine starts the explosion countdown, and a
    /// dud starts fizzling, each with its own sound. Unlit, lit or already counting mines return
    /// false.
    /// </summary>
    public bool StartDetonateProcess()
    {
        if(gameObject.activeInHierarchy == false)
        {
            GL.C_DisownStickies(_transform);
            gameObject.Recycle();
            return true;
        }

        if(ArmFn == _ARM_Ready || ArmFn == _ARM_Dud)
        {
            _wait_frame = -1;
            _wait_time = 0f;
            _sprite.sprite = PT2.sprite_lib.gale_tool_frames[3];
            _misc_bool = true;
            if(ArmFn == _ARM_Ready)
            {
                PT2.sound_g.PlayCommonSfx(10, _transform.position, 1f, 0.75f, 1f);
                ArmFn = _ARM_BlowingUpSoon;
            }
            else
            {
                PT2.sound_g.PlayCommonSfx(11, _transform.position, 1f, 0.75f, 1f);
                ArmFn = _ARM_DudDisappear;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The wobble's completion callback does the recycling.
    /// </summary>
    public void RecallMine()
    {
        PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.8f, 1, LeanTweenType.linear, _RecycleSelf);
    }

    private void _RecycleSelf()
    {
        PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.DISAPPEAR_SMOKE_S, _transform.position);
        GL.C_DisownStickies(_transform);
        gameObject.Recycle();
    }

    /// <summary>
    /// A bomb hit in any state, or an electric hit while unlit, sets the clock 0.1 seconds before
    /// detonation. It also removes the mine from the list and tells the new first mine. Any other
    /// electric hit turns it into a dud. It always returns false.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        bool electric_hit   = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.ELECTRIC);
        bool bomb_hit       = attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB);
        
        //hit by electricity while still unlit?
        bool is_armed = ArmFn == _ARM_UnLit && electric_hit;
        
        if( bomb_hit || is_armed)
        {
            ArmFn = _ARM_BlowingUpSoon;
            _wait_time = (_time_to_detonate - 0.1f);
            PT2.item_gen.RemoveMineFromArray(this);

            if (PT2.item_gen.gale_mines.Count > 0 && PT2.item_gen.gale_mines[0] != null)
                PT2.item_gen.gale_mines[0].YouAreNext();
        }
        else if(electric_hit)
        {
            PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 1.0f/32, LeanTweenType.linear, null);
            _sprite.sprite = PT2.sprite_lib.gale_tool_frames[4];
            PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.DISAPPEAR_SMOKE_S, _transform.position);
            ArmFn = _ARM_Dud;
        }
        

        return false;
    }

    /// <summary>
    /// Relaunches with half the knockback plus a random push, x from -4 to 4 and y from 4 to 8.5.
    /// Knockback (6, 0) with both random values at 0.5 gives (3, 6.25). It keeps its arm state and
    /// gets gravity 3 instead of SetMine's 1.
    /// </summary>
    public void InformDisowned(Vector2 suggested_knockback)
    {
        DebugTexter.Inform("Trap disowned!");
        Vector2 additive_velocity = new Vector2(-4f + (8f * UnityEngine.Random.value), 4f + 4.5f * UnityEngine.Random.value);
        SetMine(_mine_type, (0.5f*suggested_knockback + additive_velocity), false);
        _rb.gravityScale = 3f;
    }
}
