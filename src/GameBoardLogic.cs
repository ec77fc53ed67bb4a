/*
 * Runs the board's timer and score panels. Each panel starts offscreen at double size and eases to
 * a centre point. After 2.5 s it moves to its corner at normal size. Dismissing lifts it off the
 * top and resets it. Score text is zero-padded to the length of the initial string, and each add
 * plays a short stretch-and-tint tween and updates a combo count. Update counts the timer down
 * from a set value or up from zero. The timer blinks while it enters and during its last four
 * seconds.
 */
using System;
using UnityEngine;
using TMPro;

public class GameBoardLogic : MonoBehaviour
{
	Transform _transform;

	Transform _timer_transform;
	TextMeshPro _timer_text;

	/// <summary>
	/// Offscreen position, centred entry point and final resting point for the timer.
	/// </summary>
	static Vector3 _TIMER_OFFSCREEN_POS = new Vector3(-25f,3f,0f);
	static Vector3 _TIMER_ONSCREEN_START = new Vector3(0f,3f,0f);
	static Vector3 _TIMER_ONSCREEN_FINAL = new Vector3(-16f,7f,0f);

	bool _timer_is_active;
	float _timer_value;
	/// <summary>
	/// STOPPED leaves the value alone, COUNTING_DOWN ticks toward zero and stops there, and
	/// COUNTING_UP ticks with no limit.
	/// </summary>
	enum TIMER_STATE { STOPPED=0, COUNTING_UP=1, COUNTING_DOWN=2 }
	TIMER_STATE _curr_timer_state;
	/// <summary>
	/// Countdown to the next blink toggle, shared by every blink tween.
	/// </summary>
	float _timer_blink_wait_time;
	/// <summary>
	/// Set once the last-seconds blink starts, so it is not restarted every frame; TimerSet clears
	/// it.
	/// </summary>
	bool _timer_blink_tween_active;


	Transform _score_transform;
	TextMeshPro _score_text;
	Transform _score_bg_transform;

	bool _score_display_active;
	string _score_display_format;
	int _score_value;
	/// <summary>
	/// Counts consecutive positive ScoreAdd calls; any zero or negative add resets it to 0.
	/// </summary>
	public int score_combo;
	Color _score_tween_color;

	static Vector3 _SCORE_OFFSCREEN_POS = new Vector3(-25f,0f,0f);
	static Vector3 _SCORE_ONSCREEN_START = new Vector3(0f,-1f,0f);
	static Vector3 _SCORE_ONSCREEN_FINAL = new Vector3(-16f,4.5f,0f);

	/// <summary>
	/// Local y that dismissed panels rise to; the score panel goes 3 units higher.
	/// </summary>
	float _DISMISS_OFFSCREEN_Y = 16f;

	void Awake()
	{
		_transform = transform;

		// Later calls need children named "Timer" and "ScoreDisplay", plus "BG" under the score.
		foreach (Transform child in _transform)
		{
			if (child.name == "Timer")
			{
				_timer_transform = child;
				_timer_text = child.GetComponentInChildren<TextMeshPro>();
			}
			else if (child.name == "ScoreDisplay")
			{
				_score_transform = child;
				_score_text = child.GetComponentInChildren<TextMeshPro>();
				foreach (Transform subchild in child)
				{
					if (subchild.name == "BG")
						_score_bg_transform = subchild;
				}
			}
		}

		_score_transform.localPosition = _SCORE_OFFSCREEN_POS;
		_timer_transform.localPosition = _TIMER_OFFSCREEN_POS;
		_curr_timer_state = TIMER_STATE.STOPPED;
		_score_display_format = "0000";
	}

	public void ScoreSet(string initial_score_display)
	{
		_score_value = 0;
		score_combo = 0;
		_score_text.text = initial_score_display;
		_score_text.ForceMeshUpdate();
		// ForceMeshUpdate refreshes the text bounds, so the background matches the new text plus
		// 1.2 units of padding.
		_score_bg_transform.localScale = new Vector3(_score_text.bounds.size.x + 1.2f,1.5f,1f);
		// Builds a zero-padded format from the initial length: "0000" gives "{0:D4}", so 37 shows
		// as "0037".
		_score_display_format = "{0:D" + initial_score_display.Length + "}";
		_score_display_active = true;

		_score_transform.localPosition = _SCORE_OFFSCREEN_POS;
		_score_transform.localScale = 2f*Vector3.one;
		// The panel tweens use estimated time, so they keep running regardless of Time.timeScale.
		LeanTween.moveLocal(_score_transform.gameObject,
							_SCORE_ONSCREEN_START, 0.5f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true);
		// This move and the shrink wait 2.5 s, so after the 0.5 s entry the panel holds at the
		// centre for 2 s.
		LeanTween.moveLocal(_score_transform.gameObject,
							_SCORE_ONSCREEN_FINAL, 0.5f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true).setDelay(2.50f);
		LeanTween.scale(_score_transform.gameObject,
							Vector3.one, 0.5f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true).setDelay(2.50f);
	}

	public void ScoreAdd(int points_to_add)
	{
		_score_value += points_to_add;
		_score_text.text = String.Format(_score_display_format,_score_value);
		// Positive adds tint cyan and other adds tint red; the tween fades the colour back to
		// white.
		_score_tween_color = (points_to_add > 0) ? Color.cyan : Color.red;
		if (points_to_add < 0)
		{
			PT2.juicer.J_ShakeZero(_score_text.transform,0.25f,0.0625f,LeanTweenType.linear);
		}
		LeanTween.value(_score_text.gameObject,_ScoreJuicingTween,0f,1f,0.20f);

		if (points_to_add > 0)
			score_combo += 1;
		else
			score_combo = 0;
	}

