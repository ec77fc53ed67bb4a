/*
 * Routes the player object's trigger contacts and interactions into the shared PT2 services: water
 * entry, stay and exit, pickups, loot, map nodes, checkpoints, interaction signs, floating numbers
 * and item stat effects. The Unity trigger callbacks branch on the other collider's layer or tag
 * and hand off to private helpers, which update the save file, sound, director and Gale script.
 * Entering a map node stores that node's data string in _map_data; AttemptEnterMapLocation later
 * reads and clears it, and leaving the node clears it too. ReturnToCheckpoint reuses whatever
 * RecordCheckpoint last stored. ScanForInteractSigns fills the up and A interaction slots and
 * shows the sign, and NoInteractionsCurrently empties both.
 */
using UnityEngine;
using System;

[DisallowMultipleComponent]
public class GaleInteracter : MonoBehaviour
{
    #region Public Refs
    public IScriptActionMoveable iscript;
    public GaleStats stats;
    public SpriteRenderer gale_sprite;
    #endregion

    #region Private Refs
    private Transform _transform;
    public BoxCollider2D _bc;
    /// <summary>
    /// Box collider on the parent object; its corners bound the area that ScanForInteractSigns
    /// searches.
    /// </summary>
    private BoxCollider2D _platbox;
    #endregion

    #region Checkpoint system
    /// <summary>
    /// Written only by RecordCheckpoint and read by ReturnToCheckpoint; before any record they hold
    /// default values, including a null facing string.
    /// </summary>
    private Vector3 _checkpoint_location;
    private int _checkpoint_camera_config;
    /// <summary>
    /// Expected to be "left", "right" or "keep"; any other value makes ReturnToCheckpoint throw.
    /// </summary>
    private string _checkpoint_gale_facing;
    /// <summary>
    /// When true, ReturnToCheckpoint tries to drop the spawn point down onto ground below it.
    /// </summary>
    private bool _checkpoint_flush;
    #endregion

    #region Map node support
    /// <summary>
    /// Semicolon-separated key=value text from the current map node's DB entry; null means no node
    /// is entered, and AttemptEnterMapLocation then returns at once.
    /// </summary>
    private string _map_data;
    #endregion

    #region Interaction Info
    /// <summary>
    /// Field separator for DB.locations entries: field 0 is the node's map data and field 1 is its
    /// display name.
    /// </summary>
    string[] CSV_SEPERATOR = new string[] { "||||" };
    /// <summary>
    /// Target for the up input, chosen by ScanForInteractSigns; null when nothing is there.
    /// </summary>
    public GameObject _up_interact_object;
    public GameObject _a_interact_object;
    public SpriteRenderer _interact_sign;
    #endregion

    #region Damage Tracking/Feedback
    /// <summary>
    /// Time of the last splash, used to drop a second splash within 0.1 s.
    /// </summary>
    private float _last_splash_time;

    /// <summary>
    /// Time of the last floating number; numbers shown within one second of each other stack upward
    /// through _current_offset.
    /// </summary>
    private float _prev_damage_showtime;
    private float _current_offset;
    #endregion

    #region Internal Methods
    //Awake Methods ------------------------------------------------
    void Awake()
    {
        _transform = transform;
        // Needs a parent that has a BoxCollider2D, or _platbox stays null and the interaction scan
        // has no area.
        _platbox = _transform.parent.GetComponent<BoxCollider2D>();
        _bc = GetComponent<BoxCollider2D>();
        // GetComponentInChildren also searches this object itself, so the first SpriteRenderer
        // found here or below becomes the sign, and it starts hidden.
        _interact_sign = GetComponentInChildren<SpriteRenderer>();
        _interact_sign.enabled = false;
    }

	// Use this for initialization
	void Start ()
    {
        // Looks up the movable script on Gale's own object, so the animation call in
        // AttemptEnterMapLocation goes to Gale.
        iscript = PT2.gale_script.GetTransform().gameObject.GetComponent(typeof(IScriptActionMoveable)) as IScriptActionMoveable;
	}

