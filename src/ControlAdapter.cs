/*
 * Reads Unity input every frame into public fields that the rest of the game polls instead of
 * calling Input directly. Each action combines a raw button KeyCode with a keyboard key. D-pad
 * fields are filled first in every mode. When the menu is active, the player fields are zeroed and
 * the MENU fields are filled; otherwise the MENU fields are zeroed and the player fields are
 * filled. The private _Debug methods and the dead-zone helpers only read these fields, so they see
 * values from this frame's Update.
 */
using UnityEngine;

public class ControlAdapter : MonoBehaviour
{
    /// <summary>
    /// Counts physics steps, not rendered frames. It is incremented in FixedUpdate and reset to 0
    /// in Update on a sprint press, and starts at 1000 so no press reads as recent at startup.
    /// </summary>
    public int num_frames_since_last_SPRINT_PRESSED = 1000 ;


    /// <summary>
    /// Stays non-NONE while any d-pad direction is active, which blocks the d-pad flags after their
    /// first frame.
    /// </summary>
    private DIRECTION _last_DPAD_dir = DIRECTION.NONE;
    private float _slow_down_speed = 8;


    //globally assessible inputs
    public bool JUMP_PRESSED, JUMP_HELD ;
    public bool ATTACK_PRESSED, ATTACK_HELD, ATTACK_RELEASED ;
    public bool TOOL_PRESSED, TOOL_HELD, TOOL_RELEASED ;
    public bool ALT_TOOL_PRESSED, ALT_TOOL_HELD, ALT_TOOL_RELEASED;
    public bool START_PRESSED;
    public bool SELECT_PRESSED;
    public float LEFT_RIGHT_AXIS;
    public float UP_DOWN_AXIS;
    public float TOOL_AXIS_LR;
    public float TOOL_AXIS_UD;

    public bool DPAD_UP, DPAD_DOWN, DPAD_LEFT, DPAD_RIGHT;
    public bool UP_PRESSED;


    /// <summary>
    /// Previous-frame d-pad and stick vertical values used for UP_PRESSED edge detection. They are
    /// updated only outside menus.
    /// </summary>
    private float _last_dpad_updown;
    private float _last_stick_updown;




    public bool SPRINT_HELD, SPRINT_PRESSED;
    public bool ZL_PRESSED, ZR_PRESSED;
    public bool GRAB_RELEASED, GRAB_PRESSED, GRAB_HELD;


    public bool debug_display_messages_allowed = true;



    //inputs for MENUS
    public bool MENU_START;
    public bool MENU_SWAP;
    public bool MENU_CONFIRM;
    public bool MENU_CANCEL;
    public float MENU_UP_DOWN_AXIS;
    public float MENU_LEFT_RIGHT_AXIS;
    public bool MENU_SCROLL_R;
    public bool MENU_SCROLL_L;

    /// <summary>
    /// Seconds since ZL last fired, used to limit ZL_PRESSED from the trigger axis.
    /// </summary>
    private float _debug_ZL_pressed_timer;

    /// <summary>
    /// Raw KeyCode values, each ORed with a keyboard key for the same action below.
    /// </summary>
    static KeyCode _A = (KeyCode)350;
    static KeyCode _B = (KeyCode)351;
    static KeyCode _X = (KeyCode)352;
    static KeyCode _Y = (KeyCode)353;
    static KeyCode _L = (KeyCode)354;
    static KeyCode _R = (KeyCode)355;
    static KeyCode _SELECT = (KeyCode)356;
    static KeyCode _START = (KeyCode)357;

    /// <summary>
    /// Runs once per physics step, so the counter's rate follows the fixed timestep rather than the
    /// frame rate.
    /// </summary>
    private void FixedUpdate()
    {
        this.num_frames_since_last_SPRINT_PRESSED++;
    }

