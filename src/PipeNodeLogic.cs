/*
 * Moves the player character, Gale, through a network of pipe nodes by chaining LeanTween moves
 * and delayed callbacks. EntranceInteract starts an entry animation for the node type, then opens
 * a looping sound that every node shares through a static field. When Gale reaches a node, the
 * node picks the forwarding entry matching the node Gale came from and runs its comma-separated
 * actions in order. "go" hands Gale to another node looked up in pipes_array, "choice" waits for
 * player input in Update, and "exit" runs the exit sequence that releases the sound.
 */
using System;
using UnityEngine;

public class PipeNodeLogic : MonoBehaviour{
	/// <summary>
	/// Shared by every node: requested in EntranceInteract, then played or faded by whichever node
	/// is running actions, then released and set to null by the exit sequence.
	/// </summary>
	public static LoopingAudioLogic my_looping_audio;

	/// <summary>
	/// Initialize configures each value except NONE, which throws there. EntranceInteract and
	/// _ExitInteract accept only KEEPER_ELEVATOR, PNEUMO_GATE and P1_STAIRCASE.
	/// </summary>
	public enum PIPE_TYPE{
		NONE,
		KEEPER_ELEVATOR,
		P1_STAIRCASE,
		RELAY,
		VISIBLE_RELAY,
		PNEUMO_GATE,
		PNEUMO_NODE,
	};

	/// <summary>
	/// Selects which visual changes _PrepGaleForTransit applies for the current node type.
	/// </summary>
	enum GALE_ACTION{
		ENTERING_PIPE,
		EXITING_PIPE,
		REACHING_PIPE,
	};

	/// <summary>
	/// The point Gale is moved to. It is computed once in Initialize from the transform's position,
	/// so moving the node afterwards leaves this value behind.
	/// </summary>
	Vector3 _center_point;
	Transform _transform;
	BoxCollider2D _bc;
	Animator _anim;
	SpriteRenderer _sprite;
	Transform _graphic_transform; // only used for building custom pipes
	
	int _this_node_id;
	/// <summary>
	/// Id of the node Gale arrived from. It picks the "from$&lt;id&gt;," entry in _forwarding, and
	/// entry sequences set it to this node's own id.
	/// </summary>
	int _from_node_id;
	/// <summary>
	/// Queue of pending actions, consumed from the front. A null or empty value means nothing is
	/// left.
	/// </summary>
	string _actions_to_do;
	
	// ~~~~~~~~
	// Optional config variables (not all types of pipes use all of these)
	float _base_speed;
	LeanTweenType _travel_tween;
	PIPE_TYPE _profile;
	/// <summary>
	/// Entries are separated by '|' and each one has the form
	/// "from$&lt;id&gt;,&lt;action&gt;,&lt;action&gt;...", for example
	/// "from$3,wait$0.5,go$7|from$7,exit".
	/// </summary>
	string _forwarding;
	string _extra_anim;
	string _gales_sort_order;
	float _door_opening_spd;
	float _door_closing_spd;
	bool _capturing_input;
	
	// Optional pipe nodes to GoTo after _actionsToDo
	int _U;
	int _D;
	int _L;
	int _R;
	bool _user_exitable;
	
	/// <summary>
	/// Time spent waiting for a choice. Update redraws the prompts once it reaches 4.1 seconds, and
	/// _DisplayBlinkingPrompts resets it to zero.
	/// </summary>
	float _wait_time = 0f;
	// ~~~~~~~~

	public static PipeNodeLogic[] pipes_array = new PipeNodeLogic[20];

	/// <summary>
	/// Caches components for Initialize. It needs an Animator on a child object that also holds the
	/// SpriteRenderer used as the pipe graphic.
	/// </summary>
	void Awake(){
		_transform = transform;
		_bc = GetComponent<BoxCollider2D>();
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_graphic_transform = _sprite.transform;
	}

