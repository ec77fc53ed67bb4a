using System;
using UnityEngine;
using System.Xml.Serialization;

[DisallowMultipleComponent]
public class CustomParticleLogic : MonoBehaviour {
    public SpriteRenderer sprite;
    public Transform sprite_transform;
    public Transform _transform;
    private Animator anim;
    private BoxCollider2D _bc;
    private Rigidbody2D _rb;

    private float _particle_duration;
    /// <summary>
    /// Counts down from _particle_duration each frame; SetMotion_CustomTweens can start it lower to
    /// skip ahead into the motion.
    /// </summary>
    private float _time_left;

    private bool _jitter_movement_x;

    // tweening for custom motion
    private bool _using_custom_motion;
    private int _tween_type; // 1 is ease out quad, 2 is ease in-out circ, 3 is back and forth in place
    private Vector3 _start_pos;
    private Vector3 _end_pos;
    private float _rotate_start;
    private float _rotate_end;
    private Vector3 _min_scale;
    private Vector3 _max_scale;
    /// <summary>
    /// Scaled by both the eased fraction and the elapsed seconds in Update, so the offset grows
    /// faster than linearly, like a falling arc.
    /// </summary>
    private Vector3 _gravity_displacement;
    // tweening for color lerp
    private bool _using_color_lerp;
    private Color _start_color;
    private Color _end_color;
    /// <summary>
    /// Fraction of the lifetime, 0 to 1, that passes before the colour starts to blend.
    /// </summary>
    private float _cutoff_to_lerp;

    /// <summary>
    /// Alpha is _time_left divided by this, so with 1 second a particle at 0.25 seconds left is at
    /// alpha 0.25.
    /// </summary>
    private float _alpha_fade_threshold = 1f;

    /// <summary>
    /// Raised by every SetMotion_ call and lowered when Update recycles the particle;
    /// SetMotion_TweenDirect does not touch it.
    /// </summary>
    public static int PARTICLE_COUNTER = 0;

    /// <summary>
    /// Needs a child SpriteRenderer with an Animator on the same object, plus a Rigidbody2D and a
    /// BoxCollider2D on this object. The sorting order of 3 is a default that SetRenderProperties
    /// can override.
    /// </summary>
    void Awake() {
        _transform = GetComponent<Transform>();
        sprite = GetComponentInChildren<SpriteRenderer>();
        sprite_transform = sprite.transform;
        anim = sprite.GetComponent<Animator>();
        _rb = GetComponent<Rigidbody2D>();
        _bc = GetComponent<BoxCollider2D>();
        sprite.sortingOrder = 3;
    }

    /// <summary>
    /// Turns the Animator off and shows a fixed sprite chosen by index. Rotation is set as an
    /// absolute angle, not added to the current one.
    /// </summary>
    public void SetGraphic_Static(int graphic_index, Color sprite_color, Vector3 local_scale, float rotation = 0f) {
        anim.enabled = false;
        sprite.sprite = PT2.sprite_lib.custom_particles[graphic_index];
        sprite.color = sprite_color;
        _transform.localScale = local_scale;
        _transform.eulerAngles = new Vector3(0f, 0f, rotation);
        _using_color_lerp = false;
    }

    /// <summary>
    /// Also turns off the collider and custom motion; a later SetMotion_Box2DPhysics or
    /// SetMotion_CustomTweens call can turn them back on.
    /// </summary>
    public void SetGraphic_Animated(int anim_to_play, Color sprite_color, Vector3 local_scale, float anim_speed = 1f,
                                    float rotation = 0f) {
        _bc.enabled = false;
        _using_custom_motion = false;
        anim.enabled = true;
        anim.speed = anim_speed;
        anim.SetInteger(GL.anim, anim_to_play);
        sprite.color = sprite_color;
        _transform.localScale = local_scale;
        _transform.eulerAngles = new Vector3(0f, 0f, rotation);
        _using_color_lerp = false;
    }

    public void SetRenderProperties(int sort_layer, int sort_number, bool use_adaptive_light) {
        sprite.sortingLayerID = sort_layer;
        sprite.sortingOrder = sort_number;
        if (use_adaptive_light) {
            sprite.material = PT2.light_eng.adaptive_light_group;
        } else {
            sprite.material = PT2.light_eng.always_bright_group;
        }
    }

