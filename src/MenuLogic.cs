/*
 * Runs the in-game menu. Awake finds the FG, BG and ItemGrid children. Start builds the
 * left-to-right list of pages reachable by scrolling and picks the foreground sprite, so it must
 * run before TurnOn. Summon makes a page current, moves or fades the foreground to that page's
 * position and hands the page to the item grid. Update sends each frame's input either to page
 * changes or to the item grid, but ignores input while _animation_time counts down after a summon.
 * Dismiss fades everything out and resets the current page to NONE.
 */
using UnityEngine;
using LowLevelSystems;
using UnityEngine.UI;
using TMPro;

public class MenuLogic : MonoBehaviour
{
	public enum MENU_TYPE {NONE, P12_ITEM_COUNTS, P12_WHEEL_IDS, P12_WHEEL_DIS, P1_TOOLS_ITEMS, P1_STATUS, P1_BADGES, P2_TOOLS_ITEMS, P2_STATUS, P2_BADGES, P2_DATA_LOG, P2_SHOP, P2_SELLING, P2_HACKING}
	public enum SUMMON_STYLE {FROM_NOTHING, FROM_SIDE}
	public bool is_active;

	// Components.
	private Transform 	_transform;
	private Transform 	_item_grid_transform;
	private Transform 	_item_grid2_transform;
	/// <summary>
	/// Filled in Awake from the ItemGrid child; every cursor, swap, confirm and cancel input is
	/// forwarded to it.
	/// </summary>
	public ItemGridLogic item_grid;
	private SpriteRenderer	_FG_sprite;
	private SpriteRenderer	_BG_sprite;
	private ControlAdapter _control;

	// Menu navigation management.
	private MENU_TYPE 	_curr_menu_type;
	/// <summary>
	/// Scrolling right raises the index into this array and scrolling left lowers it; the index is
	/// clamped at both ends.
	/// </summary>
	private MENU_TYPE[] 	_menu_array;
	/// <summary>
	/// Set to -1 by Summon for the shop and selling pages, which tells _HandleMenuChange that those
	/// pages have no neighbours to scroll to.
	/// </summary>
	private int 		_menu_array_index;

	// Tween values.
	public static float ANIM_STANDARD_TIME = 0.1f;
	/// <summary>
	/// Accumulates unscaled time between stick-driven cursor moves, which limits them to at most
	/// one every 0.1 seconds.
	/// </summary>
	private float _capture_user_input_time;
	/// <summary>
	/// Remaining time during which Update swallows all input; it only grows through
	/// FreezeForAnimations.
	/// </summary>
	private float _animation_time;
	/// <summary>
	/// Local position the foreground slides or snaps to; each page sets it in Summon, so a
	/// different part of the sprite shows.
	/// </summary>
	private Vector3 	_FG_end_pos;
	private Vector3 	_FG_start_pos;


	//-----//
	// API //
	//-----//
	/// <summary>
	/// All the procedures necessary to make the Menu operational.
	/// </summary>
	private void Awake ()
	{	// All the Transforms.
		_transform = transform;
		foreach (Transform entry in _transform)
		{
			// Only direct children are searched, matched by exact name.
			if (entry.name == "FG")
			{	_FG_sprite = entry.GetComponent<SpriteRenderer>();	}
			else if (entry.name == "BG")
			{	_BG_sprite = entry.GetComponent<SpriteRenderer>();	}
			else if (entry.name == "ItemGrid")
			{	_item_grid_transform = entry;
				item_grid = entry.GetComponent<ItemGridLogic>();	}
		}
		// The foreground starts fully transparent and stays invisible until Summon fades it to
		// white.
		_FG_sprite.color = Color.clear;
	}

	private void Start ()
	{	_control = PT2.director.control;

		// Menu level management.
		if (PT2.IS_PHO_2)
		{	_menu_array = new MENU_TYPE[]{	MENU_TYPE.P2_BADGES, // Scrolling left.
										    MENU_TYPE.P2_BADGES,
											MENU_TYPE.P2_TOOLS_ITEMS,
											MENU_TYPE.P2_STATUS	};
			// The game flag picks both the page list and the foreground graphic; P1 uses graphic 0
			// and P2 uses graphic 1.
			_FG_sprite.sprite = PT2.sprite_lib.menu_graphics[1];	}
		else
		{	_menu_array = new MENU_TYPE[]{	MENU_TYPE.P1_BADGES, // Scrolling left.
											MENU_TYPE.P1_TOOLS_ITEMS,
											MENU_TYPE.P1_STATUS};
			_FG_sprite.sprite = PT2.sprite_lib.menu_graphics[0];	}
	}
	
