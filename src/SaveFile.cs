/*
 * Holds the game's progress state in fixed-size arrays: general integers, 2048 booleans addressed
 * by number or by spreadsheet label, item stacks with counts, tools, status items, badges, eight
 * wheel entries, and object-code sets. Item add, remove, swap and use methods keep SLOTS_USED, the
 * wheel entries, the tool HUD and the in-use item aligned with data indexes (DIs), and they
 * refresh the HUD through PT2. QL_EvaluateExpression tests '&'-joined condition phrases against
 * this state, and OC_ShouldISpawn relies on it. SaveGame records the current room;
 * LoadLastCheckpoint reloads that room and restores HP once the fade ends.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;

public class SaveFile
{
    /// <summary>
    /// Compared against SLOTS_USED by HowMuchCanBeAdded and the ITEM_HAVE_SLOTS query; _item_IDs
    /// has 64 entries, so FREE items can fill entries beyond this count.
    /// </summary>
    public int SLOTS_MAX = 24;

    /// <summary>
    /// _item_IDs and _item_ID_count are parallel arrays indexed by DI, and an ID of 0 marks an
    /// empty entry.
    /// </summary>
    private int[] _tool_IDs;
    private int[] _item_IDs;
    private int[] _item_ID_count;
    /// <summary>
    /// Each of the eight wheel entries pairs an item ID with the DI it points at; a DI of -1 marks
    /// an empty entry.
    /// </summary>
    private int[] _wheel_IDs;
    private int[] _wheel_DIs;
    /// <summary>
    /// The tool HUD and the in-use item use the same ID and DI pairing, with -1 as the DI for none.
    /// </summary>
    public int tool_hud_ID;
    public int tool_hud_DI;
    public int gales_using_item_ID;
    public int gales_using_item_DI;
    /// <summary>
    /// Counts occupied item entries whose commands lack FREE; item methods adjust it step by step,
    /// and _CountSlotsUsed recomputes it from scratch.
    /// </summary>
    public int SLOTS_USED;
    /// <summary>
    /// The currency totals live at the indexes given by PickupLogic.PICKUP_to_INTEGER_INDEX_map.
    /// </summary>
    private int[] _integers;
    private bool[] _booleans;
    private Dictionary<string,int> _bool_id_map = new Dictionary<string, int>();
    /// <summary>
    /// A status item's position in this array comes from the INDEX field in its commands.
    /// </summary>
    private int[] _status_inventory;
    private bool[] _badges_earned_cache;

    private int[] _data_log_entries;

    /// <summary>
    /// LoadLastCheckpoint reloads this room, and SaveGame overwrites it with the current level
    /// name.
    /// </summary>
    public string DEBUG_save_room = "tutorial";

    // OBJECT Codes are things that must reside in the "current world" that is loaded.
    //   Check p1_object_codes.html for examples
    //   No GIS or QL is necessary if the object code is "Once and never again" - the GIS can always write it when it's spawned
    //   However, objects that should disappear forever once destoryed will need a QL 'ABSENT' condition included
    private HashSet<string> _object_codes = new HashSet<string>();
    // "Persistent Object Codes" (POC) are the same as OCs, excepting...
    //   Are NOT erased when the current world is changed via an "LWLR_ZOOM" command
    //   If LWLR_WW_ZOOM is used to move to a new world, the POCs are also erased
    //     so you shouldn't do that anyhow.
    private HashSet<string> _persistent_object_codes = new HashSet<string>();

    public enum ITEM_FILTER_TYPE
    {
        HEALING,HARMFUL
    }
    public enum SAVE_DATA_TYPE
    {
        ITEMS,TOOLS
    }

	public SaveFile()
    {
        _integers = new int[32];
        _booleans = new bool[2048]; 

        // Convert bool labels to their index.
        List<Dictionary<string,string>> raw_data = CSVReader.Read("Data/Phoenotopia 2 - Spread Sheets - p1_bools");
        // CSV row i gets boolean index i + 2, so the first row (i = 0) maps to 2. Rows with an
        // empty ID are skipped but still use up their index, and a repeated ID keeps the later
        // row's index.
        for(int i = 0;(i < raw_data.Count);++i) {
            int line_nr = 2+i;
            if(!string.IsNullOrEmpty(raw_data[i]["ID"])){
                this._bool_id_map[raw_data[i]["ID"]] = line_nr;
            }
        }
        
        _tool_IDs = new int[32];
        _item_IDs = new int[64];
        _wheel_IDs = new int[8];
        _wheel_DIs = new int[8] {-1,-1,-1,-1,-1,-1,-1,-1};
        _item_ID_count = new int[64];
        _status_inventory = new int[48];
        _badges_earned_cache = new bool[96];

        for (int q = 0; q < 48; q++)
            _status_inventory[q] = 0;

        for (int q = 0; q < 96; q++)
            _badges_earned_cache[q] = false;

        // Set defaults:
        this._integers[5] = 12;
    }

    // Used by QL's to knows bools that aren't numbers, they can reference the bool spreadsheet user lables.
    public int TranslateSaveIndex(string save_index_id) {

        // A string of only digits is parsed directly, so "12" gives 12; any other string,
        // including "-3", goes to the label lookup, and an unknown label throws
        // KeyNotFoundException. An empty string passes the digit test, and int.Parse then throws
        // FormatException.
        bool isNumeric = true;
        for(int i = 0; i < save_index_id.Length; i++) {

            if(Char.IsDigit(save_index_id[i])==false) {
                isNumeric = false;
                break;
            }
        }
            
        if(isNumeric) {
            // Parse it
            return int.Parse(save_index_id);
        } else {
            // Look up it's cached value in the dictionary
            return this._bool_id_map[save_index_id];
        }
    }

    /// <summary>
    /// No bounds checks here; an index outside an array's length throws IndexOutOfRangeException.
    /// </summary>
    public void MarkBool(int index, bool val=true)
    { _booleans[index] = val; }

    public bool[] DebugRetrieveBoolArray()
    { return this._booleans; }

    public int GetInt(int index)
    { return _integers[index]; }

    public void AddToInt(int index, int amount)
    { _integers[index] += amount; }

    public bool GetBadgeStatus(int index)
    { return _badges_earned_cache[index]; }

    public void SetBadgeStatus(int index, bool val)
    { _badges_earned_cache[index] = val; }

    public void SaveGame()
    {
        PT2.sound_g.PlayGlobalCommonSfx(190);
        // Only the room name is recorded here; the rest of this method plays the save effects,
        // blocks pausing for 1.5 seconds and starts the save text command.
        this.DEBUG_save_room = LevelBuildLogic.level_name;
        PT2.screen_covers.HazeScreen("ffffff", 1f, .75f);
        PT2.director.DisallowPausingAndMenus(1.5f);
        PT2.director.StartCommand(DB.GetLine("SAVE_GAME_TEXT"));

    }
    public void LoadLastCheckpoint()
    {
        // A deep clear also wipes the persistent object codes before the reload.
        ClearObjectCodes(true);
        
        float fade = 1.5f;

        PT2.LoadLevel(DEBUG_save_room, 9000, Vector3.zero, true, fade);
        // The same value sets the load fade and the delay, so HP is restored only after the fade
        // finishes.
        LeanTween.delayedCall(fade, _PlayerRestorationAfterDeath);
    }

    void _PlayerRestorationAfterDeath()
    {
        // Fills HP to max_hp and redraws the heart HUD with the new values.
        PT2.gale_interacter.stats.hp = PT2.gale_interacter.stats.max_hp;
        PT2.hud_heart.J_UpdateHealth(PT2.gale_interacter.stats.hp,PT2.gale_interacter.stats.max_hp);
    }

    public int[] FilterInventoryString(string TIDAL_filter_string, int[] item_DIs_to_search = null)
    {
        // Searching entire inventory?  
        if (item_DIs_to_search == null) {
            item_DIs_to_search = new int[this._item_IDs.Length];
            for(int i = 0; (i < item_DIs_to_search.Length);++i) { item_DIs_to_search[i] = i; }
        }

        List<int> filtered_DIs = new List<int>();
        for (int i = 0; (i < item_DIs_to_search.Length); ++i)
        {
            int item_DI = item_DIs_to_search[i];
            int item_id = this._item_IDs[item_DI];
            if(item_id == 0) { continue; }
            ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[item_id];
            
            // This is a plain substring match on the item's command text, so any command
            // containing the filter string counts.
            if (item_def.commands.IndexOf(TIDAL_filter_string) != -1) {
                filtered_DIs.Add(item_DI);
            }
        }
        return filtered_DIs.ToArray();
    }

    public int[] FilterInventoryEnum(ITEM_FILTER_TYPE filter_type, int[] item_DIs_to_search = null)
    {
        // Searching entire inventory?  
        if (item_DIs_to_search == null)
        {
            item_DIs_to_search = new int[this._item_IDs.Length];
            for (int i = 0; (i < item_DIs_to_search.Length); ++i) { item_DIs_to_search[i] = i; }
        }

        List<int> filtered_DIs = new List<int>();
        for (int i = 0; (i < item_DIs_to_search.Length); ++i)
        {
            int item_DI = item_DIs_to_search[i];
            int item_id = this._item_IDs[item_DI];
            if (item_id == 0) { continue; }
            ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[item_id];

            switch (filter_type)
            {
                case ITEM_FILTER_TYPE.HEALING:
                    if (_FilterTest_ItemHeals(item_def))
                    {
                        filtered_DIs.Add(item_DI);
                    }
                    break;
                case ITEM_FILTER_TYPE.HARMFUL:
                    if (_FilterTest_ItemHarms(item_def))
                    {
                        filtered_DIs.Add(item_DI);
                    }
                    break;
            }
        }
        return filtered_DIs.ToArray();
    }
    private bool _FilterTest_ItemHeals(ItemGridLogic.ItemOrToolDef item)
    {
        // TIDAL_EFFECT's are comma separated and come in paired values (Type,Amount).
        string tidal_effects = item.Get_EFFECTs();
        if (tidal_effects == null) { return false; }
        
        // Every token is scanned, and the first "hp" token decides the result from the token after
        // it. For example, "hp,5" passes, while "hp,-3" or "hp,0" fails.
        string[] effects = tidal_effects.Split(',');
        for(int i = 0; (i < effects.Length); ++i)
        {
            if (effects[i] == "hp") {
                int recover_amt = int.Parse(effects[i+1]);
                return recover_amt > 0;
            }
        }

        return false;
    }
    private bool _FilterTest_ItemHarms(ItemGridLogic.ItemOrToolDef item)
    {
        return false;
    }


    public void RemoveItemToolOrStatusIdFromInventory(int item_tool_id, int quantity)
    {
        ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[item_tool_id];
        // Tools are removed whatever the quantity, and only the item branch refreshes the wheel
        // graphics.
        if (item_def.classification == ItemGridLogic.ITEM_CLASS.TOOL) {
            _RemoveToolFromSaveData(item_tool_id);
        }
        else if (item_def.classification == ItemGridLogic.ITEM_CLASS.ITEM) {
            _RemoveItemFromSaveData(item_tool_id,quantity);
            PT2.thing_wheel.UpdateWheelGraphics();
        }
        else if (item_def.classification == ItemGridLogic.ITEM_CLASS.STATUS) {
            ;//for now you can't take stats away
        }
    }

    public void AddItemToolOrStatusIdToInventory(int item_tool_id, int quantity,bool ignore_ADDED_GIS = false)
    {
        ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[item_tool_id];
        if (item_def.classification == ItemGridLogic.ITEM_CLASS.TOOL)
        {
            _AddToolToSaveData(item_tool_id);
        }
        else if (item_def.classification == ItemGridLogic.ITEM_CLASS.ITEM)
        {
            _AddItemToSaveData(item_tool_id,quantity);
            PT2.thing_wheel.UpdateWheelGraphics();
        }
        else if (item_def.classification == ItemGridLogic.ITEM_CLASS.STATUS)
        {
            _AddStatusItemToData(item_tool_id,item_def.commands);
        }

        // The ADDED_GIS text runs only after the item has been stored, so the script sees the new
        // inventory.
        if (ignore_ADDED_GIS == true) { return; }
        // Check for ADDED_GIS which will run a GIS example.
        ItemGridLogic.ItemOrToolDef item = DB.ITEM_DEFS[item_tool_id];
        int added_gis_index = item.commands.IndexOf("ADDED_GIS");
        if (added_gis_index != -1)
        {
            int semicolon_index = item.commands.IndexOf(';', added_gis_index);
            if (semicolon_index == -1) { semicolon_index = item.commands.Length; }
            // The offset of 10 skips the nine letters of ADDED_GIS plus one separator. For
            // example, in "FREE;ADDED_GIS=abc;X" the match is at 5, the text starts at 15, the
            // semicolon is at 18, and the result is "abc". With no semicolon after it, the text
            // runs to the end of the commands.
            string gis_instructions = item.commands.Substring(added_gis_index + 10, semicolon_index - (added_gis_index + 10));
            PT2.GIS_ProcessInstructions(gis_instructions, PT2.gale_script.GetTransform().position);
        }
    }

    public void ApplyPickupEffect(PickupLogic.PICKUP_CLASS pickup_class, int amount)
    {
        int max_money = 0;
        int int_index = PickupLogic.PICKUP_to_INTEGER_INDEX_map[pickup_class];
        int item_id = 0;
        // Rai is capped at 999 and is item 22; Krebit is capped at 9999 and is item 23.
        switch (pickup_class)
        {
            case PickupLogic.PICKUP_CLASS.P1_RAI:
                max_money = 999;
                item_id = 22;
                break;
            case PickupLogic.PICKUP_CLASS.P2_KREBIT:
                max_money = 9999;
                item_id = 23;
                break;
        }

        // If we don't have 1 of this currency yet, give it to us.
        if (_integers[int_index] == 0)
        { AddItemToolOrStatusIdToInventory(item_id, 1); }
        
        // Add amount
        int old_amount = _integers[int_index];
        // The total is clamped after adding, so 990 + 25 becomes 999 for Rai. The HUD receives the
        // amount from before the pickup.
        _integers[int_index] += amount;

        // Strip it down to max
        if (_integers[int_index] > max_money)
        { _integers[int_index] = max_money; }

        PT2.hud_money.UpdateGraphic(pickup_class, old_amount);
    }

    /// <summary>
    /// Returns how much of the quantity fits. Non-items and FREE items always fit in full.
    /// Otherwise each free slot absorbs one hold_limit, and then partial stacks absorb their gaps.
    /// For example, with hold_limit 5, one free slot, a stack of 3 and a request of 12: the free
    /// slot leaves 7, the stack takes 2 and leaves 5, and the result is 12 - 5 = 7.
    /// </summary>
    public int HowMuchCanBeAdded(int item_tool_id, int quantity)
    {
        int original_quantity = quantity;
        // Check for free space
        ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[item_tool_id];
        if (item_def.classification != ItemGridLogic.ITEM_CLASS.ITEM)
        {return quantity;}
        if (item_def.commands.IndexOf("FREE") != -1)
        {return quantity;}

        int free_slots = this.SLOTS_MAX - this.SLOTS_USED;
        while (free_slots > 0 && quantity > 0)
        {
            free_slots--;
            quantity -= item_def.hold_limit;
        }
        if (quantity <= 0 ) { return original_quantity; }
        
        // Check for partially filled up slots
        for (int i = 0; i < this._item_IDs.Length; ++i)
        {
            if (this._item_IDs[i] == item_tool_id && this._item_ID_count[i] < item_def.hold_limit)
            {
                quantity -= (item_def.hold_limit - this._item_ID_count[i]);
                if (quantity <= 0) { return original_quantity; }
            }
        }

        return original_quantity - quantity;
        
    }


    /// <summary>
    /// Rebuilds SLOTS_USED by counting non-empty entries without FREE, then refreshes the slot text
    /// in the item grid.
    /// </summary>
    public void _CountSlotsUsed()
    {
        int slots_used = 0;

        for (int i = 0; i < this._item_IDs.Length; ++i)
        {
            if (this._item_IDs[i] == 0) { continue; }
            ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[this._item_IDs[i]];
            int free_index = item_def.commands.IndexOf("FREE");
            if (free_index == -1) { slots_used++; }
        }

        this.SLOTS_USED = slots_used;
        PT2.menu.item_grid.UpdateSlotsText();
    }

    private void _AddStatusItemToData(int status_item_id, string tidal_commands)
    {
        // The commands are split on ';' and the last INDEX token wins; Substring(6) skips "INDEX"
        // plus one separator, so "INDEX:7" gives 7. Whatever status sat at that index is
        // overwritten.
        string[] commands = tidal_commands.Split(';');
        int index = -1;
        foreach (string command in commands)
        {
            if (command.StartsWith("INDEX"))
            {
                index = int.Parse(command.Substring(6));
            }
        }
        if (index == -1) { throw new Exception("Status Item needs to have an 'INDEX' field specified!"); }
        this._status_inventory[index] = status_item_id;
    }
    private void _AddToolToSaveData(int tool_id_to_add)
    {
        // Finds the lowest empty entry and returns early if the tool is already present anywhere.
        // When all 32 entries are filled, free_index keeps its starting value, and the last entry
        // is overwritten.
        int free_index = this._tool_IDs.Length - 1;
        for (int i = 0; (i < this._tool_IDs.Length); ++i)
        {
            if(this._tool_IDs[i] == 0)
            {
                if (i < free_index) { free_index = i; }
            }
            else if (this._tool_IDs[i] == tool_id_to_add) { return; }
        }

        this._tool_IDs[free_index] = tool_id_to_add;
    }
    private void _RemoveToolFromSaveData(int tool_id_to_remove)
    {
        // Every matching entry is zeroed in place, and the remaining tools are not moved up.
        for (int i = 0; (i < this._tool_IDs.Length); ++i)
        {
            if (this._tool_IDs[i] == tool_id_to_remove)
            {
                this._tool_IDs[i] = 0;
            }
        }
    }
    /// <summary>
    /// Takes from stacks of the item in DI order. A larger stack is reduced and the method returns;
    /// a stack that is smaller or equal is emptied, and the remainder carries on. For example,
    /// stacks of 3 and 5 with 4 to remove: the first is cleared, leaving 1, and the second drops to
    /// 4. If too few are held, all are removed without error.
    /// </summary>
    private void _RemoveItemFromSaveData(int item_id_to_remove, int quantity_to_remove)
    {
        for (int i = 0; (i < this._item_IDs.Length); ++i)
        {
            if(item_id_to_remove == this._item_IDs[i])
            {
                int count = this._item_ID_count[i];
                if(count > quantity_to_remove)
                {
                    this._item_ID_count[i] -= quantity_to_remove;
                    if (i == this.tool_hud_DI) { PT2.thing_wheel.UpdateToolHudGraphics(false, false); }
                    return;
                }
                else
                {
                    quantity_to_remove -= count;
                    this._item_ID_count[i] = 0;
                    this._item_IDs[i] = 0;
                    // An emptied entry gives back its slot unless the item is FREE. Wheel entries
                    // and the tool HUD that pointed at this DI are cleared so they do not
                    // reference an empty entry.
                    if (DB.ITEM_DEFS[item_id_to_remove].commands.IndexOf("FREE") == -1) { this.SLOTS_USED--; }

                    for (int q = 0; (q < 8); ++q)
                        if (this._wheel_DIs[q] == i)
                        {
                            this._wheel_IDs[q] = 0;
                            this._wheel_DIs[q] = -1;
                        }
                    
                    if (i == this.tool_hud_DI)
                    {
                        this.tool_hud_ID = 0;
                        this.tool_hud_DI = -1;
                        PT2.thing_wheel.UpdateToolHudGraphics(false, true);
                    }

                    if (quantity_to_remove <= 0) {return;}
                }
            }
            
        }
    }

    private void _AddItemToSaveData(int item_id_to_add, int quantity_to_add)
    {
        // Start by checking if there are any similar items that can hold more of this item...
        ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[item_id_to_add];
        // First, existing stacks are topped up, with any overflow carried to the next stack. For
        // example, with hold_limit 10, a stack of 8 plus 5 becomes 10 and carries 3 forward. Items
        // with a hold_limit of 1 skip this step.
        if (item_def.hold_limit > 1)
        {
            for (int i = 0; (i < this._item_IDs.Length); ++i) {
                // We need to add more things to this stack.
                if (this._item_IDs[i] == item_id_to_add && this._item_ID_count[i] < item_def.hold_limit) {
                    this._item_ID_count[i] += quantity_to_add;
                    
                    if (this._item_ID_count[i] <= item_def.hold_limit) {
                        if (i == this.tool_hud_DI) { PT2.thing_wheel.UpdateToolHudGraphics(false, false); }
                        return;
                    } else {
                        quantity_to_add = (this._item_ID_count[i] - item_def.hold_limit);
                        this._item_ID_count[i] = item_def.hold_limit;
                        if (i == this.tool_hud_DI) { PT2.thing_wheel.UpdateToolHudGraphics(false, false); }
                    }
                }
            }
        }

        // Next, it's FREE non-visible slots...
        bool take_slot = item_def.commands.IndexOf("FREE") == -1;

        for(int i = 0; (i < this._item_IDs.Length); ++i)
        {
            if(this._item_IDs[i] == 0)
            {
                if(take_slot) { this.SLOTS_USED++; }

                this._item_IDs[i] = item_id_to_add;
                // Each empty entry takes up to one hold_limit. Anything left over once the entries
                // run out is dropped, and HowMuchCanBeAdded is where the fit is measured.
                if (quantity_to_add > item_def.hold_limit)
                {
                    this._item_ID_count[i] = item_def.hold_limit;
                    quantity_to_add -= item_def.hold_limit;
                }
                else
                {
                    this._item_ID_count[i] = quantity_to_add;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The field arrays themselves are returned, not copies, so a caller that writes into them
    /// changes the save state directly.
    /// </summary>
    public int[] FetchData(MenuLogic.MENU_TYPE menu_type, bool left_pane = true, string extra_data = null)
    {
        switch (menu_type)
        {
            case MenuLogic.MENU_TYPE.P12_WHEEL_IDS:
                return _wheel_IDs;
            case MenuLogic.MENU_TYPE.P12_WHEEL_DIS:
                return _wheel_DIs;
            case MenuLogic.MENU_TYPE.P12_ITEM_COUNTS:
                return _item_ID_count;
                
            case MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS:
            case MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS:
                // The left pane shows items and the right pane shows tools.
                if (left_pane) { return _item_IDs; }
                else { return _tool_IDs; }
                
            case MenuLogic.MENU_TYPE.P1_STATUS:
            case MenuLogic.MENU_TYPE.P2_STATUS:
                return _status_inventory;

            case MenuLogic.MENU_TYPE.P1_BADGES:
            case MenuLogic.MENU_TYPE.P2_BADGES:
                return null;
            
            case MenuLogic.MENU_TYPE.P2_DATA_LOG:
                return _data_log_entries;

            case MenuLogic.MENU_TYPE.P2_SHOP:
                return new int[]{0,1,2,3,4,5};
        }

        return null;
    }
    /// <summary>
    /// Returns false only when the two stacks were merged into index1 and index2 was emptied; it
    /// returns true otherwise. Passing the same index twice throws.
    /// </summary>
    public bool SwapItemOrTools(SAVE_DATA_TYPE data_type, int index1, int index2)
    {
        // Swap indexes was called on something non-moving!
        if (index1 == index2) {throw new Exception("Swap Indexes is being called on the same two indexes! That should never happen!"); }
        
        switch(data_type)
        {
            case SAVE_DATA_TYPE.ITEMS:

                // Strap it down
                int id1 = this._item_IDs[index1];
                int id2 = this._item_IDs[index2];
                int count1 = this._item_ID_count[index1];
                int count2 = this._item_ID_count[index2];

                // Full swap.
                if (id1 != id2)
                {
                    // Swap the DIs
                    _SwapDataIndexes(index1, index2);

                    this._item_IDs[index1] = id2;
                    this._item_IDs[index2] = id1;
                    this._item_ID_count[index1] = count2;
                    this._item_ID_count[index2] = count1;
                }
                else
                {
                    int hold_limit = DB.ITEM_DEFS[id1].hold_limit;
                    int new_count = (count1 + count2);
                    // Same item: if either stack is full, only the counts trade places. If the sum
                    // exceeds the limit, index1 is filled and index2 keeps the rest, so counts 6
                    // and 7 with a limit of 10 become 10 and 3. Otherwise the stacks merge, so 4
                    // and 3 become 7 at index1.
                    if (count1 == hold_limit || count2 == hold_limit)
                    {
                        // Swap the DIs
                        _SwapDataIndexes(index1, index2);

                        this._item_ID_count[index1] = count2 ;
                        this._item_ID_count[index2] = count1 ;
                    }
                    else if (new_count > hold_limit)
                    {
                        // Swap the DIs
                        _SwapDataIndexes(index1, index2);

                        this._item_ID_count[index1] = hold_limit;
                        int new_stack_amt = new_count - hold_limit;
                        this._item_ID_count[index2] = new_stack_amt ;
                        PT2.thing_wheel.UpdateToolHudGraphics(false, false);
                        PT2.thing_wheel.UpdateWheelGraphics();
                    }
                    else
                    {
                        _CombineDataIndexes(index1, index2);

                        this._item_ID_count[index1] = new_count ;
                        this._item_IDs[index2] = 0;
                        this._item_ID_count[index2] = 0;
                        
                        // A merge frees one entry, so a non-FREE item gives back a slot.
                        bool takes_slot = DB.ITEM_DEFS[id1].commands.IndexOf("FREE") == -1;
                        if (takes_slot)
                        {
                            this.SLOTS_USED--;
                            PT2.menu.item_grid.UpdateSlotsText();
                        }

                        PT2.thing_wheel.UpdateToolHudGraphics(false, false);
                        PT2.thing_wheel.UpdateWheelGraphics();
                        return false;
                    }
                }
                break;
            case SAVE_DATA_TYPE.TOOLS:
                // The DI references are remapped before the tool IDs are exchanged.
                _SwapDataIndexes(index1, index2);
                int temp = this._tool_IDs[index1];
                this._tool_IDs[index1] = this._tool_IDs[index2];
                this._tool_IDs[index2] = temp;
                break;
        }

        return true;
    }
    private void _SwapDataIndexes(int index1, int index2)
    {
        // Every reference to either DI is moved to the other, so the in-use item, the tool HUD and
        // the wheel follow the stack they pointed at. The else-if keeps a reference that was just
        // remapped from being swapped back.
        if (index1 == index2) { return; }

        if (this.gales_using_item_DI == index1) { this.gales_using_item_DI = index2; }
        else if (this.gales_using_item_DI == index2) { this.gales_using_item_DI = index1; }

        if (this.tool_hud_DI == index1) { this.tool_hud_DI = index2; }
        else if (this.tool_hud_DI == index2) { this.tool_hud_DI = index1; }

        for(int i = 0; (i < 8); ++i)
        {
            if (this._wheel_DIs[i] == index1) { this._wheel_DIs[i] = index2; }
            else if (this._wheel_DIs[i] == index2) { this._wheel_DIs[i] = index1; }
        }
    }
    private void _CombineDataIndexes(int main_index, int index_to_be_combined)
    {
        // The in-use item and the tool HUD are redirected to the surviving stack, but wheel
        // entries that pointed at the absorbed DI are cleared instead.
        if (this.gales_using_item_DI == index_to_be_combined) { this.gales_using_item_DI = main_index; }

        if (this.tool_hud_DI == index_to_be_combined) { this.tool_hud_DI = main_index; }

        for (int i = 0; (i < 8); ++i)
        {
            if (this._wheel_DIs[i] == index_to_be_combined)
            {
                this._wheel_IDs[i] = 0;
                this._wheel_DIs[i] = -1;
            }
        }
    }

    public void CompressItemIndexes()
    {
        // Collects the occupied DIs in ascending order, then moves each to the next front
        // position, which packs items to the start while keeping their order. For example, items
        // at 2 and 5 are swapped to 0 and then 1. Each target is empty at the time of its swap, so
        // every call takes the full-swap branch.
        int violation_count = 0;
        int[] violators = new int[this._item_IDs.Length];
        for (int i = 0; i < this._item_IDs.Length; ++i)
        {
            if (this._item_IDs[i] != 0) {
                violators[violation_count] = i;
                violation_count++;
            }
        }

        int next_index = 0;
        for (int i = 0; i < violation_count; ++i )
        {
            if (next_index != violators[i]) {
                SwapItemOrTools(SAVE_DATA_TYPE.ITEMS, next_index , violators[i]);
            }
            next_index++;
        }
    }
    public void UsedUpItem()
    {
        ItemGridLogic.ItemOrToolDef item_def = DB.ITEM_DEFS[this.gales_using_item_ID];
        if (item_def.classification != ItemGridLogic.ITEM_CLASS.ITEM) { return; }
        if (this.gales_using_item_DI == -1) { return; }
        
        
        // One unit is taken from the in-use DI. Emptying the stack clears the entry, the slot, and
        // any wheel entry and tool HUD that match both the ID and the DI, and it resets the in-use
        // pair to 0 and -1.
        this._item_ID_count[gales_using_item_DI]--;
        bool last_item = (this._item_ID_count[gales_using_item_DI] <= 0);
        if(last_item)
        {
            this._item_IDs[this.gales_using_item_DI] = 0;
            this._item_ID_count[gales_using_item_DI] = 0;

            bool takes_slot = item_def.commands.IndexOf("FREE") == -1;
            if (takes_slot) { this.SLOTS_USED--; }

            for (int i = 0; (i < 8); ++i)
            {
                if (this.gales_using_item_ID == this._wheel_IDs[i] && this.gales_using_item_DI == this._wheel_DIs[i])
                {
                    this._wheel_IDs[i] = 0;
                    this._wheel_DIs[i] = -1;
                }
            }
            if (this.gales_using_item_ID == this.tool_hud_ID && this.gales_using_item_DI == this.tool_hud_DI)
            {
                this.tool_hud_ID = 0;
                this.tool_hud_DI = -1;
            }

            this.gales_using_item_ID = 0;
            this.gales_using_item_DI = -1;
        }

        // If the tool HUD was cleared above, both pairs are now 0 and -1, so this still matches
        // and the HUD is told that the last item went.
        if (this.gales_using_item_ID == this.tool_hud_ID && this.gales_using_item_DI == this.tool_hud_DI)
        {
            PT2.thing_wheel.UpdateToolHudGraphics(false, last_item);
        }
        PT2.thing_wheel.UpdateWheelGraphics();

        // Apply effect!
        PT2.gale_interacter.Apply_TIDAL_effects(item_def.Get_EFFECTs());
        return;
    }

    // General OC Functions
    public void ClearObjectCodes(bool deep_clear)
    { 
        this._object_codes.Clear();
        if (deep_clear) {
            this._persistent_object_codes.Clear();
        }
    }

    // OC_* Functions
    public bool OC_ShouldISpawn(string object_code, string ql_condition = null)
    {
        // If QL is null, spawn unless the OC was written
        if (string.IsNullOrEmpty(ql_condition))
        {
            return !_object_codes.Contains(object_code);
        }
        else {
            return QL_EvaluateExpression(ql_condition);
        }
    }
    public void OC_WriteAndDoGisCmd(string object_code, string GIS_cmd, Vector3 optional_pos)
    {
        // If GIS is null, save the this as an OC
        if (string.IsNullOrEmpty(GIS_cmd))
        {
            _object_codes.Add(object_code);
        } else {
            // Trust the GIS will do something so we don't record it.
            PT2.GIS_ProcessInstructions(GIS_cmd, optional_pos);
        }
    }
    public bool OC_Exists(string object_code)
    { return this._object_codes.Contains(object_code); }
    public void OC_Write(string object_code)
    { this._object_codes.Add(object_code); }
    public void OC_Erase(string object_code)
    { this._object_codes.Remove(object_code); }

    // POC_* Functions
    public void POC_Write(string persistent_object_code)
    { this._persistent_object_codes.Add(persistent_object_code); }
    public void POC_Erase(string persistent_object_code)
    { this._persistent_object_codes.Remove(persistent_object_code); }
    public bool POC_Exists(string persistent_object_code)
    { return this._persistent_object_codes.Contains(persistent_object_code); }

    public string FetchNameRequest(string name_fetch_request)
    {
        // "item/5" returns the name of item 5, and any other first segment gives an empty string.
        string[] command_args = name_fetch_request.Split('/');
        if (command_args[0] == "item")
        {
            int item_id = int.Parse(command_args[1]);
            return DB.ITEM_DEFS[item_id].item_name;
        }

        return string.Empty;
    }

    private bool _QL_HaveMoney(string[] args)
    {
        // args[1] must be an exact PICKUP_CLASS name, or Enum.Parse throws. For example,
        // "MONEY_HAVE,P1_RAI,50" is true when that total is at least 50.
        PickupLogic.PICKUP_CLASS pickup_class = (PickupLogic.PICKUP_CLASS)Enum.Parse(typeof(PickupLogic.PICKUP_CLASS), args[1]);
        int amount = int.Parse(args[2]);
        int int_index = PickupLogic.PICKUP_to_INTEGER_INDEX_map[pickup_class];
        return _integers[int_index] >= amount;
    }

    private bool _QL_Handle_SI_ALL(string[] args, bool val)
    {
        // Every index after the command name must hold val, and with no indexes the result is
        // true.
        for(int i = 1; (i < args.Length);++i)
        {
            if(_booleans[this.TranslateSaveIndex(args[i])] != val) { return false; }
        }

        return true;
    }
    private bool _QL_HandleItemsHave(string[] args)
    {
        // Each listed ID must appear among the items, the tools or the status items, and any count
        // above zero is enough. An empty list gives true.
        int[] item_tool_ids = PT2.GIS_ParseIntList(args[1]);
        for(int i = 0; (i < item_tool_ids.Length); ++i)
        {
            int item_tool_id = item_tool_ids[i];

            bool found = false;
            // Item?
            for(int q = 0; (q < this._item_IDs.Length); ++q)
            {
                if(this._item_IDs[q] == item_tool_id) {
                    found = true;
                    break;
                }
            }
            if (found) { continue; }

            // Tool?
            for (int q = 0; (q < this._tool_IDs.Length); ++q)
            {
                if (this._tool_IDs[q] == item_tool_id)
                {
                    found = true;
                    break;
                }
            }
            if (found) { continue; }

            // Status Item?
            for (int q = 0; (q < this._status_inventory.Length); ++q)
            {
                if (this._status_inventory[q] == item_tool_id)
                {
                    found = true;
                    break;
                }
            }
            if (found) { continue; }

            return false;
        }

        return true;
    }

    private bool _QL_HandleItemCanAdd(string[] args)
    {
        int item_tool_id = int.Parse(args[1]);
        int quantity = int.Parse(args[2]);
        int delta = PT2.save_file.HowMuchCanBeAdded(item_tool_id, quantity);
        // True only when the entire quantity fits; a partial fit counts as false.
        return delta >= quantity;
    }

    private bool _QL_HandleItemsHaveCount(string[] args)
    {
        int item_tool_id = int.Parse(args[1]);
        int quantity_desired = int.Parse(args[2]);

        // Sums the counts of every stack with this ID; tools and status items are not counted.
        int quantity_found = 0;
            // Item?
            for(int q = 0; (q < this._item_IDs.Length); ++q)
            {
                if(this._item_IDs[q] == item_tool_id) {
                    quantity_found += this._item_ID_count[q];
                }
            }

        return quantity_found >= quantity_desired;
    }

    private bool _QL_HandleItemsDontHave(string[] args)
    {
        // Fails as soon as any listed ID is found in the items, the tools or the status items.
        int[] item_tool_ids = PT2.GIS_ParseIntList(args[1]);
        for (int i = 0; (i < item_tool_ids.Length); ++i)
        {
            int item_tool_id = item_tool_ids[i];

            bool found = false;
            // Item?
            for (int q = 0; (q < this._item_IDs.Length); ++q)
            {
                if (this._item_IDs[q] == item_tool_id)
                {
                    return false;
                }
            }

            // Tool?
            for (int q = 0; (q < this._tool_IDs.Length); ++q)
            {
                if (this._tool_IDs[q] == item_tool_id)
                {
                    return false;
                }
            }

            // Status Item?
            for (int q = 0; (q < this._status_inventory.Length); ++q)
            {
                if (this._status_inventory[q] == item_tool_id)
                {
                    return false;
                }
            }
        }

        return true;
    }

    // This uses & to denote "and", so "SI_TRUE,1&SI_FALSE,0".  Commas are separators of arguments as usual.
    public bool QL_EvaluateExpression(string expression)
    {
        // A null expression is false, and spaces are stripped before splitting. Phrases run left
        // to right and stop at the first false one, so later phrases, even invalid ones, are never
        // evaluated. An empty string leaves one empty phrase, which reaches the default case and
        // throws.
        if (expression == null) { return false; }
        expression = expression.Replace(" ", "");
        string[] phrases = expression.Split('&');
        for(int i = 0; (i < phrases.Length); ++i)
        {
            if (this._Evaluate_QL_BasicPhrase(phrases[i]) == false) { return false; }
        }

        return true;
    }
    private bool _Evaluate_QL_BasicPhrase(string ql_phrase)
    {
        string[] args = ql_phrase.Split(',');


        // The first comma-separated token picks the test, and the rest are its arguments.
        switch (args[0])
        {
            // "always_x" is a phrase that just always returns the same result.
            case "ALWAYS_TRUE": return true;
            case "ALWAYS_FALSE": return false;

            // these are "END DOOR" specific queries that have to do with which door the player entered from...
            case "END_DOOR_ID_EQS": return LevelBuildLogic.door_end_id == int.Parse(args[1]);


            case "SI_TRUE": return this._booleans[this.TranslateSaveIndex(args[1])] == true;
            case "SI_FALSE": return this._booleans[this.TranslateSaveIndex(args[1])] == false;
            case "SI_ALL_TRUE": return _QL_Handle_SI_ALL(args, true);
            case "SI_ALL_FALSE": return _QL_Handle_SI_ALL(args, false);


            case "ITEM_HAVE":
                return _QL_HandleItemsHave(args);
            case "ITEM_HAVE_COUNT":
                return _QL_HandleItemsHaveCount(args);
            case "ITEM_DONT_HAVE":
                // The check runs twice: once for the debug message and once for the result.
                DebugTexter.Inform("ITEM DONT HAVE: " + _QL_HandleItemsDontHave(args));
                return _QL_HandleItemsDontHave(args);
            case "ITEM_CAN_ADD":
                return _QL_HandleItemCanAdd(args);
            case "ITEM_CANNOT_ADD":
                return !_QL_HandleItemCanAdd(args);
            case "ITEM_HAVE_SLOTS":
                // For example, "ITEM_HAVE_SLOTS,3" is true when at least three slots remain free.
                return PT2.save_file.SLOTS_MAX - PT2.save_file.SLOTS_USED >= int.Parse(args[1]);


            case "OC_ABSENT": return this.OC_Exists(args[1]) == false;
            case "OC_PRESENT": return this.OC_Exists(args[1]);

            case "POC_ABSENT": return this.POC_Exists(args[1]) == false;
            case "POC_PRESENT": return this.POC_Exists(args[1]);

            case "MONEY_HAVE":
                return _QL_HaveMoney(args);

            // Unimplemented or incorrectly typed QL command should ALWAYS throw an exception
            default:
                throw new Exception("QL_EvaluateExpression received an invalid/unimplemented expression: " + args[0]);
        }

    }
}
