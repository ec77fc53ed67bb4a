using System;
using UnityEngine;

/// <summary>
/// Visual logic object for damage number. Has a few display styles that it can use to show
/// the number as. A number either stays at its spawn position or follows a target transform
/// with an offset, so objects who take hits are capable of moving around while the damage number
/// keeps up with them.
/// 
/// Each number is a sprite, there is no font printing going on. There are 2 'number' sprites
/// active per logic, and they can display the 0-99 range. Larger values are clamped to 99.
/// </summary>
public class DamageNumberLogic : MonoBehaviour
{
    //types of displays for the number.
    public enum DISPLAY_STYLE
    {
        POPUP_AND_FALL = 0,
        POPUP_AND_FALL_AND_FLASH_RED,
        POPUP_AND_FALL_GRAY,
        HOVER,
        HOVER_AND_FLASH_GREEN,
        HOVER_AND_FLASH_RED,
        STAY_IN_PLACE_FLASH_RED,
        BLINK_IN_PLACE,
        GROW_AND_FADE,
        GALE_DAMAGE,
        GALE_RECOVER
    }

    //symbols that can be shown instead of a number.
    public enum SYMBOL
    {
        CIRCLE = 0,
        CROSS,
        HEART,
        PLUS_1000,
        MINUS_500,
        EXCLAMATION,
        WARNING_TRIANGLE,
        QUESTION,
        ARROW_UP,
        ARROW_DOWN,
        ARROW_RIGHT,
        ARROW_LEFT
    }

    /// <summary>
    /// The last X seconds of a number's lifetime, used globally by all of them for the
    /// fade-out and for stopping the emphasize flash.
    /// </summary>
    private const float USUAL_DMG_NUM_FADE_LIMIT = 0.6f;

    //act on awake
    private Action MoveFn;
    /// <summary>
    /// Together with MoveFn, each display style fills in some of these. FixedUpdate skips any left
    /// null.
    /// </summary>
    private Action ColorFn;
    private Action GrowthFn;
    private Action DisappearFn;

    //common variable declarations
    private Transform _transform;
    private Transform _left_transform;
    private Transform _right_transform;
    private SpriteRenderer _left_sprite;
    private SpriteRenderer _right_sprite;
    private Vector3 _velocity;
    private float _time_left;
    private float _max_time;
    private Transform _target_to_follow;
    private Vector3 _offset_to_target;

    //flash helpers
    private bool _flash_curr_orientation;
    private Color _flash_base_color;
    private Color _flash_other_color;
    private int _flash_counter;

    //assume default sizing, ew.
    private float _goal_scale_size = 0.75f;

    void Awake()
    {
        _transform = this.transform; //cache root transform

		//find the texts base on name.
        foreach (Transform child in _transform)
        {
            // Children are found by exact name. If either is missing, its fields stay null and
            // _Enable throws in this Awake.
            if (child.name == "Left Graphic")
            {
                _left_transform = child;
                _left_sprite = child.GetComponent<SpriteRenderer>();
            }
            else if (child.name == "Right Graphic")
            {
                _right_transform = child;
                _right_sprite = child.GetComponent<SpriteRenderer>();
            }
        }

		//begin pretty disabled at first by default.
        _Enable(false);
    }

	/// <summary>
	/// Handler to enable/disable the renderers and scripts as appropriate.
	/// </summary>
    public void _Enable(bool turn_on)
    {
        _left_sprite.enabled = turn_on;
        _right_sprite.enabled = turn_on;
        // Disabling also freezes _time_left, since FixedUpdate is what counts it down.
        this.enabled = turn_on; //a disabled script no longer runs FixedUpdate.
    }

