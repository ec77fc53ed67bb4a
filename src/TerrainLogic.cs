using UnityEngine;
using System;

/// <summary>
/// Terrain block built from level data. Each SetMapNode, Set*Collider and SetProperties call leaves
/// exactly one of the three colliders enabled.
/// </summary>
public class TerrainLogic : MonoBehaviour
{
	private enum DESTROYED_FX { COMMON_EXPLOSION, NONE, NATURAL_QUAKE }
	public enum TERRAIN_TYPE { TILES, WEAK_ROCK, GRASS, DIRT, GRAVEL }

	/// <summary>
	/// Mirrors Y only. Polygon and edge blocks use it. Box blocks and map nodes reset scale to one,
	/// so their box size stays in tile units.
	/// </summary>
	private static Vector3 POLY_VECTOR_SCALE = new Vector3(1f, -1f, 1f);

	private COLLISION_TYPE _collision_type;
	public BoxCollider2D _box_collider;
	public PolygonCollider2D _polygon_collider;
	public EdgeCollider2D _edge_collider;
	public Transform _transform;
	public TERRAIN_TYPE _footstep_sfx;
	public Hurtbox.HURTBOX_MATERIAL _hurt_material;
	public bool _stickable;
	
	private bool _vulnerable_to_bombs;
	private bool _vulnerable_to_bosses;
	private string _layers_to_erase;
	private string _object_code;
	private int _tmx_start_x;
	private int _tmx_start_y;
	private int _shave_extra;

	private string _destroyed_GIS;
	private DESTROYED_FX _destroyed_FX;
	private string _particle_color;
	private string _tiles_to_erase;



	/// <summary>
	/// Endorsed Unity event function.
	/// - Sets terrain defaults to build time values.
	/// </summary>
	private void Awake()
	{
		// All three collider components must be on the object, because every setup method touches
		// all three, including the ones it disables.
		_box_collider = GetComponent<BoxCollider2D>();
		_polygon_collider = GetComponent<PolygonCollider2D>();
		_edge_collider = GetComponent<EdgeCollider2D>();
		_transform = transform;
	}



	/// <summary>
	/// Called by LevelBuildLogic after this component is instantiated.
	/// - Sets this Map Node to collide with the Player, only.
	/// </summary>
	/// <param name="width">Block's width in tile (x) units</param>
	/// <param name="height">Block's height in tile (y) units</param>
	public void SetMapNode(float width, float height)
	{
		// Set/Reset the collision node & sprite type
		_edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;
		_box_collider.enabled = true;
		_collision_type =  COLLISION_TYPE.BOX;

		// Assign collider & sprite size
		_transform.localScale = Vector3.one;
		// Scale is reset to one first, so a width of 3 gives a collider exactly 3 units wide.
		_box_collider.size = new Vector2(width, height);

		// Include only the needed Physics2D layers (everything else with this collider will IGNORE this)
		gameObject.layer = GL.num_layer_INTERACTIVE;
		gameObject.tag = "map_node";
	}



	/// <summary>
	/// Called by script during LevelBuildLogic instantiation.
	/// - Sets the block up as a Box2D type collider and sprite.
	/// </summary>
	/// <param name="width">Block's width in tile (x) units</param>
	/// <param name="height">Block's height in tile (y) units</param>
	public void SetRectangularCollider(float width, float height, int tmx_start_x, int tmx_start_y)
	{
		// Set/Reset the collision node & sprite type
		_edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;
		_box_collider.enabled = true;
		_collision_type =  COLLISION_TYPE.BOX;

		// Assign collider & sprite size
		_transform.localScale = Vector3.one;

		// Include only the needed Physics2D layers (everything else with this collider will IGNORE this)
		gameObject.layer = GL.num_layer_GROUND;
		gameObject.tag = GL.tag_untagged;

		// Parse LDtk position data, store it
		_tmx_start_x = (int)tmx_start_x;
		// Used only by the rectangle branch of _EraseTiles, which erases from this corner using
		// the truncated box size.
		_tmx_start_y = (int)tmx_start_y;

		_box_collider.size = new Vector2(width, height);
	}



