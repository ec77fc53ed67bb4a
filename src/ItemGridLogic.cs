/*
 * Drives an in-menu grid of item, tool, status, badge or shop icons laid out in a left pane and,
 * for some menu types, a right pane. SetAttributes sets the layout for a menu type and then calls
 * _RetrieveDataAndLoadGraphics. That method hands out the fixed pool of sprite renderers built in
 * Awake between the panes and gives each cell its graphic from save-file ids and DB definitions.
 * The input methods change _cursor_index and _cursor_in_left_pane. _SetCursorPosition turns those
 * into a cursor position, a pane scroll target and the description text. Every frame while the
 * menu is active, Update runs the optional StateFn, pulses highlights and eases the shadow cursor
 * and panes toward their targets. Summon and Dismiss tween the grid, the text and the capacity
 * text on and off screen.
 */
using UnityEngine;
using TMPro;

public class ItemGridLogic : MonoBehaviour
{
    #region ALL THIS DAMN DATA!
    /// <summary>
    /// Size of the sprite pool shared by both panes; _RetrieveDataAndLoadGraphics throws unless the
    /// left and right pane maximums for the current menu type add up to exactly this value.
    /// </summary>
    private const int MAX_ITEM_SPRITES = 96;
    /// <summary>
    /// Number of stack-count sprites built in Awake; it is also the right pane maximum in the
    /// tools/items menus, so 64 left plus 32 right fills the 96-sprite pool.
    /// </summary>
    private const int MAX_NUMBER_SPRITES = 32;
    /// <summary>
    /// Operations for _SpecialCursorMovement, used only while the cursor crosses between panes; the
    /// vertical ones never wrap, unlike MoveCursor.
    /// </summary>
    private enum CURSOR_MOVE_OP
    {
        MOVE_TO_LT_MOST_OF_PANE,
        MOVE_TO_RT_MOST_OF_PANE,
        MOVE_UP_WITHOUT_WRAP,
        MOVE_DOWN_WITHOUT_WRAP,
        OUT_OF_BOUNDS_CHECK,
    }
    public enum ITEM_CLASS
    {
        ITEM,
        TOOL,
        STATUS,
    }
    /// <summary>
    /// An item or tool entry in DB.ITEM_DEFS; commands is a semicolon-separated list that
    /// Get_EFFECTs, _ConstructItemEffectsDesc and the discard path (which looks for "FREE") read.
    /// </summary>
    public struct ItemOrToolDef
    {
        public int graphic_id;
        public string item_name, desc;
        public ITEM_CLASS classification;
        public string commands;
        /// <summary>
        /// Compared with the clamped stack count in _Grid_TurnOnNumbers to turn the number green,
        /// and printed as the item limit line in the effects text.
        /// </summary>
        public int hold_limit;
        /// <summary>
        /// Splits commands on ';' and returns the first piece that contains "EFFECT" anywhere, with
        /// its first seven characters cut off, so "EFFECT hp,5;TIME 3" gives "hp,5"; it returns
        /// null when no piece matches.
        /// </summary>
        public string Get_EFFECTs()
        {
            string[] comm_pieces = commands.Split(';');
            for (int n = 0; n < comm_pieces.Length; n++)
            {
                if (comm_pieces[n].IndexOf("EFFECT") != -1)
                {
                    return comm_pieces[n].Substring(7); // i.e. remove the "EFFECT" substring
                }
            }
            return null;
        }
        /// <summary>
        /// A default-constructed entry has a null name, so it prints "EMPTY ENTRY" and does not
        /// build the longer line.
        /// </summary>
        public string GetPrettyPrint()
        {
            if (item_name == null) { return "EMPTY ENTRY"; }
            return "GRAPHIC: " + graphic_id + " / NAME: " + item_name + " / DESC: " + desc;
        }
    }
    /// <summary>
    /// A badge entry in DB.BADGE_DEFS; QL_condition goes to save_file.QL_EvaluateExpression, both
    /// when the player confirms on the badge and during the background sweep in _STATE_BadgeCheck.
    /// </summary>
    public struct BadgeDef
    {
        public int graphic_id;
        public string badge_name;
        public string desc;
        public string commands;
        public string QL_condition;
        public string GetPrettyPrint()
        {
            if (badge_name == null) { return "EMPTY ENTRY"; }
            return "GRAPHIC: " + graphic_id + " / NAME: " + badge_name + " / DESC: " + desc;
        }
    }
    public struct DataLogDef
    {
        public int data_log_id;
        public string short_desc, long_desc;
        public string picture_to_load;
    }
    /// <summary>
    /// A shop entry: item_id points into DB.ITEM_DEFS for the graphic and name, and vendor_desc
    /// becomes the description text in the shop menu.
    /// </summary>
    public struct ShopItemDef
    {
        public int item_id;
        public string vendor_desc;
        public string costs;
    }
    #endregion
    #region ...
    /// <summary>
    /// The menu type whose layout is currently loaded; SetAttributes skips all work when asked for
    /// this same type, and Dismiss resets it to NONE so the next SetAttributes always rebuilds.
    /// </summary>
    public MenuLogic.MENU_TYPE current_menu_type;
    /// <summary>
    /// Per-frame hook called by Update while the menu is active; SetAttributes points it at
    /// _STATE_BadgeCheck for the badge menus and sets it to null for the others.
    /// </summary>
    private System.Action StateFn;
    private TextMeshPro _text;
    private TextMeshPro _capacity_text;
    /// <summary>
    /// The real cursor jumps straight to the selected sprite. The shadow cursor, whose renderer is
    /// _cursor_sprite, closes half the remaining gap to it each frame in Update.
    /// </summary>
    private Transform _transform, _real_cursor_transform, _shadow_cursor_transform;
    private SpriteRenderer _cursor_sprite;
    private Transform _left_pane, _right_pane;
    /// <summary>
    /// Anchors are the resting local positions set per menu type; the ideal positions are scroll
    /// targets that _SetCursorPosition moves and that Update eases the panes toward.
    /// </summary>
    private Vector3 _left_pane_anchor, _right_pane_anchor;
    private Vector3 _ideal_left_pane_pos, _ideal_right_pane_pos;
    /// <summary>
    /// _item_sprites owns the pool; the pane arrays hold references into it, with left cell n being
    /// pool entry n and right cell n being pool entry _L_PANE_MAX_ITEMS + n.
    /// </summary>
    private SpriteRenderer[] _item_sprites, _left_pane_sprites, _right_pane_sprites, _number_sprites;
    private bool _cursor_in_left_pane = true;
    /// <summary>
    /// When true, moving the cursor past a pane's side edge calls _SwitchToOtherPane instead of
    /// wrapping within the same pane.
    /// </summary>
    private bool _both_panes_in_action;
    /// <summary>
    /// Cursor index of the pane not in use; _SwitchToOtherPane exchanges it with _cursor_index, so
    /// each pane remembers its own position.
    /// </summary>
    private int _other_pane_saved_position;
    private int _cursor_index;
    /// <summary>
    /// Allowed band for the real cursor's local y; when the cursor falls outside it,
    /// _SetCursorPosition shifts the active pane's scroll target until the cursor would sit on the
    /// limit.
    /// </summary>
    private float _cursor_low_limit_y, _cursor_high_limit_y;
    private float _dx_between_items, _dy_between_items;
    /// <summary>
    /// MAX_ITEMS is how many sprites are laid out, ROW_WIDTH is the column count, and the EFFECTIVE
    /// limits bound which cells and rows the cursor may reach.
    /// </summary>
    private int _L_PANE_MAX_ITEMS, _L_PANE_ROW_WIDTH, _L_EFFECTIVE_ITEM_LIMIT, _L_EFFECTIVE_ROW_LIMIT;
    /// <summary>
    /// Added to right-pane cell indices when reading data, so right cell n shows entry n + offset
    /// (48 in the P2 badge menu).
    /// </summary>
    private int _right_pane_data_offset;
    private int _R_PANE_MAX_ITEMS, _R_PANE_ROW_WIDTH, _R_EFFECTIVE_ITEM_LIMIT, _R_EFFECTIVE_ROW_LIMIT;
    /// <summary>
    /// Set while the swap tween runs, so Update stops snapping the real cursor onto a sprite that
    /// is moving.
    /// </summary>
    private bool _swap_anim_in_progress;
    private bool _in_swap_mode;
    /// <summary>
    /// Pane index picked on the first swap press; Update tilts that sprite back and forth until the
    /// swap ends.
    /// </summary>
    private int _swap_index;
    /// <summary>
    /// Positions saved when a swap starts, so _SwapTweenComplete can put both transforms back into
    /// their grid cells.
    /// </summary>
    private Vector3 _first_item_start_pos, _second_item_start_pos;
    private Transform _swap_first_item, _swap_second_item;
    /// <summary>
    /// Result of SwapItemOrTools; when false, only the first item slides during the swap tween.
    /// </summary>
    private bool _swap_num_slots_unchanged;
    /// <summary>
    /// Triangle wave between 0 and 1, moved at 4 units per second in Update, so each half cycle
    /// takes about 0.25 s; it drives the swap tilt, the wheel pulse and the alpha of highlighted
    /// items.
    /// </summary>
    private bool _anim_timer_climbing;
    private float _anim_timer;
    /// <summary>
    /// Pane indices whose alpha pulses in Update; _HighlightItemGridIndex fills the list and
    /// _highlighted_items_counter holds its length.
    /// </summary>
    private int[] _highlighted_items;
    private int _highlighted_items_counter;
    /// <summary>
    /// Wheel slot currently pulsing, or -1 for none; _FindWheelIndexToHighlight restores the old
    /// slot to full alpha before picking a new one.
    /// </summary>
    private int _wheel_highlight_index = 1;
    /// <summary>
    /// Timer and counter for _STATE_BadgeCheck; SetAttributes sets the counter to -1, so the first
    /// tick checks badge 0.
    /// </summary>
    private float _misc_timer;
    private int _misc_counter;
    /// <summary>
    /// Set while the stick is held outside the dead zone; CheckForEquipRequest equips the item once
    /// the stick returns inside while this is still set.
    /// </summary>
    private bool _intent_to_wheel_equip;
    /// <summary>
    /// Local offset of each count sprite inside its item sprite, placing it toward the lower right.
    /// </summary>
    private Vector3 _num_sprite_offset;
    /// <summary>
    /// The out and in local positions that Summon and Dismiss tween between; the out positions sit
    /// off screen above or below.
    /// </summary>
    private static Vector3 _GRID_TRANS_OUT_POS = new Vector3(0f, 35f, 10f);
    private static Vector3 _GRID_TRANS_IN_POS = new Vector3(0f, 0f, 10f);
    private static Vector3 _TEXT_TRANS_OUT_POS = new Vector3(0f, -20f, 10f);
    private static Vector3 _TEXT_TRANS_IN_POS = new Vector3(0f, -7f, 10f);
    private static Vector3 _SLOTS_IN_POS = new Vector3(3f, 5.5f, 10f);
    private static Vector3 _SLOTS_OUT_POS = new Vector3(3f, 10.5f, 10f);
    #endregion
    #region STARTUP
    /// <summary>
    /// Finds the cursor and pane children by exact name, finds the two text siblings, and builds
    /// both sprite pools. A child with a different name leaves its field null, and later calls will
    /// throw.
    /// </summary>
    private void Awake()
    {
        _transform = transform;
        foreach(Transform child in _transform)
        {
            if(child.name == "RealCursor") { _real_cursor_transform = child; }
            else if(child.name == "ShadowCursor")
            {
                _shadow_cursor_transform = child;
                _cursor_sprite = child.GetComponent<SpriteRenderer>();
            }
            else if(child.name == "LeftPane") { _left_pane = child; }
            else if(child.name == "RightPane") { _right_pane = child; }
        }
        // Text and CapacityText are looked up among the parent's children, not this object's.
        foreach(Transform p_child in _transform.parent)
        {
            if(p_child.name == "Text") { _text = p_child.GetComponent<TextMeshPro>(); }
            else if(p_child.name == "CapacityText") { _capacity_text = p_child.GetComponent<TextMeshPro>(); }
        }
        _text.text = string.Empty;

        _item_sprites = new SpriteRenderer[MAX_ITEM_SPRITES];
        _left_pane_sprites = new SpriteRenderer[MAX_ITEM_SPRITES];
        _right_pane_sprites = new SpriteRenderer[MAX_ITEM_SPRITES];
        _highlighted_items = new int[MAX_ITEM_SPRITES];
        _number_sprites = new SpriteRenderer[MAX_NUMBER_SPRITES];
        _highlighted_items_counter = 0;
        // Every pool sprite starts parented to the grid; _RetrieveDataAndLoadGraphics reparents it
        // to a pane later. Sorting order 100 keeps the pool sprites under the count sprites at
        // 101.
        for (int n=0; n<MAX_ITEM_SPRITES; n++)
        {
            GameObject new_go = new GameObject("item_sprite");
            new_go.transform.parent = _transform;
            new_go.transform.localScale = Vector3.one;
            new_go.layer = GL.num_layer_SEPARATE_GUI;
            _item_sprites[n] = new_go.AddComponent<SpriteRenderer>();
            _item_sprites[n].sortingLayerID = GL.sort_layer_ui_elements;
            _item_sprites[n].sortingOrder = 100;
        }
        Vector3 half_scale = 0.75f * Vector3.one;
        // Count sprites are scaled to 0.75 and drawn one order above the items so the digits show
        // on top.
        for (int n = 0; n < MAX_NUMBER_SPRITES; n++)
        {
            GameObject new_go = new GameObject("num_sprite");
            new_go.transform.parent = _transform;
            new_go.transform.localScale = half_scale;
            new_go.layer = GL.num_layer_SEPARATE_GUI;
            _number_sprites[n] = new_go.AddComponent<SpriteRenderer>();
            _number_sprites[n].sortingLayerID = GL.sort_layer_ui_elements;
            _number_sprites[n].sortingOrder = 101;
        }
        _num_sprite_offset = new Vector3(0.4f, -0.4f, 0f);

        // The capacity text starts off screen and only slides in when a tools/items menu is
        // summoned.
        _capacity_text.transform.localPosition = _SLOTS_OUT_POS;
    }
    /// <summary>
    /// Resets the cursor to the first left cell and animates the grid and text in. FROM_NOTHING
    /// starts from the out position and slides in after one ANIM_STANDARD_TIME delay. Any other
    /// style slides out first and then back in, taking two standard times in total.
    /// setUseEstimatedTime makes the tweens run on real time, not scaled game time.
    /// </summary>
    public void Summon(MenuLogic.MENU_TYPE menu_type, MenuLogic.SUMMON_STYLE summon_style)
    {
        // A pending swap is cancelled first so its tilted sprite is reset while
        // _cursor_in_left_pane still names the pane it belongs to.
        if(_in_swap_mode) { _CancelSwap(); }
        _cursor_in_left_pane = true;
        _cursor_index = 0;
        // Grid Transitions
        if (summon_style == MenuLogic.SUMMON_STYLE.FROM_NOTHING)
        {
            _transform.localPosition = _GRID_TRANS_OUT_POS;
            // _SummonComplete is attached only to the grid tween, so the cursor is placed after
            // the grid reaches its final position.
            LeanTween.moveLocal(_transform.gameObject, _GRID_TRANS_IN_POS, MenuLogic.ANIM_STANDARD_TIME).setDelay(MenuLogic.ANIM_STANDARD_TIME).
                setUseEstimatedTime(true).setOnComplete(_SummonComplete).setEase(LeanTweenType.easeOutQuad);
            _text.transform.localPosition = _TEXT_TRANS_OUT_POS;
            LeanTween.moveLocal(_text.gameObject, _TEXT_TRANS_IN_POS, MenuLogic.ANIM_STANDARD_TIME).setDelay(MenuLogic.ANIM_STANDARD_TIME).
                setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad);
        }
        else
        {
            LeanTween.moveLocal(_transform.gameObject, _GRID_TRANS_OUT_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);
            LeanTween.moveLocal(_transform.gameObject, _GRID_TRANS_IN_POS, MenuLogic.ANIM_STANDARD_TIME).setDelay(MenuLogic.ANIM_STANDARD_TIME).
                setUseEstimatedTime(true).setOnComplete(_SummonComplete).setEase(LeanTweenType.easeOutQuad);
            LeanTween.moveLocal(_text.gameObject, _TEXT_TRANS_OUT_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);
            LeanTween.moveLocal(_text.gameObject, _TEXT_TRANS_IN_POS, MenuLogic.ANIM_STANDARD_TIME).setDelay(MenuLogic.ANIM_STANDARD_TIME).
                setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad);
        }
        // Tools/Items versus everything else
        if (menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS || menu_type == MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS)
        {
            // Count sprites are hidden for the transition and rebuilt after one standard time,
            // which matches the start of the slide-in.
            _Grid_TurnOffNumbers();
            LeanTween.delayedCall(MenuLogic.ANIM_STANDARD_TIME, _Grid_TurnOnNumbers).setUseEstimatedTime(true);
            PT2.thing_wheel.MenuTransitionIn(MenuLogic.ANIM_STANDARD_TIME);
            // The capacity text is refreshed before it slides in from _SLOTS_OUT_POS.
            UpdateSlotsText();
            _capacity_text.transform.localPosition = _SLOTS_OUT_POS;
            LeanTween.moveLocal(_capacity_text.gameObject, _SLOTS_IN_POS, MenuLogic.ANIM_STANDARD_TIME).setDelay(MenuLogic.ANIM_STANDARD_TIME).
                setUseEstimatedTime(true).setEase(LeanTweenType.easeOutQuad);
        }
        else
        {
            _Grid_TurnOffNumbers();
            PT2.thing_wheel.MenuTransitionOut(MenuLogic.ANIM_STANDARD_TIME);
            LeanTween.moveLocal(_capacity_text.gameObject, _SLOTS_OUT_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true).setEase(LeanTweenType.easeInQuad);
        }
    }
    /// <summary>
    /// Places the cursor again once the grid has stopped moving, because _SetCursorPosition copies
    /// a world position and compares local heights.
    /// </summary>
    private void _SummonComplete()
    {
        _cursor_index = 0;
        _cursor_in_left_pane = true;
        _SetCursorPosition();
    }
    /// <summary>
    /// Slides everything out without resetting the cursor. The wheel transition plays only when the
    /// menu being left is a tools/items menu, and an open sub-command list is dismissed too.
    /// </summary>
    public void Dismiss()
    {
        LeanTween.moveLocal(_transform.gameObject, _GRID_TRANS_OUT_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true);
        LeanTween.moveLocal(_text.gameObject, _TEXT_TRANS_OUT_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true);
        LeanTween.moveLocal(_capacity_text.gameObject, _SLOTS_OUT_POS, MenuLogic.ANIM_STANDARD_TIME).setUseEstimatedTime(true);
        if (this.current_menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS || this.current_menu_type == MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS)
        { PT2.thing_wheel.MenuTransitionOut(MenuLogic.ANIM_STANDARD_TIME); }
        this.current_menu_type = MenuLogic.MENU_TYPE.NONE;
        if(PT2.sub_commands.IsActive()) { PT2.sub_commands.Dismiss(); }
    }
    /// <summary>
    /// Sets layout, limits, spacing and StateFn for the menu type, then reloads every graphic. A
    /// repeat call with the same type does nothing unless force_work is true, which callers can use
    /// after data changes.
    /// </summary>
    public void SetAttributes(MenuLogic.MENU_TYPE menu_type, string extra_data = null, bool force_work = false)
    {
        if (!force_work && menu_type == this.current_menu_type) { return; }
        this.current_menu_type = menu_type;
        // In single-pane menus the right pane is parked at x = 12.
        Vector3 default_pane_pos = new Vector3(12f, 0f, 0f);
        switch (this.current_menu_type)
        {
            case MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS:
                {
                    _both_panes_in_action = true;
                    _other_pane_saved_position = 0;
                    _ideal_left_pane_pos = _left_pane_anchor = new Vector3(-7.5f, 2.95f, 0f);
                    _ideal_right_pane_pos = _right_pane_anchor = new Vector3(-0.60f, 2.95f, 0f);
                    _cursor_low_limit_y = 0f;
                    _cursor_high_limit_y = 3f;
                    _L_PANE_MAX_ITEMS = 64; _R_PANE_MAX_ITEMS = MAX_NUMBER_SPRITES;
                    _L_PANE_ROW_WIDTH = 4; _R_PANE_ROW_WIDTH = 3;
                    // The reachable cells come from the last non-empty save slot and are then
                    // raised to at least two rows. For example, a left array whose last nonzero id
                    // is at index 9 gives 10, which is above the minimum 8 and becomes ceil(10 /
                    // 4) = 3 rows.
                    _L_EFFECTIVE_ITEM_LIMIT = _DetectEffectiveItemLimit(PT2.save_file.FetchData(this.current_menu_type));
                    _R_EFFECTIVE_ITEM_LIMIT = _DetectEffectiveItemLimit(PT2.save_file.FetchData(this.current_menu_type, left_pane: false));
                    _right_pane_data_offset = 0;
                    // The minimums are two full rows: 8 cells for the 4-wide left pane and 6 for
                    // the 3-wide right pane.
                    int min_L = 2 * _L_PANE_ROW_WIDTH, min_R = 2 * _R_PANE_ROW_WIDTH;
                    if (_L_EFFECTIVE_ITEM_LIMIT < min_L) { _L_EFFECTIVE_ITEM_LIMIT = min_L; }
                    if (_R_EFFECTIVE_ITEM_LIMIT < min_R) { _R_EFFECTIVE_ITEM_LIMIT = min_R; }
                    _L_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_L_EFFECTIVE_ITEM_LIMIT / (float)_L_PANE_ROW_WIDTH);
                    _R_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_R_EFFECTIVE_ITEM_LIMIT / (float)_R_PANE_ROW_WIDTH);
                    _dx_between_items = 1.5f;
                    _dy_between_items = 1.5f;
                    StateFn = null;
                }
                break;
            case MenuLogic.MENU_TYPE.P1_STATUS:
                {
                    _both_panes_in_action = false;
                    _other_pane_saved_position = 0;
                    // Status menus use a single pane with a fixed 16 cells, which is 4 rows of 4.
                    _ideal_left_pane_pos = _left_pane_anchor = new Vector3(4.71f, 2.23f, 0f);
                    _ideal_right_pane_pos = _right_pane_anchor = default_pane_pos;
                    _cursor_low_limit_y = 0f;
                    _cursor_high_limit_y = 3f;
                    _L_PANE_MAX_ITEMS = 48; _R_PANE_MAX_ITEMS = 48;
                    _L_PANE_ROW_WIDTH = 4;
                    _L_EFFECTIVE_ITEM_LIMIT = 16;
                    _L_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_L_EFFECTIVE_ITEM_LIMIT / (float)_L_PANE_ROW_WIDTH);
                    _right_pane_data_offset = 0;
                    _dx_between_items = 1.1f;
                    _dy_between_items = 1.1f;
                    StateFn = null;
                }
                break;
            case MenuLogic.MENU_TYPE.P1_BADGES:
                {
                    _both_panes_in_action = false;
                    _other_pane_saved_position = 0;
                    // The P1 badge grid is 12 wide with 4 rows of 48 badges and a taller cursor
                    // band, from -1 to 5.
                    _ideal_left_pane_pos = _left_pane_anchor = new Vector3(-7.79f, 3.32f, 0f);
                    _ideal_right_pane_pos = _right_pane_anchor = default_pane_pos;
                    _cursor_low_limit_y = -1f;
                    _cursor_high_limit_y = +5f;
                    _L_PANE_MAX_ITEMS = 48; _R_PANE_MAX_ITEMS = 48;
                    _L_PANE_ROW_WIDTH = 12;
                    _L_EFFECTIVE_ITEM_LIMIT = 48;
                    _L_EFFECTIVE_ROW_LIMIT = 4;
                    _right_pane_data_offset = 0;
                    _dx_between_items = 1.3f;
                    _dy_between_items = 1.3f;
                    // Turns on the background badge sweep; _misc_counter = -1 restarts it at the
                    // first badge.
                    StateFn = _STATE_BadgeCheck;
                    _misc_counter = -1;
                }
                break;
            case MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS:
                {
                    _both_panes_in_action = true;
                    _other_pane_saved_position = 0;
                    _ideal_left_pane_pos = _left_pane_anchor = new Vector3(-7.5f, 2.95f, 0f);
                    _ideal_right_pane_pos = _right_pane_anchor = new Vector3(-0.60f, 2.95f, 0f);
                    _cursor_low_limit_y = 0f;
                    _cursor_high_limit_y = 3f;
                    _L_PANE_MAX_ITEMS = 64; _R_PANE_MAX_ITEMS = MAX_NUMBER_SPRITES;
                    _L_PANE_ROW_WIDTH = 4; _R_PANE_ROW_WIDTH = 3;
                    _L_EFFECTIVE_ITEM_LIMIT = _DetectEffectiveItemLimit(PT2.save_file.FetchData(this.current_menu_type));
                    _R_EFFECTIVE_ITEM_LIMIT = _DetectEffectiveItemLimit(PT2.save_file.FetchData(this.current_menu_type, left_pane: false));
                    _right_pane_data_offset = 0;
                    int min_L = 2 * _L_PANE_ROW_WIDTH, min_R = 2 * _R_PANE_ROW_WIDTH;
                    if (_L_EFFECTIVE_ITEM_LIMIT < min_L) { _L_EFFECTIVE_ITEM_LIMIT = min_L; }
                    if (_R_EFFECTIVE_ITEM_LIMIT < min_R) { _R_EFFECTIVE_ITEM_LIMIT = min_R; }
                    _L_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_L_EFFECTIVE_ITEM_LIMIT / (float)_L_PANE_ROW_WIDTH);
                    _R_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_R_EFFECTIVE_ITEM_LIMIT / (float)_R_PANE_ROW_WIDTH);
                    _dx_between_items = 1.5f;
                    _dy_between_items = 1.5f;
                    StateFn = null;
                }
                break;
            case MenuLogic.MENU_TYPE.P2_STATUS:
                {
                    _both_panes_in_action = false;
                    _other_pane_saved_position = 0;
                    _ideal_left_pane_pos = _left_pane_anchor = new Vector3(4.71f, 2.23f, 0f);
                    _ideal_right_pane_pos = _right_pane_anchor = default_pane_pos;
                    _cursor_low_limit_y = 0f;
                    _cursor_high_limit_y = 3f;
                    _L_PANE_MAX_ITEMS = 48; _R_PANE_MAX_ITEMS = 48;
                    _L_PANE_ROW_WIDTH = 4;
                    _L_EFFECTIVE_ITEM_LIMIT = 16;
                    _L_EFFECTIVE_ROW_LIMIT = Mathf.CeilToInt((float)_L_EFFECTIVE_ITEM_LIMIT / (float)_L_PANE_ROW_WIDTH);
                    _right_pane_data_offset = 0;
                    _dx_between_items = 1.1f;
                    _dy_between_items = 1.1f;
                    StateFn = null;
                }
                break;
            case MenuLogic.MENU_TYPE.P2_BADGES:
                {
                    _both_panes_in_action = true;
                    _other_pane_saved_position = 0;
                    // The P2 badge menu uses two 4-wide panes of 12 rows each; the right pane
                    // shows badges 48 to 95 through the data offset of 48.
                    _ideal_left_pane_pos = _left_pane_anchor = new Vector3(-7.79f, 2.95f, 0f);
                    _ideal_right_pane_pos = _right_pane_anchor = new Vector3(-0.60f, 2.95f, 0f);
                    _cursor_low_limit_y = 0f;
                    _cursor_high_limit_y = 3f;
                    _L_PANE_MAX_ITEMS = 48; _R_PANE_MAX_ITEMS = 48;
                    _L_PANE_ROW_WIDTH = 4; _R_PANE_ROW_WIDTH = 4;
                    _L_EFFECTIVE_ITEM_LIMIT = 48; _R_EFFECTIVE_ITEM_LIMIT = 48;
                    _L_EFFECTIVE_ROW_LIMIT = 12; _R_EFFECTIVE_ROW_LIMIT = 12;
                    _right_pane_data_offset = 48;
                    _dx_between_items = 1.3f;
                    _dy_between_items = 1.3f;
                    StateFn = _STATE_BadgeCheck;
                    _misc_counter = -1;
                }
                break;
            case MenuLogic.MENU_TYPE.P2_SHOP:
                break;
        }
        // Panes are placed at their anchors at once, not eased, and their ideal positions were set
        // equal above, so Update has nothing to move until the cursor scrolls.
        _left_pane.localPosition = _left_pane_anchor;
        _right_pane.localPosition = _right_pane_anchor;
        _RetrieveDataAndLoadGraphics(extra_data);
    }
    /// <summary>
    /// Hands each pool sprite to a pane, places it in the grid and assigns its graphic. Cell n sits
    /// at column n % width and row n / width, so with width 4 and spacing 1.5 cell 6 lands at (3,
    /// -1.5). When FetchData returns null, the cell index itself is used as the definition id.
    /// </summary>
    private void _RetrieveDataAndLoadGraphics(string extra_data)
    {
        DebugTexter.Inform("RetrieveDataAndLoadGraphics()");
        // Keeps every pool sprite assigned to exactly one pane: 64 + 32 for tools/items and 48 +
        // 48 for the other menus.
        if (_L_PANE_MAX_ITEMS + _R_PANE_MAX_ITEMS != MAX_ITEM_SPRITES) { throw new System.Exception("All Item Sprite indices must be used up!"); }
        int[] array_L = PT2.save_file.FetchData(this.current_menu_type, extra_data: extra_data);
        for (int n = 0; n < _L_PANE_MAX_ITEMS; n++)
        {
            _left_pane_sprites[n] = _item_sprites[n];
            _left_pane_sprites[n].transform.parent = _left_pane;
            int row = n / _L_PANE_ROW_WIDTH;
            int col = n % _L_PANE_ROW_WIDTH;
            _left_pane_sprites[n].transform.localPosition = new Vector3(col * _dx_between_items, -row * _dy_between_items, 0f);
            int data_ID = array_L == null ? n : array_L[n];
            _AssignGraphicFromDef(_left_pane_sprites[n], this.current_menu_type, data_ID);
        }
        // In single-pane menus this block is skipped, and pool entries from _L_PANE_MAX_ITEMS
        // upward keep their previous parent and graphic.
        if (_both_panes_in_action)
        {
            int[] array_R = PT2.save_file.FetchData(this.current_menu_type, left_pane: false, extra_data);
            for (int n = 0; n < _R_PANE_MAX_ITEMS; n++)
            {
                _right_pane_sprites[n] = _item_sprites[_L_PANE_MAX_ITEMS + n];
                _right_pane_sprites[n].transform.parent = _right_pane;
                int row = n / _R_PANE_ROW_WIDTH;
                int col = n % _R_PANE_ROW_WIDTH;
                _right_pane_sprites[n].transform.localPosition = new Vector3(col * _dx_between_items, -row * _dy_between_items, 0f);
                // The offset shifts both the identity id and the index into the save array, so in
                // P2 badges right cell 0 reads entry 48.
                int data_ID = array_R == null ? n + _right_pane_data_offset : array_R[n + _right_pane_data_offset];
                _AssignGraphicFromDef(_right_pane_sprites[n], this.current_menu_type, data_ID);
            }
        }
        // Puts the cursor back on the current index and refreshes the text for the newly loaded
        // data.
        _SetCursorPosition();
    }
    #endregion
    #region PRIMARY COMMANDS
    /// <summary>
    /// Works in two presses. The first marks the cursor cell, and a second press on the same cell
    /// cancels. A second press on another cell animates the exchange and, in tools/items menus,
    /// swaps the entries in the save file. Both indices refer to the current pane, so items are
    /// only ever exchanged within one pane.
    /// </summary>
    public void HandleSwap()
    {
        if(_in_swap_mode==false)
        {
            _in_swap_mode = true;
            _swap_index = _cursor_index; // <- Start the "rearranging"
            PT2.sound_g.PlayGlobalCommonSfx(122);
        }
        else 
        {
            _in_swap_mode = false;
            if(_swap_index==_cursor_index) { _CancelSwap(); } // <- Allow the player to undo the "rearranging" (i.e. the Cancel Button should work too)
            else // <- Seal the deal
            {
                SpriteRenderer[] pane_to_use = _cursor_in_left_pane ? _left_pane_sprites : _right_pane_sprites;
                _swap_first_item = pane_to_use[_swap_index].transform;
                _swap_second_item = pane_to_use[_cursor_index].transform;
                _first_item_start_pos = _swap_first_item.localPosition;
                _second_item_start_pos = _swap_second_item.localPosition;
                // Update has been tilting the marked sprite, so it is made upright before it
                // slides.
                _swap_first_item.localEulerAngles = Vector3.zero;
                // Tweens a value from 0 to 1 over 0.125 s into _SwapTween; the menu freezes for
                // 0.15 s, a little longer than the tween, so input waits for it to finish.
                LeanTween.value(this.gameObject, _SwapTween, 0f, 1f, 0.125f).setUseEstimatedTime(true).setOnComplete(_SwapTweenComplete).setEase(LeanTweenType.easeOutQuad);
                _swap_anim_in_progress = true; 
                PT2.sound_g.PlayGlobalCommonSfx(125);
                PT2.menu.FreezeForAnimations(0.15f);
                switch (this.current_menu_type)
                {
                    case MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS:
                    case MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS:
                        SaveFile.SAVE_DATA_TYPE used_set = _cursor_in_left_pane ? SaveFile.SAVE_DATA_TYPE.ITEMS : SaveFile.SAVE_DATA_TYPE.TOOLS;
                        // The left pane is the ITEMS set and the right pane the TOOLS set; the
                        // returned flag decides whether the second item also slides in _SwapTween.
                        _swap_num_slots_unchanged = PT2.save_file.SwapItemOrTools(used_set, _cursor_index, _swap_index);
                        break;
                }
            }
        }
    }
    /// <summary>
    /// The first item always slides to the second's cell; the second slides the other way only when
    /// the swap left the slot count unchanged.
    /// </summary>
    private void _SwapTween(float time_in_tween)
    {
        _swap_first_item.localPosition = Vector3.Lerp(_first_item_start_pos, _second_item_start_pos, time_in_tween);
        if(_swap_num_slots_unchanged) { _swap_second_item.localPosition = Vector3.Lerp(_second_item_start_pos, _first_item_start_pos, time_in_tween); }
    }
    private void _SwapTweenComplete()
    {
        _swap_anim_in_progress = false;
        // Transforms go back to their own cells and the sprites are exchanged instead, so each
        // pane index still matches the same transform and grid position.
        _swap_first_item.localPosition = _first_item_start_pos;
        _swap_second_item.localPosition = _second_item_start_pos;
        PT2.juicer.J_TimeFree_ScaleSineWobble(_swap_first_item.transform, Vector3.one, 0.25f, 0.15f, 2, 0, true);
        PT2.juicer.J_TimeFree_ScaleSineWobble(_swap_second_item.transform, Vector3.one, 0.25f, 0.15f, 2, 0, true);
        SpriteRenderer first_item_sr = _swap_first_item.GetComponent<SpriteRenderer>();
        SpriteRenderer second_item_sr = _swap_second_item.GetComponent<SpriteRenderer>();
        Sprite save = first_item_sr.sprite;
        first_item_sr.sprite = second_item_sr.sprite;
        second_item_sr.sprite = save;
        // For the left pane the counts and graphics are then rebuilt from save data, so what is
        // shown follows the stored order after the sprite exchange.
        if (_cursor_in_left_pane)
        {
            _Grid_TurnOffNumbers();
            _Grid_TurnOnNumbers();
            _RetrieveDataAndLoadGraphics(extra_data: null);
        }
    }
    /// <summary>
    /// Plays the cancel sound, clears swap mode and resets the tilt on the marked sprite with a
    /// short wobble; save data is never touched here.
    /// </summary>
    private void _CancelSwap()
    {
        PT2.sound_g.PlayGlobalCommonSfx(123);
        _in_swap_mode = false;
        SpriteRenderer[] pane_to_use = _cursor_in_left_pane ? _left_pane_sprites : _right_pane_sprites;
        pane_to_use[_swap_index].transform.localEulerAngles = Vector3.zero;
        PT2.juicer.J_TimeFree_ScaleSineWobble(pane_to_use[_swap_index].transform, Vector3.one, 0.125f, 0.15f, 1, 0, true);
    }
    /// <summary>
    /// In item, tool and status menus, reads the definition id at the cursor index and opens
    /// sub-commands at the real cursor's world position. Badge menus try to earn the badge. Any
    /// other type only finishes a pending swap.
    /// </summary>
    public void HandleConfirm()
    {
        switch (current_menu_type)
        {
            case MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS:
            case MenuLogic.MENU_TYPE.P1_STATUS:
            case MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS:
            case MenuLogic.MENU_TYPE.P2_STATUS:
                int[] arr = PT2.save_file.FetchData(this.current_menu_type, left_pane: _cursor_in_left_pane);
                int data_ID = arr[_cursor_index];
                PT2.sub_commands.HandleConfirmPress(_real_cursor_transform.position, DB.ITEM_DEFS[data_ID]);
                break;
            case MenuLogic.MENU_TYPE.P1_BADGES:
            case MenuLogic.MENU_TYPE.P2_BADGES:
                _CheckIfBadgeEarned();
                break;
            default:
                if (_in_swap_mode) { HandleSwap(); }
                break;
        }
    }
    public void CheckForEquipRequest()
    {
        // The equip fires on release: while the stick is outside the 0.2 dead zone the flag stays
        // set and the wheel diamond follows the stick.
        bool intent_to_equip = !PT2.director.control.IsControlStickDeadZone(0.2f, false);
        PT2.thing_wheel.MoveDiamondFromMenu(intent_to_equip);
        if(intent_to_equip) { _intent_to_wheel_equip = true; }
        else if(_intent_to_wheel_equip == true)
        {
            // The first call after the stick returns to the dead zone clears the flag and equips
            // the cell under the cursor, passing both its id and its grid index.
            _intent_to_wheel_equip = false;
            int[] arr = PT2.save_file.FetchData(this.current_menu_type, left_pane: _cursor_in_left_pane);
            int data_ID = arr[_cursor_index];
            int source_DI = _cursor_index;
            SpriteRenderer cursor_on = _cursor_in_left_pane ? _left_pane_sprites[_cursor_index] : _right_pane_sprites[_cursor_index];
            PT2.juicer.J_TimeFree_ScaleSineWobble(cursor_on.transform, Vector3.one, 0.25f, 0.15f, 2, 0, true);
            PT2.thing_wheel.HandleEquipOnWheelEvent(data_ID, source_DI);
            // The wheel slot that now holds this cell may have changed, so the pulsing highlight
            // is worked out again.
            _FindWheelIndexToHighlight();
        }
    }
    /// <summary>
    /// Sends the cursor cell's id and grid index to the tool HUD; the false argument is passed
    /// through to HandleEquipOnToolHudEvent as it stands.
    /// </summary>
    public void FromSubCommands_Equip()
    {
        int[] arr = PT2.save_file.FetchData(this.current_menu_type, left_pane: _cursor_in_left_pane);
        int data_ID = arr[_cursor_index];
        int source_DI = _cursor_index;
        PT2.thing_wheel.HandleEquipOnToolHudEvent(false, data_ID, source_DI);
    }
    public void FromSubCommands_WearArmor()
    {
        // Reads the definition id under the cursor and only reports it through DebugTexter.
        int[] arr = PT2.save_file.FetchData(this.current_menu_type, left_pane: _cursor_in_left_pane);
        int data_ID = arr[_cursor_index];
        DebugTexter.Inform("TODO: Gale wore armor " + data_ID + "! Implement new armor changes", hex_color: GL.green_color);
    }
    /// <summary>
    /// Clears every reference that points at this exact cell, then empties the cell: the item in
    /// use, the tool HUD slot and the first matching wheel slot. These checks run before the slot
    /// is zeroed because they compare against the id still stored there. Afterwards the counts and
    /// graphics are rebuilt.
    /// </summary>
    public void FromSubCommands_Discard()
    {
        PT2.sound_g.PlayGlobalCommonSfx(129);
        int[] arr = PT2.save_file.FetchData(this.current_menu_type, left_pane: _cursor_in_left_pane);
        int data_ID = arr[_cursor_index];
        // A match needs both the id and the grid index, so another stack of the same item in a
        // different cell keeps its references.
        if(PT2.save_file.gales_using_item_ID == data_ID && PT2.save_file.gales_using_item_DI == _cursor_index) { PT2.save_file.gales_using_item_DI = -1; }
        if(PT2.save_file.tool_hud_ID == data_ID && PT2.save_file.tool_hud_DI == _cursor_index) 
        { 
            PT2.save_file.tool_hud_ID = 0;
            PT2.save_file.tool_hud_DI = -1;
            PT2.thing_wheel.UpdateToolHudGraphics();
        }
        // The wheel has 8 slots, each holding an id and the grid index it came from; only the
        // first slot matching both is cleared.
        int[] wheel_ID_array = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS);
        int[] wheel_DI_array = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS);
        bool v_wheel_changed = false;
        for (int n = 0; n < 8; n++)
        {
            if (wheel_ID_array[n] == data_ID && wheel_DI_array[n] == _cursor_index)
            {
                wheel_ID_array[n] = 0;
                wheel_DI_array[n] = -1;
                v_wheel_changed = true;
                break;
            }
        }
        if(v_wheel_changed) { PT2.thing_wheel.UpdateWheelGraphics(); }
        // Id 0 is what _DetectEffectiveItemLimit treats as an empty slot.
        arr[_cursor_index] = 0;
        if (_cursor_in_left_pane)
        {
            // Only the left pane keeps stack counts and uses capacity; items whose commands
            // contain "FREE" do not count against SLOTS_USED, so discarding them leaves the
            // capacity text as it was.
            int[] counts = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, left_pane: _cursor_in_left_pane);
            counts[_cursor_index] = 0;
            ItemOrToolDef this_thing = DB.ITEM_DEFS[data_ID];
            bool is_a_free_thing = this_thing.commands.IndexOf("FREE") != -1;
            if(!is_a_free_thing) 
            { 
                PT2.save_file.SLOTS_USED--;
                UpdateSlotsText();
            }
        }
        _Grid_TurnOffNumbers();
        _Grid_TurnOnNumbers();
        _RetrieveDataAndLoadGraphics(extra_data: null);
    }
    private void _CheckIfBadgeEarned()
    {
        if(this.current_menu_type != MenuLogic.MENU_TYPE.P1_BADGES && this.current_menu_type != MenuLogic.MENU_TYPE.P2_BADGES)
        { throw new System.Exception("Cannot check if Badges are earned unless we're in the Badges Menu!"); }
        // A cell still showing the placeholder sprite 119 that _AssignGraphicFromDef gives
        // unearned badges counts as unearned; any other sprite means the badge was already earned,
        // and the press is refused with a wobble.
        SpriteRenderer cursor_on = _cursor_in_left_pane ? _left_pane_sprites[_cursor_index] : _right_pane_sprites[_cursor_index];
        if (cursor_on.sprite != PT2.sprite_lib.all_item_sprites[119]) // <- Badge Icon
        {
            DebugTexter.Inform("Badge already earned!");
            PT2.sound_g.PlayGlobalCommonSfx(123);
            PT2.juicer.J_TimeFree_ScaleSineWobble(_cursor_sprite.transform, Vector3.one, 0.25f, 0.15f, 2, 0, true);
            return;
        }
        // Right-pane cells add the data offset, so in P2 badges right cell 5 is badge 53.
        int badge_index = _cursor_in_left_pane ? _cursor_index : _cursor_index + _right_pane_data_offset;
        BadgeDef badge_def = DB.BADGE_DEFS[badge_index];
        // When the condition holds, the status is saved and the cell shows the real graphic at
        // full opacity; otherwise only the failure sound and cursor wobble play.
        bool belay_this_badge = PT2.save_file.QL_EvaluateExpression(badge_def.QL_condition);
        if (belay_this_badge)
        {
            PT2.save_file.SetBadgeStatus(badge_index, true);
            cursor_on.sprite = PT2.sprite_lib.all_item_sprites[badge_def.graphic_id];
            cursor_on.color = Color.white;
            PT2.juicer.J_TimeFree_ScaleSineWobble(cursor_on.transform, Vector3.one, 0.25f, 0.15f, 2, 0, true);
            PT2.sound_g.PlayGlobalCommonSfx(126);
        }
        else 
        { 
            PT2.sound_g.PlayGlobalCommonSfx(127);
            PT2.juicer.J_TimeFree_ScaleSineWobble(_cursor_sprite.transform, Vector3.one, 0.25f, 0.15f, 2, 0, true);
        }
    }
    #endregion
    #region GRID HELPERS
    /// <summary>
    /// An open sub-command list takes the cancel first; otherwise it ends a pending swap, and with
    /// neither active it does nothing.
    /// </summary>
    public void HandleCancel()
    {
        if(PT2.sub_commands.IsActive())
        {
            PT2.sub_commands.HandleCancelPress();
        }
        else if(_in_swap_mode) { _CancelSwap(); }
    }
    /// <summary>
    /// Moves the cursor into the other pane and keeps it on the same screen row. The indices are
    /// exchanged so each pane resumes where it was left. The cursor then jumps to the near edge
    /// column of its row and steps up or down by the measured height difference. For example, a
    /// previous y of 0 and a new y of -3 with spacing 1.5 give two steps up.
    /// </summary>
    private void _SwitchToOtherPane(DIRECTION going)
    {
        DebugTexter.Inform("Switched to other pane!!");
        // A swap cannot span panes, so any pending one is cancelled while the old pane is still
        // active.
        if (_in_swap_mode) { _CancelSwap(); }
        _cursor_in_left_pane = !_cursor_in_left_pane;
        int holder = _cursor_index;
        _cursor_index = _other_pane_saved_position;
        _other_pane_saved_position = holder;
        float prior_y = _real_cursor_transform.localPosition.y;
        if (going == DIRECTION.RIGHT) { _SpecialCursorMovement(CURSOR_MOVE_OP.MOVE_TO_LT_MOST_OF_PANE); }
        else                          { _SpecialCursorMovement(CURSOR_MOVE_OP.MOVE_TO_RT_MOST_OF_PANE); }
        // Passing false places the cursor only to measure its height, without rewriting the
        // description text.
        _SetCursorPosition(false);
        float diff = prior_y - _real_cursor_transform.localPosition.y;
        int moves_needed = Mathf.RoundToInt(diff / _dy_between_items);
        while(moves_needed != 0)
        {
            if(moves_needed > 0)
            {
                _SpecialCursorMovement(CURSOR_MOVE_OP.MOVE_UP_WITHOUT_WRAP);
                moves_needed--;
            }
            else
            {
                _SpecialCursorMovement(CURSOR_MOVE_OP.MOVE_DOWN_WITHOUT_WRAP);
                moves_needed++;
            }
        }
        // The jump to the rightmost column can go past the reachable cells in a short last row, so
        // the index is clamped to limit - 1 before the final placement.
        _SpecialCursorMovement(CURSOR_MOVE_OP.OUT_OF_BOUNDS_CHECK);
        _SetCursorPosition();
    }
    public void MoveCursor(DIRECTION dir)
    {
        // While sub-commands are open, directions go to that list and the grid does not move.
        if(PT2.sub_commands.IsActive()) { PT2.sub_commands.MoveCursor(dir); return; }
        PT2.sound_g.PlayGlobalCommonSfx(124);
        int width = _cursor_in_left_pane ? _L_PANE_ROW_WIDTH : _R_PANE_ROW_WIDTH;
        int limit = _cursor_in_left_pane ? _L_EFFECTIVE_ITEM_LIMIT : _R_EFFECTIVE_ITEM_LIMIT;
        int row_limit = _cursor_in_left_pane ? _L_EFFECTIVE_ROW_LIMIT : _R_EFFECTIVE_ROW_LIMIT;
        switch (dir)
        {
            case DIRECTION.RIGHT:
                // On the last column, the cursor crosses panes or wraps to the start of its row.
                // With width 4, index 7 wraps to 4.
                bool loop_back_around = ((_cursor_index + 1) % width == 0);
                if (loop_back_around)
                {
                    if (_both_panes_in_action) { _SwitchToOtherPane(DIRECTION.RIGHT); }
                    else { _cursor_index -= width - 1; }
                }
                else
                {
                    _cursor_index++;
                    // Stepping past the last reachable cell crosses panes or, in one pane, jumps
                    // to the first cell of the last row. With width 4, limit 10 and 3 rows, index
                    // 9 goes to 10 and then 8.
                    if (_cursor_index >= limit)
                    {
                        if(_both_panes_in_action) { _SwitchToOtherPane(DIRECTION.RIGHT); }
                        else { _cursor_index = width * (row_limit - 1); }
                    }
                }
                break;
            case DIRECTION.LEFT:
                // On the first column, the cursor crosses panes or wraps to the end of its row,
                // clamped to limit - 1. With width 4 and limit 10, index 8 goes to 11 and then 9.
                bool loop_back_around_left = _cursor_index % width == 0;
                if (loop_back_around_left)
                { 
                     if(_both_panes_in_action) { _SwitchToOtherPane(DIRECTION.LEFT); }
                     else 
                     { 
                        _cursor_index += (width-1);
                        if(_cursor_index >= limit) { _cursor_index = limit - 1; }
                     }
                }
                else { _cursor_index--; }
                break;
            case DIRECTION.DOWN:
                // From the last width cells the cursor wraps to the same column in the top row by
                // subtracting width until it goes negative and adding one width back. With width 4
                // and limit 10, index 9 goes 5, 1, -3 and ends at 1.
                bool loop_back_around_down = _cursor_index >= (limit - width);
                if(loop_back_around_down)
                {
                    while(_cursor_index >= 0) { _cursor_index -= width; }
                    _cursor_index += width;
                }
                else { _cursor_index += width; }
                break;
            case DIRECTION.UP:
                // From the top row the cursor wraps to the same column in the last row, or one row
                // higher if that cell is past the limit. With width 4, 3 rows and limit 10, index
                // 3 gives 11, which becomes 7.
                bool loop_back_around_up = _cursor_index < width;
                if (loop_back_around_up) 
                {
                    _cursor_index += width * (row_limit - 1);
                    if(_cursor_index > limit - 1) { _cursor_index -= width; }
                }
                else { _cursor_index -= width; }
                break;
        }
        _SetCursorPosition();
    }
    private void _SpecialCursorMovement(CURSOR_MOVE_OP cursor_op)
    {
        int width = _cursor_in_left_pane ? _L_PANE_ROW_WIDTH : _R_PANE_ROW_WIDTH;
        int limit = _cursor_in_left_pane ? _L_EFFECTIVE_ITEM_LIMIT : _R_EFFECTIVE_ITEM_LIMIT;
        int row_limit = _cursor_in_left_pane ? _L_EFFECTIVE_ROW_LIMIT : _R_EFFECTIVE_ROW_LIMIT;
        // The current row comes from the index before any change; with width 3, index 7 is row 2.
        int current_row = Mathf.FloorToInt((float)_cursor_index / (float)width);
        switch (cursor_op)
        {
            case CURSOR_MOVE_OP.MOVE_TO_LT_MOST_OF_PANE:
                _cursor_index = current_row * width;
                break;
            case CURSOR_MOVE_OP.MOVE_TO_RT_MOST_OF_PANE:
                // The last column of the row can exceed the limit in a short last row;
                // _SwitchToOtherPane clamps it later with OUT_OF_BOUNDS_CHECK.
                _cursor_index = (current_row + 1) * width - 1;
                break;
            case CURSOR_MOVE_OP.MOVE_UP_WITHOUT_WRAP:
                bool loop_back_around_up = _cursor_index < width;
                // Already on the top row, the index stays put, so the row alignment loop simply
                // uses up its remaining steps.
                if (loop_back_around_up) { return; }
                else { _cursor_index -= width; }
                break;
            case CURSOR_MOVE_OP.MOVE_DOWN_WITHOUT_WRAP:
                bool loop_back_around_down = _cursor_index >= (limit - width);
                // From the bottom band the cursor goes to the last reachable cell instead of
                // wrapping to the top.
                if (loop_back_around_down) { _cursor_index = limit - 1; }
                else { _cursor_index += width; }
                break;
            case CURSOR_MOVE_OP.OUT_OF_BOUNDS_CHECK:
                if (_cursor_index >= limit) { _cursor_index = limit - 1; }
                break;
        }
    }
    private void _SetCursorPosition(bool update_text = true)
    {
        // Copies the world position of the selected sprite to the real cursor, then reads the
        // resulting local y to decide on scrolling.
        SpriteRenderer[] pane_to_use = _cursor_in_left_pane ? _left_pane_sprites : _right_pane_sprites;
        _real_cursor_transform.position = pane_to_use[_cursor_index].transform.position;
        // Below the band the pane target moves up by the shortfall. With low limit 0 and cursor y
        // -1.5, the target becomes the pane's current y + 1.5. The target is based on the current
        // position, not on the previous target.
        if (_real_cursor_transform.localPosition.y < _cursor_low_limit_y)
        {
            float whats_needed = _cursor_low_limit_y - _real_cursor_transform.localPosition.y;
            if(_cursor_in_left_pane)
            {
                _ideal_left_pane_pos = new Vector3(_left_pane_anchor.x, _left_pane.transform.localPosition.y + whats_needed, _left_pane_anchor.z);
            }
            else
            {
                _ideal_right_pane_pos = new Vector3(_right_pane_anchor.x, _right_pane.transform.localPosition.y + whats_needed, _right_pane_anchor.z);
            }
        }
        else if (_real_cursor_transform.localPosition.y > _cursor_high_limit_y)
        {
            // Above the band the pane target moves down by the excess, so a cursor at 4.5 with
            // high limit 3 lowers the target by 1.5.
            float whats_needed = _real_cursor_transform.localPosition.y - _cursor_high_limit_y;
            if (_cursor_in_left_pane)
            {
                _ideal_left_pane_pos = new Vector3(_left_pane_anchor.x, _left_pane.transform.localPosition.y - whats_needed, _left_pane_anchor.z);
            }
            else
            {
                _ideal_right_pane_pos = new Vector3(_right_pane_anchor.x, _right_pane.transform.localPosition.y - whats_needed, _right_pane_anchor.z);
            }
        }
        // The right pane reads its id at cursor + _right_pane_data_offset; a null array means the
        // index itself is the id, as in _RetrieveDataAndLoadGraphics.
        int[] arr = PT2.save_file.FetchData(this.current_menu_type, left_pane: _cursor_in_left_pane);
        if (update_text)
        {
            int effective_set = _cursor_in_left_pane ? 0 : _right_pane_data_offset;
            int item_id = arr == null ? _cursor_index + effective_set : arr[_cursor_index + effective_set];
            string item_name = _FetchNameFromDef(this.current_menu_type, item_id);
            string item_desc = _FetchDescriptionFromDef(this.current_menu_type, item_id);
            // TextMeshPro rich text puts the name in bold at size 13 in black, with the
            // description on the next line.
            _text.text = "<b><size=13><#000000>" + item_name + "</color></size></b>\n" + item_desc;
        }
        // Only tools/items menus show the wheel, so only they refresh which wheel slot pulses.
        if(this.current_menu_type == MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS || this.current_menu_type == MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS)
        { _FindWheelIndexToHighlight(); }
    }
    private void _FindWheelIndexToHighlight()
    {
        // The previous slot is set back to full alpha so it doesn't stay at whatever level the
        // pulse left it.
        if(_wheel_highlight_index != -1) { PT2.thing_wheel.HighlightWheelSprite(_wheel_highlight_index, 1f); }
        int[] source_ID_array = PT2.save_file.FetchData(this.current_menu_type, left_pane: _cursor_in_left_pane);
        int[] wheel_ID_array = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_IDS);
        int[] wheel_DI_array = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_WHEEL_DIS);
        _wheel_highlight_index = -1;
        for (int n = 0; n < 8; n++)
        {
            // A slot matches when it came from the cursor's grid index and still holds the id
            // stored there. When several slots match, the last one wins, and with no match the
            // index stays -1.
            if (_cursor_index == wheel_DI_array[n] && source_ID_array[_cursor_index] == wheel_ID_array[n])
            {
                _wheel_highlight_index = n;
            }
        }
    }
    private int _DetectEffectiveItemLimit(int[] data_array)
    {
        // Scans from the end for the last nonzero id and returns its index + 1, so [5, 0, 7, 0]
        // gives 3. The scan stops before index 0, so it returns 1 when every entry after the first
        // is 0 or the array is empty.
        for (int n = data_array.Length-1; n > 0;  n--)
        {
            if (data_array[n] != 0) { return n+1; }
        }
        return 1;
    }
    private void _HighlightItemGridIndex()
    {
        // A cell already in the list is ignored, so each cell pulses only once.
        for (int n = 0; n < _highlighted_items_counter; n++) { if (_highlighted_items[n] == _cursor_index) { return; } }
        SpriteRenderer[] pane_to_use = _cursor_in_left_pane ? _left_pane_sprites : _right_pane_sprites;
        // Make sure we peel away an item highlight before calling this, plz
        PT2.juicer.J_TimeFree_ScaleSineWobble(pane_to_use[_cursor_index].transform, Vector3.one, 0.25f, 0.15f, 2, 0, true);
        // The cell is added to the list that Update fades between 0.3 and 1.0 alpha.
        _highlighted_items[_highlighted_items_counter] = _cursor_index;
        _highlighted_items_counter++;
    }
    private void Update()
    {
        // Nothing animates while the menu is inactive, including StateFn and the easing of the
        // panes.
        if (!PT2.menu.is_active) { return; }
        if (StateFn != null) { StateFn(); }
        // Bounces _anim_timer between 0 and 1 on unscaled time, so the effects keep running when
        // game time is paused.
        if (_anim_timer_climbing)
        {
            _anim_timer += 4f * Time.unscaledDeltaTime;
            if (_anim_timer >= 1f) { _anim_timer_climbing = false; }
        }
        else
        {
            _anim_timer -= 4f * Time.unscaledDeltaTime;
            if (_anim_timer <= 0f) { _anim_timer_climbing = true; }
        }
        // The wheel slot's alpha pulses between 0.4 and 1.0.
        if(_wheel_highlight_index > -1)
        {
            PT2.thing_wheel.HighlightWheelSprite(_wheel_highlight_index, 0.40f + 0.60f * _anim_timer);
        }
        SpriteRenderer[] pane_to_use = _cursor_in_left_pane ? _left_pane_sprites : _right_pane_sprites;
        // The marked swap sprite rocks between -10 and +10 degrees around z.
        if (_in_swap_mode)
        {
            pane_to_use[_swap_index].transform.localEulerAngles = new Vector3(0f, 0f, -10f + 20f * _anim_timer);
        }
        // The real cursor is re-snapped every frame, so it follows its sprite as the panes scroll;
        // this pauses during a swap tween.
        if(_swap_anim_in_progress == false)
        { _real_cursor_transform.position = pane_to_use[_cursor_index].transform.position; }
        if (_highlighted_items_counter > 0)
        {
            // The cells in the list share one alpha, from 0.3 to 1.0; indices refer to the current
            // pane's array.
            Color color_to_set = new Color(1f, 1f, 1f, 0.3f + 0.7f * _anim_timer);
            for (int n = 0; n < _highlighted_items_counter; n++) { pane_to_use[_highlighted_items[n]].color = color_to_set; }
        }
        // The shadow cursor closes half its gap and the panes close a tenth of theirs on every
        // frame, so the speed depends on frame rate rather than on time.
        Vector3 shadow_cursor_diff = _real_cursor_transform.position - _shadow_cursor_transform.position;
        _shadow_cursor_transform.position += shadow_cursor_diff * 0.5f;
        Vector3 left_pane_diff = _ideal_left_pane_pos - _left_pane.transform.localPosition;
        _left_pane.transform.localPosition += left_pane_diff * 0.1f;
        Vector3 right_pane_diff = _ideal_right_pane_pos - _right_pane.transform.localPosition;
        _right_pane.transform.localPosition += right_pane_diff * 0.1f;
    }
    #endregion
    #region STATE FUNCTIONS
    private void _STATE_BadgeCheck()
    {
        // Checks one badge every 0.05 s of real time; 48 badges take about 2.4 s, and once the
        // counter passes the last definition it stops.
        _misc_timer += Time.unscaledDeltaTime;
        if(_misc_timer < 0.05f) { return; }
        _misc_counter++;
        _misc_timer = 0f;
        if (_misc_counter >= DB.BADGE_DEFS.Length) { return; }
        // The pool index is read directly. In P2 badges pool entry n shows badge n: the left pane
        // holds 0 to 47, and right cell n - 48 with offset 48 holds the rest. A cell counts as
        // obtained only at alpha exactly 1, the value _AssignGraphicFromDef gives earned badges.
        BadgeDef badge_def = DB.BADGE_DEFS[_misc_counter];
        // IF BADGE IS MARKED AS OBTAINED, SKIP IT
        if (_item_sprites[_misc_counter].color.a == 1f) { return; } 
        // OTHERWISE, PROCEED WITH CHECK
        bool earned_this_badge = PT2.save_file.QL_EvaluateExpression(badge_def.QL_condition);
        // An earned badge is only shown at full opacity here; the status is not saved, and the
        // placeholder sprite stays until the player confirms on it.
        if(earned_this_badge)
        {
            _item_sprites[_misc_counter].color = Color.white;
        }
    }
    #endregion
    #region INVENTORY HELPERS
    private void _Grid_TurnOnNumbers()
    {
        // Counts and ids always come from the left tools/items arrays, P1 or P2 depending on
        // PT2.IS_PHO_2, whatever menu is open.
        int[] counts_array = PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, left_pane: true);
        int[] data_array = PT2.save_file.FetchData(PT2.IS_PHO_2 ? MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS : MenuLogic.MENU_TYPE.P1_TOOLS_ITEMS, left_pane: true);
        int num_index = 0;
        for(int n=0; n<data_array.Length; n++)
        {
            // Stacks of 0 or 1 get no number, so only counts of 2 or more use a count sprite.
            if(counts_array[n] == 1 || counts_array[n] == 0) { continue; }
            _number_sprites[num_index].enabled = true;
            // Each count sprite is parented to its item sprite, so it follows swaps, pane
            // scrolling and wobbles.
            _number_sprites[num_index].transform.parent = _left_pane_sprites[n].transform;
            _number_sprites[num_index].transform.localPosition = _num_sprite_offset;
            int offset = 5;
            // Counts above 9 show as 9, and the sprite index is 5 + count. A count of 12 with
            // hold_limit 10 picks hud_sprites[14] and stays white, because 9 < 10.
            int counts_clipped = counts_array[n] > 9 ? 9 : counts_array[n];
            _number_sprites[num_index].sprite = PT2.sprite_lib.hud_sprites[offset+counts_clipped];
            ItemOrToolDef item_def = DB.ITEM_DEFS[data_array[n]];
            bool at_wheel_capacity = counts_clipped >= item_def.hold_limit;
            _number_sprites[num_index].color = at_wheel_capacity ? Color.green : Color.white;
            num_index++;
            // Stops once all 32 count sprites are used; later stacks show no number.
            if(num_index >= MAX_NUMBER_SPRITES) { return; }
        }
    }
    private void _Grid_TurnOffNumbers()
    {
        for (int n = 0; n < MAX_NUMBER_SPRITES; n++)
        {
            _number_sprites[n].enabled = false;
        }
    }
    public void UpdateSlotsText()
    {
        // Fills the translated CAPACITY format string with the used and maximum slot counts from
        // the save file.
        _capacity_text.text = string.Format(DB.TRANSLATE_map["CAPACITY"], PT2.save_file.SLOTS_USED, PT2.save_file.SLOTS_MAX);
    }
    #endregion
    #region DEF AND FETCHING HELPERS
    /// <summary>
    /// Pool sprites are reused across menu types, so every branch sets the color along with the
    /// sprite.
    /// </summary>
    private void _AssignGraphicFromDef(SpriteRenderer sprite_to_assign, MenuLogic.MENU_TYPE menu_type, int item_shop_badge_or_data_ID)
    {
        switch (menu_type)
        {
            // A shop entry goes through its item_id to the item definition and uses that item's
            // graphic.
            case MenuLogic.MENU_TYPE.P2_SHOP:
                {
                    ShopItemDef shop_def = DB.SHOP_ITEM_DEFS[item_shop_badge_or_data_ID];
                    ItemOrToolDef item_def = DB.ITEM_DEFS[shop_def.item_id];
                    sprite_to_assign.sprite = PT2.sprite_lib.all_item_sprites[item_def.graphic_id];
                    sprite_to_assign.color = Color.white;
                }
                break;
            case MenuLogic.MENU_TYPE.P1_BADGES:
            case MenuLogic.MENU_TYPE.P2_BADGES:
                {
                    BadgeDef badge_def = DB.BADGE_DEFS[item_shop_badge_or_data_ID];
                    // The saved badge status chooses between the real graphic at full opacity and
                    // placeholder 119 at alpha 0.3; _STATE_BadgeCheck and _CheckIfBadgeEarned both
                    // rely on that difference.
                    bool obtained = PT2.save_file.GetBadgeStatus(item_shop_badge_or_data_ID);
                    if (obtained)
                    {
                        sprite_to_assign.sprite = PT2.sprite_lib.all_item_sprites[badge_def.graphic_id];
                        sprite_to_assign.color = Color.white;
                    }
                    else
                    {
                        sprite_to_assign.sprite = PT2.sprite_lib.all_item_sprites[119];
                        sprite_to_assign.color = new Color(1f, 1f, 1f, 0.3f);
                    }
                }
                break;
            default:
                // Every other menu type treats the id as an index into DB.ITEM_DEFS.
                sprite_to_assign.color = Color.white;
                ItemOrToolDef default_item_def = DB.ITEM_DEFS[item_shop_badge_or_data_ID];
                sprite_to_assign.sprite = PT2.sprite_lib.all_item_sprites[default_item_def.graphic_id];
                break;
        }
    }
    private string _FetchDescriptionFromDef(MenuLogic.MENU_TYPE menu_type, int item_shop_badge_or_data_id)
    {
        switch (menu_type)
        {
            // Shop descriptions use the vendor text as it stands.
            case MenuLogic.MENU_TYPE.P2_SHOP:
                {
                    ShopItemDef shop_def = DB.SHOP_ITEM_DEFS[item_shop_badge_or_data_id];
                    return shop_def.vendor_desc;
                }
            // Data log entries break out of the switch and get an empty description.
            case MenuLogic.MENU_TYPE.P2_DATA_LOG:
                break;
            case MenuLogic.MENU_TYPE.P1_BADGES:
            case MenuLogic.MENU_TYPE.P2_BADGES:
                {
                    // The badge text is formatted by TIDAL_ApplyFormatsToText using the badge's
                    // own commands.
                    BadgeDef badge_def = DB.BADGE_DEFS[item_shop_badge_or_data_id];
                    string decorated_text = PT2.thing_wheel.TIDAL_ApplyFormatsToText(badge_def.desc, badge_def.commands);
                    return decorated_text;
                }
            default:
                {
                    // Items get an effects block, when there is one, above their formatted
                    // description, separated by a newline.
                    ItemOrToolDef item_def = DB.ITEM_DEFS[item_shop_badge_or_data_id];
                    string item_effects = _ConstructItemEffectsDesc(item_def.commands, item_def.hold_limit);
                    string decorated_text = PT2.thing_wheel.TIDAL_ApplyFormatsToText(item_def.desc, item_def.commands);
                    return string.IsNullOrEmpty(item_effects) ? decorated_text : item_effects + "\n" + decorated_text;
                }
        }
        return string.Empty;
    }
    private string _ConstructItemEffectsDesc(string item_def_commands, int hold_limit)
    {
        // Builds a colored effects block, or returns an empty string when commands are empty or no
        // piece starts with "EFFECT", even if a TIME piece exists.
        if(string.IsNullOrEmpty(item_def_commands)) { return string.Empty; }
        string meat_and_potatoes = "<#00ff00>" + DB.TRANSLATE_map["EFFECTS"];
        string time_passes_desc = null;
        bool no_effects = true;
        // For "EFFECT hp,20;TIME 3", the block gets the RESTORES_HP line for 20, then
        // REQUIRES_TIME filled with "3", then the ITEM_LIMIT line, inside one green color tag.
        string[] comm_components = item_def_commands.Split(';');
        for(int ci=0; ci<comm_components.Length; ci++)
        {
            if(comm_components[ci].StartsWith("EFFECT"))
            {
                no_effects = false;
                // The first seven characters are cut and the rest is split on commas into key and
                // value pairs.
                string[] effect_pieces = comm_components[ci].Substring(7).Split(',');
                for(int ei=0; ei<effect_pieces.Length; ei++)
                {
                    // Only the "hp" key is read; its value is the next piece, so the loop index
                    // skips it. Keys not listed add nothing, and int.Parse throws if the value
                    // isn't an integer.
                    switch(effect_pieces[ei])
                    {
                        case "hp":
                            ei++;
                            // A gain of zero or less prints the UNKNOWN string instead of an
                            // amount.
                            int hp_gain = int.Parse(effect_pieces[ei]);
                            if(hp_gain > 0) { meat_and_potatoes += string.Format(DB.TRANSLATE_map["RESTORES_HP"], hp_gain); }
                            else { meat_and_potatoes += DB.TRANSLATE_map["UNKNOWN"]; }
                            break;
                    }
                }
            }
            else if(comm_components[ci].StartsWith("TIME"))
            {
                // A later TIME piece replaces an earlier one; the first five characters are cut
                // before formatting.
                time_passes_desc = string.Format(DB.TRANSLATE_map["REQUIRES_TIME"], comm_components[ci].Substring(5));
            }
        }
        if(no_effects) { return string.Empty; }
        string item_limit = string.Format(DB.TRANSLATE_map["ITEM_LIMIT"], hold_limit);
        // The time line, when there is one, goes between the effects and the item limit, and the
        // color tag opened at the start is closed at the end.
        return time_passes_desc != null ? meat_and_potatoes + time_passes_desc + item_limit + "</color>" : meat_and_potatoes + item_limit + "</color>";
    }
    private string _FetchNameFromDef(MenuLogic.MENU_TYPE menu_type, int item_shop_or_data_id)
    {
        switch (menu_type)
        {
            // A shop entry shows the name of the item it sells, found through item_id.
            case MenuLogic.MENU_TYPE.P2_SHOP:
                ShopItemDef shop_def = DB.SHOP_ITEM_DEFS[item_shop_or_data_id];
                ItemOrToolDef item_def = DB.ITEM_DEFS[shop_def.item_id];
                return item_def.item_name;
            // Data log entries break out of the switch and get an empty name.
            case MenuLogic.MENU_TYPE.P2_DATA_LOG:
                break;
            case MenuLogic.MENU_TYPE.P1_BADGES:
            case MenuLogic.MENU_TYPE.P2_BADGES:
                BadgeDef badge_def = DB.BADGE_DEFS[item_shop_or_data_id];
                return badge_def.badge_name;
            default:
                ItemOrToolDef default_def = DB.ITEM_DEFS[item_shop_or_data_id];
                return default_def.item_name;
        }
        return string.Empty;
    }
    #endregion
}
