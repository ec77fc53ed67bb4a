using UnityEngine;
using LowLevelSystems;

public class StaminaHudLogic : MonoBehaviour
{	// Components.
	private Transform _transform;
	private Transform _main_stamina_bar;
	private Transform _shadow_stamina_bar;
	private Transform _background;
	private SpriteRenderer _main_stamina_bar_sprite;
	private SpriteRenderer _background_sprite;
	private Color _bar_sprite_color;

	// Values.
	private float _main_bar_goal_x_scale;
	private Color _main_bar_color;
	private float _fail_timer;


	//
	// API methods.
	//
	/// <summary>
	/// Acquire components and set default values.
	/// </summary>
	void Awake ()
	{	_bar_sprite_color = GL.C_HexToColor("00ff8f", 255);
		_transform = transform;
		// Children are matched by exact name. A missing child leaves its field null.
		foreach (Transform entry in _transform)
		{	if (entry.name == "StaminaBarGreen")
			{	_main_stamina_bar = entry;
				_main_stamina_bar_sprite = entry.GetComponent<SpriteRenderer>();
				// Saved as the colour the flash returns to.
				_main_bar_color = _main_stamina_bar_sprite.color;	}
			else if (entry.name == "StaminaBarBlack")
				_shadow_stamina_bar = entry;
			else if (entry.name == "StaminaBG")
			{	_background = entry;
				_background_sprite = entry.GetComponent<SpriteRenderer>();	}	}

		_fail_timer = 0f;
	}


	/// <summary>
	/// Set the amount of background the stamina bar will show.
	/// </summary>
	/// <param name="player_max_stamina">Player's stat value as a float..</param>
	public void J_InitializeStaminaHud (float player_max_stamina = 100f)
	{	float new_scale = player_max_stamina/50f + 0.5f;
		// The background is half a unit longer than a full bar. For example, 100 max stamina gives
		// 100/50 + 0.5 = 2.5.
		_background.localScale = new Vector3(new_scale,
											 _background.localScale.y,
											 _background.localScale.z);	}




	/// <summary>
	/// Do some animations to call user's attention to the point that they do not have enough stamina.
	/// </summary>
	public void J_FlashStaminaBar ()
	{
		// Throttles the flash to at most once every 0.5 s. _fail_timer is advanced in FixedUpdate.
		if (_fail_timer < 0.5f)
			return;
		_fail_timer = 0f;
		// Stops any running tween on the bar so a new flash does not fight an older one.
		LeanTween.cancel(_main_stamina_bar_sprite.gameObject);
		PT2.juicer.J_BCFlashAdvanced(_main_stamina_bar_sprite,
									 false,
									 Color.clear,
									 _main_bar_color,
									 0.5f,
									 4,
									 LeanTweenType.linear,
									 null);
		PT2.sound_g.PlayGlobalCommonSfx(115, 1f, 1f);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS,
										PT2.gale_script.GetTransform().position + Vector3.up,
										0,
										Vector2.zero,
										DIRECTION.UP,
										"00ffff",
										false);	 
	}




	/// <summary>
	/// Update the amount of bar filled with value.
	/// </summary>
	/// <param name="amount">How filled the bar should be.</param>
	public void J_SetCurrentStamina (float amount)
	{	if (amount < 0f)
			amount = 0f;
		// One scale unit is 50 stamina, so 75 stamina gives an x scale of 1.5. Negative amounts
		// are clamped so the bar never flips.
		_main_bar_goal_x_scale = amount/50f;	}




	/// <summary>
	/// Do some fun stuff when user advances stamina value and length increases.
	/// </summary>
	public void J_UpgradeFX ()
	{	// Animate background growth.
		float new_scale = PT2.gale_interacter.stats.max_stamina/50f + 0.5f;
		PT2.juicer.J_ScaleShift(_background,
								new Vector3(new_scale,
											 _background.localScale.y,
											 _background.localScale.z),
								0.5f,
								0f,
								LeanTweenType.linear,
								null);
		PT2.juicer.J_RotateSineWobble(_transform,
									  1.5f,
									  2f,
									  3,
									  false,
									  LeanTweenType.linear,
									  null);

		// Lerp color of bar.
		LeanTween.value(this.gameObject,
						 _StaminaBarColorTween,
						 0f,
						 1f,
						 2f).setDelay(1.75f);

   		PT2.sound_g.PlayGlobalCommonSfx(187);
   		PT2.screen_covers.HazeScreen("00a651", 0.75f, 0.75f, 1f);
   		// 3.75 s equals the colour tween's 1.75 s delay plus its 2 s duration.
   		PT2.director.DisallowPausingAndMenus(1f + 1.75f + 1.0f);
	}

		private void _StaminaBarColorTween (float time_in_tween)
		{
			if (time_in_tween == 1)
			{	_main_stamina_bar_sprite.color = _bar_sprite_color;
				_background_sprite.color = Color.black;		}

			else if (time_in_tween > 0.8f)
			{	time_in_tween = (time_in_tween - 0.8f)/0.2f;
				_main_stamina_bar_sprite.color = Color.Lerp(Color.white, _bar_sprite_color, time_in_tween);
				_background_sprite.color = Color.Lerp(Color.white, Color.black, time_in_tween);		}

			else
			{	_main_stamina_bar_sprite.color = new Color(Random.value, Random.value, Random.value);
				_background_sprite.color = _main_stamina_bar_sprite.color;			}
		}




	//
	// Cyclic methods.
	//
	private void FixedUpdate ()
	{	_fail_timer += Time.deltaTime;

		// Lessen/increase the size of the main bar.
		if (_main_bar_goal_x_scale != _main_stamina_bar.localScale.x)
		{	float diff = _main_bar_goal_x_scale - _main_stamina_bar.localScale.x;
			// Moves 80% of the remaining gap each fixed step. Going from 2 toward a goal of 1
			// gives 1.2, then 1.04, and so on.
			_main_stamina_bar.localScale = new Vector3(_main_stamina_bar.localScale.x + diff*0.8f,
															_main_stamina_bar.localScale.y,
															_main_stamina_bar.localScale.z);	}

		// If the main bar is smaller than our current shadow's size then transfer shadow size to bar.
		float test_diff = _main_stamina_bar.localScale.x - _shadow_stamina_bar.localScale.x;
		// The shadow snaps up at once when the bar grows. When the bar shrinks, it closes only 1%
		// of the gap per step, leaving a trailing band.
		if (test_diff == 0f)
			return;		if (test_diff > 0f)
		{	_shadow_stamina_bar.localScale = _main_stamina_bar.localScale;
			return;		}

		// Decrease shadow bar to meet goal.
		_shadow_stamina_bar.localScale = new Vector3(_shadow_stamina_bar.localScale.x + 0.01f*test_diff,
														_shadow_stamina_bar.localScale.y,
														_shadow_stamina_bar.localScale.z);	}
}