    // Update is called once per frame
    void Update()
    {
        this.START_PRESSED = Input.GetKeyDown(_START) || Input.GetKeyDown(KeyCode.Return);
        this.SELECT_PRESSED = Input.GetKeyDown(_SELECT);


        float DR_LR = Input.GetAxis("dpad_LR");
        this.DPAD_LEFT = (DR_LR == -1 || Input.GetKeyDown(KeyCode.LeftArrow));
        this.DPAD_RIGHT = (DR_LR == 1 || Input.GetKeyDown(KeyCode.RightArrow));
        float DR_UD = Input.GetAxis("dpad_UD");
        this.DPAD_UP = (DR_UD == 1 || Input.GetKeyDown(KeyCode.UpArrow));
        this.DPAD_DOWN = (DR_UD == -1 || Input.GetKeyDown(KeyCode.DownArrow));
        this.TOOL_AXIS_LR = Input.GetAxis("ToolAxisLR");
        this.TOOL_AXIS_UD = Input.GetAxis("ToolAxisUD");


        // Each d-pad flag is true for one frame only. On the first frame any direction is active,
        // the flags stand and the direction is latched. Later frames clear all four flags until
        // every direction is released.
        if (this.DPAD_DOWN || this.DPAD_LEFT || this.DPAD_RIGHT || this.DPAD_UP)
        {
            if (this._last_DPAD_dir == DIRECTION.NONE)
            {
                //set the very first direction you were received
                if (this.DPAD_DOWN)
                {
                    this._last_DPAD_dir = DIRECTION.DOWN;
                }
                if (this.DPAD_UP)
                {
                    this._last_DPAD_dir = DIRECTION.UP;
                }
                if (this.DPAD_LEFT)
                {
                    this._last_DPAD_dir = DIRECTION.LEFT;
                }
                if (this.DPAD_RIGHT)
                {
                    this._last_DPAD_dir = DIRECTION.RIGHT;
                }
            }
            else
            {
                this.DPAD_DOWN = this.DPAD_LEFT = this.DPAD_RIGHT = this.DPAD_UP = false;
            }
        }
        else
        {
            this._last_DPAD_dir = DIRECTION.NONE;
        }



        if (PT2.menu.is_active)
        {
            // Clears the player inputs first, so gameplay code reading them while the menu is open
            // sees no input.
            this.SetAllPlayerInputsFalse();

            this.MENU_START = Input.GetKeyDown(_START) || Input.GetKeyDown(KeyCode.Return);
            this.MENU_SWAP = Input.GetKeyDown(_X) || Input.GetKeyDown(KeyCode.C);
            this.MENU_CONFIRM = Input.GetKeyDown(_A) || Input.GetKeyDown(KeyCode.D);
            this.MENU_CANCEL = Input.GetKeyDown(_B) || Input.GetKeyDown(KeyCode.S);
            this.MENU_LEFT_RIGHT_AXIS = Input.GetAxis("Horizontal");
            this.MENU_UP_DOWN_AXIS = Input.GetAxis("Vertical");
            this.MENU_SCROLL_R = Input.GetKeyDown(_R) ;
            this.MENU_SCROLL_L = Input.GetKeyDown(_L) ;
        }
        else
        {
            this.MENU_SWAP = this.MENU_CONFIRM = this.MENU_CANCEL = false;
            this.MENU_SCROLL_L = this.MENU_SCROLL_R = false;
            this.MENU_LEFT_RIGHT_AXIS = this.MENU_UP_DOWN_AXIS = 0;

            //PLAYER CONTROLS
            this.JUMP_PRESSED = Input.GetKeyDown(_B) || Input.GetKeyDown(KeyCode.S);
            this.JUMP_HELD = Input.GetKey(_B) || Input.GetKey(KeyCode.S);

            this.GRAB_PRESSED = Input.GetKeyDown(_R) || Input.GetKeyDown(KeyCode.R);
            this.GRAB_HELD = Input.GetKey(_R) || Input.GetKey(KeyCode.R);
            this.GRAB_RELEASED = Input.GetKeyUp(_R) || Input.GetKeyUp(KeyCode.R);

            this.TOOL_PRESSED = Input.GetKeyDown(_Y) || Input.GetKeyDown(KeyCode.F);
            this.TOOL_HELD = Input.GetKey(_Y) || Input.GetKey(KeyCode.F);
            this.TOOL_RELEASED = Input.GetKeyUp(_Y) || Input.GetKeyUp(KeyCode.F);

            this.ALT_TOOL_PRESSED = Input.GetKeyDown(_X) || Input.GetKeyDown(KeyCode.G);
            this.ALT_TOOL_HELD = Input.GetKey(_X) || Input.GetKey(KeyCode.G);
            this.ALT_TOOL_RELEASED = Input.GetKeyUp(_X) || Input.GetKeyUp(KeyCode.G);

            this.ATTACK_PRESSED = Input.GetKeyDown(_A) || Input.GetKeyDown(KeyCode.D);
            this.ATTACK_HELD = Input.GetKey(_A) || Input.GetKey(KeyCode.D);
            this.ATTACK_RELEASED = Input.GetKeyUp(_A) || Input.GetKeyUp(KeyCode.D);

            this.SPRINT_PRESSED = Input.GetKeyDown(_L) || Input.GetKeyDown(KeyCode.LeftShift);
            // The counter is reset here in Update but advanced in FixedUpdate.
            if (this.SPRINT_PRESSED == true)
            {
                this.num_frames_since_last_SPRINT_PRESSED = 0;
            }
            
            this.SPRINT_HELD = Input.GetKey(_L) || Input.GetKey(KeyCode.LeftShift);
            // Unlike ZL, ZR is true on every frame the trigger is fully in, not just the first.
            this.ZR_PRESSED = (Input.GetAxis("ZR") == 1);
            // The timer keeps running while ZL is not held, so a fresh full pull fires immediately
            // once more than 0.25 s have passed. Holding it fires at most once every 0.25 s.
            _debug_ZL_pressed_timer += Time.deltaTime;
            if (Input.GetAxis("ZL") == 1 && _debug_ZL_pressed_timer > 0.25f)
            {
                this.ZL_PRESSED = true;
                _debug_ZL_pressed_timer = 0;
            }
            else 
            {
                this.ZL_PRESSED = false;
            }
            // Space sets ZL_PRESSED regardless of the timer and does not reset it.
            if (Input.GetKeyDown(KeyCode.Space)) { this.ZL_PRESSED = true; } //to invoke Gale slo mo
            this.LEFT_RIGHT_AXIS = Input.GetAxis("Horizontal");
            this.UP_DOWN_AXIS = Input.GetAxis("Vertical");

            //_dpad_
            float dis_dpad = DR_UD - this._last_dpad_updown;
            float dist_stick = this.UP_DOWN_AXIS - this._last_stick_updown;
            this.UP_PRESSED = (DR_UD == 1 && dis_dpad > 0.5f) || (this.UP_DOWN_AXIS == 1 && dist_stick > 0.125f);
            this._last_dpad_updown = DR_UD;
            this._last_stick_updown = this.UP_DOWN_AXIS;
        }


    }
    /// <summary>
    /// Leaves the d-pad flags, the MENU fields and the ZL timer untouched.
    /// </summary>
    private void SetAllPlayerInputsFalse()
    {
        this.JUMP_PRESSED = this.JUMP_HELD = false;
        this.ATTACK_PRESSED = this.ATTACK_HELD = this.ATTACK_RELEASED = false;
        this.TOOL_PRESSED = this.TOOL_HELD = this.TOOL_RELEASED = false;
        this.ALT_TOOL_PRESSED = this.ALT_TOOL_HELD = this.ALT_TOOL_RELEASED = false;
        this.LEFT_RIGHT_AXIS = this.UP_DOWN_AXIS = 0;
        this.UP_PRESSED = false;
        this.SPRINT_HELD = this.SPRINT_PRESSED = false;
        this.ZL_PRESSED = this.ZR_PRESSED = false;
        this.GRAB_RELEASED = this.GRAB_PRESSED = this.GRAB_HELD = false;
    }


