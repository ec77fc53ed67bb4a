using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

[DisallowMultipleComponent]
public class DirectorLogic : MonoBehaviour
// COMPONENT CONTROLLER
{
    // enumerators
    private enum GAME_STATE : int { PLAYER_CONTROLLED, NPC_TALKING }

    // members for controling the locations actor gets to access
    public string[] locations;   // which locations the player can access .. a list of their scene names

    // Control member for reading input
    public ControlAdapter control;

    // an internal timer for dealing with the dialog rendering speed
    private float _wait_time;

    // refernces to the dialoguer logics so the director can use them
    public DialoguerLogic dialoguer0; // dialoguer_logic is for NPCs
    public DialoguerLogic dialoguer1; // dialoguer_logic is for NPCs
    public DialoguerLogic dialoguer2; // dialoguer_logic is for NPCs

    // current dialoguer the is talking 
    private DialoguerLogic curr_dialoguer;
    
    // a pool of dialoguers, including the three hard set ones above
    private int dialoguer_index = -1;
    /// <summary>
    /// A pool of exactly three dialoguers. _GetNewDialoguer indexes it modulo 3.
    /// </summary>
    private DialoguerLogic[] dialoguers = new DialoguerLogic[3];

    // a map to store the names of spawned and registered actors in the scene
    public Dictionary<string, Transform> name_transform_map = new Dictionary<string, Transform>();

    // counter and array to keep track of lanched child action processes .. these run in parallel to the main dialogue
    private int _child_count = 0;
    private DialoguerLogic[] _child_processes = new DialoguerLogic[2];

    // action handling fields
    private int _num_choices;
    private int _choice_index;
    int[] _choice_goto_array = new int[10];
    string[] _choice_string_array = new string[10];
    private bool _in_CHOICE_mode;
    private bool _in_ACTIONS_mode;

    public bool is_directing;   // turned on and off by dialoguers to tell actor whether Gale should be contrllable by player

    public int goto_id = 0;

    public bool allow_player_interrupt;

    public SA_MoveNpcLogic sa_movenpc_prefab;
    public SA_SystemLogic sa_systems_prefab;
    public SA_BgTalkLogic sa_bgtalk_prefab;
    public SA_ControlCameraLogic sa_control_camera_prefab; 
    public SA_AnimateLogic sa_animator_prefab; 
    
    /// <summary>
    /// Each action queue has 10 fixed slots. A null slot is free.
    /// </summary>
    private IScriptAction[] _blocking_actions = new IScriptAction[10];
    private IScriptAction[] _non_blocking_actions = new IScriptAction[10];
    private string[] _queued_actions = new string[10];
    private string _on_done_do_string = null;

    private string[] CSV_SEPERATOR = {"||||"};
    private string[] CHOICE_SEPARATOR = {"||"};

    // flags indicating operational state of the diector
    public bool action_pause_in_effect = false; // hit stop
    private float _pause_time = 0f;             // hit stop value
    private bool _player_can_pause = true;      // used to lock out the pause menu

    private bool _is_SELECT_PAUSE = false;     // We pause either with TIME, and we pause with SELECT which is beyond TimeScale .. Using time, hitting Y on the slingshot can toggle us out. 

    // Use this for initialization
    void Awake()
    {
        dialoguer0.gameObject.SetActive(true);
        dialoguer1.gameObject.SetActive(true);
        dialoguer2.gameObject.SetActive(true);

        // The pool is filled from the three inspector references. Awake activates them first.
        dialoguers[0] = dialoguer0;
        dialoguers[1] = dialoguer1;
        dialoguers[2] = dialoguer2;

        // The ControlAdapter on this GameObject replaces whatever was assigned in the inspector.
        control = gameObject.GetComponent<ControlAdapter>();
        is_directing = false;

        // One pool per prefab is created here, so that the Spawn calls in the handlers can draw
        // from it.
        ObjectPoolExtensions.CreatePool<SA_MoveNpcLogic>(sa_movenpc_prefab);
        ObjectPoolExtensions.CreatePool<SA_SystemLogic>(sa_systems_prefab);
        ObjectPoolExtensions.CreatePool<SA_BgTalkLogic>(sa_bgtalk_prefab);
        ObjectPoolExtensions.CreatePool<SA_ControlCameraLogic>(sa_control_camera_prefab);
        ObjectPoolExtensions.CreatePool<SA_AnimateLogic>(sa_animator_prefab);
    }

    private void Start()
    {
        // "gale" is always present in the map, so name-based handlers such as MOVE_NPC can target
        // Gale. CleanNameTransformMap re-adds it after clearing.
        name_transform_map["gale"] = PT2.gale_script.GetTransform();
    }

    public void _LevelTransitionClean()
    {
        goto_id = 0;
        allow_player_interrupt = true;
    }

    // starts directing the dialogue line with the given id
    public void StartCommand(int speech_id, Transform npc_transform = null, bool take_control_away = true)
    {
        // With take_control_away false the line still opens, but Update will not advance it until
        // something sets is_directing.
        is_directing = take_control_away;
        string dialogue_data = DB.lines[speech_id];
        // A DB line is "codes||||text". The separator must be present, or index 1 is out of range.
        // Empty text marks a pure action line.
        string[] split_dialogue_components = dialogue_data.Split(CSV_SEPERATOR, StringSplitOptions.None);
        string codes = split_dialogue_components[0];
        string dir_text = split_dialogue_components[1];

        // a line without text is a pure action line
        if (dir_text == null || dir_text == String.Empty)
        {
            _in_ACTIONS_mode = true;
        }

        _ProcessTextAndCodes(dir_text, codes, npc_transform);
    }

    public void DisplayMapNameToScreen(string location_name)
    {
        // The map name opens as a non-directed bubble, so Update never advances it. ExitedMapNode
        // closes it.
        is_directing = false;
        string map_codes = "PROFILE,map;POS,0.5,0.6";
        _ProcessTextAndCodes(location_name, map_codes, null);
    }

    public void ExitedMapNode()
    {
        _CloseCurrDialoguer();
    }

    public void CleanNameTransformMap(bool regular_level_transition)
    {
        is_directing = false;
        name_transform_map.Clear();
        name_transform_map["gale"] = PT2.gale_script.GetTransform();
    }

    public void InformDirectorOfFinishedOperation(bool is_finished)
    {
        is_directing = !is_finished;
    }

    public bool DialoguersAreInOperation()
    {
        return curr_dialoguer != null;
    }

    // separated this out so I could include and process GIS codes 
    private void _ProcessTextAndCodes(string text, string all_code_string, Transform speaker, bool use_old_dialoguer = false, bool new_child_process = false, bool non_block = false)
    {
        // Child calls keep the parent's setting. SPAWN has already turned it off.
        if (!new_child_process)
        {
            // this will auto set false if we have a timer or player needs to hurry up dialogue
            allow_player_interrupt = true; 
        }

        // Non-blocking runs, from RUN_SEPARATE or ON_DONE follow-ups, must not clear the main
        // dialogue's pending goto_id.
        if (!non_block)
        {
            goto_id = 0;
        }

        _in_CHOICE_mode = false;

        // OBTAIN VALUES FOR DIALOGUE PROCESSING
        bool name_provided = false;
        string appearence = "normal"; // default profile
        float pos_x = -1;
        float pos_y = -1;
        float auto_delay = 0f;
        float auto_close = 0f;
        string voice_file_name = null; // default to no voice
        float pitch = 1f; // default to normal pitch
        Transform temp_speaker = null;
        Color text_color = Color.white;
        Color bubble_color = Color.black;

        float text_bubble_width = 0;

        string[] all_codes = all_code_string.Split(';');

        bool new_goto = false;
        bool processed_delay = false;

        foreach (string code in all_codes)
        {
            // perform the instruction given
            string[] args = code.Split(',');
            switch (args[0]) // first part of the split is the code, in the with, does ... things
            {
                case "GO": // jump our pointer to another dialogue line
                    // if action arguments have been put after the GO statement we half to throw this
                    if (new_goto)
                    {
                        // GO after a matched GOIF_LATE would overwrite its goto_id, so that order
                        // is rejected.
                        throw new Exception("'GO' Script Action instruction must occur before 'GOIF_LATE'!");
                    }

                    goto_id = DB.GetLine(args[1]);
                    break;
                case "GOIF_FAST":
                case "GOIF_LATE":
                    // Both GOIF keywords are nine characters, so after the separator at index 9
                    // the target line id runs from index 10 up to the first '|', and the
                    // expression is everything after it. For example "GOIF_LATE,42|expr" yields id
                    // 42 and expression "expr". The raw code is cut here rather than args, so a
                    // comma inside the expression does not break it.
                    int split_index = code.IndexOf('|');
                    string expression = code.Substring(split_index + 1);

                    if (PT2.save_file.QL_EvaluateExpression(expression))
                    {
                        int goto_line = Int32.Parse(code.Substring(10, split_index - 10));

                        if (args[0] == "GOIF_LATE")
                        {
                            new_goto = true;
                            goto_id = goto_line; // we will load this later, but say we have this script
                        }
                        else
                        {
                            // 'FAST' means we jump RIGHT AWAY and open the new dialogue. The drawback is that any LATE
                            // instructions will not hit

                            // if a test comes back TRUE, we load the new line of dialogue right away
                            string dialoguer_line = DB.lines[goto_line];
                            string[] split_components = dialoguer_line.Split(CSV_SEPERATOR, StringSplitOptions.None);

                            // RESURSIVE CALL FOR FAST BRANCH : don't loop if expression test fails!
                            _ProcessTextAndCodes(split_components[1], split_components[0], speaker, true, false);
                            return;
                        }
                    }

                    break;
                case "ANIMATE":
                    this._HandleSA_Animate(args, non_block);
                    break;
                case "CUTSCENE_START":
                    this._HandleSA_Art(args, true);
                    break;
                case "CUTSCENE_END":
                    this._HandleSA_Art(args, false);
                    break;

                case "AUTO_CLOSE":
                    allow_player_interrupt = false;
                    auto_close = Single.Parse(args[1]);
                    break;
                case "AUTO_LOCK":
                    if (new_child_process)
                    {
                        throw new Exception("A child process can not be 'AUTO_LOCKED' since child processes cannot listen for player input"); 
                    }

                    if (processed_delay) {
                        throw new Exception("Can't do a 'DELAY' and an 'AUTO_LOCK' together in the same line. They conflict and overwrite eachother. Just use DELAY in this case."); 
                    }

                    // in AUTO LOCK we keep rendering the same text and don't auto close
                    allow_player_interrupt = false;

                    // a tiny delay ensures we don't auto close the dialogue, it stays open no matter what
                    auto_delay = 0.001f; 
                    processed_delay = true;

                    break;
                
                case "CHOICE":
                    _choice_string_array = text.Split(CHOICE_SEPARATOR, StringSplitOptions.None);
                    _num_choices = args.Length - 1; // subtract 1 because the first argument is the command keyword
                    
                    if (_num_choices != _choice_string_array.Length - 1)
                    {
                        throw new Exception("Dialogue CHOICE error : Number of GOTO branches must match number of dialogue choices");
                    }

                    for (int i = 0; i < _num_choices; i++)
                    {
                        _choice_goto_array[i] = int.Parse(args[i + 1]);    
                    }

                    _choice_index = 0;
                    // The line's text is replaced by the rendered menu, with the first option
                    // highlighted.
                    text = _RenderChoicesText();
                    _in_CHOICE_mode = true;

                    // for CHOICE dialogues, unless we're stated, we want the speaker to be Gale so we
                    // can have a target reticle and control Gale talking to other characters.
                    // remember that CHOICE dialogues only make sense when the player is controlling Gale
                    if (!name_provided)
                    {
                        temp_speaker = PT2.gale_script.GetTransform();
                    }
                    break;

                case "CLEAR_SA":
                    this._HandleSA_Clear(args);
                    break;

                case "CLOSE_ALL_DIALOGUE":
                    // use this only if you really nede to
                    CloseAllDialoguers(); // forcefully close dialogue first!
                    // The line is processed with use_old_dialoguer true, but curr_dialoguer was
                    // just cleared, so it falls back to a fresh bubble. The return skips every
                    // code after this one.
                    string close_line = DB.lines[Int32.Parse(args[1])];
                    string[] close_components = close_line.Split(CSV_SEPERATOR, StringSplitOptions.None);
                    _ProcessTextAndCodes(close_components[1], close_components[0], speaker, true);
                    return;
                case "COLOR_BUBBLE":
                    if (args.Length > 2)
                    {
                        throw new Exception("'COLOR_BUBBLE' expects only one argument. Check semicolon is used to end statement."); 
                    }

                    bubble_color = PT2.GIS_ParseColor(args[1]);
                    break;
                case "COLOR_TEXT":
                    if (args.Length > 2)
                    {
                        throw new Exception("'COLOR_TEXT' expects only one argument. Check semicolon is used to end statement."); 
                    }

                    text_color = PT2.GIS_ParseColor(args[1]);
                    break;

                case "DELAY":
                    allow_player_interrupt = false;
                    auto_delay = Single.Parse(args[1]);
                    processed_delay = true;
                    break;
                case "DIRECT_PLAYER": 
                    is_directing = true; 
                    break;
                case "FLIP_NPC": 
                    this._HandleSA_FlipNpc(args, non_block);
                    break;
                case "GIS":
                    string instruction_section = code.Substring(4);
                    PT2.GIS_ProcessInstructions(instruction_section, Vector3.zero);
                    break;
                case "GROUND_NPC":
                    this._HandleSA_Ground(args, non_block);
                    break;
                case "JUMP_NPC":
                    this._HandleSA_JumpNpc(args, non_block);
                    break;
                case "MOVE_CAMERA": 
                    this._HandleSA_MoveCamera(args, non_block);
                    break;
                case "MOVE_NPC":
                    this._HandleSA_MoveNpc(args, non_block);
                    break;
                case "OWNER":
                    if (args[1] == "gale")
                    {
                        temp_speaker = PT2.gale_script.GetTransform();
                    }
                    else if (args[1] == "new")
                    {
                        // "new" closes the open bubble, so the next text opens a fresh one even
                        // for the same speaker.
                        if (curr_dialoguer != null)
                        {
                            curr_dialoguer.Exit();
                        }
                        curr_dialoguer = null;
                        use_old_dialoguer = false;
                    }
                    else if (args[1] == "none") {
                        speaker = null; 
                    }
                    else
                    {
                        // The name must already be registered in name_transform_map, or the
                        // Dictionary indexer throws.
                        temp_speaker = name_transform_map[args[1]];
                    }

                    name_provided = true;
                    break;
                case "POS":
                    pos_x = Single.Parse(args[1]);
                    pos_y = Single.Parse(args[2]);
                    break;
                case "PROFILE":
                    appearence = args[1];
                    break;
                case "SHORT_HOP":
                    this._HandleSA_ShortHop(args, non_block);
                    break;
                case "SHORT_WALK":
                    this._HandleSA_ShortWalk(args, non_block);
                    break;
                case "TXT_BOX_WIDTH":
                    text_bubble_width = Single.Parse(args[1]);
                    break;
                case "VOICE":
                    voice_file_name = args[1];
                    if (args.Length > 2)
                    {
                        pitch = Single.Parse(args[2]);
                    }
                    break;
                case "WAIT":
                    this._HandleSA_Wait(args, non_block);
                    break;

                // spawning processes
                case "BG_TALK":
                    // BG_TALK consumes the text, so no main bubble opens for this line. When it is
                    // blocking, actions mode lets Update advance without a button press.
                    this._HandleSA_BgTalk(args, text, non_block);
                    text = null;

                    _in_ACTIONS_mode = !non_block;
                    break;

                // ON_DONE switches the rest of this line to the non-blocking queue. Each action
                // added after it appends its queue slot index to _on_done_do_string, and a later
                // DO appends the target line id and queues the whole string. For example
                // "ON_DONE;MOVE_NPC,bob,x=3;WAIT,1;DO,57" with slots 0 and 1 free queues "0,1,57".
                // ON_DONE must come before the actions it should collect.
                case "ON_DONE":
                    _on_done_do_string = string.Empty;
                    non_block = true;
                    break;
                case "DO":
                    _on_done_do_string += args[1];
                    this._AddOnDoneStringToQueue();
                    break;

                case "RUN_SEPARATE":
                    // make a copy of current GOTO destination since the call will reassign it
                    int goto_copy = goto_id;
                    int line_number = Int32.Parse(args[1]);
                    string[] line_to_process = (DB.lines[line_number]).Split(CSV_SEPERATOR, StringSplitOptions.None);
                    this._ProcessTextAndCodes(line_to_process[1], line_to_process[0], null, false, false, true); // pass famous nulls for pure action call
                    goto_id = goto_copy; // restore back to root process
                    break;

                case "SPAWN":
                    // make a copy of current GOTO destination since Spawn call will reassign it
                    int goto_copy2 = goto_id;

                    // The parent stops accepting hurry-up input while it has a child. The child
                    // reads no input of its own.
                    allow_player_interrupt = false; // child processes cant accept play input
                    int line_number2 = Int32.Parse(args[1]);
                    string dialogue_data = DB.lines[line_number2];
                    string[] split_dialogue_components = dialogue_data.Split(CSV_SEPERATOR, StringSplitOptions.None);
                    // A child call passes non_block false, which resets goto_id at the top, so the
                    // copy above is needed to keep the parent's destination.
                    _ProcessTextAndCodes(split_dialogue_components[1], split_dialogue_components[0], null, false, true, false); // new_child_process will ensure false 
                    goto_id = goto_copy2;

                    break;

                default:
                    // An empty segment, for example from a trailing ';', is ignored.
                    if (args[0] != string.Empty)
                    {
                        throw new Exception("Unrecognized Script Action command found: " + String.Join(",", args));
                    }
                    break;
            }
        }

        // Gale is assinged by default if no OWNER code is given
        // but this logic needs to be here in case OWNER is used twice
        // in the same dialogue .. it works!
        if (use_old_dialoguer)
        {
            if (curr_dialoguer == null)
            {
                use_old_dialoguer = false;
            }
            else
            {
                Transform owner = curr_dialoguer.owner_transform;
                if (temp_speaker != null)
                {
                    if (temp_speaker == owner)
                    {
                        use_old_dialoguer = true;
                    }
                    else if (temp_speaker != owner)
                    {
                        use_old_dialoguer = false;
                        speaker = temp_speaker;
                    }
                }
                else
                {
                    use_old_dialoguer = true;
                }
            }
        }
        else
        {
            use_old_dialoguer = false;
        }
        
        // make sure speaker is most recent owner
        if (temp_speaker != null)
        {
            speaker = temp_speaker;
        }

        if (!String.IsNullOrEmpty(text))
        {
            DialoguerLogic dialoguer = null;
            // STYLE STATEMENTS IN RESPONSE TO CODES ADD TEXT AND ATTRIBUTES TO EXISTING DIALOGUE OR OPEN NEW DIALOGUE
            // the reason we sepereate spawned processes like SPAWN and RUN_SEPARATE, is because these processes cannot
            // destroy the current dialoguer, so it takes DirectorLogic and new_child_process to spawn these spawn's dialoguers
            // and they are respresent by _child_process and _child_count in this class. 
            if (new_child_process)
            {
                // A child gets its own pooled dialoguer and never becomes curr_dialoguer, so it
                // cannot close the parent's bubble. It is closed only through _CloseChildren or
                // CloseAllDialoguers.
                dialoguer = _GetNewDialoguer(); // overrides speaker given in text, but we already checked above while running codes
                dialoguer.SetAppearance(appearence);
                dialoguer.SetOwnerAndPosition(speaker, pos_x, pos_y);

                // dialoguers are closed differently so we need to keep track of children
                _AddChildProcess(dialoguer);
            }
            else if (!use_old_dialoguer)
            {
                // because we use the same text buble multiple times, the previous
                // dialoguer has to exit before the next one opens, otherwise
                // you get two bubbles up on top of each other.
                if (curr_dialoguer != null)
                {
                    curr_dialoguer.Exit();
                }

                // Associate current dialoguer with reference of DialoguerLogic
                curr_dialoguer = _GetNewDialoguer();
                dialoguer = curr_dialoguer;
                curr_dialoguer.SetAppearance(appearence);

                // if pos_x or pos_y remains at their initial value (-1) dialoguer will
                // know to use default transform for current owner of dialogue object
                dialoguer.SetOwnerAndPosition(speaker, pos_x, pos_y);
            }
            else
            {
                dialoguer = curr_dialoguer; // -> AddText() 
            }

            // Send all parsed attributes to the dialoguer
            dialoguer.SetAttributes(text, use_old_dialoguer, text_color, bubble_color, auto_delay, auto_close, voice_file_name, pitch, text_bubble_width);

            // UI elements render in hierarchy order, so moving the bubble to the last sibling
            // draws it above the other bubbles.
            dialoguer.text_bubble.transform.SetAsLastSibling();
            dialoguer.Fire();
        }
    }

    // gets a new dialoguer.
    private DialoguerLogic _GetNewDialoguer()
    {
        // Round-robin over the three dialoguers, skipping any that is busy with a background talk.
        // The search starts one past the last index, for example from 2 it checks 0, then 1, then
        // 2, and the chosen index is saved as the new last index. The initial -1 makes the first
        // pick index 0.
        dialoguer_index = (dialoguer_index + 1) % 3;
        for (int i = 0; i < 3; i++)
        {
            bool is_performing_bg_talk = dialoguers[(dialoguer_index + i) % 3].performing_bg_talk;
            if (!is_performing_bg_talk)
            {
                // since BG_TALK dialogues look through director's curr_dialoguer for gale,
                // we have to save the index where we stopped looking as the current dialoguer
                dialoguer_index = (dialoguer_index + i) % 3;
                return dialoguers[dialoguer_index];
            }
        }

        // ends up returning whatever the original value was if we can't find one.
        // We don't expect three background dialogues to be happening
        // at the same time. 
        return dialoguers[dialoguer_index];
    }

    /// <summary>
    /// Only two child slots exist. A third SPAWN before the children are closed indexes past the
    /// array.
    /// </summary>
    private void _AddChildProcess(DialoguerLogic dialoguer)
    {
        _child_processes[_child_count] = dialoguer;

        _child_count++;
    }

    private void _CloseChildren() {

        for (int i = 0; i < _child_processes.Length; i++)
        {
            if (_child_processes[i] != null)
            {
                _child_processes[i].Exit();
                _child_processes[i] = null;
            }
        }

        _child_count = 0;
    }

    private void _CloseCurrDialoguer()
    {
        if (curr_dialoguer != null)
        {
            curr_dialoguer.Exit();
            curr_dialoguer = null;
        }
    }

    public void CloseAllDialoguers()
    {
        DebugTexter.Inform("CLOSED ALL DIALOGUERS!", GL.red_color); 
        // References are dropped first, and then every active dialoguer is exited, including ones
        // running background talks.
        curr_dialoguer = null;

        for (int i = 0; i < _child_processes.Length; i++)
        {
            _child_processes[i] = null;
        }

        _child_count = 0;

        // these calls will close all currently open dialoguers
        if (this.dialoguer0.isActiveAndEnabled) { this.dialoguer0.Exit(); }
        if (this.dialoguer1.isActiveAndEnabled) { this.dialoguer1.Exit(); }
        if (this.dialoguer2.isActiveAndEnabled) { this.dialoguer2.Exit(); }

    }

    // INTERFACING WITH DialoguerLogic ------------------------------------------------------

    private bool _CurrDialoguerIsFinished()
    {
        // No open bubble counts as finished, so a line can advance once its blocking actions are
        // done even after its bubble was closed.
        if (curr_dialoguer == null)
        {
            // This makes this logic extremely permissive. As long as blocking have executed and
            // we don't have a reference to a finished dialoguer, we say we are finished.
            // We switched this because we want to be able to formally close childless parent
            // DialoguerLogics before jumping to the new line, which is the case when clearing
            // two zoomed in dialogues.
            return true;
        }

        return curr_dialoguer.is_finished;
    }

    /// <summary>
    /// Returns false as soon as any action is still running. FINISHED actions seen before that
    /// point are already recycled. LAST_ACTION actions get their final instruction only once no
    /// action is running. For example [FINISHED, LAST_ACTION, running] recycles slot 0, keeps slot
    /// 1 and returns false. An empty queue returns true.
    /// </summary>
    private bool _BlockingActionsAreDone()
    {
        int _execute_count = 0;
        
        for (int i = 0; i < _blocking_actions.Length; i++)
        {
            if (_blocking_actions[i] != null)
            {
                ScriptActionStatus status = _blocking_actions[i].GetStatus();
                switch (status)
                {
                    case ScriptActionStatus.FINISHED:
                        _blocking_actions[i].RecycleMe();
                        _blocking_actions[i] = null;
                        break;
                    case ScriptActionStatus.LAST_ACTION:
                        _execute_count++;
                        break;
                    default:
                        return false;
                }
            }
        }

        // in order to break the ScriptAction chains, we have to run the last instruction before
        // cleaning the element up.
        if (_execute_count > 0)
        {
            for (int i = 0; i < _blocking_actions.Length; i++)
            {
                if (_blocking_actions[i] != null)
                {
                    _blocking_actions[i].ExecuteLastInstruction();
                    _blocking_actions[i].RecycleMe();
                    _blocking_actions[i] = null;
                }
            }
        }

        return true;
    }

    // The purpose of this is to allow a MoveableScriptAction to inform the DirectorLogic
    // that it is done.
    public void BroadcastToPendingBlockingActions(IScriptActionMoveable _finished_sa_moveable)
    {
        for (int i = 0; i < _blocking_actions.Length; i++)
        {
            if (_blocking_actions[i] != null)
            {
                if (_blocking_actions[i].GetStatus() == ScriptActionStatus.LAST_ACTION)
                {
                    if (_finished_sa_moveable == _blocking_actions[i].Get_SA_Subject())
                    {
                        _blocking_actions[i].ExecuteLastInstruction();
                        _blocking_actions[i].RecycleMe();
                        _blocking_actions[i] = null;
                    }
                }
            }
        }
    }

    // a dev option to look at pending and launched actions in the director
    public void InfoDump()
    {
        DebugTexter.Clear();

        string _message = "<size=16>BLOCKING ACTIONS</size>\n<size=15>";
        for (int i = 0; i < _blocking_actions.Length; i++)
        {
            IScriptAction action = _blocking_actions[i];
            if (action == null)
            {
                _message += i + " : " + "\n";
            }
            else
            {
                _message += i + " : " + action.Get_SA_GameObject().name + "\n";
            }
        }
        _message += "</size>";

        DebugTexter.Inform(_message, GL.red_color);

        string _blocking_message = "<size=16>NON BLOCKING ACTIONS</size>\n<size=15>";
        for (int i = 0; i < _non_blocking_actions.Length; i++)
        {
            IScriptAction action = _non_blocking_actions[i];
            if (action == null)
            {
                _blocking_message += i + " : " + "\n";
            }
            else
            {
                _blocking_message += i + " : " + action.Get_SA_GameObject().name + "\n";
            }
        }
        _blocking_message += "</size>";

        DebugTexter.Inform(_blocking_message, GL.green_color);

        string _queued_message = "<size=16>SLEEPING ACTIONS</size>\n<size=15>";
        for (int i = 0; i < _queued_actions.Length; i++)
        {
            _queued_message += i + " : " + _queued_actions[i] + "\n";
        }
        _queued_message += "</size>";

        DebugTexter.Inform(_queued_message, GL.blue_color);
    }

    // check to see if the onDone for a non-blokcing script actions can be issued (if they are all compelte)
    public void AlertNonBlockingActionFinished() {
        bool[] _actions_complete = new bool[10]; // default false

        for (int i = 0; i < _non_blocking_actions.Length; i++) {
            if (_non_blocking_actions[i] != null) {
                ScriptActionStatus curr_status = _non_blocking_actions[i].GetStatus();
                
                if (curr_status == ScriptActionStatus.FINISHED) {
                    _actions_complete[i] = true;
                }
            }
        }

        bool[] _executed_actions = new bool[10]; // default false
        // find any queued ScriptAction string
        for (int i = 0; i < _queued_actions.Length; i++) {
            string q_string = _queued_actions[i];
            if (q_string != null)
            {
                bool all_complete = true;

                string[] components = q_string.Split(',');

                // note that the last component is actually the gotoID that this thing needs to go to
                for (int j = 0; j < components.Length - 1; j++) {
                    int q_index = int.Parse(components[j]);
                    _executed_actions[q_index] = true;
                    if (_actions_complete[q_index] == false) {
                        all_complete = false; 
                    }
                }

                if (all_complete) {
                    for (int j = 0; j < components.Length - 1; j++) {
                        int q_index = int.Parse(components[j]);
                        _non_blocking_actions[q_index].RecycleMe();
                        _non_blocking_actions[q_index] = null; 
                    }

                    // get saved goto id and goto
                    int goto_id = int.Parse(components[components.Length - 1]);
                    string[] line_to_process = (DB.lines[goto_id]).Split(CSV_SEPERATOR, StringSplitOptions.None);
                    this._ProcessTextAndCodes(line_to_process[1], line_to_process[0], null, false, false, true ); // pass famous nulls for pure action call

                    // free up queue allotment
                    _queued_actions[i] = null; 

                    return; 
                }
            }
        }

        // Recycle Any Completed ScriptActions not Issuing New Actions
        for (int i = 0; i < _executed_actions.Length; i++) {
            if (_actions_complete[i] == true && _executed_actions[i] == false) {
                _non_blocking_actions[i].RecycleMe();
                _non_blocking_actions[i] = null; 
            }
        }
    }

    // stores the collected ON_DONE / DO string in a free queue slot
    private void _AddOnDoneStringToQueue()
    {
        // Nothing was collected after ON_DONE, so nothing is queued.
        if (_on_done_do_string == null || _on_done_do_string == string.Empty)
        {
            _on_done_do_string = null;
            return;
        }

        for (int i = 0; i < _queued_actions.Length; i++)
        {
            if (_queued_actions[i] == null)
            {
                _queued_actions[i] = _on_done_do_string;
                _on_done_do_string = null;
            }
        }
    }

    private void _AddScriptAction(IScriptAction script_action, bool non_block)
    {
        // Each queue holds 10 slots, and a full queue throws. For non-blocking actions, the slot
        // index is recorded for a pending ON_DONE.
        IScriptAction[] action_queue = (non_block) ? _non_blocking_actions : _blocking_actions;

        for (int i = 0; i < action_queue.Length; i++)
        {
            if (action_queue[i] == null)
            {
                action_queue[i] = script_action;

                if (non_block && _on_done_do_string != null)
                {
                    _on_done_do_string += i + ","; 
                }

                return;
            }
        }

        if (non_block)
        {
            throw new Exception("Exceeded Limit of 10 Script Actions in NON-Blocking Actions Queue");
        }

        throw new Exception("Exceeded Limit of 10 Script Actions in Blocking Actions Queue");
    }

    // These are called in _ProcessTextAndCodes above
    private void _HandleSA_Animate(string[] command_args, bool non_block)
    {
        string actor_in_name = command_args[1];
        IScriptActionMoveable actor_to_move = (name_transform_map[actor_in_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable);

        // animation information
        string[] anim_info = command_args[2].Split('=');
        string upper_cycle = anim_info[0];
        // "walk=idle" gives upper cycle "walk" and lower cycle "idle". A single name leaves the
        // lower cycle null.
        string lower_cycle = (anim_info.Length > 1) ? anim_info[1] : null;

        FACING_BEHAVIOR face = FACING_BEHAVIOR.AUTO;
        float animation_speed_scalar = 1f;

        if (command_args.Length >= 4)
        {
            for (int i = 3; i < command_args.Length; i++)
            {
                string[] arg = command_args[i].Split('=');
                string setting = arg[0];
                switch (setting)
                {
                    case "face":
                        // An unrecognised face value leaves the facing at AUTO.
                        if (arg[1] == "left")
                        {
                            face = FACING_BEHAVIOR.FACE_LEFT;
                        }
                        else if (arg[1] == "right")
                        {
                            face = FACING_BEHAVIOR.FACE_RIGHT;
                        }
                        else if (arg[1] == "none")
                        {
                            face = FACING_BEHAVIOR.NONE;
                        }
                        break;
                    case "spd":
                        animation_speed_scalar = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new Exception("Unrecognized attribute for 'ANIMATE' command! Culprit: " + arg[0]);
                }
            }
        }
        
        SA_AnimateLogic flip_animation = ObjectPoolExtensions.Spawn<SA_AnimateLogic>(this.sa_animator_prefab);
        flip_animation.Initialize_OneTwoStepAnimationSA(non_block, actor_to_move, upper_cycle, lower_cycle, face, animation_speed_scalar);
        this._AddScriptAction(flip_animation, non_block);
    }

    // command: "CUTSCENE_START,[bg_layer]\n"
    // command: "CUTSCENE_END,[bg_layer]\n"
    private void _HandleSA_Art(string[] command_args, bool start) {
        // The first argument indexes the level's parallax scrollers. The whole argument list is
        // passed on to LoadCutscene.
        ParallaxScroller scroller = PT2.level_builder.parallax_scrollers[Int32.Parse(command_args[1])];
        
        if (start)
        {
            scroller.LoadCutscene(command_args);
        }
        else
        {
            scroller.EndCutscene();
        }
    }

    /// <summary>
    /// With argument "block" only the blocking queue is cleared. With "nonblock" only the
    /// non-blocking queue and the queued ON_DONE entries are cleared. With "all" or no argument
    /// both are cleared.
    /// </summary>
    private void _HandleSA_Clear(string[] command_args)
    {
        bool clear_non_block = true;
        bool clear_block = true;

        if (command_args.Length > 1)
        {
            if (command_args[1] == "block") {
                clear_block = false;
            }
            else if (command_args[1] == "nonblock")
            {
                clear_non_block = false;
            }
            else if (command_args[1] != "all")
            {
                throw new Exception("SCRIPT ACTION 'SA_CLEAR' received unrecognized argument : " + command_args[1]);
            }
        }

        if (clear_block) 
        {
            for (int i = 0; i < _non_blocking_actions.Length; i++)
            {
                if (_non_blocking_actions[i] == null) {
                    continue; 
                }
                _non_blocking_actions[i].RecycleMe();
                _non_blocking_actions[i] = null;
            }

            for (int i = 0; i < _queued_actions.Length; i++)
            {
                _queued_actions[i] = null;
            }
        }

        if (clear_non_block)
        {
            for (int i = 0; i < _blocking_actions.Length; i++)
            {
                if (_blocking_actions[i] == null) {
                    continue;
                }
                _blocking_actions[i].RecycleMe();
                _blocking_actions[i] = null;
            }
        }
    }

    private void _HandleSA_FlipNpc(string[] command_args, bool non_block)
    {
        string actor_in_name = command_args[1];
        IScriptActionMoveable actor_to_move = (name_transform_map[actor_in_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable);

        // animation information
        // if we can take a full shortcut, do it
        string animation_instructions;
        // A bare direction such as "FLIP_NPC,bob,left" is passed through as given.
        if (command_args[2].Length <= 5 && command_args.Length < 5) 
        {
            animation_instructions = command_args[2];
        }
        else if (command_args[2] == "right" || command_args[2] == "left")
        {
            // alternate facing for the given number of flips
            bool first_location_is_left = (command_args[2] == "left");
            int num_locations = Int32.Parse(command_args[3]);
            float animation_speed_scalar = (float)Single.Parse(command_args[4]);
            string[] init_animation_instructions = new string[num_locations];

            for (int i = 0; i < num_locations; i++) {
                init_animation_instructions[i] = ((first_location_is_left) ? "left" : "right") + "=" + animation_speed_scalar; 
                first_location_is_left = !first_location_is_left;
            }

            animation_instructions = string.Join(",", init_animation_instructions);
            DebugTexter.Inform("GENERATED FLIP INSTRUCTIONS 2: " + animation_instructions, "ffffff");
        }
        else
        {
            // Otherwise the remaining arguments are passed through as explicit instructions, for
            // example "left=1,right=2".
            animation_instructions = string.Join(",", command_args, 2, command_args.Length - 2);
            DebugTexter.Inform("GENERATED FLIP INSTRUCTIONS 1: " + animation_instructions, "ffffff");
        }

        // instantiate SA
        SA_AnimateLogic flip_animation = ObjectPoolExtensions.Spawn<SA_AnimateLogic>(this.sa_animator_prefab);
        flip_animation.Initialize_FlipAnimationSA(non_block, actor_to_move, animation_instructions);

        // schedule the SA
        this._AddScriptAction(flip_animation, non_block);
    }

    /// <summary>
    /// Arguments are key=value pairs, plus the bare flag "no_sync". The defaults leave the actor
    /// where it stands, at speed 4, with no fixed duration and grid sync on. The target x is
    /// returned for SHORT_WALK.
    /// </summary>
    private float _HandleSA_MoveNpc(string[] command_args, bool non_block)
    {
        string actor_in_name = command_args[1];
        IScriptActionMoveable actor_to_move = (name_transform_map[actor_in_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable);

        // setup for default values
        float end_x = actor_to_move.SA_GetTransform().position.x; // LATE binds
        float speed = 4f;
        float duration = -1f;
        bool sync = true;

        for (int i = 2; i < command_args.Length; i++)
        {
            string[] arg = command_args[i].Split('=');
            string setting = arg[0];
            switch (setting)
            {
                case "x":
                    end_x = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "spd":
                    speed = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "t":
                    duration = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "no_sync":
                    sync = false;
                    break;
                default :
                    throw new Exception("Unrecognized arg for SA MOVE NPC command! Culprit: " + arg[0]);
            }
        }

        SA_MoveNpcLogic move_npc = ObjectPoolExtensions.Spawn<SA_MoveNpcLogic>(this.sa_movenpc_prefab);
        move_npc.Initialize_SimpleWalk(non_block, actor_to_move, end_x, speed, duration, sync);
        this._AddScriptAction(move_npc, non_block);
        return end_x;
    }

    // move and return to idle relative to another actor
    private void _HandleSA_ShortWalk(string[] command_args, bool non_block)
    {
        command_args[0] = "MOVE_NPC"; // replace the command token with move, it does the same thing

        // used same args for MoveNpc, which returns float for x value of move end
        string animation_keyword;
        float end_x = this._HandleSA_MoveNpc(command_args, non_block);
        Transform trans = name_transform_map[command_args[1]];

        // Facing is chosen from the actor's position before the move, so the idle pose faces the
        // direction of travel.
        if (trans.position.x > end_x)
        {
            animation_keyword = "face=left";
        }
        else
        {
            animation_keyword = "face=right";
        }

        string[] animate_commands = new string[] { "ANIMATE", command_args[1], "walk=idle", animation_keyword };
        this._HandleSA_Animate(animate_commands, non_block);
    }

    private void _HandleSA_JumpNpc(string[] command_args, bool non_block)
    {
        string actor_in_name = command_args[1];
        // we need this to get transform from target, then compare to existing position of MoveableSA
        IScriptActionMoveable actor_to_move = (name_transform_map[actor_in_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable);
        Transform transform = actor_to_move.SA_GetTransform();

        float end_x = transform.position.x;
        // If no "y" is given, the jump peaks 5 units above the actor's current height.
        float jump_elevation = transform.position.y + 5f; // reasonable first bet
        float jump_height = 4f;
        float rise_speed = 0f;
        float duration = -1f;
        int post_jump_cycle = 1; // (ANXIOUS) defualt to ANXIOUS
        bool sync = true;

        for (int i = 2; i < command_args.Length; i++)
        {
            // check the setting and then grab the value
            string[] arg = command_args[i].Split('=');
            string setting = arg[0];
            switch (setting)
            {
                case "x" :
                    end_x = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "y" :
                    jump_elevation = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "rise":
                    rise_speed = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "t":
                    duration = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "spd":
                    jump_height = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "no_sync":
                    sync = false;
                    break;
                default :
                    throw new Exception("Unrecognized arg for SA JUMP NPC command! Culprit: " + arg[0]);
            }
        }

        //instantiate and initialize the script action
        SA_MoveNpcLogic move_npc = ObjectPoolExtensions.Spawn<SA_MoveNpcLogic>(this.sa_movenpc_prefab);
        move_npc.Initialize_JumpNpc(non_block, actor_to_move, end_x, jump_elevation, rise_speed, jump_height, duration, post_jump_cycle, sync);
        
        this._AddScriptAction(move_npc, non_block);
    }

    private void _HandleSA_ShortHop(string[] command_args, bool non_block)
    {
        string actor_in_name = command_args[1];
        IScriptActionMoveable actor_to_move = (name_transform_map[actor_in_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable);

        float end_x = actor_to_move.SA_GetTransform().position.x;
        float jump_height = .25f;
        float rise_speed = 0.25f; // reasonable first bet
        int post_jump_cycle = 1; // (ANXIOUS) defualt to ANXIOUS
        // Short hops default to no grid sync, unlike MOVE_NPC and JUMP_NPC.
        bool sync = false; // We don't need grid sync. grid path follower have at will control

        for (int i = 2; i < command_args.Length; i++)
        {
            // check the setting and then grab the value
            string[] arg = command_args[i].Split('=');
            string setting = arg[0];
            switch (setting)
            {
                case "rise":
                    jump_height = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "t":
                    rise_speed = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "times":
                    post_jump_cycle = int.Parse(arg[1]);
                    break;
                default :
                    throw new Exception("Unrecognized arg for SA SHORT HOP command! Culprit: " + arg[0]);
            }
        }

        //instantiate and initialize the script action
        SA_MoveNpcLogic move_npc = ObjectPoolExtensions.Spawn<SA_MoveNpcLogic>(this.sa_movenpc_prefab);
        move_npc.Initialize_JumpNpc(non_block, actor_to_move, end_x, 0f, jump_height, 0f, rise_speed, post_jump_cycle, sync);
        
        this._AddScriptAction(move_npc, non_block);

    }

    private void _HandleSA_Ground(string[] command_args, bool non_block)
    {
        string actor_in_name = command_args[1];
        IScriptActionMoveable actor_to_move = (name_transform_map[actor_in_name].GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable);

        float terminal_velocity_y = -35f; 
        float gravity = -25f; 
        bool stop_to_idle = true;

        for (int i = 2; i < command_args.Length; i++)
        {
            // check the setting and then grab the value
            string[] arg = command_args[i].Split('=');
            string setting = arg[0];
            switch (setting)
            {
                case "terminal_vy" :
                    terminal_velocity_y = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "gravity" :
                    gravity = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default :
                    throw new Exception("Unrecognized arg for SA GROUND command! Culprit: " + arg[0]);
            }
        }

        //instantiate and initialize the script action
        SA_MoveNpcLogic move_npc = ObjectPoolExtensions.Spawn<SA_MoveNpcLogic>(this.sa_movenpc_prefab);
        move_npc.Initialize_GroundNpc(non_block, actor_to_move, gravity, terminal_velocity_y, stop_to_idle);
        
        this._AddScriptAction(move_npc, non_block);
    }

    private void _HandleSA_MoveCamera(string[] command_args, bool non_block)
    {
        float pos_x = 0;
        float pos_y = 0;
        float move_time = 1f;
        int ease_form = 1; // default
        Transform target_transform = null;

        for (int i = 1; i < command_args.Length; i++)
        {
            string[] arg = command_args[i].Split('=');
            string setting = arg[0];
            switch (setting)
            {
                case "x":
                    pos_x = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "y":
                    pos_y = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "t":
                    move_time = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "tween":
                    move_time = float.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "name":
                case "npc":
                    if (arg[1] == "gale") {
                        target_transform = PT2.gale_script.GetTransform();
                    }
                    else {
                        target_transform = name_transform_map[arg[1]];
                    }
                    break;
                default :
                    throw new Exception("Unrecognized arg for SA MOVE CAMERA command! Culprit: " + arg[0]);
            }
        }

        SA_ControlCameraLogic new_script_action = ObjectPoolExtensions.Spawn<SA_ControlCameraLogic>(this.sa_control_camera_prefab);
        // A named target makes the camera follow it, and x, y and t are then unused.
        if (target_transform == null) {
            new_script_action.Initialize_MoveToPoint(pos_x, pos_y, move_time, ease_form, non_block);
        }
        else {
            new_script_action.Initialize_FollowNpc(target_transform, non_block);
        }
        this._AddScriptAction(new_script_action, non_block);
    }

    private void _HandleSA_Wait(string[] command_args, bool non_block)
    {        
        float wait_time = (float)Single.Parse(command_args[1]);
        SA_SystemLogic new_script_action = ObjectPoolExtensions.Spawn<SA_SystemLogic>(this.sa_systems_prefab);
        new_script_action.InitializeWaitTimer(non_block, wait_time);
        this._AddScriptAction(new_script_action, non_block);
    }

    private void _HandleSA_BgTalk(string [] command_args, string text, bool non_block)
    {        
        // BG_TALK options come as one argument split on '|', for example "owner=bob|time=3",
        // because commas already separate command arguments. The default auto close is 2 seconds,
        // and without an owner the owner is null.
        string[] sa_options = command_args[1].Split('|');
        string _voice_file_name = null;
        float pitch = 1f;
        Transform _owner = null;
        float auto_close = 2f;
        string appearance = "normal";

        foreach (string option in sa_options)
        {
            string[] result = option.Split('=');
            switch (result[0])
            {
                case "owner":
                    string name = result[1];
                    if (name == "gale")
                    {
                        _owner = PT2.gale_script.GetTransform();
                    }
                    else
                    {
                        _owner = this.name_transform_map[name];
                    }
                    break;
                case "time":
                    auto_close = Single.Parse(result[1]);
                    break;
                case "profile":
                    appearance = result[1];
                    break;
                case "voice":
                    _voice_file_name = result[1];
                    break;
                case "pitch" :
                    pitch = Single.Parse(result[1]);
                    break;
                default:
                    throw new Exception("Unrecognized arg for SA BG TALK command! Culprit: " + result[0]);
            }
        }

        SA_BgTalkLogic new_script_action = ObjectPoolExtensions.Spawn<SA_BgTalkLogic>(this.sa_bgtalk_prefab);
        // The background talk takes a dialoguer from the same round-robin pool as the main
        // dialogue.
        new_script_action.Initialize(this._GetNewDialoguer(), text, _owner, appearance, auto_close, non_block, _voice_file_name, pitch);
        this._AddScriptAction(new_script_action, non_block);
    }

    /// <summary>
    /// The prompt is followed by each option on its own indented line. The selected option is cyan
    /// and italic, the others grey, using TextMeshPro rich-text tags.
    /// </summary>
    private string _RenderChoicesText() 
    {
        string new_line = "\n    ";
        StringBuilder string_builder = new StringBuilder(_choice_string_array[0]);

        for (int i = 0; i < _num_choices; i++)
        {
            string_builder.Append(new_line);
            string_builder.Append((_choice_index == i) ? "<#00ffff><i>" : "<#555555>");
            string_builder.Append(_choice_string_array[i + 1]);
            string_builder.Append((_choice_index == i) ? "</i></color>" : "</color>");
        }

        return string_builder.ToString();
    }

    private void Update () {
        this._OtherDirectorDuties();

        // Pause handling above runs every frame, even when no dialogue is being directed.
        if (!is_directing) {
            return;
        }

        _wait_time += Time.deltaTime;

        // if in CHOICE mode, don't allow the user to hurry up dialoguer
        if (_in_CHOICE_mode) {
            if (control.UP_PRESSED) {
                // Wraps around, for example with three choices index 2 goes to 0.
                _choice_index = (_choice_index + 1) % _num_choices;

                // revealed choice text gets updated live
                curr_dialoguer.text_mesh_pro.text = _RenderChoicesText(); 
            } else if (control.ATTACK_PRESSED || control.JUMP_PRESSED) {
                // Only ATTACK confirms a choice, and only once the text has finished revealing.
                // JUMP, or ATTACK while the text is still revealing, only hurries it.
                if (_CurrDialoguerIsFinished() && control.ATTACK_PRESSED)
                {
                    // allocate new dialoguer to become home base
                    goto_id = _choice_goto_array[_choice_index];

                    string dialoguer_line = DB.lines[goto_id];
                    string[] split_components = dialoguer_line.Split(CSV_SEPERATOR, StringSplitOptions.None);
                    _ProcessTextAndCodes(split_components[1], split_components[0], curr_dialoguer.owner_transform, true);
                }
                else
                {
                    curr_dialoguer.HurryUp();
                }
            }
        }
        else if (_in_ACTIONS_mode || control.ATTACK_PRESSED || control.JUMP_PRESSED) {
            // if the current dialogue is done and there are no pending blocking actions,
            // we move on to the next line
            bool curr_dialogue_is_done = _CurrDialoguerIsFinished();
            bool blocking_actions_are_done = _BlockingActionsAreDone();
            
            bool _game_loop_state_met = curr_dialogue_is_done;
            
            if (_game_loop_state_met && blocking_actions_are_done)
            {
                _in_ACTIONS_mode = false;
                if (_child_count > 0)
                {
                    _CloseChildren();
                }
                
                if (goto_id == 0)
                {
                    // we are reseting for next dialogue
                    _CloseCurrDialoguer();
                    // The press that ended the dialogue is cleared before control goes back to the
                    // player.
                    control.ATTACK_PRESSED = false;
                    is_directing = false;
                }
                else
                {
                    // if we are able to move on, we go to the specified dialogue
                    string dialoguer_line = DB.lines[goto_id];
                    string[] split_components = dialoguer_line.Split(CSV_SEPERATOR, StringSplitOptions.None);
                    string new_dir_text = split_components[1];

                    // The next line has no text, so the bubble closes and actions mode drives that
                    // line without input.
                    if (new_dir_text == null || new_dir_text == String.Empty)
                    {
                        _CloseCurrDialoguer();
                        _in_ACTIONS_mode = true;
                        _ProcessTextAndCodes(split_components[1], split_components[0], null);
                    }
                    else if (curr_dialoguer != null)
                    {
                        // Continues with the same owner so that same-speaker text appends to the
                        // open bubble.
                        _ProcessTextAndCodes(split_components[1], split_components[0], curr_dialoguer.owner_transform, true);
                    }
                    else
                    {
                        _ProcessTextAndCodes(split_components[1], split_components[0], null);    
                    }
                }
            }
            else if (allow_player_interrupt)
            {
                // pressing SHOOT or JUMP while the dialogue is animating puts the dialogue
                // rendering into final position
                if (curr_dialoguer != null)
                {
                    if (!curr_dialogue_is_done) {
                        curr_dialoguer.HurryUp();
                    } else if (curr_dialogue_is_done && !blocking_actions_are_done) {
                        _CloseCurrDialoguer();
                        _in_ACTIONS_mode = true;
                    }
                }
            }
        }

        // zoom the camera
        if (control.ZL_PRESSED)
        {
            PT2.camera_control.ZoomSimple();
        }
    } // end update

    // Director controlled global actions
    private void _OtherDirectorDuties()
    {
        // if we unpause through one method, reset pause_time
        if (control.SELECT_PRESSED || control.START_PRESSED)
        {
            // Pressing SELECT or START zeroes the hit stop's remaining time, so an active hit stop
            // ends this frame.
            _pause_time = 0f;
        }

        // if hit stop is occurring, wait out the clock, using unscaledDeltaTime so we don't exit right away
        if (action_pause_in_effect)
        {
            // unscaledDeltaTime is used because timeScale is 0 during a hit stop, and deltaTime
            // would never count down.
            _pause_time -= Time.unscaledDeltaTime;

            if (_pause_time <= 0)
            {
                Time.timeScale = 1f; // resume game play
                action_pause_in_effect = false; // shouldn't go back to hit stop
            }
        }

        // it should only be possible to pause with Select outside of dialogue sequences, while directing, or while in cutscene mode
        if (control.SELECT_PRESSED)
        {
            // SELECT pause is refused during a hit stop, while the menu is open, or during a
            // lockout.
            if (PT2.director.action_pause_in_effect || PT2.menu.is_active || !_player_can_pause)
            {
                PT2.sound_g.PlayGlobalCommonSfx(20, 1f, 1f, 2);
                return;
            }

            if (PT2.game_paused)
            {
                // If the game was paused by the START menu, SELECT does nothing.
                if (!_is_SELECT_PAUSE)
                {
                    return;
                }

                PT2.tv_hud.AppearPauseScreen(false);
                PT2.sound_g.PauseAllSounds(false);
                Time.timeScale = 1f;
            }
            else
            {
                PT2.tv_hud.AppearPauseScreen(true);
                PT2.sound_g.PauseAllSounds(true);
                Time.timeScale = 0f;
                _is_SELECT_PAUSE = true;
            }

            // game_paused is derived from timeScale, so both stay in step.
            PT2.game_paused = (Time.timeScale == 0f) ? true : false;
        }

        if (control.START_PRESSED)
        {
            // if we paused by select, return
            if (PT2.game_paused && _is_SELECT_PAUSE)
            {
                PT2.sound_g.PlayGlobalCommonSfx(20, 1f, 1f, 2);
                return;
            }

            if (!_player_can_pause)
            {
                PT2.sound_g.PlayGlobalCommonSfx(20, 1f, 1f, 2);
                return;
            }

            if (PT2.menu.is_active)
            {
                Time.timeScale = 1f;    
                PT2.tv_hud.TvHudMaster_FadeIn(.125f);
                PT2.menu.Dismiss();
                PT2.sound_g.PauseAllSounds(false);
            }
            else
            {
                Time.timeScale = 0f;
                PT2.tv_hud.TvHudMaster_FadeOut(.125f);
                PT2.menu.TurnOn();
                PT2.sound_g.PauseAllSounds(true);
                _is_SELECT_PAUSE = false;
            }

            PT2.game_paused = (Time.timeScale == 0f) ? true : false;
        }
    }

    /// <summary>
    /// Keeps the longer of the remaining and the requested stop. For example, 0.02 remaining and
    /// 0.034 requested gives 0.034, while 0.05 remaining stays 0.05.
    /// </summary>
    public void ActionPause(float time_to_pause = .034f)
    {
        action_pause_in_effect = true;
        Time.timeScale = 0f;

        if (_pause_time < time_to_pause)
        {
            _pause_time = time_to_pause;
        }
    }

    public void DisallowPausingAndMenus(float lock_out_duration)
    {
        _player_can_pause = false;

        // Estimated time makes the delay count in real time, so the lockout ends even while
        // timeScale is 0.
        LeanTween.delayedCall(lock_out_duration, this._ReEnablePausingAndMenus).setUseEstimatedTime(true);
    }

    private void _ReEnablePausingAndMenus()
    {
        _player_can_pause = true;
    }

    /// <summary>
    /// Reacts only when the closed dialoguer is the current one. Auto-closes of child or background
    /// dialoguers are ignored. It mirrors the advance step in Update, but always opens the next
    /// line with no speaker.
    /// </summary>
    public void InformDirectorOfAutoClose(DialoguerLogic closed_dialoguer)
    {
        if (curr_dialoguer != null && closed_dialoguer == curr_dialoguer) // CLOSE LIKELY CAME FROM AUTOTIMER
        {
            if (_child_count > 0)
            {
                _CloseChildren();
            }

            if (goto_id == 0)
            {
                // we are reseting for next dialogue
                curr_dialoguer = null;
                is_directing = false;
            }
            else
            {
                string dialogue_data = DB.lines[goto_id];
                string[] split_dialogue_components = dialogue_data.Split(CSV_SEPERATOR, StringSplitOptions.None);
                curr_dialoguer = null;
                _ProcessTextAndCodes(split_dialogue_components[1], split_dialogue_components[0], null);
            }
        }
    }
}
