/*
 * Drives two screen overlays: letterbox bars at the top and bottom, and a full-screen colour haze.
 * Awake finds the top_bar, bottom_bar and haze_screen children, collapses both bars to zero height
 * and tints them translucent black. BlackBarsMove tweens a coverage ratio that _TweenBlackBars
 * turns into the bars' y scale. HazeScreen fades the haze to a colour and then back to clear.
 */
using UnityEngine;
using TMPro;

public class ScreenCoversLogic : MonoBehaviour
{
	// Components.
	private Transform _transform;
	private Transform _top_bar_transform;
	private Transform _bottom_bar_transform;
	private SpriteRenderer _top_bar_sprite;
	private SpriteRenderer _bottom_bar_sprite;
	private SpriteRenderer _haze_sprite;

	// Values.
	private float _x_coverage_scale = 44f;
	/// <summary>
	/// Bar y scale at coverage ratio 1; a ratio of 0.2 gives a scale of 2.4.
	/// </summary>
	private float _y_coverage_scale = 12f;

	//
	// Methods.
	//
	private void Awake ()
	{	_transform = transform;
		foreach (Transform entry in _transform)
		{	if (entry.name == "top_bar")
			{	_top_bar_transform = entry;
				_top_bar_sprite = entry.GetComponent<SpriteRenderer>();	}
			else if (entry.name == "bottom_bar")
			{	_bottom_bar_transform = entry;
				_bottom_bar_sprite = entry.GetComponent<SpriteRenderer>();	}
			else if (entry.name == "haze_screen")
				_haze_sprite = entry.GetComponent<SpriteRenderer>();	}

		_top_bar_transform.localScale = new Vector3(_x_coverage_scale, 0f, 1f);
		_bottom_bar_transform.localScale = new Vector3(_x_coverage_scale, 0f, 1f);
		_top_bar_sprite.color = _bottom_bar_sprite.color = GL.C_HexToColor("000000", 180);
	}


	/// <summary>
	/// Cover a user defined portion of the top and bottom of the screen with black bars.
	/// </summary>
	/// <param name="new_screen_coverage_ratio">How much of the screen is covered 0.2 to 1f.</param>
	/// <param name="time_to_move">Time to move black bars.</param>
	/// <param name="tween_type">Tweening.</param>
	public void BlackBarsMove (	float new_screen_coverage_ratio = 0.2f,
								float time_to_move = 1f,
								LeanTweenType tween_type = LeanTweenType.easeOutQuad)
	{	// Determine state where black bars are currently.
		// Both bars always share one scale, so the top bar alone gives the current ratio. A scale
		// of 2.4 reads back as 0.2, so a new move starts from where the bars are.
		float start_y_scale_off = _top_bar_transform.localScale.y/_y_coverage_scale;	
		LeanTween.value(this.gameObject,
						_TweenBlackBars,
						start_y_scale_off,
						new_screen_coverage_ratio,
						time_to_move).setUseEstimatedTime(true).setEase(tween_type);	}

		/// <summary>
		/// Receives the tweened coverage ratio and applies the same scale to both bars.
		/// </summary>
		private void _TweenBlackBars (float time_in_tween)
		{	_bottom_bar_transform.localScale = _top_bar_transform.localScale =
				new Vector3(_x_coverage_scale, time_in_tween*_y_coverage_scale, 1f);	}


   		public void HazeScreen (string haze_screen_color, float alpha, float transition_time, float hold_time = 0.25f)
   		{
   			// Cancelling first stops an earlier haze's pending fade-out from clearing this one.
   			LeanTween.cancel(_haze_sprite.gameObject);
   			LeanTween.color(_haze_sprite.gameObject, GL.C_HexToColor(haze_screen_color, (byte)(255 * alpha)), transition_time);
   			// The fade-out starts at hold_time plus twice the transition. With transition 0.75 and
   			// hold 1, the haze reaches full colour at 0.75, holds until 2.5 and is clear by 3.25.
   			LeanTween.color(_haze_sprite.gameObject, Color.clear, transition_time).setDelay(hold_time + 2*transition_time);
   		}
}
