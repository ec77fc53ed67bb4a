using UnityEngine;
using Random = UnityEngine.Random;
using TMPro;
using LowLevelSystems;

/// <summary>
/// HUD that counts the shown money toward the saved amount and hides itself after a timeout.
/// </summary>
public class MoneyHudLogic : MonoBehaviour
{
	// Components.
	private Transform _transform;
	private Transform _bg_transform;
	private SpriteRenderer _currency_graphic;
	private Transform _currency_graphic_transform;
	private TextMeshPro _text;

	// Animation variables.
	private float _update_timer;
	private string _number_format_string;
	private int _curr_display_amt;
	private int _dest_display_amt;
	private PickupLogic.PICKUP_CLASS _last_pickup_class;
	private static float MAX_ONSCREEN_TIME = 4f;
	private bool _is_onscreen;
	private static Vector3 _OFFSCREEN_POS = new Vector3(17f, 14f, 10f);
	private static Vector3 _ONSCREEN_POS = new Vector3(17f, 10f, 10f);
	private bool _summoned_in_dialogue;

	// Timers.
	private float _onscreen_timer;




	/// <summary>
	/// Acquire components and set to starting values.
	/// </summary>
	void Awake ()
	{	_transform = this.transform;

		// Children are found by exact name.
		foreach (Transform entry in _transform)
		{	if (entry.name == "AmountDisplay")
				_text = entry.GetComponent<TextMeshPro>();

			else if (entry.name == "CurrencyGraphic")
			{	_currency_graphic_transform = entry;
				_currency_graphic = entry.GetComponent<SpriteRenderer>();
			} else if (entry.name == "MoneyBG")
				_bg_transform = entry;
		}

		_is_onscreen = false;
		_transform.localPosition = _OFFSCREEN_POS;

	}

	//-------//
	// Calls //
	//-------//
	/// <summary>
	/// Visually update displayed money int, animate to value if specified.
	/// </summary>
	/// <param name="pickup_class">ID of the money type we're showing.</param>
	/// <param name="old_value_for_currency">Start counting up at this value for the given money type..</param>
	/// <param name="do_number_scrolling">Should we count towards our new money value.</param>
	public void UpdateGraphic (PickupLogic.PICKUP_CLASS pickup_class,
								int old_value_for_currency,
								bool do_number_scrolling = true)
	{	// Acquire changes to currency.
		// The target amount always comes from the save file. The caller's value only sets where
		// counting starts.
		_dest_display_amt = PT2.save_file.GetInt(PickupLogic.PICKUP_to_INTEGER_INDEX_map[pickup_class]);

		//------------------------------------------/
		// Sets which money should update and count /
		//------------------------------------------/
		bool is_update_raord_krebs = false;
		// When the currency is unchanged, counting continues from the current shown value, so a
		// new change mid-count does not jump back.
		if (_last_pickup_class != pickup_class)
		{	// Update the displayed number if user changes which money type to display.
			_curr_display_amt = old_value_for_currency;
			is_update_raord_krebs = true;	}

		//------------------------/
		// Define how the string  /
		// will look which         /
		// displays our currency  /
		// amount and select       /
		// money's graphic        /
		//------------------------/
		if (is_update_raord_krebs)
		{	switch (pickup_class)
			{	// P1's money.
				case PickupLogic.PICKUP_CLASS.P1_RAI:
					_currency_graphic.sprite= PT2.sprite_lib.pickup_sprites[0];
					// D3 pads to three digits, so 7 shows as "007". D4 would show "0007". Larger
					// values are not cut.
					_number_format_string = "D3";
					break;

				// P2's money.
				case PickupLogic.PICKUP_CLASS.P2_KREBIT:
					_currency_graphic.sprite = PT2.sprite_lib.pickup_sprites[4];
					_number_format_string = "D4";
					break;		}
		}

		//-------------------------------------/
		// Do we animate the number's scrolling /
		//-------------------------------------/
		if (!do_number_scrolling)
		{	_curr_display_amt = _dest_display_amt;
			// Without scrolling, the text is set at once. With scrolling, Update rewrites it step
			// by step.
			_text.text = _curr_display_amt.ToString(_number_format_string);	}

		_last_pickup_class = pickup_class;

		//---------------------------------------/
		// Do little animation if money changes. /
		//---------------------------------------/
		if (is_update_raord_krebs)
		{	_currency_graphic_transform.localScale = Vector3.one*0.85f;
			// Pop-in for a currency switch: the icon shrinks from 0.85 to 0.65 while fading in
			// over 0.1 s.
			_currency_graphic.color = Color.clear;
			LeanTween.scale(_currency_graphic_transform.gameObject,
												Vector3.one*0.65f,
												0.1f).setUseEstimatedTime(true);
			LeanTween.color(_currency_graphic.gameObject,
							Color.white,
							0.1f).setUseEstimatedTime(true);	}

		BringOnScreen();

	}



