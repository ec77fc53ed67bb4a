using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The code that governs special liftables (and pickups) and what they do
[DisallowMultipleComponent]
public class SpecialLiftableLogic : MonoBehaviour {
	private SpriteRenderer _sprite;
	private Animator _anim;
	private CircleCollider2D _cc;
	private Rigidbody2D _rb;

	private Transform _transform;
	private Transform _sprite_transform;

	private Action StateFn;

	// will only be active (and have a reference here) for P1 Gale Bomb
	private LoopingAudioLogic _my_looping_audio;

	// sometimes we want to check the box logic too
	private BoxLogic _bl;

	// which is it today?
	public enum SPECIAL_BEHAVIOR {
		NONE = 0,
		WALNUT = 1, // behaves like a bucket of water
		DANDY_ATTACHED = 2, // a dandy puff that has't detached from its stem
		DANDY_FREE = 3, // a dandy puff that was previously attached
		P1_GALE_BOMB = 4
	}

	// Generic Function Messages sent between objects
	public enum SPECIAL_LIFTABLE_MSG {
		NONE = 0, // default
		TRIGGER_EXPLOSION = 1
	}

	public SPECIAL_BEHAVIOR type;

	// this cool boolean makes all the difference
	private bool _fixed_angle_on_grab;

	// counts FixedUpdates since the behavior was set
	// (the bucket of water waits some # of FixedUpdates until checking for a splozh)
	private int _wait_frames;
	private float _wait_time;

	// general purpose values whose meaning depends on the behavior
	private int _int_01;
	private bool _bool_01;

	// Use this for initialization
	private void Awake() {
		_transform = transform;
		_sprite = GetComponentInChildren<SpriteRenderer>();
		_anim = _sprite.GetComponent<Animator>();
		_sprite_transform = _sprite.GetComponent<Transform>();

		_cc = GetComponent<CircleCollider2D>();

		_bl = GetComponent<BoxLogic>();
	}

	// A set-up phase following Instantiation that depends on what the type of special behavior is
	public void SetBehavior(SPECIAL_BEHAVIOR behavior) {
		// Counters are reset here because the object may be reused after Recycle.
		_wait_time = 0f;
		_wait_frames = 0;
		_anim.speed = 1f;

		type = behavior;
		switch (behavior) {
			// NONE returns before enabled is set, so it leaves StateFn, the tag and
			// _fixed_angle_on_grab as they were.
			case SPECIAL_BEHAVIOR.NONE:
				_anim.enabled = false;
				enabled = false; // self-disable SPECIAL_LIFTABLE script
				return; // return here (dw we turn ourselves back on later)

			case SPECIAL_BEHAVIOR.P1_GALE_BOMB:
				_anim.enabled = true;
				_anim.SetInteger(GL.anim, 0);
				_my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
				_my_looping_audio.Follow(_transform);
			_my_looping_audio.SetUp(true, 25, null, false, 1.0f, .95f, 1f, 40f, true);
				_my_looping_audio.Play();
				StateFn = _STATE_P1GaleBomb;
				break;

			case SPECIAL_BEHAVIOR.WALNUT:
				_anim.enabled = false;
				_sprite.sprite = PT2.sprite_lib.liftable_sprites[8]; // = "SPR_walnut";
				gameObject.tag = GL.tag_special_bucket;
				_fixed_angle_on_grab = true;
				_bool_01 = false; // is filled up with water?
				_int_01 = 0; // water so far... we're keepin' it real
				StateFn = _STATE_WaterBucket;
				break;

			case SPECIAL_BEHAVIOR.DANDY_FREE:
				_anim.enabled = false;
				_sprite.sprite = PT2.sprite_lib.liftable_sprites[11]; // = "SPR_dandy_fresh";
				gameObject.tag = GL.tag_dandy_puff;
				_fixed_angle_on_grab = true;

			_int_01 = 400; // air-carry time left before the puff pops
				StateFn = _STATE_Idle;
				break;

			case SPECIAL_BEHAVIOR.DANDY_ATTACHED:
				_anim.enabled = false;
				_sprite.sprite = PT2.sprite_lib.liftable_sprites[11]; // = "SPR_dandy_fresh";
				gameObject.tag = GL.tag_dandy_puff;
				_fixed_angle_on_grab = true;
				_int_01 = 500; // the attached dandy puff waits longer than its sibling...

				StateFn = _STATE_DandyPuffStem;
				break;
		}

		enabled = true;
	}

