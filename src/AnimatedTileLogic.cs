/*
 * Sets up a sprite tile's look and can add an optional per-frame effect to it. Set detaches the
 * tile from its parent and applies its sorting, color, rotation and scale. It then either drives
 * the tile through the Animator or shows a fixed sprite from the sprite library, and it disables
 * the component. ApplyAdditionalEffects then re-enables the component and parses a comma-separated
 * effect string. That turns on a color sine tween or a constant rotation, which FixedUpdate
 * applies each step. Set must come first, because it clears both effect flags and turns
 * FixedUpdate off; Awake must have cached the transform before Set runs.
 */
using System;

public class AnimatedTileLogic : UnityEngine.MonoBehaviour
{
    public UnityEngine.SpriteRenderer sprite;

    public UnityEngine.Animator anim;

    public UnityEngine.Transform _transform;

    private bool _USE_ROTATE_EFFECT;

    private bool _USE_COLOR_SINE_TWEEN;

    private float _effect_timer;

    private float _time_scale;

    private UnityEngine.Color _color1;

    private UnityEngine.Color _color2;

    private void Awake()
    {
        this._transform = base.transform;
    }

    /// <summary>
    /// Defaults: no animation and no loot sprite, p1_tiles index 0, layer "bg_tiles" at order 10,
    /// opaque white, no rotation, unit scale, the adaptive light material and normal animation
    /// speed.
    /// </summary>
    public void Reset()
    {
        this.Set(-1, 0, -1, "bg_tiles", 10, UnityEngine.Color.white, 1f, 0f, 1f, 1f, false, 1f);
    }

    public void Set(int graphic_anim_id, int graphic_sprite_id, int graphic_loot_id, string sort_layer, int order, UnityEngine.Color new_sprite_color, float sprite_alpha = 1f, float angle = 0f, float scale_x = 1f, float scale_y = 1f, bool use_all_bright = true, float anim_speed = 1f)
    {
        this._transform.parent = null;
        this.sprite.sortingLayerName = sort_layer;
        this.sprite.sortingOrder = order;
        // The full color is applied first and the alpha is then overridden, so sprite_alpha wins
        // over new_sprite_color's alpha; e.g. new color (1,0,0,0.5) with sprite_alpha 1 ends as
        // (1,0,0,1).
        if (new_sprite_color != this.sprite.color)
        {
            this.sprite.color = new_sprite_color;
        }
        if (sprite_alpha != this.sprite.color.a)
        {
            this.sprite.color = new UnityEngine.Color(this.sprite.color.r, this.sprite.color.g, this.sprite.color.b, sprite_alpha);
        }
        this._transform.eulerAngles = new UnityEngine.Vector3(0f, 0f, angle);
        this._transform.localScale = new UnityEngine.Vector3(scale_x, scale_y, 1f);
        // Source priority: an animation id other than -1 wins, then a loot id other than -1,
        // otherwise the tile sprite id is used; the Animator is disabled in both static cases.
        if (graphic_anim_id != -1)
        {
            this.anim.enabled = true;
            this.anim.SetInteger(GL.anim, graphic_anim_id);
        }
        else if (graphic_loot_id != -1)
        {
            this.anim.enabled = false;
            this.sprite.sprite = PT2.sprite_lib.all_item_sprites[graphic_loot_id];
        }
        else
        {
            this.anim.enabled = false;
            this.sprite.sprite = PT2.sprite_lib.p1_tiles[graphic_sprite_id];
        }
        // use_all_bright true selects always_bright_group and false selects adaptive_light_group.
        this.sprite.material = ((!use_all_bright) ? PT2.light_eng.adaptive_light_group : PT2.light_eng.always_bright_group);
        this.anim.speed = anim_speed;
        // Toggling off then on leaves the renderer enabled whatever its previous state.
        this.sprite.enabled = false;
        this.sprite.enabled = true;
        this._USE_COLOR_SINE_TWEEN = false;
        this._USE_ROTATE_EFFECT = false;
        // With the component disabled, FixedUpdate does not run until ApplyAdditionalEffects
        // enables it.
        base.enabled = false;
    }