	/// <summary>
	/// Sets per-type speeds, tween, sprite, collider size, tag and center point. Types that set no
	/// door speeds keep 0 for both, so they have no door delays.
	/// </summary>
	public void Initialize(PIPE_TYPE pipe_type, int index_id, string forwarding, string gales_sort_order, int U = -1, int D = -1, int L = -1, int R = -1, bool user_exitable = false, float tiles_per_sec = 0f){
		_this_node_id = index_id;
		_profile = pipe_type;
		_U = U;
		_D = D;
		_L = L;
		_R = R;
		_user_exitable = user_exitable;
		_forwarding = forwarding;
		_gales_sort_order = gales_sort_order;
		
		switch(pipe_type){
			case PIPE_TYPE.KEEPER_ELEVATOR:
				_base_speed = 6f;
				_door_opening_spd = 0.417f;
				_door_closing_spd = 0.333f;
				_travel_tween = LeanTweenType.linear;
				_anim.enabled = false;
				_sprite.enabled = true;
				_sprite.sprite = PT2.sprite_lib.pipe_sprites[0];
				_bc.size = new Vector2(2f, 2f);
				tag = "pipe_UP";
				_graphic_transform.localPosition = new Vector3(0f, 0.968f, 0f);
				_center_point = new Vector3(_transform.position.x, _transform.position.y + 0.5f, 0f);
				break;
			case PIPE_TYPE.PNEUMO_GATE:
				_base_speed = 12f;
				_door_opening_spd = 0.417f;
				_door_closing_spd = 0.333f;
				_travel_tween = LeanTweenType.linear;
				_anim.enabled = false;
				_sprite.enabled = true;
				_sprite.sprite = PT2.sprite_lib.pipe_sprites[2];
				_bc.size = new Vector2(3.5f, 3.5f);
				tag = "pipe_A";
				_graphic_transform.localPosition = Vector3.zero;
				_center_point = _transform.position;
				break;
			case PIPE_TYPE.P1_STAIRCASE:
				_base_speed = 5f;
				_door_opening_spd = 0f;
				_door_closing_spd = 0f;
				_travel_tween = LeanTweenType.linear;
				_anim.enabled = false;
				_sprite.enabled = false;
				_bc.size = new Vector2(1f, 2f);
				tag = "pipe_UP";
				_center_point = new Vector3(_transform.position.x, _transform.position.y - 0.2812f, 0f);
				break;
			case PIPE_TYPE.PNEUMO_NODE:
				_base_speed = 12f;
				_travel_tween = LeanTweenType.easeOutQuad;
				_anim.enabled = false;
				_sprite.enabled = false;
				tag = GL.tag_untagged;
				_center_point = _transform.position;
				break;
			case PIPE_TYPE.RELAY:
				_base_speed = 5f;
				_travel_tween = LeanTweenType.linear;
				_anim.enabled = false;
				_sprite.enabled = false;
				tag = GL.tag_untagged;
				_center_point = _transform.position;
				break;
			case PIPE_TYPE.VISIBLE_RELAY:
				_base_speed = 6f;
				_travel_tween = LeanTweenType.linear;
				_anim.enabled = false;
				_sprite.enabled = false;
				tag = GL.tag_untagged;
				_center_point = _transform.position;
				break;
			default:
				// Reached by NONE and by any value with no case above.
				throw new Exception("Unsupported PIPE_TYPE requested of PipeNode! Culprit: "+pipe_type);
		}

		// A nonzero tiles_per_sec overrides the type's speed. For example, a RELAY defaults to 5,
		// but passing 8 makes GoToPipeNode use distance / 8.
		if(tiles_per_sec != 0f){ _base_speed = tiles_per_sec; }
    }

	// ********************************************************************************
	// ********************************************************************************

	public void EntranceInteract(){
		// Gravity is switched off before the tweens start moving Gale, so nothing pulls Gale away
		// during the animation.
		PT2.gale_script.SendGaleCommand(GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV);

		string audio_name = string.Empty;
		switch(_profile){
			case PIPE_TYPE.KEEPER_ELEVATOR:
				audio_name = "pipe_keeper_elevator_move";
				_EnterGaleToDoorType();
				break;

			case PIPE_TYPE.PNEUMO_GATE:
				audio_name = "pipe_pneumo_tube_movement";
				_EnterGaleToSuctionType();
				break;
			
			case PIPE_TYPE.P1_STAIRCASE:
				audio_name = "p1_climbing_stairs";
				_EnterGaleToDoorType();
				break;

			default:
				throw new Exception("This PIPE_TYPE "+_profile+" does not support being entered!!");
		}
		
		// The entry sequence runs through delayed callbacks, so the sound is set up here before
		// any of those steps fire. It follows this node, but later nodes reach it through the
		// static field.
		my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
		my_looping_audio.Follow(_transform);
		my_looping_audio.SetUp(false, 0, audio_name, true, 1f, 0f, 1f, 50f, true);
	}

