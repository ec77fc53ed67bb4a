/*
 * Runs a scripted character that stands or paces, talks, and can be driven by a director.
 * InitializeNpc picks an animator controller, parses the speech list and its pattern prefix, and
 * sets the collider and sprite offset from the profile. It then turns the behavior text into a
 * comma-separated list of x goals that the idle and walk states cycle through. FixedUpdate runs
 * the current StateFn, then applies gravity and horizontal velocity through mover2 unless a
 * director has taken over movement. NpcInteract faces the player, sends gale_script a stand
 * position, starts dialogue or instruction processing, and may disable interaction by changing
 * layers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class NpcLogic : MonoBehaviour, IScriptActionMoveable
{
    // ================================================
    //
    //  "Constants and Environment"
    //
    // ================================================
    private const float _npc_gravity = -30f;
    /// <summary>
    /// Clamp on falling speed: gravity of -30 per second reaches it after about 0.47 s.
    /// </summary>
    private const float _npc_terminal_vy = -14f;
    /// <summary>
    /// In _GoToState each state sets an animation and the StateFn that FixedUpdate calls.
    /// </summary>
    private enum NPC_STATE
    {
        IDLE = 0,
        WALK,
        TALKING,
        TALKING_IDLE,
    };

    /// <summary>
    /// STAND never leaves idle on its own, while PACING alternates idle and walk through the goal
    /// list.
    /// </summary>
    private enum NPC_BEHAVIOR
    {
        STAND = 0, //[0]
        PACING,    //[1]
    };

    // ================================================
    //
    //  "Variables"
    //
    // ================================================
    private string _curr_animator = "p2_default";
    private SpriteRenderer _sprite;
    private Animator _anim;
    public Transform _transform;
    private Transform _sprite_transform;
    private BoxCollider2D _bc;

    /// <summary>
    /// Performs collision-aware moves; its collision_info.below is read to stop gravity on the
    /// ground.
    /// </summary>
    public Mover2 mover2;
    /// <summary>
    /// Units per second; FixedUpdate scales it by the step time before moving.
    /// </summary>
    private Vector3 _velocity;

    /// <summary>
    /// Points at one of the four _STATE_ methods and is swapped only in _GoToState; Awake sets idle
    /// so FixedUpdate has a target before init.
    /// </summary>
    private Action StateFn;
    private NPC_BEHAVIOR _npc_behavior;
    /// <summary>
    /// When true, FixedUpdate does nothing and the animation and facing helpers return early; it is
    /// set for "!" and item profiles.
    /// </summary>
    private bool _is_inanimate_object;
    /// <summary>
    /// Set through SA_SubmitToDirectorControl; while true, FixedUpdate still runs StateFn but skips
    /// gravity and movement.
    /// </summary>
    private bool _director_is_moving_npc;
    /// <summary>
    /// Holds comma-separated speech ids with any pattern prefix removed or, when speech is off, the
    /// raw instruction text for GIS_ProcessInstructions.
    /// </summary>
    private string _speech_ids_string;
    /// <summary>
    /// _speech_pattern is 0 for loop, 1 for line and 2 for rand; _speech_id_index is the id to say
    /// next.
    /// </summary>
    private int _speech_id_index, _speech_pattern;
    private bool _using_speech;
    /// <summary>
    /// Comma-separated x goals, either generated for pacing or copied from path tokens.
    /// </summary>
    private string _behavior_string;
    private int _travel_index;
    /// <summary>
    /// _dx_to_goal keeps the distance from the previous step so the walk state can detect an
    /// overshoot.
    /// </summary>
    private float _travel_goal_x, _dx_to_goal;

    private string _profile;
    /// <summary>
    /// 0 puts the player on whichever side they already are, 1 on the left and 2 on the right;
    /// other values leave the player where they stand.
    /// </summary>
    public int spacing;
    private float _extra_space_buffer;

    //Idle
    private float _wait_time;

    // ==== Walk
    private float _spd_vx;
    /// <summary>
    /// Set when an interaction cuts off a non-idle state, so the next walk reuses the current goal
    /// instead of advancing.
    /// </summary>
    private bool _routine_interrupted;

    // ==== Speak
    public string voice_class;
    public float voice_pitch;

    //Interaction sign
    private float _timeout;
    /// <summary>
    /// _timeout is the number of seconds interaction stays disabled after each use, with 0 meaning
    /// no cooldown; _remove_on_interaction disables it with no re-enable here.
    /// </summary>
    private bool _remove_on_interaction;

    // ================================================
    //
    //  "Initialization"
    //
    // ================================================
    private static readonly Dictionary<string, int> ANIM_MAP = new Dictionary<string, int>()
    {
        //Original NPCs - Main Game
        { "teen_girl_idle", 0 },
        { "teen_girl_walk", 1 },
        { "teen_girl_talk", 2 },
        { "teen_boy_idle", 3 },
        { "teen_boy_walk", 4 },
        { "teen_boy_talk", 5 },
        { "tabol_elderm_idle", 6 },
        { "tabol_elderm_walk", 7 },
        { "tabol_elderm_talk", 8 },
        { "aliki_elderf_idle", 9 },
        { "aliki_elderf_walk", 10 },
        { "aliki_elderf_talk", 11 },
        { "atai_woman_idle", 12 },
        { "atai_woman_walk", 13 },
        { "atai_woman_talk", 14 },
        { "atai_boy_idle", 15 },
        { "atai_boy_walk", 16 },
        { "atai_boy_talk", 17 },
        { "atai_man_idle", 18 },
        { "atai_man_talk", 19 },
        { "atai_man_walk", 20 },

        //Pokemon Tribute - Original Pokemon Tribute NPC sprites
        { "p1_soldierm_idle", 0 },
        { "p1_soldierm_walk", 1 },
        { "p1_soldierf_idle", 2 },
        { "p1_soldierf_walk", 3 },
        { "p1_mika_idle", 4 }, //No walk animations
        { "p1_kazu_idle", 5 }, //No walk animations
        { "p1_villagerf_idle", 6 },
        { "p1_villagerf_walk", 7 },
        { "p1_villagerm_idle", 8 },
        { "p1_villagerm_walk", 9 },
        { "p1_ataib_idle", 10 },
        { "p1_ataib_walk", 11 },
        { "p1_teen_villagerf_idle", 12 },
        { "p1_teen_villagerf_walk", 13 },
        { "p1_teen_villagerm_idle", 14 },
        { "p1_teen_villagerm_walk", 15 },
        { "p1_elderm_idle", 16 },
        { "p1_elderm_walk", 17 },
        { "p1_elderf_idle", 18 },
        { "p1_elderf_walk", 19 },
        { "p1_traveler_idle", 20 },
        { "p1_traveler_walk", 21 },
        { "p1_alex_idle", 22 },
        { "p1_alex_walk", 23 },
        { "p1_ogirl_idle", 24 },
        { "p1_ogirl_walk", 25 },
        { "p1_atai_man_idle", 26 },
        { "p1_atai_man_walk", 27 },
        { "p1_ella_idle", 28 },
        { "p1_ella_walk", 29 },
        { "p1_scholar_idle", 30 },
        { "p1_scholar_walk", 31 },
        { "p1_atai_teen_girl_idle", 32 },
        { "p1_atai_teen_girl_walk", 33 },
        { "p1_seth_idle", 34 },
        { "p1_seth_walk", 35 },
        { "p1_shelby_idle", 36 },
        { "p1_shelby_walk", 37 },
        { "p1_ren_idle", 38 },
        { "p1_atai_woman_idle", 39 },
        { "p1_atai_woman_walk", 40 },
        { "p1_nana_idle", 41 },
        { "p1_atai_teen_boy_idle", 42 },
        { "p1_atai_teen_boy_walk", 43 },
        { "p1_lita_idle", 44 },
        { "p1_lita_walk", 45 },
        { "p1_amanda_idle", 46 },
        { "p1_amanda_walk", 47 },
        { "p1_ellis_idle", 48 },
        { "p1_ellis_walk", 49 },
        { "p1_maid_idle", 50 },
        { "p1_maid_walk", 51 },
        { "p1_hachiko_idle", 52 },
        { "p1_hachiko_walk", 53 },
        { "p1_farnea_idle", 54 },
        { "p1_leo_idle", 55 },
        { "p1_leo_walk", 56 },
        { "p1_lisa_idle", 57 },
        { "p1_lisa_walk", 58 },
        { "p1_lisa_cry", 59 },
        { "p1_lisa_mad", 60 },
        { "p1_sheriff_idle", 61 },
        { "p1_fisherman_idle", 62 },
        { "p1_hachi_idle", 63 },
        { "p1_aella_idle", 64 },
        { "p1_arc_villager_idle", 65 },
        { "p1_arc_villager_walk", 66 },
        { "p1_fisherwoman_idle", 67 },
        { "p1_thomas_idle", 68 },
        { "p1_thomas_walk", 69 },
        { "p1_stan_idle", 70 },
        { "p1_jan_idle", 71 },
        { "p1_fran_idle", 72 },
        { "p1_floe_idle", 73 }, //No need for a walk frame
        { "p1_gill_idle", 74 },
        { "p1_blacksmith_idle", 75 },
        { "p1_prisonerm_idle", 76 },
        { "p1_prisonerf_idle", 77 },
        { "p1_ernest_idle", 78 },
        { "p1_felix_idle", 79 },
        { "p1_tao_idle", 80 },
        { "p1_cynthia_idle", 81 },
        { "p1_seamstress_idle", 82 },
        { "p1_kiter_idle", 83 },
        { "p1_ruth_idle", 84 },
        { "p1_nairi_idle", 85 },
    };

    /// <summary>
    /// Caches the first child SpriteRenderer and the Animator on the same object, then registers
    /// the NPC collision rule with mover2.
    /// </summary>
    void Awake()
    {
        tag = "npc";
        _transform = transform;
        _bc = GetComponent<BoxCollider2D>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _sprite_transform = _sprite.transform;
        _anim = _sprite.GetComponent<Animator>();

        mover2 = GetComponent<Mover2>();
        mover2.SetCollisionRule(Mover2.MOVER_COLLISION_RULE.TEAM_NPC);

        StateFn = _STATE_Idle;
    }

    void Start()
    {}

    /// <summary>
    /// The order here matters: the controller is chosen before the profile, which reads
    /// _curr_animator, and the profile, speed and facing are set before the behavior, whose first
    /// state uses them.
    /// </summary>
    public void InitializeNpc(string animator, string profile, string speech_ids, bool using_speech, string behavior, bool face_right, int space, float extra_buffer, float movement_spd, string new_voice_class, float new_voice_pitch, float box_width, float box_height, float timeout, bool remove_on_interaction)
    {
        gameObject.layer = GL.num_layer_NPC;
        _MaintainAnimControllers(animator);
        _HandleSpeechIdsAndSpeakingPatterns(speech_ids, using_speech);

        spacing = space;
        _extra_space_buffer = extra_buffer;

        _profile = profile;
        _HandleProfileGraphicAndSize(box_width, box_height);

        _routine_interrupted = false;
        voice_class = new_voice_class;
        voice_pitch = new_voice_pitch;
        // A pacing behavior overrides this facing as soon as it starts walking.
        transform.localScale = (face_right) ? Vector3.one : GL.flipped_x;
        _director_is_moving_npc = false;
        _spd_vx = movement_spd;

        _timeout = timeout;
        _remove_on_interaction = remove_on_interaction;

        // A small downward start speed moves the NPC toward the ground on the first step; it
        // becomes 0 once grounded.
        _velocity = new Vector3(0f, -4f, 0f);

        _HandleNpcBehavior(behavior);
    }

    // ================================================
    //
    //  "Character Profile Management"
    //
    // ================================================
    private void _MaintainAnimControllers(string new_animator_controller)
    {
        // Because the field starts as "p2_default", asking for that controller on the first init
        // keeps the Animator's existing one.
        if (_curr_animator == new_animator_controller)
            return;

        _curr_animator = new_animator_controller;
        switch (new_animator_controller)
        {
            case "p1":
                _anim.runtimeAnimatorController = Resources.Load("Animations/Npc_P1/P1_npc_controller") as RuntimeAnimatorController;
                break;

            case "p2_default":
                _anim.runtimeAnimatorController = Resources.Load("Animations/Npc/NPC_controller") as RuntimeAnimatorController;
                break;

            default:
                // Any other name throws, so the rest of InitializeNpc never runs.
                throw new System.Exception("Unrecognized animation controller specified for NPC! Check your 'controller' variable! Culprit: " + new_animator_controller);
        }
    }

    private void _HandleProfileGraphicAndSize(float box_width, float box_height)
    {
        float f_width = 1f, f_height = 1f;
        float f_height_offset = 0f;

        //Interest Point
        if (_profile == "!")
        {
            // A "!" profile becomes an inanimate marker using item sprite 0, with the given box
            // and without animation or facing.
            tag = "interest_pt";
            _sprite.sprite = PT2.sprite_lib.all_item_sprites[0]; //Green Question Mark
            _is_inanimate_object = true;
            _anim.enabled = false;
            _bc.size = new Vector2(box_width, box_height);
            _transform.localScale = Vector3.one;

            return;
        }

        //Not an interest point... must be an NPC
        tag = "npc";

        //Inanimate object
        if (_profile.StartsWith("item")) //"Item" has a unique profile since it matches an Item def in the dictionary
        {
            // Item profiles carry a numeric id after a five-character prefix, so "item_12" gives
            // 12; int.Parse throws if the rest is not a number.
            int item_id = int.Parse(_profile.Substring(5));
            int graphic_id = DB.ITEM_DEFS[item_id].graphic_id;
            _sprite.sprite = PT2.sprite_lib.all_item_sprites[graphic_id];
            _is_inanimate_object = true;
            _anim.enabled = false;
            _bc.size = new Vector2(box_width, box_height);
            _sprite_transform.localPosition = Vector3.zero;
            _transform.localScale = Vector3.one;

            return;
        }

        //Animated NPC
        //====P1====
        if (_curr_animator == "p1")
        {
            // Under the "p1" controller every profile shares one 1 x 1.5 box with no sprite
            // offset, and the per-profile table below is skipped.
            f_width = 1f;
            f_height = 1.5f;
            f_height_offset = 0f;

            _bc.size = new Vector2(f_width, f_height);
            _sprite_transform.localPosition = new Vector3(0f, f_height_offset, 0f);

            _is_inanimate_object = false;
            _anim.enabled = true;

            return;
        }

        //====Main P2====
        _is_inanimate_object = false;
        _anim.enabled = true;
        // Sets the box size and vertical sprite offset per profile; profiles not listed keep a 1 x
        // 1 box with no offset.
        switch (_profile)
        {
            case "atai_boy":
                f_width = f_height = 1f;
                f_height_offset = 0.21f;
                break;

            case "teen_boy":
            case "teen_girl":
            case "atai_woman":
            case "atai_man":
                f_width = f_height = 1f;
                f_height_offset = 0.45f;
                break;

            case "tabol_elderm":
                f_width = 1.375f;
                f_height = 1f;
                f_height_offset = 0.45f;
                break;

            case "aliki_elderf":
                f_width = 1.5f;
                f_height = 1f;
                f_height_offset = 0.98f;
                break;
        }

        _bc.size = new Vector2(f_width, f_height);
        _sprite_transform.localPosition = new Vector3(0f, f_height_offset, 0f);
    }

    // ================================================
    //
    //  "Local Functions"
    //
    // ================================================
    private void _GoToState(NPC_STATE new_state)
    {
        // Every transition resets the timer, so each idle wait counts from the moment of entry.
        _wait_time = 0f;
        switch (new_state)
        {
            case NPC_STATE.IDLE:
                _velocity.x = 0f;
                _PlayAnim("idle");
                StateFn = _STATE_Idle;
                break;

            case NPC_STATE.WALK:
                //The following lines are here in case an NPC gets interrupted by some other dialogue, and then the current path can no longer be followed;
                // --- this means you'll have to find the closest path goal and go to it instead of just walk right back to where you were going
                if (_routine_interrupted)
                    _routine_interrupted = false;
                else
                    _travel_index++;

                // Example: with goals "3,5,7" and index 2, a normal entry increments to 3, wraps
                // to 0, and walks to x 3.
                string[] tokens = _behavior_string.Split(',');
                if (_travel_index >= tokens.Length)
                    _travel_index = 0;

                // Invariant culture matches how the generator writes numbers; a malformed token
                // throws here.
                _travel_goal_x = float.Parse(tokens[_travel_index], CultureInfo.InvariantCulture);
                //Set up the movement

                if (_travel_goal_x > _transform.position.x)
                {
                    // The direction comes from comparing the goal with the current x, and the
                    // scale sets facing to match.
                    _velocity.x = _spd_vx;
                    _transform.localScale = Vector3.one;
                }
                else
                {
                    _velocity.x = -_spd_vx;
                    _transform.localScale = GL.flipped_x;
                }
                _dx_to_goal = Mathf.Abs(_travel_goal_x - _transform.position.x);

                _PlayAnim("walk");
                StateFn = _STATE_Walk;
                break;

            case NPC_STATE.TALKING:
                _velocity.x = 0f;
                _PlayAnim("talk");
                StateFn = _STATE_Talk;
                break;

            case NPC_STATE.TALKING_IDLE:
                _velocity.x = 0f;
                _PlayAnim("idle");
                StateFn = _STATE_TalkIdle;
                break;
        }
    }

    /// <summary>
    /// Builds the key "&lt;profile&gt;_&lt;anim&gt;" and falls back to "&lt;profile&gt;_idle", so
    /// "p1_kazu" asked for walk plays p1_kazu_idle. If the idle key is also missing, the dictionary
    /// indexer throws KeyNotFoundException. The same integers appear in both map groups, so what
    /// each plays depends on the loaded controller.
    /// </summary>
    private void _PlayAnim(string anim_name)
    {
        if (_is_inanimate_object)
            return;

        string try_to_get_this_animation = _profile + '_' + anim_name;
        if (!ANIM_MAP.ContainsKey(try_to_get_this_animation))
            try_to_get_this_animation = _profile + "_idle";

        _anim.SetInteger(GL.anim, ANIM_MAP[try_to_get_this_animation]);
    }

    private void _HandleSpeechIdsAndSpeakingPatterns(string speech_ids, bool using_speech)
    {
        _using_speech = using_speech;
        if (!_using_speech)
        {
            // With speech off, the text is kept whole for instruction processing.
            _speech_ids_string = speech_ids;
            return;
        }

        string[] tokens = speech_ids.Split(',');

        // Each recognized prefix is four letters plus a comma, so dropping five characters turns
        // "line,a,b" into "a,b".
        bool speaking_pattern_found = true;
        if (tokens[0] == "loop")
        {
            _speech_pattern = 0;
        }
        else if (tokens[0] == "line")
        {
            _speech_pattern = 1;
        }
        else if (tokens[0] == "rand")
        {
            _speech_pattern = 2;
        }
        else
        {
            speaking_pattern_found = false;
            // Without a known prefix, the whole text is treated as ids to loop through.
            _speech_pattern = 0;
        }

        //Destroy the speaking pattern context, which is now encoded in the _speech_pattern variable
        if (speaking_pattern_found)
            _speech_ids_string = speech_ids.Substring(5);
        else
            _speech_ids_string = speech_ids;

        // Restarts at the first id whenever the speech list is replaced.
        _speech_id_index = 0;
    }

    /// <summary>
    /// Reads the current index, then advances it by pattern. With three ids, loop gives 0,1,2,0,…
    /// and line gives 0,1,2,2,…; rand ignores the index and picks any id.
    /// </summary>
    private int _RetrieveNextSpeechId()
    {
        int desired_index = _speech_id_index;

        string[] ids = _speech_ids_string.Split(',');
        if (_speech_pattern == 0) //Loop the speeches back around
        {
            _speech_id_index++;
            if (_speech_id_index >= ids.Length)
                _speech_id_index = 0;
        }
        else if (_speech_pattern == 1) //Say the same speech over and over
        {
            if (_speech_id_index < ids.Length - 1)
                _speech_id_index++;
        }
        else //Random
        {
            desired_index = UnityEngine.Random.Range(0, ids.Length);
        }

        return DB.GetLine(ids[desired_index]);
    }

    /// <summary>
    /// A null behavior means stand; an unrecognized keyword matches no case and leaves the state as
    /// it is.
    /// </summary>
    private void _HandleNpcBehavior(string behavior)
    {
        //Default behavior
        if (behavior == null)
        {
            _npc_behavior = NPC_BEHAVIOR.STAND;
            _GoToState(NPC_STATE.IDLE);
            return;
        }

        string[] tokens = behavior.Split(',');
        switch (tokens[0])
        {
            case "stand":
                _npc_behavior = NPC_BEHAVIOR.STAND;
                _GoToState(NPC_STATE.IDLE);
                break;

            case "pace":
                // Format is "pace,<distance>,<sets>,<direction>", where ">" as the fourth token
                // starts the walk moving right.
                float f_walk_dist = float.Parse(tokens[1], CultureInfo.InvariantCulture);
                int i_loops = int.Parse(tokens[2]);
                float start_pos_x = _transform.position.x;

                // Goals are generated relative to the current x, so the NPC must already be
                // placed.
                _behavior_string = _GeneratePacingString(start_pos_x, f_walk_dist, i_loops);
                //Get starting index
                if (i_loops == 0) //Back and forth cycle
                {
                    // Goals are "x+d,x-d" and entering WALK increments before reading, so index 1
                    // wraps to goal 0 (rightward) and index 0 goes to goal 1 (leftward).
                    _travel_index = (tokens[3] == ">") ? 1 : 0;
                }
                else
                {
                    if (tokens[3] == ">") //Increasing
                    {
                        _travel_index = 0;
                    }
                    else //Decreasing
                    {
                        // Example: 2 sets of 1 from 0 give "0,1,2,1,0,-1,-2,-1"; length 8 halves
                        // to 4, and the entry increment picks goal 5, which is -1, the first
                        // decreasing goal.
                        _travel_index = _behavior_string.Split(',').Length / 2; //Seek the first value that decreases

                        if (_travel_index % 2 == 1) //Experimentally derived both cases that need the following increment
                            _travel_index++;
                    }
                }

                _npc_behavior = NPC_BEHAVIOR.PACING;
                _GoToState(NPC_STATE.WALK);
                break;

            case "path":
                // Keeps the coordinates after "path"; because entering WALK increments first,
                // "path,4,8,12" walks to 8 first.
                _behavior_string = string.Join(",", tokens, 1, tokens.Length - 1);
                _travel_index = 0; //Start with the first pace coord

                _npc_behavior = NPC_BEHAVIOR.PACING;
                _GoToState(NPC_STATE.WALK);
                break;
        }
    }

    /// <summary>
    /// With 0 sets it returns the two points either side; for example, start 2 with distance 1.5
    /// gives "3.5,0.5".
    /// </summary>
    private string _GeneratePacingString(float start_pos_x, float tiles_to_walk_each_set, int num_sets)
    {
        //Create the timeless back-and-forth pattern
        if (num_sets == 0)
        {
            return (start_pos_x + tiles_to_walk_each_set).ToString(CultureInfo.InvariantCulture) + "," + (start_pos_x - tiles_to_walk_each_set).ToString(CultureInfo.InvariantCulture);
        }

        //Otherwise we wanna create its start, onwards 'num_sets' times, then backawrds 'num_sets' times, then back to start
        string final = start_pos_x.ToString(CultureInfo.InvariantCulture) + ',';
        float curr_x = start_pos_x;
        // Goes out n steps past the start.
        for (int i = 0; i < num_sets; i++)
        {
            curr_x += tiles_to_walk_each_set;
            final += curr_x.ToString(CultureInfo.InvariantCulture) + ',';
        }

        // Comes back 2n steps, ending n steps on the other side of the start.
        for (int i = 0; i < num_sets * 2; i++)
        {
            curr_x -= tiles_to_walk_each_set;
            final += curr_x.ToString(CultureInfo.InvariantCulture) + ',';
        }

        // Returns n-1 steps, leaving off the trailing comma, so wrapping to the first entry
        // completes the cycle at the start.
        for (int i = 1; i < num_sets; i++)
        {
            curr_x += tiles_to_walk_each_set;
            if (i + 1 == num_sets)
                final += curr_x.ToString(CultureInfo.InvariantCulture);
            else
                final += curr_x.ToString(CultureInfo.InvariantCulture) + ',';
        }

        // With one set the last loop never runs, so the comma from the second loop is trimmed to
        // avoid an empty token that float.Parse would reject.
        if (num_sets == 1)
            final = final.TrimEnd(',');

        return final;
    }

    // ================================================
    //
    //  "State Functions"
    //
    // ================================================
    private void FixedUpdate()
    {
        //We've cut out Unity movement entirely.
        //All NPC movement is now performed in 2 stages, Gravity (y movement), Velocity (x movement)
        if (_is_inanimate_object)
            return;

        // Inside FixedUpdate, Time.deltaTime gives the fixed step, so timers and movement advance
        // per physics step.
        _wait_time += Time.deltaTime;

        //Handle the current logic
        StateFn();

        //Move
        if (!_director_is_moving_npc)
        {
            // Grounded NPCs drop vertical speed to zero so gravity never builds up while standing.
            if (mover2.collision_info.below)
                _velocity.y = 0f;
            else
            {
                // At a 0.02 s step this adds -0.6 per step until the -14 clamp.
                _velocity.y += _npc_gravity * Time.deltaTime;
                if (_velocity.y < _npc_terminal_vy)
                    _velocity.y = _npc_terminal_vy;
            }

            mover2.Move(_velocity * Time.deltaTime);
        }
    }

    private void _STATE_Idle()
    {
        // Idle lasts 4 s; STAND pushes the timer to -999 so this check stays false for a long
        // time.
        if (_wait_time > 4f)
        {
            switch (_npc_behavior)
            {
                case NPC_BEHAVIOR.STAND:
                    _wait_time = -999f;
                    break;

                case NPC_BEHAVIOR.PACING:
                    _GoToState(NPC_STATE.WALK);
                    break;
            }
        }
    }

    private void _STATE_Walk()
    {
        //We use this round-about way of calculating the distance left to travel per-frame
        //  so that we can correctly detect when the goal x has passed, and move into the next walk state
        float new_dx = Mathf.Abs(_travel_goal_x - _transform.position.x);
        // Arrival is when the distance grew since last step (the goal was passed) or dropped under
        // 0.1; moving right toward 5 and reaching 4.95 snaps x to 5.
        if (_dx_to_goal < new_dx ||
            new_dx < 0.1f)
        {
            _transform.position = new Vector3(_travel_goal_x, _transform.position.y, _transform.position.z);
            // The goal was reached, so the next walk advances normally.
            _routine_interrupted = false;
            _GoToState(NPC_STATE.IDLE);
            return;
        }

        _dx_to_goal = new_dx;
    }

    private void _STATE_Talk()
    {
        //Blink speech pretty or something idk
    }

    private void _STATE_TalkIdle()
    {
        // Stays in talk-idle until the director reports no dialogue is running.
        if (PT2.director.DialoguersAreInOperation())
            return;

        _GoToState(NPC_STATE.IDLE);

        // Starting the timer at 2 lets a pacing NPC resume after about 2 s instead of 4.
        _wait_time = 2f;
    }

    // ================================================
    //
    //  "Public Functions"
    //
    // ================================================
    public void NpcInteract()
    {
        _FaceThePlayer();
        // Captured before _GoToState replaces StateFn; a walk cut short resumes toward the same
        // goal later.
        if (StateFn != _STATE_Idle)
            _routine_interrupted = true;
        _GoToState(NPC_STATE.IDLE);

        float gale_goal_pos_x = _GetGalePosToStandWhenConversing();
        PT2.gale_script.SendGaleCommand(GALE_CMD.MOVE_TO_SPEAK_WITH_NPC, gale_goal_pos_x);

        if (_using_speech)
        {
            PT2.director.StartCommand(_RetrieveNextSpeechId(), _transform, true);
        }
        else //GIS!!!
        {
            PT2.GIS_ProcessInstructions(_speech_ids_string, _transform.position);
        }

        // Moving to the ignore layer stops interaction; with a nonzero timeout a delayed call
        // restores the NPC layer.
        if (_remove_on_interaction)
            gameObject.layer = GL.num_layer_IGNORE;
        else
        {
            if (_timeout != 0f)
            {
                gameObject.layer = GL.num_layer_IGNORE;
                LeanTween.delayedCall(_timeout, _ReEnableInteraction);
            }
        }
    }

    private void _ReEnableInteraction()
    {
        gameObject.layer = GL.num_layer_NPC;
    }

    /// <summary>
    /// Talking plays the talk animation; otherwise talk-idle waits for dialogue to end before
    /// returning to idle.
    /// </summary>
    public void MsgFromDialoguer(bool you_are_talking)
    {
        if (you_are_talking)
            _GoToState(NPC_STATE.TALKING);
        else
            _GoToState(NPC_STATE.TALKING_IDLE);
    }

    private void _FaceThePlayer()
    {
        if (_is_inanimate_object)
            return;

        //Left
        if (spacing == 1)
        {
            _transform.localScale = GL.flipped_x;
        }
        else if (spacing == 2) //Right
        {
            _transform.localScale = Vector3.one;
        }
        else
        {
            // Faces right when the player is to the right, otherwise faces left.
            _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x) ? Vector3.one : GL.flipped_x;
        }
    }

    private float _GetGalePosToStandWhenConversing()
    {
        // Example: box width 1 and extra buffer 0 give an offset of 0.5 + 0.3125 = 0.8125; with
        // spacing 0, the NPC at 10 and the player at 12, the target is 10.8125.
        float npc_buffer = _bc.size.x / 2f;
        //Gale should walk so that he's just-touching the npc's bounding box, to look like he stepped up to the NPC
        float gale_buffer = 0.3125f; //Gale will better with his on interact bounding so it's a smaller buffer now 
        float gale_offset = npc_buffer + gale_buffer + _extra_space_buffer;
        //Right side
        if (spacing == 0)
        {
            if (PT2.gale_script.GetTransform().position.x > _transform.position.x)
                return _transform.position.x + gale_offset;
            return _transform.position.x - gale_offset;
        }
        //Left side
        else if (spacing == 1)
        {
            return _transform.position.x - gale_offset;
        }
        //Right side
        else if (spacing == 2)
        {
            return _transform.position.x + gale_offset;
        }

        //Do not Move!
        return PT2.gale_script.GetTransform().position.x;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Entering hands this NPC's box collider to the scanner; leaving passes null.
        if (other.tag == GL.tag_player)
        {
            PT2.gale_interacter.ScanForInteractSigns(_bc);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == GL.tag_player)
        {
            PT2.gale_interacter.ScanForInteractSigns(null); //Galeinteracter will recognize a null passed-in parameter as the command to turn off interaction.
        }
    }

    /// <summary>
    /// Moves directly through mover2, bypassing velocity and gravity, which suits director control.
    /// </summary>
    public void SA_Move(Vector3 displacement)
    {
        mover2.Move(displacement);
    }

    /// <summary>
    /// Only the flagged axes change; FixedUpdate applies them unless director control is on.
    /// </summary>
    public void SA_SetSpeed(bool change_x, bool change_y, float vx, float vy)
    {
        if (change_x) _velocity.x = vx;
        if (change_y) _velocity.y = vy;
    }

    public void SA_SubmitToDirectorControl(bool submitting)
    {
        // While true, FixedUpdate skips gravity and movement, but state logic still runs.
        _director_is_moving_npc = submitting;
    }

    /// <summary>
    /// Only IS_ON_GROUND gets an answer; every other query returns false.
    /// </summary>
    public bool SA_Query(ScriptActionQuery query)
    {
        switch(query)
        {
            case ScriptActionQuery.IS_ON_GROUND:
                return mover2.collision_info.below;
        }

        return false;
    }

    public Transform SA_GetTransform()
    {
        return _transform;
    }

    public Vector3 SA_GetSpeed()
    {
        return _velocity;
    }

    public void SA_Animate(string anim_string, float anim_speed)
    {
        // A negative speed keeps the current animator speed; the name is resolved through
        // _PlayAnim, so inanimate NPCs ignore it.
        if (anim_speed >= 0f)
            _anim.speed = anim_speed;

        _PlayAnim(anim_string);
    }

    public void SA_SetFacing(FACING_BEHAVIOR facing)
    {
        // Any value other than FACE_RIGHT flips the NPC to face left.
        if (facing == FACING_BEHAVIOR.FACE_RIGHT)
        {
            _transform.localScale = Vector3.one;
        }
        else
        {
            _transform.localScale = GL.flipped_x;
        }
    }
}
