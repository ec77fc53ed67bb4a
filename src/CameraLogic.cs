// The game camera on "MainCam" (PT2.camera_control): follows Gale, shakes, kicks, rotates, pans and zooms.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every frame the view sits at a base position (the followed target, clamped and blended) plus
/// shake, kick and pan offsets. Rotation and zoom act on the transform and camera directly.
/// </summary>
public class CameraLogic : MonoBehaviour
{
    public enum CAMERA_BEHAVIOR { FOLLOW_GALE, FOCUS_POINT, FOLLOW_NPC }

    const float SMOOTH_TIME = 0.5f;                     // smooth transitions between followed things
    const float ZOOM_TIME = 0.25f;                      // ZoomSimple
    static readonly float[] ZOOM_LEVELS = { 1f, 2f };   // magnifications of the camera's starting orthographicSize

    public Transform _transform;
    public int _curr_camera_config;
    public Dictionary<int, Bounds> camera_configs = new Dictionary<int, Bounds>();  // filled by the room: uid -> area the view stays in

    Camera _camera;
    CAMERA_BEHAVIOR _behavior = CAMERA_BEHAVIOR.FOLLOW_GALE;
    Transform _gale_transform;
    Transform _npc_transform;
    Transform _steal_transform;
    float _steal_time_left;
    bool _was_directing;
    string _room_name;

    Vector2 _base_pos;          // where the camera looks, before the effects
    /// <summary>
    /// This is what LateUpdate wrote last, so any difference means another script moved the camera.
    /// </summary>
    Vector3 _last_set_pos;
    float _z;
    Vector2 _blend_from;
    float _blend_time, _blend_duration;

    // effects
    float _shake_intensity, _shake_last_t = -1f;
    int _shake_interval, _shake_xy, _shake_frames, _shake_dir;
    Vector2 _shake_offset;
    Vector2 _kick, _kick_offset;
    float _rotate_angle, _rotate_oscillations;
    Vector2 _pan_from, _pan_to, _pan_offset;

    float _base_size;
    int _zoom_level;

    void Awake()
    {
        _transform = transform;
        _camera = GetComponent<Camera>();
        _base_size = _camera.orthographicSize;
        _base_pos = _transform.position;
        _z = _transform.position.z;
        _last_set_pos = _transform.position;
    }

    void LateUpdate()
    {
        // Gale may not exist yet at Awake, so she is picked up here once she does.
        if (_gale_transform == null && PT2.gale_script != null) {
            _gale_transform = PT2.gale_script.GetTransform();
        }

        // a new room: take Gale up again there (a pan to Gale, if any, has already begun)
        if (LevelBuildLogic.level_name != _room_name) {
            // ActionPanCameraToGale sets the room name itself, so this block skips its pan instead
            // of wiping it.
            _room_name = LevelBuildLogic.level_name;
            _pan_from = _pan_to = _pan_offset = Vector2.zero;
            RefindGale();
        }

        // a finished cutscene hands the camera back to Gale
        bool directing = PT2.director != null && PT2.director.is_directing;
        // This acts only on the frame directing stops, so a target picked by the cutscene does not
        // outlast it.
        if (_was_directing && !directing && _behavior != CAMERA_BEHAVIOR.FOLLOW_GALE) {
            ChangeCameraBehavior(CAMERA_BEHAVIOR.FOLLOW_GALE, null);
        }
        _was_directing = directing;

        // A stolen focus beats every behavior until its time runs out, then blends back from where
        // it looked.
        if (_steal_transform != null) {
            _steal_time_left -= Time.deltaTime;
            if (_steal_time_left <= 0f) {
                _steal_transform = null;
                _StartBlend(SMOOTH_TIME);
            }
        }

        if (_behavior == CAMERA_BEHAVIOR.FOCUS_POINT && _steal_transform == null) {
            // a script action places the camera itself
            if (_transform.position != _last_set_pos) {
                _base_pos = _transform.position;
            }
        } else {
            Transform followed = _steal_transform != null ? _steal_transform : (_behavior == CAMERA_BEHAVIOR.FOLLOW_NPC ? _npc_transform : _gale_transform);
            if (followed != null) {
                Vector2 goal = _ClampToConfig(followed.position);
                // A zero duration means no blend, since _blend_time is never below zero. Example:
                // duration 0.5 s and 0.25 s in gives t = 0.5 before easing, toward a goal that
                // keeps moving.
                if (_blend_time < _blend_duration) {
                    _blend_time += Time.deltaTime;
                    goal = Vector2.Lerp(_blend_from, goal, GL.EQ_EaseOutQuad(Mathf.Min(_blend_time / _blend_duration, 1f)));
                }
                _base_pos = goal;
            }
        }

        // Effects stay out of _base_pos, so they never pile up from frame to frame.
        Vector2 pos = _base_pos + _shake_offset + _kick_offset + _pan_offset;
        _transform.position = new Vector3(pos.x, pos.y, _z);
        _last_set_pos = _transform.position;
    }

