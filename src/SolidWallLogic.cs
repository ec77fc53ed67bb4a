/*
 * Drives a puzzle wall that switches between solid and passable. Awake caches the animator, sprite
 * and both colliders, so it must run before InitializeSolidWall. InitializeSolidWall uses the
 * graphic profile to pick either a box collider on the ground layer or a flat edge collider on the
 * one-way-platform layer, then sets the starting sprite, state and collider from initial_state.
 * Each later Activate call flips or sets the state, plays the matching animation, toggles the
 * chosen collider and forwards the resolved message through the stored puzzle map.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SolidWallLogic : MonoBehaviour, IPuzzleElement {
	private int _profile;
	private int _puzzle_id;

	/// <summary>
	/// Holds only FLIP_ON or FLIP_OFF after initialization; Activate reads it to resolve a NONE
	/// message into a toggle.
	/// </summary>
	private PUZZLE_MSG _current_state;

	/// <summary>
	/// May be null, in which case Activate forwards nothing.
	/// </summary>
	private string _gis_puzzle_map;

	private Animator _anim;
	private SpriteRenderer _sprite;

	private Transform _transform;
	private Transform _graphic_transform;

	// Box Collider Mode
	private BoxCollider2D _platbox_bc;

	// Edge Collider Mode for One-Way-Platforms
	private EdgeCollider2D _edge_collider;
	/// <summary>
	/// True means the box collider is the one toggled by state changes; false means the edge
	/// collider is.
	/// </summary>
	private bool _using_platbox;

	private float _wait_time;

	private void Awake() {
		_transform = transform;
		_anim = GetComponentInChildren<Animator>();
		_sprite = _anim.GetComponent<SpriteRenderer>();
		_graphic_transform = _anim.transform;

		_platbox_bc = GetComponent<BoxCollider2D>();
		_edge_collider = GetComponent<EdgeCollider2D>();
	}

	public void InitializeSolidWall(int graphic_profile, int puzzle_id, int initial_state, string gis_instruction,
			string sort_format_string) {
		// data setup
		_profile = graphic_profile;
		_puzzle_id = puzzle_id;
		// The animator stays off so the static sprite chosen below shows until the first Activate
		// turns it on.
		_anim.enabled = false; // start disabled
		_gis_puzzle_map = gis_instruction;

		// sorting; if string was null, use default sort order
		if (sort_format_string == null) {
			_sprite.sortingLayerID = GL.sort_layer_game_objects;
			_sprite.sortingOrder = 42;
		} else {
			GL.ResolveSpriteRenderOrder(_sprite, sort_format_string);
		}

		// the actual logic branchpoint; depending on profile and initial state,
		// determine the solid wall's setup and what sprite to use for a given state
		switch (graphic_profile) {
			case -1: // WE-style wall; one-way platform
				// Height is ignored in edge mode; only the width shapes the platform line.
				_UseBoxColliderOverOWP(false, 3.0f, 0.0f);

				if (initial_state == 0) {
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[29];
					_current_state = PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled = false;
				} else {
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[28];
					_current_state = PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled = true;
				}
				break;

			case 0: // MU-style wall
				_UseBoxColliderOverOWP(true, 3.0f, 1.0f);

				if (initial_state == 0) {
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[14];
					_current_state = PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled = false;
				} else {
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[13];
					_current_state = PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled = true;
				}
				break;

			case 1: // ES-style wall
				_UseBoxColliderOverOWP(true, 1.0f, 3.0f);

				if (initial_state == 0) {
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[16];
					_current_state = PUZZLE_MSG.FLIP_OFF;
					_platbox_bc.enabled = false;
				} else {
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[15];
					_current_state = PUZZLE_MSG.FLIP_ON;
					_platbox_bc.enabled = true;
				}
				break;

			case 2: // OW-style wall; one-way platform
				_UseBoxColliderOverOWP(false, 3.0f, 0.0f);

				if (initial_state == 0) {
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[20];
					_current_state = PUZZLE_MSG.FLIP_OFF;
					_edge_collider.enabled = false;
				} else {
					_sprite.sprite = PT2.sprite_lib.puzzle_sprites[19];
					_current_state = PUZZLE_MSG.FLIP_ON;
					_edge_collider.enabled = true;
				}
				break;

				// add more as needed!
		}
	}

	/// <summary>
	/// Enables the chosen collider and disables the other; callers then disable the chosen one when
	/// the initial state is off.
	/// </summary>
	private void _UseBoxColliderOverOWP(bool use_platbox, float width, float height) {
		_using_platbox = use_platbox;

		if (use_platbox) {
			gameObject.layer = GL.num_layer_GROUND;
			_platbox_bc.enabled = true;
			_edge_collider.enabled = false;

			_platbox_bc.size = new Vector2(width, height);
		} else {
			gameObject.layer = GL.num_layer_ONEWAYPLATFORM;
			_platbox_bc.enabled = false;
			_edge_collider.enabled = true;

			// A flat segment centred on the object, e.g. width 3 gives points (-1.5, 0) and (1.5,
			// 0).
			Vector2[] temp = new Vector2[] {
				new Vector2(-width/2, 0),
				new Vector2(width/2, 0)
			};

			_edge_collider.points = temp;
		}
	}

	public void Activate(PUZZLE_MSG new_message) {
		if (new_message == PUZZLE_MSG.NONE) {
			// NONE toggles the current state: a wall that is FLIP_ON receives FLIP_OFF, and the
			// reverse.
			new_message = _current_state == PUZZLE_MSG.FLIP_ON ? PUZZLE_MSG.FLIP_OFF : PUZZLE_MSG.FLIP_ON;
		}

		_anim.enabled = true;
		_anim.SetInteger(GL.anim, _RetrieveAnimToPlay(new_message));

		if (new_message == PUZZLE_MSG.FLIP_ON) {
			_current_state = PUZZLE_MSG.FLIP_ON;

			// Only the collider picked during initialization is touched; the other stays disabled.
			if (_using_platbox) {
				_platbox_bc.enabled = true;
			} else {
				_edge_collider.enabled = true;
			}
		} else {
			_current_state = PUZZLE_MSG.FLIP_OFF;

			if (_using_platbox) {
				_platbox_bc.enabled = false;
			} else {
				_edge_collider.enabled = false;
			}
		}

		// The forwarded message is already resolved, so a NONE input arrives as FLIP_ON or
		// FLIP_OFF.
		if (_gis_puzzle_map != null) {
			PT2.GIS_Execute_GisPuzzleMap(_gis_puzzle_map, new_message);
		}
	}

	// Retrieve a number representing an Animation state
	private int _RetrieveAnimToPlay(PUZZLE_MSG new_message) {
		// Each profile owns a pair of animator values, on then off; for example, profile 1 with
		// FLIP_OFF returns 3. An unlisted profile returns 0.
		switch (_profile) {
			case -1: 
				return new_message == PUZZLE_MSG.FLIP_ON ? 6 : 7;  // wall_we

			case 0: 
				return new_message == PUZZLE_MSG.FLIP_ON ? 0 : 1;  // wall_mu

			case 1: 
				return new_message == PUZZLE_MSG.FLIP_ON ? 2 : 3;  // wall_es

			case 2:
				return new_message == PUZZLE_MSG.FLIP_ON ? 4 : 5;  // wall_ow

			default: return 0; // you'll never get here.
		}
	}
}