	void _ScoreJuicingTween(float time_in_tween)
	{
		// Sine over 0..1 rises and falls once, so the y scale peaks at 1.2 halfway and returns to
		// 1.
		float tween_factor = Mathf.Sin(time_in_tween*1f*Mathf.PI);
		_score_text.transform.localScale = new Vector3(1f, 1f + 0.20f*tween_factor, 1f);
		_score_text.color = Color.Lerp(_score_tween_color,Color.white,time_in_tween);
	}

	public void ScoreDismiss()
	{
		LeanTween.moveLocal(_score_transform.gameObject,
							_SCORE_ONSCREEN_START,0.5f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true);
		LeanTween.scale(_score_transform.gameObject,
							2f*Vector3.one, 0.5f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true);
		// After 2.5 s at the centre the panel rises to y 19. The completion handler then returns
		// it offscreen at scale 1.
		LeanTween.moveLocalY(_score_transform.gameObject,
							_DISMISS_OFFSCREEN_Y+3f, 0.5f).setEase(LeanTweenType.easeInQuad).setUseEstimatedTime(true).setDelay(2.50f).setOnComplete(_ScoreDismissComplete);
	}
	void _ScoreDismissComplete()
	{
		_score_transform.localScale = Vector3.one;
		_score_transform.localPosition = _SCORE_OFFSCREEN_POS;
		_score_display_active = false;
	}

	public void TimerDismiss()
	{
		LeanTween.moveLocalY(_timer_transform.gameObject,_DISMISS_OFFSCREEN_Y,0.5f).setEase(LeanTweenType.easeInQuad).setUseEstimatedTime(true).setOnComplete(_TimerDismissComplete);
	}

	void _TimerDismissComplete()
	{
		_timer_transform.localPosition = _TIMER_OFFSCREEN_POS;
		_timer_is_active = false;
	}

	public void TimerSet(float seconds)
	{
		_timer_is_active = true;
		// Resets position and scale so a repeat call replays the entry from the start.
		_timer_transform.localPosition = _TIMER_OFFSCREEN_POS;
		_timer_transform.localScale = 2f*Vector3.one;
		LeanTween.moveLocal(_timer_transform.gameObject,
							_TIMER_ONSCREEN_START,0.5f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true);
		LeanTween.moveLocal(_timer_transform.gameObject,
							_TIMER_ONSCREEN_FINAL,0.5f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true).setDelay(2.50f);
		LeanTween.scale(	_timer_transform.gameObject,
							Vector3.one,0.5f).setEase(LeanTweenType.easeOutQuad).setUseEstimatedTime(true).setDelay(2.50f);
		_timer_value = seconds;
		_timer_blink_tween_active = false;
		_UpdateTimerDisplay();
		// Blinks for 1.5 s, starting 0.7 s into the entry.
		_StartTimerBlinkTween(1.5f, 0.70f);
	}

	public void TimerStart()
	{
		// A positive value counts down; zero or less counts up from that value.
		if (_timer_value > 0)
			_curr_timer_state = TIMER_STATE.COUNTING_DOWN;
		else
			_curr_timer_state = TIMER_STATE.COUNTING_UP;
	}
	void _UpdateTimerDisplay()
	{
		// Shows minutes, seconds and hundredths, so 75.5 s reads "01:15:50". TimeSpan.Minutes
		// drops whole hours, so 3661 s reads "01:01:00".
		TimeSpan t = TimeSpan.FromSeconds(_timer_value);
		string answer = string.Format("{0:D2}:{1:D2}:{2:D2}",
	                t.Minutes,
	                t.Seconds,
	                Mathf.FloorToInt(t.Milliseconds/10f));
		_timer_text.text = answer;
	}

	void _TimerStateFn()
	{
		switch (_curr_timer_state)
		{
			case TIMER_STATE.STOPPED:
			break;
			case TIMER_STATE.COUNTING_DOWN:
				_timer_value -= Time.deltaTime;

				if (!_timer_blink_tween_active)
				{
					// Below 4 s left, a 4 s blink starts and runs about until zero.
					if (_timer_value < 4f)
					{
						_timer_blink_tween_active = true;
						_StartTimerBlinkTween(4f, 0f);
					}
				}

				// Clamping before the display update keeps a negative time from ever showing.
				if (_timer_value <= 0)
				{
					_timer_value = 0;
					_curr_timer_state = TIMER_STATE.STOPPED;
				}

				_UpdateTimerDisplay();
			break;
			case TIMER_STATE.COUNTING_UP:
				_timer_value += Time.deltaTime;
				_UpdateTimerDisplay();
			break;
		}
	}

	void _StartTimerBlinkTween(float duration, float initial_delay = 0f)
	{
		// The tweened value is ignored; the tween only gives a per-frame callback for the duration
		// and then restores white.
		LeanTween.value(_timer_transform.gameObject, _TimerBlinkTween_Update, 0f, duration, duration).setOnComplete(_TimerBlinkTween_OnComplete).setDelay(initial_delay);
	}
	void _TimerBlinkTween_Update(float time_in_tween)
	{
		// Uses frame time to toggle between white and 35% alpha every 0.2 s.
		this._timer_blink_wait_time -= Time.deltaTime;

		if (_timer_blink_wait_time > 0)
			return;

		if (_timer_text.color == Color.white)
			_timer_text.color = new Color(1f,1f,1f,0.35f);
		else
			_timer_text.color = Color.white;
		_timer_blink_wait_time = 0.20f;
	}
	void _TimerBlinkTween_OnComplete()
	{
		_timer_text.color = Color.white;
	}

	void Update()
	{
		_TimerStateFn();
	}
}