	/// <summary>
	/// Call this to display an entire symbol instead of a number. The symbol uses only the left sprite.
	/// </summary>
    public void DisplaySymbol(Vector3 spawn_position_or_offset, SYMBOL symbol, DISPLAY_STYLE display_style, Transform target_to_follow = null)
    {
        _target_to_follow = target_to_follow;
        if (target_to_follow != null)
        {
            _target_to_follow = target_to_follow;
            // With a target the position argument is an offset from it, otherwise it is a world
            // position.
            _offset_to_target = spawn_position_or_offset;
            _transform.position = _target_to_follow.position + _offset_to_target;
        }
        else
        {
            _transform.position = spawn_position_or_offset;
        }

        _Enable(true);
        switch (symbol)
        {
            case SYMBOL.CIRCLE:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[21];
                break;
            case SYMBOL.CROSS:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[22];
                break;
            case SYMBOL.HEART:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[23];
                break;
            case SYMBOL.PLUS_1000:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[24];
                break;
            case SYMBOL.MINUS_500:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[25];
                break;
            case SYMBOL.EXCLAMATION:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[26];
                break;
            case SYMBOL.WARNING_TRIANGLE:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[27];
                break;
            case SYMBOL.QUESTION:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[28];
                break;
            case SYMBOL.ARROW_UP:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[0];
                break;
            case SYMBOL.ARROW_DOWN:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[30];
                break;
            case SYMBOL.ARROW_LEFT:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[31];
                break;
            case SYMBOL.ARROW_RIGHT:
                _left_sprite.sprite = PT2.sprite_lib.hud_sprites[29];
                break;
        }
        _left_transform.localPosition = Vector3.zero;
        // Must follow _Enable(true), which just turned the right sprite on.
        _right_sprite.enabled = false;

		//assume display style as asked.
        _SetDisplayStyle(display_style);
    }


	/// <summary>
	/// This is the primary public init function. Use this to kick-off the logic. If a target is given,
    /// the spawn position is used as an offset to that target and the number follows it.
	/// </summary>
    public void DisplayNumber(Vector3 spawn_position_or_offset, int num_to_display, DISPLAY_STYLE display_style, Transform target_to_follow = null)
    {       
        _target_to_follow = target_to_follow;
        if (target_to_follow != null)
        {
            _target_to_follow = target_to_follow;
            _offset_to_target = spawn_position_or_offset;
            _transform.position = _target_to_follow.position + _offset_to_target;
        }
        else
        {
            _transform.position = spawn_position_or_offset;
        }

        _Enable(true);

        // Clamped so two digit sprites always suffice.
        if (num_to_display > 99)
        {
            num_to_display = 99; //let designers decide what to do with >= 100 maxes manually.
        }

		//if 9 or less, center the left transform only.
        if (num_to_display < 10)
        {
            _left_transform.localPosition = Vector3.zero;
            _right_sprite.enabled = false;
            // Digit sprites sit at hud_sprites 5 to 14, digit d at 5 + d, so 7 shows
            // hud_sprites[12].
            _left_sprite.sprite = PT2.sprite_lib.hud_sprites[5 + num_to_display];
        }
        else //2 digits, display with the silly offsets when moving the numbers around
        {
            // Places the two digits 0.3 either side of the center.
            _left_transform.localPosition = new Vector3(-0.3f, 0.0f, 0.0f);
            _right_transform.localPosition = new Vector3(0.3f, 0.0f, 0.0f);

            // Integer division already floors. 89 gives 8 and 9, shown as hud_sprites[13] and
            // [14].
            int left_num = Mathf.FloorToInt(num_to_display / 10);
            int right_num = num_to_display % 10;

			//1st digit is always the large rank of 10s (e.g. 89 as 1st is 8)
            _left_sprite.sprite = PT2.sprite_lib.hud_sprites[5+left_num];
            _right_sprite.sprite = PT2.sprite_lib.hud_sprites[5+right_num];
        }

		//assume display style as asked.
        _SetDisplayStyle(display_style);
    }