	/// <summary>
	/// Called by script during LevelBuildLogic instantiation.
	/// - Sets the block up as a PolygonCollider2D type collider.
	/// - The sprite may remain invisible without loss of experience.
	/// </summary>
	/// <param name="poly_points">the vertices for Unity 2D's PolygonCollider2D</param>
	public void SetPolygonCollider(Vector2[] poly_points)
	{
		// Disable unneeded sub-components
		_edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;

		// Re-enable needed sub-components
		_polygon_collider.enabled = true;

		_collision_type =  COLLISION_TYPE.POLYGON;

		_transform.localScale = POLY_VECTOR_SCALE;

		// Include only the needed Physics2D layers (everything else with this collider will IGNORE this)
		gameObject.layer = GL.num_layer_GROUND;
		gameObject.tag = GL.tag_untagged;
		// Only path 0 is written. Through the Y-mirroring scale above, the points appear flipped
		// vertically.
		_polygon_collider.SetPath(0, poly_points);
	}



	/// <summary>
	/// Called by script during LevelBuildLogic instantiation.
	/// - Sets the block up as an Edge2D type collider.
	/// - Has no sprite component to reset.
	/// </summary>
	/// <param name="edge_points">edge_points</param> Edge2D type collider and visible sprite component.
	public void SetEdgeCollider(Vector2[] edge_points)
	{
		// Disable unneeded sub-components
		_edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;

		// Re-enable needed sub-components
		_edge_collider.enabled = true;

		_collision_type = COLLISION_TYPE.LINE;		

		// Y is inverted in Unity
		_transform.localScale = POLY_VECTOR_SCALE;

		// Include only the needed Physics2D layers (everything else with this collider will IGNORE this)
		gameObject.layer = GL.num_layer_ONEWAYPLATFORM;
		gameObject.tag = GL.tag_untagged;
		_edge_collider.points = edge_points;
	}



