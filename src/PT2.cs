/*
 * Holds static references to the scene's main game services and runs a comma-and-pipe text command
 * language over them. Initialize fills the references by finding named scene objects and their
 * components, then loads databases, sound effects, pickup definitions, the save file and item
 * sprites, in that order. LoadLevel and its fade callback share three static fields to carry a
 * room change across a fade to black. GIS_ProcessInstructions splits a command string, dispatches
 * each command to a handler, and those handlers parse positional and key$value arguments with the
 * GIS_Parse helpers before calling the referenced services.
 */
using UnityEngine;

public static class PT2
{
    /// <summary>
    /// Passed unchanged to the common sound effect loader, the pickup class loader and the item
    /// sprite loader during Initialize; nothing in this class reads it otherwise.
    /// </summary>
    public static bool IS_PHO_2 = false;
    
    /// <summary>
    /// Initialize does not assign this or gale_interacter, so both need a value before the
    /// level-load callback or any command that reaches them (RESET, send_message to "gale",
    /// apply_upgrade, change_gale_palette, record_checkpoint).
    /// </summary>
    public static IGaleScript gale_script;
    public static GaleInteracter gale_interacter;
    public static LevelBuildLogic level_builder;
    public static SaveFile save_file;
    public static SoundGenerator sound_g;
    public static ParticleGenerator p_g;
    public static LightEngine light_eng;
    public static ItemGenerator item_gen;
    public static JuiceEngine juicer;
    public static CameraLogic camera_control;
    public static Camera gui_camera;
    public static Camera unity_cam;
    public static TVHudLogic tv_hud;
    public static DirectorLogic director;
    public static SpriteLib sprite_lib;

    public static HeartHudLogic hud_heart;
    public static BatteryHudLogic hud_battery;
    public static StaminaHudLogic hud_stamina;
    public static MoneyHudLogic hud_money;

    public static MenuLogic menu;
    public static ThingWheelLogic thing_wheel;
    public static SubCommandsLogic sub_commands;
    public static DisplayMessagesLogic display_messages;
    public static GameBoardLogic game_board;
    public static ScreenCoversLogic screen_covers;
    public static bool game_paused;
    /// <summary>
    /// Holds a single constant and no other members.
    /// </summary>
    public static class SOUND_SYNTH { public const int SAME_SFX_NO_OVERLAP = 2; }


    /// <summary>
    /// Must run before any other member here, since every later method reads the fields it fills.
    /// GameObject.Find returns null for a missing or inactive object, so a missing scene object
    /// makes the following GetComponent call throw and stops the rest of setup.
    /// </summary>
    public static void Initialize()
    {
        level_builder = GameObject.Find("LevelBuilder").GetComponent<LevelBuildLogic>();
        // These five services are components on the same object as the level builder, so they are
        // fetched from it rather than searched for by name.
        light_eng = level_builder.GetComponent<LightEngine>();
        p_g = level_builder.GetComponent<ParticleGenerator>();
        item_gen = level_builder.GetComponent<ItemGenerator>();
        sound_g = level_builder.GetComponent<SoundGenerator>();
        juicer = level_builder.GetComponent<JuiceEngine>();

        camera_control = GameObject.Find("MainCam").GetComponent<CameraLogic>();

        gui_camera = GameObject.Find("GuiCamera").GetComponent<Camera>();
        // Iterating a Transform visits only its direct children, so each HUD element must sit one
        // level under the GUI camera; children with other names are skipped and any HUD field
        // whose child is missing stays null.
        foreach (Transform go in PT2.gui_camera.transform) {
            if (go.name == "ThingWheel") {
                thing_wheel = go.GetComponent<ThingWheelLogic>();
            } else if (go.name == "HeartHud") {
                hud_heart = go.GetComponent<HeartHudLogic>();
            } else if (go.name == "StaminaHud") {
                hud_stamina = go.GetComponent<StaminaHudLogic>();
            } else if (go.name == "MoneyHud") {
                hud_money = go.GetComponent<MoneyHudLogic>();
            } else if (go.name == "Menu") {
                menu = go.GetComponent<MenuLogic>();
            } else if (go.name == "SubCommands") {
                sub_commands = go.GetComponent<SubCommandsLogic>();
            } else if (go.name == "DisplayMessages") {
                display_messages = go.GetComponent<DisplayMessagesLogic>();
            } else if (go.name == "GameBoard") {
                game_board = go.GetComponent<GameBoardLogic>();
            } else if (go.name == "ScreenCovers") {
                screen_covers = go.GetComponent<ScreenCoversLogic>();
            } else if (go.name == "BatteryHud") {
                hud_battery = go.GetComponent<BatteryHudLogic>();
            }
        }

        // The world camera is taken from the same object as CameraLogic, so camera_control must be
        // found first.
        unity_cam = camera_control.GetComponent<Camera>();

        tv_hud = GameObject.Find("TVHud").GetComponent<TVHudLogic>();
        director = GameObject.Find("Director").GetComponent<DirectorLogic>();

        // The database is loaded first; the hurtbox reactions, sound effects and pickup
        // definitions are loaded after it, and the save file is created only after all of these.
        DB.InitializeDB();
        Hurtbox.Load_IPEAS_RxnsFromCSV();
        sound_g.LoadAllCommonSfx(IS_PHO_2);
        PickupLogic.LoadPickupClassDefinitions(IS_PHO_2);
        StartUp();

        // Item sprites are loaded after StartUp, so the save file already exists when they load.
        sprite_lib = GameObject.Find("SpriteLoader").GetComponent<SpriteLib>();
        sprite_lib.LoadItemSprites(IS_PHO_2);

        // The main camera object is switched on only as the last step, after every service and
        // data table is ready.
        camera_control.gameObject.SetActive(true);
    }

    /// <summary>
    /// Replaces any existing save file object with a new one, so calling it again discards whatever
    /// the previous SaveFile held in memory.
    /// </summary>
    public static void StartUp()
    {
        save_file = new SaveFile();
    }

    /// <summary>
    /// These three fields carry LoadLevel's arguments into _LoadLevelCallback, which runs later
    /// once the fade to black ends; a second LoadLevel before that callback overwrites them, and
    /// the callback sees only the newest values.
    /// </summary>
    static string _room_to_load;
    static Vector3 _pan_camera_amount;
    static bool _half_pan_only;

    /// <summary>
    /// Starts a room change: records the target room and the door id, optionally pans the camera
    /// away, then fades the screen to black and hands _LoadLevelCallback to the fade so the room
    /// opens only when the screen is dark.
    /// </summary>
    public static void LoadLevel(string room_name, int end_door_id, Vector3 pan_camera_amount = default(Vector3), bool zoom_in = false, float transition_time = 1f, bool half_pan_only = false)
    {
        _room_to_load = room_name;
        // The arrival door id goes straight into a static on LevelBuildLogic, so it is in place
        // before OpenLevel runs in the callback.
        LevelBuildLogic.door_end_id = end_door_id;
        _pan_camera_amount = pan_camera_amount;
        _half_pan_only = half_pan_only;

        // A zero pan vector, the default, means no camera motion at all, both here and in the
        // callback.
        if (pan_camera_amount != Vector3.zero)
        {
            camera_control.ActionPanCameraAway(pan_camera_amount, 1f, LeanTweenType.easeInQuad);
        }
        tv_hud.FadeToBlack(_LoadLevelCallback, transition_time, zoom_in);
    }

    /// <summary>
    /// Runs when the fade to black completes. A null or empty room name returns at once, so no
    /// level opens, no fade back to clear is started and Gale is not reset.
    /// </summary>
    static void _LoadLevelCallback()
    {
        if (string.IsNullOrEmpty(_room_to_load))
            return;

        // The same 0.6 second value times both the fade back to clear and the camera pan, so the
        // two finish together.
        float duration = 0.6f;
        // The level is opened before the fade to clear and before Gale is reset, so the new room
        // is built while the screen is still black.
        level_builder.OpenLevel(_room_to_load);
        tv_hud.FadeToClear(duration);
        gale_script.SendGaleCommand(GALE_CMD.RESET, 0f);

        // With half_pan_only set, only the outward pan from LoadLevel happens; the camera is not
        // panned back here.
        if (!_half_pan_only)
        {
            if (_pan_camera_amount != Vector3.zero)
            {
                // The pan target is Gale's position minus the pan vector, so the camera eases in
                // from the opposite side. Example: Gale at (10,5,0) with pan (4,0,0) gives a
                // target of (6,5,0).
                camera_control.ActionPanCameraToGale(gale_script.GetTransform().position - _pan_camera_amount, duration, LeanTweenType.easeOutQuad);
            }
        }
    }