	/// <summary>
	/// Basically calling this here simple sets the composite Actions as appropriate. DisappearFn refers
    /// to when the number is fading out or has outlasted its usefulness.
	/// </summary>
    private void _SetDisplayStyle(DISPLAY_STYLE display_style)
    {
        // Every call clears the functions and flash state, so a style set on an earlier display
        // never leaks into this one.
        MoveFn = null;
        ColorFn = null;
        GrowthFn = null;
        DisappearFn = null;
        _flash_counter = 0;
        _flash_curr_orientation = false;

        switch (display_style)
        {
            case DISPLAY_STYLE.POPUP_AND_FALL:
                _transform.localScale = 0.15f * Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _left_sprite.color = _right_sprite.color = Color.white;
                // Launch speed is 7 to 14 upward and -2 to 2 sideways, picked fresh for each
                // number.
                _velocity.y = 7f + 7f * UnityEngine.Random.value;
                _velocity.x = -2f + 4f * UnityEngine.Random.value;
                MoveFn = _MoveFn_PopAndDrop;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            case DISPLAY_STYLE.POPUP_AND_FALL_GRAY:
                _transform.localScale = 0.15f * Vector3.one;
                _goal_scale_size = 0.65f;
                _time_left = _max_time = 1.25f;
                _left_sprite.color = _right_sprite.color = GL.C_HexToColor("959595");
                _velocity.y = 7f + 7f * UnityEngine.Random.value;
                _velocity.x = -2f + 4f * UnityEngine.Random.value;
                MoveFn = _MoveFn_PopAndDrop;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            case DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED:
                _transform.localScale = 0.15f * Vector3.one;
                _goal_scale_size = 0.85f;
                _time_left = _max_time = 1.25f;
                _left_sprite.color = _right_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.red;
                _velocity.y = 7f + 7f * UnityEngine.Random.value;
                _velocity.x = -2f + 4f * UnityEngine.Random.value;
                MoveFn = _MoveFn_PopAndDrop;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            case DISPLAY_STYLE.HOVER:
                _transform.localScale = 0.15f * Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _left_sprite.color = _right_sprite.color = Color.white;
                _velocity = new Vector3(0.0f, 10f, 0.0f);
                MoveFn = _MoveFn_RiseSlowly;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            case DISPLAY_STYLE.HOVER_AND_FLASH_GREEN:
                _transform.localScale = 0.15f * Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _left_sprite.color = _right_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.green;
                _velocity = new Vector3(0.0f, 10f, 0.0f);
                MoveFn = _MoveFn_RiseSlowly;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            case DISPLAY_STYLE.HOVER_AND_FLASH_RED:
                _transform.localScale = 0.15f * Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _left_sprite.color = _right_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.red;
                _velocity = new Vector3(0.0f, 10f, 0.0f);
                MoveFn = _MoveFn_RiseSlowly;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            case DISPLAY_STYLE.STAY_IN_PLACE_FLASH_RED:
                _transform.localScale = 0.15f * Vector3.one;
                _goal_scale_size = 0.75f;
                _time_left = _max_time = 1.25f;
                _left_sprite.color = _right_sprite.color = Color.white;
                _flash_base_color = Color.white;
                _flash_other_color = Color.red;
                // A velocity is set but no MoveFn, so the number stays where it spawned.
                _velocity = new Vector3(0.0f, 10f, 0.0f);
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            case DISPLAY_STYLE.BLINK_IN_PLACE:
                _transform.localScale = Vector3.one;
                // There is no GrowthFn, so scale stays at 1. The basic disappear ends it at 4 s
                // with no fade.
                _time_left = _max_time = 4.0f;
                _left_sprite.color = _right_sprite.color = Color.white;
                _flash_base_color = Color.white;
                // Clear as the other color makes the blink go invisible rather than change hue.
                _flash_other_color = Color.clear;
                _velocity = Vector3.zero;
                ColorFn = _ColorFn_FlashBasic;
                DisappearFn = _DisappearFn_Basic;
                break;

            case DISPLAY_STYLE.GROW_AND_FADE:
                _transform.localScale = Vector3.one;
                _goal_scale_size = 1.5f;
                _time_left = _max_time = 1.0f;
                _left_sprite.color = _right_sprite.color = Color.white;
                _velocity = Vector3.zero;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            case DISPLAY_STYLE.GALE_DAMAGE:
            case DISPLAY_STYLE.GALE_RECOVER:
                _transform.localScale = Vector3.one * 0.25f;
                _goal_scale_size = 1.0f;

                _time_left = _max_time = 1.25f;
                // The sprites start in the bright color, which is also the flash's other color.
                // The first toggle at step 8 shows no change, and the dark base color first
                // appears at step 16.
                _flash_other_color = _left_sprite.color = _right_sprite.color = (display_style == DISPLAY_STYLE.GALE_DAMAGE) ? Color.red : GL.C_HexToColor("00ff00");
                _flash_base_color = (display_style == DISPLAY_STYLE.GALE_DAMAGE) ? GL.C_HexToColor("790000") : GL.C_HexToColor("00a651"); //basically the primary hex, darkened.

                _velocity = new Vector3(0.0f, 10f, 0.0f);
                MoveFn = _MoveFn_RiseByOne;
                ColorFn = _ColorFn_FlashEmhasize;
                GrowthFn = _GrowthFn_ReachGoalScale;
                DisappearFn = _DisappearFn_FadeAway;
                break;

            default:
                // Reached only by a value outside the declared members, such as a cast int.
                throw new Exception("Unimplemented DISPLAY_STYLE : " + display_style);
        }
    }

