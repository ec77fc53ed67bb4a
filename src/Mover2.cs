// Ray-cast platformer mover of Gale, enemies and NPCs (same template as LiftableMover).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves its object by a per-frame displacement that the caller gives. It casts rays from the
/// corners of its collider's bounds, shrunk on each side, against the collision mask. It trims the
/// displacement so the body stops skin_width short of what it hits, and it records the contacts in
/// collision_info.
/// </summary>
public class Mover2 : MonoBehaviour {

    /// <summary>
    /// Rays start this far inside the collider, and each hit distance is cut by the same amount.
    /// The body comes to rest just short of surfaces, and a ray still finds a surface it already
    /// touches. For example, a wall 0.1 past the collider edge is hit at 0.115, which gives
    /// velocity.x = 0.1.
    /// </summary>
    const float skin_width = .015f;

    /// <summary>
    /// Each value picks one collision mask and sets the friendly flag in SetCollisionRule.
    /// </summary>
    public enum MOVER_COLLISION_RULE {
        TEAM_FRIENDLY,
        TEAM_NPC,
        TEAM_ENEMY,
        TEAM_ENEMY_GHOST,
        TEAM_ENEMY_GROUND_ONLY,
        TEAM_ENEMY_GROUND_OWP_ONLY,
        TEAM_ENEMY_NO_LIFTABLE,
    }

    /// <summary>
    /// Move resets this at its start. OutsideForceMove does not reset it, so the left/right flags
    /// it sets add to those left by the last Move.
    /// </summary>
    public CollisionInfo collision_info;
    public RaycastOrigins raycast_origins;

    public float max_climb_angle = 80;
    public float max_descend_angle = 75;

    /// <summary>
    /// CalculateRaySpacing raises these ray counts to at least 2 and writes the new value back into
    /// these public fields.
    /// </summary>
    public int horizontal_ray_count = 4;
    public int vertical_ray_count = 4;

    float horizontal_ray_spacing;
    float vertical_ray_spacing;

    Collider2D _collider;
    int _collision_mask = GL.mask_GROUND_LIFTABLE_OWP;
    /// <summary>
    /// When this is true, landing on an IGaleJumpable is detected, and enemies that are not walls
    /// can be passed through by sideways and upward rays.
    /// </summary>
    bool _is_friendly;

    // one-way platforms being dropped through (PerformLedgeDrop)
    float _ignore_owp_time;
    /// <summary>
    /// _PassThrough ignores each collider in this list. Move clears the whole list once
    /// _ignore_owp_time has counted down to zero or below.
    /// </summary>
    List<Collider2D> _dropped_owps = new List<Collider2D>();

    // what Gale landed on during this move
    IGaleJumpable _landed_on_jumpable;

    /// <summary>
    /// Replaces the whole mask, so any earlier ModifyCollisionRule change is lost.
    /// </summary>
    public void SetCollisionRule(MOVER_COLLISION_RULE rule) {
        _is_friendly = rule == MOVER_COLLISION_RULE.TEAM_FRIENDLY;
        switch (rule) {
            case MOVER_COLLISION_RULE.TEAM_FRIENDLY:               _collision_mask = GL.mask_GROUND_LIFTABLE_OWP_ENEMY; break; // enemies only to jump on
            case MOVER_COLLISION_RULE.TEAM_NPC:                    _collision_mask = GL.mask_GROUND_OWP; break;
            case MOVER_COLLISION_RULE.TEAM_ENEMY:                  _collision_mask = GL.mask_GROUND_LIFTABLE_OWP_ENEMY; break;
            case MOVER_COLLISION_RULE.TEAM_ENEMY_GHOST:            _collision_mask = GL.mask_GROUND_LIFTABLE_OWP; break;  // passes through other enemies
            case MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_ONLY:      _collision_mask = GL.mask_GROUND; break;
            case MOVER_COLLISION_RULE.TEAM_ENEMY_GROUND_OWP_ONLY:  _collision_mask = GL.mask_GROUND_OWP; break;
            case MOVER_COLLISION_RULE.TEAM_ENEMY_NO_LIFTABLE:      _collision_mask = GL.mask_GROUND_OWP | GL.mask_ENEMY; break;
        }
    }

