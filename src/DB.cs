// The game's data tables (dialogue lines, translations, item/badge/shop defs, attack stats), read from the spreadsheets.
using System;
using System.Collections.Generic;

/// <summary>
/// InitializeDB reads the shared sheets through CSVReader into static tables. Attack stats and
/// translations are keyed by name, while dialogue lines and map locations are arrays that join two
/// columns with CSV_SEPERATOR. LoadGameData then fills the item, badge and shop arrays from the
/// sheet set chosen by its flag, and it can be called again to replace them. GetLine reads the
/// label map built by InitializeDB, so InitializeDB has to run before it. A malformed cell makes
/// int.Parse, bool.Parse or Enum.Parse throw, and loading stops at that row.
/// </summary>
public static class DB
{
    public static string[] lines;
    public static string[] locations;
    public static Dictionary<string, string> TRANSLATE_map;
    public static Dictionary<string, Hitbox.AttackStat> AT_map;
    public static Hitbox.AttackStat t_temp_attack_stat;
    public static ItemGridLogic.ItemOrToolDef[] ITEM_DEFS;
    public static ItemGridLogic.BadgeDef[] BADGE_DEFS;
    public static ItemGridLogic.ShopItemDef[] SHOP_ITEM_DEFS;

    /// <summary>
    /// Each sheet name is appended to this prefix, e.g. SHEET + "attack_stats".
    /// </summary>
    private const string SHEET = "Data/Phoenotopia 2 - Spread Sheets - ";
    /// <summary>
    /// Each entry of lines and locations holds two columns in one string: CODES (or DATA) first,
    /// then this separator, then TEXT (or NAME).
    /// </summary>
    private const string CSV_SEPERATOR = "||||";
    /// <summary>
    /// Maps a LABEL cell to its line ID; filled by InitializeDB and read by GetLine.
    /// </summary>
    private static Dictionary<string, int> _line_labels;

    // Tables both games share: attack stats, translations, dialogue lines, map locations
    public static void InitializeDB()
    {
        // A new map on each call, so calling InitializeDB again drops stats that are no longer in
        // the sheet. A later row with the same NAME overwrites an earlier one.
        AT_map = new Dictionary<string, Hitbox.AttackStat>();
        foreach (Dictionary<string, string> row in CSVReader.Read(SHEET + "attack_stats"))
        {
            if (row["NAME"] == string.Empty) { continue; }
            Hitbox.AttackStat stat = new Hitbox.AttackStat();
            // Enum.Parse is case-sensitive here, and it throws on a name the enum does not have.
            stat.atk_class = (Hitbox.ATK_CLASS)Enum.Parse(typeof(Hitbox.ATK_CLASS), row["atk_class"]);
            stat.hitbox_material = (Hitbox.HITBOX_MATERIAL)Enum.Parse(typeof(Hitbox.HITBOX_MATERIAL), row["hitbox_material"]);
            stat.atk_effect1 = (Hitbox.ATK_EFFECT)Enum.Parse(typeof(Hitbox.ATK_EFFECT), row["atk_effect1"]);
            stat.atk_effect2 = (Hitbox.ATK_EFFECT)Enum.Parse(typeof(Hitbox.ATK_EFFECT), row["atk_effect2"]);
            stat.damage_amount = int.Parse(row["damage_amount"]);
            stat.max_damage_limit = int.Parse(row["max_damage_limit"]);
            // The invariant culture makes "1.5" parse the same way whatever the player's locale
            // is.
            stat.knock_back_force = float.Parse(row["knock_back_force"], System.Globalization.CultureInfo.InvariantCulture);
            stat.knock_back_angle = float.Parse(row["knock_back_angle"], System.Globalization.CultureInfo.InvariantCulture);
            stat.knock_back_angle_variance = float.Parse(row["knock_back_angle_variance"], System.Globalization.CultureInfo.InvariantCulture);
            stat.multi_directional_knock = bool.Parse(row["multi_directional_knock"]);
            stat.proj_rxn_to_ground = (Hitbox.PROJ_RXN_TO_GROUND)Enum.Parse(typeof(Hitbox.PROJ_RXN_TO_GROUND), row["proj_rxn_to_ground"]);
            stat.collide_calc_mode = (Hitbox.COLLIDE_PT_CALC_MODE)Enum.Parse(typeof(Hitbox.COLLIDE_PT_CALC_MODE), row["collide_calc_mode"]);
            stat.extra_priority = float.Parse(row["extra_priority"], System.Globalization.CultureInfo.InvariantCulture);
            stat.reflectable = bool.Parse(row["reflectable"]);
            stat.absorbable = bool.Parse(row["absorbable"]);
            stat.atk_immune_tag = _NullIfEmpty(row["atk_immune_tag"]);
            stat.color = _NullIfEmpty(row["color"]);
            AT_map[row["NAME"]] = stat;
        }

        TRANSLATE_map = new Dictionary<string, string>();
        foreach (Dictionary<string, string> row in CSVReader.Read(SHEET + "translate"))
        {
            if (row["KEY"] != string.Empty) { TRANSLATE_map[row["KEY"]] = row["TEXT"]; }
        }

        // Lines keep their spreadsheet number (ID), which scripts and GOIF/CHOICE codes jump to
        List<Dictionary<string, string>> raw_lines = CSVReader.Read(SHEET + "lines");
        // A first pass finds the largest ID to size the array. IDs 1, 2 and 5 give a length of 6,
        // and slots 0, 3 and 4 stay null.
        int last_line = 0;
        foreach (Dictionary<string, string> row in raw_lines)
        {
            if (row["ID"] != string.Empty) { last_line = Math.Max(last_line, int.Parse(row["ID"])); }
        }
        lines = new string[last_line + 1];
        _line_labels = new Dictionary<string, int>();
        foreach (Dictionary<string, string> row in raw_lines)
        {
            if (row["ID"] == string.Empty) { continue; }
            int line_id = int.Parse(row["ID"]);
            lines[line_id] = row["CODES"] + CSV_SEPERATOR + row["TEXT"];
            // If two rows share a label, the later row's ID is kept.
            if (row["LABEL"] != string.Empty) { _line_labels[row["LABEL"]] = line_id; }
        }

        // A map node's id is its row
        List<Dictionary<string, string>> raw_locations = CSVReader.Read(SHEET + "locations");
        // The index is the row's position in the sheet, and blank rows count too, so removing a
        // row shifts every later location id.
        locations = new string[raw_locations.Count];
        for (int i = 0; i < raw_locations.Count; i++)
        {
            locations[i] = raw_locations[i]["DATA"] + CSV_SEPERATOR + raw_locations[i]["NAME"];
        }

        t_temp_attack_stat = new Hitbox.AttackStat();
    }

