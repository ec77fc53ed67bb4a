/*
 * Animates one Light each physics step. StateFn changes its range, intensity or rotation, and
 * ColorFn changes its color. Both are delegates that the Set*Behavior methods pick and FixedUpdate
 * calls. LateUpdate can make the light follow a transform looked up by name, and fades the light
 * out once that target is gone. The RealTime_ methods tween intensity, range or color through
 * LeanTween. They throw when an active behavior already writes the same property.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[DisallowMultipleComponent]
public class LightUnitLogic : MonoBehaviour {
  public enum LIGHT_OBJ_BEHAVIOR {
    STATIC,
    PULSATE_RANGE,
    PULSATE_INTENSITY,
    ERRATIC,
    ROTATE,
    ROTATE_BACK_FORTH,
    
    SINE_RANGE,
    SINE_ROTATE
  }
  // ------------
  public enum COLOR_BEHAVIOR {
    STATIC,
    BACK_N_FORTH,
    RANDOM,
    BINARY,
    SINE
  }
  // ------------
  public Light _light;
  public Transform _transform;
  
  Action StateFn = null;
  /// <summary>
  /// Slots whose meaning depends on the behavior. Pulsate uses min, max and step per tick. Sine
  /// uses min, max, elapsed time and period. Erratic uses min, max, interval and timer. Rotate uses
  /// step, then the current angle in _float_4. Rotate back-forth uses min angle, max angle, step
  /// and current angle.
  /// </summary>
  float _float_1, _float_2, _float_3, _float_4;
  bool _bool_1;
  
  Action ColorFn = null;
  Color _from_color;
  Color _to_color;
  float _color_time1;
  float _color_time2;
  bool _color_bool;
  
  string _follow_target_name = null;
  Transform _follow_target = null;
  float _follow_offset_x;
  float _follow_offset_y;
  
  /// <summary>
  /// The start and goal values read by the intensity and range tween callbacks. Each
  /// RealTime_Change call captures them fresh.
  /// </summary>
  float _gis_from_val;
  float _gis_goal_val;
// --------------------------------------------------
// --------------------------------------------------

  void Awake() {
    _light = gameObject.GetComponent<Light>();
    _transform = transform;
    StateFn = null;
  }

  /// <summary>
  /// Behaviors run per physics tick, so the fixed-step increments used by pulsate and rotate are
  /// applied once per fixed timestep.
  /// </summary>
  void FixedUpdate() {
    if ( StateFn != null ) {
      StateFn();
    }
    if ( ColorFn != null ) {
      ColorFn();
    }
  }
  /// <summary>
  /// The four floats are stored before the switch, so a case can rework them in place.
  /// </summary>
  public void SetLightBehavior( LIGHT_OBJ_BEHAVIOR behavior, float float_1, float float_2, float float_3, float float_4 ) {
    _float_1 = float_1;
    _float_2 = float_2;
    _float_3 = float_3;
    _float_4 = float_4;
    
    switch( behavior ) {
      case LIGHT_OBJ_BEHAVIOR.STATIC: {
        StateFn = null;
        break;
      }
      case LIGHT_OBJ_BEHAVIOR.PULSATE_RANGE: {
        _bool_1 = true;
        StateFn = _Behavior_LightRangeBackForth;
        break;
      }
      case LIGHT_OBJ_BEHAVIOR.PULSATE_INTENSITY: {
        _bool_1 = true;
        StateFn = _Behavior_LightIntensityBackForth;
        break;
      }
      case LIGHT_OBJ_BEHAVIOR.ERRATIC: {
        StateFn = _Behavior_ErraticLight;
        break;
      }
      case LIGHT_OBJ_BEHAVIOR.ROTATE_BACK_FORTH: {
        if ( _float_4 != 0 ) {
          // A nonzero float_4 is taken as a sweep duration and turned into a per-tick step. For
          // example, 0 to 90 degrees over 2 s with a 0.02 fixed step gives 0.9 degrees per tick.
          // With float_4 = 0 the passed float_3 is the step.
          _float_3 = ( _float_2 - _float_1 ) / _float_4 * Time.fixedDeltaTime;
        }
        // The current angle starts at the midpoint, so a 0..90 range starts at 45.
        _float_4 = _float_1 + ( _float_2 - _float_1 ) / 2f;
        StateFn = _Behavior_RotateBackForth;
        break;
      }
      case LIGHT_OBJ_BEHAVIOR.ROTATE: {
        _float_4 = _float_2;
        // Every rotation behavior uses this same mapping: X angle minus 180, with Y fixed at 270.
        _transform.eulerAngles = new Vector3( _float_2-180f, 270f, 0 );
        StateFn = _Behavior_Rotate;
        break;
      }
      case LIGHT_OBJ_BEHAVIOR.SINE_RANGE: {
        StateFn = _Behavior_SineRange;
        break;
      }
      case LIGHT_OBJ_BEHAVIOR.SINE_ROTATE: {
        StateFn = _Behavior_SineRotate;
        break;
      }
    }
    // Only a non-null behavior enables the component. STATIC leaves the enabled state as it was.
    if ( StateFn != null ) {
      this.enabled = true;
    }
  }
  void _Behavior_SineRange() {
    _float_3 += Time.deltaTime;
    if ( _float_3 > _float_4 ) {
      _float_3 -= _float_4;
    }

    // The phase runs 0..2π across one period and y runs 0..1. For example, period 2 and elapsed
    // 0.5 give x = π/2, y = 1, so range = _float_2.
    float x_val = 2f * _float_3 / _float_4 * Mathf.PI;
    float y_val = 0.5f + 0.5f * Mathf.Sin( x_val );
    float animated_value = Mathf.Lerp( _float_1, _float_2, y_val );
    _light.range = animated_value;
  }
  void _Behavior_SineRotate() {
    _float_3 += Time.deltaTime;
    if ( _float_3 > _float_4 ) {
      _float_3 -= _float_4;
    }

    float x_val = 2f * _float_3 / _float_4 * Mathf.PI;
    float y_val = 0.5f + 0.5f * Mathf.Sin( x_val );
    float animated_value = Mathf.Lerp( _float_1, _float_2, y_val );

    _transform.eulerAngles = new Vector3( animated_value-180f, 270f, 0 );
  }
  void _Behavior_Rotate() {
    _float_4 += _float_1;
    _transform.eulerAngles = new Vector3( _float_4-180f, 270f, 0 );
  }
  void _Behavior_RotateBackForth() {
    if ( _bool_1 ) {
      _float_4 += _float_3;
      // Direction flips only after the bound is passed, so the angle can overshoot by up to one
      // step.
      if ( _float_4 > _float_2 ) {
        _bool_1 = false;
      }
    }
    else {
      _float_4 -= _float_3;
      if ( _float_4 < _float_1 ) {
        _bool_1 = true;
      }
    }
    _transform.eulerAngles = new Vector3( _float_4-180f, 270f, 0 );
  }
  void _Behavior_ErraticLight() {
    // Every float_3 seconds a new range is picked uniformly in [float_1, float_2]. The timer
    // starts from whatever float_4 was passed.
    _float_4 += Time.deltaTime;
    if ( _float_4 > _float_3 ) {
      _float_4 = 0;
      _light.range = _float_1 + Random.value * (_float_2 - _float_1);
    }
  }
  /// <summary>
  /// Moves range by float_3 per tick and flips at the bounds. The setter sets _bool_1 true, so the
  /// range rises first.
  /// </summary>
  void _Behavior_LightRangeBackForth() {
    if ( _bool_1 ) {
      _light.range += _float_3;
      if( _light.range >= _float_2 ) {
        _bool_1 = !_bool_1;
      }
    }
    else {
      _light.range -= _float_3;
      if ( _light.range <= _float_1 ) {
        _bool_1 = !_bool_1;
      }
    }
  }
  void _Behavior_LightIntensityBackForth() {
    if ( _bool_1 ) {
      _light.intensity += _float_3;
      if( _light.intensity >= _float_2 ) {
        _bool_1 = !_bool_1;
      }
    }
    else {
      _light.intensity -= _float_3;
      if ( _light.intensity <= _float_1 ) {
        _bool_1 = !_bool_1;
      }
    }
  }
  // ---------
  public void SetColorBehavior( COLOR_BEHAVIOR color_behavior, Color from_color, Color to_color, float color_time1, float color_time2 ) {
    _from_color = from_color;
    _to_color = to_color;
    // color_time1 is a running timer and color_time2 is the period or interval.
    _color_time1 = color_time1;
    _color_time2 = color_time2;
    
    switch( color_behavior ) {
      case COLOR_BEHAVIOR.STATIC: {
        ColorFn = null;
        break;
      }
      case COLOR_BEHAVIOR.BACK_N_FORTH: {
        ColorFn = _Color_BackNForth;
        break;
      }
      case COLOR_BEHAVIOR.RANDOM: {
        ColorFn = _Color_Random;
        break;
      }
      case COLOR_BEHAVIOR.BINARY: {
        // Binary shows from_color right away, then toggles between the two colors every
        // color_time2 seconds.
        _light.color = _from_color;
        _color_bool = true;
        ColorFn = _Color_Binary;
        break;
      }
      case COLOR_BEHAVIOR.SINE: {
        ColorFn = _Color_Sine;
        break;
      }
    }
    if ( ColorFn != null ) {
      this.enabled = true;
    }
  }
  void _Color_Binary() {
    _color_time1 += Time.deltaTime;
    if ( _color_time1 > _color_time2 ) {
      _color_time1 = 0f;
      _color_bool = !_color_bool;
      _light.color = ( _color_bool == true ) ? _from_color : _to_color;
    }
  }
  void _Color_Random() {
    _color_time1 += Time.deltaTime;
    if ( _color_time1 > _color_time2 ) {
      _color_time1 = 0f;
      // Random picks a point on the straight line between the two colors, not any color.
      _light.color = Color.Lerp( _from_color, _to_color, Random.value );
    }
  }
  void _Color_Sine() {
    _color_time1 += Time.deltaTime;
    if ( _color_time1 > _color_time2 ) {
      _color_time1 -= _color_time2;
    }
    // Same sine mapping as _Behavior_SineRange, with a period of color_time2.
    float x_val = 2f * _color_time1 / _color_time2 * Mathf.PI;
    float y_val = 0.5f + 0.5f * Mathf.Sin( x_val );
    _light.color = Color.Lerp( _from_color, _to_color, y_val );
  }
  void _Color_BackNForth() {
    // Ping-pong: the timer clamps at 0 and at color_time2. Its direction comes from _color_bool as
    // last set.
    if ( _color_bool == true ) {
      _color_time1 += Time.deltaTime;
      if ( _color_time1 > _color_time2 ) {
        _color_time1 = _color_time2;
        _color_bool = false;
      }
    }
    else {
      _color_time1 -= Time.deltaTime;
      if ( _color_time1 < 0f ) {
        _color_time1 = 0f;
        _color_bool = true;
      }
    }
    _light.color = Color.Lerp( _from_color, _to_color, _color_time1 / _color_time2 );
  }
  /// <summary>
  /// The target is resolved by name in LateUpdate, not here. A null name stops following.
  /// </summary>
  public void SetFollowTarget( string target_name, float offset_x=0, float offset_y=0 ) {
    _follow_target_name = target_name;
    _follow_target = null;
    _follow_offset_x = offset_x;
    _follow_offset_y = offset_y;
    
    if( target_name != null ) {
      this.enabled = true;
    }
  }
  void LateUpdate() {
    if ( _follow_target_name == null ) {
      return;
    }
    
    if ( _follow_target == null) {
      if ( PT2.director.name_transform_map.ContainsKey(_follow_target_name) == false ) {
        // For the first second after a level load a missing name is retried each frame. After that
        // the light exits.
        if ( Time.time - LevelBuildLogic.time_level_loaded < 1f ) {
          return;
        }
        
        RealTime_Exit();
      }
      else {
        _follow_target = PT2.director.name_transform_map[_follow_target_name];
      }
    }
    else {
      // Only X and Y follow the target plus offset. Z keeps the light's own depth.
      _transform.position = new Vector3(_follow_target.position.x+_follow_offset_x, _follow_target.position.y+_follow_offset_y, _transform.position.z);
        
      if ( _follow_target.gameObject.activeInHierarchy == false ) {
        RealTime_Exit();
      }
    }
  }
  public void RealTime_Exit() {
    
    // Follow and both behaviors are cleared before the fade, so nothing else writes the light
    // while it dims to zero over 0.35 s.
    _follow_target = null;
    _follow_target_name = null;
    ColorFn = null;
    StateFn = null;

    RealTime_ChangeIntensity( 0f, 0.35f, LeanTweenType.easeInQuad );
  }
  public void RealTime_ChangeIntensity( float desired_intensity=0f, float duration=0f, LeanTweenType lean_tween_type=LeanTweenType.easeInQuad ) {
    // Of the behaviors, only intensity pulsate is checked here.
    if ( StateFn == _Behavior_LightIntensityBackForth ) {
      throw new Exception( "A LightUnitLogic can not use a 'behavior' function that operates on its intensity and simultaneously use RealTime_ChangeIntensity function which also operates on its intensity. There is a conflict!" );
    }
    
    _gis_from_val = _light.intensity;
    _gis_goal_val = desired_intensity;
    // The tween runs 0→1 and the callback lerps between the captured values. It is attached to the
    // level builder's object, not to this light.
    LeanTween.value( PT2.level_builder.gameObject, _LeanTween_ChangeIntensity, 0f, 1f, duration ).setEase( lean_tween_type );
  }
  void _LeanTween_ChangeIntensity( float time_in_tween ) {
    _light.intensity = Mathf.Lerp( _gis_from_val, _gis_goal_val, time_in_tween );
  }
	public void RealTime_ChangeRange( float desired_range=0f, float duration=0f, LeanTweenType lean_tween_type = LeanTweenType.easeInQuad ) {
    // These are the behaviors that write range. Rotation and intensity behaviors are allowed
    // alongside a range tween.
    if ( StateFn == _Behavior_LightRangeBackForth ||
         StateFn == _Behavior_SineRange ||
         StateFn == _Behavior_ErraticLight ) {
      throw new Exception( "A LightUnitLogic can not use a 'behavior' function that operates on its range and simultaneously use RealTime_ChangeRange function which also operates on its range. There is a conflict!" );
    }
    _gis_from_val = _light.range;
    _gis_goal_val = desired_range;
    LeanTween.value( PT2.level_builder.gameObject, _LeanTween_ChangeRange, 0f, 1f, duration ).setEase( lean_tween_type );
  }
  void _LeanTween_ChangeRange( float time_in_tween ) {
    _light.range = Mathf.Lerp( _gis_from_val, _gis_goal_val, time_in_tween );
  }
	public void RealTime_ChangeColor( string new_color, float duration=0f, LeanTweenType lean_tween_type = LeanTweenType.easeInQuad ) {
    // The color behavior is dropped so it cannot overwrite the tween. Its from/to colors are
    // replaced by the current color and the parsed target.
    ColorFn = null;
    _from_color = _light.color;
    _to_color = GL.C_HexToColor( new_color, 255 );

    LeanTween.value(PT2.level_builder.gameObject, _LeanTween_ChangeColor, 0f, 1f, duration).setEase( lean_tween_type );
  }
  void _LeanTween_ChangeColor( float time_in_tween ) {
    _light.color = Color.Lerp( _from_color, _to_color, time_in_tween );
  }
}
