/*
 * Runs the eight-slot tool wheel and the single tool HUD icon. During play, Update opens the wheel
 * while the right stick is out of its dead zone and highlights the slot it points at. On release
 * it equips that slot to the tool HUD, and then the wheel shrinks away. While the menu is open,
 * Update does nothing and the menu drives the wheel through the public methods. Slots are item ids
 * and data indexes in save-file arrays; TIDAL_ParseAndPerformCommand runs the HUD item's action.
 */
using UnityEngine;

public class ThingWheelLogic : MonoBehaviour {

    Transform _transform;
    /// <summary>
    /// Highlight marker, found by the child name HighlightDiamond; it eases toward a slot or the
    /// center.
    /// </summary>
    Transform _diamond_transform;

    /// <summary>
    /// One sprite per wheel slot, each with a child number badge at the same index in _num_sprites.
    /// </summary>
    SpriteRenderer[] _wheel_sprites;
    SpriteRenderer[] _num_sprites;
    public SpriteRenderer tool_hud_graphic;
    public SpriteRenderer tool_hud_number_graphic;

    /// <summary>
    /// Slot 0 to 7 last read from the stick; both the wheel equip and the tool HUD equip use it.
    /// </summary>
    int _right_stick_index;
    float GAMEPLAY_SCALE = 2f;
    float MENU_SCALE = 1.75f;
    /// <summary>
    /// Countdown in seconds, reset to 0.5 every frame the stick is held. The wheel stays full size
    /// until it falls to 0.2, then shrinks to nothing by 0.
    /// </summary>
    float _active_time;

    /// <summary>
    /// Set while the stick is held and cleared by the release equip, so one hold equips once.
    /// </summary>
    bool _intent_to_tool_hud_equip;

    //////////////////////////////////////////////////////////////
    ////// SECTION 1.5 - MONOBEHAVIOUR VIRTUAL METHODS ///////////
    //////////////////////////////////////////////////////////////

    private void Awake() {
        _transform = this.transform;

        foreach (Transform child in _transform) {
			// I. Grab open references
            if (child.name == "HighlightDiamond") {
                _diamond_transform = child;
                continue;
            }
        }

		_wheel_sprites = new SpriteRenderer[8];
        _num_sprites = new SpriteRenderer[8];

        for (int i = 0; i < _wheel_sprites.Length; i++) {
            GameObject wheel_sprite = new GameObject("wheel_sprite");
            wheel_sprite.transform.parent = _transform;
            wheel_sprite.transform.localPosition = Vector3.zero;
            wheel_sprite.transform.localScale = Vector3.one;
            wheel_sprite.layer = GL.num_layer_SEPARATE_GUI;
            _wheel_sprites[i] = wheel_sprite.AddComponent<SpriteRenderer>();
            _wheel_sprites[i].sortingLayerID = GL.sort_layer_ui_elements;
            _wheel_sprites[i].sortingOrder = 1001;

            GameObject num_sprite = new GameObject("num_sprite");
            num_sprite.transform.parent = wheel_sprite.transform;
            // The badge sits at the slot's lower right at three quarters size; sorting order 1002
            // draws it over the slot sprite at 1001.
            num_sprite.transform.localPosition = new Vector3(0.4f, -0.4f, 0f);
            num_sprite.transform.localScale = 0.75f * Vector3.one;
            num_sprite.layer = GL.num_layer_SEPARATE_GUI;
            _num_sprites[i] = num_sprite.AddComponent<SpriteRenderer>();
            _num_sprites[i].sortingLayerID = GL.sort_layer_ui_elements;
            _num_sprites[i].sortingOrder = 1002;
        }
    }

