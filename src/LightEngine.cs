/*
 * Sets up the scene's shared lighting once and then drives it on request. It looks up the sprite
 * shaders, creates a hidden directional "Sun" light and builds a pool from light_prefab. It hands
 * out pooled point and spot lights, and switches the shared tile and sprite materials between
 * unlit and diffuse shaders. Awake initializes and then disables the component, so it has no
 * per-frame work. SetLighting also initializes lazily if it is called before Awake.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

[DisallowMultipleComponent]
public class LightEngine : MonoBehaviour {
  /// <summary>
  /// Shared material assets. SetLighting replaces their shader, so the change reaches every
  /// renderer that uses one of these materials.
  /// </summary>
  public Material tile_atlas_material;
  public Material adaptive_light_group;
  public Material always_bright_group;
  public Material top_tile_layer;
  public Material palette_swap_adaptive_group;
  public Material palette_swap_always_bright;
  public GameObject light_prefab;

  /// <summary>
  /// Filled once by _Initialize through Shader.Find. The tile pair and the plain pair look up the
  /// same shader names.
  /// </summary>
  Shader _shader_tile_unlit;
  Shader _shader_tile_diffuse;
  Shader _shader_unlit;
  Shader _shader_diffuse;
  Shader _shader_palette_unlit;
  Shader _shader_palette_diffuse;

  /// <summary>
  /// Guards _Initialize, so shader lookup, sun creation and pool creation happen once even when
  /// SetLighting runs first.
  /// </summary>
  bool initialized = false;

  GameObject sun;
  Light sun_light;
  
  public enum LIGHTING {
    UNLIT,
    DIFFUSE
  }
  
// ----------------------------------------------------
// ----------------------------------------------------
  void Awake() {
    _Initialize();
    // Turns off Unity's per-frame callbacks for this component. Direct calls to the public methods
    // still work.
    this.enabled = false;
  }
  void _Initialize() {
    if ( initialized == true ) {
      return;
    }
    initialized = true;
    
    // --------
    _shader_tile_unlit    = Shader.Find( "Sprites/Default" );
    _shader_tile_diffuse  = Shader.Find( "Sprites/Diffuse" );
    _shader_unlit         = Shader.Find( "Sprites/Default" );
    _shader_diffuse       = Shader.Find( "Sprites/Diffuse" );
    
    _shader_palette_unlit     = Shader.Find( "DP Shaders/Sprite Palette" );
    _shader_palette_diffuse   = Shader.Find( "DP Shaders/Sprite Palette Lighting" );
    // --------

    sun = new GameObject();
    sun.name = "Sun";
    // A 45 degree tilt about X for the directional sun.
    sun.transform.Rotate( new Vector3(45,0,0) );
    
    sun_light = sun.AddComponent<Light>();
    sun_light.type = LightType.Directional;
    // The sun starts dark and disabled. Only a DIFFUSE SetLighting call with a nonzero
    // sun_intensity turns it on.
    sun_light.intensity = 0;
    sun_light.enabled = false;
    sun_light.cullingMask = GL.mask_LIT_OBJECT;
    
    // The pool must exist before RequestBulbLight and RequestSpotLight spawn from light_prefab.
    // RecycleAllLights returns their instances to it.
    light_prefab.CreatePool();
  }
  /// <summary>
  /// Type, range, intensity and color are assigned on every request, so these values come from the
  /// arguments and not from an earlier use of the spawned object.
  /// </summary>
  public Light RequestBulbLight( Color32 light_color, float range=5f, float intensity=1.5f) {
    GameObject light_go = light_prefab.Spawn();
    Light light = light_go.GetComponent<Light>();
    light.type = LightType.Point;
    light.range = range;
    light.intensity = intensity;
    light.color = light_color;
    return light;
  }
  public Light RequestSpotLight( Color32 light_color, float range=20f, float spot_angle=40f, float intensity=2f ) {
    GameObject light_go = light_prefab.Spawn();
    Light light = light_go.GetComponent<Light>();
    light.type = LightType.Spot;
    light.color = light_color;
    light.range = range;
    light.spotAngle = spot_angle;
    light.intensity = intensity;
    return light;
  }  
  public void RecycleAllLights() {
    light_prefab.RecycleAll();
  }
  /// <summary>
  /// desired_light picks which shader set the shared materials receive. In UNLIT the sun is always
  /// disabled. In DIFFUSE a sun_intensity of exactly 0 disables it instead of leaving it lit at
  /// zero.
  /// </summary>
  public void SetLighting( Color ambient_light_val, Color light_color, LIGHTING desired_light, float sun_intensity=0 ) {
    if ( initialized == false ) {
      this._Initialize();
    }
    
    if ( desired_light == LIGHTING.UNLIT )    {
      tile_atlas_material.shader = _shader_tile_unlit;
      top_tile_layer.shader = _shader_tile_unlit;      

      adaptive_light_group.shader = _shader_unlit;
      palette_swap_adaptive_group.shader = _shader_palette_unlit;

      sun_light.enabled = false;
    }

    else if ( desired_light == LIGHTING.DIFFUSE ) {
      
      tile_atlas_material.shader = _shader_tile_diffuse;
      top_tile_layer.shader = _shader_tile_diffuse;

      adaptive_light_group.shader = _shader_diffuse;
      palette_swap_adaptive_group.shader = _shader_palette_diffuse;

      if ( sun_intensity == 0f ) {
        sun_light.enabled = false;
      }
      else {
        sun_light.enabled = true;
        sun_light.intensity = sun_intensity;
      }
    }
    
    // The sun color and the ambient light are applied in both modes, so the color is already set
    // when a later call enables the sun.
    sun_light.color = light_color;
    RenderSettings.ambientLight = ambient_light_val;
    
  }
  public void SetTopTileLayerAlpha( float new_alpha_value, float duration=0.25f, bool set_immediately=false ) {
    // Only alpha changes. RGB stays white, so the layer keeps its untinted look.
    Color goal_color = new Color( Color.white.r, Color.white.g, Color.white.b, new_alpha_value );
    if ( set_immediately == true ) {
      top_tile_layer.color = goal_color;
    }
    else {
      // The faded path hands the change to a spawned helper that tweens over duration seconds,
      // 0.25 by default.
      var juice_slave_logic = PT2.juicer.juice_slave_prefab.Spawn<JuiceSlaveLogic>();
      juice_slave_logic.SetAlphaTilesTween( goal_color, duration );
    }
  }
  // ----------
}
