/*
 * Runs one on-screen speech bubble through an enter, reveal, wait and exit cycle. A caller picks a
 * profile with SetAppearance, places the bubble with SetOwnerAndPosition, loads the text with
 * SetAttributes, then calls Fire. SetAttributes removes inline `<*name=arg>` commands from the
 * text and queues them by the character position where they apply. Each Update runs the per-stage
 * delegate that the profile chose: it reveals characters typewriter style, plays voice blips,
 * applies queued commands as the reveal reaches them, and wobbles the bubble and aims the tail at
 * the speaker. LeanTween callbacks move the stage from ENTERING to DISPLAYING and from EXITING
 * back to NONE, and FixedUpdate keeps the bubble on screen or above its owner.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class DialoguerLogic : MonoBehaviour {

	/// <summary>
	/// Stages run in declared order after Fire: ENTERING until the enter tween completes,
	/// DISPLAYING while characters reveal, AWAITING_GO once all are visible, EXITING during the
	/// exit tween, then NONE.
	/// </summary>
	public enum STAGE {
		NONE,
		ENTERING,
		DISPLAYING,
		AWAITING_GO,
		EXITING
	}

	/// <summary>
	/// Matches a flow-control tag such as `&lt;*stop=1&gt;`; the lazy group stops at the first
	/// `&gt;`.
	/// </summary>
	private const string FLOW_CONTROL_PATTERN = @"<\*(.*?)>";

	/// <summary>
	/// Matches any angle-bracket tag with no `*` inside, which leaves flow-control tags out.
	/// </summary>
	private const string HTML_TAGS_PATTERN = @"<[^\*]*?>";

	public TMPro.TextMeshProUGUI text_mesh_pro;
	public RectTransform text_transform;
	public RectTransform text_bubble;
	public RectTransform text_tail;

	private Image _text_bubble_img;
	private Image _text_tail_img;
	private int _dialoguer_index;

	public Transform owner_transform;
	private float _char_reveal_interval;
	private float _char_reveal_time;
	private float _from_width;
	private float _goal_width;
	private float _from_height;
	private float _goal_height;
	private float _text_box_marigin_x = 80f;
	private float _text_box_marigin_y = 60f;
	private bool _is_visible;
	private int _curr_visible_chars;
	private bool _text_bubble_is_used;
	private bool _text_tail_is_used;
	private Queue<string> _flow_control_queue = new Queue<string>();
	/// <summary>
	/// Character position of the next queued command; 9999 means none is pending, so the check in
	/// _RevealCharacters stays false for any text shorter than that.
	/// </summary>
	private int _control_flow_wake_event = 9999;
	/// <summary>
	/// Voice chosen by the caller through SetAttributes; _Vocalize prefers it over the speaker's
	/// own voice stored in the _tmx fields.
	/// </summary>
	private string _csv_voice_class;
	private float _csv_voice_pitch;
	private string _tmx_voice_class;
	private float _tmx_voice_pitch;

	private Vector3 _from_pos_lerp;
	private Vector3 _goal_pos_lerp;
	private bool _rotate_box_clockwise = true;
	private float _rotate_box_offset;
	private int _helper_int;
	private float _helper_float;
	private float _screen_right_x_limit;
	private float _screen_left_x_limit;
	private float _screen_top_y_limit;
	private float _screen_bottom_y_limit;
	private Vector2 _curr_box_size_delta;
	private Vector3 _ideal_bubble_position;

	private static Regex _regex_remove_html_tags;
	private static Regex _regex_remove_control_tags;

	public bool performing_bg_talk;
	private float _wait_time;
	private Color _text_color;
	private Color _bubble_color;
	private STAGE current_stage;
	private string _appearance;
	/// <summary>
	/// Per-stage delegates set by SetAppearance and called from Update; null means that stage does
	/// nothing each frame.
	/// </summary>
	private Action EnterFn;
	private Action DisplayingFn;
	private Action AwaitingGoFn;
	private Action ExitingFn;
	private float _delay_start_timer;
	private float _auto_close_timer;
	private bool _continuation;
	private bool _delayed_start;
	private bool _auto_close;
	private float _manual_txt_box_width;
	private string[] test_lines = {
		"What are we to do about this Jesus?\nAnd the Men were afraid.\nNow, at the time there was a famine in Bethusaled.",
		"I SAID... <size=+36>SHUT UP!!</size>",
		"I SAID...\n <size=72>SHUT UP!!</size>",
		"I SAID...\n<size=+36>SHUT UP!!</size>",
		"Don't give me that look!",
		"Hi!",
		"You want to get into game development and you are giving her a hard time about social work? Ok chief.",
		"Fret not Anon. I am here.",
		"I know you're trying to be sensitive, but you're not showing this woman any respect if you're not as honest with her as you are with anyone else. - Frasier",
		". . .",
		"I SAID...\n <size=+36>SHUT UP!!</size>",
		"...",
	};



	// =============================================================================================
	// PUBLIC

	public bool is_finished
	{
		// Reports false while an auto-close countdown is pending, so a caller waits for the bubble
		// to close itself.
		get {
			bool finished = _curr_visible_chars >= text_mesh_pro.textInfo.characterCount;
			bool will_close = !_auto_close;
			return finished && will_close;
		}
	}

	void Start()
	{
		// Both regexes are static and built by the first instance that starts; later instances
		// reuse them.
		if (_regex_remove_html_tags == null) {					// Only need one REGEX across all instances
			_regex_remove_html_tags = new Regex(HTML_TAGS_PATTERN);
		}

		if (_regex_remove_control_tags == null) {					// Only need one REGEX across all instances
			_regex_remove_control_tags = new Regex(FLOW_CONTROL_PATTERN);
		}

		text_mesh_pro.text = test_lines[0];
		_char_reveal_interval = 0.033334f;

		_text_bubble_img = text_bubble.GetComponent<Image>();
		_text_tail_img = text_tail.GetComponent<Image>();

		_text_bubble_img.color = Color.clear;
		_text_tail_img.fillAmount = 0f;

		// Requires the object name to be nine characters followed by an integer, e.g.
		// "Dialoguer03" gives 3; any other format makes int.Parse throw.
		_dialoguer_index = int.Parse(gameObject.name.Substring(9));		// "Dialoguer##" -> ##

		// Starts hidden; _delay_start_timer is still 0 here, so the hide is not refused.
		_MakeVisible(false);
	}

	void Update()
	{
		// Everything below, including the delayed-start and auto-close countdowns, runs only while
		// visible; Fire makes the bubble visible before it checks the delay, so the countdown can
		// run.
		if (!_is_visible) {
			return;
		}

		if (_delayed_start)
		{
			_delay_start_timer -= Time.deltaTime;
			if (_delay_start_timer <= 0f) {
				_delayed_start = false;
				// Fire runs again with the timer now at or below zero, so this time it passes the
				// delay check and starts the enter animation.
				Fire();
			}
		}

		// The auto-close countdown begins only after every character is revealed, so the reading
		// time is counted from the end of the text.
		if (_auto_close && _curr_visible_chars >= text_mesh_pro.textInfo.characterCount) {
			_auto_close_timer -= Time.deltaTime;
			if (_auto_close_timer <= 0f) {
				_auto_close = false;
				Exit();
				current_stage = STAGE.EXITING;
				PT2.director.InformDirectorOfAutoClose(this);
			}
		}

		// Added enumerated states mostly to centralize the turning on or off of dialoguer boxes
		// This way, not any directorscript can turn off this dialoguer at will: it is self aware
		switch (current_stage) {
		case STAGE.ENTERING:
			if (EnterFn != null) {
				EnterFn();
			}
			break;

		case STAGE.DISPLAYING:
			if (DisplayingFn != null) {
				DisplayingFn();
			}
			break;

		case STAGE.AWAITING_GO:
			if (AwaitingGoFn != null) {
				AwaitingGoFn();
			}
			break;

		case STAGE.EXITING:
			if (ExitingFn != null) {
				ExitingFn();
			}
			break;

		default:
			break;
		}
	}

	public void SetAppearance(string profile)
	{
		// Resets rotation, offsets, colour and tail fill from any earlier use, so one instance can
		// be reused with a different profile.
		_appearance = profile;

		current_stage = STAGE.NONE;
		_wait_time = 0f;
		text_mesh_pro.outlineWidth = 0f;
		text_bubble.eulerAngles = Vector3.zero;
		text_transform.localPosition = Vector3.zero;
		text_transform.eulerAngles = Vector3.zero;
		_text_bubble_img.color = Color.clear;
		// Chained assignment runs right to left: both images are enabled and both usage flags are
		// set true before the profile turns parts off.
		_text_bubble_is_used = _text_bubble_img.enabled = _text_tail_is_used = _text_tail_img.enabled = true;
		_text_tail_img.fillAmount = 0f;

		switch (profile) {					
		case "normal":
			EnterFn = null;
			DisplayingFn = _DisplayingNormalFn;
			AwaitingGoFn = _AwaitingGoNormalFn;
			ExitingFn = null;
			break;

		case "robotic":
			EnterFn = null;
			DisplayingFn = _DisplayingRoboticFn;
			AwaitingGoFn = _AwaitingGoStaticFn;
			ExitingFn = null;
			break;

		case "static":
			EnterFn = null;
			DisplayingFn = _DisplayingStaticFn;
			AwaitingGoFn = _AwaitingGoStaticFn;
			ExitingFn = null;
			break;

		case "sign":
			// Hides the bubble image and marks the tail unused, but _text_bubble_is_used stays
			// true.
			_text_tail_is_used = _text_bubble_img.enabled = false;
			EnterFn = null;
			DisplayingFn = _DisplayingNakedFn;
			AwaitingGoFn = _AwaitingGoNakedFn;
			ExitingFn = null;
			break;

		case "scared":
			EnterFn = null;
			DisplayingFn = _DisplayingScaredFn;
			AwaitingGoFn = _AwaitingGoScaredFn;
			ExitingFn = null;
			break;

		case "haughty":
			EnterFn = null;
			DisplayingFn = _DisplayingHaughtyFn;
			AwaitingGoFn = _AwaitingGoHaughtyFn;
			ExitingFn = null;
			break;

		case "map":
			text_bubble.localScale = Vector3.one;
			_text_tail_is_used = _text_bubble_img.enabled = false;
			_text_bubble_is_used = _text_tail_img.enabled = false;
			EnterFn = null;
			DisplayingFn = _DisplayingNakedFn;
			AwaitingGoFn = _AwaitingGoNakedFn;
			ExitingFn = null;
			break;

		case "naked":
			text_transform.eulerAngles = Vector3.zero;
			text_bubble.localScale = Vector3.one;
			_text_tail_is_used = _text_bubble_img.enabled = false;
			_text_bubble_is_used = _text_tail_img.enabled = false;
			EnterFn = null;
			DisplayingFn = _DisplayingNakedFn;
			AwaitingGoFn = _AwaitingGoNakedFn;
			ExitingFn = null;
			break;

		case "hyper":
			EnterFn = null;
			DisplayingFn = _DisplayingNormalFn;
			AwaitingGoFn = _AwaitingGoStaticFn;
			ExitingFn = null;
			break;

		default:
			// Any profile name not listed here stops the call with an exception.
			throw new Exception("Script Actions requested a non-existant 'profile' for DIALOGUER: " + profile);
		}
	}

	/// <summary>
	/// Coordinates are fractions of the screen size, and the default -1 means none given; e.g.
	/// x_pos 0.5 on a 1920-pixel-wide screen gives x = 960.
	/// </summary>
	public void SetOwnerAndPosition(Transform speech_owner, float x_pos = -1, float y_pos = -1)
	{
		owner_transform = speech_owner;
		bool has_owner = owner_transform != null;
		bool has_coords = x_pos >= 0f && y_pos >= 0f;
		// A coordinate counts only when both are zero or more; with coordinates and an owner the
		// tail stays on and still points at the owner.
		if (has_owner && has_coords) {
			// Place at requested screen position
			text_bubble.position = new Vector3(Screen.width * x_pos, Screen.height * y_pos, 0f);
			// Owner will be ignored
		}
		else if (has_coords) {
			// Place at requested screen position
			text_bubble.position = new Vector3(Screen.width * x_pos, Screen.height * y_pos, 0f);
			// Nobody to point tail at, turn off
			_text_tail_is_used = _text_tail_img.enabled = false;
		}
		else if (has_owner) {
			// Track owner's position
			Vector3 owner_pos = PT2.unity_cam.WorldToScreenPoint(owner_transform.position);
			// Starts 400 pixels above the owner's screen point, the same offset
			// _KeepBubbleAboveNpc uses during background talk.
			text_bubble.position = owner_pos + new Vector3(0f, 400f, 0f);
		}
		else {
			// Place at bottom center
			text_bubble.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.85f, 0f);
			// With no owner the tail is turned off; _PointTailTowardsSpeaker depends on this,
			// because it reads owner_transform whenever the tail is in use.
			_text_tail_is_used = _text_tail_img.enabled = false;
		}
	}


	// ^ Set Up ^      v Begin Show v


	// Copy & Store attributes passed by PropAction
	// Process control commands
	// Strip text: FLOW CONTROL
	public void SetAttributes(string text, bool continuation, Color text_color, Color bubble_color, float delay_time,
			float auto_close_time, string csv_voice_class, float csv_voice_pitch, float manual_txt_box_width = 0)
	{
		// Stripping also rebuilds the command queue and resets the reveal rate, so earlier text
		// leaves no commands behind.
		text = _StripOutSpecialTags(text);
		text_mesh_pro.text = text;

		_continuation = continuation;
		_delay_start_timer = delay_time;
		_auto_close_timer = auto_close_time;
		_csv_voice_class = csv_voice_class;
		_csv_voice_pitch = csv_voice_pitch;
		_manual_txt_box_width = manual_txt_box_width;

		_text_color = text_color;
		text_mesh_pro.color = text_color;
		_bubble_color = bubble_color;
		// Only the tail gets the colour now; the bubble image takes _bubble_color through the
		// alpha fade in _EnterBubbleNormalTween.
		_text_tail_img.color = _bubble_color;
	}

	private string _StripOutSpecialTags(string text)
	{
		_control_flow_wake_event = 9999;
		_char_reveal_interval = 0.033334f;
		_flow_control_queue.Clear();

		// Command positions must count only characters TextMeshPro will show, so HTML-style tags
		// are removed from this copy before the search.
		string after_html = _regex_remove_html_tags.Replace(text, string.Empty);

		int control_matches = 0;
		// Each match is shifted left by the total length of earlier command tags. E.g. in
		// "A<*rate=10>B<*stop=1>C" the second tag sits at 12; subtracting the first tag's 10
		// characters gives 2, which is the 'C' in the shown text "ABC".
		for (Match m = Regex.Match(after_html, DialoguerLogic.FLOW_CONTROL_PATTERN); m.Success; m = m.NextMatch()) {
			string value = m.Value;
			int index = m.Index - control_matches;
			control_matches += value.Length;

			// Substring drops the leading "<*" and trailing ">", so the queue entry becomes
			// "position=name=argument", e.g. "2=stop=1".
			value = index + "=" + value.Substring(2, value.Length - 3);
			_flow_control_queue.Enqueue(value);
		}

		if (_flow_control_queue.Count > 0) {
			string[] nums = _flow_control_queue.Peek().Split('=');
			_control_flow_wake_event = int.Parse(nums[0]);
		}

		// Only command tags are removed from the returned text; HTML-style tags stay so
		// TextMeshPro can render them.
		string after_control = _regex_remove_control_tags.Replace(text, string.Empty);

		return after_control;
	}


	// ^ Begin Show ^      v Timeline Hit v


	// Always: Start animation of text appearing
	// Maybe: Start animation of bubble appearing
	// Always: Start animation of text-tail appearing
	public void Fire()
	{
		// Start lean anim
		LeanTween.cancel(gameObject);
		// The bubble becomes visible even on a delayed start, so Update runs and can count the
		// delay down.
		_MakeVisible(true);

		_curr_visible_chars = 0;
		text_mesh_pro.maxVisibleCharacters = _curr_visible_chars;

		if (_auto_close_timer > 0f) {
			_auto_close = true;
		}

		// A delayed Fire stops here and Update calls it again later; the visible count and
		// auto-close flag set above are set again on that call.
		if (_delay_start_timer > 0f) {
			_delayed_start = true;
			return;	// STOP - Do nothing more until timer has hit
		}
			
		// Measures the text and sets goal sizes before any tween reads them; its ForceMeshUpdate
		// also makes textInfo.characterCount current for the cases below.
		_SetTextBoxSizeAndAlignmentAnim();
		current_stage = STAGE.ENTERING;
		_char_reveal_time = 0f;
		switch (_appearance) {
		case "normal":
		case "static":
		case "scared":
		case "haughty":
		case "robotic":
		case "hyper":
			if (_continuation) {
				// A continuation resizes the existing bubble from its current size to the new
				// goal, with no scale or alpha reset and no tail replay.
				LeanTween.value(gameObject, _EnterBubbleNormalContTween, 0f, 1f, 0.25f)
					.setEase(LeanTweenType.easeOutCirc)
					.setOnComplete(_EnterCompleteTween);
			}
			else {
				// Bubble Expand Anim Starts
				text_bubble.localScale = Vector3.zero;
				// Scale, size and alpha grow together over 0.125 s; completion moves the stage to
				// DISPLAYING.
				LeanTween.value(gameObject, _EnterBubbleNormalTween, 0f, 1f, 0.125f)
					.setEase(LeanTweenType.easeOutQuad)
					.setOnComplete(_EnterCompleteTween);

				// Tail delayed animation
				_text_tail_img.fillAmount = 0f;
				// The tail fill starts after the 0.125 s bubble expansion and lasts just as long.
				LeanTween.value(gameObject, _EnterTailTween, 0f, 1f, 0.125f)
					.setDelay(0.125f);
			}
			break;

		case "sign":
			// Sign and map text is shown whole at once and fades in rather than typing out.
			_curr_visible_chars = text_mesh_pro.maxVisibleCharacters = text_mesh_pro.textInfo.characterCount;
			text_mesh_pro.color = Color.clear;

			// Bubble Expand Anim Starts
			text_bubble.localScale = Vector3.zero;
			LeanTween.value(gameObject, _EnterBubbleNormalTween, 0f, 1f, 0.2f)
				.setEase(LeanTweenType.easeOutQuad)
				.setOnComplete(_EnterCompleteTween);

			// Text fade in
			LeanTween.value(gameObject, _EnterNakedTween, 0f, 1f, 0.2f)
				.setEase(LeanTweenType.easeOutQuad);
			break;

		case "map":
			_curr_visible_chars = text_mesh_pro.maxVisibleCharacters = text_mesh_pro.textInfo.characterCount;
			text_mesh_pro.color = Color.clear;

			LeanTween.value(gameObject, _EnterNakedTween, 0f, 1f, 0.2f)
				.setEase(LeanTweenType.easeOutQuad)
				.setOnComplete(_EnterCompleteTween);
			break;

		case "naked":
			// The naked profile has no enter animation and goes straight to DISPLAYING.
			_EnterCompleteTween();
			break;

		default: break;
		}
	}

	// Stop any tweening on Lean
	public void HurryUp()
	{
		MonoBehaviour.print("HURRIED!");
		// Shows every character at once and drops pending commands and any rate change, so the
		// remaining text runs no more effects.
		_curr_visible_chars = text_mesh_pro.maxVisibleCharacters = text_mesh_pro.textInfo.characterCount;
		_control_flow_wake_event = 9999;
		_char_reveal_interval = 0.033334f;
		_flow_control_queue.Clear();
		// Going straight to AWAITING_GO skips the DISPLAYING check that would otherwise stop the
		// mouth.
		current_stage = STAGE.AWAITING_GO;
		_AnimateSpeakersMouth(false);
	}

	// Tween All Objects Out, Deactivate
	public void Exit()
	{
		performing_bg_talk = false;
		_from_pos_lerp = text_bubble.position;
		_goal_pos_lerp = _from_pos_lerp;
		// A negative delay timer lets _MakeVisible(false) in _ExitingCompleteTween hide the bubble
		// instead of refusing.
		_delay_start_timer = -1f;
		switch (_appearance) {
		case "haughty":
		case "normal":
		case "static":
		case "scared":
		case "robotic":
		case "hyper":
			LeanTween.value(gameObject, _ExitingNormalTween, 0f, 1f, 0.15f)
				.setEase(LeanTweenType.easeInQuad)
				.setOnComplete(_ExitingCompleteTween);
			if (owner_transform != null) {
				// Without an owner the goal equals the start, so the bubble only shrinks in place.
				_goal_pos_lerp = PT2.unity_cam.WorldToScreenPoint(owner_transform.position);
			}
			break;
		case "sign":
		case "map":
		case "naked":
			LeanTween.value(gameObject, _ExitingNakedTween, 0f, 1f, 0.2f)
				.setEase(LeanTweenType.easeOutCirc)
				.setOnComplete(_ExitingCompleteTween);
			break;
		default: break;
		}
	}


	// Enter, Display, AwaitGo, Exit v Lean Tweening v
	// Enter, Display, AwaitGo, Exit v Lean Tweening v
	// Enter, Display, AwaitGo, Exit v Lean Tweening v


	// STAGE.ENTERING -> STAGE.DISPLAYING
	private void _EnterCompleteTween()
	{
		// Starts the speaker's mouth animation, which also loads the speaker's voice settings that
		// _Vocalize uses.
		current_stage = STAGE.DISPLAYING;
		_AnimateSpeakersMouth(true);
	}

	private void _EnterTailTween(float time_in_tween)
	{
		_text_tail_img.fillAmount = time_in_tween;
	}

	private void _EnterBubbleNormalContTween(float time_in_tween)
	{
		// Anim Min to Max Bubble Size
		float width_diff = _goal_width - _from_width;
		// Linear blend from the measured size to the goal; e.g. from 200 to 580 at t = 0.5 gives
		// 390.
		float width_this_frame = width_diff * time_in_tween;
		float height_diff = _goal_height - _from_height;
		float height_this_frame = height_diff * time_in_tween;
		text_bubble.sizeDelta = new Vector2(_from_width + width_this_frame, _from_height + height_this_frame);

		_PointTailTowardsSpeaker();
	}

	private void _EnterBubbleNormalTween(float time_in_tween)
	{
		_EnterBubbleNormalContTween(time_in_tween);

		// Alpha In
		_text_bubble_img.color = new Color(_bubble_color.r, _bubble_color.g, _bubble_color.b, _bubble_color.a * time_in_tween);
		// Scale drives the pop-in; alpha scales the bubble colour's own alpha so translucent
		// colours stay translucent.
		text_bubble.localScale = new Vector3(time_in_tween, time_in_tween, 1f);
	}

	private void _EnterNakedTween(float time_in_tween)
	{
		// "Juice"
		text_mesh_pro.color = new Color(_text_color.r, _text_color.g, _text_color.b, _text_color.a * time_in_tween);
	}

	// STAGE.DISPLAYING -> STAGE.AWAITING_GO
	private void _DisplayingStaticFn()
	{
		_RevealCharacters();

		// Each displaying variant moves to AWAITING_GO once maxVisibleCharacters reaches the
		// text's character count.
		if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount) {
			current_stage = STAGE.AWAITING_GO;
			_AnimateSpeakersMouth(false);
		}

		_TailVaryWidthAnim();
		_PointTailTowardsSpeaker();
	}

	private void _DisplayingScaredFn()
	{
		_RevealCharacters();
		_RotateTextBubbleScared();

		if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount) {
			current_stage = STAGE.AWAITING_GO;
			_AnimateSpeakersMouth(false);
		}

		_TailVaryWidthAnim();
		_PointTailTowardsSpeaker();
	}

	private void _DisplayingNormalFn()
	{
		_RevealCharacters();
		_RotateTextBubblenNormal();

		if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount) {
			current_stage = STAGE.AWAITING_GO;
			_AnimateSpeakersMouth(false);
		}

		_TailVaryWidthAnim();
		_PointTailTowardsSpeaker();
	}

	private void _DisplayingRoboticFn()
	{
		_RevealCharacters();
		_RotateTextBubbleRobotic();

		if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount) {
			current_stage = STAGE.AWAITING_GO;
			_AnimateSpeakersMouth(false);
		}

		_TailVaryWidthAnim();
		_PointTailTowardsSpeaker();
	}

	private void _DisplayingHaughtyFn()
	{
		_RevealCharacters();
		_RotateTextBubbleHaughty();

		if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount) {
			current_stage = STAGE.AWAITING_GO;
			_AnimateSpeakersMouth(false);
		}

		_TailVaryWidthAnim();
		_PointTailTowardsSpeaker();
	}

	private void _DisplayingNakedFn()
	{
		_RevealCharacters();

		if (text_mesh_pro.maxVisibleCharacters >= text_mesh_pro.textInfo.characterCount) {
			current_stage = STAGE.AWAITING_GO;
			_AnimateSpeakersMouth(false);
		}
	}

	private void _AwaitingGoNormalFn()
	{
		_RotateTextBubblenNormal();
		_PointTailTowardsSpeaker();
	}

	private void _AwaitingGoStaticFn()
	{
		_PointTailTowardsSpeaker();
	}

	private void _AwaitingGoScaredFn()
	{
		_RotateTextBubbleScared();
		_PointTailTowardsSpeaker();
	}

	private void _AwaitingGoHaughtyFn()
	{
		_RotateTextBubbleHaughty();
		_PointTailTowardsSpeaker();
	}

	/// <summary>
	/// Sign, map and naked bubbles have nothing to animate while waiting.
	/// </summary>
	private void _AwaitingGoNakedFn() { }



	// ^ Animation Tweens ^     v Mundane v


	// STAGE.EXITING -> Finished
	private void _ExitingCompleteTween()
	{
		// Clears the stage so Update runs no delegate until the next Fire.
		current_stage = STAGE.NONE;
		_MakeVisible(false);
	}

	private void _ExitingNormalTween(float time_in_tween)
	{
		float time_inverse = 1f - time_in_tween;
		text_bubble.localScale = new Vector3(time_inverse, time_inverse, 1f);
		// Moves toward _goal_pos_lerp, the owner's screen position set in Exit, while shrinking to
		// zero.
		text_bubble.position = Vector3.Lerp(_from_pos_lerp, _goal_pos_lerp, time_in_tween);
	}

	private void _ExitingNakedTween(float time_in_tween)
	{
		float time_inverse = 1f - time_in_tween;
		text_mesh_pro.color = new Color(_text_color.r, _text_color.g, _text_color.b, _text_color.a * time_inverse);
	}

	// Set text bubble and text activity
	private void _MakeVisible(bool visible)
	{
		// A hide is refused while a delayed start is pending, so the bubble cannot be turned off
		// between Fire and its delayed run.
		if(!visible && _delay_start_timer > 0f) {
			return;
		}
		_is_visible = visible;
		(_text_bubble_img).enabled = visible && _text_bubble_is_used;
		(_text_tail_img).enabled = visible && _text_tail_is_used;
		text_mesh_pro.enabled = visible;
	}



	// ^ Lean Logic ^       v Update Logic v
	// ^ Lean Logic ^       v Update Logic v
	// ^ Lean Logic ^       v Update Logic v


	private void _TailVaryWidthAnim()
	{
	}

	private void _PointTailTowardsSpeaker()
	{
		// Also used as the guard that owner_transform is set, since the tail is turned off when
		// there is no owner.
		if(!_text_tail_is_used) {
			return;
		}

		Vector3 speaker_screen_pos = PT2.unity_cam.WorldToScreenPoint(owner_transform.position);
		Vector3 vec = speaker_screen_pos - text_bubble.position;
		Vector2 normalized_vec = GL.M_Vector2MakeSum1(vec);
		float atan_result = Mathf.Atan2(normalized_vec.y, normalized_vec.x);
		float degrees = atan_result * Mathf.Rad2Deg;

		// Atan2 gives the angle toward the speaker; the extra 180 degrees flips the tail graphic
		// to face that way.
		text_tail.eulerAngles = new Vector3(0f, 0f, degrees + 180f);

		// Tail thickness is the smaller goal dimension, and its length is two thirds of the
		// distance to the speaker.
		float tail_height = Mathf.Min(_goal_height, _goal_width);
		float dist_from_speaker = Vector2.Distance(speaker_screen_pos, text_bubble.position) / 1.5f;
		text_tail.sizeDelta = new Vector2(dist_from_speaker, tail_height);
	}



	private void _SetTextBoxSizeAndAlignmentAnim()
	{
		// Restores the standard 500-pixel wrap width so line counts are measured the same way each
		// time.
		if (!(text_transform.sizeDelta.x == 500f)) {
			text_transform.sizeDelta = new Vector2(500f, 800f);
		}

		// Pull cached properties before text is nuked
		text_mesh_pro.ForceMeshUpdate();
		// Captured before the goal is set, so a continuation grows from the previous bubble's
		// size.
		_from_width = text_bubble.sizeDelta.x;
		_from_height = text_bubble.sizeDelta.y;

		if (_manual_txt_box_width != 0f) {
			text_mesh_pro.alignment = TMPro.TextAlignmentOptions.Left;
			text_transform.sizeDelta = new Vector2(_manual_txt_box_width, 800f);
			_goal_width = _manual_txt_box_width + _text_box_marigin_x;
		}
		else if (text_mesh_pro.textInfo.lineCount == 1) {
			text_mesh_pro.alignment = TMPro.TextAlignmentOptions.Center;
			// One line: centred and sized to the text, e.g. a preferred width of 120 gives a goal
			// of 200 with the 80-pixel margin.
			_goal_width = text_mesh_pro.preferredWidth + _text_box_marigin_x;
		}
		else if (text_mesh_pro.textInfo.lineCount <= 3) {
			text_mesh_pro.alignment = TMPro.TextAlignmentOptions.Left;
			// Two or three lines keep the 500-pixel wrap, so the goal is 580.
			_goal_width = 500f + _text_box_marigin_x;
		}
		else {
			text_mesh_pro.alignment = TMPro.TextAlignmentOptions.Left;
			// Four or more lines widen the text area to 800 pixels, so the goal is 880 and the
			// text rewraps into fewer lines.
			text_transform.sizeDelta = new Vector2(800f, 800f);
			_goal_width = 800f + _text_box_marigin_x;
		}
		// A second mesh update is needed because the width may have changed, so the height is
		// measured after the rewrap.
		text_mesh_pro.ForceMeshUpdate();
		_goal_height = text_mesh_pro.preferredHeight + _text_box_marigin_y;
	}

	// Animate - Characters appear one by one
	// Animate - Typewriter 'tink' sound
	private void _RevealCharacters()
	{
		// Check for special control flow commands (changing font or appearance)
		if (_curr_visible_chars >= _control_flow_wake_event) {
			// Only one queued command is applied per frame, even if several share a position.
			_ApplyFlowControlEffect();
		}

		// Typewriter style letter display anim
		if (text_mesh_pro.maxVisibleCharacters < text_mesh_pro.textInfo.characterCount) {
			// Time control - Check Every Frame
			_char_reveal_time += Time.deltaTime;
			// A long frame can reveal several characters; e.g. a 0.1 s frame at the default
			// 0.033334 s interval reveals 2, and the remainder carries over. A negative time from
			// a stop command delays the next character.
			while (_char_reveal_time > _char_reveal_interval) {
				// Commit Increment
				_char_reveal_time -= _char_reveal_interval;
				_curr_visible_chars++;		// How many we've actually typed (DIALOGUER tab 1st index: 1)
				text_mesh_pro.maxVisibleCharacters = _curr_visible_chars;

				// Optional sound effect
				_Vocalize();
			}
		}
	}

	// New typewriter sound: doesn't spit out like C A C H Y cach ch choot C H O O T T
	private void _Vocalize()
	{
		// Reads the character just revealed, because the count was incremented first.
		char char_read = text_mesh_pro.textInfo.characterInfo[_curr_visible_chars - 1].character;
		
		if(char_read == ' ') {
			return;
		}

		if (char_read == '.') {
			return;
		}

		// Voice Class Logic
		float pitch;
		string whom;
		// A voice class given by the caller overrides the speaker's; a pitch without a class does
		// not.
		if (_csv_voice_class != null) {
			pitch = _csv_voice_pitch;
			whom = _csv_voice_class;
		}
		else {
			pitch = _tmx_voice_pitch;
			whom = _tmx_voice_class;
		}

		// Sound and pitch logic
		int commonSfx = 50;
		int mod = 1;
		switch (whom) {

		case "silence":
		case "SILENCE":
			return;

		case "TABOL":
		case "tabol":
		// A null class, such as when no speaker voice has been loaded, uses this voice.
		case null:
			commonSfx = 60;
			mod = 10;
			break;

		case "MAN":
		case "man":
			commonSfx = 58;
			mod = 8;
			break;

		case "WOMAN":
		case "woman":
			commonSfx = 50;
			mod = 8;
			break;

		case "ROBOT":
		case "robot":
			commonSfx = 70;
			mod = 4;
			break;

		// An unknown class plays sound 50 with mod 1, so every character gets the same sound.
		default: break;	
		}

		// Play Sound
		int i = char_read % mod;
		PT2.sound_g.PlayGlobalCommonSfx(commonSfx + i, 0.5f, pitch);
	}

	// TURN ON SPEAKER'S TALK-FROZEN ANIMATION
	private void _AnimateSpeakersMouth(bool make_mouth_move)
	{
		if (owner_transform != null) {
			// NPC owners get the mouth message and provide their voice class and pitch; for other
			// owners these are left as they were.
			if (owner_transform.tag == "npc") {
				NpcLogic nl = owner_transform.GetComponent<NpcLogic>();
				nl.MsgFromDialoguer(make_mouth_move);

				// get voice properties
				_tmx_voice_class = nl.voice_class;
				_tmx_voice_pitch = nl.voice_pitch;
			}

			// SPECIAL CASE: HERO
			else if (owner_transform == PT2.gale_script.GetTransform()) {
				DebugTexter.Inform("Gale is talking!!!");
				_tmx_voice_class = "woman";
				_tmx_voice_pitch = 1.05f;
			}
		}
	}

	private void _FlowControlShakeTween(float time_in_tween)
	{
		// Uses _wait_time, which FixedUpdate keeps raising, to step the shake about every 0.1 s of
		// accumulated time.
		if(_wait_time < 0.1f) {
			return;
		}
		_wait_time -= 0.1f;

		// Cycles through six steps: right, left, up, centre, down, centre, using _helper_float as
		// the offset around _ideal_bubble_position.
		_helper_int = (_helper_int + 1) % 6;
		if (_helper_int == 0) {
			text_bubble.position = _ideal_bubble_position + new Vector3(_helper_float, 0f, 0f);
		}

		else if (_helper_int == 1) {
			text_bubble.position = _ideal_bubble_position + new Vector3(-_helper_float, 0f, 0f);;
		}

		else if (_helper_int == 3) {
			text_bubble.position = _ideal_bubble_position;
		}

		else if (_helper_int == 2) {
			text_bubble.position = _ideal_bubble_position + new Vector3(0f, _helper_float, 0f);
		}

		else if (_helper_int == 4) {
			text_bubble.position = _ideal_bubble_position + new Vector3(0f, -_helper_float, 0f);
		}

		else if (_helper_int == 5) {
			text_bubble.position = _ideal_bubble_position;
		}
	}

	/*
	 * FLOW CONTROL COMMANDS
	 * <*rate=X>: Modify char display rate; minimum one char per second (X=1), max one char per frame (one X= 30
	 * <*stop=X>: Stop char display for X seconds
	 * <*wobble=X,Y>: Wobble size change ammnt, wobbles per second (multi, ex 5.2f)
	 * <*shake=X,Y>: Rumble shake amount, shakes per second (multi, ex 5.2f)
	 * <*GIS=FUNC_NAME>: Code: Call 'FUNC_NAME' as defined in PT2
	 */
	private void _ApplyFlowControlEffect()
	{
		// Entries look like "2=stop=1": part 0 is the position, part 1 the command and part 2 its
		// argument.
		string command = _flow_control_queue.Dequeue();
		string[] nums = command.Split('=');
		switch (nums[1]) {
		case "rate":
			// The argument is characters per second, e.g. rate=10 gives a 0.1 s interval; the
			// timer resets so the new rate starts clean.
			_char_reveal_interval = 1f / float.Parse(nums[2], System.Globalization.CultureInfo.InvariantCulture);
			_char_reveal_time = 0f;
			break;

		case "stop":
		case "pause":
			// A negative reveal time makes the reveal loop wait out the full pause plus one
			// interval before the next character.
			_char_reveal_time = -float.Parse(nums[2], System.Globalization.CultureInfo.InvariantCulture);
			break;

		case "wobble":
			string[] otherNums = nums[2].Split(',');
			float amount = float.Parse(otherNums[0], System.Globalization.CultureInfo.InvariantCulture);
			float delay = otherNums.Length > 1 ? float.Parse(otherNums[1], System.Globalization.CultureInfo.InvariantCulture) : 0.1f;
			PT2.juicer.J_ScaleSineWobble(text_bubble.transform, amount, delay, 2, LeanTweenType.linear, null);
			break;

		case "shake":
			otherNums = nums[2].Split(',');
			amount = float.Parse(otherNums[0], System.Globalization.CultureInfo.InvariantCulture);
			// The second argument sets the shake offset in pixels, with a default of 4.
			_helper_float = otherNums.Length > 1 ? float.Parse(otherNums[1], System.Globalization.CultureInfo.InvariantCulture) : 4f;
			LeanTween.value(gameObject, _FlowControlShakeTween, 0f, 1f, 0.5f);
			break;

		case "GIS":
			PT2.GIS_ProcessInstructions(nums[2], Vector3.zero);
			break;

		// Unknown commands throw; a command's case must match exactly.
		default: throw new Exception("Unrecognized Control Flow Command: " + command);
		}

		// Sets the next wake position from the following entry; with the queue empty it goes back
		// to 9999.
		if (_flow_control_queue.Count > 0) {
			string[] abc = _flow_control_queue.Peek().Split('=');
			_control_flow_wake_event = int.Parse(abc[0]);
		}
		else {
			_control_flow_wake_event = 9999;
		}
	}



	// ROBOTIC STYLE
	private void _RotateTextBubbleRobotic()
	{
		if (!_text_bubble_is_used) {
			return;
		}

		// Adds to the same _wait_time that FixedUpdate also raises, so the twitch comes sooner
		// than this half-rate sum alone gives.
		_wait_time += 0.5f * Time.deltaTime;
		if(_wait_time < 0.4f) {
			return;
		}
		_wait_time = 0f;

		// Random tilt in [-2, 2] degrees; the text tilts the same way, 1.5 times as far.
		float rand = -2f + 4f * UnityEngine.Random.value;
		text_bubble.eulerAngles = new Vector3(0f, 0f, rand);
		text_transform.eulerAngles = new Vector3(0f, 0f, rand * 1.5f);
	}



	// SCARED STYLE
	private void _RotateTextBubbleScared()
	{
		if (!_text_bubble_is_used) {
			return;
		}

		// Jitters about every 0.05 s of accumulated time, with the text counter-rotated to cancel
		// the bubble's tilt.
		_wait_time += Time.deltaTime;				// 20 fps
		if (_wait_time < 0.05f) {
			return;
		}
		_wait_time = 0f;

		float rand = (-1f + ( 2f * UnityEngine.Random.value));
		text_bubble.eulerAngles = new Vector3(0f, 0f, rand);
		text_transform.eulerAngles = new Vector3(0f, 0f, -rand);
	}



	// NORMAL STYLE
	private void _RotateTextBubblenNormal()
	{
		if (!_text_bubble_is_used) {
			return;
		}

		// Rocks up to 0.5 degrees on a sine of _wait_time; the vertical nudge is added to the
		// text's position on each call.
		float new_rotation = 0.5f * Mathf.Sin(_wait_time * Mathf.PI);
		text_transform.localPosition += new Vector3(0f, 0.15f * new_rotation, 0f);
		text_bubble.eulerAngles = new Vector3(0f, 0f, new_rotation);
	}



	// HAUGHTY STYLE
	private void _RotateTextBubbleHaughty()
	{
		if (!_text_bubble_is_used) {
			return;
		}

		if (_rotate_box_clockwise) {										// -> 1
			float goal = 1f;
			float diff = _rotate_box_offset - goal;
			// Eases toward +1 degree at a speed of 16 times the remaining gap; e.g. from 0 with a
			// 0.016 s frame it moves 0.256.
			_rotate_box_offset += Time.deltaTime * -diff * 16f;

			if (Mathf.Abs(_rotate_box_offset - goal) < 0.005f) {
				// Switches direction once within 0.005 of the goal, so the bubble sways between -1
				// and +1 degrees.
				_rotate_box_clockwise = false;
			}
		}
		else {															// -> -1
			float goal = -1f;
			float diff = goal - _rotate_box_offset;
			// Rewritten, this step moves the offset by deltaTime × (1 + offset) × 16 toward -1.
			_rotate_box_offset -= Time.deltaTime * -diff * 16f;

			if (Mathf.Abs(_rotate_box_offset - goal) < 0.005f) {
				_rotate_box_clockwise = true;
			}
		}

		text_bubble.eulerAngles = new Vector3(0f, 0f, _rotate_box_offset);
		text_transform.eulerAngles = new Vector3(0f, 0f, -_rotate_box_offset);
	}

	// Keep the words on the screen
	private void _KeepBubbleInScreenBounds()
	{
		// Update cached screen edge positions
		if (_curr_box_size_delta != text_bubble.sizeDelta) {
			// Limits are recomputed only when the bubble size changes, keeping the bubble's centre
			// half its size from each edge; e.g. a 580-wide bubble on a 1920 screen gives x limits
			// of 290 and 1630.
			_curr_box_size_delta = text_bubble.sizeDelta;
			_screen_left_x_limit = 0.5f * text_bubble.sizeDelta.x;
			_screen_right_x_limit = Screen.width - (0.5f * text_bubble.sizeDelta.x);
			_screen_bottom_y_limit = 0.5f * text_bubble.sizeDelta.y;
			_screen_top_y_limit = Screen.height - (0.5f * text_bubble.sizeDelta.y);

			_ideal_bubble_position = new Vector3 (
					Mathf.Clamp(text_bubble.position.x, _screen_left_x_limit, _screen_right_x_limit),
					Mathf.Clamp(text_bubble.position.y, _screen_bottom_y_limit, _screen_top_y_limit),
					0f);
		}

		// Smooth move to position
		if (text_bubble.position != _ideal_bubble_position) {
			// The clamped target also serves as the centre the shake command moves around.
			_ideal_bubble_position = new Vector3 (
					Mathf.Clamp(text_bubble.position.x, _screen_left_x_limit, _screen_right_x_limit),
					Mathf.Clamp(text_bubble.position.y, _screen_bottom_y_limit, _screen_top_y_limit),
					0f);

			Vector3 vec_move = (_ideal_bubble_position - text_bubble.position) * 0.3f;

			// Snap if close
			if (Mathf.Abs(vec_move.x) < 0.01f && Mathf.Abs(vec_move.y) < 0.01f) {
				text_bubble.position = _ideal_bubble_position;
			}

			// Lerp, don't strap
			else {
				// The step is scaled by 0.3 twice, so each fixed step covers 9% of the remaining
				// gap.
				text_bubble.position += vec_move * 0.3f;
			}
		}
	}

	// Keep words a MIN dist over NPC's head
	private void _KeepBubbleAboveNpc()
	{
		if (owner_transform == null) {
			return;
		}

		// Get camera position to NPC
		text_bubble.position = PT2.unity_cam.WorldToScreenPoint(owner_transform.position) + new Vector3(0f, 400f, 0f);
	}



	// CONSTANT UPDATE
	private void FixedUpdate()
	{
		// This tracks the wait time of text bubbles: DON'T TOUCH!!!!
		// It is used for all chats, and can be easily modified here:
		_wait_time += Time.deltaTime;

		if (!_is_visible) {
			return;
		}

		// Speaker Text Logic
		if (performing_bg_talk) {
			// Keep inside NPC FOV
			_KeepBubbleAboveNpc();
		}
		else {
			// Collision From Edges Logic
			_KeepBubbleInScreenBounds();
		}
	}

	private void _DebugMoveTextBubble(float move_x, float move_y)
	{
		text_bubble.position = new Vector3(text_bubble.position.x + move_x, text_bubble.position.y + move_y, text_bubble.position.z);
	}
}
