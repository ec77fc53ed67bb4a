/*
 * Shows the player's heart icon and HP number. FixedUpdate adds up time and wobbles the heart each
 * time _heart_beat_time passes. J_UpdateHealth sets the heart's size and beat interval from the
 * health fraction and counts the number toward the new value while blending its colour. It also
 * starts or cancels a chain of repeated low-health sounds. J_UpgradeFX chains a spin, a pulse and
 * a colour flicker across three steps.
 */
using System;
using UnityEngine;
using TMPro;

public class HeartHudLogic : MonoBehaviour
{
	Transform _transform;
	Transform _heart_graphic_transform;
	SpriteRenderer _heart_graphic;
	Transform _heart_outline_graphic_transform;
	SpriteRenderer _heart_outline_graphic;
	TextMeshPro hp_display;

	bool _use_pho1_hud;
	const float CONSTANT_SCALE_FACTOR = 1f;
	/// <summary>
	/// Seconds since the last beat.
	/// </summary>
	float _heart_time;
	/// <summary>
	/// Current heart scale, 0.2 to 1; the beat wobble centres on it.
	/// </summary>
	float _prev_heart_scale;
	/// <summary>
	/// Beat interval, set to 0.1 plus the scale: 1.1 s at full health and 0.3 s at the smallest
	/// size.
	/// </summary>
	float _heart_beat_time;
	/// <summary>
	/// Low-health sound repeats left, counted down by _HeartSoundTween.
	/// </summary>
	int _heart_sound_counter;
	Color _heart_sprite_color;

	Color _prev_hp_display_color;
	Color _new_hp_display_color;
	int _prev_hp_displayed;
	int _new_hp_to_display;

	void Awake()
	{
		_heart_sprite_color = GL.C_HexToColor("e95050");
		_transform = transform;

		foreach (Transform child in _transform)
		{
        	// Children are matched by name. The HP display's text must already hold an integer,
        	// because J_UpdateHealth parses it.
        	if (child.name == "HeartGraphic")
				{ _heart_graphic_transform = child; _heart_graphic = child.GetComponent<SpriteRenderer>(); }
			else if (child.name == "HeartOutlineGraphic")
				{ _heart_outline_graphic_transform = child; _heart_outline_graphic = child.GetComponent<SpriteRenderer>(); }
			else if (child.name == "HPDisplay")
			{
 				 hp_display = child.GetComponent<TextMeshPro>();
			}
		}


		_prev_heart_scale = 1f;
		_heart_time = 0f;
		_heart_beat_time = 1f;
	}

	void FixedUpdate()
	{
		_heart_time += Time.deltaTime;
		_HeartFn();
	}

	void _HeartFn()
	{
		// On each beat the timer resets and the heart wobbles around its current health scale.
		if (_heart_time > _heart_beat_time)
		{
			_heart_time = 0;

			PT2.juicer.J_ScaleSineWobbleAdvanced( _heart_graphic.transform,
								CONSTANT_SCALE_FACTOR*_prev_heart_scale*Vector3.one, 0.25f, 0.15f, 1, 0, true,LeanTweenType.linear,null,0f,0f);
		}
	}

	public void J_UpdateHealth(int new_hp_val, int max_hp, bool shake = false)
	{
		float factor = (((float)new_hp_val)/((float)max_hp));

		// Green at full health or above, red at 15% or below, and white otherwise; 3 of 20 is
		// 0.15, so it shows red.
		if (factor >= 1f)
			this._new_hp_display_color = GL.C_HexToColor("00c660");
		else if (factor <= 0.15f)
			this._new_hp_display_color = Color.red;
		else
			this._new_hp_display_color = Color.white;

		this._prev_hp_display_color = this.hp_display.color;
		this._prev_hp_displayed = int.Parse(this.hp_display.text);
		this._new_hp_to_display = new_hp_val;

		// A drop to under 10 or under 15% queues the low-health sounds. A rise above 10 that
		// reaches 15% cancels them.
		bool low_health_sound_queued = (new_hp_val < 10 || factor < 0.15f) && (this._new_hp_to_display < this._prev_hp_displayed);
		bool high_health_sound_cancel = (this._new_hp_to_display > this._prev_hp_displayed) &&
			(factor >= 0.15f && new_hp_val > 10);

		// Cancelling the running count makes the new count start from the number shown now.
		LeanTween.cancel(this.hp_display.gameObject);
		LeanTween.value(this.hp_display.gameObject, _HpDisplayTween, 0f, 1f, 0.25f);

		// The floor of 0.2 keeps the heart visible, so 0 HP still draws it at a fifth of its size.
		factor = Mathf.Clamp(factor,0.20f,1f);

		if (factor != _prev_heart_scale)
		{
			LeanTween.cancel(_heart_graphic.gameObject);
			PT2.juicer.J_ScaleShift(_heart_graphic_transform,
									CONSTANT_SCALE_FACTOR*factor*Vector3.one,0.15f,0f,LeanTweenType.linear);
			_prev_heart_scale = factor;
			_heart_beat_time = 0.1f + _prev_heart_scale;
			// Placing the timer 0.15 s before the next beat makes a beat follow the resize
			// quickly. For example, scale 0.5 gives a 0.6 s interval and a starting time of 0.45.
			_heart_time = _heart_beat_time - 0.15f;
		}

		if (high_health_sound_cancel && this._heart_sound_counter > 0)
		{
			LeanTween.cancel(_heart_outline_graphic.gameObject);
			_heart_sound_counter = 0;
		}
		else if (low_health_sound_queued)
		{
			LeanTween.cancel(_heart_outline_graphic.gameObject);
			// Sets five follow-up sounds; each 1.25 s tween ends by playing one and restarting
			// while any remain.
			LeanTween.value(_heart_outline_graphic.gameObject, _HeartSoundTween, 0f, 1f, 1.25f);
			_heart_sound_counter = 5;
			PT2.sound_g.PlayGlobalCommonSfx(0);
		}

		if (shake)
		{
			PT2.juicer.J_ShakeZero(this._heart_graphic_transform,0.25f,0.0625f,LeanTweenType.linear);
			PT2.juicer.J_ShakeZero(this._heart_outline_graphic_transform,0.25f,0.0625f,LeanTweenType.linear);
		}
	}