    /// <summary>
    /// Rises by one unit over the full display time. When following a target, the rise is
    /// added on top of the target position and the initial offset.
    /// </summary>
    private void _MoveFn_RiseByOne()
    {
        if (_target_to_follow == null)
        {
            // Adding deltaTime / _max_time each step totals one unit over the full display time. Z
            // is forced to 0.
            _transform.position = new Vector3(_transform.position.x, _transform.position.y + Time.deltaTime / _max_time, 0.0f);
        }
        else
        {
            // Fraction of the display time elapsed, clamped because the last step takes _time_left
            // below 0. With _max_time 1.25, after 0.625 s the rise is 0.5 units.
            float dt_rs = (_max_time - _time_left)/_max_time;
            if (dt_rs > 1f)
            {
                dt_rs = 1f;
            }

            if (dt_rs < 0f)
            {
                dt_rs = 0f;
            }

			//follow the position of the target + the initial offset + the changing time offset percentage
            _transform.position = new Vector3(
                _target_to_follow.position.x + _offset_to_target.x, 
                _target_to_follow.position.y + _offset_to_target.y + dt_rs,
                0.0f);
        }
    }

    /// <summary>
    /// Pops the number upward with its initial velocity and lets gravity pull it back down.
    /// </summary>
    private void _MoveFn_PopAndDrop()
    {
        // Gravity of 25 units/s². At the top launch speed of 14 the number peaks after about 0.56
        // s.
        _velocity.y += -25f * Time.deltaTime;
		//note: x-velocity is maintained, and handles horizontal motion.

        if (_target_to_follow == null)
        {
            _transform.position += _velocity * Time.deltaTime;
        }
        else //follow the target from this position...
        {
            // While following, the motion builds up in the offset, so the number moves relative to
            // the target.
            _offset_to_target += (_velocity * Time.deltaTime);
            _transform.position = _target_to_follow.position + _offset_to_target;
        }
    }

    /// <summary>
    /// Rises with a vertical speed that decays every step, so the number slows to a hover.
    /// </summary>
    private void _MoveFn_RiseSlowly()
    {
        // Decays per fixed step, not per second. The total rise is about 90 × the step length,
        // e.g. 1.8 units at 0.02 s per step.
        _velocity.y *= 0.90f;

        if (_target_to_follow == null)
        {
            _transform.position += _velocity * Time.deltaTime;
        }
        else //follow the target from this position...
        {
            _offset_to_target += (_velocity * Time.deltaTime);
            _transform.position = _target_to_follow.position + _offset_to_target;
        }
    }

    /// <summary>
    /// An 'emphasize-type' flashing that goes from BASE_COLOR to OTHER_COLOR over and over at short
    /// intervals. It stops flashing in the last USUAL_DMG_NUM_FADE_LIMIT seconds and settles on BASE_COLOR.
    /// </summary>
    private void _ColorFn_FlashEmhasize()
    {
        _flash_counter += 1;
        // Counts fixed steps, so the toggle rate depends on the fixed timestep.
        if (_flash_counter % 8 == 0)
        {
            _left_sprite.color = _flash_curr_orientation ? _flash_base_color : _flash_other_color;

            if (_right_sprite.enabled)
            {
                _right_sprite.color = _left_sprite.color;
            }

            _flash_curr_orientation = !_flash_curr_orientation; //swap

            // Checked only on toggle steps, so flashing can continue up to 7 steps into the last
            // USUAL_DMG_NUM_FADE_LIMIT seconds.
            if (_time_left < USUAL_DMG_NUM_FADE_LIMIT)
            {
                // Clearing ColorFn from inside itself works because FixedUpdate reads the field
                // anew each step.
                ColorFn = null; //different fade operation around here.
                _left_sprite.color = _flash_base_color;
                if (_right_sprite.enabled)
                {
                    _right_sprite.color = _flash_base_color;
                }
            }
        }
    }