	/// <summary>
	/// Make money HUD come onto screen.
	/// </summary>
	public void BringOnScreen ()
	{	_onscreen_timer = MAX_ONSCREEN_TIME;
		// Every call restarts the 4 s timeout. The slide-in runs only when the HUD is off screen.
		if (!_is_onscreen)
		{	_is_onscreen = true;
			LeanTween.moveLocal(this.gameObject,
								_ONSCREEN_POS,
								0.3f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true);	}
	}



	//---------------------------------------------/
	// Garrick interactions                        /
	// Purposes of these are to call a certain     /
	// amount of money to the screen while in      /
	// dialogue. For example, if Garrick describes /
	// heavily discounted shop items, the screen.  /
	// should show the user how much those         /
	// drastically cheaper items will cost.        /
	//---------------------------------------------/
	/// <summary>
	/// Show money even if you shouldn't on screen.
	/// </summary>
	/// <param name="money_type">ID for money that you'd like to show.</param>
	public void GIS_ShowHud (PickupLogic.PICKUP_CLASS money_type)
	{	UpdateGraphic(money_type, _curr_display_amt, false);
		// Keeps the HUD up for the rest of the directed sequence. The timeout is ignored while
		// directing.
		_summoned_in_dialogue = true;	}

	/// <summary>
	/// Get rid of money HUD in case it accidentally showed with GIS_ShowHud.
	/// </summary>
	public void GIS_ForceHudHide ()
	{	if (!_is_onscreen)
			return;
		// When already off screen, the flag is left as it was.
		_summoned_in_dialogue = false;
		_is_onscreen = false;
		LeanTween.moveLocal(this.gameObject,
							_OFFSCREEN_POS,
							0.3f).setEase(LeanTweenType.easeInQuad).setUseEstimatedTime(true);	}



	/// <summary>
	/// Manage changes and animation in the display amount.
	/// </summary>
	void Update ()
	{	if (_curr_display_amt != _dest_display_amt)
			_UpdateMoneyAmtDisplay();
		if (_is_onscreen)
			_ManageOnScreenPresence();
	}

	/// <summary>
	/// Advance amount numerically until we've reached the amount.
	/// </summary>
	void _UpdateMoneyAmtDisplay ()
	{	_update_timer += Time.unscaledDeltaTime;

		// The counter moves one unit per step, at most one step per frame and one per 0.025 s.
		// That is at most 40 units a second, so 100 to 140 takes at least 1 s.
		if (_update_timer < 0.025f)
			return;

		_update_timer = 0f;

		// Update amount.
		_curr_display_amt += _curr_display_amt < _dest_display_amt ? 1 : -1;
		_text.text = _curr_display_amt.ToString(_number_format_string);

		// Remain on screen.
		_onscreen_timer = MAX_ONSCREEN_TIME;

		// The last step plays a different sound.
		PT2.sound_g.PlayGlobalCommonSfx(_curr_display_amt == _dest_display_amt ? 138 : 137, 1f, 1f, 2);
	}

	/// <summary>
	/// The timeout pauses while the menu is open and during dialogue that summoned the HUD. The
	/// dialogue flag is cleared once directing ends.
	/// </summary>
	void _ManageOnScreenPresence ()
	{	if (PT2.menu.is_active)
			return;
		if (PT2.director.is_directing)
		{	if (_summoned_in_dialogue)
				return;	}
		else
			_summoned_in_dialogue = false;
		

		// Counting resets the timer each step, so the HUD hides 4 s after the last change.
		_onscreen_timer -= Time.unscaledDeltaTime;
		if (_onscreen_timer <= 0f)
			GIS_ForceHudHide();
	}
}