    /// <summary>
    /// Accepted forms: "alpha_sine,a1,a2,period[,start_timer]", "color_sine,color1,color2,period"
    /// and "rotate,degrees_per_step"; too few fields throw an index exception, and numbers are
    /// parsed with invariant culture, so '.' is the decimal mark.
    /// </summary>
    public void ApplyAdditionalEffects(string new_effects)
    {
        base.enabled = true;
        string[] effect_args = new_effects.Split(new char[]
        {
            ','
        });
        if (effect_args[0] == "alpha_sine")
        {
            this._USE_COLOR_SINE_TWEEN = true;
            // Alpha sine keeps the sprite's current RGB and only tweens alpha between the two
            // given values.
            this._color1 = new UnityEngine.Color(this.sprite.color.r, this.sprite.color.g, this.sprite.color.b, float.Parse(effect_args[1], System.Globalization.CultureInfo.InvariantCulture));
            this._color2 = new UnityEngine.Color(this.sprite.color.r, this.sprite.color.g, this.sprite.color.b, float.Parse(effect_args[2], System.Globalization.CultureInfo.InvariantCulture));
            float period = float.Parse(effect_args[3], System.Globalization.CultureInfo.InvariantCulture);
            // The timer wraps at 2 and is multiplied by PI in FixedUpdate, so 2/period gives one
            // full sine cycle per period seconds; e.g. period 4 advances the timer 0.5 per second.
            this._time_scale = 2f / period;
            if (effect_args.Length > 4)
            {
                this._effect_timer = float.Parse(effect_args[4], System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                this._effect_timer = 0f;
            }
        }
        else if (effect_args[0] == "color_sine")
        {
            this._USE_COLOR_SINE_TWEEN = true;
            this._effect_timer = 0f;
            this._color1 = PT2.GIS_ParseColor(effect_args[1]);
            this._color2 = PT2.GIS_ParseColor(effect_args[2]);
            float period = float.Parse(effect_args[3], System.Globalization.CultureInfo.InvariantCulture);
            this._time_scale = 2f / period;
        }
        else
        {
            // An unknown effect name throws, but base.enabled has already been set to true by
            // then.
            if (!(effect_args[0] == "rotate"))
            {
                throw new Exception("Unrecognized 'effect' requested of AnimatedTileLogic! Culprit: " + effect_args[0]);
            }
            this._USE_ROTATE_EFFECT = true;
            // For rotate, _effect_timer is not a timer: it holds the degrees added on each
            // FixedUpdate.
            this._effect_timer = float.Parse(effect_args[1], System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    private void FixedUpdate()
    {
        if (this._USE_COLOR_SINE_TWEEN)
        {
            this._effect_timer += this._time_scale * UnityEngine.Time.deltaTime;
            if (this._effect_timer > 2f)
            {
                this._effect_timer -= 2f;
            }
            // The timer in [0,2] spans one sine cycle and the blend maps it into [0,1]: timer 0
            // gives 0.5 (halfway), 0.5 gives 1 (color2), 1.5 gives 0 (color1).
            float t = UnityEngine.Mathf.Sin(this._effect_timer * UnityEngine.Mathf.PI);
            float blend = 0.5f * (t + 1f);
            this.sprite.color = UnityEngine.Color.Lerp(this._color1, this._color2, blend);
        }
        if (this._USE_ROTATE_EFFECT)
        {
            // Rotation is added per fixed step, so the degrees per second depend on the fixed
            // timestep.
            this._transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, this._transform.localEulerAngles.z + this._effect_timer);
        }
    }

    public void SpriteEvent(int event_id)
    {
        // Event ids other than 1 and 2 are ignored.
        switch (event_id)
        {
            case 1:
                PT2.sound_g.PlayGlobalUncommonSfx("p1_slotting_gem", 1f, 1f, 2);
                break;

            case 2:
                PT2.sound_g.PlayGlobalUncommonSfx("p1_anuri_gate_opening", 1f, 1f, 2);
                break;
        }
    }
}