    /// <summary>
    /// A default flashing effect that assumes a 'simple' flashing that goes from BASE_COLOR to
    /// OTHER_COLOR over and over at long intervals. It flashes until it LITERALLY disappears.
    /// </summary>
    private void _ColorFn_FlashBasic()
    {
        _flash_counter += 1;
        if (_flash_counter % 15 == 0)
        {
            _left_sprite.color = _flash_curr_orientation ? _flash_base_color : _flash_other_color;

            if (_right_sprite.enabled)
            {
                _right_sprite.color = _left_sprite.color;
            }

            _flash_curr_orientation = !_flash_curr_orientation; //swap
        }
    }

    /// <summary>
    /// A default FN to make the damage number scale up step by step until it reaches the goal scale.
    /// </summary>
    private void _GrowthFn_ReachGoalScale()
    {
        // Grows 0.05 per step and never shrinks, so lowering the goal below the current scale has
        // no effect. Going from 0.15 to 0.75 takes about 12 steps.
        if (_transform.localScale.x < _goal_scale_size)
        {
            _transform.localScale = new Vector3(
                _transform.localScale.x + 0.05f,
                _transform.localScale.y + 0.05f,
                1.0f);
        }
    }

    /// <summary>
    /// A default disappearance fn that simply disables the number once its time runs out.
    /// </summary>
    private void _DisappearFn_Basic()
    {
        if (_time_left <= 0.0f)
        {
            _Enable(false);
        }
    }

    /// <summary>
    /// A default disappearance fn that fades the number out over the last USUAL_DMG_NUM_FADE_LIMIT
    /// seconds and disables it when no time is left.
    /// </summary>
    private void _DisappearFn_FadeAway()
    {
        if (_time_left < USUAL_DMG_NUM_FADE_LIMIT)
        {
            if (_time_left <= 0.0f)
            {
                _Enable(false);
                // Returns so the color isn't written again after the number is turned off.
                return;
            }

            Color old_color = _left_sprite.color;
            // Alpha is the share of fade time left, e.g. 0.3 s left gives 0.5.
            Color new_color = new Color(old_color.r, old_color.g, old_color.b, _time_left / USUAL_DMG_NUM_FADE_LIMIT);
            _left_sprite.color = new_color;
            if (_right_sprite.enabled)
            {
                _right_sprite.color = new_color;
            }
        }
    }

    /// <summary>
    /// FixedUpdate so that the action tweening is silky smooth, run any enabled function after decrementing
    /// the timer.
    /// </summary>
    void FixedUpdate()
    {
        // In FixedUpdate, Time.deltaTime gives the fixed step length. The timer drops first, so
        // every function sees the time after this step.
        _time_left -= Time.deltaTime;

        if (GrowthFn != null)
        {
            GrowthFn();
        }

        if (MoveFn != null)
        {
            MoveFn();
        }

        if (ColorFn != null)
        {
            ColorFn();
        }

        // Runs last so the fade alpha overrides the full-alpha color ColorFn may have set this
        // step.
        if (DisappearFn != null)
        {
            DisappearFn();
        }
    }

	/// <summary>
	/// To be called by the battle logic when it wants to change the size the number grows to.
	/// </summary>
    public DamageNumberLogic MOD_SetGoalScaleSize(float new_goal_size = 1f)
    {
        // _SetDisplayStyle overwrites the goal scale, so call this after DisplayNumber or
        // DisplaySymbol.
        _goal_scale_size = new_goal_size;
        return this;
    }

    /// <summary>
    /// Called from battle to extend the display time.
    /// </summary>
    public DamageNumberLogic MOD_AddDuration(float duration_to_add)
    {
        // Also only useful after a Display call, which resets both timers. Raising _max_time too
        // keeps the rise of _MoveFn_RiseByOne at one unit.
        _time_left += duration_to_add;
		_max_time += duration_to_add; //keep the max in step with the time left.
        return this;
    }
}
