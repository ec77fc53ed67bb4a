/*
 * Builds a rectangle of water from a type name and size: it sizes a trigger box, adds an optional
 * fill tile, and lays rows of animated surface tiles along the top edge, with optional rounded
 * corner tiles at each end. When colliders enter the trigger, it spawns pooled water circles. A
 * shared cap limits how many circles exist at once, and a static per-collider count limits how
 * many circles each collider gets. SetWater must run after Awake, which caches the box collider.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaterLogic : MonoBehaviour
{
    public static string default_water_surface_color = "649ea8";
    public static string default_water_splash_color = "91dfe0";

    /// <summary>
    /// Static, so every SetWater call overwrites these for all water bodies, and the last one
    /// called wins.
    /// </summary>
    public static string effects_water_sort_layer = "fg_tiles";
    public static int effects_water_sort_num = 100;
    private enum WATER_TYPE
    {
        P1_CLEAR_WATER,
        P1_WAVY_WATER,
        P1_STILL_WATER,
    }

    /// <summary>
    /// Static count of circles spawned per collider, shared across every water body.
    /// </summary>
    public static Dictionary<Collider2D, int> colliders_with_circles = new Dictionary<Collider2D, int>();
    private WATER_TYPE _type;
    private Transform _transform;
    private BoxCollider2D _box;

    private float _wait_time;

    /// <summary>
    /// World y of the top edge of the box, where the surface tiles sit.
    /// </summary>
    private float _surface_y_pos;
    public Color _water_splash_color;
    public string _water_splash_color_string;
    private string _fg_sort_layer_name;
    private int _fg_sort_number;

    /// <summary>
    /// Passed to each spawned circle.
    /// </summary>
    private bool _water_moves;
    /// <summary>
    /// Set by the water type: true for clear and still water, false for wavy water.
    /// </summary>
    private bool _create_water_circles;

    void Awake()
    {
        _transform = base.transform;
        _box = base.GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// The optional sort strings use the form "layer,number", for example "fg_tiles,100". Width
    /// minus any 2 units for corners must be a whole multiple of 4 × scale_x, or the call throws.
    /// </summary>
    public void SetWater(string water_type_enum, float width, float height, float water_anim_spd, float scale_x, string surface_color_string, string splash_color_string, string fill_color_string, string fill_name = null, float fill_alpha = 0.5f, string surface_sort_fg = null, string surface_sort_bg = null, bool water_moves = false, bool use_rounded_corners = false)
    {
        // Enum.Parse throws if the name does not match a WATER_TYPE member.
        _type = (WATER_TYPE)System.Enum.Parse(typeof(WATER_TYPE), water_type_enum);
        _box.size = new Vector3(width, height);
        _water_moves = water_moves;

        string anim_tiles_sorting_layer_bg = "bg_tiles"; int anim_tiles_sorting_num_bg = 1;
        _fg_sort_layer_name = "fg_tiles"; _fg_sort_number = 100;

        if (surface_sort_bg != null)
        {
            string[] split_name = surface_sort_bg.Split(',');
            anim_tiles_sorting_layer_bg = split_name[0]; anim_tiles_sorting_num_bg = int.Parse(split_name[1]);
        }
        if (surface_sort_fg != null)
        {
            string[] split_name = surface_sort_fg.Split(',');
            _fg_sort_layer_name = split_name[0]; _fg_sort_number = int.Parse(split_name[1]);
        }

        // Publishes this body's foreground sort layer for water effects through the shared
        // statics.
        effects_water_sort_layer = _fg_sort_layer_name;
        effects_water_sort_num = _fg_sort_number;

        float tile_size = 0f;
        int main_sprite_id_fg = 0; int main_sprite_id_bg = 0;

        int corner_sprite_left_fg = 8; int corner_sprite_left_bg = 9;
        int corner_sprite_right_fg = 8; int corner_sprite_right_bg = 9;
        _water_splash_color = Color.white;

        // Every type uses a 4 × scale_x tile; the types differ only in sprite ids and whether
        // circles are made.
        switch (_type)
        {
            case (WATER_TYPE.P1_CLEAR_WATER):
            {
                tile_size = 4f * scale_x;
                main_sprite_id_bg = 1; main_sprite_id_fg = 3;
                this._create_water_circles = true;
                break;
            }
            case (WATER_TYPE.P1_WAVY_WATER):
            {
                tile_size = 4f * scale_x;
                main_sprite_id_bg = 1; main_sprite_id_fg = 2;
                this._create_water_circles = false;
                break;
            }
            case (WATER_TYPE.P1_STILL_WATER):
            {
                tile_size = 4f * scale_x;
                main_sprite_id_bg = 10; main_sprite_id_fg = 11;
                this._create_water_circles = true;
                break;
            }

        }

        // The fill covers the whole box, sits one sort step below the foreground surface, and is
        // nudged 0.01 down.
        if (fill_alpha > 0f)
        {
            AnimatedTileLogic fill_tile = PT2.level_builder.GetAnimatedTile(_transform.position);
            if (fill_name != null)
            {
                PT2.director.name_transform_map[fill_name] = fill_tile._transform;
            }
            fill_tile.Set(0, graphic_sprite_id: -1, graphic_loot_id: -1, sort_layer: _fg_sort_layer_name, order: _fg_sort_number - 1, new_sprite_color: GL.C_HexToColor(fill_color_string), sprite_alpha: fill_alpha, angle: 0f, scale_x: width, scale_y: height, use_all_bright: false, anim_speed: 1f);
            fill_tile._transform.parent = _transform;
            fill_tile._transform.localPosition = new Vector3(0f, -0.01f, 0f);
        }

        Color water_color = GL.C_HexToColor(surface_color_string);
        this._water_splash_color_string = splash_color_string;
        this._water_splash_color = GL.C_HexToColor(this._water_splash_color_string);

        // Example: width 18, scale_x 1 and rounded corners gives 18 % 4 = 2, then 2 − 2 = 0, which
        // passes; width 17 leaves 1 and throws. The 0.01 tolerance absorbs float error.
        float width_remainder = width % tile_size;
        if (use_rounded_corners) { width_remainder -= 2f; }
        if (Mathf.Abs(width_remainder) > 0.01f)
        {
            throw new System.Exception("WATER TYPE '" + _type.ToString() + "' can not be used with the requested width of " + width + " and scale_x of " + scale_x + " / Remainder: " + width_remainder);
        }

        int tile_per_width = (int)(width / tile_size);

        // Centre of the first tile. With x = 0, width 18, tile 4 and corners: 0 − 9 + 2 + 1 = −6,
        // so the tiles sit at −6, −2, 2 and 6 and span −8 to 8.
        float starting_x_pos = _transform.position.x - width / 2f + 0.5f * tile_size;
        if (use_rounded_corners) { starting_x_pos += 1f; }
        this._surface_y_pos = base.transform.position.y + height / 2f;

        // Each tile position gets a background tile and a foreground tile at the same spot, so
        // objects can pass between the two layers.
        for (int i = 0; i < tile_per_width; i++)
        {
            AnimatedTileLogic bg_tile = PT2.level_builder.GetAnimatedTile(new Vector3(starting_x_pos + i * tile_size, _surface_y_pos, 0f));
            bg_tile.Set(main_sprite_id_bg, graphic_sprite_id: -1, graphic_loot_id: -1, sort_layer: anim_tiles_sorting_layer_bg, order: anim_tiles_sorting_num_bg, new_sprite_color: water_color, sprite_alpha: 1f, angle: 0f, scale_x: scale_x, scale_y: 1f, use_all_bright: true, anim_speed: water_anim_spd);
            bg_tile._transform.parent = _transform;

            AnimatedTileLogic fg_tile = PT2.level_builder.GetAnimatedTile(new Vector3(starting_x_pos + i * tile_size, _surface_y_pos, 0f));
            fg_tile.Set(main_sprite_id_fg, graphic_sprite_id: -1, graphic_loot_id: -1, sort_layer: _fg_sort_layer_name, order: _fg_sort_number, new_sprite_color: water_color, sprite_alpha: 1f, angle: 0f, scale_x: scale_x, scale_y: 1f, use_all_bright: true, anim_speed: water_anim_spd);
            fg_tile._transform.parent = _transform;
        }

        // The left corners are mirrored with scale_x −1. With the example above they sit at −6 −
        // 0.5 − 2 = −8.5 and at 0.5 − 6 + 3.5 × 4 = 8.5, which fills the two extra units.
        if (use_rounded_corners)
        {
            AnimatedTileLogic corner_left_bg = PT2.level_builder.GetAnimatedTile(new Vector3(starting_x_pos - 0.5f - 0.5f * tile_size, _surface_y_pos, 0f));
            corner_left_bg.Set(corner_sprite_left_bg, graphic_sprite_id: -1, graphic_loot_id: -1, sort_layer: anim_tiles_sorting_layer_bg, order: anim_tiles_sorting_num_bg, new_sprite_color: water_color, sprite_alpha: 1f, angle: 0f, scale_x: -1f, scale_y: 1f, use_all_bright: true, anim_speed: water_anim_spd);
            corner_left_bg._transform.parent = _transform;

            corner_left_bg = PT2.level_builder.GetAnimatedTile(new Vector3(0.5f + starting_x_pos + (tile_per_width - 0.5f) * tile_size, _surface_y_pos, 0f));
            corner_left_bg.Set(corner_sprite_right_bg, graphic_sprite_id: -1, graphic_loot_id: -1, sort_layer: anim_tiles_sorting_layer_bg, order: anim_tiles_sorting_num_bg, new_sprite_color: water_color, sprite_alpha: 1f, angle: 0f, scale_x: 1f, scale_y: 1f, use_all_bright: true, anim_speed: water_anim_spd);
            corner_left_bg._transform.parent = _transform;

            AnimatedTileLogic corner_left_fg = PT2.level_builder.GetAnimatedTile(new Vector3(starting_x_pos - 0.5f - 0.5f * tile_size, _surface_y_pos, 0f));
            corner_left_fg.Set(corner_sprite_left_fg, graphic_sprite_id: -1, graphic_loot_id: -1, sort_layer: _fg_sort_layer_name, order: _fg_sort_number, new_sprite_color: water_color, sprite_alpha: 1f, angle: 0f, scale_x: -1f, scale_y: 1f, use_all_bright: true, anim_speed: water_anim_spd);
            corner_left_fg._transform.parent = _transform;

            corner_left_fg = PT2.level_builder.GetAnimatedTile(new Vector3(0.5f + starting_x_pos + (tile_per_width - 0.5f) * tile_size, _surface_y_pos, 0f));
            corner_left_fg.Set(corner_sprite_right_fg, graphic_sprite_id: -1, graphic_loot_id: -1, sort_layer: _fg_sort_layer_name, order: _fg_sort_number, new_sprite_color: water_color, sprite_alpha: 1f, angle: 0f, scale_x: 1f, scale_y: 1f, use_all_bright: true, anim_speed: water_anim_spd);
            corner_left_fg._transform.parent = _transform;
        }
    }

    /// <summary>
    /// A circle is spawned only when fewer than 20 are spawned in total and this collider has had
    /// fewer than 2.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (!this._create_water_circles) { return; }
        if (PT2.level_builder.water_circle_prefab.CountSpawned() >= 20) { return; }

        // A collider's third entry is ignored, and the check happens before the count goes up.
        if (colliders_with_circles.ContainsKey(other))
        {
            if (colliders_with_circles[other] >= 2) { return; }
            colliders_with_circles[other]++;
        }
        else
        {
            colliders_with_circles[other] = 1;
        }

        WaterCircleLogic wc = PT2.level_builder.water_circle_prefab.Spawn();
        // The circle is sorted one step above the foreground surface tiles.
        wc.Assign(other, this._box, this._water_splash_color, this._fg_sort_layer_name, this._fg_sort_number + 1, this._water_moves);
    }
}
