/*
 * Shows one enemy's health bar in the HUD, parented to the GUI camera. It rises into a numbered
 * slot while fading in, and shows health by scaling its front sprite horizontally. Awake finds the
 * two child renderers, and SetUp must run after it to pick the sprites, start the entrance and set
 * the starting width. UpdateHealth shrinks the bar at once but leaves growth to FixedUpdate. Exit
 * fades and lowers the bar, then recycles the object.
 */
using UnityEngine;

public class EnemyHealthHudLogic : MonoBehaviour
{

	//Components
	Transform _transform;
	Transform _bar_graphic_transform;
	SpriteRenderer _bar_graphic;
	Transform _holder_graphic_transform;
	SpriteRenderer _holder_graphic;

	// Values
	float _last_health_percentage;
	/// <summary>
	/// Local y of this bar's slot; the entrance and exit tweens move between here and 5 units
	/// below.
	/// </summary>
	float _resting_y_pos;
	Color _health_bar_color;
	/// <summary>
	/// True while FixedUpdate is easing the bar's width up toward _last_health_percentage.
	/// </summary>
	bool _chase_mode;
	bool _use_pho1_hud;
	/// <summary>
	/// Horizontal offset of the front sprite; UpdateHealth also shakes the sprite around it so it
	/// settles back where SetUp placed it.
	/// </summary>
	float _bar_x_offset;

	void Awake()
	{
		_transform = transform;

		// Children are matched by exact name, and SetUp needs both to be present.
		foreach (Transform child in _transform)
		{
			if (child.name == "FrontGraphic")
			{
				_bar_graphic_transform = child;
				_bar_graphic = child.GetComponent<SpriteRenderer>();
			}
			else if (child.name == "BackGraphic")
			{
				_holder_graphic_transform = child;
				_holder_graphic = child.GetComponent<SpriteRenderer>();
			}
		}
	}

	public void SetUp(int slot_position = 0, string health_bar_color = "ff0000",
						float start_health_percentage = 1f,bool extra_juicy_entrance = false,bool use_pho1_hud = false)
	{
		_use_pho1_hud = use_pho1_hud;
		// The two sprite sets swap which renderer draws on top and use different bar offsets.
		if (use_pho1_hud)
		{
			_holder_graphic.sprite = PT2.sprite_lib.hud_sprites[17];
			_bar_graphic.sprite = PT2.sprite_lib.hud_sprites[18];
			_holder_graphic.sortingOrder = 1;
			_bar_graphic.sortingOrder = 0;
			_bar_x_offset = -5.125f;
		}
		else
		{
			_holder_graphic.sprite = PT2.sprite_lib.hud_sprites[15];
			_bar_graphic.sprite = PT2.sprite_lib.hud_sprites[16];
			_holder_graphic.sortingOrder = 0;
			_bar_graphic.sortingOrder = 1;
			_bar_x_offset = -6.094f;
		}

		_bar_graphic_transform.localPosition = new Vector3(_bar_x_offset,0,0);
		_holder_graphic_transform.localPosition = Vector3.zero;


		_transform.parent = PT2.gui_camera.transform;
		// Each slot stacks 1.1 units higher: slot 0 rests at y -11 and slot 2 at -8.8.
		_resting_y_pos = -11f + ((float)slot_position)*1.1f;

		_transform.localPosition = new Vector3(0, _resting_y_pos-5f, 10f);

		_health_bar_color = GL.C_HexToColor(health_bar_color);
		_last_health_percentage = start_health_percentage;

        // Higher slots enter more slowly: slot 0 takes 0.5 s and slot 3 takes 0.8 s.
        float time_til_complete = 0.5f + (0.1f)*(float)slot_position;
		LeanTween.value(this.gameObject, _EnterSceneTween, 0f, 1f, time_til_complete).setEase(LeanTweenType.easeOutQuad);

		if (extra_juicy_entrance)
		{
			_bar_graphic_transform.localScale = new Vector3(0,1,1);
			// _BloodGaugeStayDown holds the bar at zero width for the entrance time plus 0.5 s.
			// _BloodGaugeFillUp then grows it to the stored health over 1 s.
			LeanTween.value(this.gameObject, _BloodGaugeFillUp, 0f, 1, 1).setDelay(time_til_complete+0.5f);
			LeanTween.value(this.gameObject, _BloodGaugeStayDown, 0f, 1, time_til_complete+0.5f);
		}
		else
			_bar_graphic_transform.localScale = new Vector3(_last_health_percentage,1,1);
	}