    /// <summary>
    /// Sets or clears the given layer bits in the current mask. The change lasts until the next
    /// SetCollisionRule.
    /// </summary>
    public void ModifyCollisionRule(int mask, bool include) {
        if (include) {
            _collision_mask |= mask;
        } else {
            _collision_mask &= ~mask;
        }
    }

    /// <summary>
    /// The phases run in a set order: descending a slope, then horizontal rays, then vertical rays.
    /// The vertical rays use the final velocity.x to place their origins. The return value is the
    /// trimmed displacement that was actually applied.
    /// </summary>
    public Vector3 Move(Vector3 velocity) {
        // Without an enabled collider the object moves with no checks. This guard also keeps the
        // ray helpers from reading a null _collider.
        if (!_HasActiveCollider()) {
            transform.position += velocity;
            return velocity;
        }
        CalculateRaySpacing();
        UpdateRaycastOrigins();
        int old_layer = gameObject.layer;
        gameObject.layer = GL.num_layer_IGNORE;
        // This is read before Reset, so the jump reaction fires only on the move where ground
        // contact begins. Standing on a jumpable for several frames does not trigger it again.
        bool was_below = collision_info.below;
        collision_info.Reset();
        collision_info.velocity_old = velocity;
        _landed_on_jumpable = null;
        _ignore_owp_time -= Time.deltaTime;
        if (_ignore_owp_time <= 0) {
            _dropped_owps.Clear();
        }
        // Descending runs first. If _HorizontalCollisions then meets a climbable slope, it can
        // undo the descent by restoring velocity_old.
        if (velocity.y < 0) {
            _DescendSlope(ref velocity, _collision_mask);
        }
        if (velocity.x != 0) {
            _HorizontalCollisions(ref velocity, _collision_mask);
        }
        if (velocity.y != 0) {
            _VerticalCollisions(ref velocity, _collision_mask);
        }
        transform.position += velocity;
        gameObject.layer = old_layer;
        // The origins are refreshed to the new position so the public raycast_origins field
        // matches where the body now is.
        UpdateRaycastOrigins();
        if (_landed_on_jumpable != null && !was_below) {
            _InformGaleOfJump(_landed_on_jumpable);
        }
        return velocity;
    }

    // carried by a moving platform or pushed: only walls stop it
    public Vector3 OutsideForceMove(Vector3 velocity) {
        if (!_HasActiveCollider()) {
            transform.position += velocity;
            return velocity;
        }
        CalculateRaySpacing();
        UpdateRaycastOrigins();
        int old_layer = gameObject.layer;
        gameObject.layer = GL.num_layer_IGNORE;
        collision_info.velocity_old = velocity;
        // Only sideways motion is checked, and only against ground and liftables, so one-way
        // platforms and enemies never block it. The vertical part is applied without any check.
        if (velocity.x != 0) {
            _HorizontalCollisions(ref velocity, _collision_mask & GL.mask_GROUND_LIFTABLE);
        }
        transform.position += velocity;
        gameObject.layer = old_layer;
        UpdateRaycastOrigins();
        return velocity;
    }

    /// <summary>
    /// Casts six evenly spaced rays, at fractions 0, 0.2, … 1 across the bottom edge, and returns
    /// the smallest hit distance. If there is no hit or no collider, it returns distance_to_scan.
    /// The distance starts at the shrunk bottom, so a body resting on ground reads about 0.015.
    /// </summary>
    public float DistanceToGround(float distance_to_scan = 2) {
        if (!_HasActiveCollider()) { return distance_to_scan; }
        UpdateRaycastOrigins();
        int old_layer = gameObject.layer;
        gameObject.layer = GL.num_layer_IGNORE;
        float min_dist = distance_to_scan;
        for (int i = 0; i < 6; i++) {
            Vector2 ray_origin = Vector2.Lerp(raycast_origins.bottom_left, raycast_origins.bottom_right, i / 5f);
            RaycastHit2D hit = _Raycast(ray_origin, -Vector2.up, distance_to_scan, _collision_mask);
            if (hit && hit.distance < min_dist) {
                min_dist = hit.distance;
            }
        }
        gameObject.layer = old_layer;
        return min_dist;
    }

