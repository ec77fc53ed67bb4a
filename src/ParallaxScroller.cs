/*
 * Scrolls the texture of a background quad. The offset comes from the main camera's position, an
 * accumulated auto-scroll and a fixed added offset, and animated art steps the vertical offset one
 * frame at a time. LoadNewArt configures a layer. LoadCutscene parses "key$value" arguments,
 * derives tiling and then tweens the added offset. Writes go to sharedMaterial, so texture, tiling
 * and offset are shared with anything using that material. LateUpdate recomputes the offset every
 * frame while the renderer is enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class ParallaxScroller : MonoBehaviour {

  public float scroll_speed_x;
  public float scroll_speed_y;
  public float add_x;
  public float add_y;
  public static float LOCK_SCROLL_X=0.02381f;
  public static float LOCK_SCROLL_Y=0.04234f;
  
  public float auto_scroll_x;
  public float auto_scroll_y;
  /// <summary>
  /// Auto-scroll totals kept in [0,1) by Mathf.Repeat. LoadNewArt resets them to zero.
  /// </summary>
  float _auto_scroll_x_total;
  float _auto_scroll_y_total;
  float _autoscroll_y_tracker;
  
  MeshRenderer _mesh_render;
  Vector2 _offset;
  Vector2 _tiling;
  Transform _anchor_point;
  float _wait_time = 0f;
  
  bool _animated;
  float _animate_offset;
  float _animated_speed;
  
  /// <summary>
  /// Starts at 0, so a first LoadNewArt with profile 0 keeps the object's existing scale.
  /// </summary>
  int _scale_profile;
  
  // Cutscene Params
  float _cutscene_start_add_x;
  float _cutscene_start_add_y;
  float _cutscene_end_add_x;
  float _cutscene_end_add_y;

  static Dictionary<string, int> gp;
// -------------------
// -------------------
  void Awake() {
    // A GameObject named "MainCam" must exist at Awake. Its position drives the parallax.
    _anchor_point = GameObject.Find("MainCam").transform;
    _offset = new Vector2( 0f, 0f );
    _tiling = new Vector2( 0f, 0f );
    _mesh_render = GetComponent<MeshRenderer>();
    
    _auto_scroll_x_total = 0f;
    _auto_scroll_y_total = 0f;
    _wait_time = 0f;
  }
  public void SetSortLayerAndOrder( int sort_layer, int sort_number ) {
    _mesh_render.sortingLayerID = sort_layer;
    _mesh_render.sortingOrder = sort_number;
    // Hides the layer. LoadNewArt enables it again, so the layer stays invisible until art is
    // assigned.
    _mesh_render.enabled = false;
  }
  public void LoadNewArt( string graphic_name,
                      bool auto_tile,
                      float tile_x,
                      float tile_y,
                      float new_add_x,
                      float new_add_y,
                      float scroll_x,
                      float scroll_y,
                      float auto_scroll_x,
                      float auto_scroll_y,
                      float num_frames,
                      float art_speed,
                      int new_scale_profile ) {

    if ( _scale_profile != new_scale_profile ) {
      if ( new_scale_profile == 0 ) {
        transform.localScale = new Vector3( 42f, 23.625f, 1f );
      }
      if ( new_scale_profile == 1 ) {
        transform.localScale = new Vector3( 54f, 30.275f, 1f );
      }
      _scale_profile = new_scale_profile;
    }
    
    _mesh_render.enabled = true;
    
    // Loads from Resources/LevelArt only when the name differs from the current texture's name.
    // The material must already have a texture.
    if ( graphic_name != _mesh_render.sharedMaterial.mainTexture.name ) {
      Texture new_tex = Resources.Load<Texture>( "LevelArt/"+graphic_name );
      _mesh_render.sharedMaterial.SetTexture("_MainTex", new_tex);
    }
    
    _auto_scroll_x_total = 0f;
    _auto_scroll_y_total = 0f;
    
    add_x = new_add_x;
    add_y = new_add_y;
    scroll_speed_x = scroll_x;
    scroll_speed_y = scroll_y;
    this.auto_scroll_x = auto_scroll_x;
    this.auto_scroll_y = auto_scroll_y; 
    if ( auto_tile == true ) {
      // Auto tiling fits 672×378 texels to the quad. For example, a 1344-wide texture gives tile_x
      // = 0.5.
      tile_x = 672f / _mesh_render.sharedMaterial.mainTexture.width;
      tile_y = 378f / _mesh_render.sharedMaterial.mainTexture.height;
    }
    
    // One frame means static art. Otherwise each step is 1/num_frames, so 4 frames gives 0.25
    // every art_speed seconds. The non-animated value of 1 keeps add_y unscaled.
    _animated = ( num_frames == 1 ) ? false : true;
    if ( _animated == true ) {
      _animate_offset = 1f / num_frames;
      _animated_speed = art_speed;
    }
    else {
      _animate_offset = 1.0f;
    }
    
    _tiling = new Vector2( tile_x, tile_y );
    _mesh_render.sharedMaterial.SetTextureScale( "_MainTex", _tiling );
    _mesh_render.sharedMaterial.color = new Color( Color.white.r, Color.white.g, Color.white.b, 0.5f );
    // Reading .material gives this renderer its own material copy. From then on, sharedMaterial on
    // this renderer refers to that copy.
    _mesh_render.material.color = new Color( Color.white.r, Color.white.g, Color.white.b, 0.5f );
  }
  public void EndCutscene() {
    // Stops the cutscene tween on this object before moving the layer back behind.
    LeanTween.cancel( this.gameObject );
    SetSortLayerAndOrder( GL.sort_layer_back_parallax, -100 );
  }
	public void LoadCutscene( string[] command_args ) {
		// Index 2 holds the art name, and every argument from index 3 on is a key$value pair. An
		// unknown key throws. Floats parse with the invariant culture, so "." is the decimal mark.
		string graphic_name = command_args[2];
		

		int new_sort_num = 0;
		float new_zoom = 1.91f;
		float new_scroll_time = 10.00f;
		
		_cutscene_start_add_x = 0f;
		_cutscene_start_add_y = 0f;
		
		_cutscene_end_add_x = 0f;
		_cutscene_end_add_y = 0f;
		
		
		float new_scroll_speed_x = 0;
		float new_scroll_speed_y = 0;
		
		float new_auto_scroll_x = 0f;
		float new_auto_scroll_y = 0f;
		
		
		float new_num_frames = 1f;
		float new_art_speed = 0.1f;
		
		for ( int aa = 3; aa < command_args.Length; aa++ ) {
			string[] split_params = command_args[aa].Split('$');
			switch ( split_params[0] ) {
				case "sort_num": {
					new_sort_num = int.Parse( split_params[1] );
					break;
				}
				case "scroll_time": {
					new_scroll_time = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "start_add_x": {
					_cutscene_start_add_x = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "start_add_y": {
					_cutscene_start_add_y = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "end_add_x": {
					_cutscene_end_add_x = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "end_add_y": {
					_cutscene_end_add_y = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "auto_scroll_x": {
					new_auto_scroll_x = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "auto_scroll_y": {
					new_auto_scroll_y = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "zoom": {
					new_zoom = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "anim_frames": {
					new_num_frames = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				case "anim_speed": {
					new_art_speed = float.Parse( split_params[1], CultureInfo.InvariantCulture );
					break;
				}
				default: {
					throw new Exception( "Script Action 'CUTSCENE_START' received an unrecognized parameter! Culprit: " + split_params[0] );
				}
			}
		}

    if ( graphic_name != _mesh_render.sharedMaterial.mainTexture.name ) {
      Texture new_tex = Resources.Load<Texture>( "LevelArt/"+graphic_name );
      _mesh_render.sharedMaterial.SetTexture("_MainTex", new_tex);
    }
    
    float art_width = _mesh_render.sharedMaterial.mainTexture.width;
    float art_height = _mesh_render.sharedMaterial.mainTexture.height;
    
    // Exact float comparison decides which axis moves. Movement on both axes throws below.
    bool moving_on_x = !( _cutscene_start_add_x == _cutscene_end_add_x );
    bool moving_on_y = !( _cutscene_start_add_y == _cutscene_end_add_y );
    
    float tile_x = 1f;
    float tile_y = 1f;
    
    if ( moving_on_x == true && moving_on_y == true ) {
      throw new Exception( "Cutscene art does not support diagonal scrolling! Only movement in either the X or Y axis exclusively is allowed!" );
    }
    
    if ( moving_on_x ) {
      // Example: 2000×1000 art moving on X gives tile_x = 1000 / (2000 × 0.5625) ≈ 0.889.
      tile_x = art_height / ( art_width * 0.5625f );
    }
    else if ( moving_on_y ) {
      tile_y = art_width / ( art_height * 1.7778f );
    }

    // Animated art divides both tiling axes by the frame count.
    if ( new_num_frames != 1f ) {
      tile_x /= new_num_frames;
      tile_y /= new_num_frames;
    }

    PT2.camera_control.ForceZoom( 0, 0, new_zoom );
    SetSortLayerAndOrder( GL.sort_layer_front_parallax, new_sort_num );
    // Scroll speeds are 0, so camera movement has no effect and only the tweened add values and
    // auto-scroll move the art.
    LoadNewArt( graphic_name, false, tile_x, tile_y, _cutscene_start_add_x, _cutscene_start_add_y,
                new_scroll_speed_x, new_scroll_speed_y,
                new_auto_scroll_x, new_auto_scroll_y,
                new_num_frames, new_art_speed, 0 );

    // Over scroll_time seconds (10 by default) both add values go from start to end. Only one axis
    // actually differs.
    LeanTween.value( gameObject, _TweenMoveCutscene, 0f, 1f, new_scroll_time );
	}
	void _TweenMoveCutscene( float time_in_tween ) {
    add_x = Mathf.Lerp( _cutscene_start_add_x, _cutscene_end_add_x, time_in_tween );
    add_y = Mathf.Lerp( _cutscene_start_add_y, _cutscene_end_add_y, time_in_tween );
		// Same formula as LateUpdate, so a tween step and the frame update agree on the offset.
		_offset.x = Mathf.Repeat( _anchor_point.position.x * scroll_speed_x * _tiling.x + _auto_scroll_x_total + add_x, 1f ); 
		_offset.y = Mathf.Repeat( _anchor_point.position.y * scroll_speed_y * _tiling.y + _auto_scroll_y_total + (add_y * _animate_offset), 1f );
	
		_mesh_render.sharedMaterial.SetTextureOffset( "_MainTex", _offset );
  }
  void LateUpdate() {
    if ( _mesh_render.enabled == false ) {
      return;
    }
    float current_dt = Time.deltaTime;
    
    if ( _animated == true ) {
      _wait_time += current_dt;
      if ( _wait_time > _animated_speed ) {
        // Subtracting instead of zeroing carries over the leftover time, so frame timing does not
        // drift.
        _wait_time -= _animated_speed;
        
        _autoscroll_y_tracker += _animate_offset;   
        
        // Advances one frame. The Repeat below wraps it, so 4 frames cycle 0, 0.25, 0.5, 0.75, 0.
        _auto_scroll_y_total += _animate_offset;     
      }
    }
    
    _auto_scroll_x_total = Mathf.Repeat( _auto_scroll_x_total + auto_scroll_x * current_dt, 1f );
    _auto_scroll_y_total = Mathf.Repeat( _auto_scroll_y_total + auto_scroll_y * current_dt, 1f );
				
		// Offset = camera × speed × tiling + auto total + add, wrapped to [0,1). For example,
		// camera x 10, speed 0.02, tiling 1 and add 0 give 0.2.
		_offset.x = Mathf.Repeat( _anchor_point.position.x * scroll_speed_x * _tiling.x + _auto_scroll_x_total + add_x, 1f ); 
		// add_y is scaled by the frame step, so for animated art it counts in frames.
		_offset.y = Mathf.Repeat( _anchor_point.position.y * scroll_speed_y * _tiling.y + _auto_scroll_y_total + (add_y * _animate_offset), 1f );
		_mesh_render.sharedMaterial.SetTextureOffset( "_MainTex", _offset );
  }
}