	/// <summary>
	/// Called by script during LevelBuildLogic instantiation.
	/// - Parses extra user generated properties for physical traits.
	/// </summary>
	/// <param name="properties">Semi-colon separated string attached to LDtk entity</param>
	public void SetExtraProperties(string properties)
	{
		// Default double-checked on TMX set up
		if (String.IsNullOrEmpty(properties))
		{
			_vulnerable_to_bombs = false;
			_vulnerable_to_bosses = false;
			// Without properties the method returns before the object code, the save check and the
			// erase defaults are set. The block becomes plain TILES terrain that DealDmgToTerrain
			// ignores, since both vulnerabilities are false.
			_SetTerrainCommonAttributes(true, TERRAIN_TYPE.TILES, TERRAIN_TYPE.TILES, Hurtbox.HURTBOX_MATERIAL.ROCK, true);
			return;
		}
		
		// Properties that will be set by the following loop, initally set to defaults
		bool using_presets = true;
		TERRAIN_TYPE preset_profile = TERRAIN_TYPE.TILES;
		TERRAIN_TYPE footstep_sfx = TERRAIN_TYPE.TILES;
		Hurtbox.HURTBOX_MATERIAL hurt_material = Hurtbox.HURTBOX_MATERIAL.NONE;
		bool stickable = true;
		string name = null;

		// (block) unique identifier is needed from the start
		_object_code = LevelBuildLogic.level_name + "destruct" + _transform.position.x + "_" + _transform.position.y;

		// Quick loot code, checked against the save file
		string quick_loot = null;		

		// Default: nothing to erase
		_layers_to_erase = "-1";
		_vulnerable_to_bombs = false;
		_vulnerable_to_bosses = false;
		_shave_extra = 0;
		_destroyed_GIS = null;
		_destroyed_FX = DESTROYED_FX.COMMON_EXPLOSION;

		// Not needed until awhile, but good to init values
		_particle_color = "ffffff";
		_tiles_to_erase = null;

		// cmd_token['property1=value1;property2=value2']
		string[] key_values = properties.Split(';');
		// Each segment must match a case below, including the empty one left by a trailing ';', or
		// the default throws. Keys other than the flag keys need "key=value", because key_value[1]
		// is read.
		for (int i = 0; i < key_values.Length; ++i)
		{
			string[] key_value = key_values[i].Split('=');
			switch (key_value[0])
			{
				case "profile":
							// "profile" and the custom keys each set using_presets, so the last
							// one wins. "hurt=DIRT;profile=GRASS" applies the GRASS preset and
							// drops the hurt value. "profile=GRASS;hurt=DIRT" uses custom values
							// with footstep TILES and stickable true.
							using_presets = true;
							// Enum.Parse is case-sensitive here and throws on a name outside the
							// enum.
							preset_profile = (TERRAIN_TYPE)Enum.Parse(typeof(TERRAIN_TYPE), key_value[1]);
							break;
				case "footstep":
							using_presets = false;
							footstep_sfx = (TERRAIN_TYPE)Enum.Parse(typeof(TERRAIN_TYPE), key_value[1]);
							break;
				case "hurt":
							using_presets = false;
							hurt_material = (Hurtbox.HURTBOX_MATERIAL)Enum.Parse(typeof(Hurtbox.HURTBOX_MATERIAL), key_value[1]);
							break;
				case "unstickable":
							using_presets = false;
							stickable = false;
							break;

				// Universal
				case "name": 			name = key_value[1];
										break;


				// MapNode
				case "destroyed_by_bomb":
				case "destroyed_by_bombs":
										_vulnerable_to_bombs = true;
										break;

				case "destroyed_by_boss":
				case "destroyed_by_bosses":
										_vulnerable_to_bosses = true;
										break;

				case "layers_to_erase":
										_layers_to_erase = key_value[1];
										break;

				case "tiles_to_erase":	// "7,39,20,35"
										// upper-left corner tmx position, lower-right
										_tiles_to_erase = key_value[1];
										break;

				case "shave_extra":
										_shave_extra = Int32.Parse(key_value[1]);
										break;

				case "ql":				quick_loot = key_value[1];
										break;

				case "destroyed_GIS":	_destroyed_GIS = key_value[1];
										break;

				case "particle_color":	_particle_color = key_value[1];
										break;

				case "destroyed_FX":	_destroyed_FX = (DESTROYED_FX)Enum.Parse(typeof(DESTROYED_FX), key_value[1]);
										break;


				default:
										throw new Exception("'terrain' object encountered an unknown parameter: " + key_value[0]);
			}
		}

		// All bases covered; important instructions delt with. Get the properties set up. Deal with QLs
		_SetTerrainCommonAttributes(using_presets, preset_profile, footstep_sfx, hurt_material, stickable);		

		// Recycle quick loots
		bool dont_spawn = !PT2.save_file.OC_ShouldISpawn(_object_code, quick_loot);
		// If the save file says not to spawn, the tiles are still erased. The block is recycled
		// before its name is registered, so name_transform_map gets no entry for it.
		if (dont_spawn)
		{
			_EraseTiles();
			gameObject.Recycle();
			return;
		} 
		// Register object to the behavior map
		if (name != null)
		{
			// A later block with the same name replaces the earlier transform.
			PT2.director.name_transform_map[name] = _transform;
		}
	}