	// a function to call when the liftable is being carried
	// (a better way to check than having to expose lbl.state)
	public void OUTSIDE_Grabbed() {
		if (_fixed_angle_on_grab) {
			transform.eulerAngles = Vector3.zero;
		}

		switch (type) {
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED:
			case SPECIAL_BEHAVIOR.DANDY_FREE:
				PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.7f, 0.09f, 2, LeanTweenType.linear,
					null, 0f);
				break;
		}
	}

	// a function to call when the liftable is being thrown
	public void OUTSIDE_Thrown() {
		switch (type) {
			case SPECIAL_BEHAVIOR.P1_GALE_BOMB:
				_bl.OUTERMOD_artificial_bounces(1);
				break;
		}
	}

	// a function to call when the liftable is submerged in water
	public void OUTSIDE_WaterSubmerged() {
		switch (type) {
			case SPECIAL_BEHAVIOR.P1_GALE_BOMB:
				PT2.sound_g.PlayCommonSfx(156, _transform.position, 1.0f, .4f,
					GL.M_RandomPitch(1f, 0.1f), 0f);

				// The audio object is released and the reference cleared before Recycle, so a
				// reused object does not hold it. The same happens when the bomb explodes.
				_my_looping_audio.Release();
				_my_looping_audio = null;

				gameObject.Recycle();
			break;
		}
	}

	// A liftable pickup (mainly) takes damage when Gale picks it up and then
	// smooshes it into a wall (or (maybe) falls onto the ground going fast enough...)
	public void OUTSIDE_ReceiveDamage(Hitbox.AttackStat attack_stats) {
		switch (type) {
			case SPECIAL_BEHAVIOR.P1_GALE_BOMB:
				PT2.sound_g.PlayCommonSfx(28, _transform.position,
					1.0f, .5f, 1f, 0f);

			if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) ||
				attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.FLAME)) {

					// if too late, all bets are off (don't add time)
					if (_wait_frames < 195) {
						// 195 makes the bomb explode five steps later. A count already past 195 is
						// left alone, so a hit never delays the explosion.
						_wait_frames = 195;
					}
				}
				break;

			// special rule for a nice messy shredding of the fluid dandy puff
			case SPECIAL_BEHAVIOR.DANDY_FREE:
				DebugTexter.Inform("DANDY receives DMG!");

				// Once a puff has popped, the early return stops a second pop tween and a second
				// _Destroy.
				if (_int_01 <= 0) { // return if already blown-up
					return;
				}

				// A bomb hit sets the count to 0, and the subtraction below then makes it
				// negative, so the puff always pops.
				if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB)) {
					_int_01 = 0;
				}

			// how much <HP> the dandy has lost (or something)
			_int_01 -= 101; // one more than a sprite step so the remainder rounds DOWN

				if (_int_01 <= 0) {
					StateFn = _STATE_Idle;
					PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.9f, 1,
						LeanTweenType.linear, _Destroy, 0f);
				} else {
					_UpdateSpriteAppearance();

				// for no reason other than I think it's super cool, generate a puff
				_GenerateDustPuff();
				}
				break;

			case SPECIAL_BEHAVIOR.DANDY_ATTACHED:
				DebugTexter.Inform("DANDY receives DMG!");

				// EFFECTS WHERE THE DANDY IS HIT, AND THEN... SEPARATION
				_GenerateDustPuff();
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DANDY_PUFF, transform.position,
					5, Vector2.zero, DIRECTION.RIGHT, null);
				_DandyPuffSeparateFromStem();
				break;
		}
	}

	// for whatever reason I think generating a little puff of nice particles when a leaf/seed (dandy)
	// én route is a fun effect.
	private void _GenerateDustPuff() {
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DUST_CLOUD, _transform.position,
			0, Vector2.one, DIRECTION.RIGHT, null);
	}

	// apply a constant upclimb effect (a sort of mini-updraft) as soon as the dandy is off parent-stem
	public void OUTSIDE_AirCarry() {
		if (PT2.game_paused) {
			return;
		}

		switch (type) {
			case SPECIAL_BEHAVIOR.DANDY_FREE:
				// This counts down once per call while carried and unpaused, so 400 calls drain a
				// fresh puff.
				_int_01--; // decrement the _int_01 wait before vanishing / pop-down
				DebugTexter.Inform("int01: " + _int_01);

				if (_int_01 <= 0) {
					// Gale is told the lift broke before the puff starts its pop tween. _Destroy
					// runs when that tween finishes.
					PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE, 0f);
					StateFn = _STATE_Idle;
					PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.25f, 0.9f, 1,
						LeanTweenType.linear, _Destroy, 0f);
				} else {
					PT2.gale_script.SendGaleCommand(GALE_CMD.SLOW_DESCENT, 0f);
					_UpdateSpriteAppearance();
				}
				break;
		}
	}

	// receive a message from the OUTSIDE and physically break down the message.
	public void OUTSIDE_SendMessage(SPECIAL_LIFTABLE_MSG special_msg) {
		switch (special_msg) {
			case SPECIAL_LIFTABLE_MSG.TRIGGER_EXPLOSION:
				if (StateFn == _STATE_P1GaleBomb) {
				// The step counter is increased before the state runs, so the bomb explodes on the
				// next FixedUpdate. Any other state ignores this message.
				_wait_frames = 200;
				}
				break;
		}
	}

	#region // CARRY or UNCARRIED
	public void Carried() {
		switch (type) {
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED:
			case SPECIAL_BEHAVIOR.DANDY_FREE:
				PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.7f, 0.09f, 2, LeanTweenType.linear,
					null, 0f);
				break;
		}
	}

	public void UnCarried() {
		switch (type) {
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED:
			case SPECIAL_BEHAVIOR.DANDY_FREE:
				PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.7f, 0.09f, 2, LeanTweenType.linear,
					null, 0f);
				break;
		}
	}
	#endregion

	#region // COLLISION CHECK (only used for liftables)
	public void CollisionOccurred() {
		if (gameObject.tag == "spec_b") {
			if (!_bool_01) { // not full of water
				return;
			}

			_int_01 = 0; // water lost
			_bool_01 = false;
			_sprite.sprite = PT2.sprite_lib.liftable_sprites[8];

			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_BIG, _transform.position,
				6, Vector2.zero, DIRECTION.NONE, "24c9f6");

			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position,
				10, Vector2.zero, DIRECTION.NONE, "24c9f6");

			// water any seeds close to the spill
			Collider2D[] close_crash = Physics2D.OverlapCircleAll(transform.position, 2f,
				GL.mask_INTERACTIVE);

			foreach (Collider2D found_collider in close_crash) {
				if (found_collider.gameObject.tag == GL.tag_seed) {
					// Every object with the seed tag is assumed to have a SproutSeedLogic. Each
					// seed within radius 2 receives 100 water.
					found_collider.gameObject.GetComponent<SproutSeedLogic>().AddWaterToSeed(100);
				}
			}
		}
	}

	public void AddWaterToBucket(int water_amt) {
		if (_bool_01) { // already full of water
			return;
		}

		// eulerAngles.z lies in [0, 360), and Repeat folds 325..360 onto 0..35, so this accepts
		// tilts within 35 degrees either side of upright. For example, z = 340 folds to 15 and
		// counts as upright, while z = 90 does not.
		if (Mathf.Repeat(Mathf.Abs(transform.eulerAngles.z), 325f) < 35f) { // upright
			_int_01 += water_amt;
			// Water must total more than 50 before the bucket counts as full. For example, 30 + 30
			// = 60 fills it, while a tilted bucket loses any partial amount.
			if (_int_01 > 50) {
				_bool_01 = true;
				_sprite.sprite = PT2.sprite_lib.liftable_sprites[9];
			}
		} else { // knocked over hi ^_^
			_int_01 = 0; // ... (water lost)
		}
	}
	#endregion

	#region // INTERNAL METHODS

	private void _TweenReset () {
		_sprite_transform.localScale = Vector3.one;
	}

	private void Juice (int juice_type) {
		switch (juice_type) {
			case 0: // soft juice
				LeanTween.value(_sprite.gameObject, _SineMorph, 0f, 4f, 0.2f)
					.setOnComplete(_TweenReset);
				break;

			case 1: // hard juice
				// animates the y-scale and x-scale for a wobbling effect
				LeanTween.value(_sprite.gameObject, _SineMorph, 0f, 4f, 1f)
					.setOnComplete(_TweenReset);
				break;
		}
	}

	private void _SineMorph(float time_in_tween) {
		// Over t = 0..4 this gives two sine cycles whose size shrinks linearly to zero at t = 4.
		// For example, t = 0.5 gives 0.15 * 1 * 3.5 / 4 ≈ 0.131, so the scale is (1.131, 0.869).
		float multiplier = 0.15f * Mathf.Sin(time_in_tween * Mathf.PI) * (4-time_in_tween) / 4f;

		_sprite_transform.localScale = new Vector3(1 + multiplier, 1 - multiplier, 1f);
	}
	#endregion

	// Called when an attached dandy puff is hit: it comes loose from its stem
	// and becomes a free dandy puff
	private void _DandyPuffSeparateFromStem() {
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DANDY_PUFF, transform.position,
				5, Vector2.zero, DIRECTION.RIGHT, null);

			PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.7f, 0.12f, 2, LeanTweenType.linear,
				null, 0f);
		GetComponent<Rigidbody2D>().gravityScale = 0.5f;

			StateFn = _STATE_Idle;
			// Switching the type sends later hits and air-carry calls to the DANDY_FREE handling.
			type = SPECIAL_BEHAVIOR.DANDY_FREE;
		_int_01 = 400; // air-carry time left before the puff pops
	}

	/// <summary>
	/// RECYCLES a special liftable when its despawn condition has been met
	/// </summary>
	private void _Destroy() {
		switch (type) {
			case SPECIAL_BEHAVIOR.DANDY_ATTACHED:
			case SPECIAL_BEHAVIOR.DANDY_FREE:
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DANDY_PUFF, transform.position,
				10, Vector2.zero, DIRECTION.RIGHT, null);
				_GenerateDustPuff();
				PT2.sound_g.PlayUncommonSfx("pop_01", _sprite_transform.position, 1.0f,
					0f, GL.M_RandomPitch(1f, 0.05f), 0f);
				break;
		}

		DebugTexter.Inform("RECYCLE CALLED!");
		// Stuck objects are let go before this object is recycled.
		GL.C_DisownStickies(_transform, 0, Vector2.zero);
		gameObject.Recycle();
	}

	/// <summary>
	/// Update the sprite (by changing a sheet index) given the current conditions
	/// </summary>
	private void _UpdateSpriteAppearance() {
		int index_draw;

		switch(type) {
			case SPECIAL_BEHAVIOR.DANDY_FREE:
				// _int_01/100 is integer division, so CeilToInt gets a whole number and changes
				// nothing. For example, 299 gives 2 and index 1 (sprite 12), and 99 gives 0 and
				// index 3 (sprite 14).
				index_draw = 3-Mathf.CeilToInt(_int_01/100);
				if (_sprite.sprite != PT2.sprite_lib.liftable_sprites[11 + index_draw]) {
					_sprite.sprite = PT2.sprite_lib.liftable_sprites[11 + index_draw];

					DebugTexter.Inform("NEW SPRITE: " + (11 + index_draw));

					// kind of a cute little pop-puff as the dandy transforms into a new sprite
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DANDY_PUFF,
						transform.position, 5, Vector2.zero, DIRECTION.RIGHT, null);

					// ... and a little juice for the pot a puff
					PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.7f, 0.12f, 2, LeanTweenType.linear,
						null, 0f);
				}
				break;
		}
	}

	// FixedUpdate is called once per physics step
	private void FixedUpdate () {
		// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step, so _wait_time adds up
		// physics time.
		_wait_time += Time.deltaTime;
		_wait_frames++;

		if(StateFn != null) {
			StateFn();
		}
	}

	private void _STATE_Idle() {

	}

	private void _STATE_DandyPuffStem() {
		// it doesn't do anything... It's just hangin' out
	}

	private void _STATE_WaterBucket() {
		if (!_bool_01) { // bucket of water isn't full
			return;
		}

		// While full, the bucket checks its tilt only once every 10 physics steps.
		if (_wait_frames < 10) {
			return;
		}
		_wait_frames = 0;

		if (!(Mathf.Repeat(Mathf.Abs(transform.eulerAngles.z), 325f) < 35f)) { // knocked over
			// the water spills out
			CollisionOccurred();
		}
	}

	// a ticking bomb that speeds up, turns its smoke red and finally explodes
	private void _STATE_P1GaleBomb() {
		if (_wait_frames % 10 == 0) {
			PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
				new Vector3(_transform.position.x, _transform.position.y + 0.6f, 0f),
				-1, 0.5f*Vector2.one, DIRECTION.UP,
				_wait_frames < 140 ? "000000" : "ff0000");
		}

		if (_wait_frames == 115) {
			_anim.speed = 1.5f;
		}

		if (_wait_frames == 150) {
			_anim.SetInteger(GL.anim, 1);
			_my_looping_audio.SetUp(true, 26, null, false,
				1.0f, .95f, 1f, 40f, true);
			_my_looping_audio.Play();
		}

		// The bomb timeline in physics steps is: speed-up at 115, red smoke from 140, second
		// animation and sound at 150, explosion at 200. Because 115 and 150 are matched with ==, a
		// jump to 195 or 200 skips any step not yet reached.
		if (_wait_frames >= 200) {
			PT2.item_gen.CreateExplosion(ItemGenerator.COMPLEX_THING.P1_BOMB, _transform.position,
				false);
			_my_looping_audio.Release();
			_my_looping_audio = null;
			gameObject.Recycle();
		}
	}
}