    /// <summary>
    /// Kinematic, so the body stays still. If the duration is already under the fade threshold,
    /// alpha starts partly faded: a duration of 0.5 with a threshold of 1 starts at alpha 0.5.
    /// </summary>
    public void SetMotion_None(float particle_duration, float alpha_fade_threshold) {
        PARTICLE_COUNTER++;
        _using_custom_motion = false;
        _rb.isKinematic = true;
        _particle_duration = _time_left = particle_duration;
        _alpha_fade_threshold = alpha_fade_threshold;
        if (_time_left < _alpha_fade_threshold) {
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, _time_left / _alpha_fade_threshold);
        }
    }

    /// <summary>
    /// Hands movement to the physics engine: the start velocity, gravity scale and a single torque
    /// impulse, with an optional random flip of the x direction in Update.
    /// </summary>
    public void SetMotion_Box2DPhysics(int size_profile, PhysicsMaterial2D physics_material, Vector2 initial_velocity, float particle_duration,
                                       float alpha_fade_threshold, float gravity_scale, float torque_val, bool jitter_move_x = false) {
        PARTICLE_COUNTER++;
        _using_custom_motion = false;
        _rb.isKinematic = false;
        _rb.velocity = initial_velocity;
        _rb.gravityScale = gravity_scale;
        _rb.AddTorque(torque_val);
        _particle_duration = _time_left = particle_duration;
        _alpha_fade_threshold = alpha_fade_threshold;
        _jitter_movement_x = jitter_move_x;
        if (_time_left < _alpha_fade_threshold) {
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, _time_left / _alpha_fade_threshold);
        }
        // A null material keeps whatever material the collider already had.
        if (physics_material != null) {
            _bc.sharedMaterial = physics_material;
        }
        // Profile 0 turns the collider off, and profiles 1 to 6 and 17 turn it on at a fixed size.
        // Any other value leaves the collider's enabled state and size as they were.
        switch (size_profile) {
            case 0:
                _bc.enabled = false;
                break;
            case 1:
                _bc.enabled = true;
                _bc.size = new Vector2(0.31f, 0.31f);
                break;
            case 2:
                _bc.enabled = true;
                _bc.size = new Vector2(0.1875f, 0.875f);
                break;
            case 3:
                _bc.enabled = true;
                _bc.size = new Vector2(0.43f, 0.3f);
                break;
            case 4:
                _bc.enabled = true;
                _bc.size = new Vector2(0.43f, 0.6f);
                break;
            case 5:
                _bc.enabled = true;
                _bc.size = new Vector2(0.8f, 0.5f);
                break;
            case 6:
                _bc.enabled = true;
                _bc.size = new Vector2(0.9375f, 0.75f);
                break;
            case 17:
                _bc.enabled = true;
                _bc.size = new Vector2(0.31f, 0.31f);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Positions come from the transform at call time, so the particle must be placed and rotated
    /// first. start_time_in_simulation moves the clock forward: a duration of 2 with a start time
    /// of 0.5 leaves 1.5 seconds, so the first Update sees about 25% of the motion done.
    /// </summary>
    public void SetMotion_CustomTweens(Vector3 travel_distance, float particle_duration, float alpha_fade_threshold, float rotate_amt,
                                       Vector3 min_scale, Vector3 max_scale, float start_time_in_simulation,
                                       Vector3 gravity_displacement, int tween_type = 0) {
        PARTICLE_COUNTER++;
        _using_custom_motion = true;
        _rb.isKinematic = true;
        _start_pos = _transform.position;
        _end_pos = _transform.position + travel_distance;
        _rotate_start = _transform.eulerAngles.z;
        _rotate_end = _rotate_start + rotate_amt;
        _min_scale = min_scale;
        _max_scale = max_scale;
        _gravity_displacement = gravity_displacement;
        _tween_type = tween_type;
        _alpha_fade_threshold = alpha_fade_threshold;
        _particle_duration = _time_left = particle_duration;
        _time_left -= start_time_in_simulation;
        if (_time_left < _alpha_fade_threshold) {
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, _time_left / _alpha_fade_threshold);
        }
    }

    /// <summary>
    /// Runs a 0.2 second tween from 0 to 1 on the child sprite's scale rather than the root's, so
    /// it stacks with root scale changes. Burst types other than 0 and 1 do nothing.
    /// </summary>
    public void SetMotion_TweenDirect(int burst_type) {
        if (burst_type == 0) {
            LeanTween.value(gameObject, _Tween_SplatBurst, 0f, 1f, 0.2f);
        } else if (burst_type == 1) {
            LeanTween.value(gameObject, _Tween_SharpBurst, 0f, 1f, 0.2f);
        }
    }

    /// <summary>
    /// With a cutoff of 0.5, the colour holds at start_color for the first half of the lifetime and
    /// then blends over the second half.
    /// </summary>
    public void SetColorLerp(Color start_color, Color end_color, float lerp_cutoff_time = 0f) {
        _using_color_lerp = true;
        _start_color = start_color;
        _end_color = end_color;
        _cutoff_to_lerp = lerp_cutoff_time;
        sprite.color = start_color;
    }

    void Update() {
        _time_left -= Time.deltaTime;
        float time_since_start = _particle_duration - _time_left;
        // Linear fraction of the lifetime that has passed, from 0 at the start to 1 at expiry.
        float interpolation_val = time_since_start / _particle_duration;
        // use color lerp?
        if (_using_color_lerp && interpolation_val > _cutoff_to_lerp) {
            // Maps the rest of the lifetime after the cutoff onto 0 to 1: with a cutoff of 0.5 and
            // a fraction of 0.75, this gives 0.5.
            float color_interpolation_val = (interpolation_val - _cutoff_to_lerp) / (1f - _cutoff_to_lerp);
            sprite.color = Color.Lerp(_start_color, _end_color, color_interpolation_val);
        }
        if (_using_custom_motion) {
            // perform custom animation
            if (_tween_type == 1) { // ease out quad
                interpolation_val = GL.EQ_EaseOutQuad(time_since_start, 0f, 1f, _particle_duration);
            } else if (_tween_type == 2) { // ease in-out circ
                interpolation_val = GL.EQ_EaseInOutCirc(time_since_start, 0f, 1f, _particle_duration);
            } else if (_tween_type == 3) { // back and forth
                interpolation_val = GL.EQ_SineBackAndForth(time_since_start, _particle_duration);
            }
            // now go through tween flow
            float scale_interpolation = Mathf.Sin(interpolation_val * Mathf.PI);
            _transform.localScale = Vector3.Lerp(_min_scale, _max_scale, scale_interpolation);
            _transform.eulerAngles = new Vector3(0f, 0f, Mathf.Lerp(_rotate_start, _rotate_end, interpolation_val));
            // At expiry the fraction is 1 and the elapsed time equals the duration, so a 2 second
            // particle ends 2 × _gravity_displacement below its straight path.
            Vector3 displacemnt_this_update = interpolation_val * time_since_start * _gravity_displacement;
            _transform.position = Vector3.Lerp(_start_pos, _end_pos, interpolation_val) + displacemnt_this_update;
        } else if (_jitter_movement_x) {
            // The chance is checked once per frame, so flips happen more often at higher frame
            // rates.
            if (UnityEngine.Random.value > 0.95f) {
                _rb.velocity = new Vector2(-_rb.velocity.x, _rb.velocity.y);
            }
        }
        // handle disappearance/deresolve - this may occur in the middle of running a tween
        if (_time_left < _alpha_fade_threshold) {
            if (_time_left < 0.00f) {
                PARTICLE_COUNTER--;
                sprite.sprite = null; // free up memory taken by the sprite
                gameObject.Recycle();
            } else {
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, _time_left / _alpha_fade_threshold);
            }
        }
    }

    #region Tween Options
    /// <summary>
    /// One full sine cycle across the tween. In the first half the sprite stretches up to 4× in
    /// height and narrows to 0.6× in width; in the second half it widens to 4× and flattens to
    /// 0.6×; it ends back at 1 × 1.
    /// </summary>
    void _Tween_SplatBurst(float time_in_tween) {
        float tween_in_percentage = Mathf.Sin(time_in_tween * 2f * Mathf.PI);
        if (tween_in_percentage > 0f) {
            sprite_transform.localScale = new Vector3(1f - 0.4f * tween_in_percentage, 1f + 3f * tween_in_percentage, 1f);
        } else {
            sprite_transform.localScale = new Vector3(1f - 3f * tween_in_percentage, 1f + 0.4f * tween_in_percentage, 1f);
        }
    }

    /// <summary>
    /// Same cycle as the splat, but the narrow axis shrinks to 0.2×, giving a thinner, spikier
    /// burst.
    /// </summary>
    void _Tween_SharpBurst(float time_in_tween) {
        float tween_in_percentage = Mathf.Sin(time_in_tween * 2f * Mathf.PI);
        if (tween_in_percentage > 0f) {
            sprite_transform.localScale = new Vector3(1f - 0.8f * tween_in_percentage, 1f + 3f * tween_in_percentage, 1f);
        } else {
            sprite_transform.localScale = new Vector3(1f - 3f * tween_in_percentage, 1f + 0.8f * tween_in_percentage, 1f);
        }
    }
    #endregion
}
