using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;
public static class GL
{
	#region Constants
	public const string tag_door = "door";
	public const string tag_npc = "npc";
	public const string tag_bamboo_switch = "bamboo_switch";
	public const string tag_gale_mine = "gale_mine";
	public const string tag_sticky_trap = "sticky_trap";
	public const string tag_interest_pt = "interest_pt";
	public const string tag_pipe_A_type = "pipe_A";
	public const string tag_pipe_UP_type = "pipe_UP";
	public const string tag_trigger = "trigger";
	public const string tag_map_node = "map_node";
	#endregion
	/// <summary>
	/// Hashed once so animator parameters are set by id; the strings must match the controller
	/// parameter names.
	/// </summary>
	public static int anim_state = Animator.StringToHash("anim_state");
	public static int anim = Animator.StringToHash("anim");

	public static Vector3 flipped_x = new Vector3(-1, 1, 1);
	public static Vector2 vector2_down = new Vector2(0, -1);
	public const float level_transition_time = .3f;
	public const float BTU_pix = 1f / 48f;
	public static string white_color = "ffffff";
	public static string black_color = "000000";
	public static string red_color = "ff0000";
	public static string blue_color = "3535ff";
	public static string yellow_color = "ffff00";
	public static string green_color = "00c861";
	public static string orange_color = "f7941d";
	public static string purple_color = "662d91";
	public static string pink_color = "f49ac1";

	public static Color color_smoke = C_HexToColor("cfcaab");
	public static Color color_orange = C_HexToColor("f7941d");
	
	public static int sort_layer_back_parallax = 1379406655;
	public static int sort_layer_bg_tiles = -1815171269;
	public static int sort_layer_game_objects = 916650405;
	public static int sort_layer_fg_tiles = 429377345;
	public static int sort_layer_fg_effects = 2110684477;
	public static int sort_layer_front_parallax = 1791472923;
	public static int sort_layer_ui_elements = 707773119;
	public static int sort_layer_text = 139553221;

	#region TAGS_LAYERS_MASKS
	public static string tag_enemy_wall = "enemy_wall";
	public static string tag_enemy_pass = "enemy_passable";
	public static string tag_enemy_ghost = "enemy_ghost";
	public static string tag_player = "Player";
	public static string tag_player_injured = "player_injured";
	public static string tag_ignore = "ignore";
	public static string tag_PASS = "PASS";
	public static string tag_untagged = "Untagged";
	public static string tag_loot = "loot";
	public static string tag_seed = "seed";
	public static string tag_wheel = "water_wheel";

	/// <summary>
	/// Must stay below the tag fields it lists. Static fields initialise in textual order, so
	/// placing this above them would store nulls.
	/// </summary>
	public static string[] overhead_collisions_to_ignore = new string[] {
		tag_enemy_pass,
		tag_enemy_ghost
	};

	public static string tag_special_bucket = "spec_b";
	public static string tag_dandy_puff = "spec_d";

	/// <summary>
	/// Layer indices are resolved once, when GL is first used.
	/// </summary>
	public static int num_layer_WATER = LayerMask.NameToLayer("Water");
	public static int num_layer_IGNORE = LayerMask.NameToLayer("Ignore Raycast");
	public static int num_layer_GROUND = LayerMask.NameToLayer("Ground");
	public static int num_layer_ONEWAYPLATFORM = LayerMask.NameToLayer("OneWayPlatform");
	public static int num_layer_LIFTABLE = LayerMask.NameToLayer("Liftable");
	public static int num_layer_PLAYER = LayerMask.NameToLayer("Player");
	public static int num_layer_ENEMY = LayerMask.NameToLayer("Enemy");
	public static int num_layer_NPC = LayerMask.NameToLayer("NPC");

	public static int num_layer_HITBOX = LayerMask.NameToLayer("Hitbox");
	public static int num_layer_HURTBOX = LayerMask.NameToLayer("Hurtbox");

	public static int num_layer_DEAD = LayerMask.NameToLayer("Dead");
	public static int num_layer_DEADRESTED = LayerMask.NameToLayer("DeadRested");
	public static int num_layer_AIZone = LayerMask.NameToLayer("AI_Zone");

	public static int num_layer_PICKUP = LayerMask.NameToLayer("Pickup");
	public static int num_layer_LOOT = LayerMask.NameToLayer("Loot");

