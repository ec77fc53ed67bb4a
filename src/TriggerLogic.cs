/*
 * Runs a level-defined GIS instruction string when something reaches a box area. SetTrigger sizes
 * the box and picks a mode: the default mode relies on physics trigger entry on its assigned
 * layer, while the loot mode polls an overlap area each physics step. Both paths share _Trigger,
 * which throttles repeats and may recycle the object.
 */
using UnityEngine;
using System;

[DisallowMultipleComponent]
public class TriggerLogic : MonoBehaviour
{
	private enum TRIGGER_BEHAVIOR { DEFAULT_PLAYER_ONLY, LOOT_ONLY }
	private BoxCollider2D _bc;
	private bool _remove_on_trigger;
	private string _GIS;
	private float _time_between_retriggers;
	private float _time_of_last_trigger;

	// custom
	private int _alt_behavior_mask = 0;
	private Vector2 _bc_top_left, _bc_bottom_right;



	private void Awake()
	{
		tag = "trigger";
		_bc = GetComponent<BoxCollider2D>();
	}



	/// <summary>
	/// Called from the TMX parser to update itself as an instantiated trigger
	/// </summary>
	public void SetTrigger(string GIS, float width, float height, bool remove_on_trigger, float time_to_allow_retrigger, string trigger_behavior_string)
	{
		_bc.size = new Vector2(width, height);
		_GIS = GIS;
		_remove_on_trigger = remove_on_trigger;
		_time_between_retriggers = time_to_allow_retrigger;
		// Starting one interval in the past lets the first trigger pass the spam check at once:
		// with a 2 s interval at Time.time 0, 0 - (-2) = 2, which is not below 2.
		_time_of_last_trigger = -(time_to_allow_retrigger);

		// Behaviors
		_SetTriggerBehavior(trigger_behavior_string);
	}



	private void _SetTriggerBehavior(string trigger_behavior_string)
	{
		TRIGGER_BEHAVIOR trigger_behavior = TRIGGER_BEHAVIOR.DEFAULT_PLAYER_ONLY;
		if (trigger_behavior_string != null)
			trigger_behavior = (TRIGGER_BEHAVIOR)Enum.Parse(typeof(TRIGGER_BEHAVIOR), trigger_behavior_string);


		if (trigger_behavior == TRIGGER_BEHAVIOR.DEFAULT_PLAYER_ONLY)
		{
			gameObject.layer = GL.num_layer_NPC;
			tag = "trigger";
			// Disabling stops FixedUpdate polling, so this mode depends on OnTriggerEnter2D alone.
			enabled = false;
		}
		else
		{
			// DIY Trigger Behaviors
			_bc_top_left = GL.C_GetBoxCorner(_bc, false, true);
			// The corners are cached once here, so the polled area does not follow later changes
			// to the box.
			_bc_bottom_right = GL.C_GetBoxCorner(_bc, true, false);

			if (trigger_behavior == TRIGGER_BEHAVIOR.LOOT_ONLY)
			{
				_alt_behavior_mask = GL.mask_LOOT;
				gameObject.layer = GL.num_layer_IGNORE;
				enabled = true;
			}
		}
	}



	private void FixedUpdate()
	{
		// This fires on every physics step while loot overlaps, so the retrigger interval is what
		// limits repeats.
		if (Physics2D.OverlapArea(_bc_top_left, _bc_bottom_right, _alt_behavior_mask))
			_Trigger();
	}


	// Anything entering the trigger fires it
	void OnTriggerEnter2D(Collider2D other)
	{
		_Trigger();
	}


	
	private void _Trigger()
	{
		// Spam protection
		if (!_remove_on_trigger)
		{
			float seconds_since_trigger = Time.time - _time_of_last_trigger;
			if (seconds_since_trigger < _time_between_retriggers)
				return;
		}

		// GIS Commands
		PT2.GIS_ProcessInstructions(_GIS, Vector3.zero);

		// Clean-up
		if (_remove_on_trigger)
			gameObject.Recycle();

		// Track
		_time_of_last_trigger = Time.time;
	}
}
