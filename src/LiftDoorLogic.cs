/*
 * Moves a door or elevator platform between a list of stops when puzzle messages arrive, sliding
 * it at a fixed speed each physics step. InitializeLiftDoor parses the stops and uses a graphic
 * profile to choose sprites, collider size and elevator mode. Activate picks the next stop and
 * starts motion. FixedUpdate advances the lift, pausing while a player, enemy or liftable object
 * blocks its path, and an elevator also carries whatever rides on top or stands in front. Bind
 * attaches a named switch collider, which then travels with the lift and has its own riders
 * carried. Awake must run before InitializeLiftDoor, and InitializeLiftDoor before Activate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("bc!/common/puzzle_elements/lift_door")]
public class LiftDoorLogic : MonoBehaviour, IPuzzleElement
{
    // Components
    SpriteRenderer _back_sprite;
    SpriteRenderer _front_sprite;
    Transform _back_graphic_transform;
    Transform _front_graphic_transform;
    Transform _transform;
    BoxCollider2D _bc;
    BoxCollider2D _my_hitswitch;
    TerrainLogic _terrain;
    LoopingAudioLogic _my_looping_audio;

    // Settings
    int _profile;
    int _puzzle_id;
    Vector3 _goal_pos;
    Vector2 _velocity;
    float _spd;
    bool _is_moving;
    float _dist_to_goal;
    /// <summary>
    /// Flat x,y pairs: stop i is x = _locations[2i], y = 127 - _locations[2i+1]. Six values
    /// therefore give three stops, and an odd trailing value is never used.
    /// </summary>
    float[] _locations;
    /// <summary>
    /// Counts stops (pairs), not raw floats.
    /// </summary>
    int _location_index;
    int _num_vertical_rays;
    /// <summary>
    /// An elevator carries riders along with it and skips the upward blocking check.
    /// </summary>
    bool _is_elevator;

    void Awake()
    {
        _transform = transform;
        _bc = GetComponent<BoxCollider2D>();
        _terrain = GetComponent<TerrainLogic>();
        //Sprite Renderers
        SpriteRenderer[] temp = GetComponentsInChildren<SpriteRenderer>();
        // At least two child SpriteRenderers are required. The one with the higher sortingOrder
        // becomes the front sprite, and on a tie the second one found does.
        if (temp[0].sortingOrder > temp[1].sortingOrder)
        {
            _front_sprite = temp[0];
            _back_sprite = temp[1];
        }
        else
        {
            _front_sprite = temp[1];
            _back_sprite = temp[0];
        }
        _back_graphic_transform = _back_sprite.transform;
        _front_graphic_transform = _front_sprite.transform;
    }//awake

    public void InitializeLiftDoor(int graphic_profile, int puzzle_id, string locations, float speed, string ql_condition)
    {
        _my_hitswitch = null;
        _profile = graphic_profile;
        _puzzle_id = puzzle_id;
        _is_moving = false;
        _spd = speed;
        string[] location_parse = locations.Split(',');
        _locations = new float[location_parse.Length];
        for (int i = 0; i < _locations.Length; i++)
        {
            // Invariant culture makes "2.5" parse the same under any locale. An entry that is not
            // a number makes float.Parse throw.
            _locations[i] = float.Parse(location_parse[i], System.Globalization.CultureInfo.InvariantCulture);
        }
        // A true save condition starts the lift at its second stop and snaps it there. Otherwise
        // it stays where it was placed, and stop 0 is only the nominal current stop.
        if (PT2.save_file.QL_EvaluateExpression(ql_condition))
        {
            _location_index = 1;
            // Stored y is measured down from 127, so a stored 7 puts the lift at y = 120.
            _transform.position = new Vector3(_locations[(2 * _location_index)], 127.0f - _locations[(2 * _location_index) + 1], 0.0f);
        }
        else
        {
            _location_index = 0;
        }
        // Only profile -3 rotates a sprite, so both rotations are cleared first.
        _back_graphic_transform.eulerAngles = _front_graphic_transform.eulerAngles = Vector3.zero;
        switch (_profile)
        {
            // An elevator drawn with the vertical sprite turned 90 degrees on a 5x1 collider.
            case -3:                
                _is_elevator = true;
                _back_sprite.enabled = false;
                _front_sprite.enabled = true;
                _front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[30];
                _bc.size = new Vector2(5.0f, 1.0f);
                _front_graphic_transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
                _front_graphic_transform.localPosition = _back_graphic_transform.localPosition = Vector2.zero;
                this._terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                break;
            // Vertical doors. -4 and -2 differ only in sprite and collider width.
            case -4:
            case -2:
                _is_elevator = false;
                _back_sprite.enabled = false;
                _front_sprite.enabled = true;
                if (_profile == -4)
                {
                    _front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[31];
                    _bc.size = new Vector2(1.5f, 5.0f);
                }
                else
                {
                    _front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[30];
                    _bc.size = new Vector2(1.0f, 5.0f);
                }
                _front_graphic_transform.localPosition = _back_graphic_transform.localPosition = Vector2.zero;
                this._terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                break;
            case -1:
                _is_elevator = false;
                _back_sprite.enabled = true;
                _front_sprite.enabled = false;
                _back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[21];
                _bc.size = new Vector2(1.0f, 4.0f);
                _front_graphic_transform.localPosition = _back_graphic_transform.localPosition = Vector2.zero;
                this._terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                break;
            case 0:
                _is_elevator = true;
                _back_sprite.enabled = true;
                _front_sprite.enabled = true;
                _back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[1];
                _front_sprite.sprite = PT2.sprite_lib.puzzle_sprites[2];
                _bc.size = new Vector2(5.0f, 1.0f);
                _front_graphic_transform.localPosition = new Vector2(0.0f, 0.5f);
                _back_graphic_transform.localPosition = Vector2.zero;
                this._terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                break;
            case 1:
                _is_elevator = false;
                _back_sprite.enabled = true;
                _front_sprite.enabled = false;
                _back_sprite.sprite = PT2.sprite_lib.puzzle_sprites[0];
                _bc.size = new Vector2(1.0f, 4.0f);
                _front_graphic_transform.localPosition = _back_graphic_transform.localPosition = Vector2.zero;
                this._terrain._hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
                break;
            // Only a looping sound that follows the lift is set up. Sprites, collider size,
            // elevator flag and hurt material keep their previous values.
            case 200:
                _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
                _my_looping_audio.Follow(_transform);
                _my_looping_audio.SetUp(false, 0, "flysentry_fly", true, 1.0f, 0.95f, 1.0f, 40.0f, true);
                break;
        }//switch graphic profile
        // Ray count scales with collider width: 5 gives ceil(12.5) = 13, 1.5 gives 4, and 1 gives
        // 3.
        _num_vertical_rays = Mathf.CeilToInt(_bc.size.x * 2.5f);
    }//initialize

    public void Activate(PUZZLE_MSG new_message)
    {
        if (new_message == PUZZLE_MSG.ACTIVATE)
        {
            _location_index++;
            // Wraps past the last stop: with three stops the index goes 1, 2, 0.
            if (_location_index >= (_locations.Length / 2))
            {
                _location_index = 0;
            }
        }//activate
        else if (new_message == PUZZLE_MSG.FLIP_ON)
        {
            DebugTexter.Inform("LIFTDOOR Received FLIPON : " + _location_index, "ffffff");
            // Already at the stop: return without restarting motion or playing sound.
            if (_location_index == 1)
            {
                return;
            }
            _location_index = 1;
        }//on
        else if (new_message == PUZZLE_MSG.FLIP_OFF)
        {
            DebugTexter.Inform("LIFTDOOR Received FLIPFF : " + _location_index, "ffffff");
            if (_location_index == 0)
            {
                return;
            }
            _location_index = 0;
        }//off
        else
        {
            // Any other message throws.
            throw new System.Exception("LiftDoor can only work with three types of PUZZLE_MSGs! (ACTIVATE, FLIP_OFF, FLIP_ON)");
        }
        DebugTexter.Inform("DOING WORK! " + _location_index, "ffffff");
        _goal_pos = new Vector3(_locations[(2 * _location_index)], 127.0f - _locations[(2 * _location_index) + 1], 0.0f);
        // Direction from GL.M_Vector2MakeSum1 scaled by _spd, computed once per Activate and held
        // constant during the move.
        this._velocity = GL.M_Vector2MakeSum1((Vector2)(_goal_pos - _transform.position)) * this._spd;
        // A seed large enough that the overshoot test cannot trip on the first step. A goal more
        // than 99 units away would make the lift snap there at once.
        this._dist_to_goal = 99.0f;
        this._is_moving = true;
        this._JuiceAndSfx(this._is_moving);
    }//LiftDoor

    public void FixedUpdate()
    {
        if (!_is_moving)
        {
            return;
        }
        float current_dist = Vector2.Distance(_transform.position, this._goal_pos);
        // Stops when the distance grew since the last step (the lift passed the goal) or is under
        // 0.1. It then snaps exactly onto the goal so no error is carried over.
        if (_dist_to_goal < current_dist || current_dist < 0.1f)
        {
            _is_moving = false;
            _JuiceAndSfx(this._is_moving);
            _transform.position = this._goal_pos;
            return;
        }
        // Recorded before the blocking checks, so a paused step keeps the same distance and is not
        // mistaken for overshoot.
        _dist_to_goal = current_dist;
        // Inside FixedUpdate, Time.deltaTime is the fixed step length.
        Vector2 movement = this._velocity * Time.deltaTime;
        //Down
        if (_velocity.y < 0.0f)
        {
            // Rays reach 0.25 below the bottom edge. Any player, enemy or liftable hit makes the
            // lift skip this step and wait in place until the space clears.
            RaycastHit2D ray_hit = GL.C_CastMultiRays(
                GL.C_GetBoxCorner(this._bc, false, false), 
                GL.C_GetBoxCorner(_bc, true, false), 
                new Vector2(0.0f, -0.25f), GL.mask_PLAYER_ENEMY_LIFTABLE, this._num_vertical_rays);
            if (ray_hit)
            {
                return;
            }
        }
        //up
        if (!this._is_elevator && _velocity.y > 0.0f)
        {
            // Non-elevators also wait when something is just above. Elevators skip this check and
            // push riders up with them below.
            RaycastHit2D ray_hit = GL.C_CastMultiRays(
                GL.C_GetBoxCorner(this._bc, false, true),
                GL.C_GetBoxCorner(_bc, true, true),
                new Vector2(0.0f, 0.25f),
                GL.mask_PLAYER_ENEMY_LIFTABLE, this._num_vertical_rays);
            if (ray_hit)
            {
                return;
            }
        }//up 

        if (this._is_elevator)
        {
            if (this._my_hitswitch != null)
            {
                // Riders on the bound switch's top are moved, then riders on the lift's own top.
                // The lift moves only after its riders.
                _MoveStuffOnTop(movement, GL.C_GetBoxCorner(this._my_hitswitch, false, true, 0.1f, 0.0f), GL.C_GetBoxCorner(this._my_hitswitch, true, true, 0.1f, 0.0f));
            }
            _MoveStuffOnTop(movement, GL.C_GetBoxCorner(this._bc, false, true, 0.0f, 0.0f), GL.C_GetBoxCorner(this._bc, true, true, 0.0f, 0.0f));
            if (movement.x != 0.0f)
            {
                _MoveStuffSideways(movement);
            }
        }

        _transform.Translate(movement);
    }//fixed update

    /// <summary>
    /// Start/stop feedback per profile. Profiles 0 and 1 are silent, and 200 drives the looping
    /// sound that only that profile creates in InitializeLiftDoor.
    /// </summary>
    void _JuiceAndSfx(bool is_moving)
    {
        switch (this._profile)
        {
            case -4:
            case -3:
            case -2:
            case -1:
                if (is_moving)
                {
                    PT2.sound_g.PlayCommonSfx(9, this._transform.position, 1.0f, 0.4f, 1.0f, 0.0f);
                }
                else
                {
                    PT2.juicer.J_ShakeZero(this._back_sprite.transform, 0.125f, 0.03125f);
                    PT2.sound_g.PlayCommonSfx(7, this._transform.position, 1.0f, 0.5f, 1.0f, 0.0f);
                }
                break;
            case 0:
                break;
            case 1: 
                break;
            case 200:
                if (is_moving)
                {
                    this._my_looping_audio.Play();
                }
                else
                {
                    this._my_looping_audio.Stop();
                }
                break;
        }
    }//juice and sfx

    // ===================================
    // =========  ON TOP MOVER ===========
    // ===================================

    void _MoveStuffOnTop(Vector2 movement, Vector2 top_left, Vector2 top_right)
    {
        // Each grabbed object moves by the same step. Liftable-layer objects are moved by a direct
        // Translate, others through their Mover2 if they have one, and anything with neither stays
        // put. The HashSet lists each object once per call.
        HashSet<GameObject> things_on_top = GL.C_RecursiveGrab(top_left, top_right, new Vector2(0.0f, 0.25f), GL.mask_PLAYER_ENEMY_LIFTABLE, 2.5f, 8);
        foreach (GameObject other_thing in things_on_top)
        {
            if (other_thing.layer == GL.num_layer_LIFTABLE)
            {
                other_thing.transform.Translate(movement);     
            }
            else
            {
                Mover2 mover = other_thing.GetComponent<Mover2>();
                if (mover != null)
                {
                    mover.OutsideForceMove(movement);
                }
            }
        }
    }//move on top

    void _MoveStuffSideways(Vector2 movement)
    {
        if (movement.x == 0.0f)
        {
            return;
        }
        Vector2 corner_top;
        Vector2 corner_bottom;
        Vector2 ray_push_line;
        // Scans from the leading side: the right edge when moving right, the left edge when moving
        // left, with rays 0.25 ahead.
        if (movement.x > 0.0f)
        {
            corner_top = GL.C_GetBoxCorner(this._bc, true, true, 0.0f, 0.1f); ;
            corner_bottom = GL.C_GetBoxCorner(this._bc, true, false, 0.0f, 0.1f); ;
            ray_push_line = new Vector2(0.25f, 0.0f);
        }
        else
        {
            corner_top = GL.C_GetBoxCorner(this._bc, false, true, 0.0f, 0.1f); 
            corner_bottom = GL.C_GetBoxCorner(this._bc, false, false, 0.0f, 0.1f); ;
            ray_push_line = new Vector2(-0.25f, 0.0f);
        }//which side ray origins
        HashSet<GameObject> things_ahead = GL.C_RecursiveGrab(corner_top, corner_bottom, ray_push_line, GL.mask_PLAYER_ENEMY_LIFTABLE, 2.5f, 8);
        foreach (GameObject other_thing in things_ahead)
        {
            if (other_thing.layer == GL.num_layer_LIFTABLE)
            {
                other_thing.transform.Translate(movement);
            }
            else
            {
                Mover2 mover = other_thing.GetComponent<Mover2>();
                if (mover != null)
                {
                    mover.OutsideForceMove(movement);
                }
            }
        }
    }//move sideways

    // ====================================
    // =========== BINDING ================
    // ====================================
    public void Bind(string binding_hitswitch_name)
    {
        // Looks the switch up by name. Parenting it to the lift makes it ride along, and storing
        // its collider lets FixedUpdate carry riders standing on it.
        BoxCollider2D match = PT2.director.name_transform_map[binding_hitswitch_name].GetComponent<BoxCollider2D>();
        match.transform.parent = this._transform;
        _my_hitswitch = match;
    }//bind
}