	public void J_UpgradeFX()
	{
		PT2.sound_g.PlayGlobalCommonSfx(185);
		PT2.juicer.J_ScaleShift(this._transform, 2f*Vector3.one, 1f, 0f, LeanTweenType.linear);
		PT2.juicer.J_RotateTween(this._transform, 1080f, Vector3.zero, 1f, LeanTweenType.easeOutQuad, null);
		PT2.screen_covers.HazeScreen("ffb2b2", 1f, 0.75f, 1f);

		LeanTween.delayedCall(1.5f, _UpgradeFX_step1);

		// Blocks pausing and menus for 3.75 s, which is the 1.5 s delay, 0.25 s shrink and 2 s
		// colour tween added together.
		PT2.director.DisallowPausingAndMenus(3.75f);
	}
	void _UpgradeFX_step1()
	{
		PT2.juicer.J_ScaleShift(this._transform, 1.5f*Vector3.one, 0.25f, 0f, LeanTweenType.linear, _UpgradeFX_step2);
	}

	void _UpgradeFX_step2()
	{
		PT2.juicer.J_RotateSineWobble(this._transform, 0.50f, 10f, 2, false, LeanTweenType.linear, null, 0f);
		LeanTween.value(this.gameObject, _HeartColorTween, 0f, 1f, 2.00f);
	}

	void _HeartColorTween(float time_in_tween)
	{
		// Random colours for the first 80%, then a blend to the normal colours over the last 20%;
		// 0.9 maps to 0.5.
		if (time_in_tween == 1f)
		{
			this._heart_graphic.color = _heart_sprite_color;
			this._heart_outline_graphic.color = Color.white;
		}
		else if (time_in_tween > 0.80f)
		{
			time_in_tween = ((time_in_tween-0.80f)/(0.20f));
			this._heart_graphic.color = Color.Lerp(Color.white,_heart_sprite_color,time_in_tween);
			this._heart_outline_graphic.color = Color.Lerp(Color.black,Color.white,time_in_tween);
		}
		else
		{
			this._heart_graphic.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			this._heart_outline_graphic.color = this._heart_graphic.color;
		}
	}

	void _HpDisplayTween(float time_in_tween)
	{
		// Floors the blended value, so counting from 20 to 10 shows 15 halfway.
		this.hp_display.text = Mathf.FloorToInt(Mathf.Lerp(this._prev_hp_displayed,this._new_hp_to_display,time_in_tween)).ToString();
		this.hp_display.color = Color.Lerp(this._prev_hp_display_color,this._new_hp_display_color,time_in_tween);
	}

	void _HeartSoundTween(float time_in_tween)
	{
		if (time_in_tween == 1f)
		{
			// Acts only on the tween's final frame.
			if (this._heart_sound_counter <= 0)
				return;

			// The value passed with the sound falls by 0.15 per repeat: 0.85 when the counter is 5
			// and 0.25 when it is 1.
			float shift = 1f - (6-this._heart_sound_counter)*0.15f;
			PT2.sound_g.PlayGlobalCommonSfx(0, shift);

			this._heart_sound_counter -=1;

			if (this._heart_sound_counter > 0)
				LeanTween.value(this._heart_outline_graphic.gameObject, _HeartSoundTween, 0f, 1f, 1.25f);
		}
	}
}