    // Tables that differ between the games: items (by ID), badges (by row, blank rows are empty slots), shop (P2 only)
    public static void LoadGameData(bool load_pho2_data)
    {
        // Picks the sheet set, e.g. "items_p2" or "badges_p1".
        string game = load_pho2_data ? "_p2" : "_p1";

        List<Dictionary<string, string>> raw_items = CSVReader.Read(SHEET + "items" + game);
        int last_item = 0;
        foreach (Dictionary<string, string> row in raw_items)
        {
            if (row["ID"] != string.Empty) { last_item = Math.Max(last_item, int.Parse(row["ID"])); }
        }
        // The array is sized the same way as lines: it runs up to the largest ID, and IDs with no
        // row stay null.
        ITEM_DEFS = new ItemGridLogic.ItemOrToolDef[last_item + 1];
        foreach (Dictionary<string, string> row in raw_items)
        {
            if (row["ID"] == string.Empty) { continue; }
            ItemGridLogic.ItemOrToolDef def = new ItemGridLogic.ItemOrToolDef();
            def.graphic_id = int.Parse(row["GRAPHIC"]);
            def.item_name = row["NAME"];
            def.desc = row["DESC"];
            def.classification = (ItemGridLogic.ITEM_CLASS)Enum.Parse(typeof(ItemGridLogic.ITEM_CLASS), row["CLASS"]);
            def.commands = row["COMMANDS"];
            def.hold_limit = int.Parse(row["HOLD_LIMIT"]);
            ITEM_DEFS[int.Parse(row["ID"])] = def;
        }

        List<Dictionary<string, string>> raw_badges = CSVReader.Read(SHEET + "badges" + game);
        // One slot per sheet row, so a badge's index is its row. Rows with a blank NAME keep the
        // element type's default value.
        BADGE_DEFS = new ItemGridLogic.BadgeDef[raw_badges.Count];
        for (int i = 0; i < raw_badges.Count; i++)
        {
            if (raw_badges[i]["NAME"] == string.Empty) { continue; }
            BADGE_DEFS[i].graphic_id = int.Parse(raw_badges[i]["GRAPHIC"]);
            BADGE_DEFS[i].badge_name = raw_badges[i]["NAME"];
            BADGE_DEFS[i].desc = raw_badges[i]["DESC"];
            BADGE_DEFS[i].commands = raw_badges[i]["COMMANDS"];
            BADGE_DEFS[i].QL_condition = raw_badges[i]["QL"];
        }

        // Starting from an empty array means SHOP_ITEM_DEFS is never null after a P1 load.
        SHOP_ITEM_DEFS = new ItemGridLogic.ShopItemDef[0];
        if (load_pho2_data)
        {
            List<Dictionary<string, string>> raw_shop = CSVReader.Read(SHEET + "shop");
            SHOP_ITEM_DEFS = new ItemGridLogic.ShopItemDef[raw_shop.Count];
            for (int i = 0; i < raw_shop.Count; i++)
            {
                // Shop rows are not skipped when blank, so every row needs a numeric ITEM_ID or
                // int.Parse throws.
                SHOP_ITEM_DEFS[i].item_id = int.Parse(raw_shop[i]["ITEM_ID"]);
                SHOP_ITEM_DEFS[i].vendor_desc = raw_shop[i]["VENDOR_DESC"];
                SHOP_ITEM_DEFS[i].costs = raw_shop[i]["COSTS"];
            }
        }
    }

    // A line is asked for by its label, or by its number (GIS "cutscene,line$123", dialogue "GO,123")
    public static int GetLine(string key)
    {
        int line_id;
        // Any key that parses as an integer is returned as it is, without a check against the
        // length of lines, e.g. "123" gives 123. A label made only of digits is therefore read as
        // a number.
        if (int.TryParse(key, out line_id)) { return line_id; }
        // Any other key must be a known label, or the dictionary throws KeyNotFoundException.
        return _line_labels[key];
    }

    private static string _NullIfEmpty(string value)
    {
        return value == string.Empty ? null : value;
    }
}