	/// <summary>
	/// Controls menu input.
	/// </summary>
	private void Update ()
	{	
		// An inactive menu reads no input at all.
		if (!is_active)
			return;

		//------------------------------------/
		// Don't allow presses during tweening /
		//------------------------------------/
		if (_animation_time > 0f)
		{	_animation_time -= Time.unscaledDeltaTime;
			// Counts down in unscaled time, so the freeze still ends while game time is stopped.
			return;		}

		if (PT2.director.control.MENU_START)
			return;

		//-------------------------------/
		// Input: Special Equip Request. /
		//-------------------------------/
		if (_curr_menu_type == MENU_TYPE.P1_TOOLS_ITEMS
			|| _curr_menu_type == MENU_TYPE.P2_TOOLS_ITEMS)
		{	item_grid.CheckForEquipRequest();	}


		//-------/
		// Input /
		//-------/
		if (PT2.director.control.MENU_SCROLL_R)
		{	_HandleMenuChange(DIRECTION.RIGHT);
			// Each handled button returns, so at most one action happens per frame. Priority runs
			// scroll right, scroll left, swap, confirm, cancel.
			return;		}

		if (PT2.director.control.MENU_SCROLL_L)
		{	_HandleMenuChange(DIRECTION.LEFT);
			return;		}

		if (PT2.director.control.MENU_SWAP)
		{	item_grid.HandleSwap();
			return;		}

		if (PT2.director.control.MENU_CONFIRM)
		{	item_grid.HandleConfirm();
			return;		}

		if (PT2.director.control.MENU_CANCEL)
		{	item_grid.HandleCancel();
			return;		}

		// Move around in the menu.
		if (_control.DPAD_DOWN
			|| _control.DPAD_UP
			|| _control.DPAD_LEFT
			|| _control.DPAD_RIGHT)
		{	if (_control.DPAD_DOWN)
				item_grid.MoveCursor(DIRECTION.DOWN);
			else if (_control.DPAD_UP)
				item_grid.MoveCursor(DIRECTION.UP);
			else if (_control.DPAD_LEFT)
				item_grid.MoveCursor(DIRECTION.LEFT);
			else
				item_grid.MoveCursor(DIRECTION.RIGHT);	}

		// The timer runs even while the stick rests, so the first push past the 0.5 dead zone acts
		// at once. Holding the stick then repeats a move every 0.1 seconds.
		_capture_user_input_time += Time.unscaledDeltaTime;
		if (!PT2.director.control.IsControlStickDeadZone(0.5f, true, true)
			&& _capture_user_input_time > 0.1f)
		{	_capture_user_input_time = 0f;

			// The stronger axis wins; for example, (0.7, -0.3) moves right. On a tie the vertical
			// axis is used.
			if (Mathf.Abs(_control.MENU_LEFT_RIGHT_AXIS) > Mathf.Abs(_control.MENU_UP_DOWN_AXIS))
				item_grid.MoveCursor(_control.MENU_LEFT_RIGHT_AXIS > 0f ? DIRECTION.RIGHT : DIRECTION.LEFT);

			else
				item_grid.MoveCursor(_control.MENU_UP_DOWN_AXIS > 0f ? DIRECTION.UP : DIRECTION.DOWN);	}
	}



	//---------//
	// Methods //
	//---------//
	/// <summary>
	/// Display the actual menu.
	/// </summary>
	public void TurnOn ()
	{	_menu_array_index = PT2.IS_PHO_2 ? 2 : 1;
		// Index 2 on P2 and index 1 on P1 both point at the tools-and-items page, which opens with
		// a fade rather than a slide.
		Summon(_menu_array[_menu_array_index], SUMMON_STYLE.FROM_NOTHING);
		PT2.hud_money.BringOnScreen();	}



	/// <summary>
	/// Bring up a feature of a menu.
	/// </summary>
	/// <param name="menu_type">Which feature of the menu to pull up.</param>
	/// <param name="summon_style">How it comes on screen - up or from side.</param>
	public void Summon (MENU_TYPE menu_type, SUMMON_STYLE summon_style)
	{	is_active = true;
		_curr_menu_type = menu_type;
		_FG_start_pos = _FG_sprite.transform.localPosition;

		// Pages set a foreground x offset: P1 uses 0, -40 and 40, and P2 uses -20, -60 and 60.
		// Shop and selling leave _FG_end_pos as it was and only cut off scrolling.
		switch (_curr_menu_type)
		{	case MENU_TYPE.P1_TOOLS_ITEMS:
				if (summon_style == SUMMON_STYLE.FROM_NOTHING)
					PT2.save_file.CompressItemIndexes();
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);
				_FG_end_pos = new Vector3(0f, 0f, 10f);
				break;

			case MENU_TYPE.P1_STATUS:
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);
				_FG_end_pos = new Vector3(-40f, 0f, 10f);
				break;