    private void Start() {

        // Slot sprites are set from the saved wheel ids once at start; later changes go through
        // HandleEquipOnWheelEvent and UpdateWheelGraphics.
        int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS, true);
        // Invisible update
        for (int i = 0; i < wheel_ids.Length; i++) {
            int curr_id = wheel_ids[i];
            ItemGridLogic.ItemOrToolDef curr_def = DB.ITEM_DEFS[curr_id];
            _wheel_sprites[i].sprite = PT2.sprite_lib.all_item_sprites[curr_def.graphic_id];
            // Slot i sits on a circle of radius 3 at 180 − i·45 degrees, so slot 0 is at 180, slot
            // 2 at 90 and slot 4 at 0.
            _wheel_sprites[i].transform.localPosition = (Vector3)GL.M_GetPointOnCircle(Vector3.zero, 3f, 180f - i * 45f);
        }
    }

    private void Update() {
        // While the menu is open, it positions and scales the wheel through the public methods, so
        // play behaviour is skipped.
        if (PT2.menu.is_active) {
            return;
        }

        _active_time -= Time.deltaTime;

        // Order of operation is important!
        bool wheel_is_active = !PT2.director.control.IsControlStickDeadZone(0.75f, false);

        if (wheel_is_active) {
            _intent_to_tool_hud_equip = true;
            _active_time = 0.5f;
        }

        // Forcibly ensure wheel is at local position - Make sure wheel is directly following player!
        if (_transform.localPosition.x != 0f) {
            _transform.localPosition = new Vector3(0f, 0f, 10f);
        }

        // Fading out, the scale is (_active_time / 0.2) · 2, so 0.1 seconds left gives scale 1.
        // Returning here means no highlight or equip happens while the wheel shrinks.
        if (_active_time <= 0.2f) {
            if (_active_time <= 0f) {
                // Transform gets spammed with repeated calls...
                if (_transform.localScale.x != 0f) {
                    _transform.localScale = Vector3.zero;
                }
            } else {
                _transform.localScale = (_active_time / 0.2f) * GAMEPLAY_SCALE * Vector3.one;
            }
            return;
        }

        // Forcibly ensure wheel is at expected scale
        if (_transform.localScale.x != GAMEPLAY_SCALE) {
            _transform.localScale = GAMEPLAY_SCALE * Vector3.one;
        }

        _Animate_Diamond(false);
        // In play, the pointed-at slot eases toward scale 1.5 and alpha 1, and the others toward
        // scale 1 and alpha 0.5.
        _Animate_Sprites(true, true, 1f, 0.5f);

        // The first frame the stick is back in the dead zone, while the wheel is still up, equips
        // the slot computed on the last held frame. The index is not recomputed on this frame.
        if (!wheel_is_active) {
            if (_intent_to_tool_hud_equip) {
                _intent_to_tool_hud_equip = false;
                HandleEquipOnToolHudEvent(true);
            }
            return;
        }

        _DetectRightStickAndWriteToIndex();
    }

    //////////////////////////////////////////////////////////////
    ////// SECTION 2 - PUBLIC METHODS ////////////////////////////
    //////////////////////////////////////////////////////////////

    public void HandleEquipOnToolHudEvent(bool from_right_stick, int item_tool_id = -1, int data_index = -1) {

        // From the stick, the id and data index come from wheel slot _right_stick_index; otherwise
        // the caller supplies both.
        if (from_right_stick) {
            int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS, true);
            int[] disk_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS, true);

            PT2.save_file.tool_hud_ID = wheel_ids[_right_stick_index];
            PT2.save_file.tool_hud_DI = disk_ids[_right_stick_index];
        } else {
            PT2.save_file.tool_hud_ID = item_tool_id;
            PT2.save_file.tool_hud_DI = data_index;
        }

        UpdateToolHudGraphics(true, false);
    }

    public void UpdateToolHudGraphics(bool swapping_equip = false, bool item_depleted = false) {

        // Order matters: the equip step sets the sprite and flags, then the count badge is
        // refreshed, then depletion may mark the icon hidden, and only then are tweens started
        // from the flags.
        ItemGridLogic.ItemOrToolDef new_def = DB.ITEM_DEFS[PT2.save_file.tool_hud_ID];

        bool active = false;
        bool make_invisible = false;

        // II. Check for "equip sprite logic" - THIS MUST BE CALLED BEFORE ANY JUICENESS FOR DEPLETION IS CALLED
        if (swapping_equip) {
            // Sprite will vanish if unequipping tool (Lantern)
            if (PT2.save_file.tool_hud_ID == 0) {
                make_invisible = true;
            } else {
                active = true;
                tool_hud_graphic.sprite = PT2.sprite_lib.all_item_sprites[new_def.graphic_id];
            }

            // IV. Play sound
            PT2.sound_g.PlayGlobalCommonSfx(128);
        }

        // I. first see if the sprite # counter needs to be updated, which can happen on any menu update or equip
        int cur_count;
        // A count is read only for ITEM-class entries with a nonzero id, from the item count array
        // at tool_hud_DI. Tools and id 0 show no badge.
        if (new_def.classification != ItemGridLogic.ITEM_CLASS.ITEM) {
            cur_count = 0;
        } else if (PT2.save_file.tool_hud_ID == 0) {
            cur_count = 0;
        } else {
            int[] all_counts = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true);
            cur_count = all_counts[PT2.save_file.tool_hud_DI];
        }
        if (cur_count > 1) {
            // The wobble plays only when the badge goes from hidden to shown, not when a shown
            // number changes.
            if (!tool_hud_number_graphic.enabled) {
                // If the counter is invisible and we're ABOUT to update the sprite and make it visible
                PT2.juicer.J_ScaleSineWobbleAdvanced(tool_hud_number_graphic.transform, 0.75f * Vector3.one, 0.25f, and_reset:true);
            }
            tool_hud_number_graphic.enabled = true;
            // Counts above 9 show as 9. The badge sprite is hud_sprites[5 + count], so a count of
            // 3 uses index 8.
            if (cur_count > 9) {
                cur_count = 9;
            }
            tool_hud_number_graphic.sprite = PT2.sprite_lib.hud_sprites[5 + cur_count];
        } else {
            // A count of 0 or 1 is basically the same as no counter!
            tool_hud_number_graphic.enabled = false;
        }

        // Depending on when this is executed, the wheel information might be updated one-frame early, should check both old and new def values
        bool was_item_hud_item = PT2.save_file.tool_hud_DI == PT2.save_file.gales_using_item_DI && PT2.save_file.tool_hud_ID == PT2.save_file.gales_using_item_ID;
        bool was_empty_hud_item = PT2.save_file.tool_hud_DI == -1 && PT2.save_file.tool_hud_ID == 0;

        // VI. Second see if the item is fully depleted, can make the Item/Tool HUD invisible
        if (item_depleted) {
            // Depletion hides the icon only when the HUD entry matches the id and data index in
            // use (gales_using_item_ID and _DI), or is already the empty pair of id 0 and data
            // index -1.
            if (was_item_hud_item || was_empty_hud_item) {
                make_invisible = true;
            }
        }

        // VII. Animate things as needed
        if (active) {
            // Make sure that item doesn't "pop in" before the Tween starts:
            tool_hud_graphic.transform.localScale = Vector3.zero;
            // Starts at zero scale, grows to 0.9 over 0.125 seconds, then wobbles around 0.9 after
            // a 0.125 second delay, so the wobble begins as the growth ends.
            float local_demo_percent = 0.9f;
            PT2.juicer.J_TimeFree_ScaleShift(tool_hud_graphic.transform, local_demo_percent * Vector3.one, 0.125f);
            PT2.juicer.J_TimeFree_ScaleSineWobble(tool_hud_graphic.transform, local_demo_percent * Vector3.one, 0.125f, 0.15f, add_initial_delay:0.125f);
        }

        if (make_invisible) {
            // Shrinks the icon to zero over 0.125 seconds.
            PT2.juicer.J_TimeFree_ScaleShift(tool_hud_graphic.transform, Vector3.zero, 0.125f);
        }
    }

    public void MoveDiamondFromMenu(bool right_stick_active) {
        if (right_stick_active) {
            _DetectRightStickAndWriteToIndex();
            // In the menu the diamond follows the stick slot and grows toward 1.5 when more than
            // 1.5 units from the center. Only alpha is animated, with the pointed slot dimmed to
            // 0.2 and the rest at 1.
            _Animate_Diamond(false, true);
            _Animate_Sprites(false, true, 0.2f, 1f);
        } else {
            // Without the stick, the diamond drifts back to the center and shrinks toward 0.5.
            _Animate_Diamond(true, true);
        }
    }

    private void _DetectRightStickAndWriteToIndex() {
        float theta = Mathf.Atan2(PT2.director.control.TOOL_AXIS_UD, PT2.director.control.TOOL_AXIS_LR);
        // Atan2 gives −π to π radians; converting to degrees and adding 180 maps this to 0 to 360.
        float degrees = theta * 360f / (2f * Mathf.PI) + 180f;
        const float DELTA = 45f;
        // Adding half a sector centers each 45-degree sector on a slot. Stick right (UD 0, LR 1)
        // gives 180 degrees, and (180 + 22.5) / 45 = 4.5, so slot 4.
        _right_stick_index = Mathf.FloorToInt((degrees + DELTA / 2f) / DELTA);
        // Stick left gives 360 degrees and index 8, which the modulo folds back to 0.
        _right_stick_index = _right_stick_index % 8;
    }

    public void HandleEquipOnWheelEvent(int item_or_tool_id, int data_index) {
        ItemGridLogic.ItemOrToolDef new_def = DB.ITEM_DEFS[item_or_tool_id];
        int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS, true);
        int[] data_idx = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS, true);

        // TIDAL Bug fix - make sure you can't have more than 1 instance of the same item on the Tool Wheel
        for (int i = 0; i < 8; i++) {
            if (item_or_tool_id == wheel_ids[i] && data_index == data_idx[i]) {
                _RemoveEntryFromWheel(i);
            }
        }

        // The target is the last stick index, written by MoveDiamondFromMenu or Update.
        wheel_ids[_right_stick_index] = item_or_tool_id;
        data_idx[_right_stick_index] = data_index;
        _wheel_sprites[_right_stick_index].sprite = PT2.sprite_lib.all_item_sprites[new_def.graphic_id];
        PT2.juicer.J_TimeFree_ScaleSineWobble(_wheel_sprites[_right_stick_index].transform, Vector3.one, 0.25f, 0.15f, 2);
        // Restores full opacity, since the menu highlight may have dimmed this slot.
        _wheel_sprites[_right_stick_index].color = Color.white;

        if (new_def.classification == ItemGridLogic.ITEM_CLASS.ITEM) {
            int[] counts = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true);
            // Same badge rule as the tool HUD: counts of 0 or 1 hide the badge, and counts above 9
            // show as 9.
            int count = counts[data_index];
            if (count > 1) {
                if (count > 9) {
                    count = 9;
                }
                _num_sprites[_right_stick_index].enabled = true;
                _num_sprites[_right_stick_index].sprite = PT2.sprite_lib.hud_sprites[5 + count];
            } else {
                _num_sprites[_right_stick_index].enabled = false;
            }
        } else {
            _num_sprites[_right_stick_index].enabled = false;
        }

        PT2.sound_g.PlayGlobalCommonSfx(128);
    }

    private void _RemoveEntryFromWheel(int index_to_remove) {
        int[] wheel_ids = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS, true);
        int[] data_idx = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS, true);
        // Id 0 with data index -1 marks an empty slot. The sprite at index 0 is the one
        // UpdateWheelGraphics also uses for id 0.
        wheel_ids[index_to_remove] = 0;
        data_idx[index_to_remove] = -1;
        _wheel_sprites[index_to_remove].sprite = PT2.sprite_lib.all_item_sprites[0];
        _wheel_sprites[index_to_remove].color = Color.white;
        _num_sprites[index_to_remove].enabled = false;
    }

    /// <summary>
    /// Each call moves scale and alpha 10% of the remaining way to their targets, so per-frame
    /// calls ease in. A sprite at scale 1 aiming for 1.5 goes to 1.05, then 1.095. Alpha updates
    /// also reset the color to white.
    /// </summary>
    private void _Animate_Sprites(bool animate_scale, bool animate_alpha, float highlighted_alpha = 0.2f, float ignored_alpha = 1f) {
        // Set INDEX-TO-SCALE
        if (animate_scale) {
            for (int i = 0; i < 8; i++) {
                float item_scale = (i == _right_stick_index) ? 1.5f : 1f;
                float item_delta = item_scale - _wheel_sprites[i].transform.localScale.x;
                float item_increment = _wheel_sprites[i].transform.localScale.x + item_delta * 0.1f;
                _wheel_sprites[i].transform.localScale = item_increment * Vector3.one;
            }
        }

        // Set INDEX-TO-ALPHA
        if (animate_alpha) {
            for (int i = 0; i < 8; i++) {
                float item_alpha = (i == _right_stick_index) ? highlighted_alpha : ignored_alpha;
                float item_delta = item_alpha - _wheel_sprites[i].color.a;
                float item_increment = _wheel_sprites[i].color.a + item_delta * 0.1f;
                _wheel_sprites[i].color = new Color(1f, 1f, 1f, item_increment);
            }
        }

    }

    /// <summary>
    /// Moves "highlight" diamond sprite of wheel.
    /// </summary>
    /// <param name="default_towards_center"> If true, diamond sprite goes to the center of the wheel. Else, diamond sprite goes to sprite position stored in "_right_stick_index"</param>
    /// <param name="expand_at_edges"> If true, diamond sprite will expand to edges of the wheel if appropriate.</param>
    private void _Animate_Diamond(bool default_towards_center = true, bool expand_at_edges = false) {

        Vector3 diamond_delta;

        if (default_towards_center) {
            diamond_delta = Vector3.zero - _diamond_transform.localPosition;
        } else {
            diamond_delta = _wheel_sprites[_right_stick_index].transform.localPosition - _diamond_transform.localPosition;
        }

        // Moves 20% of the remaining distance per call, easing in over repeated frames.
        _diamond_transform.localPosition += diamond_delta * 0.2f;

        if (expand_at_edges) {
            float vec_magnitude = Vector3.Distance(Vector3.zero, _diamond_transform.localPosition);

            // Beyond 1.5 units from the center the target is 1.5, otherwise 0.5, eased 10% per
            // call.
            float target_scale = (vec_magnitude > 1.5f) ? 1.5f : 0.5f;
            float scale_delta = target_scale - _diamond_transform.localScale.x;
            float diamond_increment = _diamond_transform.localScale.x + scale_delta * 0.1f;
            _diamond_transform.localScale = diamond_increment * Vector3.one;

        } else {
            // Without edge expansion, the scale snaps straight to 1.5.
            _diamond_transform.localScale = 1.5f * Vector3.one;
        }
    }

    public void MenuTransitionIn(float transition_time) {
        // Snaps to menu scale at the off position x 30 and clears slot scale and color left from
        // play. After waiting transition_time, it slides to x 14 over another transition_time, so
        // entry takes twice transition_time.
        _transform.localScale = new Vector3(MENU_SCALE, MENU_SCALE, 1f);
        _transform.localPosition = new Vector3(30f, 3f, 10f);
        for (int i = 0; i < _wheel_sprites.Length; i++) {
            _wheel_sprites[i].transform.localScale = Vector3.one;
            _wheel_sprites[i].color = Color.white;
        }
        LeanTween.moveLocal(_transform.gameObject, new Vector3(14f, 3f, 10f), transition_time).setDelay(transition_time).setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad);
    }

    public void MenuTransitionOut(float transition_time) {
        // Slides back to x 30 from wherever the wheel is, with no delay.
        LeanTween.moveLocal(_transform.gameObject, new Vector3(30f, 3f, 10f), transition_time).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);
    }

    public string TIDAL_ApplyFormatsToText(string potential_string_to_format, string TIDAL_commands) {
        // Null or empty text gives an empty string, and text without '{' is returned unchanged.
        if (string.IsNullOrEmpty(potential_string_to_format)) {
            return string.Empty;
        }

        // We can skip if no formats are present
        if (potential_string_to_format.IndexOf('{') == -1) {
            return potential_string_to_format;
        }

        string[] split = TIDAL_commands.Split(';');
        foreach (string str in split) {
            if (!str.StartsWith("FORMAT")) {
                continue;
            }
            // Only the first FORMAT entry is used. In "FORMAT,12" the second field is parsed as an
            // int index for save_file.GetInt, and that value fills {0} in the text.
            string[] format_data = str.Split(',');
            int gale_prop_index = int.Parse(format_data[1]);
            int qty_int = PT2.save_file.GetInt(gale_prop_index);
            return string.Format(potential_string_to_format, qty_int);
        }
        // Reached when the text has a brace but no entry starts with FORMAT.
        throw new System.Exception("Item Definition that requests a format, but has no FORMAT command!");
    }

    public void TIDAL_ParseAndPerformCommand(bool is_y_button, SpriteRenderer item_sprite) {

        // Acts on whatever is equipped on the tool HUD; an item with no commands does nothing.
        ItemGridLogic.ItemOrToolDef def = DB.ITEM_DEFS[PT2.save_file.tool_hud_ID];
        if (string.IsNullOrEmpty(def.commands)) {
            return;
        }

        string[] split = def.commands.Split(';');

        // These will "carry over" if not initialized, if for some reason two of a kind of these commands is detected;
        string ACT = "CANCEL";
        int RES = 1;
        float TIM = 0f;
        string PRO = null;
        string EFF = null;
        float tool_anim_offset_x = 0f;
        float tool_anim_offset_y = 0f;
        float tool_anim_angle = 0f;
        foreach (string command in split) {
            string[] cmd = command.Split(',');
            // ACT1 applies to the Y button and ACT2 otherwise, each with an optional third field
            // for RES. With no matching entry, ACT stays CANCEL and RES stays 1.
            switch (cmd[0]) {
                case "ACT1":
                    if (is_y_button) {
                        ACT = cmd[1];
                    }
                    if (is_y_button && cmd.Length > 2) {
                        RES = int.Parse(cmd[2]);
                    }
                    break;
                case "ACT2":
                    if (!is_y_button) {
                        ACT = cmd[1];
                    }
                    if (!is_y_button && cmd.Length > 2) {
                        RES = int.Parse(cmd[2]);
                    }
                    break;
                case "TIME":
                    // Floats parse with the invariant culture, so '.' is the decimal separator
                    // whatever the system locale.
                    TIM = float.Parse(cmd[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "PROPERTIES":
                    PRO = cmd[1];
                    break;
                case "EFFECTS":
                    EFF = cmd[1];
                    break;
                case "TRANSFORMS":
                    // After the name, fields are key/value pairs:
                    // "TRANSFORMS,angle,45,offset_y,0.5" sets the angle to 45 and offset_y to 0.5.
                    // Unknown keys are skipped.
                    for (int j = 1; j < cmd.Length; j+=2) {
                        if (cmd[j] == "angle") {
                            tool_anim_angle = float.Parse(cmd[j+1], System.Globalization.CultureInfo.InvariantCulture);
                        } else if (cmd[j] == "offset_x") {
                            tool_anim_offset_x = float.Parse(cmd[j+1], System.Globalization.CultureInfo.InvariantCulture);
                        } else if (cmd[j] == "offset_y") {
                            tool_anim_offset_y = float.Parse(cmd[j+1], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        // Offset and angle are written on every call, so an item without TRANSFORMS resets the
        // sprite to zero offset and angle.
        item_sprite.transform.localPosition = new Vector3(tool_anim_offset_x, tool_anim_offset_y, 0f);
        item_sprite.transform.localEulerAngles = new Vector3(0f, 0f, tool_anim_angle);

        // Hard-code in animation overrides for "eat" and "drink" sub-commands
        if (ACT == "EAT") {
            // EAT and DRINK get fixed sorting orders of 51 and 49; other actions leave the order
            // as it was.
            item_sprite.sortingOrder = 51;
        }
        if (ACT == "DRINK") {
            item_sprite.sortingOrder = 49;
        }

        PT2.gale_script.TIDAL_PerformAction(PT2.save_file.tool_hud_ID, PT2.save_file.tool_hud_DI, ACT, RES, def.graphic_id, TIM, PRO, EFF);
    }

    public void UpdateWheelGraphics() {
		
        // Refreshes badges for all eight slots, but sets the sprite only for empty slots; filled
        // slots keep their current sprite.
        int[] counts = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true);
        int[] wheel = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS, true);
        int[] wheel_i = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS, true);

        for (int i = 0; i < 8; i++) {
            if (wheel[i] == 0) {
                _wheel_sprites[i].sprite = PT2.sprite_lib.all_item_sprites[0];
                _num_sprites[i].enabled = false;
            } else {
                ItemGridLogic.ItemOrToolDef def = DB.ITEM_DEFS[wheel[i]];
                if (def.classification != ItemGridLogic.ITEM_CLASS.ITEM) {
                    _num_sprites[i].enabled = false;
                } else {
                    // The count is read at the slot's data index, not at the slot number.
                    int count = counts[wheel_i[i]];
                    if (count > 1) {
                        if (count > 9) {
                            count = 9;
                        }
                        _num_sprites[i].enabled = true;
                        _num_sprites[i].sprite = PT2.sprite_lib.hud_sprites[5 + count];
                    } else {
                        _num_sprites[i].enabled = false;
                    }
                }
            }
        }
    }

    public void HighlightWheelSprite(int index, float alpha) {
        // Sets the alpha at once with no easing; the next _Animate_Sprites call eases on from this
        // value.
        _wheel_sprites[index].color = new Color(1f, 1f, 1f, alpha);
    }
}