    #region GIS PROCESSING
    
    #region GIS_Execute Functions
    
    /// <summary>
    /// Runs the instructions attached to one puzzle message. The map is a list of entries separated
    /// by '@', each written as MESSAGE_NAME:instructions; every entry whose name equals the enum's
    /// ToString text runs, in map order.
    /// </summary>
    public static void GIS_Execute_GisPuzzleMap(string gis_puzzle_map_string, PUZZLE_MSG puzzle_msg)
    {
        // A null or empty map means the object has no puzzle reactions, so nothing runs.
        if (gis_puzzle_map_string == null || gis_puzzle_map_string == string.Empty)
        {
            return;
        }

        string puzzle_msg_key = puzzle_msg.ToString();

        Debug.Log("Executed GIS Puzzle Map: " + gis_puzzle_map_string);

        string[] instructions = gis_puzzle_map_string.Split('@');
        for (int i = 0; i < instructions.Length; i++)
        {
            // Only the second ':'-separated field is run, so instruction text must not contain a
            // colon of its own.
            string[] key_val_pair = instructions[i].Split(':');
            if (key_val_pair[0].Equals(puzzle_msg_key))
            {
                // Instructions from a puzzle map always get a zero spawn position.
                GIS_ProcessInstructions(key_val_pair[1], Vector3.zero);
            }
        }
    }
    
#endregion

    #region GIS Handling dudes

    /// <summary>
    /// Turns a color spec into a Color. An 'H' prefix means hex digits follow; a 'C' prefix selects
    /// one of three named colors. An optional '-' followed by a fraction sets alpha; without it
    /// alpha is 255.
    /// </summary>
    public static Color GIS_ParseColor(string color_spec)
    {
        byte a;
        int dash_index = color_spec.IndexOf('-');

        if (dash_index == -1)
        {
            a = 255;
        }
        else
        {
            float alpha_percent = float.Parse(color_spec.Substring(dash_index + 1), System.Globalization.CultureInfo.InvariantCulture);
            // The fraction is scaled and truncated to a byte. Example: "Cred-0.5" gives dash_index
            // 4, 0.5 * 255 = 127.5, stored as 127.
            a = (byte)(alpha_percent * 255f);
        }

        if (color_spec[0] == 'H')
        {
            return GL.C_HexToColor(color_spec.Substring(1), a);
        }
        else if (color_spec[0] == 'C')
        {
            // The alpha suffix is removed before the name switch, so "Cred-0.5" matches the case
            // "Cred".
            if (dash_index > 0)
            {
                color_spec = color_spec.Substring(0, dash_index);
            }

            switch (color_spec)
            {
                case "Cred": return GL.C_HexToColor("ff0000", a);
                case "Cgreen": return GL.C_HexToColor("3cb878", a);
                case "Corange": return GL.C_HexToColor("f7941d", a);
            }

            throw new System.Exception("A GIS 'Color Format' argument requested an unrecognized color. Culprit: " + color_spec);
        }
        else
        {
            throw new System.Exception("A GIS 'Color Format' was incorrectly specified. Must start with 'H' or 'C'. Culprit: " + color_spec);
        }
    }

    /// <summary>
    /// Accepts two forms and returns the numbers as an array. "int_list_range(a/b)" yields every
    /// integer from a to b inclusive, counting up or down; "int_list(a/b/c)" yields the listed
    /// numbers in order. Values are split on '/' because commas already separate command arguments.
    /// </summary>
    public static int[] GIS_ParseIntList(string int_string_list)
    {
        if (int_string_list.StartsWith("int_list_range("))
        {
            // The 15 characters of "int_list_range(" and the closing ')' are cut off before
            // splitting.
            string[] data = int_string_list.Substring(15, int_string_list.Length - 16).Split('/');

            int rb = int.Parse(data[0]);
            int re = int.Parse(data[1]);
            // The array holds |rb - re| + 1 entries, so both ends are included. Example:
            // "int_list_range(5/2)" gives length 3, an array of 4, filled as 5,4,3,2.
            int length = Mathf.Abs(rb - re);

            int[] data_nums = new int[length + 1];
            if (rb < re)
            {
                for (int i = 0; i < data_nums.Length; i++)
                {
                    data_nums[i] = rb + i;
                }
            }
            else
            {
                // When rb equals re this branch runs and returns the single value rb.
                for (int i = 0; i < data_nums.Length; i++)
                {
                    data_nums[i] = rb - i;
                }
            }

            return data_nums;
        }
        else if (int_string_list.StartsWith("int_list("))
        {
            // Example: "int_list(1/4/7)" strips the nine-character prefix and the ')', then
            // returns [1,4,7].
            string[] data = int_string_list.Substring(9, int_string_list.Length - 10).Split('/');

            int[] data_nums = new int[data.Length];

            for (int i = 0; i < data.Length; i++)
            {
                data_nums[i] = int.Parse(data[i]);
            }

            return data_nums;
        }

        // Any other text, such as a missing underscore in the prefix, throws rather than returning
        // an empty list.
        throw new System.Exception("Incorrect 'int_list' format received. Are you missing an underbar? : " + int_string_list);
    }

    /// <summary>
    /// Returns a plain integer, or a random one for "int_rand(a/b/c)" (one listed value picked) and
    /// "int_range(a/b)" (any value from a to b inclusive). Only text that starts with 'i' is
    /// checked for these forms, so a leading '-' or a digit goes straight to int.Parse.
    /// </summary>
    public static int GIS_ParseInt(string int_string)
    {
        if (int_string[0] != 'i')
        {
            return int.Parse(int_string);
        }

        if (int_string.StartsWith("int_rand"))
        {
            string[] data = int_string.Substring(9, int_string.Length - 10).Split('/');

            // Unity's integer Random.Range excludes its upper bound, so any index from 0 to
            // data.Length - 1 can be picked and each listed value is equally likely.
            string chosen_shadow = data[Random.Range(0, data.Length)];

            return int.Parse(chosen_shadow);
        }
        else if (int_string.StartsWith("int_range("))
        {
            string[] data = int_string.Substring(10, int_string.Length - 11).Split('/');

            // The +1 makes the upper bound reachable. Example: "int_range(2/4)" calls
            // Random.Range(2, 5) and returns 2, 3 or 4.
            return UnityEngine.Random.Range(int.Parse(data[0]), int.Parse(data[1]) + 1);
        }
        else
        {
            throw new System.Exception("GI_ParseInt received a bad input string: " + int_string);
        }
    }