			case MENU_TYPE.P1_BADGES:
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);
				_FG_end_pos = new Vector3(40f, 0f, 10f);
				break;

			case MENU_TYPE.P2_TOOLS_ITEMS:
				if (summon_style == SUMMON_STYLE.FROM_NOTHING)
					PT2.save_file.CompressItemIndexes();
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);
				_FG_end_pos = new Vector3(-20f, 0f, 10f);
				break;

			case MENU_TYPE.P2_STATUS:
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);
				_FG_end_pos = new Vector3(-60f, 0f, 10f);
				break;

			case MENU_TYPE.P2_BADGES:
				PT2.sound_g.PlayGlobalCommonSfx(120, 1f, 1f, 2);
				_FG_end_pos = new Vector3(60f, 0f, 10f);
				break;

			case MENU_TYPE.P2_SHOP:
				_menu_array_index = -1;
				break;

			case MENU_TYPE.P2_SELLING:
				_menu_array_index = -1;
				break;	}



		// 0.2 seconds, the length of the side slide; input stays locked until it ends.
		FreezeForAnimations(ANIM_STANDARD_TIME*2f);

		// Opening fresh snaps the foreground into place, then fades the foreground and background
		// in over 0.1 seconds.
		if (summon_style == SUMMON_STYLE.FROM_NOTHING)
		{	item_grid.SetAttributes(_curr_menu_type, null, false);
			_FG_sprite.transform.localPosition = _FG_end_pos;
			PT2.juicer.J_TimeFree_ColorLerp(_FG_sprite,
											false,
											Color.clear,
											Color.white,
											ANIM_STANDARD_TIME,
											0f,
											LeanTweenType.linear);
			PT2.juicer.J_TimeFree_ColorLerp(_BG_sprite,
											false,
											Color.clear,
											Color.black,
											ANIM_STANDARD_TIME,
											0f,
											LeanTweenType.linear);

			item_grid.Summon(_curr_menu_type, summon_style);}
		else
		{	LeanTween.delayedCall(ANIM_STANDARD_TIME, _SetItemGridAttributes).setUseEstimatedTime(true);
			LeanTween.moveLocal(_FG_sprite.gameObject,
								_FG_end_pos,
								ANIM_STANDARD_TIME*2f).setUseEstimatedTime(true).setEase(LeanTweenType.easeInOutQuad);
			item_grid.Summon(_curr_menu_type, summon_style);	}
	}

		private void _SetItemGridAttributes ()
		{
			// Reads _curr_menu_type when the delayed call fires, not when it was scheduled.
			item_grid.SetAttributes(_curr_menu_type, null, false);
		}


	/// <summary>
	/// Dismiss features of the menu.
	/// </summary>
	public void Dismiss ()
	{	is_active = false;

		// Only the P1 tools page plays a closing sound.
		switch (_curr_menu_type)
		{	case MENU_TYPE.P1_TOOLS_ITEMS:
				PT2.sound_g.PlayGlobalCommonSfx(121, 1f, 1f, 2);
				break;	}

		// Both fades wait 0.1 seconds, then take 0.1 seconds to reach clear.
		PT2.juicer.J_TimeFree_ColorLerp(_FG_sprite,
										false,
										_FG_sprite.color,
										Color.clear,
										ANIM_STANDARD_TIME,
										ANIM_STANDARD_TIME,
										LeanTweenType.linear);
		PT2.juicer.J_TimeFree_ColorLerp(_BG_sprite,
										false,
										_FG_sprite.color,
										Color.clear,
										ANIM_STANDARD_TIME,
										ANIM_STANDARD_TIME,
										LeanTweenType.linear);
		item_grid.Dismiss();

		// With the page set to NONE, Update no longer checks for equip requests.
		_curr_menu_type = MENU_TYPE.NONE;
	}




	/// <summary>
	/// Example on P1 at index 1: right goes to 2 (status). Right again clamps to 2, plays sound 123
	/// and changes nothing.
	/// </summary>
	public void _HandleMenuChange (DIRECTION dir)
	{
		// Menu has no other surrounding menus.
		if (_menu_array_index == -1)
			return;

		// Dismiss sub commands.
		if (PT2.sub_commands.IsActive())
			PT2.sub_commands.Dismiss();

		// Update the menu array index.
		int init_index = _menu_array_index;
		_menu_array_index += dir == DIRECTION.RIGHT ? 1 : -1;
		_menu_array_index = Mathf.Clamp(_menu_array_index, 0, _menu_array.Length-1);

		// Need to do something only if cursor moves.
		if (init_index == _menu_array_index)
		{	PT2.sound_g.PlayGlobalCommonSfx(123, 1f, 1f, 2);
			return;		}

		// Summon the switched to menu.
		_curr_menu_type = _menu_array[_menu_array_index];
		Summon(_curr_menu_type, SUMMON_STYLE.FROM_SIDE);
	}


	/// <summary>
	/// Keeps the longer of the remaining and requested times, so it never shortens a freeze. With
	/// 0.05 left and 0.2 requested, 0.2 remains.
	/// </summary>
	public void FreezeForAnimations (float duration)
	{	_animation_time = duration > _animation_time ? duration : _animation_time;	}
}