    Vector2 _ClampToConfig(Vector2 pos)
    {
        Bounds area;
        // A uid with no area leaves the position unclamped.
        if (!camera_configs.TryGetValue(_curr_camera_config, out area)) {
            return pos;
        }
        float half_h = _camera.orthographicSize;
        // Example: size 5 on a 1920x1080 screen gives half_w 8.89, so an area 12 wide (under
        // 17.78) holds x at its center. The current size is used, so zooming changes the clamp.
        float half_w = half_h * Screen.width / Screen.height;
        Vector3 min = area.min, max = area.max;
        pos.x = (max.x - min.x < 2f * half_w) ? area.center.x : Mathf.Clamp(pos.x, min.x + half_w, max.x - half_w);
        pos.y = (max.y - min.y < 2f * half_h) ? area.center.y : Mathf.Clamp(pos.y, min.y + half_h, max.y - half_h);
        return pos;
    }

    void _StartBlend(float duration)
    {
        _blend_from = _base_pos;
        _blend_time = 0f;
        _blend_duration = duration;
    }

    // duration in seconds; intensity in units; shake_interval: frames per step; xy_x_y: 0 both axes, 1 x only, 2 y only
    public void ActionShake(float duration, float intensity, int shake_interval = 2, int xy_x_y = 0)
    {
        _shake_intensity = intensity;
        // The interval is at least 1, so the modulo below never divides by zero.
        _shake_interval = Mathf.Max(1, shake_interval);
        _shake_xy = xy_x_y;
        _shake_frames = 0;
        _shake_last_t = -1f;
        // The tween serves only as a clock from 0 to 1, and the offset is reset when it ends.
        LeanTween.value(gameObject, __ShakeTween, 0f, 1f, duration).setOnComplete(__ShakeDone);
    }

    void __ShakeTween(float time_in_tween)
    {
        // A repeated tween value, as when time stands still, is not counted as a frame.
        if (time_in_tween == _shake_last_t) {
            return;
        }
        _shake_last_t = time_in_tween;
        if (_shake_frames++ % _shake_interval != 0) {
            return;
        }

        _shake_dir++;
        float s = _shake_intensity;
        if (_shake_xy == 0) {
            // The steps cycle +x, -x, +y, -y, rest. _shake_dir carries over between shakes, so a
            // new one can start mid-cycle.
            Vector2[] steps = { new Vector2(s, 0f), new Vector2(-s, 0f), new Vector2(0f, s), new Vector2(0f, -s), Vector2.zero };
            _shake_offset = steps[_shake_dir % 5];
        } else {
            int step = _shake_dir % 3;
            float amt = step == 0 ? s : (step == 1 ? -s : 0f);
            _shake_offset = _shake_xy == 1 ? new Vector2(amt, 0f) : new Vector2(0f, amt);
        }
    }

