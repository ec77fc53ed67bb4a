/*
 * Shows a small pop-up list of sub-commands for an item picked in the item grid, and runs the
 * chosen one. The first confirm press builds the list from the item's semicolon-separated command
 * string, sizes the background to the text and grows the pop-up beside the cursor. Later confirm
 * presses run the highlighted entry. Up and down move a wrapping highlight, and cancel or dismiss
 * shrinks the pop-up and parks it aside. Building, drawing and running the list all share two
 * parallel fixed arrays sized by _command_list_size.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SubCommandsLogic : MonoBehaviour {
    #region SECTION 0 - Private Members

    private enum SUB_CMD_STATE {
        OFFLINE,
        AWAITING_SELECTION
    }

    private Transform _transform;
    private TMPro.TextMeshPro _text;
    private Transform _bg_transform;
    private SpriteRenderer _bg_sprite;

    /// <summary>
    /// Parallel arrays where index i holds the translated label and the untranslated instruction
    /// key of one entry. Only the first _command_list_size slots are current.
    /// </summary>
    private string[] _commands_to_display;
    private string[] _commands_instructions;

    private int _command_list_size;
    private int _command_selected_index;
    
    private Vector3 _small_scale;
    private Vector3 _expanded_scale;

    /// <summary>
    /// Whitelist of ACT names from an item's command string that may become entries; any other ACT
    /// name is skipped.
    /// </summary>
    private HashSet<string> _valid_subcommands;

    private SUB_CMD_STATE _curr_state;

    #endregion
    #region SECTION 1 - MonoBehaviour Virtuals

    private void Awake() {
        _transform = this.transform;
        _text = GetComponentInChildren<TMPro.TextMeshPro>();
        _bg_sprite = GetComponentInChildren<SpriteRenderer>();
        _bg_transform = _bg_sprite.transform;

        _small_scale = 0.1f * Vector3.one;
        _expanded_scale = Vector3.one;
        _curr_state = SUB_CMD_STATE.OFFLINE;

        // Capacity of 8 entries, reused for every item, so slots past _command_list_size hold
        // leftovers from earlier lists.
        _commands_to_display = new string[8];
        _commands_instructions = new string[8];

        _valid_subcommands = new HashSet<string>();
        string[] valid = new string[] {
            "WEAR_ARMOR",
            "EXTINGUISH_LIGHT"
        };

        foreach (string str in valid) {
            _valid_subcommands.Add(str);
        }

        _transform.localPosition = new Vector3(50f, 50f, 0f);

    }

    #endregion
    #region SECTION 2 - Public Methods

    public bool IsActive() {
        return _curr_state != SUB_CMD_STATE.OFFLINE;
    }

    public void HandleCancelPress() {
        // Play a sound! 
        Dismiss();
        PT2.sound_g.PlayGlobalCommonSfx(123);
    }

    public void HandleConfirmPress(Vector3 cursor_pos, ItemGridLogic.ItemOrToolDef item_def) {
        // Play a sound!
        if (string.IsNullOrEmpty(item_def.commands)) {
            PT2.sound_g.PlayGlobalCommonSfx(123);
            return;
        }

        switch (_curr_state) {
            case SUB_CMD_STATE.OFFLINE:
                PT2.sound_g.PlayGlobalCommonSfx(122);
                _SetSubCommandParameters(item_def);
                _AnimateExpansion(cursor_pos);
                _curr_state = SUB_CMD_STATE.AWAITING_SELECTION;
                break;
            case SUB_CMD_STATE.AWAITING_SELECTION:
                TIDAL_ExecuteSubCommand();
                break;
        }
    }

    public void Dismiss() {
        // The shrink and the delayed park share one duration, so the pop-up moves away only once
        // it is small. The state goes OFFLINE at once, so IsActive is already false during the
        // shrink.
        LeanTween.scale(this.gameObject, _small_scale, 0.06125f).setUseEstimatedTime(true);
        LeanTween.delayedCall(0.06125f, _DismissPart2).setUseEstimatedTime(true);
        _curr_state = SUB_CMD_STATE.OFFLINE;
    }

    private void _DismissPart2() {
        _transform.localPosition = new Vector3(50f, 50f, 0f);
    }

    public void MoveCursor(DIRECTION dir) {
        if (dir != DIRECTION.UP && dir != DIRECTION.DOWN) {
            return;
        }

        // Wraps at both ends: with 4 entries, UP from 0 gives -1 and lands on 3, and DOWN from 3
        // gives 4 and lands on 0.
        _command_selected_index += (dir == DIRECTION.UP) ? -1 : 1;
        if (_command_selected_index < 0) {
            _command_selected_index = _command_list_size - 1;
        } else if (_command_selected_index >= _command_list_size) {
            _command_selected_index = 0;
        }
        // Play a sound!!
        PT2.sound_g.PlayGlobalCommonSfx(124);

        _text.text = _GetSubCmdDisplayString();
    }

    private void _SetSubCommandParameters(ItemGridLogic.ItemOrToolDef item_def) {
        _command_selected_index = 0;
        TIDAL_BuildSubCommandsList(item_def);

        _text.text = _GetSubCmdDisplayString();
        // Rebuilds the text mesh now so its bounds match the new list this frame; otherwise the
        // background would be sized to the old text.
        _text.ForceMeshUpdate();
        // The background is the text's full size plus a 0.5 margin, so an extents.x of 1.5 gives a
        // width of 3.5.
        float x = 2f * _text.bounds.extents.x + 0.5f;
        float y = 2f * _text.bounds.extents.y + 0.5f;
        _bg_transform.localScale = new Vector3(x, y, 1f);
    }

    private void _AnimateExpansion(Vector3 cursor_pos) {
        // Opens one unit right of the cursor and grows from a tenth of full size to full size over
        // 0.125 seconds.
        _transform.position = cursor_pos + Vector3.right;
        _transform.localScale = _small_scale;
        LeanTween.scale(this.gameObject, _expanded_scale, 0.125f).setUseEstimatedTime(true);
    }

    /// <summary>
    /// Entries come out in a fixed order: EQUIP (only in the two tools/items menus), then
    /// whitelisted ACT entries in string order, then DISCARD, and CANCEL last. DISCARD needs ITEM
    /// classification and no NO_DISCARD entry anywhere in the string.
    /// </summary>
    public void TIDAL_BuildSubCommandsList(ItemGridLogic.ItemOrToolDef item_def) {

        _command_list_size = 0;
        bool can_discard = item_def.classification == ItemGridLogic.ITEM_CLASS.ITEM;

        // "Hard-code" in the "EQUIP" sub-command if this is a tool or item in the menu
        switch (PT2.menu.item_grid.current_menu_type) {
            case MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS:
            case MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS:
                _AddSubCommandEntryToList("EQUIP", "EQUIP");
                break;
            default:
                break;
        }

        string[] split = item_def.commands.Split(';');
        foreach (string command in split) {
            if (command.StartsWith("ACT")) {
                // Drops the first five characters, so "ACT1,WEAR_ARMOR,2" becomes "WEAR_ARMOR,2".
                // The comma at index 10 then cuts this to "WEAR_ARMOR"; with no comma the whole
                // remainder is the name.
                string command_in_question = command.Substring(5);
                int comma_index = command_in_question.IndexOf(',');
                if (comma_index == -1) {
                    if (_valid_subcommands.Contains(command_in_question)) {
                        _AddSubCommandEntryToList(command_in_question, command_in_question);
                    }
                } else {
                    string substr = command_in_question.Substring(0, comma_index);
                    if (_valid_subcommands.Contains(substr)) {
                        _AddSubCommandEntryToList(substr, substr);
                    }
                }
            } else if (command.Equals("NO_DISCARD")) {
                can_discard = false;
            }
        }

        if (can_discard) {
            _AddSubCommandEntryToList("DISCARD", "DISCARD");
        }

        _AddSubCommandEntryToList("CANCEL", "CANCEL");
    }

    private void _AddSubCommandEntryToList(string base_cmd, string cmd_instructions) {
        // Order of operations: check for duplicates
        for (int i = 0; i < _command_list_size; ++i) {
            if (cmd_instructions.Equals(_commands_instructions[i])) {
                return;
            }
        }
        // Only the label goes through DB.TRANSLATE_map; the instruction key stays untranslated for
        // TIDAL_ExecuteSubCommand.
        _commands_to_display[_command_list_size] = DB.TRANSLATE_map[base_cmd];
        _commands_instructions[_command_list_size] = cmd_instructions;
        _command_list_size++;
    }

    private string _GetSubCmdDisplayString() {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < _command_list_size; ++i) {
            if (i != 0) {
                sb.Append("\n");
            }
            // Rich-text tags draw the highlighted entry in #00ffff and the rest in #555555, one
            // entry per line.
            sb.Append((_command_selected_index == i) ? "<#00ffff>" : "<#555555>");
            sb.Append(_commands_to_display[i]);    // Using the translated string here
            sb.Append("</color>");
        }
        return sb.ToString();
    }
    private void TIDAL_ExecuteSubCommand() {

        string instructions = _commands_instructions[_command_selected_index];
        switch (instructions) {
            case "CANCEL":
                Dismiss();
                PT2.sound_g.PlayGlobalCommonSfx(123);
                break;
            case "EQUIP":
                Dismiss();
                PT2.menu.item_grid.FromSubCommands_Equip();
                break;
            case "DISCARD":
                Dismiss();
                PT2.menu.item_grid.FromSubCommands_Discard();
                break;
            case "WEAR_ARMOR":
                Dismiss();
                PT2.menu.item_grid.FromSubCommands_WearArmor();
                break;
            case "EXTINGUISH_LIGHT":
                // Unlike the other cases this does not call Dismiss, so the pop-up stays open in
                // AWAITING_SELECTION.
                PT2.gale_script.SendGaleCommand(GALE_CMD.EXTINGUISH_LIGHT, 0f);
                break;
            default:
                break;
        }
    }

    #endregion
}