    // the slope under each foot (x: left, y: right), positive where the ground falls away towards the other foot
    public Vector2 GaleScanSlopeAngles() {
        if (!_HasActiveCollider()) { return Vector2.zero; }
        UpdateRaycastOrigins();
        int old_layer = gameObject.layer;
        gameObject.layer = GL.num_layer_IGNORE;
        // The scan length is three times the foot span, but at least 0.5. A span of 0.4 scans 1.2,
        // and a span of 0.1 scans 0.5.
        float scan = Mathf.Max(0.5f, 3f * (raycast_origins.bottom_right.x - raycast_origins.bottom_left.x));
        Vector2 angles = new Vector2(_FootSlopeAngle(raycast_origins.bottom_left, scan, 1), _FootSlopeAngle(raycast_origins.bottom_right, scan, -1));
        // For example, a left angle of -30 and a right angle of -20 become (20, 30).
        if (angles.x < 0 && angles.y < 0) {
            // on a peak both feet's ground falls away outward: each face slips her off on its own side (x: right, y: left)
            angles = new Vector2(-angles.y, -angles.x);
        }
        gameObject.layer = old_layer;
        return angles;
    }

    /// <summary>
    /// Returns the angle in degrees between the ground normal under the foot and up. The sign is
    /// positive when the normal leans toward inward_x, which is +1 for the left foot and -1 for the
    /// right. It returns 0 when nothing is hit within the scan.
    /// </summary>
    float _FootSlopeAngle(Vector2 foot, float scan, float inward_x) {
        RaycastHit2D hit = _Raycast(foot, -Vector2.up, scan + skin_width, _collision_mask);
        if (!hit) {
            return 0;
        }
        float angle = Vector2.Angle(hit.normal, Vector2.up);
        return (hit.normal.x * inward_x >= 0) ? angle : -angle;
    }

    // drops through the one-way platform underfoot (only if no solid ground is also underfoot)
    public bool PerformLedgeDrop(float scan_distance, bool check_only = false) {
        if (!_HasActiveCollider()) { return false; }
        CalculateRaySpacing();
        UpdateRaycastOrigins();
        int old_layer = gameObject.layer;
        gameObject.layer = GL.num_layer_IGNORE;
        List<Collider2D> owps = new List<Collider2D>();
        bool on_solid_ground = false;
        for (int i = 0; i < vertical_ray_count; i++) {
            Vector2 ray_origin = raycast_origins.bottom_left + Vector2.right * (vertical_ray_spacing * i);
            RaycastHit2D hit = _Raycast(ray_origin, -Vector2.up, scan_distance + skin_width, _collision_mask);
            if (!hit) {
                continue;
            }
            // Downward rays are not passed through at a one-way platform unless it is already
            // being dropped through. A platform dropped earlier therefore lets the ray reach
            // whatever lies under it. The same collider can be added once for each ray that hits
            // it.
            if (hit.collider.gameObject.layer == GL.num_layer_ONEWAYPLATFORM) {
                owps.Add(hit.collider);
            } else {
                on_solid_ground = true;
            }
        }
        gameObject.layer = old_layer;
        if (owps.Count == 0 || on_solid_ground) {
            return false;
        }
        if (!check_only) {
            _dropped_owps.AddRange(owps);
            _ignore_owp_time = 0.25f;
            collision_info.below = false;
        }
        return true;
    }

    /// <summary>
    /// Looks up the collider lazily and keeps it. Every public entry point calls this before the
    /// ray helpers touch _collider.
    /// </summary>
    bool _HasActiveCollider() {
        if (_collider == null) {
            _collider = GetComponent<Collider2D>();
        }
        return _collider != null && _collider.enabled;
    }