    void __ShakeDone()
    {
        _shake_offset = Vector2.zero;
    }

    // jolts the camera by kick, then eases it back over duration
    public void ActionKick(Vector2 kick, float duration)
    {
        _kick = kick;
        _kick_offset = kick;
        // The scale runs from 1 to 0, so the offset ends at zero without a completion handler.
        LeanTween.value(gameObject, __KickTween, 1f, 0f, duration).setEase(LeanTweenType.easeOutQuad);
    }

    void __KickTween(float amount)
    {
        _kick_offset = _kick * amount;
    }

    // rocks the camera around z: up to angle degrees, oscillations swings, dying out to 0 over duration
    public void ActionRotate(float angle, float duration, float oscillations = 1f, bool rotate_clockwise = false)
    {
        _rotate_angle = rotate_clockwise ? -angle : angle;
        _rotate_oscillations = oscillations;
        LeanTween.value(gameObject, __RotateTween, 0f, 1f, duration);
    }

    void __RotateTween(float time_in_tween)
    {
        // Example: angle 10 with one oscillation at t = 0.25 gives 10 * 0.75 * sin(pi/2) = 7.5
        // degrees. At t = 1 the angle is forced to 0, since sin is not zero there for a fractional
        // count.
        float z = _rotate_angle * (1f - time_in_tween) * Mathf.Sin(2f * Mathf.PI * _rotate_oscillations * time_in_tween);
        _transform.eulerAngles = new Vector3(0f, 0f, time_in_tween >= 1f ? 0f : z);
    }

    // looks at target for duration seconds, then goes back to what it followed
    public void ActionStealFocus(Transform target, float duration)
    {
        // ChangeCameraBehavior, SwitchCameraConfig and RefindGale end a stolen focus early.
        _steal_transform = target;
        _steal_time_left = duration;
        _StartBlend(SMOOTH_TIME);
    }

    // PT2.LoadLevel: the camera drifts on by pan_amount while the screen fades out (it stays there until the new room)
    public void ActionPanCameraAway(Vector3 pan_amount, float duration, LeanTweenType ease)
    {
        // Starting from the current offset lets a second pan go on from where the first stopped.
        // There is no completion handler, so the offset holds until the room changes.
        _pan_from = _pan_offset;
        _pan_to = pan_amount;
        LeanTween.value(gameObject, __PanTween, 0f, 1f, duration).setEase(ease);
    }

    // PT2.LoadLevel: in the new room the camera comes in from start_position onto Gale
    public void ActionPanCameraToGale(Vector3 start_position, float duration, LeanTweenType ease)
    {
        _room_name = LevelBuildLogic.level_name;
        RefindGale();
        // RefindGale has just snapped the base onto Gale, so this offset puts the view exactly at
        // start_position. Example: start (0,0) with Gale clamped at (10,4) gives offset (-10,-4),
        // which is tweened to zero.
        _pan_from = _pan_offset = (Vector2)start_position - _base_pos;
        _pan_to = Vector2.zero;
        LeanTween.value(gameObject, __PanTween, 0f, 1f, duration).setEase(ease).setOnComplete(__PanDone);
    }

    void __PanTween(float time_in_tween)
    {
        _pan_offset = Vector2.Lerp(_pan_from, _pan_to, time_in_tween);
    }

    void __PanDone()
    {
        _pan_offset = Vector2.zero;
    }

    public void ChangeCameraBehavior(CAMERA_BEHAVIOR new_behavior, Transform target)
    {
        _steal_transform = null;
        // Following no one, or following Gale as an NPC, is treated as following Gale.
        if (new_behavior == CAMERA_BEHAVIOR.FOLLOW_NPC && (target == null || target == _gale_transform)) {
            new_behavior = CAMERA_BEHAVIOR.FOLLOW_GALE;
        }
        _behavior = new_behavior;
        _npc_transform = new_behavior == CAMERA_BEHAVIOR.FOLLOW_NPC ? target : null;
        if (new_behavior == CAMERA_BEHAVIOR.FOCUS_POINT) {
            // There is no blend here, since LateUpdate takes the base from wherever scripts put
            // the transform.
            _blend_duration = 0f;
        } else {
            _StartBlend(SMOOTH_TIME);
        }
    }

