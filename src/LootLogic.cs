/* Description: A loot item pops out and can be collected.
 * - Shiny loot emits lingering particles.
 * - Collecting runs the loot's GIS commands.
 *
 * Notes to coder: IOwnHurtbox does NOT support collider scale
 */
using UnityEngine;
using System;
using System.Globalization;

public class LootLogic : MonoBehaviour, IOwnHurtbox
{
	// Loot types & profiles
	private enum LOOT_HURT_PROFILE { KEY, FRUIT }

	// Local components
	public Transform _transform;
	public SpriteRenderer _sprite;
	public SpriteRenderer _highlight;
	private CircleCollider2D _cc;
	private Rigidbody2D _rb;
	private Hurtbox _hurtbox;

	// Standardized
	private LOOT_HURT_PROFILE _hurt_profile;
	private string _collected_GIS_cmd;
	public int item_tool_id, quantity;
	public bool partially_grabbable;

	// Local memory
	private int _num_bounces;
	private float _alpha_timer;
	private bool _shiny;
	private int _shiny_count;



	private void Awake()
	{
		tag = GL.tag_loot;

		// Components
		_transform = transform;
		_cc = GetComponent<CircleCollider2D>();
		_rb = GetComponent<Rigidbody2D>();
		_hurtbox = GetComponentInChildren<Hurtbox>();
	}



	/// <summary>
	/// Resets everything a reused instance may carry from its last use, since taking the loot
	/// recycles it.
	/// </summary>
	public void SetAttributes(int set_item_tool_id, int quantity, string collected_gis_cmd, Vector2 initial_velocity, bool shiny,
								bool partially_grabbable, bool loot_faces_right, bool loaded_with_level,
								float angle=0f, float gravity_scale=5f)
	{
		// Reset transform and collider
		_transform.localScale = Vector3.one;
		_transform.eulerAngles = new Vector3(0f, 0f, angle);
		_cc.enabled = true;

		// Transfer of grab command
		this.item_tool_id = set_item_tool_id;
		this.quantity = quantity;

		// Set sprite graphic based on item/tool ID
		ItemGridLogic.ItemOrToolDef type = DB.ITEM_DEFS[set_item_tool_id];
		_sprite.sprite = PT2.sprite_lib.all_item_sprites[type.graphic_id];

		// Store a copy for use on interaction
		_collected_GIS_cmd = collected_gis_cmd;

		// Allow a feature enabling keys piles instead of individual ones
		this.partially_grabbable = partially_grabbable;

		// Set physics
		_rb.isKinematic = false;
		_rb.gravityScale = gravity_scale;

		// Scripted spawns, visualized on load
		if (loaded_with_level)
		{
			_rb.velocity = Vector2.zero;
			_sprite.transform.localScale = Vector3.one;
		}
		// Shot out of some default fashion
		else
		{
			// SFX
			PT2.sound_g.PlayGlobalCommonSfx(152, 1f, 1f);

			// Keep velocity & enforce facing
			_transform.localScale = loot_faces_right ? Vector3.one : GL.flipped_x;

			// Fun start
			PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null, 0f);
			_rb.velocity = initial_velocity;
		}

		// Reset state
		_num_bounces = 0;
		_shiny = false;
		// The hurtbox stays off unless a HURTBOX command turns it back on.
		_hurtbox.Activate(false, 0f, 0f);

		// 1x1 by default
		float pickup_size = 1f;

		// Isolate special features
		string[] commands = type.commands.Split(';');
		for (int i = 0; i < commands.Length; ++i)
		{
			string[] key_value = commands[i].Split('=');
			switch (key_value[0])
			{
				case "SIZE": 		pickup_size = float.Parse(key_value[1], CultureInfo.InvariantCulture);
									break;

				case "SHINY": 		_shiny = true;
									break;

				case "VY":			_rb.velocity = new Vector2(_rb.velocity.x, float.Parse(key_value[1], CultureInfo.InvariantCulture));
									break;

				case "HURTBOX":		_SetHurtboxProfile(key_value[1]);
									break;
			}
		}

		// Set normal collider real close up.
		_cc.radius = pickup_size/2f;
		