	/// <summary>
	/// Applies footstep sound, hurt material, stickiness and depth, from a preset or custom values.
	/// </summary>
	private void _SetTerrainCommonAttributes(bool using_presets, TERRAIN_TYPE preset_terrain_profile,
												 TERRAIN_TYPE custom_footstep_sfx, Hurtbox.HURTBOX_MATERIAL custom_hurt_material,
												 bool custom_stickable)
	{
		// Custom values leave z at 0. Only the GRASS, DIRT and GRAVEL presets move the block, to z
		// 1, 2 and 3.
		float z_value = 0f;

		if (using_presets)
		{
			switch (preset_terrain_profile)
			{
				case TERRAIN_TYPE.TILES:
					_footstep_sfx = TERRAIN_TYPE.TILES;
					_hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
					_stickable = true;
					z_value = 0f;
					break;

				// WEAK_ROCK shares the TILES footstep sound and differs only in hurt material.
				case TERRAIN_TYPE.WEAK_ROCK:
					_footstep_sfx = TERRAIN_TYPE.TILES;
					_hurt_material = Hurtbox.HURTBOX_MATERIAL.WEAK_ROCK;
					_stickable = true;
					z_value = 0f;
					break;

				case TERRAIN_TYPE.GRASS:
					_footstep_sfx = TERRAIN_TYPE.GRASS;
					_hurt_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
					_stickable = true;
					z_value = 1f;
					break;

				case TERRAIN_TYPE.DIRT:
					_footstep_sfx = TERRAIN_TYPE.DIRT;
					_hurt_material = Hurtbox.HURTBOX_MATERIAL.DIRT;
					_stickable = true;
					z_value = 2f;
					break;

				case TERRAIN_TYPE.GRAVEL:
					_footstep_sfx = TERRAIN_TYPE.GRAVEL;
					_hurt_material = Hurtbox.HURTBOX_MATERIAL.ROCK;
					_stickable = true;
					z_value = 3f;
					break;
			}
		}
		 else
		{
			_footstep_sfx = custom_footstep_sfx;
			_hurt_material = custom_hurt_material;
			_stickable = custom_stickable;
		}

		// The z value places the terrain at its profile's depth
		_transform.position = new Vector3(_transform.position.x, _transform.position.y, z_value);

	}


	/// <summary>
	/// Anything other than BOX or LINE enables the polygon collider. Scale, layer and
	/// _collision_type are left unchanged.
	/// </summary>
	public void SetProperties(COLLISION_TYPE collision_type)
	{
		// Disable other types of collisions
		_edge_collider.enabled = _polygon_collider.enabled = _box_collider.enabled = false;

		if (collision_type == COLLISION_TYPE.BOX)
			_box_collider.enabled = true;
		else if (collision_type == COLLISION_TYPE.LINE)
			_edge_collider.enabled = true;
		else
			_polygon_collider.enabled = true;
	}



	/// <summary>
	/// Called by external code to damage and/or destroy a block.
	/// - Depth 1: Damage given stats and check resistances.
	/// - Block code destroyed: erase tiles and write oc() file.
	/// </summary>
	/// <param name="attack_stats">Hitbox.attack_stat passed in</param>
	public void DealDmgToTerrain(Hitbox.AttackStat attack_stats)
	{
		// Destroy fulfilling requirements
		if (!_vulnerable_to_bombs || !attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
			if (!_vulnerable_to_bosses || !attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOSS_MOVE))
				return;

		// Smashed by proper means, write the save file out of it
		DebugTexter.Inform("Wrote OC: " + _object_code, GL.red_color, false);
		// The save entry is written on every break, before the branches below, so "-1" blocks get
		// one too.
		PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _destroyed_GIS, transform.position);

		// Nothing to erase, just remove the block
		if (_layers_to_erase == "-1")
		{
			gameObject.Recycle();
			return;
		}

		// Erase tiles (block still registers)
		if (_layers_to_erase != "fx_only")
		{
			// "fx_only" skips this but still reaches the break effects below.
			_EraseTiles();
		}

		// Item or prerequisite animation, sound & particle FX that don't screw over saving system
		_BreakFx();