    // transition_type: 0 instant, 1 smooth; force re-applies the same config; transition_frames (FixedUpdate frames) overrides the smooth time
    public void SwitchCameraConfig(int uid, int transition_type, bool force = false, int transition_frames = -1)
    {
        if (uid == _curr_camera_config && !force && _behavior == CAMERA_BEHAVIOR.FOLLOW_GALE && _steal_transform == null) {
            return;
        }
        _curr_camera_config = uid;
        _behavior = CAMERA_BEHAVIOR.FOLLOW_GALE;
        _npc_transform = _steal_transform = null;
        if (transition_type == 1) {
            // Example: 30 frames at a fixedDeltaTime of 0.02 s give a 0.6 s blend.
            _StartBlend(transition_frames > 0 ? transition_frames * Time.fixedDeltaTime : SMOOTH_TIME);
        } else {
            _blend_duration = 0f;
        }
    }

    // level indexes ZOOM_LEVELS; custom_zoom > 0 is a magnification of its own; neither goes back to level 0
    public void ForceZoom(int level, float time_to_zoom, float custom_zoom)
    {
        float zoom;
        if (custom_zoom > 0f) {
            zoom = custom_zoom;
        } else {
            // A custom zoom leaves _zoom_level untouched, so ZoomSimple and __RestoreZoom go on
            // from the last level.
            _zoom_level = (level >= 0 && level < ZOOM_LEVELS.Length) ? level : 0;
            zoom = ZOOM_LEVELS[_zoom_level];
        }
        // More magnification means a smaller size: base 5 at zoom 2 gives 2.5.
        _ZoomTo(_base_size / zoom, time_to_zoom, LeanTweenType.easeOutQuad);
    }

    // the player's zoom button: toggles between the normal view and the close one
    public void ZoomSimple()
    {
        _zoom_level = (_zoom_level + 1) % ZOOM_LEVELS.Length;
        _ZoomTo(_base_size / ZOOM_LEVELS[_zoom_level], ZOOM_TIME, LeanTweenType.easeOutQuad);
    }

    // zooms in while the screen fades out to a map location, then puts the zoom back behind the black screen
    public void MapZoom(float duration)
    {
        // The restore goes to the current level's size, not to the size this tween started from.
        LeanTween.value(gameObject, __ZoomTween, _camera.orthographicSize, _camera.orthographicSize * 0.5f, duration)
            .setEase(LeanTweenType.easeInQuad).setOnComplete(__RestoreZoom);
    }

    void _ZoomTo(float size, float duration, LeanTweenType ease)
    {
        // A zero or negative duration applies the size at once.
        if (duration <= 0f) {
            _camera.orthographicSize = size;
            return;
        }
        LeanTween.value(gameObject, __ZoomTween, _camera.orthographicSize, size, duration).setEase(ease);
    }

    void __ZoomTween(float size)
    {
        _camera.orthographicSize = size;
    }

    void __RestoreZoom()
    {
        _camera.orthographicSize = _base_size / ZOOM_LEVELS[_zoom_level];
    }

    // takes Gale up again (after she is moved or swapped) and snaps onto her
    public void RefindGale()
    {
        if (PT2.gale_script != null) {
            _gale_transform = PT2.gale_script.GetTransform();
        }
        _behavior = CAMERA_BEHAVIOR.FOLLOW_GALE;
        _npc_transform = _steal_transform = null;
        // This snaps onto Gale rather than blending.
        _blend_duration = 0f;
        if (_gale_transform != null) {
            _base_pos = _ClampToConfig(_gale_transform.position);
        }
    }
}
