/*
 * A reusable detector object that behaves as a weight switch, a one-shot tripwire, or a laser
 * shaped as a line or a box. One of the Initialize methods must run before use: each resets
 * leftover sprite state, picks a profile, stores two world-space detection points and may assign
 * StateFn, which FixedUpdate then calls on each physics step. The state functions query Physics2D
 * between those two points and report changes through _Trigger, which runs the stored command,
 * saves the object code for one-shot detectors and broadcasts puzzle messages. One-shot lasers and
 * tripwires clear StateFn once hit, then after a short delay spawn particles, trigger and recycle
 * the object.
 */
using UnityEngine;

public class MassCheckerLogic : MonoBehaviour {
    /// <summary>
    /// Selects the detection shape, animation and state function the object uses.
    /// </summary>
    private enum PROFILE {
        P1_REGULAR_WT_SWITCH,
        P1_TRIPWIRE,
        P1_LASER_LINE,
        P1_LASER_BLOCK,
        P2_DOME_SWITCH,
    }
	
	private PROFILE _profile;
	private int _puzzle_id;
	private Animator _anim;
    private SpriteRenderer _sprite;
	private Transform _transform;
	// additional reference to the Transform of _anim
	private Transform _graphic_transform;
	private string _gis_cmd;
	private string _object_code;
	/// <summary>
	/// For the laser block and the weight switch these are opposite corners of an OverlapArea box.
	/// For line lasers and tripwires they are the segment endpoints. Both delayed one-shot handlers
	/// also use them to place their particles.
	/// </summary>
	private Vector2 _collision_detect_pt_A;
	private Vector2 _collision_detect_pt_B;
    /// <summary>
    /// Called once per physics step by FixedUpdate. Setting it to null freezes all detection, which
    /// one-shot effects rely on while their delayed handler is pending.
    /// </summary>
    private System.Action StateFn = null;
	private bool _fire_once;
	/// <summary>
	/// Occupancy seen on the previous step. It is compared against the current check so that
	/// _Trigger fires only when the state changes, not on every step something stays inside.
	/// </summary>
	private bool _currently_depressed;
	private bool _reverse_switch;		// switch operates in reverse
    /// <summary>
    /// Sine phase in radians for the laser colour pulse, kept below 2π by subtracting 2π on wrap.
    /// </summary>
    private float _wait_time = 0f;
    /// <summary>
    /// Counts physics steps for laser blinking. Its initial value comes from the "intervals"
    /// instruction and offsets the first on-phase.
    /// </summary>
    private int _misc_counter;
    private int _laser_turn_on_time;
    private int _laser_turn_off_time;
    
    /// <summary>
    /// Caches components. It expects a child Animator with a SpriteRenderer on the same object, and
    /// every Initialize method depends on these references.
    /// </summary>
    void Awake() {
        _transform = transform;
		_anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
		_graphic_transform = _anim.transform;
	}
    
    #region Initialization
    
    /// <summary>
    /// Builds a box centred on the current position, e.g. width 4 and height 2 at (10,5) give
    /// corners (8,6) and (12,4). The scale is set to the same size so the sprite covers the
    /// detection box.
    /// </summary>
    public void InitializeLaserBlock(float laser_width, float laser_height, int puzzle_id, string instruction,
                                     string gis_cmd, string object_code, bool trigger_once) {
        _InitReset();
        
        _profile = PROFILE.P1_LASER_BLOCK;

        float half_width = 0.5f * laser_width;
        float half_height = 0.5f * laser_height;
        _collision_detect_pt_A = new Vector2(_transform.position.x - half_width, _transform.position.y + half_height);
        _collision_detect_pt_B = new Vector2(_transform.position.x + half_width, _transform.position.y - half_height);
        
        _transform.localScale = new Vector3(laser_width, laser_height, 1f);
        
        _InitCommons_LaserAttributes(puzzle_id, instruction, gis_cmd, object_code, trigger_once);
        
        _anim.SetInteger(GL.anim, 3);
        
        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,52");
    }
    