		// Un-register from LevelBuildLogic
		gameObject.Recycle();
	}


	// Block was marked for erasure via features on level editor
	private void _EraseTiles()
	{
		int height, width, start_x, start_y;		// start_y is needed for *both* TMX & Unity coordinate system

		// Custom erasure
		if (_tiles_to_erase != null)
		{
			// "7,39,20,35", [upper-left corner tmx position, lower-right]
			string[] separate_coords = _tiles_to_erase.Split(',');
			Vector3 upper_left = PT2.GIS_ParseVec(separate_coords[0]);
			Vector3 lower_right = PT2.GIS_ParseVec(separate_coords[1]);

			// upper_left must not lie right of or below lower_right, with larger y higher. Equal
			// values give a one-tile-wide or one-tile-tall area.
			if (upper_left.x > lower_right.x || upper_left.y < lower_right.y)
				throw new Exception("'erase_tiles' expects TMX coordinates to be aligned starting with 'upper-left' followed by 'bottom-right'");

			// Bounds are inclusive. Upper-left (7,39) and lower-right (20,35) give width 14,
			// height 5, start_x 7.
			height = (int)(upper_left.y - lower_right.y) + 1;
			width = (int)(lower_right.x - upper_left.x) + 1;
			start_x = (int)upper_left.x;
			// With y 39 and height 5: end_y = 127.5 - 39 - 0.5 = 88, so start_y = (int)(127.5 - 88
			// - 5 + 0.5) = 35. For whole-number corners the result always equals lower_right.y.
			float end_y = (127.5f - upper_left.y) - 0.5f;
			start_y = (int)((127.5f - end_y) - height + 0.5f);
		}
		// Rectangle erasure
		else
		{
			// Sizes are truncated, so a 2.5-wide box erases 2 columns.
			height = (int)_box_collider.size.y;
			width = (int)_box_collider.size.x;
			start_x = _tmx_start_x;
			start_y = _tmx_start_y;
		}

		// Erase
		PT2.level_builder.EraseTiles(_layers_to_erase, start_x, start_y, width, height, _shave_extra);
		PT2.level_builder.tile_map.Build(false);
	}




	private void _BreakFx()
	{	
		// Play SFX
		PT2.sound_g.PlayCommonSfx(171, _transform.position, 1f, 0.3f, GL.M_RandomPitch(1f, 0.1f), 0f);
		PT2.camera_control.ActionRotate(0.4f, 1f, 2f);			// angle, time, oscillations
		PT2.camera_control.ActionShake(0.5f, 0.5f/8f, 2, 0);	// time, magnitude, dir_mask, angle

		float start_x, start_y;
		int width, height;

		if (_tiles_to_erase != null)
		{
			// "7,39,20,35", [upper-left corner tmx position, lower-right]
			string[] separate_coords = _tiles_to_erase.Split(',');
			Vector3 upper_left = PT2.GIS_ParseVec(separate_coords[0]);
			Vector3 lower_right = PT2.GIS_ParseVec(separate_coords[1]);

			// Only need start
			start_x = upper_left.x;
			// Custom areas start at the lower-left tile, and the loops below step right and upward
			// from it.
			start_y = lower_right.y;
			width = (int)(lower_right.x - upper_left.x) + 1;
			height = (int)(upper_left.y - lower_right.y) + 1;
		}
		// Rectangle erasure
		else
		{
			// The box is centred on the transform, so this is the centre of its first tile.
			// Position x 10 with width 4 gives 8.5, then 9.5, 10.5 and 11.5.
			start_x = _transform.position.x - (_box_collider.size.x/2 - 0.5f);
			start_y = _transform.position.y - (_box_collider.size.y/2 - 0.5f);
			width = (int)_box_collider.size.x;
			height = (int)_box_collider.size.y;
		}

		// Play particle effect for every square tile at potentially forced radius
		int particle_counter = 0;
		// Every tile gets a cloud. Debris cycles big rubble, small rubble, colour bits, counting
		// up each column before moving right.
		for (int j = 0; j < width; ++j)
		{
			for (int i = 0; i < height; ++i)
			{

				// Particles are placed at z 0 whatever depth the profile gave the block.
				Vector3 position_plus_off = new Vector3(start_x + j, start_y + i, 0f);

				// A small chance at a cloud on every square of terrain
				PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, position_plus_off, -2, Vector2.one, DIRECTION.LEFT_N_RIGHT, null);

				// Rapidly cycle the two debris particles
				if (particle_counter == 0)
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_BIG, position_plus_off, 1, new Vector2(-6f + 12f * UnityEngine.Random.value, 6f + 6f * UnityEngine.Random.value), DIRECTION.NONE, _particle_color);
				else if (particle_counter == 1)
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL, position_plus_off, 1, GL.M_GetRandomVec2(20f), DIRECTION.NONE, _particle_color);
				else
					PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, position_plus_off, 1, Vector2.zero, DIRECTION.UP, _particle_color);
				particle_counter = (particle_counter + 1) % 3;
			}
		}
	}
}
