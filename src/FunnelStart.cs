/*
 * Drives a door or level exit, from its setup through opening and unlocking to walking the player
 * in and loading the next level. Awake caches the child sprite, animator and collider and
 * registers for sprite events; InitializeFunnelStart must run next, because it reads those caches
 * to apply a DOOR_PROFILE, setting the collider, graphics, sound names, the entry point
 * _center_point and the open state. The open state comes from the save file, either an object code
 * or a QL expression. Trigger callbacks then either load the level at once for touch triggers or
 * ask the interacter to scan for interact signs. Interact opens, unlocks or enters the door, and
 * entering tweens the player to _center_point in two chained stages.
 */
using UnityEngine;


[DisallowMultipleComponent]
public class FunnelStart : MonoBehaviour, IMessageInterface
{
    // Private Structures
    private enum GALES_ENTRANCE_METHOD { NONE, RUN_TO_BACK, RUN_TO_FRONT, ENTER_FROM_LEFT_SIDE, ENTER_FROM_RIGHT_SIDE, DROP_DOWN_HATCH }
    /// <summary>
    /// Commands for _GraphicAction; only OPENING and UNLOCK_AND_OPEN leave the animator enabled.
    /// </summary>
    private enum DOOR_ACTION { CLOSED, OPENED, OPENING, LOCKED, UNLOCK_AND_OPEN };
    /// <summary>
    /// Chosen per door by the caller; InitializeFunnelStart's switch turns it into collider size,
    /// sprite settings, sounds, entry point and entrance method.
    /// </summary>
    public enum DOOR_PROFILE
    {
        TOUCH_TRIGGER, NONE_BACK, NONE_FRONT,
        PANSELO_BACK, ATAI_BACK, CLOTH_BACK, ANURI_BACK, FAE_DOOR_BACK, FAE_DOOR_FRONT, FAE_DOOR_LEFTSIDE, FAE_DOOR_RIGHTSIDE, NEW_DAEA_BACK,
        ORBITAL_CITY_BACK_DOOR,
    };

    // Private - Core Components
    public Transform _transform;
    /// <summary>
    /// Child sprite's transform; the profile sets its offset and the locked wobble scales it.
    /// </summary>
    private Transform _graphic_transform;
    private BoxCollider2D _bc;
    private SpriteRenderer _sprite;
    private Animator _animator;
    /// <summary>
    /// Read again after setup by OnTriggerEnter2D and by the locked feedback in _GraphicAction.
    /// </summary>
    private DOOR_PROFILE _profile;

    private GALES_ENTRANCE_METHOD _entrance_method;
    private string _level_name_to_open;
    private int _level_end_id;
    /// <summary>
    /// World point the player is tweened to when entering; stays zero for TOUCH_TRIGGER apart from
    /// add_off_y.
    /// </summary>
    private Vector3 _center_point;

    // Private - OC Variables
    private bool _is_open;
    /// <summary>
    /// Save-file key for the open state; null when an opened_ql expression decides it instead.
    /// </summary>
    private string _object_code;
    /// <summary>
    /// A non-null expression keeps a closed door locked until it evaluates true at interaction
    /// time.
    /// </summary>
    private string _ql_to_open_lock;
    private string _unlocked_GIS;

    // Private - Graphic Assets
    private int _graphic_anim_id;
    /// <summary>
    /// Indexes into PT2.sprite_lib.door_sprites; -1 means no static frame is set.
    /// </summary>
    private int _graphic_closed_frame_index;
    private int _graphic_opened_frame_index;
    /// <summary>
    /// Seconds the door stays on the ignore layer after starting its open animation.
    /// </summary>
    private float _duration_of_open_anim;

    // Private - SFX
    private string _sfx_locked;
    private string _sfx_opening_lock;
    private string _sfx_opening;

    private float _transition_time;
    private Vector3 _pan_amount;
    private bool _half_pan_only;
    /// <summary>
    /// Handle from the positional sound started by event 2, stopped by event 3.
    /// </summary>
    private int _sfx_index;