    public void InitializeLaserLine(string poly_points, int puzzle_id, string instruction, string gis_cmd,
                                    string object_code, bool trigger_once) {
        _InitReset();
        
        _profile = PROFILE.P1_LASER_LINE;
        // A thickness of 2 becomes the y scale, so line lasers look thicker than tripwires, which
        // use 1.
        _SetLineMassCheckerAtts(poly_points, 2f);
        _InitCommons_LaserAttributes(puzzle_id, instruction, gis_cmd, object_code, trigger_once);
        
        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,52");
        
        _anim.SetInteger(GL.anim, 2);
    }
    /// <summary>
    /// Runs once per physics step for both laser profiles. It blinks the sprite, tests for a player
    /// or enemy, and then either starts the one-shot alarm or pulses the colour and reports
    /// occupancy changes through _Trigger.
    /// </summary>
    private void _STATE_Laser() {
        
        // Blinking is active only when the on-time is non-zero. For example, with an on-time of 30
        // and an off-time of 60, the sprite shows for 30 steps and hides for 60.
        if (_laser_turn_on_time != 0) {
            _misc_counter++;
            if (_sprite.enabled) {
                if (_misc_counter >= _laser_turn_on_time) {
                    _misc_counter = 0;
                    _sprite.enabled = false;
                }
            }
            else {
                if (_misc_counter >= _laser_turn_off_time) {
                    _misc_counter = 0;
                    _sprite.enabled = true;
                }
            }
        }
        
        // While hidden the laser detects nothing and _currently_depressed keeps its last value, so
        // no release is reported until it becomes visible again.
        if (!(_sprite.enabled)) return;
        
        bool mass_check_passed = true;
        
        if (_profile == PROFILE.P1_LASER_LINE) {
            RaycastHit2D check_hit = Physics2D.Linecast(_collision_detect_pt_A, _collision_detect_pt_B,
                                                        GL.mask_PLAYER_ENEMY);
            if (check_hit)  mass_check_passed = false;
        }
        else {
            Collider2D check_hit = Physics2D.OverlapArea(_collision_detect_pt_A, _collision_detect_pt_B, 
                                                         GL.mask_PLAYER_ENEMY);
            if (check_hit)  mass_check_passed = false;
        }
        
        // The one-shot path plays the alarm, flashes red and doubles the scale. It then defers the
        // real trigger by 0.3 s to _FireOnceLaserTriggered.
        if (!mass_check_passed && _fire_once) {                 // alarm
        
            PT2.sound_g.PlayUncommonSfx("p1_laser_alarm_fireonce",                  // alarm
                                        _transform.position, 1.0f, 0.2f, GL.M_RandomPitch(1f, 0.1f), 0f);
            
            PT2.juicer.J_BCFlashAdvanced(_sprite, false,
                                         Color.clear, Color.red, 0.2f, 2);
            PT2.juicer.J_ColorLerp(_sprite, false, Color.red, Color.clear,
                                   0.1f, 0.2f, LeanTweenType.linear, null, false);
            PT2.juicer.J_ScaleShift(_transform, 2f * _transform.localScale, 0.1f, 0.2f);
        
            LeanTween.delayedCall(0.3f, _FireOnceLaserTriggered);

            StateFn = null;     // freeze it while doing the animation, otherwise it will play the alarm sfx a billion times
            
            return;
        }
        
        float max_time = 2 * Mathf.PI;
        
        // The phase advances at 2 rad/s when clear and 10 rad/s when blocked, so a blocked laser
        // pulses faster. While blocked, each wrap (about 0.63 s) replays the alarm loop.
        if (mass_check_passed)  _wait_time += 2f * Time.deltaTime;
        else                    _wait_time += 10f * Time.deltaTime;
        
        if (_wait_time > max_time) {
            if (!mass_check_passed)
                PT2.sound_g.PlayGlobalUncommonSfx("p1_laser_alarm_loop", 1f, 2f);   // alarm
            _wait_time -= max_time;
        }
        
        // t swings between 0.45 and 0.75, so the colour never reaches full transparency or full
        // opacity.
        float t = 0.6f + 0.15f * Mathf.Sin(_wait_time);
        _sprite.color = Color.Lerp(Color.clear, mass_check_passed ? Color.cyan : Color.red, t);
        
        if (mass_check_passed) {        // mass check passed --> untriggered
            if (_currently_depressed) {
                _currently_depressed = false;
                _Trigger(false);
            }
        }
        
        else {      // mass check failed --> trigger
            // Triggers only on the first blocked step. Later blocked steps just keep pulsing red
            // until the laser is clear again.
            if (_currently_depressed)  return;      // currently depressed --> give up
            
            _currently_depressed = true;
            _Trigger(true);
            PT2.sound_g.PlayUncommonSfx("p1_laser_alarm_touched",               // alarm
                                        _transform.position, 1.0f, 0.2f, GL.M_RandomPitch(1f, 0.1f), 0f);
            // Restarting the phase makes the alarm loop wait a full cycle after the touch sound.
            _wait_time = 0f;
        }
    }
    /// <summary>
    /// Drives the same cyan pulse as the clear-laser branch of _STATE_Laser but without any
    /// detection.
    /// </summary>
    private void _LasersPulsateColor() {
        
        float max_time = 2 * Mathf.PI;
        
        _wait_time += 2f * Time.deltaTime;
        
        if (_wait_time > max_time)  _wait_time -= max_time;
        
        float t = 0.6f + 0.15f * Mathf.Sin(_wait_time);
        _sprite.color = Color.Lerp(Color.clear, Color.cyan, t);
    }
    /// <summary>
    /// Places five particle bursts at fractions 0, 0.25, 0.5, 0.75 and 1 from A to B. For a laser
    /// block this runs along the box diagonal. The trigger happens only after the delayed effect.
    /// </summary>
    private void _FireOnceLaserTriggered() {
        for (int i=0; i<5; i++) {
            Vector3 pos = Vector3.Lerp(_collision_detect_pt_A, _collision_detect_pt_B, i/4f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, pos,
                                              1*3, GL.M_GetRandomVec2(0.5f), DIRECTION.NONE, "de5055");
        }
        
        _Trigger(true);
        
        gameObject.Recycle();
    }
    