    /// <summary>
    /// Float counterpart of GIS_ParseInt: plain numbers, "float_rand(a/b/c)" picks one listed value
    /// and "float_range(a/b)" returns a value spread between a and b. Parsing uses the invariant
    /// culture, so the decimal separator is always '.' whatever the system locale.
    /// </summary>
    public static float GIS_ParseFloat(string float_string)
    {
        if (float_string[0] != 'f')
        {
            return float.Parse(float_string, System.Globalization.CultureInfo.InvariantCulture);
        }

        if (float_string.StartsWith("float_rand"))
        {
            string[] data = float_string.Substring(11, float_string.Length - 12).Split('/');

            string chosen_shadow = data[Random.Range(0, data.Length)];

            return float.Parse(chosen_shadow, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (float_string.StartsWith("float_range("))
        {
            string[] data = float_string.Substring(12, float_string.Length - 13).Split('/');

            float float_start = float.Parse(data[0], System.Globalization.CultureInfo.InvariantCulture);
            float float_end = float.Parse(data[1], System.Globalization.CultureInfo.InvariantCulture);

            // Interpolates with Random.value. Example: "float_range(1/3)" with Random.value 0.25
            // returns 1 + 0.25 * 2 = 1.5.
            return (float_start + Random.value * (float_end - float_start));
        }
        else
        {
            throw new System.Exception("GI_ParseFloat received a bad input string: " + float_string);
        }
    }

    /// <summary>
    /// Builds a position from one of three forms: "tmx(x/y)" from tile coordinates, "vec3(x/y/z)"
    /// taken literally, or "name(key)" with an optional "+vector" offset that is itself parsed by
    /// this method.
    /// </summary>
    public static Vector3 GIS_ParseVec(string vec_string)
    {
        if (vec_string.StartsWith("tmx("))
        {
            string[] data = vec_string.Substring(4, vec_string.Length - 5).Split('/');

            // The two constants cancel, so x is the parsed value unchanged.
            float tile_pos_x = float.Parse(data[0], System.Globalization.CultureInfo.InvariantCulture) - 0.5f + 0.5f;
            float tile_pos_y = float.Parse(data[1], System.Globalization.CultureInfo.InvariantCulture);
            // The y axis is flipped against a fixed value. Example: "tmx(3/10)" gives x 3 and y =
            // 127.5 - 10 - 0.5 = 117, so z is 0.
            tile_pos_y = 127.5f - tile_pos_y - 0.5f;

            return new Vector3(tile_pos_x, tile_pos_y, 0f);
        }
        else if (vec_string.StartsWith("vec3("))
        {
            string[] data = vec_string.Substring(5, vec_string.Length - 6).Split('/');

            if (data.Length != 3)
            {
                throw new System.Exception("GI_ParseVec expected 3 numbers to be specified for data of type 'vec3'");
            }

            float x = float.Parse(data[0], System.Globalization.CultureInfo.InvariantCulture);
            float y = float.Parse(data[1], System.Globalization.CultureInfo.InvariantCulture);
            float z = float.Parse(data[2], System.Globalization.CultureInfo.InvariantCulture);

            return new Vector3(x, y, z);
        }
        else if (vec_string.StartsWith("name("))
        {
            // Splitting on '+' separates the name from its offset. Example:
            // "name(door)+vec3(0/1/0)" returns door's position plus (0,1,0); only the first
            // segment after '+' is used.
            string[] name_and_offset = vec_string.Split('+');

            // Cuts off "name(" and the closing ')' to get the key used in the director's name map;
            // a key not in the map throws from the dictionary.
            string object_name = name_and_offset[0].Substring(5, name_and_offset[0].Length - 6);

            if (name_and_offset.Length == 1)
            {
                return director.name_transform_map[object_name].position;
            }
            else
            {
                return director.name_transform_map[object_name].position + GIS_ParseVec(name_and_offset[1]);
            }
        }
        else
        {
            throw new System.Exception("GI_ParseVec received a bad input string. Check your Commas? " + vec_string);
        }
    }

    #region GIS HandleFoos

    #region GIS common dudes
    
    /// <summary>
    /// Plays a sound effect. args[1] is the effect: a number for common effects (any GIS_ParseInt
    /// form, so int_rand works) or a file name for uncommon ones. Options from index 2 are
    /// key$value pairs for pos, vol, pan and pitch.
    /// </summary>
    public static void _GIS_HandleSfx(string[] args, bool is_common, Vector3 position)
    {
        float volume = 1f;
        float pan = 0f;
        float pitch = 1f;

        for (int i = 2; i < args.Length; i++) // index 2 b/c 0 and 1 are for the instruction code, and the sfx
        {
            string[] key_value_pair = args[i].Split('$');

            if (key_value_pair[0] == "pos")
            {
                position = GIS_ParseVec(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "vol")
            {
                volume = GIS_ParseFloat(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "pan")
            {
                pan = GIS_ParseFloat(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "pitch")
            {
                pitch = GIS_ParseFloat(key_value_pair[1]);
            }
            else
            {
                // Options are parsed before the sound is started, so an unknown key throws and no
                // sound plays.
                throw new System.Exception("GIS '(un)common_sfx' command was given invalid input string");
            }
        }

        if (is_common)
        {
            int sfx_id = GIS_ParseInt(args[1]);
            sound_g.PlayCommonSfx(sfx_id, position, volume, pan, pitch, 0f);
        }
        else
        {
            string filename = args[1];
            sound_g.PlayUncommonSfx(filename, position, volume, pan, pitch, 0f);
        }
    }
    
    /// <summary>
    /// Spawns custom particles. args[1] must match a C_PART enum name exactly, since Enum.Parse is
    /// case sensitive here and throws on an unknown name. The position and color arguments are
    /// defaults that the pos and color keys can override.
    /// </summary>
    public static void _GIS_HandleCustomParticles(string[] args, Vector3 ipeas_particle_pos, string color)
    {
        ParticleGenerator.C_PART c_part_id = (ParticleGenerator.C_PART)System.Enum.Parse(typeof(ParticleGenerator.C_PART), args[1]);
        Vector3 position = ipeas_particle_pos;
        int intensity = 0;
        Vector2 deviation = Vector2.zero;
        DIRECTION dir = DIRECTION.UP;

        for (int i = 2; i < args.Length; i++) // index 2 b/c 0 and 1 are for the instruction code, and the item char
        {
            string[] key_value_pair = args[i].Split('$');

            if (key_value_pair[0] == "pos")
            {
                position = GIS_ParseVec(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "intensity")
            {
                intensity = GIS_ParseInt(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "deviation")
            {
                // A vec3 or tmx value is assigned to a Vector2, so its z component is dropped.
                deviation = GIS_ParseVec(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "dir")
            {
                dir = (DIRECTION)System.Enum.Parse(typeof(DIRECTION), key_value_pair[1]);
            }
            else if (key_value_pair[0] == "color")
            {
                color = key_value_pair[1];
            }
            else
            {
                throw new System.Exception("GIS 'cpart' command was given invalid input string");
            }
        }

        // Intensity stays 0 and direction stays UP unless the command sets them.
        p_g.GenerateCustomParticles(c_part_id, position, intensity, deviation, dir, color, false);
    }
    
    /// <summary>
    /// Forwards an emitter name and command text unchanged; both are required positional arguments.
    /// </summary>
    static void _GIS_HandleParticleEmitter(string[] args)
    {
        string pe_name = args[1];
        string pe_command = args[2];

        p_g.SendParticleEmitterNewCmd(pe_name, pe_command);
    }

    /// <summary>
    /// Moves the named object to the parsed position at once, without any tween.
    /// </summary>
    static void _GIS_HandlePut(string[] args)
    {
        Transform transform = director.name_transform_map[args[1]];
        transform.position = GIS_ParseVec(args[2]);
    }

    /// <summary>
    /// args[1] is the required checkpoint position. The camera config defaults to the one active
    /// now and facing defaults to "keep"; the do_not_flush key only needs to appear, any value
    /// after '$' is ignored.
    /// </summary>
    static void _GIS_HandleRecordCheckpoint(string[] args)
    {
        Vector3 pos = GIS_ParseVec(args[1]);
        int config = camera_control._curr_camera_config;
        string face_dir = "keep";
        bool flush_pickups = true;

        for (int i = 2; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            if (key_value_pair[0] == "config")
            {
                config = int.Parse(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "facing")
            {
                face_dir = key_value_pair[1];
            }
            else if (key_value_pair[0] == "do_not_flush")
            {
                flush_pickups = false;
            }
            else
            {
                throw new System.Exception("GIS 'record_checkpoint' command was given invalid parameter! Culprit: " + args[i]);
            }
        }

        gale_interacter.RecordCheckpoint(pos, config, face_dir, flush_pickups);
    }
    
   /// <summary>
   /// Spawns loot of the integer type in args[1]. Options set amount, shiny, partial, position,
   /// velocity and flipped, and at most one inner command that runs later through SpawnLoot.
   /// Example: "SPAWN_loot,3,amt$5,loot_GIS_PACK$12" spawns 5 of type 3 carrying the inner command
   /// "GIS_PACK,12".
   /// </summary>
   static void _GIS_HandleSpawnLoot(string[] args, Vector3 spawn_position)
    {
        int loot_type = int.Parse(args[1]);
        int loot_amount = 1;
        string gis_event = null;
        bool is_shiny = false;
        bool is_partial_amount = false;

        // Default launch velocity is straight up; a velocity option replaces it, and its z is
        // dropped on conversion to Vector2.
        Vector2 velocity = new Vector2(0f, 12.5f);

        bool is_facing_right = true;

        for (int i = 2; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            if (key_value_pair[0] == "amt")
            {
                loot_amount = int.Parse(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "shiny")
            {
                is_shiny = true;
            }
            else if (key_value_pair[0] == "partial")
            {
                is_partial_amount = true;
            }
            else if (key_value_pair[0] == "pos")
            {
                spawn_position = GIS_ParseVec(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "velocity")
            {
                velocity = GIS_ParseVec(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "flipped")
            {
                is_facing_right = false;
            }
            else if (key_value_pair[0] == "loot_GIS_PACK")
            {
                // Both inner-command keys share gis_event, so a second one of either kind throws
                // instead of overwriting the first.
                if (gis_event != null)
                {
                    throw new System.Exception("GIS 'SPAWN_loot' command cannot contain two inner GIS commands!");
                }

                // The inner value cannot contain a comma, because the outer command was already
                // split on commas; the comma is added here when the command is rebuilt.
                gis_event = "GIS_PACK," + key_value_pair[1];
            }
            else if (key_value_pair[0] == "loot_GIS_MARK_SI")
            {
                if (gis_event != null)
                {
                    throw new System.Exception("GIS 'SPAWN_loot' command cannot contain two inner GIS commands!");
                }

                // Always builds a mark that sets the save flag to true.
                gis_event = "FILE_MARK_SI," + key_value_pair[1] + ",true";
            }
            else
            {
                throw new System.Exception("GIS 'SPAWN_loot' command was given invalid input string : " + key_value_pair[0]);
            }
        }

        item_gen.SpawnLoot(loot_type, loot_amount, spawn_position, gis_event, velocity, is_shiny, is_partial_amount, is_facing_right, false, 0f, 5f);
    }
    
    /// <summary>
    /// Both arguments are positional: a PICKUP_CLASS name, then a plain integer amount. Position
    /// comes from the caller's spawn position.
    /// </summary>
    static void _GIS_HandleSpawnPickup(string[] args, Vector3 spawn_position)
    {
        PickupLogic.PICKUP_CLASS p_class = (PickupLogic.PICKUP_CLASS)System.Enum.Parse(typeof(PickupLogic.PICKUP_CLASS), args[1]);
        int amount = int.Parse(args[2]);

        item_gen.SpawnPickups(p_class, amount, spawn_position);
    }
    
    /// <summary>
    /// Hiding needs no arguments and returns before args is read; showing needs a PICKUP_CLASS name
    /// in args[1].
    /// </summary>
    public static void _GIS_HandleMoneyHud(string[] args, bool show_hud)
    {
        if (!show_hud)
        {
            hud_money.GIS_ForceHudHide();
            return;
        }

        PickupLogic.PICKUP_CLASS p_class = (PickupLogic.PICKUP_CLASS)System.Enum.Parse(typeof(PickupLogic.PICKUP_CLASS), args[1]);
        hud_money.GIS_ShowHud(p_class);
    }
    
    /// <summary>
    /// The three black-bar command names share this handler and args[0] picks the behaviour: "in"
    /// moves to 0.2 over 1 second, "out" moves to 0, and any other name, meaning black_bars_move,
    /// reads ratio, time and lean options, where unknown keys are skipped silently.
    /// </summary>
    private static void _GIS_HandleBlackBars(string[] args)
    {
        if (args[0] == "black_bars_in") {
            screen_covers.BlackBarsMove(0.2f, 1f, LeanTweenType.easeOutQuad);
        } else if (args[0] == "black_bars_out") {
            screen_covers.BlackBarsMove(0f, 1f, LeanTweenType.easeOutQuad);
        } else {
            float ratio = 0.2f;
            float duration = 1f;
            LeanTweenType easeType = LeanTweenType.easeOutQuad;

            for (int i = 1; i < args.Length; i++) {
                string[] key_value_pair = args[i].Split('$');

                if (key_value_pair[0] == "ratio") {
                    ratio = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
                } else if (key_value_pair[0] == "time") {
                    duration = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
                } else if (key_value_pair[0] == "lean") {
                    easeType = (LeanTweenType)System.Enum.Parse(typeof(LeanTweenType), key_value_pair[1]);
                }
            }
            DebugTexter.Inform("GIS Black Bars MOVE! " + ratio + ", " + duration, GL.black_color);
            screen_covers.BlackBarsMove(ratio, duration, easeType);
        }
    }
    
    /// <summary>
    /// Options are key$value pairs from index 1; the color is passed on as text and any unknown key
    /// throws.
    /// </summary>
    private static void _GIS_HandleHazeScreen(string[] args)
    {
        string color = "ffffff";
        float alpha = 0.5f; // Standard
        float transition = 0.25f; // Standard
        float hold = 0.25f; // Standard
        
        for(int i = 1;i < args.Length;i++) {
            string[] argument = args[i].Split('$');
			if(argument[0] == "color") {
			    color = argument[1];
			} else if(argument[0] == "alpha") {
			    alpha = float.Parse(argument[1], System.Globalization.CultureInfo.InvariantCulture);
			} else if(argument[0] == "transition") {
			    transition = float.Parse(argument[1], System.Globalization.CultureInfo.InvariantCulture);
			} else if(argument[0] == "hold_time") {
			    hold = float.Parse(argument[1], System.Globalization.CultureInfo.InvariantCulture);
			} else {
			    throw new System.Exception("GIS 'haze_screen' command was given invalid argument! Culprit: " + argument[0]);
			}
        }
        
        screen_covers.HazeScreen(color, alpha, transition, hold);
    }
    
    /// <summary>
    /// Applies a pickup effect to the save file directly, with no pickup object spawned. Example:
    /// "money_adjust,&lt;class&gt;,50" applies 50 of that class.
    /// </summary>
    static void _GIS_HandleMoneyAdjust(string[] args)
    {
        PickupLogic.PICKUP_CLASS p_class = (PickupLogic.PICKUP_CLASS)System.Enum.Parse(typeof(PickupLogic.PICKUP_CLASS), args[1]);
        int amount = int.Parse(args[2]);

        save_file.ApplyPickupEffect(p_class, amount);
    }
    
    #endregion

    #region GIS special dudes

    /// <summary>
    /// Every option has a default, so a bare "action_shake" shakes for 0.25 seconds at 0.0625
    /// intensity. The value of the xy_x_y key is passed in the face_dir parameter.
    /// </summary>
    public static void _GIS_HandleActionShake(string[] args)
    {
        float duration = 0.25f;
        float intensity = 0.0625f;
        int shake_interval = 2;
        int face_dir = 0;

        for (int i = 1; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            if (key_value_pair[0] == "duration")
            {
                duration = GIS_ParseFloat(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "intensity")
            {
                intensity = GIS_ParseFloat(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "shake_interval")
            {
                shake_interval = GIS_ParseInt(key_value_pair[1]);
            }
            else if (key_value_pair[0] == "xy_x_y")
            {
                face_dir = GIS_ParseInt(key_value_pair[1]);
            }
            else
            {
                throw new System.Exception("GIS 'action_shake' command was given invalid input string");
            }
        }

        camera_control.ActionShake(duration, intensity, shake_interval, face_dir);
    }

    /// <summary>
    /// args[1] accepts any GIS_ParseFloat form, including float_range.
    /// </summary>
    private static void _GIS_HandleActionPause(string[] args)
    {
       director.ActionPause(GIS_ParseFloat(args[1]));
    }

    /// <summary>
    /// args[1] must be a STAT_UPGRADE enum name exactly.
    /// </summary>
    private static void _GIS_HandleApplyUpgrade(string[] args)
    {
        GaleInteracter.STAT_UPGRADE stat_upgrade = (GaleInteracter.STAT_UPGRADE)System.Enum.Parse(typeof(GaleInteracter.STAT_UPGRADE), args[1]);
        gale_script.ApplyGaleUpgrade(stat_upgrade);
    }
    
    /// <summary>
    /// args[1] names the music to adjust; the query "all" also sets affect_all_music, and the query
    /// text is still passed along. Unknown option keys are skipped without an error.
    /// </summary>
    private static void _GIS_HandleMusicAdjust(string[] args)
    {
        string query = args[1];
        bool affect_all_music = query == "all";
        float volume = 1f;
        float fade_rate = 1f;
        bool restart = false;
        
        for (int i = 2; i < args.Length;i++)
        {
            string[] key_value_pair = args[i].Split('$');

            if (key_value_pair[0] == "vol"){
                volume = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (key_value_pair[0] == "rate"){
                fade_rate = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (key_value_pair[0] == "restart")
            {
                restart = true;
            }
        }
        
        DebugTexter.Inform("Restart = " + restart, GL.yellow_color);
        sound_g.AdjustMusicVolume(query, volume, fade_rate, restart, affect_all_music);
    }

    /// <summary>
    /// Tweens only the alpha of the first SpriteRenderer found on the named object or its children.
    /// args[2] is the target alpha; options are the time and a using_palette flag, and unknown keys
    /// are skipped.
    /// </summary>
    private static void _GIS_HandleAnyAlphaTween(string[] args)
    {
        string query = args[1];

        float alpha  = float.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture);
        float time_to_change_alpha = 0.5f;

        bool use_palette = false;

        for (int i = 3; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            if (key_value_pair[0] == "time")
            {
                time_to_change_alpha = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (key_value_pair[0] == "using_palette")
            {
                use_palette = true;
            }
        }

        Transform ts = director.name_transform_map[query];

        SpriteRenderer sr = ts.GetComponentInChildren<SpriteRenderer>();
        Color original_color = sr.color;
        // The current RGB is kept, so the tween changes only alpha. Example: alpha 0 with the
        // default time fades the sprite out over 0.5 seconds.
        Color new_color = new Color(original_color.r, original_color.g, original_color.b, alpha);

        juicer.J_ColorLerp(sr, use_palette, original_color, new_color, time_to_change_alpha, 0f);
    }

    /// <summary>
    /// Sets the alpha of the top tile layer. args[1] is the target alpha; duration defaults to 0.25
    /// seconds.
    /// </summary>
    static void _GIS_HandleAlphaFadeTiles(string[] args)
    {
        float alpha = GIS_ParseFloat(args[1]);
        float duration = 0.25f;
        bool change_immediately = false;

        for (int i = 2; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "duration":
                    duration = GIS_ParseFloat(key_value_pair[1]);

                    // A duration of 0 is treated like set_immediately.
                    if (duration == 0)
                        change_immediately = true;

                    break;

                case "set_immediately":
                    change_immediately = true;
                    break;

                default:
                    throw new System.Exception("Malformed AlphaFade trigger! unknown property : " + key_value_pair[0]);
            }
        }

        light_eng.SetTopTileLayerAlpha(alpha, duration, change_immediately);
    }

    /// <summary>
    /// Unlike the other handlers, this loop also visits args[0]; the command name matches no case
    /// and is skipped, as is any unknown key. Level and custom stay -1 unless given and are passed
    /// to ForceZoom as they are.
    /// </summary>
    static void _GIS_HandleZoomCamera(string[] command_args)
    {
        int level = -1;
        float custom = -1f;
        float time_to_zoom = 1f;

        foreach (string data in command_args)
        {
            string[] key_value_pair = data.Split('$');

            switch (key_value_pair[0])
            {
                case "lvl":
                    level = GIS_ParseInt(key_value_pair[1]);
                    break;

                case "custom":
                    custom = GIS_ParseFloat(key_value_pair[1]);
                    break;

                case "t":
                case "time":
                    time_to_zoom = GIS_ParseFloat(key_value_pair[1]);
                    break;
            }
        }

        camera_control.ForceZoom(level, time_to_zoom, custom);
    }

    /// <summary>
    /// The id defaults to 0 when omitted. The transition must be "smooth" (1) or "instant" (0);
    /// anything else throws.
    /// </summary>
    static void _GIS_HandleCamConfigChange(string[] args)
    {
        int uid = 0;
        int transition_type = 0;

        for (int i = 1; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');


            switch (key_value_pair[0])
            {
                case "id":
                    uid = GIS_ParseInt(key_value_pair[1]);
                    break;

                case "transition":
                    if (key_value_pair[1] == "smooth")
                    {
                        transition_type = 1;
                    }
                    else if (key_value_pair[1] == "instant")
                    {
                        transition_type = 0;
                    }
                    else
                    {
                        throw new System.Exception("GIS command 'cam_config_change' received a bad transition value");
                    }
                    break;

                default:
                    throw new System.Exception("Malformed Trigger for a camera_config_change");
            }
        }

        camera_control.SwitchCameraConfig(uid, transition_type, false, -1);
    }

    /// <summary>
    /// Every argument is optional: name sets the target object, line sets the dialogue through
    /// DB.GetLine, and take_control must be literally "true" or "false". Without a line the
    /// dialogue id stays -1.
    /// </summary>
    static void _GIS_HandleCutscene(string[] args)
    {
        Transform target = null;
        string target_name = null;

        int dialogue_key_id = -1;
        bool take_control = true;

        for (int i = 1; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "name":
                    target_name = key_value_pair[1];
                    break;

                case "line":
                    dialogue_key_id = DB.GetLine(key_value_pair[1]);
                    break;

                case "take_control":
                    if (key_value_pair[1] == "true")
                    {
                        take_control = true;
                    }
                    else if (key_value_pair[1] == "false")
                    {
                        take_control = false;
                    }
                    else
                    {
                        throw new System.Exception("GIS cmd 'cutscene' received an invalid value for argument 'take_control'");
                    }
                    break;

                default:
                    throw new System.Exception("Malformed specification of a GIS cmd 'cutscene'");
            }
        }

        // The target is looked up only when a name was given, so an unnamed cutscene passes a null
        // target.
        if (target_name != null)
        {
            target = director.name_transform_map[target_name];
        }

        director.StartCommand(dialogue_key_id, target, take_control);
    }

    /// <summary>
    /// args[1] names a GALE_PALETTE_PART and args[2] the palette index, which may use a random int
    /// form.
    /// </summary>
    static void _GIS_HandleGalePaletteChange(string[] args)
    {
        GALE_PALETTE_PART part = (GALE_PALETTE_PART)System.Enum.Parse(typeof(GALE_PALETTE_PART), args[1]);
        int index = GIS_ParseInt(args[2]);

        gale_script.ChangePalette(part, index);
    }

    /// <summary>
    /// All three arguments are positional and required: position, then SYMBOL and DISPLAY_STYLE
    /// enum names.
    /// </summary>
    static void _GIS_HandleDisplaySymbol(string[] args)
    {
        Vector3 position = GIS_ParseVec(args[1]);
        DamageNumberLogic.SYMBOL item_symbol = (DamageNumberLogic.SYMBOL)System.Enum.Parse(typeof(DamageNumberLogic.SYMBOL), args[2]);
        DamageNumberLogic.DISPLAY_STYLE d_style = (DamageNumberLogic.DISPLAY_STYLE)System.Enum.Parse(typeof(DamageNumberLogic.DISPLAY_STYLE), args[3]);

        item_gen.DisplaySymbol(position, item_symbol, d_style, null);
    }

    /// <summary>
    /// args[1] is a translation key whose text is a format string; its {0} is filled with the name
    /// that the save file returns for args[2]. An optional args[3] picks the message type instead
    /// of SMALL_ITEM_GET.
    /// </summary>
    static void _GIS_HandleDisplaySmallMsg(string[] args)
    {
        string file_key = DB.TRANSLATE_map[args[1]];
        string item_name = save_file.FetchNameRequest(args[2]);

        DisplayMessagesLogic.MSG_TYPE dmlMsgType = DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET;

        if (args.Length > 3)
        {
            dmlMsgType = (DisplayMessagesLogic.MSG_TYPE)System.Enum.Parse(typeof(DisplayMessagesLogic.MSG_TYPE), args[3]);
        }
        
        display_messages.DisplayMessage(string.Format(file_key, item_name), dmlMsgType);
    }

    /// <summary>
    /// Sends an event to one object. For "gale", args[2] is a GALE_CMD name with an optional delay
    /// in args[3]; for other keys, args[2] goes out as an integer event if it parses as an int,
    /// otherwise as a string event.
    /// </summary>
    static void _GIS_HandleSendEvent(string[] args)
    {
        string object_key = args[1];

        if (object_key == "gale")
        {
            GALE_CMD gale_cmd = (GALE_CMD)System.Enum.Parse(typeof(GALE_CMD), args[2]);
            float delay = args.Length > 3 ? float.Parse(args[3], System.Globalization.CultureInfo.InvariantCulture) : 0f;

            gale_script.SendGaleCommand(gale_cmd, delay);
        }
        else
        {
            string id_as_string = null;
            int id_as_int = -1;

            // Example: "send_message,door_a,3" calls InformEvent(3), while
            // "send_message,door_a,open" calls InformStringEvent("open").
            if (!int.TryParse(args[2], out id_as_int))
            {
                id_as_string = args[2];
            }

            if (!director.name_transform_map.ContainsKey(object_key))
            {
                throw new System.Exception("director.name_transform_map DOES NOT CONTAIN " + object_key);
            }
            else
            {
                // The component is fetched by interface type, so whichever component on that
                // object implements IMessageInterface receives the event.
                IMessageInterface im_if = (IMessageInterface)(director.name_transform_map[object_key].GetComponent(typeof(IMessageInterface)));

                if (id_as_string != null)
                {
                    im_if.InformStringEvent(id_as_string);
                }
                else
                {
                    im_if.InformEvent(id_as_int);
                }
            }
        }
    }

    /// <summary>
    /// Both id and msg must be given; the NONE message or an id of -1, whether omitted or written
    /// out, throws instead of broadcasting.
    /// </summary>
    private static void _GIS_HandlePuzzle(string[] args)
    {
        PUZZLE_MSG puzzle_msg = PUZZLE_MSG.NONE;
        int puzzle_broadcast_id = -1;

        for (int i = 1; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "id":
                    puzzle_broadcast_id = GIS_ParseInt(key_value_pair[1]);
                    break;

                case "msg":
                    puzzle_msg = (PUZZLE_MSG)System.Enum.Parse(typeof(PUZZLE_MSG), key_value_pair[1]);
                    break;

                default:
                    throw new System.Exception("Malformed specification of a 'puzzle' GIS command");
            }
        }

        if (puzzle_msg == PUZZLE_MSG.NONE || puzzle_broadcast_id == -1)
        {
            throw new System.Exception("GIS cmd must have valid 'id' and 'msg' arguments supplied");
        }

        LevelBuildLogic.BroadcastPuzzleMsg(puzzle_broadcast_id, puzzle_msg);
    }

    /// <summary>
    /// Changes a named light. Intensity and range default to -1 as a "not set" marker. Only one
    /// property is changed per command: intensity if given, otherwise range, otherwise color.
    /// </summary>
    static void _GIS_HandleLightChange(string[] args)
    {
        string light_unit_key = args[1];
        float light_range = -1f; // Defaults to -1f to be ignored
        float light_intensity = -1f; // ^. Same.
        string light_color_spec = null;

        float duration = 0.5f;
        LeanTweenType tween = LeanTweenType.linear;

        // Standard light params
        for (int i = 2; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "intensity":
                    light_intensity = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "range":
                    light_range = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "color":
                    light_color_spec = key_value_pair[1];
                    break;

                case "time":
                case "t":
                    duration = GIS_ParseFloat(key_value_pair[1]);
                    break;

                case "tween":
                    tween = (LeanTweenType)System.Enum.Parse(typeof(LeanTweenType), key_value_pair[1]);
                    break;

                default:
                    throw new System.Exception("Malformed specification of a 'light_change' GIS command. Culprit: " + key_value_pair[0]);
            }
        }

        // The light is looked up after the options are parsed, so a malformed option throws before
        // the name is checked.
        LightUnitLogic lul = director.name_transform_map[light_unit_key].GetComponent<LightUnitLogic>();

        if (light_intensity != -1f)
        {
            lul.RealTime_ChangeIntensity(light_intensity, duration, tween);
        }
        else if (light_range != -1f)
        {
            lul.RealTime_ChangeRange(light_range, duration, tween);
        }
        else
        {
            lul.RealTime_ChangeColor(light_color_spec, duration, tween);
        }
    }

    /// <summary>
    /// Lerps the sprite color of every animated tile in the args[1] list, which takes either
    /// int_list form. Colors default to blue then white over 0.5 seconds, and hex values go through
    /// GL.C_HexToColor.
    /// </summary>
    static void _GIS_Handle_AT_ColorLerp(string[] args)
    {
        int[] anim_tile_id_list = GIS_ParseIntList(args[1]);

        Color col_a = Color.blue;
        Color col_b = Color.white;
        float time = 0.5f;

        for (int i = 2; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "from_color":
                    col_a = GL.C_HexToColor(key_value_pair[1]);
                    break;

                case "to_color":
                    col_b = GL.C_HexToColor(key_value_pair[1]);
                    break;

                case "time":
                case "t":
                    time = GIS_ParseFloat(key_value_pair[1]);
                    break;

                default:
                    throw new System.Exception("Malformed specification of an 'AT_color_lerp' GIS command");
            }
        }

        for (int i = 0; i < anim_tile_id_list.Length; i++)
        {
            Animator el_animator = level_builder.GetControlledAnimTile(anim_tile_id_list[i]);
            juicer.J_ColorLerp(el_animator.GetComponent<SpriteRenderer>(), false, col_a, col_b, time, 0f);
        }
    }

    /// <summary>
    /// anim is required. With a delay of 0 every listed tile switches at once here; otherwise the
    /// raw args[1] text goes to the juicer, which staggers the starts by that delay.
    /// </summary>
    private static void _GIS_Handle_AT_PlayInOrder(string[] args)
    {
        int new_anim_state = -1;
        float delay_between_starts = 0.25f;

        for (int i = 2; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "anim":
                    new_anim_state = GIS_ParseInt(key_value_pair[1]);
                    break;

                case "time":
                case "t":
                    delay_between_starts = GIS_ParseFloat(key_value_pair[1]);
                    break;

                default:
                    throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command");
            }
        }

        if (new_anim_state == -1)
        {
            throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command. 'anim' arg must be provided");
        }
        else if (delay_between_starts == 0f)
        {
            int[] anim_tile_id_list = GIS_ParseIntList(args[1]);
            for (int i = 0; i < anim_tile_id_list.Length; i++)
            {
                Animator el_animator = level_builder.GetControlledAnimTile(anim_tile_id_list[i]);
                // The animator is enabled before its state is set, so tiles that were stopped
                // start again.
                el_animator.enabled = true;
                el_animator.SetInteger(GL.anim, new_anim_state);
            }
        }
        else
        {
            juicer.J_AnimatedTilePlayInOrder(args[1], new_anim_state, delay_between_starts);
        }
    }

    /// <summary>
    /// Tweens the named object to an absolute position given in args[2]; duration defaults to 1
    /// second and easing to linear.
    /// </summary>
    private static void _GIS_Handle_AT_Move(string[] args)
    {
        string transform_key = args[1];
        Vector3 new_position = GIS_ParseVec(args[2]);
        float duration = 1f;
        LeanTweenType tween = LeanTweenType.linear;

        for (int i = 3; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "duration":
                    duration = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "tween":
                    tween = (LeanTweenType)System.Enum.Parse(typeof(LeanTweenType), key_value_pair[1]);
                    break;

                default:
                    throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command");
            }
        }

        LeanTween.move(director.name_transform_map[transform_key].gameObject, new_position, duration).setEase(tween);
    }

    /// <summary>
    /// Creates a short-lived hitbox. args[1] is the position and args[2] the key of a base attack
    /// stat in DB.AT_map; options change knockback, size, duration and team orientation. Duration
    /// defaults to 0.1 seconds and orientation to ENEMY.
    /// </summary>
    static void _GIS_HandleBorrowHitbox(string[] args)
    {
        Vector3 position = GIS_ParseVec(args[1]);

        Hitbox.AttackStat attack_stat = new Hitbox.AttackStat();
        attack_stat = DB.AT_map[args[2]];

        float duration = 0.1f;

        Vector2 size = Vector2.one;
        Hitbox.TEAM_ORIENTATION team_orientation = Hitbox.TEAM_ORIENTATION.ENEMY;

        for (int i = 3; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "kb_force":
                    attack_stat.knock_back_force = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "kb_angle":
                    attack_stat.knock_back_angle = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "size":
                    size = GIS_ParseVec(key_value_pair[1]);
                    break;

                case "duration":
                    duration = float.Parse(key_value_pair[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case "orientation":
                    team_orientation = (Hitbox.TEAM_ORIENTATION)System.Enum.Parse(typeof(Hitbox.TEAM_ORIENTATION), key_value_pair[1]);
                    break;

                default:
                    throw new System.Exception("Malformed specification of a 'HIT' GIS command");
            }
        }

        item_gen.BorrowHitbox(duration, true, position, size, attack_stat, null, team_orientation, 0f);
    }

    /// <summary>
    /// An all-digit specifier is treated as an animated tile id; anything else is a name in the
    /// director's map. A negative number contains '-', so it takes the name path.
    /// </summary>
    private static void _GIS_Handle_AT_Play(string[] args)
    {
        string ani_tile_specifier = args[1];

        bool control_by_single_anim = true;

        for (int n_index = 0; n_index < ani_tile_specifier.Length; n_index++)
        {
            if (!char.IsDigit(ani_tile_specifier[n_index]))
            {
                control_by_single_anim = false;
                break;
            }
        }

        Animator el_animator;

        if (control_by_single_anim)
        {
            el_animator = level_builder.GetControlledAnimTile(int.Parse(ani_tile_specifier));
        }
        else
        {
            el_animator = director.name_transform_map[ani_tile_specifier].GetComponent<Animator>();
        }

        // Enabling before setting the state ensures a stopped tile plays the new state.
        el_animator.enabled = true;
        el_animator.SetInteger(GL.anim, int.Parse(args[2]));
    }

    /// <summary>
    /// With the default time of 0 each listed tile's animator is switched on or off at once; a
    /// non-zero time hands the raw args[1] text to the juicer's timed resume or stop.
    /// </summary>
    private static void _GIS_Handle_AT_ResumeStop(string[] args, bool is_resume = true)
    {
        float time = 0f;

        for (int i = 2; i < args.Length; i++)
        {
            string[] key_value_pair = args[i].Split('$');

            switch (key_value_pair[0])
            {
                case "time":
                case "t":
                    time = GIS_ParseFloat(key_value_pair[1]);
                    break;

                default:
                    throw new System.Exception("Malformed specification of an 'AT_play_in_order' GIS command");
            }
        }

        if (time == 0f)
        {
            int[] anim_tile_id_list = GIS_ParseIntList(args[1]);

            for (int i = 0; i < anim_tile_id_list.Length; i++)
            {
                Animator el_animator = level_builder.GetControlledAnimTile(anim_tile_id_list[i]);
                el_animator.enabled = is_resume;
            }
        }
        else
        {
            if (is_resume)
            {
                juicer.J_AnimatedTileResume(args[1], time);
            }
            else
            {
                juicer.J_AnimatedTileStop(args[1], time);
            }
        }
    }

    /// <summary>
    /// Runs a stored instruction pack from the level builder's map, recursively through
    /// GIS_ProcessInstructions. The pack gets a zero spawn position, not the caller's.
    /// </summary>
    static void _GIS_HandleGisPack(string[] args)
    {
        int gis_pak_id = GIS_ParseInt(args[1]);
        GIS_ProcessInstructions(level_builder._GIS_PAK_instruction_map[gis_pak_id], Vector3.zero);
    }

    /// <summary>
    /// args[1] goes to TranslateSaveIndex before the length check, so the check reports only a
    /// missing third argument. The value must be exactly "true" or "false".
    /// </summary>
    static void _GIS_HandleFileMarkSI(string[] args)
    {
        int save_index = save_file.TranslateSaveIndex(args[1]);
        bool set_true;

        if (args.Length < 3)
        {
            throw new System.Exception("GIS command 'FILE_MARK_SI' expects three arguments. Last arg should be 'true' or 'false'");
        }

        if (args[2] == "true")
        {
            set_true = true;
        }
        else if (args[2] == "false")
        {
            set_true = false;
        }
        else
        {
            throw new System.Exception("GIS command 'FILE_MARK_SI' expected a boolean value of 'true' or 'false'");
        }

        save_file.MarkBool(save_index, set_true);
    }

    /// <summary>
    /// Both values use plain int.Parse, so the random forms of GIS_ParseInt are not accepted here.
    /// </summary>
    static void _GIS_HandleFileIntegerAdd(string[] args)
    {
        int save_index = int.Parse(args[1]);
        int amount = int.Parse(args[2]);

        save_file.AddToInt(save_index, amount);
    }

    /// <summary>
    /// In fill mode the amount is how much of the item still fits under 99, and args[2] is not
    /// read; otherwise args[2] is the amount.
    /// </summary>
    static void _GIS_HandleItemAdd(string[] args, bool fill_up = false)
    {
        int it_id = GIS_ParseInt(args[1]);

        int amount_to_add = fill_up ? save_file.HowMuchCanBeAdded(it_id, 99) : GIS_ParseInt(args[2]);

        save_file.AddItemToolOrStatusIdToInventory(it_id, amount_to_add);

        sound_g.PlayGlobalCommonSfx(133, 1f, 1f, 2);

        string msg;

        // Amounts above 1 use the plural message with the count; an amount of 0 or 1 uses the
        // singular message.
        if (amount_to_add > 1)
        {
            msg = DB.TRANSLATE_map["ITEM_RECEIVE_MULTIPLE"];
            msg = string.Format(msg, amount_to_add, DB.ITEM_DEFS[it_id].item_name);
        }
        else
        {
            msg = DB.TRANSLATE_map["ITEM_RECEIVE"];
            msg = string.Format(msg, DB.ITEM_DEFS[it_id].item_name);
        }

        display_messages.DisplayMessage(msg, DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET);

        // Only tools refresh the tool HUD and the wheel graphics after being added.
        if (DB.ITEM_DEFS[it_id].classification == ItemGridLogic.ITEM_CLASS.TOOL)
        {
            thing_wheel.UpdateToolHudGraphics(false);
            thing_wheel.UpdateWheelGraphics();
        }
    }

    static void _GIS_HandleItemRemove(string[] args)
    {
        int item_id = GIS_ParseInt(args[1]);
        int item_amount = GIS_ParseInt(args[2]);
        save_file.RemoveItemToolOrStatusIdFromInventory(item_id, item_amount);
    }
    
    #endregion

    /// <summary>
    /// Runs a command string. All spaces are removed, commands are split on '|' and their arguments
    /// on ','; key$value options sit inside the arguments. Commands run in order until the end, a
    /// true ABORT_IF, a DELAY that queues the rest, or an exception, which also skips every later
    /// command.
    /// </summary>
    public static void GIS_ProcessInstructions(string instructions, Vector3 spawn_position = default(Vector3))
     {
        // Removing spaces also removes them from names, keys and file names inside arguments.
        instructions = instructions.Replace(" ", string.Empty);
        // A trailing or doubled '|' produces an empty command, which reaches the default case and
        // throws.
        string[] cmds = instructions.Split('|');

        for (int cmd_index = 0; cmd_index < cmds.Length; cmd_index++)
        {
            string instruction = cmds[cmd_index];
            string[] sub_args = instruction.Split(',');

            switch (sub_args[0])
            {
                case "ABORT_IF":
                {
                    // The nine characters of "ABORT_IF," are cut off and the rest, commas
                    // included, is the expression. When it is true the remaining commands are
                    // skipped.
                    if (save_file.QL_EvaluateExpression(instruction.Substring(9)))
                    {
                        return;
                    }
                    break;
                }

                case "action_shake":
                {
                    _GIS_HandleActionShake(sub_args);
                    break;
                }

                case "action_pause":
                {
                    _GIS_HandleActionPause(sub_args);
                    break;
                }

                case "apply_upgrade":
                {
                    _GIS_HandleApplyUpgrade(sub_args);
                    break;
                }

                case "ANY_alpha_tween":
                {
                    _GIS_HandleAnyAlphaTween(sub_args);
                    break;
                }

                case "alpha_fade":
                case "alpha_fade_tiles":
                {
                    _GIS_HandleAlphaFadeTiles(sub_args);
                    break;
                }

                case "screen_fade_black":
                {
                    tv_hud.FadeToBlack(null, float.Parse(sub_args[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                }

                case "screen_fade_clear":
                {
                    tv_hud.FadeToClear(float.Parse(sub_args[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                }
                
                case "black_bars_in":
                case "black_bars_out":
                case "black_bars_move":
                {
                    _GIS_HandleBlackBars(sub_args);
                    break;
                }
                
                case "haze_screen":
                {
                    _GIS_HandleHazeScreen(sub_args);
                    break;
                }

                case "cpart":
                case "c_part":
                {
                    _GIS_HandleCustomParticles(sub_args, Vector3.zero, null);
                    break;
                }

                case "common_sfx":
                    {
                        _GIS_HandleSfx(sub_args, true, Vector3.zero);
                        break;
                    }

                case "uncommon_sfx":
                    {
                        _GIS_HandleSfx(sub_args, false, Vector3.zero);
                        break;
                    }
                
                case "music_adjust":
                {
                    _GIS_HandleMusicAdjust(sub_args);
                    break;
                }

                case "zoom_camera":
                {
                    _GIS_HandleZoomCamera(sub_args);
                    break;
                }

                case "cam_config_change":
                {
                    _GIS_HandleCamConfigChange(sub_args);
                    break;
                }

                case "cutscene":
                {
                    _GIS_HandleCutscene(sub_args);
                    break;
                }

                case "send_message":
                {
                    _GIS_HandleSendEvent(sub_args);
                    break;
                }

                case "puzzle":
                {
                    _GIS_HandlePuzzle(sub_args);
                    break;
                }

                case "AT_color_lerp":
                {
                    _GIS_Handle_AT_ColorLerp(sub_args);
                    break;
                }

                case "AT_move":
                {
                    _GIS_Handle_AT_Move(sub_args);
                    break;
                }

                case "AT_play_in_order":
                {
                    _GIS_Handle_AT_PlayInOrder(sub_args);
                    break;
                }

                case "AT_play":
                {
                    _GIS_Handle_AT_Play(sub_args);
                    break;
                }

                case "AT_resume":
                {
                    _GIS_Handle_AT_ResumeStop(sub_args, true);
                    break;
                }

                case "AT_stop":
                {
                    _GIS_Handle_AT_ResumeStop(sub_args, false);
                    break;
                }

                case "change_gale_palette":
                {
                    _GIS_HandleGalePaletteChange(sub_args);
                    break;
                }

                case "display_small_msg":
                {
                    _GIS_HandleDisplaySmallMsg(sub_args);
                    break;
                }

                case "display_symbol":
                {
                    _GIS_HandleDisplaySymbol(sub_args);
                    break;
                }

                case "DELAY":
                {
                    // Every command after this DELAY is rejoined with '|' and queued for later,
                    // and the method returns so none of them run now. Example: "a|DELAY,2|b|c"
                    // runs a at once and queues "b|c" for 2 seconds.
                    string[] delay_cmds_array = GL.SubArray(cmds, cmd_index + 1, cmds.Length - cmd_index - 1);
                    float seconds = GIS_ParseFloat(sub_args[1]);
                    juicer.J_QueueUp_GIS_Commands(seconds, string.Join("|", delay_cmds_array));
                    return;
                }

                case "GIS_PACK":
                case "GIS_PAK":
                {
                    _GIS_HandleGisPack(sub_args);
                    break;
                }

                case "FILE_MARK_SI":
                {
                    _GIS_HandleFileMarkSI(sub_args);
                    break;
                }

                case "FILE_ERASE_POC":
                {
                    save_file.POC_Erase(sub_args[1]);
                    break;
                }

                case "FILE_ERASE_OC":
                {
                    save_file.OC_Erase(sub_args[1]);
                    break;
                }

                case "FILE_MARK_OC":
                {
                    // Marks the save flag with no extra command and a zero position.
                    save_file.OC_WriteAndDoGisCmd(sub_args[1], null, Vector3.zero);
                    break;
                }

                case "FILE_MARK_POC":
                {
                    save_file.POC_Write(sub_args[1]);
                    break;
                }

                case "FILE_INTEGER_ADD":
                {
                    _GIS_HandleFileIntegerAdd(sub_args);
                    break;
                }

                case "HIT":
                {
                    _GIS_HandleBorrowHitbox(sub_args);
                    break;
                }

                case "hud_in":
                    {
                       // These two commands only set the GUI camera's orthographic size, to 12 or
                       // to 1.
                       gui_camera.orthographicSize = 12f;
                        break;
                    }

                case "hud_out":
                    {
                        gui_camera.orthographicSize = 1f;
                        break;
                    }

                case "ITEM_add":
                {
                    _GIS_HandleItemAdd(sub_args);
                    break;
                }

                case "ITEM_fill":
                {
                    _GIS_HandleItemAdd(sub_args, true);
                    break;
                }

                case "ITEM_remove":
                {
                    _GIS_HandleItemRemove(sub_args);
                    break;
                }

                case "light_change":
                {
                    _GIS_HandleLightChange(sub_args);
                    break;
                }

                case "particle_emitter":
                {
                    _GIS_HandleParticleEmitter(sub_args);
                    break;
                }

                case "put":
                {
                    _GIS_HandlePut(sub_args);
                    break;
                }

                case "record_checkpoint":
                {
                    _GIS_HandleRecordCheckpoint(sub_args);
                    break;
                }

                case "SPAWN_enemy_at_pos":
                {
                    // Of the two enemy commands, only the at_pos one receives the caller's spawn
                    // position; both hand their arguments to the level builder unparsed.
                    level_builder.GIS_CreateEnemyAtPosition(sub_args, spawn_position);
                    break;
                }

                case "SPAWN_enemy":
                {
                    level_builder.GIS_CreateEnemy(sub_args);
                    break;
                }

                case "SPAWN_loot":
                {
                    _GIS_HandleSpawnLoot(sub_args, spawn_position);
                    break;
                }

                case "SPAWN_pickup":
                {
                    _GIS_HandleSpawnPickup(sub_args, spawn_position);
                    break;
                }

                case "money_show":
                {
                    _GIS_HandleMoneyHud(sub_args, true);
                    break;
                }

                case "money_hide":
                {
                    _GIS_HandleMoneyHud(sub_args, false);
                    break;
                }

                case "money_adjust":
                {
                    _GIS_HandleMoneyAdjust(sub_args);
                    break;
                }

                // The game board commands take at most one argument each: the timer value parsed
                // as a float, the score set passed as text and the score add as an int.
                case "GB_TIMER_DISMISS":
                {
                    game_board.TimerDismiss();
                    break;
                }
                case "GB_TIMER_SET":
                {
                    game_board.TimerSet(float.Parse(sub_args[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                }
                case "GB_TIMER_START":
                {
                    game_board.TimerStart();
                    break;
                }
                case "GB_SCORE_DISMISS":
                {
                    game_board.ScoreDismiss();
                    break;
                }
                case "GB_SCORE_SET":
                {
                    game_board.ScoreSet(sub_args[1]);
                    break;
                }
                case "GB_SCORE_ADD":
                {
                    game_board.ScoreAdd(int.Parse(sub_args[1]));
                    break;
                }
                case "SAVE":
                {
                    save_file.SaveGame();
                    break;
                }

                default:
                {
                    // Any unrecognized name throws, which also stops every command after it in the
                    // same string.
                    throw new System.Exception("GIS_ProcessInstructions received an invalid GIS command : " + sub_args[0]);
                }
            }
        }
    }    
    #endregion

    #endregion

    #endregion
}