    // Prefab - setup
    void Awake()
    {
        // The sprite lookups below need a child SpriteRenderer that carries an Animator.
        _transform = transform;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _animator = _sprite.GetComponent<Animator>();
        _graphic_transform = _sprite.GetComponent<Transform>();
        _bc = GetComponent<BoxCollider2D>();
        tag = "door";

        // Default entry point until a profile sets one in InitializeFunnelStart.
        _center_point = Vector3.zero;

        // Lets animation events on the sprite reach InformEvent below.
        GetComponentInChildren<SpriteEventScript>().client = this;
    }

    // Public - Activation
    // NOTE - height is also used for horizonal reference to graphic
    public void InitializeFunnelStart(DOOR_PROFILE profile, float suggested_width, float suggested_height, string lvl_to_open, int lvl_end_id, string opened_ql,
                                            string ql_to_open_lock, string unlocked_GIS, float transition_time, Vector3 pan_amount, bool half_pan_only, float add_off_y,
                                            string sort_format_string, string color_string)
    {
        // Same layer _FinishedOpenAnimation restores once an opening finishes.
        gameObject.layer = GL.num_layer_INTERACTIVE;

        _profile = profile;
        _level_name_to_open = lvl_to_open;
        _level_end_id = lvl_end_id;
        _ql_to_open_lock = ql_to_open_lock;
        _unlocked_GIS = unlocked_GIS;
        _transition_time = transition_time;
        _pan_amount = pan_amount;
        _half_pan_only = half_pan_only;

        // NOTE - activators that start closed and then open (by button? etc.) will break if opened_ql is not set, but object-code is valid
        if (opened_ql == null)
        {
            // Key built from the level name and position, e.g. level "L" at (3, -2) gives
            // "Ldoor3_-2", so the door's saved state is tied to where it stands.
            _object_code = LevelBuildLogic.level_name + "door" + _transform.position.x + "_" + _transform.position.y;
            _is_open = PT2.save_file.OC_Exists(_object_code);
        }
        else
        {
            // With no object code, a plain opening in Interact is not written to the save file.
            _object_code = null;
            _is_open = PT2.save_file.QL_EvaluateExpression(opened_ql);
        }

        // Half the player's standing height, used to place the entry point so the player stands on
        // the door's bottom edge.
        float std_half = (PT2.gale_script.QueryFloat(GALE_QUERY_FLOAT.STANDING_HEIGHT) / 2.0f);

        switch(_profile)
        {
            case DOOR_PROFILE.TOUCH_TRIGGER:

                // All -1 ids make _GraphicAction return early; the door is always open and is used
                // by touch, not by Interact.
                _SetGraphicAndSfxAttributes(false, false, Vector3.zero, 0.0f, -1, -1, -1, 1.0f);
                _SetBox(suggested_width, suggested_height);
                _is_open = true;

                _entrance_method = GALES_ENTRANCE_METHOD.NONE;

            break;

            // Both profiles share invisible back-door behaviour.
            case DOOR_PROFILE.NONE_BACK:
            case DOOR_PROFILE.ORBITAL_CITY_BACK_DOOR:

                _SetGraphicAndSfxAttributes(false, false, Vector3.zero, 0.0f, -1, -1, -1, 1.0f);
                _SetBox(suggested_width, suggested_height);

                // Example: a door at y = 10 with suggested_height 3 and standing height 2 gives a
                // centre y of 10 - 1.5 + 1 = 9.5.
                _center_point = new Vector3(_transform.position.x, _transform.position.y - (suggested_height / 2.0f) + std_half, 0.0f);

                _is_open = true;
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;

            break;

            case DOOR_PROFILE.NONE_FRONT:

                _SetGraphicAndSfxAttributes(false, false, Vector3.zero, 0.0f, -1, -1, -1, 1.0f);
                _SetBox(suggested_width, suggested_height);

                _center_point = new Vector3(_transform.position.x, _transform.position.y - (suggested_height / 2.0f) + std_half, 0.0f);

                _is_open = true;
                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_FRONT;

            break;

            case DOOR_PROFILE.PANSELO_BACK:
                // Argument order is animation id, opened frame, then closed frame, so this door
                // opens with frame 13 and rests closed on frame 12.
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0.0f, 1.0f, 0.0f), 0.25f, 9, 13, 12, 1.0f, true,
                                            "p1_door_open", "p1_door_locked", "p1_door_unlock");
                // The collider is a fixed 1 x 2, but the entry point below still uses
                // suggested_height.
                _SetBox(1.0f, 2.0f);