    // fire-only-once
    public void InitializeTripWire(string poly_points, int puzzle_id, string gis_cmd, string object_code) {
        _InitReset();
        
        _profile = PROFILE.P1_TRIPWIRE;
        _SetLineMassCheckerAtts(poly_points, 1f);
        
        _puzzle_id = puzzle_id;
        _gis_cmd = gis_cmd;
        _object_code = object_code;
        _fire_once = true;
        
        _anim.SetInteger(GL.anim, 2);
        _sprite.color = GL.C_HexToColor("ffffff", 80);
        
        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,52");
        
        StateFn = _STATE_TripWire;
    }
    // assuming fire-only-once
    private void _STATE_TripWire() {
        RaycastHit2D pop = Physics2D.Linecast(_collision_detect_pt_A, _collision_detect_pt_B,
                                              GL.mask_PLAYER_LIFT_ENEMY_HITBOX);
        if (pop) {
            // Linecast returns only the first collider along the segment, so an ignored-tag object
            // nearer A hides anything behind it for that step.
            if (pop.collider.tag == GL.tag_ignore)  return;
			
			if (pop.collider.gameObject.layer == GL.num_layer_PLAYER) {
				PT2.gale_script.SendGaleCommand(GALE_CMD.TWEEN_SHAKE_ZERO, 0f);
			}
            
            PT2.sound_g.PlayUncommonSfx("p1_tripwire_snap", _transform.position, 1.0f, 0.2f, GL.M_RandomPitch(1f, 0.1f), 0f);

            PT2.juicer.J_ShakeZero(_sprite.transform, 0.2f, 1f/64f);
            
            Color flash_color = GL.C_HexToColor("ffffff", 100);
            _sprite.color = flash_color;
            PT2.juicer.J_BCFlashAdvanced(_sprite, false, Color.clear, flash_color, 0.2f, 2);
            
            StateFn = null;     // freeze it while doing the animation, otherwise it will play the alarm sfx a billion times
        
            LeanTween.delayedCall(0.2f, _FireOnceTripWireTriggered);    // relay event after shake animation
        }
    }
    /// <summary>
    /// Clouds go at the same five fractions along the wire. The camera rotation direction is chosen
    /// at random before triggering and recycling.
    /// </summary>
    private void _FireOnceTripWireTriggered() {
        for (int i=0; i<5; i++) {
            Vector3 pos = Vector3.Lerp(_collision_detect_pt_A, _collision_detect_pt_B, i/4f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, pos,
                                              -1, 0.5f * Vector2.one, DIRECTION.NONE);
        }
        
        PT2.camera_control.ActionRotate(0.125f, 1.5f, 1f, Random.value > 0.5f);

        _Trigger(true);
        
        gameObject.Recycle();
    }
    