		// Extend the highlight by 0.15, capped at 1
		pickup_size += 0.15f;
		// The highlight is 0.15 larger than the pickup, capped at 1. SIZE=0.6 gives a collider
		// radius of 0.3 and a highlight of 0.75.
		if (pickup_size > 1f) pickup_size = 1f;
		_highlight.transform.localScale = new Vector3(pickup_size, pickup_size, 1f);
	}



	void OnCollisionEnter2D(Collision2D other)
	{
		// Maximum two bounces.
		if (_num_bounces > 1)
			return;
		// Only the first two bounces make a sound, with pitch 1.0 then 1.1. Bounces in the first
		// second after level load stay silent.
		if (Time.time - LevelBuildLogic.time_level_loaded < 1f)
			return;

		// Pitch rises with each bounce
		float pitch = 1f + 0.1f * _num_bounces;
		PT2.sound_g.PlayGlobalCommonSfx(151, 1f, pitch);

		_num_bounces += 1;
	}



	// Called when the loot is picked up, wholly or in part
	public void Taken(bool whole_quantity_taken=true, int amount_taken=0)
	{
		// Bundled Key pile feature
		if (!whole_quantity_taken)
		{
			// Wobble to catch the eyes from a distance
			PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null, 0f);

			// A partial take only lowers quantity, and the loot stays in the world.
			quantity -= amount_taken;
			return;
		}


		// Execute GIS commands that this find meant for (whole quantities)
		if (!String.IsNullOrEmpty(_collected_GIS_cmd))
		{
			PT2.GIS_ProcessInstructions(_collected_GIS_cmd, Vector3.zero);
		}

		// Disable collision momentarily, trigger a juicy effect
		_cc.enabled = false; _rb.isKinematic = true;
		PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.15f, 2, LeanTweenType.linear, null, 0f);

		// Destroy the object on a delay
		LeanTween.scale(gameObject, Vector3.zero, 0.125f).setDelay(0.25f).setOnComplete(_TakenComplete);
    }
    private void _TakenComplete() { gameObject.Recycle(); }



	void FixedUpdate()
	{
		_alpha_timer += Time.deltaTime;
		if (_alpha_timer > 2f)
			_alpha_timer -= 2f;

		// [0.2, 0.4]
		float phase_adjust = Mathf.Sin(_alpha_timer * (float)Math.PI);
		float size_adjust = 0.1f * phase_adjust;
		float halo_val = 0.3f + size_adjust;
		_highlight.color = new Color(1f, 1f, 1f, halo_val);

		if (_shiny)
		{
			_shiny_count += 1;
			if (_shiny_count > 20)
			{
				_shiny_count = 0;
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE,
												GL.M_GetLocationWithDevi(_transform.position, new Vector2(_cc.radius, _cc.radius)), 0, Vector2.zero,
												DIRECTION.RIGHT);
			}
		}
	}


	private void _SetHurtboxProfile(string hurtbox_string)
	{
		// Use defaults unless overridden
		string[] sub_cmd_token = hurtbox_string.Split(',');
		float hurtbox_width = 1f, hurtbox_height = 1f;
		// A name outside the enum throws here. A numeric string outside it reaches the default
		// throw below.
		_hurt_profile = (LOOT_HURT_PROFILE)Enum.Parse(typeof(LOOT_HURT_PROFILE), sub_cmd_token[0]);
		switch (_hurt_profile)
		{
			case LOOT_HURT_PROFILE.KEY:
				_hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;
				_hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.NEUTRAL;
				_hurtbox.poise = 0.5f;
				break;

			case LOOT_HURT_PROFILE.FRUIT: break;

			default:
				throw new Exception("Unimplemented LOOT hurtbox profile requested! Culprit: " + _hurt_profile);
		}

		// Width & Height
		if (sub_cmd_token.Length > 1)	hurtbox_width = float.Parse(sub_cmd_token[1], CultureInfo.InvariantCulture);
		if (sub_cmd_token.Length > 2)	hurtbox_height = float.Parse(sub_cmd_token[2], CultureInfo.InvariantCulture);

		// Update
		_hurtbox.SetColliderSize(new Vector2(hurtbox_width, hurtbox_height), Vector2.zero);
		_hurtbox.Activate(true, 0f, 0f);
	}
	public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
	{
		// Every profile gets knocked back
		_rb.velocity = attack_result.knock_back;
		// Resetting the bounce count lets the bounce sounds play again after a hit.
		_num_bounces = 0;

		switch(_hurt_profile)
		{
			case LOOT_HURT_PROFILE.KEY:
				PT2.sound_g.PlayUncommonSfx("p1_key_hit", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);
				break;

			
			case LOOT_HURT_PROFILE.FRUIT:
				break;
		}

		return false;
	}
}