                _center_point = new Vector3(_transform.position.x, _transform.position.y - (suggested_height / 2.0f) + std_half, 0.0f);

                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;

            break;

            case DOOR_PROFILE.ATAI_BACK:

                _SetGraphicAndSfxAttributes(true, false, new Vector3(0.0f, 1.0f, 0.0f), 0.25f, 10, 15, 14, 1.0f, true,
                                            "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1.0f, 2.0f);

                _center_point = new Vector3(_transform.position.x, _transform.position.y - (suggested_height / 2.0f) + std_half, 0.0f);

                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;

            break;

            case DOOR_PROFILE.CLOTH_BACK:

                // Only an open sound is given, so a locked interaction here is silent, and this
                // profile gets no locked wobble.
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0.0f, 1.3125f, 0.0f), 0.25f, 6, 7, 6, 1.0f, true, "p1_door_cloth_open");
                _SetBox(1.0f, 2.0f);

                _center_point = new Vector3(_transform.position.x, _transform.position.y - (suggested_height / 2.0f) + std_half, 0.0f);

                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;

            break;

            case DOOR_PROFILE.ANURI_BACK:

                // A 3.5 second opening keeps this door on the ignore layer far longer than the
                // others.
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0.0f, 0.5f, 0.0f), 3.5f, 7, 11, 10, 1.0f, true,
                                            "p1_slotting_gem", "p1_door_locked_scifi", "p1_slotting_gem");
                _SetBox(1.0f, 2.0f);

                _center_point = new Vector3(_transform.position.x, _transform.position.y - (suggested_height / 2.0f) + std_half, 0.0f);

                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;

            break;

            case DOOR_PROFILE.FAE_DOOR_BACK:

                _SetGraphicAndSfxAttributes(true, false, new Vector3(0.0f, 1.0f, 0.0f), 0.25f, 1, 3, 2, 1.0f, true,
                                            "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1.0f, 2.0f);

                // The entry point is the door's own position, with no standing-height adjustment.
                _center_point = _transform.position;

                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;

            break;

            case DOOR_PROFILE.FAE_DOOR_FRONT:
            
                // Drawn at alpha 0.4 and in front of the player (sorting order 70), unlike the
                // back doors.
                _SetGraphicAndSfxAttributes(true, false, new Vector3(0.0f, 1.0f, 0.0f), 0.25f, 1, 3, 2, 0.4f, false,
                                            "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1.0f, 2.0f);

                _center_point = _transform.position;

                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_FRONT;

            break;

            case DOOR_PROFILE.FAE_DOOR_RIGHTSIDE:

                _SetGraphicAndSfxAttributes(true, false, new Vector3(0.0f, -0.25f, 0.0f), 0.25f, 4, 1, 0,
                                            1.0f, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                // Thin collider set off to the side; the left-side profile flips the root
                // transform, which mirrors this offset too.
                _SetBox(0.5f, 2.0f, 1.25f, -0.25f);

                // The player is led 1.35 right of the door and 0.4 below it.
                _center_point = new Vector3(_transform.position.x + 1.35f,  _transform.position.y - 0.4f, 0.0f);

                _entrance_method = GALES_ENTRANCE_METHOD.ENTER_FROM_RIGHT_SIDE;
            break;

            case DOOR_PROFILE.FAE_DOOR_LEFTSIDE:

                _SetGraphicAndSfxAttributes(true, true, new Vector3(0.0f, -0.25f, 0.0f), 0.25f, 4, 1, 0,
                                            1.0f, true, "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(0.5f, 2.0f, 1.25f, -0.25f);

                // Mirror of the right-side door, with the entry point 1.35 to the left.
                _center_point = new Vector3(_transform.position.x - 1.35f, _transform.position.y - 0.4f, 0.0f);

                _entrance_method = GALES_ENTRANCE_METHOD.ENTER_FROM_LEFT_SIDE;
            break;

            case DOOR_PROFILE.NEW_DAEA_BACK:
                // No graphic offset and frames 9/8, otherwise the same as the other back doors.
                _SetGraphicAndSfxAttributes(true, false, Vector3.zero, 0.25f, 5, 9, 8, 1.0f, true,
                                            "p1_door_open", "p1_door_locked", "p1_door_unlock");
                _SetBox(1.0f, 2.0f);

                _center_point = _transform.position;

                _entrance_method = GALES_ENTRANCE_METHOD.RUN_TO_BACK;
            break;
        }

        if (add_off_y != 0.0f)
        {
            // Applied after the profile, so it shifts any profile's entry point vertically.
            _center_point = new Vector3(_center_point.x, _center_point.y + add_off_y, _center_point.z);
        }

        if(sort_format_string != null)
        {
            // Overrides the sortingOrder the profile set.
            GL.ResolveSpriteRenderOrder(_sprite, sort_format_string);
        }

        if(color_string == null)
        {
            // Resets tint to white but keeps the profile's alpha, e.g. FAE_DOOR_FRONT stays at
            // 0.4.
            _sprite.color = new Color(1.0f, 1.0f, 1.0f, _sprite.color.a);
        }
        else
        {
            // The hex colour likewise inherits the current alpha rather than its own.
            Color hex_color = GL.C_HexToColor(color_string, 255);
            hex_color.a = _sprite.color.a;
            _sprite.color = hex_color;
        }

        // Shows the static frame that matches the loaded state; profiles with -1 frames change
        // nothing.
        _GraphicAction(_is_open ? DOOR_ACTION.OPENED : DOOR_ACTION.CLOSED);
    }

    // Public - Locking
    public bool IsLocked()
    {
        // Checks only whether a lock expression exists, not whether it is met, so a door reports
        // locked until someone interacts with it.
        return (!_is_open && _ql_to_open_lock != null);
    }

    // Public - Interact
    public void Interact()
    {
        // An open door is entered; a closed one only opens, so entering needs a second
        // interaction.
        if(_is_open)
        {
            _EnterDoor();
        }
        else
        {
            if(_ql_to_open_lock == null)
            {
                // Set before the animation so a second Interact enters rather than reopening.
                _is_open = true;

                _GraphicAction(DOOR_ACTION.OPENING);

                // Persisted only when the open state is keyed by object code.
                if(_object_code != null)
                {
                    PT2.save_file.OC_Write(_object_code);
                }
            }
            else
            {
                // The lock expression is evaluated now, so progress made since setup counts.
                if(!PT2.save_file.QL_EvaluateExpression(_ql_to_open_lock))
                {
                    _GraphicAction(DOOR_ACTION.LOCKED);
                }
                else
                {
                    _is_open = true;

                    // Hands the object code, the unlocked GIS string and the door position to the
                    // save file in one call.
                    PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _unlocked_GIS, _transform.position);

                    _GraphicAction(DOOR_ACTION.UNLOCK_AND_OPEN);
                }
            }
        }
    }

    // Private - Enter
    private void _EnterDoor()
    {
        // Takes control from the player, with gravity off, before the tweens move the player.
        PT2.gale_script.SendGaleCommand(GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV, 0.0f);

        // The level load starts before the walk-in animation is scheduled.
        PT2.LoadLevel(_level_name_to_open, _level_end_id, _pan_amount, false, _transition_time, _half_pan_only);

        if(_entrance_method == GALES_ENTRANCE_METHOD.RUN_TO_BACK || _entrance_method == GALES_ENTRANCE_METHOD.RUN_TO_FRONT)
        {
            _AnimateGale_FrontOrBackDoor_pt1();
        }
        else if(_entrance_method == GALES_ENTRANCE_METHOD.ENTER_FROM_LEFT_SIDE || _entrance_method == GALES_ENTRANCE_METHOD.ENTER_FROM_RIGHT_SIDE
                || _entrance_method == GALES_ENTRANCE_METHOD.DROP_DOWN_HATCH)
        {
            _AnimateGale_SideOrHatchDoor_pt1();
        }
    }

    // Private - Gale Anim / Order (Side / Hatch)
    private void _AnimateGale_SideOrHatchDoor_pt1()
    {
        // Used for side doors: the player moves in a straight line to the full 2D entry point.
        Transform tf = PT2.gale_script.GetTransform();
        Vector3 pos = tf.position;

        float dist = Vector2.Distance(_center_point, pos);

        // Faces the player toward the entry point, flipped when starting to its right.
        tf.localScale = (pos.x > _center_point.x) ? GL.flipped_x : Vector3.one;

        // Speed of 3.5 units per second, e.g. 7 units away takes 2 seconds.
        float duration = Mathf.Abs(dist / 3.5f);

        PT2.gale_interacter.iscript.SA_Animate("run", 1.0f);

        // Scheduled with the same duration as the move, so part 2 fires on arrival.
        LeanTween.delayedCall(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), duration, _AnimateGale_SideOrHatchDoor_pt2);
        LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), _center_point, duration);
    }

    private void _AnimateGale_SideOrHatchDoor_pt2()
    {
        // The common sound is skipped when PT2.IS_PHO_2 is set.
        if (!PT2.IS_PHO_2)
        {
            PT2.sound_g.PlayGlobalCommonSfx(10, 1.0f, 1.0f, 2);
        }

        // Turns the player to face into the side door; the hatch case changes nothing.
        if (_entrance_method == GALES_ENTRANCE_METHOD.ENTER_FROM_LEFT_SIDE)
        {
            PT2.gale_interacter.iscript.SA_Animate("run_side", 1.0f);
            PT2.gale_script.GetTransform().localScale = Vector3.one;
        }
        else if(_entrance_method == GALES_ENTRANCE_METHOD.ENTER_FROM_RIGHT_SIDE)
        {
            PT2.gale_interacter.iscript.SA_Animate("run_side", 1.0f);
            PT2.gale_script.GetTransform().localScale = GL.flipped_x;
        }
        else if(_entrance_method == GALES_ENTRANCE_METHOD.DROP_DOWN_HATCH)
        {
        }
    }

    // Private - Gale Anim / Order (Front / Back)
    private void _AnimateGale_FrontOrBackDoor_pt1()
    {
        Transform tf = PT2.gale_script.GetTransform();
        Vector3 pos = tf.position;

        // Front and back doors first line the player up horizontally only.
        float dist_x = (_center_point.x - pos.x);

        // Example: a distance of -1.75 flips the player to face left and takes 0.5 seconds.
        tf.localScale = (dist_x > 0.0f) ? Vector3.one : GL.flipped_x;

        float duration = Mathf.Abs(dist_x / 3.5f);

        PT2.gale_interacter.iscript.SA_Animate("run", 1.0f);

        // Keeps the current y so the first leg is a level run.
        Vector2 center = new Vector2(_center_point.x, pos.y);
        LeanTween.delayedCall(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), duration, _AnimateGale_FrontOrBackDoor_pt2);
        LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), center, duration);
    }

    private void _AnimateGale_FrontOrBackDoor_pt2()
    {
        Transform tf = PT2.gale_script.GetTransform();
        Vector3 pos = tf.position;

        // Vertical leg at one unit per second, e.g. a 2 unit gap takes 2 seconds.
        float duration_y = (Mathf.Abs(_center_point.y - tf.position.y) / 1.0f);

        // min jump time of 0.75f
        if (duration_y < 0.75f)
        {
            // Short gaps still take 0.75 seconds, so a 0.3 unit gap lasts 0.75 seconds.
            duration_y = 0.75f;
        }

        if(!PT2.IS_PHO_2)
        {
            PT2.sound_g.PlayGlobalCommonSfx(10, 1.0f, 1.0f, 2);
        }

        // We can prepel up or down a bit
        if(_entrance_method == GALES_ENTRANCE_METHOD.RUN_TO_BACK)
        {
            PT2.gale_interacter.iscript.SA_Animate("run_back", 1.0f);
        }
        else
        {
            PT2.gale_interacter.iscript.SA_Animate("run_front", 1.0f);
        }

        // Final leg to the full entry point; nothing is chained after it.
        LeanTween.move(PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ), _center_point, duration_y);
    }

    // Private - Core Functions
    void OnTriggerEnter2D(Collider2D other)
    {
        // Ignores every collider that is not on the interacter layer.
        if(other.gameObject.layer != GL.num_layer_INTERACTER)
        {
            return;
        }

        // Touch Trigger Logic
        if(_profile == DOOR_PROFILE.TOUCH_TRIGGER)
        {
            // Touch triggers need the player tag and load at once, with no walk-in tween.
            if(other.gameObject.tag == GL.tag_player)
            {
                PT2.gale_interacter.iscript.SA_Animate("idle", 1.0f);
                PT2.gale_script.SendGaleCommand(GALE_CMD.OPEN_REMOTE_CONTROLS_NO_GRAV, 0.0f);

                PT2.LoadLevel(_level_name_to_open, _level_end_id, _pan_amount, false, _transition_time, _half_pan_only);
            }
        }

        // Interact_Scan
        else
        {
            // Passes this door's collider so the interacter can show its prompt.
            PT2.gale_interacter.ScanForInteractSigns(_bc);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if(other.gameObject.layer != GL.num_layer_INTERACTER)
        {
            return;
        }

        // Any interacter-layer exit clears the scan, even for touch triggers.
        PT2.gale_interacter.ScanForInteractSigns(null);
    }

    // Private - Sprite and Box
    private void _SetGraphicAndSfxAttributes(bool uses_graphics, bool flipped_graphic, Vector3 graphic_offset, float animation_duration,
                                             int graphic_animation_id, int graphic_opened_frame, int graphic_closed_frame, float alpha = 1.0f, bool rendered_behind_gale = true,
                                             string sfx_open = null, string sfx_locked = null, string sfx_open_lock = null)
    {
        // Invisible profiles disable the sprite but keep the collider.
        _sprite.enabled = uses_graphics;

        // Flips the root transform, so both the sprite and the collider offset mirror.
        _transform.localScale = flipped_graphic ? GL.flipped_x : Vector3.one;
        _graphic_transform.localPosition = graphic_offset;

        _duration_of_open_anim = animation_duration;
        _graphic_anim_id = graphic_animation_id;
        _graphic_closed_frame_index = graphic_closed_frame;
        _graphic_opened_frame_index = graphic_opened_frame;

        // Tint is reset to white here; InitializeFunnelStart may recolour it afterwards.
        _sprite.color = new Color(1.0f, 1.0f, 1.0f, alpha);

        // 30 puts the door behind the player and 70 in front.
        _sprite.sortingOrder = rendered_behind_gale ? 30 : 70;

        _sfx_opening = sfx_open;
        _sfx_locked = sfx_locked;
        _sfx_opening_lock = sfx_open_lock;
    }

    private void _SetBox(float size_x, float size_y, float offset_x = 0.0f, float offset_y = 0.0f)
    {
        // Size and offset are in the collider's local space, so they follow the root's flip.
        _bc.size = new Vector2(size_x, size_y);
        _bc.offset = new Vector2(offset_x, offset_y);
    }

    // Private - Graphic Action
    private void _GraphicAction(DOOR_ACTION door_action)
    {
        // Disabled for static actions so the animator does not overwrite the sprite set by hand.
        _animator.enabled = (door_action == DOOR_ACTION.OPENING || door_action == DOOR_ACTION.UNLOCK_AND_OPEN) ? true : false;

        if(door_action == DOOR_ACTION.CLOSED)
        {
            if(_graphic_closed_frame_index == -1)
            {
                return;
            }
            // Closed and opened only swap the frame; no sound or layer change.
            _sprite.sprite = PT2.sprite_lib.door_sprites[_graphic_closed_frame_index];
        }
        else if(door_action == DOOR_ACTION.OPENED)
        {
            if(_graphic_opened_frame_index == -1)
            {
                return;
            }
            _sprite.sprite = PT2.sprite_lib.door_sprites[_graphic_opened_frame_index];
        }
        else if(door_action == DOOR_ACTION.OPENING)
        {
            if(_graphic_anim_id == -1)
            {
                return;
            }
            if(_sfx_opening != null)
            {
                PT2.sound_g.PlayGlobalUncommonSfx(_sfx_opening, 1.0f, 1.0f, 2);
            }
            // The ignore layer blocks further interaction until _FinishedOpenAnimation runs after
            // _duration_of_open_anim.
            _animator.SetInteger(GL.anim, _graphic_anim_id);

            gameObject.layer = GL.num_layer_IGNORE;

            LeanTween.delayedCall(_duration_of_open_anim, _FinishedOpenAnimation);
        }

        else if(door_action == DOOR_ACTION.LOCKED)
        {
            // A locked door only plays its sound here; its sprite is unchanged.
            if(_sfx_locked != null)
            {
                PT2.sound_g.PlayGlobalUncommonSfx(_sfx_locked, 1.0f, 1.0f, 2);
            }
        }
        else if(door_action == DOOR_ACTION.UNLOCK_AND_OPEN)
        {
            if(_graphic_anim_id == -1)
            {
                return;
            }
            if (_sfx_opening_lock != null)
            {
                PT2.sound_g.PlayGlobalUncommonSfx(_sfx_opening_lock, 1.0f, 1.0f, 2);
            }
            // Same as OPENING but with the unlock sound.
            _animator.SetInteger(GL.anim, _graphic_anim_id);

            gameObject.layer = GL.num_layer_IGNORE;

            LeanTween.delayedCall(_duration_of_open_anim, _FinishedOpenAnimation);
        }

        // Extra locked feedback: a wobble for four profiles, and an animator restart for
        // ANURI_BACK; other profiles get none.
        if (door_action == DOOR_ACTION.LOCKED)
        {
            if(_profile == DOOR_PROFILE.PANSELO_BACK || _profile == DOOR_PROFILE.ATAI_BACK || _profile == DOOR_PROFILE.FAE_DOOR_BACK || _profile == DOOR_PROFILE.FAE_DOOR_FRONT)
            {
                PT2.juicer.J_ScaleSineWobbleAdvanced(_graphic_transform, Vector3.one, 0.2f, 0.1f, 1, 1, true, LeanTweenType.linear);
            }
            else if(_profile == DOOR_PROFILE.ANURI_BACK)
            {
                // Re-enables the animator that the first line turned off, so the locked animation
                // can play.
                _animator.enabled = true;
                _animator.ForceStateNormalizedTime(0.0f);
                _animator.SetInteger(GL.anim, 8);
            }
        }
    }

    private void _FinishedOpenAnimation()
    {
        // Makes the door interactive again after the opening has finished.
        gameObject.layer = GL.num_layer_INTERACTIVE;
    }

    // Event Interface
    public void InformStringEvent(string message)
    { 
        // Do Nothing
    }
    /// <summary>
    /// Called through SpriteEventScript from animation events; ids other than 1 to 3 are ignored.
    /// </summary>
    public void InformEvent(int event_id)
    {
        switch(event_id)
        {
            case 1:
                {
                    PT2.sound_g.PlayGlobalUncommonSfx("p1_anuri_gate_opening", 1.0f, 1.0f, 2);
                }
            break;

            case 2:
                {
                    // Starts a positional sound at the door and keeps its handle.
                    _sfx_index = PT2.sound_g.PlayCommonSfx(9, _transform.position, 1.0f, 0.0f, 1.0f, 0.0f);
                }
            break;

            case 3:
                {
                    PT2.sound_g.PlayGlobalCommonSfx(7, 1.0f, 1.0f, 2);
                    // Stops the sound from event 2, so event 3 should follow event 2 in the
                    // animation.
                    PT2.sound_g.StopSfx(_sfx_index);
                }
            break;
        }
    }
}