	public void Exit()
	{
		LeanTween.value(this.gameObject, _ExitSceneTween, 0f, 1f, 0.5f).setEase(LeanTweenType.easeInQuad).setOnComplete(CleanUp);
	}

	void _BloodGaugeStayDown(float time_in_tween)
	{
		_bar_graphic_transform.localScale = new Vector3(0,1,1);
	}
	void _BloodGaugeFillUp(float time_in_tween)
	{
		// The refill sound plays only on the frame the tween reports exactly 0.
		if (time_in_tween == 0f)
		{
			PT2.sound_g.PlayGlobalUncommonSfx("health_bar_refill");
		}
		_bar_graphic_transform.localScale = new Vector3(_last_health_percentage*time_in_tween,1,1);
	}

	void _EnterSceneTween(float time_in_tween)
	{
		_transform.localPosition = new Vector3(0,Mathf.Lerp(_resting_y_pos-5f,_resting_y_pos,time_in_tween),10f);
		_bar_graphic.color = Color.Lerp(Color.clear,_health_bar_color,time_in_tween);
		_holder_graphic.color = Color.Lerp(Color.clear,Color.white,time_in_tween);

		if (time_in_tween == 1f && !_use_pho1_hud)
		{
			PT2.sound_g.PlayGlobalUncommonSfx("health_bar_entrance");
		}
	}
	void _ExitSceneTween(float time_in_tween)
	{
		_transform.localPosition = new Vector3(0,Mathf.Lerp(_resting_y_pos,_resting_y_pos-5f,time_in_tween),10f);
		_bar_graphic.color = Color.Lerp(_health_bar_color,Color.clear,time_in_tween);
		_holder_graphic.color = Color.Lerp(Color.white,Color.clear,time_in_tween);
	}

	/// <summary>
	/// Detaches from the GUI camera and cancels every remaining tween on this object before
	/// Recycle, so the instance can be set up again.
	/// </summary>
	void CleanUp()
	{
		_transform.parent = null;
		LeanTween.cancel(this.gameObject);
		gameObject.Recycle();
	}

	public void UpdateHealth(int hp, int max_hp,bool flash = true)
	{
		// Shake and flash run only when asked and when LeanTween.maxSearch is below 150.
		if (flash && LeanTween.maxSearch < 150)
		{
			PT2.juicer.J_ShakeZero(this._holder_graphic_transform,0.25f,0.0625f,LeanTweenType.linear);
			PT2.juicer.J_ShakeAdvanced(this._bar_graphic_transform,new Vector3(_bar_x_offset,0f,0f),0.25f,0.0625f,0,false,LeanTweenType.linear,null,0f,true);

			if (_use_pho1_hud)
			{
				PT2.juicer.J_BCFlashAdvanced(this._bar_graphic, false, Color.clear, Color.white, 0.3f, 2, LeanTweenType.linear);
			}
			else
			{
				PT2.juicer.J_BCFlashAdvanced(this._bar_graphic, false, Color.yellow, Color.red, 0.3f, 2, LeanTweenType.linear);
			}
            DebugTexter.Inform("Flashed Colors!", GL.pink_color);
		}

		float current_hp_percentage = (float)hp/(float)max_hp;
		// A rise above the current width, such as 30/40 = 0.75 against 0.5, starts chasing. A drop
		// sets the width at once below. Negative health clamps to 0.
		_chase_mode = (current_hp_percentage > _bar_graphic_transform.localScale.x);
		_last_health_percentage = current_hp_percentage;
		if (_last_health_percentage < 0)
			_last_health_percentage = 0;

		if (!_chase_mode)
			_bar_graphic_transform.localScale = new Vector3(_last_health_percentage,1,1);
	}

	void FixedUpdate()
	{
		if (_chase_mode)
		{
			// Each step closes 10% of the gap, so growing from 0.5 toward 1.0 first adds 0.05.
			// Once a step would be under 0.001, the bar snaps to the target and the chase stops.
			float scale_delta = (_last_health_percentage - _bar_graphic_transform.localScale.x) * 0.10f;
			if (scale_delta < 0.001f)
			{
				_bar_graphic_transform.localScale = new Vector3(_last_health_percentage,1,1);
				_chase_mode = false;
			}
			else
				_bar_graphic_transform.localScale = new Vector3(_bar_graphic_transform.localScale.x + scale_delta,1,1);
		}
	}
}
