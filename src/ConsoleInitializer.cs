/*
 * Registers a set of text console commands with the shared ConsoleCommandsRepository when the
 * component starts. Each handler takes the command's arguments as strings and returns a result
 * string. Most handlers parse their arguments and hand off to the static PT2 and LevelBuildLogic
 * objects, or to the save file. Several handlers throw when an argument is missing or not a
 * number, because they index args and call int.Parse or float.Parse without checks. The handlers
 * in ExecuteGisCmd, TestQL and ChangeATColors catch those exceptions and return a message instead.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class ConsoleInitializer : MonoBehaviour
{
    static Dictionary<string, int> ek;

    // Start is called before the first frame update
    void Start()
    {
        // Command names map to methods on this instance, and "c" and "clear" share one handler.
        ConsoleCommandsRepository repo = ConsoleCommandsRepository.Instance;
        repo.RegisterCommand("help", Help);
        repo.RegisterCommand("hit", Hit);
        repo.RegisterCommand("ha", HighlightAll);
        repo.RegisterCommand("load", LoadRoom);
        repo.RegisterCommand("cat", DoAnimationOnCATs);
        repo.RegisterCommand("show_puzzle", ShowPuzzleStatus);
        repo.RegisterCommand("setlight", SetLight);
        repo.RegisterCommand("sgl", SetGaleLight);
        repo.RegisterCommand("debug", DebugCmd);
        repo.RegisterCommand("gale", GaleCmd);
        repo.RegisterCommand("c", ClearCmd);
        repo.RegisterCommand("clear", ClearCmd);
        repo.RegisterCommand("clearall", ClearAllCmd);
        repo.RegisterCommand("sa", DisplayScriptActions);
        repo.RegisterCommand("rm_pool", RemoveEnemyPools);
        repo.RegisterCommand("memory", DisplayMemory);
        repo.RegisterCommand("gis", ExecuteGisCmd);
        repo.RegisterCommand("ql", TestQL);
        repo.RegisterCommand("item", AddItemOrTool);
        repo.RegisterCommand("check_items", CheckInventory);
        repo.RegisterCommand("check_item_counts", CheckInventoryCount);
        repo.RegisterCommand("change_colors", ChangeATColors);

    }

    /// <summary>
    /// The returned text describes only ha, hit and help, not the other registered commands.
    /// </summary>
    public string Help(params string[] args)
    {
        return "ha -- highlight every object in heirarchy (so we can see borders)\n" +
"hit [switch ids to hit separated by spaces]\n" +
"help -- displays all" +
"\n";
    }
    /// <summary>
    /// args[0] is parsed as an int and passed to Gale's DebugCommand before the reply is chosen.
    /// Codes 0–3 and 8–10 get a specific message, and any other code gets the generic one. With no
    /// argument, args[0] throws IndexOutOfRangeException.
    /// </summary>
    public string GaleCmd(params string[] args)
    {
        int action_type = int.Parse(args[0]);
        PT2.gale_script.DebugCommand(action_type);

        if (action_type == 0) { return "Changed Gale's Lighting: AllBright"; }
        if (action_type == 1) { return "Changed Gale's Lighting: Adaptive"; }
        if (action_type == 2) { return "Put Gale in Map Mode";  }
        if (action_type == 3) { return "Check Gale's StateFn";  }
        if (action_type == 8) { return "Set Gale Atk Spd: 0.85"; }
        if (action_type == 9) { return "Set Gale Atk Spd: 1.00"; }
        if (action_type == 10) { return "Set Gale Atk Spd: 1.15"; }



        return "Performed Gale command...";
    }
    public string RemoveEnemyPools(params string[] args)
    {
        return "Kicked some pools method needs updating!";
    }
    /// <summary>
    /// Only the argument "sound" triggers an action, and the method returns an empty string in
    /// every case.
    /// </summary>
    public string DisplayMemory(params string[] args)
    {
        switch (args[0])
        {
            case "sound":
                PT2.sound_g.DisplayUncommonSoundMemory();
                break;
        }


        return string.Empty;
    }
    public string DebugCmd(params string[] args)
    {
        PT2.level_builder.DebugCmd();


        return "Tested miscellaneous command...";
    }
    /// <summary>
    /// Writes false into every element of the array that DebugRetrieveBoolArray returns.
    /// </summary>
    public string ClearAllCmd(params string[] args)
    {
        bool[] b_arr = PT2.save_file.DebugRetrieveBoolArray();
        for (int i = 0; i < b_arr.Length; i++)
        {
            b_arr[i] = false;
        }

        return "Cleared BOOL array!";
    }
    public string ClearCmd(params string[] args)
    {
        // Any argument, whatever its text, selects the variant that also clears persistent codes.
        // For example, "clear x" clears both sets, while "clear" clears only the object codes.
        if (args.Length > 0)
        {
            PT2.save_file.ClearObjectCodes(true);
            return "Cleared Object Codes AND Persistent Object Codes";
        }
        else
        {
            PT2.save_file.ClearObjectCodes(false);
            return "Cleared Object Codes!";
        }
    }
    public string DisplayScriptActions(params string[] args)
    {
        PT2.director.InfoDump();

        return "Dumped Script Action information";
    }
    public string DoAnimationOnCATs(params string[] args)
    {
        return "DEPREC instruction...";
    }
    /// <summary>
    /// Lists every last puzzle message as "index:value, ". A newline goes before indices 0, 4, 8
    /// and so on, so the output starts with a newline and each line holds four entries.
    /// </summary>
    public string ShowPuzzleStatus(params string[] args)
    {

        string output = string.Empty;
        for (int i = 0; i < LevelBuildLogic._last_puzzle_messages.Length; i++)
        {
            if (i % 4 == 0) { output += "\n"; }
            output += i + ":" + LevelBuildLogic._last_puzzle_messages[i].ToString() + ", ";
        }


        // The same text is shown on screen, wrapped in a size tag, and also returned.
        DebugTexter.Inform("<size=18>" + output + "</size=18>", "ffffff", false, false);


        return output;

    }
    /// <summary>
    /// With no arguments, the current level name is used with ID 0. "load lab 3" asks for level
    /// "lab" at ID 3.
    /// </summary>
    public string LoadRoom(params string[] args)
    {
        string proposed_level = LevelBuildLogic.level_name;
        int proposed_ID = 0;



        if (args.Length > 0)
        {
            proposed_level = args[0];
        }
        if (args.Length > 1)
        {
            proposed_ID = int.Parse(args[1]);
        }

        // The level file is checked under StreamingAssets/Levels as name.xml. A missing file
        // returns the red error and PT2.LoadLevel is never called.
        string full_path = Application.dataPath + "/StreamingAssets/Levels/" + proposed_level + ".xml";
        if (System.IO.File.Exists(full_path) == false)
        {
            return "<color=red>Requested level to load does not exist!</color>";
        }

        PT2.LoadLevel(proposed_level, proposed_ID);


        return "Loading Room...";
    }
    public string Hit(params string[] args)
    {
        // IDs are broadcast in order, so a non-numeric argument throws only after the earlier IDs
        // have already been activated.
        foreach (string arg in args)
        {
            LevelBuildLogic.BroadcastPuzzleMsg(int.Parse(arg), PUZZLE_MSG.ACTIVATE);

        }

        return "Activated switches";
    }
    public string HighlightAll(params string[] args)
    {
        return "Commented out...";
    }

    public string SetLight(params string[] args)
    {
        // "unlit" and "diffuse" keep the current ambient colour, while "black" forces an ambient
        // of black with diffuse lighting. Any other word changes nothing but still returns "done".
        if (args[0] == "unlit")
        {
            PT2.light_eng.SetLighting(RenderSettings.ambientLight, Color.white, LightEngine.LIGHTING.UNLIT);
        }
        if (args[0] == "diffuse")
        {
            PT2.light_eng.SetLighting(RenderSettings.ambientLight, Color.white, LightEngine.LIGHTING.DIFFUSE);
        }
        if (args[0] == "black")
        {
            PT2.light_eng.SetLighting(Color.black, Color.white, LightEngine.LIGHTING.DIFFUSE);
        }



        return "done";
    }

    public string SetGaleLight(params string[] args)
    {
        float amt = float.Parse(args[0]);
        LevelBuildLogic.gales_max_light_intensity = amt;

        return "Set gales_max_light_intensity to " + amt;
    }

    public string ExecuteGisCmd(params string[] args)
    {
        try
        {
            // Only args[0] is passed on. Any exception, including a missing argument, is returned
            // as its message text.
            PT2.GIS_ProcessInstructions(args[0], Vector3.zero);
        }
        catch (Exception e)
        {
            return e.Message.ToString();
        }

        return "Executed Gis Cmd successfully!";
    }

    public string TestQL(params string[] args)
    {
        string output = "QL test unsuccessful!";
        bool res;
        try
        {
            // Returns the expression's bool result as "True" or "False". Exceptions come back as
            // their message.
            res = PT2.save_file.QL_EvaluateExpression(args[0]);
            output = res.ToString();
        }
        catch (Exception e)
        {
            return e.Message.ToString();
        }

        return output;
    }
    /// <summary>
    /// The quantity defaults to 1 when the second argument is absent. The item name in the reply
    /// comes from DB.ITEM_DEFS indexed by the same ID.
    /// </summary>
    public string AddItemOrTool(params string[] args)
    {
        int item_tool_id = int.Parse(args[0]);
        int quantity = 1;

        if (args.Length > 1)
        {
            quantity = int.Parse(args[1]);
        }


        PT2.sound_g.PlayGlobalCommonSfx(123, 1, 1, PT2.SOUND_SYNTH.SAME_SFX_NO_OVERLAP);
        PT2.save_file.AddItemToolOrStatusIdToInventory(item_tool_id, quantity);

        return "added " + quantity + " " + DB.ITEM_DEFS[item_tool_id].item_name + " to inventory";
    }

    public string CheckInventory(params string[] args)
    {
        int[] inv_arr = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS, true);

        string output = string.Empty;
        for (int i = 0; i < inv_arr.Length; i++)
        {
            output += inv_arr[i] + ", ";
            // A newline follows the values at indices 8, 16 and so on, so the first line holds
            // nine IDs and later lines hold eight.
            if (i % 8 == 0 && i != 0) { output += "\n"; }
        }

        DebugTexter.Inform("Item IDs: \n" + output, GL.green_color);

        // The result appears only through DebugTexter, and the console reply is empty.
        return string.Empty;
    }
    public string CheckInventoryCount(params string[] args)
    {
        int[] inv_arr = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true);

        string output = string.Empty;
        for (int i = 0; i < inv_arr.Length; i++)
        {
            output += inv_arr[i] + ", ";
            if (i % 8 == 0 && i != 0) { output += "\n"; }
        }

        DebugTexter.Inform("Item IDs: \n" + output, GL.green_color);

        return string.Empty;
    }
    /// <summary>
    /// Checks proceed in order: argument count, alpha parse, alpha range, then hex parse. Each
    /// failure returns its own red message before any tile is changed.
    /// </summary>
    public string ChangeATColors(params string[] args)
    {
        if (args.Length < 2)
        {
            return "<color=red>PROBLEM! Need two arguments! Specify [color HEX code] and a [numeric value]. Separate them with spaces!</color>";
        }


        float alpha = -1f;
        try
        {
            alpha = float.Parse(args[1]);
        }
        catch (Exception e)
        {
            return "<color=red>PROBLEM! ALPHA value needs to be a numeric value between 1.0 and 0.0!</color>";
        }
        // Accepts 0 to 1 inclusive. The negated form also rejects NaN, which fails both
        // comparisons.
        if ((alpha >= 0 && alpha <= 1f) == false)
        {
            return "<color=red>PROBLEM! ALPHA value needs to be a numeric value between 1.0 and 0.0!</color>";
        }

        // Scales to a byte by truncation. For example, 0.5 gives 127.5, which becomes 127, and 1.0
        // gives 255.
        byte true_alpha = (byte)(alpha * 255f);


        Color new_color = Color.white;
        try
        {
            new_color = GL.C_HexToColor(args[0], true_alpha);
        }
        catch (Exception e)
        {
            return "<color=red>PROBLEM! INVALID color Hex code received! Color Hex code must be 6 characters long!</color>";
        }

        // Every tile currently spawned from the animated tile prefab gets the same colour, and the
        // count in the reply is the number of tiles changed.
        List<AnimatedTileLogic> all_tiles = PT2.level_builder.animated_tile_prefab.GetSpawned<AnimatedTileLogic>();
        for (int i = 0; i < all_tiles.Count; i++)
        {
            all_tiles[i].sprite.color = new_color;
        }

        return "Successfully changed colors of " + all_tiles.Count + " color blocks" ;
    }
}