	public static int num_layer_INTERACTIVE = LayerMask.NameToLayer("Interactive");
	public static int num_layer_INTERACTER = LayerMask.NameToLayer("Interacter");
	public static int num_layer_SEPARATE_GUI = LayerMask.NameToLayer("SeparateGui");
	//For use in CastRay
	public static int mask_LOOT = 1 << LayerMask.NameToLayer("Loot");
	public static int mask_PICKUP = 1 << LayerMask.NameToLayer("Pickup");
	public static int mask_LADDER = 1 << LayerMask.NameToLayer("Ladder");
	public static int mask_IGNORE = 1 << LayerMask.NameToLayer("Ignore Raycast");
	public static int mask_LIFTABLE = 1 << LayerMask.NameToLayer("Liftable");
	public static int mask_PLAYER = 1 << LayerMask.NameToLayer("Player");
	public static int mask_ENEMY = 1 << LayerMask.NameToLayer("Enemy");
	public static int mask_HURTBOX = 1 << LayerMask.NameToLayer("Hurtbox");
	public static int mask_HITBOX = 1 << LayerMask.NameToLayer("Hitbox");
	public static int mask_OWP = 1 << LayerMask.NameToLayer("OneWayPlatform");
	public static int mask_GROUND = 1 << LayerMask.NameToLayer("Ground");
	public static int mask_INTERACTIVE = 1 << LayerMask.NameToLayer("Interactive");
	public static int mask_LIT_OBJECT = 1 << LayerMask.NameToLayer("LitObject");
	public static int mask_AIZone = 1 << LayerMask.NameToLayer("AI_Zone");
	//Combos
	public static int mask_PLAYER_ENEMY = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Enemy"));
	public static int mask_NPC_INTERACTIVE = (1 << LayerMask.NameToLayer("Interactive")) | (1 << LayerMask.NameToLayer("NPC"));
	public static int mask_LIFTABLE_OWP = (1 << LayerMask.NameToLayer("OneWayPlatform")) | (1 << LayerMask.NameToLayer("Liftable"));
	public static int mask_LIFTABLE_ENEMY = (1 << LayerMask.NameToLayer("Enemy")) | (1 << LayerMask.NameToLayer("Liftable"));
	public static int mask_DEAD_DEADRESTED = (1 << LayerMask.NameToLayer("Dead")) | (1 << LayerMask.NameToLayer("DeadRested"));
	public static int mask_HURTBOX_LIFTABLE = (1 << LayerMask.NameToLayer("Hurtbox")) | (1 << LayerMask.NameToLayer("Liftable"));
	public static int mask_PLAYER_LIFTABLE = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Liftable"));
	public static int mask_GROUND_OWP = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("OneWayPlatform"));
	public static int mask_GROUND_PLAYER = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Player"));

	public static int mask_GROUND_ENEMY = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Enemy"));

	public static int mask_GROUND_LIFTABLE = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Liftable"));

	public static int mask_PLAYER_ENEMY_LIFTABLE = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Liftable"))
													| (1 << LayerMask.NameToLayer("Enemy"));
	public static int mask_PLAYER_GROUND_LIFTABLE = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Liftable"))
													| (1 << LayerMask.NameToLayer("Ground"));

	public static int mask_GROUND_LIFTABLE_PLAYER = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Liftable"))
													| (1 << LayerMask.NameToLayer("Player"));
	public static int mask_GROUND_LIFTABLE_ENEMY = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Liftable"))
													| (1 << LayerMask.NameToLayer("Enemy"));
	public static int mask_GROUND_LIFTABLE_OWP = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Liftable"))
													| (1 << LayerMask.NameToLayer("OneWayPlatform"));

	public static int mask_PLAYER_LIFT_ENEMY_HITBOX = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Liftable"))
	                                                | (1 << LayerMask.NameToLayer("Enemy")) | (1 << LayerMask.NameToLayer("Hitbox"));
	public static int mask_GROUND_LIFTABLE_OWP_ENEMY = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Liftable"))
	                                                | (1 << LayerMask.NameToLayer("OneWayPlatform")) | (1 << LayerMask.NameToLayer("Enemy"));
	public static int mask_GROUND_LIFTABLE_OWP_PLAYER = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Liftable"))
	                                                | (1 << LayerMask.NameToLayer("OneWayPlatform")) | (1 << LayerMask.NameToLayer("Player"));
	public static int mask_GRO_LIF_OWP_INTERACTIVE = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Liftable"))
													| (1 << LayerMask.NameToLayer("OneWayPlatform")) | (1 << LayerMask.NameToLayer("Interactive"));

	public static int mask_GALE_MINE = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Liftable"))
													| (1 << LayerMask.NameToLayer("OneWayPlatform")) | (1 << LayerMask.NameToLayer("Enemy"));
	public static int mask_WATER = 1 << LayerMask.NameToLayer("Water");
	#endregion
	#region DEBUG
	static int _wait_frame_count = 0;
	public static int C_GetWaitFrame()
	{
		_wait_frame_count++;
		// Cycles 1 through 9 then 0, shared by every caller.
		if ( _wait_frame_count > 9)
		{
			_wait_frame_count = 0;
		}
		return _wait_frame_count;
	}

	#endregion
	#region SCANNING_FOR_AREAS
	public static RaycastHit2D C_CastMultiRays(Vector2 start_point, Vector2 end_point, Vector2 scan_direction,
													int layer_mask, int num_rays = 4)
	{
		// Ray starts are spread evenly from start to end inclusive, so num_rays must be at least
		// 2: 4 rays over 3 units start 1 apart.
		float delta_x = (end_point.x - start_point.x) / (num_rays - 1);
		float delta_y = (end_point.y - start_point.y) / (num_rays - 1);
		RaycastHit2D hit = new RaycastHit2D();
		for (int i = 0; i < num_rays; i++)
		{
			Vector2 temp_start = new Vector2(start_point.x + i * delta_x, start_point.y + i * delta_y);

			// Each ray runs from its start to start + scan_direction, so scan_direction sets both
			// direction and length.
			hit = Physics2D.Linecast(temp_start, temp_start + scan_direction, layer_mask);
			if (hit)
			{
				return hit;
			}
		}

		// With no hit the last miss is returned, which tests as false.
		return hit;
	}

	/// <summary>
	/// Results are distinct GameObjects, and
	/// a Reference to original rays are not accessible.
	/// </summary>
	public static HashSet<GameObject> C_CastRaysAllByBounds(Bounds bounds, bool start_left, bool start_top,
															bool end_left, bool end_top, Vector2 scan_direction, int layer_mask, int num_rays = 4)
	{
		Vector2 start_point = new Vector2(start_left ? bounds.min.x : bounds.max.x, start_top ? bounds.max.y : bounds.min.y);
		Vector2 end_point = new Vector2(end_left ? bounds.min.x : bounds.max.x, end_top ? bounds.max.y : bounds.min.y);
		// Start and end corners are picked independently from the bounds; for example, left-top to
		// right-top scans the top edge.
		return C_CastMultiRaysAll(start_point, end_point, scan_direction, layer_mask, num_rays);
	}
	public static string C_GetHashSetStringInt(HashSet<int> x)
	{
		string str = string.Empty;
		// Each entry is followed by ", "; an empty set gives an empty string.
		foreach (int i in x)
		{
			str += i + ", ";
		}
		return str;
	}
	public static string C_GetHashSetStringString(HashSet<string> x)
	{
		string str = string.Empty;
		foreach (string i in x)
		{
			str += i + ", ";
		}
		return str;
	}

	public static RaycastHit2D C_CastMultiRaysCircle(CircleCollider2D cc, float angle_start, float angle_end,
													Vector2 scan_direction,	int layer_mask, int num_rays = 5)
	{
		float delta_angle = (angle_end - angle_start) / (num_rays - 1);
		RaycastHit2D hit = new RaycastHit2D();
		for (int i = 0; i < num_rays; i++)
		{
			// Angles are in degrees, 0 pointing right and increasing counterclockwise, spread
			// evenly from angle_start to angle_end.
			Vector2 temp_start = M_GetPointOnCircle(cc.transform.position, cc.radius, angle_start + i * delta_angle);
			hit = Physics2D.Linecast(temp_start, temp_start + scan_direction, layer_mask);
			if (hit)
			{
				return hit;
			}
		}

		return hit;
	}
	public static HashSet<RaycastHit2D> C_CastMultiRaysCircleAll(CircleCollider2D cc, float angle_start, float angle_end,
													Vector2 scan_direction, int layer_mask, int num_rays = 5)
	{
		float delta_angle = (angle_end - angle_start) / (num_rays - 1);
		HashSet<RaycastHit2D> colliding_gos = new HashSet<RaycastHit2D>();
		for (int i = 0; i < num_rays; i++)
		{
			Vector2 temp_start = M_GetPointOnCircle(cc.transform.position, cc.radius, angle_start + i * delta_angle);
			RaycastHit2D hit = Physics2D.Linecast(temp_start, temp_start + scan_direction, layer_mask);
			if (hit)
			{
				colliding_gos.Add(hit);
			}
		}
		return colliding_gos;
	}

	/// <summary>
	/// Results are distinct GameObjects, and
	/// a Reference to original rays are not accessible.
	/// </summary>
	public static HashSet<GameObject> C_CastMultiRaysAll(Vector2 start_point, Vector2 end_point, Vector2 scan_direction,
													int layer_mask, int num_rays = 4,bool super_thorough = false)
	{
		float delta_x = (end_point.x - start_point.x) / (num_rays - 1);
		float delta_y = (end_point.y - start_point.y) / (num_rays - 1);
		HashSet<GameObject> colliding_gos = new HashSet<GameObject>();
		for (int i = 0; i < num_rays; i++)
		{
			Vector2 temp_start = new Vector2(start_point.x + i * delta_x, start_point.y + i * delta_y);
			// super_thorough keeps every collider along each ray; otherwise only the first hit per
			// ray counts. The set drops objects hit by more than one ray.
			if (super_thorough)
			{
				RaycastHit2D[] many_hits = Physics2D.LinecastAll(temp_start, temp_start + scan_direction, layer_mask);
				for (int j = 0; j < many_hits.Length; j++)
				{
					colliding_gos.Add(many_hits[j].transform.gameObject);
				}
			}
			else
			{
				RaycastHit2D hit = Physics2D.Linecast(temp_start, temp_start + scan_direction, layer_mask);
				if (hit)
				{
					colliding_gos.Add(hit.transform.gameObject);
				}
			}
		}
		return colliding_gos;
	}
	public static HashSet<RaycastHit2D> C_CastMultiRaysAll_RaycastHit2D(Vector2 start_point, Vector2 end_point, Vector2 scan_direction,
													int layer_mask, int num_rays = 4, string color = null, bool do_complete_scan = false)
	{
		float delta_x = (end_point.x - start_point.x) / (num_rays - 1);
		float delta_y = (end_point.y - start_point.y) / (num_rays - 1);
		HashSet<RaycastHit2D> colliding_hits = new HashSet<RaycastHit2D>();
		if (do_complete_scan)
		{
			for (int i = 0; i < num_rays; i++)
			{
				Vector2 temp_start = new Vector2(start_point.x + i * delta_x, start_point.y + i * delta_y);
				RaycastHit2D[] many_hits = Physics2D.LinecastAll(temp_start, temp_start + scan_direction, layer_mask);
				for (int j = 0; j < many_hits.Length; j++)
				{
					colliding_hits.Add(many_hits[j]);
				}
			}
		}
		else
		{
			for (int i = 0; i < num_rays; i++)
			{
				Vector2 temp_start = new Vector2(start_point.x + i * delta_x, start_point.y + i * delta_y);
				RaycastHit2D hit = Physics2D.Linecast(temp_start, temp_start + scan_direction, layer_mask);
				if (hit)
				{
					colliding_hits.Add(hit);
				}
			}
		}
		return colliding_hits;
	}

	/// <summary>
	/// Used to grow a region. Uses uniform ray-gaps to fill in the initial area.
	/// </summary>
	public static HashSet<GameObject> C_RecursiveGrab(Vector2 start_point, Vector2 end_point, Vector2 scan_dir,
										int layer_mask, float num_rays_per_tile = 2.5f, int search_limit = 8)
	{
		// About 2.5 rays per unit, rounded up: a 2 unit span casts 5 rays.
		int num_rays = Mathf.CeilToInt(Vector2.Distance(start_point, end_point) * num_rays_per_tile);
		HashSet<GameObject> containing_region = C_CastMultiRaysAll(start_point, end_point, scan_dir, layer_mask, num_rays);
		int num_loops = 0;
		Queue<GameObject> overlaps = new Queue<GameObject>(containing_region);
		// Cleared so it can serve as the visited set. The first hits are re-queued and counted
		// like any later find.
		containing_region.Clear();

		while (overlaps.Count > 0)
		{
			GameObject presumed_original = overlaps.Dequeue();
			if (containing_region.Contains(presumed_original) == true)
			{
				//Already included
				continue;
			}

			containing_region.Add(presumed_original);
			num_loops++;
			// Stops once search_limit objects are in the region, so the result never holds more
			// than that.
			if (num_loops >= search_limit)
			{
				break;
			}


			//Find initial location of rays.. they will start sliding outwards from here.
			Bounds bounds = presumed_original.GetComponent<Collider2D>().bounds;
			Vector2 initial_start, initial_end;
			// Any vertical scan grows from the top edge. Horizontal scans use the right or left
			// edge by the sign of x.
			if (scan_dir.y != 0)
			{
				initial_start = new Vector2(bounds.min.x, bounds.max.y);
				initial_end = new Vector2(bounds.max.x, bounds.max.y);
			}
			else if (scan_dir.x > 0)
			{
				initial_start = new Vector2(bounds.max.x, bounds.max.y);
				initial_end = new Vector2(bounds.max.x, bounds.min.y);
			}
			else
			{
				initial_start = new Vector2(bounds.min.x, bounds.max.y);
				initial_end = new Vector2(bounds.min.x, bounds.min.y);
			}
			int ray_count_out = Mathf.CeilToInt(Vector2.Distance(initial_start, initial_end) * num_rays_per_tile);
			HashSet<GameObject> outer_regions = C_CastMultiRaysAll(initial_start, initial_end, scan_dir,
									layer_mask, ray_count_out);


			foreach (GameObject found_go in outer_regions)
			{
				overlaps.Enqueue(found_go);
			}
		}
		return containing_region;
	}


	#endregion
	#region SCANNING_FOR_COLLISIONS

	/// <summary>
	/// Feels thin in terms of what it achieves..
	/// </summary>
	public static RaycastHit2D DEL_ConeSight(Vector2 sight_origin, Vector2 sight_top, Vector2 sight_bottom,
								int see_mask, int interest_mask, int num_rays = 4)
	{
		// Fans from sight_top down to sight_bottom. A ray stopped by a see_mask layer outside
		// interest_mask counts as blocked, not as a find.
		Vector2 delta = (sight_top - sight_bottom) / (num_rays - 1);

		for (int i = 0; i < num_rays; i++)
		{
			Vector2 temp_end = sight_top - delta * i;

			RaycastHit2D see_hit = Physics2D.Linecast(sight_origin, temp_end, see_mask);
			if (see_hit && ((1 << see_hit.transform.gameObject.layer) & interest_mask) != 0)
			{
				return see_hit;
			}
		}
		return new RaycastHit2D();
	}

	/// <summary>
	/// Fires a single ray posiitoned to the bottom and to the left or right, to detect if a platform is present;
	/// </summary>
	public static RaycastHit2D DEL_FootRayCasts(BoxCollider2D subject, bool left_corner, int layer_mask, Vector2 scan_range)
	{
		// The bottom edge comes from transform y plus the collider offset; x is the transform x
		// plus or minus half the width.
		float bot = subject.transform.position.y + subject.offset.y - subject.size.y / 2;
		float left_x = subject.transform.position.x;
		left_x += left_corner ? -subject.size.x / 2 : subject.size.x / 2;
		Vector2 end_pt = new Vector2(left_x, bot);

		#region DEBUG
		Debug.DrawLine(end_pt, end_pt + scan_range, Color.green);
		#endregion
		return Physics2D.Linecast(end_pt, end_pt + scan_range, layer_mask);
	}

	public static Vector2 C_ScanXY_ForSurface(Vector3 position, Vector2 direction, int mask, float distance_to_scan = 5)
	{
		float distance_x, distance_y;
		distance_x = distance_to_scan;
		// Per axis, the distance to the nearest surface, or distance_to_scan when none is found;
		// the sign of each direction component picks the side.
		RaycastHit2D hit = Physics2D.Raycast(position, new Vector2(direction.x, 0), distance_to_scan, mask);
		if (hit)
		{
			distance_x = hit.distance;
		}
		distance_y = distance_to_scan;
		hit = Physics2D.Raycast(position, new Vector2(0, direction.y), distance_to_scan, mask);
		if (hit)
		{
			distance_y = hit.distance;
		}
		return new Vector2(distance_x, distance_y);
	}
	public static float C_GetWaterSubmersionPercent(Bounds object_bounds, Bounds water_bounds)
	{
		float top_submerge = water_bounds.max.y - object_bounds.min.y;
		float full_body = object_bounds.max.y - object_bounds.min.y;

		// Clamped at 1 when fully under water but not at 0, so an object entirely above the
		// surface gives a negative value. Example: water top 5, object 4 to 6 gives 0.5.
		float percent_submerged = (top_submerge) / full_body;
		if (percent_submerged > 1)
		{
			percent_submerged = 1;
		}

		return percent_submerged;
	}

	/// <summary>
	/// Used to locate points for initating ray-scans.
	/// </summary>
	/// <returns>The box corner.</returns>
	public static Vector2 C_GetBoxCorner(BoxCollider2D bc, bool get_right, bool get_top, float edge_buf_x = 0, float edge_buf_y = 0)
	{
		// Buffers pull the corner inward on both axes: get_right with edge_buf_x 0.1 gives max.x -
		// 0.1.
		if (get_right)
		{
			if (get_top)
			{
				return new Vector2(bc.bounds.max.x - edge_buf_x, bc.bounds.max.y - edge_buf_y);
			}
			else
			{
				return new Vector2(bc.bounds.max.x - edge_buf_x, bc.bounds.min.y + edge_buf_y);
			}
		}
		else
		{
			if (get_top)
			{
				return new Vector2(bc.bounds.min.x + edge_buf_x, bc.bounds.max.y - edge_buf_y);
			}
			else
			{
				return new Vector2(bc.bounds.min.x + edge_buf_x, bc.bounds.min.y + edge_buf_y);
			}
		}
	}
	#endregion
	#region MATH

	public static bool M_IsDigitsOnly(string subject)
	{
		// An empty string gives true; only ASCII 0 to 9 pass.
		foreach (char c in subject)
		{
			if (c < '0' || c > '9')
				return false;
		}
		
		return true;
	}


	/// <summary>
	/// Constructs a point at the border of a circle, based on the desired angle
	/// </summary>
	public static Vector2 M_GetPointOnCircle(Vector3 circle_origin, float radius, float angle_desired)
	{
		float x = circle_origin.x + radius * Mathf.Cos( angle_desired * Mathf.Deg2Rad );
		float y = circle_origin.y + radius * Mathf.Sin( angle_desired * Mathf.Deg2Rad );
		return new Vector2(x, y);
	}
	public static Vector3 M_GetLocationWithDevi(Vector3 location, Vector2 deviation)
	{
		// Uniform within plus or minus deviation on each axis; z is always 0.
		return new Vector3(location.x - deviation.x + 2 * deviation.x * UnityEngine.Random.value,
							location.y - deviation.y + 2 * deviation.y * UnityEngine.Random.value,
							0);
	}
	/// <summary>
	/// pass the base damage (not the range).
	/// </summary>
	public static int M_RngDamage(int base_damage)
	{
		return UnityEngine.Random.Range(-1, 2);
	}
	/// <summary>
	/// Unsure if the values will be minuscle when the degrees are like (30, 60),
	///   and sum of vector values will equate to 1, thus returned value could be
	///   a max of 1.5 in either x or y. 
	/// </summary>
	public static Vector2 M_AngleToVector2(float degrees)
	{
		float radians = degrees * Mathf.Deg2Rad;
		float cos = Mathf.Cos(radians);
		float sin = Mathf.Sin(radians);
		
		// Divides by |cos| + |sin|, so |x| + |y| is 1 rather than the length: 45 degrees gives
		// (0.5, 0.5).
		float length = Mathf.Abs(cos) + Mathf.Abs(sin);
		if (length == 0)
		{
			return Vector2.zero;
		}
		return new Vector2(cos / length, sin / length);
	}
	public static float M_Vector2ToAngle(Vector2 vec)
	{
		if (vec == Vector2.zero)
		{
			return 0;
		}
		// Axis-aligned input returns 0, 90, 180 or 270, while Atan2 returns -180 to 180 for the
		// rest: (0, -1) gives 270 but (1, -1) gives -45.
		if (vec.x == 0)
		{
			return vec.y > 0 ? 90 : 270;
		}
		else if (vec.y == 0)
		{
			return vec.x > 0 ? 0 : 180;
		}
		else
		{
			return Mathf.Atan2(vec.y, vec.x) * Mathf.Rad2Deg;
		}
	}
	public static Vector2 M_Vec3ToVec2(Vector3 vec3)
	{
		return new Vector2(vec3.x, vec3.y);
	}
	public static Vector3 M_Vec2ToVec3(Vector2 vec2)
	{
		return new Vector3(vec2.x, vec2.y, 0);
	}
	/// <summary>
	/// Unsure if the values will be minuscle when the degrees are like (30, 60),
	///   and sum of vector values will equate to 1, thus returned value could be
	///   a max of 1.5 in either x or y.
	/// </summary>
	public static Vector2 M_Vector2MakeSum1(Vector2 vector_to_resum)
	{
		// Sum-of-absolutes scaling: (3, -1) becomes (0.75, -0.25). Zero input returns zero instead
		// of dividing by 0.
		float sum = Mathf.Abs(vector_to_resum.x) + Mathf.Abs(vector_to_resum.y);
		if (sum == 0)
		{
			return Vector2.zero;
		}
		return vector_to_resum / (Mathf.Abs(vector_to_resum.x) + Mathf.Abs(vector_to_resum.y));
	}
	/// <summary>
	/// Unsure if the values will be minuscle when the degrees are like (30, 60),
	///   and sum of vector values will equate to 1, thus returned value could be
	///   a max of 1.5 in either x or y.
	/// </summary>
	public static Vector2 M_Vector3MakeSum1(Vector3 vector_to_resum)
	{
		// z plays no part in the sum.
		float sum = Mathf.Abs(vector_to_resum.x) + Mathf.Abs(vector_to_resum.y);
		if (sum == 0)
		{
			return Vector3.zero;
		}
		return vector_to_resum / (Mathf.Abs(vector_to_resum.x) + Mathf.Abs(vector_to_resum.y));
	}
	public static Vector2 M_Vec2VelocityChange(Vector2 curr_velocity, Vector2 desired_velocity, float percent_change = .1f)
	{
		float diff_x = desired_velocity.x - curr_velocity.x;
		float diff_y = desired_velocity.y - curr_velocity.y;

		// Closes percent_change of the gap per call: from 0 toward 10 with 0.1 gives 1.
		return new Vector2(curr_velocity.x + (diff_x * percent_change), curr_velocity.y + (diff_y * percent_change));
	}

	/// <summary>
	/// Quadrants are right-to-left, and num_quadrants should probably be divisible by 2
	/// </summary>
	public static int M_AngleToQuadrant(float angle, int num_quadrants)
	{
		float quadrant_size = 360f / num_quadrants;
		// Quadrants are centred on multiples of the quadrant size and counted counterclockwise
		// from 0. With 4, angles 0 and 350 give 0, 90 gives 1 and 180 gives 2. C# % keeps the
		// sign, so angles far below -360 give negative indices.
		int right_handed = (int)Mathf.Ceil((angle + quadrant_size / 2) / (quadrant_size));
		return (((right_handed - 1) + num_quadrants) % num_quadrants);
	}

	/// <summary>
	/// Valid input is angles 90 to 270.
	/// If input falls outside of this range, it is treated as equivalent to
	///		the angle that is inside the range
	/// </summary>
	public static float M_MirrorAngle_X_axis(float angle)
	{
		// Reflects across the vertical axis (180 - angle, wrapped): 30 gives 150, 120 gives 60,
		// 200 gives 340 and 300 gives 240.
		angle = M_PositiveFloatMod(angle, 360);
		if (angle <= 90)
		{
			return 90 + (90 - angle);
		}
		else if (angle <= 180)
		{
			return 90 - (angle - 90);
		}
		else if (angle <= 270)
		{
			return 360 - (angle - 180);
		}
		else
		{
			return 180 + (360 - angle);
		}
	}
	/// <summary>
	/// Returns the angle you need to send an enemy, after him colliding with a wall
	/// valid input is 90 - 270
	/// </summary>
	public static float M_MirrorAngle_X_axis2(float angle)
	{
		// Reflects across the horizontal axis (360 - angle): 30 gives 330 and 200 gives 160, but 0
		// gives 360 rather than 0.
		angle = GL.M_PositiveFloatMod(angle, 360);

		if (angle < 90)
		{
			// + 90 last
			return 360 - angle;
		}
		else if (angle < 180)
		{
			// + 180 last
			return 270 - (angle - 90);
		}
		else if (angle < 270)
		{
			// + 270 last
			return 180 - (angle - 180);
		}
		else
		{
			// + 360 last
			return 90 - (angle - 270);
		}
	}

	public static Vector2 M_GetRandomVec2(float radius, bool normalize_it = false)
	{
		// Uniform over a square, not a circle. normalize_it turns it into a direction, which is
		// zero when both values are exactly 0.
		Vector2 random = new Vector2(-radius + radius * 2 * UnityEngine.Random.value, -radius + radius * 2 * UnityEngine.Random.value);
		if (normalize_it)
		{
			return random.normalized;
		}
		return random;
	}

	public static Vector3 M_GetRandomVec3(float radius, bool normalize_it = false)
	{
		Vector3 random = new Vector3(-radius + radius * 2 * UnityEngine.Random.value, -radius + radius * 2 * UnityEngine.Random.value, 0);
		if (normalize_it)
		{
			return random.normalized;
		}
		return random;
	}

	/// <summary>
	/// For picking up items, or for death explosions. A vec2 that goes completely
	/// outwards away from origin, arcing straight up. Basically is the bias needed for these
	/// </summary>
	public static Vector2 M_PickupStyleVec2(float max_vx = 10, float max_vy = 10)
	{
		// x is anywhere within plus or minus max_vx and y from half to all of max_vy, so the
		// result always points upward.
		return new Vector2(-max_vx + 2 * max_vx * UnityEngine.Random.value,
								.5f * max_vy + .5f * UnityEngine.Random.value * max_vy);
	}

	public static Vector2 M_CalculateProjectileArcVelocity(Vector3 projectile_start_pos, Vector3 target_position, float spd_in_tiles_per_sec, float gravity = -15)
	{
		float total_dist = Vector2.Distance(projectile_start_pos, target_position);
		// Flight time is straight-line distance over speed, and vy adds -0.5 * gravity * t to
		// cancel the drop. Example: (0,0) to (6,0) at 6 per second takes 1 s and gives (6, 7.5).
		// Start and target must differ, or the time is 0.
		float total_time = total_dist / spd_in_tiles_per_sec;
		float init_vx = (target_position.x - projectile_start_pos.x) / total_time;
		float init_vy = (target_position.y - projectile_start_pos.y) / total_time - .5f * gravity * total_time;
		return new Vector2(init_vx, init_vy);
	}

	public static T[] SubArray<T>(this T[] data, int start_index, int length)
	{
		T[] result = new T[length];
		// Array.Copy throws when start_index + length runs past the source.
		Array.Copy(data, start_index, result, 0, length);
		return result;
	}

	/// <summary>
	/// Given an integer-based layer number, converts to a bitshifted representation that works with
	/// Unity's Masking system
	/// </summary>
	/// <returns>The num to mask.</returns>
	/// <param name="layer_number">Layer number.</param>
	public static int M_LayerNumToMask(int layer_number)
	{
		// Layer 8 gives 256.
		return (1 << layer_number);
	}
	#endregion
	#region ANIMATION_FORMULAS
	/// <summary>
	/// Eases out from 0 to 1
	/// </summary>
	public static float EQ_EaseOutQuad(float t, float b = 0, float c = 1, float d = 1)
	{
		// t runs from 0 to d, b is the start value and c the total change; at half time with the
		// defaults this gives 0.75.
		t /= d;
		return -c * t * (t - 2) + b;
	}
	public static float EQ_EaseInQuad(float t, float b = 0, float c = 1, float d = 1)
	{
		t /= d;
		return c * t * t + b;
	}
	public static float EQ_EaseInOutQuad(float t, float b = 0, float c = 1, float d = 1)
	{
		// Time is counted in half-durations: the first half eases in and the second eases out. At
		// t 0.25 of d 1 the result is 0.125.
		t /= d / 2;
		if (t < 1) return c / 2 * t * t + b;
		t--;
		return -c / 2 * ((t) * (t - 2) - 1) + b;
	}
	public static float EQ_EaseInOutCubic(float t, float b = 0, float c = 1, float d = 1)
	{
		t /= d / 2;
		if (t < 1) return c / 2 * t * t * t + b;
		t -= 2;
		return c / 2 * (t * t * t + 2) + b;
	}
	public static float EQ_EaseInOutCirc(float t, float b, float c, float d)
	{
		t /= d / 2;
		if (t < 1) return -c / 2 * (Mathf.Sqrt(1 - t * t) - 1) + b;
		t -= 2;
		return c / 2 * (Mathf.Sqrt(1 - t * t) + 1) + b;
	}
	public static float EQ_SineBackAndForth(float curr_time, float duration)
	{
		// 0 at the start and at duration, 1 halfway; past duration it goes negative.
		return Mathf.Sin(Mathf.PI * curr_time / duration);
	}
	#endregion // ANIMATION_FORMULAS

	#region PARSING
	public static Vector2[] P_ParsePolyLine(string points_string, float division_base = 16)
	{
		// Expects "x,y" pairs separated by single spaces; a double space yields an empty entry,
		// and float.Parse throws on it.
		string[] vertex_info = points_string.Split(' '); // e.g., {"23","42"}, {-24, -33}
		Vector2[] points = new Vector2[vertex_info.Length];
		//Loop through the points, add converted Vector2s to array.
		for (int i = 0; i < vertex_info.Length; i++)
		{
			string[] vertex_point = vertex_info[i].Split(',');
			// Invariant culture, so the decimal separator is always "." regardless of system
			// locale.
			points[i] = new Vector2(float.Parse(vertex_point[0], CultureInfo.InvariantCulture), float.Parse(vertex_point[1], CultureInfo.InvariantCulture));
			// Scaled down by division_base, so "32,-16" with the default 16 becomes (2, -1).
			points[i] /= division_base;
		}
		return points;
	}
	#endregion
	/// <summary>
	/// Provided a hex code will return Color based on Unity Color System
	/// The input string should map to RGB. Ignore the alpha. To control the alpha, use the passed parameter
	/// 
	/// Learned Essential Knowledge from:
	/// http://answers.unity3d.com/questions/309936/convert-hexadecimal-color-ffaa09-to-rgb-values.html
	/// https://msdn.microsoft.com/en-us/library/system.globalization.numberstyles%28v=vs.110%29.aspx
	/// </summary>
	public static Color C_HexToColor(string hex, byte alpha_byte = 255)
	{
		// Reads the first six characters as RRGGBB, so a leading "#" makes the parse throw;
		// "ff8000" gives 255, 128, 0. Alpha comes only from alpha_byte.
		byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
		return new Color32(r, g, b, alpha_byte);
	}
	public static Color C_GetNearbyColor(Color color, float variance = .05f, float alpha_val = 1)
	{ 
		// Each channel moves by up to plus or minus variance and is not clamped here.
		return new Color(color.r + (-variance + 2 * variance * UnityEngine.Random.value), 
							color.g + (-variance + 2 * variance * UnityEngine.Random.value),
							color.b + (-variance + 2 * variance * UnityEngine.Random.value), 
							alpha_val); 
	}
	public static Vector2 C_GetVector2FromAngle(float angle_in_degrees, float magnitude)
	{ return new Vector2(Mathf.Cos(angle_in_degrees * Mathf.Deg2Rad), Mathf.Sin(angle_in_degrees * Mathf.Deg2Rad)) * magnitude; }
	public static float M_PositiveFloatMod(float value, float max_value = 360)
	{
		// Floor-based, so the result lies in [0, max_value) even for negatives: -30 gives 330 and
		// 725 gives 5.
		int amount = Mathf.FloorToInt(value / max_value);
		return value - amount * max_value;
	}
	public static bool M_InRange(float focal_point, float allowed_range, float point_in_question)
	{
		// Both ends are inclusive.
		return (point_in_question >= focal_point - allowed_range) && (point_in_question <= focal_point + allowed_range);
	}
	public static float M_RandomPitch(float base_value = 1, float allowed_deviation = .1f)
	{
		// Uniform between base minus and base plus the deviation, 0.9 to 1.1 by default.
		return (base_value - allowed_deviation + 2 * UnityEngine.Random.value * allowed_deviation);
	}
	/// <summary>
	/// Calculates the direction needed to move in order to reach goal_pos;
	/// then applies a percentage of that movement directly (using damper as the multiplier). Good for
	/// mimicking the results of elastic connections, or having an arm follow a goal.
	/// </summary>
	public static void C_ElasticMoveToPos(Rigidbody2D rb, Vector3 goal_pos, float damper = .1f)
	{
		Vector3 start_pos = rb.transform.position;

		Vector2 diff = new Vector2(goal_pos.x - start_pos.x, goal_pos.y - start_pos.y);
		// Moves damper of the remaining gap per call, so with 0.1 each call leaves 90% of the
		// distance. MovePosition takes effect on the next physics step, and z is dropped.
		rb.MovePosition(new Vector2(start_pos.x + damper * diff.x, start_pos.y + damper * diff.y));
	}

	/// <summary>
	/// Calculates the direction needed to move in order to reach goal_pos;
	/// then applies a percentage of that movement directly (using damper as the multiplier). Good for
	/// mimicking the results of elastic connections, or having an arm follow a goal.
	/// </summary>
	public static void C_ElasticMoveTransform(Transform mover_transform, Vector3 goal_pos, float damper = .1f, bool change_local_position = false)
	{
		// Same damping as C_ElasticMoveToPos; z is set to 0 in both branches.
		if (change_local_position)
		{
			Vector3 start_pos = mover_transform.localPosition;

			Vector2 diff = new Vector2(goal_pos.x - start_pos.x, goal_pos.y - start_pos.y);
			mover_transform.localPosition = new Vector3(start_pos.x + damper * diff.x, start_pos.y + damper * diff.y, 0);
		}
		else
		{
			Vector3 start_pos = mover_transform.position;

			Vector2 diff = new Vector2(goal_pos.x - start_pos.x, goal_pos.y - start_pos.y);
			mover_transform.position = new Vector3(start_pos.x + damper * diff.x, start_pos.y + damper * diff.y, 0);
		}
	}

	public static float C_MoveTransform_DEPRECed(Transform mover_transform, Vector3 goal_pos, float spd_per_frame = .1f)
	{
		Vector3 start = mover_transform.position;
		float diff_x = goal_pos.x - start.x;
		float diff_y = goal_pos.y - start.y;

		float diff_x_abs = Mathf.Abs(diff_x);
		float diff_y_abs = Mathf.Abs(diff_y);

		// Each axis is capped separately, so a diagonal step covers up to about 1.41 times
		// spd_per_frame. The return value is the L1 distance before this step.
		if (diff_x_abs > spd_per_frame)
		{
			diff_x = diff_x > 0 ? spd_per_frame : -spd_per_frame;
		}
		if (diff_y_abs > spd_per_frame)
		{
			diff_y = diff_y > 0 ? spd_per_frame : -spd_per_frame;
		}

		mover_transform.position = new Vector3(mover_transform.position.x + diff_x,
			mover_transform.position.y + diff_y, 0);

		return diff_x_abs + diff_y_abs;
	}

	public static float C_MoveTowards(Transform mover_transform, Vector3 goal_pos, float tiles_per_sec_spd = 1)
	{
		Vector2 dir = goal_pos - mover_transform.position;
		// Direction is divided by |x| + |y|, so diagonal motion is slower: (1,1) becomes (0.5,
		// 0.5), about 0.71 of the nominal speed.
		float unit_len = Mathf.Abs(dir.x) + Mathf.Abs(dir.y);
		//Handle the case when pos and goal are the same.
		if (unit_len == 0)
		{
			return 0f;
		}
		Vector2 unit_dir = dir / unit_len;
		Vector2 frame_movement = tiles_per_sec_spd * Time.deltaTime * unit_dir;
		float dist = Vector2.Distance(mover_transform.position, goal_pos);
		float frame_dist = frame_movement.magnitude;
		// End the movement and truncate leftover early, if it was calculated to surpass the goal this frame.
		if (dist < frame_dist)
		{
			mover_transform.position = goal_pos;
			return dist;
		}
		mover_transform.position = new Vector3(mover_transform.position.x + frame_movement.x,
			mover_transform.position.y + frame_movement.y, mover_transform.position.z);
		// Returns the distance moved this frame; z is kept.
		return frame_dist;
	}

	/// <summary>
	/// Given GameObject, check if a gale has made parent-child contact
	/// </summary>
	public static void C_DisownStickies(Transform potential_carrier, int expected_children = 0, Vector2 parents_knockback = default(Vector2))
	{
		// An equal child count means no stickies to release.
		if (potential_carrier.childCount == expected_children)
		{
			return;
		}

		int index = 0;
		// Children are collected first and detached afterwards, since changing a parent while
		// enumerating a transform's children alters the collection being walked.
		Transform[] excessive_children = new Transform[potential_carrier.childCount - expected_children];
		foreach (Transform child in potential_carrier)
		{
			if (child.CompareTag(tag_gale_mine) || child.CompareTag(tag_sticky_trap))
			{
				excessive_children[index] = child;
				index++;
			}
		}
		for (int i = 0; i < index; i++)
		{
			// Detached before being told, so InformDisowned runs with no parent set.
			excessive_children[i].parent = null;
			if (excessive_children[i].CompareTag(tag_gale_mine))
			{
				excessive_children[i].GetComponent<GaleMineLogic>().InformDisowned(parents_knockback);
			}
			else if (excessive_children[i].CompareTag(tag_sticky_trap))
			{
				excessive_children[i].GetComponent<SnapTrapLogic>().InformDisowned(parents_knockback,potential_carrier);
			}
		}
	}
	#region E_PREFIX_ENEMY_OR_ENVIRONMENT_SPECIFIC_UTILITIES
	/// <summary>
	/// Checks whether the player is standing just above the top edge of the given box collider.
	/// </summary>
	public static bool E_GaleIsAbove(BoxCollider2D enemys_box_collider, int num_rays = 4)
	{
		// Rays start 0.1 in from the top-left corner, run to the top-right corner and probe 0.25
		// upward for the player layer.
		RaycastHit2D hit = C_CastMultiRays(
						C_GetBoxCorner(enemys_box_collider, false, true, .1f, 0),
						C_GetBoxCorner(enemys_box_collider, true, true, 0, 0),
						new Vector2(0, .25f),
						GL.mask_PLAYER, num_rays);
		if (!hit)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Uses a Collider as the basis for Trigger. It's because I wanted a double-edged lip
	/// like player's, but also wide atop head. Used for Beetle's SensingState.
	/// </summary>
	public static Collider2D E_SightBox(Vector3 eye, Vector2 size_of_sightbox, DIRECTION dir,int interest_mask)
	{
		Vector2 top_left_pt, bot_right_pt;

		float size_y_half = size_of_sightbox.y / 2;
		float size_x_half = size_of_sightbox.x / 2;

		// The box extends from the eye in dir; any other value, such as LEFT_N_RIGHT, centres it
		// on the eye. Example: size (4,2) facing RIGHT from (0,0) covers (0,1) to (4,-1).
		if (dir == DIRECTION.UP)
		{
			top_left_pt = new Vector2(eye.x - size_x_half, eye.y + size_of_sightbox.y);
			bot_right_pt = new Vector2(eye.x + size_x_half, eye.y );
		}
		else if (dir == DIRECTION.DOWN)
		{
			top_left_pt = new Vector2(eye.x - size_x_half, eye.y);
			bot_right_pt = new Vector2(eye.x + size_x_half, eye.y - size_of_sightbox.y);
		}
		else if (dir == DIRECTION.LEFT)
		{
			top_left_pt = new Vector2(eye.x - size_of_sightbox.x, eye.y + size_y_half);
			bot_right_pt = new Vector2(eye.x , eye.y - size_y_half);
		}
		else if (dir == DIRECTION.RIGHT)
		{
			top_left_pt = new Vector2(eye.x, eye.y + size_y_half);
			bot_right_pt = new Vector2(eye.x + size_of_sightbox.x, eye.y - size_y_half);
		}
		else
		{
			top_left_pt = new Vector2(eye.x - size_x_half, eye.y + size_y_half);
			bot_right_pt = new Vector2(eye.x + size_x_half, eye.y - size_y_half);
		}

		return Physics2D.OverlapArea(top_left_pt,bot_right_pt,interest_mask);
	}
	/// <summary>
	/// Same box as E_SightBox, returning every overlapping collider.
	/// </summary>
	public static Collider2D[] E_SightBoxAll(Vector3 eye, Vector2 size_of_sightbox, DIRECTION dir, int interest_mask)
	{
		Vector2 top_left_pt, bot_right_pt;

		float size_y_half = size_of_sightbox.y / 2;
		float size_x_half = size_of_sightbox.x / 2;

		if (dir == DIRECTION.UP)
		{
			top_left_pt = new Vector2(eye.x - size_x_half, eye.y + size_of_sightbox.y);
			bot_right_pt = new Vector2(eye.x + size_x_half, eye.y);
		}
		else if (dir == DIRECTION.DOWN)
		{
			top_left_pt = new Vector2(eye.x - size_x_half, eye.y);
			bot_right_pt = new Vector2(eye.x + size_x_half, eye.y - size_of_sightbox.y);
		}
		else if (dir == DIRECTION.LEFT)
		{
			top_left_pt = new Vector2(eye.x - size_of_sightbox.x, eye.y + size_y_half);
			bot_right_pt = new Vector2(eye.x, eye.y - size_y_half);
		}
		else if (dir == DIRECTION.RIGHT)
		{
			top_left_pt = new Vector2(eye.x, eye.y + size_y_half);
			bot_right_pt = new Vector2(eye.x + size_of_sightbox.x, eye.y - size_y_half);
		}
		else
		{
			top_left_pt = new Vector2(eye.x - size_x_half, eye.y + size_y_half);
			bot_right_pt = new Vector2(eye.x + size_x_half, eye.y - size_y_half);
		}

		return Physics2D.OverlapAreaAll(top_left_pt, bot_right_pt, interest_mask);
	}

	public static bool E_ObstacleBlockingSight(Vector2 position_1, Vector2 position_2, int mask_obstacles)
	{
		if (Physics2D.Linecast(position_1, position_2, mask_obstacles))
		{
			return true;
		}

		return false;
	}
	/// <summary>
	/// Used when needing to know ALL four corners that are residing inside a mask.
	/// As input, pass a GameObject.bounds
	/// Bits 1, 2, 4, 8 correspond to LEFT_TOP, RIGHT_TOP, LEFT_BOT, RIGHT_BOT
	/// </summary>
	public static int E_CornersResideInMaskCheck(Bounds bounds, Vector2 offset, int layer_mask, float skin_width = 0)
	{
		int corner_status = 0;

		Vector2 left_top = new Vector2(bounds.min.x + skin_width, bounds.max.y - skin_width) + offset;
		Vector2 right_top = new Vector2(bounds.max.x - skin_width, bounds.max.y - skin_width) + offset;
		Vector2 left_bot = new Vector2(bounds.min.x + skin_width, bounds.min.y + skin_width) + offset;
		Vector2 right_bot = new Vector2(bounds.max.x - skin_width, bounds.min.y + skin_width) + offset;


		if (Physics2D.OverlapPoint(left_top, layer_mask))
		{
			// Corner bits add up: both top corners inside gives 3, and all four give 15.
			corner_status = corner_status + 1;
		}
		if (Physics2D.OverlapPoint(right_top, layer_mask))
		{
			corner_status = corner_status + 2;
		}
		if (Physics2D.OverlapPoint(left_bot, layer_mask))
		{
			corner_status = corner_status + 4;
		}
		if (Physics2D.OverlapPoint(right_bot, layer_mask))
		{
			corner_status = corner_status + 8;
		}
		return corner_status;
	}

	public static void E_AlertNearbyAllies(int message_to_send, Vector3 origin_of_alert, Vector2 alert_box_size)
	{
		// LEFT_N_RIGHT has no branch of its own, so the box is centred on the alert origin.
		Collider2D[] triggers_cast = E_SightBoxAll(origin_of_alert, alert_box_size, DIRECTION.LEFT_N_RIGHT, GL.mask_ENEMY);

		for (int i = 0; i < triggers_cast.Length; i++)
		{
			//Attempt to grab all Triggers found in the sensing_box
			IMessageInterface receiving_entity = triggers_cast[i].gameObject.GetComponent(typeof(IMessageInterface)) as IMessageInterface;
			if (receiving_entity != null)
			{
				// Sent once per collider, so an ally with several colliders in the box hears it
				// more than once.
				receiving_entity.InformEvent(message_to_send);
			}
		}
	}
	#endregion
	#region UTILITIES

	/// <summary>
	/// Used for applying wind force. Use Water as WallLayer for unique cases (Vaporize).
	/// Intended for use in one function call.
	/// </summary>
	public static void E_MassMoveObjects(Vector2 affected_area_ptA, Vector2 affected_area_ptB, int affected_mask, Vector2 movement)
	{
		Collider2D[] collide_list = Physics2D.OverlapAreaAll(affected_area_ptA, affected_area_ptB, affected_mask);
		// Each collider is handled separately, so an object with two colliders in the area is
		// moved twice.
		for (int i = 0; i < collide_list.Length; i++)
		{
			Collider2D item = collide_list[i];
			Mover2 subject_mover = item.GetComponent<Mover2>();

			// Mover2 takes priority. Otherwise a Rigidbody2D gets 1.5 times the movement added to
			// its velocity, and anything else is translated directly.
			if (subject_mover != null)
			{
				subject_mover.OutsideForceMove(movement);
			}
			else
			{
				Rigidbody2D rb2d = item.GetComponent<Rigidbody2D>();
				if (rb2d != null)
				{
					rb2d.velocity += 1.5f * movement;
				}
				else
				{
					item.transform.Translate(movement);
				}
			}
		}
	}

	/// <summary>
	/// Relative to outer boundary of bounds corners, ray from the vertical face of the bounds, consistently placed spaced
	/// </summary>
	public static Vector2 M_FootstepFinder(Bounds bc, int num_rays = 3,
											float scan_distance = 2, float skin_width = .015f)
	{
		float vertical_face = bc.center.y;
		float left_min = bc.min.x + skin_width;
		float right_max = bc.max.x - 2 * skin_width;
		// Rays spread evenly across the width, so num_rays must be at least 2; all start at the
		// vertical centre and cast down.
		float between_gap = Mathf.Abs((right_max - left_min) / (num_rays - 1));
		Vector2 closest_loc = new Vector2(bc.center.x, vertical_face);
		// Only hits closer than 100 count; with no hit the centre point is returned.
		float smallest_distance = 100;
		for (int i = 0; i < num_rays; i++)
		{
			Vector2 start_loc = new Vector2(left_min + i * between_gap, vertical_face);
			RaycastHit2D traversal = Physics2D.Raycast(start_loc, -Vector2.up, scan_distance,
													mask_GROUND_LIFTABLE_OWP_ENEMY | mask_WATER);
			if (traversal && traversal.distance < smallest_distance)
			{
				closest_loc = start_loc;
				smallest_distance = traversal.distance;
			}
		}
		return closest_loc;
	}

	public static void E_PlayFootstepSfx(Vector2 foot_location,float volume = 1,
											float pitch = 1, float pan = .5f, 
											bool use_global_audio = false, int global_audio_index = 0,
											bool mute_if_enemy_present= false,
											float scan_distance = 2)
	{
		RaycastHit2D traversal;
		if (mute_if_enemy_present)
		{
			traversal = Physics2D.Raycast(foot_location, -Vector2.up, scan_distance,
																	mask_GROUND_LIFTABLE_OWP_ENEMY | mask_WATER);

		}
		else
		{
			traversal = Physics2D.Raycast(foot_location, -Vector2.up, scan_distance,
																	mask_GROUND_LIFTABLE_OWP | mask_WATER);
		}
		if (!traversal)
		{
			return;
		}
		int common_sfx_to_use = 0;
		int layer_hit = traversal.collider.gameObject.layer;

		// Standing on an enemy never plays a footstep.
		if (layer_hit == num_layer_ENEMY)
		{
			return;
		}
		if (mute_if_enemy_present && layer_hit == num_layer_ENEMY)
		{
			return;
		}
		else if (layer_hit == num_layer_WATER)
		{
			common_sfx_to_use = 10;
		}
		else if (layer_hit == num_layer_GROUND || layer_hit == num_layer_ONEWAYPLATFORM)
		{
			// Ground and one-way platforms keep their footstep variant in transform z, so z 3
			// plays common sfx 33. Water plays 40, and any other layer plays 30.
			common_sfx_to_use = (int)traversal.collider.transform.position.z;
		}
		common_sfx_to_use += 30;
		if (use_global_audio)
		{
			PT2.sound_g.PlayGlobalCommonSfx(common_sfx_to_use,volume, pitch, global_audio_index);
		}
		else
		{
			PT2.sound_g.PlayCommonSfx(common_sfx_to_use, foot_location, volume, pan, pitch);
		}
	}

	/// <summary>
	/// Returns the suspected water surface.. If no water found, returns Vector3.zero
	/// </summary>
	public static Vector3 E_FindWaterSurface(Vector3 client_pos, float client_height, ref string water_color_string)
	{
		// Casts from client_height above the position down twice that height, reaching as far
		// below as it starts above.
		float diameter = 2 * client_height;
		RaycastHit2D hit = Physics2D.Raycast(new Vector2(client_pos.x, client_pos.y + client_height),
										-Vector2.up, diameter, mask_WATER);
		Debug.DrawLine(new Vector2(client_pos.x, client_pos.y + client_height),
					   new Vector2(client_pos.x, client_pos.y + client_height - diameter), Color.red, .2f);
		if (!hit)
		{
			return Vector3.zero;
		}
		else
		{
			// The colour is replaced only when the caller passed a non-null string, which is why
			// callers seed it with the default.
			if (water_color_string != null)
			{
				water_color_string = hit.collider.GetComponent<WaterLogic>()._water_splash_color_string;
			}
			// A hit is reported as (x, surface y, 0). Vector3.zero means no water, so a surface
			// exactly at the origin reads as none.
			return new Vector3(client_pos.x, (client_pos.y + client_height) - hit.distance, 0);
		}
	}

	/// <summary>
	/// Pass the bounds of a collider, and generate all relevant water splashing elements
	/// </summary>
	/// <returns>false if water wasn't even detected within test range.</returns>
	public static bool E_GenerateWaterSplashViaBounds(Vector3 position, Bounds bounds, bool no_splash_if_water_absent = true,
		int common_sfx_to_play = 141, float vol = 1, float pan = .4f)
	{
		string water_color = WaterLogic.default_water_splash_color;

		Vector3 reported_water_surface = E_FindWaterSurface(position, bounds.size.y, ref water_color);

		if (no_splash_if_water_absent && reported_water_surface == Vector3.zero)
		{
			return false;
		}

		int num_anim_splashes = 0;
		int num_color_particles = 4;
		// A height up to 0.9 gives 0 splash animations and 4 particles, up to 1.9 gives 1 and 6,
		// and taller gives 2 and 8.
		if (bounds.size.y > .9f)
		{
			if (bounds.size.y > 1.9f)
			{
				num_anim_splashes = 2;
				num_color_particles = 8;
			}
			else
			{
				num_anim_splashes = 1;
				num_color_particles = 6;
			}
		}

		PT2.sound_g.PlayCommonSfx(common_sfx_to_play, position, vol, pan, M_RandomPitch());

		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
			position,
			num_color_particles,
			Vector2.zero,
			DIRECTION.UP, water_color);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH,
			reported_water_surface,
			num_anim_splashes,
			Vector2.zero,
			DIRECTION.UP, water_color);


		return true;
	}

	public static bool E_GenerateWaterSplash(Vector3 position, int water_splash_intensity, bool no_splash_if_water_absent = true,
		int common_sfx_to_play = 141, float vol = 1, float pan = .4f)
	{
		string water_color = WaterLogic.default_water_splash_color;

		// Looks for water up to 4 units above and below the position.
		Vector3 reported_water_surface = E_FindWaterSurface(position, 4, ref water_color);

		if (no_splash_if_water_absent && reported_water_surface == Vector3.zero)
		{
			return false;
		}

		int num_color_particles;

		// Intensity 0 to 2 also sets the number of splash animations; any other value throws.
		if (water_splash_intensity == 2)
		{
			num_color_particles = 8;
		}
		else if (water_splash_intensity == 1)
		{
			num_color_particles = 6;
		}
		else if (water_splash_intensity == 0)
		{
			num_color_particles = 4;
		}
		else
		{
			throw new Exception("Requested Unsupported Water Splash intensity: " + water_splash_intensity);
		}

		PT2.sound_g.PlayCommonSfx(common_sfx_to_play, position, vol, pan, M_RandomPitch());

		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL,
			position,
			num_color_particles,
			Vector2.zero,
			DIRECTION.UP, water_color);
		PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH,
			reported_water_surface,
			water_splash_intensity,
			Vector2.zero,
			DIRECTION.UP, water_color);


		return true;
	}

	/// <summary>
	/// JMovingPlatform programmers can use this to get an idea of how free a path is.
	/// It's just computation and no non-trivial costs in the moment.
	/// 
	/// platbox: can be a Cloud Platform or other platform the player can ride that allows for
	/// enemy to step safely onto the platform's surface
	/// direction: that end of the platform to test the path
	/// collision_mask: used to check the path for obstacles/walls etc.
	/// ANGLE LIMIT: The angular limit to consider a surface 'walkable'; greater than this is considered obstacle
	/// NUM_SCAN_ATTEMPTS: how many obstacles to confront in the path before dare arriving at the conclusion
	///	that the path is undoubtedly free
	/// JUMP_HEIGHT: How tall of a surface will an enemy actually attempt to scale without deferring to another path.
	/// </summary>
	/// <returns>The available distance.</returns>
	public static float E_GetAvailableDistance(BoxCollider2D platbox, DIRECTION direction, int collision_mask, 
			float angle_limit = 50, int num_scan_attempts = 3, float jump_height = 3)
	{
		float final_length = 0;
		float adjusted_to_just_above_ground = .25f;
		Bounds platform_dimensions = platbox.bounds;

		Vector2 scanning_origin, raycast_direction;
		if (direction == DIRECTION.LEFT)
		{
			scanning_origin = new Vector2(platform_dimensions.min.x, platform_dimensions.min.y
										+ adjusted_to_just_above_ground);
			raycast_direction = new Vector2(-1, 0);
		}
		else
		{
			scanning_origin = new Vector2(platform_dimensions.max.x, platform_dimensions.min.y
										+ adjusted_to_just_above_ground);
			raycast_direction = new Vector2(1, 0);
		}

		// Each pass either walks a slope, jumps an obstacle or ends; num_scan_attempts caps the
		// number of passes.
		while (num_scan_attempts > 0)
		{
			num_scan_attempts--;
			RaycastHit2D path_scan = Physics2D.Raycast(scanning_origin, raycast_direction, 
												float.MaxValue, collision_mask);
			if (!path_scan)
			{
				// No obstacle ahead at all is reported as 1000.
				return 1000;
			}
			else
			{
				final_length += path_scan.distance;
				float angle_of_surface = Vector2.Angle(path_scan.normal, Vector2.up);
				if (angle_of_surface < angle_limit)
				{
					// A walkable slope: step up 1 unit and continue from where it was hit.
					scanning_origin.y++;
					//Use seperate ternary to ensure the computation is straight
					scanning_origin.x += direction == DIRECTION.RIGHT ? path_scan.distance : -path_scan.distance;
				}
				else //The angle made is so steep that it beats walking on sloped hill
				{
					//Shift the X position over, shift the Y position above the platform (the jump_height);
					float jump_x = scanning_origin.x + (direction == DIRECTION.RIGHT ? 
						path_scan.distance + .5f : -path_scan.distance - .5f);
					// Probes down from jump_height above the base, half a unit past the obstacle.
					float jump_y = scanning_origin.y - adjusted_to_just_above_ground + jump_height;
					Vector2 jump_origin = new Vector2(jump_x, jump_y);

					//Detect if there is anything below in this spot to deduce reachability
					RaycastHit2D jump_scan = Physics2D.Raycast(jump_origin, new Vector2(0, -1), jump_height);

					//Not Reachable; thus, the solution found so far is the optimal solution. Return
					if (!jump_scan)
					{
						return final_length;
					}
					// Ground within 0.1 of the probe top is too high to land on, so the path ends.
					if (jump_scan.distance < .1f)
					{
						return final_length;
					}
					//Otherwise is reachable..

					final_length += .5f;  //Slight penalty for having to go up a jump-altitude. Will bias us away.
					//Move it over to the jump-entry point; set values that will manage the next
					//	iteration in the While Loop.
					scanning_origin = jump_scan.point + new Vector2(0, adjusted_to_just_above_ground);
				}
			}
		}

		return final_length;
	}

	public static float E_GetAvailableDistance2(BoxCollider2D platbox, DIRECTION direction, int collision_mask,
	                                           float jump_height = 3, float distance_to_check = 12,
												float scan_step_dx = 1.5f, float angle_limit = 46)
	{
		float adjusted_to_just_above_ground = .1f;
		// Starts at 0.1; with the defaults, 8 steps of 1.5 reach 12.1 and end the search.
		float distance_explored = adjusted_to_just_above_ground;
		Bounds ground_info = platbox.bounds;
		Vector2 search_origin;
		if (direction == DIRECTION.LEFT)
		{
			search_origin = new Vector2(ground_info.min.x, ground_info.min.y + .1f);
		}
		else
		{
			search_origin = new Vector2(ground_info.max.x, ground_info.min.y + .1f);
		}
		Vector2 ray_direction_down = new Vector2(0, -1);
		bool start_search_at_top = false;
		int num_loops = 0;

		while (distance_explored < distance_to_check)
		{
			num_loops++;
			start_search_at_top = false;
			search_origin.x += direction == DIRECTION.LEFT ? -scan_step_dx : scan_step_dx;
			distance_explored += scan_step_dx;
			RaycastHit2D floor_scan = Physics2D.Raycast(search_origin, ray_direction_down, 100, collision_mask);

			// A distance of 0 means no floor was found or the ray started inside a collider; retry
			// from jump_height higher.
			if (floor_scan.distance == 0)
			{
				search_origin.y += jump_height;
				floor_scan = Physics2D.Raycast(search_origin, ray_direction_down, 100, collision_mask);
				start_search_at_top = true;
				if(floor_scan.distance == 0)
				{
					// Nothing was found even from the higher start, so report the distance before
					// this step.
					return (distance_explored - scan_step_dx);
				}
			}
			if (start_search_at_top)
			{
				float angle_of_surface = Vector2.Angle(floor_scan.normal, Vector2.up);
				// After a jump, only surfaces within angle_limit of flat count.
				if (angle_of_surface > angle_limit)
				{
					return (distance_explored - scan_step_dx);
				}
			}

			// Drop the origin to 0.1 above the floor found, ready for the next step.
			search_origin.y -= (floor_scan.distance + .1f);

		}
		return distance_explored;
	}

	/// <summary>
	/// Nudges the platbox outwards in eight directions, in growing steps, until it no longer overlaps wall_layer.
	/// </summary>
	public static void C_UnstickPlatbox(BoxCollider2D platbox, int wall_layer)
	{
		Bounds platbox_bounds = (platbox.bounds);
		// Shrunk by 0.03 so a box that merely touches a wall does not count as stuck.
		platbox_bounds.Expand(-.03f);
		float leftmost = platbox_bounds.min.x;
		float uppermost = platbox_bounds.max.y;
		float rightmost = platbox_bounds.max.x;
		float bottommost = platbox_bounds.min.y;
		Vector2 top_left = new Vector2(leftmost, uppermost);
		Vector2 bot_right = new Vector2(rightmost, bottommost);
		Collider2D collision = Physics2D.OverlapArea(top_left, bot_right, wall_layer);
		if (!collision)
		{
			return;
		}
		float delta;
		int checker = 8;
		int directional = 0;
		float ir = .33f;
		while (collision)
		{
			// checker starts at 8, so the first ring tests 0.33 away. Every 8 tries the step grows
			// by 0.33, and the direction cycles through up, up-right, right, down-right, down,
			// down-left, left and up-left.
			delta = Mathf.FloorToInt(checker / 8) * ir;
			directional = checker % 8;
			switch (directional)
			{
				case 0:
					{
						top_left = new Vector2(leftmost, uppermost + delta);
						bot_right = new Vector2(rightmost, bottommost + delta);
						break;
					}
				case 1:
					{
						top_left = new Vector2(leftmost + delta, uppermost + delta);
						bot_right = new Vector2(rightmost + delta, bottommost + delta);
						break;
					}
				case 2:
					{
						top_left = new Vector2(leftmost + delta, uppermost);
						bot_right = new Vector2(rightmost + delta, bottommost);
						break;
					}
				case 3:
					{
						top_left = new Vector2(leftmost + delta, uppermost - delta);
						bot_right = new Vector2(rightmost + delta, bottommost - delta);
						break;
					}
				case 4:
					{
						top_left = new Vector2(leftmost, uppermost - delta);
						bot_right = new Vector2(rightmost, bottommost - delta);
						break;
					}
				case 5:
					{
						top_left = new Vector2(leftmost - delta, uppermost - delta);
						bot_right = new Vector2(rightmost - delta, bottommost - delta);
						break;
					}
				case 6:
					{
						top_left = new Vector2(leftmost - delta, uppermost);
						bot_right = new Vector2(rightmost - delta, bottommost);
						break;
					}
				case 7:
					{
						top_left = new Vector2(leftmost - delta, uppermost + delta);
						bot_right = new Vector2(rightmost - delta, bottommost + delta);
						break;
					}
				default:
					{
						break;
					}
			}
			collision = Physics2D.OverlapArea(top_left, bot_right, wall_layer);
			checker++;
			// Stops once checker passes 200, about 25 rings or 8.25 units out, and leaves the box
			// where it was.
			if (checker > 200)
			{
				return;
			}
		}
		DebugTexter.Inform("Unstuck at iteration: " + checker, "ffffff", false, false, -1, 0);
		// The midpoint of the free area becomes the new position.
		Vector3 final_pos = Vector2.Lerp(top_left, bot_right, .5f);
		platbox.transform.position = final_pos;
	}

	public static bool C_PlatboxWillNotCollide(Vector3 position, Vector2 size, Vector2 offset, 
											int mask_to_check, float skin_width = 0.015f,string[] tags_to_ignore = null)
	{
		float size_y_half = size.y / 2;
		float size_x_half = size.x / 2;
		// The box is inset by skin_width on every side so touching surfaces do not count.
		Vector2 top_left_pt = new Vector2(position.x - size_x_half + skin_width, position.y+ size_y_half - skin_width);
		Vector2 bot_right_pt = new Vector2(position.x + size_x_half - skin_width, position.y -size_y_half + skin_width);
		top_left_pt += offset;
		bot_right_pt += offset;
		// Debug markers only.
		D_DrawPoint(top_left_pt, .1f);
		D_DrawPoint(bot_right_pt, .1f);
		if (tags_to_ignore == null)
		{
			if (Physics2D.OverlapArea(top_left_pt, bot_right_pt, mask_to_check))
			{
				return false;
			}
			return true;
		}
		Collider2D[] collision = Physics2D.OverlapAreaAll(top_left_pt, bot_right_pt, mask_to_check);

		for (int i = 0; i < collision.Length; i++)
		{
			bool found_match = false;
			for (int j = 0; j < tags_to_ignore.Length; j++)
			{
				// Only the listed tags are ignored; any other overlapping collider means a
				// collision.
				if (collision[i].tag == tags_to_ignore[j])
				{
					found_match = true;
					break;
				}
			}

			if (!found_match)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Applies to BOTH the platbox.size and the platbox.offset, so there is no need to follow SetHitbox() with
	/// something to fix the offset. Allows multiple objects to attempt to grow their boxes... grow_all.. +name
	/// indicates that these objects want the boxes to grow to a certain size, if at all. otherwise, base off it..
	/// </summary>
	public static void C_SetHitbox(BoxCollider2D bc, Vector2 size, Vector2 offset, int mask_up, int mask_down, int mask_sides,
		float down_owp_allowance = .2f, float x_skinwidth = .015f, float y_skinwidth = .01f, bool grow_all_at_once = false)
	{
		// Height growth comes back as (up, down) and width growth as (left, right).
		Vector2 upward_and_downward = _CalculateGrowthInY(bc, size, mask_up, mask_down, down_owp_allowance, y_skinwidth);
		Vector2 sides = _CalculateGrowthInX(bc, size, mask_sides, x_skinwidth);
		// Nothing to grow, shrink or re-offset, so the collider is left as it is.
		if (sides == Vector2.zero && upward_and_downward == Vector2.zero && offset == bc.offset)
		{
			return;
		}

		if (grow_all_at_once)
		{
			// All-or-nothing applies to height only. If the room found above and below is less
			// than requested, nothing changes, width included.
			float desired_y_growth = size.y - bc.size.y;
			float actual_y_growth = upward_and_downward.x + upward_and_downward.y;
			if (actual_y_growth < desired_y_growth)
			{
				return;
			}
		}

		_GrowBoxCollider(
			bc,
			upward_and_downward.x, upward_and_downward.y, sides.x, sides.y,
			offset);
	}

	/// <summary>
	/// The main calculating computation of size required in x
	/// </summary>
	static Vector2 _CalculateGrowthInX(BoxCollider2D bc, Vector2 size, int collision_mask,
		float x_skinwidth)
	{
		if (size.x == bc.size.x)
		{
			return Vector2.zero;
		}
		else if (size.x < bc.size.x)//Shrinking has NO Collision Calculations.
		{
			// Shrinking is split evenly with no collision checks: width 2 to 1 gives (-0.5, -0.5).
			float i_dunt_like_this_factor = -1 * ((bc.size.x - size.x) / 2);
			return new Vector2(i_dunt_like_this_factor, i_dunt_like_this_factor);
		}
		else //Just grow outwards proportionally. No need for screwing with the center of mass.
		{
			float desired_growth = size.x - bc.size.x;
			Bounds bounds = bc.bounds;
			Vector2 lt_corner_to_start_scan = new Vector2(bounds.min.x, bounds.min.y + x_skinwidth);
			Vector2 rt_corner_to_start_scan = new Vector2(bounds.max.x, bounds.min.y + x_skinwidth);
			Vector2 lt_corner_to_end_scan = new Vector2(bounds.min.x, bounds.max.y - x_skinwidth);
			Vector2 rt_corner_to_end_scan = new Vector2(bounds.max.x, bounds.max.y - x_skinwidth);
			HashSet<RaycastHit2D> left_obstacles = C_CastMultiRaysAll_RaycastHit2D(
						lt_corner_to_start_scan,
						lt_corner_to_end_scan,
						new Vector2(-desired_growth, 0), collision_mask, 5,orange_color);
			HashSet<RaycastHit2D> right_obstacles = C_CastMultiRaysAll_RaycastHit2D(
						rt_corner_to_start_scan,
						rt_corner_to_end_scan,
						new Vector2(desired_growth, 0), collision_mask,5, orange_color,false);

			float avail_land_on_left = desired_growth;
			float avail_land_on_right = desired_growth;
			foreach (RaycastHit2D hit in left_obstacles)
			{
				if (hit && hit.distance < avail_land_on_left)
				{
					avail_land_on_left = hit.distance;
				}
			}
			foreach (RaycastHit2D hit in right_obstacles)
			{
				if (hit && hit.distance < avail_land_on_right)
				{
					avail_land_on_right = hit.distance;
				}
			}
			// A wall touching both sides blocks all growth.
			if (avail_land_on_left == 0 && avail_land_on_right == 0)
			{
				return Vector2.zero;
			}
			else if ((avail_land_on_left + avail_land_on_right) <= desired_growth)
			{
				// Not enough room for the full growth, so each side takes what it has and the box
				// ends narrower than asked.
				return new Vector2(avail_land_on_left, avail_land_on_right);
			}
			else
			{
				//If avail_land_on_x == desired_growth (growth was cut short by a wall)
				//any amount it dips over is accounted for and saved... 
				//otherwise the MAX value is used
				//(or else stalemate will be reached whenever a wall is hit in this direction)
				float eq_land_both_sides = desired_growth / 2;
				// Enough room overall: split evenly and move any side's shortfall to the other.
				// Example: growth 2 with room 0.4 on the left and 2 on the right gives (0.4, 1.6).
				float set_x_left = eq_land_both_sides;
				float set_x_right = eq_land_both_sides;

				float desired_addon_to_left = avail_land_on_left - set_x_left;
				float desired_addon_to_right = avail_land_on_right - set_x_right;

				if (desired_addon_to_left >= 0 && desired_addon_to_right >= 0)
				{
					return new Vector2(set_x_left, set_x_right);
				}
				else if (desired_addon_to_left < 0)
				{
					return new Vector2(avail_land_on_left, set_x_right + Mathf.Abs(desired_addon_to_left));
				}
				else // AVAIL ON RIGHT IS FAULTY
				{
					return new Vector2(set_x_left + Mathf.Abs(desired_addon_to_right), avail_land_on_right);
				}
			}
		}
	}

	/// <summary>
	/// returns a Vector2 that corresponds to how much each side may grow, 
	/// </summary>
	static Vector2 _CalculateGrowthInY(BoxCollider2D bc, Vector2 size, int collision_mask_up, int collision_mask_down,float owp_allowance = .2f,
		float y_skinwidth = .01f)
	{
		if (size.y == bc.size.y)
		{
			return Vector2.zero;
		}
		else if (size.y < bc.size.y)
		{
			float i_dunt_like_this_factor = -1 * ((bc.size.y - size.y) / 2);
			return new Vector2(i_dunt_like_this_factor, i_dunt_like_this_factor);
		}
		else //Just grow outwards proportionally
		{
			float desired_growth = size.y - bc.size.y;

			Bounds bounds = bc.bounds;
			Vector2 left_startpt = new Vector2(bounds.min.x + y_skinwidth, bounds.min.y);
			Vector2 right_startpt = new Vector2(bounds.max.x - y_skinwidth, bounds.min.y);
			Vector2 left_endpt = new Vector2(bounds.min.x + y_skinwidth, bounds.max.y);
			Vector2 right_endpt = new Vector2(bounds.max.x - y_skinwidth, bounds.max.y);
			HashSet<RaycastHit2D> upward_obstacles = C_CastMultiRaysAll_RaycastHit2D(
				left_endpt,
				right_endpt,
				new Vector2(0, desired_growth), collision_mask_up, 5, orange_color);
			HashSet<RaycastHit2D> downward_obstacles = C_CastMultiRaysAll_RaycastHit2D(
						left_startpt,
						right_startpt,
						new Vector2(0, -desired_growth), collision_mask_down, 10, orange_color, false);

			float avail_land_on_up = desired_growth;
			float avail_land_on_down = desired_growth;
			foreach (RaycastHit2D hit in upward_obstacles)
			{
				if (hit && hit.distance < avail_land_on_up)
				{
					avail_land_on_up = hit.distance;
				}
			}
			bool found_owp_close = false;
			foreach (RaycastHit2D hit in downward_obstacles)
			{
				if (hit && hit.distance < avail_land_on_down)
				{
					avail_land_on_down = hit.distance;
					// This holds for the nearest hit so far, since it is updated only when a
					// closer hit replaces the minimum.
					found_owp_close = hit.collider.gameObject.layer == num_layer_ONEWAYPLATFORM;
				}
			}
			// This handles the case where OWP's are crowding us out because it's actually
			// in the middle of its transition with the Player, but Box Casting
			// would cut it off Relatively. Trying to raycast from the endpt of a potential box,
			// is still odd at the moment.. since even a couple pixels of OWP will hinder into
			// us falling through. So we must fudge the value... 0.
			//This might be due to the fact that I didn't learn raycasting origins correctly...
			if (avail_land_on_down < owp_allowance && found_owp_close)
			{
				avail_land_on_down = 0;
			}

			if (avail_land_on_up == 0 && avail_land_on_down == 0)
			{
				return Vector2.zero;
			}
			else if ((avail_land_on_up + avail_land_on_down) <= desired_growth)
			{
				return new Vector2(avail_land_on_up, avail_land_on_down);
			}
			else
			{
				float eq_land_both_sides = desired_growth / 2;
				float set_x_left = eq_land_both_sides;
				float set_x_right = eq_land_both_sides;

				float desired_addon_to_up = avail_land_on_up - set_x_left;
				float desired_addon_to_down = avail_land_on_down - set_x_right;

				if (desired_addon_to_up >= 0 && desired_addon_to_down >= 0)
				{
					return new Vector2(set_x_left, set_x_right);
				}
				else if (desired_addon_to_up < 0)
				{
					return new Vector2(avail_land_on_up, set_x_right + Mathf.Abs(desired_addon_to_up));
				}
				else // AVAIL ON RIGHT IS FAULTY
				{
					return new Vector2(set_x_left + Mathf.Abs(desired_addon_to_down), avail_land_on_down);
				}
			}

		}
	}

	/// <summary>
	/// Handles scaling and such.
	/// </summary>
	static void _GrowBoxCollider(BoxCollider2D bc, float up_growth, float down_growth, float left_growth,
									float right_growth, Vector2 offset)
	{
		Vector3 old_position = bc.transform.position;
		// Works from world-space bounds. The new edges are the old ones pushed out per side, and
		// the transform is moved so the collider centre lands midway between them.
		float new_left_edge = bc.bounds.min.x - left_growth;
		float new_right_edge = bc.bounds.max.x + right_growth;
		float new_up_edge = bc.bounds.max.y + up_growth;
		float new_down_edge = bc.bounds.min.y - down_growth;
		float new_center_x = new_left_edge + (new_right_edge - new_left_edge) / 2;
		float new_center_y = new_down_edge + (new_up_edge - new_down_edge) / 2;
		//offset.x needs to be reverse facing when we're facing right
		if (bc.transform.localScale.x >= 0)
		{
			bc.transform.position = new Vector3(new_center_x - offset.x, new_center_y - offset.y,
				bc.transform.position.z);
		}
		else // LocalScale.x < 0 -- FACING RIGHT
		{
			bc.transform.position = new Vector3(new_center_x + offset.x, new_center_y - offset.y,
				bc.transform.position.z);
		}

		// Size grows by both sides' growth combined; a negative value shrinks that side.
		bc.size = new Vector2(bc.size.x + left_growth + right_growth, bc.size.y + up_growth + down_growth);
		bc.offset = offset;
	}
	#endregion
	// REAL_GL_METHODS_ARE_ALL_ABOVE _______________________ THE BELOW ARE FOR TESTING
	#region ExtraneousDebugStuff
	public static void D_PrintAttackResult(Hurtbox.AttackResult attack_result)
	{
		float additional_damage_done = attack_result.final_damage_transferred;
		DebugTexter.Inform("DMG occurred! dmg=" + additional_damage_done +
			"/ knockback=" + attack_result.knock_back, "ffffff", false, false, -1, 0);
	}

	public static string D_PrintIntArrayToString(int[] data_array, int entries_per_row)
	{
		string message = string.Empty;
		for (int i = 0; i < data_array.Length; i++)
		{
			message += data_array[i] + ", ";
			// entries_per_row must be positive; a newline follows every entries_per_row values.
			if ((i + 1) % entries_per_row == 0)
			{
				message += "\n";
			}
		}

		return message;
	}

	/// <summary>
	/// Handy for testing masks; should print a singular layer name. Otherwise, it is a combound masks
	/// </summary>
	public static string D_PrintMaskToString(int masks)
	{
		string message = string.Empty;
		// Lists the layer name of every set bit; a mask holding only layer 0 gives "Default".
		for (int i = 0; i < 32; i++)
		{
			int bit = 1 << i;
			int check = bit & masks;
			if (check != 0)
			{
				if (message == string.Empty)
				{
					message = LayerMask.LayerToName(i);
				}
				else
				{
					message = message + ", " + LayerMask.LayerToName(i);
				}
			}
		}
		return message;
	}

	/// <summary>
	/// Produces an 'X' marks the spot effect
	/// </summary>
	public static void D_DrawPoint(Vector2 point, float duration = .1f)
	{
		// Draws an X one unit across, centred on the point.
		Vector2 lt = point + new Vector2(-.5f, .5f);
		Vector2 rb = point + new Vector2(.5f, -.5f);
		Vector2 rt = point + new Vector2(.5f, .5f);
		Vector2 lb = point + new Vector2(-.5f, -.5f);

		Debug.DrawLine(lt, rb, Color.red, duration);
		Debug.DrawLine(rt, lb, Color.red, duration);
	}

	/// <summary>
	/// Color to represent for all lines, defaulted
	/// </summary>
	public static void D_DrawRect(Vector2 ptA, Vector2 ptB, string color = null, float time = .1f)
	{
		// ptA and ptB are opposite corners.
		Vector2 ptC = new Vector2(ptB.x, ptA.y);
		Vector2 ptD = new Vector2(ptA.x, ptB.y);
		Color spec_color = color == null ? Color.white : GL.C_HexToColor(color);
		Debug.DrawLine(ptA, ptC, spec_color,time);
		Debug.DrawLine(ptC, ptB, spec_color, time);
		Debug.DrawLine(ptB, ptD, spec_color, time);
		Debug.DrawLine(ptD, ptA, spec_color, time);
	}

	#endregion
	#region DEV_TOOLS
	/// <summary>
	/// Arguments to 'sort_layers' are those supported by Unity string literals.
	/// /see https://docs.unity3d.com/ScriptReference/Renderer-sortingLayerName.html
	/// </summary>
	public static void D_CheckSortLayerName(string sort_layer_name)
	{
		// Keep this list in step with the cases of ConvertSortLayerNameToID.
		if (sort_layer_name != "bg_tiles" && 
			sort_layer_name != "fg_tiles" && 
			sort_layer_name != "game_objects" &&
			sort_layer_name != "back_parallax" &&
			sort_layer_name != "front_parallax" &&
			sort_layer_name != "fg_effects" &&
			sort_layer_name != "ui_elements" &&
			sort_layer_name != "text")
		{
			throw new System.Exception("Use case of 'sort_layer_name' specified an invalid sort_layer_name. Culprit: "
										+ sort_layer_name);
		}
	}

	public static int ConvertSortLayerNameToID(string sort_layer_name)
	{
		switch (sort_layer_name)
		{
			case "bg_tiles":
				return GL.sort_layer_bg_tiles;
			case "fg_tiles":
				return GL.sort_layer_fg_tiles;
			case "game_objects":
				return GL.sort_layer_game_objects;
			case "back_parallax":
				return GL.sort_layer_back_parallax;
			case "front_parallax":
				return GL.sort_layer_front_parallax;
			case "fg_effects":
				return GL.sort_layer_fg_effects;
			case "ui_elements":
				return GL.sort_layer_ui_elements;
			case "text":
				return GL.sort_layer_text;
			default:
				throw new System.Exception("ConvertSortLayerNameToID received an unsupported 'sort_layer_name': "
										+ sort_layer_name);
		}
	}

	public static void ResolveSpriteRenderOrder(SpriteRenderer sprite, string sort_format)
	{
		// sort_format is "layer,order", for example "game_objects,5"; a missing or non-numeric
		// order makes int.Parse throw.
		var sort = sort_format.Split(',');
		sprite.sortingLayerName = sort[0];
		sprite.sortingOrder = int.Parse(sort[1]);
	}
	#endregion
	
}