	void _ExitInteract(){
		// The shared sound fades to silence first, and both exit paths release it when they
		// finish.
		my_looping_audio.AdjustVolumeGradually(0f, 0.04f);
		switch(_profile){
			case PIPE_TYPE.KEEPER_ELEVATOR:
				_ExitGaleFromDoorType();
				break;

			case PIPE_TYPE.PNEUMO_GATE:
				_FinishExitingPipeSystem_Suction();
				break;

			case PIPE_TYPE.P1_STAIRCASE:
				_ExitGaleFromDoorType();
				break;
			
			default:
				throw new Exception("This PIPE_TYPE "+_profile+" does not support being exited!!");
		}
	}


	// ********************************************************************************
	// ********************************************************************************

	void _FinishExitingPipeSystem_Door(){
		_AnimatePipe(false);
		PT2.gale_script.SendGaleCommand(GALE_CMD.EXIT_REMOTE_CONTROLS);
		my_looping_audio.Release();
		my_looping_audio = null;
	}
	/// <summary>
	/// A gate exit happens at once: it closes the gate, clears Gale's rotation, resets the render
	/// order after 0.1 s, and returns control with a jump.
	/// </summary>
	void _FinishExitingPipeSystem_Suction(){
		PT2.sound_g.PlayGlobalUncommonSfx("pipe_pneumo_tube_launch", 1f, 1.5f, 1);
		_AnimatePipe(false);
		_PrepGaleForTransit(GALE_ACTION.EXITING_PIPE, 0f);
		PT2.gale_script.SendGaleCommand(GALE_CMD.EXIT_REMOTE_CONTROLS_WITH_JUMP);
		my_looping_audio.Release();
		my_looping_audio = null;
	}

	// ***** ---------- Specific to "DOOR" Type Pipes (elevators) ----------

	void _ExitGaleFromDoorType(){
		// Opens the door and waits _door_opening_spd before Gale starts moving out.
		_AnimatePipe(true);
		LeanTween.delayedCall(_door_opening_spd, _HELPER_ExitGaleFromDoorType_pt1);
	}