    // first hit along the ray that the mover collides with (the mover's own collider is on IGNORE meanwhile)
    RaycastHit2D _Raycast(Vector2 origin, Vector2 direction, float length, int reaction_mask, bool bottom_ray = true) {
        foreach (RaycastHit2D hit in Physics2D.LinecastAll(origin, origin + direction * length, reaction_mask)) {
            if (!_PassThrough(hit, direction, bottom_ray)) {
                return hit;
            }
        }
        return new RaycastHit2D();
    }

    // hits the mover does not collide with: triggers, things it overlaps (but ground), one-way platforms
    // but from above (or as a slope met by the bottom ray) and while dropping through them, and for Gale
    // enemies that can't be jumped on, unless tagged as walls (GL.tag_enemy_wall)
    bool _PassThrough(RaycastHit2D hit, Vector2 direction, bool bottom_ray) {
        Collider2D col = hit.collider;
        int layer = col.gameObject.layer;
        if (col.isTrigger) {
            return true;
        }
        // A zero distance means the ray started inside the collider. Overlapping colliders are
        // skipped so the mover can move out of them, but ground still blocks.
        if (hit.distance == 0 && layer != GL.num_layer_GROUND) {
            return true;
        }
        if (layer == GL.num_layer_ONEWAYPLATFORM) {
            if (_dropped_owps.Contains(col)) {
                return true;
            }
            // A sideways ray blocks on a one-way platform only if it is the bottom ray, the slope
            // is climbable and the mover is not rising. The platform's slope can then be walked
            // up, but its side never acts as a wall.
            if (direction.x != 0) {
                return !bottom_ray || Vector2.Angle(hit.normal, Vector2.up) > max_climb_angle || collision_info.velocity_old.y > 0;
            }
            return direction.y > 0;
        }
        // Horizontal rays also count here, since their direction.y is 0. For a friendly mover, an
        // enemy blocks only a downward ray, and only if an IGaleJumpable is found on it or a
        // parent.
        if (layer == GL.num_layer_ENEMY && _is_friendly && col.tag != GL.tag_enemy_wall) {
            return direction.y >= 0 || _FindJumpable(col) == null;
        }
        return false;
    }

    /// <summary>
    /// Walks from the collider up through its parents and returns the first IGaleJumpable it finds,
    /// or null at the root.
    /// </summary>
    IGaleJumpable _FindJumpable(Collider2D col) {
        for (Transform t = col.transform; t != null; t = t.parent) {
            IGaleJumpable jumpable = t.GetComponent(typeof(IGaleJumpable)) as IGaleJumpable;
            if (jumpable != null) {
                return jumpable;
            }
        }
        return null;
    }

    // Gale landed on a jumpable: it reacts, and the hero gets the reaction with the bounce velocity
    void _InformGaleOfJump(IGaleJumpable jumpable) {
        // If both components are present, GaleLogic is used.
        GaleLogic gale = GetComponent<GaleLogic>();
        GaleLogicOne gale_one = GetComponent<GaleLogicOne>();
        if (gale == null && gale_one == null) {
            return;
        }
        // Divides the requested, untrimmed displacement by the frame time to get a per-second
        // velocity. For example, a y of -0.2 over 0.02 s gives -10. A zero deltaTime gives zero,
        // which avoids dividing by zero.
        Vector3 bounce_velocity = Time.deltaTime > 0 ? collision_info.velocity_old / Time.deltaTime : Vector3.zero;
        // The jumpable may change bounce_velocity through ref before the hero receives it.
        GALE_JUMP_RXN rxn = jumpable.ReceiveGalesJump(transform, ref bounce_velocity);
        if (gale != null) {
            gale.InformGaleOfJumpRxn(rxn, bounce_velocity);
        } else {
            gale_one.InformGaleOfJumpRxn(rxn, bounce_velocity);
        }
    }