    /// <summary>
    /// graphic_profile 0 or 1 selects the switch type, and any other value throws. The instruction
    /// value "reverse" inverts which event pressing and releasing send.
    /// </summary>
    public void InitializeWeightSwitch(int graphic_profile, int puzzle_id, string gis_cmd, string instruction,
                                       string ql_condition, string object_code, bool trigger_once) {
        _InitReset();
        
        if (graphic_profile == 0) {             // CLASSIC-type switch
            _profile = PROFILE.P1_REGULAR_WT_SWITCH;
        }
        else if (graphic_profile == 1) {        // DOME SWITCH
            _profile = PROFILE.P2_DOME_SWITCH;
        }
        else throw new System.Exception("Unrecognized 'graphic_profile' requested of weight switch!");
        
        _fire_once = trigger_once;
        _reverse_switch = instruction == "reverse";
        // A toggling switch starts from the saved condition. A one-shot switch uses the condition
        // if one is given; otherwise it starts pressed when its object code says it should not
        // spawn, so an already-used switch loads down and stays inert.
        if (!_fire_once) {
            _currently_depressed = PT2.save_file.QL_EvaluateExpression(ql_condition);
        }
        else {
            if (!string.IsNullOrEmpty(ql_condition)) {
                _currently_depressed = PT2.save_file.QL_EvaluateExpression(ql_condition);
            }
            else {
                _currently_depressed = !PT2.save_file.OC_ShouldISpawn(object_code);
            }
        }

        _puzzle_id = puzzle_id;
        _gis_cmd = gis_cmd;
        _object_code = object_code;
        _SetWeightSwitchProfile();
        
        GL.ResolveSpriteRenderOrder(_sprite, "fg_tiles,52");
    }
    /// <summary>
    /// For the classic switch, the position is lowered before the box is computed, so the box is a
    /// strip 0.875 wide and 0.0625 tall rising from the lowered position.
    /// </summary>
    private void _SetWeightSwitchProfile() {
        switch (_profile) {
        case PROFILE.P1_REGULAR_WT_SWITCH:
            _transform.position -= 0.5f * Vector3.up;    // fix height offset due to new collider setup
            _anim.SetInteger(GL.anim, _currently_depressed ? 1 : 0);
            _collision_detect_pt_A = new Vector2(_transform.position.x - 0.4375f, _transform.position.y + 0.0625f);
            _collision_detect_pt_B = new Vector2(_transform.position.x + 0.4375f, _transform.position.y);
            StateFn = _STATE_WeightSwitch;
            break;
        
        case PROFILE.P2_DOME_SWITCH:
            break;
        
        default:
            throw new System.Exception("Unimplemented Weight Switch Profile requested!");
        }
    }
    private void _PlayAnimation(bool depressed) {
        switch (_profile) {
        case PROFILE.P1_REGULAR_WT_SWITCH:
            _anim.SetInteger(GL.anim, depressed ? 1 : 0);
            break;
        
        case PROFILE.P2_DOME_SWITCH:
            break;
        
        default:
            throw new System.Exception("Unimplemented Animation requested of Weight Switch!");
        }
    }
    /// <summary>
    /// Polls the strip every physics step and reports presses and releases as edges, using
    /// _currently_depressed.
    /// </summary>
    private void _STATE_WeightSwitch() {
        // Once a one-shot switch is pressed it is never checked again, so it cannot be released.
        if (_fire_once && _currently_depressed)  return;        // abort if ONE-TIME SWITCH and already depressed
        
        Collider2D check_hit = Physics2D.OverlapArea(_collision_detect_pt_A, _collision_detect_pt_B,
                                                     GL.mask_PLAYER_ENEMY_LIFTABLE);
        GL.D_DrawRect(_collision_detect_pt_A, _collision_detect_pt_B, null, 0.1f);
        
        if (check_hit) {    // something is on the switch --> depress
            if (_currently_depressed)  return;        // already depressed --> give up
            
            _currently_depressed = true;
            _PlayAnimation(true);
            
            if (_fire_once) {
                PT2.camera_control.ActionShake(0.125f, 0.5f/16f, 2);
                PT2.sound_g.PlayUncommonSfx("weight_switch_pressed_forever",
                                            _transform.position, 1.0f, 0.2f, GL.M_RandomPitch(1f, 0.1f));
            }
            else    PT2.sound_g.PlayUncommonSfx("weight_switch_pressed",
                                                _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
            
            // A normal switch sends true on press and false on release, while a reverse switch
            // sends the opposite. A one-shot reverse switch therefore only ever sends FLIP_OFF.
            _Trigger(!_reverse_switch);
        }
        
        else {              // nothing is on the switch --> un-depress
            if (!_currently_depressed)  return;       // already un-depressed --> give up
            
            _currently_depressed = false;
            _PlayAnimation(false);
            
            PT2.sound_g.PlayUncommonSfx("weight_switch_unpressed",
                                        _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
            
            _Trigger(_reverse_switch);
        }
    }
    
    /// <summary>
    /// Clears visual state left by earlier use of this object, such as a sprite hidden by blinking,
    /// a stretched scale or a tinted colour. Each Initialize method calls it first.
    /// </summary>
    private void _InitReset() {
        _sprite.enabled = true;
        _transform.localScale = Vector3.one;
        _sprite.color = Color.white;
    }
    /// <summary>
    /// Reads the instruction as comma-separated tokens. "intervals,10,30,60" starts the counter at
    /// 10, so the laser hides after 20 steps, then cycles 60 off and 30 on. Fewer than three
    /// numbers after the token make the indexing throw, and non-integers make int.Parse throw.
    /// </summary>
    private void _InitCommons_LaserAttributes(int puzzle_id, string instruction, string gis_cmd, string object_code,
                                              bool trigger_once) {
        _puzzle_id = puzzle_id;
        _gis_cmd = gis_cmd;
        _object_code = object_code;
        _fire_once = false;
        _currently_depressed = false;
        
        _misc_counter = 0;
        _laser_turn_on_time = 0;
        _laser_turn_off_time = 0;
        
        _fire_once = trigger_once;
        
        if (!string.IsNullOrEmpty(instruction)) {
            string[] parts = instruction.Split(',');
            for (int i=0; i<parts.Length; i++) {
                if (parts[i] == "intervals") {
                    _misc_counter = int.Parse(parts[i+1]);
                    _laser_turn_on_time = int.Parse(parts[i+2]);
                    _laser_turn_off_time = int.Parse(parts[i+3]);
                    i += 3;
                }
            }
        }
        
        _wait_time = 0f;
        StateFn = _STATE_Laser;
    }
    /// <summary>
    /// Uses the first two parsed points as offsets from the current position, with y negated. The
    /// object is then moved to their midpoint, rotated along the segment and stretched to its
    /// length. For example, points (0,0) and (3,-4) from the origin give A=(0,0), B=(3,4), centre
    /// (1.5,2) and length 5.
    /// </summary>
    private void _SetLineMassCheckerAtts(string poly_points, float line_thickness = 1f) {
		Vector2[] poly = GL.P_ParsePolyLine(poly_points, 16f);
        
		_collision_detect_pt_A = new Vector2(_transform.position.x + poly[0].x, _transform.position.y - poly[0].y);
		_collision_detect_pt_B = new Vector2(_transform.position.x + poly[1].x, _transform.position.y - poly[1].y);
        
		_transform.position = Vector3.Lerp(_collision_detect_pt_A, _collision_detect_pt_B, 0.5f);
		float angle = GL.M_Vector2ToAngle(_collision_detect_pt_B - _collision_detect_pt_A);
		float distance = Vector2.Distance(_collision_detect_pt_A, _collision_detect_pt_B);
		
		_transform.eulerAngles = new Vector3(0f, 0f, angle);
		_transform.localScale = new Vector3(distance, line_thickness, 1f);
	}
    #endregion    
    
    /// <summary>
    /// true runs the command string at the current position. One-shot detectors also write their
    /// object code and send ACTIVATE, while others send FLIP_ON. false only sends FLIP_OFF. A
    /// puzzle id of -1 suppresses every broadcast.
    /// </summary>
    private void _Trigger(bool triggered) {
        if (triggered) {
            if (!string.IsNullOrEmpty(_gis_cmd))  PT2.GIS_ProcessInstructions(_gis_cmd, _transform.position);
            if (_fire_once) {
                PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);
                if (_puzzle_id != -1)  LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, PUZZLE_MSG.ACTIVATE);
            }
            else {
                if (_puzzle_id != -1)  LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, PUZZLE_MSG.FLIP_ON);
            }
        }
        else {
            if (_puzzle_id != -1)  LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, PUZZLE_MSG.FLIP_OFF);
        }
    }
    
	/// <summary>
	/// All step counts above (blink timing) are counted in these physics steps.
	/// </summary>
	private void FixedUpdate() {
        if (StateFn != null)  StateFn.Invoke();
	}
}
