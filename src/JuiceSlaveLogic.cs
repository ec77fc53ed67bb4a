/*
 * Plays one short visual effect at a time: a scale, rotation, shake, color, light, burn-particle,
 * animated-tile or delayed-instruction effect. Each Set method stores its settings in shared
 * fields and starts a LeanTween value tween (or delayed call), whose callback applies the effect
 * on every update. Update runs a countdown set a little longer than the tween. When it expires,
 * Update puts some targets back to their rest state and then recycles this gameObject. The fields
 * change meaning from one kind to another, so a second Set call on the same instance overwrites
 * the first one's state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class JuiceSlaveLogic : MonoBehaviour
{
	// VARIABLES	

    Transform _target_transform;
    SpriteRenderer _target_sprite;
    DPSpritePalette _palette_sprite;
    Light _my_light;


    float _real_time_duration;
    /// <summary>
    /// Holds a different value for each kind: the sine or rotation amplitude, the shake offset, the
    /// starting x scale, the light intensity, the lerp iteration count, the seconds between burn
    /// particles, or the last tile index.
    /// </summary>
    float _stretch_amt;
    /// <summary>
    /// Also reused: the decay end value, the starting y scale, the last shake tween value, the
    /// burst target range, the spark span, the degrees to rotate, or the burn time already emitted
    /// for.
    /// </summary>
    float _tween_end_time = 4f;
    bool _bool_val_a;
    /// <summary>
    /// Scale or shake axis mode, clockwise flag (1) for back-and-forth rotation, or frames per
    /// color toggle.
    /// </summary>
    int _xy_orient;
    /// <summary>
    /// Counts accepted tween callbacks for shake and flash; for animated tiles it is the index of
    /// the last tile already handled.
    /// </summary>
    int _wait_frames;
    /// <summary>
    /// Step counter that picks the shake offset or flash color; for animated tiles it holds the
    /// animation id instead.
    /// </summary>
    int _dir;
    /// <summary>
    /// Rest position, rotation or scale, the target scale for a scale shift, or the burn area (z is
    /// 0).
    /// </summary>
    Vector3 _anchor;
    TWEEN_KIND _tween_kind;

    Color _flash_color;
    Color _misc_color;
    /// <summary>
    /// Stored instruction string: the tile id list, the delayed instruction, or the burn color.
    /// </summary>
    string _anim_instruction;
    /// <summary>
    /// True means scaled game time; false pairs unscaled time in Update with setUseEstimatedTime on
    /// the tween.
    /// </summary>
    bool _time_dependent;
    

    void Update() {
        // Counts down with the same clock the tween uses, so a paused time scale does not end an
        // unscaled effect early.
        _real_time_duration -= _time_dependent ? Time.deltaTime : Time.unscaledDeltaTime; 

        // Each Set call adds 0.1 to 0.2 s to the tween length, so cleanup comes after the tween's
        // last callback.
        if (_real_time_duration > 0) {
            return;
        }


        // Only these kinds are put back at the end; the scale, lerp, full-rotation, burn and tile
        // kinds keep whatever the last callback set.
        switch (_tween_kind) {
            case TWEEN_KIND.SHAKE_TWEEN:
            if (_target_transform != null && _target_transform.gameObject.activeInHierarchy) {
                _target_transform.localPosition = _anchor;
            }
            break;

            case TWEEN_KIND.COLOR_FLASH_TWEEN:
            if (_target_sprite != null && _target_sprite.gameObject.activeInHierarchy) {
                if (_palette_sprite != null) {
                    _palette_sprite.color = _misc_color;
                }
                else {
                    _target_sprite.color = _misc_color;
                }
            }    
            break;

            case TWEEN_KIND.BURST_LIGHT_TWEEN:
            case TWEEN_KIND.SPARK_LIGHT_TWEEN:
            if (_my_light != null) {
                // Gives the light back through Recycle and drops the reference, so it is not
                // released twice.
                _my_light.Recycle();
                _my_light = null;    
            }
            break;

            case TWEEN_KIND.ROTATE_BACK_FORTH_TWEEN:
            if (_target_transform != null && _target_transform.gameObject.activeInHierarchy) {
                _target_transform.localEulerAngles = _anchor;
            }
            break;
        }


        // Recycles this effect object itself; most tweens are attached to the target's gameObject
        // rather than to this one.
        this.gameObject.Recycle();
    }

    public void SetAlphaTilesTween(Color new_alpha_color, float duration) {
        _time_dependent = true;
        _real_time_duration = duration + 0.1f;
        _tween_kind = TWEEN_KIND.ALPHA_TILE_TWEEN;
        _misc_color = new_alpha_color;

        // Starts from the layer's current color and lerps to the requested color over the tween.
        _flash_color = PT2.light_eng.top_tile_layer.color;
        LTDescr tween = LeanTween.value(gameObject, __ChangeTileAlphaTween, 0, 1, duration);
    }

    public void SetColorAlphaLerpTween(SpriteRenderer sprite, bool using_palette_material, Color from_color, Color to_color, float duration, float add_initial_delay, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null, bool time_dependent = true, bool go_back_and_forth = false, float iterations = 1f) {
        _time_dependent = time_dependent;
        _real_time_duration = duration + add_initial_delay + 0.15f;
        // The kind only records the timing mode; Update resets neither kind.
        _tween_kind = _time_dependent ? TWEEN_KIND.ALPHA_COLOR_TILE_SPRITE_TWEEN : TWEEN_KIND.ALPHA_COLOR_TWEEN;
        _bool_val_a = go_back_and_forth;
        // Number of back-and-forth cycles; only read when go_back_and_forth is set.
        _stretch_amt = iterations;
        
        _flash_color = from_color;
        _misc_color = to_color;
        this._target_sprite = sprite;
        // If the palette component is requested but absent, GetComponent gives null and the plain
        // sprite color is used.
        this._palette_sprite = using_palette_material ? _target_sprite.GetComponent<DPSpritePalette>() : null;
        _target_transform = sprite.transform;

        LTDescr tween = LeanTween.value(sprite.gameObject, __AlphaColorLerpTween, 0f, 1f, duration).setEase(tween_type);

        if (add_initial_delay > 0f) {
            tween.setDelay(add_initial_delay);   
        }

        if (!_time_dependent) {
            // Makes the tween run on unscaled time, matching the countdown in Update.
            tween.setUseEstimatedTime(true);
        }
        

        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }
    }

    public void SetScaleShiftTween(Transform target_transform, Vector3 new_scale_value, float duration, float add_initial_delay = 0f, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null, bool time_dependent = true) {
        _time_dependent = time_dependent;
        _real_time_duration = duration + add_initial_delay + 0.15f;
        _tween_kind = _time_dependent ? TWEEN_KIND.XY_SCALE_SHIFT_TWEEN : TWEEN_KIND.SCALE_BURST_TWEEN;
        this._target_transform = target_transform;
        _anchor = new_scale_value;

        // Records the current x and y scale as the start of the interpolation, reusing two float
        // fields.
        _stretch_amt = target_transform.localScale.x;
        _tween_end_time = target_transform.localScale.y;
        
        LTDescr tween = LeanTween.value(target_transform.gameObject, __ScaleShiftTween, 0f, 1f, duration).setEase(tween_type);

        if (add_initial_delay > 0f) {
            tween.setDelay(add_initial_delay);   
        }

        if (!_time_dependent) {
            tween.setUseEstimatedTime(true);
        }
        
        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }
    }

    public void SetScaleSineTween(Transform target_transform, float real_time_duration, int orientation, float tween_start_time, float tween_end_time, float stretch_amt, bool converge_to_zero, Vector3 base_scale, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null, bool time_dependent = true, float add_initial_delay = 0f) {
        _time_dependent = time_dependent;
        _real_time_duration = real_time_duration + 0.2f;
        _tween_kind = TWEEN_KIND.SCALE_SINE_TWEEN;
        this._target_transform = target_transform;
        _xy_orient = orientation;

        _tween_end_time = tween_end_time;
        _stretch_amt = stretch_amt;
        _bool_val_a = converge_to_zero;
        _anchor = base_scale;

        // The tween value runs from tween_start_time to tween_end_time and is fed into the sine,
        // so a range of 0 to 1 gives one swell.
        LTDescr tween = LeanTween.value(_target_transform.gameObject, __ScaleSineTween, tween_start_time, tween_end_time, real_time_duration).setEase(tween_type);

        if (add_initial_delay > 0f) {
            tween.setDelay(add_initial_delay);   
        }

        if (!time_dependent) {
            tween.setUseEstimatedTime(true);
        }

        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }
    }

    public void SetRotateBackForthTween(Transform target_transform, float real_time_duration, float tween_start_time, float tween_end_time, float rotate_amt, bool rotate_clockwise, bool converge_to_zero, Vector3 anchor_rotation, LeanTweenType tween_type=LeanTweenType.linear, Action complete_callback = null, bool time_dependent = true, float add_initial_delay = 0f) {
        _time_dependent = time_dependent;
        _real_time_duration = real_time_duration + 0.2f;
        _tween_kind = TWEEN_KIND.ROTATE_BACK_FORTH_TWEEN;
        this._target_transform = target_transform;
        _tween_end_time = tween_end_time;
        _stretch_amt = rotate_amt;
        _bool_val_a = converge_to_zero;
        _anchor = anchor_rotation;
        // Stored as 1 for clockwise so __RotateTween can flip the sign.
        _xy_orient = rotate_clockwise ? 1 : 0;

        LTDescr tween = LeanTween.value(_target_transform.gameObject, __RotateTween, tween_start_time, tween_end_time, real_time_duration).setEase(tween_type);

        if (add_initial_delay > 0f) {
            tween.setDelay(add_initial_delay);   
        }

        if (!time_dependent) {
            tween.setUseEstimatedTime(true);
        }
        
        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }
    }

    public void SetRotateTween(Transform target_transform, float degrees_to_rotate, Vector3 anchor_rotation, float real_time_duration = 1, float tween_start_time = 0, float tween_end_time = 1, LeanTweenType tween_type=LeanTweenType.linear, Action complete_callback = null) {
        _time_dependent = true;
        _real_time_duration = real_time_duration + 0.2f;
        _tween_kind = TWEEN_KIND.ROTATE_TWEEN;
        this._target_transform = target_transform;
        // The degree count is kept in _tween_end_time for __FullRotationTween.
        _tween_end_time = degrees_to_rotate;
        _anchor = anchor_rotation;
        // Always uses scaled time and takes no delay.
        LTDescr tween = LeanTween.value(_target_transform.gameObject, __FullRotationTween, tween_start_time, tween_end_time, real_time_duration).setEase(tween_type);

        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }
    }

    public void SetShakeTween(Transform target_transform, float real_time_duration, float shake_intensity, int orientation, Vector3 anchor_point, bool slow_shake, LeanTweenType tween_type=LeanTweenType.linear, float add_initial_delay = 0f, bool time_dependent = true, Action complete_callback = null) {
        _time_dependent = time_dependent;
        _real_time_duration = real_time_duration + 0.1f;
        _tween_kind = TWEEN_KIND.SHAKE_TWEEN;
        this._target_transform = target_transform;
        _stretch_amt = shake_intensity;
        // Starts at -1 so the first callback (value 0 or above) is never mistaken for a repeat.
        _tween_end_time = -1;
        _xy_orient = orientation;
        _bool_val_a = slow_shake;
        _anchor = anchor_point;
        _wait_frames = 0;
        _dir = 0;
        // Tween value only marks progress; the shake pattern comes from counting callbacks.
        LTDescr tween = LeanTween.value(target_transform.gameObject, __ShakeTween, 0f, 1f, real_time_duration).setEase(tween_type);

        if (add_initial_delay > 0f) {
            tween.setDelay(add_initial_delay);   
        }
        
        if (!_time_dependent) {
            tween.setUseEstimatedTime(true);
        }

        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }
    }

    public void SetColorFlashTween(SpriteRenderer sprite, bool using_palette_material, float real_time_duration, Color flash_color, Color restore_color, int color_change_interval, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null) {
        _time_dependent = true;
        _real_time_duration = real_time_duration + 0.1f;
        _tween_kind = TWEEN_KIND.COLOR_FLASH_TWEEN;
        this._target_sprite = sprite;
        this._palette_sprite = using_palette_material ? _target_sprite.GetComponent<DPSpritePalette>() : null;
        _target_transform = sprite.transform;
        this._flash_color = flash_color;
        this._misc_color = restore_color;
        // Stored in _xy_orient and used as a modulo divisor, so it must be positive.
        _xy_orient = color_change_interval;
        _wait_frames = 0;
        _dir = 0;
        LTDescr tween = LeanTween.value(sprite.gameObject, __ColorFlashTween, 0f, 1f, real_time_duration).setEase(tween_type);


        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }    
    }
    
    public void SetBurstLightTween(Vector3 light_position, Color light_color, float initial_light_range, float initial_light_intensity, float intensity_shrink_per_sec, float target_range_size, float z_val, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null) {
        _time_dependent = true;
        // Length is how long the intensity takes to drain; for example, 3 / 1.5 per second gives 2
        // s.
        float effect_duration = initial_light_intensity / intensity_shrink_per_sec;
        _real_time_duration = effect_duration + 0.1f;

        // Releases any light still held, so one instance owns at most one light.
        if (_my_light != null) {
            _my_light.Recycle();
            _my_light = null;    
        }

        _tween_kind = TWEEN_KIND.BURST_LIGHT_TWEEN;
        _stretch_amt = initial_light_intensity;
        _tween_end_time = target_range_size;
        _my_light = PT2.light_eng.RequestBulbLight(light_color, initial_light_range, initial_light_intensity);
        _my_light.transform.position = new Vector3(light_position.x, light_position.y, z_val);


        // Runs from 1 down to 0, so the callback value is the fraction of intensity left.
        LTDescr tween = LeanTween.value(this.gameObject, __BurstLightTween, 1, 0f, effect_duration).setEase(tween_type);

        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }
    }

    public void SetSparkLightTween(Vector3 light_position, Color light_color, float real_time_duration, float tween_start_time, float tween_end_time, float light_range, float light_intensity, float z_val, LeanTweenType tween_type = LeanTweenType.linear, Action complete_callback = null) {
        _time_dependent = true;
        _real_time_duration = real_time_duration + 0.1f;

        if (_my_light != null) {
            _my_light.Recycle();
            _my_light = null;    
        }

        _tween_kind = TWEEN_KIND.SPARK_LIGHT_TWEEN;
        _my_light = PT2.light_eng.RequestBulbLight(light_color, light_range, light_intensity);
        _my_light.transform.position = new Vector3(light_position.x, light_position.y, z_val);
        _stretch_amt = light_intensity;
        // Span of the tween value, used by __SparkLightTween as its decay divisor.
        _tween_end_time = tween_end_time - tween_start_time;


        LTDescr tween = LeanTween.value(this.gameObject, __SparkLightTween, tween_start_time, tween_end_time, real_time_duration).setEase(tween_type);

        if (complete_callback != null) {
            tween.setOnComplete(complete_callback);
        }
    }
    
    public void SetBurnEffect(Transform burn_target, float burn_duration, Vector2 burn_area, float burn_particles_per_second, string color) {
        _time_dependent = true;
        _tween_kind = TWEEN_KIND.BURN_EFFECT;

        _real_time_duration = burn_duration + 0.1f;
        _target_transform = burn_target;
        // The Vector2 area becomes a Vector3 with z 0 and is passed to the particle generator as
        // its spread.
        _anchor = burn_area; 
        // Seconds between particles; for example, 20 per second gives 0.05.
        _stretch_amt = 1f / burn_particles_per_second;
        _anim_instruction = color;
        _tween_end_time = 0;
        // Tween value equals elapsed seconds, because it runs from 0 to burn_duration over
        // burn_duration.
        LTDescr tween = LeanTween.value(burn_target.gameObject, __BurnEffectTween, 0, burn_duration, burn_duration);
    }

        void __BurnEffectTween(float time_in_tween) {
        _time_dependent = true;
        // Emits one particle for each whole interval since the last mark and carries the rest
        // forward. With interval 0.05, mark 0.10 and t 0.23, it emits two particles, moves the
        // mark to 0.20 and leaves 0.03.
        float remainder = time_in_tween - _tween_end_time;
        while (remainder >= _stretch_amt) {
            remainder -= _stretch_amt;
            _tween_end_time += _stretch_amt;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ON_FIRE, _target_transform.position, 0, _anchor, DIRECTION.UP, _anim_instruction, false);
        }
    }


    public void Set_GIS_AnimateTileInOrderOperation(string gis_int_list_string, int anim_id_to_play, float time_for_animation, int type_of_operation = 0, LeanTweenType tween_type = LeanTweenType.linear) {

        _time_dependent = true;
        _real_time_duration = time_for_animation + 0.1f;

        _anim_instruction = gis_int_list_string;
        // Parsed here to act on the first tile at once; the callback re-parses the string when it
        // needs to. The list must hold at least one id.
        int[] tile_ids = PT2.GIS_ParseIntList(gis_int_list_string);

        _wait_frames = 0;
        _dir = anim_id_to_play;
        // Last index; the tween value times this number gives the index reached so far.
        _stretch_amt = tile_ids.Length - 1;


        LeanTween.value(gameObject, __AnimatedTile_InOrderOpTween, 0f, 1f, time_for_animation).setEase(tween_type);

        // 0 plays the given animation id, 1 only re-enables the tiles, and any other value
        // disables them.
        if (type_of_operation == 0) {
            
            _tween_kind = TWEEN_KIND.AT_play_in_order;
            PT2.level_builder.GetControlledAnimTile(tile_ids[0]).enabled = true;
            PT2.level_builder.GetControlledAnimTile(tile_ids[0]).SetInteger(GL.anim, _dir);
        }
        else if (type_of_operation == 1) {
            _tween_kind = TWEEN_KIND.AT_resume;
            PT2.level_builder.GetControlledAnimTile(tile_ids[0]).enabled = true;
        }
        else {
            _tween_kind = TWEEN_KIND.AT_stop;
            PT2.level_builder.GetControlledAnimTile(tile_ids[0]).enabled = false;
        }
    }

    public void SetDelayed_GIS_Instruction(float time_to_execute, string GIS_instruction) {
        _time_dependent = true;
        _tween_kind = TWEEN_KIND.GIS_DELAY;
        _real_time_duration = time_to_execute + 0.1f;
        _anim_instruction = GIS_instruction;
        // Attached to the level builder's gameObject. The countdown outlasts the delay by 0.1 s,
        // so this object stays alive until the call fires.
        LeanTween.delayedCall(PT2.level_builder.gameObject, time_to_execute, __Delayed_GIS_CmdCallback);
    }


    void __ChangeTileAlphaTween(float time_in_tween) {
        PT2.light_eng.top_tile_layer.color = Color.Lerp(_flash_color, _misc_color, time_in_tween);
    }

    void __AlphaColorLerpTween(float time_in_tween) {
        // Checks the transform rather than the sprite; both come from the same sprite in the Set
        // method.
        if (_target_transform == null || _target_transform.gameObject.activeInHierarchy == false) {
            return;
        }

        // Splits 0..1 into _stretch_amt triangle waves. With 2 iterations, t 0.3 gives 0.6 within
        // its segment, which becomes 0.8; t 0.1 gives 0.4; t 1 wraps to 0 and ends on the from
        // color.
        if (_bool_val_a) {
            float diff = 1f / _stretch_amt;
            time_in_tween %= diff;
            time_in_tween *= _stretch_amt;

            if (time_in_tween < 0.5f) {
                time_in_tween *= 2;
            } 
            else {
                time_in_tween = 2 * (1 - time_in_tween);
            }
        }

        if (_palette_sprite != null) {
            _palette_sprite.color = Color.Lerp(_flash_color, _misc_color, time_in_tween);
        }
        else {
            _target_sprite.color = Color.Lerp(_flash_color, _misc_color, time_in_tween);
        }
    }

    void __ScaleShiftTween(float time_in_tween) {
        if (_target_transform == null || _target_transform.gameObject.activeInHierarchy == false) {
            return;
        }

        // Linear interpolation from the start scale to the target; start x 1, target 2 and t 0.25
        // give 1.25. z is always set to 1.
        float new_x_val = (_anchor.x - _stretch_amt) * time_in_tween;
        new_x_val += _stretch_amt;
        float new_y_val = (_anchor.y - _tween_end_time) * time_in_tween;
        new_y_val += _tween_end_time;
        _target_transform.localScale = new Vector3(new_x_val, new_y_val, 1f);
    }


    void __ScaleSineTween(float time_in_tween) {
        if (_target_transform == null || _target_transform.gameObject.activeInHierarchy == false) {
            return;
        }

        float stretch_factor = _stretch_amt;
        // sin(tπ) goes 0, 1, 0 as t goes 0, 0.5, 1; with amplitude 0.2, t 0.5 gives 0.2.
        stretch_factor *= Mathf.Sin(time_in_tween * Mathf.PI);
        if (_bool_val_a) {
            // Decay fades toward zero as t nears the end value; with end 2 and t 1, the factor is
            // 0.5.
            stretch_factor *= (_tween_end_time - time_in_tween) / _tween_end_time;
        }

        // Mode 0 widens x and narrows y by the same amount, mode 1 widens only x, and any other
        // value narrows only y.
        if (_xy_orient == 0) {
            _target_transform.localScale = new Vector3(_anchor.x + stretch_factor, _anchor.y - stretch_factor, _anchor.z);
        }
        else if (_xy_orient == 1) {
            _target_transform.localScale = new Vector3(_anchor.x + stretch_factor, _anchor.y, _anchor.z);
        }
        else {
            _target_transform.localScale = new Vector3(_anchor.x, _anchor.y - stretch_factor, _anchor.z);
        }
    }

    void __RotateTween(float time_in_tween) {
        if (_target_transform == null || _target_transform.gameObject.activeInHierarchy == false) {
            return;
        }

        // Same sine-and-decay shape as __ScaleSineTween, applied as a z angle.
        float z_rot = _stretch_amt;
        z_rot *= Mathf.Sin(time_in_tween * Mathf.PI);
        if (_bool_val_a) {
            z_rot *= (_tween_end_time - time_in_tween) / _tween_end_time;
        }

        if (_xy_orient == 1) {
            z_rot = -z_rot;
        }
       
        // Sets x and y to 0 and does not add the anchor; the anchor is used only by the reset in
        // Update.
        _target_transform.localEulerAngles = new Vector3(0f, 0f, z_rot);
    }

    void __FullRotationTween(float time_in_tween) {
        if (_target_transform == null || _target_transform.gameObject.activeInHierarchy == false) {
            return;
        }

        // Angle is progress times degrees, negated; t 0.5 with 360 degrees gives -180.
        _target_transform.localEulerAngles = new Vector3(0f, 0f, time_in_tween * _tween_end_time * -1);
    }
    
    void __ShakeTween(float time_in_tween) {
        if (_target_transform == null || _target_transform.gameObject.activeInHierarchy == false) {
            return;
        }

        // A callback with the same value as the previous one does not count as a step.
        if (time_in_tween == _tween_end_time) {
            _tween_end_time = time_in_tween; // Prevent for same time inputs.
            return;
        }

        // Frame rates optimizatioooon
        _tween_end_time = time_in_tween;
        _wait_frames++;

        // A slow shake moves on every 4th counted callback; otherwise it moves on every 2nd.
        if (_bool_val_a) {
            if (_wait_frames % 4 != 0) {
                return;
            }
        }
        else {
            if (_wait_frames % 2 != 0) {
                return;
            }
        }

        _dir++;

        // Mode 0 cycles right, left, up, down and rest over five steps; the first step (_dir 1) is
        // left. Mode 1 shakes only horizontally and other values only vertically.
        if (_xy_orient == 0) {
            int dir_test = _dir % 5;

            if (dir_test == 0) {
                _target_transform.localPosition = _anchor + new Vector3(_stretch_amt, 0f, 0f);
            }

            else if (dir_test == 1) {
                _target_transform.localPosition = _anchor + new Vector3(-_stretch_amt, 0f, 0f);
            }

            else if (dir_test == 2) {
                _target_transform.localPosition = _anchor + new Vector3(0f, _stretch_amt, 0f);
            }
            
            else if (dir_test == 3) {
                _target_transform.localPosition = _anchor + new Vector3(0f, -_stretch_amt, 0f);
            }
            else if (dir_test == 4) {
                _target_transform.localPosition = _anchor;
            }
        }
        else if (_xy_orient == 1) {
            int dir_test = _dir % 3;
            if (dir_test == 0) {
                _target_transform.localPosition = _anchor + new Vector3(_stretch_amt, 0f, 0f);
            }

            else if (dir_test == 1) {
                _target_transform.localPosition = _anchor + new Vector3(-_stretch_amt, 0f, 0f);
            }

            
            else {
                _target_transform.localPosition = _anchor;
            }
        }
        else {
            int dir_test = _dir % 3;
            if (dir_test == 0) {
                _target_transform.localPosition = _anchor + new Vector3(0f, _stretch_amt, 0f);
            }

            else if (dir_test == 1) {
                _target_transform.localPosition = _anchor + new Vector3(0f, -_stretch_amt, 0f);
            }

            else {
                _target_transform.localPosition = _anchor;
            }
        }
    }

    void __ColorFlashTween(float time_in_tween) {
        if (_target_sprite == null || _target_sprite.gameObject.activeInHierarchy == false) {
            return;
        }

        _wait_frames++;
        // Toggles on every interval-th callback. Odd steps show the restore color and even steps
        // the flash color, so the first toggle shows the restore color.
        if (_wait_frames % _xy_orient != 0) {
            return;
        }

        _dir++;

        if (_palette_sprite != null) {
            _palette_sprite.color = (_dir % 2 == 0) ? _flash_color : _misc_color;
        }
        else {
            _target_sprite.color = (_dir % 2 == 0) ? _flash_color : _misc_color;
        }
    }

    void __LightSparkTween(float time_in_tween) {
        if (_my_light == null || _my_light.gameObject.activeInHierarchy == false) {
            return;
        }
        _my_light.intensity = time_in_tween * _stretch_amt; 
    }

    void __SparkLightTween(float time_in_tween) {
        if (_my_light == null || _my_light.gameObject.activeInHierarchy == false) {
            return;
        }
        // Intensity 2 with span 0 to 1 at t 0.5: sin is 1, so 1×2+1 = 3. Decay halves that to 1.5,
        // and the final ×2 gives 3. At t 1 the result is 0.
        float new_val = Mathf.Sin(time_in_tween * Mathf.PI);
        new_val *= _stretch_amt;
        new_val++;

        new_val *= (_tween_end_time - time_in_tween) / _tween_end_time;
        _my_light.intensity = new_val * _stretch_amt;
    }

    void __BurstLightTween(float time_in_tween) {
        if (_my_light == null || _my_light.gameObject.activeInHierarchy == false) {
            return;
        }
        // As the tween value drops from 1 to 0, intensity fades out while range grows from 0 to
        // the target. At 0.25, intensity is a quarter of its start and range is 0.75 of the
        // target. initial_light_range lasts only until the first callback.
        _my_light.intensity = _stretch_amt * time_in_tween;
        _my_light.range = (1f - time_in_tween) * _tween_end_time;
    }

    void __AnimatedTile_InOrderOpTween(float time_in_tween) {
        // Truncates, so with 5 tiles (last index 4) t 0.6 reaches index 2; the last tile is
        // reached only at t 1.
        int tiles_up_to = (int) (time_in_tween * _stretch_amt);
        
        int[] tile_ids = null;

        // Handles every tile between the last one done and the index reached, so a skipped frame
        // does not skip tiles.
        while (_wait_frames < tiles_up_to) {
            _wait_frames++;

            if (tile_ids == null) {
                tile_ids = PT2.GIS_ParseIntList(_anim_instruction);
            }

            if (_tween_kind == TWEEN_KIND.AT_play_in_order) {
                PT2.level_builder.GetControlledAnimTile(tile_ids[_wait_frames]).enabled = true;
                PT2.level_builder.GetControlledAnimTile(tile_ids[_wait_frames]).SetInteger(GL.anim, _dir);
            }

            else if (_tween_kind == TWEEN_KIND.AT_resume) {
                PT2.level_builder.GetControlledAnimTile(tile_ids[_wait_frames]).enabled = true;
            }

            else {
                PT2.level_builder.GetControlledAnimTile(tile_ids[_wait_frames]).enabled = false;
            }
        }
    }

    void __Delayed_GIS_CmdCallback() {
        // Runs the stored instruction string with a zero position.
        PT2.GIS_ProcessInstructions(_anim_instruction, Vector3.zero);
    }
}