    /// <summary>
    /// The origins are shifted by velocity.x so the rays test where the body will be after the
    /// horizontal move. Each hit shortens rayLength, so later rays accept only nearer or equal
    /// hits, and the nearest hit decides the flags.
    /// </summary>
    void _VerticalCollisions(ref Vector3 velocity, int reaction_mask) {
        float directionY = Mathf.Sign(velocity.y);
        float rayLength = Mathf.Abs(velocity.y) + skin_width;
        for (int i = 0; i < vertical_ray_count; i++) {
            Vector2 rayOrigin = directionY == -1 ? raycast_origins.bottom_left : raycast_origins.top_left;
            rayOrigin += Vector2.right * (vertical_ray_spacing * i + velocity.x);
            RaycastHit2D hit = _Raycast(rayOrigin, Vector2.up * directionY, rayLength, reaction_mask);
            if (hit) {
                // For example, moving down 0.3 with a hit at 0.2 gives velocity.y = -(0.2 - 0.015)
                // = -0.185.
                velocity.y = (hit.distance - skin_width) * directionY;
                rayLength = hit.distance;
                if (collision_info.climbing_slope) {
                    // Keeps the body on the slope line by setting x = y / tan(angle) after y was
                    // cut short by a ceiling or floor.
                    velocity.x = velocity.y / Mathf.Tan(collision_info.slope_angle * Mathf.Deg2Rad) * Mathf.Sign(velocity.x);
                }
                collision_info.below = directionY == -1;
                collision_info.above = directionY == 1;
                if (directionY == -1) {
                    collision_info.standing_on_liftable = hit.collider.gameObject.layer == GL.num_layer_LIFTABLE;
                    _landed_on_jumpable = _is_friendly ? _FindJumpable(hit.collider) : null;
                }
            }
        }
        // While climbing, a sideways ray from the foot at the new height checks whether the slope
        // ahead changes angle. If it does, x stops at the start of the new slope, and the next
        // frame climbs at the new angle.
        if (collision_info.climbing_slope) {
            float directionX = Mathf.Sign(velocity.x);
            rayLength = Mathf.Abs(velocity.x) + skin_width;
            Vector2 rayOrigin = ((directionX == -1) ? raycast_origins.bottom_left : raycast_origins.bottom_right) + Vector2.up * velocity.y;
            RaycastHit2D hit = _Raycast(rayOrigin, Vector2.right * directionX, rayLength, reaction_mask);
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
    /// Rays run up the leading side from the bottom corner. Only the bottom ray (i == 0) can start
    /// a climb.
    /// </summary>
    void _HorizontalCollisions(ref Vector3 velocity, int reaction_mask) {
        float directionX = Mathf.Sign(velocity.x);
        float rayLength = Mathf.Abs(velocity.x) + skin_width;
        for (int i = 0; i < horizontal_ray_count; i++) {
            Vector2 rayOrigin = (directionX == -1) ? raycast_origins.bottom_left : raycast_origins.bottom_right;
            rayOrigin += Vector2.up * (horizontal_ray_spacing * i);
            RaycastHit2D hit = _Raycast(rayOrigin, Vector2.right * directionX, rayLength, reaction_mask, i == 0);
            if (hit) {
                float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
                if (i == 0 && slope_angle <= max_climb_angle) {
                    if (collision_info.descending_slope) {
                        collision_info.descending_slope = false;
                        velocity = collision_info.velocity_old;
                    }
                    float distanceToSlopeStart = 0;
                    // The gap before a newly met slope is taken off so ClimbSlope converts only
                    // the distance on the slope, and it is added back afterward. For example, x =
                    // 0.5 with a hit at 0.215 gives a gap of 0.2, a climb on 0.3, and then 0.2
                    // added back.
                    if (slope_angle != collision_info.slope_angle_old) {
                        distanceToSlopeStart = hit.distance - skin_width;
                        velocity.x -= distanceToSlopeStart * directionX;
                    }
                    ClimbSlope(ref velocity, slope_angle);
                    velocity.x += distanceToSlopeStart * directionX;
                }
                // The hit acts as a wall when the slope is too steep, or when no climb is in
                // progress, such as on upper rays or when ClimbSlope declined. While climbing, y
                // is recomputed as tan(angle)·|x| so the body stays on the slope.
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
    /// Splits |x| along the slope. For example, at 30° with x = 1: moveDistance is 0.866, y is
    /// 0.433 and x is 0.75. It applies only if the body is not already rising faster, so a jump is
    /// not flattened. It also sets below, so the body counts as grounded while climbing.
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

    /// <summary>
    /// The ray starts at the rear bottom corner and reaches 5 units down. The descent applies only
    /// on a non-flat slope no steeper than max_descend_angle, when the normal points the way of
    /// travel and the ground is within tan(angle)·|x| below. For example, 45° with x = 0.2 gives x
    /// = 0.1 and y reduced by 0.1.
    /// </summary>
    void _DescendSlope(ref Vector3 velocity, int reaction_mask) {
        float directionX = Mathf.Sign(velocity.x);
        Vector2 rayOrigin = ((directionX == -1) ? raycast_origins.bottom_right : raycast_origins.bottom_left);
        RaycastHit2D hit = _Raycast(rayOrigin, -Vector2.up, 5f, reaction_mask);
        if (hit) {
            float slope_angle = Vector2.Angle(hit.normal, Vector2.up);
            if (slope_angle != 0 && slope_angle <= max_descend_angle) {
                if (Mathf.Sign(hit.normal.x) == directionX) {
                    if (hit.distance - skin_width <= Mathf.Tan(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x)) {
                        float moveDistance = Mathf.Cos(slope_angle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
                        float descendVelocityY = Mathf.Sin(slope_angle * Mathf.Deg2Rad) * moveDistance;
                        velocity.x = (Mathf.Cos(slope_angle * Mathf.Deg2Rad) * moveDistance) * Mathf.Sign(velocity.x);
                        velocity.y -= descendVelocityY;
                        collision_info.slope_angle = slope_angle;
                        collision_info.descending_slope = true;
                        collision_info.below = true;
                        collision_info.standing_on_liftable = hit.collider.gameObject.layer == GL.num_layer_LIFTABLE;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each count is kept at 2 or more so the divisor is never zero. The rays are spread evenly
    /// across the shrunk bounds, corners included. For example, a height of 1.0 after shrinking
    /// with 4 rays gives a spacing of 0.333.
    /// </summary>
    void CalculateRaySpacing() {
        Bounds bounds = _collider.bounds;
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
    /// These are world-space corners of the bounds, shrunk by skin_width on each side, and they
    /// must be refreshed after each position change.
    /// </summary>
    void UpdateRaycastOrigins() {
        Bounds bounds = _collider.bounds;
        bounds.Expand(skin_width * -2);
        raycast_origins.bottom_left = new Vector2(bounds.min.x, bounds.min.y);
        raycast_origins.bottom_right = new Vector2(bounds.max.x, bounds.min.y);
        raycast_origins.top_left = new Vector2(bounds.min.x, bounds.max.y);
        raycast_origins.top_right = new Vector2(bounds.max.x, bounds.max.y);
    }

    /// <summary>
    /// This is a struct, so reading collision_info from outside gives a copy.
    /// </summary>
    public struct CollisionInfo {
        public bool above, below;
        public bool left, right;

        public bool climbing_slope;
        public bool descending_slope;
        public float slope_angle, slope_angle_old;

        public Vector3 velocity_old;

        public bool standing_on_liftable;

        /// <summary>
        /// Moves slope_angle into slope_angle_old, so _HorizontalCollisions can tell whether the
        /// slope at the foot is a new one. velocity_old is left alone, and Move sets it right
        /// after.
        /// </summary>
        public void Reset() {
            above = below = false;
            left = right = false;
            climbing_slope = false;
            descending_slope = false;
            standing_on_liftable = false;
            slope_angle_old = slope_angle;
            slope_angle = 0;
        }
    }

    public struct RaycastOrigins {
        public Vector2 top_left, top_right;
        public Vector2 bottom_left, bottom_right;
    }
}