	/// <summary>
	/// Casts a ray down up to 4 units from the bottom of Gale's collider. Gale then descends that
	/// far at 1 unit/s, taking at least 0.75 s. A hit at 2.3 gives 2.3 s, a hit at 0.4 still takes
	/// 0.75 s, and no hit means 4 units in 4 s.
	/// </summary>
	void _HELPER_ExitGaleFromDoorType_pt1(){
		// try to find how far Gale has to fall before hitting ground
		Bounds bounds = PT2.gale_interacter._bc.bounds;
		Vector2 start_pos = new Vector3(bounds.center.x, bounds.min.y);
		float ray_distance = 4f;
		RaycastHit2D hit = Physics2D.Raycast(start_pos, -Vector2.up, ray_distance, GL.mask_GROUND_LIFTABLE);
		if(hit){
			ray_distance = hit.distance;
		}

		// movement begins
		float movement_time = ray_distance / 1f;
		if(movement_time < 0.75f){ movement_time = 0.75f; }
		
		PT2.gale_interacter.iscript.SA_Animate("run_front");
		Vector3 old_pos = PT2.gale_script.GetTransform().position;
		Vector3 new_pos = new Vector3(old_pos.x, old_pos.y - ray_distance, 0f);
		LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), new_pos, movement_time);
		// Fades Gale back in over the descent and resets the render order after 0.1 s. The finish
		// step runs once the move ends.
		_PrepGaleForTransit(GALE_ACTION.EXITING_PIPE, movement_time);
		LeanTween.delayedCall(movement_time, _FinishExitingPipeSystem_Door);
	}

	// ***** ---------- Specific to "SUCTION" Type Pipes ----------

	void _EnterGaleToSuctionType(){
		_AnimatePipe(true);

		Transform gale_tr = PT2.gale_script.GetTransform();
		Vector3 gale_pos = gale_tr.position;
		float sign_x = _center_point.x - gale_pos.x;
		gale_tr.localScale = sign_x > 0f ? Vector3.one : GL.flipped_x;
		gale_tr.localScale *= 0.2f;

		float movement_time = 0.4f;
		PT2.gale_interacter.iscript.SA_Animate("jump");
		LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), _center_point, movement_time);
		LeanTween.delayedCall(movement_time, _HELPER_MoveGaleToSuctionType_pt1);
	}

	/// <summary>
	/// Recording its own id makes forwarding choose this node's "from$&lt;own id&gt;," entry. The
	/// launch waits until the gate has finished closing.
	/// </summary>
	void _HELPER_MoveGaleToSuctionType_pt1(){
		_AnimatePipe(false);
		_from_node_id = _this_node_id;
		_PrepGaleForTransit(GALE_ACTION.ENTERING_PIPE, _door_closing_spd);
		LeanTween.delayedCall(_door_closing_spd, _HELPER_MoveGaleToSuctionType_pt2);
	}

	void _HELPER_MoveGaleToSuctionType_pt2(){
		PT2.sound_g.PlayGlobalUncommonSfx("pipe_pneumo_tube_launch", 1f, 1f, 1);
		_ProcessForwardingInstructions();
	}

	// ***** ---------- Specific to "DOOR" Type Pipes (elevators) ----------

	void _EnterGaleToDoorType(){ // also for KEEPER_ELEVATOR
		_AnimatePipe(true);
		// play jumping right up to the pipe and turning around vs walk towards the side
		if(_door_opening_spd == 0f){
			_HELPER_MoveGaleToDoorType_pt1();
		} else {
			PT2.gale_interacter.iscript.SA_Animate("idle");
			LeanTween.delayedCall(_door_opening_spd, _HELPER_MoveGaleToDoorType_pt1);
		}
	}

	/// <summary>
	/// Gale runs to the center's x at 3.5 units/s first. A horizontal gap of 7 takes 2 s.
	/// </summary>
	void _HELPER_MoveGaleToDoorType_pt1(){
		Transform gale_tr = PT2.gale_script.GetTransform();
		Vector3 gale_pos = gale_tr.position;
		float sign_x = _center_point.x - gale_pos.x;
		gale_tr.localScale = sign_x > 0f ? Vector3.one : GL.flipped_x;
		float horz_movement_time = Mathf.Abs(sign_x/3.5f);

		PT2.gale_interacter.iscript.SA_Animate("run");
		Vector2 mvmt_vector = new Vector2(_center_point.x, gale_pos.y);
		LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), mvmt_vector, horz_movement_time);
		LeanTween.delayedCall(horz_movement_time, _HELPER_MoveGaleToDoorType_pt2);
	}

	/// <summary>
	/// Gale then moves to the center at 1 unit/s, taking at least 0.75 s. The same time is passed
	/// to the fade, so Gale disappears during the climb.
	/// </summary>
	void _HELPER_MoveGaleToDoorType_pt2(){
		Transform gale_tr = PT2.gale_script.GetTransform();
		Vector3 gale_pos = gale_tr.position;
		float vert_movement_time = Mathf.Abs(_center_point.y - gale_tr.position.y) / 1f;
		if(vert_movement_time < 0.75f){ vert_movement_time = 0.75f; }

		PT2.gale_interacter.iscript.SA_Animate("run_back");
		LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), _center_point, vert_movement_time);
		_PrepGaleForTransit(GALE_ACTION.ENTERING_PIPE, vert_movement_time);
		LeanTween.delayedCall(vert_movement_time, _HELPER_MoveGaleToDoorType_pt3);
	}

	/// <summary>
	/// Closes the door and records this node as the origin, then processes forwarding once the
	/// closing time has passed.
	/// </summary>
	void _HELPER_MoveGaleToDoorType_pt3(){
		_AnimatePipe(false);
		_from_node_id = _this_node_id;
		LeanTween.delayedCall(_door_closing_spd, _ProcessForwardingInstructions);
	}
	
	// ***** ---------- Shared Functionality ----------

	void _AnimatePipe(bool play_open_anim){
		switch(_profile){
			case PIPE_TYPE.KEEPER_ELEVATOR:
				_anim.enabled = true;
				if(play_open_anim){
					PT2.sound_g.PlayGlobalUncommonSfx("pipe_keeper_elevator_open", 1f, 1f, 2);
					_anim.SetInteger(GL.anim, 0);
				} else {
					PT2.sound_g.PlayGlobalUncommonSfx("pipe_keeper_elevator_close", 1f, 1f, 2);
					_anim.SetInteger(GL.anim, 1);
				}
				break;
				
			case PIPE_TYPE.PNEUMO_GATE:
				_anim.enabled = true;
				if(play_open_anim){
					PT2.sound_g.PlayGlobalUncommonSfx("pipe_pneumo_gate_open", 1f, 1f, 2);
					_anim.SetInteger(GL.anim, 2);
				} else {
					_anim.SetInteger(GL.anim, 3);
					_anim.ForceStateNormalizedTime(0f);
				}
				break;
				
			case PIPE_TYPE.P1_STAIRCASE:
			case PIPE_TYPE.RELAY:
			case PIPE_TYPE.VISIBLE_RELAY:
			case PIPE_TYPE.PNEUMO_NODE:
				break;
		}
	}

	/// <summary>
	/// KEEPER_ELEVATOR and P1_STAIRCASE fade Gale out on entering and back in on exiting. Pneumatic
	/// types rotate Gale toward the node on reaching it. Both relay types throw for any action
	/// other than REACHING_PIPE.
	/// </summary>
	void _PrepGaleForTransit(GALE_ACTION gale_action, float travel_time){
		switch(_profile){
			case PIPE_TYPE.KEEPER_ELEVATOR:
				if(gale_action == GALE_ACTION.ENTERING_PIPE){
					PT2.gale_interacter.gale_sprite.color = Color.white;
					PT2.juicer.J_AlphaFade(PT2.gale_interacter.gale_sprite, true, 0f, 1f, travel_time/2f, travel_time/2f, LeanTweenType.linear);
				} else if(gale_action == GALE_ACTION.EXITING_PIPE){
					_SetGalesRenderingOrder(0.1f, true);
					PT2.gale_interacter.gale_sprite.color = Color.clear;
					PT2.juicer.J_AlphaFade(PT2.gale_interacter.gale_sprite, true, 1f, 0f, travel_time/2f, 0f, LeanTweenType.linear);
				}
				break;

			case PIPE_TYPE.PNEUMO_GATE:
				if(gale_action == GALE_ACTION.REACHING_PIPE){
					_RotateGaleTowardsDestination(0.2f);
				} else if(gale_action == GALE_ACTION.ENTERING_PIPE){
					_SetGalesRenderingOrder(0.1f, false);
				} else if(gale_action == GALE_ACTION.EXITING_PIPE){
					_SetGalesRenderingOrder(0.1f, true);
					PT2.gale_script.GetTransform().eulerAngles = Vector3.zero;
				}
				break;

			case PIPE_TYPE.P1_STAIRCASE:
				if(gale_action == GALE_ACTION.ENTERING_PIPE){
					PT2.gale_interacter.gale_sprite.color = Color.white;
					PT2.juicer.J_AlphaFade(PT2.gale_interacter.gale_sprite, true, 0f, 1f, travel_time/2f, travel_time/2f, LeanTweenType.linear);
				} else if(gale_action == GALE_ACTION.EXITING_PIPE){
					_SetGalesRenderingOrder(0.1f, true);
					PT2.gale_interacter.gale_sprite.color = Color.clear;
					PT2.juicer.J_AlphaFade(PT2.gale_interacter.gale_sprite, true, 1f, 0f, travel_time/2f, 0f, LeanTweenType.linear);
				}
				break;
			
			case PIPE_TYPE.RELAY:
				// RELAY only supports reaching pipes
				if(gale_action != GALE_ACTION.REACHING_PIPE){
					throw new Exception("PIPE_TYPE.RELAY only supports GALE_ACTIONs of type 'REACHING_PIPE'. Gale cannot enter or exit a RELAY");
				}
				break;

			case PIPE_TYPE.PNEUMO_NODE:
				if(gale_action == GALE_ACTION.REACHING_PIPE){
					_RotateGaleTowardsDestination(0.2f);
				}
				break;

			case PIPE_TYPE.VISIBLE_RELAY:
				if(gale_action == GALE_ACTION.REACHING_PIPE){
					PT2.juicer.J_ColorLerp(PT2.gale_interacter.gale_sprite, true, Color.white, Color.white, 0.25f, 0f, LeanTweenType.linear);
					PT2.gale_interacter.iscript.SA_Animate("idle");
					
					_SetGalesRenderingOrder(0f, false);
				} else {
					throw new Exception("PIPE_TYPE.VISIBLE_RELAY only supports GALE_ACTIONs of type 'REACHING_PIPE'. Gale cannot enter or exit a VISIBLE_RELAY");
				}
				
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Uses the angle from Gale to this node, minus 90 degrees, as a z rotation: set instantly when
	/// duration is zero, tweened otherwise. It runs before the move, so it uses Gale's starting
	/// position.
	/// </summary>
	void _RotateGaleTowardsDestination(float duration){
		Transform gale_tr = PT2.gale_script.GetTransform();
		float rotation_angle = GL.M_Vector2ToAngle(_transform.position - gale_tr.position);
		if(duration == 0f){
			gale_tr.eulerAngles = new Vector3(0f, 0f, rotation_angle-90f);
		} else {
			LeanTween.rotate(gale_tr.gameObject, new Vector3(0f, 0f, rotation_angle-90f), duration);
		}
	}

	/// <summary>
	/// A zero delay applies the order now. Otherwise the parameterless helpers below are scheduled,
	/// because delayedCall takes an action with no arguments. "Default" means "game_objects,50";
	/// anything else uses _gales_sort_order.
	/// </summary>
	void _SetGalesRenderingOrder(float initial_delay, bool set_to_default){
		if(initial_delay == 0f){
			if(set_to_default){
				GL.ResolveSpriteRenderOrder(PT2.gale_interacter.gale_sprite, "game_objects,50");
			} else {
				GL.ResolveSpriteRenderOrder(PT2.gale_interacter.gale_sprite, _gales_sort_order);
			}
		} else {
			if(set_to_default){
				LeanTween.delayedCall(initial_delay, _DONT_CALL_DIRECT_ResetGalesRenderOrder);
			} else {
				LeanTween.delayedCall(initial_delay, _DONT_CALL_DIRECT_SetGalesRenderOrder);
			}
			
		}
	}

	void _DONT_CALL_DIRECT_SetGalesRenderOrder(){
		GL.ResolveSpriteRenderOrder(PT2.gale_interacter.gale_sprite, _gales_sort_order);
	}

	void _DONT_CALL_DIRECT_ResetGalesRenderOrder(){
		GL.ResolveSpriteRenderOrder(PT2.gale_interacter.gale_sprite, "game_objects,50");
	}

	// ***** ---------- Forwarding Instructions ----------

	void _ProcessForwardingInstructions(){
		// The trailing comma stops "from$1," from matching an entry that starts "from$12,". With
		// id 3 and "from$1,exit|from$3,wait$0.5,go$7", the queue becomes "wait$0.5,go$7". The
		// first match wins, and no match throws.
		string target_lang = "from$"+_from_node_id+",";
		string[] forwards = _forwarding.Split('|');
		for(int i=0; i<forwards.Length; i++){
			if(forwards[i].StartsWith(target_lang)){
				_actions_to_do = forwards[i].Substring(forwards[i].IndexOf(',') + 1);
				_ProcessActionsToDo();
				return;
			}
		}

		throw new Exception("Pipe node id "+_this_node_id+" does not have a forward entry to handle the '"+target_lang+"' case!");
	}

	/// <summary>
	/// Pops one action, splits it on '$' into name and argument, runs it, then recurses while
	/// actions remain. "wait" and "choice" return early, so the rest of the queue resumes later.
	/// </summary>
	void _ProcessActionsToDo(){

		// extract one instruction, and store the rest in "remaining_forwards"
		int index = _actions_to_do.IndexOf(',');
		string this_instruction;
		if(index != -1){
			this_instruction = _actions_to_do.Substring(0, index);
			_actions_to_do = _actions_to_do.Substring(index + 1);
		} else {
			this_instruction = _actions_to_do;
			// The last action empties the queue, and the IsNullOrEmpty check below then ends the
			// chain.
			_actions_to_do = null;
		}

		string[] instruction_and_parameters = this_instruction.Split('$');
		
		// * FORWARDING INSTRUCTIONS
		switch(instruction_and_parameters[0]){
			case "go":
				// Passing this node's id lets the next node pick its "from$<this id>," entry. Any
				// actions left here still run immediately while the next node moves Gale.
				my_looping_audio.Play();
				int next_node = int.Parse(instruction_and_parameters[1]);
				pipes_array[next_node].GoToPipeNode(_this_node_id);
				break;
			
			case "exit":
				_ExitInteract();
				break;
			
			case "gis_pak":
				PT2.GIS_ProcessInstructions("GIS_PACK,"+instruction_and_parameters[1]);
				break;
			
			case "wait":
				// Invariant culture makes "0.5" parse the same in every locale. The remaining
				// queue resumes after the delay instead of now.
				float time_passed = float.Parse(instruction_and_parameters[1], System.Globalization.CultureInfo.InvariantCulture);
				LeanTween.delayedCall(time_passed, _ProcessActionsToDo);
				return;

			case "audio":
				float new_vol = float.Parse(instruction_and_parameters[1], System.Globalization.CultureInfo.InvariantCulture);
				DebugTexter.Inform("Tweaked AUDIO: "+new_vol);
				my_looping_audio.AdjustVolumeGradually(new_vol, 0.04f);
				break;
			
			case "choice":
				// Update appends the player's pick to the queue and restarts processing.
				_GoToCaptureInputMode(); // this breaks the chain of automatic forwarding
				return;

			default:
				throw new Exception("Unsupported Forwarding Language command encountered! Culprit: "+instruction_and_parameters[0]);
		}

		if(!string.IsNullOrEmpty(_actions_to_do)){
			_ProcessActionsToDo();
		}
    }

	// ********************************************************************************
	// ********************************************************************************

	public void GoToPipeNode(int from_node){
		// Travel time is distance divided by _base_speed, so 6 units at 12 takes 0.5 s, eased with
		// the type's tween. Forwarding is processed on arrival.
		Vector2 curr_pos = PT2.gale_script.GetTransform().position;
		float distance = Vector2.Distance(curr_pos, _center_point);
		float travel_time = distance / _base_speed;
		LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), _center_point, travel_time).setEase(_travel_tween);
		
		_from_node_id = from_node;
		_PrepGaleForTransit(GALE_ACTION.REACHING_PIPE, travel_time);
		LeanTween.delayedCall(travel_time, _ProcessForwardingInstructions);
	}
	
	/// <summary>
	/// Prepares the queue so Update can append one action. With "choice,audio$0.2", the queue
	/// becomes "audio$0.2,", then "audio$0.2,go$4" after an up press, so leftover actions run
	/// before the pick.
	/// </summary>
	void _GoToCaptureInputMode(){
		_DisplayBlinkingPrompts();

		if(string.IsNullOrEmpty(_actions_to_do)){
			_actions_to_do = string.Empty;
		} else {
			_actions_to_do += ",";
		}
		_capturing_input = true;
	}

	/// <summary>
	/// Shows an exclamation at the center when the node can be exited, and an arrow 2 units away
	/// for each direction that has a target. It also restarts the redisplay timer.
	/// </summary>
	void _DisplayBlinkingPrompts(){
		_wait_time = 0f;
		if(_user_exitable){	PT2.item_gen.DisplaySymbol(_center_point, DamageNumberLogic.SYMBOL.EXCLAMATION, DamageNumberLogic.DISPLAY_STYLE.BLINK_IN_PLACE); }
		if(_U != -1){	PT2.item_gen.DisplaySymbol(new Vector3(_center_point.x, _center_point.y + 2f, 0f), DamageNumberLogic.SYMBOL.ARROW_UP, DamageNumberLogic.DISPLAY_STYLE.BLINK_IN_PLACE);	}
		if(_D != -1){	PT2.item_gen.DisplaySymbol(new Vector3(_center_point.x, _center_point.y - 2f, 0f), DamageNumberLogic.SYMBOL.ARROW_DOWN, DamageNumberLogic.DISPLAY_STYLE.BLINK_IN_PLACE);	}
		if(_L != -1){	PT2.item_gen.DisplaySymbol(new Vector3(_center_point.x - 2f, _center_point.y, 0f), DamageNumberLogic.SYMBOL.ARROW_LEFT, DamageNumberLogic.DISPLAY_STYLE.BLINK_IN_PLACE);	}
		if(_R != -1){	PT2.item_gen.DisplaySymbol(new Vector3(_center_point.x + 2f, _center_point.y, 0f), DamageNumberLogic.SYMBOL.ARROW_RIGHT, DamageNumberLogic.DISPLAY_STYLE.BLINK_IN_PLACE);	}
	}

	/// <summary>
	/// Replaces the blinking prompts with a single growing, fading arrow at the chosen offset.
	/// Pneumatic types also play a launch sound.
	/// </summary>
	void _EmphasizeSelectionChoice(DamageNumberLogic.SYMBOL symbol, float x_offset, float y_offset){
		PT2.item_gen.RemoveAllDisplayNumbersAndSymbols();
		PT2.item_gen.DisplaySymbol(new Vector3(_center_point.x + x_offset, _center_point.y + y_offset, 0f), symbol, DamageNumberLogic.DISPLAY_STYLE.GROW_AND_FADE);
		switch(_profile){
			case PIPE_TYPE.PNEUMO_GATE:
			case PIPE_TYPE.PNEUMO_NODE:
				PT2.sound_g.PlayGlobalUncommonSfx("pipe_pneumo_tube_launch", 1f, 1.25f, 1);
				break;
		}
	}

	// ********************************************************************************
	// ********************************************************************************

	void Update(){
		// Runs only while a choice is pending. The checks go in order: exit, up, down, right,
		// left. The axes must be exactly 1 or -1, so a partial tilt is ignored.
		if(!_capturing_input){ return; }

		float up_down = PT2.director.control.UP_DOWN_AXIS;
		float left_right = PT2.director.control.LEFT_RIGHT_AXIS;

		// this makes for an inelegant if/elseif chain, but it works
		if(PT2.director.control.ATTACK_PRESSED && _user_exitable){
			// Consumes the press so nothing else also handles it.
			PT2.director.control.ATTACK_PRESSED = false;
			_capturing_input = false;
			_actions_to_do += "exit";
			PT2.item_gen.RemoveAllDisplayNumbersAndSymbols();
		} else if(up_down == 1f && _U != -1){
			_capturing_input = false;
			_actions_to_do += "go$"+_U;
			_EmphasizeSelectionChoice(DamageNumberLogic.SYMBOL.ARROW_UP, 0f, 2f);
		} else if(up_down == -1f && _D != -1){
			_capturing_input = false;
			_actions_to_do += "go$"+_D;
			_EmphasizeSelectionChoice(DamageNumberLogic.SYMBOL.ARROW_DOWN, 0f, -2f);
		} else if(left_right == 1f && _R != -1){
			_capturing_input = false;
			_actions_to_do += "go$"+_R;
			_EmphasizeSelectionChoice(DamageNumberLogic.SYMBOL.ARROW_RIGHT, 2f, 0f);
		} else if(left_right == -1f && _L != -1f){
			_capturing_input = false;
			_actions_to_do += "go$"+_L;
			_EmphasizeSelectionChoice(DamageNumberLogic.SYMBOL.ARROW_LEFT, -2f, 0f);
		}
		
		// A pick was appended, so the queue resumes. Otherwise the timer grows until the prompts
		// are redrawn.
		if(_capturing_input == false){ // that means one of the conditions above were true and are "captured"/processed
			_ProcessActionsToDo();
		} else {
			_wait_time += Time.deltaTime;
			if(_wait_time >= 4.1f){
				_DisplayBlinkingPrompts();
			}
		}
	}

	// ********************************************************************************
	// ********************************************************************************

	void OnTriggerEnter2D(Collider2D other){
		// Offers this node's box as an interaction target. It runs for whichever collider enters,
		// since other is not checked.
		PT2.gale_interacter.ScanForInteractSigns(_bc);
	}

	void OnTriggerExit2D(Collider2D other){
		// Clears the interaction target when any collider leaves.
		PT2.gale_interacter.ScanForInteractSigns(null);
	}
	
}