    //Trigger-possible Methods
    //Allows 'special effect' colliders to affect the player's collider
    void OnTriggerEnter2D(Collider2D other)
    {
        int other_layer = other.gameObject.layer;
        if (other_layer == GL.num_layer_WATER)
        {
            // Splashes only when Gale is not already flagged as in water, so moving from one water
            // collider into the next does not splash again.
            if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.IN_WATER))
            {
                _WaterSplashRxn();
            }
        }
        else if (other_layer == GL.num_layer_PICKUP)
        {
            _ApplyPickupEffect(other);
        }
        else if (other_layer == GL.num_layer_LOOT)
        {
            _AttemptGrabbingLoot(other);
        }
        else if (other.tag == "map_node")
        {
            // A map node stores its DB.locations index in its z position, rounded to the nearest
            // int; for example z = 7.0 reads entry 7.
            int map_node_id = Mathf.RoundToInt(other.gameObject.transform.position.z);
            _ProcessMapNode(map_node_id);
        }
    }

    /// <summary>
    /// Runs on every physics step while overlapping water, so Gale always gets a current submersion
    /// fraction for this collider and the water's bounds.
    /// </summary>
    void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.layer == GL.num_layer_WATER)
        {
            //Calculate the submersion percent with some magic and some mysterious code
            float submersion_percent = GL.C_GetWaterSubmersionPercent(_bc.bounds, other.bounds);

            //Update Gale on the submersion
            PT2.gale_script.SendGaleCommand(GALE_CMD.TOUCH_WATER, submersion_percent);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "map_node")
        {
            // Clearing the data here makes a later AttemptEnterMapLocation do nothing once the
            // player has walked off the node.
            _map_data = null;
            PT2.director.ExitedMapNode();
        }
        else if (other.gameObject.layer == GL.num_layer_WATER)
        {
            // A water exit counts only when this GL check against the water mask passes at the
            // current position with this box's size and offset. If it fails, nothing is sent, so
            // leaving one water collider while still touching other water gives no exit.
            if (GL.C_PlatboxWillNotCollide(_transform.position, _bc.size, _bc.offset, GL.mask_WATER, 0.015f))
            {
                DebugTexter.Inform("EXITED WATER!!");
                _WaterSplashRxn();
                PT2.gale_script.SendGaleCommand(GALE_CMD.EXITED_WATER, 0);
            }
        }
    }

    //Helper methods (non-untiy events)-----------------------------
    private void _ProcessMapNode(int map_node_id)
    {
        string db_raw = DB.locations[map_node_id];
        string[] db_data = db_raw.Split(CSV_SEPERATOR, System.StringSplitOptions.None);
        // Kept for AttemptEnterMapLocation; only the name in field 1 is shown now.
        _map_data = db_data[0];

        string map_node_name = db_data[1];

        PT2.director.DisplayMapNameToScreen(map_node_name);
    }

    public void AttemptEnterMapLocation()
    {
        if (_map_data == null)
        {
            return;
        }

        string level_to_load = null;
        int load_id = 0;

        // Parses pairs such as "load=SomeLevel;id=2"; keys other than load and id are skipped, and
        // a missing id leaves load_id at 0.
        string[] props = _map_data.Split(';');
        for (int i = 0; i < props.Length; i++)
        {
            string[] p_and_v = props[i].Split('=');

            switch (p_and_v[0])
            {
                case "load":
                    level_to_load = p_and_v[1];
                    break;
                case "id":
                    load_id = int.Parse(p_and_v[1]);
                    break;
            }
        }

        // With no load key nothing happens and _map_data stays, so a node without a destination
        // can be tried again.
        if (level_to_load != null)
        {
            // Order matters: the node display is closed and Gale is switched to remote control
            // without gravity before the walk animation and level load begin.
            PT2.director.ExitedMapNode();

            PT2.gale_script.SendGaleCommand(GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV, 0);

            PT2.gale_interacter.iscript.SA_Animate("map_walk_down", 1);
            PT2.LoadLevel(level_to_load, load_id, Vector3.zero, true, 1, false);

            // Cleared after the load call so a second press during the transition cannot start
            // another load.
            _map_data = null;
        }
    }

    //Items + Pickups
    private void _ApplyPickupEffect(Collider2D pickup_collider)
    {
        PickupLogic pl = pickup_collider.GetComponent<PickupLogic>();
        switch (pl.pickup_effect)
        {
            case PickupLogic.PICKUP_CLASS.P1_RAI:
                PT2.sound_g.PlayGlobalCommonSfx(135);
                PT2.save_file.ApplyPickupEffect(PickupLogic.PICKUP_CLASS.P1_RAI, pl.amount);
                break;
            case PickupLogic.PICKUP_CLASS.P2_KREBIT:
                PT2.sound_g.PlayGlobalCommonSfx(135);
                PT2.save_file.ApplyPickupEffect(PickupLogic.PICKUP_CLASS.P2_KREBIT, pl.amount);
                break;
            // A health-up pickup applies nothing here but still falls through to the recycle
            // below.
            case PickupLogic.PICKUP_CLASS.HEALTH_UP:
                break;

            default:
                // Throwing skips the recycle, so an unknown pickup stays in the scene.
                throw new Exception("Unimplemented Pickup!");
        }

        //Now that it is processed, recycle the pickup:
        pickup_collider.gameObject.Recycle();
    }

    private void _AttemptGrabbingLoot(Collider2D loot_collider)
    {
        LootLogic ll = loot_collider.GetComponent<LootLogic>();
        // Three outcomes follow. Example with quantity 5: if 5 fit, everything is added and
        // Taken(true, 0). If only 3 fit and the loot is partially grabbable, 3 are added and
        // Taken(false, 3). If 3 fit but partial grabbing is off, or nothing fits, nothing is
        // added, Taken(false, 0) is called and the inventory-full sound and message play.
        int can_be_added = PT2.save_file.HowMuchCanBeAdded(ll.item_tool_id, ll.quantity);
        bool anything_got = false;
        if (can_be_added == ll.quantity)
        {
            //Grab all the items
            PT2.save_file.AddItemToolOrStatusIdToInventory(ll.item_tool_id, ll.quantity);
            ll.Taken(true, 0);
            anything_got = true;
        }
        else if (can_be_added > 0 && ll.partially_grabbable)
        {
            PT2.save_file.AddItemToolOrStatusIdToInventory(ll.item_tool_id, can_be_added);
            ll.Taken(false, can_be_added);
            anything_got = true;
        }
        else
        {
            ll.Taken(false, 0);
            PT2.sound_g.PlayGlobalCommonSfx(134);

            //Display message
            PT2.display_messages.DisplayMessage(DB.TRANSLATE_map["INVENTORY_FULL"], DisplayMessagesLogic.MSG_TYPE.INVENTORY_FULL);
        }

        if (anything_got)
        {
            //Get the def
            ItemGridLogic.ItemOrToolDef def = DB.ITEM_DEFS[ll.item_tool_id];

            //Second, check if the item has some sort of GIS operational element
            int gis_cmd = def.commands.IndexOf("COLLECTED_GIS");
            // Only a partial or full grab reaches here, so can_be_added equals the count actually
            // added.
            if (gis_cmd != -1)
            {
                //Apply the found GIS code and execute!
                int end_of_line = def.commands.IndexOf(';', gis_cmd);
                if (end_of_line == -1)
                {
                    end_of_line = def.commands.Length;
                }
                // "COLLECTED_GIS" is 13 characters, so gis_cmd + 14 skips the key and one
                // separator character, and the text runs up to the next ';' or to the end.
                // Example: "COLLECTED_GIS=abc;MUTE" gives gis_cmd 0, end_of_line 17 and the
                // substring "abc".
                string gis_execute = def.commands.Substring(gis_cmd + 14, end_of_line - (gis_cmd + 14));
                // GIS instructions run at Gale's position; the general pickup sound plays only
                // when the item has none.
                PT2.GIS_ProcessInstructions(gis_execute, PT2.gale_script.GetTransform().position);
            }
            else
            {
                //No GIS command was found, so play the general closing sound
                PT2.sound_g.PlayGlobalCommonSfx(133);
            }

            //No matter what, update the tool grid image and the wheel:
            PT2.thing_wheel.UpdateToolHudGraphics(false);
            // The HUD is refreshed before the MUTE check, so muted items still update the tool
            // grid and wheel.
            PT2.thing_wheel.UpdateWheelGraphics();

            //Finally, check for muting and bail now. Otherwise Display item get message
            if (def.commands.IndexOf("MUTE") != -1)
            {
                // The check finds MUTE anywhere in the commands text, including inside another
                // entry.
                return;
            }

            //Display item get message
            string grab_msg;
            // Uses the amount actually added, not the loot's full quantity; for a count above 1
            // the format gets the count as {0} and the name as {1}.
            if (can_be_added > 1)
            {
                //with quantity
                grab_msg = DB.TRANSLATE_map["ITEM_GET_MULTIPLE"];
                grab_msg = String.Format(grab_msg, can_be_added, def.item_name);
            }
            else
            {
                grab_msg = DB.TRANSLATE_map["ITEM_GET"];
                grab_msg = String.Format(grab_msg, def.item_name);
            }
            PT2.display_messages.DisplayMessage(grab_msg, DisplayMessagesLogic.MSG_TYPE.SMALL_ITEM_GET);
        }

        //All done!
    }

    //Checkpoint commands
    public void RecordCheckpoint(Vector3 new_checkpoint_location, int camera_config, string gale_dir_to_face, bool flush_against_ground)
    {
        _checkpoint_location = new_checkpoint_location;
        _checkpoint_camera_config = camera_config;
        _checkpoint_gale_facing = gale_dir_to_face;
        _checkpoint_flush = flush_against_ground;
    }

    public enum STAT_UPGRADE
    {
        HEALTH_UPGRADE,
        STAMINA_UPGRADE,
        BATTERY_UPGRADE
    }

    public void ReturnToCheckpoint()
    {
        Vector3 loc_to_spawn = _checkpoint_location;
        // The raycast looks up to 5 units straight down. It can hit liftable or enemy colliders,
        // but only ground or one-way platform hits move the spawn point.
        if (_checkpoint_flush)
        {
            RaycastHit2D rch2d = Physics2D.Raycast(loc_to_spawn, -Vector2.up, 5, GL.mask_GROUND_LIFTABLE_OWP_ENEMY);
            if (rch2d.collider != null)
            {
                int col_hit_layer = rch2d.collider.gameObject.layer;
                if (col_hit_layer == GL.num_layer_GROUND || col_hit_layer == GL.num_layer_ONEWAYPLATFORM)
                {
                    float g_height = PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ).GetComponent<BoxCollider2D>().size.y;
                    // Puts Gale's center half his collider height above the hit point. Example:
                    // hit at distance 3 with height 1 gives 2.5, so the spawn moves down 2.5 and
                    // the collider's bottom ends 3 below the recorded point.
                    float new_sprite_y_loc = rch2d.distance - g_height / 2;
                    // z is forced to 0 here, while an unadjusted spawn keeps the recorded z.
                    loc_to_spawn = new Vector3(_checkpoint_location.x, _checkpoint_location.y - new_sprite_y_loc, 0);
                }
            }
        }

        //Change the camera config
        PT2.camera_control.SwitchCameraConfig(_checkpoint_camera_config, 1);

        //Move Gale
        Transform gtransform = PT2.gale_script.GetTransform();
        gtransform.position = loc_to_spawn;

        //Direction will just change his flipped state
        if (_checkpoint_gale_facing == "left")
        {
            gtransform.localScale = GL.flipped_x;
        }
        else if (_checkpoint_gale_facing == "right")
        {
            gtransform.localScale = Vector3.one;
        }
        else if (_checkpoint_gale_facing != "keep")
        {
            // The camera and position have already changed before this throw, so only the facing
            // is left unset.
            throw new Exception("Restoring Gale to Checkpoint received unclear direction about Gale's facing! Culprit: " + _checkpoint_gale_facing);
        }
    }

    //Don't call this every tick for performance reasons
    public void ScanForInteractSigns(Collider2D other_collider = null)
    {
        // When Gale may not show signs, both slots are cleared and the sign is hidden, so stale
        // targets from the last scan do not survive.
        if (!PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.CAN_SHOW_INTERACT_SIGNS))
        {
            NoInteractionsCurrently();
            return;
        }
        //Query about anything nearby and available for interaction in the trigger area
        Collider2D[] arr = Physics2D.OverlapAreaAll(GL.C_GetBoxCorner(_platbox, false, true), GL.C_GetBoxCorner(_platbox, true, false), GL.mask_NPC_INTERACTIVE);

        if (arr.Length == 0)
        {
            //There may be a trigger zone that activated the sign flow, and it still has not disappeared
            if (other_collider != null)
            {
                // When the area finds nothing, the collider that started the scan is the only
                // candidate, as long as one was passed in.
                arr = new Collider2D[1];
                arr[0] = other_collider;
            }
            else
            {
                NoInteractionsCurrently();
                return;
            }
        }
        // Both slots are reset before the loop, so every scan rebuilds them from the current
        // overlaps alone.
        _up_interact_object = null;
        _a_interact_object = null;

        //'Pre-prime' these for later...
        bool is_npc = false;
        bool is_door = false;
        for (int i = 0; i < arr.Length; i++)
        {
            Collider2D c2d = arr[i];

            string interactable = c2d.tag;

            switch (interactable)
            {
                // Trigger-tagged colliders fill no slot; if nothing else is found, the check below
                // hides the sign.
                case "trigger":
                    break;

                case "pipe_A":
                    //Only overwrite the A pat if it's empty right now
                    if (_a_interact_object == null)
                    {
                        _a_interact_object = c2d.gameObject;
                    }
                    break;

                // Up-slot tags simply overwrite, so the last pipe_UP or door in the array wins.
                case "pipe_UP":
                    _up_interact_object = c2d.gameObject;
                    break;

                case "door":
                    _up_interact_object = c2d.gameObject;
                    is_door = true;
                    break;

                case "npc":
                    //Set a flag for NPCs, since they use the A button prompt and are most often used
                    _a_interact_object = c2d.gameObject;
                    is_npc = true;
                    break;

                case "interest_pt":
                    //Only overwrite the A pat if it's empty right now
                    if (_a_interact_object == null)
                    {
                        _a_interact_object = c2d.gameObject;
                    }
                    break;
            }
        }
        // Reached when every collider had an unlisted tag or the trigger tag.
        if (_up_interact_object == null && _a_interact_object == null)
        {
            NoInteractionsCurrently();
            return;
        }

        //One of the objects returns a valid sprite index
        int specific_spr_id = -1;
        // Sign choice order: an NPC first, then any other A target, then the up target, with a
        // locked door using its own sprite index. The values index PT2.sprite_lib.hud_sprites.
        if (is_npc)
        {
            specific_spr_id = 1;
        }
        else if (_a_interact_object != null)
        {
            specific_spr_id = 4;
        }
        else if (_up_interact_object != null)
        {
            if (is_door && _up_interact_object.GetComponent<FunnelStart>().IsLocked())
            {
                specific_spr_id = 32;
            }
            else
            {
                specific_spr_id = 0;
            }
        }
        //This is really only a code error
        if (specific_spr_id == -1)
        {
            NoInteractionsCurrently();
        }
        else
        {
            //Show the special sign and identify the NPC...
            _interact_sign.sprite = PT2.sprite_lib.hud_sprites[specific_spr_id];
            _interact_sign.enabled = true;
            // The wobble starts on every scan that shows the sign.
            PT2.juicer.J_ScaleSineWobble(_interact_sign.transform, 0.4f, 0.3f, 2, LeanTweenType.linear);
        }
    }

    /// <summary>
    /// Also called by other code to drop both targets and hide the sign.
    /// </summary>
    public void NoInteractionsCurrently()
    {
        _interact_sign.enabled = false;
        _up_interact_object = null;
        _a_interact_object = null;
    }

    private void _WaterSplashRxn()
    {
        //No spamming allowed!
        if (Time.time - _last_splash_time < 0.1f)
        {
            return;
        }
        // The time is stored only when a splash goes through, so steady calls still splash at most
        // once every 0.1 s.
        _last_splash_time = Time.time;

        PT2.sound_g.PlayCommonSfx(144, _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0f);

        // E_FindWaterSurface may replace this default color through the ref argument, so both
        // particle bursts use the found water's color.
        string used_water_color = WaterLogic.default_water_splash_color;
        Vector3 higher_than_water = GL.E_FindWaterSurface(_transform.position, _bc.size.y, ref used_water_color);

        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, used_water_color);
        // Vector3.zero means no surface was found; then only the small color bits appear at Gale's
        // position.
        if (higher_than_water != Vector3.zero)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, higher_than_water, 
                0, Vector2.zero, DIRECTION.UP, used_water_color);
        }
    }

    public DamageNumberLogic DisplayNumAboveHead(int num_to_display, DamageNumberLogic.DISPLAY_STYLE display_style)
    {
        Vector3 offset_to_use;
        float current_time = Time.time;
        // The gap is measured from the previous number, not the first, so a chain of numbers each
        // under a second apart keeps climbing. Example: numbers at t=0, 0.5 and 0.9 sit at heights
        // 1, 2 and 3; one at t=2.0 goes back to 1.
        if ((current_time - _prev_damage_showtime)  > 1)
        {
            _current_offset = 0;
        }
        else
        {
            _current_offset += 1;
        }
        offset_to_use = new Vector3(0, 1 + _current_offset, 0);
        _prev_damage_showtime = current_time;

        // The offset is applied relative to Gale's transform, and the created number's logic is
        // returned to the caller.
        return PT2.item_gen.DisplayNumber(offset_to_use, num_to_display, display_style, PT2.gale_script.GetTransform());
    }

    //Usable Items
    public void Apply_TIDAL_effects(string tidal_EFFECT_string)
    {
        if (string.IsNullOrEmpty(tidal_EFFECT_string))
        {
            return;
        }

        // Reads key,value pairs such as "hp,20,stamina,1.5"; each known key consumes the next
        // piece as its value through i++. Unknown keys are skipped one piece at a time.
        string[] pieces = tidal_EFFECT_string.Split(',');
        for (int i = 0; i < pieces.Length; i++)
        {
            switch (pieces[i])
            {
                case "hp":
                    i++;
                    int arg = int.Parse(pieces[i]);
                    // Only the upper bound is clamped: hp is capped at max_hp.
                    stats.hp += arg;
                    if (stats.hp > stats.max_hp)
                    {
                        stats.hp = stats.max_hp;
                    }
                    PT2.hud_heart.J_UpdateHealth(stats.hp, stats.max_hp, false);

                    if (arg > 0)
                    {
                        DisplayNumAboveHead(arg, DamageNumberLogic.DISPLAY_STYLE.GALE_RECOVER);
                        // Example: 20 is not above 50 but is above 10, so it plays 161; 5 plays
                        // 160 and 60 plays 162.
                        int snd_to_play = arg > 50 ? 162 : arg > 10 ? 161 : 160;
                        PT2.sound_g.PlayGlobalCommonSfx(snd_to_play);
                    }
                    else
                    {
                        // An arg of 0 also lands here, showing 0 in the damage style with sound
                        // 163.
                        DisplayNumAboveHead(-arg, DamageNumberLogic.DISPLAY_STYLE.GALE_DAMAGE);
                        PT2.sound_g.PlayGlobalCommonSfx(163);
                    }

                    break;

                case "stamina":
                    i++;
                    // Invariant culture makes "1.5" parse with a dot whatever the machine's
                    // locale.
                    float arg_sta = float.Parse(pieces[i], System.Globalization.CultureInfo.InvariantCulture);
                    stats.stamina += arg_sta;
                    if (stats.stamina > stats.max_stamina)
                    {
                        stats.stamina = stats.max_stamina;
                    }
                    break;

                case "battery":
                    i++;
                    float arg_bat = float.Parse(pieces[i], System.Globalization.CultureInfo.InvariantCulture);
                    stats.battery_supply += arg_bat;
                    if (stats.battery_supply > stats.max_battery_supply)
                    {
                        stats.battery_supply = stats.max_battery_supply;
                    }
                    break;
            }
        }
    }

    //General Unity Events
    void FixedUpdate()
    {

    }

    void LateUpdate()
    {
        // Only while the sign is visible is this object's local scale matched to its parent's,
        // once per frame after the Update calls.
        if (_interact_sign.enabled)
        {
            //Make sure the sign flips too
            _transform.localScale = _transform.parent.localScale;
        }
    }
    #endregion
}
