/*
 * Moves a grabbed liftable object (a box or a circle) relative to a master transform, using one of
 * six behaviors, and sends GALE_CMD commands when a behavior finishes or the hold breaks.
 * SnapObject attaches the object, makes its rigidbody kinematic and enables the component.
 * SetBehavior must come next: it reads the master's BoxCollider2D and the liftable's colliders,
 * sets the target distances and break limits, and picks the state function. Each Update runs that
 * state function. It builds movement_vector, may push or weigh obstacles through MoveObstacles,
 * and then calls Move, which resolves slopes and raycast collisions before translating.
 * BreakConnection restores normal physics, clears every reference and disables the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LiftableMover : MonoBehaviour {

    /// <summary>
    /// Margin kept between the collider and what it hits. Ray origins are pulled inward by this
    /// amount on each side, and resolved moves stop this far short of a hit, so the next frame's
    /// rays still start clear of the contact.
    /// </summary>
    const float skin_width = .015f;

    /// <summary>
    /// Numeric values are explicit. Only SetBehavior's if-chain maps each value to its state
    /// function.
    /// </summary>
    public enum MOVE_BEHAVIOR {
        FOLLOW_GALE         = 0,
        RISE_ABOVE_GALE     = 1,
        GET_OVER_GALE_HEAD  = 2,
        CARRIED_BY_GALE     = 3,
        GET_AWAY_FROM_GALE  = 4,
        DROPPED_BY_GALE     = 5,
    }
    /// <summary>
    /// Written only by SetBehavior. _VerticalCollisions also reads it, to knock other liftables
    /// aside while carrying.
    /// </summary>
    public MOVE_BEHAVIOR curr_move_behavior;

    /// <summary>
    /// Null until SetBehavior runs. Update calls it every frame, so SetBehavior has to follow
    /// SnapObject before the first Update.
    /// </summary>
    Action StateFn;

    public Transform _liftable_transform;

    /// <summary>
    /// The object the liftable is positioned against. SnapObject sets it and BreakConnection clears
    /// it.
    /// </summary>
    Transform master_transform;

    BoxCollider2D _bc;
    CircleCollider2D _cc;
    public BoxLogic _logic;
    Rigidbody2D _rb;

    RaycastOrigins _raycast_origins;

    /// <summary>
    /// Move calls Reset on it and the collision passes fill it again. FollowGale reads below after
    /// its Move to detect a lost grip.
    /// </summary>
    public CollisionInfo collision_info;
    /// <summary>
    /// Displacement for this frame, built by the active state function. MoveObstacles may scale it
    /// down or zero it before Move.
    /// </summary>
    public Vector3 movement_vector;

    public float max_climb_angle = 80;
    public float max_descend_angle = 75;

    /// <summary>
    /// Reset by SetBehavior and advanced by Update. RiseAboveGale adds extra time while stuck, and
    /// GetAwayFromGalesHead waits until it exceeds 0.4.
    /// </summary>
    float timer;
    public float sound_timer;

    /// <summary>
    /// Set in SnapObject from the box's size.y / 2, or from the circle's radius.
    /// </summary>
    float _liftable_half_height;

    public int horizontal_ray_count = 4;
    public int vertical_ray_count = 4;

    /// <summary>
    /// Filled by CalculateRaySpacing: the gaps between parallel rays across the shrunk bounds.
    /// </summary>
    float horizontal_ray_spacing;
    float vertical_ray_spacing;

    /// <summary>
    /// Move lowers it by deltaTime on each call. While it is positive, the collision passes skip
    /// hits as described at each check.
    /// </summary>
    float _ignore_owp_time;

    /// <summary>
    /// Both are assigned in Start. FollowGale moves with standard_mask; every other state moves
    /// with carried_mask.
    /// </summary>
    public int standard_mask;
    public int carried_mask;

    /// <summary>
    /// Target offset from the master. It is on the x axis for FOLLOW_GALE (negative when the master
    /// is to the right) and on the y axis for RISE_ABOVE_GALE. CarriedByGale also reads it,
    /// although SetBehavior leaves it unchanged for that behavior, so it keeps the previous
    /// behavior's value.
    /// </summary>
    public float _ideal_distance;

    /// <summary>
    /// Countdown of consecutive airborne frames that FollowGale tolerates before it breaks the
    /// hold. SetBehavior and every grounded frame reset it to 3.
    /// </summary>
    int _frames_not_on_ground;

    /// <summary>
    /// Position before the latest move. It is used to measure how far a move really went (stuck
    /// detection) and how far a circle has rolled.
    /// </summary>
    Vector3 _old_position;

    /// <summary>
    /// The largest allowed |dx| and |dy| between master and liftable. The states compare against
    /// these to break the hold or to decide success.
    /// </summary>
    public float break_connection_limit_x;
    public float break_connection_limit_y;

    /// <summary>
    /// Leaves the component disabled, so Update does nothing until SnapObject enables it.
    /// </summary>
    void Start() {
        timer = 0;
        sound_timer = 0;
        enabled = false;
        carried_mask = GL.mask_GROUND_LIFTABLE_ENEMY;
        standard_mask = GL.mask_GROUND_LIFTABLE_OWP;
        _old_position = Vector3.zero;
    }

    /// <summary>
    /// Clears the timers and _old_position so stuck detection starts fresh in the new behavior.
    /// Sizes come from the master's BoxCollider2D, which must exist.
    /// </summary>
    public void SetBehavior(MOVE_BEHAVIOR new_behavior) {
        curr_move_behavior = new_behavior;
        _old_position = Vector3.zero;
        timer = 0;
        sound_timer = 0;
        BoxCollider2D bc = master_transform.GetComponent<BoxCollider2D>();
        float half_width = bc.size.x / 2;
        float half_height = bc.size.y / 2;
        // For a box, half_mover_height is taken from size.x (half its width), because the offsets
        // it feeds are horizontal. For a circle it is the radius.
        float half_mover_height = _logic._is_box ? _bc.size.x / 2 : _liftable_half_height;
        if (curr_move_behavior == MOVE_BEHAVIOR.FOLLOW_GALE) {
            _frames_not_on_ground = 3;
            // Example: a master 1 wide and a box 1 wide give 0.5 + 0.5 + 0.1875 = 1.1875 as the
            // ideal gap, and 2.0 as the break limit.
            _ideal_distance = half_width + half_mover_height + 3f / 16 /*0.1875f*/;
            break_connection_limit_x = half_width + half_mover_height + 1f;
            break_connection_limit_y = 1.5f * half_height;
            // When the master stands to the right, the sign flips so the liftable is held on the
            // master's left. With the master at x = 5, the target x is 3.8125.
            if (master_transform.position.x > _liftable_transform.position.x) {
                _ideal_distance *= -1;
            }
            StateFn = _STATE_FN_FollowGale;
        } else if (curr_move_behavior == MOVE_BEHAVIOR.RISE_ABOVE_GALE) {
            // The clearance above the master's top depends on PT2.IS_PHO_2: 0.125 in one case,
            // 0.1125 in the other.
            if (PT2.IS_PHO_2) {
                _ideal_distance = half_height + _liftable_half_height + 2f / 16/*0.125f*/;
            } else {
                _ideal_distance = half_height + _liftable_half_height + 0.1125f;
            }
            StateFn = _STATE_FN_RiseAboveGale;
        } else if (curr_move_behavior == MOVE_BEHAVIOR.GET_OVER_GALE_HEAD) {
            // Only the x limit is set here. GetOverGalesHead uses it as the "close enough" test
            // when the liftable stops moving.
            break_connection_limit_x = half_width + half_mover_height;
            StateFn = _STATE_FN_GetOverGalesHead;
        } else if (curr_move_behavior == MOVE_BEHAVIOR.CARRIED_BY_GALE) {
            break_connection_limit_x = half_width + half_mover_height;
            // Allows 1 unit of vertical slack beyond the stacked half heights before CarriedByGale
            // breaks the hold.
            break_connection_limit_y = half_height + _liftable_half_height + 1f;
            StateFn = _STATE_FN_CarriedByGale;
        } else if (curr_move_behavior == MOVE_BEHAVIOR.GET_AWAY_FROM_GALE) {
            // The target horizontal distance for GetAwayFromGalesHead: the liftable just clears
            // the master's side, plus 1/16.
            break_connection_limit_x = half_width + half_mover_height + 1f / 16/*0.0625f */;
            StateFn = _STATE_FN_GetAwayFromGalesHead;
        } else if (curr_move_behavior == MOVE_BEHAVIOR.DROPPED_BY_GALE) {
            StateFn = _STATE_FN_DroppedByGale;
        }
    }

    /// <summary>
    /// Attaches the liftable. The object must carry a BoxLogic whose box or circle collider matches
    /// _is_box, because every later bounds query reads the collider picked here.
    /// </summary>
    public void SnapObject(GameObject liftable_to_move, Transform new_master_transform) {
        enabled = true;
        master_transform = new_master_transform;
        _liftable_transform = liftable_to_move.transform;
        _old_position = _liftable_transform.position;
        _logic = liftable_to_move.GetComponent<BoxLogic>();
        if (_logic._is_box) {
            _bc = _logic._box_collider;
            _cc = null;
            _liftable_half_height = _bc.size.y / 2;
        } else {
            _bc = null;
            _cc = _logic._circle_collider;
            _liftable_half_height = _cc.radius;
        }

        _rb = _logic._rb;
        _logic.special_logic.OUTSIDE_Grabbed();
        // Zeroes rotation and locks it, then makes the body kinematic, so only this component's
        // Translate calls move the object while it is held.
        _liftable_transform.eulerAngles = Vector3.zero;
        _rb.fixedAngle = true;
        _logic._last_kinematic_change_time = Time.time;
        _rb.isKinematic = true;
        // Runs after the collider fields are set, because it reads their bounds. Ray spacing is
        // computed once here; Move and OutsideForceMove compute it again on each call.
        _StabilizeOnOwpPlatform();
        CalculateRaySpacing();
    }

    /// <summary>
    /// Releases the liftable. A second call returns at once because _liftable_transform is already
    /// null.
    /// </summary>
    public void BreakConnection(Vector2 throw_force = default(Vector2), bool is_thrown = false) {
        if (_liftable_transform == null) { return; }
        _logic.thrown_by_player = is_thrown;
        _rb.velocity = throw_force;
        if (is_thrown) {
            // A throw first nudges the object 1/16 toward the throw's x direction and 1/16 up. The
            // throw force becomes the new rigidbody velocity.
            _liftable_transform.position += new Vector3(throw_force.x > 0 ? 1f/16 : -1f/16, 1f/16, 0);
            _logic.special_logic.OUTSIDE_Thrown();
        }
        // Gives rotation back to the object's own setting and makes the body dynamic again, then
        // drops every reference so Update's null guard stops the state machine.
        _rb.fixedAngle = _logic.always_fixed_angle;
        _logic._last_kinematic_change_time = Time.time;
        _rb.isKinematic = false;
        master_transform = null;
        _liftable_transform = null;
        _bc = null;
        _cc = null;
        _rb = null;
        _logic = null;
        enabled = false;
    }

    /// <summary>
    /// Used only when the liftable records a one-way platform under it: it raises the object so its
    /// bottom rests on the nearest surface found.
    /// </summary>
    private void _StabilizeOnOwpPlatform() {
        if (_logic._my_owp != null) {
            Bounds lift_bounds;
            if (_logic._is_box) {
                lift_bounds = _bc.bounds;
            } else {
                lift_bounds = _cc.bounds;
            }
            Vector2 top_left = new Vector2(lift_bounds.min.x, lift_bounds.max.y);
            Vector2 top_right = new Vector2(lift_bounds.max.x, lift_bounds.max.y);
            Vector2 direction = new Vector2(0, -lift_bounds.size.y);
            // The liftable is moved to the ignore layer during the cast so its own collider is not
            // reported as a hit.
            int old_layer = _liftable_transform.gameObject.layer;
            _liftable_transform.gameObject.layer = GL.num_layer_IGNORE;
            var hits = GL.C_CastMultiRaysAll_RaycastHit2D(top_left, top_right, direction, GL.mask_GROUND_LIFTABLE_OWP, 4);
            _liftable_transform.gameObject.layer = old_layer;
            if (hits.Count == 0) {
                return;
            }
            float min_dist = 3;
            foreach (RaycastHit2D rc2d in hits) {
                if (rc2d.distance < min_dist) {
                    min_dist = rc2d.distance;
                }
            }
            // The rays start at the top and are as long as the height, so the gap is height minus
            // the nearest hit distance. Example: height 1 and nearest hit 0.9 lift the object by
            // 0.1.
            float diff = lift_bounds.size.y - min_dist;
            if (diff > 2) {
                // bypass this code if the "platform" is a decoy, really far away
                return;
            }
            _liftable_transform.Translate(new Vector3(0, diff, 0));
        }
    }

    /// <summary>
    /// Returns true when the one-way-platform surface below is sloped and rises toward x_direction
    /// (its normal points up and against the travel). FollowGale then treats a lost ground contact
    /// as climbing rather than as a drop.
    /// </summary>
    private bool _IsMovingOffLiftableIncline (float x_direction) {
        Bounds lift_bounds;
        if (_logic._is_box) {
            lift_bounds = _bc.bounds;
        } else {
            lift_bounds = _cc.bounds;
        }
        Vector2 top_left = new Vector2(lift_bounds.min.x, lift_bounds.max.y);
        Vector2 top_right = new Vector2(lift_bounds.max.x, lift_bounds.max.y);
        // Reaches 1.5 times the height downward from the top, so surfaces up to half a height
        // below the bottom are found.
        Vector2 direction = new Vector2(0, -1.5f * lift_bounds.size.y);
        RaycastHit2D hit = GL.C_CastMultiRays(top_left, top_right, direction, GL.mask_OWP, 2);
        if (hit) {
            float ground_angle = Vector2.Angle(hit.normal, Vector2.up);
            if (ground_angle == 0) {
                return false;
            }
            bool ground_is_moving_contra_lift = x_direction > 0 ? hit.normal.x < 0 : hit.normal.x > 0;
            if (ground_is_moving_contra_lift) {
                if (hit.normal.y > 0) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Shifts the held object by an outside push, resolving only horizontal collisions against
    /// ground and liftables. collision_info is not reset here, only velocity_old is updated.
    /// Returns the displacement actually applied.
    /// </summary>
    public Vector3 OutsideForceMove(Vector3 velocity) {
        // While following, downward pushes are refused and nothing moves.
        if (velocity.y < 0 && StateFn == _STATE_FN_FollowGale) {
            return Vector3.zero;
        }
        CalculateRaySpacing();
        UpdateRaycastOrigins();
        int old_layer = _liftable_transform.gameObject.layer;
        _liftable_transform.gameObject.layer = GL.num_layer_IGNORE;
        collision_info.velocity_old = velocity;
        if (velocity.x != 0) {
            _HorizontalCollisions(ref velocity, GL.mask_GROUND_LIFTABLE);
        }
        _liftable_transform.Translate(velocity);
        _liftable_transform.gameObject.layer = old_layer;
        return velocity;
    }

    /// <summary>
    /// The main collision-resolving move. It trims velocity against reaction_mask, translates the
    /// liftable and returns the applied displacement.
    /// </summary>
    public Vector3 Move (Vector3 velocity, int reaction_mask, bool push_back_against_master = false) {
        float orig_x_velocity = velocity.x;
        CalculateRaySpacing();
        UpdateRaycastOrigins();
        // The liftable's own layer is swapped to the ignore layer for the whole pass so its rays
        // never hit its own collider. It is restored after the translate.
        int old_layer = _liftable_transform.gameObject.layer;
        _liftable_transform.gameObject.layer = GL.num_layer_IGNORE;
        collision_info.Reset();
        collision_info.velocity_old = velocity;
        _ignore_owp_time -= Time.deltaTime;
        // The slope descent is applied first so that the horizontal and vertical passes work with
        // the velocity already bent along the slope. The horizontal pass runs before the vertical
        // one because the vertical rays are offset by the resolved velocity.x.
        if (velocity.y < 0) {
            _DescendSlope(ref velocity, reaction_mask);
        }
        if (velocity.x != 0) {
            _HorizontalCollisions(ref velocity, reaction_mask);
        }
        if (velocity.y != 0) {
            _VerticalCollisions(ref velocity, reaction_mask);
        }
        // If collision reversed the x direction (for example, pushed into a wall and bounced
        // back), the master is moved by that reversed x too: through Mover2.Move when it has one,
        // otherwise with a plain Translate.
        if (push_back_against_master) {
            if ((velocity.x > 0 && orig_x_velocity < 0) || (velocity.x < 0 && orig_x_velocity > 0)) {
                Vector3 master_push = new Vector3(velocity.x, 0, 0);
                Mover2 m2 = master_transform.GetComponent<Mover2>();
                if (m2 != null) {
                    m2.Move(master_push);
                } else {
                    master_transform.Translate(master_push);
                }
            }
        }
        _liftable_transform.Translate(velocity);
        _liftable_transform.gameObject.layer = old_layer;
        return velocity;
    }

    /// <summary>
    /// Casts vertical_ray_count rays up or down, each shifted by velocity.x, so they test where the
    /// object will be after its horizontal move. Each hit shortens rayLength, so the nearest
    /// surface sets the final velocity.y.
    /// </summary>
    void _VerticalCollisions(ref Vector3 velocity, int reaction_mask) {
        float directionY = Mathf.Sign(velocity.y);
        float rayLength = Mathf.Abs(velocity.y) + skin_width;
        for (int i = 0; i < vertical_ray_count; i++) {
            Vector2 rayOrigin = directionY == -1 ? _raycast_origins.bottom_left : _raycast_origins.top_left;
            rayOrigin += Vector2.right * (vertical_ray_spacing * i + velocity.x);
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * directionY, rayLength, reaction_mask);
            if (hit) {
                // While carried and rising faster than 0.1, any liftable hit above is knocked
                // aside. Its velocity is set to 3 × its horizontal offset from this object, and 7
                // upward.
                if (curr_move_behavior == MOVE_BEHAVIOR.CARRIED_BY_GALE && velocity.y > 0.1f && hit.collider.gameObject.layer == GL.num_layer_LIFTABLE) {
                    Rigidbody2D other_rb = hit.collider.gameObject.GetComponent<Rigidbody2D>();
                    other_rb.velocity = new Vector2(3f*(other_rb.transform.position.x - _liftable_transform.position.x), 7);
                }
                // One-way platforms block only downward moves, and only on the outer rays. The
                // leftmost ray counts a platform whose normal.x ≥ 0, the rightmost one whose
                // normal.x ≤ 0, and a flat platform counts for both. Inner rays skip one-way
                // platforms entirely.
                if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM) {
                    if (_ignore_owp_time > 0) {
                        continue;
                    }
                    if (directionY == 1) {
                        continue;
                    }
                    if (i == 0 || i == vertical_ray_count-1) {
                        if (hit.normal.x < 0) {
                            if (i != vertical_ray_count-1) {
                                continue;
                            }
                        } else if (hit.normal.x > 0) {
                            if (i != 0) {
                                continue;
                            }
                        }
                    } else {
                        continue;
                    }
                }
                velocity.y = (hit.distance - skin_width) * directionY;
                rayLength = hit.distance;
                if (collision_info.climbing_slope) {
                    // While climbing, a vertical stop also shortens x so the move stays on the
                    // slope line: x = y / tan(angle).
                    velocity.x = velocity.y / Mathf.Tan(collision_info.slope_angle * Mathf.Deg2Rad) * Mathf.Sign(velocity.x);
                }
                collision_info.below = directionY == -1;
                collision_info.above = directionY == 1;
            }
        }
        // After a climb, one horizontal ray from the new height checks for a change of slope
        // ahead. If the angle differs, x is cut to stop at that new slope's start, and its angle
        // is recorded for the next frame.
        if (collision_info.climbing_slope) {
            float directionX = Mathf.Sign(velocity.x);
            rayLength = Mathf.Abs(velocity.x) + skin_width;
            Vector2 rayOrigin = ((directionX == -1) ? _raycast_origins.bottom_left : _raycast_origins.bottom_right) + Vector2.up * velocity.y;
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, reaction_mask);
            if (hit) {
                float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
                if (slope_angle != collision_info.slope_angle) {
                    velocity.x = (hit.distance - skin_width) * directionX;
                    collision_info.slope_angle = slope_angle;
                }
            }
        }
    }

    /// <summary>
    /// Casts horizontal_ray_count rays from the leading side, from the bottom upward. The bottom
    /// ray alone can start a slope climb. Any other blocking hit clamps velocity.x to the hit
    /// distance minus the skin.
    /// </summary>
    void _HorizontalCollisions(ref Vector3 velocity, int reaction_mask) {
        float directionX = Mathf.Sign(velocity.x);
        float rayLength = Mathf.Abs(velocity.x) + skin_width;
        
        for (int i = 0; i < horizontal_ray_count; i++) {
            Vector2 rayOrigin = (directionX == -1) ? _raycast_origins.bottom_left : _raycast_origins.bottom_right;
            rayOrigin += Vector2.up * (horizontal_ray_spacing * i);
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, reaction_mask);
            if (hit) {
                // special conditions
                if (_ignore_owp_time > 0) {
                    continue;
                }
                if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM) {
                    // only handle path-blocking collisons
                    if (i != 0) {
                        continue;
                    }
                    // only handle collisions from below plat
                    if (velocity.y > 0) {
                        continue;
                    }
                    // don't collide into the plat
                    if (hit.normal.y < 0) {
                        continue;
                    }
                } else if (hit.collider.gameObject.layer == GL.num_layer_LIFTABLE) {
                    collision_info.pushing_against_liftable = true;
                }

                float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
                // A climbable slope on the bottom ray starts a climb. A descent in progress is
                // cancelled by restoring the velocity that Move started with.
                if (i == 0 && slope_angle <= max_climb_angle) {
                    if (collision_info.descending_slope) {
                        collision_info.descending_slope = false;
                        velocity = collision_info.velocity_old;
                    }
                    float distanceToSlopeStart = 0;
                    // On a slope not met last frame, the object first closes the gap to the
                    // slope's start. Only the remaining x is converted into climbing, and the gap
                    // is added back afterward.
                    if (slope_angle != collision_info.slope_angle_old) {
                        distanceToSlopeStart = hit.distance - skin_width;
                        velocity.x -= distanceToSlopeStart * directionX;
                    }
                    ClimbSlope(ref velocity, slope_angle);
                    velocity.x += distanceToSlopeStart * directionX;
                }
                // Blocks the move for walls that are too steep, and for any hit when no climb is
                // active. If a climb is active, y is recomputed from the shortened x as tan(angle)
                // × |x| so the object stays on the slope.
                if (!collision_info.climbing_slope || slope_angle > max_climb_angle) {
                    velocity.x = (hit.distance - skin_width) * directionX;
                    rayLength = hit.distance;

                    if (collision_info.climbing_slope) {
                        velocity.y = Mathf.Tan(collision_info.slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
                    }
                    collision_info.left = directionX == -1;
                    collision_info.right = directionX == 1;
                }
            }
        }
    }

    /// <summary>
    /// Collects the chain of liftables and enemies in the way of the move and totals their weight.
    /// Unless asked for the weight only, it scales the shift by lift_power minus that total and
    /// translates the chain by it. Returns the total weight.
    /// </summary>
    float MoveObstacles(ref Vector3 velocity, bool move_in_x_axis, float lift_power, bool get_weight_only = false) {
        HashSet<Transform> obstacles_weight = new HashSet<Transform>();
        float shift_amount;
        if (move_in_x_axis) {
            shift_amount = Mathf.Abs(velocity.x) + skin_width;
            shift_amount = (velocity.x > 0) ? shift_amount : -shift_amount;
            _GetObstaclesInWay_HelpFn(_liftable_transform, new Vector2(shift_amount, 0), 4, obstacles_weight);
        } else {
            shift_amount = Mathf.Abs(velocity.y) + skin_width;
            // The y branch always pushes upward, whatever the sign of velocity.y.
            _GetObstaclesInWay_HelpFn(_liftable_transform, new Vector2(0, shift_amount), 4, obstacles_weight);
        }
        float total_weight = 0;
        bool stopped_by_thick_obstacle = false;
        foreach (Transform t in obstacles_weight) {
            BoxLogic bl = t.GetComponent<BoxLogic>();
            // Objects without a BoxLogic, and other circle liftables, count as 10 each and mark
            // the move as blocked by a thick obstacle. The liftable itself is in the set and adds
            // its own weight.
            if (bl == null || (bl._is_box == false)) {
                if (_logic != bl) {
                    // it's a thick object, so it's a hard stop
                    stopped_by_thick_obstacle = true;
                    // but fake the calculations with + 10 weight
                    total_weight += 10f;
                } else {
                    total_weight += bl.weight;
                }
            } else {
                total_weight += bl.weight;
            }
        }
        if (get_weight_only) {
            return total_weight;
        }
        // Example: lift_power 3 and total weight 2 leave 1, so the shift is scaled by 0.65. A
        // velocity.x of 0.1 becomes (0.1 + 0.015) × 0.65 ≈ 0.075. Below −2 the move is cancelled.
        float final_weight = lift_power - total_weight;
        if (final_weight >= 3) {
            shift_amount *= 1;
        } else if (final_weight >= 2) {
            shift_amount *= .8f;
        } else if (final_weight >= 1) {
            shift_amount *= .65f;
        } else if (final_weight >= 0) {
            shift_amount *= .5f;
        } else if (final_weight >= -2) {
            shift_amount *= .05f;
        } else {
            shift_amount = 0;
        }
        if (shift_amount == 0) {
            if (move_in_x_axis) {
                velocity.x = 0;
            } else {
                velocity.y = 0;
            }
            return total_weight;
        }

        // The liftable is taken out of the set so only the obstacles are translated here. Move
        // shifts the liftable itself.
        obstacles_weight.Remove(_liftable_transform);
        if (stopped_by_thick_obstacle) {
            // A thick obstacle still lets the scaled velocity stand as it was when passed in, but
            // no obstacle is shifted.
            return total_weight; // don't shift any fluff if this obstacle will clearly drop back down
        }
        if (move_in_x_axis) {
            foreach (Transform t in obstacles_weight) {
                t.Translate(new Vector3(shift_amount, 0, 0));
            }
            velocity.x = shift_amount;
        } else {
            foreach (Transform t in obstacles_weight) {
                t.Translate(new Vector3(0, shift_amount, 0));
            }
            velocity.y = shift_amount;
        }

        return total_weight;
    }

    /// <summary>
    /// Recursively gathers passenger and everything its bounds would hit when moved by move_dir,
    /// into all_obstacles. The recursion stops after num_iterations_left levels, on a repeat, or
    /// once the set holds more than 6 entries (so at most 7).
    /// </summary>
    private void _GetObstaclesInWay_HelpFn(Transform passenger, Vector2 move_dir, int num_iterations_left, HashSet<Transform> all_obstacles) {
        if (num_iterations_left <= 0) {
            return;
        }
        if (all_obstacles.Contains(passenger) || all_obstacles.Count > 6) {
            return;
        }
        all_obstacles.Add(passenger);
        Collider2D col;
        BoxLogic bl = passenger.GetComponent<BoxLogic>();
        if (bl != null) {
            if (bl._is_box) {
                col = passenger.GetComponent<BoxCollider2D>();
            } else {
                col = passenger.GetComponent<CircleCollider2D>();
            }
        } else {
            col = passenger.GetComponent<Collider2D>();
        }
        Bounds cb = col.bounds;
        int old_layer = passenger.gameObject.layer;
        // The passenger is put on the ignore layer so its own collider does not show up in its
        // casts.
        passenger.gameObject.layer = GL.num_layer_IGNORE;
        HashSet<GameObject> new_obstacles;
        // The cast flags are chosen by direction: upward moves, rightward moves and leftward moves
        // each pass their own set of flags.
        if (move_dir.y > 0) {
            new_obstacles = GL.C_CastRaysAllByBounds(cb, true, true, false, true, move_dir, GL.mask_LIFTABLE_ENEMY, 4);
        } else if (move_dir.x > 0) {
            new_obstacles = GL.C_CastRaysAllByBounds(cb, false, false, false, true, move_dir, GL.mask_LIFTABLE_ENEMY, 4);
        } else if (move_dir.x < 0) {
            new_obstacles = GL.C_CastRaysAllByBounds(cb, true, false, true, true, move_dir, GL.mask_LIFTABLE_ENEMY, 4);
        } else {
            return;
        }
        passenger.gameObject.layer = old_layer;
        foreach (GameObject ob in new_obstacles) {
            _GetObstaclesInWay_HelpFn(ob.transform, move_dir, num_iterations_left-1, all_obstacles);
        }
    }

    /// <summary>
    /// Turns a horizontal speed into motion along a slope. Example: at 30° with velocity.x of 0.1,
    /// moveDistance is 0.0866, y becomes 0.0433 and x becomes 0.075. The climb is skipped when the
    /// object already rises faster than the slope would lift it, such as during a jump.
    /// </summary>
    void ClimbSlope(ref Vector3 velocity, float slope_angle) {
        float moveDistance = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
        float climbVelocityY = Mathf.Sin(slope_angle * Mathf.Deg2Rad) * moveDistance;

        if (velocity.y <= climbVelocityY) {
            velocity.y = climbVelocityY;
            velocity.x = (Mathf.Cos(slope_angle * Mathf.Deg2Rad) * moveDistance) * Mathf.Sign(velocity.x);
            collision_info.below = true;
            collision_info.climbing_slope = true;
            collision_info.slope_angle = slope_angle;
        }
    }

    void _DescendSlope(ref Vector3 velocity, int reaction_mask) {
        float directionX = Mathf.Sign(velocity.x);
        // The ray is cast from the trailing bottom corner, 5 units straight down.
        Vector2 rayOrigin = ((directionX == -1) ? _raycast_origins.bottom_right : _raycast_origins.bottom_left);
        RaycastHit2D hit = Physics2D.Raycast(rayOrigin, -Vector2.up, 5f, reaction_mask);

        if (hit) {
            float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
            if (slope_angle != 0 && slope_angle <= max_descend_angle) {
                // A descent applies only when the slope falls away in the direction of travel
                // (normal.x has the same sign as the move), and when the gap under the corner is
                // no larger than the drop this step covers along the slope, tan(angle) × |x|.
                if (Mathf.Sign(hit.normal.x) == directionX) {
                    if (hit.distance - skin_width <= Mathf.Tan(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x)) {
                        float moveDistance = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
                        float descendVelocityY = Mathf.Sin(slope_angle * Mathf.Deg2Rad) * moveDistance;
                        velocity.x = (Mathf.Cos(slope_angle * Mathf.Deg2Rad) * moveDistance) * Mathf.Sign(velocity.x);
                        velocity.y -= descendVelocityY;

                        collision_info.slope_angle = slope_angle;
                        collision_info.descending_slope = true;
                        collision_info.below = true;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Example: 1 × 1 bounds shrink to 0.97, and 4 rays give a spacing of 0.97 / 3 ≈ 0.323. Counts
    /// below 2 are raised to 2 to avoid dividing by zero.
    /// </summary>
    void CalculateRaySpacing() {
        Bounds bounds;
        if (_logic._is_box) {
            bounds = _bc.bounds;
        } else {
            bounds = _cc.bounds;
        }
        bounds.Expand(skin_width * -2);

        if (horizontal_ray_count < 2) {
            horizontal_ray_count = 2;
        }

        if (vertical_ray_count < 2) {
            vertical_ray_count = 2;
        }

        horizontal_ray_spacing = (bounds.size.y) / (horizontal_ray_count - 1);
        vertical_ray_spacing = (bounds.size.x) / (vertical_ray_count - 1);    
    }

    /// <summary>
    /// Stores the four corners of the collider bounds, shrunk by the skin on each side. It must run
    /// before any pass that reads _raycast_origins in the same frame.
    /// </summary>
    void UpdateRaycastOrigins() {
        Bounds bounds;
        if (_logic._is_box) {
            bounds = _bc.bounds;
        } else {
            bounds = _cc.bounds;
        }
        bounds.Expand(skin_width * -2);

        _raycast_origins.bottom_left = new Vector2(bounds.min.x, bounds.min.y);
        _raycast_origins.bottom_right = new Vector2(bounds.max.x, bounds.min.y);
        _raycast_origins.top_left = new Vector2(bounds.min.x, bounds.max.y);
        _raycast_origins.top_right = new Vector2(bounds.max.x, bounds.max.y);
    }

    void Update() {
        // After BreakConnection, _logic is null and the state machine stops.
        if (_logic == null) { return; }
        timer += Time.deltaTime;
        sound_timer += Time.deltaTime;
        StateFn();
    }

    /// <summary>
    /// Pulls the liftable toward a point beside the master, covering 90% of the x gap each frame,
    /// while pressing down at 15 units/s to keep ground contact.
    /// </summary>
    void _STATE_FN_FollowGale() {
        float ideal_x = master_transform.position.x + _ideal_distance;
        float ideal_y = -15f;
        movement_vector = new Vector3(0.9f * (ideal_x - _liftable_transform.position.x), ideal_y * Time.deltaTime, 0);

        float lift_power = PT2.gale_interacter.stats.lift_power + 1f;
        // Here the obstacles are only weighed, with 1 extra lift power. If they outweigh it, the
        // liftable does not move this frame.
        float dangerous_weight = MoveObstacles(ref movement_vector, true, lift_power, true);
        if (dangerous_weight <= lift_power) {
            Move(movement_vector, standard_mask, true);
            if (!_logic._is_box) {
                float delta_x = _liftable_transform.position.x - _old_position.x;
                // rotate according to wheel formula arc length = r theta
                float theta = delta_x / _cc.radius * Mathf.Rad2Deg;
                _logic._sprite.transform.eulerAngles = new Vector3(0, 0, _logic._sprite.transform.eulerAngles.z - theta);
            }
        }
        _old_position = _liftable_transform.position;

        // chance that box got dropped
        if (!collision_info.below && DistanceToGround() > 0.3f) {
            _frames_not_on_ground--;
            if (_frames_not_on_ground <= 0) {
                if (_IsMovingOffLiftableIncline(movement_vector.x)) {
                    Move(new Vector3(0, -movement_vector.y, 0), standard_mask, true);
                    return;
                }
                PT2.juicer.J_RotateSineWobble(_logic._sprite.transform);
                PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
                return;
            }
        } else {
            _frames_not_on_ground = 3;
        }

        // chance that box got knocked into a wall
        if (Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) > break_connection_limit_x ||
            Mathf.Abs(master_transform.position.y - _liftable_transform.position.y) > break_connection_limit_y
        ) {
            PT2.juicer.J_RotateSineWobble(_logic._sprite.transform);
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
        }
    }

    /// <summary>
    /// Raises the liftable toward a point above the master at up to 6 units/s, never past the
    /// target, pushing what lies above with 1 less lift power.
    /// </summary>
    void _STATE_FN_RiseAboveGale() {
        float ideal_y = master_transform.position.y + _ideal_distance;
        float shift_amount = Mathf.Min(6f * Time.deltaTime, ideal_y - _liftable_transform.position.y);
        movement_vector = new Vector3(0, shift_amount, 0);
        float lift_power = PT2.gale_interacter.stats.lift_power - 1f;
        MoveObstacles(ref movement_vector, false, lift_power, false);
        _old_position = _liftable_transform.position;
        Move(movement_vector, carried_mask, false);
        float dist_moved = Vector2.Distance(_old_position, _liftable_transform.position);
        if (dist_moved < 0.007f) {
            // Stuck frames add 60 × deltaTime on top of Update's deltaTime. At 60 fps that is
            // about 1 per frame, so roughly 30 stuck frames break the hold.
            timer += 60 * Time.deltaTime;
            if (timer > 30f) {
                PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
                return;
            }
        }
        if (_liftable_transform.position.y >= ideal_y) {
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_BOX_HIGH_ENUF);
            return;
        }
        
    }

    /// <summary>
    /// Slides the liftable horizontally toward the master's x at up to 6 units/s, never past it,
    /// pushing obstacles aside.
    /// </summary>
    void _STATE_FN_GetOverGalesHead() {
        float delta_x = master_transform.position.x - _liftable_transform.position.x;
        float abs_delta_x = Mathf.Abs(delta_x);
        // we don't know what x pos to ideal to, since this needs to be able to go two ways, so do a pseudo velocity thing
        float shift_amount = Mathf.Min(15 * 0.4f /*6 */* Time.deltaTime, abs_delta_x);
        if (delta_x > 0) {
            movement_vector = new Vector3(shift_amount, 0, 0);
        } else {
            movement_vector = new Vector3(-shift_amount, 0, 0);
        }
        float lift_power = PT2.gale_interacter.stats.lift_power;
        MoveObstacles(ref movement_vector, true, lift_power, false);
        _old_position = _liftable_transform.position;
        Move(movement_vector, carried_mask, false);
        
        float dist_moved = Vector2.Distance(_old_position, _liftable_transform.position);
        // A stop counts as success when the liftable is already within the half widths of the
        // master. Otherwise the hold breaks.
        if (dist_moved < 0.007f) {
            if (Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) <= break_connection_limit_x) {
                PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CARRY_SUCCESSFUL);
            } else {
                PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
            }
            return;
        }
        if (Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) < 0.05f) {
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CARRY_SUCCESSFUL);
            return;
        }
    }

    /// <summary>
    /// Moves 70% of the way toward the carry point each frame. Example: a 1 unit gap closes by 0.7,
    /// then by 0.21.
    /// </summary>
    void _STATE_FN_CarriedByGale() {
        float delta_x = master_transform.position.x - _liftable_transform.position.x;
        float delta_y = (master_transform.position.y - _liftable_transform.position.y) + _ideal_distance;
        movement_vector = 0.7f * new Vector3(delta_x, delta_y, 0);
        Move(movement_vector, carried_mask, false);
        if (Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) > break_connection_limit_x ||
            Mathf.Abs(master_transform.position.y - _liftable_transform.position.y) > break_connection_limit_y
        ) {
            PT2.juicer.J_RotateSineWobble(_logic._sprite.transform);
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_CONNECTION_BROKE);
            return;
        }
        // The air-carry hook on the liftable runs only while the master is off the ground.
        if (PT2.gale_script.QueryStatus(GALE_QUERY_STATUS.ON_GROUND)) {
            return;
        }
        _logic.special_logic.OUTSIDE_AirCarry();
    }

    /// <summary>
    /// Pushes the liftable sideways, in the direction given by the sign of the master's
    /// localScale.x, until its x distance from the master reaches break_connection_limit_x. It
    /// moves at up to 6 units/s and never overshoots.
    /// </summary>
    void _STATE_FN_GetAwayFromGalesHead() {
        float distance_left = Mathf.Abs(master_transform.position.x - _liftable_transform.position.x);
        float distance_to_move_vector = Mathf.Abs(distance_left - break_connection_limit_x);
        float shift_amount;
        if (master_transform.localScale.x > 0) {
            shift_amount = Mathf.Min(6f * Time.deltaTime, Mathf.Abs(distance_to_move_vector));
        } else {
            shift_amount = -Mathf.Min(6f * Time.deltaTime, Mathf.Abs(distance_to_move_vector));
        }
        movement_vector = new Vector3(shift_amount, 0, 0);
        float lift_power = PT2.gale_interacter.stats.lift_power;
        MoveObstacles(ref movement_vector, true, lift_power, false);
        _old_position = _liftable_transform.position;
        Move(movement_vector, carried_mask, false);

        // two conditions: either finished or feed is messing it up
        float moved_distance = Vector2.Distance(_old_position, _liftable_transform.position);
        // After 0.4 s of no real movement, the liftable goes straight to the second drop stage.
        // Reaching the target distance within 0.025 sends the first stage instead.
        if (timer > 0.4f && moved_distance < 0.007f) {
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT2);
            return;
        }
        if (Mathf.Abs(Mathf.Abs(master_transform.position.x - _liftable_transform.position.x) - break_connection_limit_x) < 0.025f) {
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT1);
        }
    }

    /// <summary>
    /// Lowers the liftable at 6 units/s. It sends the second drop stage once it is stuck, or once
    /// its bottom is within 0.25 of the master's bottom.
    /// </summary>
    void _STATE_FN_DroppedByGale() {
        movement_vector = new Vector3(0, -6f * Time.deltaTime, 0);
        _old_position = _liftable_transform.position;
        Move(movement_vector, carried_mask, false);
        float dist_moved = Vector2.Distance(_old_position, _liftable_transform.position);
        if (dist_moved < 0.007f) {
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT2);
            return;
        }
        float bottom_of_lift = _logic._is_box ? _bc.bounds.min.y : _cc.bounds.min.y;
        float bottom_of_gale = master_transform.GetComponent<BoxCollider2D>().bounds.min.y;
        if (bottom_of_lift - bottom_of_gale < 0.25f) {
            PT2.gale_script.SendGaleCommand(GALE_CMD.LIFT_DROPPING_PT2);
            return;
        }
    }

    /// <summary>
    /// Returns the nearest hit below the liftable, capped at 2 and returning 2 when nothing is hit.
    /// Boxes cast 6 rays down from the bottom corners, and circles cast along the arc between 200
    /// and 340. The parameter is not read.
    /// </summary>
    public float DistanceToGround(float distance_to_scan = 2) {
        HashSet<RaycastHit2D> all_hits;
        int old_layer = _liftable_transform.gameObject.layer;
        _liftable_transform.gameObject.layer = GL.num_layer_IGNORE;
        if (_logic._is_box) {
            UpdateRaycastOrigins();
            all_hits = GL.C_CastMultiRaysAll_RaycastHit2D(_raycast_origins.bottom_left, _raycast_origins.bottom_right, -2 * Vector2.up, GL.mask_GROUND_LIFTABLE_OWP, 6);
        } else {
            all_hits = GL.C_CastMultiRaysCircleAll(_cc, 200, 340, -2 * Vector2.up, GL.mask_GROUND_LIFTABLE_OWP, 6);
        }
        _liftable_transform.gameObject.layer = old_layer;
        if (all_hits.Count == 0) { return 2; } // no hits, so return 2
        float min_dist = 2;
        foreach (var hit in all_hits) {
            if (hit.distance < min_dist) { min_dist = hit.distance; }
        }
        return min_dist;
    }

    /// <summary>
    /// Contact flags for one Move, plus the slope state that carries over between frames.
    /// </summary>
    public struct CollisionInfo {
        public bool above, below;
        public bool left, right;

        public bool climbing_slope;
        public bool descending_slope;
        public float slope_angle, slope_angle_old;

        public Vector3 velocity_old;

        public bool pushing_against_liftable;

        public void Reset() {
            above = below = false;
            left = right = false;
            climbing_slope = false;
            descending_slope = false;
            pushing_against_liftable = false;
            // Keeps last frame's slope angle so _HorizontalCollisions can tell a newly met slope
            // from one it is already on.
            slope_angle_old = slope_angle;
            slope_angle = 0;
        }
    }

    /// <summary>
    /// Corners of the collider bounds, shrunk by skin_width, set by UpdateRaycastOrigins.
    /// </summary>
    struct RaycastOrigins {
        public Vector2 top_left, top_right;
        public Vector2 bottom_left, bottom_right;
    }
}