    /// <summary>
    /// Right sets time scale to 1 and left sets it to 0. Up doubles it and down halves it, so 1
    /// becomes 4 after two presses of up, while 0 stays 0 until right is pressed.
    /// </summary>
    private void _DebugTimeAbility()
    {
        if (this.DPAD_RIGHT)
        {
            if (Time.timeScale != 1)
            {
                Time.timeScale = 1;
                print("NEW TIME: = " + Time.timeScale);
            }

        }
        else if (this.DPAD_LEFT)
        {
            if (Time.timeScale != 0)
            {
                Time.timeScale = 0;
                print("NEW TIME: = " + Time.timeScale);

            }
        }
        else if (this.DPAD_UP)
        {
            Time.timeScale *= 2;
            print("NEW TIME: = " + Time.timeScale);
        }
        else if (this.DPAD_DOWN)
        {

            Time.timeScale /= 2;
            print("NEW TIME: = " + Time.timeScale);
        }





    }
    private void _DebugPowers()
    {

        // Only checked within the same frame, so ZR must be held fully while the other button goes
        // down.
        if (this.ZR_PRESSED && this.ALT_TOOL_PRESSED)
        {
            DebugTexter.Clear();
        }
        if (this.ZR_PRESSED && this.ATTACK_PRESSED)
        {
            // Flips the flag, clears the debug text, then reports the new state.
            this.debug_display_messages_allowed = this.debug_display_messages_allowed == false;
            DebugTexter.Clear();
            DebugTexter.Inform(debug_display_messages_allowed ? "Debug Messages ON" : "Debug Messages OFF", GL.orange_color, true, true);
        }


        //movement of Gale
        if (PT2.game_paused && this.ZL_PRESSED && this.IsControlStickDeadZone(0.05f) == false)
        {
            PT2.gale_script.GetTransform().position = PT2.gale_script.GetTransform().position + 0.05f * new Vector3(
                this.LEFT_RIGHT_AXIS, this.UP_DOWN_AXIS, 0
                );
        }
        // While paused with ZR held, Gale moves 0.5 times the stick every frame past a 0.2 dead
        // zone. The tool button spawns a wood object 2 units above Gale.
        if (PT2.game_paused && this.ZR_PRESSED)
        {
            if (this.IsControlStickDeadZone(0.2f) == false)
            {
                PT2.gale_script.GetTransform().position = PT2.gale_script.GetTransform().position + 0.5f * new Vector3(
                    this.LEFT_RIGHT_AXIS, this.UP_DOWN_AXIS, 0
                    );
            }


            if (this.TOOL_PRESSED)
            {
                PT2.level_builder.CreateObjectAtRuntime(LevelBuildLogic.RUNTIME_OBJ.P1_WOOD_L, PT2.gale_script.GetTransform().position + new Vector3(0, 2, 0), DIRECTION.NONE);
            }
            if (this.ALT_TOOL_PRESSED)
            {
                PT2.gale_script.DebugCommand(11); // set state idle: neither hero has this command
            }

        }

        // W held with 1 or 2 sends Gale debug codes 5 and 6.
        if (Input.GetKey(KeyCode.W))
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                DebugTexter.Inform("Set Gale Lifting Power = 4", GL.red_color);
                PT2.gale_script.DebugCommand(5);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                DebugTexter.Inform("Set Gale Lifting Power = 7", GL.red_color);
                PT2.gale_script.DebugCommand(6);
            }
        }
    }
    private void _DebugLights()
    {

        // L held with 1–4 picks one action. The else-if chain means only the lowest number pressed
        // that frame applies.
        if (Input.GetKey(KeyCode.L))
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                DebugTexter.Inform("Set Gale Sprite Material to AdaptiveLightsGroup", GL.red_color);
                PT2.gale_script.DebugCommand(0);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                DebugTexter.Inform("Set Gale Sprite Material to AlwaysBrightGroup", GL.red_color);
                PT2.gale_script.DebugCommand(1);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                DebugTexter.Inform("Set AdaptiveLightsGroup shader to SPRITES/DIFFUSE", GL.red_color);
                PT2.light_eng.SetLighting(RenderSettings.ambientLight, Color.white, LightEngine.LIGHTING.DIFFUSE);
            }
            else if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                DebugTexter.Inform("Set AdaptiveLightsGroup shader to SPRITES/DEFAULT", GL.red_color);
                PT2.light_eng.SetLighting(RenderSettings.ambientLight, Color.white, LightEngine.LIGHTING.UNLIT);
            }
        }
    }

    /// <summary>
    /// Returns true only when both axes are strictly under cut_off. for_menus takes priority over
    /// left_stick. With a cut_off of 0.2, axes of 0.15 and -0.19 count as dead, but -0.2 does not.
    /// </summary>
    public bool IsControlStickDeadZone(float cut_off = 0.2f, bool left_stick = true, bool for_menus = false)
    {

        if (for_menus)
        {
            return (Mathf.Abs(this.MENU_UP_DOWN_AXIS) < cut_off && Mathf.Abs(this.MENU_LEFT_RIGHT_AXIS) < cut_off);
        }


        if (left_stick)
        {
            return (Mathf.Abs(this.UP_DOWN_AXIS) < cut_off && Mathf.Abs(this.LEFT_RIGHT_AXIS) < cut_off);
        }
        return (Mathf.Abs(this.TOOL_AXIS_UD) < cut_off && Mathf.Abs(this.TOOL_AXIS_LR) < cut_off);
    }
    /// <summary>
    /// Tests a single axis against cut_off using the same menu, stick and axis precedence as
    /// IsControlStickDeadZone.
    /// </summary>
    public bool IsControlStickDeadZoneAxis(float cut_off = 0.2f, bool left_stick = true, bool left_right_axis = true, bool for_menu = false)
    {
        if (for_menu)
        {
            if (left_right_axis)
            {
                return (Mathf.Abs(this.MENU_LEFT_RIGHT_AXIS) < cut_off);
            }
            return (Mathf.Abs(this.MENU_UP_DOWN_AXIS) < cut_off);
        }


        if (left_stick)
        {
            if (left_right_axis)
            {
                return (Mathf.Abs(this.LEFT_RIGHT_AXIS) < cut_off);
            }
            return (Mathf.Abs(this.UP_DOWN_AXIS) < cut_off);
        }

        if (left_right_axis)
        {
            return (Mathf.Abs(this.TOOL_AXIS_LR) < cut_off);
        }
        return (Mathf.Abs(this.TOOL_AXIS_UD) < cut_off);
    }
}
